using System.Xml.Linq;
using Valberio.Engine.CAEX.Extensions;

namespace Valberio.Engine.CAEX;

/// <summary>
/// An interface class in an InterfaceClassLib; nested InterfaceClass elements are its subclasses.
/// </summary>
public class InterfaceFamilyType : InterfaceClassType, IClassWithBaseClassReference<InterfaceFamilyType>
{
    internal static readonly Func<XElement, InterfaceFamilyType> Constructor = n => new InterfaceFamilyType(n);

    public InterfaceFamilyType(XElement node) : base(node)
    {
    }

    public CAEXSequenceOfCAEXObjectsWithReference<InterfaceFamilyType> InterfaceClass =>
        new(Node, "InterfaceClass", Constructor, () => this);

    public string ReferencedClassName => BaseClass?.Name;

    /// <summary>
    /// The base class, null when there is none or its path does not resolve.
    /// </summary>
    public InterfaceFamilyType BaseClass
    {
        get => CAEXDocument == null ? null : Reference as InterfaceFamilyType;
        set => Reference = value;
    }

    /// <summary>
    /// The base classes, the nearest first.
    /// </summary>
    public IEnumerable<InterfaceFamilyType> GetReferenceHierarchy(bool includeExternals = true) =>
        this.BaseClasses(includeExternals);

    public Queue<T> GetReferenceHierarchy<T>(bool includeExternals = true) where T : IClassWithBaseClassReference =>
        new(GetReferenceHierarchy(includeExternals).OfType<T>());

    /// <summary>
    /// The path by which the object at <paramref name="fromPath"/> may take this class as its base
    /// class; empty when that would make the inheritance cyclic.
    /// </summary>
    public string BaseClassReference(string fromPath) => this.BaseClassReferenceFrom(fromPath);

    public override bool Insert(CAEXWrapper caexObject, bool asFirst = true) =>
        caexObject is InterfaceFamilyType interfaceClass
            ? InterfaceClass.Insert(interfaceClass, asFirst) != null
            : base.Insert(caexObject, asFirst);
}
