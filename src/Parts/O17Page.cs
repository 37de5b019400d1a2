/*
 * Holds one drag-and-drop page: text, sound, Char1 and Char2, its drop and drag item lists, and
 * lists of added drop frames, drag frames and hint labels.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.SimpleAudioPlayer;

namespace HejSvenska4.Parts
{
	public class O17Page
	{
		public string Txt { get; set; }
		public string Snd { get; set; }
		public string Char1 { get; set; }
		public string Char2 { get; set; }
		public List<O17Drop> dropObjects { get; set; }
		public List<O17Drag> dragObjects { get; set; }
		public List<Forms9Patch.Frame> addedDropFrames { get; set; }
		public List<Forms9Patch.Frame> addedDragFrames { get; set; }
		public List<Xamarin.Forms.Label> hintLabels { get; set; }
	}
}
