using System.Xml.Linq;

namespace Valberio.Engine.CAEX;

/// <summary>
/// The MappingObject of a SupportedRoleClass or RoleRequirements: maps the attributes and
/// interfaces of the system unit to those of the role class (names in 2.15, interface IDs in 3.0).
/// </summary>
public class MappingType : CAEXBasicObject
{
    /// <param name="mappingNode">The element; null when the owner has no MappingObject yet.</param>
    public MappingType(XElement mappingNode) : base(mappingNode)
    {
    }

    internal static Func<XElement, MappingType> Constructor => n => new MappingType(n);

    public CAEXSequence<AttributeNameMappingType> AttributeNameMapping =>
        new(Node, "AttributeNameMapping", AttributeNameMappingType.Constructor, () => this);

    /// <summary>
    /// The InterfaceIDMapping elements (CAEX 3.0).
    /// </summary>
    public CAEXSequence<InterfaceIDMappingType> InterfaceIDMapping =>
        new(Node, "InterfaceIDMapping", InterfaceIDMappingType.Constructor, () => this);

    /// <summary>
    /// The InterfaceNameMapping elements (CAEX 2.15).
    /// </summary>
    public CAEXSequence<InterfaceNameMappingType> InterfaceNameMapping =>
        new(Node, "InterfaceNameMapping", InterfaceNameMappingType.Constructor, () => this);

    /// <summary>
    /// Inserts a mapping as the first or last of its kind; true if it was inserted.
    /// </summary>
    public override bool Insert(CAEXWrapper caexObject, bool asFirst = true) => caexObject switch
    {
        AttributeNameMappingType o => AttributeNameMapping.Insert(o, asFirst) != null,
        InterfaceIDMappingType o => InterfaceIDMapping.Insert(o, asFirst) != null,
        InterfaceNameMappingType o => InterfaceNameMapping.Insert(o, asFirst) != null,
        _ => base.Insert(caexObject, asFirst)
    };
}
