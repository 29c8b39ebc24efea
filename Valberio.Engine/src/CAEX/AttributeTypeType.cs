using System.Xml.Linq;

namespace Valberio.Engine.CAEX;

/// <summary>
/// Common base of attributes and attribute type classes: nested attributes and the RefAttributeType reference.
/// </summary>
public abstract class AttributeTypeType : CaexObjectWithReference<AttributeTypeType>, IObjectWithAttributes
{
    protected AttributeTypeType(XElement node) : base(node, "RefAttributeType")
    {
    }

    public AttributeSequence Attribute => new(Node, AttributeType.Constructor, () => this);
}
