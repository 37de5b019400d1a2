/*
 * Two plain data holders: one with three strings, the other with two strings and a bool named
 * correct.
 */
using System;

namespace HejSvenska4.Parts
{
    public class O19Quest
    {
        public String questStr { get; set; }
        public String snd { get; set; }
        public String quesId { get; set;}
    }

    public class O19Object
    {
        public String Img { get; set; }
        public bool correct { get; set; }
        public String objId { get; set; }
    }
}
