using Xunit;

namespace HejSvenska4.Tests
{
    public class TipScreenTests
    {
        /// <summary>
        /// The screens whose exercise no file describes show their tip, play its sound and have
        /// the next button at once; theme 2 holds them all, in chapter order.
        /// </summary>
        [Theory]
        [InlineData(0, "M1 O1 O3 O4b")]
        [InlineData(1, "M2 O7 O8")]
        [InlineData(2, "M3 O9 O10")]
        [InlineData(3, "M10 O11 O22 O23")]
        public void TipScreenPlaysItsTipAndMovesOn(int chapter, string screens)
        {
            var app = new AppRun();
            app.OpenPart(2, chapter, 0);
            foreach (var screen in screens.Split(' '))
            {
                Assert.Contains("=== " + screen + " ===", app.Screen);
                Assert.Contains("ex_btn.png", app.Screen);
                Assert.Contains("[sound] plays Hej4_Media/tema2/snds/t2_tip_" + screen.ToLower() + ".mp3", app.Do("tap sound.png"));
                app.Do("tap ex_btn");
            }
        }
    }
}
