/*
 * Plain data holder for a chapter's name, id, icon and parts.
 */
using System.Collections.Generic;
namespace HejSvenska4 {
    public class Chapter
    {
        public string chp_namn { get; set; }
        public int id { get; set; }
        public string chp_ico { get; set; }
        /// <summary>
        /// No initializer, so it stays null until assigned.
        /// </summary>
        public List<Part> Parts { get; set; }
    }
}
