/*
 * Plain settable state for one frame, a second frame held in dragOnObject, a bool, an id and
 * corrStr.
 */
#pragma warning disable CS1591

namespace HejSvenska4.Parts {
public class O6DropObject {
public Forms9Patch.Frame dropFrame { get; set; }
public Forms9Patch.Frame dragOnObject { get; set; }
public bool correct { get; set; }
public string dropId { get; set; }
public string corrStr { get; set; }
}
}
