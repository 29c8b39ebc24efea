using System.Xml.Linq;
using Valberio.Engine.ValberioObjects;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.CAEX;

/// <summary>
/// An ExternalInterface of a system unit class, an internal element, a role class or (CAEX 3.0)
/// another interface.
/// </summary>
public class ExternalInterfaceType : InterfaceClassType
{
    internal static readonly Func<XElement, ExternalInterfaceType> Constructor = n => new ExternalInterfaceType(n);

    public ExternalInterfaceType(XElement node) : base(node)
    {
    }

    /// <summary>
    /// The nested interfaces of this interface at any depth.
    /// </summary>
    public IEnumerable<ExternalInterfaceType> ExternalInterfaceAndDescendants =>
        ExternalInterface.Concat(ExternalInterface.SelectMany(e => e.ExternalInterfaceAndDescendants));

    /// <summary>
    /// The object the interface belongs to: the nearest ancestor that is not an interface.
    /// </summary>
    public CAEXObject AssociatedObject =>
        Node?.Ancestors().FirstOrDefault(e => e.Name != Node.Name)?.CreateCAEXWrapper() as CAEXObject;

    /// <summary>
    /// The refURI attribute of the interface, null if it has none.
    /// </summary>
    public RefURIAttributeType RefURIAttribute =>
        Attribute.Select(a => new RefURIAttributeType(a.Node)).FirstOrDefault(a => a.IsRefURIAttribute);
}
