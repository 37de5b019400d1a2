/*
 * Holds one draggable item: its text, frame, id, original X and Y, and whether it is on a target
 * and correct.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.SimpleAudioPlayer;

namespace HejSvenska4.Parts
{
	public class O17Drag
	{
		public string Txt { get; set; }
		public bool isOnObject { get; set; }
		public Forms9Patch.Frame dragframe { get; set; }

		public double origX { get; set; }
		public double origY { get; set; }
		public string dragId { get; set; }

		public bool isCorrect { get; set; }
	}
}
