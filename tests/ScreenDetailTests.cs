/*
 * Checks layout and playback details, some by reading view properties rather than the text
 * rendering. Views walks a page's logical tree and collects every element of a given type. Some
 * tests open shipped parts by theme, chapter and part. Others build an exercise from inline XML
 * with AppRun.Show to get a page order the test needs.
 */
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace HejSvenska4.Tests
{
    /// <summary>
    /// Details of what the screens draw and play, seen in their own views.
    /// </summary>
    public class ScreenDetailTests
    {
        /// <summary>
        /// The walk is depth first, with children listed before the element itself. The element is
        /// included when it is a T, so the root can match too.
        /// </summary>
        static T[] Views<T>(Element element) where T : Element =>
            ((IElementController)element).LogicalChildren.SelectMany(c => Views<T>(c)).Concat(element is T t ? new[] { t } : new T[0]).ToArray();

        [Fact]
        public void M7cWordButtonsGetTheirScaledRadiusAndPadding()
        {
            var app = new AppRun();
            app.OpenPart(1, 3, 0);
            // Only frames with a ClassId are counted as M7c word buttons, and there must be five.
            var words = Views<Forms9Patch.Frame>(app.Phone.TopPage).Where(f => f.ClassId != null).ToList();
            Assert.Equal(5, words.Count);
            Assert.All(words, f => Assert.Equal(5, f.OutlineRadius));
            Assert.All(words, f => Assert.Equal(5, f.Padding.Left));
        }

        [Fact]
        public void O5TilesStandOneTileWidthAndAGapApartOnALargerScreen()
        {
            var app = new AppRun(false, 800, 1600);
            app.OpenPart(1, 2, 2);
            app.Do("wait 300");
            // Tiles are told apart from other frames by the drag background colour. Their
            // TranslationX values are sorted so that neighbours can be compared.
            var xs = Views<Forms9Patch.Frame>(app.Phone.TopPage).Where(f => f.BackgroundColor == Globals.colDrag)
                .Select(f => f.TranslationX).OrderBy(x => x).ToList();
            Assert.Equal(3, xs.Count);
            // One tile (105) and a gap of 20, give or take 5, all at scale 2.
            Assert.InRange(xs[1] - xs[0], 240, 260);
            Assert.InRange(xs[2] - xs[1], 240, 260);
        }

        [Fact]
        public void O18aAutoplaysItsSentenceAndPlaysAnAnswersSoundFromTheSounds()
        {
            var app = new AppRun();
            app.OpenPart(1, 0, 3);
            // NextPart and a 500 ms run give O18a time to autoplay; TakeOutput returns what was
            // printed meanwhile.
            Globals.mp.NextPart();
            app.Phone.Run(500);
            Assert.Contains("[sound] plays Hej4_Media/tema1/snds/t1_o18a_jag_ar_med.mp3", app.Phone.TakeOutput());
            Assert.Contains("[sound] plays Hej4_Media/tema1/snds/t1_o18a_har.mp3", app.Do("tap id=t1_o18a_har.mp3"));
        }

        [Fact]
        public void O18aPageWithAPictureAfterOneWithoutShowsThePicture()
        {
            // The first page's img is "-", and its picture name must not be on screen until the
            // second page shows.
            var app = AppRun.Show(s => new Parts.O18a(s),
                "<page><subject><img>-</img><txt>Vi *** varje måndag.</txt><snd></snd></subject>" +
                "<object><txt>träffas</txt><snd></snd></object><object><txt>träffat</txt><snd></snd></object></page>" +
                "<page><subject><img>t1_o18a_forening.png</img><txt>Jag *** med.</txt><snd></snd></subject>" +
                "<object><txt>är</txt><snd></snd></object><object><txt>har</txt><snd></snd></object></page>");
            Assert.DoesNotContain("t1_o18a_forening.png", app.Screen);
            app.Do("tap id=träffas");
            // Waits for the second page's sentence, whose *** is drawn as a blank.
            app.WaitFor("Jag ______ med.");
            Assert.Contains("t1_o18a_forening.png", app.Screen);
        }

        [Fact]
        public void O19PromptWithTextAfterASoundOnlyOneShowsItsText()
        {
            // The first alt's text is "-", a sound-only prompt. Tapping alt 0 moves to the second
            // alt, which must show its text.
            var app = AppRun.Show(s => new Parts.O19(s),
                "<alt><txt>-</txt><snd>t1_o19_fotbollsklubb.mp3</snd><img>t1_o19_fotbollsklubb.png</img></alt>" +
                "<alt><txt>en sjungande grupp</txt><snd>t1_o19_dansgrupp.mp3</snd><img>t1_o19_dansgrupp.png</img></alt>");
            app.Do("tap id=0");
            app.WaitFor("en sjungande grupp");
            Assert.Contains("Label \"en sjungande grupp\"", app.Screen);
        }
    }
}
