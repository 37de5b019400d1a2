/*
 * Declares a lookup of an image's size, as a Xamarin.Forms Size, by file name.
 */
using Xamarin.Forms;

namespace HejSvenska4.Utils
{
    public interface IImageResource
    {
        Size GetSize(string fileName);
    }
}
