/*
 * Builds the app's main page, which reads themes and chapters from XML embedded in the assembly,
 * draws them as tappable icon grids and opens exercise pages as modal pages. Startup waits for
 * layout, works out a 1:2 grid area, then fills it with themes; tapping a theme loads its chapter
 * XML, and tapping a chapter starts at its first part. activeChap, activePart and
 * selectedTotalParts track position, and NextPart and sendBackToModel move it before reopening a
 * part. On Android the media folder is checked and, when missing or short of files, a zip is
 * downloaded and unzipped, with an overlay showing progress and a retry button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml.Linq;
using System.IO;
using System.Reflection;
using System.Globalization;
using Plugin.SimpleAudioPlayer;
using Octane.Xamarin.Forms.VideoPlayer;
using HejSvenska4.Parts;
using Xamarin.Essentials;

namespace HejSvenska4
{
    public partial class MainPage : ContentPage
    {
        //this xmlurl is the main url for xml in resources
        string xmlUrl = "HejSvenska4.Xmls.";

        /// <summary>
        /// Resolved when the field is initialised, before the constructor body runs. setPart uses
        /// it on Android to play a part's presound from a local file path.
        /// </summary>
        IPlaySimpleSound ipSS = DependencyService.Get<IPlaySimpleSound>();

        int totalChaps;
        /// <summary>
        /// Number of parts in the active chapter. The chapter tap handler and NextPart set it, and
        /// NextPart compares activePart against it to decide when to move to the next chapter.
        /// </summary>
        int selectedTotalParts;
        /// <summary>
        /// Zero-based index into Chaps of the chapter being worked through.
        /// </summary>
        int activeChap;
        /// <summary>
        /// Zero-based index into the active chapter's Parts list; setPart always opens the part at
        /// activeChap and activePart.
        /// </summary>
        int activePart;

        /// <summary>
        /// Factor from Globals.getScale that multiplies font sizes, margins and icon sizes so they
        /// follow the display.
        /// </summary>
        double scale;
        double innerW;
        /// <summary>
        /// Page size read once in getWandH after the startup delay.
        /// </summary>
        double innerH;
        double grW;
        /// <summary>
        /// Size of the 3-column by 6-row grid area that the theme and chapter screens are placed
        /// in, kept at a 1:2 width-to-height ratio.
        /// </summary>
        double grH;

        /// <summary>
        /// One recognizer shared by mail links; the handler reads the address from the tapped
        /// label's ClassId.
        /// </summary>
        TapGestureRecognizer nameLinkClicked;

        /// <summary>
        /// Themes parsed from teman.xml, rebuilt on every call to getThemesAsync; each Tema's myId
        /// is its position in this list as a string.
        /// </summary>
        List<Tema> teman;
        /// <summary>
        /// Chapters of the theme last opened, replaced by each openChapters call and indexed by
        /// activeChap.
        /// </summary>
        List<Chapter> Chaps;
        ISimpleAudioPlayer rightSnd;
        ISimpleAudioPlayer wrongSnd;
        /// <summary>
        /// Player reused for each part's presound on non-Android platforms; the right and wrong
        /// players are loaded once in the constructor.
        /// </summary>
        ISimpleAudioPlayer preSound;

        string platform;

        /// <summary>
        /// These three services are only resolved in checkAndroidDownload, so they stay null on
        /// other platforms.
        /// </summary>
        IDownloader downloader;
        IZipper zipper;
        IFileHelper ifh;

        string folderName;

        StackLayout dlFrame;
        Label lbl, lb2;
        /// <summary>
        /// Number of files the media folder must hold; a folder with fewer files is downloaded
        /// again.
        /// </summary>
        int NumOfMediaFiles;
        Button btnTryAgain;

        public MainPage()
        {
            InitializeComponent();
            NumOfMediaFiles = 500;
            // Publishes this page through Globals so other pages can call back into it.
            Globals.mp = this;
            totalChaps = 0;
            activeChap = 0;
            activePart = 0;
            var assembly = typeof(App).GetTypeInfo().Assembly;
            // The feedback sounds are read from embedded resources and loaded into their own
            // players once, so playRightSound and playWrongSound only need to call Play.
            Stream cs = assembly.GetManifestResourceStream("HejSvenska4.Interface.correct_v3.mp3");
            Stream nonsound = assembly.GetManifestResourceStream("HejSvenska4.Interface.wrong.mp3");
            rightSnd = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            rightSnd.Load(cs);
            wrongSnd = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            wrongSnd.Load(nonsound);
            preSound = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            var di = DeviceDisplay.MainDisplayInfo;
            Globals.mainW = (int)di.Width;
            Globals.mainH = (int)di.Height;
            Globals.mainDens = di.Density;
            Globals.colGreen = Color.FromHex("#90c83f");
            Globals.colOrange = Color.FromHex("#f5bf42");
            Globals.colRed = Color.FromHex("#ed5e2a");
            Globals.colGray = Color.FromHex("#e5e5e5");
            Globals.colBlue = Color.FromHex("#5f85c7");
            Globals.colModelBack = Color.FromHex("#ebe6d9");
            Globals.colOvnBack = Color.FromHex("#ae9b9a");
            Globals.colDrag = Color.FromHex("#e8ddc8");
            Globals.mainFont = "Poppins-Regular";
            Globals.showGoBack = false;

            platform = DeviceInfo.Platform.ToString();
            Globals.isAndroid = false;
            // The platform name is kept as a string, and the Android check is done again in
            // several places by comparing against it or through Globals.isAndroid.
            if (platform == "Android")
            {
                Globals.isAndroid = true;
            }
            
            scale = Globals.getScale();

            // The tapped label's ClassId holds the mail address, so the handler builds a mailto
            // URI from it.
            nameLinkClicked = new TapGestureRecognizer();
            nameLinkClicked.Tapped += (s, e) =>
            {
                var mail = (s as Label).ClassId;
                Device.OpenUri(new Uri("mailto:" + mail));
            };

            // Not awaited: getWandH is async void, so the constructor returns at once and the
            // first screen is built after its delay.
            getWandH();
        }

        /// <summary>
        /// Waits one second so the page has been laid out before Width and Height are read; before
        /// layout Xamarin.Forms reports them as -1. It then fits a 1:2 area into the page and
        /// builds the theme screen.
        /// </summary>
        private async void getWandH()
        {
            try
            {
                // An exception from the delay is caught and ignored, so the sizing below still
                // runs.
                await Task.Delay(1000);
            }
            catch (Exception ex)
            {
            }
            innerW = this.Width;
            innerH = this.Height;
            
            // The grid is first made as tall as the page, with a width of half the height.
            // Example: a 360 by 800 page gives grW 400; that is wider than 360, so grW becomes 360
            // and grH 720.
            grW = (innerH / 6) * 3;
            grH = innerH;
            if(grW > innerW)
            {
                grW = innerW;
                grH = (grW / 3) * 6;
            }
            // Not awaited; getThemesAsync is async void.
            getThemesAsync();
        }

        /// <summary>
        /// Clears mainSt and rebuilds the theme screen: a logo row, up to twelve theme icons in
        /// rows 1 to 4, an info panel and a bottom contact bar, all inside a stack sized grW by
        /// grH. The back button on the chapter screen calls it again, so on Android the media check
        /// at its end runs each time the user returns here.
        /// </summary>
        public async void getThemesAsync()
        {
            mainSt.Children.Clear();

            var gr_tap = new TapGestureRecognizer();
            // The tapped image's ClassId is a theme's myId. The theme's src names the chapter XML
            // resource, and its alpha icon is stored in Globals.backIcon before the chapters open.
            gr_tap.Tapped += (s, e) =>
            {
                var src = "";
                var t_img = s as Image;
                Tema t = GetSelectedTema(t_img.ClassId);
                src = t.src;
                Globals.backIcon = t.alphaIco;
                openChapters(src);
            };

            Grid themes = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Gray,
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            // Six equal rows and three equal columns; with a 1:2 area each cell comes out square.
            themes.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            themes.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            themes.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            themes.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            themes.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            themes.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            themes.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            themes.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            themes.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            Frame topF = new Frame() { BackgroundColor = Color.Gray, Padding = 0, Margin = 0, HasShadow = false };
            Image img1 = new Image
            {
                Source = ImageSource.FromResource("HejSvenska4.Interface.top_logo_mobile2.jpg")
            };
            topF.Content = img1;
            themes.Children.Add(topF, 0, 0);
            // Row 0 holds the logo across all three columns.
            Grid.SetColumnSpan(topF, 3);

            // Each child of the root element becomes one Tema; every child needs namn, ico, src,
            // alpha_ico and isActive elements, or reading Value throws.
            var t_doc = XDocument.Parse(GetResourceTextFile("teman.xml"));
            teman = new List<Tema>();
            
            int no = 0;
            foreach (XElement a in t_doc.Elements().First().Elements())
            {
                Tema tema = new Tema();
                tema.namn = a.Element("namn").Value;
                tema.ico = a.Element("ico").Value;
                tema.src = a.Element("src").Value;
                tema.alphaIco = a.Element("alpha_ico").Value;
                tema.isActive = a.Element("isActive").Value;
                tema.myId = no.ToString();
                teman.Add(tema);
                no++;
            }

            // Twelve cells always fill rows 1 to 4, and cells past the number of themes stay as
            // empty dark frames. Example: i = 4 goes to column 1 of row 2, and i = 11 to column 2
            // of row 4.
            int row = 1;
            int col = 0;
            for (int i = 0; i <= 11; i++)
            {
                Frame tf = new Frame
                {
                    BackgroundColor = Color.FromHex("#4f4f4f"),
                    HasShadow = false,
                    CornerRadius = 0,
                    Padding = 0
                };
                if (i < teman.Count)
                {
                    String picUrl = "";
                    // On Android the icon is referenced by its bare name, while other platforms
                    // load it from the Theme_Icons folder inside the media folder.
                    if (platform=="Android")
                    {
                        picUrl = teman[i].ico;
                    } else
                    {
                        picUrl = "Hej4_Media/Theme_Icons/" + teman[i].ico;
                    }

                    Image theme_icons = new Image() { Source = picUrl };
                    // Only themes whose isActive is "1" get the tap handler; the others are shown
                    // at 40% opacity and do nothing when tapped.
                    if (teman[i].isActive=="1")
                    {
                        theme_icons.GestureRecognizers.Add(gr_tap);
                    } else
                    {
                        theme_icons.Opacity = 0.4;
                    }
                    
                    theme_icons.ClassId = teman[i].myId;
                    tf.Content = theme_icons;
                }
                themes.Children.Add(tf, col, row);
                col++;
                if (col > 2)
                {
                    col = 0;
                    row++;
                }
            }

            //infoness
            double side_m = 10 * scale;
            double bot_m = 10 * scale;
            StackLayout infoSbg = new StackLayout() { BackgroundColor = Color.FromHex("#414258") };

            Grid iG = new Grid() { VerticalOptions = LayoutOptions.FillAndExpand };
            StackLayout iSt = new StackLayout { HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.EndAndExpand, Margin = new Thickness(0, 0, side_m, bot_m) };

            // One handler serves the three info labels, and each label's ClassId selects what
            // InfoPage shows.
            TapGestureRecognizer gt = new TapGestureRecognizer();
            gt.Tapped += (s, e) =>
            {
                var s_nr = (s as Label).ClassId;
                Navigation.PushModalAsync(new InfoPage(s_nr));
            };
            Image info_icon = new Image() { Source = ImageSource.FromResource("HejSvenska4.Interface.info.png") };
            info_icon.VerticalOptions = LayoutOptions.Start;
            info_icon.HorizontalOptions = LayoutOptions.Start;
            info_icon.HeightRequest = 30 * scale;
            info_icon.WidthRequest = 30 * scale;
            info_icon.Margin = new Thickness(side_m, bot_m, 0, 0);

            Label iLbl = new Label { Text = "Innehåll i Hejsvenska 4", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.End, TextColor = Color.White, FontSize = 14 * scale, FontAttributes = FontAttributes.Bold, TextDecorations = TextDecorations.Underline, ClassId = "innehall", Margin = new Thickness(0, 0, 0, 5 * scale) };
            Label aom = new Label { Text = "Om learn.example", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.End, TextColor = Color.White, FontSize = 14 * scale, FontAttributes = FontAttributes.Bold, TextDecorations = TextDecorations.Underline, ClassId = "info", Margin = new Thickness(0, 0, 0, 5 * scale) };
            Label arb = new Label { Text = "Arbeta med learn.example", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.End, TextColor = Color.White, FontSize = 14 * scale, FontAttributes = FontAttributes.Bold, TextDecorations = TextDecorations.Underline, ClassId = "arbeta", Margin = new Thickness(0, 0, 0, 0) };

            iG.Children.Add(info_icon);
            iSt.Children.Add(iLbl);
            iSt.Children.Add(aom);
            iSt.Children.Add(arb);
            iG.Children.Add(iSt);
            infoSbg.Children.Add(iG);

            iLbl.GestureRecognizers.Add(gt);
            aom.GestureRecognizers.Add(gt);
            arb.GestureRecognizers.Add(gt);
            // The info panel is added after the theme frames and is placed in row 4 over columns 1
            // and 2, so it sits on top of the last two theme cells.
            themes.Children.Add(infoSbg, 1, 4);
            Grid.SetColumnSpan(infoSbg, 2);
            //infoness END

            Grid botGr = new Grid()
            {
                BackgroundColor = Color.Gray,
                Padding = 0,
                Margin = 0
            };
            // Row 5 holds the bottom bar across all three columns.
            addBottomText(botGr);
            themes.Children.Add(botGr, 0, 5);
            Grid.SetColumnSpan(botGr, 3);

            //main stack for groes
            StackLayout mainGrStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = grW,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = grH
            };

            mainGrStack.Children.Add(themes);
            mainSt.Children.Add(mainGrStack);

            // A short pause after the screen is built before the Android media check starts; a
            // failing delay is ignored.
            try
            {
                await Task.Delay(500);
            }
            catch (Exception ex)
            {
            }
            if (DeviceInfo.Platform.ToString() == "Android")
            {
                checkAndroidDownload();
            }
      }
        /// <summary>
        /// Scans every theme and returns the last one whose myId equals id, or null when none does.
        /// Because myId is the list index, at most one matches.
        /// </summary>
        public Tema GetSelectedTema(String id)
        {
            Tema res = null;
            for(int i = 0; i < teman.Count; i++)
            {
                if (id == teman[i].myId)
                {
                    res = teman[i];
                }
            }

            return res;
        }
        /// <summary>
        /// Collects the text of every descendant element named tag, skipping empty text and text
        /// containing "interface/", and returns the values with duplicates removed, in order of
        /// first appearance.
        /// </summary>
        private List<string> addToList(XDocument doc, string tag)
        {
            var values = new List<string>();
            IEnumerable<XElement> elements =
                from c in doc.Descendants(tag)
                select c;

            

            foreach (var element in elements)
            {
                if(element.Value!="" && !element.Value.Contains("interface/"))
                {
                    values.Add(element.Value);
                }                
            }
            var uniqueValues = values.Distinct().ToList();

            return uniqueValues;
        }

        /// <summary>
        /// Parses the theme's chapter XML, rebuilds Chaps from its kapitel elements and shows one
        /// icon per chapter. The root must have a main_folder element, which sets
        /// Globals.mainFolder, the folder used for media paths on non-Android platforms.
        /// </summary>
        private void openChapters(string chXml)
        {
            XDocument data = XDocument.Parse(GetResourceTextFile(chXml));
            Chaps = new List<Chapter>();
           
            mainSt.Children.Clear();

            var back_gr = new TapGestureRecognizer();
            // The back icon rebuilds the theme screen, which also re-parses teman.xml.
            back_gr.Tapped += (s, e) =>
            {
                getThemesAsync();
            };

            var part_gr = new TapGestureRecognizer();
            // The chapter icon's ClassId is its index in Chaps. Tapping it sets that chapter as
            // active, resets to its first part and opens it.
            part_gr.Tapped += (s, e) =>
            {
                int no = Int32.Parse((s as Image).ClassId);
                selectedTotalParts = Chaps[no].Parts.Count;
                activeChap = no;
                activePart = 0;
                
                setPart();
            };

            Grid chs = new Grid {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Gray,
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            chs.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            chs.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            chs.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            chs.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            chs.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            chs.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            chs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            chs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            chs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            Frame topF = new Frame() { BackgroundColor = Color.Gray, Padding = 0, Margin = 0, HasShadow = false };
            Image img1 = new Image
            {
                Source = ImageSource.FromResource("HejSvenska4.Interface.top_logo_mobile2.jpg")
            };
            topF.Content = img1;
            chs.Children.Add(topF, 0, 0);
            Grid.SetColumnSpan(topF, 3);

            // The back icon takes column 0 of row 1, which is why chapter placement below starts
            // at column 1.
            Image backImg = new Image() { Source = ImageSource.FromResource("HejSvenska4.Interface.ico_back2.png") };
            backImg.GestureRecognizers.Add(back_gr);
            chs.Children.Add(backImg, 0, 1);

            Globals.mainFolder = data.Root.Element("main_folder").Value;

            
            if(platform=="Android")
            {
                Globals.mediaUrl = ifh.GetLocalFilePath(folderName ?? "");
                Globals.mediaUrl = "";
            } else
            {
                Globals.mediaUrl = "Hej4_Media/" + Globals.mainFolder + "/";
            }
            

            int chap_no = 0;
            int ro = 1;
            int co = 1;
            // Every part element under a chapter needs namn, typ, showHint and class elements.
            // classSpecs is kept as an XElement and later handed unchanged to the part's page.
            foreach (XElement chap in data.Descendants("kapitel"))
            {
                Chapter ctemp = new Chapter();
                ctemp.chp_namn = chap.Element("chp_namn").Value;
                ctemp.chp_ico = chap.Element("chp_ico").Value;
                ctemp.Parts = new List<Part>();

                foreach (XElement part in chap.Descendants("part"))
                {
                    Part ptemp = new Part();
                    ptemp.namn = part.Element("namn").Value;
                    ptemp.typ = part.Element("typ").Value;
                    ptemp.showHint = part.Element("showHint").Value;
                    ptemp.class_type = part.Element("class").Value;
                    ptemp.classSpecs = part.Element("classSpecs");
                    ctemp.Parts.Add(ptemp);
                }

                // Non-Android icons come from chp_icons under the theme's main folder; on Android
                // the local path is built without main_folder.
                var chpIco = chap.Element("chp_ico").Value;
                var chpIcoUrl = "Hej4_Media/" + Globals.mainFolder + "/chp_icons/" + chpIco;
                if(Globals.isAndroid)
                {
                    chpIcoUrl = ifh.GetLocalFilePath("Hej4_Media/" + chpIco);
                }
                Image chps_icons = new Image { Source = chpIcoUrl, Aspect = Aspect.Fill };
                chps_icons.ClassId = chap_no.ToString();
                chps_icons.GestureRecognizers.Add(part_gr);

                // Placement starts at column 1 of row 1 and wraps after column 2. Example: chapter
                // 0 goes to (1,1), chapter 1 to (2,1), chapter 2 to (0,2).
                chs.Children.Add(chps_icons, co, ro);
                co++;
                if (co > 2)
                {
                    co = 0;
                    ro++;
                }
                chap_no++;
                Chaps.Add(ctemp);
            }

            StackLayout mainGrStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = grW,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = grH
            };
            mainGrStack.Children.Add(chs);
            mainSt.Children.Add(mainGrStack);
        }
        
        /// <summary>
        /// Opens the part at activeChap and activePart. It sets Globals.partName, showHint and
        /// showGoBack from the part data, plays a presound if classSpecs has one, then passes the
        /// upper-cased class prefix to openPart. showHint must be an integer string, or Int32.Parse
        /// throws.
        /// </summary>
        private void setPart()
        {
            Globals.partName = "";
            var pType = Chaps[activeChap].Parts[activePart].class_type;
            var psp = Chaps[activeChap].Parts[activePart].classSpecs;
            int sh = Int32.Parse(Chaps[activeChap].Parts[activePart].showHint);
            Globals.partName = Chaps[activeChap].Parts[activePart].namn;
            Globals.showHint = false;
            Globals.showGoBack = false;
            // Any value above zero turns the hint on; zero or a negative value leaves it off.
            if (sh > 0)
            {
                Globals.showHint = true;
            }
            //pres lyd først hvis den findes
            if (psp.Elements("presound").Any())
            {
                var prs = psp.Element("presound").Value;
                // On Android the presound goes through the platform sound service using the local
                // file path. Elsewhere the shared preSound player is loaded from the theme's snds
                // folder and played at once.
                if (Globals.isAndroid)
                {
                    String path = ifh.GetLocalFilePath("Hej4_Media/" + prs);
                    ipSS.initPlayers(path);
                } else
                {
                    preSound.Load("Hej4_Media/" + Globals.mainFolder + "/snds/" + prs);
                    preSound.Play();
                }
                
            }
            //goBack true/false
            if (psp.Elements("goBack").Any() && psp.Element("goBack").Value=="1")
            {
                Globals.showGoBack = true;
            }


            //typex er BILDSPO ... så trækker vi ordet afte "." og tager kun forstavelsen
            pType = pType.Split('.')[0];
            //laver det helt til uppercase
            pType = pType.ToUpper(CultureInfo.CurrentCulture);
            // Example: a class of "m7c.xml" splits to "m7c" and becomes "M7C", which openPart maps
            // to the M7c page.
            Globals.partType = pType;
            openPart(pType, psp);
        }

        /// <summary>
        /// Closes the current part page without animation and reopens the first part of the same
        /// chapter.
        /// </summary>
        public void sendBackToModel()
        {
            activePart = 0;
            Navigation.PopModalAsync(false);
            setPart();
        }

        public void playRightSound()
        {
            rightSnd.Play();
        }

        public void playWrongSound()
        {
            wrongSnd.Play();
        }

        /// <summary>
        /// Fills the bottom bar: a background image with a stack of contact labels laid over it in
        /// the same grid cell.
        /// </summary>
        private void addBottomText(Grid gr)
        {
            Image img1 = new Image
            {
                Source = ImageSource.FromResource("HejSvenska4.Interface.bottomPlatta_3_rows.jpg")
            };
            gr.Children.Add(img1);

            StackLayout top = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            gr.Children.Add(top);

            // Device.OnPlatform takes its values in iOS, Android, Windows Phone order, so Georgia
            // is used on iOS and Droid Sans Mono on Android.
            string setFont = Device.OnPlatform<string>("Georgia", "Droid Sans Mono", "Comic Sans MS");
            Label l1 = new Label { Text = "Hej svenska, Draridex.se", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, TextColor = Color.White, FontFamily = setFont, FontAttributes = FontAttributes.Bold, FontSize = 16 * scale, Margin = new Thickness(10 * scale, 10 * scale, 0, 0) };

            Label l6 = new Label { Text = "Kontakt:", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.EndAndExpand, TextColor = Color.White, FontSize = 16 * scale, Margin = new Thickness(10 * scale, 0, 0, 0), FontFamily = setFont, FontAttributes = FontAttributes.Bold };

            Label l7 = new Label { Text = "draridex", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End, TextColor = Color.White, FontSize = 11 * scale, Margin = new Thickness(10 * scale, 0, 0, 20*scale), FontAttributes = FontAttributes.Bold, TextDecorations = TextDecorations.Underline, ClassId = "kontakt@mail.example" };
            // The label's ClassId carries the mail address that the shared recognizer opens.
            l7.GestureRecognizers.Add(nameLinkClicked);
            top.Children.Add(l1);
            top.Children.Add(l6);
            top.Children.Add(l7);
        }
        /// <summary>
        /// Maps a part type code to its page and pushes it as a modal page without animation. A
        /// code that matches none of the branches pushes nothing. Some codes share a page class:
        /// O5B opens O5, O15 opens O12 and O20 opens O13.
        /// </summary>
        private void openPart(string type, XElement specs)
        {
            if (type == "M1")
            {
                Navigation.PushModalAsync(new Parts.M1(specs),false);
            }
            if (type == "M2")
            {
                Navigation.PushModalAsync(new Parts.M2(specs), false);
            }
            if (type == "M3")
            {
                Navigation.PushModalAsync(new Parts.M3(specs), false);
            }
            if (type == "M4")
            {
                Navigation.PushModalAsync(new Parts.M4(specs), false);
            }
            if (type == "M6")
            {
                Navigation.PushModalAsync(new Parts.M6(specs), false);
            }
            if (type == "M7")
            {
                Navigation.PushModalAsync(new Parts.M7(specs), false);
            }
            if (type == "M7C")
            {
                Navigation.PushModalAsync(new Parts.M7c(specs), false);
            }
            if (type == "M9")
            {
                Navigation.PushModalAsync(new Parts.M9(specs), false);
            }
            if (type == "M10")
            {
                Navigation.PushModalAsync(new Parts.M10(specs), false);
            }

            if (type == "O1")
            {
                Navigation.PushModalAsync(new Parts.O1(specs), false);
            }
            if (type == "O2")
            {
                Navigation.PushModalAsync(new Parts.O2(specs), false);
            }
            if (type == "O3")
            {
                Navigation.PushModalAsync(new Parts.O3(specs), false);
            }
            if (type == "O4")
            {
                Navigation.PushModalAsync(new Parts.O4(specs), false);
            }
            if (type == "O4B")
            {
                Navigation.PushModalAsync(new Parts.O4b(specs), false);
            }
            if (type == "O4C")
            {
                Navigation.PushModalAsync(new Parts.O4c(specs), false);
            }

            if (type == "O5")
            {
                Navigation.PushModalAsync(new Parts.O5(specs), false);
            }
            if (type == "O5B")
            {
                Navigation.PushModalAsync(new Parts.O5(specs), false);
            }
            if (type == "O6")
            {
                Navigation.PushModalAsync(new Parts.O6(specs), false);
            }

            if (type == "O7")
            {
                Navigation.PushModalAsync(new Parts.O7(specs), false);
            }
            if (type == "O8")
            {
                Navigation.PushModalAsync(new Parts.O8(specs), false);
            }
            if (type == "O9")
            {
                Navigation.PushModalAsync(new Parts.O9(specs), false);
            }
            if (type == "O10")
            {
                Navigation.PushModalAsync(new Parts.O10(specs), false);
            }
            if (type == "O11")
            {
                Navigation.PushModalAsync(new Parts.O11(specs), false);
            }
            if (type == "O12")
            {
                Navigation.PushModalAsync(new Parts.O12(specs), false);
            }
            if (type == "O13")
            {
                Navigation.PushModalAsync(new Parts.O13(specs), false);
            }
            if (type == "O14")
            {
                Navigation.PushModalAsync(new Parts.O14(specs), false);
            }
            if (type == "O14B")
            {
                Navigation.PushModalAsync(new Parts.O14b(specs), false);
            }
            if (type == "O15")
            {
                Navigation.PushModalAsync(new Parts.O12(specs), false);
            }
            if (type == "O15B")
            {
                Navigation.PushModalAsync(new Parts.O15b(specs), false);
            }
            if (type == "O17")
            {
                Navigation.PushModalAsync(new Parts.O17(specs), false);
            }
            if (type == "O18A")
            {
                Navigation.PushModalAsync(new Parts.O18a(specs), false);
            }
            if (type == "O19")
            {
                Navigation.PushModalAsync(new Parts.O19(specs), false);
            }
            if (type == "O19C")
            {
                Navigation.PushModalAsync(new Parts.O19c(specs), false);
            }
            if (type == "O20")
            {
                Navigation.PushModalAsync(new Parts.O13(specs), false);
            }
            if (type == "O22")
            {
                Navigation.PushModalAsync(new Parts.O22(specs), false);
            }
            if (type == "O23")
            {
                Navigation.PushModalAsync(new Parts.O23(specs), false);
            }
            if (type == "O24")
            {
                Navigation.PushModalAsync(new Parts.O24(specs), false);
            }
            if (type == "O25")
            {
                Navigation.PushModalAsync(new Parts.O25(specs), false);
            }
        }
        

        /// <summary>
        /// Reads an embedded text resource whose name is xmlUrl plus filename. Example: "teman.xml"
        /// is read from "HejSvenska4.Xmls.teman.xml". If no resource has that name, the stream is
        /// null and the StreamReader constructor throws.
        /// </summary>
        public string GetResourceTextFile(string filename)
        {
            string result = string.Empty;

            using (Stream stream = this.GetType().Assembly.
                       GetManifestResourceStream(xmlUrl + filename))
            {
                using (var sr = new StreamReader(stream))
                {
                    result = sr.ReadToEnd();
                }
            }
            return result;
        }

        /// <summary>
        /// Closes the topmost modal page without animation and leaves the chapter and part position
        /// as it is.
        /// </summary>
        public void PopPart()
        {
            Navigation.PopModalAsync(false);
        }

        /// <summary>
        /// Closes the current part page and advances. Example: in a chapter of 3 parts, activePart
        /// 2 becomes 3, which is not below 3, so the next chapter opens at part 0. After the last
        /// part of the last chapter nothing is opened, and the chapter screen stays visible.
        /// </summary>
        public void NextPart()
        {
            Navigation.PopModalAsync(false);

            activePart++;
            if (activeChap + 1 == Chaps.Count && activePart >= selectedTotalParts)
            {
            }
            else
            {
                if (activePart >= selectedTotalParts)
                {
                    activeChap++;
                    activePart = 0;
                    selectedTotalParts = Chaps[activeChap].Parts.Count;
                }
                setPart();
            }
        }

        /// <summary>
        /// Android only. It resolves the download, unzip and file services, then starts a download
        /// if the media folder is missing or holds fewer than NumOfMediaFiles files. A complete
        /// folder starts nothing.
        /// </summary>
        public async void checkAndroidDownload()
        {
            folderName = "Hej4_Media";
            downloader = DependencyService.Get<IDownloader>();
            zipper = DependencyService.Get<IZipper>();
            ifh = DependencyService.Get<IFileHelper>();

            if (ifh.FolderExist(folderName)==true)
            {
                var numOfFiles = ifh.getNumOfFiles(folderName);
                if (numOfFiles < NumOfMediaFiles)
                {
                    startDownload(folderName);
                }
            } else
            {
                // A missing folder waits half a second before the download begins.
                await Task.Delay(500);
                startDownload(folderName);
            }
        }

        /// <summary>
        /// Adds a full-size overlay to TheMainG with a status label and a hidden retry button, then
        /// starts the zip download into folderName. The page itself is passed to the downloader.
        /// </summary>
        public async void startDownload(string folderName)
        {
            var filesUrl = @"https://learn.example/Zippar/Hej4_Media.zip";

            dlFrame = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#575781")
            };

            // TextType is Html so the bold, italic and line-break tags in the failure message are
            // rendered.
            lbl = new Label { Text = "Hello", TextColor = Color.White, FontSize = 18 * scale, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.CenterAndExpand, TextType = TextType.Html, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, Margin=new Thickness(50, 0, 50, 0)};
            btnTryAgain = new Button { Text = "Försök igen", Padding = new Thickness(10, 5, 10, 5), Margin = new Thickness(50, 0, 50, 10) };
            btnTryAgain.IsVisible = false;
            // The retry button starts a new download through downloadAgain and stays hidden until
            // downloadFinished catches an error.
            btnTryAgain.Clicked += tryAgainClicked;
            dlFrame.Children.Add(lbl);
            dlFrame.Children.Add(btnTryAgain);
            TheMainG.Children.Add(dlFrame);

            lbl.Text = "Börjar hämta Media";
            await Task.Delay(500);
            downloader.DownloadZip(filesUrl, folderName, this);
        }

        /// <summary>
        /// Reuses the overlay from startDownload. It hides the retry button and sets the label back
        /// to the 18-point size, since the failure message uses 14, then starts the same download
        /// again. It relies on startDownload having run first, because lbl and btnTryAgain are
        /// created there.
        /// </summary>
        public async void downloadAgain()
        {
            var filesUrl = @"https://learn.example/Zippar/Hej4_Media.zip";
            btnTryAgain.IsVisible = false;
            lbl.FontSize = 18 * scale;
            lbl.Text = "Börjar hämta Media";
            await Task.Delay(500);
            downloader.DownloadZip(filesUrl, folderName, this);
        }
        void tryAgainClicked(object sender, System.EventArgs args)
        {
            downloadAgain();
        }

        /// <summary>
        /// Replaces the overlay's status text; the text is read as HTML.
        /// </summary>
        public void updateLabel(String str)
        {
            lbl.Text = str;
        }

        /// <summary>
        /// After a one-second wait, unzips the downloaded media into folderName and hides the
        /// overlay. If unzipping throws, the overlay stays and shows a message with the exception
        /// text and the retry button.
        /// </summary>
        public async void downloadFinished()
        {
            await Task.Delay(1000);
            try
            {
                zipper.unZipMe(folderName, this);
                dlFrame.IsVisible = false;
            }
            catch (Exception e)
            {
                lbl.FontSize = 14 * scale;
                var str = "<b>Kunde inte hämta mediafilerna!</b><br /><br />";
                str += "Detta kan bero på att internetkopplingen<br />tappades under tiden.<br />";
                str += "Du kan försöka klicka på knappen <br />'Försök igen' nedanför.<br /><br />";
                str += "Om det inte hjälper kan det vara för <br />lite plats på telefonen.<br />Stäng i så fall appen, ta bort några stora filer<br />och försök sedan starta appen igen.";
                str += "<br /><br /><i>ErrorCode:" + e.Message +" </i>";
                updateLabel(str);
                

                btnTryAgain.IsVisible = true;
            }
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

    }
}
