using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.CAEX;

/// <summary>
/// An Attribute element: a named value with data type and unit, possibly typed by an attribute
/// type class (RefAttributeType), with nested attributes.
/// </summary>
public class AttributeType : AttributeTypeType
{
    internal static readonly Func<XElement, AttributeType> Constructor = n => new AttributeType(n);

    public AttributeType(XElement node) : base(node)
    {
    }

    public string AttributeDataType
    {
        get => GetXAttributeValue("AttributeDataType");
        set
        {
            if (AttributeDataType == value)
                return;
            SetXAttributeValue("AttributeDataType", value);
            RaisePropertyChanged(nameof(AttributeDataType));
        }
    }

    public string Unit
    {
        get => GetXAttributeValue("Unit");
        set
        {
            if (Unit == value)
                return;
            SetXAttributeValue("Unit", value);
            RaisePropertyChanged(nameof(Unit));
        }
    }

    /// <summary>
    /// The path of the attribute type class, or for a mirror the reference to its master attribute.
    /// </summary>
    public string RefAttributeType
    {
        get => GetXAttributeValue("RefAttributeType");
        set
        {
            if (RefAttributeType == value)
                return;
            SetXAttributeValue("RefAttributeType", value);
            RaisePropertyChanged(nameof(RefAttributeType));
        }
    }

    public string DefaultValue
    {
        get => Node.GetStringValue(XName("DefaultValue"));
        set => Node.SetStringValue(XName("DefaultValue"), value);
    }

    public string Value
    {
        get => Node.GetStringValue(XName("Value"));
        set => Node.SetStringValue(XName("Value"), value);
    }

    /// <summary>
    /// The value; set from any object, written as its XML schema text (e.g. 2.5 as "2.5", true as "true").
    /// </summary>
    public object AttributeValue
    {
        get => Value;
        set => Value = value switch
        {
            null => null,
            string text => text,
            bool flag => XmlConvert.ToString(flag),
            DateTime date => XmlConvert.ToString(date, XmlDateTimeSerializationMode.RoundtripKind),
            TimeSpan span => XmlConvert.ToString(span),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()
        };
    }

    public void SetDouble(double value) => Value = XmlConvert.ToString(value);

    /// <summary>
    /// The attribute type class referenced by RefAttributeType, null when it does not resolve.
    /// </summary>
    public AttributeFamilyType AttributeTypeReference
    {
        get => CAEXDocument == null ? null : Reference as AttributeFamilyType;
        set => Reference = value;
    }

    /// <summary>
    /// The nested attributes of this attribute at any depth.
    /// </summary>
    public IEnumerable<AttributeType> AttributeAndDescendants =>
        Attribute.Concat(Attribute.SelectMany(a => a.AttributeAndDescendants));

    /// <summary>
    /// The names from the outermost attribute of the tree down to this one.
    /// </summary>
    public IEnumerable<string> AttributeNames =>
        Node.AncestorsAndSelf().TakeWhile(e => e.Name == Node.Name).Reverse().Select(e => e.Attribute("Name")?.Value);

    /// <summary>
    /// The attribute names joined by the object name separator, e.g. "Power.Max".
    /// </summary>
    public string AttributePath => string.Join(CAEXPathBuilder.ObjectNameSeparator, AttributeNames);

    /// <summary>
    /// The object that holds the attribute tree: the nearest ancestor that is not an attribute.
    /// </summary>
    public CAEXBasicObject AttributeTreeOwner =>
        Node?.Ancestors().FirstOrDefault(e => e.Name != Node.Name)?.CreateCAEXWrapper() as CAEXBasicObject;

    /// <summary>
    /// A new detached attribute type class with the content of this attribute.
    /// </summary>
    public AttributeFamilyType CreateAttributeType() =>
        Node == null ? null : new AttributeFamilyType(new XElement(XName("AttributeType"), Node.Attributes(), Node.Nodes()));
}
