using System.Xml.Linq;

namespace Valberio.Engine.CAEX;

/// <summary>
/// An InterfaceIDMapping (CAEX 3.0): maps an interface of the system unit to an interface of the
/// role class by their IDs.
/// </summary>
public class InterfaceIDMappingType : MappingElementType<ExternalInterfaceType>
{
    public InterfaceIDMappingType(XElement node) : base(node, "SystemUnitInterfaceID", "RoleInterfaceID")
    {
    }

    internal static Func<XElement, InterfaceIDMappingType> Constructor => n => new InterfaceIDMappingType(n);

    public string SystemUnitInterfaceID
    {
        get => GetXAttributeValue("SystemUnitInterfaceID");
        set
        {
            if (SystemUnitInterfaceID == value)
                return;
            SetXAttributeValue("SystemUnitInterfaceID", value);
            RaisePropertyChanged("SystemUnitInterfaceID");
        }
    }

    public string RoleInterfaceID
    {
        get => GetXAttributeValue("RoleInterfaceID");
        set
        {
            if (RoleInterfaceID == value)
                return;
            SetXAttributeValue("RoleInterfaceID", value);
            RaisePropertyChanged("RoleInterfaceID");
        }
    }

    /// <summary>
    /// The system unit's interface; setting it writes its ID.
    /// </summary>
    public ExternalInterfaceType SystemUnitInterface
    {
        get => SystemUnitClassElement;
        set => SystemUnitInterfaceID = value?.ID;
    }

    /// <summary>
    /// The role class's interface; setting it writes its ID.
    /// </summary>
    public ExternalInterfaceType RoleInterface
    {
        get => RoleClassElement;
        set => RoleInterfaceID = value?.ID;
    }
}
