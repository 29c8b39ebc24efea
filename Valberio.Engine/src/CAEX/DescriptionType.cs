using System.Xml.Linq;

namespace Valberio.Engine.CAEX;

/// <summary>
/// The Description element of a CAEX object: its text is the description.
/// </summary>
public class DescriptionType : CAEXWrapper<string>
{
    /// <param name="node">The element; null when the object has no such element.</param>
    public DescriptionType(XElement node) : base(node)
    {
    }

    internal static Func<XElement, DescriptionType> Constructor => n => new DescriptionType(n);
}
