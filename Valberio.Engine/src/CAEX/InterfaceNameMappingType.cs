/*
 * Wraps an InterfaceNameMapping element, whose two attributes name an interface of the system unit
 * and the matching interface of the role class. The base class is given those attribute names so
 * it can resolve the referenced interfaces, while the properties here read and write the raw
 * names.
 */
using System.Xml.Linq;

namespace Valberio.Engine.CAEX;

/// <summary>
/// An InterfaceNameMapping (CAEX 2.15): maps an interface of the system unit to an interface of
/// the role class by name.
/// </summary>
public class InterfaceNameMappingType : MappingElementType<ExternalInterfaceType>
{
    public InterfaceNameMappingType(XElement node) : base(node, "SystemUnitInterfaceName", "RoleInterfaceName")
    {
    }

    internal static Func<XElement, InterfaceNameMappingType> Constructor => n => new InterfaceNameMappingType(n);

    public string SystemUnitInterfaceName
    {
        get => GetXAttributeValue("SystemUnitInterfaceName");
        set
        {
            // An equal value returns early, so there is no attribute write and no change
            // notification.
            if (SystemUnitInterfaceName == value)
                return;
            SetXAttributeValue("SystemUnitInterfaceName", value);
            RaisePropertyChanged("SystemUnitInterfaceName");
        }
    }

    public string RoleInterfaceName
    {
        get => GetXAttributeValue("RoleInterfaceName");
        set
        {
            if (RoleInterfaceName == value)
                return;
            SetXAttributeValue("RoleInterfaceName", value);
            RaisePropertyChanged("RoleInterfaceName");
        }
    }
}
