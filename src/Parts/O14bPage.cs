/*
 * Plain data holder with seven string properties and an empty constructor.
 */
namespace HejSvenska4.Parts;

public class O14bPage
{
	public string Img { get; set; }
	public string Snd { get; set; }
	public string QuestChar { get; set; }
	public string MainTxt { get; set; }
	public string StrippedTxt { get; set; }
	public string CorrTxt { get; set; }
	public string QuestTxt { get; set; }
	public O14bPage()
	{
	}
}
