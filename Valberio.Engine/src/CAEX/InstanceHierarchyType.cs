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
    /// Inserts the object as the first or last of its kind; true if it was inserted.
    /// </summary>
    public override bool Insert(CAEXWrapper caexObject, bool asFirst = true) =>
        caexObject is InternalElementType item ? InternalElement.Insert(item, asFirst) != null : base.Insert(caexObject, asFirst);
}
