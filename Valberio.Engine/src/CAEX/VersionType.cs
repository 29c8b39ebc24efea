using System.Xml.Linq;

namespace Valberio.Engine.CAEX;

/// <summary>
/// The Version element of a CAEX object: its text is the version.
/// </summary>
public class VersionType : CAEXWrapper<string>
{
    /// <param name="node">The element; null when the object has no such element.</param>
    public VersionType(XElement node) : base(node)
    {
    }

    internal static Func<XElement, VersionType> Constructor => n => new VersionType(n);
}
