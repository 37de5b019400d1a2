/*
 * Runs a picture exercise: a picture from the specs XML gets a semi-transparent dot over each
 * item's spot, one item's text is shown in a framed label, and the user taps the dot that belongs
 * to it, optionally playing its sound first. The constructor adds the top bar, optional tip,
 * bottom bar and trophy holder. initPart then resets state, and setPage builds the layout, reads
 * and shuffles the items and opens the first question through setQuest. checkCorrect compares the
 * tapped dot with correctItem and advances questCount on a right answer; after the last one,
 * showNextEx runs. The sndIsPlaying and questOpen flags gate sound and answer taps, and the sound
 * flag is cleared by end-of-playback events that OnAppearing wires and OnDisappearing removes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml.Linq;
using Xamarin.Essentials;
using Octane.Xamarin.Forms.VideoPlayer;
using Plugin.SimpleAudioPlayer;
using HejSvenska4.Utils;

namespace HejSvenska4.Parts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class O13 : ContentPage
    {
        /// <summary>
        /// The specs element from the constructor; setPage reads the picture name and the item
        /// elements from it.
        /// </summary>
        XElement mainDoc;
        double scale;
        string mediaUrl;
        ISimpleAudioPlayer player;
        /// <summary>
        /// Set by playSound and cleared only by SoundFinished; while true, sound and answer taps do
        /// nothing.
        /// </summary>
        bool sndIsPlaying;
        // True from setQuest until the right dot is tapped, so taps before the items are loaded,
        // during the wait after a right answer and after the last word are ignored.
        bool questOpen;
        TopBar tb = new TopBar();
        Label lbl;
        /// <summary>
        /// Built by setPage in XML order and then shuffled; questCount is the index of the current
        /// word in this order.
        /// </summary>
        List<O13Item> o13Items;
        int numOfPoints;
        /// <summary>
        /// Number of words answered correctly, which is also the index of the current item and the
        /// score passed to the top bar.
        /// </summary>
        int questCount;
        Image sndAct;
        Image snd;
        /// <summary>
        /// The item whose text is shown; checkCorrect compares it by reference with the item behind
        /// the tapped dot.
        /// </summary>
        O13Item correctItem;
        /// <summary>
        /// The last dot tapped; setQuest puts only this one back to 0.6.
        /// </summary>
        Image selectedImg;
        BottomBar bb = new BottomBar();
        TipHolder th = new TipHolder(); 
        PokalHolder ph = new PokalHolder();
        Forms9Patch.Frame fr;
        TapGestureRecognizer objTap;
        IFileHelper ifh = DependencyService.Get<IFileHelper>();
        IPlaySoundMV ipsMV = DependencyService.Get<IPlaySoundMV>();
		public O13 (XElement specs)
		{
			InitializeComponent ();
            mediaUrl = Globals.mediaUrl;
            TapGestureRecognizer helpGesture = new TapGestureRecognizer();
            helpGesture.Tapped += (s, e) =>
            {
                helpClicked();
            };
            tb.AddTopBar(MainGrid);
            tb.tipsBtn.GestureRecognizers.Add(helpGesture); 
            XElement tips = specs.Element("tip");
            bool isTips = false;
            if (tips != null)
            {
                isTips = true;
                string tipsUrl = "";
                XElement tipsSound = specs.Element("tipsound");
                if (tipsSound != null)
                {
                    tipsUrl = mediaUrl + "snds/" + tipsSound.Value;
                }
                // A tip is drawn only when its text is longer than three characters, but isTips is
                // already true for any tip element, and that flag goes to the bottom bar.
                if (tips.Value.Length > 3)
                { 
                    th = new TipHolder();
                    th.AddTip(MainGrid, tips.Value, tipsUrl); 
                }
            }
            bb  = new BottomBar();
            bb.AddBottomBar(MainGrid, isTips);
            ph = new PokalHolder();
            ph.AddPokal(MainGrid);
            mainDoc = specs;
            numOfPoints = 0;
            initPart();
        }
        private void initPart()
        {
            BackgroundColor = Globals.colOvnBack;
            scale = Globals.getScale();
            sndIsPlaying = false;
            player = CrossSimpleAudioPlayer.Current;
            questCount = 0;
            setPage(); 
        }
        async void setPage()
        {
            selectedImg = null;
            stMain.Margin = new Thickness(0,60*scale,0,0);
            Grid topGrid = new Grid();
            topGrid.VerticalOptions = LayoutOptions.Start;
            topGrid.HorizontalOptions = LayoutOptions.Fill;
            topGrid.Margin = new Thickness(0, 10 * scale, 0, 0);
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
                Margin = new Thickness(60 * scale,0,60 * scale,0)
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
            Grid sndButton = new Grid();
            sndButton.HorizontalOptions = LayoutOptions.End;
            sndButton.VerticalOptions = LayoutOptions.Center;
            sndButton.Margin = new Thickness(0,0, 20*scale, 0);
            TapGestureRecognizer sndTap = new TapGestureRecognizer();
            sndTap.Tapped += (s, e) =>
            {
                if (!sndIsPlaying && questOpen)
                { 
                    // questCount indexes the shuffled list; after the last right answer it equals
                    // the count, which questOpen keeps a tap on the sound from reaching.
                    String sndUrl = o13Items[questCount].snd;
                    if (Globals.isAndroid)
                    {
                        // On Android the path is relative to the local media folder and playSound
                        // resolves it with the file helper; elsewhere playSound prefixes the
                        // remote snds URL.
                        sndUrl = "Hej4_Media/" + o13Items[questCount].snd; 
                    }
                    try
                    {
                        // If loading or playing throws, playSound stops before setting
                        // sndIsPlaying, so the catch only has to bring back the sound icon.
                        playSound(sndUrl);
                    }
                    catch (Exception)
                    {
                        Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
                        snd.IsVisible = true;
                    }
                }
            };
            sndAct =  new Image
            {
                Source = ImageSource.FromResource("HejSvenska4.Interface.sound_act.png"),
                WidthRequest = 60 * scale,
                HeightRequest = 59 * scale
            };
            snd = new Image
            {
                Source = ImageSource.FromResource("HejSvenska4.Interface.sound.png"),
                WidthRequest = 60 * scale,
                HeightRequest = 59 * scale
            };
            sndButton.Children.Add(sndAct);
            // snd is added after sndAct in the same cell, so it covers it; playSound hides snd to
            // show the active icon, and SoundFinished shows it again.
            sndButton.Children.Add(snd);
            snd.GestureRecognizers.Add(sndTap);
            topGrid.Children.Add(fr);
            topGrid.Children.Add(sndButton);
            stMain.Children.Add(topGrid);
            objTap = new TapGestureRecognizer();
            objTap.Tapped += (s, e) =>
            {
                var send = s as Image;
                // selectedImg is set before the check because checkCorrect dims it and setQuest
                // later restores it.
                selectedImg = send;
                checkCorrect(send);
            };
            RelativeLayout imageHolder = new RelativeLayout()
            {
                Margin = new Thickness(10*scale,10*scale, 10*scale,0),
            };
            // The header height below reads this.Width, which in Xamarin.Forms is -1 until the
            // page has been laid out; this wait comes before that read.
            await Task.Delay(500);
            // A portrait picture name is used when present, otherwise the img element; if neither
            // exists, reading Value throws.
            XElement imgElem = mainDoc.Element("bgImg_port");
            String imgUrl = "";
            if (imgElem != null)
            {
                imgUrl = mainDoc.Element("bgImg_port").Value;
            }
            else
            {
                imgUrl = mainDoc.Element("img").Value; 
            }
            String fUrl = mediaUrl + "imgs/" + imgUrl;
            if (Globals.isAndroid)
            {
                fUrl = ifh.GetLocalFilePath("Hej4_Media/" + imgUrl);
            }
            // The picture's pixel size is the reference for both the header height and every dot
            // position.
            Xamarin.Forms.Size mainImageSize = DependencyService.Get<HejSvenska4.Utils.IImageResource>().GetSize(fUrl);
            Image headerPart = new Image()
            {
                Source = fUrl,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = mainImageSize.Height * (this.Width / mainImageSize.Width) - 10*scale
            };
            imageHolder.Children.Add(headerPart,
                                    null, null,
                                    Constraint.RelativeToParent(parent => {
                                        return parent.Width;
                                    }),
                                    null);

            o13Items = new List<O13Item>();
            int id = 0;
            // Every item needs txt and snd, plus spotx_port/spoty_port or spotx/spoty in picture
            // pixels; a missing element throws.
            foreach (XElement ob in mainDoc.Descendants("item"))
            {
                O13Item currOb = new O13Item();
                currOb.txt = ob.Element("txt").Value;
                currOb.snd = ob.Element("snd").Value;
                XElement spotXelem = ob.Element("spotx_port");
                double spotX = 0;
                if (spotXelem != null)
                {
                    spotX = Convert.ToDouble(ob.Element("spotx_port").Value);
                }
                else
                {
                    spotX = Convert.ToDouble(ob.Element("spotx").Value);
                }
                 
                XElement spotYelem = ob.Element("spoty_port");
                double spotY = 0;
                if (spotYelem != null)
                {
                    spotY = Convert.ToDouble(ob.Element("spoty_port").Value);
                }
                else
                {
                    spotY = Convert.ToDouble(ob.Element("spoty").Value);
                }
                currOb.spotX = spotX;
                currOb.spotY = spotY;
                // Ids follow XML order from 0, so they stay unique after shuffling and getObj can
                // find the item from a dot's ClassId.
                currOb.myId = id.ToString();
                o13Items.Add(currOb);
                var startAct = new Image
                {
                    Source = ImageSource.FromResource("HejSvenska4.Interface.dot.png"),
                    WidthRequest = 30*scale,
                    HeightRequest = 30*scale,
                    Margin = new Thickness(-18*scale,-18*scale,0,0),
                    ClassId = id.ToString(),
                    Opacity = 0.6
                };

                imageHolder.Children.Add(startAct,
                                    Constraint.RelativeToView(headerPart, (parent, view) =>
                                    {
                                        // Converts picture pixels to rendered size: spotX 250 on a
                                        // 1000-pixel-wide picture drawn 400 wide puts the dot at x
                                        // = 100.
                                        return view.Width * (currOb.spotX / mainImageSize.Width);
                                    }),
                                    Constraint.RelativeToView(headerPart, (parent, view) =>
                                    {
                                        return view.Height * (currOb.spotY / mainImageSize.Height); 
                                    }),
                                    null, null);
                currOb.imgStart = startAct;
                startAct.GestureRecognizers.Add(objTap);
                id++;
            }
            tb.showPoints(o13Items.Count);
            // Shuffling after the dots are placed changes only the order of the questions; each
            // dot keeps its position and id.
            Globals.ShuffleGenericList<O13Item>(o13Items);
            stMain.Children.Add(imageHolder); 
            setQuest(); 
        }
        private void playSound(String sUrl)
        {
            // Hiding snd reveals sndAct beneath it while the sound plays.
            snd.IsVisible = false;
            if (Globals.isAndroid)
            {
                String fUrl = ifh.GetLocalFilePath(sUrl); 
                // On Android the sound goes through the platform service, whose end arrives as the
                // sPlayerMess message; elsewhere the shared player is used and PlaybackEnded
                // reports the end.
                ipsMV.initPlayers(fUrl);
            }
            else
            {
                player.Load(mediaUrl + "snds/" + sUrl);
                player.Play();
            }
            sndIsPlaying = true;
        }
        void setQuest()
        {
            // Only the last tapped dot is reset; selectedImg is null for the first question.
            if (selectedImg != null)
            {
                selectedImg.Opacity = 0.6;
            }
            // The label is put back in the frame each time, and the outline returns to gray after
            // the green or red of the previous answer.
            fr.Content = lbl;
            // Needs questCount below o13Items.Count; checkCorrect checks this before calling.
            lbl.Text = o13Items[questCount].txt;
            correctItem = o13Items[questCount];
            fr.OutlineColor = Globals.colGray;
            questOpen = true;
        }        
        async void checkCorrect(Image selOb)
        {
            // Taps are ignored while a sound plays, so an answer cannot be checked mid-audio, and
            // while no question is open.
            if (!sndIsPlaying && questOpen)
            {
                String checkId = selOb.ClassId;
                O13Item currOb = getObj(checkId);
                // The tapped dot drops to 0.4 whether the answer is right or wrong.
                selectedImg.Opacity = 0.4;
                if (currOb == correctItem)
                {
                    questOpen = false;
                    // questCount rises before the wait, so it already points at the next word and
                    // also serves as the score.
                    questCount++; 
                    updatePoints(questCount, o13Items.Count);
                    fr.OutlineColor = Globals.colGreen;
                    // The green outline stays for two seconds before the next word or the trophy;
                    // taps during this wait are ignored.
                    await Task.Delay(2000);
                    if (questCount < o13Items.Count)
                    {
                        setQuest();
                    }
                    else
                    {
                        showNextEx();
                    }
                }
                else
                {
                    // The top bar decides whether the same word is offered again after two
                    // seconds; if it returns false, the red outline stays, the question stays open
                    // and further taps are checked.
                    bool showNext = tb.updateErrors();
                    fr.OutlineColor = Globals.colRed;
                    if (showNext)
                    {
                        await Task.Delay(2000);
                        // questCount is unchanged, so setQuest shows the same word again with a
                        // gray outline.
                        setQuest();
                    }
                }
            }
        }
        O13Item getObj(String inId)
        {
            O13Item retOb = null;
            // Linear search over all items; ids are unique, so at most one matches, and null is
            // returned when none does.
            for(int i = 0; i < o13Items.Count; i++)
            {
                if (o13Items[i].myId == inId)
                {
                    retOb = o13Items[i];
                }
            }
            return retOb;
        }
        async void helpClicked()
        {
            // Lights the right dot fully and dims the rest for two seconds, then all go back to
            // 0.6, which also clears the 0.4 on a tapped dot. Before the items are loaded there is
            // nothing to light.
            if (o13Items == null) return;
            for(int i=0; i < o13Items.Count; i++)
            {
                if (o13Items[i] != correctItem)
                {
                    o13Items[i].imgStart.Opacity = 0.3;
                }
                else
                {
                    o13Items[i].imgStart.Opacity = 1;
                }
            }
            await Task.Delay(2000);
            for (int i = 0; i < o13Items.Count; i++)
            {
                o13Items[i].imgStart.Opacity = 0.6;
            }
        }
 
        private void showNextEx()
        {
            // Reached only after the last right answer; shows the trophy and the bottom bar's next
            // button.
            ph.ShowPokal();
            bb.showNextBtn();
        }
        private void OnPlaybackComplete(object sender, EventArgs e)
        {
            SoundFinished();
        }
        private void SoundFinished()
        {
            // Both the icon and the flag must be reset here, or the sound and answer taps stay
            // blocked.
            snd.IsVisible = true;
            sndIsPlaying = false;
        }

        void updatePoints(int po, int max)
        {
            tb.updatePoints(po, max);
        }
        /// <summary>
        /// Makes the layout re-run its constraints whenever the given view reports a new Width.
        /// </summary>
        public static void UpdateConstraintsBasedOnWidth(RelativeLayout layout, View view)
        {
            view.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "Width")
                {
                    layout.ForceLayout();
                }
            };
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (Globals.isAndroid)
            {
                // Must match the Android-only subscribe in OnAppearing.
                Xamarin.Forms.MessagingCenter.Unsubscribe<object, string>(this, "sPlayerMess");
            }
            // An exception while detaching from the player is swallowed so leaving the page goes
            // on.
            try
            {
                player.PlaybackEnded -= OnPlaybackComplete;
            }
            catch (Exception)
            {
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // On iOS the grid margin is set to the safe-area insets, so content stays inside the
            // visible area.
            MainGrid.Margin = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>());
            // OnDisappearing removes both, so this page stops getting sound events while it is
            // not shown; they are added again on every appearance.
            player.PlaybackEnded += OnPlaybackComplete;
            if (Globals.isAndroid)
            {
                // Only the "Ended" argument ends playback; any other message text is ignored.
                Xamarin.Forms.MessagingCenter.Subscribe<object, string>(this, "sPlayerMess", (sender, arg) =>
                {
                    if (arg == "Ended")
                    {
                        SoundFinished();
                    }
                });
            }
        }
    }
}
