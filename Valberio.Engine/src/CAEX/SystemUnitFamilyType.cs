using System.Xml.Linq;
using Valberio.Engine.CAEX.Extensions;

namespace Valberio.Engine.CAEX;

/// <summary>
/// A system unit class in a SystemUnitClassLib; nested SystemUnitClass elements are its subclasses.
/// </summary>
public class SystemUnitFamilyType : SystemUnitClassType, IClassWithBaseClassReference<SystemUnitFamilyType>, IInstantiable
{
    internal static readonly Func<XElement, SystemUnitFamilyType> Constructor = n => new SystemUnitFamilyType(n);

    public SystemUnitFamilyType(XElement node) : base(node, "RefBaseClassPath")
    {
    }

    public CAEXSequenceOfCAEXObjectsWithReference<SystemUnitFamilyType> SystemUnitClass =>
        new(Node, "SystemUnitClass", Constructor, () => this);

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
    public SystemUnitFamilyType BaseClass
    {
        get => CAEXDocument == null ? null : Reference as SystemUnitFamilyType;
        set => Reference = value;
    }

    /// <summary>
    /// The base classes, the nearest first.
    /// </summary>
    public IEnumerable<SystemUnitFamilyType> GetReferenceHierarchy(bool includeExternals = true) =>
        this.BaseClasses(includeExternals);

    public Queue<T> GetReferenceHierarchy<T>(bool includeExternals = true) where T : IClassWithBaseClassReference =>
        new(GetReferenceHierarchy(includeExternals).OfType<T>());

    /// <summary>
    /// The path by which the object at <paramref name="fromPath"/> may take this class as its base
    /// class; empty when that would make the inheritance cyclic.
    /// </summary>
    public string BaseClassReference(string fromPath) => this.BaseClassReferenceFrom(fromPath);

    /// <summary>
    /// A new detached InternalElement that carries the attributes, interfaces and content of this
    /// class and references it by RefBaseSystemUnitPath.
    /// </summary>
    /// <param name="document">The document the instance is meant for; null for this class's document.</param>
    public CAEXWrapper CreateClassInstance(CAEXDocument document = null)
    {
        var instance = this.InstanceNode("InternalElement", "RefBaseSystemUnitPath", document);
        return new InternalElementType(instance);
    }
}
