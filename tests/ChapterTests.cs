/*
 * Drives the app's default, non-Android start through chapters by tapping, by OpenPart and by
 * calling NextPart on MainPage directly. Each test reads the screen header or the images shown.
 * Each scenario that needs a clean start makes a new AppRun. The tip test moves a bundled sound
 * file aside and puts it back in a finally block, so later tests still find it.
 */
using System;
using System.IO;
using Xunit;

namespace HejSvenska4.Tests
{
    /// <summary>
    /// Moving through a chapter: the parts in order, the bottom bar, the top bar, the tip box and
    /// the two-mistake rule.
    /// </summary>
    public class ChapterTests
    {
        [Fact]
        public void ChapterRunsItsPartsInOrderIntoTheNextChapterAndBackToTheGrid()
        {
            var app = new AppRun();
            app.Do("tap tema2_ico");
            // Opening the chapter plays its intro sound from the bundled media folder. Its parts
            // then follow in order, M1, O1, O3 and O4b, each left by the next button, and O5 comes
            // after them.
            Assert.Contains("[sound] plays Hej4_Media/tema2/snds/t2_kap1_intro.mp3", app.Do("tap t2_kap1_ico"));
            foreach (var screen in new[] { "M1", "O1", "O3", "O4b" })
            {
                Assert.StartsWith("=== " + screen + " ===", app.Screen);
                app.Do("tap ex_btn");
            }
            Assert.StartsWith("=== O5 ===", app.Screen);

            // The next button calls NextPart: past a chapter's last part comes the next chapter.
            app = new AppRun();
            // NextPart past this chapter's last part opens M3, the first screen of the next
            // chapter. The 'show' command is used to read the screen after the direct call.
            app.OpenPart(2, 1, 3);
            Globals.mp.NextPart();
            app.Do("show");
            Assert.StartsWith("=== M3 ===", app.Screen);

            // After the last part of the last chapter the chapter grid stays.
            app = new AppRun();
            // Chapter index 3 is the last chapter of theme 2. Its next button after the last part
            // leaves the chapter grid on screen.
            app.OpenPart(2, 3, 3);
            app.Do("tap ex_btn");
            Assert.Contains("t2_kap4_ico.png", app.Screen);
        }

        [Fact]
        public void HelpButtonAndMistakeCounterComeWithTheirPart()
        {
            var app = new AppRun();
            app.OpenPart(1, 0, 1);
            Assert.Contains("HelpButton1.png", app.Screen);
            Assert.DoesNotContain("2fel.png", app.Screen);
            app = new AppRun();
            app.OpenPart(1, 0, 3);
            Assert.Contains("2fel.png", app.Screen);
        }

        [Fact]
        public void TopBarBackClosesThePartAndHomeGoesToTheThemes()
        {
            var app = new AppRun();
            app.OpenPart(1, 0, 1);
            // The top bar's theme image works as back and returns to the chapter grid, while
            // home_btn goes on to the theme grid.
            app.Do("tap tema1_alpha.png");
            Assert.StartsWith("=== MainPage ===", app.Screen);
            Assert.Contains("t1_kap5_ico.png", app.Screen);

            app = new AppRun();
            app.OpenPart(1, 0, 1);
            app.Do("tap home_btn");
            Assert.StartsWith("=== MainPage ===", app.Screen);
            Assert.Contains("Theme_Icons/tema10_ico.png", app.Screen);
        }

        [Fact]
        public void TipShowsItsTextAndPlaysItsSoundOrSaysItIsMissing()
        {
            var app = new AppRun();
            app.OpenPart(1, 0, 1);
            Assert.Contains("\"Lyssna. Tryck på rätt bild.\"", app.Screen);
            Assert.Contains("[sound] plays Hej4_Media/tema1/snds/t1_tip_o19.mp3", app.Do("tap " + TipSoundButton(app)));

            var file = Path.Combine(AppContext.BaseDirectory, "Hej4_Media/tema1/snds/t1_tip_o19.mp3");
            // With the file moved aside, tapping the same button brings the missing-sound alert
            // instead of playing it. The finally block moves the file back even if the assertion
            // fails.
            File.Move(file, file + ".away");
            try
            {
                Assert.Contains("[alert] Alert: Ljudet saknas (OK)", app.Do("tap " + TipSoundButton(app)));
            }
            finally
            {
                File.Move(file + ".away", file);
            }
        }

        /// <summary>The number of the sound button that follows the tip's text.</summary>
        static string TipSoundButton(AppRun app)
        {
            var lines = app.Screen.Split('\n');
            int tip = Array.FindIndex(lines, l => l.Contains("Lyssna. Tryck på rätt bild."));
            // Finds the first line after the tip text that holds sound.png and cuts out its
            // number, so '[7] sound.png' gives '7'.
            return Array.Find(lines, l => Array.IndexOf(lines, l) > tip && l.Contains("sound.png")).Substring(1).Split(']')[0];
        }

        [Fact]
        public void TwoMistakesWithGoBackSendTheLearnerBackToPartZero()
        {
            var app = new AppRun();
            app.OpenPart(1, 0, 3);
            // The first mistake shows the counter with one mark, and the waits let each answer's
            // reaction finish. The second mistake sends the learner back to part 0, the M7 screen.
            app.Do("tap Hon spelar gitarr", "wait 2000");
            Assert.Contains("2fel_1.png", app.Screen);
            app.Do("tap Hon läser en bok", "wait 1500");
            Assert.StartsWith("=== M7 ===", app.Screen);
        }
    }
}
