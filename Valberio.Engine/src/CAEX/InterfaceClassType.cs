using System.Xml.Linq;

namespace Valberio.Engine.CAEX;

/// <summary>
/// Common base of interface classes and external interfaces: attributes, nested external
/// interfaces (CAEX 3.0) and the base class path.
/// </summary>
public abstract class InterfaceClassType : CaexObjectWithReference<InterfaceClassType>,
    IObjectWithAttributes, IObjectWithExternalInterface
{
    protected InterfaceClassType(XElement node) : base(node, "RefBaseClassPath")
    {
    }

    public AttributeSequence Attribute => new(Node, AttributeType.Constructor, () => this);

    public ExternalInterfaceSequence ExternalInterface => new(Node, ExternalInterfaceType.Constructor, () => this);

    public string RefBaseClassPath
    {
        get => GetXAttributeValue("RefBaseClassPath");
        set
        {
            if (RefBaseClassPath == value)
                return;
            SetXAttributeValue("RefBaseClassPath", value);
            RaisePropertyChanged(nameof(RefBaseClassPath));
        }
    }
}
