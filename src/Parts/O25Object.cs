/*
 * Two property bags with identical members (a text, an id and a tmpId) and no behaviour.
 */
namespace HejSvenska4.Parts
{
	public class O25ObjectA{
		public O25ObjectA()
		{
		}

		public string txt { get; set; }
		public int id { get; set; }
		public int tmpId { get; set; }

	}

	public class O25ObjectB
	{
		public O25ObjectB()
		{
		}

		public string txt { get; set; }
		public int id { get; set; }
		public int tmpId { get; set; }
	}
}
