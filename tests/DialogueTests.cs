using Xunit;

namespace HejSvenska4.Tests
{
    public class DialogueTests
    {
        /// <summary>
        /// O17: lines are placed on bubbles by taps; OK marks a wrong line red, sends it back with
        /// the top bar's mistake, and all right gives the page's point, the next page and at the
        /// end the trophy and the next button.
        /// </summary>
        [Fact]
        public void DialogueLinesGoIntoTheirBubblesToTheEnd()
        {
            var app = new AppRun();
            app.OpenPart(1, 1, 1);
            app.Do("tap Grid id=0", "tap Tack för", "tap Ok_Knapp");
            Assert.Contains("1_7_Drop_r_Red.png", app.Screen);
            app.Do("wait 2500");
            Assert.DoesNotContain("Red.png", app.Screen);

            app.Do("tap Grid id=0", "tap Hej! Var", "tap Grid id=1", "tap De finns", "tap Grid id=2", "tap Tack för", "tap Ok_Knapp");
            Assert.Contains("1_7_Drop_Green.png", app.Screen);
            Assert.Contains("poangStreck_Single_Correct.png", app.Screen);
            app.Do("wait 2500");
            Assert.Contains("Vill du följa med", app.Screen);
            app.Do("tap HelpButton");
            Assert.Contains("\"Ja, gärna. När går du?\" text #808080", app.Screen);
            app.Do("wait 3000");

            app.Do("tap Grid id=0", "tap Vill du", "tap Grid id=1", "tap Ja, gärna", "tap Ok_Knapp", "wait 2500");
            Assert.Contains("pokal.png", app.Screen);
            Assert.Contains("ex_btn.png", app.Screen);
        }

        /// <summary>
        /// O17: taps on help, bubbles and lines while a solved page waits for the next one and
        /// after the last page do nothing.
        /// </summary>
        [Fact]
        public void TapsAfterASolvedPageDoNothing()
        {
            var app = new AppRun();
            app.OpenPart(1, 1, 1);
            var all = app.Do("tap Grid id=0", "tap Hej! Var", "tap Grid id=1", "tap De finns", "tap Grid id=2", "tap Tack för",
                "tap Ok_Knapp", "tap HelpButton", "tap Grid id=0", "tap Tack för");
            all += app.WaitFor("Vill du följa med");
            all += app.Do("tap Grid id=0", "tap Vill du", "tap Grid id=1", "tap Ja, gärna", "tap Ok_Knapp");
            all += app.WaitFor("pokal.png");
            all += app.Do("tap HelpButton", "tap Grid id=0", "tap Vill du");
            Assert.Contains("ex_btn.png", app.Screen);
            Assert.DoesNotContain("[error]", all);
        }
    }
}
