/*
 * Holds a text, a sound name, two positions, a start image and an id.
 */
using Xamarin.Forms;

namespace HejSvenska4.Parts 
{
    public class O20Item {

        public string txt { get; set; }
        public string snd { get; set; }

        public double spotX { get; set; }

        public double spotY { get; set; }

        public Image imgStart { get; set; }

        public string myId { get; set; }

    }
}
