/*
 * Builds a listening exercise from an XML element, in which each "alt" child gives a sound and a
 * word. The words become shuffled buttons in rows of three, and the sounds are asked in document
 * order. The constructor adds the top, bottom, tip and PokalHolder parts. The first OnAppearing
 * runs initPart, setPage, addBtns and setQuest in that order, each relying on fields the previous
 * one set. A tap on a word goes to checkCorrect, which compares the button's ClassId with the
 * current question's id, scores it through the top bar, and then moves on or shows the PokalHolder
 * after the last question. The sndIsPlaying and answered flags gate every tap handler while a
 * sound plays or a right answer is pending.
 */
using System;
using System.Collections.Generic;
using Forms9Patch;
using Xamarin.Forms;
using System.Xml.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Plugin.SimpleAudioPlayer;
using Frame = Forms9Patch.Frame;
using Label = Xamarin.Forms.Label;
using Image = Xamarin.Forms.Image;
using ImageSource = Xamarin.Forms.ImageSource;
using Application = Xamarin.Forms.Application;

namespace HejSvenska4.Parts
{
    public partial class O19c : ContentPage
    {
		XElement mainDoc;
		Frame activeFrame;
		string mediaUrl;
		ISimpleAudioPlayer player;
		/// <summary>
		/// True from a successful playSound until SoundFinished runs, on either platform's
		/// end-of-playback path.
		/// </summary>
		bool sndIsPlaying;
		int maxPoints;
		int numOfPoints;
		TapGestureRecognizer tapGestureRecognizer;
		Image sndAct, snd;
		double scaleFactor;
		/// <summary>
		/// Index of the current entry in o19cquests. It is raised only on a right answer together
		/// with numOfPoints, so the two stay equal.
		/// </summary>
		int questCount;
		Frame fr;
		Label lbl;
		List<O19cQuest> o19cquests;
		List<O19cObject> o19cbjs;
		List<Frame> addedBtns;
		double FrameWidth, FrameHeight, HoriMarg, VertMarg, startX, startY, borderWidth;
		bool autoPlaySnd;
		string pgImgSrc;
		/// <summary>
		/// Set by a right answer and cleared by setQuest; after the last question it stays true,
		/// which disables the word, sound and help taps.
		/// </summary>
		bool answered;
		/// <summary>
		/// Guards initPart so that only the first OnAppearing builds the page.
		/// </summary>
		bool built;

		TopBar tb = new TopBar();
		BottomBar bb = new BottomBar();
		TipHolder th = new TipHolder();
		PokalHolder ph = new PokalHolder();

		IFileHelper ifh = DependencyService.Get<IFileHelper>();
		IPlaySoundMV ipsMV = DependencyService.Get<IPlaySoundMV>();

		Grid grSndsIcons;

        public O19c(XElement specs)
        {
            InitializeComponent();

			mediaUrl = Globals.mediaUrl;

			TapGestureRecognizer tapRek = new TapGestureRecognizer();
			tapRek.Tapped += (s, e) =>
			{
				helpClicked();
			};

			tb.AddTopBar(MainGrid);
			tb.tipsBtn.GestureRecognizers.Add(tapRek);

			var tipsElement = specs.Element("tip");
			var hasTip = false;
			if (tipsElement != null)
			{
				hasTip = true;
				var sndUrl = "";
				var tipSndElement = specs.Element("tipsound");
				if(tipSndElement != null)
				{
					// Without a tipsound element, AddTip receives an empty sound URL.
					sndUrl = mediaUrl + "snds/" + tipSndElement.Value;
				}
				// Tip text of three characters or fewer adds no tip holder. hasTip still tells the
				// bottom bar that a tip exists.
				if(tipsElement.Value.Length > 3)
				{
					th = new TipHolder();
					th.AddTip(MainGrid, tipsElement.Value, sndUrl);
				}
			}

			// bb and ph already hold instances from their field initialisers; these fresh ones are
			// the ones placed in MainGrid.
			bb = new BottomBar();
			bb.AddBottomBar(MainGrid, hasTip);

			ph = new PokalHolder();
			ph.AddPokal(MainGrid);

			mainDoc = specs;

			numOfPoints = 0;

			if(Globals.isAndroid)
			{
				// On Android the end of playback arrives as this message, because sound there goes
				// through ipsMV instead of the shared player.
				MessagingCenter.Subscribe<Object, string>(this, "sPlayerMess", (sender, arg) => {
					if(arg == "Ended")
					{
						SoundFinished();
					}
				});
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
			// Subscribed once, since the built flag stops initPart from running again.
			player.PlaybackEnded += OnPlaybackComplete;

			questCount = 0;

			borderWidth = 5 * scaleFactor;
			FrameWidth = 100 * scaleFactor;
			FrameHeight = 50 * scaleFactor;
			HoriMarg = 20 * scaleFactor;
			// The negative margin tightens the row step in addBtns to 50 + 25 - 15 = 60 units at
			// scale 1.
			VertMarg = -15 * scaleFactor;
			startY = 160 * scaleFactor;
			// Centres three columns: at scale 1 they span 3*100 + 2*20 = 340, so the first column
			// starts 170 left of the page centre.
			startX = Application.Current.MainPage.Width/2 - (FrameWidth*1.5 + HoriMarg);

			pgImgSrc = "";
			var pgImg = mainDoc.Element("pageimage");
			if(pgImg != null)
			{
				pgImgSrc = pgImg.Value;
			}
			autoPlaySnd = false;
			if(mainDoc.Element("autoplaySound") != null && mainDoc.Element("autoplaySound").Value == "1")
			{
				autoPlaySnd = true;
			}
			setPage();
		}

		void setPage()
		{
			tapGestureRecognizer = new TapGestureRecognizer();
			// One recognizer is shared by every word button, so s is whichever frame was tapped.
			tapGestureRecognizer.Tapped += (s, e) => {
				// Taps are ignored while a sound plays, so an answer cannot be judged during
				// playback, and from a right answer until the next question is set or for good
				// after the last.
				if(!sndIsPlaying && !answered)
				{
					activeFrame = s as Forms9Patch.Frame;
					checkCorrect();
				}
			};

			stMain.Margin = new Thickness(0, 60 * scaleFactor, 0, 0);
			Grid grInner = new Grid
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Fill,
				Margin = new Thickness(0, 10*scaleFactor, 0, 0)
			};

			// A name of more than two characters adds the page image; Android reads it from a
			// local file instead of the media URL.
			if(pgImgSrc.Length > 2)
			{
				var imgSrc = mediaUrl + "imgs/" + pgImgSrc;
				if(Globals.isAndroid)
				{
					imgSrc = ifh.GetLocalFilePath("Hej4_Media/" + pgImgSrc);
				}
				Image imgHero = new Image()
				{
					Source = imgSrc,
					VerticalOptions = LayoutOptions.End,
					HorizontalOptions = LayoutOptions.Center,
					HeightRequest = 240 * scaleFactor,
					Margin = new Thickness(0, 0, 0, 20 * scaleFactor)
				};
				InnerGrid.Children.Add(imgHero);
			}

			fr = new Frame
			{
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.Fill,
				OutlineColor = Globals.colGray,
				OutlineRadius = (float)(10 * scaleFactor),
				OutlineWidth = (float)(5 * scaleFactor),
				BorderRadius = (float)(10 * scaleFactor),
				HeightRequest = 30 * scaleFactor,
				Padding = new Thickness(20 * scaleFactor, 5 * scaleFactor, 25 * scaleFactor, 5 * scaleFactor),
				Margin = new Thickness(60 * scaleFactor, 0, 60 * scaleFactor, 0)
			};


			var questLbl = new Forms9Patch.Label
			{
				MinFontSize = 2,
				FontSize = 16 * scaleFactor,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(5, 2, 5, 2)
			};
			questLbl.Text = "";
			questLbl.MaxLines = 2;
			questLbl.Lines = 2;
			questLbl.AutoFit = Forms9Patch.AutoFit.Lines;
			lbl = questLbl;
			fr.Content = lbl;

			// Both icons go into the grid's single cell, and snd, added last, covers sndAct.
			// Hiding snd during playback reveals sndAct.
			grSndsIcons = new Grid { HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 20*scaleFactor, 0) };


            TapGestureRecognizer sndRek = new TapGestureRecognizer();
            sndRek.Tapped += (s, e) =>
            {
                // The next question's sound (or none, after the last) waits until it is set.
                if (!sndIsPlaying && !answered)
                {
                    // Plays the current question's sound. Android paths get the local media folder
                    // prefix that playSound resolves.
                    var snUrl = o19cquests[questCount].snd;
                    if (Globals.isAndroid)
                    {
                        snUrl = "Hej4_Media/" + o19cquests[questCount].snd;
                    }
                    try
                    {
                        playSound(snUrl);
                    }
                    catch (Exception)
                    {
                        // If playSound throws, the idle icon returns and an alert reports the
                        // missing sound.
                        snd.IsVisible = true;
                        Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
                    }

                }
            };


			sndAct = new Image()
			{
				Source = ImageSource.FromResource("HejSvenska4.Interface.sound_act.png"),
				WidthRequest = 60 * scaleFactor,
				HeightRequest = 59 * scaleFactor
			};
			snd = new Image()
			{
				Source = ImageSource.FromResource("HejSvenska4.Interface.sound.png"),
				WidthRequest = 60 * scaleFactor,
				HeightRequest = 59 * scaleFactor
			};
			grSndsIcons.Children.Add(sndAct);
			grSndsIcons.Children.Add(snd);
            snd.GestureRecognizers.Add(sndRek);

			grInner.Children.Add(fr);
			grInner.Children.Add(grSndsIcons);
			
			stMain.Children.Add(grInner);

			o19cquests = new List<O19cQuest>();
			o19cbjs = new List<O19cObject>();
			int index = 0;
			// Each alt yields a question and a word that share the running index as id. This index
			// later becomes the button's ClassId, linking sound to word. questStr is always empty
			// here.
			foreach (var alt in mainDoc.Descendants("alt"))
			{
				var o19cq = new O19cQuest();
				o19cq.questStr = "";
				// An alt without a snd or txt child makes Element return null, so reading Value
				// throws.
				o19cq.snd = alt.Element("snd").Value;
				o19cq.quesId = index.ToString();
				o19cquests.Add(o19cq);

				var o19cbj = new O19cObject();
				o19cbj.str = alt.Element("txt").Value;
				o19cbj.objId = index.ToString();
				o19cbjs.Add(o19cbj);

				index++;
			}

			// One point per alt, so the exercise ends when every sound has been matched once.
			maxPoints = o19cquests.Count;

			tb.showPoints(maxPoints);
			addBtns();
		}

		void addBtns()
		{
			double positionX = startX;
			double positionY = startY;

			addedBtns = new List<Frame>();

			// Buttons are created in XML order, so ClassId i names the word belonging to question
			// i.
			for (int i = 0; i < o19cbjs.Count; i++)
			{
				Frame fr = new Frame
				{
					VerticalOptions= LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.Start,
					HeightRequest = FrameHeight,
					WidthRequest = FrameWidth,
					BackgroundColor = Globals.colGray,
					BorderColor = Color.White,
					BorderRadius = (float)borderWidth,
					OutlineWidth = (float)(5 * scaleFactor),
					HasShadow = false,
					Padding = 0,
					Margin = new Thickness(0, 0, 0, 0)
				};

				fr.GestureRecognizers.Add(tapGestureRecognizer);

				var lbl = new Label
				{
					Margin = (5 * scaleFactor),
					Text = o19cbjs[i].str,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					FontSize = 18 * scaleFactor,
					FontAttributes = FontAttributes.Bold,
					FontFamily = Globals.mainFont
				};
				if (Globals.isAndroid)
				{
					lbl.FontSize = setFontSize(o19cbjs[i].str.Length);
				}

				fr.Content = lbl;

				addedBtns.Add(fr);
				InnerGrid.Children.Add(fr);
				fr.ClassId = i.ToString();
			}

			// Draws a random remaining frame each pass until the copy is empty, so every button
			// appears exactly once in a random order.
			var copyList = new List<Frame>(addedBtns);
			var shuffledBtns = new List<Frame>();
			Random rnd = new Random();
			while (copyList.Count > 0)
			{
				int index = rnd.Next(copyList.Count); //pick a random item from the master list
				shuffledBtns.Add(copyList[index]); //place it at the end of the randomized list
				copyList.RemoveAt(index);
			}

			for (int i = 0; i < shuffledBtns.Count; i++)
			{
				// A zero-length TranslateTo moves the frame at once. The offset is measured from
				// the top-left, where every frame is anchored.
				shuffledBtns[i].TranslateTo(positionX, positionY, 0);
				positionX += FrameWidth + HoriMarg;
				// At scale 1, buttons 0, 1 and 2 sit at startX, +120 and +240. After indexes 2, 5
				// and so on to 20, the next button starts a new row 60 units lower.
				switch (i)
				{
					case 2:
					case 5:
					case 8:
					case 11:
					case 14:
					case 17:
					case 20:
						positionX = startX;
						positionY += FrameHeight + (25 * scaleFactor) + VertMarg;
						break;
				}
			}

			setQuest();
		}

		void setQuest()
		{
			answered = false;
			// Because questStr is empty, the text frame is hidden and the sound icon is centred in
			// its place.
			if(o19cquests[questCount].questStr.Length < 2)
			{
				fr.WidthRequest = 0;
				fr.IsVisible = false;
				grSndsIcons.HorizontalOptions = LayoutOptions.Center;
				grSndsIcons.Margin = new Thickness(0, 0, 0, 0);
			}
			else
			{
				lbl.Text = o19cquests[questCount].questStr;	
			}
			// With autoplay on, each new question and each retry after a wrong answer plays its
			// sound without a tap.
			if(autoPlaySnd)
			{
				var snUrl = o19cquests[questCount].snd;
				if (Globals.isAndroid)
				{
					snUrl = "Hej4_Media/" + o19cquests[questCount].snd;
				}
				try
				{
					playSound(snUrl);
				}
				catch (Exception)
				{
					snd.IsVisible = true;
					Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
				}
			}
		}

		async void helpClicked()
		{
			if (answered) { return; }
			// Dims every button except the one matching the current question for two seconds, then
			// restores them all.
			for (int i = 0; i < addedBtns.Count; i++)
			{
				if (addedBtns[i].ClassId != o19cquests[questCount].quesId)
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
			// A button is right when its ClassId equals the current question's quesId.
			if(activeFrame.ClassId == o19cquests[questCount].quesId)
			{
				activeFrame.BorderColor = Globals.colGreen;
				answered = true;
				numOfPoints += 1;
				questCount += 1;
				updatePoints();
				// The pause keeps the green border visible, and answered blocks taps during it.
				await Task.Delay(2000);
				// numOfPoints counts right answers, so reaching maxPoints means the last question
				// has been answered.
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
				// Borders are cleared and the question is set again only when updateErrors returns
				// true. Otherwise the red border stays until a later reset.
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

		/// <summary>
		/// Android resolves the path to a local file and hands it to ipsMV. Elsewhere the shared
		/// player loads it from the media URL's snds folder.
		/// </summary>
		void playSound(string sUrl)
		{
			snd.IsVisible = false;
			if (Globals.isAndroid)
			{
				var fileUrl = ifh.GetLocalFilePath(sUrl);
				ipsMV.initPlayers(fileUrl);
			}
			else
			{
				player.Load(mediaUrl + "snds/" + sUrl);
				player.Play();
			}
			// Set after playback starts, so if loading throws, the flag stays false and taps keep
			// working. The caller's catch shows snd again in that case.
			sndIsPlaying = true;
		}
		private void OnPlaybackComplete(object sender, EventArgs e)
		{
			SoundFinished();
		}

		/// <summary>
		/// Reached from PlaybackEnded and from the Android "Ended" message. It restores the idle
		/// icon and reopens the tap handlers.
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
		/// Shrinks the label for longer words. For example, 12 characters pass the &gt;7 and &gt;10
		/// checks but not &gt;13, giving 14 * scaleFactor.
		/// </summary>
		double setFontSize(int strLen)
		{
			var rFont = 18 * scaleFactor;
			if (strLen > 7)
			{
				rFont = 16 * scaleFactor;
			}
			if (strLen > 10)
			{
				rFont = 14 * scaleFactor;
			}
			if (strLen > 13)
			{
				rFont = 12 * scaleFactor;
			}
			if (strLen > 17)
			{
				rFont = 10 * scaleFactor;
			}

			return rFont;
		}

		/// <summary>
		/// Runs only after the last right answer.
		/// </summary>
		void showNextEx()
		{
			ph.ShowPokal();
			bb.showNextBtn();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			MainGrid.Margin = On<iOS>().SafeAreaInsets();
			// Runs on every appearance, but reads the XML, adds the buttons and subscribes
			// PlaybackEnded on the first only, so a return keeps the learner's progress.
			initPart();
		}
    }
}
