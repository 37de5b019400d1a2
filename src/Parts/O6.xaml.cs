/*
 * Runs a rebuild-the-text exercise. Each page in the spec XML has a sound and a text cut into
 * words or letters, with one empty slot per piece in order and one tile per piece in shuffled
 * order. A tap on a tile and a tap on a slot, in either order, fill selectedDrag and selectedDrop.
 * When both are set, checkMoveDrag shows the OK button and moveDrag slides the tile onto the slot
 * and records the pair in the page's drop and drag objects. OK runs checkCorrect, which colours
 * the filled slots, may send wrong tiles home, and, when all slots are right, scores a point and
 * builds the next page or, after the last, calls showNextEx. Every lookup goes through
 * pages[pageCount], so setPage must have built that page before any tap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;

namespace HejSvenska4.Parts
{
	public partial class O6 : ContentPage
	{
		TopBar tb = new TopBar();
		BottomBar bb = new BottomBar();
		TipHolder th = new TipHolder();
		PokalHolder ph = new PokalHolder();
		/// <summary>
		/// ifh and ipsMV are used only on the Android branch of playSound.
		/// </summary>
		IFileHelper ifh = DependencyService.Get<IFileHelper>();
		IPlaySoundMV ipsMV = DependencyService.Get<IPlaySoundMV>();

		String mediaUrl;
		Grid mGrid;
		XElement mainDoc;
		/// <summary>
		/// All sizes are multiplied by scale; FrameWidth is set anew for each page in setPage,
		/// while the others are set once in the constructor.
		/// </summary>
		Double scale, FrameWidth, FrameHeight, fontsize, borderWidth;
		Image okBtn, sndAct, snd;
		/// <summary>
		/// pageCount is the current page for every lookup; numOfPoints counts pages whose slots
		/// were all filled and right.
		/// </summary>
		int pageCount, numOfPoints;
		List<O6Page> pages;
		ISimpleAudioPlayer player;
		/// <summary>
		/// Set from playSound until SoundFinished; while it is set, a tap on the sound icon does
		/// nothing.
		/// </summary>
		bool sndIsPlaying;

		/// <summary>
		/// The slot and tile picked by the last taps, or null; moveDrag and sendBackDrag clear
		/// both.
		/// </summary>
		Forms9Patch.Frame selectedDrop, selectedDrag;
		/// <summary>
		/// One recognizer of each kind serves every slot or every tile of every page; the handlers
		/// take the tapped frame from the sender.
		/// </summary>
		TapGestureRecognizer dropTap, dragTap;

		public O6(XElement specs)
		{
			InitializeComponent();

			mediaUrl = Globals.mediaUrl;
			scale = Globals.getScale();

			// Slots and tiles share this grid's origin and are placed only by translation.
			mGrid = new Grid { VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Fill, Margin = new Thickness(10 * scale, 200 * scale, 10 * scale, 0) };
			MainGrid.Children.Add(mGrid);

			// The tips button in the top bar shows the hint pieces through helpClicked.
			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += (s, e) =>
			{
				helpClicked();
			};

			tb.AddTopBar(MainGrid);
			tb.tipsBtn.GestureRecognizers.Add(tapGestureRecognizer);

			XElement tip = specs.Element("tip");
			Boolean hasTip = false;
			if (tip != null)
			{
				hasTip = true;
				String tipSound = "";
				XElement tipSnd = specs.Element("tipsound");
				if (tipSnd != null)
				{
					tipSound = mediaUrl + "snds/" + tipSnd.Value;
				}
				// A tip of three characters or fewer adds no tip, yet hasTip stays true for the
				// bottom bar.
				if (tip.Value.Length > 3)
				{
					th = new TipHolder();
					th.AddTip(MainGrid, tip.Value, tipSound);
				}
			}

			bb = new BottomBar();
			bb.AddBottomBar(MainGrid, hasTip);

			ph = new PokalHolder(); ph.AddPokal(MainGrid);

			mainDoc = specs;
			pageCount = 0;
			numOfPoints = 0;

			FrameHeight = 30 * scale;
			borderWidth = 5 * scale;
			fontsize = 15 * scale;

			selectedDrop = null; selectedDrag = null;
			BackgroundColor = Globals.colOvnBack;

			if (Globals.isAndroid)
			{
				// Any argument other than "Ended" is ignored; the subscription is keyed to this
				// page and removed in OnDisappearing.
				MessagingCenter.Subscribe<object, string>(this, "sPlayerMess", (sender, arg) =>
				{
					if (arg == "Ended") SoundFinished();
				});
			}

			// initPart needs mGrid, tb and mainDoc set above: it adds okBtn to mGrid, calls
			// tb.showPoints and parses mainDoc.
			initPart();
		}

		void initPart()
		{
			sndIsPlaying = false;
			player = CrossSimpleAudioPlayer.Current;
			// CrossSimpleAudioPlayer.Current is one player for the whole app, so this handler is
			// removed again in OnDisappearing.
			player.PlaybackEnded += OnPlaybackComplete;

			stMain.Margin = new Thickness(0, 90 * scale, 0, 0);
			Grid grSnd = new Grid();
			var sndTap = new TapGestureRecognizer();
			sndTap.Tapped += (s, e) =>
			{
				// Any exception from playSound is caught here and shown as an alert, so it does
				// not escape the tap handler.
				if (!sndIsPlaying)
				{
					try
					{
						playSound(pages[pageCount].Snd);
					}
					catch (Exception)
					{
						Application.Current.MainPage.DisplayAlert("Alert", "Ljudet saknas", "OK");
					}
				}
			};

			sndAct = new Image { Source = ImageSource.FromResource("HejSvenska4.Interface.sound_act.png") };
			sndAct.HorizontalOptions = LayoutOptions.Center;
			sndAct.VerticalOptions = LayoutOptions.Start;
			sndAct.WidthRequest = 100 * scale;
			sndAct.HeightRequest = 99 * scale;

			snd = new Image { Source = ImageSource.FromResource("HejSvenska4.Interface.sound.png") };
			snd.HorizontalOptions = LayoutOptions.Center;
			snd.VerticalOptions = LayoutOptions.Start;
			snd.WidthRequest = 100 * scale;
			snd.HeightRequest = 99 * scale;

			// The order matters: a Grid draws later children on top, so snd must come after sndAct
			// to cover it.
			grSnd.Children.Add(sndAct);
			grSnd.Children.Add(snd);
			stMain.Children.Add(grSnd);
			snd.GestureRecognizers.Add(sndTap);

			var okTap = new TapGestureRecognizer();
			okTap.Tapped += (s, e) =>
			{
				// OK hides itself before checking and reappears only when checkMoveDrag next moves
				// a tile.
				okBtn.IsVisible = false;
				checkCorrect();
			};
			okBtn = new Image { Source = ImageSource.FromResource("HejSvenska4.Interface.Ok_Knapp105x84.png") };
			okBtn.HorizontalOptions = LayoutOptions.End;
			okBtn.VerticalOptions = LayoutOptions.End;
			okBtn.Margin = new Thickness(0, 0, 15 * scale, 60 * scale);
			okBtn.WidthRequest = 84 * scale;
			okBtn.HeightRequest = 67.2 * scale;
			okBtn.IsVisible = false;
			okBtn.GestureRecognizers.Add(okTap);
			mGrid.Children.Add(okBtn);

			dropTap = new TapGestureRecognizer();
			// Picking a slot greys the slot picked before. With no tile picked, the free tiles
			// light up as choices; with one picked, checkMoveDrag places it.
			dropTap.Tapped += (s, e) =>
			{
				if (selectedDrop != null)
				{
					selectedDrop.BorderColor = Globals.colGray;
				}
				selectedDrop = s as Forms9Patch.Frame;
				selectedDrop.BorderColor = Globals.colOrange;
				if (selectedDrag == null)
				{
					lightDragFrames();
				}
				checkMoveDrag();
			};

			dragTap = new TapGestureRecognizer();
			dragTap.Tapped += (s, e) =>
			{
				// The tile picked before loses its highlight, so at most one tile is orange as
				// picked.
				if (selectedDrag != null)
				{
					selectedDrag.HasShadow = false;
					selectedDrag.BorderColor = Color.White;
				}
				selectedDrag = s as Forms9Patch.Frame;
				selectedDrag.BorderColor = Globals.colOrange;

				// Tapping a tile that already sits in a slot sends it back.
				if (getDragArrObj(selectedDrag.ClassId).isOnObject)
				{
					sendBackDrag(selectedDrag);
				}
				else
				{
					if (selectedDrop == null)
					{
						lightDropZones();
					}
					checkMoveDrag();
				}
			};

			pages = new List<O6Page>();
			foreach (XElement pageEl in mainDoc.Descendants("page"))
			{
				O6Page p = new O6Page();
				p.Snd = pageEl.Element("snd").Value;
				XElement isSent = pageEl.Element("isSentence");
				// Any isSentence value other than "1", or none, makes a letter page.
				p.IsSentence = isSent != null && isSent.Value == "1";
				// A sentence is split into its words on single spaces, a word into its letters.
				string txt = pageEl.Element("txt").Value;
				if (p.IsSentence)
				{
					// Two spaces in a row give an empty piece, which still gets its own slot and
					// tile.
					p.stringList = txt.Split(new string[] { " " }, StringSplitOptions.None).ToList();
				}
				else
				{
					// Every character counts, so a space in a letter page also becomes a slot and
					// a tile.
					p.stringList = txt.Select(c => c.ToString()).ToList();
				}
				pages.Add(p);
			}
			// One point per page.
			tb.showPoints(pages.Count);
			setPage();
		}

		void setPage()
		{
			O6Page p = pages[pageCount];
			// The lists are made anew each time the page is built, so the lookups only see the
			// current page's objects.
			p.dropObjects = new List<O6DropObject>();
			p.dragObjects = new List<O6DragObject>();
			p.addedDropFrames = new List<Forms9Patch.Frame>();
			p.addedDragFrames = new List<Forms9Patch.Frame>();
			p.hintLabels = new List<Label>();

			// Word tiles are as wide as O5's, letter tiles narrower.
			FrameWidth = (p.IsSentence ? 105 : 45) * scale;

			// Slot and tile i both get ClassId i; they are matched by text, so equal pieces are
			// interchangeable.
			for (int i = 0; i < p.stringList.Count; i++)
			{
				var dropFrame = newFrame(Color.White, Globals.colGray);
				dropFrame.ClassId = i.ToString();
				dropFrame.GestureRecognizers.Add(dropTap);

				// The hint holds the right piece and stays hidden until helpClicked shows it.
				Label hint = new Label
				{
					Text = p.stringList[i],
					FontSize = fontsize,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Center,
					TextColor = Color.Gray
				};
				hint.IsVisible = false;
				dropFrame.Content = hint;
				p.hintLabels.Add(hint);

				O6DropObject od = new O6DropObject();
				od.dragOnObject = null;
				od.corrStr = p.stringList[i];
				od.dropFrame = dropFrame;
				od.dropId = i.ToString();
				p.dropObjects.Add(od);
				p.addedDropFrames.Add(dropFrame);
				// Slots join mGrid before the tiles, so a tile placed on a slot is drawn above it
				// and covers that slot's hint.
				mGrid.Children.Add(dropFrame);
			}

			for (int i = 0; i < p.stringList.Count; i++)
			{
				var dragFrame = newFrame(Globals.colDrag, Color.White);
				dragFrame.Content = new Forms9Patch.Label
				{
					Text = p.stringList[i],
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					FontSize = fontsize
				};
				dragFrame.ClassId = i.ToString();
				dragFrame.GestureRecognizers.Add(dragTap);

				O6DragObject dg = new O6DragObject();
				dg.dragId = i.ToString();
				dg.corrStr = p.stringList[i];
				dg.isOnObject = false;
				dg.dragframe = dragFrame;
				p.dragObjects.Add(dg);
				p.addedDragFrames.Add(dragFrame);
				mGrid.Children.Add(dragFrame);
			}

			// Only the screen order of the tiles is shuffled; the slots stay in order.
			List<Forms9Patch.Frame> fArr = new List<Forms9Patch.Frame>(p.addedDragFrames);
			Globals.ShuffleGenericList<Forms9Patch.Frame>(fArr);
			// Slots are placed from Y 0, and the tiles start 30 * scale below the first free row.
			// For five words at scale 1, the slot rows are at 0 and 50, placeFrames returns 100,
			// and the tile rows are at 130 and 180.
			placeFrames(fArr, placeFrames(p.addedDropFrames, 0) + 30 * scale);
			for (int i = 0; i < p.dragObjects.Count; i++)
			{
				// The home position is read after placing, because sendBackDrag slides a tile back
				// to it.
				p.dragObjects[i].origX = p.dragObjects[i].dragframe.TranslationX;
				p.dragObjects[i].origY = p.dragObjects[i].dragframe.TranslationY;
			}
		}

		Forms9Patch.Frame newFrame(Color back, Color border)
		{
			// Every slot and tile is made here. At scale 1 it is 37 high (30 plus two 5-unit
			// borders less 3) and anchored top-left, so its translation is its offset from mGrid's
			// corner.
			return new Forms9Patch.Frame
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Start,
				HeightRequest = FrameHeight + borderWidth * 2 - 3 * scale,
				WidthRequest = FrameWidth,
				BackgroundColor = back,
				BorderColor = border,
				BorderRadius = (float)borderWidth,
				OutlineWidth = (float)(5 * scale),
				HasShadow = false,
				Padding = 0
			};
		}

		/// <summary>
		/// Lays the frames out in rows from startY, each step one frame width plus 20 * scale, rows
		/// 50 * scale apart, within the 380 * scale that every screen has; returns the Y of the next row.
		/// </summary>
		Double placeFrames(List<Forms9Patch.Frame> frames, Double startY)
		{
			Double x = 0, y = startY;
			for (int i = 0; i < frames.Count; i++)
			{
				// x > 0 keeps a frame wider than the row on its own row instead of wrapping
				// endlessly. Word tiles at scale 1 step 0, 125, 250, and 375 + 105 > 380 wraps, so
				// three fit a row; letter tiles fit six, from 0 to 325.
				if (x > 0 && x + FrameWidth > 380 * scale)
				{
					x = 0;
					y = y + 50 * scale;
				}
				frames[i].TranslationX = x;
				frames[i].TranslationY = y;
				x = x + FrameWidth + 20 * scale;
			}
			return y + 50 * scale;
		}

		void checkMoveDrag()
		{
			// Nothing moves until both a tile and a slot are picked, whichever came first.
			if ((selectedDrag != null) && (selectedDrop != null))
			{
				if (okBtn.IsVisible == false)
				{
					okBtn.IsVisible = true;
				}
				moveDrag();
			}
		}

		void moveDrag()
		{
			Forms9Patch.Frame drag = selectedDrag;
			// Both lookups use ClassId, which setPage set to the piece's index.
			O6DragObject dg = getDragArrObj(drag.ClassId);
			O6DropObject dp = getDropArrObj(selectedDrop.ClassId);
			// A tile already in the slot goes back to make room.
			if (dp.dragOnObject != null)
			{
				sendBackDrag(dp.dragOnObject);
			}

			// TranslateTo is not awaited: the records below change at once while the 100 ms slide
			// runs.
			drag.TranslateTo(dp.dropFrame.TranslationX, dp.dropFrame.TranslationY, 100);
			dp.dragOnObject = drag;
			dg.isOnObject = true;
			dg.onObject = dp;
			dp.correct = dp.corrStr == dg.corrStr;

			// A placed tile gets a transparent outline, and unLightDragFrames keeps it so because
			// it skips tiles on a slot; unLightDropZones greys every slot, including any green or
			// red from the last check.
			drag.BorderColor = Color.FromRgba(0, 0, 0, 0);
			drag.HasShadow = false;
			selectedDrag = null;
			selectedDrop = null;
			unLightDropZones(); unLightDragFrames();
		}

		void sendBackDrag(Forms9Patch.Frame drObj)
		{
			// Undoes moveDrag. It reads dg.onObject, so the tile must be on a slot, and it clears
			// both picks.
			O6DragObject dg = getDragArrObj(drObj.ClassId);
			drObj.TranslateTo(dg.origX, dg.origY, 100);
			dg.isOnObject = false;
			dg.onObject.dragOnObject = null;
			drObj.BorderColor = Color.White;
			drObj.HasShadow = false;
			selectedDrag = null;
			selectedDrop = null;
			unLightDropZones();
		}

		async void checkCorrect()
		{
			// Empty slots count as neither right nor wrong.
			List<O6DropObject> drops = pages[pageCount].dropObjects;
			List<Forms9Patch.Frame> wrongs = new List<Forms9Patch.Frame>();
			int correct = 0;
			// Example with four slots: three right and one empty give no wrongs and 3 of 4, so
			// nothing happens. One wrong tile turns its slot red and goes to wrongs.
			for (int i = 0; i < drops.Count; i++)
			{
				if (drops[i].dragOnObject != null)
				{
					if (drops[i].correct)
					{
						drops[i].dropFrame.BorderColor = Globals.colGreen;
						correct++;
					}
					else
					{
						drops[i].dropFrame.BorderColor = Globals.colRed;
						wrongs.Add(drops[i].dragOnObject);
					}
				}
			}
			if (wrongs.Count > 0)
			{
				// Wrong tiles go home after 2 seconds only when tb.updateErrors returns true;
				// otherwise they stay in their red slots.
				if (tb.updateErrors())
				{
					await Task.Delay(2000);
					for (int i = 0; i < wrongs.Count; i++)
					{
						sendBackDrag(wrongs[i]);
					}
				}
			}
			else if (correct == drops.Count)
			{
				numOfPoints++;
				tb.updatePoints(numOfPoints, pages.Count);
				await Task.Delay(2000);
				goNext();
			}
		}

		void goNext()
		{
			if (pageCount < pages.Count - 1)
			{
				// The current page's frames leave mGrid before the next page is built. okBtn was
				// added once in initPart and stays; on the last page nothing is removed.
				for (int i = 0; i < pages[pageCount].addedDropFrames.Count; i++)
				{
					mGrid.Children.Remove(pages[pageCount].addedDropFrames[i]);
				}
				for (int i = 0; i < pages[pageCount].addedDragFrames.Count; i++)
				{
					mGrid.Children.Remove(pages[pageCount].addedDragFrames[i]);
				}
				pageCount++;
				setPage();
			}
			else
			{
				showNextEx();
			}
		}

		void lightDropZones()
		{
			List<O6DropObject> drops = pages[pageCount].dropObjects;
			for (int i = 0; i < drops.Count; i++)
			{
				if (drops[i].dragOnObject == null)
				{
					drops[i].dropFrame.BorderColor = Globals.colOrange;
				}
			}
		}

		void unLightDropZones()
		{
			List<O6DropObject> drops = pages[pageCount].dropObjects;
			for (int i = 0; i < drops.Count; i++)
			{
				drops[i].dropFrame.BorderColor = Globals.colGray;
			}
		}

		void lightDragFrames()
		{
			List<O6DragObject> drags = pages[pageCount].dragObjects;
			for (int i = 0; i < drags.Count; i++)
			{
				// Only tiles not on a slot light up, and unLightDragFrames resets only those.
				if (drags[i].isOnObject == false)
				{
					drags[i].dragframe.BorderColor = Globals.colOrange;
				}
			}
		}

		void unLightDragFrames()
		{
			List<O6DragObject> drags = pages[pageCount].dragObjects;
			for (int i = 0; i < drags.Count; i++)
			{
				if (drags[i].isOnObject == false)
				{
					drags[i].dragframe.BorderColor = Color.White;
				}
			}
		}

		O6DragObject getDragArrObj(String dragId)
		{
			// This is a linear search of the current page and gives null for an unknown id; the
			// ids are unique per page.
			O6DragObject dg = null;
			List<O6DragObject> drags = pages[pageCount].dragObjects;
			for (int i = 0; i < drags.Count; i++)
			{
				if (drags[i].dragId == dragId)
				{
					dg = drags[i];
				}
			}
			return dg;
		}

		O6DropObject getDropArrObj(String dropId)
		{
			O6DropObject dp = null;
			List<O6DropObject> drops = pages[pageCount].dropObjects;
			for (int i = 0; i < drops.Count; i++)
			{
				if (drops[i].dropId == dropId)
				{
					dp = drops[i];
				}
			}
			return dp;
		}

		/// <summary>
		/// The sound icon is hidden while playing, uncovering sndAct beneath it; SoundFinished shows
		/// it again. On Android the end arrives as the "sPlayerMess" message.
		/// </summary>
		void playSound(string sndName)
		{
			if (Globals.isAndroid)
			{
				// Android plays the local copy under Hej4_Media; other platforms load it from
				// mediaUrl plus "snds/".
				ipsMV.initPlayers(ifh.GetLocalFilePath("Hej4_Media/" + sndName));
			}
			else
			{
				player.Load(mediaUrl + "snds/" + sndName);
				player.Play();
			}
			snd.IsVisible = false;
			sndIsPlaying = true;
		}

		void OnPlaybackComplete(object sender, EventArgs e)
		{
			SoundFinished();
		}

		void SoundFinished()
		{
			snd.IsVisible = true;
			sndIsPlaying = false;
		}

		void showNextEx()
		{
			ph.ShowPokal();
			bb.showNextBtn();
		}

		/// <summary>
		/// The right pieces show for 3 seconds inside the slots, then hide again.
		/// </summary>
		async void helpClicked()
		{
			// Taps within the 3 seconds start overlapping delays; the first to end hides the
			// hints.
			List<Label> hints = pages[pageCount].hintLabels;
			for (int i = 0; i < hints.Count; i++)
			{
				hints[i].IsVisible = true;
			}
			await Task.Delay(3000);
			for (int i = 0; i < hints.Count; i++)
			{
				hints[i].IsVisible = false;
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Both ways a sound's end is reported are detached, so a page that has gone stops
			// reacting.
			if (Globals.isAndroid) MessagingCenter.Unsubscribe<object, string>(this, "sPlayerMess");
			try
			{
				player.PlaybackEnded -= OnPlaybackComplete;
			}
			catch (Exception) { }
		}
	}
}
