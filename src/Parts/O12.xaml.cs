/*
 * Runs a fill-in-the-missing-word exercise built from an XML element. Each page element becomes a
 * sentence with one word blanked out, and the learner types that word into an entry. The
 * constructor adds the top bar, bottom bar, optional tip and trophy holder, then initPart builds
 * the layout, parses every page into the pages list and calls setQuest for the first one. All
 * handlers read the current item through pageCount. A correct answer plays the page's sound, and
 * the end of playback moves on through goNext to the next page or to the trophy and next button.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Text.RegularExpressions;
using System.ComponentModel;


using Plugin.SimpleAudioPlayer;

namespace HejSvenska4.Parts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class O12 : ContentPage
    {
        XDocument doc = null;
        XElement mainDoc=null;
        Grid gr = null;

        /// <summary>
        /// Base media location: images are read under "imgs/", and on non-Android platforms sounds
        /// are read under "snds/".
        /// </summary>
        string mediaUrl = "";
        TopBar tb = new TopBar();
        BottomBar bb = new BottomBar();

        TipHolder th = new TipHolder();
        PokalHolder ph = new PokalHolder();

        IFileHelper ifh = DependencyService.Get<IFileHelper>();
        IPlaySoundMV ipsMV = DependencyService.Get<IPlaySoundMV>();

        ISimpleAudioPlayer player = null;

        bool sndIsPlaying = false;

        /// <summary>
        /// Index into pages of the item on screen. Only nextQuest advances it, and only after
        /// goNext has checked the bound.
        /// </summary>
        int pageCount = 0;
        List<int> pageIndexes = null;
        List<O15Page> pages = null;

        double fontSizTxt = 0;
        double fontSizInput = 0;
        /// <summary>
        /// maxPoints equals the number of parsed pages, and numOfPoints rises by one for each
        /// correctly answered page.
        /// </summary>
        int maxPoints = 0;
        int numOfPoints = 0;

        double scaleFactor = 0;

        TapGestureRecognizer tapGestureRecognizer;
        Image sndAct;
        Image snd;
        Forms9Patch.Label mainLbl;
        Entry inTxt;
        Label streckLabel;
        Label hintLabel;
        Image okBtn;
        bool hideSnd;
        /// <summary>
        /// Set only when the sound playing is the one for a correct answer, so SoundFinished knows
        /// to advance. Sounds started from the ear image or by autoplay do not set it.
        /// </summary>
        bool correctSndPlayed;
        bool answered;
        bool autoPlaySnd;
        string myFont;
        Frame ImgFrameOuter;
        Image img;

        public O12(XElement specs)
        {
            InitializeComponent();
            mediaUrl = Globals.mediaUrl;

            //add help button
            var hbtGestureRecognizer = new TapGestureRecognizer();
            hbtGestureRecognizer.Tapped += (s, e) =>
            {
                helpClicked();
            };

            tb.AddTopBar(MainGrid);
            tb.tipsBtn.GestureRecognizers.Add(hbtGestureRecognizer);

            // The tip is added only when its text is longer than three characters, and haveTips
            // tells the bottom bar whether a tip exists.
            XElement tipEl = specs.Element("tip");
            bool haveTips = false;
            if (tipEl != null)
            {
                string sndUrl = "";
                XElement tipsnd = specs.Element("tipsound");
                if (tipsnd != null)
                {
                    sndUrl = mediaUrl+"snds/"+ tipsnd.Value;
                }
                if (tipEl.Value.Length > 3)
                {
                    haveTips = true;
                    th = new TipHolder();
                    th.AddTip(MainGrid, tipEl.Value, sndUrl);
                }
            }


            bb = new BottomBar();
            bb.AddBottomBar(MainGrid, haveTips);

            ph = new PokalHolder();
            ph.AddPokal(MainGrid);


            mainDoc = specs;
            
            pageCount = 0;
            BackgroundColor = Globals.colOvnBack;
            

            numOfPoints = 0;
			myFont = "Anonymous";
			// Android uses a different font family name for the same text style.
			if (Globals.isAndroid)
			{
                myFont = "Anonymous2";
			}


            initPart();
        }
        void initPart()
        {
            
            scaleFactor = Globals.getScale();
            hideSnd = false;

            var hSnd = mainDoc.Element("hideSnd");
            if (hSnd != null)
            {
                if (hSnd.Value == "1")
                {
                    hideSnd = true;
                }
            }

            autoPlaySnd = false;
            var autoSnd = mainDoc.Element("autoplaySound");
            if (autoSnd != null)
            {
                if (autoSnd.Value == "1")
                {
                    autoPlaySnd = true;
                }
            }
            

            // When the ear image is hidden the content starts lower: at scale 1 the top margin is
            // 80 instead of 50.
            double sndTop = 50 * scaleFactor;
            if (hideSnd)
            {
                sndTop = 80 * scaleFactor;
            }

            stMain.Margin = new Thickness(0, sndTop, 0, 0);

            fontSizTxt = 16 * scaleFactor;
            fontSizInput = 20 * scaleFactor;


            sndIsPlaying = false;
            player = CrossSimpleAudioPlayer.Current;

            // add ear image
            if (!hideSnd)
            {
				// sndAct and snd share the grid's single cell, and snd, added last, covers sndAct.
				// playSound hides snd to reveal the active image, and SoundFinished shows snd
				// again.
				Grid grSnd = new Grid();

				var sndTap = new TapGestureRecognizer();
				sndTap.Tapped += (s, e) =>
				{
					// Taps are ignored while a sound plays, because sndIsPlaying is cleared only
					// in SoundFinished.
					if (!sndIsPlaying)
					{
						var sndFile = pages[pageCount].Snd;
						// On Android the "Hej4_Media/" prefix is turned into a local file path
						// inside playSound. Other platforms get the bare name, which playSound
						// joins to mediaUrl plus "snds/".
						if (Globals.isAndroid)
						{
							sndFile = "Hej4_Media/" + pages[pageCount].Snd;
						}
						try
						{
							playSound(sndFile);
						}
						catch (Exception)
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

                grSnd.Children.Add(sndAct);
                grSnd.Children.Add(snd);
                stMain.Children.Add(grSnd);

				snd.GestureRecognizers.Add(sndTap);
			}


            // setQuest hides this frame for pages without an image.
            ImgFrameOuter = new Frame
            {
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 10,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, -10 * scaleFactor, 0, 10 * scaleFactor),
                HeightRequest = 140*scaleFactor,
                WidthRequest = 140 * scaleFactor,
                Content = new Frame
                {
                    BackgroundColor = Globals.colGray,
                    CornerRadius = 8,
                    Margin = new Thickness(5 * scaleFactor, 5 * scaleFactor, 5 * scaleFactor, 5 * scaleFactor),
                    HasShadow = false,
                    Padding = 0,
                    Content = img = new Image()
                }

            };
		    stMain.Children.Add(ImgFrameOuter);


            // add question label

            Forms9Patch.Frame f = new Forms9Patch.Frame
			{
				BackgroundColor = Color.White,
				BorderColor = Globals.colGray,
                Padding = new Thickness(15 * scaleFactor, 11 * scaleFactor, 15 * scaleFactor, 5 * scaleFactor),
                Margin = new Thickness(10 * scaleFactor, -10 * scaleFactor, 10 * scaleFactor, 10 * scaleFactor),
                BorderRadius = (float)(5 * scaleFactor),
                OutlineWidth = (float)(5 * scaleFactor),
                HasShadow = true,
				Content = mainLbl = new Forms9Patch.Label
				{
					FontSize = fontSizTxt + 2 * scaleFactor,
					FontFamily = myFont,
					VerticalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center,
					Margin = new Thickness(2 * scaleFactor, 10 * scaleFactor, 2 * scaleFactor, 10 * scaleFactor)
				}


			};

            

			stMain.Children.Add(f);



            //add input area
            Forms9Patch.Frame f2 = new Forms9Patch.Frame
            {
                BackgroundColor = Color.White,
                BorderColor = Color.Silver,
                Padding = new Thickness(20 * scaleFactor, 20 * scaleFactor, 20 * scaleFactor, 10 * scaleFactor),
                Margin = new Thickness(10 * scaleFactor, -10 * scaleFactor, 10 * scaleFactor, 10 * scaleFactor),
				BorderRadius = (float)(5 * scaleFactor),
				OutlineWidth = (float)(5 * scaleFactor),
				HasShadow = true
			};
            
            // streckLabel shows one dash per letter of the expected word under the entry. On
            // Android it is added before the entry, so the entry is drawn over it; elsewhere it is
            // added after the entry.
            Grid gr = new Grid();
			int streckMarg = 0;
			if (!Globals.isAndroid)
			{
				streckMarg = 5;
			}

            streckLabel = new Label {
                Margin = new Thickness(streckMarg, fontSizInput, 0, 0),
                FontSize = fontSizInput,
                FontFamily = myFont,
                IsEnabled = false, TextColor = Color.Gray,
                HeightRequest = 5*scaleFactor
            };

            streckLabel.Text = "-";


            // The initial text is replaced by an empty string in setQuest before the first item is
            // shown.
            inTxt = new CustomEntry() { 
                Text = "I am an Editor",
                Margin=new Thickness(0, 0, 0, 0),
				FontFamily = myFont,
				FontSize = fontSizInput,
                
            };
            
            inTxt.TextChanged += Entry_TextChanged;
            
			inTxt.Completed += Entry_Completed;
			// Spell check, text prediction and keyboard flags are turned off so the platform
			// neither changes nor suggests the word the learner must type.
			inTxt.IsSpellCheckEnabled = false;
			inTxt.IsTextPredictionEnabled = false;
			inTxt.Keyboard = Keyboard.Create(KeyboardFlags.None);


			if (Globals.isAndroid)
			{
				streckLabel.Margin = new Thickness(5 * scaleFactor, fontSizInput + 3*scaleFactor, 0, 0);
                gr.Children.Add(streckLabel);
            }
			gr.Children.Add(inTxt);

			if (!Globals.isAndroid)
			{
                gr.Children.Add(streckLabel);
            }

            f2.Content = gr;
            stMain.Children.Add(f2);







            StackLayout st = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };
            

            // Holds the answer word at opacity 0; helpClicked makes it visible for three seconds.
            hintLabel = new Label {
                Margin = new Thickness(30, 0, 0, 0),
                FontSize = fontSizInput,
				FontFamily = myFont,
				IsEnabled=false, TextColor=Color.Black
            };

            var okClick = new TapGestureRecognizer();
            okClick.Tapped += (s, e) =>
            {
                // The button stays hidden until Entry_TextChanged shows it again, which happens
                // when the text changes while at full length.
                okBtn.IsVisible=false;
                checkCorrect();
            };
            okBtn = new Image { Source = ImageSource.FromResource("HejSvenska4.Interface.Ok_Knapp105x84.png") };
            okBtn.HorizontalOptions = LayoutOptions.EndAndExpand;
            okBtn.Margin = new Thickness(0, -5, 10, 0);
            okBtn.WidthRequest = 84 * scaleFactor; 
            okBtn.HeightRequest = 67.2 * scaleFactor;
            okBtn.GestureRecognizers.Add(okClick);


            st.Children.Add(hintLabel);
            st.Children.Add(okBtn);

            stMain.Children.Add(st);





            pages = new List<O15Page>();
            int mp = 0;

            // Each page needs snd and txt elements; img is optional.
            foreach (var page in mainDoc.Descendants("page")){
                O15Page p = new O15Page();
                p.Img = "";
                try
                {
                    // A missing img element throws here, and the catch leaves Img as "", so no
                    // image is shown.
                    p.Img = page.Element("img").Value;
                }catch(Exception){}
                p.Snd = page.Element("snd").Value;
                p.MainTxt = page.Element("txt").Value;

                // The *R* and *-R* markers become red font tags. Example: "Det ***är bra ." splits
                // into "Det " and "är bra .". The word runs to the first space, so QuestTxt is
                // "är" and rst is " bra .". The regex drops the space before ".", giving
                // StrippedTxt "Det __ bra." and CorrTxt "Det är bra.". The text must contain "***"
                // and a space after the word, and an underscore inside the word stands for a
                // space.
                string[] eSplit = page.Element("txt").Value.Replace("*R*","<font color='red'>").Replace("*-R*","</font>").Split(new string[] { "***" }, StringSplitOptions.None);
                //split to get the words/quest to write:
                int indEx = eSplit[1].IndexOf(" ");
                p.QuestTxt = eSplit[1].Substring(0,indEx);
                p.QuestTxt = p.QuestTxt.Replace("_", " ");
                string rst = eSplit[1].Substring(indEx);
                string questUscore = "";
                // One underscore per character of the word, counted after underscores were turned
                // into spaces.
                for(int ix=0;ix<p.QuestTxt.Length;ix++)
                {
                    questUscore = questUscore + "_";
                }

                

                Regex r = new Regex(@"\s+(\p{P})");
				rst = r.Replace(rst, "$1");

				p.StrippedTxt = eSplit[0]+questUscore+rst;

                p.CorrTxt = eSplit[0]+p.QuestTxt+rst;
				// The regex runs again over the whole text, so spaces before punctuation in the
				// part before the word are removed here too, while StrippedTxt keeps them.
				p.CorrTxt = r.Replace(p.CorrTxt, "$1");
				
                mp++;
                pages.Add(p);
            }

            maxPoints = mp;



			tb.showPoints(maxPoints);
			setQuest();

        }

        void setQuest()
        {
            answered = false;
            string tmpTxt = pages[pageCount].StrippedTxt;
            // *nl* markers become line breaks only at display time, and HtmlText renders the font
            // tags.
            tmpTxt = tmpTxt.Replace("*nl*", "\n");
            mainLbl.HtmlText = tmpTxt;
            inTxt.Text = "";
            // MaxLength equals the word length, so the text can never be longer and the OK button
            // appears only when it is exactly full.
            inTxt.MaxLength = pages[pageCount].QuestTxt.Length;
            string scr = "";
            for (int i = 0; i < pages[pageCount].QuestTxt.Length; i++)
            {
                scr = scr + "-";
            }

            streckLabel.Text = scr;
            hintLabel.Text = pages[pageCount].QuestTxt;
            hintLabel.Opacity = 0;
            okBtn.IsVisible=false;
            inTxt.Focus();

            if (autoPlaySnd)
            {
                var sndFile = pages[pageCount].Snd;
				if (Globals.isAndroid)
				{
					sndFile = "Hej4_Media/" + pages[pageCount].Snd;
				}
				try
				{
					playSound(sndFile);
				}
				catch (Exception)
				{
					Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
					if (!hideSnd) snd.IsVisible = true;
				}
            }

            // An image is shown only when its name is longer than two characters.
            if(pages[pageCount].Img.Length > 2)
            {
                var imgUrl = mediaUrl + "imgs/" + pages[pageCount].Img;
                if (Globals.isAndroid)
                {
                    imgUrl = ifh.GetLocalFilePath("Hej4_Media/" + pages[pageCount].Img);
                }

                img.Source = imgUrl;
                ImgFrameOuter.IsVisible = true;
            }
            else
            {
                ImgFrameOuter.IsVisible = false;
            }

        }

        async void nextQuest()
        {
            // After a correct answer's sound ends, SoundFinished waits 1 s and this waits 2 s, so
            // the next item appears 3 s later; when the sound fails, only these 2 s apply.
            await Task.Delay(2000);
            pageCount++;
            inTxt.Focus();
            setQuest();
        }

        void checkCorrect()
        {
            // Once the right answer is given, input is ignored until setQuest draws the next item.
            if (answered) return;
            // Exact, case-sensitive comparison with the expected word.
            if (inTxt.Text == pages[pageCount].QuestTxt)
            {
                answered = true;
                correctSndPlayed = true;
                var sndFile = pages[pageCount].Snd;
                if (Globals.isAndroid)
                {
                    sndFile = "Hej4_Media/"+pages[pageCount].Snd;
                }
				try
				{
					playSound(sndFile);
				}
				catch (Exception)
				{
                    Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
                    // With no sound there is no end event, so the ear image comes back and
                    // advancing happens here instead.
                    correctSndPlayed = false;
                    if (!hideSnd) snd.IsVisible = true;
                    goNext();
				}      
                 
                // The completed sentence is shown and the point is counted even when the sound
                // could not be played.
                var tmpTxt = pages[pageCount].CorrTxt;
				tmpTxt = tmpTxt.Replace("*nl*", "\n");
                mainLbl.HtmlText = tmpTxt;
                inTxt.Text = "";
                numOfPoints++;
                tb.updatePoints(numOfPoints,maxPoints);
            }
            else
            {
                // When tb.updateErrors returns true the entry is cleared and refocused; otherwise
                // the wrong text stays.
                if (tb.updateErrors())
                {
                    inTxt.Text = "";
                    inTxt.Focus();
                }
                
            }
        }

        void goNext()
        {
            // With 5 pages, indices 0 to 3 lead to the next item, and at index 4 the trophy and
            // next button are shown instead.
            if (pageCount < pages.Count - 1)
            {
                nextQuest();
            }
            else
            {
                showNextEx();
            }
        }

        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The OK button shows once the typed text reaches the word's length and hides again if
            // characters are deleted.
            if (inTxt.Text.Length >= pages[pageCount].QuestTxt.Length)
            {
                okBtn.IsVisible=true;
            }
            else
            {
                okBtn.IsVisible=false;
            }
        }

        void playSound(string sUrl)
        {
            if (!hideSnd)
            {
                snd.IsVisible = false;
            }
			// On Android the platform player gets a local file path, and its end is reported
			// through the "sPlayerMess" message. Elsewhere the shared player loads the URL and
			// raises PlaybackEnded.
			if (Globals.isAndroid)
			{
                var url = ifh.GetLocalFilePath(sUrl);
				ipsMV.initPlayers(url);
			}
			else
			{
				player.Load(mediaUrl + "snds/" + sUrl);
				player.Play();
			}
            // Reached only when starting playback did not throw, so a failed sound leaves the flag
            // unchanged.
            sndIsPlaying = true;
        }

        void showNextEx()
        {
            ph.ShowPokal();
            bb.showNextBtn();
        }

        void Entry_Completed(object sender, EventArgs e)
        {
            
            checkCorrect();
        }

        async void helpClicked()
        {
            // Shows the answer word half-transparent for three seconds, then hides it and returns
            // focus to the entry.
            hintLabel.Opacity = 0.7;
            await Task.Delay(3000);
            hintLabel.Opacity = 0;
            inTxt.Focus();

        }

		async void OnPlaybackComplete(object sender, EventArgs e)
		{
            SoundFinished();
		}

        async void SoundFinished()
        {
			if (!hideSnd)
			{
				snd.IsVisible = true;
			}

			// The flag is cleared before the delay, so only one advance happens per correct
			// answer.
			if (correctSndPlayed)
            {
                correctSndPlayed = false;
                await Task.Delay(1000);
                goNext();
            }
            // Cleared after the advance is scheduled, which lets the ear image start a sound
            // again.
            sndIsPlaying = false;
        }

        /// <summary>
        /// The player is a shared instance, so its handler and the Android subscription are removed
        /// to stop events reaching a page that is not shown; OnAppearing adds them again.
        /// </summary>
        protected override void OnDisappearing()
		{
			base.OnDisappearing();
			if (Globals.isAndroid) MessagingCenter.Unsubscribe<object, string>(this, "sPlayerMess");
			try
			{
				player.PlaybackEnded -= OnPlaybackComplete;
			}catch(Exception){}
		}

		protected override void OnAppearing()
		{
            base.OnAppearing();
            MainGrid.Margin = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());

            // Added on each appearance; OnDisappearing removes it so the shared player does not
            // keep a second subscription.
            player.PlaybackEnded += OnPlaybackComplete;
			if (Globals.isAndroid)
			{
				MessagingCenter.Subscribe<object, string>(this, "sPlayerMess", (sender, arg) =>
				{
					// Only the "Ended" message is handled, and it is treated like the end of
					// playback on other platforms.
					if (arg == "Ended") SoundFinished();
				});
			}
			inTxt.Focus();

		}


        

    }
}
