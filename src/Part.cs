using System.Xml.Linq;

namespace HejSvenska4
{
    /// <summary>
    /// One part of a chapter as its chapter XML gives it.
    /// </summary>
    public class Part
    {
        public string namn { get; set; }
        public string typ { get; set; }
        public string showHint { get; set; }
        public string class_type { get; set; }
        public XElement classSpecs { get; set; }
    }
}
