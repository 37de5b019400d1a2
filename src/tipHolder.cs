/*
 * Lays out a tip box at the bottom of a given grid, with a font size that depends on the tip's
 * length. When a sound path is given, it also adds a sound button that plays that sound on tap. On
 * Android the sound is resolved to a local media file and handed to a platform sound service;
 * elsewhere it plays through the shared hint player. If playback throws, an alert is shown
 * instead.
 */
using System;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;


namespace HejSvenska4
{
    public class TipHolder
    {
        Plugin.SimpleAudioPlayer.ISimpleAudioPlayer player;
        static Plugin.SimpleAudioPlayer.ISimpleAudioPlayer hintSnd;
        IFileHelper ifh = DependencyService.Get<IFileHelper>();
        IPlaySimpleSound ipSS = DependencyService.Get<IPlaySimpleSound>();
        private Forms9Patch.Label lbl;

        public TipHolder()
        {

        }

        public void AddTip(Grid gr, String tipStr, String tipStrUrl)
        {
            double scale = Globals.getScale();

            // Both players are set here, so playSound on other platforms depends on AddTip having
            // run first. One hint player serves every tip.
            player = CrossSimpleAudioPlayer.Current;
            hintSnd ??= CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();

            Grid grTip = new Grid
            {
                Margin = new Thickness(0, 0, 0, 5 * scale),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Fill
            };

            Forms9Patch.Frame frTip = new Forms9Patch.Frame
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(10 * scale, 5 * scale, 5 * scale, 5 * scale),
                BackgroundColor = Color.White,
                OutlineColor = Color.Silver,
                OutlineRadius = (float)(5 * scale),
                OutlineWidth = (float)(2 * scale),
            };

            // Longer tips get smaller text: a 60-character tip is over 40 but not over 80, so it
            // gets 14 * scale; one over 80 gets 12 * scale.
            double fSize = 16 * scale;

            if (tipStr.Length > 80)
            {
                fSize = 12 * scale;
            }
            else if (tipStr.Length > 40)
            {
                fSize = 14 * scale;
            }

            lbl = new Forms9Patch.Label
            {
                Text = tipStr,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = fSize
            };

            frTip.Content = lbl;

            grTip.Children.Add(frTip);

            // Only a path of three or more characters adds a sound button, so an empty or very
            // short string gives a text-only tip.
            if (tipStrUrl.Length > 2)
            {
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (s, e) =>
                {
                    try
                    {
                        playSound(tipStrUrl);
                    }
                    catch (Exception)
                    {
                        Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
                    }
                };

                Image bubbleBtn = new Image
                {
                    Source = ImageSource.FromResource("HejSvenska4.Interface.sound.png"),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 70 * scale,
                    WidthRequest = 70 * scale
                };
                bubbleBtn.GestureRecognizers.Add(tapGestureRecognizer);


                // The right margins on the frame and the label leave room for the sound button,
                // which sits at the end of the same grid cell.
                frTip.Margin = new Thickness(10 * scale, 0, 40 * scale, 0);
                lbl.Margin = new Thickness(0, 0, 30 * scale, 0);


                grTip.Children.Add(bubbleBtn);
            }

            gr.Children.Add(grTip);

        }

        void playSound(String snUrl)
        {


            if (Globals.isAndroid)
            {
                // Keeps the part after the first "snds/". A path without it makes index 1 out of
                // range, and the tap handler's catch turns that into the alert.
                String fn = snUrl.Split(new string[] { "snds/" }, StringSplitOptions.None)[1];
                String path = ifh.GetLocalFilePath("Hej4_Media/" + fn);

                ipSS.initPlayers(path);
            }
            else
            {
                // hintSnd is static, so every tip reloads and plays through the same player.
                hintSnd.Load(snUrl);
                hintSnd.Play();
            }
        }
    }


}
