using System;
using System.Linq;

namespace HejSvenska4.Host
{
    public static class Program
    {
        /// <summary>
        /// Starts the app on the phone stand-in and hands it standard input: one command a line
        /// (tap, type, enter, wait, show, quit). --android runs the Android path, with
        /// --storage DIR as its local storage; --make-zip FILE makes the media zip and exits.
        /// </summary>
        public static void Main(string[] args)
        {
            string Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
            if (Option("--make-zip") is string zip)
            {
                MediaZip.Make(System.IO.Path.Combine(AppContext.BaseDirectory, "Hej4_Media"), zip);
                return;
            }
            AppHead.Storage = Option("--storage");
            var phone = AppHead.Start(args.Contains("--android"), Console.Out);
            phone.Serve(Console.In);
        }
    }
}
