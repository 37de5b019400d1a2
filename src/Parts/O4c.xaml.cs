/*
 * Runs a listening quiz built from an XML spec, where each page element supplies a sound and a set
 * of text answers and the first answer listed is the right one. The constructor reads option flags
 * and adds the shared bars, then initPart turns every page into an O4Page, and setQuest shows the
 * current page with its answers shuffled into tappable frames. A tap goes to checkCorrect, which
 * scores it and then either waits two seconds or plays the page's sound before moving on.
 * SoundFinished, reached from player events or Android messages, resumes that flow. The
 * sndIsPlaying, CorrSndPlaying and answered flags are shared by these paths to block taps and to
 * tell which sound ended.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using System.Threading.Tasks;
using Octane.Xamarin.Forms.VideoPlayer;
using Plugin.SimpleAudioPlayer;

namespace HejSvenska4.Parts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class O4c : ContentPage
	{
        /// <summary>
        /// The spec passed to the constructor: initPart reads the pages, hintVideo and pagesImg
        /// from it, and addHintVideo reads wid and hei.
        /// </summary>
        XElement mainDoc;

        TopBar tb = new TopBar();
        BottomBar bb = new BottomBar();
        TipHolder th = new TipHolder();
        PokalHolder ph = new PokalHolder();

        /// <summary>
        /// The answer frame tapped last; it is set just before checkCorrect, which reads its
        /// ClassId.
        /// </summary>
        Frame activeFrame;

        string mediaUrl;

        /// <summary>
        /// The plugin's shared Current player, used for playback off Android; its PlaybackEnded
        /// handler is attached in OnAppearing.
        /// </summary>
        ISimpleAudioPlayer player;
        /// <summary>
        /// True from the start of playSound or playCorrSound until SoundFinished; both tap handlers
        /// refuse input while it is set.
        /// </summary>
        bool sndIsPlaying;

        IFileHelper ifh = DependencyService.Get<IFileHelper>();

        IPlaySoundMV ipsMV = DependencyService.Get<IPlaySoundMV>();

        /// <summary>
        /// Index of the current page. It grows by one per right answer, together with numOfPoints,
        /// so the two are always equal.
        /// </summary>
        int pageCount;
        List<int> pageIndexes;
        List<O4Page> pages;
        int borderWidth;
        int fontSiz;
        /// <summary>
        /// Number of page elements, which is also the score needed to finish; new questions are
        /// drawn while numOfPoints is below it.
        /// </summary>
        int maxPoints;
        Grid gr;
        TapGestureRecognizer tapGestureRecognizer;
        /// <summary>
        /// Both sound images sit in the same grid cell with snd on top, so hiding snd while audio
        /// plays uncovers sndAct.
        /// </summary>
        Image sndAct;
        Image snd;
        /// <summary>
        /// Taken from Globals.getScale(); it multiplies every size, margin and font set in code
        /// here.
        /// </summary>
        double scaleFactor;
        StackLayout questStack;
        int numOfPoints;
        Frame hintFrame;
        bool hasHintVid;
        string pgsImg;
        VideoPlayer vp;

        /// <summary>
        /// Bounds given to each answer label as MinFontSize and FontSize: 12 to 18 before scaling.
        /// </summary>
        double minFont;
        double maxFont;
        bool hasPageImg;

        bool hideSnd;
        /// <summary>
        /// When set, a right answer plays the page sound again, and the next page waits for that
        /// sound to end instead of a two-second pause.
        /// </summary>
        bool playSndAfterCorr;

        bool autoPlaySnd;

        string vidUrl;

        ISimpleAudioPlayer corrPlayer;
        /// <summary>
        /// Marks the sound now playing as the after-answer one, so SoundFinished advances the quiz
        /// instead of only restoring the sound button.
        /// </summary>
        bool CorrSndPlaying;
        /// <summary>
        /// Set by a right answer and cleared by setQuest; it blocks both tap handlers in between.
        /// </summary>
        bool answered;


        /// <summary>
        /// Reads the option flags, adds the tip, top bar, bottom bar and PokalHolder to MainGrid,
        /// then builds the quiz through initPart, which needs mainDoc and the flags to be set
        /// first.
        /// </summary>
        public O4c (XElement specs)
		{
			InitializeComponent ();

             On<iOS>().SetUseSafeArea(true);
            mediaUrl = Globals.mediaUrl;

            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                helpClicked();
            };

            Globals.showHint = false;
            // Any value longer than two characters counts as a hint video; initPart applies the
            // same test before building the player.
            if(specs.Element("hintVideo").Value.Length > 2)
            {
                Globals.showHint = true;

            }


            var checkTip = specs.Element("tip");
            bool hasTip = false;
            if(checkTip != null)
            {
                hasTip = true;
                string tSnd = "";
                var checkTSnd = specs.Element("tipsound");
                if(checkTSnd != null)
                {
                    // tSnd stays empty when the spec has no tipsound element.
                    tSnd = mediaUrl + "snds/" + checkTSnd.Value;

                }
                // A tip shorter than four characters is not shown, but hasTip still stays true for
                // the bottom bar.
                if(checkTip.Value.Length > 3)
                {
                    th = new TipHolder();
                    th.AddTip(MainGrid, checkTip.Value, tSnd);
                }
            }

            tb.AddTopBar(MainGrid);
            // The top bar's tips button opens the hint video through helpClicked.
            tb.tipsBtn.GestureRecognizers.Add(tapGestureRecognizer);


            var hSnd = specs.Element("hideSnd");
            hideSnd = false;
            // Only the exact text "1" turns this option on; any other value or a missing element
            // leaves it off, as with autoplaySound and playSndAfterCorr below.
            if(hSnd != null && specs.Element("hideSnd").Value=="1")
            {
                corrPlayer = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
                corrPlayer.PlaybackEnded += OnPlaybackCorrComplete;

                hideSnd = true;
            }

            autoPlaySnd = false;
            if(specs.Element("autoplaySound") != null && specs.Element("autoplaySound").Value == "1")
            {
                autoPlaySnd = true;
            }



            var pSndAc = specs.Element("playSndAfterCorr");
            playSndAfterCorr = false;
            if(pSndAc != null && specs.Element("playSndAfterCorr").Value=="1")
            {
                playSndAfterCorr = true;
            }

            bb = new BottomBar();
            bb.AddBottomBar(MainGrid, hasTip);



            ph = new PokalHolder();
            ph.AddPokal(MainGrid);

            // mainDoc must be set before initPart runs, because initPart reads the page list and
            // the media names from it.
            mainDoc = specs;
            pageCount = 0;

            BackgroundColor = Globals.colOvnBack;
            numOfPoints = 0;

            initPart();
        }

        void initPart()
        {
            borderWidth = 5;
            fontSiz = 10;

            scaleFactor = Globals.getScale();
            minFont = 12 * scaleFactor;
            maxFont = 18 * scaleFactor;

            CorrSndPlaying = false;

            sndIsPlaying = false;
            hasHintVid = false;
            hasPageImg = false;

            // Leaves room under the top bar; when hideSnd is set, the branch below replaces this
            // with a larger margin.
            stMain.Margin = new Thickness(0,60 * scaleFactor,0,0);

            player = CrossSimpleAudioPlayer.Current;

            // Wider screens (Globals.mainW above 750) get answer borders of 10 instead of 5.
            if (Globals.mainW > 750)
            {
                borderWidth = 10;
                fontSiz = 16;
            }


            Grid tGr = new Grid();
            tGr.Margin = new Thickness(0,20 * scaleFactor,0,0);

            if(!hideSnd)
            {
                TapGestureRecognizer sndTap = new TapGestureRecognizer();
                sndTap.Tapped += (s, e) =>
                {
                    // Ignores repeated taps while a sound is already playing, so one playback
                    // can't be restarted over another, and from a right answer until the next
                    // question is drawn (for good after the last page).
                    if (!sndIsPlaying && !answered)
                    {

                        // On Android the sound is a relative path under Hej4_Media, which
                        // playSound turns into a local file path; elsewhere it is a URL under the
                        // media root.
                        string url = mediaUrl + "snds/" + pages[pageCount].Snd;
                        if(Globals.isAndroid)
                        {
                            url = "Hej4_Media/" + pages[pageCount].Snd;
                        }
                        // A failure while starting playback shows an alert instead of ending the
                        // page.
                        try
                        {
                            playSound(url);

                        }
                        catch(Exception ex)
                        {
                            Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
                        }
                    }
                };

                // sndAct is added to the grid before snd, so snd covers it until playSound hides
                // snd.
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
                tGr.Children.Add(sndAct);
                tGr.Children.Add(snd);
                stMain.Children.Add(tGr);
                snd.GestureRecognizers.Add(sndTap);
            }
            else {
                    // With no sound button, the content starts lower, at 100 scaled units rather
                    // than 60.
                    stMain.Margin = new Thickness(0, 100 * scaleFactor, 0, 0);
            }

            //Quest StackLayout
            questStack = new StackLayout {Margin = new Thickness(15*scaleFactor,0,15*scaleFactor,0),
                                          VerticalOptions=LayoutOptions.FillAndExpand};
            stMain.Children.Add(questStack);

            //    adding help video
            try
            {
                // A missing hintVideo or pagesImg element throws here and is swallowed, which
                // leaves that feature off.
                if (mainDoc.Element("hintVideo").Value.Length > 2)
                {
                    hasHintVid = true;
                    addHintVideo(mainDoc.Element("hintVideo").Value);

                }
            }
            catch (Exception ex)
            {
            }

            try
            {
                if (mainDoc.Element("pagesImg").Value.Length > 2)
                {
                    hasPageImg = true;
                    pgsImg = mainDoc.Element("pagesImg").Value;


                }
            }
            catch (Exception ex)
            {
            }



            // A new recognizer for the answer frames. The tips button keeps the instance it was
            // given in the constructor, since only this field is reassigned.
            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // Answer taps are ignored while any sound plays, so the learner hears the prompt
                // through before choosing, and from a right answer until the next question is
                // drawn (for good after the last page), so a page is not scored twice.
                if (!sndIsPlaying && !answered)
                {
                    var thisFrame = s as Frame;
                    // Orange marks the tapped frame until checkCorrect turns it green or red.
                    thisFrame.BackgroundColor = Color.Orange;
                    activeFrame = thisFrame;
                    checkCorrect();
                }

            };


            pageIndexes = new List<int>();
            pages = new List<O4Page>();

            var i = 0;
            // Pages are read in document order. At least one page must exist, since setQuest
            // indexes pages[0].
            foreach (XElement page in mainDoc.Descendants("page"))
            {
                
                O4Page tPage = new O4Page();
                // Every page needs a subject/snd element, and every object needs a txt element.
                tPage.Snd = page.Element("subject").Element("snd").Value;

                tPage.O4QuestObjects = new List<O4QuestObject>();


                var n = 0;
                foreach(XElement o4obj in page.Descendants("object"))
                {
                    //   Adding Object 
                    O4QuestObject tObj = new O4QuestObject();
                    tObj.Txt = o4obj.Element("txt").Value;
                    // The first object of each page is the right answer. The flag travels with the
                    // object through the shuffle, so the order no longer matters afterwards.
                    if(n < 1)
                    {
                        tObj.correct = true;

                    }
                    else {
                        tObj.correct = false;
                    }
                    n++;
                    tPage.O4QuestObjects.Add(tObj);

                }

                pageIndexes.Add(i);
                pages.Add(tPage);
                i++;
            }

            // One point per page: with three pages, the quiz ends when the third right answer
            // lifts numOfPoints to 3.
            maxPoints = i;
            tb.showPoints(maxPoints);

            setQuest();
        }

        void setQuest()
        {
            // Reopens taps for the question being drawn.
            answered = false;
            questStack.Children.Clear();

            // The shuffle works on the page's own list, so a page drawn again after a wrong answer
            // is reshuffled from its last order.
            var aQuest = pages[pageCount].O4QuestObjects;
            Random rng = new Random();

            int n = aQuest.Count;

            // Fisher-Yates shuffle: each step swaps position n with a random index from 0 to n.
            // For three answers, n=2 picks k in 0..2, then n=1 picks k in 0..1; a page with one
            // answer or none is left as it is.
            while(n > 1)
            {
                n--;
                int k = rng.Next(n + 1);
                var value = aQuest[k];
                aQuest[k] = aQuest[n];
                aQuest[n] = value;
            }

            var i = 0;
            foreach (var obj in aQuest)
            {
                // ClassId carries the flag as "True" or "False" (bool.ToString), and checkCorrect
                // compares it against "True".
                var tFrame = new Frame {
                    BackgroundColor = Color.White,
                    Padding = 0,
                    CornerRadius = 10,
                    HasShadow = false,
                    ClassId = aQuest[i].correct.ToString()
                    
                };
                tFrame.GestureRecognizers.Add(tapGestureRecognizer);

                var tempFr = new Frame
                {
                    BackgroundColor = Color.FromHex("#eee"),
                    CornerRadius = 8,
                    Margin = new Thickness(borderWidth, borderWidth, borderWidth, borderWidth),
                    HasShadow = false,
                    Padding = 10 * scaleFactor
                };

                var tLbl = new Forms9Patch.Label
                {
                    Text = aQuest[i].Txt,
                    HorizontalOptions = LayoutOptions.Fill,
                    HorizontalTextAlignment = TextAlignment.Center,
                    MinFontSize = minFont,
                    FontSize = maxFont,
                    FontFamily = "HejSvenska4.Resources.Fonts."+Globals.mainFont+".ttf"
                };


                // The frame is kept so that a wrong answer can highlight the right one.
                aQuest[i].myFrame = tFrame;
                tempFr.Content = tLbl;
                tFrame.Content = tempFr;
                questStack.Children.Add(tFrame);

                i++;
            }

            // The same pagesImg picture appears below the answers on every page.
            if(hasPageImg)
            {

                var picFrame = new Frame
                {
                    BackgroundColor = Color.White,
                    Padding = 0,
                    CornerRadius = 10,
                    HasShadow = false,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 10 * scaleFactor, 0, 0),
                    HeightRequest = 180 * scaleFactor,
                    WidthRequest = 230 * scaleFactor

                };

                var innerFrame = new Frame
                {
                    BackgroundColor = Globals.colGray,
                    CornerRadius = 8,
                    Margin = new Thickness(borderWidth, borderWidth, borderWidth, borderWidth),
                    HasShadow = false,
                    Padding = 0

                };

                var pImageUrl = mediaUrl + "imgs/" + pgsImg;
                if(Globals.isAndroid)
                {
                    // Android loads the image from a local file under Hej4_Media instead of the
                    // media URL.
                    pImageUrl = ifh.GetLocalFilePath("Hej4_Media/" + pgsImg);
                }
                var pImage = new Image {
                    Source = pImageUrl
                };
                innerFrame.Content = pImage;
                picFrame.Content = innerFrame;
                questStack.Children.Add(picFrame);
            }

            var url = mediaUrl + "snds/" + pages[pageCount].Snd;
            if(Globals.isAndroid)
            {
                url = "Hej4_Media/" + pages[pageCount].Snd;
            }

            // Autoplay starts the prompt as each page is shown, which also blocks answer taps
            // until the sound ends.
            if(autoPlaySnd)
            {
                try
                {
                    playSound(url);
                }
                catch(Exception ex)
                {
                    Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
                }
            }
        }

        /// <summary>
        /// Builds the hidden hint overlay. After a half-second wait, it sizes the video from the
        /// page's Width minus 50 scaled units.
        /// </summary>
        async void addHintVideo(string url)
        {
            await Task.Delay(500);

            TapGestureRecognizer closeTap = new TapGestureRecognizer();
            // Closing hides the overlay and pauses the video; helpClicked shows it and starts it
            // again.
            closeTap.Tapped += (s, e) =>
            {
                hintFrame.IsVisible = false;
                vp.Pause();

            };

            hintFrame = new Frame
            {
                Margin = new Thickness(15, 20, 15, 50),
                Padding = new Thickness(5, 5, 5, 5)
            };

            StackLayout sl = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            Image closeBtn = new Image
            {
                Source = ImageSource.FromResource("HejSvenska4.Interface.CloseButton1.png"),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 90 * scaleFactor,
                HeightRequest = 89 * scaleFactor
            };
            closeBtn.GestureRecognizers.Add(closeTap);

            var checkProp = mainDoc.Element("wid");
            var hWidth = this.Width - (50 * scaleFactor);
            double hHeight = hWidth;
            // The height keeps the spec's wid:hei ratio; without wid the video is square. For wid
            // 16, hei 9 and hWidth 300, the height is 9 × 300 / 16 = 168.75.
            if(checkProp != null)
            {
                hHeight = (Convert.ToDouble(mainDoc.Element("hei").Value) * hWidth) / Convert.ToDouble(mainDoc.Element("wid").Value);
            }

            // Adding Video

            vp = new VideoPlayer
            {
                DisplayControls = true,
                AutoPlay = false,
                BackgroundColor = Color.White,
                FillMode = Octane.Xamarin.Forms.VideoPlayer.Constants.FillMode.ResizeAspectFill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = hWidth,
                HeightRequest = hHeight
            };

            // vidUrl is kept so that helpClicked can reload the same source.
            vidUrl = mediaUrl + "movies/" + url;
            if (Globals.isAndroid)
            {
                vidUrl = ifh.GetLocalFilePath("Hej4_Media/" + url);
            }
            vp.Source = vidUrl;

            sl.Children.Add(closeBtn);
            sl.Children.Add(vp);
            hintFrame.Content = sl;


            // Added to MainGrid after the bars, so it lies above the other content when shown.
            MainGrid.Children.Add(hintFrame);
            hintFrame.IsVisible = false;

        }

        /// <summary>
        /// Reads the tapped frame's ClassId. A right answer scores and advances. A wrong one shows
        /// the right answer and, when the top bar's updateErrors returns true, draws the same page
        /// again after two seconds.
        /// </summary>
        async void checkCorrect()
        {
            if (activeFrame.ClassId == "True")
            {
                activeFrame.BackgroundColor = Globals.colGreen;
                answered = true;

                // The page index and the score move before any wait, so later code reaches the
                // answered page as pageCount - 1.
                pageCount++;
                numOfPoints++;
                updatePoints();

                if (playSndAfterCorr == false)
                {
                    // The green frame stays visible for two seconds before the next page or the
                    // end screen.
                    await Task.Delay(2000);
                    if (numOfPoints < maxPoints)
                    {
                        setQuest();
                    }
                    else
                    {
                        showNextEx();
                    }
                }else {
                                 
                        //Play Corr Sound ***
                        var url = mediaUrl + "snds/" + pages[pageCount - 1].Snd;
                    
                        if(Globals.isAndroid)
                        {
                            url = "Hej4_Media/" + pages[pageCount - 1].Snd;
                        }

                        try {
                            playCorrSound(url);
                        }
                        catch (Exception ex)
                        {
                            Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
                            // No sound, so no end comes: the page moves on from here.
                            SoundFinished();
                        }
                    

                }

            }
            else
            {
                activeFrame.BackgroundColor = Globals.colRed;
                // Marks every correct object of the current page, which is unchanged because
                // pageCount does not advance; a redraw shows the same question reshuffled.
                for(var i = 0; i < pages[pageCount].O4QuestObjects.Count; i++){
                    if (pages[pageCount].O4QuestObjects[i].correct){
                        pages[pageCount].O4QuestObjects[i].myFrame.BackgroundColor = Globals.colGreen;
                    }
                }

                if(tb.updateErrors())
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
        /// Starts a prompt sound. It clears CorrSndPlaying so that the sound's end only restores
        /// the button, hides snd to reveal sndAct, and sets sndIsPlaying to block taps. On Android
        /// the relative path becomes a local file handed to ipsMV, whose end arrives as an "Ended"
        /// message; elsewhere the shared player loads and plays the URL.
        /// </summary>
        void playSound(string sUrl)
        {
            CorrSndPlaying = false;
            if (snd != null) snd.IsVisible = false;

            if(Globals.isAndroid)
            {
                string fPath = ifh.GetLocalFilePath(sUrl);

                ipsMV.initPlayers(fPath);

            }else {

                player.Load(sUrl);
                player.Play();

            }

            sndIsPlaying = true;
        }

        /// <summary>
        /// Works like playSound but sets CorrSndPlaying, so the end of this sound advances the quiz
        /// through SoundFinished.
        /// </summary>
        void playCorrSound(string sUrl)
        {
            CorrSndPlaying = true;

            try
            {
                // snd is null when hideSnd is set, and the exception from that case is swallowed.
                snd.IsVisible = false;
            }
            catch(Exception ex)
            {

            }

            if (Globals.isAndroid)
            {
                string fPath = ifh.GetLocalFilePath(sUrl);

                ipsMV.initPlayers(fPath);

            }else {

                player.Load(sUrl);
                player.Play();

            }

            sndIsPlaying = true;

        }


        /// <summary>
        /// Shows the hint overlay and plays the video from the start; clearing Source first makes
        /// the player take vidUrl anew. With no hint video, hintFrame is null and the exception is
        /// swallowed, so the tap does nothing.
        /// </summary>
        async void helpClicked()
        {
            try
            {
                hintFrame.IsVisible = true;
                vp.Source = "";
                vp.Source = vidUrl;
                await Task.Delay(500);
                vp.Play();

            }
            catch (Exception ex)
            {

            }


        }

        /// <summary>
        /// Ends the exercise by showing the PokalHolder overlay and the bottom bar's next button.
        /// </summary>
        void showNextEx()
        {
            ph.ShowPokal();
            bb.showNextBtn();
        }

        //********** Audio events;

        void OnPlaybackComplete(object sender, EventArgs e)
        {
            SoundFinished();

        }



        /// <summary>
        /// This handler is attached only to corrPlayer, which exists when hideSnd is set.
        /// </summary>
        void OnPlaybackCorrComplete(object sender, EventArgs e)
        {
            SoundFinished();

        }


        /// <summary>
        /// Called from the player and corrPlayer end events and from Android "Ended" messages.
        /// </summary>
        void SoundFinished()
        {
            // Reaching this branch is the only way to advance after a correct answer when
            // playSndAfterCorr is set: at the sound's end, or at once when it fails to load.
            if(CorrSndPlaying)
            {
                sndIsPlaying = false;
                CorrSndPlaying = false;
                // The same end test as in checkCorrect: more pages remain while numOfPoints is
                // below maxPoints.
                if (numOfPoints < maxPoints)
                {
                    setQuest();
                }else {

                    showNextEx();
                }
            }else {

                // A prompt sound ended, so the sound button comes back and taps are unblocked.
                if (snd != null) snd.IsVisible = true;
                sndIsPlaying = false;
            }
        }


        /// <summary>
        /// Because player is the shared Current instance, a handler left attached would run this
        /// page's SoundFinished for sounds played after leaving.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Play Sound on Andriod
            if (Globals.isAndroid)
                MessagingCenter.Unsubscribe<object, string>(this, "sPlayerMess");

            try
            {
                player.PlaybackEnded -= OnPlaybackComplete;

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Adds back, on every appearance (the first one included), the end-of-sound handlers
        /// that OnDisappearing drops.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Play Sound on Andriod
            if (Globals.isAndroid)
            {
                // On Android, the end of playback is reported through this message instead of
                // player events.
                MessagingCenter.Subscribe<object, string>(this, "sPlayerMess", (sender, arg) =>
                {
                    if (arg == "Ended")
                    {
                        SoundFinished();
                    }
                });
            }

            player.PlaybackEnded += OnPlaybackComplete;
        }

    }

}
