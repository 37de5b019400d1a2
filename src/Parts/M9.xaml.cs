/*
 * Shows a picture described by XML with tappable dots at the spots its item elements give, and
 * plays each item's sound with its text in a framed label above the picture. The constructor adds
 * the tip and bottom bars and, on Android, listens for the sound service's "Ended" message;
 * initPart makes a player for the other platforms, and setPage builds the view after a half-second
 * wait. A dot tap goes through playSound, and the end of the sound, whether by player event or by
 * message, reaches SoundFinished. SoundFinished turns the dot green and shows the next button once
 * every item has been heard, and sndIsPlaying blocks taps between the two.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.SimpleAudioPlayer;

namespace HejSvenska4.Parts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class M9 : ContentPage
    {
        BottomBar bb = new BottomBar();
        TipHolder th = new TipHolder();
        XElement mainDoc;
        String mediaUrl;
        IFileHelper ifh = DependencyService.Get<IFileHelper>();
        IPlaySoundMV ipsMV = DependencyService.Get<IPlaySoundMV>();

        /// <summary>
        /// Filled by setPage after its delay, in the XML's item order, so each myId is the item's
        /// index as a string.
        /// </summary>
        List<M9Item> m9Items;
        double scale;
        /// <summary>
        /// Plays only off Android, because on Android sound goes through ipsMV, so its
        /// PlaybackEnded handler fires only on the other platforms.
        /// </summary>
        ISimpleAudioPlayer M9player;
        /// <summary>
        /// True from a successful playSound until SoundFinished; while it is true, dot taps are
        /// ignored.
        /// </summary>
        Boolean sndIsPlaying;
        Forms9Patch.Frame fr;
        Forms9Patch.Label lbl;
        TapGestureRecognizer objTap;
        /// <summary>
        /// The item whose sound was last started, which SoundFinished marks as heard.
        /// </summary>
        M9Item activeItem;

        public M9(XElement specs)
        {
            InitializeComponent();
            mediaUrl = Globals.mediaUrl;

            XElement tip = specs.Element("tip");
            Boolean hasTip = false;
            if (tip != null)
            {
                hasTip = true;
                String soundUrl = "";
                XElement tipSound = specs.Element("tipsound");
                if (tipSound != null)
                {
                    soundUrl = mediaUrl + "snds/" + tipSound.Value;
                }

                // A tip of three characters or fewer adds no tip holder, but hasTip stays true for
                // the bottom bar.
                if (tip.Value.Length > 3)
                {
                    th = new TipHolder();
                    th.AddTip(MainGrid, tip.Value, soundUrl);
                }
            }

            bb = new BottomBar();
            bb.AddBottomBar(MainGrid, hasTip);

            mainDoc = specs;

            // The Android service reports the end by a message instead of by a player event; the
            // subscription is removed again in OnDisappearing.
            if (Globals.isAndroid)
            {
                MessagingCenter.Subscribe<Object, String>(this, "sPlayerMess", (sender, arg) => {
                    if (arg == "Ended")
                    {
                        SoundFinished();
                    }
                });
            }

            initPart();
        }

        void initPart()
        {
            MainGrid.BackgroundColor = Globals.colModelBack;
            scale = Globals.getScale();
            sndIsPlaying = false;
            activeItem = null;
            // Each page gets its own player, which OnDisappearing detaches and disposes.
            M9player = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            M9player.PlaybackEnded += OnPlaybackComplete;
            setPage();
        }

        /// <summary>
        /// As an async void method, it runs past the delay only after the constructor has returned,
        /// so m9Items stays null and no dots exist until then.
        /// </summary>
        async void setPage()
        {
            stMain.Margin = new Thickness(0, 20 * scale, 0, 0);
            fr = new Forms9Patch.Frame()
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Fill,
                OutlineColor = Globals.colGray,
                OutlineRadius = (float)(10 * scale),
                OutlineWidth = (float)(5 * scale),
                BorderRadius = (float)(10 * scale),
                HeightRequest = 70 * scale,
                Padding = new Thickness(20 * scale, 5 * scale, 25 * scale, 5 * scale),
                Margin = new Thickness(60 * scale, 10 * scale, 60 * scale, 0)
            };
            lbl = new Forms9Patch.Label()
            {
                MinFontSize = 2,
                FontSize = 16 * scale,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 2, 5, 2),
                Text = "",
                MaxLines = 2,
                AutoFit = Forms9Patch.AutoFit.Lines,
                Lines = 2
            };
            fr.Content = lbl;
            stMain.Children.Add(fr);

            // All three dots of an item share this recognizer; the ClassId says which item was
            // tapped. While a sound plays, a tap does nothing.
            objTap = new TapGestureRecognizer();
            objTap.Tapped += (s, e) =>
            {
                var send = s as Image;
                if (!sndIsPlaying)
                {
                    try
                    {
                        playSound(send.ClassId);
                    }
                    catch (Exception)
                    {
                        Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
                    }
                }
            };

            RelativeLayout imageHolder = new RelativeLayout()
            {
                Margin = new Thickness(10 * scale, 10 * scale, 10 * scale, 0),
            };
            // The delay gives the page time to get a real Width before the picture height is
            // computed from it.
            await Task.Delay(500);
            // The portrait background bgImg_port is preferred; without it the img element must
            // exist, or reading its Value throws.
            XElement imgElem = mainDoc.Element("bgImg_port");
            String imgUrl = "";
            if (imgElem != null)
            {
                imgUrl = imgElem.Value;
            }
            else
            {
                imgUrl = mainDoc.Element("img").Value;
            }
            String fUrl = mediaUrl + "imgs/" + imgUrl;
            // On Android the picture is read from the unpacked media in local storage, not from
            // the media URL.
            if (Globals.isAndroid)
            {
                fUrl = ifh.GetLocalFilePath("Hej4_Media/" + imgUrl);
            }
            // Pixel size from the file header, used both for the picture height and to scale every
            // dot's spot.
            Xamarin.Forms.Size mainImageSize = DependencyService.Get<HejSvenska4.Utils.IImageResource>().GetSize(fUrl);
            // Height keeps the image's aspect ratio at the page width, less 10*scale: an 800x600
            // image on a 400-wide page at scale 1 gets 600*400/800-10 = 290.
            Image headerPart = new Image()
            {
                Source = fUrl,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = mainImageSize.Height * (this.Width / mainImageSize.Width) - 10 * scale
            };
            imageHolder.Children.Add(headerPart,
                                    null, null,
                                    Constraint.RelativeToParent(parent => {
                                        return parent.Width;
                                    }),
                                    null);

            m9Items = new List<M9Item>();
            int id = 0;
            foreach (XElement ob in mainDoc.Descendants("item"))
            {
                M9Item currOb = new M9Item();
                currOb.txt = ob.Element("txt").Value;
                currOb.snd = ob.Element("snd").Value;
                // Portrait spot coordinates win over the plain ones; each item needs one of each,
                // plus txt and snd.
                XElement spotXelem = ob.Element("spotx_port") ?? ob.Element("spotx");
                XElement spotYelem = ob.Element("spoty_port") ?? ob.Element("spoty");
                currOb.spotX = Convert.ToDouble(spotXelem.Value);
                currOb.spotY = Convert.ToDouble(spotYelem.Value);
                currOb.myId = id.ToString();
                currOb.isPlayed = false;

                // The three dots lie on the same spot; only one of them is visible at a time.
                currOb.dot = addDot(imageHolder, headerPart, mainImageSize, currOb, "HejSvenska4.Interface.dot.png", true);
                currOb.dotGreen = addDot(imageHolder, headerPart, mainImageSize, currOb, "HejSvenska4.Interface.dot_green.png", false);
                currOb.dotOrange = addDot(imageHolder, headerPart, mainImageSize, currOb, "HejSvenska4.Interface.dot_orange.png", false);
                m9Items.Add(currOb);
                id++;
            }
            stMain.Children.Add(imageHolder);
        }

        /// <summary>
        /// Places one dot at the item's spot, mapped from source-image pixels to the shown picture
        /// as O13 does.
        /// </summary>
        Image addDot(RelativeLayout imageHolder, Image headerPart, Xamarin.Forms.Size mainImageSize, M9Item currOb, String res, Boolean visible)
        {
            // The dot is 30*scale square, and the -18*scale margins pull it up and left so it sits
            // roughly centred on the spot.
            var dotImg = new Image
            {
                Source = ImageSource.FromResource(res),
                WidthRequest = 30 * scale,
                HeightRequest = 30 * scale,
                Margin = new Thickness(-18 * scale, -18 * scale, 0, 0),
                ClassId = currOb.myId,
                Opacity = 0.6,
                IsVisible = visible
            };
            // Position is the spot's share of the source image applied to the shown picture: spotX
            // 400 on an 800-pixel-wide image shown 400 wide puts the dot at x 200, and it follows
            // the picture when the layout changes.
            imageHolder.Children.Add(dotImg,
                                    Constraint.RelativeToView(headerPart, (parent, view) =>
                                    {
                                        return view.Width * (currOb.spotX / mainImageSize.Width);
                                    }),
                                    Constraint.RelativeToView(headerPart, (parent, view) =>
                                    {
                                        return view.Height * (currOb.spotY / mainImageSize.Height);
                                    }),
                                    null, null);
            dotImg.GestureRecognizers.Add(objTap);
            return dotImg;
        }

        /// <summary>
        /// sId must be a myId from m9Items. The item's dot turns orange while it plays and green in
        /// SoundFinished.
        /// </summary>
        void playSound(String sId)
        {
            // An unknown id gives null here, so the next line throws, and the tap handler then
            // shows the missing-sound alert.
            M9Item ttObj = getObj(sId);
            lbl.Text = ttObj.txt;
            activeItem = ttObj;

            // Android loads the sound from local storage under Hej4_Media; the other platforms
            // load it from the snds folder of the media URL.
            if (Globals.isAndroid)
            {
                var file = ifh.GetLocalFilePath("Hej4_Media/" + ttObj.snd);
                ipsMV.initPlayers(file);
            }
            else
            {
                M9player.Load(mediaUrl + "snds/" + ttObj.snd);
                M9player.Play();
            }

            // Set after the start call, so if loading throws nothing changes and the learner can
            // tap again.
            ttObj.dot.IsVisible = false;
            ttObj.dotGreen.IsVisible = false;
            ttObj.dotOrange.IsVisible = true;
            sndIsPlaying = true;
        }

        void OnPlaybackComplete(object sender, EventArgs e)
        {
            SoundFinished();
        }

        /// <summary>
        /// Marks the active item as heard. Once every item has been heard the next button appears.
        /// </summary>
        void SoundFinished()
        {
            // Works on the item playSound stored, so it relies on a sound having been started
            // first.
            activeItem.isPlayed = true;
            activeItem.dotOrange.IsVisible = false;
            activeItem.dotGreen.IsVisible = true;
            sndIsPlaying = false;
            // The heard items are counted afresh each time, so once all are heard, every later
            // sound end calls showNextEx again.
            int done = 0;
            for (int i = 0; i < m9Items.Count; i++)
            {
                if (m9Items[i].isPlayed)
                {
                    done++;
                }
            }
            if (done >= m9Items.Count)
            {
                showNextEx();
            }
        }

        /// <summary>
        /// Linear search over m9Items; with duplicate ids the last match would win, though setPage
        /// gives each item its own index.
        /// </summary>
        M9Item getObj(String inId)
        {
            M9Item returnObj = null;
            for (int i = 0; i < m9Items.Count; i++)
            {
                if (m9Items[i].myId == inId)
                {
                    returnObj = m9Items[i];
                }
            }
            return returnObj;
        }

        void showNextEx()
        {
            bb.showNextBtn();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // After unsubscribing, a later Ended message no longer reaches this page.
            if (Globals.isAndroid) { MessagingCenter.Unsubscribe<Object, String>(this, "sPlayerMess"); }
            // Errors from stopping, detaching or disposing the player are swallowed, so they don't
            // stop the page from leaving.
            try
            {
                M9player.Stop();
                M9player.PlaybackEnded -= OnPlaybackComplete;
                M9player.Dispose();
            }
            catch (Exception)
            {
            }
        }
    }
}
