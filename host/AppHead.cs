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
        public static HeadlessPhone Start(bool android, TextWriter echo)
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            var phone = new HeadlessPhone(android, echo);
            DependencyService.Register<Utils.IImageResource, ImageResource>();
            phone.LoadApplication(new App());
            return phone;
        }
    }
}
