/*
 * Wraps an AttributeTypeLib element and exposes its AttributeType children as the library's
 * elements.
 */
using System.Xml.Linq;
using Valberio.Engine.Services.Interfaces;

namespace Valberio.Engine.CAEX;

/// <summary>
/// An AttributeTypeLib (CAEX 3.0): a library of attribute types.
/// </summary>
public class AttributeTypeLibType : CAEXLibrary<AttributeFamilyType>, IAttributeTypeContainer, ISplitPoint
{
    public AttributeTypeLibType(XElement node) : base(node)
    {
        // The base library builds its sequence lazily from this factory on first access to
        // LibraryElements, so the factory must be set here.
        CreateElementSequence = o => new CAEXSequenceOfCAEXObjectsWithReference<AttributeFamilyType>(o, "AttributeType", AttributeFamilyType.Constructor, () => this);
    }

    internal static Func<XElement, AttributeTypeLibType> Constructor => n => new AttributeTypeLibType(n);

    public CAEXSequenceOfCAEXObjectsWithReference<AttributeFamilyType> AttributeType => LibraryElements;
}
