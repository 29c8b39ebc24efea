using System.Xml.Linq;
using Valberio.Engine.CAEX.Extensions;

namespace Valberio.Engine.CAEX;

/// <summary>
/// An attribute type class in an AttributeTypeLib (CAEX 3.0); nested AttributeType elements are
/// its subclasses. Its base class is referenced by RefAttributeType.
/// </summary>
public class AttributeFamilyType : AttributeTypeType, IClassWithBaseClassReference<AttributeFamilyType>, IInstantiable
{
    internal static readonly Func<XElement, AttributeFamilyType> Constructor = n => new AttributeFamilyType(n);

    public AttributeFamilyType(XElement node) : base(node)
    {
    }

    public string RefBaseClassPath
    {
        get => GetXAttributeValue(ReferenceAttributeName);
        set
        {
            if (RefBaseClassPath == value)
                return;
            SetXAttributeValue(ReferenceAttributeName, value);
            RaisePropertyChanged(nameof(RefBaseClassPath));
        }
    }

    public string ReferencedClassName => BaseClass?.Name;

    /// <summary>
    /// The base class, null when there is none or its path does not resolve.
    /// </summary>
    public AttributeFamilyType BaseClass
    {
        get => CAEXDocument == null ? null : Reference as AttributeFamilyType;
        set => Reference = value;
    }

    /// <summary>
    /// The base classes, the nearest first.
    /// </summary>
    public IEnumerable<AttributeFamilyType> GetReferenceHierarchy(bool includeExternals = true) =>
        this.BaseClasses(includeExternals);

    public Queue<T> GetReferenceHierarchy<T>(bool includeExternals = true) where T : IClassWithBaseClassReference =>
        new(GetReferenceHierarchy(includeExternals).OfType<T>());

    /// <summary>
    /// The path by which the object at <paramref name="fromPath"/> may take this class as its base
    /// class; empty when that would make the inheritance cyclic.
    /// </summary>
    public string BaseClassReference(string fromPath) => this.BaseClassReferenceFrom(fromPath);

    /// <summary>
    /// A new detached Attribute that carries the content of this class and references it by RefAttributeType.
    /// </summary>
    /// <param name="document">The document the instance is meant for; null for this class's document.</param>
    public AttributeType CreateClassInstance(CAEXDocument document = null) =>
        new(this.InstanceNode("Attribute", "RefAttributeType", document));

    CAEXWrapper IInstantiable.CreateClassInstance(CAEXDocument document) => CreateClassInstance(document);
}
