/*
 * Runs a fill-in-the-letter exercise built from an XML spec: each page shows text with one missing
 * character, and the learner types that single character into an entry. The constructor attaches
 * the shared bars, tip and trophy to MainGrid, then initPart builds the controls, reads every page
 * and calls setQuest for the first one. A correct answer plays the page sound, and SoundFinished
 * moves on through goNext once playback reports its end. The help button briefly shows the
 * expected letter in grey, and helpShown blocks checking while it does. Points and errors are
 * reported to the top bar, and after the last page the trophy and next button appear.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace HejSvenska4.Parts;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class O14 : ContentPage
{
	private XDocument? doc;
	private XElement mainDoc;
	private Grid? gr;

	private readonly TopBar tb = new TopBar();
	private BottomBar bb = new BottomBar();
	private TipHolder th = new TipHolder();
	private PokalHolder ph = new PokalHolder();
	private readonly IFileHelper? ifh = DependencyService.Get<IFileHelper>();
	private readonly IPlaySoundMV? ipsMV = DependencyService.Get<IPlaySoundMV>();

	string? mediaUrl;

	private ISimpleAudioPlayer? player;
	private bool sndIsPlaying;
	/// <summary>
	/// Index into pages of the page now shown; only nextQuest increases it.
	/// </summary>
	private int pageCount;

	private readonly List<int> pageIndexes;

	/// <summary>
	/// One entry per "page" element, in document order; its count is also the maximum score.
	/// </summary>
	private List<O14Page> pages;

	private double fontSizTxt, fontSizInput;
	private int maxPoints, numOfPoints;
	private double scaleFactor;
	/// <summary>
	/// True for the two seconds in which helpClicked shows the answer letter; checkCorrect and
	/// Entry_TextChanged both treat the entry as not answered during that time.
	/// </summary>
	private bool helpShown;

	readonly TapGestureRecognizer tapGestureRecognizer;

	Image sndAct, snd;
	Forms9Patch.Label mainLbl1, mainLbl2;
	Entry inTxt;
	Image okBtn;
	bool hideSnd;
	/// <summary>
	/// Set only when a correct answer's sound starts, so that SoundFinished can tell that sound
	/// apart from a replay and advance the page.
	/// </summary>
	bool correctSndPlayed;
	bool answered;
	bool autoPlaySnd;
	public O14(XElement specs)
	{
		InitializeComponent();
		
		mediaUrl = Globals.mediaUrl;
		helpShown = false;
		
		tapGestureRecognizer = new TapGestureRecognizer();
		tapGestureRecognizer.Tapped += (s, e) => helpClicked();

		tb.AddTopBar(MainGrid);
		tb.tipsBtn.GestureRecognizers.Add(tapGestureRecognizer);

		var tip = specs.Element("tip");
		var useTip = false;
		if (tip != null)
		{
			useTip = true;
			var audio = specs.Element("tipsound");
			var tipsUrl = "";
			if (audio != null)
				tipsUrl = $"{mediaUrl}snds/{audio.Value}";
				
			if (tip.Value.Length > 3)
			{
				th = new TipHolder();
				th.AddTip(MainGrid, tip.Value, tipsUrl);
			}
			
		}
		
		bb = new BottomBar();
		bb.AddBottomBar(MainGrid, useTip);

		ph = new PokalHolder();
		ph.AddPokal(MainGrid);

		mainDoc = specs;

		pageCount = 0;

		BackgroundColor = Globals.colOvnBack;
		numOfPoints = 0;

		initPart();
	}

	private void initPart()
	{
		scaleFactor = Globals.getScale();
		
		hideSnd = false;
		var hs = mainDoc.Element("hideSnd");
		if (hs != null && hs.Value == "1")
		{
			hideSnd = true;
		}

		// With a scale of 1.5 this gives 135, or 120 when the sound button is hidden.
		var topMargin = 90d * scaleFactor;
		if (hideSnd)
		{
			topMargin = 80 * scaleFactor;
		}
		stMain.Margin = new Thickness(0, topMargin, 0, 0);
		
		fontSizTxt = 28 * scaleFactor;
		fontSizInput = 28 * scaleFactor;

		sndIsPlaying = false;
		player = CrossSimpleAudioPlayer.Current;

		if (!hideSnd)
		{
			var sndGrid = new Grid();
			TapGestureRecognizer tgr = new TapGestureRecognizer();
			// Taps are ignored while a sound plays, so a replay can't start over a sound that is
			// already playing.
			tgr.Tapped += (s, e) =>
			{
				if (!sndIsPlaying)
				{
					var sndUrl = pages[pageCount].Snd;
					if (Globals.isAndroid)
					{
						sndUrl = "Hej4_Media/" + pages[pageCount].Snd;
					}

					try { playSound(sndUrl); }
					catch (Exception) { Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK"); snd.IsVisible = true; }
				}
			};

			sndAct = new Image()
			{ Source = ImageSource.FromResource("HejSvenska4.Interface.sound_act.png"),
			  HorizontalOptions = LayoutOptions.Center,
			  VerticalOptions = LayoutOptions.Start,
			  WidthRequest = 100 * scaleFactor,
			  HeightRequest = 99 * scaleFactor};

			snd = new Image()
			{ Source = ImageSource.FromResource("HejSvenska4.Interface.sound.png"),
			  HorizontalOptions = LayoutOptions.Center,
			  VerticalOptions = LayoutOptions.Start,
			  WidthRequest = 100 * scaleFactor,
			  HeightRequest = 99 * scaleFactor};

			// Both images sit in the same grid cell with snd on top, so hiding snd during playback
			// reveals the sound_act image underneath.
			sndGrid.Children.Add(sndAct);
			sndGrid.Children.Add(snd);
			stMain.Children.Add(sndGrid);

			snd.GestureRecognizers.Add(tgr);
		}
		autoPlaySnd = false;
		var aas = mainDoc.Element("autoplaySound");
		if (aas != null && aas.Value == "1")
		{
			autoPlaySnd = true;
		}

		var sl = new StackLayout()
    	{
    		Orientation = StackOrientation.Horizontal,
    		HorizontalOptions = LayoutOptions.Center
    	};

		// offsets
		var osF1Main = 0d;

		if (Globals.isAndroid)
		{
			osF1Main = -17.0d * scaleFactor;
		}

		mainLbl1 = new Forms9Patch.Label
		{
			Text = "lbl1",
			FontSize = fontSizTxt,
			FontFamily = "Anonymous2",
			VerticalOptions = LayoutOptions.Center,
			VerticalTextAlignment = TextAlignment.Center,
			HorizontalOptions = LayoutOptions.End,
			HorizontalTextAlignment = TextAlignment.End,
			Margin = new Thickness(0, 0, osF1Main, 0)
		};


		// offsets
		var osF2Top = 10.0d * scaleFactor;
		var osF2Bot = 5.0d * scaleFactor;
		var osSC1 =  5.0d * scaleFactor;
		var osSC2 =  5.0d * scaleFactor;
		var osSC3 =  5.0d * scaleFactor;

		if (Globals.isAndroid)
		{
			osF2Top = 10.0d * scaleFactor;
			osF2Bot = -1.0d * scaleFactor;
			osSC1 =  5.0d * scaleFactor;
			osSC2 =  5.0d * scaleFactor;
			osSC3 =  5.0d * scaleFactor;
		}
		
		Forms9Patch.Frame entFrame = new Forms9Patch.Frame()
		{
			BackgroundColor = Color.White,
			BorderColor = Color.Silver,
			Padding = new Thickness(osSC1, osSC2, osSC3, osF2Bot),
			Margin = new Thickness(-5 * scaleFactor, 10 * scaleFactor, -5 * scaleFactor, osF2Top),
			BorderRadius = (float)(3 * scaleFactor),
			OutlineWidth =  (float)(3 * scaleFactor),
			HasShadow = true,
			HeightRequest = 60 * scaleFactor,
		};
		
		// MaxLength 1 limits the answer to one character, which checkCorrect compares with the
		// page's QuestChar.
		inTxt = new Entry
		{
			Text = "_",
			FontFamily = "Anonymous2",
			FontSize = fontSizTxt,
			MaxLength = 1,
			BackgroundColor = Color.FromRgba(0, 0, 0, 0),
			WidthRequest = 40 * scaleFactor,
			HorizontalTextAlignment = TextAlignment.Center,
			HorizontalOptions = LayoutOptions.Start
		};
		inTxt.TextChanged += Entry_TextChanged;
		inTxt.Completed += Entry_Completed;
		inTxt.Focused += Entry_Selected;
		inTxt.IsSpellCheckEnabled = false;
		inTxt.IsTextPredictionEnabled = false;
		// KeyboardFlags.None turns off capitalisation, spellcheck and suggestions, so the typed
		// character reaches the comparison unchanged.
		inTxt.Keyboard = Keyboard.Create(KeyboardFlags.None);

		var osF2Main = 0.0d;

		
		var entMain = new Entry
		{
			Text = "_",
			Margin = new Thickness(0, 0, 0, 0),
			FontFamily = "Anonymous2",
			FontSize = fontSizInput,
			TextColor = Color.Gray,
			VerticalOptions = LayoutOptions.End,
			IsReadOnly = true
		};
		

		mainLbl2 = new Forms9Patch.Label
		{
			Text = "lbl2",
			FontSize = fontSizTxt,
			VerticalOptions = LayoutOptions.Center,
			VerticalTextAlignment = TextAlignment.Center,
			HorizontalTextAlignment = TextAlignment.Start,
			FontFamily = "Anonymous2",
			HorizontalOptions = LayoutOptions.Start,
			Margin = new Thickness(0, 0, osF2Main, 0)
		};

		if (!Globals.isAndroid)
		{
			entFrame.Content = entMain;
			inTxt.FontFamily = Globals.mainFont;
			mainLbl1.FontFamily = Globals.mainFont;
			mainLbl2.FontFamily = Globals.mainFont;
		}
		
		entFrame.Content = inTxt;

		sl.Children.Add(mainLbl1);
		sl.Children.Add(entFrame);
		sl.Children.Add(mainLbl2);

		stMain.Children.Add(sl);

		var sl2 = new StackLayout()
    	{
    		Orientation = StackOrientation.Horizontal,
    		HorizontalOptions = LayoutOptions.FillAndExpand,
			Margin = new Thickness(0, 0, 0, 0)
    	};

		var ok_tgr = new TapGestureRecognizer();
		ok_tgr.Tapped += (s, e) => {
			checkCorrect();
		};

		okBtn = new Image() 
		{
			Source = ImageSource.FromResource("HejSvenska4.Interface.Ok_Knapp105x84.png"),
			HorizontalOptions= LayoutOptions.EndAndExpand, 
			Margin = new Thickness(0, -5, 10, 0),
			WidthRequest = 84 * scaleFactor,
			HeightRequest = 67.2 * scaleFactor,
		};
		
		okBtn.GestureRecognizers.Add(ok_tgr);

		sl2.Children.Add(okBtn);
		stMain.Children.Add(sl2);

		pages = new List<O14Page>();
	
		int cnt = 0;
		// Each page needs img, snd and txt children, and txt must contain "***"; otherwise
		// Element(...).Value or parts[1] throws.
		foreach(var page in mainDoc.Descendants("page"))
		{
			var p = new O14Page();
			p.Img = page.Element("img").Value;
			p.Snd = page.Element("snd").Value;
			p.MainTxt = page.Element("txt").Value;

			// Example: "Jag_har***a katt" splits into "Jag_har" and "a katt"; the second part
			// splits on spaces into QuestChar "a" and Txt2 "katt", and Txt1 becomes "Jag har".
			// Only the first word after the letter is kept, so underscores stand for spaces on
			// both sides.
			var parts = page.Element("txt").Value.Split(new string[]{"***"}, StringSplitOptions.None);
			
			p.Txt1 = parts[0];
			var prts = parts[1].Split(new string[]{" "}, StringSplitOptions.None);
			p.QuestChar = prts[0];
			if (prts.Length > 1)
				p.Txt2 = prts[1];
			else p.Txt2 = "";
			p.Txt1 = p.Txt1.Replace("_", " ");
			p.Txt2 = p.Txt2.Replace("_", " ");
			cnt++;

			pages.Add(p);
		}
		maxPoints = cnt;
		tb.showPoints(maxPoints);
	
		setQuest();
	}

	/// <summary>
	/// Resets the answered flag and fills the labels for pages[pageCount]; focusing the entry also
	/// clears it through Entry_Selected.
	/// </summary>
	private void setQuest()
	{
		answered = false;
		mainLbl1.Text = pages[pageCount].Txt1;
		inTxt.Text = "";
		mainLbl2.Text = pages[pageCount].Txt2;
		inTxt.Focus();

		// A failed autoplay only shows the alert and restores the sound button; the page does not
		// change.
		if (autoPlaySnd)
		{
			var sndUrl = pages[pageCount].Snd;
			if (Globals.isAndroid)
			{
				sndUrl = "Hej4_Media/" + pages[pageCount].Snd;
			}

			try { playSound(sndUrl); }
			catch (Exception)
			{
				Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
				if (!hideSnd) snd.IsVisible = true;
			}
		}
	}
	/// <summary>
	/// The two-second pause leaves the result visible; together with the one-second pause in
	/// SoundFinished, the next page appears about three seconds after the correct sound ends.
	/// </summary>
	private async void nextQuest()
	{
		await Task.Delay(2000);

		inTxt.Text = "";
		pageCount++;
		inTxt.Focus();
		setQuest();
	}
	private void checkCorrect()
	{
		// A right answer is taken once, until setQuest shows the next page, and the letter that
		// help shows is no answer.
		if (answered || helpShown) return;
		// The OK image stays hidden until the next TextChanged.
		okBtn.IsVisible = false;
		// Exact, case-sensitive string comparison, so "A" does not match "a".
		if (inTxt.Text == pages[pageCount].QuestChar)
		{
			answered = true;
			correctSndPlayed = true;
			var sndUrl = pages[pageCount].Snd;
			if (Globals.isAndroid)
			{
				sndUrl = "Hej4_Media/" + pages[pageCount].Snd;
			}

			try { playSound(sndUrl); }
			catch (Exception)
			{
				Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
				// With no sound there is no end event, so the button comes back and the page
				// moves on from here.
				correctSndPlayed = false;
				if (!hideSnd) snd.IsVisible = true;
				goNext();
			}

			// The score rises even when the sound fails to load; goNext only changes the page
			// after its delay, so the points update first.
			numOfPoints++;
			tb.updatePoints(numOfPoints, maxPoints);
		}
		else
		{
			// The error counter is kept by the top bar; the entry is only cleared and refocused
			// when updateErrors returns true.
			var showNext = tb.updateErrors();
			if (showNext == true)
			{
				inTxt.Text = "";
				inTxt.Focus();
			}
		}
	}

	/// <summary>
	/// With five pages, pageCount 0 to 3 leads to the next question; at 4 the trophy and next
	/// button are shown instead.
	/// </summary>
	private void goNext()
	{
		if (pageCount < (pages.Count - 1))
		{
			nextQuest();
		}
		else
		{
			showNextEx();
		}
	}

	/// <summary>
	/// The OK image appears once a character is typed, except while help is showing the letter.
	/// </summary>
	private void Entry_TextChanged(object sender, TextChangedEventArgs e)
	{
		if (inTxt.Text.Length >= 1 && !helpShown)
		{
			okBtn.IsVisible = true;
		}
		else
		{
			okBtn.IsVisible = false;
		}
	}

	private void Entry_Selected(object sender, FocusEventArgs e)
	{
		inTxt.Text = "";
	}

	/// <summary>
	/// On Android, the path already carries the Hej4_Media prefix and is resolved to a local file
	/// for ipsMV; elsewhere the player streams from mediaUrl plus "snds/". The end of playback is
	/// reported through the handlers that OnAppearing adds.
	/// </summary>
	private void playSound(string sUrl)
	{
		if (!hideSnd)
			snd.IsVisible = false;
		
		if (Globals.isAndroid)
		{
			string sndFile = ifh.GetLocalFilePath(sUrl);
			ipsMV.initPlayers(sndFile);
		}
		else
		{
			player.Load($"{mediaUrl}snds/{sUrl}");
			player.Play();
		}
		sndIsPlaying = true;
	}

	private void showNextEx()
	{
		ph.ShowPokal();
		bb.showNextBtn();
	}

	private void Entry_Completed(object sender, EventArgs e) 
	{
		checkCorrect();
	}

	/// <summary>
	/// Setting Text to the letter fires TextChanged, but helpShown keeps the OK image hidden; after
	/// two seconds the entry is cleared and refocused.
	/// </summary>
	private async void helpClicked()
	{
		helpShown = true;
		inTxt.TextColor = Color.Silver;
		inTxt.Text = pages[pageCount].QuestChar;
		await Task.Delay(2000);
		inTxt.TextColor = Color.Black;
		inTxt.Text = "";
		helpShown = false;
		inTxt.Focus();
	}
	
	/// <summary>
	/// PlaybackEnded handler for the cross-platform player; it only forwards to SoundFinished.
	/// </summary>
	private async void OnPlaybackComplete(object sender, EventArgs e)
	{
		SoundFinished();
	}

	/// <summary>
	/// Shared end-of-sound step for both platforms: it restores the sound button, then either
	/// advances after a correct answer or refocuses the entry.
	/// </summary>
	private async void SoundFinished()
	{
		if (!hideSnd)
			snd.IsVisible = true;

		// A correct answer only advances once its sound has finished, so goNext runs from here
		// rather than from checkCorrect; only a sound that fails to load moves on from there.
		if (correctSndPlayed)
		{
			correctSndPlayed = false;
			// sndIsPlaying is still true during this pause, so taps on the sound button are
			// ignored until the page changes.
			await Task.Delay(1000);
			goNext();

		}
		else 
		{
			inTxt.Focus();
		}

		sndIsPlaying = false;
	}
	/// <summary>
	/// Removes the handlers that OnAppearing adds, so that a hidden page no longer reacts to a
	/// sound ending.
	/// </summary>
	protected override void OnDisappearing ()
    {
        base.OnDisappearing ();
		
		if (Globals.isAndroid)
		{
			MessagingCenter.Unsubscribe<object, string>(this, "sPlayerMess");
		}

		try { player.PlaybackEnded -= OnPlaybackComplete; } catch (Exception) {}
    }
	protected override void OnAppearing ()
	{
		base.OnAppearing();

		// On iOS the grid's margin follows the safe-area insets, which keeps the content clear of
		// the notch and home indicator.
		MainGrid.Margin = this.On<iOS>().SafeAreaInsets();

		// OnDisappearing removes both, so they are added again on every appearance. On Android,
		// playback goes through ipsMV, and its end is reported by the "sPlayerMess" message
		// "Ended" instead of by PlaybackEnded.
		player.PlaybackEnded += OnPlaybackComplete;
		if (Globals.isAndroid)
			MessagingCenter.Subscribe<object, string>(this, "sPlayerMess", (sender, arg) =>
			{
				if (arg == "Ended") { SoundFinished(); }
			});
	}
}
