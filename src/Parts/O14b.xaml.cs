/*
 * Runs a letter-gap exercise: each page's sentence is shown with some letters replaced by
 * one-character input boxes, and the learner fills them in after hearing the page's sound. The
 * constructor reads the spec XML for the tip and bars, then initPart builds the sound and OK
 * buttons, loads the pages and calls setQuest to lay out the current page as labels and boxes. OK
 * or Enter runs checkCorrect, which colours each box and moves on through goNext, and pageCount is
 * shared state that both indexes pages and counts solved ones. The end of playback arrives through
 * the player's event or, on Android, a MessagingCenter message, and both are wired in OnAppearing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;

namespace HejSvenska4.Parts
{
    public partial class O14b : ContentPage
    {
        TopBar tb = new TopBar();
        BottomBar bb = new BottomBar();
        TipHolder th = new TipHolder();
        IFileHelper ifh = DependencyService.Get<IFileHelper>();
        IPlaySoundMV ipsMV = DependencyService.Get<IPlaySoundMV>();
        PokalHolder ph = new PokalHolder();
        XDocument doc;
        XElement mainDoc;
        Grid gr;
        string mediaUrl;
        ISimpleAudioPlayer player;
        /// <summary>
        /// Set by playSound and cleared by SoundFinished; while it is true, taps on the sound icon
        /// are ignored.
        /// </summary>
        bool sndIsPlaying;
        int pageCount;
        List<int> pageIndexes;
        List<O14bPage> pages;
        double fontSizTxt;
        double fontSizInput;
        /// <summary>
        /// maxPoints is the number of page elements; numOfPoints counts solved pages and only ever
        /// grows.
        /// </summary>
        int maxPoints, numOfPoints;
        double scaleFactor;
        /// <summary>
        /// True while helpClicked is showing the answers; it blocks checking and keeps the OK
        /// button hidden.
        /// </summary>
        bool helpShown;
        TapGestureRecognizer tapGestureRecognizer;
        Image sndAct, snd;
        Forms9Patch.Label mainLbl1, mainLbl2;
        Entry inTxt;
        Image okBtn;
        bool hideSnd;

        bool correctSndPlayed;
        bool answered;
        bool autoPlaySnd;
        StackLayout wordStack;
        /// <summary>
        /// These three lists are parallel: index i holds the expected letter, the Entry and the
        /// frame of the same gap, and setQuest replaces all three together.
        /// </summary>
        List<String> corrStr = new List<string>();
        List<Entry> entList = new List<Entry>();
        List<Forms9Patch.Frame> frameList = new List<Forms9Patch.Frame>(); 


        public O14b(XElement specs)
        {
            InitializeComponent();
            mediaUrl = Globals.mediaUrl;
            helpShown = false;
            TapGestureRecognizer tapHelp = new TapGestureRecognizer();
            tapHelp.Tapped += (s, e) => {
                helpClicked();
            };

            tb.AddTopBar(MainGrid);
            tb.tipsBtn.GestureRecognizers.Add(tapHelp);
            // A tip element turns on the tip button in the bottom bar, but the tip itself is only
            // added when its text is longer than three characters; without a tipsound element the
            // tip's sound URL stays empty.
            XElement tip=specs.Element("tip");
            bool showTip=false;
            if(tip!=null){
                showTip=true;
                string sUrl="";
                XElement ssnd=specs.Element("tipsound");
                if (ssnd!=null){
                    sUrl=mediaUrl+"snds/"+ssnd.Value;
                } 
                if (tip.Value.Length>3){
                    th=new TipHolder();
                    th.AddTip(MainGrid,tip.Value,sUrl);
                }
            }


            bb = new BottomBar();
            bb.AddBottomBar(MainGrid, showTip);
            ph = new PokalHolder();
            ph.AddPokal(MainGrid);

            mainDoc = specs;
            pageCount = 0;
            BackgroundColor = Globals.colOvnBack;
           
            numOfPoints = 0;

            // initPart reads mainDoc, so it must run after specs is stored.
            initPart();
        }

        private void initPart()
        {
            scaleFactor = Globals.getScale();

            hideSnd = false;
            // The sound icon is hidden only when the value is exactly "1"; any other value, or no
            // element, keeps it.
            XElement hSnd = mainDoc.Element("hideSnd");
            if (hSnd != null)
            {
                if (hSnd.Value == "1")
                {
                    hideSnd = true;
                }
            }

            // Without the sound icon the content starts higher: with scaleFactor 1.5 the margin is
            // 120 instead of 135.
            double topMargin = 90 * scaleFactor;
            if (hideSnd) topMargin = 80 * scaleFactor;

            stMain.Margin = new Thickness(0, topMargin, 0, 0);

            fontSizTxt = 28 * scaleFactor;
            fontSizInput = 28 * scaleFactor;


            sndIsPlaying = false;
            player = CrossSimpleAudioPlayer.Current;

            if (!hideSnd)
            {
                Grid gr = new Grid();
                TapGestureRecognizer tapSnd = new TapGestureRecognizer();
                tapSnd.Tapped += (s, e) =>
                {
                    if (!sndIsPlaying && !answered)
                    {
                        // pageCount is used as an index into pages; once a page is solved it
                        // already points at the next one, and after the last page it equals
                        // pages.Count, so the sound waits until setQuest shows the next page.
                        string sndUrl = pages[pageCount].Snd;
                        // On Android the path gets a folder prefix and playSound resolves it to a
                        // local file; other platforms get mediaUrl plus "snds/" in playSound.
                        if (Globals.isAndroid)
                        {
                            sndUrl = "Hej4_Media/" + pages[pageCount].Snd;
                        }
                        try
                        {
                            playSound(sndUrl);
                        }
                        catch (Exception eSnd)
                        {
                            Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
                            snd.IsVisible = true;
                        }
                    }
                };

                sndAct = new Image { Source = ImageSource.FromResource("HejSvenska4.Interface.sound_act.png") };
                sndAct.HorizontalOptions = LayoutOptions.Center;
                sndAct.VerticalOptions = LayoutOptions.Start;
                sndAct.WidthRequest = 100 * scaleFactor;
                sndAct.HeightRequest = 99 * scaleFactor;

                snd = new Image { Source = ImageSource.FromResource("HejSvenska4.Interface.sound.png") };
                snd.HorizontalOptions = LayoutOptions.Center;
                snd.VerticalOptions = LayoutOptions.Start;
                snd.WidthRequest = 100 * scaleFactor;
                snd.HeightRequest = 99 * scaleFactor;

                // Both images share one grid cell with snd added last and therefore on top, so
                // hiding snd reveals sndAct as the playing indicator.
                gr.Children.Add(sndAct);
                gr.Children.Add(snd);
                stMain.Children.Add(gr);
                snd.GestureRecognizers.Add(tapSnd);
            }

            autoPlaySnd = false;
            if (mainDoc.Element("autoplaySound") != null)
            {
                if (mainDoc.Element("autoplaySound").Value == "1")
                {
                    autoPlaySnd = true;
                }
            }

            wordStack = new StackLayout { Orientation = StackOrientation.Horizontal};
            wordStack.HorizontalOptions = LayoutOptions.Center;

            stMain.Children.Add(wordStack);

            StackLayout okStack = new StackLayout { Orientation = StackOrientation.Horizontal,HorizontalOptions=LayoutOptions.FillAndExpand,Margin=new Thickness(0,0,0,0) };

            TapGestureRecognizer tapOk = new TapGestureRecognizer();
            tapOk.Tapped += (s, e) =>
            {
                checkCorrect();
            };

            okBtn = new Image { Source = ImageSource.FromResource("HejSvenska4.Interface.Ok_Knapp105x84.png") };
            okBtn.HorizontalOptions = LayoutOptions.EndAndExpand;
            okBtn.Margin = new Thickness(0, -5, 10, 0);
            okBtn.WidthRequest = 84 * scaleFactor;
            okBtn.HeightRequest = 67.2 * scaleFactor;

            okBtn.GestureRecognizers.Add(tapOk);
            okStack.Children.Add(okBtn);
            stMain.Children.Add(okStack);
            pages=new List<O14bPage>();

            int numOfPage=0;
            // Reads img, snd and txt of every page element in document order; maxPoints becomes
            // their count, one point per page.
            foreach (XElement page in mainDoc.Descendants("page"))
            {
                O14bPage p = new O14bPage();

                p.Img = page.Element("img").Value;
                p.Snd = page.Element("snd").Value;
                p.MainTxt = page.Element("txt").Value;
                
                pages.Add(p);
                numOfPage++;
            }
            maxPoints=numOfPage;
            tb.showPoints(maxPoints);
            setQuest();
        }
        /// <summary>
        /// Rebuilds the input row for pages[pageCount]. The text is split on single spaces; a token
        /// containing "***" becomes a framed one-character Entry expecting the text after the first
        /// "***", and any other token becomes a Label. For example "K ***a tt" gives a label K, a
        /// box expecting a and a label tt, and any text before "***" in a token is dropped. It also
        /// resets answered and hides OK, so it serves both for a new page and for retrying the same
        /// one.
        /// </summary>
        private void setQuest(){
            answered = false;
            wordStack.Children.Clear();
            okBtn.IsVisible = false;
            corrStr = new List<string>();
            entList = new List<Entry>();
            frameList = new List<Forms9Patch.Frame>();
            string[] txtArr = pages[pageCount].MainTxt.Split(new string[] { " " }, StringSplitOptions.None);
            for(int i=0;i<txtArr.Length;i++){

                // Bottom spacing is smaller on Android: 10 instead of 18 for labels and -1 instead
                // of 5 for frames, times scaleFactor.
                double padding = 18 * scaleFactor;
                double trueBotPadding = 5 * scaleFactor;

                if(Globals.isAndroid){
                    padding = 10 * scaleFactor;
                    trueBotPadding = -1 * scaleFactor;
                }
                string[] omArr = txtArr[i].Split(new string[] { "***" }, StringSplitOptions.None);
                if(omArr.Length>1){

                    Forms9Patch.Frame fr=new Forms9Patch.Frame();
                    fr.BackgroundColor=Color.White;
                    fr.BorderColor=Color.Silver;
                    fr.Padding=new Thickness(5*scaleFactor,5*scaleFactor,5*scaleFactor,trueBotPadding);
                    fr.Margin=new Thickness(-5*scaleFactor,0,-5*scaleFactor,0);
                    fr.BorderRadius=(float)(3*scaleFactor);
                    fr.OutlineWidth=(float)(3*scaleFactor);
                    fr.HasShadow=true;
                    fr.HeightRequest=60*scaleFactor;
									
                    // Each box starts with "_" as a visible placeholder and MaxLength 1 limits it
                    // to one character; spell check and prediction are off so the keyboard offers
                    // no corrections.
                    inTxt = new Entry { Text = "_",FontFamily="Anonymous2", FontSize = fontSizTxt,MaxLength=1,BackgroundColor = Color.FromRgba(0, 0, 0, 0) };
                    inTxt.WidthRequest = 40 * scaleFactor;
                    inTxt.HorizontalTextAlignment = TextAlignment.Center;
                    inTxt.HorizontalOptions = LayoutOptions.Start;
                    inTxt.TextChanged += Entry_TextChanged;
                    inTxt.Completed += Entry_Completed;
                    inTxt.Focused += Entry_Selected;
                    inTxt.IsSpellCheckEnabled = false;
                    inTxt.IsTextPredictionEnabled = false;
                    inTxt.Keyboard = Keyboard.Create(KeyboardFlags.None);

					Entry labTest = new Entry { Text = "_",FontFamily="Anonymous2", Margin = new Thickness(0, 0, 0, 0), FontSize = fontSizInput,TextColor=Color.Gray,VerticalOptions=LayoutOptions.End,IsReadOnly=true };                                  
                    if (!Globals.isAndroid)
                    {
                        fr.Content = labTest;
                        inTxt.FontFamily=Globals.mainFont;
                    }
									

                    // Whatever was set above, the frame's content ends as the input box on every
                    // platform.
                    fr.Content=inTxt;
                    // Adding to all three lists in the same step keeps their indexes aligned for
                    // checkCorrect and helpClicked.
                    corrStr.Add(omArr[1]);
                    entList.Add(inTxt);
                    frameList.Add(fr);
                    wordStack.Children.Add(fr);
                }else{
                    Label lab=new Label{Text=txtArr[i],FontSize=fontSizTxt};
                    lab.Margin=new Thickness(0,0,0,padding);
                    lab.VerticalOptions=LayoutOptions.End;
                    wordStack.Children.Add(lab);
                }
            }

        }

        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // OK shows only when every box holds a letter, and not while help fills them in.
            okBtn.IsVisible = !helpShown && entList.All(en => en.Text.Length >= 1 && en.Text != "_");
        }

        /// <summary>
        /// Starts the sound for the current page. Android plays through ipsMV with a local file
        /// path, other platforms through the shared player; the icon is hidden first so the active
        /// image shows.
        /// </summary>
        private void playSound(string sUrl)
        {
            if (!hideSnd) snd.IsVisible = false;
            if (Globals.isAndroid)
            {                
                string localFilePath=ifh.GetLocalFilePath(sUrl);
                ipsMV.initPlayers(localFilePath);
            }
            else
            {
                player.Load(mediaUrl + "snds/" + sUrl);
                player.Play();
            }
            sndIsPlaying = true;
        }


        void Entry_Completed(object sender, EventArgs e)
        {
            checkCorrect();
        }

        /// <summary>
        /// Focusing a box clears it, because the "_" placeholder already fills the one allowed
        /// character and would block typing.
        /// </summary>
        void Entry_Selected(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            (sender as Entry).Text = "";
        
        }

        /// <summary>
        /// Bridges the shared player's end event to SoundFinished.
        /// </summary>
        private async void OnPlaybackComplete(object sender, EventArgs e)
        {
            SoundFinished();
        }



        /// <summary>
        /// The two-second wait keeps the green and red borders visible before setQuest rebuilds the
        /// row.
        /// </summary>
        private async void nextQuest(){
                 await Task.Delay(2000);
                 setQuest();  
        }

      

        /// <summary>
        /// Runs after every check, right or wrong. While pages remain, the current page is rebuilt
        /// after the delay, which after a wrong answer means the same page again with every box
        /// back to "_". With three pages, solving the third makes pageCount 3, equal to
        /// pages.Count, so the trophy and next button appear instead.
        /// </summary>
        private void goNext()
        {
            if (pageCount < pages.Count)
            {
                nextQuest();
            }
            else
            {
                showNextEx();

            }
        }



        private void checkCorrect()
        {
            // A solved page is checked once, until setQuest shows the next one, and the answers
            // that help shows are not checked.
            if (answered || helpShown) return;
            int rightCount = 0;
            for (int i = 0; i < entList.Count; i++)
            {
                // The comparison is exact and case-sensitive, so "A" does not match an expected
                // "a".
                if (entList[i].Text == corrStr[i])
                {
                    frameList[i].BorderColor=Globals.colGreen;
                    rightCount++;
                }else{
                    frameList[i].BorderColor=Globals.colRed;
                }
            }

            if (rightCount == entList.Count)
            {               
                // answered is set before goNext so further OK or Enter presses are ignored during
                // the delay before the next page.
                answered = true;
                numOfPoints++;
                pageCount++;
                tb.updatePoints(numOfPoints,maxPoints);
            }else{
                Globals.mp.playWrongSound();
            }
            goNext();


        }

        /// <summary>
        /// The answers are shown in silver for two seconds with the OK button hidden and Enter
        /// ignored, so they cannot be submitted as typed input; afterwards every box is reset to
        /// "_", also discarding the learner's own letters.
        /// </summary>
        private async void helpClicked()
        {
            helpShown = true;
            okBtn.IsVisible = false;
            for (int i = 0; i < entList.Count;i++ )
            {
                entList[i].TextColor = Color.Silver;
                entList[i].Text = corrStr[i];
            }
            await Task.Delay(2000);
            for (int i = 0; i < entList.Count; i++)
            {
                entList[i].TextColor = Color.Black;
                entList[i].Text = "_";
            }
            helpShown = false;
        }

        /// <summary>
        /// Restores the sound icon and clears sndIsPlaying; when correctSndPlayed is set it first
        /// waits a second, which keeps further taps blocked that long.
        /// </summary>
        async void SoundFinished()
        {
            if (!hideSnd) snd.IsVisible = true;
            if (correctSndPlayed)
            {
                correctSndPlayed = false;
                await Task.Delay(1000);

            }
            sndIsPlaying = false;
        }

        /// <summary>
        /// Reached only when every page has been solved.
        /// </summary>
        private void showNextEx()
        {
            ph.ShowPokal();
            bb.showNextBtn();
        }

        /// <summary>
        /// Unsubscribing and detaching from the shared player stop this page reacting to sounds
        /// played after it is left; OnAppearing adds both again.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (Globals.isAndroid)
            {
                MessagingCenter.Unsubscribe<object, string>(this, "sPlayerMess");
            }
            try
            {
                player.PlaybackEnded -= OnPlaybackComplete;
            }catch(Exception e){
                   
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Keeps the layout inside the iOS safe area.
            MainGrid.Margin = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
            // Added here and removed in OnDisappearing, so the handler is attached only while the
            // page is shown.
            player.PlaybackEnded += OnPlaybackComplete;

            if (Globals.isAndroid)
            {
                // On Android, playback through ipsMV reports its end by this message; only the
                // argument "Ended" counts, and any other value is ignored.
                MessagingCenter.Subscribe<object, string>(this, "sPlayerMess", (sender, arg) => {
                    if (arg == "Ended")
                    {
                        SoundFinished();
                    }
                });
            }



        }

    }

}
