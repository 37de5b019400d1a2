/*
 * Plain settable state for one frame and its starting coordinates.
 */
#pragma warning disable CS1591

namespace HejSvenska4.Parts {
public class O6DragObject
{
public Forms9Patch.Frame dragframe { get; set; }
public double origX { get; set; }
public double origY { get; set; }
public string dragId { get; set; }
/// <summary>
/// Set independently of onObject; nothing here keeps the two consistent.
/// </summary>
public bool isOnObject { get; set; }
public O6DropObject onObject { get; set; }
public string corrStr { get; set; }
}
}
