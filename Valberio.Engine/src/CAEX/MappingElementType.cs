using System.Xml.Linq;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.CAEX;

/// <summary>
/// A mapping of a MappingObject: one attribute holds the reference to an element of the system
/// unit, another the reference to the corresponding element of the role class.
/// </summary>
/// <typeparam name="T">The kind of the mapped elements (attributes or external interfaces).</typeparam>
public abstract class MappingElementType<T> : CAEXBasicObject where T : CAEXObject
{
    private readonly string _systemUnitReferenceName;
    private readonly string _roleReferenceName;

    protected MappingElementType(XElement mappingNode, string systemUnitReferenceName, string roleReferenceName)
        : base(mappingNode)
    {
        _systemUnitReferenceName = systemUnitReferenceName;
        _roleReferenceName = roleReferenceName;
    }

    /// <summary>
    /// The value of the reference to the system unit's element.
    /// </summary>
    public string SystemUnitClassElementIdentifier => GetXAttributeValue(_systemUnitReferenceName);

    /// <summary>
    /// The value of the reference to the role class's element.
    /// </summary>
    public string RoleClassElementIdentifier => GetXAttributeValue(_roleReferenceName);

    /// <summary>
    /// The system unit's element that the mapping references, null if it does not resolve.
    /// </summary>
    public T SystemUnitClassElement => ReferencedElement(_systemUnitReferenceName);

    /// <summary>
    /// The role class's element that the mapping references, null if it does not resolve.
    /// </summary>
    public T RoleClassElement => ReferencedElement(_roleReferenceName);

    private T ReferencedElement(string attributeName) =>
        Node?.Attribute(attributeName)?.ReferencedElement()?.CreateCAEXWrapper() as T;
}
