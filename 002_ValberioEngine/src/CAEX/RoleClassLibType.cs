using System.Xml.Linq;
using Valberio.Engine.Services.Interfaces;

namespace Valberio.Engine.CAEX;

/// <summary>
/// A RoleClassLib: a library of role classes.
/// </summary>
public class RoleClassLibType : CAEXLibrary<RoleFamilyType>, IRoleClassContainer, ISplitPoint
{
    public RoleClassLibType(XElement node) : base(node)
    {
        CreateElementSequence = o => new CAEXSequenceOfCAEXObjectsWithReference<RoleFamilyType>(o, "RoleClass", RoleFamilyType.Constructor, () => this);
    }

    internal static Func<XElement, RoleClassLibType> Constructor => n => new RoleClassLibType(n);

    public CAEXSequenceOfCAEXObjectsWithReference<RoleFamilyType> RoleClass => LibraryElements;

    /// <summary>
    /// The sequence that holds the child, null if it is not a child of this object.
    /// </summary>
    public override ICAEXSequence CAEXSequence(ICAEXWrapper caexObject) =>
        caexObject.CAEXParent != this
            ? null
            : caexObject is RoleFamilyType ? RoleClass : base.CAEXSequence(caexObject);

    /// <summary>
    /// Inserts the object as the first or last of its kind; true if it was inserted.
    /// </summary>
    public override bool Insert(CAEXWrapper caexObject, bool asFirst = true) =>
        caexObject is RoleFamilyType item ? RoleClass.Insert(item, asFirst) != null : base.Insert(caexObject, asFirst);

    /// <summary>
    /// Inserts a copy of the object, with new IDs, under the name; the copy, or null.
    /// </summary>
    public override CAEXWrapper Import(CAEXWrapper caexObject, string name, bool withSubclasses = false) =>
        caexObject is RoleFamilyType item ? RoleClass.Import(item, name, withSubclasses) : base.Import(caexObject, name, withSubclasses);

    /// <summary>
    /// Inserts the object before the one of its kind at the position; true if it was inserted.
    /// </summary>
    public override bool Insert(int pos, CAEXWrapper caexObject) =>
        caexObject is RoleFamilyType item ? RoleClass.InsertAt(pos, item) != null : base.Insert(pos, caexObject);
}
