/*
 * Wraps an AttributeNameMapping element: both mapped names are read from and written to the node's
 * XML attributes, and a change notification is raised only when a value really changes.
 */
using System.Xml.Linq;

namespace Valberio.Engine.CAEX;

/// <summary>
/// An AttributeNameMapping: maps an attribute of the system unit to an attribute of the role class.
/// </summary>
public class AttributeNameMappingType : MappingElementType<AttributeType>
{
    /// <summary>
    /// Hands the base mapping type the two XML attribute names that this mapping reads and writes.
    /// </summary>
    public AttributeNameMappingType(XElement node) : base(node, "SystemUnitAttributeName", "RoleAttributeName")
    {
    }

    internal static Func<XElement, AttributeNameMappingType> Constructor => n => new AttributeNameMappingType(n);

    public string SystemUnitAttributeName
    {
        get => GetXAttributeValue("SystemUnitAttributeName");
        set
        {
            // An equal value returns early, so nothing is written to the XML and no change
            // notification is raised.
            if (SystemUnitAttributeName == value)
                return;
            SetXAttributeValue("SystemUnitAttributeName", value);
            RaisePropertyChanged("SystemUnitAttributeName");
        }
    }

    public string RoleAttributeName
    {
        get => GetXAttributeValue("RoleAttributeName");
        set
        {
            if (RoleAttributeName == value)
                return;
            SetXAttributeValue("RoleAttributeName", value);
            RaisePropertyChanged("RoleAttributeName");
        }
    }
}
