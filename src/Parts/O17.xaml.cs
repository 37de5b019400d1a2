using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
namespace HejSvenska4.Parts
{
public partial class O17 : ContentPage
{
    TopBar tb = new TopBar();
    BottomBar bb = new BottomBar();
    TipHolder th = new TipHolder();
    PokalHolder ph = new PokalHolder();

    double scale,innerW,innerW_Scale,innerH;
    int pageCount; string mediaUrl;
    Grid mGrid;
    List<O17Page> pages;
    XElement mainDoc;
    StackLayout stackChar1, stackChar2;
    Grid dropGrid;
    StackLayout dropStack;
    Image imageBubbla2;
    Grid gridCharDia2, selectedGrid;
    int numOfPoints;
    ISimpleAudioPlayer player;
    bool sndIsPlaying;
    Image sndAct, snd, okBtn;
    Forms9Patch.Frame selectedDrag;
    Grid selectedDrop;
    Label hintLbl;
    TapGestureRecognizer dragTap;

    /// <summary>
    /// Builds the page frame, top bar, optional tip, bottom bar and trophy from the lesson XML; the
    /// exercise itself is built later in OnAppearing, once the page size is known.
    /// </summary>
    public O17(XElement specs)
	{
	    InitializeComponent();
        scale= Globals.getScale();
        mediaUrl = Globals.mediaUrl;

        numOfPoints = 0;

        // The 90-unit top margin keeps the dialogue area below the top bar, scaled like every
        // other size on the page.
        mGrid = new Grid { VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Fill, Margin = new Thickness(10 * scale, 90 * scale, 10 * scale, 0) };
        MainGrid.Children.Add(mGrid);

        TapGestureRecognizer helpBtnClick = new TapGestureRecognizer();
        helpBtnClick.Tapped += (s, e) => {
            helpClicked();
        };
        tb.AddTopBar(MainGrid);
        tb.tipsBtn.GestureRecognizers.Add(helpBtnClick);

        XElement tipEl = specs.Element("tip");
        bool hasTip = false;
        if (tipEl != null) {
            hasTip = true;
            string tipSound = "";
            XElement tipSoundEl = specs.Element("tipsound");
            if(tipSoundEl != null) {
                tipSound= mediaUrl + "snds/" + tipSoundEl.Value;
            }
            // A tip of three characters or fewer is not shown, but hasTip stays true, so the
            // bottom bar is still laid out as if a tip existed.
            if (tipEl.Value.Length > 3) {
                th = new TipHolder();
                th.AddTip(MainGrid, tipEl.Value, tipSound);
            } 
        }

        bb = new BottomBar();
        // bb and ph are replaced here, so the instances created by the field initializers are
        // never added to the page.
        bb.AddBottomBar(MainGrid, hasTip);

        ph = new PokalHolder();
        ph.AddPokal(MainGrid);

        mainDoc = specs;
        pageCount = 0;

        BackgroundColor = Globals.colOvnBack;
    }

    /// <summary>
    /// Runs on every OnAppearing, so each time the page appears again the playback handler is added
    /// once more and the buttons and pages are rebuilt.
    /// </summary>
    void initPart() {
        sndIsPlaying = false;
        player = CrossSimpleAudioPlayer.Current;
        player.PlaybackEnded += OnPlaybackComplete;

        MainGrid.BackgroundColor = Globals.colOvnBack;

        Grid gridBtn = new Grid { Margin = new Thickness(0, 90 * scale, 0, 0) };
        TapGestureRecognizer sndClick = new TapGestureRecognizer();
        sndClick.Tapped += (s, e) => {
            // Taps are ignored while a clip plays; the flag is cleared only by OnPlaybackComplete.
            if (!sndIsPlaying)
            {
                try
                {
                    playSound(mediaUrl + "snds/" + pages[pageCount].Snd);
                }
                catch (Exception)
                {
                    // Any exception from loading or playing the clip, including a bad page index,
                    // ends up as this one alert.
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
        // sndAct is added first and snd sits on top of it in the same cell, so hiding snd during
        // playback uncovers the active icon beneath.
        gridBtn.Children.Add(snd);
        MainGrid.Children.Add(gridBtn);

        snd.GestureRecognizers.Add(sndClick);

        dragTap = new TapGestureRecognizer();
        dragTap.Tapped += (s, e) => {
            okBtn.IsVisible = false;
            checkCorrect();
        };

        okBtn = new Image { Source = ImageSource.FromResource("HejSvenska4.Interface.Ok_Knapp105x84.png") };
        okBtn.HorizontalOptions = LayoutOptions.End;
        okBtn.VerticalOptions = LayoutOptions.End;
        okBtn.Margin = new Thickness(0, 0, 15 * scale, 60 * scale);
        okBtn.WidthRequest = 84 * scale;
        // 84 × 67.2 keeps the 105:84 ratio of the source image (0.8 scale).
        okBtn.HeightRequest = 67.2 * scale;

        okBtn.GestureRecognizers.Add(dragTap);
        okBtn.IsVisible = false;
        MainGrid.Children.Add(okBtn);

        pages = new List<O17Page>();
        // Descendants finds page elements at any depth, not only direct children of the lesson.
        foreach (XElement pageEl in mainDoc.Descendants("page")) {
            O17Page oPage = new O17Page();
            // Every page must have a snd element; a missing one throws a NullReferenceException
            // here.
            oPage.Snd = pageEl.Element("snd").Value;
            int ii = 0;
            // The first char sets Char1 and every later char overwrites Char2, so with three or
            // more the last one wins.
            foreach (XElement charEl in pageEl.Descendants("chars").Elements("char")) {
                if (ii == 0) {
                    oPage.Char1 = charEl.Element("img").Value;
                }
                else {
                    try
                    {
                        // Errors on a second character are swallowed, leaving Char2 null and its
                        // image without a source.
                        oPage.Char2 = charEl.Element("img").Value;
                    }
                    catch (Exception) { }
                }
                ii++;
            }
            oPage.dragObjects = new List<O17Drag>();
            oPage.dropObjects = new List<O17Drop>();
            int id = 0; ;
            foreach (XElement dObjEl in pageEl.Descendants("dialogueobject")) {
                O17Drop dropObj = new O17Drop();
                O17Drag dragObj = new O17Drag();

                dropObj.Txt = dObjEl.Element("txt").Value;
                dropObj.dropType = dObjEl.Element("char").Value;
                // Drop and drag objects for one dialogue line get the same id (0, 1, 2… per page),
                // which is how they are matched.
                dropObj.dropId = id.ToString();

                dragObj.Txt = dObjEl.Element("txt").Value;
                dragObj.dragId = id.ToString();

                oPage.dropObjects.Add(dropObj);
                oPage.dragObjects.Add(dragObj);

                id++;
            }
            pages.Add(oPage);
        }
        setPage();
    }

    /// <summary>
    /// Throws if pageCount is not below pages.Count, including when the lesson has no page
    /// elements.
    /// </summary>
    void setPage() {
        mGrid.Children.Clear();

        // Characters are pinned to the top corners; bubbles start 100 units lower so they sit
        // beneath them.
        Image char1Img = new Image { Source = mediaUrl + "imgs/" + pages[pageCount].Char1, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, WidthRequest = 90 * scale, HeightRequest = 90 * scale, Margin = new Thickness(20 * scale, 0, 0, 0) };
        Image char2Img = new Image { Source = mediaUrl + "imgs/" + pages[pageCount].Char2, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.End, WidthRequest = 90 * scale, HeightRequest = 90 * scale, Margin = new Thickness(0, 0, 20 * scale, 0) };

     
        mGrid.Children.Add(char1Img);
        mGrid.Children.Add(char2Img);

        ImageSource diaChar1Gray = ImageSource.FromResource("HejSvenska4.Interface.BubblaLeft_379_114px.png");
        ImageSource diaChar1Green = ImageSource.FromResource("HejSvenska4.Interface.1_7_Drop_r_Green.png");
        ImageSource diaChar1Red = ImageSource.FromResource("HejSvenska4.Interface.1_7_Drop_r_Red.png");
        ImageSource diaChar1Orange = ImageSource.FromResource("HejSvenska4.Interface.1_7_Drop_r_Orange.png");

        ImageSource diaChar2Gray = ImageSource.FromResource("HejSvenska4.Interface.BubblaRight_379_114px.png");
        ImageSource diaChar2Green = ImageSource.FromResource("HejSvenska4.Interface.1_7_Drop_Green.png");
        ImageSource diaChar2Red = ImageSource.FromResource("HejSvenska4.Interface.1_7_Drop_Red.png");
        ImageSource diaChar2Orange = ImageSource.FromResource("HejSvenska4.Interface.1_7_Drop_Orange.png");
        double actY = 100 * scale;

        for (int i = 0; i < pages[pageCount].dropObjects.Count; i++) {
            Image bubbla = new Image();
            // Only the exact text "left" gives a left bubble; any other char value, including a
            // differently cased one, gives a right bubble.
            if (pages[pageCount].dropObjects[i].dropType == "left")
            {
                Grid diaGrid = new Grid { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Fill, Margin = new Thickness(0, 0, 0, 0), ClassId="ch1" };
                diaGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                // A 7:2 split gives the bubble about 78% of the width and leaves the rest empty on
                // the side away from its speaker.
                diaGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
                diaGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

                bubbla.Source = diaChar1Gray;
                diaGrid.Children.Add(bubbla, 0, 0);

                mGrid.Children.Add(diaGrid);
                // TranslateTo moves the bubble to its row without awaiting; each bubble is 60
                // units below the one before, so with scale 1 they land at 100, 160, 220 and so
                // on.
                diaGrid.TranslateTo(0, actY);
            }
            else {
                Grid diaGrid = new Grid { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Fill, Margin = new Thickness(0, 0, 0, 0) };
                diaGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                diaGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                diaGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });

                bubbla.Source = diaChar2Gray;
                diaGrid.Children.Add(bubbla, 1, 0);

                mGrid.Children.Add(diaGrid);
                diaGrid.TranslateTo(0, actY);
            }
            actY += 60 * scale;
        }
    }

    async void addDrags() {
    }
    void checkMoveDrag()
    {   
    }

    void moveDrag() {
    }

    void sendBackDrag(Forms9Patch.Frame drObj) {
    }

    async void checkCorrect() {
    }

    void goNext() {
        // pageCount is not changed here, so it has to be advanced before this is called for the
        // next page to appear.
        if (pageCount < pages.Count) {
            setPage();
        }
        else {
            showNextEx();
        }
    }

    void playSound(string sUrl)
    {
        snd.IsVisible = false;
        // Plays from the URL; the snd image stays hidden until playback ends.
        player.Load(sUrl);
        player.Play();
        sndIsPlaying = true;
    }

    void OnPlaybackComplete(object sender, EventArgs e)
    {
        snd.IsVisible = true;
        sndIsPlaying = false;
    }

    O17Drag getDragArrObj(string dragId)
    {
        O17Drag retObj = null;
        return retObj;
    }

    void showNextEx() {
        ph.ShowPokal();
        bb.showNextBtn();
    }

    void helpClicked() {
    }

    protected override void OnAppearing()
    {
        innerW = Width;
        innerH = Height;
        // innerW_Scale uses a reference width of 1024, so a 768-wide page gives 0.75.
        innerW_Scale= innerW/1024;
        // The safe-area insets become the margin so no content goes under the notch or home
        // indicator on iOS.
        MainGrid.Margin = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<iOS>());
        initPart();
    }
}
}
