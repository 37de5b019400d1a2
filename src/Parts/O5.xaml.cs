/*
 * Runs a fill-in-the-gap exercise page. Sentences read from the XML spec become text rows with one
 * gap each where a *** marker stands, and the word after each marker becomes a tile placed in
 * shuffled order below the sentences. The player taps a tile and a gap in either order; once both
 * are chosen, moveDrag animates the tile into the gap and links the two, and tapping a placed tile
 * sends it back. Pressing OK colours each filled gap green or red and returns wrong tiles after a
 * pause; once every gap holds the right word it shows the trophy and the next button. Tiles and
 * gaps are found by string ids, which the code keeps equal to their index in dragsArr and dropArr.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Linq;

namespace HejSvenska4.Parts
{
	public partial class O5 : ContentPage

	{
		/// <summary>
		/// bb and ph are replaced by fresh instances in the constructor; th is replaced only when a
		/// tip long enough to show is present.
		/// </summary>
		TopBar tb = new TopBar();
		BottomBar bb = new BottomBar();
		TipHolder th = new TipHolder();
		PokalHolder ph = new PokalHolder();

		String mediaUrl;
		Grid mainGrid2;
		XElement mainDoc;
		/// <summary>
		/// Sizes in device units, derived from Globals.getScale in the constructor; at scale 1 a
		/// tile or gap is 105 wide and 30 + 2·5 − 3 = 37 high.
		/// </summary>
		Double scale, FrameWidth, FrameHeight, fontsize, borderWidth;
		Image okBtn, sndAct, snd;

		/// <summary>
		/// The tile and gap currently chosen by tap. Both are reset to null after a move or a
		/// send-back, so a new pair must be picked each time.
		/// </summary>
		Forms9Patch.Frame selectedDrop, selectedDrag;
		/// <summary>
		/// The frame at position i has ClassId i; lightDropZones and lightDragFrames rely on this
		/// when they look up state by i.ToString().
		/// </summary>
		List<Forms9Patch.Frame> dragsArr, dropArr;
		/// <summary>
		/// Tile ids are the gap number of the sentence that supplied the word, so tile n came from
		/// gap n.
		/// </summary>
		List<O5Drag> dragObjs;
		List<O5Drop> dropObjs;

		Frame mainFrame;
		StackLayout stIntMain;
		List<O5Sentence> sents;
		/// <summary>
		/// Hidden answer labels, one inside each gap, shown briefly by helpClicked.
		/// </summary>
		List<Label> hints;

		/// <summary>
		/// One recognizer of each kind is shared by all gaps or by all tiles; the sender tells
		/// which frame was tapped.
		/// </summary>
		TapGestureRecognizer dropTap, dragTap;

		public O5(XElement specs)
		{
			InitializeComponent();

			mediaUrl = Globals.mediaUrl;

			var grid2 = new Grid
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill
			};
			mainGrid2 = grid2;
			// Tiles, gaps and the OK button all go into this inner grid; the bars, tip and trophy
			// are added to MainGrid after it.
			MainGrid.Children.Add(mainGrid2);

			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += (s, e) =>
			{
				helpClicked();
			};

			tb.AddTopBar(MainGrid);
			// The tips button reveals the answer hints for a few seconds.
			tb.tipsBtn.GestureRecognizers.Add(tapGestureRecognizer);

			XElement tip = specs.Element("tip");
			// hasTip follows only the presence of the element, so a tip of three characters or
			// fewer still tells the bottom bar a tip exists, although none is shown.
			Boolean hasTip = false;
			if (tip != null)
			{
				hasTip = true;
				String tipSound = "";
				XElement tipSnd = specs.Element("tipsound");
				if (tipSnd != null)
				{
					// The sound path is the media base plus snds/ plus the element text; with no
					// tipsound element, the empty string is passed on.
					tipSound = mediaUrl + "snds/" + tipSnd.Value;
				}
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
			scale = Globals.getScale();

			FrameWidth = 105 * scale;
			FrameHeight = 30 * scale;
			borderWidth = 5 * scale;
			fontsize = 15 * scale;

			selectedDrop = null; selectedDrag = null;
			MainGrid.BackgroundColor = Globals.colOvnBack;

			// initPart needs scale, the sizes and mainDoc, so it runs last.
			initPart();

		}

		void initPart()
		{
			
			hints = new List<Label>();
			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += (s, e) =>
			{
				// The button hides itself on press; checkMoveDrag shows it again after the next
				// placement, so a check can be repeated only after something moves.
				okBtn.IsVisible = false;
				checkCorrect();
			};
			var image2 = new Image
			{
				Source = ImageSource.FromResource("HejSvenska4.Interface.Ok_Knapp105x84.png")
			};
			image2.HorizontalOptions = LayoutOptions.End;
			image2.VerticalOptions = LayoutOptions.End;
			image2.Margin = new Thickness(0, 0, 15 * scale, 60 * scale);
			image2.WidthRequest = 84 * scale;
			image2.HeightRequest = 67.2 * scale;

			okBtn = image2;
			okBtn.GestureRecognizers.Add(tapGestureRecognizer);
			mainGrid2.Children.Add(okBtn);


			dropTap = new TapGestureRecognizer();
			// Tapping a gap greys the gap chosen before, marks this one orange, and highlights the
			// free tiles if no tile is chosen yet.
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
				// Completes the move if a tile was already chosen; otherwise the gap just stays
				// selected.
				checkMoveDrag();
			};

			dragTap = new TapGestureRecognizer();
			// A tile tap either picks a free tile or, if the tile already sits in a gap, returns
			// it at once without selecting it.
			dragTap.Tapped += (s, e) =>
			{
				if (selectedDrag != null)
				{
					selectedDrag.HasShadow = false;
					selectedDrag.BorderColor = Color.White;
				}
				selectedDrag = s as Forms9Patch.Frame;
				selectedDrag.BorderColor = Globals.colOrange;

				if (getDragArrObj(selectedDrag.ClassId).isOnObject)
				{
					// sendBackDrag resets the orange border just set and clears both selections.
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

			sents = new List<O5Sentence>();
			// Each sentence element under any page element becomes one O5Sentence in document
			// order, which fixes the gap numbering later.
			foreach (XElement sentS in mainDoc.Descendants("page").Elements("sentence"))
			{
				O5Sentence ov = new O5Sentence();

				ov.orgTxt = sentS.Value;
				sents.Add(ov);
			}

			var instructionFrame = new Frame
			{
				BackgroundColor = Color.White,
				BorderColor = Globals.colGray
			};

			instructionFrame.Padding = new Thickness(10 * scale, 15 * scale, 15 * scale, 10 * scale);
			instructionFrame.Margin = new Thickness(10 * scale, 100 * scale, 10 * scale, 10 * scale);
			instructionFrame.VerticalOptions = LayoutOptions.StartAndExpand;
			instructionFrame.HasShadow = true;
			mainFrame = instructionFrame;


			mainGrid2.Children.Add(mainFrame);
			addSents();

		}

		void addSents()
		{
			dropArr = new List<Forms9Patch.Frame>();
			dragsArr = new List<Forms9Patch.Frame>();
			dragObjs = new List<O5Drag>();
			dropObjs = new List<O5Drop>();
			var stack1 = new StackLayout
			{
				VerticalOptions = LayoutOptions.Start
			};
			stIntMain = stack1;

			// Only sentences with a *** marker take a gap number, so gaps are numbered 0, 1, 2… in
			// sentence order; plain sentences get −1.
			int stoppNum = 0;
			for (int i = 0; i < sents.Count; i++)
			{
				if (sents[i].orgTxt.Contains("***"))
				{
					addSentRow(stIntMain, sents[i].orgTxt, sents[i], stoppNum);
					stoppNum++;
				}
				else
				{
					addSentRow(stIntMain, sents[i].orgTxt, sents[i], -1);
				}
			}
			mainFrame.Content = stIntMain;

			// Tile creation comes after the gaps, because addSentRow has already made each tile's
			// model.
			addDrags();
		}

		void addSentRow(StackLayout sl, String str, O5Sentence sen, int num)
		{
			List<String> arrText = new List<String>(); List<String> arrText2 = new List<String>();
			Boolean hasLine2 = false;

			// A sentence may span two display lines split by *nl*, and text after a second *nl* is
			// never read. The gap comes from the first line holding ***, using only the text up to
			// any further *** on that line.
			String[] lines = str.Split(new string[] { "*nl*" }, StringSplitOptions.None);
			String line1Str = lines[0]; String line2Str = ""; String[] line1Parts = line1Str.Split(new string[] { "***" }, StringSplitOptions.None); String[] line2Parts = null;

			if (lines.Length > 1)
			{
				line2Str = lines[1]; hasLine2 = true; line2Parts = line2Str.Split(new string[] { "***" }, StringSplitOptions.None);
			}
			sen.questTxt = "";
			if (line1Parts.Length > 1)
			{
				arrText.Add(line1Parts[0]);
				// The answer is the word right after the marker, up to the first space or the end,
				// and underscores let one answer hold several words. Example: 'Jag ***bor_i Lund'
				// gives the prefix 'Jag ', the answer 'bor i' and the tail ' Lund'.
				int indx = line1Parts[1].IndexOf(" ");
				if (indx == -1)
				{
					indx = line1Parts[1].Length;
				}
				var answer = line1Parts[1].Substring(0, indx);
				answer = answer.Replace("_", " ");
				sen.questTxt = answer;
				// Each gapped sentence adds one tile model, whose id equals the gap number.
				O5Drag dg = new O5Drag();
				dg.txt = answer;
				dg.dragId = num.ToString();
				dragObjs.Add(dg);
				arrText.Add(line1Parts[1].Substring(indx));
				// The second line is kept whole, since the gap is on the first.
				if (lines.Length > 1)
				{
					arrText2.Add(line2Str);
				}
			}
			else if (line2Parts != null && line2Parts.Length > 1)
			{
				// The first line has no gap and is shown as it is; the second line is parsed the
				// same way as above.
				arrText.Add(line1Str);
				arrText2.Add(line2Parts[0]);
				int indx = line2Parts[1].IndexOf(" ");
				if (indx == -1)
				{
					indx = line2Parts[1].Length;
				}
				var answer = line2Parts[1].Substring(0, indx);
				answer = answer.Replace("_", " ");
				sen.questTxt = answer;
				O5Drag dg = new O5Drag();
				dg.txt = answer;
				dg.dragId = num.ToString();
				dragObjs.Add(dg);
				arrText2.Add(line2Parts[1].Substring(indx));

			}
			var sentStack = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start
			};
			var stackLine1 = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start,
				Orientation = StackOrientation.Horizontal
			};

			// A gapped sentence gets a gap frame sized like a tile, carrying its number in ClassId
			// and a hidden label with the answer for the help feature.
			if (num != -1)
			{
				var dropFrame = new Forms9Patch.Frame
				{
					VerticalOptions = LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.Start,
					HeightRequest = FrameHeight + borderWidth * 2 - 3 * scale,
					WidthRequest = FrameWidth,
					BackgroundColor = Color.White,
					BorderColor = Globals.colGray,
					BorderRadius = (float)borderWidth,
					OutlineWidth = (float)(5 * scale),
					HasShadow = false,
					Padding = 0
				};
				dropFrame.Margin = new Thickness(0, 0, 0, 0);
				dropArr.Add(dropFrame);

				dropFrame.ClassId = num.ToString();
				dropFrame.GestureRecognizers.Add(dropTap);

				Label hint = new Label
				{
					Text = sen.questTxt,
					FontSize = fontsize,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Center,
					TextColor = Color.Gray
				};
				hint.IsVisible = false;
				dropFrame.Content = hint;
				hints.Add(hint);

				O5Drop od = new O5Drop();
				od.dragOnObject = null;
				// The correct word for this gap is the answer parsed from its own sentence.
				od.corrStr = sen.questTxt;
				od.dropFrame = dropFrame;
				od.dropId = num.ToString();
				dropObjs.Add(od);

				hint.IsVisible = false;

				// The gap sits inline on the first row between the text before and after the
				// marker; the second line, if any, follows as plain text.
				if (arrText.Count > 1)
				{

					Label lbTxt1 = new Label
					{
						Text = arrText[0],
						FontSize = fontsize,
						VerticalTextAlignment = TextAlignment.Center
					};
					stackLine1.Children.Add(lbTxt1);
					stackLine1.Children.Add(dropFrame);
					// ClassId records which row holds the gap; moveDrag reads it to offset tiles
					// dropped into a second-row gap.
					stackLine1.ClassId = "1";
					try
					{
						Label lbTxt2 = new Label
						{
							Text = arrText[1],
							FontSize = fontsize,
							VerticalTextAlignment = TextAlignment.Center
						};
						stackLine1.Children.Add(lbTxt2);
					}
					catch (Exception e) { }

					sentStack.Children.Add(stackLine1);

					if (hasLine2 == true)
					{
						var stackLine3 = new StackLayout();

						Label lbTxt3 = new Label
						{
							Text = arrText2[0],
							FontSize = fontsize
						};
						stackLine3.Children.Add(lbTxt3);
						sentStack.Children.Add(stackLine3);
					}

					// dropStack and dropLine let moveDrag turn the gap's position, which is
					// relative to its row, into inner-grid coordinates.
					od.dropStack = sentStack;
					od.dropLine = stackLine1;
				}
				else if (arrText2.Count > 1)
				{

					Label lbTxt1 = new Label
					{
						Text = arrText[0],
						FontSize = fontsize,
						VerticalTextAlignment = TextAlignment.Center
					};
					stackLine1.Children.Add(lbTxt1);
					sentStack.Children.Add(stackLine1);
					StackLayout stackLine2B = new StackLayout
					{
						HorizontalOptions = LayoutOptions.Start,
						VerticalOptions = LayoutOptions.Start,
						Orientation = StackOrientation.Horizontal
					};
					stackLine2B.ClassId = "2";
					Label lbTxt2 = new Label
					{
						Text = arrText2[0],
						FontSize = fontsize,
						VerticalTextAlignment = TextAlignment.Center
					};
					stackLine2B.Children.Add(lbTxt2);
					stackLine2B.Children.Add(dropFrame);

					try
					{
						Label lbTxt3 = new Label
						{
							Text = arrText2[1],
							FontSize = fontsize,
							VerticalTextAlignment = TextAlignment.Center
						};
						stackLine2B.Children.Add(lbTxt3);
					}
					catch (Exception e) { }
					sentStack.Children.Add(stackLine2B);

					od.dropStack = sentStack;
					od.dropLine = stackLine2B;
				}
			}
			else
			{


				// A sentence without a gap shows only the text before any *nl*.
				Label lbTxt1 = new Label
				{
					Text = line1Str,
					FontSize = fontsize,
					VerticalTextAlignment = TextAlignment.Center
				};
				stackLine1.Children.Add(lbTxt1);

				sentStack.Children.Add(stackLine1);
			}

			sl.Children.Add(sentStack);
		}

		async void addDrags()
		{
			// The pause lets layout place mainFrame before its Y and Height are read below to put
			// the tiles under it.
			await Task.Delay(200);

			List<Forms9Patch.Frame> fArr = new List<Forms9Patch.Frame>();

			for (int i = 0; i < dragObjs.Count; i++)
			{
				var dragFrame = new Forms9Patch.Frame
				{
					VerticalOptions = LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.Start,
					HeightRequest = FrameHeight + borderWidth * 2 - 3 * scale,
					WidthRequest = FrameWidth,
					BackgroundColor = Globals.colDrag,
					BorderColor = Color.White,
					BorderRadius = (float)borderWidth,
					OutlineWidth = (float)(5 * scale),
					HasShadow = false,
					Padding = 0
				};
				dragFrame.Margin = new Thickness(0, 0, 0, 0);
				var dragLabel = new Forms9Patch.Label
				{
					Text = dragObjs[i].txt,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					FontSize = fontsize
				};
				dragFrame.Content = dragLabel;

				// ClassId i equals dragObjs[i].dragId, because addSentRow added tile models in
				// gap-number order starting at 0; getDragArrObj depends on this.
				dragFrame.ClassId = i.ToString();
				fArr.Add(dragFrame);
				mainGrid2.Children.Add(dragFrame);
				dragsArr.Add(dragFrame);

				dragFrame.GestureRecognizers.Add(dragTap);

			}

			// fArr is a separate list, so shuffling it changes only the placement order and leaves
			// dragsArr in id order.
			Globals.ShuffleGenericList<Forms9Patch.Frame>(fArr);
			Double startY = mainFrame.Y + mainFrame.Height + 15 * scale;
			Double startX = 10 * scale;

			for (int i = 0; i < fArr.Count; i++)
			{
				// A duration of 0 moves the tile at once; the spot is saved as origX and origY so
				// that sendBackDrag can return it there.
				fArr[i].TranslateTo(startX, startY, 0);
				Random rand1 = new Random();
				O5Drag dg = getDragArrObj(fArr[i].ClassId);
				dg.isOnObject = false;
				dg.origX = startX;
				dg.origY = startY;
				dg.dragframe = fArr[i];

				// Each next tile goes one tile width plus 20·scale to the right, jittered by a
				// random whole number from −5·scale up to just below 5·scale. After the third and
				// sixth tiles a new row starts 50·scale lower at x = 15·scale, so rows hold 3, 3,
				// then the rest. At scale 1 the first tile is at x = 10 and the second lands
				// between 130 and 139.
				startX = startX + FrameWidth + (rand1.Next((int)(-5 * scale), (int)(5 * scale)) + 20 * scale);
				if ((i == 2) || (i == 5))
				{
					startY = startY + 50 * scale;
					startX = 15 * scale;
				}
			}
		}

		void checkMoveDrag()
		{
			// Acts only when both a tile and a gap are chosen, whichever was tapped last.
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
			Double ofsetFix = 0;
			O5Drag dg = getDragArrObj(selectedDrag.ClassId);
			O5Drop dp = getDropArrObj(selectedDrop.ClassId);
			// The Y sum below has no term for the row's own offset inside its sentence. For a gap
			// on the second row, an offset of the tile height divided by 1.9 plus the border is
			// added instead, e.g. 37/1.9 + 5 ≈ 24.5 at scale 1.
			if (dp.dropLine.ClassId == "2")
			{
				ofsetFix = dg.dragframe.Height / 1.9 + borderWidth;
			}

			// X adds the positions of the gap, its sentence, the sentence list and mainFrame,
			// giving the gap's place in the inner grid that holds the tiles; Y uses the gap's
			// TranslationY where the others use Y.
			selectedDrag.TranslateTo(selectedDrop.X + dp.dropStack.X + stIntMain.X + mainFrame.X, selectedDrop.TranslationY + dp.dropStack.Y + stIntMain.Y + mainFrame.Y + ofsetFix, 100);
			// The gap records its tile, and the tile records its gap. sendBackDrag clears both
			// links. A tile the gap already held is sent back once the new one is in.
			Forms9Patch.Frame replaced = dp.dragOnObject;
			dp.dragOnObject = selectedDrag;
			dg.isOnObject = true;
			dg.onObject = dp;

			// dp.correct is set here, but checkCorrect judges by comparing the tile text with
			// corrStr instead.
			if (dp.corrStr == dg.corrStr)
			{
				dp.correct = true;
			}
			else
			{
				dp.correct = false;
			}

			// A placed tile gets a transparent border; unLightDragFrames skips tiles in gaps, so
			// the tile keeps that border.
			selectedDrag.BorderColor = Color.FromRgba(0, 0, 0, 0);
			selectedDrag.HasShadow = false;
			selectedDrag = null;
			selectedDrop = null;
			unLightDropZones(); unLightDragFrames();
			if (replaced != null)
			{
				sendBackDrag(replaced);
			}
		}

		/// <summary>
		/// This is only reached for tiles that are or were in a gap, so onObject is set here. The
		/// gap is cleared only while it still holds this tile, not one placed there since.
		/// </summary>
		void sendBackDrag(Forms9Patch.Frame drObj)
		{
			Double xx = getDragArrObj(drObj.ClassId).origX;
			Double yy = getDragArrObj(drObj.ClassId).origY;
			drObj.TranslateTo(xx, yy, 100);
			getDragArrObj(drObj.ClassId).isOnObject = false;
			if (getDragArrObj(drObj.ClassId).onObject.dragOnObject == drObj)
			{
				getDragArrObj(drObj.ClassId).onObject.dragOnObject = null;
			}
			drObj.BorderColor = Color.White;
			drObj.HasShadow = false;
			selectedDrag = null;
			selectedDrop = null;
			unLightDropZones();
		}

		/// <summary>
		/// A gap counts only if it holds a tile; empty gaps are neither right nor wrong, so with
		/// empty gaps and no errors nothing further happens.
		/// </summary>
		async void checkCorrect()
		{
			List<Forms9Patch.Frame> wrongs = new List<Forms9Patch.Frame>();
			int correct = 0;
			for (int i = 0; i < dropObjs.Count; i++)
			{
				if (dropObjs[i].dragOnObject != null)
				{
					
					// Matching is by text, so two gaps with the same answer accept either of their
					// tiles.
					if (getDragArrObj(dropObjs[i].dragOnObject.ClassId).txt == getDropArrObj(dropObjs[i].dropFrame.ClassId).corrStr)
					{
						dropObjs[i].dropFrame.BorderColor = Globals.colGreen;
						correct++;
					}
					else
					{
						dropObjs[i].dropFrame.BorderColor = Globals.colRed;
						wrongs.Add(dropObjs[i].dragOnObject);
					}
				}
			}
			if (wrongs.Count > 0)
			{
				Globals.mp.playWrongSound();
				// After two seconds the wrong tiles return, and the unLightDropZones call inside
				// sendBackDrag greys every gap, the green ones included.
				await Task.Delay(2000);
				for (int i = 0; i < wrongs.Count; i++)
				{
					sendBackDrag(wrongs[i]);
				}
			}
			else
			{
				// The exercise is solved only when every gap is filled and every one matches.
				if (correct == dropObjs.Count)
				{
					Globals.mp.playRightSound();
					showNextEx();
				}
			}
		}

		void lightDropZones()
		{
			for (int i = 0; i < dropArr.Count; i++)
			{
				// Only empty gaps are lit; the lookup by i.ToString() relies on dropArr[i] having
				// id i.
				if (getDropArrObj(i.ToString()).dragOnObject == null)
				{
					(dropArr[i]).BorderColor = Globals.colOrange;
				}
			}
		}

		void unLightDropZones()
		{
			for (int i = 0; i < dropArr.Count; i++)
			{
				(dropArr[i]).BorderColor = Globals.colGray;
			}
		}
		void lightDragFrames()
		{
			for (int i = 0; i < dragsArr.Count; i++)
			{
				// Only tiles not yet in a gap are lit.
				if (getDragArrObj(i.ToString()).isOnObject == false)
				{
					(dragsArr[i]).BorderColor = Globals.colOrange;
				}
			}
		}

		void unLightDragFrames()
		{
			for (int i = 0; i < dragsArr.Count; i++)
			{
				// Tiles in gaps keep their transparent border.
				if (getDragArrObj(i.ToString()).isOnObject == false)
				{
					(dragsArr[i]).BorderColor = Color.White;
				}
			}
		}
		/// <summary>
		/// Linear search in which the last match wins; an unknown id yields null.
		/// </summary>
		O5Drag getDragArrObj(String dragId)
		{
			O5Drag dg = null;
			for (int i = 0; i < dragObjs.Count; i++)
			{
				if (dragObjs[i].dragId == dragId)
				{
					dg = dragObjs[i];
				}
			}
			return dg;
		}
		O5Drop getDropArrObj(String dropId)
		{
			O5Drop dp = null;
			for (int i = 0; i < dropObjs.Count; i++)
			{
				if (dropObjs[i].dropId == dropId)
				{
					dp = dropObjs[i];
				}
			}
			return dp;
		}
		/// <summary>
		/// Shows the trophy and the bottom bar's next button.
		/// </summary>
		private void showNextEx()
		{
			ph.ShowPokal();
			bb.showNextBtn();
		}
		/// <summary>
		/// Hooks the view's PropertyChanged event so the grid is laid out again whenever the view's
		/// height changes.
		/// </summary>
		public static void UpdateConstraintsBasedOnHeight(Grid layout, View view)
		{
			view.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == nameof(view.Height))
				{
					layout.ForceLayout();
				}
			};
		}


		/// <summary>
		/// Shows every answer hint for three seconds. Each tap starts its own timer, so if the tips
		/// button is tapped again within that time, the hints hide when the first timer ends.
		/// </summary>
		async void helpClicked()
		{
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
		}
	}
}
