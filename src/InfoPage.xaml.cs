/*
 * Shows one of three fixed Swedish information texts on a page that is closed by popping the modal
 * stack. The constructor takes a selector string, picks a branch, and fills two labels: lblTitl
 * gets a plain title and lblCont gets one HTML-formatted string built by repeated concatenation.
 * The exit handler removes the page from the modal navigation stack. Each time the page appears,
 * the margin of the stMain layout is set to the iOS safe-area insets. All three controls come from
 * the XAML side of this partial class and exist only after InitializeComponent has run.
 */
using System;
using Xamarin.Forms;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace HejSvenska4
{
    public partial class InfoPage : ContentPage
    {

        /// <summary>
        /// The type argument selects the content. "info" gives the about text and "innehall" gives
        /// the table of contents. Any other value, including null, an empty string or a differently
        /// cased word such as "Info", falls through to the third branch about working with the
        /// tool. Each branch ends by assigning its finished string to lblCont, so the label is
        /// written exactly once per construction.
        /// </summary>
        public InfoPage(string type)
        {
            // This must stay the first statement. It creates the named controls lblTitl, lblCont
            // and stMain from the XAML, and touching any of them earlier would hit a null field
            // and throw.
            InitializeComponent();

            // String == compares by value, ordinally and case-sensitively. A null type does not
            // throw here; it simply fails both tests and reaches the else branch.
            if (type == "info")
            {
                // Titles are plain text, while the body below carries HTML tags. The tags only act
                // as formatting if lblCont is configured to interpret HTML; a plain-text label
                // would show them literally.
                lblTitl.Text = "Om hejsvenska.se";
                // The about text is an unordered list with one li element per paragraph, so each
                // paragraph gets its own bullet.
                string s = "<ul>";
                // Each item ends with a br element inside the li, which adds a blank line after
                // the paragraph and spaces the bullets apart on screen.
                s = s + "<li>Hejsvenska.se förvaltas av länsstyrelsen i Västra Götalands län genom informationsverige.se – guiden till svenska samhället. Malmö Stad har överlämnat verktyget hejsvenska.se till Länsstyrelsen i Västra Götalands län så att det ska fortsätta vara tillgängligt i hela Sverige.<br /></li>";
                s = s + "<li>De som utvecklat det pedagogiska innehållet i Hejsvenska heter Eva Lindqvist och Sara Nyberg. De är legitimerade sfi-lärare och arbetar på Komvux Malmö Sfi. Eva har arbetat med sfi sedan 1992 och arbetar sedan 2014 som förstelärare. Sara har arbetat med sfi sedan 2019. Design och grafik till Hejsvenska är utvecklat av Formstudion..<br /></li>";
                s = s + "<li>Hejsvenska 1, webb finansierades av Skolverket och de tillhörande apparna av Länsstyrelsen i Västra Götalands län. Hejsvenska 2 finansierades av Asyl-, migrations- och integrationsfonden (AMIF) och Malmö stad.  Hejsvenska 3-4 finansieras av Eu/Europeiska Socialfonden och Malmö stad.<br /></li>";
                s = s + "<li>Hejsvenska uppstod 2013 då Eva och hennes dåvarande kollega Karin Holm, upplevde ett behov av att tillhandahålla fler träningsmöjligheter för sina icke läs- och skrivkunniga elever. De ville ge eleverna en digital möjlighet att laborera med språket, träna ordkunskap och sin läs- och skrivförmåga flexibelt under och efter skoltid.<br /></li>";
                s = s + "<li>Hejsvenska är på inget vis ett försök till distansutbildning utan just en möjlighet för användarna att fortsätta träna språkligt så mycket som möjligt på ett sätt som är flexibelt och möjligt att individanpassa. Verktyget ska ge möjlighet till språkträning både inom och utom skolverksamhet.<br /></li>";
                s = s + "<li>•\tMålet är att tillhandahålla digitala verktyg med ett funktionellt språk och därför stannar verktyget aldrig på ordnivå utan bygger vidare till fraser. De olika momenten inom varje område börjar alltid med minst en modell som man ska lyssna på och som man uppmanas att säga efter. Därefter följer ett antal övningar; olika i antal efter vad som ska tränas. Verktygen ska vara så lättnavigerade som möjligt.<br /></li>";
                s = s + "<li>•\tVad gäller läs- och skrivinlärning tränar man alltid med ordens och frasernas betydelse innan man arbetar med läs- och skrivmoment.<br /></li>";
                s = s + "</ul>";
                // The full markup is assigned in a single step after all concatenation is done, so
                // the label never renders a partly built list.
                lblCont.Text = s;
            }
            else if (type == "innehall")
            {
                // This branch lists the contents of the fourth part as ten themes. Each theme is a
                // bold heading line followed by its own ordered list.
                lblTitl.Text = "Innehåll i Hejsvenska 4";
                // The string starts with the first theme's heading. Every later heading is
                // appended the same way after a spacing break, so theme sections follow one
                // uniform pattern: heading, ol, items, closing ol, br.
                string s = "<b>Tema 1, Fritid</b><br />";
                // A new ol is opened per theme, so item numbering restarts at 1 under each heading
                // rather than running on across the whole page.
                s = s + "<ol>";
                s = s + "<li><b>Föreningsliv</b></li>";
                // Inside an item, the bold part is the exercise title and any text after a br is a
                // sub-line for the same numbered entry. This item shows two lines under one
                // number, not two numbers.
                s = s + "<li><b>Varför är det bra att vara med i en förening?</b><br>perfekt/preteritum<br></li>";
                s = s + "<li><b>Hörförståelse</b><br>Ordföljd<br></li>";
                s = s + "<li><b>Faktatext: Allemansrätten</b><br>Rättigheter och skyldigheter<br>Bisatsinledare<br></li>";
                s = s + "<li><b>På biblioteket</b></li>";
                s = s + "<li><b>Diagram</b></li>";
                s = s + "<li><b>Ett formellt brev</b></li>";
                s = s + "<li><b>Intro pluskvamperfekt</b></li>";
                s = s + "<li><b>Fritid med barn</b></li>";
                s = s + "<li><b>Brev med tips och råd</b></li>";
                s = s + "<li><b>Hörförståelse: Sociala medier</b></li>";
                s = s + "</ol>";
                // This break between the closing ol and the next bold heading separates the theme
                // sections visually. Removing it would pack each heading directly under the
                // previous list.
                s = s + "<br />";
                s = s + "<b>Tema 2, Ekonomi</b><br />";
                s = s + "<ol>";
                s = s + "<li><b>Annons</b></li>";
                s = s + "<li><b>Sms: Svara på annons</b></li>";
                s = s + "<li><b>Kortsvar</b></li>";
                s = s + "<li><b>Garanti, ångerrätt och kredit</b></li>";
                s = s + "<li><b>Inkasso och Kronofogden</b></li>";
                s = s + "<li><b>Brev med tips och råd</b><br>Diktamen</li>";
                s = s + "<li><b>Att i infinitivfras</b></li>";
                s = s + "<li><b>Karensdag, sjukpenning och pension</b></li>";
                s = s + "<li><b>Deklarera</b></li>";
                s = s + "<li><b>Prata om deklaration</b></li>";
                s = s + "<li><b>Hörförståelse: Om jag vann en miljon</b></li>";
                s = s + "</ol>";
                s = s + "<br />";
                s = s + "<b>Tema 3, Arbetsliv</b><br />";
                s = s + "<ol>";
                s = s + "<li><b>CV</b></li>";
                s = s + "<li><b>Personligt brev</b><br>Egenskaper</li>";
                s = s + "<li><b>Intervju</b><br>Kontakter<br></li>";
                s = s + "<li><b>Partikelverb</b></li>";
                s = s + "<li><b>Anställningsavtal</b></li>";
                s = s + "<li><b>Kollektivavtal</b></li>";
                s = s + "<li><b>A-kassa</b><br>Strejk</li>";
                s = s + "<li><b>Arbetsmiljö</b></li>";
                // An item can carry several sub-lines. Here three br-separated lines share a
                // single number, because the number comes only from the li element.
                s = s + "<li><b>Berätta om nuvarande jobb</b><br>Berätta om tidigare jobb<br>Futurum preteriti</li>";
                s = s + "<li><b>Svartjobb</b></li>";
                s = s + "<li><b>Diagram</b></li>";
                s = s + "<li><b>Hörförståelse: Mitt drömjobb</b><br>Diktamen</li>";
                s = s + "</ol>";
                s = s + "<br />";
                s = s + "<b>Tema 4, Familj och relationer</b><br />";
                s = s + "<ol>";
                s = s + "<li><b>Pappaledighet</b></li>";
                s = s + "<li><b>Hörförståelse: Pappaledighet</b></li>";
                s = s + "<li><b>Samtal barn och förälder</b></li>";
                s = s + "<li><b>Inte i bisats</b></li>";
                s = s + "<li><b>Sms mellan föräldrar</b></li>";
                s = s + "<li><b>Vuxentid</b></li>";
                s = s + "<li><b>Konditionalis</b></li>";
                s = s + "<li><b>Berätta om en partner</b><br>Delad vårdnad och ensam vårdnad<br></li>";
                s = s + "<li><b>Adjektiv i bestämd form </b></li>";
                s = s + "<li><b>Argumenterande text</b><br>Förstärkningsord<br></li>";
                s = s + "<li><b>Aktiviteter för pensionärer</b></li>";
                s = s + "<li><b>Samtal mellan pensionärer</b></li>";
                s = s + "</ol>";
                s = s + "<br />";
                s = s + "<b>Tema 5, Kända svenskar</b><br />";
                s = s + "<ol>";
                s = s + "<li><b>Dag Hammarskjöld</b></li>";
                s = s + "<li><b>Dialog om Dag Hammarskjöld</b><br>Diktamen<br></li>";
                s = s + "<li><b>Sarah Sjöström</b></li>";
                s = s + "<li><b>Diktamen</b></li>";
                s = s + "<li><b>Rickard Söderberg</b></li>";
                s = s + "<li><b>Tabell</b></li>";
                s = s + "<li><b>Laleh</b></li>";
                s = s + "<li><b>Prata om musik</b></li>";
                s = s + "<li><b>Svenska uppfinningar: Pacemaker</b></li>";
                s = s + "<li><b>Svenska uppfinningar: Polkagrisar</b></li>";
                s = s + "<li><b>Passiv</b></li>";
                s = s + "</ol>";
                s = s + "<br />";
                s = s + "<b>Tema 6, Hälsa och sjukvård</b><br />";
                s = s + "<ol>";
                s = s + "<li><b>Vårdvalet</b><br>Diktamen<br>ska/kommer att</li>";
                s = s + "<li><b>Mina vårdkontakter</b></li>";
                s = s + "<li><b>Faktatext: Friskvård</b></li>";
                s = s + "<li><b>Kroppen</b></li>";
                s = s + "<li><b>Kallelse</b><br>Berätta i dåtid om ett vårdbesök</li>";
                s = s + "<li><b>Dåtidssystemet</b></li>";
                s = s + "<li><b>Specialister</b></li>";
                s = s + "<li><b>Dialog hos specialist</b><br>Ljudstridiga ord</li>";
                s = s + "<li><b>Blankett: Klagomål</b></li>";
                s = s + "<li><b>Mödravård</b></li>";
                s = s + "<li><b>BVC/vaccination</b></li>";
                // This is the longest entry: one numbered item followed by four br-separated
                // sub-lines.
                s = s + "<li><b>Att sammanfatta</b><br>Text om psykisk ohälsa<br>Rätt till tolk<br>Diktamen</li>";
                s = s + "</ol>";
                s = s + "<br />";
                s = s + "<b>Tema 7, Miljö och hållbart samhälle</b><br />";
                s = s + "<ol>";
                s = s + "<li><b>Dolda sopor</b><br>som</li>";
                s = s + "<li><b>Hörförståelse: Vad bidrar till mer sopor</b></li>";
                s = s + "<li><b>Verbtabell</b><br>Diktamen<br></li>";
                s = s + "<li><b>Text med tips och råd</b></li>";
                s = s + "<li><b>Ekologiska fotavtryck</b></li>";
                s = s + "<li><b>Hörförståelse: Spara energi</b></li>";
                s = s + "</ol>";
                s = s + "<br />";
                s = s + "<b>Tema 8, Demokrati</b><br />";
                s = s + "<ol>";
                s = s + "<li><b>Vad betyder demokrati?</b><br>Diktamen</li>";
                s = s + "<li><b>Faktatext om demokratins framväxt</b></li>";
                s = s + "<li><b>Verbtabell</b></li>";
                s = s + "<li><b>Dialog om nyheter</b><br>imperativ</li>";
                s = s + "<li><b>Hörförståelse: Demokrati</b></li>";
                s = s + "<li><b>Diskriminering</b></li>";
                s = s + "</ol>";
                s = s + "<br />";
                s = s + "<b>Tema 9, Sverige nu och då</b><br />";
                s = s + "<ol>";
                s = s + "<li><b>Birgittas historia</b></li>";
                s = s + "<li><b>Diagram</b></li>";
                s = s + "<li><b>Amirs historia</b></li>";
                s = s + "<li><b>Ruts historia</b><br>Diktamen</li>";
                s = s + "<li><b>Hörförståelse: Till stranden</b></li>";
                s = s + "<li><b>Reflexiva possessiva pronomen</b></li>";
                s = s + "<li><b>Stigs historia</b></li>";
                s = s + "</ol>";
                s = s + "<br />";
                // The last theme has no trailing br after its closing ol, because nothing follows
                // it.
                s = s + "<b>Tema 10, Rättigheter och skyldigheter</b><br />";
                s = s + "<ol>";
                s = s + "<li><b>Vad menas med rättigheter och skyldigheter?</b><br>Vokalträning</li>";
                s = s + "<li><b>Test om jämställdhet</b><br></li>";
                s = s + "<li><b>Barns rättigheter</b></li>";
                s = s + "<li><b>Faktatext: Våld i samhället</b><br>Diktamen</li>";
                s = s + "</ol>";
                // Only now is the combined markup for all ten themes handed to the label. The
                // total length grows with every appended line, which matters if the label limits
                // lines or the page does not scroll.
                lblCont.Text = s;
            }
            else
            {
                // Fallback branch for every selector other than "info" and "innehall", including
                // null. Adding a new page type therefore needs its own else-if placed before this
                // branch, or it will silently show this text.
                lblTitl.Text = "Arbeta med hejsvenska.se";
                // This text uses three li items. Each of the first two holds several paragraphs.
                string s = "<ul>";
                // Paragraphs inside one li are separated by a double br, so they stay under a
                // single bullet instead of each getting its own.
                s = s + "<li>Vi har valt att göra startsidan i ett rutmönster. På den första startsidan väljer man vilken del av Hejsvenska man vill arbeta med. Innehållet tar avstamp i sfi:s kursplan. Ur ett studieväg 1-perspektiv riktar sig Hejsvenska 1 mot kurs A, Hejsvenska 2 mot kurs B, Hejsvenska 3 mot kurs C och slutligen Hejsvenska 4 mot kurs D. Därmed inte sagt att Hejsvenska enbart riktar sig mot studieväg 1. Tvärtom kan alla oavsett studiebakgrund använda våra verktyg och välja att använda eller bortse från våra stödstrukturer. <br /><br />Inom varje Hejsvenska-del är varje ruta ingång till ett tema. Varje del innehåller tio teman, med olika antal övningar. Varje tema symboliseras av en bild. Då man trycker på en temaruta, kommer nya rutor fram. De nya rutorna visar vilka genvägar det aktuella temat innehåller. Med hjälp av dessa kan man välja om man vill börja från början i temat eller välja en specifik genväg. <br /><br />Varje sekvens börjar med en modell (symboliseras av ett kollegieblock) som man ska lyssna på och som man gärna kan säga efter. Vi vill vara säkra på att orden är kända innan läs- och skrivträningen och grammatikövningar tar vid. Längst ner på sidan finns ett grönt streck som visar hur långt i temat man har kommit. När man är inne i en övning och tränar, kan man när som helst återvända till startsidan genom att trycka på temasymbolen högst upp i vänster hörn.</li>";
                s = s + "<li>Det finns tre knappar som återkommer i Hejsvenska; lyssna-knapp, ok-knapp och hjälp-knapp. Genom lyssna-knappen (med en högtalare som symbol) kan man lyssna hur många gånger man vill och behöver. I vissa övningar är lyssna-knappen valbar, så att man kan välja om man vill ha ljudstöd eller inte. I andra övningar läses exemplet upp efter att man fullföljt övningen. I längre texter kan man följa var i texten datorn läser genom en färgmarkering. <br /><br /> När man har gjort en övning och känner sig klar, trycker man på ok-knappen för rättning. Man kan alltid tänka så länge man vill och behöver. Rättningen innebär att fel markeras med röd färg och rätt markeras med grön färg. Man har hur många chanser man vill att skriva rätt och trycka på ok-knappen. Man stannar kvar i en övning tills den blir rätt.<br /><br /> Om man behöver hjälp, trycker man på hjälpknappen (med en glödlampa som symbol). Då visas det rätta svaret under några sekunder. I vissa fall då det inte finns en hjälp-knapp, har vi ansett att övningen går att lösa med av rättningen och uteslutningsmetoden. Man kan trycka på hjälp-knappen hur många gånger man vill och behöver, och den kan användas som en förlaga för att klara av att skriva orden.  I vissa övningar gör hjälp-knappen att texten eller talet från modellen kommer tillbaka i ett pop-up-fönster. Genom dessa funktioner hoppas vi ha byggt bort risken att fastna i en övning som man tycker är svår.<br /></li>";
                s = s + "<li>När man gör rätt hörs ett glatt ljud och på många övningar får man en grön pinne uppe i vänster hörn för varje rätt. När man gör fel hörs ett felljud och i några övningar får man ett rött kryss uppe i vänster hörn. I dessa fall kastas man tillbaka till modellen vid det andra krysset och får träna lite till. Vid övningens slut, kommer en pokal fram för att visa att man är klar.<br /></li>";
                s = s + "</ul>";
                // As in the other branches, one assignment publishes the finished string.
                lblCont.Text = s;
            }
        }


        /// <summary>
        /// Signature of a standard event handler, so it can be wired to a control's click event. It
        /// pops the top page off the modal stack, which assumes the page was shown modally. The
        /// returned Task is not awaited, so the handler returns before the pop completes.
        /// </summary>
        void ExitClicked(object sender, EventArgs args)
        {
            Navigation.PopModalAsync();
        }

        // whenever the screen is re-appearing, adjust the margin for unsafe area (on iOS)
        protected override void OnAppearing()
        {
            // The base implementation runs before the margin is adjusted, which keeps the normal
            // ContentPage appearing behaviour intact.
            base.OnAppearing();

            // On<iOS>() gives access to the iOS platform-specific settings, and SafeAreaInsets()
            // reads the current safe-area Thickness. Assigning it replaces any Margin that XAML
            // set on stMain. The value is read only when the page appears, so inset changes while
            // the page stays visible are not picked up by this code.
            stMain.Margin = On<iOS>().SafeAreaInsets();
        }


    }
}
