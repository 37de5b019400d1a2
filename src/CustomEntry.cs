/*
 * Subclass of Entry that declares no members of its own.
 */
using Xamarin.Forms;

namespace HejSvenska4
{
    public class CustomEntry : Entry
    {
    }
}
