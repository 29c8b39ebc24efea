using System.Xml.Linq;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.CAEX.Extensions;

/// <summary>
/// Inheritance of classes: a class inherits the attributes and interfaces of its base classes
/// (the RefBaseClassPath chain); an own element of the same name overrides the inherited one.
/// </summary>
public static class InheritanceExtensions
{
    /// <summary>
    /// True when a class up the base class chain has a child of the same kind and name as <paramref name="child"/>.
    /// </summary>
    public static bool IsInherited(this IClassWithBaseClassReference caexClass, CAEXBasicObject child)
    {
        var node = child?.Node;
        var name = node?.Attribute("Name")?.Value;
        if (name == null || node.Name == caexClass.Node?.Name)
            return false;
        return caexClass.GetReferenceHierarchy<IClassWithBaseClassReference>().Any(baseClass =>
            baseClass.Node?.Elements().Any(e => e.Name.LocalName == node.Name.LocalName && e.Attribute("Name")?.Value == name) == true);
    }

    /// <summary>
    /// The attributes of the base classes, and with <paramref name="includeOwn"/> of the class itself,
    /// with their nested attributes; an attribute overrides the one at the same attribute path in a base class.
    /// </summary>
    public static IEnumerable<AttributeType> GetInheritedAttributesAndDescendants(this IClassWithBaseClassReference caexClass, bool includeOwn) =>
        Merged(ClassChain(caexClass, includeOwn).SelectMany(c => c.Attribute.SelectMany(a => a.AttributeAndDescendants.Prepend(a))),
            a => string.Join("\n", a.AttributeNames));

    /// <summary>
    /// The external interfaces of the base classes, and with <paramref name="includeOwn"/> of the class itself,
    /// with their nested interfaces; an interface overrides the one at the same name path in a base class.
    /// </summary>
    public static IEnumerable<ExternalInterfaceType> GetInheritedInterfacesAndDescendants(this IClassWithBaseClassReference caexClass, bool includeOwn) =>
        Merged(ClassChain(caexClass, includeOwn).SelectMany(c => ExternalInterfaces(c).SelectMany(e => e.ExternalInterfaceAndDescendants.Prepend(e))),
            e => string.Join("\n", e.Node.AncestorsAndSelf().TakeWhile(n => n.Name == e.Node.Name).Select(n => n.Attribute("Name")?.Value)));

    /// <summary>
    /// The external interfaces (without nested ones) of the base classes, and with <paramref name="includeOwn"/>
    /// of the class itself; an interface overrides the one of the same name in a base class.
    /// </summary>
    public static IEnumerable<ExternalInterfaceType> GetInheritedInterfaces(this IClassWithBaseClassReference caexClass, bool includeOwn) =>
        Merged(ClassChain(caexClass, includeOwn).SelectMany(ExternalInterfaces), e => e.Name);

    /// <summary>
    /// True when the class is the class at <paramref name="classPath"/> or derives from it; null when
    /// that cannot be decided because the base class chain breaks at a reference that does not resolve.
    /// </summary>
    public static bool? ClassIsDerivedFrom(this IClassWithBaseClassReference caexClass, string classPath) =>
        caexClass == null || string.IsNullOrEmpty(classPath)
            ? null
            : IsDerivedFrom(caexClass, c => c is CAEXObject o && (o.CAEXPath() == classPath || o.GetReferencePath(caexClass as CAEXWrapper) == classPath));

    /// <summary>
    /// True when the class is <paramref name="baseClass"/> or derives from it; null when that cannot be
    /// decided because the base class chain breaks at a reference that does not resolve.
    /// </summary>
    public static bool? ClassIsDerivedFrom(this IClassWithBaseClassReference caexClass, IClassWithBaseClassReference baseClass) =>
        caexClass == null || baseClass?.Node == null ? null : IsDerivedFrom(caexClass, c => c.Node == baseClass.Node);

    /// <summary>
    /// True when the interface class, or the class of the external interface, is the class at <paramref name="classPath"/> or derives from it.
    /// </summary>
    public static bool IsDerivedFromInterfaceClass(this InterfaceClassType interfaceClass, string classPath) =>
        (interfaceClass as IClassWithBaseClassReference
         ?? (interfaceClass?.CAEXDocument == null ? null : interfaceClass.Reference as IClassWithBaseClassReference))?.ClassIsDerivedFrom(classPath) == true;

    /// <summary>
    /// True when the referenced role class is the class at <paramref name="classPath"/> or derives from it.
    /// </summary>
    public static bool IsDerivedFromRoleClass(this IObjectWithRoleReference role, string classPath) =>
        role != null && (role.RoleReference == classPath || role.RoleClass?.ClassIsDerivedFrom(classPath) == true);

    /// <summary>
    /// Adds copies of the class's attributes (own and inherited) that the instance lacks, nested ones included.
    /// </summary>
    public static void UpdateWithAddedAttributes(this IObjectWithAttributes instance, IClassWithBaseClassReference caexClass)
    {
        if (instance?.Node != null && caexClass != null)
            AddMissingAttributes(instance.Attribute, Merged(ClassChain(caexClass, true).SelectMany(c => c.Attribute), a => a.Name));
    }

    /// <summary>
    /// Adds copies, with new IDs, of the class's external interfaces (own and inherited) that the instance lacks.
    /// </summary>
    public static void UpdateWithAddedExternalInterfaces(this IObjectWithExternalInterface instance, IClassWithBaseClassReference caexClass)
    {
        if (instance == null || caexClass == null)
            return;
        foreach (var externalInterface in caexClass.GetInheritedInterfaces(true).ToList())
        {
            if (instance.ExternalInterface[externalInterface.Name] == null && externalInterface.Copy(true, true) is ExternalInterfaceType copy)
                instance.ExternalInterface.Insert(copy, false);
        }
    }

    /// <summary>
    /// The base classes of a class, the nearest first; a cycle ends the chain.
    /// </summary>
    internal static IEnumerable<T> BaseClasses<T>(this IClassWithBaseClassReference<T> caexClass, bool includeExternals) where T : CAEXObject
    {
        var visited = new HashSet<XElement> { caexClass.Node };
        for (var baseClass = caexClass.BaseClass;
             baseClass?.Node != null && visited.Add(baseClass.Node);
             baseClass = (baseClass as IClassWithBaseClassReference<T>)?.BaseClass)
        {
            if (!includeExternals && baseClass.Node.Document != caexClass.Node.Document)
                yield break;
            yield return baseClass;
        }
    }

    /// <summary>
    /// The path of the class, empty when the object at <paramref name="fromPath"/> is the class or one
    /// of its base classes (taking the class as base class would make the inheritance cyclic).
    /// </summary>
    internal static string BaseClassReferenceFrom(this IClassWithBaseClassReference caexClass, string fromPath)
    {
        var path = caexClass.CAEXPath();
        return path == fromPath || caexClass.GetReferenceHierarchy<IClassWithBaseClassReference>().Any(c => c.CAEXPath() == fromPath)
            ? ""
            : path;
    }

    /// <summary>
    /// A new detached instance element of the class: the class's content without subclasses and with
    /// new IDs, the inherited attributes and interfaces that it does not override, and a reference to the class.
    /// </summary>
    internal static XElement InstanceNode<T>(this T caexClass, string tagName, string referenceAttributeName, CAEXDocument document)
        where T : CAEXObject, IClassWithBaseClassReference
    {
        var copy = caexClass.Copy(true, true, false).Node;
        foreach (var name in new[] { "RefBaseClassPath", "RefAttributeType" })
            copy.SetAttributeValue(name, null);
        var instance = new XElement(caexClass.XName(tagName), copy.Attributes(), copy.Nodes());
        // An instance with an ID keeps the copy's new one, to which the 2.15 link sides were rewritten.
        if (!instance.IsElementWithMandatoryID())
            instance.SetAttributeValue("ID", null);
        instance.SetAttributeValue(referenceAttributeName, caexClass.GetReferencePath((CAEXWrapper)document?.CAEXFile ?? caexClass));

        var inherited = Merged(ClassChain(caexClass, false).SelectMany(c => c.Attribute), a => a.Name).Select(a => a.Node)
            .Concat(caexClass.GetInheritedInterfaces(false).Select(e => e.Node));
        foreach (var element in inherited.ToList())
        {
            var name = element.Attribute("Name")?.Value;
            if (instance.Elements(element.Name).Any(e => e.Attribute("Name")?.Value == name))
                continue;
            var child = new XElement(element);
            child.MakeUnique();
            if (!instance.SchemaManager().Insert(instance, child))
                instance.Add(child);
        }
        return instance;
    }

    private static IEnumerable<IClassWithBaseClassReference> ClassChain(IClassWithBaseClassReference caexClass, bool includeOwn)
    {
        var chain = caexClass.GetReferenceHierarchy<IClassWithBaseClassReference>().Reverse();
        return includeOwn ? chain.Append(caexClass) : chain;
    }

    private static IEnumerable<ExternalInterfaceType> ExternalInterfaces(IClassWithBaseClassReference caexClass) =>
        (caexClass as IObjectWithExternalInterface)?.ExternalInterface ?? Enumerable.Empty<ExternalInterfaceType>();

    /// <summary>
    /// The elements in order of first appearance; a later element replaces an earlier one with the same key.
    /// </summary>
    private static IEnumerable<T> Merged<T>(IEnumerable<T> elements, Func<T, string> key)
    {
        var merged = new OrderedDictionary<string, T>();
        foreach (var element in elements)
            merged[key(element) ?? ""] = element;
        return merged.Values;
    }

    private static bool? IsDerivedFrom(IClassWithBaseClassReference caexClass, Func<IClassWithBaseClassReference, bool> isTarget)
    {
        if (isTarget(caexClass))
            return true;
        var last = caexClass;
        foreach (var baseClass in caexClass.GetReferenceHierarchy<IClassWithBaseClassReference>())
        {
            if (isTarget(baseClass))
                return true;
            last = baseClass;
        }
        return string.IsNullOrEmpty(last.RefBaseClassPath) ? false : null;
    }

    private static void AddMissingAttributes(AttributeSequence target, IEnumerable<AttributeType> source)
    {
        foreach (var attribute in source.ToList())
        {
            var existing = target[attribute.Name];
            if (existing != null)
                AddMissingAttributes(existing.Attribute, attribute.Attribute);
            else if (attribute.Copy(true, false) is AttributeType copy)
                target.Insert(copy, false);
        }
    }
}
