/*
 * Runs a word-marking exercise built from an XML element whose "page" children each give a text, a
 * sound and an image. The constructor adds the top bar, bottom bar, tip and trophy, and initPart
 * reads the settings and pages, lays out the sound button, word area and OK button, then calls
 * setQuest. setQuest renders the current page as tappable labels; checkCorrect scores the marks,
 * advances pageCount on success and calls goNext, which rebuilds a page after a delay or shows the
 * trophy. Playback end arrives through the player event or an Android "Ended" message, subscribed
 * in OnAppearing and dropped in OnDisappearing, and resets sndIsPlaying.
 */
using Plugin.SimpleAudioPlayer;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Xamarin.Forms;

namespace HejSvenska4.Parts
{
	public partial class O24 : ContentPage
	{
		XDocument doc;
		TopBar tb = new TopBar();
		BottomBar bb = new BottomBar();
		TipHolder th = new TipHolder();
		PokalHolder ph = new PokalHolder();
		XElement mainDoc;
		Grid gr;
		IFileHelper ifh = DependencyService.Get<IFileHelper>();
		IPlaySoundMV ipsMV = DependencyService.Get<IPlaySoundMV>();

		string mediaUrl;

		ISimpleAudioPlayer player;
		bool sndIsPlaying;

		/// <summary>
		/// Index of the current page in pages; it grows only on a correct answer, so after the last
		/// page it equals pages.Count.
		/// </summary>
		int pageCount;
		List<int> pageIndexes;
		List<O24Page> pages;
		/// <summary>
		/// One horizontal row per "*nl*"-separated line of the current page, rebuilt by setQuest.
		/// </summary>
		List<StackLayout> stLines = new List<StackLayout>();
		/// <summary>
		/// Every word label of the current page in reading order; checkCorrect and helpClicked scan
		/// it.
		/// </summary>
		List<Label> labelList = new List<Label>();
		double fontSizTxt;
		double fontSizInput;

		int maxPoints;
		int numOfPoints;
		double scaleFactor;

		bool helpShown;
		TapGestureRecognizer wordTapped;

		Image sndAct, snd;

		Forms9Patch.Label mainLbl1, mainLbl2;
		Entry inTxt;
		Image okBtn;

		/// <summary>
		/// When true, sndAct and snd are never created, so code touching snd checks this flag
		/// first.
		/// </summary>
		bool hideSnd;

		bool correctSndPlayed;
		bool autoPlaySnd;
		/// <summary>
		/// Set by a correct check and cleared by setQuest, so OK and the sound button do nothing
		/// during the delay before the next page.
		/// </summary>
		bool answered;

		StackLayout wordStack;

		public O24(XElement specs)
		{
			InitializeComponent();

			mediaUrl = Globals.mediaUrl;

			helpShown = false;
			TapGestureRecognizer help = new TapGestureRecognizer();
			help.Tapped += (s, e) =>
			{
				helpClicked();
			};
			tb.AddTopBar(MainGrid);
			tb.tipsBtn.GestureRecognizers.Add(help);

			// Har kursen tips, och som kan visas här?
			bool hasTip = false;
			var tip = specs.Element("tip");
			if (tip != null)
			{
				// hasTip becomes true whenever a tip element exists, even when its text has 3
				// characters or fewer and no tip is added.
				hasTip = true;
				string snd = "";
				var tSnd = specs.Element("tipsound");
				if (tSnd != null)
				{
					snd = mediaUrl + "snds/" + tSnd.Value;
				}

				if (tip.Value.Length > 3)
				{
					th = new TipHolder();
					th.AddTip(MainGrid, tip.Value, snd);
				}
			}

			bb = new BottomBar();
			bb.AddBottomBar(MainGrid, hasTip); // True om Tips finns
			ph = new PokalHolder();
			ph.AddPokal(MainGrid);

			mainDoc = specs;
			pageCount = 0;
			BackgroundColor = Globals.colOvnBack;
			numOfPoints = 0;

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

			// With a scale of 1.5 the top margin is 135, or 120 when the sound button is hidden.
			double marTop = 90 * scaleFactor;
			if (hideSnd)
			{
				marTop = 80 * scaleFactor;
			}
			stMain.Margin = new Thickness(0, marTop, 0, 0);

			fontSizTxt = 20 * scaleFactor;
			fontSizInput = 20 * scaleFactor;

			sndIsPlaying = false;
			player = CrossSimpleAudioPlayer.Current;

			if (!hideSnd)
			{
				Grid gSnd = new Grid();
				TapGestureRecognizer tap = new TapGestureRecognizer();
				tap.Tapped += (s, e) =>
				{
					// sndIsPlaying blocks starting a second playback until SoundFinished clears
					// it. After a right answer pageCount already points at the next page (or past
					// the last), so the sound waits until that page is set.
					if (!sndIsPlaying && !answered)
					{
						string sUrl = pages[pageCount].Snd;
						// Android passes a relative path that playSound resolves to a local file;
						// other platforms get the media URL prefix in playSound.
						if (Globals.isAndroid)
						{
							sUrl = "Hej4_Media/" + pages[pageCount].Snd;
						}
						try
						{
							// If playSound throws, sndIsPlaying was not yet set, so the learner
							// can tap again once the alert is closed.
							playSound(sUrl);
						}
						catch (System.Exception ex)
						{
							snd.IsVisible = true;
							App.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
						}
					}
				};
				// sndAct sits under snd in the same grid cell; hiding snd during playback reveals
				// it until SoundFinished shows snd again.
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
				gSnd.Children.Add(sndAct);
				gSnd.Children.Add(snd);
				stMain.Children.Add(gSnd);

				snd.GestureRecognizers.Add(tap);
			}

			autoPlaySnd = false;
			if (mainDoc.Element("autoplaySound") != null)
			{
				if (mainDoc.Element("autoplaySound").Value == "1")
				{
					autoPlaySnd = true;
				}
			}

			wordStack = new StackLayout { HorizontalOptions = LayoutOptions.Center, Padding = 20 * scaleFactor, BackgroundColor = Color.White };
			stMain.Children.Add(wordStack);
			StackLayout stHolder = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0,0,0,0) };

			// checka svar
			TapGestureRecognizer ok = new TapGestureRecognizer();
			ok.Tapped += (s, e) =>
			{
				checkCorrect();
			};
			okBtn = new Image
			{
				Source = ImageSource.FromResource("HejSvenska4.Interface.Ok_Knapp105x84.png"),
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Margin = new Thickness(0, -5, 10, 0),
				WidthRequest = 84 * scaleFactor,
				HeightRequest = 67.2 * scaleFactor
			};

			
			okBtn.GestureRecognizers.Add(ok);
			stHolder.Children.Add(okBtn);
			stMain.Children.Add(stHolder);

			// One recognizer shared by every word label toggles it between blue (marked) and
			// black; a red or green label after a check turns blue when tapped.
			wordTapped = new TapGestureRecognizer();
			wordTapped.Tapped += (s, e) =>
			{
				Label tappedLabel = s as Label;
				if (tappedLabel.TextColor == Globals.colBlue)
				{
					tappedLabel.TextColor = Color.Black;
				}
				else
				{
					tappedLabel.TextColor = Globals.colBlue;
				}
			};

			pages = new List<O24Page>();
			int pageTotal = 0;
			// Each page element needs img, snd and txt children, since .Value is read without a
			// null check; maxPoints is the page count.
			foreach (var n in mainDoc.Descendants("page"))
			{
				var pag = new O24Page();
				pag.Img = n.Element("img").Value;
				pag.Snd = n.Element("snd").Value;
				pag.MainTxt = n.Element("txt").Value;
				pages.Add(pag);
				pageTotal++;
			}
			maxPoints = pageTotal;
			tb.showPoints(maxPoints);

			setQuest();
		}

		void setQuest()
		{
			answered = false;
			wordStack.Children.Clear();
			stLines = new List<StackLayout>();
			labelList = new List<Label>();

			// For "Jag bor*nl*i ***Sverige" this gives two rows, Jag bor and i Sverige, with only
			// Sverige flagged ClassId "1".
			var lineArr = pages[pageCount].MainTxt.Split(new string[] { "*nl*" }, StringSplitOptions.None);
			for (int i = 0; i < lineArr.Length; i++)
			{
				StackLayout stDum = new StackLayout { Orientation = StackOrientation.Horizontal };
				wordStack.Children.Add(stDum);
				stLines.Add(stDum);
			}

			// Word splitter (göm med ett secret token om du ska inputta ord (user input) "word***word")
			for (int i = 0; i < lineArr.Length; i++)
			{
				var wordArr = lineArr[i].Split(new string[] { " " }, StringSplitOptions.None);
				for (int j = 0; j < wordArr.Length; j++)
				{
					// Only the text after the first "***" is shown, so "ab***cd" displays cd;
					// consecutive spaces produce empty labels because empty entries are kept.
					var wSplit = wordArr[j].Split(new string[] { "***" }, StringSplitOptions.None);
					// -- Is tapable ---
					Label lblTap = new Label { FontSize = fontSizTxt, Margin = new Thickness(2 * scaleFactor, 0, 2 * scaleFactor, 0) };
					if (wSplit.Length > 1)
					{
						lblTap.Text = wSplit[1];
						lblTap.ClassId = "1";
					}
					else
					{
						lblTap.Text = wordArr[j];
						lblTap.ClassId = "0";
					}
					
					lblTap.GestureRecognizers.Add(wordTapped);
					stLines[i].Children.Add(lblTap);
					labelList.Add(lblTap);
				}
			}
		}

		void playSound(string sUrl)
		{
			if (!hideSnd)
			{
				snd.IsVisible = false;
			}

			if (Globals.isAndroid)
			{
				// On Android the dependency service plays the file; its end is reported through
				// the "sPlayerMess" message, not the plugin event.
				var f = ifh.GetLocalFilePath(sUrl);
				ipsMV.initPlayers(f);
			}
			else
			{
				player.Load(mediaUrl + "snds/" + sUrl);
				player.Play();
			}
			// Set only after loading succeeded, so a failed load leaves the sound button usable.
			sndIsPlaying = true;
		}

		async void OnPlaybackComplete(object sender, EventArgs e)
		{
			SoundFinished();
		}

		/// <summary>
		/// Not awaited by goNext, so the 2-second pause runs while the checked colours stay
		/// visible.
		/// </summary>
		async void nextQuest()
		{
			await System.Threading.Tasks.Task.Delay(2000);
			setQuest();
		}


		void goNext()
		{
			// Called after every check: a wrong answer leaves pageCount unchanged, so the same
			// page is rebuilt with marks cleared; after the last correct page pageCount equals
			// pages.Count.
			if (pageCount < pages.Count)
			{
				nextQuest();
			}
			else{
				showNextEx();
			}
		}

		void checkCorrect()
		{
			// A solved page is not checked again before the next page is set, nor after the last.
			if (answered) { return; }
			// Kolla om label är fel, eller rätt.
			int errCount = 0;
			// Marked and flagged turns green; marked but unflagged, or flagged but unmarked, turns
			// red and counts an error; unmarked unflagged words stay as they are. Marking Jag but
			// not Sverige in the example gives 2 errors.
			for (int i = 0; i < labelList.Count; i++)
			{
				if (labelList[i].TextColor == Globals.colBlue)
				{
					if(labelList[i].ClassId == "1"){
						// Är rätt
						labelList[i].TextColor = Globals.colGreen;	
					}else{
						// Är fel
						labelList[i].TextColor = Globals.colRed;
						errCount++;
					}
				}
				else
				{
					// Man har inte valt under
					if (labelList[i].ClassId == "1")
					{
						labelList[i].TextColor = Globals.colRed;
						errCount++;
					}
				}
			}

			if(errCount > 0)
			{
				Globals.mp.playWrongSound();
			}
			else{
				// Rätt fråga
				answered = true;
				// Points and pageCount rise together, so both equal the number of solved pages.
				numOfPoints++;
				pageCount++;
				tb.updatePoints(numOfPoints, maxPoints);
			}
			goNext();
		}


		/// <summary>
		/// Shows flagged words black and others silver for 2 seconds with OK hidden, then resets
		/// every label to black, which also clears the learner's marks.
		/// </summary>
		async void helpClicked()
		{
			okBtn.IsVisible = false;
			for (int i = 0; i < labelList.Count; i++)
			{
				if (labelList[i].ClassId == "1")
				{
					labelList[i].TextColor = Color.Black;
				}else{
					labelList[i].TextColor = Color.Silver;
				}
			}

			await System.Threading.Tasks.Task.Delay(2000);
			for (int i = 0; i < labelList.Count; i++)
			{
				labelList[i].TextColor = Color.Black;
			}
			okBtn.IsVisible = true;
		}

		/// <summary>
		/// Restores the sound icon and clears sndIsPlaying so the sound button works again, waiting
		/// 1 second first when correctSndPlayed is set.
		/// </summary>
		async void SoundFinished()
		{
			if (!hideSnd)
			{
				snd.IsVisible = true;
			}
			if (correctSndPlayed)
			{
				correctSndPlayed = false;
				await System.Threading.Tasks.Task.Delay(1000);
			}

			sndIsPlaying = false;
		}

		void showNextEx()
		{
			ph.ShowPokal();
			bb.showNextBtn();
		}

		protected override void OnDisappearing(){
			base.OnDisappearing();
			// Drops the subscriptions made in OnAppearing so a page that has left does not keep
			// reacting to "Ended" messages; OnAppearing makes them again when it returns.
			if (Globals.isAndroid)
			{
				MessagingCenter.Unsubscribe<object, string>(this, "sPlayerMess");
			}
			try
			{
				player.PlaybackEnded -= OnPlaybackComplete;
			}
			catch (Exception ex)
			{
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Applies iOS safe-area insets as the grid margin so content avoids the notch and home
			// indicator.
			MainGrid.Margin = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
			// Paired with the removal in OnDisappearing, so each appearance adds exactly one
			// handler.
			player.PlaybackEnded += OnPlaybackComplete;
			if (Globals.isAndroid)
			{
				MessagingCenter.Subscribe<object, string>(this, "sPlayerMess", (sender, arg) =>
				{
					if (arg == "Ended")
					{
						SoundFinished();
					}
				}, null);
			}
		}
	}
}
