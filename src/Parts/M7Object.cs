/*
 * Holds one M7 picture entry: media paths and text from XML, its built frames, an index-based id
 * and whether its sound finished once.
 */
using Forms9Patch;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HejSvenska4.Parts
{
	public class M7Object
	{
		public string imgUrl { get; set; }
		public string str { get; set; }
		public string sndUrl { get; set; }
		public Forms9Patch.Frame imgFrame { get; set; }
		public Forms9Patch.Frame strFrame { get; set; }
		public string objectId { get; set; }
		public bool isPlayed { get; set; }

		public M7Object() {}
	}
}
