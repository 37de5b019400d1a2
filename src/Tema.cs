/*
 * Holds six string properties with no logic; even isActive and myId are stored as text.
 */
namespace HejSvenska4
{
    public class Tema
    {
        public string namn { get; set; }
        public string src { get; set; }
        public string ico { get; set; }
        public string alphaIco { get; set; }
        public string isActive { get; set; }
        public string myId { get; set; }
    }
}
