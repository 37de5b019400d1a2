using System;
using System.Linq;

namespace HejSvenska4.Host
{
    public static class Program
    {
        /// <summary>
        /// Starts the app on the phone stand-in and hands it standard input: one command a line
        /// (tap, type, enter, wait, show, quit). --android runs the Android path.
        /// </summary>
        public static void Main(string[] args)
        {
            var phone = AppHead.Start(args.Contains("--android"), Console.Out);
            phone.Serve(Console.In);
        }
    }
}
