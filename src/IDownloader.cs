/*
 * Declares downloading a zip from a URL into a named file, with the calling MainPage passed along.
 */
namespace HejSvenska4
{
    public interface IDownloader
    {
        void DownloadZip(string url, string filename, MainPage caller);
    }

}
