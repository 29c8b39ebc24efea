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
        CreateElementSequence = o => new CAEXSequenceOfCAEXObjectsWithReference<AttributeFamilyType>(o, "AttributeType", AttributeFamilyType.Constructor, () => this);
    }

    internal static Func<XElement, AttributeTypeLibType> Constructor => n => new AttributeTypeLibType(n);

    public CAEXSequenceOfCAEXObjectsWithReference<AttributeFamilyType> AttributeType => LibraryElements;

    /// <summary>
    /// The sequence that holds the child, null if it is not a child of this object.
    /// </summary>
    public override ICAEXSequence CAEXSequence(ICAEXWrapper caexObject) =>
        caexObject.CAEXParent != this
            ? null
            : caexObject is AttributeFamilyType ? AttributeType : base.CAEXSequence(caexObject);

    /// <summary>
    /// Inserts the object as the first or last of its kind; true if it was inserted.
    /// </summary>
    public override bool Insert(CAEXWrapper caexObject, bool asFirst = true) =>
        caexObject is AttributeFamilyType item ? AttributeType.Insert(item, asFirst) != null : base.Insert(caexObject, asFirst);

    /// <summary>
    /// Inserts a copy of the object, with new IDs, under the name; the copy, or null.
    /// </summary>
    public override CAEXWrapper Import(CAEXWrapper caexObject, string name, bool withSubclasses = false) =>
        caexObject is AttributeFamilyType item ? AttributeType.Import(item, name, withSubclasses) : base.Import(caexObject, name, withSubclasses);

    /// <summary>
    /// Inserts the object before the one of its kind at the position; true if it was inserted.
    /// </summary>
    public override bool Insert(int pos, CAEXWrapper caexObject) =>
        caexObject is AttributeFamilyType item ? AttributeType.InsertAt(pos, item) != null : base.Insert(pos, caexObject);
}
