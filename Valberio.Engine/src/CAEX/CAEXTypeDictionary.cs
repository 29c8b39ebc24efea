/*
 * Maps CAEX tag names to wrapper types and their factories. The map is filled once in the private
 * constructor and shared through the static Instance. TryGetCreator looks up a factory by tag, and
 * TagName does the reverse lookup: from a wrapper type up through its base classes to a registered
 * tag.
 */
using System.Xml.Linq;

namespace Valberio.Engine.CAEX;

/// <summary>
/// Maps each CAEX tag to the wrapper class of its elements; behind
/// <see cref="Xml.Extensions.XmlOperation.CreateCAEXWrapper"/>.
/// </summary>
public class CAEXTypeDictionary
{
    /// <summary>
    /// Each entry pairs the wrapper type, used by TagName's reverse lookup, with the factory, used
    /// by TryGetCreator.
    /// </summary>
    private readonly Dictionary<string, (Type type, Func<XElement, CAEXWrapper> create)> _types = [];

    private CAEXTypeDictionary()
    {
        Add("CAEXFile", CAEXFileType.Constructor);
        Add("ExternalReference", ExternalReferenceType.Constructor);
        Add("SourceDocumentInformation", SourceDocumentInformationType.Constructor);
        Add("InstanceHierarchy", InstanceHierarchyType.Constructor);
        Add("InterfaceClassLib", InterfaceClassLibType.Constructor);
        Add("RoleClassLib", RoleClassLibType.Constructor);
        Add("SystemUnitClassLib", SystemUnitClassLibType.Constructor);
        Add("AttributeTypeLib", AttributeTypeLibType.Constructor);
        Add("InternalElement", InternalElementType.Constructor);
        // Some tags map to differently named types: "Attribute" maps to AttributeType, while
        // "AttributeType" maps to AttributeFamilyType.
        Add("SystemUnitClass", SystemUnitFamilyType.Constructor);
        Add("RoleClass", RoleFamilyType.Constructor);
        Add("InterfaceClass", InterfaceFamilyType.Constructor);
        Add("AttributeType", AttributeFamilyType.Constructor);
        Add("ExternalInterface", ExternalInterfaceType.Constructor);
        Add("Attribute", AttributeType.Constructor);
        Add("InternalLink", InternalLinkType.Constructor);
        Add("RoleRequirements", RoleRequirementsType.Constructor);
        Add("SupportedRoleClass", SupportedRoleClassType.Constructor);
        Add("MappingObject", MappingType.Constructor);
        Add("AttributeNameMapping", AttributeNameMappingType.Constructor);
        Add("InterfaceNameMapping", InterfaceNameMappingType.Constructor);
        Add("InterfaceIDMapping", InterfaceIDMappingType.Constructor);
        Add("Revision", RevisionType.Constructor);
        Add("Copyright", CopyrightType.Constructor);
        Add("Description", DescriptionType.Constructor);
        Add("Version", VersionType.Constructor);
        Add("SourceObjectInformation", SourceObjectInformationType.Constructor);
    }

    public static CAEXTypeDictionary Instance { get; } = new();

    /// <summary>
    /// The stored type is typeof(T), inferred from the factory's declared return type. Because the
    /// indexer is used, a repeated tag replaces the earlier entry.
    /// </summary>
    private void Add<T>(string tagName, Func<XElement, T> create) where T : CAEXWrapper =>
        _types[tagName] = (typeof(T), create);

    /// <summary>
    /// The creator of the wrapper for elements with the tag.
    /// </summary>
    public bool TryGetCreator(string tagName, out Func<XElement, CAEXWrapper> create)
    {
        var found = _types.TryGetValue(tagName, out var entry);
        // On a miss, entry is the default tuple, so create is null and callers must check the
        // returned bool.
        create = entry.create;
        return found;
    }

    /// <summary>
    /// The tag of the elements that the wrapper class (or its nearest registered base) wraps.
    /// </summary>
    public string TagName(Type wrapperType)
    {
        // Climbing base types lets an unregistered subclass resolve to the tag of its nearest
        // registered ancestor.
        for (var type = wrapperType; type != null; type = type.BaseType)
        {
            // If no entry matches, FirstOrDefault yields a default pair whose Key is null.
            var tag = _types.FirstOrDefault(t => t.Value.type == type).Key;
            if (tag != null)
                return tag;
        }
        return null;
    }
}
