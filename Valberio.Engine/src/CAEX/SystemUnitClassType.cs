using System.Xml.Linq;

namespace Valberio.Engine.CAEX;

/// <summary>
/// Common base of system unit classes and internal elements: attributes, external interfaces,
/// nested internal elements, supported role classes and internal links.
/// </summary>
public abstract class SystemUnitClassType : CaexObjectWithReference<SystemUnitClassType>,
    IObjectWithAttributes, IObjectWithExternalInterface
{
    protected SystemUnitClassType(XElement node, string referenceAttributeName) : base(node, referenceAttributeName)
    {
    }

    public AttributeSequence Attribute => new(Node, AttributeType.Constructor, () => this);

    public ExternalInterfaceSequence ExternalInterface => new(Node, ExternalInterfaceType.Constructor, () => this);

    /// <summary>
    /// The external interfaces of this object and, at any depth, the interfaces nested in them.
    /// </summary>
    public IEnumerable<ExternalInterfaceType> ExternalInterfaceAndDescendants =>
        ExternalInterface.Concat(ExternalInterface.SelectMany(e => e.ExternalInterfaceAndDescendants));

    public CAEXSequenceOfCAEXObjectsWithReference<InternalElementType> InternalElement =>
        new(Node, "InternalElement", InternalElementType.Constructor, () => this);

    public CAEXSequence<SupportedRoleClassType> SupportedRoleClass =>
        new(Node, "SupportedRoleClass", SupportedRoleClassType.Constructor, () => this);

    public CAEXSequenceOfCAEXObjects<InternalLinkType> InternalLink =>
        new(Node, "InternalLink", InternalLinkType.Constructor, () => this);

    public override bool Insert(CAEXWrapper caexObject, bool asFirst = true) => caexObject switch
    {
        AttributeType attribute => Attribute.Insert(attribute, asFirst) != null,
        ExternalInterfaceType externalInterface => ExternalInterface.Insert(externalInterface, asFirst) != null,
        InternalElementType internalElement => InternalElement.Insert(internalElement, asFirst) != null,
        SupportedRoleClassType supportedRoleClass => SupportedRoleClass.Insert(supportedRoleClass, asFirst) != null,
        InternalLinkType internalLink => InternalLink.Insert(internalLink, asFirst) != null,
        _ => base.Insert(caexObject, asFirst)
    };
}
