/*
 * Holds one item's text, sound, spot coordinates, start image and identifier as settable
 * properties.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace HejSvenska4.Parts
{
	public class O13Item
	{

		public String txt { get; set; }
		public String snd { get; set; }
		public double spotX { get; set; }
		public double spotY { get; set; }
		public Image imgStart { get; set; }

		public String myId { get; set; }

	}
}
