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
    }
}
