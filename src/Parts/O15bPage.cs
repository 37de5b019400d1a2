/*
 * Plain data holder with four string properties.
 */
namespace HejSvenska4.Parts
{
    public class O15bPage
    {
        public string Snd { get; set; }
        public string MainTxt { get; set; }
        public string ShowText { get; set; }
        public string QuestTxt { get; set; }
    }
}
