using System.Linq;
using System.Text.RegularExpressions;
using HejSvenska4.Host;
using Phone;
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

        public AppRun(bool android = false)
        {
            Phone = AppHead.Start(android, null);
            Phone.Run(1500);
            Screen = Phone.Screen();
            Phone.TakeOutput();
        }

        /// <summary>Runs the commands one by one and returns everything they printed.</summary>
        public string Do(params string[] commands)
        {
            string all = "";
            foreach (var c in commands)
                all += Screen = Phone.Command(c);
            return all;
        }

        /// <summary>The number the screen gives the first tappable line holding the text.</summary>
        public string Number(string text)
        {
            var line = Phone.Screen().Split('\n').First(l => l.Contains("[") && l.Contains(text));
            return Regex.Match(line, @"\[(\d+)\]").Groups[1].Value;
        }
    }
}
