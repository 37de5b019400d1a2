/*
 * Runs a matching exercise page. Each "alt" entry of the XML spec gives a prompt (text, sound or
 * both) and an image tile, and the learner taps the tile that matches the current prompt. The
 * constructor adds the top, bottom, tip and trophy bars. The rest of the page is built on first
 * appearance: setPage reads the entries, addBtns lays out the tiles in shuffled order, and
 * setQuest shows the first prompt. Taps go to checkCorrect, which scores, advances questCount and
 * calls setQuest again until every prompt is matched, then shows the trophy and the next button;
 * the shared flags sndIsPlaying and answered decide when input is accepted.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using Forms9Patch;
using Plugin.SimpleAudioPlayer;
using System.Threading.Tasks;

using Frame = Forms9Patch.Frame;
using Image = Xamarin.Forms.Image;
using Label = Xamarin.Forms.Label;
using Grid = Xamarin.Forms.Grid;
using ImageSource = Xamarin.Forms.ImageSource;

namespace HejSvenska4.Parts
{

    public partial class O19 : ContentPage
    {
        /// <summary>
        /// The exercise spec passed to the constructor; initPart and setPage read pageimage,
        /// autoplaySound and the alt entries from it.
        /// </summary>
        XElement mainDoc;
        /// <summary>
        /// The tile last tapped, set by the tile tap handler just before checkCorrect reads its
        /// ClassId and colors its border.
        /// </summary>
        Frame activeFrame;

        string mediaUrl;

        TopBar tb = new TopBar();
        BottomBar bb = new BottomBar();
        TipHolder th = new TipHolder();
        PokalHolder ph = new PokalHolder();

        ISimpleAudioPlayer player;
        /// <summary>
        /// True from a successful playSound until SoundFinished runs; the tap handlers check it
        /// before acting.
        /// </summary>
        bool sndIsPlaying;
        /// <summary>
        /// maxPoints is the number of alt entries. numOfPoints counts correct matches, and because
        /// it and questCount rise together only on a right answer, the two stay equal.
        /// </summary>
        int maxPoints;
        int numOfPoints;

        TapGestureRecognizer tapGestureRecognizer;

        /// <summary>
        /// The two icons share one grid cell, and snd is added last so it covers sndAct; hiding snd
        /// during playback reveals sndAct underneath.
        /// </summary>
        Image sndAct;
        Image snd;

        double scaleFactor;
        /// <summary>
        /// Index into o19quests of the prompt being shown.
        /// </summary>
        int questCount;

        Frame fr;
        Label lbl;
        /// <summary>
        /// Parallel lists built from the same alt entry, so index i of each belongs together;
        /// quesId and objId both hold i as text.
        /// </summary>
        List<O19Quest> o19quests;
        List<O19Object> o19bjs;

        /// <summary>
        /// Tiles in document order, so addedBtns[i].ClassId is i; shuffling moves tiles on screen
        /// but leaves this list's order unchanged.
        /// </summary>
        List<Frame> addedBtns;
        double FrameWidth;
        double HoriMarg;
        /// <summary>
        /// Negative, so it shortens the gap added between rows in addBtns.
        /// </summary>
        double VertMarg;
        double startX, startY;
        double borderWidth;

        bool autoPlaySnd;
        string pgImgSrc;
        /// <summary>
        /// Besides tile taps and the sound icon, this also makes helpClicked return at once.
        /// </summary>
        bool answered;
        /// <summary>
        /// Guards initPart so the page is built only once, though OnAppearing calls it on every
        /// appearance.
        /// </summary>
        bool built;

        Grid grSndsIcons;

        /// <summary>
        /// Platform services used only on Android: ifh maps a media name to a local file path, and
        /// ipsMV plays that file.
        /// </summary>
        IFileHelper ifh = DependencyService.Get<IFileHelper>();
        IPlaySoundMV ipsMV = DependencyService.Get<IPlaySoundMV>();

        public O19(XElement specs)
        {
            InitializeComponent();
            mediaUrl = Globals.mediaUrl;

            TapGestureRecognizer helpTap = new TapGestureRecognizer();
            helpTap.Tapped += (s, e) =>
            {
                helpClicked();
            };
            tb.AddTopBar(MainGrid);
            tb.tipsBtn.GestureRecognizers.Add(helpTap);

            XElement tip = specs.Element("tip");
            // hasTips becomes true whenever a tip element exists and is passed to the bottom bar,
            // but the tip bar itself is added only when the tip text is longer than three
            // characters.
            bool hasTips = false;
            if (tip != null)
            {
                hasTips = true;
                string sTipSnd = "";
                XElement tipSnd = specs.Element("tipsound");
                if (tipSnd != null)
                {
                    sTipSnd = mediaUrl + "snds/" + tipSnd.Value;
                }
                if (tip.Value.Length > 3)
                {
                    th = new TipHolder();
                    th.AddTip(MainGrid, tip.Value, sTipSnd);
                }
            }
            bb = new BottomBar();
            bb.AddBottomBar(MainGrid, hasTips);

            ph = new PokalHolder();
            ph.AddPokal(MainGrid);


            mainDoc = specs;
            numOfPoints = 0;



            // On Android, playback runs through ipsMV, which reports its end as an "Ended"
            // message; this subscription does the job that PlaybackEnded does on other platforms.
            if (Globals.isAndroid)
            {
                MessagingCenter.Subscribe<object, string>(this, "sPlayerMess", (sender, arg) =>
                {
                    if (arg == "Ended") { SoundFinished(); } });
            }
        }


        void initPart()
        {
            if (built) { return; }
            built = true;
            BackgroundColor = Globals.colOvnBack;
            scaleFactor = Globals.getScale();
            sndIsPlaying = false;
            player = CrossSimpleAudioPlayer.Current;
            player.PlaybackEnded += OnPlaybackComplete;
            questCount = 0;

            borderWidth = 5 * scaleFactor;

            FrameWidth = 90 * scaleFactor;
            HoriMarg = 20 * scaleFactor;
            VertMarg = -15 * scaleFactor;
            startY = 180 * scaleFactor;
            // Centers a row of three tiles. A row is 3 × FrameWidth + 2 × HoriMarg wide, so at
            // scale 1 it is 310 wide and starts 155 left of the page center.
            startX = (Application.Current.MainPage.Width / 2) - ((FrameWidth * 1.5) + HoriMarg);

            pgImgSrc = "";
            if (mainDoc.Element("pageimage") != null)
            {
                pgImgSrc = mainDoc.Element("pageimage").Value;
             
            }
            autoPlaySnd = false;
            // Autoplay is on only when the element's value is exactly "1".
            if ((mainDoc.Element("autoplaySound") != null)&&(mainDoc.Element("autoplaySound").Value=="1"))
            {
                autoPlaySnd = true;
            }

            setPage();
        }

        void setPage() {
            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // Taps are ignored while a sound plays, so a tile cannot be judged during
                // playback, and from a right answer until the next prompt is set or for good after
                // the last.
                if (!sndIsPlaying && !answered)
                {
                    activeFrame = s as Frame;
                    checkCorrect();
                }
            };

            stMain.Margin = new Thickness(0, 60 * scaleFactor, 0, 0);

            Grid grMain = new Grid()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 10 * scaleFactor, 0, 0)
            };
            // A page image is shown only if its name is longer than two characters. Android loads
            // it from the local media folder, and other platforms load it from mediaUrl + "imgs/".
            if (pgImgSrc.Length > 2)
            {
                string sImgUrl = mediaUrl + "imgs/" + pgImgSrc;
                if (Globals.isAndroid) { sImgUrl = ifh.GetLocalFilePath("Hej4_Media/" + pgImgSrc); }

                Image img = new Image()
                {
                    Source = sImgUrl,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 240 * scaleFactor,
                    Margin = new Thickness(0, 0, 0, 20 * scaleFactor),
                };
                InnerGrid.Children.Add(img);
             
            }

            fr = new Frame()
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Fill,                
                OutlineColor = Globals.colGray,
                OutlineRadius= (float)(10 * scaleFactor),
                OutlineWidth= (float)(5 * scaleFactor),
                BorderRadius= (float)(10 * scaleFactor),
                HeightRequest = 30 * scaleFactor,
                Padding = new Thickness(20 * scaleFactor, 5 * scaleFactor, 25 * scaleFactor, 5 * scaleFactor),
                Margin = new Thickness(60 * scaleFactor, 0, 60 * scaleFactor, 0)
            };
            lbl = new Forms9Patch.Label()
            {
                Margin = new Thickness(5,2,5,2),
                MinFontSize = 2,
                FontSize = 16 * scaleFactor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "",
                MaxLines = 2,
                Lines = 2,
                AutoFit = AutoFit.Lines
            };
            fr.Content = lbl;
           

            grSndsIcons = new Grid()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 20 * scaleFactor, 0)
            };


            TapGestureRecognizer TapSndRecognizer = new TapGestureRecognizer();
            TapSndRecognizer.Tapped += (s, e) =>
            {
                // Same guards stop a second playback from starting over the first, and the next
                // prompt's sound (or none, after the last) from playing before that prompt is set.
                if (!sndIsPlaying && !answered)
                {
                    // Uses the sound of the prompt at questCount. On Android the name is prefixed
                    // with the local media folder, because playSound resolves a local file there.
                    string sndFile = o19quests[questCount].snd;
                    if (Globals.isAndroid) { sndFile = "Hej4_Media/" + o19quests[questCount].snd; }
                    // If playing throws, playSound never reaches the line that sets sndIsPlaying,
                    // so input stays open; the icon is shown again and an alert reports the
                    // missing sound.
                    try { playSound(sndFile); } catch (Exception) { snd.IsVisible = true; Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK"); }                    
                }
            };
            sndAct = new Image
            {
                Source = ImageSource.FromResource("HejSvenska4.Interface.sound_act.png"),
                WidthRequest = 100 * scaleFactor,
                HeightRequest = 99 * scaleFactor
            };
            snd = new Image
            {
                Source = ImageSource.FromResource("HejSvenska4.Interface.sound.png"),
                WidthRequest = 100 * scaleFactor,
                HeightRequest = 99 * scaleFactor
            };
            grSndsIcons.Children.Add(sndAct);
            grSndsIcons.Children.Add(snd);
            snd.GestureRecognizers.Add(TapSndRecognizer);

            grMain.Children.Add(fr);
            grMain.Children.Add(grSndsIcons);
            stMain.Children.Add(grMain);

            o19quests = new List<O19Quest>();
            o19bjs = new List<O19Object>();

            int index = 0;
            // Each alt descendant must have txt, snd and img children, since a missing one makes
            // .Value throw on null. Entry i becomes prompt i and tile i.
            foreach (XElement item in mainDoc.Descendants("alt"))
            {
                O19Quest o = new O19Quest();
                o.questStr = item.Element("txt").Value;
                o.snd = item.Element("snd").Value;
                o.quesId = index + "";
                o19quests.Add(o);
              
                O19Object ob = new O19Object();
                ob.Img = item.Element("img").Value;
                ob.objId = index + "";
                o19bjs.Add(ob);

                index++;
            }
            // One point per prompt. setQuest reads o19quests[0] straight away, so the spec needs
            // at least one alt.
            maxPoints = o19quests.Count;
            tb.showPoints(maxPoints);
            addBtns();
        }

        void addBtns()
        {
            
            double positionX = startX;
            double positionY = startY;

            addedBtns = new List<Frame>();
            for (int i = 0; i < o19bjs.Count; i++)
            {
                // Every tile shares the one tap recognizer; its sender is the tapped frame, which
                // becomes activeFrame.
                Frame btn = new Frame()
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    HeightRequest = FrameWidth,
                    WidthRequest = FrameWidth,
                    BackgroundColor = Globals.colGray,
                    BorderColor = Color.White,
                    BorderRadius = (float)borderWidth,
                    OutlineWidth = (float)(5 * scaleFactor),
                    HasShadow = false,
                    Padding = 0,
                    Margin = new Thickness(0, 0, 0, 0),
                    GestureRecognizers = { tapGestureRecognizer },
                    Content=new Image()
                    {
                        Margin=5*scaleFactor,
                        Source = Globals.isAndroid ?
                        ifh.GetLocalFilePath("Hej4_Media/" + o19bjs[i].Img) :
                        mediaUrl + "imgs/" + o19bjs[i].Img
                    }
                };
                addedBtns.Add(btn);
                InnerGrid.Children.Add(btn);
                // ClassId links the tile to its prompt: checkCorrect and helpClicked compare it
                // with quesId, and both hold the entry index as text.
                btn.ClassId = i + "";
            }

            // Builds a random order by repeatedly removing a uniformly chosen tile from a copy, so
            // every order is equally likely; only screen positions change, not which tile matches
            // which prompt.
            List<Frame> origBtns = new List<Frame>(addedBtns);
            List<Frame> shuffledBtns = new List<Frame>();
            Random rnd = new Random();
            while (origBtns.Count > 0)
            {
                int rndInd = rnd.Next(origBtns.Count);
                shuffledBtns.Add(origBtns[rndInd]);
                origBtns.RemoveAt(rndInd);
            }

            for (int i = 0; i < shuffledBtns.Count; i++)
            {
                // Tiles use Start options and so sit at the grid's top-left; a zero-length
                // translation places each one at once at its cell's offset.
                shuffledBtns[i].TranslateTo(positionX, positionY, 0);
                
                positionX += FrameWidth + HoriMarg;
                // Breaks the row after the third, sixth and ninth tile, and at scale 1 each row
                // steps down 90 + 35 − 15 = 110. Tiles after the twelfth keep extending the fourth
                // row.
                if ((i == 2) || (i == 5) || (i == 8))
                {
                    positionX = startX;
                    positionY += FrameWidth + ((35 * scaleFactor) + VertMarg);
                }
            }
            setQuest();
        }
        void setQuest()
        {
            // Reopens input for the prompt. After a wrong answer this re-shows the same prompt,
            // because questCount did not move.
            answered = false;
            // A prompt text shorter than two characters hides the text frame and centers the sound
            // icon, making it a sound-only prompt. A prompt with text lays them out as setPage does.
            if (o19quests[questCount].questStr.Length < 2)
            {
                fr.WidthRequest = 0;
                fr.IsVisible = false;
                grSndsIcons.HorizontalOptions = LayoutOptions.Center;
                grSndsIcons.Margin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                // A width of -1 clears the zero width set for a sound-only prompt, returning the
                // frame to its default size.
                fr.WidthRequest = -1;
                fr.IsVisible = true;
                grSndsIcons.HorizontalOptions = LayoutOptions.End;
                grSndsIcons.Margin = new Thickness(0, 0, 20 * scaleFactor, 0);
                lbl.Text = o19quests[questCount].questStr;
            }
            // With autoplay, each prompt's sound starts as soon as the prompt is set, including
            // when a prompt is re-shown after a wrong answer.
            if (autoPlaySnd) {
                string sndFile = o19quests[questCount].snd;
                if (Globals.isAndroid) { sndFile = "Hej4_Media/" + o19quests[questCount].snd; }

                try { playSound(sndFile); } catch (Exception) { snd.IsVisible = true; Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK"); }                
            }
        }
        async void helpClicked()
        {
            if (answered) { return; }
            // Dims every tile except the one whose ClassId matches the current prompt, then
            // restores all of them to full opacity after two seconds.
            for (int i = 0; i < addedBtns.Count; i++)
            {
                if (addedBtns[i].ClassId != o19quests[questCount].quesId)
                {
                    addedBtns[i].Opacity = 0.3;
                }                
                else
                {
                    addedBtns[i].Opacity = 1;
                }
            }
            await Task.Delay(2000);
            for (int i = 0; i < addedBtns.Count; i++)
            {              
                addedBtns[i].Opacity = 1;                               
            }            
        }

        async void checkCorrect()
        {
            if (activeFrame.ClassId == o19quests[questCount].quesId)
            {
                activeFrame.BorderColor = Globals.colGreen;
                // answered is set before the await so that taps during the pause are ignored.
                // questCount advances here, so setQuest shows the next prompt after the pause.
                answered = true;
                numOfPoints++;
                questCount ++;
                updatePoints();
                await Task.Delay(2000);

                // For example, with three prompts, the third right answer makes numOfPoints 3,
                // which is not below maxPoints, so the trophy and next button show and answered
                // stays true.
                if (numOfPoints < maxPoints)
                {
                    for (int i = 0; i < addedBtns.Count; i++)
                    {
                        addedBtns[i].BorderColor = Color.White;
                    }
                    setQuest();
                }
                else
                {
                    showNextEx();
                }
            }
            else
            {
                activeFrame.BorderColor = Globals.colRed;
                // The top bar's updateErrors decides whether the prompt resets. If it returns
                // false, the red border stays and setQuest is not called.
                if (tb.updateErrors())
                {
                    await Task.Delay(2000);
                    for (int i = 0; i < addedBtns.Count; i++)
                    {
                        addedBtns[i].BorderColor = Color.White;
                    }
                    setQuest();
                }
            }
        }

        void playSound(string sUrl)
        {
            // Hiding the play icon shows the active icon beneath it for the length of playback.
            snd.IsVisible = false;
            if (Globals.isAndroid)
            {
                string sFilePath = ifh.GetLocalFilePath(sUrl);
                ipsMV.initPlayers(sFilePath);
              
            }
            else
            {
                // On other platforms, sounds stream from mediaUrl + "snds/", and the end arrives
                // through PlaybackEnded at OnPlaybackComplete.
                player.Load(mediaUrl + "snds/" + sUrl);
                player.Play();
            }
            // This line is reached only if loading and starting did not throw, so a failed play
            // leaves the flag clear.
            sndIsPlaying = true;
        }

        void OnPlaybackComplete(object sender, EventArgs e)
        {
            SoundFinished();
        }
        /// <summary>
        /// Shared end point for both platforms' playback-finished signals; it brings back the tap
        /// icon and reopens input.
        /// </summary>
        void SoundFinished()
        {
            snd.IsVisible = true;
            sndIsPlaying = false;
        }
        void updatePoints()
        {
            tb.updatePoints(numOfPoints, maxPoints);
        }
        /// <summary>
        /// Called once every prompt has been matched.
        /// </summary>
        void showNextEx()
        {
            ph.ShowPokal();
            bb.showNextBtn();
        }
        /// <summary>
        /// Runs initPart on every appearance; it builds the prompts and tiles and adds the
        /// PlaybackEnded handler on the first only, so returning keeps the learner's progress.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Applies the iOS safe-area insets as the page margin on each appearance.
            MainGrid.Margin = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
            initPart();
        }
    }
}
