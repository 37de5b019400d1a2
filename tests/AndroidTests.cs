/*
 * Tests the Android start-up against a real HTTP server on the loopback address. xUnit makes a new
 * instance for each test, so every test gets its own zip, its own free port and its own empty
 * storage folder before any AppRun starts. A test that wants the download to succeed calls
 * StartServer first; until then nothing listens on the port and the download fails. Dispose stops
 * the listener, which ends the serving thread, and then deletes the zip.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using HejSvenska4.Host;
using Xunit;

namespace HejSvenska4.Tests
{
    /// <summary>
    /// The Android path: the media zip comes from a server on this machine into a fresh local
    /// storage, and media and sounds are played from there.
    /// </summary>
    public class AndroidTests : IDisposable
    {
        readonly string zip = Path.Combine(Path.GetTempPath(), "hej4-test-" + Guid.NewGuid() + ".zip");
        readonly int port;
        HttpListener server;

        public AndroidTests()
        {
            // Packs the Hej4_Media folder beside the test binaries into the zip that Serve sends.
            MediaZip.Make(Path.Combine(AppContext.BaseDirectory, "Hej4_Media"), zip);
            // Binding to port 0 lets the system pick a free port. The probe is stopped at once so
            // the HttpListener can take the same port later, and until then nothing answers there.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            AppHead.MediaServer = "http://127.0.0.1:" + port + "/";
            // Each test starts with no downloaded media in storage.
            AppHead.Storage = Directory.CreateTempSubdirectory("hej4-test-storage-").FullName;
        }

        /// <summary>Serves the zip at the path the app asks for, the second half after a pause.</summary>
        void StartServer()
        {
            server = new HttpListener();
            server.Prefixes.Add(AppHead.MediaServer);
            server.Start();
            new Thread(() =>
            {
                // GetContext blocks until a request comes and throws once the listener is stopped,
                // which ends the loop. As a background thread it does not keep the process alive.
                try
                {
                    while (true) Serve(server.GetContext());
                }
                catch (Exception) { } // the listener was stopped
            }) { IsBackground = true }.Start();
        }

        void Serve(HttpListenerContext context)
        {
            // Any path other than the one the app requests gets a 404, so a wrong download URL
            // shows up as a failed download.
            if (context.Request.Url.AbsolutePath != "/Zippar/Hej4_Media.zip")
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }
            var bytes = File.ReadAllBytes(zip);
            // The full length is announced before only half the bytes are sent, so the client can
            // show progress against the total.
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length / 2);
            context.Response.OutputStream.Flush();
            // The pause keeps the download running long enough for the tests to see the 'Hämtar
            // media: ' progress text before it disappears.
            Thread.Sleep(1500);
            // The second write sends whatever is left, including the odd byte. For 10,001 bytes
            // the two halves are 5,000 and 5,001 bytes.
            context.Response.OutputStream.Write(bytes, bytes.Length / 2, bytes.Length - bytes.Length / 2);
            context.Response.Close();
        }

        [Fact]
        public void ModelScreenPlaysItsSoundsFromLocalStorageToItsEnd()
        {
            StartServer();
            var app = new AppRun(true);
            // Waiting for the progress text to appear and then vanish means the download and unzip
            // are done before the part opens.
            app.WaitFor("Hämtar media: ");
            app.WaitFor("Hämtar media: ", false);
            var local = Path.Combine(AppHead.Storage, "Hej4_Media") + "/";
            app.OpenPart(1, 3, 0);
            Assert.Contains("[sound] plays " + local + "t1_tip_m7c.mp3", app.Do("tap sound.png"));
            foreach (var word in new[] { "dela", "gilla", "följa", "inlägg", "ladda upp" })
            {
                Assert.DoesNotContain("ex_btn.png", app.Screen);
                // DoUntil retries because the screen ignores taps while the previous word's sound
                // still plays. The next button stays hidden until the last word has been heard.
                Assert.Contains("[sound] plays " + local + "t1_m7c_", app.DoUntil("tap " + word, "[sound] plays"));
            }
            app.WaitFor("ex_btn.png");
            Assert.Contains("ex_btn.png", app.Screen);
        }

        [Fact]
        public void RightAnswerPlaysTheSentenceFromLocalStorageAndMovesOn()
        {
            StartServer();
            var app = new AppRun(true);
            app.WaitFor("Hämtar media: ");
            app.WaitFor("Hämtar media: ", false);
            app.OpenPart(1, 0, 4);
            var local = Path.Combine(AppHead.Storage, "Hej4_Media") + "/";
            Assert.Contains("[sound] plays " + local + "t1_o18a_jag_ar_med.mp3", app.DoUntil("tap id=är", "[sound] plays"));
            app.WaitFor("Vi ______ varje måndag.");
            Assert.Contains("Vi ______ varje måndag.", app.Screen);
        }

        public void Dispose()
        {
            // Stopping makes the serving thread's GetContext throw, which ends it. The server is
            // null in any test that never started it.
            try { server?.Stop(); } catch (ObjectDisposedException) { }
            File.Delete(zip);
        }

        [Fact]
        public void FirstStartDownloadsAndUnzipsTheMediaWithProgress()
        {
            StartServer();
            var app = new AppRun(true);
            Assert.Contains("Hämtar media: ", app.WaitFor("Hämtar media: ") + app.WaitFor("Hämtar media: ", false));
            // A file from inside the zip, found under storage, shows the zip was unpacked there.
            Assert.True(File.Exists(Path.Combine(AppHead.Storage, "Hej4_Media", "t1_m7_kor.png")));
            app.Do("tap tema1_ico");
            Assert.Contains(Path.Combine(AppHead.Storage, "Hej4_Media", "t1_kap1_ico.png"), app.Screen);
        }

        [Fact]
        public void FailedDownloadShowsTheMessageAndTryAgainDownloads()
        {
            // No server is running yet, so the download finds nothing on the port and the failure
            // message appears.
            var app = new AppRun(true);
            app.WaitFor("Kunde inte hämta mediafilerna!");
            Assert.Contains("Kunde inte hämta mediafilerna!", app.Screen);
            StartServer();
            app.Do("tap Försök igen");
            // 'ämta' is in both 'Hämtar media' and 'Kunde inte hämta', so this waits until neither
            // the progress nor the error is on screen.
            app.WaitFor("ämta", false);
            Assert.DoesNotContain("Kunde inte hämta", app.Screen);
            Assert.DoesNotContain("Försök igen", app.Screen);
            Assert.True(File.Exists(Path.Combine(AppHead.Storage, "Hej4_Media", "t2_tip_o1.mp3")));
        }

        [Fact]
        public void ScreensLeftAndShownAgainStillHearTheEndOfTheirSounds()
        {
            StartServer();
            var app = new AppRun(true);
            app.WaitFor("Hämtar media: ");
            app.WaitFor("Hämtar media: ", false);
            // M7c: a word heard after coming back is marked heard.
            app.OpenPart(1, 3, 0);
            // The screen is left and shown again before the tap, so the end of the sound must
            // still reach it afterwards.
            app.LeaveAndReturn();
            app.DoUntil("tap dela", "[sound] plays");
            app.WaitFor("border #90C83F id=0");
            Assert.Contains("border #90C83F id=0", app.Screen);
            // M7: a card heard after coming back is marked heard.
            app.Do("tap home_btn");
            app.OpenPart(1, 4, 1);
            app.WaitFor("sound.png");
            app.LeaveAndReturn();
            // Number gives the tap number of the first tappable line holding id=0, which is the
            // first card.
            app.DoUntil("tap " + app.Number("id=0"), "[sound] plays");
            app.WaitFor("border #90C83F id=0");
            Assert.Contains("border #90C83F id=0", app.Screen);
            // M6: the page replayed after coming back shows its arrow again at its end.
            app.Do("tap home_btn");
            app.OpenPart(1, 1, 0);
            app.WaitFor("next_127.png");
            app.LeaveAndReturn();
            // The page's own sound icon is the last one.
            app.Do("tap " + app.Screen.Split('\n').Last(l => l.StartsWith("[") && l.Contains("sound.png")).Split(']')[0].Substring(1), "wait 200");
            app.WaitFor("next_127.png");
            Assert.Contains("next_127.png", app.Screen);
            // O2: the right answer's sound still opens the next question.
            app.Do("tap home_btn");
            app.OpenPart(1, 0, 3);
            app.LeaveAndReturn();
            // id=True is the right answer here. The picture of the next question is awaited below.
            app.Do("tap id=True");
            app.WaitFor("t1_o2_mote.png");
            Assert.Contains("t1_o2_mote.png", app.Screen);
        }
    }
}
