// Stand-in for the Octane.Xamarin.Forms.VideoPlayer NuGet package, which is not served here: only
// the members the app calls. Nothing is shown: playing prints the video's source and raises
// Completed a short while later. A Constants type holds FillMode, so Constants.FillMode compiles.
using System;
using System.Threading.Tasks;
using global::Xamarin.Forms;

namespace Octane.Xamarin.Forms.VideoPlayer
{
    public static class Constants
    {
        public enum FillMode { Resize, ResizeAspect, ResizeAspectFill }
    }

    public class VideoPlayerEventArgs : EventArgs
    {
    }

    public class VideoSource
    {
        public string Path { get; set; }
        public static implicit operator VideoSource(string path) => new VideoSource { Path = path };
    }

    public class VideoPlayer : View
    {
        /// <summary>How long every video lasts, in milliseconds.</summary>
        public static int Milliseconds { get; set; } = 500;
        VideoSource source;
        int playing;
        bool isPlaying;

        public bool DisplayControls { get; set; }
        public bool AutoPlay { get; set; }
        public Constants.FillMode FillMode { get; set; }
        public event EventHandler<VideoPlayerEventArgs> Completed;

        public VideoSource Source
        {
            get => source;
            set
            {
                source = value;
                playing++;
                isPlaying = false;
                if (AutoPlay && !string.IsNullOrEmpty(value?.Path))
                    Play();
            }
        }

        public async void Play()
        {
            if (isPlaying || string.IsNullOrEmpty(source?.Path)) return;
            isPlaying = true;
            Console.WriteLine("[video] plays " + source.Path);
            int me = ++playing;
            await Task.Delay(Milliseconds);
            if (me != playing) return;
            isPlaying = false;
            Completed?.Invoke(this, new VideoPlayerEventArgs());
        }

        public void Pause()
        {
            playing++;
            isPlaying = false;
        }
    }
}
