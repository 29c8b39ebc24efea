/*
 * Base wrapper for role class elements, giving their Attribute and ExternalInterface children and
 * the RefBaseClassPath attribute. The base class is given that attribute's name as the reference
 * it resolves.
 */
using System.Xml.Linq;

namespace Valberio.Engine.CAEX;

/// <summary>
/// Common base of role classes: attributes, external interfaces and the base class path.
/// </summary>
public abstract class RoleClassType : CaexObjectWithReference<RoleClassType>, IObjectWithAttributes, IObjectWithExternalInterface
{
    protected RoleClassType(XElement node) : base(node, "RefBaseClassPath")
    {
    }

    public AttributeSequence Attribute => new(Node, AttributeType.Constructor, () => this);

    public ExternalInterfaceSequence ExternalInterface => new(Node, ExternalInterfaceType.Constructor, () => this);

    public string RefBaseClassPath
    {
        get => GetXAttributeValue("RefBaseClassPath");
        set
        {
            // An unchanged value returns early, so there is no write and no change notification.
            if (RefBaseClassPath == value)
                return;
            SetXAttributeValue("RefBaseClassPath", value);
            RaisePropertyChanged(nameof(RefBaseClassPath));
        }
    }
}
