/*
 * Holds one item's text, sound name, spot coordinates, three dot images, id and played flag, as
 * data only with no logic.
 */
namespace HejSvenska4.Parts
{
    public class M9Item
    {
        public string txt { get; set; }
        public string snd { get; set; }
        public double spotX { get; set; }
        public double spotY { get; set; }
        public Xamarin.Forms.Image dot { get; set; }
        public Xamarin.Forms.Image dotGreen { get; set; }
        public Xamarin.Forms.Image dotOrange { get; set; }
        public string myId { get; set; }
        public bool isPlayed { get; set; }
    }
}
