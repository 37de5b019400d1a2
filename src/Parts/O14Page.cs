/*
 * Plain data holder with nine string properties and no logic.
 */
using System;

namespace HejSvenska4.Parts
{
    public class O14Page
    {
        public String Img
        {
            get; set;
        }
        public String Snd
        {
            get; set;
        }
        public String Txt1
        {
            get; set;
        }
        public String Txt2
        {
            get; set;
        }
        public String QuestChar
        {
            get; set;
        }
        public String MainTxt
        {
            get; set;
        }
        public String StrippedTxt
        {
            get; set;
        }
        public String CorrTxt
        {
            get; set;
        }
        public String QuestTxt
        {
            get; set;
        }
    }
}
