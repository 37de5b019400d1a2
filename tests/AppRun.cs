using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using HejSvenska4.Host;
using Phone;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HejSvenska4.Tests
{
    /// <summary>
    /// Starts the app as the host does and drives it by the phone's commands.
    /// </summary>
    public class AppRun
    {
        public HeadlessPhone Phone { get; }
        public string Screen { get; private set; }

        public AppRun(bool android = false, double width = 400, double height = 800)
        {
            Phone = AppHead.Start(android, null, width, height);
            Phone.Run(1500);
            // Under load the theme grid, drawn a second after start, can come later.
            for (int i = 0; i < 100 && !Phone.Screen().Contains("id=innehall"); i++)
                Phone.Run(100);
            Screen = Phone.Screen();
            Phone.TakeOutput();
        }

        /// <summary>Runs the commands one by one and returns everything they printed.</summary>
        public string Do(params string[] commands)
        {
            string all = "";
            foreach (var c in commands)
            {
                all += Phone.Command(c);
                Screen = Phone.Screen();
            }
            return all;
        }

        /// <summary>
        /// Lets the app run in short steps until the screen shows the text or the time is out;
        /// returns all that was printed meanwhile.
        /// </summary>
        public string WaitFor(string text, bool shown = true, int milliseconds = 6000)
        {
            string printed = "";
            for (int i = 0; i < milliseconds / 100 && Screen.Contains(text) != shown; i++)
                printed += Do("wait 100");
            return printed;
        }

        /// <summary>
        /// Repeats a command until what it prints holds the text, since a screen ignores taps
        /// while its sound plays; returns what the last one printed.
        /// </summary>
        public string DoUntil(string command, string text)
        {
            string printed = "";
            for (int i = 0; i < 10 && !printed.Contains(text); i++)
                printed = Do(command);
            return printed;
        }

        /// <summary>
        /// Opens a part as a learner does: the theme (1 or 2 of the active ones), the chapter
        /// (0-based) and then MainPage's own NextPart up to the part (0-based).
        /// </summary>
        public string OpenPart(int theme, int chapter, int part)
        {
            Do("tap " + theme, "tap " + (chapter + 2));
            for (int i = 0; i < part; i++)
            {
                Globals.mp.NextPart();
                Phone.Run(Phone.SettleMilliseconds);
            }
            Phone.TakeOutput();
            return Screen = Phone.Screen();
        }

        /// <summary>The number the screen gives the first tappable line holding the text.</summary>
        public string Number(string text)
        {
            var line = Phone.Screen().Split('\n').First(l => l.Contains("[") && l.Contains(text));
            return Regex.Match(line, @"\[(\d+)\]").Groups[1].Value;
        }

        /// <summary>Opens a chapter of theme 1 and shows the screen built from the test's own classSpecs.</summary>
        public static AppRun Show(System.Func<XElement, Page> screen, string classSpecs)
        {
            var app = new AppRun();
            app.OpenPart(1, 0, 0);
            Globals.mp.Navigation.PushModalAsync(screen(XElement.Parse("<classSpecs>" + classSpecs + "</classSpecs>")), false);
            app.Do("wait 300");
            return app;
        }

        /// <summary>
        /// Covers the screen with another page and takes it away again, as when the learner leaves
        /// the screen and comes back to it; returns the screen then.
        /// </summary>
        public string LeaveAndReturn()
        {
            Globals.mp.Navigation.PushModalAsync(new ContentPage(), false);
            Phone.Run(300);
            Globals.mp.Navigation.PopModalAsync(false);
            Phone.Run(Phone.SettleMilliseconds);
            Phone.TakeOutput();
            return Screen = Phone.Screen();
        }
    }
}
