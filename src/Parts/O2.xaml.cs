/*
 * Runs a picture quiz defined by an XElement: each page element gives a subject image, optional
 * sounds and answer texts, of which the first listed counts as correct. The constructor adds the
 * top bar, an optional tip, the bottom bar and the PokalHolder, then initPart parses every page
 * into pages and calls setQuest, which draws page pageCount with its answers shuffled. A tap on an
 * answer runs checkCorrect, which scores it and either redraws the same page or moves on, at once
 * or after a sound ends through SoundFinished. Once every page is answered, showNextEx shows the
 * pokal and the next button.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using System.Xml.Linq;


namespace HejSvenska4.Parts {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class O2 : ContentPage {

        /// <summary>
        /// The specs element passed to the constructor; initPart reads its page elements.
        /// </summary>
        XElement mainDoc;
        /// <summary>
        /// The answer frame tapped last; checkCorrect reads its ClassId and colors it.
        /// </summary>
        Frame activeFrame;
        string mediaUrl;

        TopBar tb = new TopBar();
        BottomBar bb = new BottomBar();
        TipHolder th = new TipHolder();
        PokalHolder ph = new PokalHolder();

        IFileHelper ifh = DependencyService.Get<IFileHelper>();
        IPlaySoundMV ipsMV = DependencyService.Get<IPlaySoundMV>();


        /// <summary>
        /// Player used only off Android; its PlaybackEnded event drives OnPlaybackComplete.
        /// </summary>
        Plugin.SimpleAudioPlayer.ISimpleAudioPlayer O2player;
        bool sndIsPlaying;

        /// <summary>
        /// Index of the page on screen. It and numOfPoints rise only together, on a right answer,
        /// so setQuest is reached only while pageCount is below pages.Count.
        /// </summary>
        int pageCount;

        List<int> pageIndexes;
        List<O2Page> pages;

        int borderWidth;
        int fontSiz;

        double boxW;

        /// <summary>
        /// Equals the number of page elements; when numOfPoints reaches it the exercise ends.
        /// </summary>
        int maxPoints;
        int numOfPoints;

        StackLayout gr;

        TapGestureRecognizer tapGestureRecognizer;
        TapGestureRecognizer sndTap;
        Image sndAct;
        Image snd;

        double scaleFactor;
        double minFont;
        double maxFont;

        bool autoPlaySound;
        /// <summary>
        /// Set only when checkCorrect plays the right-answer sound, so SoundFinished moves on after
        /// that sound and not after a pre-sound or an answer's sample sound.
        /// </summary>
        bool isPlayingCorrSnd;
        /// <summary>
        /// True from a right answer until setQuest runs again; while set, answer taps are ignored.
        /// </summary>
        bool answered;

        /// <summary>
        /// Outer frames of the answers on screen, in shown order; setQuest clears and refills it.
        /// </summary>
        List<Frame> addedAnswers;

        public O2(XElement specs) {
            InitializeComponent();
            mediaUrl = Globals.mediaUrl;
            // The player is created before any sound can play; OnPlaybackComplete fires when it
            // finishes.
            O2player = Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            O2player.PlaybackEnded += OnPlaybackComplete;


            //helpBtn
            var hTap = new TapGestureRecognizer();
            hTap.Tapped += (s, e) => {
                helpClicked();
            };

            //add topbar
            tb.AddTopBar(MainGrid);
            tb.tipsBtn.GestureRecognizers.Add(hTap);

            //addTip
            XElement myTip = specs.Element("tip");
            // showTip tells the bottom bar a tip exists whenever a tip element is present, even
            // when its text is 3 characters or shorter and no TipHolder is added.
            bool showTip = false;
            if (myTip != null) {
                showTip = true;
                string tipSnd = "";
                XElement myTiSnd = specs.Element("tipsound");
                if (myTiSnd != null) {
                    // The tip sound path is mediaUrl plus snds/ plus the element text; it stays
                    // empty when no tipsound element exists.
                    tipSnd = mediaUrl + "snds/" + myTiSnd.Value;
                }
                if (myTip.Value.Length > 3) {
                    th = new TipHolder();
                    th.AddTip(MainGrid, myTip.Value, tipSnd);
                }
            }

            //addBottombar
            bb = new BottomBar();
            bb.AddBottomBar(MainGrid, showTip);

            //add Pokal
            ph = new PokalHolder();
            ph.AddPokal(MainGrid);


            mainDoc = specs;
            pageCount = 0;

            BackgroundColor = Globals.colOvnBack;

            numOfPoints = 0;

            // initPart needs mainDoc and pageCount set above.
            initPart();
        }

        void initPart() {
            borderWidth = 5;
            fontSiz = 10;
            sndIsPlaying = false;

            scaleFactor = Globals.getScale();

            minFont = 12 * scaleFactor;
            maxFont = 18 * scaleFactor;

            // Screens wider than 750 get a border of 10 instead of 5 around each answer.
            if (Globals.mainW > 750) {
                borderWidth = 10;
                fontSiz = 16;
            }
            boxW = ((Globals.mainH - 50) / 4) / Globals.mainDens * 1.5;

            gr = new StackLayout() {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(30 * scaleFactor, 60 * scaleFactor, 30 * scaleFactor, 10)
            };
            stMain.Children.Add(gr);

            pageIndexes = new List<int>();
            pages = new List<O2Page>();

            int counter = 0;

            // Descendants finds page elements at any depth, in document order. setQuest indexes
            // pages[pageCount], so specs needs at least one page.
            foreach (XElement page in mainDoc.Descendants("page")) {
                O2Page tmpPage = new O2Page();

                O2Subject tmpSubject = new O2Subject();
                // A page lacking subject or subject/img throws here, as does an object lacking txt
                // or snd below.
                tmpSubject.Img = page.Element("subject").Element("img").Value;

                tmpPage.O2Subject = tmpSubject;
                tmpPage.PreSnd = "";
                tmpPage.CorrSnd = "";

                if (page.Element("subject").Element("snd") != null) {
                    tmpPage.PreSnd = page.Element("subject").Element("snd").Value;
                }

                XElement corrSnd = page.Element("corrSnd");
                if (corrSnd != null) {
                    tmpPage.CorrSnd = corrSnd.Value;
                }

                tmpPage.O2Objects = new List<O2Object>();
                int cntr = 0;
                foreach (XElement pObj in page.Descendants("object")) {
                    O2Object tmpObject = new O2Object();
                    tmpObject.Txt = pObj.Element("txt").Value;
                    tmpObject.Snd = pObj.Element("snd").Value;
                    // Only the first object of each page is marked correct, so the XML must list
                    // the right answer first; setQuest's shuffle hides that order.
                    if (cntr < 1) {
                        tmpObject.Correct = true;
                    } else {
                        tmpObject.Correct = false;
                    }
                    cntr++;
                    tmpPage.O2Objects.Add(tmpObject);
                }

                pageIndexes.Add(counter);
                pages.Add(tmpPage);

                counter++;
            }

            // One point per page, so maxPoints is the page count.
            maxPoints = counter;
            tb.showPoints(maxPoints);

            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // Taps are ignored while sndIsPlaying is true. Nothing in this page ever sets it
                // to true, so only answered, set by a right answer until the next question is
                // drawn, blocks a tap.
                if (!sndIsPlaying && !answered) {
                    // The sender is the outer answer frame; it turns orange until checkCorrect
                    // recolors it.
                    Frame theFrame = s as Frame;
                    theFrame.BackgroundColor = Color.Orange;
                    activeFrame = theFrame;
                    checkCorrect();
                }
            };


            sndTap = new TapGestureRecognizer();
            // Plays an answer's sample sound; it has no effect on scoring.
            sndTap.Tapped += (s, e) =>
            {
                Image tmpImg = s as Image;

                if (!sndIsPlaying) {
                    try {
                        // The speaker icon's ClassId carries the object's sound name; on Android
                        // the Hej4_Media folder is prefixed for local lookup.
                        string tmpSnd = tmpImg.ClassId;
                        if (Globals.isAndroid) {
                            tmpSnd = "Hej4_Media/" + tmpSnd;
                        }
                        try {
                            playSound(tmpSnd);
                        }
                        catch (Exception) {
                            App.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
                        }
                    }
                    catch (Exception) {
                        App.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
                    }
                }
            };

            addedAnswers = new List<Frame>();
            setQuest();
        }


        /// <summary>
        /// Draws page pageCount: resets the answer flags, plays its pre-sound, and shows the
        /// subject image and one row per answer object.
        /// </summary>
        void setQuest() {
            gr.Children.Clear();
            addedAnswers.Clear();

            isPlayingCorrSnd = false;
            answered = false;

            // Names of 2 characters or fewer count as no sound.
            if (pages[pageCount].PreSnd.Length > 2) {
                try {
                    string tmpSnd = pages[pageCount].PreSnd;
                    if (Globals.isAndroid) {
                        tmpSnd = "Hej4_Media/" + tmpSnd;
                    }
                    try {
                        playSound(tmpSnd);
                    }
                    catch (Exception) {
                        App.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
                    }
                }
                catch (Exception) { }
            }


            string iStr = mediaUrl + "imgs/" + pages[pageCount].O2Subject.Img;
            if (Globals.isAndroid) {
                // On Android images come from local files under Hej4_Media; elsewhere from
                // mediaUrl plus imgs/.
                iStr = ifh.GetLocalFilePath("Hej4_Media/" + pages[pageCount].O2Subject.Img);
            }
            Image img = new Image() {
                Source = iStr
            };

            Forms9Patch.Frame imgF = new Forms9Patch.Frame() {
                WidthRequest = 180 * scaleFactor,
                HeightRequest = 180 * scaleFactor,
                BackgroundColor = Globals.colGray,
                OutlineColor = Color.White,
                OutlineRadius = (float)(10 * scaleFactor),
                OutlineWidth = (float)(10 * scaleFactor),
                HorizontalOptions = LayoutOptions.Center,
                Padding = 12 * scaleFactor,
                Margin = new Thickness(0, 0, 0, 30 * scaleFactor),
                Content = img,
            };
            gr.Children.Add(imgF);

            List<O2Object> holdO2Objects = pages[pageCount].O2Objects;

            // Shuffles the page's own list in place, so a redraw after a wrong answer shows a new
            // order while Correct stays with each object.
            Globals.ShuffleGenericList<O2Object>(holdO2Objects);

            for (int i = 0; i < holdO2Objects.Count; i++) {

                StackLayout mySl = new StackLayout() {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 0, 0, 10 * scaleFactor),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // ClassId holds Correct as "True" or "False" from bool.ToString; checkCorrect and
                // helpClicked compare it with "True".
                Frame fr = new Frame() {
                    BackgroundColor = Color.White,
                    Padding = 0,
                    CornerRadius = 10,
                    HasShadow = false,
                    ClassId = holdO2Objects[i].Correct.ToString(),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                fr.GestureRecognizers.Add(tapGestureRecognizer);

                Frame innerF = new Frame() {
                    BackgroundColor = Color.FromHex("#eee"),
                    Margin = new Thickness(borderWidth, borderWidth, borderWidth, borderWidth),
                    CornerRadius = 8,
                    HasShadow = false,
                    Padding = 10 * scaleFactor
                };
                double txtSiz = getFontSize(holdO2Objects[i].Txt);

                Label lb = new Label() {
                    Text = holdO2Objects[i].Txt,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontFamily = Globals.mainFont,
                    FontSize = txtSiz
                };

                // The sound icon is added only when Snd is longer than 2 characters; its ClassId
                // is the name sndTap plays.
                Image sndImg = new Image() {
                    Source = ImageSource.FromResource("HejSvenska4.Interface.sound.png"),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 60 * scaleFactor,
                    HeightRequest = 59 * scaleFactor,
                    Margin = new Thickness(-30 * scaleFactor, 0, 0, 0),
                    ClassId = holdO2Objects[i].Snd
                };
                sndImg.GestureRecognizers.Add(sndTap);

                innerF.Content = lb;
                fr.Content = innerF;

                mySl.Children.Add(fr);

                if (holdO2Objects[i].Snd.Length > 2) {
                    mySl.Children.Add(sndImg);
                }

                gr.Children.Add(mySl);

                addedAnswers.Add(fr);
            }

        }

        /// <summary>
        /// Worked example with 3 pages and 2 points: a right answer on the third page sets
        /// pageCount and numOfPoints to 3, so the next step is showNextEx instead of setQuest.
        /// </summary>
        async void checkCorrect() {

            if (activeFrame.ClassId == "True") {
                answered = true;
                activeFrame.BackgroundColor = Globals.colGreen;
                pageCount++;
                numOfPoints++;
                updatePoints();
                // Without a pre-sound the page plays a right-answer sound and waits for it to end;
                // with one it waits 2 seconds instead.
                if (pages[pageCount - 1].PreSnd.Length <= 2) {

                    isPlayingCorrSnd = true;

                    string holdSound = "";
                    // CorrSnd is used when longer than 1 character; otherwise the Snd of the
                    // object marked Correct.
                    if (pages[pageCount - 1].CorrSnd.Length > 1) {
                        holdSound = pages[pageCount - 1].CorrSnd;
                    } else {
                        for (int cS = 0; cS < pages[pageCount - 1].O2Objects.Count; cS++) {
                            if (pages[pageCount - 1].O2Objects[cS].Correct) {
                                holdSound = pages[pageCount - 1].O2Objects[cS].Snd;
                            }
                        }
                    }

                    try {
                        string tmpSnd = holdSound;
                        if (Globals.isAndroid) {
                            tmpSnd = "Hej4_Media/" + tmpSnd;
                        }
                        try {
                            playSound(tmpSnd);
                        }
                        catch (Exception err) {
                            App.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas: " + err.Message, "OK");
                            SoundFinished();
                        }
                    }
                    catch (Exception) {
                        if (numOfPoints < maxPoints) {
                            setQuest();
                        } else {
                            showNextEx();
                        }
                    }

                } else {
                    await Task.Delay(2000);

                    if (numOfPoints < maxPoints) {
                        setQuest();
                    } else {
                        showNextEx();
                    }
                }

            } else {
                // Wrong answer: red on the tapped frame and green on the right one. pageCount is
                // unchanged, so setQuest redraws the same page.
                activeFrame.BackgroundColor = Globals.colRed;
                for (int c = 0; c < addedAnswers.Count; c++) {
                    if (addedAnswers[c].ClassId == "True") {
                        addedAnswers[c].BackgroundColor = Globals.colGreen;
                    }
                }

                // The top bar's error handling decides whether the page is redrawn after 2
                // seconds.
                bool doSetQuest = tb.updateErrors();

                if (doSetQuest) {
                    await Task.Delay(2000);
                    setQuest();
                }
            }
        }



        void updatePoints() {
            tb.updatePoints(numOfPoints, maxPoints);
        }

        void showNextEx() {
            ph.ShowPokal();
            bb.showNextBtn();
        }

        /// <summary>
        /// Example: off Android "a.mp3" loads mediaUrl plus "snds/a.mp3"; on Android callers pass
        /// "Hej4_Media/a.mp3", which becomes a local file path for the platform player.
        /// </summary>
        void playSound(string sUrl) {

            if (Globals.isAndroid) {
                string holdS = ifh.GetLocalFilePath(sUrl);

                ipsMV.initPlayers(holdS);
            } else {
                O2player.Load(mediaUrl + "snds/" + sUrl);
                O2player.Play();
            }
        }

        /// <summary>
        /// Returns 16 times scaleFactor for every string, e.g. 24 at scale 1.5; str does not change
        /// the result.
        /// </summary>
        double getFontSize(string str) {
            return 16 * scaleFactor;
        }


        async void OnPlaybackComplete(object sender, EventArgs e) {
            SoundFinished();
        }

        /// <summary>
        /// Runs after any sound ends: clears sndIsPlaying, waits 500 ms, and moves on only after a
        /// right-answer sound.
        /// </summary>
        async void SoundFinished() {
            sndIsPlaying = false;
            await Task.Delay(500);
            if (isPlayingCorrSnd) {
                if (numOfPoints < maxPoints) {
                    setQuest();
                } else {
                    showNextEx();
                }
            }
        }



        /// <summary>
        /// Dims every wrong answer to 30% opacity for 2 seconds, then restores all frames in
        /// addedAnswers.
        /// </summary>
        async void helpClicked() {
            for (int c = 0; c < addedAnswers.Count; c++) {
                if (addedAnswers[c].ClassId != "True") {
                    addedAnswers[c].Opacity = 0.3;
                }
            }
            await Task.Delay(2000);
            for (int c = 0; c < addedAnswers.Count; c++) {
                addedAnswers[c].Opacity = 1;
            }
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            // On Android the sound ends through a "sPlayerMess" message with "Ended" and not
            // through O2player.PlaybackEnded. The subscription is made each time the page is
            // shown and removed in OnDisappearing.
            if (Globals.isAndroid) {
                MessagingCenter.Subscribe<object, string>(this, "sPlayerMess", (sender, arg) => {
                    if (arg == "Ended") {
                        SoundFinished();
                    }
                });
            }
            // Insets MainGrid by the iOS safe area.
            MainGrid.Margin = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<iOS>());
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            if (Globals.isAndroid) {
                MessagingCenter.Unsubscribe<object, string>(this, "sPlayerMess");
            }
        }

    }
}
