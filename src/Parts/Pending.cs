// Placeholder until M9, O6 and O25 are written; replaced by their own files.
using System.Xml.Linq;
namespace HejSvenska4.Parts
{
    public class M9 : TipPage { public M9(XElement specs) : base(specs) { } }
    public class O6 : TipPage { public O6(XElement specs) : base(specs) { } }
    public class O25 : TipPage { public O25(XElement specs) : base(specs) { } }
}
