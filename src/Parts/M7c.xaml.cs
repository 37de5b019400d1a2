/*
 * Builds a listening page from an XML spec: each alt element becomes a tappable gray frame showing
 * its text, laid out in rows of three around the page center, with an optional page image, tip and
 * bottom bar. Tapping a frame plays its sound, outlines it orange and blocks further taps until
 * playback ends. When playback ends the frame turns green and counts as played. Playback ends
 * through the player's PlaybackEnded event on other platforms or an "Ended" message on Android,
 * and both paths lead to SoundFinished. Once every word has been played, the bottom bar shows its
 * next button.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml.Linq;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

using Forms9Patch;
using Xamarin.Forms.Xaml;
using System.CodeDom.Compiler;
using Plugin.SimpleAudioPlayer;

namespace HejSvenska4.Parts
{
    public partial class M7c : ContentPage
    {         
  
        XElement mainDoc;
        string mediaUrl;
        List<M7cObject> m7cobjects;

        double scale;
        double fontsize;
        double FrameWidth;
        double FrameHeight;
        double HoriMarg;
        double VertMarg;
        double startX;
        double startY;
        double borderWidth;
        ISimpleAudioPlayer M7cplayer;
        /// <summary>
        /// True from the start of playSound until SoundFinished. While true, taps are ignored, so
        /// only one word plays at a time.
        /// </summary>
        bool sndIsPlaying;
        bool wideBtns;
        string pgImgSrc;

        private TapGestureRecognizer objTap;
        /// <summary>
        /// The word whose sound was started last. SoundFinished marks this object as played, and
        /// OnAppearing replays it.
        /// </summary>
        M7cObject activeObject;

        BottomBar bb = new BottomBar();
        TipHolder th = new TipHolder();

        IFileHelper ifh = DependencyService.Get<IFileHelper>();
        IPlaySoundMV ipsMV = DependencyService.Get<IPlaySoundMV>();

        public M7c(XElement specs)
        {

            InitializeComponent();

            mediaUrl = Globals.mediaUrl;

            //Add bottom 
            XElement tip = specs.Element("tip");
            bool hasTip = false;
            if (tip != null)
            {
                hasTip = true;
                string soundUrl = "";
                XElement tipSound = specs.Element("tipsound");
                if (tipSound != null) 
                {
                    // Sound names in the spec are relative, so they are joined to the media
                    // folder's snds/ path.
                    soundUrl = mediaUrl + "snds/" + tipSound.Value;
                }
                // A tip text of three characters or fewer adds no tip holder. hasTip is still
                // true, so the bottom bar is told a tip exists whenever the element is present.
                if (tip.Value.Length > 3)
                {
                    th = new TipHolder();
                    th.AddTip(MainGrid, tip.Value, soundUrl);
                }
            }

            bb = new BottomBar();
            bb.AddBottomBar(MainGrid, hasTip);

            // Must be set before initPart, which reads every setting and alt from mainDoc.
            mainDoc = specs;

            initPart();

        }

        private void initPart() 
        {

            MainGrid.BackgroundColor = Globals.colModelBack;

            scale = Globals.getScale();
            borderWidth = 5 * scale;
            FrameWidth = 90 * scale;
            FrameHeight = 50 * scale;

            if (Globals.isAndroid) 
            {
                FrameHeight = 45 * scale;
            }

            XElement wideBtn = mainDoc.Element("wideBtn");
            wideBtns = false;
            if (wideBtn != null) 
            {
                if (wideBtn.Value == "1") 
                {
                    wideBtns = true;
                    // FrameWidth has to be final here, because startX below is derived from it.
                    FrameWidth = 120 * scale;
                }
            }

            HoriMarg = 10 * scale;
            VertMarg = 10 * scale;
            startY = 50 * scale;

            if (Globals.isAndroid) 
            {
                startY = 20 * scale;
            }

            // A row is three frames and two margins wide, 3W + 2M, so subtracting half of that,
            // 1.5W + M, from the page middle centers the row. For example, a page 400 wide at
            // scale 1 gives 200 − 145 = 55, so frames start at 55, 155 and 255, and the row ends
            // at 345.
            startX = Xamarin.Forms.Application.Current.MainPage.Width / 2 - ((FrameWidth * 1.5) + HoriMarg);

            fontsize = 14 * scale;
            sndIsPlaying = false;
            pgImgSrc = "";

            //Page image
            XElement imgEle = mainDoc.Element("pageimage");
            if (imgEle != null) 
            {
                pgImgSrc = imgEle.Value;
            }

            activeObject = null;
            m7cobjects = new List<M7cObject>();
            int count = 0;

            //get objects
            foreach (XElement ele in mainDoc.Descendants("alt"))
            {
                M7cObject m7co = new M7cObject();
                m7co.str = ele.Element("txt").Value;
                m7co.sndUrl = ele.Element("snd").Value;
                m7co.objectId = count.ToString();
                m7co.isPlayed = false;
                m7cobjects.Add(m7co);
                count++;
            }

            objTap = new TapGestureRecognizer();
            // One recognizer is shared by all frames. The sender's ClassId tells which word was
            // tapped.
            objTap.Tapped += (s, e) =>
            {
                var ctrl = s as Forms9Patch.Frame;
                if (!sndIsPlaying) 
                {
                    playSound(ctrl.ClassId);
                }
            };

            addGridFrames();

        }

        void addGridFrames()
        {
            
            double xpos = startX;
            double ypos = startY;

            if (pgImgSrc.Length > 2) 
            {

                string imgurl = mediaUrl + "imgs/" + pgImgSrc;

                if (Globals.isAndroid) 
                {
                    // On Android the image is read from a local media folder instead of the media
                    // URL.
                    imgurl = ifh.GetLocalFilePath("Hej4_Media/" + pgImgSrc); 
                }

                var pgImg = new Xamarin.Forms.Image
                {
                    Source = imgurl,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 100 * scale,
                    Margin = new Xamarin.Forms.Thickness(0, 0, 0, 40 * scale)
                }; 

                MainGrid.Children.Add(pgImg);
            }


            for (int i = 0; i < m7cobjects.Count; i++)
            {
                //Main frame
                var mframe = new Forms9Patch.Frame
                {
                    VerticalOptions = Xamarin.Forms.LayoutOptions.Start,
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.Start,
                    HeightRequest = FrameHeight,
                    WidthRequest = FrameWidth,
                    BackgroundColor = Globals.colGray,
                    BorderColor = Color.White,
                    BorderRadius = (float)borderWidth,
                    OutlineWidth = (float)(5 * scale),
                    HasShadow = false,
                    Padding = borderWidth,
                    Margin = new Xamarin.Forms.Thickness(0, 0, 0, 0)
                };

                //Frames text
                double fsize = getFontSize(m7cobjects[i].str);
                Xamarin.Forms.Label txtLbl = new Xamarin.Forms.Label
                {
                    Margin = 5 * scale,
                    Text = m7cobjects[i].str,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = fsize,
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = Globals.mainFont
                };

                mframe.Content = txtLbl;
                MainGrid.Children.Add(mframe);

                //Translate to grid position
                mframe.TranslateTo(xpos, ypos, 0);
                mframe.ClassId = i.ToString();
                mframe.GestureRecognizers.Add(objTap);

                xpos += FrameWidth + HoriMarg;

                // These indices end each row of three. For example, after index 2, x goes back to
                // startX and y moves down one frame height plus 1 * scale plus VertMarg.
                if (i == 2 || i == 5 || i == 8 || i == 11 || i == 14 || i == 17 || i == 20 || i == 23 || i == 26 || i == 29)
                {
                    xpos = startX;
                    ypos += FrameHeight + (1 * scale) + VertMarg;
                }

                // Keeps the frame so playSound and SoundFinished can recolor its border.
                m7cobjects[i].imgFrame = mframe;

            }

        }

        double getFontSize(string str) 
        {
            // Longer text gets a smaller font so it fits the fixed frame. For example, a
            // 9-character word passes only the > 6 test and gets 16 * scale, while 13 or more
            // characters get 12 * scale.
            double val = 18 * scale;
            if (str.Length > 6) 
            {
                val = 16 * scale;
            }
            if (str.Length > 9)
            {
                val = 14 * scale;
            }
            if (str.Length > 12)
            {
                val = 12 * scale;
            }
            return val;
        }

        private void playSound(string sId) 
        {
            
            M7cObject mO = getObj(sId);

            // Orange marks the word currently playing until SoundFinished turns it green.
            mO.imgFrame.BorderColor = Globals.colOrange;

            activeObject = mO;

            var sndUrl = mediaUrl + "snds/" + mO.sndUrl;
            // Android plays from local files under Hej4_Media/ through the platform service. Other
            // platforms stream the URL with the plugin player.
            if (Globals.isAndroid) { sndUrl = "Hej4_Media/" + mO.sndUrl; } 

            if (Globals.isAndroid)
            {
                string audiofile = ifh.GetLocalFilePath(sndUrl);
                ipsMV.initPlayers(audiofile);
            }
            else
            {
                M7cplayer.Load(sndUrl);
                M7cplayer.Play(); // For IPhone  
            }

            sndIsPlaying = true;

        }

        private void OnPlaybackComplete(System.Object sender, System.EventArgs e)
        {
            SoundFinished();
        }

        void SoundFinished() 
        {

            // Replaying a word that is already green changes nothing in the count, since isPlayed
            // is only ever set to true.
            activeObject.isPlayed = true;
            activeObject.imgFrame.BorderColor = Globals.colGreen;
            sndIsPlaying = false;

            int done = 0;
            for (int i = 0; i < m7cobjects.Count; i++)
            {
                if (m7cobjects[i].isPlayed)
                {
                    done++;
                }
            }

            // The next button appears only after every word, counted over the whole list, has been
            // played at least once.
            if (done >= m7cobjects.Count)
            {
                //last task
                showNextEx();
            }
        }

        M7cObject getObj(string inId)
        {
            M7cObject res = null;
            for (int i = 0; i < m7cobjects.Count; i++)
            {
                if (m7cobjects[i].objectId == inId)
                {
                    res = m7cobjects[i];
                }
            }
            return res;
        }

        //Next button
        void showNextEx()
        {
            bb.showNextBtn();
        }

        /// <summary>
        /// Has no body, so clicking it does nothing.
        /// </summary>
        private void TipsBtn_Clicked(System.Object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Makes the player and the Android message subscription each time the page is shown, and
        /// plays again a word whose sound OnDisappearing cut off.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A new player is created on each appearance because OnDisappearing disposes the
            // previous one.
            M7cplayer = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            M7cplayer.PlaybackEnded += OnPlaybackComplete;

            //Android player gen
            if (Globals.isAndroid)
            {

                MessagingCenter.Subscribe<object, string>(this, "sPlayerMess", (sender, arg) =>
                  {
                      // this code runs after player has finished playing sound in Android 
                      if (arg == "Ended")
                      {
                          SoundFinished();
                      }
                  });
          
            }

            // sndIsPlaying stays true after OnDisappearing stops a sound. Without this replay, all
            // taps would remain blocked when the page returns.
            if (sndIsPlaying)
            {
                playSound(activeObject.objectId);
            }
        }

        /// <summary>
        /// Stops the Android message subscription and sound and releases the player when the page
        /// leaves. Any error while stopping or disposing is swallowed.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (Globals.isAndroid) 
            {
                // Subscribe runs on every OnAppearing, so unsubscribing here keeps a single
                // handler and prevents SoundFinished from running twice per sound.
                MessagingCenter.Unsubscribe<object, string>(this, "sPlayerMess");
                ipsMV.StopSound();
            }
            try
            {
                    M7cplayer.Stop();
                    M7cplayer.PlaybackEnded -= OnPlaybackComplete;
                    M7cplayer.Dispose();
            }
            catch (Exception)
            {
            }

        }

    }
}
