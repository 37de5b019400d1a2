/*
 * These tests drive the app through AppRun with text commands such as "tap ..." and "wait 100" and
 * check the screens it prints back. The Until and Tap helpers keep retrying until the expected
 * text appears, because the exercise screens react late or ignore taps for a while. Each test
 * reaches its screen through Open and ends with AssertEnd. In between it follows that exercise's
 * path of wrong answer, help, right answers and returning to the screen. Colours are compared as
 * the hex strings the screens print, and #FFFFFF is the reset state after an answer's wait.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace HejSvenska4.Tests
{
    /// <summary>
    /// The choice exercises (O19, O19c, O2, O18a, O4, O4c) run on the shipped lesson data from their
    /// part to the trophy and the next button: a wrong answer, help where the part has it, the right
    /// answers. The screens wait 2 s after an answer and ignore taps while their sound (300 ms here)
    /// plays, so the tests wait in short steps for what they expect and tap again when a tap fell
    /// into a sound.
    /// </summary>
    public class ChoiceExerciseTests
    {
        /// <summary>
        /// The border or background colours the choice screens print for a right and a wrong
        /// answer.
        /// </summary>
        const string Green = "#90C83F", Red = "#ED5E2A";

        /// <summary>The last screen in what was printed.</summary>
        static string Last(string printed) => printed.Substring(Math.Max(0, printed.LastIndexOf("=== ")));

        /// <summary>The first line of the last screen printed that holds the text.</summary>
        static string Line(string printed, string text) =>
            Last(printed).Split('\n').FirstOrDefault(l => l.Contains(text)) ?? "";

        /// <summary>
        /// Lets the app run in 100 ms steps until what was printed since <paramref name="since"/>
        /// (by default the screen now) shows what is asked (at most about 6 s); returns it all.
        /// </summary>
        static string Until(AppRun app, Func<string, bool> shown, string since = null)
        {
            // Starting from the current screen means a condition that already holds passes without
            // waiting; a caller can pass earlier output as since so text printed before the call
            // still counts.
            string printed = since ?? app.Screen;
            // Output is appended, not replaced, so the check sees every screen printed meanwhile.
            // At most 60 steps of 100 ms give the 6 s limit.
            for (int i = 0; i < 60 && !shown(printed); i++) printed += app.Do("wait 100");
            // The failure message shows only the last screen of the collected output, to keep it
            // readable.
            Assert.True(shown(printed), "not shown:\n" + Last(printed));
            return printed;
        }

        /// <summary>
        /// Taps until the tap has its effect (a screen ignores taps while its sound plays); returns
        /// what the tap that did printed.
        /// </summary>
        static string Tap(AppRun app, string what, Func<string, bool> done)
        {
            // Unlike Until, each check looks only at the output of the latest tap. After 12
            // ignored taps it fails with that last tap's output.
            string printed = "";
            for (int i = 0; i < 12; i++)
                if (done(printed = app.Do("tap " + what))) return printed;
            throw new Xunit.Sdk.XunitException("tap " + what + " had no effect:\n" + printed);
        }

        /// <summary>Taps until the line of the tapped view shows the change.</summary>
        static string Tap(AppRun app, string what, string change) => Tap(app, what, p => Line(p, what).Contains(change));

        /// <summary>
        /// Opens the part by theme, chapter and part numbers and waits until the screen with the
        /// given name is printed.
        /// </summary>
        static AppRun Open(int theme, int chapter, int part, string screen)
        {
            var app = new AppRun();
            app.OpenPart(theme, chapter, part);
            Until(app, p => p.Contains("=== " + screen + " ==="));
            // The next button must not be present before any answer is given.
            Assert.DoesNotContain("ex_btn.png", app.Screen);
            return app;
        }

        /// <summary>
        /// Points are counted in the last screen only, one point image per right answer, so the
        /// count shows that no answer scored twice.
        /// </summary>
        static void AssertEnd(AppRun app, int points)
        {
            Until(app, p => Last(p).Contains("pokal.png"));
            Assert.Contains("ex_btn.png", Last(app.Screen));
            Assert.Equal(points, Regex.Matches(Last(app.Screen), "poangStreck_Single_Correct.png").Count);
        }

        [Fact]
        public void O19HearAWordAndTapItsPicture()
        {
            // O19 shows three words one at a time, and each word's right picture is the next id in
            // order: 0, 1, 2.
            var app = Open(1, 0, 1, "O19");
            Assert.Contains("Label \"en fotbollsklubb\"", app.Screen);

            // The trailing space in "id=1 " used below keeps the Contains match off lines where
            // "id=1" is followed by more characters.
            Tap(app, "id=1", "border " + Red);
            var again = Until(app, p => Line(p, "id=1 ").Contains("border #FFFFFF"));
            // The word's sound is heard again after the wrong answer, so it is looked for in all
            // output collected up to the reset.
            Assert.Contains("t1_o19_fotbollsklubb.mp3", again);

            // Help dims the two wrong pictures to 0.3 and leaves the right one undimmed.
            var help = Tap(app, "HelpButton1", p => Line(p, "id=1 ").Contains("dimmed 0.3"));
            Assert.Contains("dimmed 0.3", Line(help, "id=2 "));
            Assert.DoesNotContain("dimmed", Line(help, "id=0 "));

            Tap(app, "id=0", "border " + Green);
            Until(app, p => Last(p).Contains("Label \"en bokcirkel\""));
            Tap(app, "id=1", "border " + Green);
            Until(app, p => Last(p).Contains("Label \"en dansgrupp\""));
            Tap(app, "id=2", "border " + Green);
            AssertEnd(app, 3);
        }

        [Fact]
        public void O19cHearAWordAndTapTheWrittenWord()
        {
            var app = Open(1, 0, 2, "O19c");
            Assert.Contains("Label \"styrelse\"", app.Screen);

            // The first sound tap can fall into the opening sound, so Tap repeats it until the
            // question sound is printed.
            Tap(app, "sound.png", p => p.Contains("t1_o19c_medlem.mp3"));
            Tap(app, "id=2", "border " + Red);
            Until(app, p => Line(p, "id=2").Contains("border #FFFFFF"));

            var help = Tap(app, "HelpButton1", p => Line(p, "id=3").Contains("dimmed 0.3"));
            Assert.DoesNotContain("dimmed", Line(help, "id=0"));

            Tap(app, "id=0", "border " + Green);
            // Waiting for the border to turn white again comes before the next tap, because taps
            // made during the 2 s wait after a right answer are ignored.
            Until(app, p => Line(p, "id=0").Contains("border #FFFFFF"));
            Tap(app, "sound.png", p => p.Contains("t1_o19c_avgift.mp3"));
            Tap(app, "id=1", "border " + Green);
            Until(app, p => Line(p, "id=1").Contains("border #FFFFFF"));
            Tap(app, "id=2", "border " + Green);
            Until(app, p => Line(p, "id=2").Contains("border #FFFFFF"));
            Tap(app, "id=3", "border " + Green);
            AssertEnd(app, 4);
        }

        [Fact]
        public void O2LookAtThePictureAndChooseTheSentence()
        {
            var app = Open(1, 0, 3, "O2");
            Assert.Contains("t1_o2_simning.png", app.Screen);
            // Each sentence has its own sound whose id is its file name; tapping it plays that
            // file.
            Tap(app, "id=t1_o2_gitarr.mp3", p => p.Contains("[sound] plays Hej4_Media/tema1/snds/t1_o2_gitarr.mp3"));

            // A wrong answer turns red, shows the right answer in green and puts the mistake image
            // into the top bar.
            var wrong = Tap(app, "id=False", "bg " + Red);
            Assert.Contains("bg " + Green, Line(wrong, "id=True"));
            Assert.Contains("2fel_1.png", wrong);
            Until(app, p => Line(p, "id=True").Contains("bg #FFFFFF"));

            var help = Tap(app, "HelpButton1", p => Line(p, "id=False").Contains("dimmed 0.3"));
            Assert.DoesNotContain("dimmed", Line(help, "id=True"));

            // The first page has no question sound: its corrSnd plays and its end opens the next page.
            Assert.Contains("t1_o2_hon_simmar.mp3", Tap(app, "id=True", "bg " + Green));
            // The second page's question sound must be in the output collected while waiting for
            // its picture.
            Assert.Contains("t1_o2_vad_gor_de.mp3", Until(app, p => Last(p).Contains("t1_o2_mote.png")));
            Tap(app, "id=True", "bg " + Green);
            AssertEnd(app, 2);
        }

        [Fact]
        public void O18aFillTheGapInTheSentence()
        {
            // A wrong word is put into the gap of the printed sentence, and the gap comes back
            // after the wait.
            var app = Open(1, 0, 4, "O18a");
            Assert.Contains("\"Jag ______ med i en förening.\"", app.Screen);
            Tap(app, "sound.png", p => p.Contains("jag_ar_med.mp3"));

            var wrong = Tap(app, "id=har", "bg " + Red);
            Assert.Contains("\"Jag har med i en förening.\"", wrong);
            Assert.Contains("bg " + Green, Line(wrong, "id=är"));
            Until(app, p => Last(p).Contains("\"Jag ______ med i en förening.\""));

            var help = Tap(app, "HelpButton1", p => Line(p, "id=blir").Contains("dimmed 0.3"));
            Assert.DoesNotContain("dimmed", Line(help, "id=är"));

            // The tap's own output may already reach the next sentence, so either the green mark
            // or the next page counts as the tap taking effect.
            Tap(app, "id=är", p => Line(p, "id=är").Contains("bg " + Green) || Last(p).Contains("\"Vi ______"));
            Until(app, p => Last(p).Contains("\"Vi ______ varje måndag.\""));
            Tap(app, "id=träffat", "bg " + Red);
            Until(app, p => Line(p, "id=träffas").Contains("bg #FFFFFF"));
            Tap(app, "id=träffas", "bg " + Green);
            AssertEnd(app, 2);
        }

        [Fact]
        public void O4ListenAndChooseTheAnswerWithHintVideo()
        {
            // For this part, help plays a hint video instead of dimming choices.
            var app = Open(1, 1, 2, "O4");
            Assert.Contains("\"Hur länge får jag låna boken?\"", app.Screen);
            Tap(app, "sound.png", p => p.Contains("t1_o4_fraga1.mp3"));

            var wrong = Tap(app, "id=False", "bg " + Red);
            Assert.Contains("bg " + Green, Line(wrong, "id=True"));
            Assert.Contains("2fel_1.png", wrong);
            Until(app, p => Line(p, "id=True").Contains("bg #FFFFFF"));

            var help = Tap(app, "HelpButton1", p => Last(p).Contains("VideoPlayer Hej4_Media/tema1/movies/t1_o4_hjalp.mp4"));
            // Passing the help tap's output as since lets the video's play line count even if it
            // was printed during that tap.
            Until(app, p => p.Contains("[video] plays Hej4_Media/tema1/movies/t1_o4_hjalp.mp4"), help);
            Tap(app, "CloseButton1", p => !Last(p).Contains("VideoPlayer"));

            Tap(app, "id=True", "bg " + Green);
            Until(app, p => Last(p).Contains("\"Var lämnar jag tillbaka boken?\""));
            Tap(app, "id=True", "bg " + Green);
            AssertEnd(app, 2);
        }

        [Fact]
        public void O4cHearTheWordAndChooseIt()
        {
            // O4c has no help button, so this test has no help step.
            var app = Open(1, 1, 3, "O4c");
            Assert.Contains("\"bok\"", app.Screen);
            Assert.DoesNotContain("HelpButton1", app.Screen);

            var wrong = Tap(app, "id=False", "bg " + Red);
            Assert.Contains("bg " + Green, Line(wrong, "id=True"));
            // After a wrong answer the page's word is heard again before the colours reset.
            Assert.Contains("t1_o4c_bok.mp3", Until(app, p => Line(p, "id=True").Contains("bg #FFFFFF")));

            // playSndAfterCorr: the page's sound plays again and its end opens the next page.
            Tap(app, "id=True", p => Line(p, "id=True").Contains("bg " + Green) || p.Contains("\"tidning\""));
            Until(app, p => Last(p).Contains("\"tidning\""));
            Tap(app, "id=True", "bg " + Green);
            AssertEnd(app, 2);
        }

        [Fact]
        public void O2RightAnswerTappedTwiceCountsOnceAndTapsAfterTheEndAreIgnored()
        {
            var app = Open(1, 0, 3, "O2");
            // With SettleMilliseconds lowered to 100, the second tap arrives while the first right
            // answer is still waiting. AssertEnd's count of 2 then shows that each page scored
            // once.
            app.Phone.SettleMilliseconds = 100;
            app.Do("tap id=True", "tap id=True");
            app.Phone.SettleMilliseconds = 500;
            Until(app, p => Last(p).Contains("t1_o2_mote.png"));
            app.Phone.SettleMilliseconds = 100;
            app.Do("tap id=True", "tap id=True");
            app.Phone.SettleMilliseconds = 500;
            AssertEnd(app, 2);
            // Taps after the trophy, followed by 2.5 s, must print no error and no mistake image.
            var after = app.Do("tap id=False", "tap id=True", "wait 2500");
            Assert.DoesNotContain("[error]", after);
            Assert.DoesNotContain("2fel_1.png", after);
        }

        [Fact]
        public void O4ScoresEachPageOnceAndHearsItsSoundsAfterReturning()
        {
            // Taps here to confirm the sound replays after leaving; the wrong answer is tapped
            // after the end.
            ScoresEachPageOnceAfterAReturn(Open(1, 1, 2, "O4"), "t1_o4_fraga1.mp3", "Var lämnar jag tillbaka boken?", "tap id=False");
        }

        /// <summary>
        /// O4 and O4c alike: back on the screen, the end of its sound is heard again, so the
        /// choices take taps; taps during the wait after a right answer, and after the end, count
        /// for nothing.
        /// </summary>
        static void ScoresEachPageOnceAfterAReturn(AppRun app, string sound, string nextPage, params string[] tapsAfterTheEnd)
        {
            // Leaving and coming back while the opening sound plays must not keep the choices
            // locked. They take taps once the sound tapped again is heard.
            app.LeaveAndReturn();
            Tap(app, "sound.png", p => p.Contains(sound));
            Tap(app, "id=True", "bg " + Green);

            // These taps fall into the wait after the right answer, so exactly one point image may
            // be shown.
            var during = app.Do("tap id=True", "tap id=False");
            Assert.DoesNotContain("[error]", during);
            Assert.Single(Regex.Matches(Last(during), "poangStreck_Single_Correct.png"));
            Assert.DoesNotContain("[error]", Until(app, p => Last(p).Contains("\"" + nextPage + "\"")));
            Tap(app, "id=True", "bg " + Green);
            AssertEnd(app, 2);
            Assert.DoesNotContain("[error]", app.Do(tapsAfterTheEnd));
        }

        /// <summary>
        /// A two-page O4c part given inline: each page has a subject sound and two text choices.
        /// The hint video and the replay after a right answer are switched off.
        /// </summary>
        const string O4cPages = "<hintVideo>0</hintVideo><playSndAfterCorr>0</playSndAfterCorr>"
            + "<page><subject><snd>t1_o4c_bok.mp3</snd></subject><object><txt>bok</txt></object><object><txt>bil</txt></object></page>"
            + "<page><subject><snd>t1_o4c_tidning.mp3</snd></subject><object><txt>tidning</txt></object><object><txt>tid</txt></object></page>";

        [Fact]
        public void O4cScoresEachPageOnceAndPlaysItsSoundWithTheButtonHidden()
        {
            // AppRun.Show builds the screen directly from the given settings instead of the
            // shipped lesson data.
            var app = AppRun.Show(s => new Parts.O4c(s), O4cPages);
            Until(app, p => Last(p).Contains("Interface.sound.png"));
            // Here the sound button is tapped after the end as well.
            ScoresEachPageOnceAfterAReturn(app, "t1_o4c_bok.mp3", "tidning", "tap sound.png", "tap id=False");

            // Without the sound button the next page's sound still plays by itself.
            app = AppRun.Show(s => new Parts.O4c(s), "<hideSnd>1</hideSnd><autoplaySound>1</autoplaySound>" + O4cPages);
            // The sound button is hidden and autoplay is on, so the first right answer alone must
            // lead to the next page's sound.
            Tap(app, "id=True", "bg " + Green);
            var next = Until(app, p => Last(p).Contains("\"tidning\""));
            Assert.Contains("[sound] plays Hej4_Media/tema1/snds/t1_o4c_tidning.mp3", next);
            // Playing the next sound must not print the text "Ljudet saknas".
            Assert.DoesNotContain("Ljudet saknas", next);
        }

        [Fact]
        public void O18aTakesNoAnswerAfterTheLastRightOne()
        {
            var app = Open(1, 0, 4, "O18a");
            Tap(app, "id=är", p => Line(p, "id=är").Contains("bg " + Green) || Last(p).Contains("\"Vi ______"));
            Until(app, p => Last(p).Contains("\"Vi ______ varje måndag.\""));
            Tap(app, "id=träffas", "bg " + Green);
            AssertEnd(app, 2);
            // A wrong choice tapped after the last right answer changes nothing: the right one
            // stays green and the wrong one never turns red.
            var late = app.Do("tap id=träffat");
            Assert.DoesNotContain("[error]", late);
            Assert.Contains("bg " + Green, Line(late, "id=träffas"));
            Assert.DoesNotContain("bg " + Red, Line(late, "id=träffat"));
        }

        [Fact]
        public void O19WaitsOutARightAnswerAndKeepsItsStateOnReturn()
        {
            var app = Open(1, 0, 1, "O19");
            Tap(app, "id=0", "border " + Green);
            // Tapped during the wait after a right answer, the next picture is not marked right.
            Assert.DoesNotContain("border " + Green, Line(app.Do("tap id=1"), "id=1 "));
            Until(app, p => Last(p).Contains("Label \"en bokcirkel\""));

            app.LeaveAndReturn();
            // After returning, the screen still shows its three frames, in whatever border colour,
            // its three point slots and the second word, so progress is kept.
            Assert.Equal(3, Regex.Matches(app.Screen, "Frame border \\S+ id=").Count);
            Assert.Equal(3, Regex.Matches(app.Screen, "poangStreck_Single").Count);
            Assert.Contains("Label \"en bokcirkel\"", app.Screen);

            Tap(app, "id=1", "border " + Green);
            Until(app, p => Last(p).Contains("Label \"en dansgrupp\""));
            Tap(app, "id=2", "border " + Green);
            // This tap falls into the wait after the last right answer. Help and sound taps after
            // the end follow, and none of them may print an error.
            var late = app.Do("tap id=0");
            AssertEnd(app, 3);
            late += app.Do("tap HelpButton1", "tap sound.png");
            Assert.DoesNotContain("[error]", late);
        }

        [Fact]
        public void O19cWaitsOutARightAnswerAndKeepsItsStateOnReturn()
        {
            var app = Open(1, 0, 2, "O19c");
            Tap(app, "id=0", "border " + Green);
            // The same tap during the wait as in the O19 test, here with O19c's four written
            // words.
            Assert.DoesNotContain("border " + Green, Line(app.Do("tap id=1"), "id=1"));
            Until(app, p => Line(p, "id=0").Contains("border #FFFFFF"));

            app.LeaveAndReturn();
            // Four frames and four point slots remain after returning, matching O19c's four words.
            Assert.Equal(4, Regex.Matches(app.Screen, "Frame border \\S+ id=").Count);
            Assert.Equal(4, Regex.Matches(app.Screen, "poangStreck_Single").Count);

            Tap(app, "id=1", "border " + Green);
            Until(app, p => Line(p, "id=1").Contains("border #FFFFFF"));
            Tap(app, "id=2", "border " + Green);
            Until(app, p => Line(p, "id=2").Contains("border #FFFFFF"));
            Tap(app, "id=3", "border " + Green);
            // Tapped in the wait after the last answer, this tap must neither score nor fail.
            var late = app.Do("tap id=0");
            AssertEnd(app, 4);
            late += app.Do("tap HelpButton1", "tap sound.png");
            Assert.DoesNotContain("[error]", late);
        }
    }
}
