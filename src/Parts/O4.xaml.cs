/*
 * Runs a multiple-choice listening exercise from an XML spec. Each page element gives a prompt
 * sound, optional prompt text and a list of object choices, and the first choice of each page is
 * the right one. initPart parses all pages and setQuest draws the current page with its choices
 * shuffled. A shared tap handler passes the tapped frame to checkCorrect, which either advances to
 * the next page or reports an error to the top bar. The end of a sound reaches SoundFinished,
 * which either shows the sound button again or, after a post-answer sound, moves on; the flags
 * sndIsPlaying, CorrSndPlaying and answered, shared by these handlers, decide when taps count.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace HejSvenska4.Parts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class O4 : ContentPage
    {

        /// <summary>
        /// The whole spec element; initPart, setQuest and addHintVideo read pages, the hint video,
        /// the page image and the video size from it.
        /// </summary>
        XElement mainDoc;
        /// <summary>
        /// The choice frame tapped last; checkCorrect judges the answer by its ClassId.
        /// </summary>
        Frame activeFrame;
        string mediaUrl;
        ISimpleAudioPlayer player;
        /// <summary>
        /// Set by playSound and playCorrSound and cleared only in SoundFinished; while it is true,
        /// taps on the sound button and on choices do nothing.
        /// </summary>
        bool sndIsPlaying;
        /// <summary>
        /// Index into pages of the page on screen. It rises only with numOfPoints on a right
        /// answer, so the two stay equal, and after the last page it equals pages.Count and no
        /// longer indexes a page.
        /// </summary>
        int pageCount;
        List<int> pageIndexes;
        List<O4Page> pages;
        /// <summary>
        /// maxPoints is the number of parsed pages, so each page is worth one point.
        /// </summary>
        int borderWidth, fontSiz, maxPoints;
        Grid gr;
        TapGestureRecognizer tapGestureRecognizer;
        /// <summary>
        /// snd lies over sndAct in the same grid cell, so hiding snd while a sound plays shows
        /// sndAct beneath it. Both stay null when hideSnd is set, which is why they are
        /// null-checked before use.
        /// </summary>
        Image sndAct, snd;
        Double scaleFactor;
        StackLayout questStack;
        int numOfPoints;
        Frame hintFrame;
        bool hasHintVid;
        string pgsImg;
        Octane.Xamarin.Forms.VideoPlayer.VideoPlayer vp;
        double minFont, maxFont;
        bool hasPageImg, hideSnd, playSndAfterCorr, autoPlaySnd;
        string vidUrl;
        ISimpleAudioPlayer corrPlayer;
        /// <summary>
        /// Tells SoundFinished that the sound that ended came from playCorrSound, so the page
        /// should advance rather than just show the sound button again.
        /// </summary>
        bool CorrSndPlaying;
        bool answered;
        TopBar tb = new TopBar();
        BottomBar bb = new BottomBar();
        TipHolder th = new TipHolder();
        PokalHolder ph = new PokalHolder();

        IFileHelper ifh = DependencyService.Get<IFileHelper>();
        IPlaySoundMV ipsMV = DependencyService.Get<IPlaySoundMV>();

        /// <summary>
        /// hideSnd, autoPlaySnd, playSndAfterCorr and mainDoc are all set before initPart runs at
        /// the end, because initPart and the setQuest it calls read them.
        /// </summary>
        public O4(XElement specs)
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            mediaUrl = Globals.mediaUrl;
            TapGestureRecognizer hTap = new TapGestureRecognizer();
            hTap.Tapped += (s, e) =>
            {
                helpClicked();
            };
            Globals.showHint = false;
            // Same length test that initPart uses to decide whether to build the hint video.
            if (specs.Element("hintVideo").Value.Length > 2) Globals.showHint = true;
            XElement tip = specs.Element("tip");
            bool hasTip = false;
            if (tip != null)
            {
                hasTip = true;
                string tipSnd = "";
                XElement tipsound = specs.Element("tipsound");
                if (tipsound != null) tipSnd = mediaUrl + "snds/" + tipsound.Value;
                // A tip text of three characters or fewer adds no tip view, yet hasTip stays true
                // and the bottom bar is still built with it.
                if (tip.Value.Length > 3)
                {
                    th = new TipHolder();
                    th.AddTip(MainGrid, tip.Value, tipSnd);
                }
            }
            tb.AddTopBar(MainGrid);
            tb.tipsBtn.GestureRecognizers.Add(hTap);
            XElement xhideSnd = specs.Element("hideSnd");
            hideSnd = false;
            // With the sound button hidden, a second player is created and its end event also
            // leads to SoundFinished.
            if (xhideSnd != null && specs.Element("hideSnd").Value == "1")
            {
                corrPlayer = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
                corrPlayer.PlaybackEnded += OnPlaybackCorrComplete;
                hideSnd = true;
            }
            autoPlaySnd = false;
            if (specs.Element("autoplaySound") != null && specs.Element("autoplaySound").Value == "1") autoPlaySnd = true;
            XElement xplaysnd = specs.Element("playSndAfterCorr");
            playSndAfterCorr = false;
            if (xplaysnd != null && specs.Element("playSndAfterCorr").Value == "1") playSndAfterCorr = true;
            bb = new BottomBar();
            bb.AddBottomBar(MainGrid, hasTip);
            ph = new PokalHolder();
            ph.AddPokal(MainGrid);
            mainDoc = specs;
            pageCount = 0;
            BackgroundColor = Globals.colOvnBack;
            numOfPoints = 0;
            initPart();
        }

        void initPart()
        {
            borderWidth = 5; fontSiz = 10;
            // scaleFactor multiplies every size, margin and font bound below.
            scaleFactor = Globals.getScale();
            minFont = 12 * scaleFactor;
            maxFont = 18 * scaleFactor;
            CorrSndPlaying = false;
            sndIsPlaying = false; hasHintVid = false; hasPageImg = false;
            stMain.Margin = new Thickness(0, 60 * scaleFactor, 0, 0);
            // The shared player; its PlaybackEnded handler is attached in OnAppearing, not here.
            player = CrossSimpleAudioPlayer.Current;
            // Wider screens (mainW over 750) get thicker choice borders.
            if (Globals.mainW > 750) { borderWidth = 10; fontSiz = 16; }
            Grid gr = new Grid();
            gr.Margin = new Thickness(0, 20 * scaleFactor, 0, 0);
            if (!hideSnd)
            {
                TapGestureRecognizer sndTap = new TapGestureRecognizer();
                sndTap.Tapped += (s, e) => {
                    if (!sndIsPlaying)
                    {
                        // pages[pageCount] is read at tap time, so the button always plays the
                        // prompt of the page on screen.
                        string sPath = mediaUrl + "snds/" + pages[pageCount].Snd;
                        if (Globals.isAndroid)
                        {
                            // On Android the path stays relative here and is turned into a local
                            // file path inside playSound.
                            sPath = "Hej4_Media/" + pages[pageCount].Snd;
                        }
                        try
                        {
                            playSound(sPath);
                        }
                        catch (Exception ex)
                        {
                            Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
                        }
                    }
                };
                sndAct = new Image
                {
                    Source = ImageSource.FromResource("HejSvenska4.Interface.sound_act.png"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 100 * scaleFactor,
                    HeightRequest = 99 * scaleFactor
                };

                snd = new Image
                {
                    Source = ImageSource.FromResource("HejSvenska4.Interface.sound.png"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 100 * scaleFactor,
                    HeightRequest = 99 * scaleFactor
                };
                gr.Children.Add(sndAct); gr.Children.Add(snd);
                stMain.Children.Add(gr);
                // Only the upper image, snd, takes taps; sndAct under it is display only.
                snd.GestureRecognizers.Add(sndTap);
            } else stMain.Margin = new Thickness(0, 100 * scaleFactor, 0, 0);
            questStack = new StackLayout { Margin = new Thickness(15 * scaleFactor, 0, 15 * scaleFactor, 0), VerticalOptions = LayoutOptions.FillAndExpand };
            stMain.Children.Add(questStack);
            try
            {
                // A missing hintVideo or pagesImg element throws here; the empty catch leaves the
                // matching flag false.
                if (mainDoc.Element("hintVideo").Value.Length > 2)
                {
                    hasHintVid = true;
                    addHintVideo(mainDoc.Element("hintVideo").Value);
                }
            }
            catch (Exception ex) { }
            try
            {
                if (mainDoc.Element("pagesImg").Value.Length > 2)
                {
                    hasPageImg = true;
                    pgsImg = mainDoc.Element("pagesImg").Value;
                }
            }
            catch (Exception ex) { }
            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // Taps on choices are ignored while any prompt sound or post-answer sound is
                // playing, and from a right answer until the next page is drawn (for good after
                // the last page). This keeps the page from advancing twice or being rebuilt
                // mid-sound.
                if (!sndIsPlaying && !answered)
                {
                    // The recognizer is attached only to the outer choice frames built in
                    // setQuest, so the sender is always one of them.
                    var f = s as Frame;
                    f.BackgroundColor = Color.Orange;
                    activeFrame = f;
                    checkCorrect();
                }
            };
            pageIndexes = new List<int>();
            pages = new List<O4Page>();
            int ind = 0;
            foreach (var el in mainDoc.Descendants("page"))
            {
                var op = new O4Page();
                op.Snd = el.Element("subject").Element("snd").Value;
                op.Txt = el.Element("subject").Element("txt").Value;
                op.O4QuestObjects = new List<O4QuestObject>();
                int subind = 0;
                foreach (var seg in el.Descendants("object"))
                {
                    var qo = new O4QuestObject();
                    qo.Txt = seg.Element("txt").Value;
                    // The first object of each page is marked correct and the rest wrong. For a
                    // page with three objects the flags are true, false, false, and setQuest later
                    // shuffles them so the position gives nothing away.
                    if (subind < 1) qo.correct = true; else qo.correct = false;
                    subind++;
                    op.O4QuestObjects.Add(qo);
                }
                pageIndexes.Add(ind);
                pages.Add(op);
                ind++;
            }
            // ind has counted the pages, so maxPoints equals pages.Count.
            maxPoints = ind;
            tb.showPoints(maxPoints);
            setQuest();
        }

        void setQuest()
        {
            // Clearing answered lets choice taps count again on the newly drawn page.
            answered = false;
            questStack.Children.Clear();
            if (pages[pageCount].Txt.Length > 1)
            {
                Frame f = new Frame { HasShadow = false, Margin = new Thickness(0, 0, 0, 15 * scaleFactor), BorderColor = Color.FromHex("#eee") };
                string label = pages[pageCount].Txt;
                // Text such as "*R*hus*-R*" becomes "<font color='red'>hus</font>", which the
                // label shows in red through HtmlText.
                label = label.Replace("*R*", "<font color='red'>");
                label = label.Replace("*-R*", "</font>");
                Forms9Patch.Label sl = new Forms9Patch.Label
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    HorizontalTextAlignment = TextAlignment.Center,
                    MinFontSize = minFont,
                    FontSize = maxFont,
                    MaxLines = 2,
                    HtmlText = label,
                    FontFamily= "HejSvenska4.Resources.Fonts." + Globals.mainFont + ".ttf",
                };
                f.Content = sl;
                questStack.Children.Add(f);
            }
            List<O4QuestObject> aQuest = pages[pageCount].O4QuestObjects;
            Random rnd = new Random();
            // A Fisher–Yates shuffle done in place on the page's own list, so the stored order
            // changes on every draw, including a redraw after a reset. With three items, i=2 swaps
            // slot 2 with a random k from 0 to 2, then i=1 swaps slot 1 with k 0 or 1.
            for (int i = aQuest.Count - 1; i > 0; i--)
            {
                int k = rnd.Next(i + 1);
                var value = aQuest[k];
                aQuest[k] = aQuest[i];
                aQuest[i] = value;
            }
            for (int i = 0; i < aQuest.Count; i++)
            {
                // ClassId holds the bool as "True" or "False", the string that checkCorrect
                // compares against.
                Frame mF = new Frame { BackgroundColor = Color.White, Padding = 0, CornerRadius = 10, HasShadow = false, ClassId = aQuest[i].correct.ToString() };
                mF.GestureRecognizers.Add(tapGestureRecognizer);
                Frame f = new Frame { BackgroundColor = Color.FromHex("#eee"), Margin = new Thickness(borderWidth, borderWidth, borderWidth, borderWidth), CornerRadius = 8, HasShadow = false, Padding = 10 * scaleFactor };
                Forms9Patch.Label l = new Forms9Patch.Label
                {
                    Text = aQuest[i].Txt,
                    HorizontalOptions = LayoutOptions.Fill,
                    HorizontalTextAlignment = TextAlignment.Center,
                    MinFontSize = minFont,
                    FontSize = maxFont,
                    FontFamily = "HejSvenska4.Resources.Fonts." + Globals.mainFont + ".ttf",
                };
                // The outer frame is kept on the choice so checkCorrect can paint the right answer
                // green after a wrong tap.
                aQuest[i].myFrame = mF;
                f.Content = l;
                mF.Content = f;
                questStack.Children.Add(mF);
            }
            if (hasPageImg)
            {
                // The same pgsImg is shown on every page; only the sound, text and choices change.
                Frame fIm = new Frame { BackgroundColor = Color.White, Padding = 0, CornerRadius = 10, HasShadow = false, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, 10 * scaleFactor, 0, 0), HeightRequest = 180 * scaleFactor, WidthRequest = 230 * scaleFactor };
                Frame fm = new Frame { BackgroundColor = Globals.colGray, CornerRadius = 8, HasShadow = false, Margin = new Thickness(borderWidth, borderWidth, borderWidth, borderWidth), Padding = 0 };
                string imgUrl = mediaUrl + "imgs/" + pgsImg;
                if (Globals.isAndroid)
                {
                    imgUrl = ifh.GetLocalFilePath("Hej4_Media/" + pgsImg);
                }
                Image img = new Image { Source = imgUrl };
                fm.Content = img;
                fIm.Content = fm;
                questStack.Children.Add(fIm);
            }
            string sPath = mediaUrl + "snds/" + pages[pageCount].Snd;
            if (Globals.isAndroid)
            {
                sPath = "Hej4_Media/" + pages[pageCount].Snd;
            }
            // Autoplay sets sndIsPlaying, so the choices stay locked until the prompt sound ends.
            if (autoPlaySnd)
            {
                try
                {
                    playSound(sPath);
                }
                catch (Exception ex)
                {
                    Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
                }
            }
        }

        async void addHintVideo(string url)
        {
            // Width is read after this pause; before the page has been laid out, Xamarin.Forms
            // reports a width of -1.
            await Task.Delay(500);
            TapGestureRecognizer closeTap = new TapGestureRecognizer();
            closeTap.Tapped += (s, e) =>
            {
                hintFrame.IsVisible = false;
                vp.Pause();
            };
            hintFrame = new Frame
            {
                Margin = new Thickness(15, 20, 15, 50),
                Padding = new Thickness(5, 5, 5, 5),
            };
            StackLayout st = new StackLayout { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };
            Image close = new Image
            {
                Source = ImageSource.FromResource("HejSvenska4.Interface.CloseButton1.png"),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 90 * scaleFactor,
                HeightRequest = 89 * scaleFactor,
            };
            close.GestureRecognizers.Add(closeTap);
            XElement xsize = mainDoc.Element("wid");
            double vidW = Width - 50 * scaleFactor;
            double vidH = vidW;
            if (xsize != null)
            {
                // The height keeps the spec's aspect ratio: with wid 16, hei 9 and vidW 300, vidH
                // is 9 * 300 / 16 = 168.75. Only wid is checked for presence; without it the video
                // is square.
                vidH = Convert.ToDouble(mainDoc.Element("hei").Value) * vidW / Convert.ToDouble(mainDoc.Element("wid").Value);
            }
            vp = new Octane.Xamarin.Forms.VideoPlayer.VideoPlayer
            {
                DisplayControls = true,
                AutoPlay = false,
                BackgroundColor = Color.White,
                FillMode = Octane.Xamarin.Forms.VideoPlayer.Constants.FillMode.ResizeAspectFill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = vidW,
                HeightRequest = vidH,
            };
            // On iOS the video streams from the movies folder under mediaUrl; on Android it comes
            // from a local file.
            vidUrl = mediaUrl + "movies/" + url;
            if (Globals.isAndroid)
            {
                vidUrl = ifh.GetLocalFilePath("Hej4_Media/" + url);
            }
            vp.Source = vidUrl;
            st.Children.Add(close); st.Children.Add(vp);
            hintFrame.Content = st;
            MainGrid.Children.Add(hintFrame);
            // The frame is added hidden and shown only by helpClicked.
            hintFrame.IsVisible = false;
        }

        async void checkCorrect()
        {
            if (activeFrame.ClassId == "True")
            {
                activeFrame.BackgroundColor = Globals.colGreen;
                answered = true;
                if (snd != null) snd.IsVisible = false;
                // pageCount moves on before any pause or sound, so the page just answered is
                // pages[pageCount - 1] from here on.
                pageCount++;
                numOfPoints++;
                updatePoints();
                if (!playSndAfterCorr)
                {
                    // answered stays true through this two-second pause, so further taps are
                    // ignored until setQuest redraws.
                    await Task.Delay(2000);
                    // With three pages, the third right answer brings numOfPoints to 3, which is
                    // not below 3, so showNextEx runs and setQuest is never called with pageCount
                    // 3.
                    if (numOfPoints < maxPoints)
                    {
                        if (snd != null) snd.IsVisible = true;
                        setQuest();
                    }
                    else
                        showNextEx();
                }
                else
                {
                    string sPath = mediaUrl + "snds/" + pages[pageCount - 1].Snd;
                    if (Globals.isAndroid)
                    {
                        sPath = "Hej4_Media/" + pages[pageCount - 1].Snd;
                    }
                    try
                    {
                        playCorrSound(sPath);
                    }
                    catch (Exception ex)
                    {
                        Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
                        // No sound, so no end comes: the page moves on from here.
                        SoundFinished();
                    }
                }
            }
            else
            {
                // A wrong tap does not set answered, so the player may tap again, and each wrong
                // tap calls updateErrors once more.
                activeFrame.BackgroundColor = Globals.colRed;
                // Every choice flagged correct is painted green; parsing flags exactly one per
                // page.
                for (int i = 0; i < pages[pageCount].O4QuestObjects.Count; i++)
                {
                    if (pages[pageCount].O4QuestObjects[i].correct)
                    {
                        pages[pageCount].O4QuestObjects[i].myFrame.BackgroundColor = Globals.colGreen;
                    }
                }
                // When updateErrors returns true, the same page is redrawn after two seconds with
                // a fresh shuffle, since pageCount has not changed. Otherwise the red and green
                // marks stay.
                bool reset = tb.updateErrors();
                if (reset)
                {
                    await Task.Delay(2000);
                    setQuest();
                }

            }
        }

        void updatePoints()
        {
            tb.updatePoints(numOfPoints, maxPoints);
        }

        /// <summary>
        /// Plays a prompt sound. CorrSndPlaying is cleared so that SoundFinished only shows the
        /// button again. On Android the file is resolved and handed to ipsMV, and its end arrives
        /// as the "sPlayerMess" message subscribed in OnAppearing.
        /// </summary>
        void playSound(string sUrl)
        {
            CorrSndPlaying = false;
            if (snd != null) snd.IsVisible = false;
            if (Globals.isAndroid)
            {
                var res = ifh.GetLocalFilePath(sUrl);
                ipsMV.initPlayers(res);
            }
            else
            {
                player.Load(sUrl);
                player.Play();
            }
            sndIsPlaying = true;
        }

        /// <summary>
        /// Like playSound, but it sets CorrSndPlaying so that the end of this sound advances the
        /// page in SoundFinished.
        /// </summary>
        void playCorrSound(string sUrl)
        {
            CorrSndPlaying = true;
            try
            {
                // snd is null when hideSnd is set; the empty catch lets the sound play anyway.
                snd.IsVisible = false;
            }
            catch (Exception ex)
            {

            }
            if (Globals.isAndroid)
            {
                var res = ifh.GetLocalFilePath(sUrl);
                ipsMV.initPlayers(res);
            }
            else
            {
                player.Load(sUrl);
                player.Play();
            }
            sndIsPlaying = true;
        }

        async void helpClicked()
        {
            try
            {
                // vp and hintFrame exist only after addHintVideo has finished its delay. Before
                // then, or with no hint video, the access throws into the empty catch and the tap
                // does nothing.
                hintFrame.IsVisible = true;
                // The source is blanked and set again, then play starts half a second later.
                vp.Source = "";
                vp.Source = vidUrl;
                await Task.Delay(500);
                vp.Play();
            }
            catch (Exception ex) { }
        }

        
        void showNextEx()
        {
            // Runs once all pages are answered: ph.ShowPokal is called and the bottom bar's next
            // button appears.
            ph.ShowPokal();
            bb.showNextBtn();
        }

        void OnPlaybackComplete(object sender, EventArgs e)
        {
            SoundFinished();
        }

        void OnPlaybackCorrComplete(object sender, EventArgs e)
        {
            SoundFinished();
        }

        /// <summary>
        /// Single end point for every sound, whether the iOS player, the second player or the
        /// Android message reports it.
        /// </summary>
        void SoundFinished()
        {
            if (CorrSndPlaying)
            {
                sndIsPlaying = false;
                CorrSndPlaying = false;
                // The same guard as in checkCorrect keeps setQuest from indexing pages past the
                // last page.
                if (numOfPoints < maxPoints)
                {
                    setQuest();
                }
                else
                    showNextEx();
            }
            else
            {
                // A prompt sound has ended: the sound button comes back and taps count again.
                if (snd != null) snd.IsVisible = true;
                sndIsPlaying = false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (Globals.isAndroid)
            {
                MessagingCenter.Unsubscribe<object, string>(this, "sPlayerMess");
            }
            // Drops the handler that OnAppearing adds, so each appearance leaves exactly one
            // handler attached.
            try { player.PlaybackEnded -= OnPlaybackComplete; }
            catch { }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The sound-end handlers that OnDisappearing drops are added again on every
            // appearance, the first one included.
            if (Globals.isAndroid)
            {
                MessagingCenter.Subscribe<object, string>(this, "sPlayerMess", (sender, arg) =>
                {
                    if (arg == "Ended") SoundFinished();
                });
            }
            player.PlaybackEnded += OnPlaybackComplete;
        }
    }
}
