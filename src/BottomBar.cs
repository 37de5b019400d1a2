using System;
using Xamarin.Forms;

namespace HejSvenska4
{
    public class BottomBar
    {
        double scale;
        Image btmBar, showNextEx;
        Label title;
        ImageButton homeBtn;
        bool tipBool;
        public BottomBar()
        {
        }

        /// <summary>
        /// The Grid children are added in order, so the title and the home button sit above the bar
        /// image.
        /// </summary>
        public void AddBottomBar(Grid g, bool tipsBool)
        {
            tipBool = tipsBool;
            scale = Globals.getScale();
            btmBar = new Image { Source = ImageSource.FromResource("HejSvenska4.Interface.bottom_bar2.jpg", null), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End, HeightRequest = 70 * scale, Aspect = Aspect.Fill };
            title = new Label { Text = "Hej Svenska Elevboken del 4", VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.CenterAndExpand, FontFamily = "HejSvenska4.Resources.Fonts." + Globals.mainFont + ".ttf", TextColor = Globals.txtCol, FontSize = 24 * scale };
            this.showNextEx = new Image { Source = ImageSource.FromResource("HejSvenska4.Interface.ex_btn.png", null), HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, HeightRequest = 50 * scale, WidthRequest = 50 * scale, Margin = new Thickness { Top = 0, Right = 15 * scale, Bottom = 0, Left = 0 } };
            // This local ImageButton hides the field of the same name, so the one added to the
            // grid and wired to the click handler is not the Image that showNextBtn changes.
            ImageButton showNextEx = new ImageButton { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, HeightRequest = 70 * scale, WidthRequest = 70 * scale, Margin = new Thickness { Top = 0, Right = 10 * scale, Bottom = 0, Left = 0 }, BackgroundColor = Color.Transparent };
            showNextEx.Source = ImageSource.FromResource("HejSvenska4.Interface.ex_btn.png", null);
            showNextEx.Clicked += showNextExFunct;
            homeBtn = new ImageButton { BackgroundColor = Color.Transparent, Source = ImageSource.FromResource("HejSvenska4.Interface.home_btn.png", null), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End, HeightRequest = 70 * scale, WidthRequest = 70 * scale, Margin = new Thickness { Top = 0, Right = 0, Bottom = 0, Left = 10 * scale } };
            homeBtn.Clicked += HomeBtnFunc;
            g.Children.Add(btmBar);
            g.Children.Add(showNextEx);
            g.Children.Add(title);
            g.Children.Add(homeBtn);
        }

        public void showNextBtn()
        {
            // When a tip is shown, the margin lifts the button 75×scale, the same offset the
            // next-page button in M6 uses.
            if (tipBool)
            {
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
            PopupPage exLayer = new PopupPage(Globals.pageNumb[Globals.page]);
            Application.Current.MainPage.Navigation.PushAsync(exLayer);
        }

        /// <summary>
        /// The last two history entries are dropped before going home. If there are fewer than two,
        /// RemoveAt throws.
        /// </summary>
        void HomeBtnFunc(object sender, EventArgs e)
        {
            Globals.historyTrack.RemoveAt(Globals.historyTrack.Count - 1);
            Globals.historyTrack.RemoveAt(Globals.historyTrack.Count - 1);
            Application.Current.MainPage.Navigation.PushAsync(new M1());
        }
    }
}
