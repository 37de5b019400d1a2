using System;
using System.IO;
using Phone;
using Xamarin.Forms;

namespace HejSvenska4.Host
{
    /// <summary>
    /// The app's head on the phone stand-in, as MainActivity and AppDelegate are on a phone: it
    /// starts the phone, registers the head's own services and loads the app.
    /// </summary>
    public static class AppHead
    {
        /// <summary>The Android path's local storage folder; a new empty one unless set.</summary>
        public static string Storage { get; set; }

        /// <summary>The server the media zip is downloaded from (setting HEJ4_MEDIA_SERVER).</summary>
        public static string MediaServer { get; set; } = Environment.GetEnvironmentVariable("HEJ4_MEDIA_SERVER") ?? "http://127.0.0.1:8000/";

        public static HeadlessPhone Start(bool android, TextWriter echo, double width = 400, double height = 800)
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            var phone = new HeadlessPhone(android, echo, width, height);
            DependencyService.Register<Utils.IImageResource, ImageResource>();
            if (android)
            {
                Storage ??= Directory.CreateTempSubdirectory("hej4-storage-").FullName;
                DependencyService.Register<IFileHelper, FileHelper>();
                DependencyService.Register<IDownloader, Downloader>();
                DependencyService.Register<IZipper, Zipper>();
                DependencyService.Register<IPlaySoundMV, PlaySoundMV>();
                DependencyService.Register<IPlaySimpleSound, PlaySimpleSound>();
            }
            phone.LoadApplication(new App());
            return phone;
        }
    }
}
