/*
 * Runs a tap-to-place dialogue exercise, one page at a time. The pages are read from the specs
 * element on the first OnAppearing. setPage draws two character pictures, one speech bubble per
 * line of dialogue (on the left or right side) and the same lines as tiles in shuffled rows. The
 * bubble and tile tap handlers share selectedDrop and selectedDrag, and moveDrag runs once both
 * are set. The OK button calls checkCorrect, which either sends wrong tiles back or awards the
 * page's point and moves pageCount on. After the last page, showNextEx shows the trophy and the
 * next button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
namespace HejSvenska4.Parts
{
public partial class O17 : ContentPage
{
    /// <summary>
    /// These helpers draw themselves into MainGrid through their Add calls in the constructor; tb
    /// also shows the point slots and takes each point and mistake.
    /// </summary>
    TopBar tb = new TopBar();
    BottomBar bb = new BottomBar();
    TipHolder th = new TipHolder();
    PokalHolder ph = new PokalHolder();

    /// <summary>
    /// scale multiplies every size, margin and position below; innerW, innerH and innerW_Scale are
    /// refreshed from the page size in OnAppearing.
    /// </summary>
    double scale,innerW,innerW_Scale,innerH;
    /// <summary>
    /// pageCount indexes pages and rises by one per solved page, so it equals pages.Count once the
    /// last page is solved.
    /// </summary>
    int pageCount; string mediaUrl;
    /// <summary>
    /// Holds the current page's characters, bubbles and tiles; setPage clears it, and all its
    /// children are placed by translation from its top-left corner.
    /// </summary>
    Grid mGrid;
    /// <summary>
    /// Stays null until the first OnAppearing, which uses that null to run initPart once.
    /// </summary>
    List<O17Page> pages;
    XElement mainDoc;
    StackLayout stackChar1, stackChar2;
    Grid dropGrid;
    StackLayout dropStack;
    Image imageBubbla2;
    Grid gridCharDia2, selectedGrid;
    /// <summary>
    /// Counts solved pages, so it is also the score passed to tb.updatePoints.
    /// </summary>
    int numOfPoints;
    ISimpleAudioPlayer player;
    /// <summary>
    /// Blocks a new sound from starting until OnPlaybackComplete clears it.
    /// </summary>
    bool sndIsPlaying;
    // Set when a page is solved and cleared when setPage draws the next one, so taps in between
    // and after the last page, when pageCount already points past the solved page, do nothing.
    bool answered;
    /// <summary>
    /// sndAct lies under snd in the same grid cell, so hiding snd during playback reveals the
    /// active icon.
    /// </summary>
    Image sndAct, snd, okBtn;
    /// <summary>
    /// The tile and the bubble grid chosen so far; moveDrag and sendBackDrag reset both to null.
    /// </summary>
    Forms9Patch.Frame selectedDrag;
    Grid selectedDrop;
    Label hintLbl;
    /// <summary>
    /// One recognizer of each kind is shared by every bubble or every tile; each handler finds the
    /// tapped view through its sender and that view's ClassId.
    /// </summary>
    TapGestureRecognizer okTap, dropTap, frameTap;
    /// <summary>
    /// Each side's bubble has four looks: gray when idle, orange when chosen, green when right and
    /// red when wrong. The Char1 set is used for left bubbles and the Char2 set for right ones.
    /// </summary>
    ImageSource diaChar1Gray, diaChar1Green, diaChar1Red, diaChar1Orange, diaChar2Gray, diaChar2Green, diaChar2Red, diaChar2Orange;
    /// <summary>
    /// On Android, ifh maps media names to local file paths and ipsMV plays sounds.
    /// </summary>
    IFileHelper ifh = DependencyService.Get<IFileHelper>();
    IPlaySoundMV ipsMV = DependencyService.Get<IPlaySoundMV>();

    /// <summary>
    /// Builds the fixed frame of the page from specs: the top bar with its help tap, an optional
    /// tip, the bottom bar and the trophy; the pages themselves are parsed later in initPart.
    /// </summary>
    public O17(XElement specs)
	{
	    InitializeComponent();
        scale= Globals.getScale();
        mediaUrl = Globals.mediaUrl;

        numOfPoints = 0;

        // The 90 top margin leaves room for the top bar and the sound button above the exercise.
        mGrid = new Grid { VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Fill, Margin = new Thickness(10 * scale, 90 * scale, 10 * scale, 0) };
        MainGrid.Children.Add(mGrid);

        TapGestureRecognizer helpBtnClick = new TapGestureRecognizer();
        helpBtnClick.Tapped += (s, e) => {
            helpClicked();
        };
        tb.AddTopBar(MainGrid);
        tb.tipsBtn.GestureRecognizers.Add(helpBtnClick);

        // A tip element alone makes the bottom bar leave room for a tip, but the tip is added only
        // when its text is longer than three characters; its sound is optional and becomes a URL
        // under snds/.
        XElement tipEl = specs.Element("tip");
        bool hasTip = false;
        if (tipEl != null) {
            hasTip = true;
            string tipSound = "";
            XElement tipSoundEl = specs.Element("tipsound");
            if(tipSoundEl != null) {
                tipSound= mediaUrl + "snds/" + tipSoundEl.Value;
            }
            if (tipEl.Value.Length > 3) {
                th = new TipHolder();
                th.AddTip(MainGrid, tipEl.Value, tipSound);
            } 
        }

        bb = new BottomBar();
        bb.AddBottomBar(MainGrid, hasTip);

        ph = new PokalHolder();
        ph.AddPokal(MainGrid);

        mainDoc = specs;
        pageCount = 0;

        BackgroundColor = Globals.colOvnBack;

        // On Android, sounds play through ipsMV, so their end arrives as an "Ended" message on
        // this channel and runs the same handler as PlaybackEnded.
        if (Globals.isAndroid)
        {
            MessagingCenter.Subscribe<object, string>(this, "sPlayerMess", (sender, arg) =>
            {
                if (arg == "Ended")
                {
                    OnPlaybackComplete(sender, EventArgs.Empty);
                }
            });
        }
    }

    /// <summary>
    /// Runs on the first OnAppearing only, so the buttons, the pages and the playback handler are
    /// added once.
    /// </summary>
    void initPart() {
        sndIsPlaying = false;
        // Hooked once, because initPart runs once per page instance.
        player = CrossSimpleAudioPlayer.Current;
        player.PlaybackEnded += OnPlaybackComplete;

        MainGrid.BackgroundColor = Globals.colOvnBack;

        Grid gridBtn = new Grid { Margin = new Thickness(0, 90 * scale, 0, 0) };
        TapGestureRecognizer sndClick = new TapGestureRecognizer();
        sndClick.Tapped += (s, e) => {
            // Sound starts only when nothing is playing and the page is not yet solved.
            if (!sndIsPlaying && !answered)
            {
                try
                {
                    playSound(pages[pageCount].Snd);
                }
                catch (Exception)
                {
                    // Any exception from loading or playing, such as a missing file, shows this
                    // alert and leaves sndIsPlaying false.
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

        gridBtn.Children.Add(sndAct);
        gridBtn.Children.Add(snd);
        MainGrid.Children.Add(gridBtn);

        snd.GestureRecognizers.Add(sndClick);

        okTap = new TapGestureRecognizer();
        okTap.Tapped += (s, e) => {
            // OK hides itself before the check and shows again only when another tile is placed.
            okBtn.IsVisible = false;
            checkCorrect();
        };

        okBtn = new Image { Source = ImageSource.FromResource("HejSvenska4.Interface.Ok_Knapp105x84.png") };
        okBtn.HorizontalOptions = LayoutOptions.End;
        okBtn.VerticalOptions = LayoutOptions.End;
        okBtn.Margin = new Thickness(0, 0, 15 * scale, 60 * scale);
        okBtn.WidthRequest = 84 * scale;
        // 67.2 is 84 × 0.8, which keeps the 105:84 shape of the button image.
        okBtn.HeightRequest = 67.2 * scale;

        okBtn.GestureRecognizers.Add(okTap);
        okBtn.IsVisible = false;
        MainGrid.Children.Add(okBtn);

        // A bubble and a line are chosen by taps, in either order; the line then moves onto the
        // bubble, as O5 moves a tile onto a gap.
        dropTap = new TapGestureRecognizer();
        dropTap.Tapped += (s, e) => {
            if (answered) return;
            // The previously chosen bubble turns gray first, so at most one bubble is orange.
            if (selectedDrop != null)
            {
                setBubble(selectedDrop.ClassId, diaChar1Gray, diaChar2Gray);
            }
            // The sender is the tapped diaGrid, whose ClassId is its dropId.
            selectedDrop = s as Grid;
            setBubble(selectedDrop.ClassId, diaChar1Orange, diaChar2Orange);
            checkMoveDrag();
        };

        frameTap = new TapGestureRecognizer();
        frameTap.Tapped += (s, e) => {
            if (answered) return;
            // The previously chosen tile loses its orange border, so at most one tile is marked.
            if (selectedDrag != null)
            {
                selectedDrag.BorderColor = Color.White;
            }
            selectedDrag = s as Forms9Patch.Frame;
            selectedDrag.BorderColor = Globals.colOrange;
            // Tapping a line that already sits in a bubble sends it back.
            if (getDragArrObj(selectedDrag.ClassId).isOnObject)
            {
                sendBackDrag(selectedDrag);
            }
            else
            {
                checkMoveDrag();
            }
        };

        pages = new List<O17Page>();
        // Each page element must have an snd child; Element(...).Value on a missing child throws,
        // and the same holds for txt and char in each dialogueobject.
        foreach (XElement pageEl in mainDoc.Descendants("page")) {
            O17Page oPage = new O17Page();
            oPage.Snd = pageEl.Element("snd").Value;
            int ii = 0;
            // The first char element gives Char1 (the left picture) and any later one overwrites
            // Char2; a later char without img is skipped by the catch. With three chars, Char2 is
            // the third one's img.
            foreach (XElement charEl in pageEl.Descendants("chars").Elements("char")) {
                if (ii == 0) {
                    oPage.Char1 = charEl.Element("img").Value;
                }
                else {
                    try
                    {
                        oPage.Char2 = charEl.Element("img").Value;
                    }
                    catch (Exception) { }
                }
                ii++;
            }
            oPage.dragObjects = new List<O17Drag>();
            oPage.dropObjects = new List<O17Drop>();
            // Each dialogueobject becomes a bubble and a tile with the same text and id. The ids
            // run 0, 1, 2 in document order, which is also the top-to-bottom order of the bubbles.
            int id = 0;
            foreach (XElement dObjEl in pageEl.Descendants("dialogueobject")) {
                O17Drop dropObj = new O17Drop();
                O17Drag dragObj = new O17Drag();

                dropObj.Txt = dObjEl.Element("txt").Value;
                // The value "left" puts the bubble on the left; any other value puts it on the
                // right.
                dropObj.dropType = dObjEl.Element("char").Value;
                dropObj.dropId = id.ToString();

                dragObj.Txt = dObjEl.Element("txt").Value;
                dragObj.dragId = id.ToString();

                oPage.dropObjects.Add(dropObj);
                oPage.dragObjects.Add(dragObj);

                id++;
            }
            pages.Add(oPage);
        }
        // One point per page.
        tb.showPoints(pages.Count);
        setPage();
    }

    /// <summary>
    /// Draws pages[pageCount] into a cleared mGrid and resets the selection and the solved flag; a
    /// new page is reached only through initPart and goNext.
    /// </summary>
    void setPage() {
        answered = false;
        mGrid.Children.Clear();
        selectedDrag = null;
        selectedDrop = null;
        // Fresh lists on each visit, so tiles and hints from an earlier drawing are not kept.
        pages[pageCount].addedDragFrames = new List<Forms9Patch.Frame>();
        pages[pageCount].hintLabels = new List<Label>();

        // Pictures come from the imgs folder under the media URL, or on Android from local
        // Hej4_Media files.
        string char1Url = mediaUrl + "imgs/" + pages[pageCount].Char1;
        string char2Url = mediaUrl + "imgs/" + pages[pageCount].Char2;
        if (Globals.isAndroid)
        {
            char1Url = ifh.GetLocalFilePath("Hej4_Media/" + pages[pageCount].Char1);
            char2Url = ifh.GetLocalFilePath("Hej4_Media/" + pages[pageCount].Char2);
        }
        Image char1Img = new Image { Source = char1Url, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, WidthRequest = 90 * scale, HeightRequest = 90 * scale, Margin = new Thickness(20 * scale, 0, 0, 0) };
        Image char2Img = new Image { Source = char2Url, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.End, WidthRequest = 90 * scale, HeightRequest = 90 * scale, Margin = new Thickness(0, 0, 20 * scale, 0) };

     
        mGrid.Children.Add(char1Img);
        mGrid.Children.Add(char2Img);

        diaChar1Gray = ImageSource.FromResource("HejSvenska4.Interface.BubblaLeft_379_114px.png");
        diaChar1Green = ImageSource.FromResource("HejSvenska4.Interface.1_7_Drop_r_Green.png");
        diaChar1Red = ImageSource.FromResource("HejSvenska4.Interface.1_7_Drop_r_Red.png");
        diaChar1Orange = ImageSource.FromResource("HejSvenska4.Interface.1_7_Drop_r_Orange.png");

        diaChar2Gray = ImageSource.FromResource("HejSvenska4.Interface.BubblaRight_379_114px.png");
        diaChar2Green = ImageSource.FromResource("HejSvenska4.Interface.1_7_Drop_Green.png");
        diaChar2Red = ImageSource.FromResource("HejSvenska4.Interface.1_7_Drop_Red.png");
        diaChar2Orange = ImageSource.FromResource("HejSvenska4.Interface.1_7_Drop_Orange.png");
        // Bubbles start 100 below mGrid's top and step 60 apart. At scale 1 with three bubbles
        // they sit at 100, 160 and 220, actY ends at 280 and the tiles start at 300.
        double actY = 100 * scale;

        for (int i = 0; i < pages[pageCount].dropObjects.Count; i++) {
            Image bubbla = new Image();
            if (pages[pageCount].dropObjects[i].dropType == "left")
            {
                // The 7:2 columns give the left bubble 7/9 of the width. The bubble image is added
                // as Children[0], which setBubble relies on.
                Grid diaGrid = new Grid { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Fill, Margin = new Thickness(0, 0, 0, 0), ClassId = pages[pageCount].dropObjects[i].dropId };
                diaGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                diaGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
                diaGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

                bubbla.Source = diaChar1Gray;
                diaGrid.Children.Add(bubbla, 0, 0);
                addHint(diaGrid, i, 0);

                mGrid.Children.Add(diaGrid);
                // Every diaGrid is aligned to the top, so this translation alone sets its row.
                diaGrid.TranslateTo(0, actY);
            }
            else {
                // The 2:7 columns leave 2/9 empty on the left and put the bubble in column 1.
                Grid diaGrid = new Grid { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Fill, Margin = new Thickness(0, 0, 0, 0), ClassId = pages[pageCount].dropObjects[i].dropId };
                diaGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                diaGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                diaGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });

                bubbla.Source = diaChar2Gray;
                diaGrid.Children.Add(bubbla, 1, 0);
                addHint(diaGrid, i, 1);

                mGrid.Children.Add(diaGrid);
                diaGrid.TranslateTo(0, actY);
            }
            actY += 60 * scale;
        }
        addDrags(actY + 20 * scale);
    }

    /// <summary>
    /// The bubble takes taps and holds its line as a hidden hint, which help shows.
    /// </summary>
    void addHint(Grid diaGrid, int i, int column)
    {
        // The shared dropTap makes the whole bubble grid tappable.
        diaGrid.GestureRecognizers.Add(dropTap);
        // hintLbl is overwritten on each call; hintLabels keeps every label of the page for
        // helpClicked.
        hintLbl = new Label { Text = pages[pageCount].dropObjects[i].Txt, TextColor = Color.Gray, FontSize = 14 * scale, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(15 * scale, 0, 15 * scale, 0), IsVisible = false };
        diaGrid.Children.Add(hintLbl, column, 0);
        pages[pageCount].hintLabels.Add(hintLbl);
    }

    void setBubble(string dropId, ImageSource leftSource, ImageSource rightSource)
    {
        // First finds the bubble grid by ClassId among mGrid's Grid children and throws if none
        // matches; the drop's side picks the left or right image.
        Grid diaGrid = mGrid.Children.OfType<Grid>().First(g => g.ClassId == dropId);
        (diaGrid.Children[0] as Image).Source = getDropArrObj(dropId).dropType == "left" ? leftSource : rightSource;
    }

    /// <summary>
    /// The page's lines become tiles below the bubbles, one a row in shuffled order, as wide as
    /// a bubble.
    /// </summary>
    async void addDrags(double startY) {
        // The wait lets the first layout pass give mGrid its width.
        await Task.Delay(200);
        // fArr is the page's own list, so the shuffle below reorders addedDragFrames.
        List<Forms9Patch.Frame> fArr = pages[pageCount].addedDragFrames;
        for (int i = 0; i < pages[pageCount].dragObjects.Count; i++)
        {
            O17Drag dg = pages[pageCount].dragObjects[i];
            dg.dragframe = new Forms9Patch.Frame
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = mGrid.Width * 7 / 9 - 20 * scale,
                HeightRequest = 40 * scale,
                BackgroundColor = Globals.colDrag,
                BorderColor = Color.White,
                BorderRadius = (float)(5 * scale),
                OutlineWidth = (float)(3 * scale),
                HasShadow = false,
                Padding = 0,
                ClassId = dg.dragId,
                Content = new Forms9Patch.Label { Text = dg.Txt, FontSize = 14 * scale, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(10 * scale, 0, 10 * scale, 0) }
            };
            dg.dragframe.GestureRecognizers.Add(frameTap);
            mGrid.Children.Add(dg.dragframe);
            fArr.Add(dg.dragframe);
        }
        // Only the row order is shuffled; each frame keeps its ClassId, so lookups by id are
        // unaffected.
        Globals.ShuffleGenericList<Forms9Patch.Frame>(fArr);
        for (int i = 0; i < fArr.Count; i++)
        {
            O17Drag dg = getDragArrObj(fArr[i].ClassId);
            dg.isOnObject = false;
            dg.origX = 10 * scale;
            // Rows are 50 apart: with startY 300 at scale 1, the tiles sit at 300, 350 and 400.
            dg.origY = startY + i * 50 * scale;
            // A duration of 0 places the tile at once, with no animation.
            fArr[i].TranslateTo(dg.origX, dg.origY, 0);
        }
    }

    /// <summary>
    /// Runs after every bubble or tile tap; nothing moves until both are chosen.
    /// </summary>
    void checkMoveDrag()
    {   
        if ((selectedDrag != null) && (selectedDrop != null))
        {
            okBtn.IsVisible = true;
            moveDrag();
        }
    }

    void moveDrag() {
        O17Drag dg = getDragArrObj(selectedDrag.ClassId);
        O17Drop dp = getDropArrObj(selectedDrop.ClassId);
        // A line already on the bubble goes back to make room.
        if (dp.isOnObject)
        {
            // sendBackDrag clears selectedDrag and selectedDrop, so they are saved first and
            // restored afterwards.
            Forms9Patch.Frame placed = dp.dragframe;
            Forms9Patch.Frame moving = selectedDrag;
            Grid target = selectedDrop;
            sendBackDrag(placed);
            selectedDrag = moving;
            selectedDrop = target;
        }
        // The right-hand bubbles start 2/9 of the width in, where their 2:7 column split puts them.
        double colOffset = dp.dropType == "left" ? 0 : mGrid.Width * 2 / 9;
        // The x position is 10 for left bubbles or 2/9 of the width plus 10 for right ones (210 at
        // width 900); the y position is the bubble's row plus 5.
        selectedDrag.TranslateTo(colOffset + 10 * scale, selectedDrop.TranslationY + 5 * scale, 100);
        dg.isOnObject = true;
        dp.isOnObject = true;
        dp.dragframe = selectedDrag;
        // The check compares texts, not ids, so two lines with equal text are interchangeable.
        dg.isCorrect = dp.isCorrect = dg.Txt == dp.Txt;

        // The bubble goes back from orange to gray, and the selection is cleared for the next
        // pair.
        setBubble(dp.dropId, diaChar1Gray, diaChar2Gray);
        selectedDrag.BorderColor = Color.White;
        selectedDrag = null;
        selectedDrop = null;
    }

    /// <summary>
    /// Returns a tile to its shuffled row and clears its link to whatever bubble held it.
    /// </summary>
    void sendBackDrag(Forms9Patch.Frame drObj) {
        O17Drag dg = getDragArrObj(drObj.ClassId);
        drObj.TranslateTo(dg.origX, dg.origY, 100);
        dg.isOnObject = false;
        dg.isCorrect = false;
        // Finds the bubble, if any, whose dragframe is this tile.
        foreach (O17Drop dp in pages[pageCount].dropObjects.Where(d => d.dragframe == drObj))
        {
            dp.isOnObject = false;
            dp.isCorrect = false;
            dp.dragframe = null;
            setBubble(dp.dropId, diaChar1Gray, diaChar2Gray);
        }
        drObj.BorderColor = Color.White;
        // Any bubble still chosen is grayed as well, since both selections are dropped below.
        if (selectedDrop != null)
        {
            setBubble(selectedDrop.ClassId, diaChar1Gray, diaChar2Gray);
        }
        selectedDrag = null;
        selectedDrop = null;
    }

    /// <summary>
    /// Right bubbles turn green and wrong ones red; wrong lines go back after 2 seconds with the
    /// top bar's mistake. Every bubble right gives the page's point and the next page.
    /// </summary>
    async void checkCorrect() {
        List<Forms9Patch.Frame> wrongs = new List<Forms9Patch.Frame>();
        int correct = 0;
        // Only bubbles holding a tile are checked; an empty bubble counts neither as right nor as
        // wrong.
        foreach (O17Drop dp in pages[pageCount].dropObjects.Where(d => d.isOnObject))
        {
            if (dp.isCorrect)
            {
                setBubble(dp.dropId, diaChar1Green, diaChar2Green);
                correct++;
            }
            else
            {
                setBubble(dp.dropId, diaChar1Red, diaChar2Red);
                wrongs.Add(dp.dragframe);
            }
        }
        if (wrongs.Count > 0)
        {
            // Wrong tiles are sent back after 2 seconds only when tb.updateErrors() returns true;
            // otherwise they stay in place on red bubbles.
            if (tb.updateErrors())
            {
                await Task.Delay(2000);
                for (int i = 0; i < wrongs.Count; i++)
                {
                    sendBackDrag(wrongs[i]);
                }
            }
        }
        else if (correct == pages[pageCount].dropObjects.Count)
        {
            // answered is set before the delay so taps during the 2 seconds are ignored, and
            // pageCount is advanced before goNext reads it.
            answered = true;
            numOfPoints++;
            tb.updatePoints(numOfPoints, pages.Count);
            pageCount++;
            await Task.Delay(2000);
            goNext();
        }
    }

    /// <summary>
    /// Draws the next page, or shows the trophy once pageCount has passed the last page.
    /// </summary>
    void goNext() {
        if (pageCount < pages.Count) {
            setPage();
        }
        else {
            showNextEx();
        }
    }

    void playSound(string sUrl)
    {
        // Plays the page's sound file; the snd image stays hidden until playback ends.
        if (Globals.isAndroid)
        {
            ipsMV.initPlayers(ifh.GetLocalFilePath("Hej4_Media/" + sUrl));
        }
        else
        {
            player.Load(mediaUrl + "snds/" + sUrl);
            player.Play();
        }
        // Hiding snd shows sndAct beneath it until OnPlaybackComplete shows snd again.
        snd.IsVisible = false;
        sndIsPlaying = true;
    }

    /// <summary>
    /// Runs for both PlaybackEnded and the Android "Ended" message, possibly off the UI thread.
    /// </summary>
    void OnPlaybackComplete(object sender, EventArgs e)
    {
        snd.IsVisible = true;
        sndIsPlaying = false;
    }

    /// <summary>
    /// Returns the last tile with the id on the current page, or null if there is none.
    /// </summary>
    O17Drag getDragArrObj(string dragId)
    {
        O17Drag retObj = null;
        foreach (O17Drag dg in pages[pageCount].dragObjects.Where(d => d.dragId == dragId))
        {
            retObj = dg;
        }
        return retObj;
    }

    O17Drop getDropArrObj(string dropId)
    {
        // Last throws when no drop on the current page has the id.
        return pages[pageCount].dropObjects.Last(d => d.dropId == dropId);
    }

    void showNextEx() {
        // Shown once pageCount has passed the last page.
        ph.ShowPokal();
        bb.showNextBtn();
    }

    /// <summary>
    /// Each bubble shows its line for 3 seconds.
    /// </summary>
    async void helpClicked() {
        // Does nothing once the page is solved.
        if (answered) return;
        List<Label> hints = pages[pageCount].hintLabels;
        // The same list is hidden after the wait, even if a new page has been drawn by then.
        hints.ForEach(h => h.IsVisible = true);
        await Task.Delay(3000);
        hints.ForEach(h => h.IsVisible = false);
    }

    protected override void OnAppearing()
    {
        // Runs every time the page shows; only the size fields and the iOS safe-area margin are
        // refreshed each time.
        innerW = Width;
        innerH = Height;
        innerW_Scale= innerW/1024;
        MainGrid.Margin = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<iOS>());
        // pages is null only before the first call, so the exercise is built once.
        if (pages == null) initPart();
    }
}
}
