using System.Xml.Linq;
using Valberio.Engine.Services.Interfaces;

namespace Valberio.Engine.CAEX;

/// <summary>
/// An InstanceHierarchy: the top InternalElements of a plant's instance model.
/// </summary>
public class InstanceHierarchyType : CAEXLibrary<InternalElementType>, ISplitPoint
{
    public InstanceHierarchyType(XElement node) : base(node)
    {
        CreateElementSequence = o => new CAEXSequenceOfCAEXObjectsWithReference<InternalElementType>(o, "InternalElement", InternalElementType.Constructor, () => this);
    }

    internal static Func<XElement, InstanceHierarchyType> Constructor => n => new InstanceHierarchyType(n);

    public CAEXSequenceOfCAEXObjectsWithReference<InternalElementType> InternalElement => LibraryElements;

    /// <summary>
    /// The sequence that holds the child, null if it is not a child of this object.
    /// </summary>
    public override ICAEXSequence CAEXSequence(ICAEXWrapper caexObject) =>
        caexObject.CAEXParent != this
            ? null
            : caexObject is InternalElementType ? InternalElement : base.CAEXSequence(caexObject);

    /// <summary>
    /// Inserts the object as the first or last of its kind; true if it was inserted.
    /// </summary>
    public override bool Insert(CAEXWrapper caexObject, bool asFirst = true) =>
        caexObject is InternalElementType item ? InternalElement.Insert(item, asFirst) != null : base.Insert(caexObject, asFirst);

    /// <summary>
    /// Inserts a copy of the object, with new IDs, under the name; the copy, or null.
    /// </summary>
    public override CAEXWrapper Import(CAEXWrapper caexObject, string name, bool withSubclasses = false) =>
        caexObject is InternalElementType item ? InternalElement.Import(item, name, withSubclasses) : base.Import(caexObject, name, withSubclasses);

    /// <summary>
    /// Inserts the object before the one of its kind at the position; true if it was inserted.
    /// </summary>
    public override bool Insert(int pos, CAEXWrapper caexObject) =>
        caexObject is InternalElementType item ? InternalElement.InsertAt(pos, item) != null : base.Insert(pos, caexObject);
}
