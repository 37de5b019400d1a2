/*
 * Two plain data holders: three strings in one, two strings and a bool in the other.
 */
namespace HejSvenska4.Parts
{
    public class O19cQuest
    {
        public string questStr { get; set; }
        public string snd { get; set; }
        public string quesId { get; set; }
    }

    public class O19cObject
    {
        public string str { get; set; }
        public bool correct { get; set; }
        public string objId { get; set; }
    }
}
