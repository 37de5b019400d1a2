using System.Text.RegularExpressions;
using Xunit;

namespace HejSvenska4.Tests
{
    public class LetterBoxTests
    {
        /// <summary>
        /// O14b: OK shows only when every box holds a letter; OK or Enter checks the boxes, a
        /// wrong letter turns red and the page comes again, right pages give points to the end.
        /// </summary>
        [Fact]
        public void LetterBoxesAreTypedAndCheckedToTheEnd()
        {
            var app = new AppRun();
            app.OpenPart(1, 3, 3);
            Assert.DoesNotContain("Ok_Knapp", app.Screen);
            app.Do("type " + app.Number("Entry") + " o");
            Assert.Contains("Ok_Knapp", app.Screen);
            app.Do("tap Ok_Knapp");
            Assert.Contains("border #ED5E2A", app.Screen);
            app.Do("wait 2000", "type " + app.Number("Entry") + " a", "enter " + app.Number("Entry"));
            Assert.Contains("poangStreck_Single_Correct.png", app.Screen);
            app.Do("wait 2000");

            var first = app.Number("Entry");
            app.Do("type " + first + " ö");
            Assert.DoesNotContain("Ok_Knapp", app.Screen);
            app.Do("type " + (int.Parse(first) + 1) + " e", "tap Ok_Knapp");
            Assert.Contains("pokal.png", app.Screen);
            Assert.Contains("ex_btn.png", app.Screen);
        }

        /// <summary>
        /// O14b: OK tapped again on a solved page counts once and moves on one page; Enter while
        /// help shows the answers gives no point; the sound after the last page does nothing;
        /// after leaving the screen and coming back the sound ends and its button is back.
        /// </summary>
        [Fact]
        public void EachPageCountsOnceAndTheSoundWorksToTheEnd()
        {
            const string Point = "poangStreck_Single_Correct.png";
            var app = new AppRun();
            app.OpenPart(1, 3, 3);
            var all = app.Do("type " + app.Number("Entry") + " a", "tap Ok_Knapp", "tap Ok_Knapp");
            Assert.Single(Regex.Matches(app.Screen, Point));
            all += app.WaitFor("Mitt");
            app.Do("tap HelpButton");
            Assert.Contains("Entry \"ö\"", app.Screen);
            all += app.Do("enter " + app.Number("Entry"));
            Assert.Single(Regex.Matches(app.Screen, Point));
            all += app.WaitFor("Entry \"ö\"", false);

            var first = app.Number("Entry");
            all += app.Do("type " + first + " ö", "type " + (int.Parse(first) + 1) + " e", "tap Ok_Knapp");
            Assert.Contains("pokal.png", app.Screen);
            Assert.Equal(2, Regex.Matches(app.Screen, Point).Count);
            all += app.Do("tap sound.png");
            Assert.DoesNotContain("[error]", all);

            app = new AppRun();
            app.OpenPart(1, 3, 3);
            app.LeaveAndReturn();
            Assert.Contains("[sound] plays", app.Do("tap sound.png"));
            app.WaitFor("[1]  Image HejSvenska4.Interface.sound.png");
            Assert.Contains("[1]  Image HejSvenska4.Interface.sound.png", app.Screen);
        }
    }
}
