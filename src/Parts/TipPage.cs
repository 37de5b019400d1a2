/*
 * Builds a screen whose spec holds only a tip. The constructor adds an optional tip, with its
 * sound URL, to a grid of its own, and then shows the bottom bar's next button straight away.
 * Whether a tip element exists, not how long it is, decides the flag given to AddBottomBar.
 */
using System.Xml.Linq;
using Xamarin.Forms;

namespace HejSvenska4.Parts
{
    /// <summary>
    /// The shortest screen in M5's pattern: the part's tip, with its tip sound, and the bottom bar
    /// with the next button shown at once, since there is nothing to finish. The screens whose
    /// exercise no file describes are made of it.
    /// </summary>
    public class TipPage : ContentPage
    {
        string mediaUrl;
        BottomBar bb = new BottomBar();
        TipHolder th = new TipHolder();
        Grid MainGrid = new Grid { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };

        public TipPage(XElement specs)
        {
            // No XAML is loaded: MainGrid becomes the Content before the tip and bottom bar are
            // added to it.
            Content = MainGrid;

            mediaUrl = Globals.mediaUrl;

            var xTip = specs.Element("tip");
            bool tipIt = false;

            if (xTip != null)
            {
                tipIt = true;
                string soundUrl = "";
                var xTipSound = specs.Element("tipsound");
                if (xTipSound != null)
                {
                    // Without a tipsound element the URL stays empty.
                    soundUrl = mediaUrl + "snds/" + xTipSound.Value;
                }
                // A tip of three characters or fewer adds no tip, yet tipIt stays true.
                if (xTip.Value.Length > 3)
                {
                    th.AddTip(MainGrid, xTip.Value, soundUrl);
                }
            }

            bb.AddBottomBar(MainGrid, tipIt);
            bb.showNextBtn();
        }
    }

    /// <summary>
    /// These fourteen classes add nothing to TipPage; each one builds the same screen from its own
    /// spec.
    /// </summary>
    public class M1 : TipPage { public M1(XElement specs) : base(specs) { } }
    public class M2 : TipPage { public M2(XElement specs) : base(specs) { } }
    public class M3 : TipPage { public M3(XElement specs) : base(specs) { } }
    public class M10 : TipPage { public M10(XElement specs) : base(specs) { } }
    public class O1 : TipPage { public O1(XElement specs) : base(specs) { } }
    public class O3 : TipPage { public O3(XElement specs) : base(specs) { } }
    public class O4b : TipPage { public O4b(XElement specs) : base(specs) { } }
    public class O7 : TipPage { public O7(XElement specs) : base(specs) { } }
    public class O8 : TipPage { public O8(XElement specs) : base(specs) { } }
    public class O9 : TipPage { public O9(XElement specs) : base(specs) { } }
    public class O10 : TipPage { public O10(XElement specs) : base(specs) { } }
    public class O11 : TipPage { public O11(XElement specs) : base(specs) { } }
    public class O22 : TipPage { public O22(XElement specs) : base(specs) { } }
    public class O23 : TipPage { public O23(XElement specs) : base(specs) { } }
}
