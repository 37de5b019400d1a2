using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;

namespace HejSvenska4.Host
{
    /// <summary>
    /// The app's local storage on the Android path: a folder of the head's, empty on a fresh run.
    /// </summary>
    public class FileHelper : IFileHelper
    {
        public string GetLocalFilePath(string filename) => Path.Combine(AppHead.Storage, filename);
        public string LoadText(string filename) => File.ReadAllText(GetLocalFilePath(filename));
        public bool FolderExist(string str) => Directory.Exists(GetLocalFilePath(str));
        public List<string> GetFoldersList() => Directory.GetDirectories(AppHead.Storage).Select(Path.GetFileName).ToList();
        public int getNumOfFiles(string folder) => Directory.GetFiles(GetLocalFilePath(folder)).Length;
        public Size getImageWidthAndHeight(string imgUrl) => new ImageResource().GetSize(imgUrl);
    }

    /// <summary>
    /// Downloads the media zip into local storage, reporting progress to the page. The address's
    /// server is replaced by the head's media server setting, which points at this machine. A
    /// failed download is reported and handed on all the same, so the unpacking fails and the
    /// page offers to try again.
    /// </summary>
    public class Downloader : IDownloader
    {
        public async void DownloadZip(string url, string filename, MainPage caller)
        {
            var address = new Uri(new Uri(AppHead.MediaServer), new Uri(url).PathAndQuery);
            var target = new FileHelper().GetLocalFilePath(filename + ".zip");
            try
            {
                using var client = new HttpClient();
                using var response = await client.GetAsync(address, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                long total = response.Content.Headers.ContentLength ?? 0, done = 0;
                using var from = await response.Content.ReadAsStreamAsync();
                using var to = File.Create(target);
                var buffer = new byte[64 * 1024];
                int read;
                while ((read = await from.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await to.WriteAsync(buffer, 0, read);
                    done += read;
                    caller.updateLabel("Hämtar media: " + (total > 0 ? done * 100 / total : 0) + " %");
                }
            }
            catch (Exception e)
            {
                File.Delete(target);
                caller.updateLabel("Kunde inte hämta media: " + e.Message);
            }
            caller.downloadFinished();
        }
    }

    /// <summary>
    /// Unpacks the downloaded zip into local storage; its entries are Hej4_Media/&lt;file&gt;.
    /// </summary>
    public class Zipper : IZipper
    {
        public void unZipMe(string filename, MainPage caller)
        {
            var helper = new FileHelper();
            var zip = helper.GetLocalFilePath(filename + ".zip");
            ZipFile.ExtractToDirectory(zip, AppHead.Storage, true);
            File.Delete(zip);
        }
    }

    /// <summary>
    /// Plays a local file through the phone's sound stand-in and says so when it ends, as the
    /// screens wait for.
    /// </summary>
    public class PlaySoundMV : IPlaySoundMV
    {
        ISimpleAudioPlayer player;

        public void initPlayers(string u1)
        {
            player?.Stop();
            player = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            player.Load(u1);
            player.PlaybackEnded += (s, e) => MessagingCenter.Send<object, string>(this, "sPlayerMess", "Ended");
            player.Play();
        }

        public void StartSound(string text) => player?.Play();
        public void StopSound() => player?.Stop();
        public void stopAll() => player?.Stop();
    }

    /// <summary>
    /// Plays a local file through the phone's sound stand-in, telling no one when it ends.
    /// </summary>
    public class PlaySimpleSound : IPlaySimpleSound
    {
        ISimpleAudioPlayer player;

        public void initPlayers(string u1)
        {
            player?.Stop();
            player = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            player.Load(u1);
            player.Play();
        }
    }

    /// <summary>
    /// Makes the media zip from the bundled media folder: every file flat under Hej4_Media/.
    /// </summary>
    public static class MediaZip
    {
        public static void Make(string mediaFolder, string zipPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(zipPath)));
            File.Delete(zipPath);
            using var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create);
            foreach (var file in Directory.GetFiles(mediaFolder, "*", SearchOption.AllDirectories))
                zip.CreateEntryFromFile(file, "Hej4_Media/" + Path.GetFileName(file));
        }
    }
}
