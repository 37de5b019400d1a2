// The phone stand-in: a headless Xamarin.Forms platform for running the app without a phone.
// It runs a single-threaded main loop with a SynchronizationContext, a ticker and timers, lays the
// top page out at the screen size, prints the screen as text and takes taps and typing as commands.
// Nothing is drawn; sounds and videos are the stand-ins' own (they print what plays).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class HeadlessPhone : IPlatformServices
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread mainThread;
        readonly LoopContext context;
        readonly StringBuilder log = new StringBuilder();
        readonly TextWriter echo;
        readonly List<View> tappables = new List<View>();
        Application app;
        Page shownPage;

        public double ScreenWidth { get; }
        public double ScreenHeight { get; }
        /// <summary>How long each command lets the app's timers and animations run, in milliseconds.</summary>
        public int SettleMilliseconds { get; set; } = 500;

        /// <summary>
        /// Starts the phone on the calling thread, which becomes the main thread. With android the
        /// device reports the Android platform.
        /// </summary>
        public HeadlessPhone(bool android, TextWriter echo = null, double width = 400, double height = 800)
        {
            ScreenWidth = width;
            ScreenHeight = height;
            this.echo = echo;
            mainThread = Thread.CurrentThread;
            // The main loop may hold a pool thread; with more threads ready, timers (Task.Delay,
            // the sounds' ends) fire on time instead of waiting for the pool to grow.
            ThreadPool.GetMinThreads(out int workers, out int ports);
            ThreadPool.SetMinThreads(Math.Max(workers, 8), ports);
            context = new LoopContext(this);
            SynchronizationContext.SetSynchronizationContext(context);
            Console.SetOut(new LogWriter(this));
            RuntimePlatform = android ? Device.Android : Device.iOS;
            Xamarin.Essentials.DeviceInfo.Platform = android ? Xamarin.Essentials.DevicePlatform.Android : Xamarin.Essentials.DevicePlatform.iOS;
            // Every screen gets a fixed 2.5 pixels per unit, unlike a phone, whose display reports
            // its own density.
            Xamarin.Essentials.DeviceDisplay.MainDisplayInfo = new Xamarin.Essentials.DisplayInfo(width * 2.5, height * 2.5, 2.5);
            Device.PlatformServices = this;
            Device.Info = new ScreenInfo(width, height);
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(null);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            // DisplayAlert is printed and answered at once without waiting for a tap. The answer
            // is true whenever the alert has an accept button, unlike a phone, where it depends on
            // the button the user picks.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) =>
            {
                Write("[alert] " + a.Title + ": " + a.Message + " (" + (a.Accept ?? a.Cancel) + ")");
                a.SetResult(a.Accept != null);
            });
        }

        /// <summary>What the platform head does on a phone: shows the app's main page.</summary>
        public void LoadApplication(Application application)
        {
            app = application;
            app.ModalPushed += (s, e) => PageChanged();
            app.ModalPopped += (s, e) => PageChanged();
            PageChanged();
        }

        public Page TopPage
        {
            get
            {
                var stack = app.MainPage.Navigation.ModalStack;
                return stack.Count > 0 ? stack[stack.Count - 1] : app.MainPage;
            }
        }

        void PageChanged()
        {
            var top = TopPage;
            if (top == shownPage) return;
            shownPage?.SendDisappearing();
            shownPage = top;
            LayOut();
            top.SendAppearing();
        }

        public void Write(string line)
        {
            lock (log) log.AppendLine(line);
            echo?.WriteLine(line);
        }

        /// <summary>Returns what was printed since the last call.</summary>
        public string TakeOutput()
        {
            lock (log)
            {
                var s = log.ToString();
                log.Clear();
                return s;
            }
        }

        /// <summary>Runs the main loop for the given time, then lays out the top page.</summary>
        public void Run(int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            long nextLayout = 0;
            while (true)
            {
                long left = milliseconds - watch.ElapsedMilliseconds;
                if (watch.ElapsedMilliseconds >= nextLayout)
                {
                    LayOut();
                    nextLayout = watch.ElapsedMilliseconds + 50;
                }
                if (left <= 0) break;
                if (queue.TryTake(out var action, (int)Math.Min(left, 50)))
                    Execute(action);
            }
            LayOut();
        }

        void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Write("[error] " + e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n').FirstOrDefault()?.Trim());
            }
        }

        void Post(Action action) => queue.Add(action);

        /// <summary>Marks every element of the top page as having a platform and lays the page out at the screen size.</summary>
        void LayOut()
        {
            if (app == null) return;
            PageChanged();
            var page = TopPage;
            Enable(page);
            page.Layout(new Rectangle(0, 0, ScreenWidth, ScreenHeight));
            ForceLayout(page);
        }

        static readonly PropertyInfo platformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        static void Enable(Element element)
        {
            if (element is VisualElement ve && !ve.IsPlatformEnabled)
                platformEnabled.SetValue(ve, true);
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Enable(child);
        }

        static void ForceLayout(Element element)
        {
            if (element is Page page) page.ForceLayout();
            else if (element is Layout layout) layout.ForceLayout();
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                ForceLayout(child);
        }

        // ---- the screen as text ----

        /// <summary>The visible views of the top page in tree order; views that take a tap or typing are numbered.</summary>
        public string Screen()
        {
            var sb = new StringBuilder();
            tappables.Clear();
            var page = TopPage;
            sb.AppendLine("=== " + page.GetType().Name + " ===");
            Print(page, sb, 0);
            return sb.ToString();
        }

        void Print(Element element, StringBuilder sb, int depth)
        {
            if (element is VisualElement ve && (!ve.IsVisible || ve.Opacity <= 0)) return;
            bool printed = false;
            if (element is View view && Describe(view) is string text)
            {
                string number = "    ";
                if (TakesInput(view))
                {
                    tappables.Add(view);
                    number = ("[" + tappables.Count + "]").PadRight(4);
                }
                sb.Append(new string(' ', depth * 2)).Append(number).Append(' ').AppendLine(text);
                printed = true;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Print(child, sb, printed ? depth + 1 : depth);
        }

        static bool TakesInput(View view) =>
            view is Button || view is ImageButton || view is InputView ||
            view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        string Describe(View view)
        {
            var parts = new List<string> { view.GetType().Name };
            switch (view)
            {
                case Label l:
                    parts.Add(Quote(LabelText(l)));
                    if (l.TextColor != Color.Default) parts.Add("text " + Hex(l.TextColor));
                    break;
                case Button b:
                    parts.Add(Quote(b.Text));
                    break;
                case Entry en:
                    parts.Add(Quote(en.Text));
                    break;
                case Editor ed:
                    parts.Add(Quote(ed.Text));
                    break;
                case Image im:
                    parts.Add(SourceName(im.Source));
                    break;
                case ImageButton ib:
                    parts.Add(SourceName(ib.Source));
                    break;
                default:
                    var source = view.GetType().GetProperty("Source")?.GetValue(view);
                    if (source != null)
                    {
                        var path = source.GetType().GetProperty("Path")?.GetValue(source) as string;
                        parts.Add(path ?? source.ToString());
                        break;
                    }
                    var border = BorderColor(view);
                    bool interesting = TakesInput(view) || view is Frame || border != null || view.GetType().Namespace != "Xamarin.Forms";
                    if (!interesting) return null;
                    if (border != null) parts.Add("border " + border);
                    break;
            }
            if (!string.IsNullOrEmpty(view.ClassId)) parts.Add("id=" + view.ClassId);
            if (view.BackgroundColor != Color.Default && view.BackgroundColor.A > 0 && !(view is Layout && !(view is Frame) && view.GetType().Namespace == "Xamarin.Forms"))
                parts.Add("bg " + Hex(view.BackgroundColor));
            if (view.Opacity < 1) parts.Add("dimmed " + view.Opacity.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
            return string.Join(" ", parts);
        }

        static string BorderColor(View view)
        {
            var p = view.GetType().GetProperty("OutlineColor") ?? view.GetType().GetProperty("BorderColor");
            if (p?.GetValue(view) is Color c && c != Color.Default && c.A > 0) return Hex(c);
            return null;
        }

        static string LabelText(Label l)
        {
            string text = l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
            if (text != null && l.TextType == TextType.Html)
            {
                text = Regex.Replace(text, @"<br\s*/?>|</li>|</p>", " ", RegexOptions.IgnoreCase);
                text = Regex.Replace(text, "<[^>]*>", "");
                text = System.Net.WebUtility.HtmlDecode(text);
                text = Regex.Replace(text, @"\s+", " ").Trim();
            }
            return text;
        }

        static string Quote(string s) => "\"" + (s ?? "") + "\"";

        public static string Hex(Color c) =>
            "#" + ((int)(c.R * 255)).ToString("X2") + ((int)(c.G * 255)).ToString("X2") + ((int)(c.B * 255)).ToString("X2");

        /// <summary>A file image's path, or the name of an embedded resource.</summary>
        public static string SourceName(ImageSource source)
        {
            switch (source)
            {
                case null: return "(no picture)";
                case FileImageSource f: return f.File;
                case UriImageSource u: return u.Uri?.ToString();
                case StreamImageSource s: return FindString(s.Stream, 0) ?? "(stream)";
                default: return source.ToString();
            }
        }

        static string FindString(object target, int depth)
        {
            if (target == null || depth > 4) return null;
            if (target is Delegate d) return FindString(d.Target, depth + 1);
            foreach (var field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var value = field.GetValue(target);
                if (value is string s) return s;
                if (value is Delegate || (value != null && value.GetType().Name.Contains("DisplayClass")))
                {
                    var found = FindString(value, depth + 1);
                    if (found != null) return found;
                }
            }
            return null;
        }

        // ---- commands ----

        /// <summary>Runs one command line, lets the app settle and returns what was printed.</summary>
        public string Command(string line)
        {
            line = line.Trim();
            if (line.Length == 0) return "";
            Screen();
            var words = line.Split(new[] { ' ' }, 3);
            int settle = SettleMilliseconds;
            try
            {
                switch (words[0])
                {
                    case "tap":
                        Tap(Find(line.Substring(4).Trim()));
                        break;
                    case "type":
                        if (words.Length < 2) throw new ArgumentException("type N TEXT");
                        var input = Find(words[1]) as InputView ?? throw new ArgumentException(words[1] + " takes no typing");
                        input.Text = words.Length > 2 ? words[2] : "";
                        break;
                    case "enter":
                        switch (Find(words[1]))
                        {
                            case Entry e: e.SendCompleted(); break;
                            case Editor ed: ed.SendCompleted(); break;
                            default: throw new ArgumentException(words[1] + " is no Entry or Editor");
                        }
                        break;
                    case "wait":
                        settle = int.Parse(words[1]);
                        break;
                    case "show":
                        settle = 0;
                        break;
                    default:
                        throw new ArgumentException("unknown command: " + words[0]);
                }
            }
            catch (Exception e) when (!(e is TargetInvocationException))
            {
                Write("[phone] " + e.Message);
            }
            Run(settle);
            Write(Screen());
            return TakeOutput();
        }

        View Find(string what)
        {
            if (int.TryParse(what, out int n))
            {
                if (n < 1 || n > tappables.Count) throw new ArgumentException("no view number " + n);
                return tappables[n - 1];
            }
            return tappables.FirstOrDefault(v => (Describe(v) + InnerText(v)).IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? throw new ArgumentException("nothing to tap with " + what);
        }

        /// <summary>The text of the labels inside a view, so a tile can be tapped by its words.</summary>
        static string InnerText(Element element) =>
            string.Concat(((IElementController)element).LogicalChildren
                .Where(c => !(c is VisualElement v) || (v.IsVisible && v.Opacity > 0))
                .Select(c => (c is Label l ? " " + LabelText(l) : "") + InnerText(c)));

        void Tap(View view)
        {
            Write("[tap] " + Describe(view));
            switch (view)
            {
                case Button b: ((IButtonController)b).SendPressed(); ((IButtonController)b).SendClicked(); ((IButtonController)b).SendReleased(); return;
                case ImageButton ib: ((IButtonController)ib).SendPressed(); ((IButtonController)ib).SendClicked(); ((IButtonController)ib).SendReleased(); return;
            }
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                Execute(() => tap.SendTapped(view));
        }

        /// <summary>Starts the app's screen and reads commands, one a line, until quit or the end of the input.</summary>
        public void Serve(TextReader input, int startMilliseconds = 1500)
        {
            Run(startMilliseconds);
            Write(Screen());
            TakeOutput();
            string line;
            while ((line = input.ReadLine()) != null && line.Trim() != "quit")
                TakeOutputAfter(line);
        }

        void TakeOutputAfter(string line)
        {
            Write("> " + line);
            Command(line);
        }

        // ---- IPlatformServices ----

        public bool IsInvokeRequired => Thread.CurrentThread != mainThread;
        public string RuntimePlatform { get; }
        /// <summary>
        /// The theme is always light, unlike a phone, which reports the system setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Post(action);
        public Ticker CreateTicker() => new LoopTicker(this);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using var md5 = MD5.Create();
            return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 20;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Nothing is downloaded: a fetch through Device fails here, where a phone would load it
        /// over the network.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException("no network on the phone stand-in");
        /// <summary>
        /// This throws, unlike a phone, which gives the app its own isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        /// <summary>
        /// The link is only printed, where a phone would open it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Write("[open] " + uri);
        /// <summary>
        /// Quitting is only printed, and the app keeps running.
        /// </summary>
        public void QuitApplication() => Write("[quit]");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                if (!callback()) timer.Dispose();
            }), null, interval, interval);
        }

        /// <summary>A rough size for a view that has no renderer: text by its length and font size, other views a fixed box.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = null;
            double fontSize = 14;
            switch (view)
            {
                case Label l: text = LabelText(l); fontSize = l.FontSize; break;
                case Button b: text = b.Text; fontSize = b.FontSize; break;
                case Entry e: text = string.IsNullOrEmpty(e.Text) ? "M" : e.Text; fontSize = e.FontSize; break;
                case Editor ed: text = string.IsNullOrEmpty(ed.Text) ? "M" : ed.Text; fontSize = ed.FontSize; break;
            }
            if (fontSize <= 0) fontSize = 14;
            if (text == null) return new SizeRequest(new Size(40, 40));
            double charW = fontSize * 0.55, lineH = fontSize * 1.3;
            double width = Math.Max(charW, text.Length * charW);
            int lines = 1;
            if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && width > widthConstraint)
            {
                lines = (int)Math.Ceiling(width / widthConstraint);
                width = widthConstraint;
            }
            if (view is Button) { width += 20; lineH += 10; }
            return new SizeRequest(new Size(width, lines * lineH), new Size(charW, lineH));
        }

        class LoopContext : SynchronizationContext
        {
            readonly HeadlessPhone phone;
            public LoopContext(HeadlessPhone phone) => this.phone = phone;
            public override void Post(SendOrPostCallback d, object state) => phone.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (!phone.IsInvokeRequired) d(state);
                else
                {
                    using var done = new ManualResetEventSlim();
                    phone.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        class LoopTicker : Ticker
        {
            readonly HeadlessPhone phone;
            Timer timer;
            public LoopTicker(HeadlessPhone phone) => this.phone = phone;
            protected override void EnableTimer() =>
                timer = new Timer(_ => phone.Post(() => SendSignals()), null, 16, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }

        class ScreenInfo : DeviceInfo
        {
            public ScreenInfo(double w, double h)
            {
                ScaledScreenSize = new Size(w, h);
                PixelScreenSize = new Size(w * 2.5, h * 2.5);
            }
            public override Size PixelScreenSize { get; }
            public override Size ScaledScreenSize { get; }
            public override double ScalingFactor => 2.5;
        }

        class LogWriter : TextWriter
        {
            readonly HeadlessPhone phone;
            readonly StringBuilder line = new StringBuilder();
            public LogWriter(HeadlessPhone phone) => this.phone = phone;
            public override Encoding Encoding => Encoding.UTF8;
            public override void Write(char value)
            {
                if (value == '\n') { phone.Write(line.ToString()); line.Clear(); }
                else if (value != '\r') line.Append(value);
            }
        }
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
