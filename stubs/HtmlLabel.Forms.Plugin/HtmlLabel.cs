// Stand-in for the HtmlLabel.Forms.Plugin NuGet package, which is not served here. InfoPage.xaml
// names its HtmlLabel; the HTML text is handed on to Xamarin.Forms' own TextType.Html.
using Xamarin.Forms;

namespace LabelHtml.Forms.Plugin.Abstractions
{
    public class HtmlLabel : Label
    {
        public HtmlLabel()
        {
            TextType = TextType.Html;
        }
    }
}
