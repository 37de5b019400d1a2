/*
 * Three classes hold state and have no behavior. Each pairs Forms9Patch frames or StackLayouts
 * with strings, flags and double coordinates. O5bDrag can point at an O5bDrop through onObject,
 * and any such link is kept by the code that sets these properties.
 */
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using Forms9Patch;
using Plugin.SimpleAudioPlayer;
using Octane.Xamarin.Forms.VideoPlayer;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;


namespace HejSvenska4.Parts
{
    public class O5bDrop
    {
        public Forms9Patch.Frame dropFrame { get; set; }
        public Forms9Patch.Frame dragOnObject { get; set; }
        public bool correct { get; set; }
        public string dropId { get; set; }
        public string corrStr { get; set; }
        public Xamarin.Forms.StackLayout dropStack { get; set; }
        public Xamarin.Forms.StackLayout dropLine { get; set; }
        public double internY { get; set; }
    }

    public class O5bDrag
    {
        public Forms9Patch.Frame dragframe { get; set; }
        public string txt { get; set; }
        public double origX { get; set; }
        public double origY { get; set; }
        public string dragId { get; set; }
        public bool isOnObject { get; set; }
        /// <summary>
        /// onObject and isOnObject are separate properties with no link inside this class, so code
        /// changing one must also set the other.
        /// </summary>
        public O5bDrop onObject { get; set; }
        public string corrStr { get; set; }

    }

    public class O5bSentence
    {
        public string orgTxt { get; set; }
        /// <summary>
        /// O5bSentence can hold two frames alongside its two strings.
        /// </summary>
        public Forms9Patch.Frame dragframe { get; set; }
        public Forms9Patch.Frame dropframe { get; set; }
        public string questTxt { get; set; }
    }
}
