/*
 * Declares file operations: resolving local file paths, reading text, checking and listing
 * folders, counting files in a folder, and measuring image dimensions.
 */
using Plugin.SimpleAudioPlayer;
using System.Collections.Generic;
using Xamarin.Forms;

namespace HejSvenska4
{
    public interface IFileHelper
     {
        string GetLocalFilePath(string filename);
        string LoadText(string filename);
        bool FolderExist(string str);
        List<string> GetFoldersList();
        int getNumOfFiles(string folder);
        Size getImageWidthAndHeight(string imgUrl);
    }

}
