/*
 * Plain settable container for one page: a Snd string, strings, drop and drag objects, and lists
 * of frames and labels.
 */
#pragma warning disable CS1591
using System.Collections.Generic;

namespace HejSvenska4.Parts {
public class O6Page {
public string Snd { get; set; }
public List<string> stringList { get; set; }
public bool IsSentence { get; set; }
/// <summary>
/// Every list property starts null; callers must assign one before adding items.
/// </summary>
public List<O6DropObject> dropObjects { get; set; }
public List<O6DragObject> dragObjects { get; set; }
public List<Forms9Patch.Frame> addedDropFrames { get; set; }
public List<Forms9Patch.Frame> addedDragFrames { get; set; }
public List<Xamarin.Forms.Label> hintLabels { get; set; }
}
}
