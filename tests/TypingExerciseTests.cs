/*
 * Runs the typing and word-marking exercises through AppRun. Answer types into an input found by
 * its view name and sends it with Enter or OK. Until polls in 100 ms waits until a text shows and
 * returns what was printed along the way. Most tests go from a wrong answer through help and the
 * right answers to the trophy. The later ones send answers twice, tap during pauses, leave and
 * come back, or load inline XML through AppRun.Show that names a sound file which is not there.
 * Output is added up so that one check can prove no [error] was printed.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace HejSvenska4.Tests
{
    /// <summary>
    /// The typing and word-marking exercises (O12, O15 = O12, O14, O15b, O24) on the shipped data:
    /// a wrong answer, help, the right answers, to the trophy and the next button.
    /// </summary>
    public class TypingExerciseTests
    {
        /// <summary>
        /// Each right page adds one of these images to the screen.
        /// </summary>
        const string Point = "poangStreck_Single_Correct.png";

        /// <summary>
        /// Lets the app run in short steps until the screen holds the text (at most maxMs), so
        /// the screen's own delays are waited for without guessing them on a busy machine.
        /// Returns all that was printed on the way.
        /// </summary>
        /// <summary>
        /// Types into the input and sends it with Enter or the OK button. The input's number is
        /// read each time, since the speaker button hides while a sound plays.
        /// </summary>
        static string Answer(AppRun app, string input, string text, bool enter = false)
        {
            // The typing and sending output is joined, so callers can look for the sound played by
            // the send.
            var all = app.Do("type " + app.Number(input) + " " + text);
            return all + app.Do(enter ? "enter " + app.Number(input) : "tap Ok_Knapp");
        }

        static string Until(AppRun app, string text, int maxMs = 6000)
        {
            string all = "";
            // The screen is checked before each wait, so a text already shown costs nothing. ms
            // counts the waits asked for, not clock time, so 6000 allows at most 60 waits; the
            // loop ends quietly and leaves the following assert to fail.
            for (int ms = 0; ms < maxMs && !app.Screen.Contains(text); ms += 100)
                all += app.Do("wait 100");
            return all;
        }

        [Fact]
        public void O12TypesTheMissingWordToTheTrophy()
        {
            var app = new AppRun();
            // Theme 1, chapter 3, part 1 is O12, whose input is a CustomEntry.
            app.OpenPart(1, 3, 1);
            Assert.Contains("=== O12 ===", app.Screen);
            Assert.Contains("\"Jag _____ en bild med mina vänner.\"", app.Screen);
            const string entry = "CustomEntry";

            // A wrong word leaves the blank in the sentence and gives no point.
            Answer(app, entry, "delas");
            Assert.Contains("\"Jag _____ en bild", app.Screen);
            Assert.DoesNotContain(Point, app.Screen);

            app.Do("tap HelpButton");
            Assert.Contains("Label \"delar\" text #000000 dimmed 0.7", app.Screen);

            // Sent with Enter, the right word plays the item's sound, fills the blank and adds a
            // point.
            var right = Answer(app, entry, "delar", true);
            Assert.Contains("plays Hej4_Media/tema1/snds/t1_o12_1.mp3", right);
            Assert.Contains("\"Jag delar en bild med mina vänner.\"", app.Screen);
            Assert.Contains(Point, app.Screen);

            // The next sentence shows only after a delay.
            Until(app, "Många följer");
            Assert.Contains("\"Många följer henne på _____.\"", app.Screen);

            // The trophy is looked for in the printed output. Assert.True gets that output as its
            // message, so a failure shows what happened.
            var end = Answer(app, entry, "nätet");
            end += Until(app, "pokal.png");
            Assert.Contains("pokal.png", end);
            Assert.True(app.Screen.Contains("ex_btn.png"), end);
        }

        [Fact]
        public void O15OpensO12WithItsOwnDataToTheTrophy()
        {
            var app = new AppRun();
            // Theme 2, chapter 1, part 3 is O15, which opens O12 with its own picture and
            // sentences.
            app.OpenPart(2, 1, 3);
            Assert.Contains("=== O12 ===", app.Screen);
            Assert.Contains("t2_o15_kvitto.png", app.Screen);
            Assert.Contains("\"Spara alltid _______.\"", app.Screen);
            const string entry = "CustomEntry";

            Answer(app, entry, "kvittot", true);
            Until(app, "Telefonen");
            Assert.Contains("\"Telefonen har två års _______.\"", app.Screen);

            var end = Answer(app, entry, "garanti", true);
            end += Until(app, "pokal.png");
            Assert.Contains("pokal.png", end);
            Assert.True(app.Screen.Contains("ex_btn.png"), end);
        }

        [Fact]
        public void O14TypesTheMissingLetterToTheTrophy()
        {
            var app = new AppRun();
            // Theme 1, chapter 3, part 2 is O14: the sentence is shown as labels before and after
            // the missing letter, and the letter goes into a plain Entry.
            app.OpenPart(1, 3, 2);
            Assert.Contains("=== O14 ===", app.Screen);
            Assert.Contains("Label \"Jag har en ny \"", app.Screen);
            Assert.Contains("Label \"ator.\"", app.Screen);
            const string entry = "Entry";

            // A wrong letter clears the entry and gives no point.
            Answer(app, entry, "t");
            Assert.Contains("Entry \"\"", app.Screen);
            Assert.DoesNotContain(Point, app.Screen);

            app.Do("tap HelpButton");
            // Help writes the letter into the entry and hides OK. The test waits for the entry to
            // be empty again before it answers.
            Assert.Contains("Entry \"d\"", app.Screen);
            Assert.DoesNotContain("Ok_Knapp", app.Screen);

            Until(app, "Entry \"\"");
            var right = Answer(app, entry, "d", true);
            Assert.Contains("plays Hej4_Media/tema1/snds/t1_o14_1.mp3", right);
            Assert.Contains(Point, app.Screen);

            Until(app, "Hon tar en");
            Assert.Contains("Label \"Hon tar en \"", app.Screen);

            // The second page ends the exercise.
            var end = Answer(app, entry, "b");
            end += Until(app, "pokal.png");
            Assert.Contains("pokal.png", end);
            Assert.True(app.Screen.Contains("ex_btn.png"), end);
        }

        [Fact]
        public void O15bTypesTheWholeSentenceToTheTrophy()
        {
            var app = new AppRun();
            // O15b takes a whole sentence in an Editor; an exclamation mark where a full stop
            // belongs counts as wrong.
            app.OpenPart(1, 4, 2);
            Assert.Contains("=== O15b ===", app.Screen);
            Assert.Contains("\"Vad kan jag göra? Skriv svaret.\"", app.Screen);
            const string editor = "Editor";

            Answer(app, editor, "Du kan gå med i en kör!");
            Assert.Contains("Editor \"\"", app.Screen);
            Assert.DoesNotContain(Point, app.Screen);

            app.Do("tap HelpButton");
            // Help shows the answer in the editor, dimmed to 0.5; the test waits for the editor to
            // be empty before typing.
            Assert.Contains("Editor \"Du kan gå med i en kör.\" dimmed 0.5", app.Screen);

            Until(app, "Editor \"\"");
            var right = Answer(app, editor, "Du kan gå med i en kör.");
            // The right answer's sound may print after the send, so Until's output is added before
            // the check.
            right += Until(app, "Skriv hur brevet");
            Assert.Contains("plays Hej4_Media/tema1/snds/t1_o15b_1.mp3", right);
            Assert.Contains(Point, app.Screen);
            Assert.Contains("\"Skriv hur brevet slutar.\"", app.Screen);

            var end = Answer(app, editor, "Hälsningar Sara");
            end += Until(app, "pokal.png");
            Assert.Contains("pokal.png", end);
            Assert.True(app.Screen.Contains("ex_btn.png"), end);
        }

        [Fact]
        public void O24MarksTheVerbsToTheTrophy()
        {
            var app = new AppRun();
            // O24: words are tapped to mark them, and OK checks the marks.
            app.OpenPart(1, 4, 3);
            Assert.Contains("=== O24 ===", app.Screen);

            app.Do("tap Jag", "tap skriver", "tap Ok_Knapp");
            // Jag and skriver are marked. OK colours the wrong mark with the same red code as Red
            // in PlaceExerciseTests and the right one with Green's code; the unmarked verb kan
            // gets red too, and no point is given.
            Assert.Contains("Label \"Jag\" text #ED5E2A", app.Screen);
            Assert.Contains("Label \"skriver\" text #90C83F", app.Screen);
            Assert.Contains("Label \"kan\" text #ED5E2A", app.Screen);
            Assert.DoesNotContain(Point, app.Screen);

            // The page is ready again when Jag shows as a plain numbered label.
            Until(app, "Label \"Jag\" id=0");
            app.Do("tap HelpButton");
            // Help sets the verbs apart from the other words by text colour, for example gå and
            // med.
            Assert.Contains("Label \"gå\" text #000000", app.Screen);
            Assert.Contains("Label \"med\" text #C0C0C0", app.Screen);

            Until(app, "Ok_Knapp");
            // With all three verbs marked, gå turns green and a point is added.
            app.Do("tap skriver", "tap kan", "tap gå", "tap Ok_Knapp");
            Assert.Contains("Label \"gå\" text #90C83F", app.Screen);
            Assert.Contains(Point, app.Screen);

            // The second page, with ses, ends the exercise.
            Until(app, "\"ses\"");
            Assert.Contains("Label \"ses\"", app.Screen);

            var end = app.Do("tap ses", "tap Ok_Knapp");
            end += Until(app, "pokal.png");
            Assert.Contains("pokal.png", end);
            Assert.True(app.Screen.Contains("ex_btn.png"), end);
        }

        [Fact]
        public void O24PlaysItsSoundAfterAReturnAndTakesNoTapOnASolvedPage()
        {
            var app = new AppRun();
            app.OpenPart(1, 4, 3);
            // After leaving and coming back, the speaker still plays, and the [1] line shows it is
            // back once the sound ends.
            app.LeaveAndReturn();
            Assert.Contains("t1_o24_1.mp3", app.Do("tap sound.png"));
            Until(app, "[1]  Image HejSvenska4.Interface.sound.png");
            Assert.Contains("[1]  Image HejSvenska4.Interface.sound.png", app.Screen);

            // OK is tapped twice on a page that is already right; skriver must stay green.
            app.Do("tap skriver", "tap kan", "tap gå", "tap Ok_Knapp", "tap Ok_Knapp");
            Assert.Contains("Label \"skriver\" text #90C83F", app.Screen);
            Until(app, "\"ses\"");
            var late = app.Do("tap ses", "tap Ok_Knapp");
            late += Until(app, "pokal.png");
            // Taps after the trophy must print no error, and ses keeps its green.
            late += app.Do("tap Ok_Knapp", "tap sound.png");
            Assert.DoesNotContain("[error]", late);
            Assert.Contains("Label \"ses\" text #90C83F", app.Screen);
        }

        /// <summary>
        /// O12: a right answer sent again during the pause counts once and moves on one item; a
        /// missing sound still lets the learner go on page by page; after leaving the screen and
        /// coming back a right answer still moves on.
        /// </summary>
        [Fact]
        public void O12TakesEachRightAnswerOnceAndMovesOnOneItem()
        {
            const string entry = "CustomEntry";
            var app = new AppRun();
            app.OpenPart(1, 3, 1);
            // The right answer sent twice during the pause must leave one point and move on to the
            // second item only.
            var all = Answer(app, entry, "delar", true) + Answer(app, entry, "delar", true);
            Assert.Single(Regex.Matches(app.Screen, Point));
            all += Until(app, "Många följer");
            Assert.Contains("\"Många följer henne på _____.\"", app.Screen);
            Assert.DoesNotContain("[error]", all);

            // With autoplay on, the first page names a sound file that is missing; the app shows
            // an alert and still goes on.
            app = AppRun.Show(s => new Parts.O12(s), "<autoplaySound>1</autoplaySound>"
                + "<page><snd>saknas.mp3</snd><txt>Jag ***delar en bild.</txt></page>"
                + "<page><snd>t1_o12_2.mp3</snd><txt>Vi ***ses snart.</txt></page>"
                + "<page><snd>t1_o12_1.mp3</snd><txt>Hon ***tar en bild.</txt></page>");
            all = Answer(app, entry, "delar", true);
            Assert.Contains("[alert] Alert: Ljudet saknas", all);
            // Waits for page two and then for the speaker to show again; page two's sound must
            // have played by autoplay.
            all += Until(app, "Vi ___ snart.") + Until(app, "Interface.sound.png");
            Assert.Contains("plays Hej4_Media/tema1/snds/t1_o12_2.mp3", all);
            all += Answer(app, entry, "ses", true) + Until(app, "Hon ___ en bild.");
            all += Answer(app, entry, "tar", true) + Until(app, "pokal.png");
            // Three right pages give three points and the next button.
            Assert.Equal(3, Regex.Matches(app.Screen, Point).Count);
            Assert.Contains("ex_btn.png", app.Screen);
            Assert.DoesNotContain("[error]", all);

            app = new AppRun();
            app.OpenPart(1, 3, 1);
            // After leaving and coming back, the right answer still moves on.
            app.LeaveAndReturn();
            Answer(app, entry, "delar", true);
            Until(app, "Många följer");
            Assert.Contains("\"Många följer henne på _____.\"", app.Screen);
        }

        /// <summary>
        /// O14: Enter again after a right answer counts once and moves on one page; Enter while
        /// help shows the letter gives no point; after leaving the screen and coming back a right
        /// answer still moves on.
        /// </summary>
        [Fact]
        public void O14TakesEachRightLetterOnceAndMovesOnOnePage()
        {
            const string entry = "Entry";
            var app = new AppRun();
            app.OpenPart(1, 3, 2);
            // Enter is sent again at once after the right letter, and it must not count twice.
            var all = Answer(app, entry, "d", true) + app.Do("enter " + app.Number(entry));
            Assert.Single(Regex.Matches(app.Screen, Point));
            all += Until(app, "Hon tar en");
            // Enter while help shows b must not score, so the score stays at one.
            app.Do("tap HelpButton");
            Assert.Contains("Entry \"b\"", app.Screen);
            all += app.Do("enter " + app.Number(entry));
            Assert.Single(Regex.Matches(app.Screen, Point));
            Until(app, "Entry \"\"");
            // After help clears, a typed b gives the second point.
            all += Answer(app, entry, "b") + Until(app, "pokal.png");
            Assert.Equal(2, Regex.Matches(app.Screen, Point).Count);
            Assert.DoesNotContain("[error]", all);

            app = new AppRun();
            app.OpenPart(1, 3, 2);
            app.LeaveAndReturn();
            Answer(app, entry, "d", true);
            Until(app, "Hon tar en");
            Assert.Contains("Label \"Hon tar en \"", app.Screen);
        }

        /// <summary>
        /// O15b: a missing sound moves on one page; typing or tapping the sound while the last
        /// page's sound plays changes nothing; after leaving the screen and coming back twice a
        /// right answer still moves on.
        /// </summary>
        [Fact]
        public void O15bMovesOnOnePageAndIgnoresInputAfterTheRightAnswer()
        {
            const string editor = "Editor";
            // Page one's sound is missing. The right answer must still move on to page two only.
            // "Sida t" matches both later pages, so the Contains that follows tells them apart.
            var app = AppRun.Show(s => new Parts.O15b(s),
                "<page><snd>saknas.mp3</snd><txt>Hej du.</txt><showTxt>Sida ett</showTxt></page>"
                + "<page><snd>t1_o15b_2.mp3</snd><txt>Vi ses.</txt><showTxt>Sida två</showTxt></page>"
                + "<page><snd>t1_o15b_1.mp3</snd><txt>Tack.</txt><showTxt>Sida tre</showTxt></page>");
            Answer(app, editor, "Hej du.");
            Until(app, "Sida t");
            Assert.Contains("\"Sida två\"", app.Screen);

            app = new AppRun();
            app.OpenPart(1, 4, 2);
            // On the last page, the answer is typed and sent with a 100 ms settle. Then more
            // typing and a speaker tap come while its sound plays; none of these may print an
            // [error] or a [phone] line.
            var all = Answer(app, editor, "Du kan gå med i en kör.") + Until(app, "Skriv hur brevet");
            all += app.Do("type " + app.Number(editor) + " Hälsningar Sara");
            app.Phone.SettleMilliseconds = 100;
            all += app.Do("tap Ok_Knapp");
            all += app.Do("type " + app.Number(editor) + " Hälsningar", "tap sound.png") + Until(app, "pokal.png");
            Assert.Contains("ex_btn.png", app.Screen);
            all += app.Do("tap sound.png");
            Assert.DoesNotContain("[error]", all);
            Assert.DoesNotContain("[phone]", all);

            app = new AppRun();
            app.OpenPart(1, 4, 2);
            // Two rounds of leaving and coming back happen before the answer.
            app.LeaveAndReturn();
            app.LeaveAndReturn();
            Answer(app, editor, "Du kan gå med i en kör.");
            Until(app, "Skriv hur brevet");
            Assert.Contains("\"Skriv hur brevet slutar.\"", app.Screen);
        }
    }
}
