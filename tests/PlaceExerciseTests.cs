/*
 * Drives the placing and pairing exercises through AppRun, which renders the screen as text and
 * takes tap, type and wait commands. The tests check the printed output and the rendered screen.
 * Holder and TapHolder find a frame's screen number from the label printed under it. Line,
 * WordFrame and Points pick facts out of the rendering, and WaitFor and AssertEnd poll in 100 ms
 * waits until a timed change shows. Each test opens its own run with Open, and most make a wrong
 * try, ask for help, answer right, then check the trophy and which screen the next button leads
 * to. Frame numbers are read again before every tap, since they shift as the screen changes.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace HejSvenska4.Tests
{
    /// <summary>
    /// The placing and pairing screens: O13 (and O20, which opens it), O5 (and O5B, which opens
    /// it), O6 and O25, each from its part on the shipped data to the trophy and the next button.
    /// </summary>
    public class PlaceExerciseTests
    {
        /// <summary>
        /// Red and Green are the border colours seen after a wrong and a right answer. Tile is the
        /// background text of a draggable answer tile; passed to Holder as its mark, it matches
        /// only tiles and not gaps that hold the same label.
        /// </summary>
        const string Red = "#ED5E2A", Green = "#90C83F", Tile = "bg #E8DDC8";

        /// <summary>The number of the numbered line right before the line <c>Label "text"</c>,
        /// where that numbered line also holds mark (a frame and the label it holds).</summary>
        static string Holder(AppRun app, string text, string mark = "")
        {
            // The screen is read again on each call, so the number returned fits the screen as it
            // is at that moment.
            var lines = app.Phone.Screen().Split('\n');
            // The bound i + 1 < lines.Length keeps the lookahead at lines[i + 1] inside the array.
            // The first match wins, so when several frames hold the text, the one highest on the
            // screen is chosen; a line "[3]  Frame …" followed by the label line returns "3".
            for (int i = 0; i + 1 < lines.Length; i++)
                if (lines[i].StartsWith("[") && lines[i].Contains(mark) && lines[i + 1].Trim() == "Label \"" + text + "\"")
                    return Regex.Match(lines[i], @"\[(\d+)\]").Groups[1].Value;
            // The whole screen goes into the failure message, so a miss shows what was there
            // instead.
            throw new Xunit.Sdk.XunitException("no frame holding \"" + text + "\" on\n" + app.Screen);
        }

        /// <summary>Opens the part; later commands settle 150 ms, and WaitFor covers the screens' delays.</summary>
        static AppRun Open(int theme, int chapter, int part)
        {
            var app = new AppRun();
            app.OpenPart(theme, chapter, part);
            // This is set after OpenPart, so opening itself keeps AppRun's own settle time.
            app.Phone.SettleMilliseconds = 150;
            return app;
        }

        /// <summary>Taps the frame holding the text, numbered on the screen as it is now.</summary>
        static string TapHolder(AppRun app, string text, string mark = "") => app.Do("tap " + Holder(app, text, mark));

        /// <summary>
        /// The last matching line is taken, so when several lines hold the text, the lowest one on
        /// the screen is used.
        /// </summary>
        static string Line(AppRun app, string text) => app.Screen.Split('\n').Last(l => l.Contains(text));

        /// <summary>
        /// The first Frame line on the screen is taken as the frame of the word being asked.
        /// </summary>
        static string WordFrame(AppRun app) => app.Screen.Split('\n').First(l => l.TrimStart().StartsWith("Frame"));

        /// <summary>
        /// Every right item adds one point-bar image, so the count of these images is the score so
        /// far.
        /// </summary>
        static int Points(AppRun app) => Regex.Matches(app.Screen, "poangStreck_Single_Correct").Count;

        /// <summary>Lets the app run in short steps until the screen shows what is waited for
        /// (timers run late on a busy machine), at most atMost ms.</summary>
        static void WaitFor(AppRun app, System.Func<string, bool> shown, int atMost = 4000)
        {
            // The condition is checked before each wait, so a state already shown costs no time.
            // At atMost ms the loop stops without failing, and the assert that follows reports
            // what is missing.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!shown(app.Screen) && watch.ElapsedMilliseconds < atMost)
                app.Do("wait 100");
        }

        static void AssertEnd(AppRun app)
        {
            // WaitFor never fails by itself, so the Contains below is what fails if the trophy
            // never shows; the next button must show beside the trophy.
            WaitFor(app, s => s.Contains("pokal.png"));
            Assert.Contains("pokal.png", app.Screen);
            Assert.Contains("ex_btn.png", app.Screen);
        }

        /// <summary>O13: taps the dot of each word asked (ids are the items' XML order).</summary>
        static void AnswerDots(AppRun app, string[] words)
        {
            // n counts answered words from 1, so after the n-th right tap the score must equal n.
            for (int n = 1; n <= words.Length; n++)
            {
                // The first quoted label on the screen is taken as the word being asked.
                string word = Regex.Match(app.Screen, "Label \"([^\"]*)\"").Groups[1].Value;
                // The word's index in words is also its dot's id; a word that is not in the list
                // gives -1 and fails the check below.
                int id = System.Array.IndexOf(words, word);
                Assert.True(id >= 0, "asked for " + word);
                app.Do("tap id=" + id);
                Assert.Contains("border " + Green, WordFrame(app));
                Assert.Equal(n, Points(app));
                // After the last word there is no wait, since the screen moves on to the trophy.
                // Before that, the green border clearing is taken as the sign that the next word
                // is up.
                if (n < words.Length)
                    WaitFor(app, s => !WordFrame(app).Contains(Green));
            }
        }

        [Fact]
        public void O13_WordsFoundOnThePicture_WrongHelpRightToTrophy()
        {
            // Theme 1, chapter 2, part 1 opens O13 on the park picture.
            var app = Open(1, 2, 1);
            WaitFor(app, s => s.Contains("dot.png"));
            Assert.Contains("Hej4_Media/tema1/imgs/t1_o13_park.png", app.Screen);
            string[] words = { "bänken", "trädet", "cykeln" };
            string word = Regex.Match(app.Screen, "Label \"([^\"]*)\"").Groups[1].Value;
            // right is the asked word's index, which is also its dot id and the index of its sound
            // file below.
            int right = System.Array.IndexOf(words, word);

            // For example, when trädet is asked, right = 1 and the speaker plays
            // t1_o13_tradet.mp3.
            Assert.Contains("[sound] plays Hej4_Media/tema1/snds/" + new[] { "t1_o13_banken", "t1_o13_tradet", "t1_o13_cykeln" }[right] + ".mp3",
                app.Do("tap sound.png"));

            // The speaker image shows again as item [1] once the sound has ended, and only then
            // are the dots tapped.
            WaitFor(app, s => Regex.IsMatch(s, @"\[1\]\s+Image HejSvenska4.Interface.sound.png"));
            // (right + 1) % 3 is a wrong dot for every right among the three; with right = 2 it
            // taps dot 0.
            app.Do("tap id=" + (right + 1) % 3);
            Assert.Contains("border " + Red, WordFrame(app));
            Assert.Equal(0, Points(app));
            // The red mark is timed, so the test waits for it to clear before asking for help.
            WaitFor(app, s => !WordFrame(app).Contains(Red));
            app.Do("tap HelpButton1");
            // After help, the right dot's line ends with its id and carries no dimming, while a
            // wrong dot is dimmed to 0.3; the same word stays asked.
            Assert.EndsWith("id=" + right, Line(app, "dot.png id=" + right).TrimEnd());
            Assert.Contains("dimmed 0.3", Line(app, "dot.png id=" + (right + 1) % 3));
            Assert.Contains("Label \"" + word + "\"", app.Screen);

            AnswerDots(app, words);
            AssertEnd(app);
            // The first line that starts with === names the screen, and the next button here leads
            // to O5.
            Assert.StartsWith("=== O5 ===", app.Do("tap ex_btn").Split('\n').First(l => l.StartsWith("===")));
        }

        [Fact]
        public void O20_OpensO13WithItsOwnPictureAndCanBeFinished()
        {
            // Theme 2, chapter 2, part 3 is O20, which shows the O13 screen with its own picture
            // and words.
            var app = Open(2, 2, 3);
            WaitFor(app, s => s.Contains("dot.png"));
            Assert.StartsWith("=== O13 ===", app.Screen);
            Assert.Contains("Hej4_Media/tema2/imgs/t2_o20_skrivbord.png", app.Screen);
            AnswerDots(app, new[] { "pengarna", "blanketten", "pennan" });
            AssertEnd(app);
        }

        /// <summary>O5: taps gap i, then the tile holding answers[i].</summary>
        static void FillGaps(AppRun app, string[] answers)
        {
            // Each gap is tapped before its tile. The tile is found with the Tile mark, so a label
            // of the same text already in a gap is not taken.
            for (int i = 0; i < answers.Length; i++)
            {
                app.Do("tap id=" + i);
                TapHolder(app, answers[i], Tile);
            }
        }

        [Fact]
        public void O5_GapsFilledWithTiles_WrongHelpRightToTrophy()
        {
            // Theme 1, chapter 2, part 2 is O5; the answers are listed in gap order.
            var app = Open(1, 2, 2);
            string[] answers = { "leker", "badhuset", "spelar" };

            // badhuset is put into gap 0, which needs leker. OK then plays a sound and gives gap 0
            // a Red border.
            app.Do("tap id=0");
            TapHolder(app, "badhuset", Tile);
            Assert.Contains("[sound]", app.Do("tap Ok_Knapp"));
            Assert.Contains("border " + Red + " id=0", app.Screen);
            WaitFor(app, s => !s.Contains(Red));
            Assert.DoesNotContain(Red, app.Screen);

            app.Do("tap HelpButton1");
            // Help adds a second badhuset label to the screen.
            Assert.Equal(2, Regex.Matches(app.Screen, "Label \"badhuset\"").Count);

            // The tiles are placed again after help, and OK must then give every gap a Green
            // border with its id.
            FillGaps(app, answers);
            app.Do("tap Ok_Knapp");
            for (int i = 0; i < answers.Length; i++)
                Assert.Contains("border " + Green + " id=" + i, app.Screen);
            AssertEnd(app);
            Assert.StartsWith("=== O6 ===", app.Do("tap ex_btn").Split('\n').First(l => l.StartsWith("===")));
        }

        [Fact]
        public void O5B_OpensO5WithItsOwnSentencesAndCanBeFinished()
        {
            // Theme 2, chapter 0, part 4 is O5B, which opens the O5 screen with its own sentences;
            // the label keeps the space before the gap.
            var app = Open(2, 0, 4);
            Assert.StartsWith("=== O5 ===", app.Screen);
            Assert.Contains("Label \"Jag vill \"", app.Screen);
            FillGaps(app, new[] { "köpa", "kvar", "titta" });
            app.Do("tap Ok_Knapp");
            AssertEnd(app);
        }

        /// <summary>O6: puts the tile holding pieces[i] into slot i and taps OK.</summary>
        static void BuildPage(AppRun app, string[] pieces)
        {
            for (int i = 0; i < pieces.Length; i++)
            {
                app.Do("tap id=" + i);
                TapHolder(app, pieces[i], Tile);
            }
            // Unlike FillGaps, this taps OK once after all slots are filled, so the whole page is
            // checked in one step.
            app.Do("tap Ok_Knapp");
        }

        [Fact]
        public void O6_SentenceAndWordBuilt_WrongHelpRightToTrophy()
        {
            // Theme 1, chapter 2, part 3 is O6: first a sentence page, then a word page with its
            // own sound.
            var app = Open(1, 2, 3);
            Assert.Contains("[sound] plays Hej4_Media/tema1/snds/t1_o6_mening.mp3", app.Do("tap sound.png"));

            // leker is put in slot 0, which needs Barnen, so slot 0 is bordered Red.
            app.Do("tap id=0");
            TapHolder(app, "leker", Tile);
            app.Do("tap Ok_Knapp");
            Assert.Contains("border " + Red + " id=0", app.Screen);
            WaitFor(app, s => !s.Contains(Red));
            Assert.DoesNotContain(Red, app.Screen);
            app.Do("tap HelpButton1");
            // Help adds a second parken. label to the screen.
            Assert.Equal(2, Regex.Matches(app.Screen, "Label \"parken.\"").Count);

            // The right sentence scores one point; after a delay the word page shows letter tiles,
            // and the sentence tiles are gone.
            BuildPage(app, new[] { "Barnen", "leker", "i", "parken." });
            Assert.Equal(1, Points(app));
            WaitFor(app, s => s.Contains("Label \"k\""));
            Assert.Contains("Label \"k\"", app.Screen);
            Assert.DoesNotContain("Label \"Barnen\"", app.Screen);
            Assert.Contains("[sound] plays Hej4_Media/tema1/snds/t1_o6_leka.mp3", app.Do("tap sound.png"));

            // The four letters l, e, k, a fill the word page; this second right page brings the
            // score to 2 and ends the exercise.
            BuildPage(app, new[] { "l", "e", "k", "a" });
            Assert.Equal(2, Points(app));
            AssertEnd(app);
            // The next button leads to M7c.
            Assert.StartsWith("=== M7c ===", app.Do("tap ex_btn").Split('\n').First(l => l.StartsWith("===")));
        }

        [Fact]
        public void O25_BeginningsPairedWithEndings_WrongRightToTrophy()
        {
            // Theme 1, chapter 4, part 4 is O25; each pair is a beginning with its ending. These
            // frames carry no tile mark, so Holder is called without one.
            var app = Open(1, 4, 4);
            var pairs = new[] { ("Tack för", "ditt brev."), ("Jag hoppas", "att du mår bra."),
                ("Du kan låna böcker", "på biblioteket."), ("Hör av dig", "snart!") };

            TapHolder(app, "Tack för");
            // Tack för tapped with an ending that is not its own puts a Red border on both frames,
            // hence two.
            TapHolder(app, "snart!");
            Assert.Equal(2, Regex.Matches(app.Screen, "border " + Red).Count);
            WaitFor(app, s => !s.Contains(Red));
            Assert.DoesNotContain(Red, app.Screen);

            for (int n = 0; n < pairs.Length; n++)
            {
                TapHolder(app, pairs[n].Item1);
                TapHolder(app, pairs[n].Item2);
                // Right pairs keep their Green borders, so after n + 1 pairs there are 2(n + 1) of
                // them; after the third pair that is 6 borders and 3 points.
                Assert.Equal(2 * (n + 1), Regex.Matches(app.Screen, "border " + Green).Count);
                Assert.Equal(n + 1, Points(app));
            }
            AssertEnd(app);
            // O25 is the last part of its chapter here, so the next button returns to MainPage.
            Assert.StartsWith("=== MainPage ===", app.Do("tap ex_btn").Split('\n').First(l => l.StartsWith("===")));
        }

        [Fact]
        public void O5_ATilePutInAFullGapSendsTheOldTileBack()
        {
            var app = Open(1, 2, 2);
            app.Do("tap id=0");
            TapHolder(app, "badhuset", Tile);
            // Gap 0 first holds badhuset and then gets leker. The Holder call below throws unless
            // badhuset is free again, so that call is itself the check.
            app.Do("tap id=0");
            TapHolder(app, "leker", Tile);
            // badhuset is back among the free tiles (white border), so it can go into gap 1.
            Holder(app, "badhuset", "border #FFFFFF id=");

            // With leker in gap 0, badhuset and spelar fill gaps 1 and 2, and all three must then
            // be right.
            app.Do("tap id=1");
            TapHolder(app, "badhuset", Tile);
            app.Do("tap id=2");
            TapHolder(app, "spelar", Tile);
            app.Do("tap Ok_Knapp");
            for (int i = 0; i < 3; i++)
                Assert.Contains("border " + Green + " id=" + i, app.Screen);
            AssertEnd(app);
        }

        /// <summary>
        /// O13: taps before the items are loaded do nothing; the right dot tapped twice counts once
        /// and asks the next word; after the last word the sound button does nothing; after
        /// leaving the screen and coming back the sound ends and dots are taken again.
        /// </summary>
        [Fact]
        public void O13_CountsEachWordOnceAndKeepsWorkingToTheEnd()
        {
            string[] words = { "bänken", "trädet", "cykeln" };
            // NextPart and a 50 ms run land on O13 before its items load, so help and the speaker
            // are tapped in that window.
            var app = Open(1, 2, 0);
            Globals.mp.NextPart();
            app.Phone.Run(50);
            // The output is kept so the test can check at the end that no [error] was printed.
            var all = app.Do("tap HelpButton1", "tap sound.png");
            WaitFor(app, s => s.Contains("dot.png"));
            string word = Regex.Match(app.Screen, "Label \"([^\"]*)\"").Groups[1].Value;
            int id = System.Array.IndexOf(words, word);
            // The right dot is tapped twice in one command; the second tap must not add a point.
            all += app.Do("tap id=" + id, "tap id=" + id);
            Assert.Equal(1, Points(app));
            // Once the green clears, a different word is asked and the score is still 1, so the
            // double tap counted once and moved on one word.
            WaitFor(app, s => !WordFrame(app).Contains(Green));
            Assert.NotEqual(word, Regex.Match(app.Screen, "Label \"([^\"]*)\"").Groups[1].Value);
            Assert.Equal(1, Points(app));
            Assert.DoesNotContain("[error]", all);

            // A fresh run checks leaving and coming back: the speaker still plays, and all three
            // words can still be found.
            app = Open(1, 2, 1);
            WaitFor(app, s => s.Contains("dot.png"));
            app.LeaveAndReturn();
            Assert.Contains("[sound] plays", app.Do("tap sound.png"));
            WaitFor(app, s => Regex.IsMatch(s, @"\[1\]\s+Image HejSvenska4.Interface.sound.png"));
            AnswerDots(app, words);
            AssertEnd(app);
            // A speaker tap after the trophy must print no error.
            Assert.DoesNotContain("[error]", app.Do("tap sound.png"));
        }
    }
}
