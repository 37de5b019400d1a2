/*
 * Property bags for one O2 page: a subject picture, a list of answers, each with text, sound and a
 * Correct flag, and three page sound names.
 */
using System.Collections.Generic;

namespace HejSvenska4.Parts
{
	public class O2Subject
	{
		public O2Subject()
		{
		}

		public string Img{ get; set; } 
	}

	public class O2Object
	{
		public O2Object()
		{
		}

		public string Txt { get; set; }
		public string Snd { get; set; }
		public bool Correct { get; set; }
	}

	public class O2Page
	{
		public O2Page()
		{
		}

		public O2Subject O2Subject { get; set; }
		public List<O2Object> O2Objects { get; set; }
		public string Snd { get; set; }
		public string PreSnd { get; set; }
		public string CorrSnd { get; set; }
	}
}
