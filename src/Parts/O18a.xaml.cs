/*
 * Runs a fill-in-the-blank exercise: each page shows an optional picture, a sentence with a blank
 * and shuffled answer buttons, some with a sound icon. The constructor calls initPart, which
 * parses every page from specs and builds the fixed layout; setQuest then redraws the answers for
 * pages[pageCount]. Tapping an answer puts its text into the blank and calls checkCorrect. A right
 * answer advances pageCount and plays the page's PreSnd, and SoundFinished then draws the next
 * page or shows the trophy. The sndIsPlaying, isPlayingCorrSnd and isPlayingMainSnd flags are
 * shared by the tap handlers and SoundFinished and gate input while sounds play.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Xamarin.Forms;

using Plugin.SimpleAudioPlayer;
using System.Threading.Tasks;

namespace HejSvenska4.Parts
{
    public partial class O18a : ContentPage
    {
        /// <summary>
        /// These helpers add themselves to MainGrid in the constructor; tb also shows points and
        /// counts mistakes.
        /// </summary>
        TopBar tb = new TopBar();
        BottomBar bb = new BottomBar();
        TipHolder th = new TipHolder();
        PokalHolder ph = new PokalHolder();

        XElement mainDoc;
        /// <summary>
        /// The answer frame tapped last; checkCorrect reads its ClassId and colors it.
        /// </summary>
        Frame activeFrame;
        string mediaUrl;
        /// <summary>
        /// A player of this page's own, whose PlaybackEnded handler is attached once in the
        /// constructor.
        /// </summary>
        ISimpleAudioPlayer O18aPlayer;
        bool sndIsPlaying;
        int pageCount;
        List<int> pageIndexes;
        List<O18aPage> pages;
        int borderWidth;
        double fontSiz;
        double fontSizMin;
        double boxW;
        /// <summary>
        /// Equals the number of pages; when numOfPoints reaches it, the last page is done.
        /// </summary>
        int maxPoints;
        int numOfPoints;
        StackLayout StTop;
        StackLayout StBottom;
        Forms9Patch.Frame mainFr;
        Forms9Patch.Label mainLbl;
        TapGestureRecognizer tapGestureRecognizer;
        TapGestureRecognizer sndTap;
        Image sndAct;
        Image snd;
        /// <summary>
        /// Read from the autoplaySound element; when set, setQuest plays each page's PreSnd as the
        /// page is drawn.
        /// </summary>
        bool autoplaySound;
        double scaleFactor;
        double minFont;
        double maxFont;
        string blankTxt;
        Image imgSub;
        /// <summary>
        /// Set from a right answer until setQuest draws the next page; on the last page it stays
        /// set, so taps remain blocked.
        /// </summary>
        bool isPlayingCorrSnd;
        /// <summary>
        /// Marks that the top sound button's sound is playing, so SoundFinished shows snd again.
        /// </summary>
        bool isPlayingMainSnd;
        /// <summary>
        /// The outer frames of the current answers in shuffled order; each ClassId is the answer
        /// text.
        /// </summary>
        List<Frame> addedAnswers;
        Forms9Patch.Frame imgFr;

        IFileHelper ifh = DependencyService.Get<IFileHelper>();
        IPlaySoundMV ipsMV = DependencyService.Get<IPlaySoundMV>();

        public O18a(XElement specs)
        {
            InitializeComponent();

            mediaUrl = Globals.mediaUrl;

            
             
            // Playback end on platforms other than Android comes through PlaybackEnded, which
            // funnels into SoundFinished.
            O18aPlayer = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            O18aPlayer.PlaybackEnded += OnPlaybackComplete;

            //top bar
            tb.AddTopBar(MainGrid);
            TapGestureRecognizer helpBtnTapped = new TapGestureRecognizer();
            helpBtnTapped.Tapped += (s, e) =>
            {
                helpClicked();
            };
            tb.tipsBtn.GestureRecognizers.Add(helpBtnTapped);

            //tip in bottom bar
            bool hasTip = false;
            XElement tip = specs.Element("tip");
            // A tip element makes the bottom bar leave room for a tip, but the tip is drawn only
            // when its text is longer than three characters.
            if (tip != null)
            {
                hasTip = true;
                string sSnd = "";
                XElement tipSnd = specs.Element("tipsound");
                if (tipSnd != null)
                {
                    sSnd = mediaUrl + "snds/" + tipSnd.Value;                    
                }


                if (tip.Value.Length > 3)
                {
                    th = new TipHolder();
                    th.AddTip(MainGrid, tip.Value, sSnd);
                }
            }


            //bottom bar
            bb = new BottomBar();
            bb.AddBottomBar(MainGrid, hasTip);



            //pokal
            ph = new PokalHolder();
            ph.AddPokal(MainGrid);


            //pokal end

            mainDoc = specs;
            pageCount = 0;
            MainGrid.BackgroundColor = Globals.colOvnBack;
            
            numOfPoints = 0;
            // On Android, sounds play through ipsMV, whose end arrives as an "Ended" message
            // handled like PlaybackEnded.
            if (Globals.isAndroid)
            {
                MessagingCenter.Subscribe<object, String>(this, "sPlayerMess", (sender, arg) =>
                {
                    if (arg == "Ended")
                    {
                        SoundFinished();
                    }
                });
            }

            // Pages are built at once in the constructor, so the first page is ready before the
            // page appears.
            initPart();
        }

        void initPart()
        {

            // Autoplay is on only when the element exists and its value is exactly "1".
            autoplaySound = mainDoc.Element("autoplaySound") != null && mainDoc.Element("autoplaySound").Value == "1";

            isPlayingMainSnd = false;
            
            borderWidth = 5;
            fontSiz = 16 * scaleFactor;
            fontSizMin = 12 * scaleFactor;
            
            sndIsPlaying = false;

            scaleFactor = Globals.getScale();
            minFont = 12 * scaleFactor;
            maxFont = 18 * scaleFactor;
            blankTxt = "______";

            // Wider screens get thicker colored borders around the answers.
            if (Globals.mainW > 750)
            {
                borderWidth = 10;
            }
            // Example: with mainH 850 and mainDens 2, boxW is ((800 / 4) / 2) × 1.5 = 150.
            boxW = (((Globals.mainH - 50) / 4) / Globals.mainDens) * 1.5;

            StTop = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(30 * scaleFactor, 40 * scaleFactor, 30 * scaleFactor, (3 * scaleFactor))
            };
            stMain.Children.Add(StTop);

            //parse start parameter
            pageIndexes = new List<int>();
            pages = new List<O18aPage>();
            int pageCounter = 0;
           
            // Pages keep document order; pageCount walks them from index 0.
            foreach (XElement page in mainDoc.Descendants("page"))
            {
                O18aPage oPage = new O18aPage();
                O18aSubject oSubject = new O18aSubject();
                oSubject.Img = page.Element("subject").Element("img").Value;

                oPage.O18aSubject = oSubject;
                oPage.PreSnd = "";

                String[] spl = page.Element("subject").Element("txt").Value.Split(new string[] { "***" }, StringSplitOptions.None);
                oPage.BeforeTxt = spl[0];
                oPage.AfterTxt = spl[1];
                // snd is optional; PreSnd stays "" when it is missing.
                if (page.Element("subject").Element("snd") != null)
                {
                    oPage.PreSnd = page.Element("subject").Element("snd").Value;
                }


                oPage.O18aObjects = new List<O18aObject>();
                int oCount = 0;//0 correct

                // Each object needs txt and snd children. The first object in the document is the
                // right answer and its text becomes CorrTxt, because the check compares texts.
                foreach (XElement obj in page.Descendants("object"))
                {
                    
                    O18aObject oo = new O18aObject();
                    oo.Txt = obj.Element("txt").Value;
                    oo.Snd = obj.Element("snd").Value;
                    if (oCount < 1)//first should be correct
                    {
                        oo.Correct = true;
                        oPage.CorrTxt = oo.Txt;
                    }
                    else
                    {
                        oo.Correct = false;
                    }

                    oCount++;
                    oPage.O18aObjects.Add(oo);
                }


                pageIndexes.Add(pageCounter);
                pages.Add(oPage);

                pageCounter++;
            }


            maxPoints = pageCounter;
            tb.showPoints(maxPoints);

            tapGestureRecognizer = new TapGestureRecognizer();
            // Handles a tap on an answer frame; the frame's ClassId is the answer text.
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                
                // Taps are ignored while any sound plays and from a right answer until the next
                // page is drawn (after the last page for good), so a second answer cannot be given.
                if (!sndIsPlaying && !isPlayingCorrSnd)
                {
                    var frameS = s as Frame;
                    // Orange marks the choice until checkCorrect turns it green or red.
                    frameS.BackgroundColor = Color.Orange;
                    activeFrame = frameS;
                    mainLbl.Text = pages[pageCount].BeforeTxt + frameS.ClassId + pages[pageCount].AfterTxt ;
                    checkCorrect();
                }
            };
            sndTap = new TapGestureRecognizer();
            sndTap.Tapped += (s, e) =>
            {
                // The sound icon's ClassId holds the answer's sound name, which playSound turns
                // into a path.
                var img = s as Image;
                if (!sndIsPlaying)
                {
                    try
                    {
                        try
                        {
                            playSound(img.ClassId);
                        }
                        catch (Exception ef)
                        {
                            Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
                        }
                    }
                    catch (Exception ex)
                    {
                        Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
                    }
                }
            };

            TapGestureRecognizer sndMainTap = new TapGestureRecognizer();
            // Handles a tap on the top sound button and plays the page's PreSnd.
            sndMainTap.Tapped += (s, e) =>
            {
                if (!sndIsPlaying)
                {
                    try
                    {
                        // playSoundMain uses the path as given, so the Hej4_Media prefix or the
                        // full snds URL is added here.
                        String sndFile = pages[pageCount].PreSnd;
                        if (Globals.isAndroid)
                        {
                            sndFile = "Hej4_Media/" + sndFile;
                        }
                        else
                        {
                            sndFile = mediaUrl + "snds/" + sndFile;
                        }
                        try
                        {
                            playSoundMain(sndFile);
                        }
                        catch (Exception ef)
                        {
                            Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");

                        }
                        
                    }
                    catch (Exception ex)
                    {
                    }
                }
            };

            //sound img
            Grid grid = new Grid();
            // sndAct sits under snd in the same cell, so hiding snd during playback shows the
            // active icon.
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
            grid.Children.Add(sndAct);
            grid.Children.Add(snd);
            snd.GestureRecognizers.Add(sndMainTap);

            addedAnswers = new List<Frame>();


            imgSub = new Image();
            
            // The picture frame is shared by all pages; setQuest changes only its image and
            // visibility.
            imgFr = new Forms9Patch.Frame
            {
                WidthRequest = 160 * scaleFactor,
                HeightRequest = 160 * scaleFactor,
                BackgroundColor = Globals.colGray,
                OutlineColor = Color.White,
                OutlineRadius = (float)(10 * scaleFactor),
                OutlineWidth = (float)(10 * scaleFactor),
                HorizontalOptions = LayoutOptions.Center,
                Padding = (12 * scaleFactor),
                Margin = new Thickness(0, -10 * scaleFactor, 0, (2 * scaleFactor))
            };
            imgFr.Content = imgSub;
            StTop.Children.Add(grid);
            StTop.Children.Add(imgFr);

            mainFr = new Forms9Patch.Frame
            {
                BackgroundColor = Color.White,
                BorderColor = Globals.colGray,
                Padding = (new Thickness(15 * scaleFactor, 10 * scaleFactor, 10 * scaleFactor, 10 * scaleFactor)),
                Margin = new Thickness(0, 0, 0, 10 * scaleFactor),
                BorderRadius = (float)(5 * scaleFactor),
                OutlineWidth = (float)(5 * scaleFactor),
                HasShadow = true,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };
            // setQuest replaces this text with the sentence and its blank.
            mainLbl = new Forms9Patch.Label
            {
                FontSize = 18 * scaleFactor,
                Text = "Test",
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };

            mainFr.Content = mainLbl;
            StTop.Children.Add(mainFr);
            // Holds one row per answer; setQuest clears it for each page.
            StBottom = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(30 * scaleFactor, 10 * scaleFactor, 30 * scaleFactor, 10)
            };
            stMain.Children.Add(StBottom);

            //end parse start parameter


            //call method to fill bottom part with page 0
            setQuest();
            
        }
        
        /// <summary>
        /// Draws pages[pageCount]: optional autoplay, the picture, the sentence with the blank, and
        /// the answers in a new random order. It runs on entry, after a right answer's sound and
        /// after a wrong answer.
        /// </summary>
        void setQuest()
        {
            StBottom.Children.Clear();
            addedAnswers.Clear();
            // Clearing this flag reopens answer taps that a right answer had blocked.
            isPlayingCorrSnd = false;
            //autoplay sound
            if (autoplaySound)
            {
                try
                {
                    // If loading throws, the exception skips the line that sets sndIsPlaying, so
                    // taps stay open and the page draws without sound.
                    playSound(pages[pageCount].PreSnd);
                }
                catch (Exception ef)
                {
                }
            }

            // An image name of two characters or fewer means the page has no picture; the frame is
            // hidden for that page and shown again for a page with a picture.
            if (pages[pageCount].O18aSubject.Img.Length > 2)
            {
                imgFr.IsVisible = true;
                String imgUrl = mediaUrl + "imgs/" + pages[pageCount].O18aSubject.Img;
                if (Globals.isAndroid)
                {
                    imgUrl = ifh.GetLocalFilePath("Hej4_Media/" + pages[pageCount].O18aSubject.Img);
                }

                imgSub.Source = imgUrl;
            }
            else
            {
                imgFr.IsVisible = false;
            }


            // blankTxt stands in the sentence until an answer is tapped.
            mainLbl.Text = pages[pageCount].BeforeTxt + blankTxt + pages[pageCount].AfterTxt;

            //get random objects
            var objs = pages[pageCount].O18aObjects;
            var rnd = new Random();
            // This is a Fisher–Yates shuffle in place on the page's own list, so each drawing of
            // the page shows a new order. For three objects, index 2 swaps with a random index
            // from 0 to 2, then index 1 with one from 0 to 1. Correctness does not depend on
            // position, since it is checked through CorrTxt.
            for (int i = objs.Count - 1; i > 0; i--)
            {
                int randomIndex = rnd.Next(i + 1);
                var item = objs[randomIndex];
                objs[randomIndex] = objs[i];
                objs[i] = item;
            }

            for (int i = 0; i < objs.Count; i++)
            {

                //Stacklayout
                StackLayout stack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 0, 0, (10 * scaleFactor)),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // The ClassId carries the answer text for both the blank and the check.
                Frame fr = new Frame
                {
                    ClassId = objs[i].Txt,
                    BackgroundColor = Color.White,
                    Padding = 0,
                    CornerRadius = 10,
                    HasShadow = false,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                fr.GestureRecognizers.Add(tapGestureRecognizer);

                // The inner frame is inset by borderWidth, so fr's background shows as a colored
                // ring of orange, green or red.
                Frame fr2 = new Frame
                {
                    BackgroundColor = Color.FromHex("#eee"),
                    Margin = new Thickness(borderWidth, borderWidth, borderWidth, borderWidth),
                    CornerRadius = 8,
                    HasShadow = false,
                    Padding = ((10 * scaleFactor))
                };
                Label lb = new Label
                {
                    Text = objs[i].Txt,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };

                //snd
                Image imgSnd = new Image
                {
                    Source = ImageSource.FromResource("HejSvenska4.Interface.sound.png"),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 60 * scaleFactor,
                    HeightRequest = 59 * scaleFactor,
                    Margin = new Thickness(-30 * scaleFactor, 0, 0, 0),
                    ClassId = objs[i].Snd
                };
                imgSnd.GestureRecognizers.Add(sndTap);

                fr2.Content = lb;
                fr.Content = fr2;
                stack.Children.Add(fr);
                // The sound icon is added only when the sound name is longer than two characters.
                if (imgSnd.ClassId.Length > 2)
                {
                    stack.Children.Add(imgSnd);
                }
                StBottom.Children.Add(stack);
                addedAnswers.Add(fr);
            }
        }

        /// <summary>
        /// Compares the tapped answer with CorrTxt. A right answer scores and plays the page sound,
        /// and the next page follows in SoundFinished; a wrong one shows the right answer and
        /// redraws the page after 2 seconds.
        /// </summary>
        async void checkCorrect()
        {

            if (activeFrame.ClassId == pages[pageCount].CorrTxt)
            {
                activeFrame.BackgroundColor = Globals.colGreen;
                // pageCount advances before the sound starts, so the solved page's sound is read
                // at pageCount - 1.
                pageCount++;
                numOfPoints++;

                updatePoints();

                // Blocks further answer taps until setQuest runs for the next page.
                isPlayingCorrSnd = true;

                try
                {
                    playSound(pages[pageCount - 1].PreSnd);//sound for adding correct answer

                }
                catch (Exception ef)
                {
                    // If the sound cannot play, no end event will follow, so the next page or the
                    // trophy is shown here instead. Example: with maxPoints 5, the fifth right
                    // answer makes numOfPoints 5 and shows the trophy.
                    if (numOfPoints < maxPoints)//not last page
                    {
                        setQuest();
                    }
                    else//last page
                    {
                        showNextEx();
                    }
                   
                }
                
            }
            //wrong answer
            else
            {
                activeFrame.BackgroundColor = Globals.colRed;

                // The right answer turns green next to the red choice.
                for (int i = 0; i < addedAnswers.Count; i++)
                {
                    if (addedAnswers[i].ClassId == pages[pageCount].CorrTxt)
                    {
                        addedAnswers[i].BackgroundColor = Globals.colGreen;
                    }
                }

                // The redraw after 2 seconds happens only when tb.updateErrors() returns true;
                // setQuest then reshuffles the answers and resets the blank.
                if (tb.updateErrors())
                {
                    await Task.Delay(2000);
                    setQuest();
                }

                
            }
        }

        /// <summary>
        /// Shows numOfPoints out of maxPoints on the top bar.
        /// </summary>
        void updatePoints()
        {
            tb.updatePoints(numOfPoints,maxPoints);
        }

        /// <summary>
        /// Shows the trophy and the next button once every page is solved.
        /// </summary>
        void showNextEx()
        {
            ph.ShowPokal();
            bb.showNextBtn();
        }

        /// <summary>
        /// Plays a sound file of the lesson: on Android from local storage through the platform
        /// service, whose end comes as the "Ended" message, elsewhere from the media URL.
        /// </summary>
        void playSound(String sUrl)
        {
            if (Globals.isAndroid)
            {
                ipsMV.initPlayers(ifh.GetLocalFilePath("Hej4_Media/" + sUrl));
            }
            else
            {
                O18aPlayer.Load(mediaUrl + "snds/" + sUrl);
                O18aPlayer.Play();
            }
            // This line is reached only when the load and play calls did not throw.
            sndIsPlaying = true;
        }

        /// <summary>
        /// Plays a sound from an already complete path and hides the top sound button until
        /// SoundFinished shows it again.
        /// </summary>
        void playSoundMain(String sUrl)
        {
            

            if (Globals.isAndroid)
            {
                String sLoc = ifh.GetLocalFilePath(sUrl);

                ipsMV.initPlayers(sLoc);
            }
            else
            {
                O18aPlayer.Load(sUrl);
                O18aPlayer.Play();
            }
            
            sndIsPlaying = true;
            snd.IsVisible = false;
            isPlayingMainSnd = true;
        }

        /// <summary>
        /// Forwards the player's end event to SoundFinished.
        /// </summary>
        async void OnPlaybackComplete(object sender, EventArgs e)
        {
            SoundFinished();
        }

        /// <summary>
        /// Runs after any sound ends, waits half a second, then draws the next page or the trophy
        /// if the sound followed a right answer, and restores the top sound button if that button
        /// started it.
        /// </summary>
        async void SoundFinished()
        {
            sndIsPlaying = false;
            await Task.Delay(500);

            if (isPlayingCorrSnd)
            {
                if (numOfPoints < maxPoints)//not last page
                {
                    setQuest();
                }
                else//last page
                {
                    showNextEx();
                }
            }

            if (isPlayingMainSnd)
            {
                isPlayingMainSnd = false;
                snd.IsVisible = true;
            }
        }

        async void helpClicked()
        {
            // After the last page, pageCount equals pages.Count, so corrTxt is null and every
            // answer is dimmed.
            string corrTxt = pageCount < pages.Count ? pages[pageCount].CorrTxt : null;
            for (int i = 0; i < addedAnswers.Count; i++)
            {
                if (addedAnswers[i].ClassId != corrTxt)
                {
                    // Wrong answers fade to 30% opacity for 2 seconds, leaving the right one
                    // standing out.
                    addedAnswers[i].Opacity = 0.3;
                }
            }
            await Task.Delay(2000);

            for (int i = 0; i < addedAnswers.Count; i++)
            {
                addedAnswers[i].Opacity = 1;
            }
        }
    }
}
