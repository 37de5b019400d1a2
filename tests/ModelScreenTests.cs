using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace HejSvenska4.Tests
{
    /// <summary>
    /// The model screens (M7, M7c, M4, M6, M9) on the shipped data of theme 1, from their part to
    /// the bottom bar's next button.
    /// </summary>
    public class ModelScreenTests
    {
        const string Next = "ex_btn.png";
        const string Snds = "[sound] plays Hej4_Media/tema1/snds/";

        /// <summary>The number of the last tappable line holding the text.</summary>
        static int Last(AppRun app, string text) =>
            app.Screen.Split('\n').Where(l => l.StartsWith("[") && l.Contains(text))
                .Select(l => int.Parse(Regex.Match(l, @"\[(\d+)\]").Groups[1].Value)).Last();

        /// <summary>Lets the app run until the screen shows the text (at most 2 s).</summary>
        static void WaitFor(AppRun app, string text)
        {
            for (int i = 0; i < 40 && !app.Screen.Contains(text); i++)
                app.Do("wait 50");
        }

        [Fact]
        public void M7CharacterThenEveryCardHeardShowsNextButton()
        {
            var app = new AppRun();
            Assert.StartsWith("=== M7 ===", app.OpenPart(1, 4, 1));
            Assert.Contains("Label \"Vad kan jag göra på fritiden?\"", app.Screen);
            // The character's recording plays at the start; at its end its icon shows and replays it.
            WaitFor(app, "sound.png");
            Assert.Contains(Snds + "t1_m7_ali_fraga.mp3", app.Do("tap sound.png"));

            string[] snds = { "t1_m7_simma", "t1_m7_laga_mat", "t1_m7_sjunga" };
            for (int i = 0; i < snds.Length; i++)
            {
                Assert.DoesNotContain(Next, app.Screen);
                // The middle card is heard through its caption, the others through their picture.
                int n = int.Parse(app.Number("id=" + i)) + (i == 1 ? 1 : 0);
                Assert.Contains(Snds + snds[i] + ".mp3", app.Do("tap " + n));
                Assert.Contains("border #90C83F id=" + i, app.Screen);
            }
            Assert.Contains(Next, app.Screen);
        }

        [Fact]
        public void M7cTipSoundThenEveryWordHeardShowsNextButton()
        {
            var app = new AppRun();
            Assert.StartsWith("=== M7c ===", app.OpenPart(1, 3, 0));
            Assert.Contains(Snds + "t1_tip_m7c.mp3", app.Do("tap sound.png"));

            string[] snds = { "dela", "gilla", "folja", "inlagg", "ladda_upp" };
            for (int i = 0; i < snds.Length; i++)
            {
                Assert.DoesNotContain(Next, app.Screen);
                Assert.Contains(Snds + "t1_m7c_" + snds[i] + ".mp3", app.Do("tap id=" + i));
                Assert.Contains("border #90C83F id=" + i, app.Screen);
            }
            Assert.Contains(Next, app.Screen);
        }

        [Fact]
        public void M4PausedVideoResumesAndItsEndShowsNextButton()
        {
            var app = new AppRun();
            Assert.StartsWith("=== M4 ===", app.OpenPart(1, 4, 0));
            // The video comes after the page's own 500 ms delay.
            WaitFor(app, "VideoPlayer");
            Assert.Contains("VideoPlayer Hej4_Media/tema1/movies/t1_m4_brev.mp4", app.Screen);
            // Paused, the video does not end.
            app.Do("tap sound_act.png", "wait 700");
            Assert.DoesNotContain(Next, app.Screen);
            // The video's icon comes before the tip's.
            Assert.Contains("[video] plays Hej4_Media/tema1/movies/t1_m4_brev.mp4", app.Do("tap sound.png", "wait 300"));
            Assert.Contains(Next, app.Screen);
        }

        [Fact]
        public void M6BothPagesThroughTheArrowShowNextButton()
        {
            var app = new AppRun();
            Assert.StartsWith("=== M6 ===", app.OpenPart(1, 1, 0));
            // The arrow comes with the end of the page's sound, when the whole dialogue is shown.
            WaitFor(app, "next_127.png");
            Assert.Contains("Label \"Hej! Jag vill låna en bok.\"", app.Screen);
            Assert.Contains("Label \"Har du ett lånekort?\"", app.Screen);
            Assert.Contains("Label \"Nej, inte än.\"", app.Screen);
            Assert.DoesNotContain(Next, app.Screen);

            Assert.Contains(Snds + "t1_m6_sida2.mp3", app.Do("tap next_127.png", "wait 900"));
            Assert.DoesNotContain("Har du ett lånekort?", app.Screen);
            Assert.Contains("Label \"Nu har jag ett lånekort.\"", app.Screen);
            Assert.Contains("Label \"Jag läser boken hemma.\"", app.Screen);
            Assert.DoesNotContain("next_127.png", app.Screen);
            Assert.Contains(Next, app.Screen);
            // The page's own sound icon (the last one) replays the page.
            Assert.Contains(Snds + "t1_m6_sida2.mp3", app.Do("tap " + Last(app, "sound.png"), "wait 500"));
            Assert.Contains("Label \"Jag läser boken hemma.\"", app.Screen);
        }

        [Fact]
        public void M9EveryDotHeardShowsNextButton()
        {
            var app = new AppRun();
            Assert.StartsWith("=== M9 ===", app.OpenPart(1, 2, 0));
            // The picture and its dots come after the page's own 500 ms delay.
            WaitFor(app, "dot.png");
            Assert.Contains("Image Hej4_Media/tema1/imgs/t1_m9_lekpark.png", app.Screen);
            Assert.Contains(Snds + "t1_tip_m9.mp3", app.Do("tap sound.png"));

            string[] words = { "gungan", "rutschkanan", "sandladan" };
            string[] texts = { "gungan", "rutschkanan", "sandlådan" };
            for (int i = 0; i < words.Length; i++)
            {
                Assert.DoesNotContain(Next, app.Screen);
                Assert.Contains(Snds + "t1_m9_" + words[i] + ".mp3", app.Do("tap id=" + i));
                Assert.Contains("Label \"" + texts[i] + "\"", app.Screen);
                Assert.Contains("dot_green.png id=" + i, app.Screen);
            }
            Assert.Contains(Next, app.Screen);
        }

        [Fact]
        public void M6ArrowTappedTwiceAndAPageLeftAndShownAgainStillLeadToTheEnd()
        {
            var app = new AppRun();
            Assert.StartsWith("=== M6 ===", app.OpenPart(1, 1, 0));
            WaitFor(app, "next_127.png");
            // Left and shown again, the page's sound icon still replays the page to its end.
            app.LeaveAndReturn();
            Assert.Contains(Snds + "t1_m6_sida1.mp3", app.Do("tap " + Last(app, "sound.png"), "wait 200"));
            WaitFor(app, "next_127.png");
            Assert.Contains("next_127.png", app.Screen);
            Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Milliseconds = 1000;
            try
            {
                // Two quick taps on the arrow open the last page once.
                app.Phone.SettleMilliseconds = 100;
                app.Do("tap next_127.png", "tap next_127.png");
                app.Phone.SettleMilliseconds = 500;
                // Left while its sound plays, the page plays again when shown again.
                app.Do("wait 600");
                app.LeaveAndReturn();
                WaitFor(app, Next);
            }
            finally
            {
                Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Milliseconds = 300;
                app.Phone.SettleMilliseconds = 500;
            }
            Assert.Contains("Label \"Jag läser boken hemma.\"", app.Screen);
            Assert.Contains(Next, app.Screen);
        }

        [Fact]
        public void M7cWordsStillPlayToTheirEndWhenTheScreenIsLeftAndShownAgain()
        {
            var app = new AppRun();
            Assert.StartsWith("=== M7c ===", app.OpenPart(1, 3, 0));
            app.LeaveAndReturn();
            Assert.Contains(Snds + "t1_m7c_dela.mp3", app.Do("tap id=0"));
            WaitFor(app, "border #90C83F id=0");
            Assert.Contains("border #90C83F id=0", app.Screen);
            // Left while a word plays, the word plays again when shown again.
            Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Milliseconds = 1000;
            try
            {
                Assert.Contains(Snds + "t1_m7c_gilla.mp3", app.Do("tap id=1"));
                app.LeaveAndReturn();
                WaitFor(app, "border #90C83F id=1");
            }
            finally
            {
                Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Milliseconds = 300;
            }
            Assert.Contains("border #90C83F id=1", app.Screen);
        }

        [Fact]
        public void M7CharacterAndCardsStillPlayToTheirEndWhenTheScreenIsLeftAndShownAgain()
        {
            var app = new AppRun();
            Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Milliseconds = 1000;
            try
            {
                // Left while the character speaks, the character speaks again when shown again.
                Assert.StartsWith("=== M7 ===", app.OpenPart(1, 4, 1));
                app.LeaveAndReturn();
                WaitFor(app, "sound.png");
                Assert.Contains("sound.png", app.Screen);
                // Left while a card plays, the card plays again and is marked heard.
                Assert.Contains(Snds + "t1_m7_simma.mp3", app.Do("tap " + app.Number("id=0")));
                app.LeaveAndReturn();
                WaitFor(app, "border #90C83F id=0");
            }
            finally
            {
                Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Milliseconds = 300;
            }
            Assert.Contains("border #90C83F id=0", app.Screen);
        }
    }
}
