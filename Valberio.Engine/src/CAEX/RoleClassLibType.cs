/*
 * Wraps a RoleClassLib element as a library whose entries are its RoleClass children.
 */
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
        // Builds the entries from the RoleClass children of the element, with this library as
        // their owner.
        CreateElementSequence = o => new CAEXSequenceOfCAEXObjectsWithReference<RoleFamilyType>(o, "RoleClass", RoleFamilyType.Constructor, () => this);
    }

    internal static Func<XElement, RoleClassLibType> Constructor => n => new RoleClassLibType(n);
}
