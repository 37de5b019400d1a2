using System.Collections.Generic;

namespace HejSvenska4.Parts
{
    /// <summary>
    /// One page of O4 and O4c: its prompt sound and text, and its answers.
    /// </summary>
    public class O4Page
    {
        public string Snd { get; set; }
        public string Txt { get; set; }
        public List<O4QuestObject> O4QuestObjects { get; set; }
    }

    public class O4QuestObject
    {
        public string Txt { get; set; }
        public bool correct { get; set; }
        public Xamarin.Forms.Frame myFrame { get; set; }
    }
}
