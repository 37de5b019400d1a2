/*
 * Plays one lesson movie named by the XML's mov element and lets the learner pause, resume or
 * replay it with a single sound icon. The constructor adds an optional tip and the bottom bar,
 * then starts initPart without awaiting it. initPart waits half a second, picks a remote URL or,
 * on Android, a local file, and then builds the icon pair and the player. The tap handler and
 * OnPlaybackComplete share movieIsPlaying and movieEnded, which together decide whether a tap
 * pauses, resumes or restarts.
 */
using System;
using System.Xml.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Octane.Xamarin.Forms.VideoPlayer;
using Xamarin.Essentials;

namespace HejSvenska4.Parts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class M4 : ContentPage
    {
        string mediaUrl;
        TopBar tb = new TopBar();
        BottomBar bb = new BottomBar();
        TipHolder th = new TipHolder();
        IFileHelper ifh = DependencyService.Get<IFileHelper>();
        /// <summary>
        /// movieIsPlaying is true from the start until a pause or the end of the movie. movieEnded
        /// is true only after Completed fires and before the next tap restarts the movie.
        /// </summary>
        bool movieIsPlaying, movieEnded;
        VideoPlayer vp;
        Image sndAct, snd;
        double scaleFactor;

        public M4(XElement specs)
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
                // A tip text of three characters or fewer adds no tip view, though the bottom bar
                // is still told that a tip element exists.
                if (xTip.Value.Length > 3)
                {
                    th = new TipHolder();
                    th.AddTip(MainGrid, xTip.Value, soundUrl);
                }
            }

            bb = new BottomBar();
            bb.AddBottomBar(MainGrid, tipIt);

            MainGrid.BackgroundColor = Globals.colModelBack;

            // initPart is async void, so the constructor returns before the player exists; vp, snd
            // and sndAct are assigned only after its delay.
            initPart(specs);
        }

        async void initPart(XElement specs)
        {
            await Task.Delay(500);

            var vidUrl = mediaUrl + "movies/" + specs.Element("mov").Value;
            // On Android the movie is read from the local media folder through IFileHelper instead
            // of the movies folder under mediaUrl.
            if (Globals.isAndroid)
            {
                vidUrl = ifh.GetLocalFilePath("Hej4_Media/" + specs.Element("mov").Value);
            }

            movieIsPlaying = true;
            movieEnded = false;

            scaleFactor = Globals.getScale();
            stMain.Margin = new Thickness(0, 50 * scaleFactor, 0, 0);

            TapGestureRecognizer tapBtn = new TapGestureRecognizer();
            // Each tap moves between three states: playing pauses, paused resumes where it
            // stopped, and ended restarts. sndAct is the icon shown while playing and snd the one
            // shown otherwise.
            tapBtn.Tapped += (s, e) =>
            {
                if (movieIsPlaying)
                {
                    snd.IsVisible = true;
                    sndAct.IsVisible = false;
                    vp.Pause();
                    movieIsPlaying = false;
                }
                else
                {
                    // After the movie has ended, the source is cleared before vidUrl is assigned
                    // again, so the player is given the movie anew and starts from the beginning
                    // rather than resuming at the end.
                    if (movieEnded)
                    {
                        vp.Source = "";
                        vp.Source = vidUrl;
                        movieEnded = false;
                        snd.IsVisible = false;
                        sndAct.IsVisible = true;
                        vp.Play();
                        movieIsPlaying = true;
                    }
                    else
                    {
                        snd.IsVisible = false;
                        sndAct.IsVisible = true;
                        vp.Play();
                        movieIsPlaying = true;
                    }
                }
            };

            Grid snbVideo = new Grid()
            {
                Margin = new Thickness(0, 40 * scaleFactor, 0, 0),
            };

            sndAct = new Image
            {
                Source = ImageSource.FromResource("HejSvenska4.Interface.sound_act.png"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 100 * scaleFactor,
                HeightRequest = 99 * scaleFactor,
            };

            snd = new Image
            {
                Source = ImageSource.FromResource("HejSvenska4.Interface.sound.png"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 100 * scaleFactor,
                HeightRequest = 99 * scaleFactor,
            };
            // Both icons share one grid cell at the same size, so only their visibility flags
            // decide which one the learner sees.
            snd.IsVisible = false;

            snbVideo.Children.Add(sndAct);
            snbVideo.Children.Add(snd);

            snd.GestureRecognizers.Add(tapBtn);
            sndAct.GestureRecognizers.Add(tapBtn);

            snbButtons.Children.Add(snbVideo);

            RelativeLayout relParent = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
            };

            double hh = 540;
            try
            {
                // Height keeps the movie's hei:wid ratio at the page's current Width. For hei 540,
                // wid 960 and Width 400 it is 540 × 400 / 960 = 225. A missing element or
                // non-numeric text throws and leaves 540, while a wid of zero throws nothing and
                // yields a non-finite value.
                hh = Convert.ToDouble(specs.Element("hei").Value) * Width / Convert.ToDouble(specs.Element("wid").Value);
            }
            catch (Exception)
            {
            }

            vp = new VideoPlayer()
            {
                DisplayControls = false,
                AutoPlay = true,
                BackgroundColor = Globals.colModelBack,
                FillMode = Constants.FillMode.ResizeAspectFill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = Width,
                HeightRequest = hh,
            };

            relParent.Children.Add(vp,
                    Constraint.RelativeToParent((RelativeLayout parent) =>
                    {
                        return parent.X;
                    }),
                    Constraint.RelativeToParent((RelativeLayout parent) =>
                    {
                        return parent.Y;
                    }),
                    Constraint.RelativeToParent((RelativeLayout parent) =>
                    {
                        return parent.Width;
                    }),
                    Constraint.RelativeToParent((RelativeLayout parent) =>
                    {
                        return parent.Height * 0.75;
                    })
            );
            
            stMain.Children.Add(vp);

            vp.Source = vidUrl;

            vp.Completed += OnPlaybackComplete;
        }

        void showNextEx()
        {
            bb.showNextBtn();
        }

        void OnPlaybackComplete(object sender, EventArgs e)
        {
            // Marking the movie as ended makes the next tap restart it rather than resume. The
            // next button is shown on every completion, including after a replay.
            movieEnded = true;
            snd.IsVisible = true;
            movieIsPlaying = false;
            showNextEx();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            try
            {
                // Clearing the source stops the movie when the page leaves. The catch also covers
                // vp still being null if the page goes before initPart has built the player.
                vp.Source = "";
                vp.Completed -= OnPlaybackComplete;
            }
            catch (Exception)
            {

            }
        }

        void TipsBtn_Clicked(object sender, EventArgs e)
        {
        }
    }
}
