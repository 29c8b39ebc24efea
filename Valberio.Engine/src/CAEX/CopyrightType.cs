using System.Xml.Linq;

namespace Valberio.Engine.CAEX;

/// <summary>
/// The Copyright element of a CAEX object: its text is the copyright notice.
/// </summary>
public class CopyrightType : CAEXWrapper<string>
{
    /// <param name="node">The element; null when the object has no such element.</param>
    public CopyrightType(XElement node) : base(node)
    {
    }

    internal static Func<XElement, CopyrightType> Constructor => n => new CopyrightType(n);
}
