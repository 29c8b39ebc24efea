/*
 * Models an InterfaceClassLib whose library elements are its InterfaceClass children, wrapped as
 * InterfaceFamilyType objects; it is also marked as an interface class container and a split
 * point.
 */
using System.Xml.Linq;
using Valberio.Engine.Services.Interfaces;

namespace Valberio.Engine.CAEX;

/// <summary>
/// An InterfaceClassLib: a library of interface classes.
/// </summary>
public class InterfaceClassLibType : CAEXLibrary<InterfaceFamilyType>, IInterfaceClassContainer, ISplitPoint
{
    public InterfaceClassLibType(XElement node) : base(node)
    {
        // Each element sequence the base library creates through this factory reads InterfaceClass
        // child elements of the given node and gets a callback that returns this library.
        CreateElementSequence = o => new CAEXSequenceOfCAEXObjectsWithReference<InterfaceFamilyType>(o, "InterfaceClass", InterfaceFamilyType.Constructor, () => this);
    }

    internal static Func<XElement, InterfaceClassLibType> Constructor => n => new InterfaceClassLibType(n);
}
