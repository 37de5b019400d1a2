/*
 * Plain data classes that O18a fills from each page element and reads while drawing and checking
 * that page.
 */
using System.Collections.Generic;
namespace HejSvenska4.Parts
{
/// <summary>
/// Picture and caption of a subject for an O18a page.
/// </summary>
public class O18aSubject
{
    public string Img { get; set; }
    public string Txt { get; set; }   
}

/// <summary>
/// One answer: its text, an optional sound name, and whether it is the right answer, which O18a
/// sets only for the first object of a page.
/// </summary>
public class O18aObject
{
    public string Txt { get; set; }
    public string Snd { get; set; }  
    public bool Correct { get; set; }   
}

public class O18aPage
{
    public O18aSubject O18aSubject { get; set; }
    public List<O18aObject> O18aObjects { get; set; }
    public string Snd { get; set; }
    public string PreSnd { get; set; }
    /// <summary>
    /// Text of the right answer, compared with the ClassId of the tapped frame.
    /// </summary>
    public string CorrTxt { get; set; }
    public string BeforeTxt { get; set; }
    public string AfterTxt { get; set; }
}
}
