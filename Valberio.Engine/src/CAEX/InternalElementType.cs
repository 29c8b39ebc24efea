using System.Xml.Linq;
using Valberio.Engine.Services.Interfaces;

namespace Valberio.Engine.CAEX;

/// <summary>
/// An InternalElement: an instance of a system unit class, or the mirror of another internal element.
/// </summary>
public class InternalElementType : SystemUnitClassType, ISplitPoint
{
    internal static readonly Func<XElement, InternalElementType> Constructor = n => new InternalElementType(n);

    public InternalElementType(XElement node) : base(node, "RefBaseSystemUnitPath")
    {
    }

    /// <summary>
    /// The path of the system unit class this element instantiates, or for a mirror the ID of its master.
    /// </summary>
    public string RefBaseSystemUnitPath
    {
        get => GetXAttributeValue("RefBaseSystemUnitPath");
        set
        {
            if (RefBaseSystemUnitPath == value)
                return;
            SetXAttributeValue("RefBaseSystemUnitPath", value);
            RaisePropertyChanged(nameof(RefBaseSystemUnitPath));
        }
    }

    /// <summary>
    /// The role requirements (one at most in CAEX 2.15).
    /// </summary>
    public CAEXSequence<RoleRequirementsType> RoleRequirements =>
        new(Node, "RoleRequirements", RoleRequirementsType.Constructor, () => this);

    /// <summary>
    /// The supported role class with the given name, null if there is none.
    /// </summary>
    public RoleFamilyType SupportedRoleClassWithName(string name) =>
        SupportedRoleClass.Select(s => s.RoleClass).FirstOrDefault(r => r != null && r.Name == name);

    /// <summary>
    /// A new detached mirror of this element: same name, new ID, RefBaseSystemUnitPath set to this element's ID.
    /// </summary>
    public InternalElementType CreateMirror() =>
        new(new XElement(Node.Name,
            new XAttribute("Name", Name ?? ""),
            new XAttribute("ID", NewGUID),
            new XAttribute("RefBaseSystemUnitPath", ID ?? "")));
}
