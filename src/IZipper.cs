namespace HejSvenska4
{
    /// <summary>
    /// Interface for unzipping zip files.
    /// </summary>
    public interface IZipper
    {
        /// <summary>
        /// Unpacks a downloaded lesson package and reports back to the given MainPage.
        /// </summary>
        void unZipMe(string filename, MainPage caller);
    }
}
