/*
 * Checks the start screen and the links and theme tiles reached from it, each test on a new
 * AppRun. Tappable items carry a bracketed number in the rendering, so a line without one cannot
 * be tapped.
 */
using System.Linq;
using Xunit;

namespace HejSvenska4.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsThemeGridWithInactiveThemesDimmedAndNotTappable()
        {
            var app = new AppRun();
            var lines = app.Screen.Split('\n');
            var themes = lines.Where(l => l.Contains("Theme_Icons/")).ToList();
            Assert.Equal(10, themes.Count);
            // Of the ten theme icons, two are active, numbered and not dimmed; the other eight
            // have no number and are dimmed to 0.4.
            Assert.Equal(2, themes.Count(l => l.Contains("[") && !l.Contains("dimmed")));
            Assert.Equal(8, themes.Count(l => !l.Contains("[") && l.Contains("dimmed 0.4")));
            Assert.Contains("\"Innehåll i Hejsvenska 4\"", app.Screen);
            Assert.Contains("id=kontakt@mail.example", app.Screen);
        }

        [Theory]
        [InlineData("innehall", "Tema 10, Rättigheter och skyldigheter")]
        [InlineData("id=info", "Om hejsvenska.se")]
        [InlineData("arbeta", "Arbeta med hejsvenska.se")]
        public void InfoLinkOpensItsTextAndXClosesIt(string link, string text)
        {
            var app = new AppRun();
            // Each link, given by text or id, opens InfoPage with its text, and tapping x returns
            // to MainPage.
            var shown = app.Do("tap " + link);
            Assert.Contains("=== InfoPage ===", shown);
            Assert.Contains(text, shown);
            Assert.Contains("=== MainPage ===", app.Do("tap \"x\""));
        }

        [Fact]
        public void ContactLinkOpensTheMailAddress()
        {
            var app = new AppRun();
            Assert.Contains("[open] mailto:kontakt@mail.example", app.Do("tap kontakt@"));
        }

        [Fact]
        public void ThemeOpensItsChapterGridAndTheBackTileReturnsToTheThemes()
        {
            var app = new AppRun();
            app.Do("tap tema2_ico");
            // Theme 2 shows four chapter icons in place of the theme grid, and the back tile
            // brings all ten themes back.
            Assert.Equal(4, app.Screen.Split('\n').Count(l => l.Contains("tema2/chp_icons/")));
            Assert.DoesNotContain("Theme_Icons", app.Screen);
            app.Do("tap ico_back2");
            Assert.Equal(10, app.Screen.Split('\n').Count(l => l.Contains("Theme_Icons/")));
        }
    }
}
