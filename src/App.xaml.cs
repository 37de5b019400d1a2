/*
 * Builds the XAML-defined application and opens MainPage as its first page.
 */
using Xamarin.Forms;

namespace HejSvenska4
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            MainPage = new MainPage();
        }
    }
}
