/*
 * Builds an exercise page from an XML element: an optional tip and the bottom bar, an optional
 * character row with a speech text and a replayable sound, and a grid of picture frames, one per
 * "alt" element, each playing its own sound when tapped. Only one sound plays at a time, because
 * sndIsPlaying blocks taps until playback ends. On Android sounds go through IPlaySoundMV and
 * their end arrives as a MessagingCenter message; elsewhere a SimpleAudioPlayer raises
 * PlaybackEnded. Once every picture's sound has finished at least once, the bottom bar's next
 * button is shown.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Forms9Patch;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.SimpleAudioPlayer;

namespace HejSvenska4.Parts
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class M7 : ContentPage
	{
        //BottomBar
        BottomBar bb = new BottomBar();
		TipHolder th = new TipHolder();
        XElement mainDoc;
        String mediaUrl;
        IFileHelper ifh = DependencyService.Get<IFileHelper>();
        IPlaySoundMV ipsMV = DependencyService.Get<IPlaySoundMV>();

        /// <summary>
        /// One entry per "alt" element, in document order; the list index as a string is both the
        /// entry's objectId and the ClassId of its frames, which is how a tap finds its entry.
        /// </summary>
        List<M7Object> m7objects;
        /// <summary>
        /// Layout values set in initPart, each multiplied by scale; startX and startY are the
        /// top-left of the first picture frame, and VertMarg is also changed by addGridFrames.
        /// </summary>
        double scale, fontsize, FrameWidth, HoriMarg, VertMarg,startX,startY,borderWidth;
        ISimpleAudioPlayer M7player;
        /// <summary>
        /// sndIsPlaying is true from the start of any sound until its end handler runs; taps are
        /// ignored in between.
        /// </summary>
        Boolean sndIsPlaying, hasChar=false;
        Grid grSndsIcons;
        TapGestureRecognizer tapGestureRecognizer;
        Xamarin.Forms.Image sndAct, snd;
        String pgImgSrc;
        TapGestureRecognizer objTap;
        String myFont;
        /// <summary>
        /// True while the character sound is the one playing, so the shared end handlers call
        /// SoundFinished2 instead of SoundFinished.
        /// </summary>
        Boolean charSndPlayed=false;
        /// <summary>
        /// The picture whose sound was started last; SoundFinished marks this one as played.
        /// </summary>
        M7Object activeObject;

        public M7 (XElement specs)
		{
			InitializeComponent ();
            mediaUrl = Globals.mediaUrl;

            //Check TIP
            XElement tip = specs.Element("tip");
            // hasTip becomes true whenever a "tip" element exists, even when its text is too short
            // for a TipHolder, so the bottom bar still lifts its next button in that case.
            Boolean hasTip = false;
            if (tip != null)
            {
                hasTip = true;
                //Check TIP sound
                String soundUrl = "";
                XElement tipSound = specs.Element("tipsound");
                if (tipSound != null)
                {
                soundUrl = mediaUrl + "snds/" + tipSound.Value;
                }

                // A tip of three or fewer characters is not shown.
                if (tip.Value.Length > 3)
				{
					th = new TipHolder();
					th.AddTip(MainGrid, tip.Value, soundUrl);
				}
			}

            bb = new BottomBar();
            bb.AddBottomBar(MainGrid, hasTip);

			mainDoc = specs;

                    initPart();
        }

        void initPart()
        {
            MainGrid.BackgroundColor = Globals.colModelBack;

			charSndPlayed = false;
            scale = Globals.getScale();
            borderWidth = 5 * scale;
            FrameWidth = 110 * scale;
            HoriMarg = 10 * scale;
            VertMarg = 30 * scale;
            startY = 70 * scale;
            // Centers a three-column row: half the page width minus one and a half frames and one
            // gap. At scale 1 on an 800-wide page: 400 - (165 + 10) = 225, so the columns start at
            // 225, 345 and 465 and the right edge is 575, centered on 400.
            startX = (Application.Current.MainPage.Width / 2) - ((FrameWidth * 1.5) + HoriMarg);
            fontsize = 14 * scale ;
			sndIsPlaying = false;
            M7player = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            // PlaybackEnded drives OnPlaybackComplete for non-Android playback.
            M7player.PlaybackEnded += OnPlaybackComplete;

            pgImgSrc = "";
            XElement pageImage = mainDoc.Element("pageimage");
            if (pageImage != null)
            {
                pgImgSrc = pageImage.Value;
            }

            XElement charElement = mainDoc.Element("char");
            hasChar = false;
            if (charElement != null)
            {
                grSndsIcons = new Grid
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(-20 * scale, 0, 0, 0)
                };
                tapGestureRecognizer = new TapGestureRecognizer();
                {
                    tapGestureRecognizer.Tapped += (s, e) =>
                    {
                        // Replays the character sound only when nothing is playing; if starting it
                        // throws, the alert appears and SoundFinished2 restores the icon and
                        // flags.
                        if (!sndIsPlaying)
                        {
                            string tSound = mainDoc.Element("char").Element("snd").Value;

                            try
                            {
                                playSound2(tSound);
                            }
                            catch (Exception x)
                            {
                                Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
                                SoundFinished2();
                            }
                        }
                    };
                }

                sndAct = new Xamarin.Forms.Image()
                {               
                    Source = ImageSource.FromResource("HejSvenska4.Interface.sound_act.png"),                 
                    WidthRequest = 60 * scale,
                    HeightRequest = 59 * scale
                };

                snd = new Xamarin.Forms.Image()
                {
                    Source = ImageSource.FromResource("HejSvenska4.Interface.sound.png"), 
                    WidthRequest = 60 * scale,
                    HeightRequest = 59 * scale
                };

                // Both icons share one grid cell, so the "active" icon under the speaker shows
                // only while playSound2 has hidden the speaker.
                grSndsIcons.Children.Add(sndAct);
                grSndsIcons.Children.Add(snd);

                snd.GestureRecognizers.Add(tapGestureRecognizer);

                hasChar = true;
                StackLayout charStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Start,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 80 * scale,
                    Margin = new Thickness(0, (20 * scale), 0, 0)
                };

                String charImgSrc = mediaUrl + "imgs/" + mainDoc.Element("char").Element("img").Value;
                // On Android media are read from local files under Hej4_Media through IFileHelper
                // instead of from the media URL; page images, pictures and sounds are switched the
                // same way.
                if (Globals.isAndroid) { charImgSrc = ifh.GetLocalFilePath("Hej4_Media/" + mainDoc.Element("char").Element("img").Value); }

                Xamarin.Forms.Image charImg = new Xamarin.Forms.Image()
                {
                    Source = charImgSrc,
                    HeightRequest = 70 * scale,
                    WidthRequest = 70 * scale,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, -5 * scale, 0),
                };

                Forms9Patch.Frame txtStrFrame = new Forms9Patch.Frame
                {
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.Start,
                    OutlineColor = Globals.colGray,
                    OutlineRadius = (float)(10 * scale),
                    OutlineWidth = (float)(5 * scale),
                    BorderRadius = (float)(10 * scale),
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 50 * scale,
                    Padding = new Thickness(20 * scale, 5 * scale, 25 * scale, 5 * scale),
                };

                Forms9Patch.Label charStr = new Forms9Patch.Label()
                {
                    MinFontSize = 2,
                    FontSize = 16 * scale,
                    Margin = new Thickness(5, 2, 5, 2),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = mainDoc.Element("char").Element("txt").Value,
                    MaxLines = 2,
                    Lines = 2,
                    AutoFit = Forms9Patch.AutoFit.Lines,
                    FontFamily = "HejSvenska4.Resources.Fonts."+Globals.mainFont+".ttf",
                };

                txtStrFrame.Content = charStr;
                charStack.Children.Add(charImg);
                charStack.Children.Add(txtStrFrame);
                charStack.Children.Add(grSndsIcons);
              
                MainGrid.Children.Add(charStack);
                // Moves the picture grid down to leave room for the character row.
                startY = 110 * scale;

                String tSound2 = mainDoc.Element("char").Element("snd").Value;

                // The character sound starts as soon as the page is built, and because it sets
                // sndIsPlaying, picture taps are ignored until it ends.
                try
                {
                    playSound2(tSound2);
                }
                catch (Exception x)
                {
                    Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
                    SoundFinished2();
                }
            }

            activeObject = null;
            m7objects = new List<M7Object>();
            int count = 0;
            // Descendants finds "alt" elements at any depth; each one needs img, txt and snd
            // children, which are read through .Value.
            foreach (var el in mainDoc.Descendants("alt"))
            {
                M7Object m7o = new M7Object();
                m7o.imgUrl = el.Element("img").Value;
                m7o.str = el.Element("txt").Value;
                m7o.sndUrl = el.Element("snd").Value;
                m7o.objectId = "" + count;
                m7o.isPlayed = false;
                m7objects.Add(m7o);
                count++;
            }

            objTap = new TapGestureRecognizer
            {
            };
            // One recognizer is shared by every picture and caption frame; the sender's ClassId
            // gives the index of the sound to play.
            objTap.Tapped += (s, e) =>
            {
                Forms9Patch.Frame f = s as Forms9Patch.Frame;
                if (!sndIsPlaying)
                {
                    playSound(f.ClassId);
                }
            };
            
            addGridFrames();
        }

 

            void addGridFrames()
        {
            // nx and ny are the running top-left of the next frame; the frames are Start-aligned
            // in MainGrid and placed by translating them from its top-left corner.
            double nx = startX;
            double ny = startY;
            
            // A page image path of two characters or fewer counts as absent.
            if (pgImgSrc.Length > 2)
            {
                String pageImgSrc = mediaUrl + "imgs/" + pgImgSrc;
                if (Globals.isAndroid) { pageImgSrc = ifh.GetLocalFilePath("Hej4_Media/" + pgImgSrc); }

                Xamarin.Forms.Image pgImg = new Xamarin.Forms.Image()
                {
                    Source = pageImgSrc,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 240 * scale,
                    WidthRequest = 240 * scale,
                    Margin = new Thickness(0,0,0,40*scale)
                };
                MainGrid.Children.Add(pgImg);
            }
            
            for (int i = 0; i < m7objects.Count; i++)
            {
                
				Forms9Patch.Frame imgFrame = new Forms9Patch.Frame
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,

                    HeightRequest = FrameWidth,
                    WidthRequest = FrameWidth,
                    BackgroundColor = Globals.colGray,
                    BorderColor = Color.White,
                    BorderRadius = (float)borderWidth,
                    OutlineWidth = (float)(5*scale),
                    HasShadow = false,
                    
                    Padding = new Thickness(borderWidth),
                    Margin = new Thickness(0, 0, 0, 0)
                };

                String imgSrc = mediaUrl + "imgs/" + m7objects[i].imgUrl;
                if (Globals.isAndroid) { imgSrc = ifh.GetLocalFilePath("Hej4_Media/" + m7objects[i].imgUrl); }
                imgFrame.Content = new Xamarin.Forms.Image() { Source = imgSrc, Margin = 5 * scale };

                //position of big frames
                if (i == 4 && m7objects.Count == 5)
                {
                    
                    nx = nx + FrameWidth + HoriMarg;
                }


                MainGrid.Children.Add(imgFrame);
                // TranslateTo animates the frame into place and is not awaited, so the loop goes
                // on while frames are still moving.
                imgFrame.TranslateTo(nx, ny);
                imgFrame.ClassId = "" + i;
                imgFrame.GestureRecognizers.Add(objTap);

                // Text of one character or less gets no caption frame.
                if (m7objects[i].str.Length > 1)
                {
                    Forms9Patch.Frame txtStrFrame = new Forms9Patch.Frame
                    {
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.Start,

                        HeightRequest = 40 * scale,
                        WidthRequest = FrameWidth - (10 * scale),
                        BorderRadius = (float)borderWidth,
                        OutlineWidth = (float)(2 * scale),
                        BackgroundColor = Color.White,
                        BorderColor = Globals.colGray,
                        HasShadow = false,
                        Padding = new Thickness(5 * scale, 2 * scale, 5 * scale, 5 * scale),
                        Margin = new Thickness(0, 0, 0, 0)
                    };
                    // Caption frames share objTap and carry the same ClassId as their picture, so
                    // tapping a caption plays the picture's sound.
                    txtStrFrame.GestureRecognizers.Add(objTap);

                    Forms9Patch.Label txtLbl = new Forms9Patch.Label()
                    {
                        Text = m7objects[i].str,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        MinFontSize = 3 * scale,
                        FontSize = fontsize,
                        Lines = 2,
						AutoFit = Forms9Patch.AutoFit.Width,
                        FontFamily = "HejSvenska4.Resources.Fonts." + Globals.mainFont + ".ttf",
                    };

                    //fix font size
                    if (Globals.isAndroid)
                    {
                        // On Android the size comes from the text length instead: up to 10
                        // characters gives 16×scale, 11–13 gives 14, 14–18 gives 12, 19–24 gives
                        // 10 and over 24 gives 8; a 15-character text gets 12×scale.
                        txtLbl.FontSize = setFontSize(m7objects[i].str.Length);
                    }


                    txtStrFrame.Content = txtLbl;
                    txtStrFrame.ClassId = "" + i;

                    MainGrid.Children.Add(txtStrFrame);

                    // The caption sits 5×scale below the picture's bottom edge.
                    txtStrFrame.TranslateTo(nx, ny + FrameWidth + (5 * scale));

                    m7objects[i].strFrame = txtStrFrame;

                   

                }
                else
                {
                    // Without a caption the row gap shrinks, and VertMarg keeps -30×scale for
                    // every later row wrap on the page. At scale 1 the row step becomes 110 + 35 -
                    // 30 = 115 instead of 110 + 35 + 30 = 175.
                    VertMarg = -30 * scale;
                }
                nx = nx + (FrameWidth + HoriMarg);
                // Rows wrap after indexes 2, 5 and 8, giving up to three rows of three; any later
                // items keep going right along the fourth row.
                if (i == 2 || i == 5 || i == 8)
                {
                    nx = startX;
                    ny = ny + FrameWidth + (35 * scale) + VertMarg;
                }
                m7objects[i].imgFrame = imgFrame;
            }
        }

        void playSound(String sId)
        {
            // The id comes from a frame's ClassId, set from the same index as objectId; the orange
            // border marks the playing picture until SoundFinished turns it green.
            M7Object ttObj = getObj(sId);
            ttObj.imgFrame.BorderColor = Globals.colOrange;
            activeObject = ttObj;

            String sndFile = mediaUrl + "snds/" + ttObj.sndUrl;
            if (Globals.isAndroid) { sndFile = "Hej4_Media/" + ttObj.sndUrl; }

                if (Globals.isAndroid)
                {
                    var file = ifh.GetLocalFilePath(sndFile);
                    // On Android the end of playback arrives as an "Ended" message, handled by the
                    // subscription made in OnAppearing.
                    ipsMV.initPlayers(file);
                }
                else {
                    M7player.Load(sndFile);
                    M7player.Play(); // Kick off the audio player   
                  
                }     

            sndIsPlaying = true;
        }

        void playSound2(String sId)
        {
            charSndPlayed = true;
            String sndFile = mediaUrl + "snds/" + sId;
            // Hides the speaker icon so the "active" icon beneath it shows while the sound plays.
            snd.IsVisible = false;

            if (Globals.isAndroid) { sndFile = "Hej4_Media/" + sId; }

                if (Globals.isAndroid)
                {
                    var file = ifh.GetLocalFilePath(sndFile);
                    ipsMV.initPlayers(file);
                }
                else {
                    M7player.Load(sndFile);
                    M7player.Play(); // Kick off the audio player   
                  
                }           
            
            sndIsPlaying = true;
        }

      
        void OnPlaybackComplete(object sender, EventArgs e)
        {
            // Both the character sound and picture sounds end here, so charSndPlayed decides which
            // finish routine runs.
            if (charSndPlayed)
            {
                SoundFinished2();
            }
            else
            {
                SoundFinished();
            }
        }

        void SoundFinished()
        {
            // isPlayed is a flag, so replaying a picture does not count it twice; the next button
            // appears once done reaches the number of pictures.
            activeObject.isPlayed = true;
            activeObject.imgFrame.BorderColor = Globals.colGreen;
            sndIsPlaying = false;
            int done = 0;
            for (int i = 0; i < m7objects.Count; i++)
            {
                if (m7objects[i].isPlayed)
                {
                    done++;
                }
            }
            if (done >= m7objects.Count)
            {
                showNextEx();
            }
        }

        void SoundFinished2()
        {
            sndIsPlaying = false;
            charSndPlayed = false;
            snd.IsVisible = true;
        }

        Double setFontSize(int strLen)
        {
            // The thresholds are checked in rising order, so the last one exceeded sets the size.
            double fontSize = 16 * scale;
            if (strLen > 10)
            {
                fontSize = 14 * scale;
            }
            if (strLen > 13)
            {
                fontSize = 12 * scale;
            }
            if (strLen > 18)
            {
                fontSize = 10 * scale;
            }
            if (strLen > 24)
            {
                fontSize = 8 * scale;
            }
            return fontSize;
        }

       M7Object getObj(String inId)
        {
            // Linear scan: with duplicate ids the last match wins, and an unknown id returns null.
            M7Object returnObj = null;
            for (int i = 0; i < m7objects.Count; i++)
            {
                if (m7objects[i].objectId == inId)
                {
                    returnObj = m7objects[i];
                }
            }
            return returnObj;
        }

        void showNextEx()
        {
            bb.showNextBtn();
            //show next btn
        }

        void TipsBtn_Clicked(object sender, System.EventArgs e)
		{
			
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Globals.isAndroid)
            {
                // The handler is added on each appearance and removed in OnDisappearing, so only a
                // page that is on screen reacts to "Ended" messages.
                MessagingCenter.Subscribe<Object, String>(this, "sPlayerMess", (sender, arg) => {
                    if (arg == "Ended")
                    {
                        if (charSndPlayed)
                        {
                            SoundFinished2();
                        }
                        else
                        {
                            SoundFinished();
                        }
                    }
                });
            }
            // Back after OnDisappearing released the player: a new one, and the sound it cut off
            // plays again.
            if (M7player == null)
            {
                M7player = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
                M7player.PlaybackEnded += OnPlaybackComplete;
                if (sndIsPlaying && charSndPlayed)
                {
                    playSound2(mainDoc.Element("char").Element("snd").Value);
                }
                else if (sndIsPlaying)
                {
                    playSound(activeObject.objectId);
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Unsubscribing stops later "Ended" messages from reaching this page after it is gone;
            // the Android sound stops too.
            if (Globals.isAndroid) { MessagingCenter.Unsubscribe<Object, String>(this, "sPlayerMess"); ipsMV.StopSound(); }
            // Any exception from stopping or disposing is ignored; M7player becomes null only when
            // all three calls succeed, which is what makes OnAppearing create a new player.
            try
            {
                M7player.Stop();
                M7player.PlaybackEnded -= OnPlaybackComplete;
                M7player.Dispose();
                M7player = null;
            }
            catch (Exception)
            {
            }
        }
    }
}
