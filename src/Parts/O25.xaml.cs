/*
 * Runs a matching exercise: texts from objectA and objectB elements are shuffled into two columns,
 * and the learner selects an A frame, then taps a B frame as its partner. A pair counts when both
 * frames carry the same id in ClassId; it then turns green and takes no more taps, and the top
 * bar's points rise until every A is matched, when ph.ShowPokal and the next button follow. A
 * wrong pair turns red and is reported through tb.updateErrors. selectedA is the state shared by
 * both tap handlers, helpClicked and checkCorrect.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;
using Frame = Forms9Patch.Frame;

namespace HejSvenska4.Parts
{
	public partial class O25 : ContentPage
	{
		TopBar tb = new TopBar();
		BottomBar bb = new BottomBar();
		TipHolder th = new TipHolder();
		PokalHolder ph = new PokalHolder();
		XElement mainDoc;

		string mediaUrl;

		/// <summary>
		/// Equal to the number of A texts; when numOfPoints reaches it, the exercise is finished.
		/// </summary>
		int maxPoints;
		int numOfPoints;
		double scaleFactor;

		List<O25ObjectA> objsA;
		List<O25ObjectB> objsB;
		List<Frame> framesA, framesB;
		/// <summary>
		/// The A frame waiting for a partner, or null; checkCorrect clears it before judging.
		/// </summary>
		Frame selectedA;
		TapGestureRecognizer aTap, bTap;

		public O25(XElement specs)
		{
			InitializeComponent();

			mediaUrl = Globals.mediaUrl;

			// The top bar's tips button runs helpClicked, which does nothing unless an A is
			// selected.
			TapGestureRecognizer help = new TapGestureRecognizer();
			help.Tapped += (s, e) =>
			{
				helpClicked();
			};
			tb.AddTopBar(MainGrid);
			tb.tipsBtn.GestureRecognizers.Add(help);

			bool hasTip = false;
			var tip = specs.Element("tip");
			if (tip != null)
			{
				hasTip = true;
				string snd = "";
				var tSnd = specs.Element("tipsound");
				if (tSnd != null)
				{
					snd = mediaUrl + "snds/" + tSnd.Value;
				}

				// A tip of three characters or fewer adds no tip holder, though hasTip stays true
				// for the bottom bar.
				if (tip.Value.Length > 3)
				{
					th = new TipHolder();
					th.AddTip(MainGrid, tip.Value, snd);
				}
			}

			bb = new BottomBar();
			bb.AddBottomBar(MainGrid, hasTip);
			ph = new PokalHolder();
			ph.AddPokal(MainGrid);

			mainDoc = specs;
			BackgroundColor = Globals.colOvnBack;
			numOfPoints = 0;
			selectedA = null;

			initPart();
		}

		void initPart()
		{
			scaleFactor = Globals.getScale();
			stMain.Margin = new Thickness(0, 90 * scaleFactor, 0, 0);

			// An A text is selected first (orange), then a B text is tapped as its partner.
			aTap = new TapGestureRecognizer();
			aTap.Tapped += (s, e) =>
			{
				// Selecting a new A gives the old one a white border again; tapping the same A
				// leaves it selected.
				if (selectedA != null)
				{
					selectedA.BorderColor = Color.White;
				}
				selectedA = s as Frame;
				selectedA.BorderColor = Globals.colOrange;
			};

			bTap = new TapGestureRecognizer();
			bTap.Tapped += (s, e) =>
			{
				// A B tap with no A selected does nothing.
				if (selectedA != null)
				{
					checkCorrect(s as Frame);
				}
			};

			objsA = new List<O25ObjectA>();
			foreach (var el in mainDoc.Descendants("objectA"))
			{
				// Every objectA and objectB needs txt and an integer id, or parsing throws.
				objsA.Add(new O25ObjectA { txt = el.Element("txt").Value, id = Int32.Parse(el.Element("id").Value) });
			}
			objsB = new List<O25ObjectB>();
			foreach (var el in mainDoc.Descendants("objectB"))
			{
				objsB.Add(new O25ObjectB { txt = el.Element("txt").Value, id = Int32.Parse(el.Element("id").Value) });
			}
			// The two lists are shuffled separately, so an A and its partner seldom share a row.
			Globals.ShuffleGenericList(objsA);
			Globals.ShuffleGenericList(objsB);

			// One point per pair.
			maxPoints = objsA.Count;
			tb.showPoints(maxPoints);

			Grid grCols = new Grid
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start,
				ColumnSpacing = 20 * scaleFactor,
				RowSpacing = 10 * scaleFactor,
				Margin = new Thickness(20 * scaleFactor, 0, 20 * scaleFactor, 0)
			};
			grCols.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grCols.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			// One auto-height row per entry of the longer list; the shorter column leaves its last
			// rows empty.
			for (int i = 0; i < Math.Max(objsA.Count, objsB.Count); i++)
			{
				grCols.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			}

			// tmpId is the shown position; ClassId is the id that pairs an A with its B.
			framesA = new List<Frame>();
			for (int i = 0; i < objsA.Count; i++)
			{
				objsA[i].tmpId = i;
				var fr = addFrame(objsA[i].txt, objsA[i].id, aTap);
				framesA.Add(fr);
				grCols.Children.Add(fr, 0, i);
			}
			framesB = new List<Frame>();
			for (int i = 0; i < objsB.Count; i++)
			{
				objsB[i].tmpId = i;
				var fr = addFrame(objsB[i].txt, objsB[i].id, bTap);
				framesB.Add(fr);
				grCols.Children.Add(fr, 1, i);
			}

			stMain.Children.Add(grCols);
		}

		Frame addFrame(string txt, int id, TapGestureRecognizer tap)
		{
			Frame fr = new Frame
			{
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				BackgroundColor = Globals.colGray,
				BorderColor = Color.White,
				BorderRadius = (float)(5 * scaleFactor),
				OutlineWidth = (float)(5 * scaleFactor),
				HasShadow = false,
				Padding = 0
			};
			fr.GestureRecognizers.Add(tap);

			fr.Content = new Label
			{
				Margin = (10 * scaleFactor),
				Text = txt,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = 16 * scaleFactor,
				FontAttributes = FontAttributes.Bold,
				FontFamily = Globals.mainFont
			};
			// This id as text is what checkCorrect and helpClicked compare.
			fr.ClassId = id.ToString();
			return fr;
		}

		async void checkCorrect(Frame frB)
		{
			// The selection is cleared first, so each B tap judges one pair, and a new A must be
			// picked for the next try.
			var frA = selectedA;
			selectedA = null;
			// For example, an A with id 3 matches any B with id 3, whatever rows they stand in.
			if (frA.ClassId == frB.ClassId)
			{
				// A pair stays green and takes no more taps.
				frA.BorderColor = Globals.colGreen;
				frB.BorderColor = Globals.colGreen;
				// Removing the recognizers keeps a matched pair from being selected or tapped
				// again.
				frA.GestureRecognizers.Clear();
				frB.GestureRecognizers.Clear();
				numOfPoints++;
				tb.updatePoints(numOfPoints, maxPoints);
				if (numOfPoints == maxPoints)
				{
					showNextEx();
				}
			}
			else
			{
				frA.BorderColor = Globals.colRed;
				frB.BorderColor = Globals.colRed;
				// The red clears after a second only when updateErrors returns true; otherwise
				// both frames stay red.
				if (tb.updateErrors())
				{
					await Task.Delay(1000);
					// Only a frame still red goes back; one tapped again meanwhile keeps its new state.
					if (frA.BorderColor == Globals.colRed)
					{
						frA.BorderColor = Color.White;
					}
					if (frB.BorderColor == Globals.colRed)
					{
						frB.BorderColor = Color.White;
					}
				}
			}
		}

		async void helpClicked()
		{
			if (selectedA == null)
			{
				return;
			}
			var frA = selectedA;
			var allFrames = new List<Frame>(framesA);
			allFrames.AddRange(framesB);
			for (int i = 0; i < allFrames.Count; i++)
			{
				// Every A frame but the selected one is dimmed, and every B frame whose ClassId
				// differs from it, leaving the selection and its partners at full opacity.
				if (allFrames[i] != frA && !(framesB.Contains(allFrames[i]) && allFrames[i].ClassId == frA.ClassId))
				{
					allFrames[i].Opacity = 0.3;
				}
			}
			await Task.Delay(2000);
			// All frames are restored, including any dimmed by an overlapping help tap.
			for (int i = 0; i < allFrames.Count; i++)
			{
				allFrames[i].Opacity = 1;
			}
		}

		void showNextEx()
		{
			ph.ShowPokal();
			bb.showNextBtn();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Applies the iOS safe-area insets as MainGrid's margin each time the page appears.
			MainGrid.Margin = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
		}
	}
}
