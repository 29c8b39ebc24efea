using System.Xml.Linq;
using Valberio.Engine.CAEX.Extensions;

namespace Valberio.Engine.CAEX;

/// <summary>
/// A role class in a RoleClassLib; nested RoleClass elements are its subclasses.
/// </summary>
public class RoleFamilyType : RoleClassType, IClassWithBaseClassReference<RoleFamilyType>, IInstantiable
{
    internal static readonly Func<XElement, RoleFamilyType> Constructor = n => new RoleFamilyType(n);

    public RoleFamilyType(XElement node) : base(node)
    {
    }

    public CAEXSequenceOfCAEXObjectsWithReference<RoleFamilyType> RoleClass =>
        new(Node, "RoleClass", Constructor, () => this);

    public string ReferencedClassName => BaseClass?.Name;

    /// <summary>
    /// The base class, null when there is none or its path does not resolve.
    /// </summary>
    public RoleFamilyType BaseClass
    {
        get => CAEXDocument == null ? null : Reference as RoleFamilyType;
        set => Reference = value;
    }

    /// <summary>
    /// The base classes, the nearest first.
    /// </summary>
    public IEnumerable<RoleFamilyType> GetReferenceHierarchy(bool includeExternals = true) =>
        this.BaseClasses(includeExternals);

    public Queue<T> GetReferenceHierarchy<T>(bool includeExternals = true) where T : IClassWithBaseClassReference =>
        new(GetReferenceHierarchy(includeExternals).OfType<T>());

    /// <summary>
    /// The path by which the object at <paramref name="fromPath"/> may take this class as its base
    /// class; empty when that would make the inheritance cyclic.
    /// </summary>
    public string BaseClassReference(string fromPath) => this.BaseClassReferenceFrom(fromPath);

    /// <summary>
    /// A new detached RoleRequirements that carries the attributes and interfaces of this role
    /// class and references it by RefBaseRoleClassPath.
    /// </summary>
    /// <param name="document">The document the instance is meant for; null for this class's document.</param>
    public CAEXWrapper CreateClassInstance(CAEXDocument document = null)
    {
        var instance = this.InstanceNode("RoleRequirements", "RefBaseRoleClassPath", document);
        instance.SetAttributeValue("Name", null);
        return new RoleRequirementsType(instance);
    }
}
