using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace HejSvenska4.Tests
{
    /// <summary>
    /// Slips that gave visibly wrong results, seen in the screens' own views.
    /// </summary>
    public class SlipTests
    {
        static T[] Views<T>(Element element) where T : Element =>
            ((IElementController)element).LogicalChildren.SelectMany(c => Views<T>(c)).Concat(element is T t ? new[] { t } : new T[0]).ToArray();

        [Fact]
        public void M7cWordButtonsGetTheirScaledRadiusAndPadding()
        {
            var app = new AppRun();
            app.OpenPart(1, 3, 0);
            var words = Views<Forms9Patch.Frame>(app.Phone.TopPage).Where(f => f.ClassId != null).ToList();
            Assert.Equal(5, words.Count);
            Assert.All(words, f => Assert.Equal(5, f.OutlineRadius));
            Assert.All(words, f => Assert.Equal(5, f.Padding.Left));
        }
    }
}
