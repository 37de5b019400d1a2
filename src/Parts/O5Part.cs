/*
 * Property bags with no behaviour, built around Forms9Patch frames. O5Drop holds two frames, two
 * StackLayouts, id and correct-text strings, a correct flag and internY. O5Drag holds one frame,
 * its text, origX and origY, a flag, and onObject, which points at an O5Drop and is the only link
 * between the types. O5Sentence pairs orgTxt and questTxt with one drag frame and one drop frame.
 */
using Xamarin.Forms;

namespace HejSvenska4.Parts
{
    public class O5Drop
    {
        public Forms9Patch.Frame dropFrame { get; set; }
        public Forms9Patch.Frame dragOnObject { get; set; }
        public bool correct { get; set; }
        public string dropId { get; set; }
        public string corrStr { get; set; }
        public StackLayout dropStack { get; set; }
        public StackLayout dropLine { get; set; }
        public double internY { get; set; }

        public O5Drop()
        {

        }
    }

    public class O5Drag
    {
        public Forms9Patch.Frame dragframe { get; set; }
        public string txt { get; set; }
        public double origX { get; set; }
        public double origY { get; set; }
        public string dragId { get; set; }
        public bool isOnObject { get; set; }
        public O5Drop onObject { get; set; }
        public string corrStr { get; set; }

        public O5Drag()
        {
        }
    }

    public class O5Sentence
    {
        public string orgTxt { get; set; }
        public Forms9Patch.Frame dragframe { get; set; }
        public Forms9Patch.Frame dropframe { get; set; }
        public string questTxt { get; set; }

        public O5Sentence()
        {
        }
    }
}
