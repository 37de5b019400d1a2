/*
 * Plain data holder with six string properties and no logic.
 */
namespace HejSvenska4.Parts
{
    public class O15Page
    {
        public string Img { set; get; }
        public string Snd { set; get; }
        public string MainTxt { set; get; }
        public string StrippedTxt { set; get; }

        public string CorrTxt { set; get; }
        public string QuestTxt { set; get; }



    }
}
