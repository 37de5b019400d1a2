// Stand-in for the Plugin.SimpleAudioPlayer NuGet package, which is not served here: only the
// members the app calls. No sound comes out: Play prints what plays and raises PlaybackEnded a
// short while later on the caller's synchronization context, as a real short clip would.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer : IDisposable
    {
        event EventHandler PlaybackEnded;
        bool Load(string fileName);
        bool Load(Stream audioStream);
        void Play();
        void Stop();
    }

    public static class CrossSimpleAudioPlayer
    {
        static ISimpleAudioPlayer current;
        /// <summary>How long every sound lasts, in milliseconds.</summary>
        public static int Milliseconds { get; set; } = 300;
        public static ISimpleAudioPlayer Current => current ??= new SimpleAudioPlayer();
        public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new SimpleAudioPlayer();
    }

    class SimpleAudioPlayer : ISimpleAudioPlayer
    {
        string loaded;
        int playing;

        public event EventHandler PlaybackEnded;

        public bool Load(string fileName)
        {
            if (!File.Exists(fileName) && !File.Exists(Path.Combine(AppContext.BaseDirectory, fileName)))
                throw new FileNotFoundException("No sound file", fileName);
            loaded = fileName;
            return true;
        }

        public bool Load(Stream audioStream)
        {
            loaded = audioStream == null ? null : "(sound from a resource)";
            return audioStream != null;
        }

        public async void Play()
        {
            if (loaded == null) return;
            Console.WriteLine("[sound] plays " + loaded);
            int me = ++playing;
            await Task.Delay(CrossSimpleAudioPlayer.Milliseconds);
            if (me == playing)
                PlaybackEnded?.Invoke(this, EventArgs.Empty);
        }

        public void Stop() => playing++;

        public void Dispose() => Stop();
    }
}
