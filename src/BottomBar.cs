/*
 * Builds a bottom strip on a caller's Grid (a stretched background image, a title label, a home
 * button at the left and a hidden next button at the right) and wires the two buttons to calls on
 * Globals.mp. AddBottomBar must run before showNextBtn, because it creates the button that
 * showNextBtn moves and reveals.
 */
using System;
using Xamarin.Forms;

namespace HejSvenska4
{
    public class BottomBar
    {
        double scale;
        Image btmBar;
        ImageButton showNextEx;
        Label title;
        ImageButton homeBtn;
        /// <summary>
        /// Copy of the flag passed to AddBottomBar; showNextBtn reads it to decide whether the next
        /// button has to sit higher.
        /// </summary>
        bool tipBool;
        public BottomBar()
        {
        }

        public void AddBottomBar(Grid g, bool tipsBool)
        {
            tipBool = tipsBool;
            scale = Globals.getScale();
            btmBar = new Image { Source = ImageSource.FromResource("HejSvenska4.Interface.bottom_bar2.jpg"), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End, HeightRequest = 70 * scale, Aspect = Aspect.Fill };
            title = new Label { Text = "Hej Svenska Elevboken del 4", VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.CenterAndExpand, FontFamily = "HejSvenska4.Resources.Fonts." + Globals.mainFont + ".ttf", TextColor = Globals.txtCol, FontSize = 24 * scale };
            showNextEx = new ImageButton { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, HeightRequest = 70 * scale, WidthRequest = 70 * scale, Margin = new Thickness { Top = 0, Right = 10 * scale, Bottom = 0, Left = 0 }, BackgroundColor = Color.Transparent, IsVisible = false };
            showNextEx.Source = ImageSource.FromResource("HejSvenska4.Interface.ex_btn.png");
            showNextEx.Clicked += showNextExFunct;
            homeBtn = new ImageButton { BackgroundColor = Color.Transparent, Source = ImageSource.FromResource("HejSvenska4.Interface.home_btn.png"), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End, HeightRequest = 70 * scale, WidthRequest = 70 * scale, Margin = new Thickness { Top = 0, Right = 0, Bottom = 0, Left = 10 * scale } };
            homeBtn.Clicked += HomeBtnFunc;
            // The four views go into the grid without row or column settings, so they overlap; the
            // order they are added in sets the stacking, with the background at the bottom.
            g.Children.Add(btmBar);
            g.Children.Add(showNextEx);
            g.Children.Add(title);
            g.Children.Add(homeBtn);
        }

        public void showNextBtn()
        {
            if (tipBool)
            {
                // When the flag is set, the button is lifted 75*scale above the bar's bottom edge;
                // at scale 1 its bottom margin is 75 and its right margin 15.
                showNextEx.Margin = new Thickness { Top = 0, Right = 15 * scale, Bottom = 75 * scale, Left = 0 };
            }
            else
            {
                showNextEx.Margin = new Thickness { Top = 0, Right = 15 * scale, Bottom = 0, Left = 0 };
            }
            showNextEx.IsVisible = true;
        }

        void showNextExFunct(object sender, EventArgs e)
        {
            Globals.mp.NextPart();
        }

        void HomeBtnFunc(object sender, EventArgs e)
        {
            // PopPart runs before getThemesAsync.
            Globals.mp.PopPart();
            Globals.mp.getThemesAsync();
        }
    }
}
