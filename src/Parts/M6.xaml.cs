/*
 * Plays a lesson dialogue page by page. Each page's sound starts while character pictures, an
 * optional picture and speech bubbles appear, with the bubbles added one after another at
 * intervals taken from the XML. initPart parses every page into M6Page objects, builds the replay
 * icon and the next-page button, and then setPage draws the page at pageCount and calls playSound.
 * The end of the sound reaches SoundFinished, either from M6player's PlaybackEnded off Android or
 * from the sPlayerMess message on Android. SoundFinished then offers the next page or, after the
 * last page, the bottom bar's next button.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HejSvenska4.Parts
{
	public partial class M6 : ContentPage
	{
		XElement mainDoc;
		double scale;
		List<M6Page> pages;
		string mediaUrl;
		ISimpleAudioPlayer M6player;
		Image snd, sndAct;
		/// <summary>
		/// sndIsPlaying is true from a tap or playSound until SoundFinished runs; while it is true
		/// the replay and next-page taps do nothing.
		/// </summary>
		bool sndIsPlaying;
		/// <summary>
		/// pageCount indexes pages and only ever grows, by one for each next-page tap.
		/// </summary>
		int pageCount;
		Image nextPageBtn;
        BottomBar bb = new BottomBar();
		bool tipBool;
        TipHolder th = new TipHolder();
        IFileHelper ifh = DependencyService.Get<IFileHelper>();
        IPlaySoundMV ipsMV = DependencyService.Get<IPlaySoundMV>();

		/// <summary>
		/// Builds the page from the lesson XML: an optional tip and the bottom bar. OnAppearing adds
		/// the players and on Android a listener for the native player's "Ended" message. That
		/// listener stands in for PlaybackEnded, which only the iOS-side player raises here.
		/// </summary>
		public M6(XElement specs)
		{
			InitializeComponent();
			mediaUrl = Globals.mediaUrl;
			XElement tipData = specs.Element("tip");
			tipBool = false;
			if (tipData != null)
			{
                tipBool = true;
                string tipSnd = "";
                XElement tipSndUrl = specs.Element("tipsound");
                if (tipSndUrl != null)
                {
                    tipSnd = mediaUrl + "snds/" + tipSndUrl.Value;
                }
				if (tipData.Value.Length > 3)
				{
                    th = new TipHolder();
					th.AddTip(MainGrid, tipData.Value, tipSnd);
				}
			}
            bb = new BottomBar();
            bb.AddBottomBar(MainGrid, tipBool);
			initPart(specs);
		}

		void initPart(XElement specs)
		{
			MainGrid.BackgroundColor = Globals.colModelBack;
			mainDoc = specs;
			scale = Globals.getScale();
			stMain.Margin = new Thickness(0, 65 * scale, 0, 0);
			pageCount = 0;
			sndIsPlaying = false;
			pages = new List<M6Page>();
			foreach (var page in mainDoc.Descendants("page"))
			{
				var m6Page = new M6Page();
				// Every page must have a snd element; a missing one throws here.
				m6Page.Snd = page.Element("snd").Value;
				List<string> chars = new List<string>();
				foreach (var item in page.Descendants("chars").Descendants("char"))
				{
					chars.Add(item.Value);
				}
				// Each page needs at least two char entries under chars, because fewer make this
				// indexing throw; any extra entries are ignored.
				m6Page.pageChar1 = chars[0];
				m6Page.pageChar2 = chars[1];
				m6Page.m6Dialogs = new List<M6Dialog>();
				foreach (var dialogueObj in page.Descendants("dialogueobject"))
				{
					M6Dialog m6Dialog = new M6Dialog();
					m6Dialog.character = dialogueObj.Element("char").Value;
					m6Dialog.txt = dialogueObj.Element("txt").Value;
					// The *R* and *-R* markers become an HTML font tag, so 'ett *R*rött*-R* hus'
					// shows rött in red through the label's HtmlText.
					m6Dialog.txt = m6Dialog.txt.Replace("*R*", "<font color='red'>");
					m6Dialog.txt = m6Dialog.txt.Replace("*-R*", "</font>");
					// time stays as text here, and setPage parses it as milliseconds.
					m6Dialog.time = dialogueObj.Element("time").Value;
					m6Page.m6Dialogs.Add(m6Dialog);
				}
				var m6pageImg = page.Element("pageimg");
				// An empty pageImg means no picture, since setPage only draws names longer than
				// one character.
				m6Page.pageImg = "";
				if (m6pageImg != null)
				{
					m6Page.pageImg = m6pageImg.Value;
				}
				pages.Add(m6Page);
			}
			var titleGrid = new Grid { Margin = new Thickness(0, 40 * scale, 0, 300) };
			var tapped = new TapGestureRecognizer();
			tapped.Tapped += (s, e) =>
			{
				// Replays the page at pageCount without changing it, and is ignored while a sound
				// is already running.
				if (!sndIsPlaying)
				{
					sndIsPlaying = true;
					setPage();
				}
			};
			sndAct = new Image { Source = ImageSource.FromResource("HejSvenska4.Interface.sound_act.png"), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start, WidthRequest = 100 * scale, HeightRequest = 99 * scale };
			snd = new Image { Source = ImageSource.FromResource("HejSvenska4.Interface.sound.png"), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start, WidthRequest = 100 * scale, HeightRequest = 99 * scale };
			// sndAct is added after snd and sits over it in the same cell; hiding sndAct in
			// SoundFinished reveals the tappable snd.
			titleGrid.Children.Add(snd);
			titleGrid.Children.Add(sndAct);
			MainGrid.Children.Add(titleGrid);
			snd.GestureRecognizers.Add(tapped);
			var nextPageBtnTap = new TapGestureRecognizer();
			nextPageBtnTap.Tapped += (s, e) =>
			{
				// The next-page button is visible only while pageCount is below the last index, and
				// sndIsPlaying keeps a second tap before setPage hides it from counting, so this
				// increment never runs past the end of the page list.
				if (sndIsPlaying) return;
				sndIsPlaying = true;
				pageCount++;
				setPage();
			};
			nextPageBtn = new Image { Source = ImageSource.FromResource("HejSvenska4.Interface.next_127.png"), HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.End, HeightRequest = 100 * scale, WidthRequest = 100 * scale, Margin = new Thickness { Top = 0, Right = 15 * scale, Bottom = 15 * scale, Left = 0 } };
            // With a tip, the button is raised from 15 to 75 scaled units above the bottom.
            if (tipBool)
            {
                nextPageBtn.Margin = new Thickness { Top = 0, Right = 15 * scale, Bottom = 75 * scale, Left = 0 };
            }
			MainGrid.Children.Add(nextPageBtn);
			nextPageBtn.GestureRecognizers.Add(nextPageBtnTap);
			nextPageBtn.IsVisible = false;
			// This first setPage call reaches playSound, which uses the M6player created in
			// OnAppearing, only after its 500 ms delay.
			setPage();
		}

		async void setPage()
		{
			await Task.Delay(500);
			// Clearing both layouts first removes the previous page's characters, picture and
			// bubbles, so a replay or a new page starts empty.
			stMain.Children.Clear();
			MainGrid2.Children.Clear();
			nextPageBtn.IsVisible = false;
			// On Android the path stays relative to the media folder and playSound resolves it;
			// elsewhere playSound prefixes mediaUrl and snds/.
			string sndPath = pages[pageCount].Snd;
            if (Globals.isAndroid)
            {
                sndPath = "Hej4_Media/" + pages[pageCount].Snd;
            }
            playSound(sndPath);
			var charStack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal, Margin = new Thickness(0, 0, 0, 20 * scale) };
			// A character name of two characters or fewer leaves that side out. The first picture
			// sits at the left, and EndAndExpand pushes the second to the right.
			if (pages[pageCount].pageChar1.Length > 2)
			{
				string charFile1 = mediaUrl + "imgs/" + pages[pageCount].pageChar1;
                if (Globals.isAndroid)
                {
                    charFile1 = ifh.GetLocalFilePath("Hej4_Media/" + pages[pageCount].pageChar1);
                }
				Image pageChar1 = new Image { Source = charFile1, HorizontalOptions = LayoutOptions.Start, WidthRequest = 90 * scale, HeightRequest = 90 * scale, Margin = new Thickness { Top = 0, Left = 15 * scale, Bottom = 0, Right = 0 } };
				charStack.Children.Add(pageChar1);
			}
			if (pages[pageCount].pageChar2.Length > 2)
			{
				string charFile2 = mediaUrl + "imgs/" + pages[pageCount].pageChar2;
                if (Globals.isAndroid)
                {
                    charFile2 = ifh.GetLocalFilePath("Hej4_Media/" + pages[pageCount].pageChar2); 
                }
				Image pageChar2 = new Image { Source = charFile2, HorizontalOptions = LayoutOptions.EndAndExpand, WidthRequest = 90 * scale, HeightRequest = 90 * scale, Margin = new Thickness { Top = 0, Left = 0, Bottom = 0, Right = 15 * scale } };
				charStack.Children.Add(pageChar2);
			}
			stMain.Children.Add(charStack);
			if (pages[pageCount].pageImg.Length > 1)
			{
				var frContainer = new Frame { BackgroundColor = Color.White, Padding = 0, CornerRadius = 10, HasShadow = false, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.EndAndExpand, Margin = new Thickness { Top = 0, Right = 0, Bottom = 20 * scale, Left = 0 }, HeightRequest = 200 * scale, WidthRequest = 250 * scale };
				var fr = new Frame { BackgroundColor = Globals.colGray, Margin = new Thickness { Top = 5 * scale, Right = 5 * scale, Left = 5 * scale, Bottom = 5 * scale }, CornerRadius = 8, HasShadow = false, Padding = 0 };
				string imgFile1 = mediaUrl + "imgs/" + pages[pageCount].pageImg;
                if (Globals.isAndroid)
                {
                    imgFile1 = ifh.GetLocalFilePath("Hej4_Media/" + pages[pageCount].pageImg);
                }
				Image pageImg1 = new Image { Source = imgFile1, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Aspect = Aspect.AspectFit };
				fr.Content = pageImg1;
				frContainer.Content = fr;
				MainGrid2.Children.Add(frContainer);
			}
			for (int i = 0; i < pages[pageCount].m6Dialogs.Count; i++)
			{
				var mDialog = pages[pageCount].m6Dialogs[i];
				var container = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(15 * scale, 0, 15 * scale, 0), HeightRequest = 70 * scale };
				var absLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.FillAndExpand };
				var bubble1 = new Image { Source = ImageSource.FromResource("HejSvenska4.Interface.balloon_r2.png"), Aspect = Aspect.Fill };
				AbsoluteLayout.SetLayoutBounds(bubble1, new Rectangle(0, 0, 0.8, 1));
				AbsoluteLayout.SetLayoutFlags(bubble1, AbsoluteLayoutFlags.All);
				var bubble2 = new Image { Source = ImageSource.FromResource("HejSvenska4.Interface.balloon_l.png"), Aspect = Aspect.Fill };
				AbsoluteLayout.SetLayoutBounds(bubble2, new Rectangle(1, 0, 0.8, 1));
				AbsoluteLayout.SetLayoutFlags(bubble2, AbsoluteLayoutFlags.All);
				// Any character value other than left gets the right-side balloon. The
				// proportional bounds place the left balloon at x 0 and the other at x 1, each 80%
				// wide.
				if (mDialog.character == "left")
				{
					absLayout.Children.Add(bubble1);
				}
				else
				{
					absLayout.Children.Add(bubble2);
				}
				var txtLabel = new Forms9Patch.Label { HtmlText = mDialog.txt, MinFontSize = 12 * scale, FontSize = 16 * scale, VerticalTextAlignment = TextAlignment.Center, Lines = 3, AutoFit = Forms9Patch.AutoFit.Width, FontFamily = "HejSvenska4.Resources.Fonts." + Globals.mainFont + ".ttf" };
                if (Globals.isAndroid)
                {
                    // On Android the size follows the text's length including the font tags added
                    // above, so each red marking adds 25 characters to the count.
                    txtLabel.FontSize = fixFontSize(mDialog.txt.Length);
                }
				if (mDialog.character == "left")
				{
					AbsoluteLayout.SetLayoutBounds(txtLabel, new Rectangle(0.35, 0.5, 0.6, 1));
					AbsoluteLayout.SetLayoutFlags(txtLabel, AbsoluteLayoutFlags.All);
				}
				else {
					AbsoluteLayout.SetLayoutBounds(txtLabel, new Rectangle(0.67, 0.5, 0.6, 1));
					AbsoluteLayout.SetLayoutFlags(txtLabel, AbsoluteLayoutFlags.All);
				}
				absLayout.Children.Add(txtLabel);
				container.Children.Add(absLayout);
				stMain.Children.Add(container);
				// The time of the following dialogue is the wait after this one, so the first
				// dialogue's time is never read and the last one adds no wait. For times 0, 1500
				// and 2000, the bubbles appear 0, 1.5 and 3.5 seconds after the delay.
				if (i + 1 < pages[pageCount].m6Dialogs.Count)
				{
					await Task.Delay(Convert.ToInt32(pages[pageCount].m6Dialogs[i + 1].time));
				}
			}
		}

		double fixFontSize(int len)
		{
			// Shorter text gets the larger size, in steps of ten characters. With scale 1.5, a
			// 65-character text falls in the below-70 step and gets 13 × 1.5 = 19.5, and 90 or
			// more characters get 10 × scale.
			double fS = 16 * scale;
			if (len < 50)
			{
				fS = 15 * scale;
			}
			else if (len < 60)
			{
				fS = 14 * scale;
			}
			else if (len < 70)
			{
				fS = 13 * scale;
			}
			else if (len < 80)
			{
				fS = 12 * scale;
			}
			else if (len < 90)
			{
				fS = 11 * scale;
			}
			else {
				fS = 10 * scale;
			}
			return fS;
		}

		void playSound(string snUrl)
		{
			// The flag is set before the load; a failing load ends the sound at once in the catch,
			// so the learner can replay the page or go on.
			sndIsPlaying = true;
			sndAct.IsVisible = true;
			try
			{
                if (Globals.isAndroid)
                {
                    // On Android the native player behind IPlaySoundMV plays the local file, and
                    // its end comes back as the sPlayerMess message.
                    string fSoundPath = ifh.GetLocalFilePath(snUrl);
                    ipsMV.initPlayers(fSoundPath);
                }
                else
                {
                    M6player.Load(mediaUrl + "snds/" + snUrl);
                    M6player.Play();
                }
            }
			catch (Exception)
			{
				// The alert is not awaited, so SoundFinished runs at once and offers the next
				// step.
				Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
				SoundFinished();
			}
		}

		void OnPlaybackComplete(object sender, EventArgs e)
		{
			SoundFinished();
		}

		void SoundFinished()
		{
			sndIsPlaying = false;
			sndAct.IsVisible = false;
			// With three pages, finishing pages 0 and 1 shows the next-page button, and finishing
			// page 2 shows the bottom bar's next button.
			if (pageCount < pages.Count - 1)
			{
				nextPageBtn.IsVisible = true;
			}
			else
			{
				this.showNextEx();
			}
		}

		void showNextEx()
		{
            bb.showNextBtn();
		}

		void TipsBtn_Clicked(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Adds the players and the Android subscription each time the page is shown, and plays a
		/// page again whose sound OnDisappearing cut off.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// A new player is created on each appearance, since OnDisappearing disposes the
			// previous one.
			M6player = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
			M6player.PlaybackEnded += OnPlaybackComplete;
            if (Globals.isAndroid)
            {
                // The subscription is keyed to this page and removed in OnDisappearing, so
                // appearing again does not stack handlers.
                MessagingCenter.Subscribe<object, string>(this, "sPlayerMess", (sender, arg) =>
                {
                    if (arg == "Ended")
                    {
                        // play off
                        SoundFinished();
                    }
                });
            }
			if (sndIsPlaying)
			{
				setPage();
			}
		}

		/// <summary>
		/// The Android subscription is removed and the Android sound stopped here, so a later
		/// "Ended" message does not reach this page. The audio player is disposed and any error
		/// from that is swallowed.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
            if (Globals.isAndroid)
            {
                MessagingCenter.Unsubscribe<object, string>(this, "sPlayerMess");
                ipsMV.StopSound();
            }
			try
			{
				M6player.Stop();
				M6player.PlaybackEnded -= OnPlaybackComplete;
				M6player.Dispose();
			}
			catch (Exception) { }
		}
	}
}
