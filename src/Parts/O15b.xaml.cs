/*
 * Runs a typing exercise built from the spec XML, in which each page has a sound, an answer text
 * and a display text, and the user types the answer into an editor. Typing shows the OK image once
 * the input reaches the answer's length. checkCorrect then compares the input, awards a point,
 * advances pageCount and plays the answered page's sound. The end of that sound (PlaybackEnded, or
 * an Android "Ended" message) calls goNext, which either shows the next page through setQuest or,
 * past the last page, hides the input and shows the trophy and next button. pageCount, answered
 * and correctSndPlayed keep these steps in order.
 */
using System;
using System.Xml.Linq;
using Xamarin.Forms;
using Plugin.SimpleAudioPlayer;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace HejSvenska4.Parts
{
	public partial class O15b : ContentPage
	{
		string mediaUrl;
		XElement mainDoc;

		TopBar tb = new TopBar();
		BottomBar bb = new BottomBar();
		TipHolder th = new TipHolder();
		PokalHolder ph = new PokalHolder();

		Grid gr;

		ISimpleAudioPlayer player;
		bool sndIsPlaying;
		Image sndAct, snd;
		/// <summary>
		/// Index into pages of the page being shown; it advances only on a correct answer.
		/// </summary>
		int pageCount;
		List<int> pageIndexes;
		List<O15bPage> pages;

		double fontSizTxt;
		double fontSizInput;

		int maxPoints;
		int numOfPoints;
		double scaleFactor;

		Editor inTxt;
		Label streckLabel;
		Label hintLabel;

		bool hideSnd;

		Forms9Patch.Label outLabel;
		IFileHelper ifh = DependencyService.Get<IFileHelper>();
		IPlaySoundMV ipsMV = DependencyService.Get<IPlaySoundMV>();

		Editor hintEd;

		/// <summary>
		/// answered blocks the sound icon and the OK toggle between a correct answer and the next
		/// setQuest; correctSndPlayed marks that the sound now playing rewards a correct answer, so
		/// its end must advance the exercise.
		/// </summary>
		Image okBtn; bool correctSndPlayed; bool answered;



		TapGestureRecognizer tapGestureRecognizer;

		public O15b(XElement specs)
		{
			InitializeComponent();
			mediaUrl = Globals.mediaUrl;

			sndIsPlaying = false;
			player = CrossSimpleAudioPlayer.Current;

			TapGestureRecognizer tgrHelp = new TapGestureRecognizer();
			tgrHelp.Tapped += (s, e) => {
				helpClicked();
			};

			tb.AddTopBar(MainGrid);
			tb.tipsBtn.GestureRecognizers.Add(tgrHelp);

			//Get instruction
			var el = specs.Element("tip");
			// hasTip is true whenever a tip element exists, even when its text is too short for a
			// tip to be added.
			bool hasTip = false;
			if (el != null)
			{
				hasTip = true;
				string tipSndUrl = "";
				var els = specs.Element("tipsound");

				if (els != null)
				{
					tipSndUrl = mediaUrl + "snds/" + els.Value;
				}

				// Tip texts of three characters or fewer are not shown.
				if (el.Value.Length > 3)
				{
					th = new TipHolder();
					th.AddTip(MainGrid, el.Value, tipSndUrl);
				}
			}

			bb = new BottomBar();
			bb.AddBottomBar(MainGrid, hasTip);

			ph = new PokalHolder();
			ph.AddPokal(MainGrid);


			mainDoc = specs;
			pageCount = 0;

			BackgroundColor = Globals.colOvnBack;

			//Pokale
			numOfPoints = 0;


			XElement hideSndEl = specs.Element("hideSnd");
			hideSnd = false;
			// Only the exact value "1" hides the sound icon; any other value or a missing element
			// keeps it.
			if (hideSndEl != null)
			{
				if (specs.Element("hideSnd").Value == "1")
				{
					hideSnd = true;
				}
			}

			initPart();
		}

		void initPart()
		{
			scaleFactor = Globals.getScale();
			double toppMargin = 60 * Scale;
			stMain.Margin = new Thickness(0, toppMargin, 0, 0);

			fontSizTxt = 14 * scaleFactor;
			fontSizInput = 14 * scaleFactor;
			sndIsPlaying = false;
			player = CrossSimpleAudioPlayer.Current;

			Grid hearGr = new Grid();

			// With hideSnd set, sndAct and snd stay null, so every later use of them is guarded by
			// the same flag.
			if (!hideSnd)
			{
				//Listen text
				TapGestureRecognizer tgr = new TapGestureRecognizer();
				tgr.Tapped += (s, e) => {

					// After a right answer pageCount already points at the next page, or past the
					// last one, so the sound waits until setQuest shows it.
					if (sndIsPlaying == false && !answered)
					{
						string sndn = pages[pageCount].Snd;
						if (Globals.isAndroid)
						{
							sndn = "Hej4_Media/" + pages[pageCount].Snd;
						}

						try
						{
							playSound(sndn);
						}
						catch (Exception e2)
						{
							Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
						}
					}
				};

				sndAct = new Image
				{
					Source = ImageSource.FromResource("HejSvenska4.Interface.sound_act.png"),
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Start,
					WidthRequest = 100 * scaleFactor,
					HeightRequest = 99 * scaleFactor,
				};

				snd = new Image
				{
					Source = ImageSource.FromResource("HejSvenska4.Interface.sound.png"),
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Start,
					WidthRequest = 100 * scaleFactor,
					HeightRequest = 99 * scaleFactor,
				};

				// snd is added after sndAct so it lies on top and takes the taps; setQuest keeps
				// sndAct hidden.
				hearGr.Children.Add(sndAct);
				hearGr.Children.Add(snd);
				stMain.Children.Add(hearGr);
				snd.GestureRecognizers.Add(tgr);
			}

			Frame mainFrame = new Frame { BackgroundColor = Color.Silver };
			mainFrame.Padding = 5 * scaleFactor;
			mainFrame.Margin = new Thickness(10 * scaleFactor, -10 * scaleFactor, 10 * scaleFactor, 20 * scaleFactor);
			mainFrame.HasShadow = false;

			// Without the sound icon above it, the frame gets a positive top margin instead of the
			// -10 that tucks it under the icon.
			if (hideSnd)
			{
				mainFrame.Margin = new Thickness(10 * scaleFactor, 20 * scaleFactor, 10 * scaleFactor, 20 * scaleFactor);
			}

			Frame instructFr = new Frame();
			instructFr.Padding = new Thickness(20 * scaleFactor, 20 * scaleFactor, 20 * scaleFactor, 15 * scaleFactor);
			instructFr.HasShadow = false;

			outLabel = new Forms9Patch.Label
			{
				FontSize = fontSizInput,
				FontFamily = "Anonymous",
				IsEnabled = false,
				TextColor = Color.Black,
				LineHeight = 1.2 * scaleFactor,
			};

			instructFr.Content = outLabel;
			mainFrame.Content = instructFr;

			Frame dataFr = new Frame { BackgroundColor = Color.Silver, BorderColor = Color.Silver };
			dataFr.Padding = 5 * scaleFactor;
			dataFr.Margin = new Thickness(10 * scaleFactor, -10 * scaleFactor, 10 * scaleFactor, 10 * scaleFactor);
			dataFr.HasShadow = true;

			Frame dataFrIn = new Frame { BackgroundColor = Color.White };
			dataFrIn.Padding = new Thickness(20 * scaleFactor, 20 * scaleFactor, 20 * scaleFactor, 5 * scaleFactor);
			dataFrIn.HasShadow = false;

			Grid txtGr = new Grid();

			// The top margin is the font size minus 3, for example 14 - 3 = 11 at scale 1, which
			// places the dash row under the typed text.
			streckLabel = new Label
			{
				Margin = new Thickness(6 * scaleFactor, (fontSizInput + -3 * scaleFactor), 4 * scaleFactor, 0),
				FontSize = fontSizInput,
				FontFamily = "Anonymous",
				IsEnabled = false,
				TextColor = Color.Gray,
				LineHeight = 1.2 * scaleFactor,
			};

			// hintEd overlays inTxt with the answer text at opacity 0; helpClicked briefly makes
			// it visible.
			hintEd = new Editor
			{
				Text = "I am an Editor",
				Margin = new Thickness(0, 0, 0, 0),
				FontFamily = "Anonymous",
				FontSize = fontSizInput,
				IsEnabled = false,
				IsReadOnly = true,
				Opacity = 0,
			};

			inTxt = new Editor
			{
				Text = "",
				Margin = new Thickness(0, 0, 0, 0),
				FontFamily = "Anonymous",
				FontSize = fontSizInput,
			};

			inTxt.TextChanged += Entry_TextChanged;
			// The Completed handler, which only trims newlines, is attached on platforms other
			// than Android.
			if (Globals.isAndroid == false)
			{
				inTxt.Completed += Entry_CompletedIOS;
			}

			inTxt.IsSpellCheckEnabled = false;
			inTxt.IsTextPredictionEnabled = false;
			inTxt.Keyboard = Keyboard.Create(KeyboardFlags.None);

			txtGr.Children.Add(inTxt);
			txtGr.Children.Add(hintEd);
			// The dash guide is overlaid on platforms other than Android only, and setQuest fills
			// it only there too.
			if (Globals.isAndroid == false)
			{
				txtGr.Children.Add(streckLabel);
			}
			dataFrIn.Content = txtGr;
			dataFr.Content = dataFrIn;

			TapGestureRecognizer tgrOk = new TapGestureRecognizer();

			tgrOk.Tapped += (s, e) => {
				// The button is hidden before checking, so a second tap cannot check the same
				// input twice.
				okBtn.IsVisible = false;
				okBtn.IsEnabled = false;
				checkCorrect();

			};

			okBtn = new Image
			{
				Source = ImageSource.FromResource("HejSvenska4.Interface.Ok_Knapp105x84.png"),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Start,
				Margin = new Thickness(0, -5 * scaleFactor, 10 * scaleFactor, 0),
				WidthRequest = 84 * scaleFactor,
				HeightRequest = 67.2 * scaleFactor,
			};

			okBtn.GestureRecognizers.Add(tgrOk);
			okBtn.IsVisible = false;

			//Add instructions 
			pages = new List<O15bPage>();
			int counter = 0;
			// Element returns null for a missing child, so a page without snd, txt or showTxt
			// throws a NullReferenceException here.
			foreach (XElement page in mainDoc.Descendants("page"))
			{
				O15bPage p = new O15bPage();
				p.Snd = page.Element("snd").Value;
				p.MainTxt = page.Element("txt").Value;
				p.ShowText = page.Element("showTxt").Value;
				p.QuestTxt = p.MainTxt;
				// The answer drops "***" markers and turns underscores into spaces, so "en_bil***"
				// becomes "en bil".
				p.QuestTxt = p.QuestTxt.Replace("***", "");
				p.QuestTxt = p.QuestTxt.Replace("_", " ");

				counter++;
				pages.Add(p);
			}

			//Build Main Frame

			stMain.Children.Add(mainFrame);
			stMain.Children.Add(dataFr);
			stMain.Children.Add(okBtn);

			// Each page is worth one point, so the maximum equals the number of pages.
			maxPoints = counter;
			tb.showPoints(maxPoints);

			setQuest();
		}

		void EditorCompleted(object sender, EventArgs e)
		{
			var text = ((Editor)sender).Text;
		}

		//Set next quest
		void setQuest()
		{
			answered = false;
			okBtn.IsEnabled = false;
			okBtn.IsVisible = false;
			inTxt.Text = "";
			// MaxLength caps the input at the answer length, so the >= test in Entry_TextChanged
			// is met only by input of exactly that length.
			inTxt.MaxLength = pages[pageCount].QuestTxt.Length;
			inTxt.Text = "";
			hintEd.Text = pages[pageCount].QuestTxt;
			string iText = pages[pageCount].ShowText;
			// The markers in the display text become HTML tags: *R*..*-R* becomes red text and
			// *B*..*-B* becomes bold.
			iText = iText.Replace("*R*", "<font color='red'>");
			iText = iText.Replace("*-R*", "</font>");
			iText = iText.Replace("*B*", "<B>");
			iText = iText.Replace("*-B*", "</B>");
			outLabel.HtmlText = iText;
			if (!hideSnd)
			{
				sndAct.IsVisible = false;
				snd.IsVisible = true;
			}
			string txts = "";
			// Builds the dash guide, with one dash per answer character and spaces kept, so "en
			// bil" gives "-- ---".
			for (int i = 0; i < pages[pageCount].QuestTxt.Length; i++)
			{
				if (pages[pageCount].QuestTxt[i].ToString() == " ")
				{
					txts = txts + (" ");
				}
				else
				{
					txts = txts + ("-");
				}
			}

			if (Globals.isAndroid == false)
			{
				streckLabel.Text = txts;
				streckLabel.IsEnabled = false;
			}

			inTxt.Focus();
		}

		//Go to next exampel
		async void nextQuest()
		{
			// The 500 ms pause lets the previous page stay visible briefly before setQuest
			// replaces it.
			await Task.Delay(500);
			inTxt.Focus();
			setQuest();
		}


		//Check if entered text is ok
		void checkCorrect()
		{
			// Trailing newlines are removed first so that pressing Return does not spoil an
			// otherwise equal answer.
			var txt = TrimNewLines(inTxt.Text);
			if (pages[pageCount].QuestTxt == txt)
			{
				correctSndPlayed = true;
				answered = true;
				numOfPoints++;
				tb.updatePoints(numOfPoints, maxPoints);

				// sndUrl is read before pageCount is incremented, so it is the sound of the page
				// just answered.
				string sndUrl = pages[pageCount].Snd;
				if (Globals.isAndroid)
				{
					sndUrl = "Hej4_Media/" + pages[pageCount].Snd;
				}

				try
				{
					// pageCount advances before playSound, so both the catch branch and a later
					// SoundFinished see the next index.
					pageCount++;
					playSound(sndUrl);
				}
				catch (Exception e2)
				{
					// If the sound cannot be played there is no end event, so the flag is cleared
					// and the exercise advances at once.
					correctSndPlayed = false;
					goNext();
				}
			}
			else
			{

				// A wrong answer leaves pageCount unchanged, so goNext shows the same page again
				// through setQuest, clearing the input either way.
				if (tb.updateErrors())
				{
					inTxt.Text = "";
					inTxt.Focus();
				}
				goNext();
			}
		}

		/// <summary>
		/// Repeatedly strips Environment.NewLine from the end, so "hej" followed by two newlines
		/// gives "hej"; the text must not be null.
		/// </summary>
		public static string TrimNewLines(string text)
		{
			while (text.EndsWith(Environment.NewLine))
				text = text.Substring(0, text.Length - Environment.NewLine.Length);

			return text;
		}
		void goNext()
		{
			// True while pageCount is a valid index. With 3 pages, pageCount 3 after the last
			// correct answer fails 3 <= 2 and ends the exercise.
			if (pageCount <= pages.Count - 1)
			{
				nextQuest();
			}
			else
			{
				//Last
				showNextEx();
			}
		}

		//Spela upp ett ljud ----------------------------------------
		void playSound(string sUrl)
		{

			// Android resolves the path to a local file and plays it through IPlaySoundMV, while
			// other platforms load the URL under mediaUrl + "snds/" into the shared player.
			if (Globals.isAndroid)
			{
				string fileName = ifh.GetLocalFilePath(sUrl);
				ipsMV.initPlayers(fileName);
			}
			else
			{

				player.Load(mediaUrl + "snds/" + sUrl);
				player.Play();
			}
		}

		async void OnPlaybackComplete(object sender, EventArgs e)
		{
			SoundFinished();
		}

		void SoundFinished()
		{
			if (!hideSnd) { snd.IsVisible = true; }; sndIsPlaying = false;
			inTxt.Focus();

			// Only the sound started by a correct answer advances; a sound played from the sound
			// icon just refocuses the input.
			if (correctSndPlayed == true)
			{
				correctSndPlayed = false;
				goNext();
			}
		}

		void showNextEx()
		{
			// The editor is disabled and hidden so no more input reaches Entry_TextChanged, where
			// pageCount would now be out of range.
			inTxt.IsEnabled = false;
			inTxt.IsVisible = false;

			ph.ShowPokal();
			bb.showNextBtn();
		}

		async void helpClicked()
		{
			// Shows the answer at half opacity in place of the input for three seconds, then
			// restores the input.
			hintEd.Opacity = 0.5;
			inTxt.Opacity = 0;
			await Task.Delay(3000);
			hintEd.Opacity = 0;
			inTxt.Opacity = 1;
			inTxt.Focus();
		}



		void Entry_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Assigning Text here can raise TextChanged again; that second pass finds nothing to
			// trim, so the text is not changed further.
			inTxt.Text = TrimNewLines(inTxt.Text);

			// Compares against the current page, so pageCount must still be a valid index; after a
			// right answer it already points at the next page, so nothing is compared until
			// setQuest shows that page.
			if (answered) return;
			if (inTxt.Text.Length >= pages[pageCount].QuestTxt.Length)
			{
				okBtn.IsVisible = true;
				okBtn.IsEnabled = true;
			}
			else
			{
				okBtn.IsVisible = false;
				okBtn.IsEnabled = false;
			}

		}

		void Entry_Completed(object sender, EventArgs e)
		{
			checkCorrect();

		}

		void Entry_CompletedIOS(object sender, EventArgs e)
		{
			inTxt.Text = TrimNewLines(inTxt.Text);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// The Android end-of-sound subscription is removed so that this page does not receive
			// messages while hidden.
			if (Globals.isAndroid)
			{
				MessagingCenter.Unsubscribe<Object, String>(this, "sPlayerMess");
			}

			try
			{
				player.PlaybackEnded -= OnPlaybackComplete;
			}
			catch (Exception e) { }
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Applies the iOS safe-area insets as the grid margin so the bars stay clear of the
			// notch and home indicator.
			MainGrid.Margin = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
			// OnDisappearing removes both, so they are added again on every appearance.
			player.PlaybackEnded += OnPlaybackComplete;
			if (Globals.isAndroid)
			{
				MessagingCenter.Subscribe<Object, String>(this, "sPlayerMess", (sender, arg) =>
				{
					// Any message argument other than "Ended" is ignored.
					if (arg == "Ended")
					{
						SoundFinished();
					}
				});
			}
		}
	}
}
