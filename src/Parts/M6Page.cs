/*
 * Plain holders that M6 fills from the lesson XML. Each M6Page holds one page's sound, two
 * character pictures, an optional picture and its dialogues, and each M6Dialog holds a side, a
 * wait time as text and HTML text.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HejSvenska4.Parts
{
    public class M6Page
    {
        public string Snd { get; set; }
        public string pageChar1 { get; set; }
        public string pageChar2 { get; set; }
        public List<M6Dialog> m6Dialogs { get; set; }
        public string pageImg { get; set; }
    }

    public class M6Dialog
    {
        public string character { get; set; }
        public string time { get; set; }
        public string txt { get; set; }
    }
}
