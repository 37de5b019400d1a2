/*
 * Sets up a lesson page that consists of its XAML, an optional tip taken from the tip and tipsound
 * elements, and the bottom bar.
 */
using System;
using System.Xml.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HejSvenska4.Parts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class M5 : ContentPage
    {
        string mediaUrl;
        BottomBar bb = new BottomBar();
        TipHolder th = new TipHolder();

        public M5(XElement specs)
        {
            InitializeComponent();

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
                    soundUrl = mediaUrl + "snds/" + xTipSound.Value;
                }
                // The bottom bar is told a tip exists whenever the tip element is present, even
                // when its text is three characters or fewer and no tip view is added.
                if (xTip.Value.Length > 3)
                {
                    th = new TipHolder();
                    th.AddTip(MainGrid, xTip.Value, soundUrl);
                }
            }

            bb = new BottomBar();
            bb.AddBottomBar(MainGrid, tipIt);
        }

        void TipsBtn_Clicked(object sender, EventArgs e)
        {
        }
    }
}
