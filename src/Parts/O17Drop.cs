/*
 * Holds one drop target: its text, frame, id, type string, and whether something is on it and
 * correct.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HejSvenska4.Parts
{
	public class O17Drop
	{
		public string Txt { get; set; }
		public bool isOnObject { get; set; }
		public Forms9Patch.Frame dragframe { get; set; }
		public string dropId { get; set; }
		public bool isCorrect { get; set; }
		public String dropType { get; set; }
	}
}
