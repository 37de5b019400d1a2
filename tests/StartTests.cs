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
            Assert.Equal(2, themes.Count(l => l.Contains("[") && !l.Contains("dimmed")));
            Assert.Equal(8, themes.Count(l => !l.Contains("[") && l.Contains("dimmed 0.4")));
            Assert.Contains("\"Innehåll i Hejsvenska 4\"", app.Screen);
            Assert.Contains("id=kontakt@mail.example", app.Screen);
        }
    }
}
