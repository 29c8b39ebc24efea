using System;

namespace Valberio.Engine.CAEX.Extensions;

/// <summary>
/// provides extensions for mapping object type
/// </summary>
public static class MappingTypeExtensions
{
    /// <summary>
    /// this method inserts the attribute name mapping to the specified mapping object
    /// </summary>
    /// <param name="mappingObject">the mapping object which will contain the new attribute name mapping</param>
    /// <param name="attributeNameMapping">the new attribute name mapping which will be inserted</param>
    [Obsolete("Use mappingObject.Insert instead")]
    public static void Insert_AttributeNameMapping(this MappingType mappingObject,
        AttributeNameMappingType attributeNameMapping)
    {
        // The second argument is passed as false, unlike
        // InterfaceFamilyTypeExtensions.Insert_InterfaceClass, which passes true.
        mappingObject.Insert(attributeNameMapping, false);
    }

    /// <summary>
    /// this method inserts the interface name mapping to the specified mapping object
    /// </summary>
    /// <param name="mappingObject">the mapping object which will contain the new interface name mapping</param>
    /// <param name="interfaceNameMapping">the interface name mapping which will be inserted</param>
    [Obsolete("Use mappingObject.Insert instead")]
    public static void Insert_InterfaceNameMapping(this MappingType mappingObject,
        InterfaceNameMappingType interfaceNameMapping)
    {
        // The mapping is inserted as given with false as the second argument.
        mappingObject.Insert(interfaceNameMapping, false);
    }

    /// <summary>
    /// this method creates a new attribute name mapping in the given mapping object
    /// </summary>
    /// <param name="mappingObject">has to contain collection of AttributeNameMapping</param>
    /// <param name="systemUnitAttributeName">the system unity attribute name</param>
    /// <param name="roleAttributeName">the role attribute name</param>
    /// <returns>the resulted AttributeNameMapping object</returns>
    public static AttributeNameMappingType New_AttributeNameMapping(this MappingType mappingObject,
        string systemUnitAttributeName, string roleAttributeName)
    {
        // Append adds an empty mapping first, and both names are set afterwards. Calling this
        // twice with the same names adds two mappings, because duplicates are not checked.
        var atNameMapping = mappingObject.AttributeNameMapping.Append();
        atNameMapping.SystemUnitAttributeName = systemUnitAttributeName;
        atNameMapping.RoleAttributeName = roleAttributeName;
        return atNameMapping;
    }

    /// <summary>
    /// this method has to add interfaceIDMapping element to the existing caex instance,
    /// the new element contains for the ID of two provider as well.
    /// the ids are different from the id of internal element itself. 
    /// </summary>
    /// <param name="systemUnitInterfaceID">the system unity interface id</param>
    /// <param name="roleInterfaceID">the role interface id</param>
    /// <returns>the interfaceIDMapping has been created</returns>
    public static InterfaceIDMappingType New_InterfaceIDMapping(this MappingType mappingObject,
        string systemUnitInterfaceID, string roleInterfaceID)
    {
        // The IDs are stored as plain strings. Nothing here checks that interfaces with these IDs
        // exist.
        var interfaceIdMapping = mappingObject.InterfaceIDMapping.Append();
        interfaceIdMapping.SystemUnitInterfaceID = systemUnitInterfaceID;
        interfaceIdMapping.RoleInterfaceID = roleInterfaceID;
        return interfaceIdMapping;
    }

    /// <summary>
    /// this method has to add interfaceIDMapping element to the existing caex instance,
    /// the new element contains for the ID of two provider as well.
    /// the ids are different from the id of internal element itself. 
    /// </summary>
    /// <param name="systemUnitInterface">the system unity interface</param>
    /// <param name="roleInterface">the role interface</param>
    /// <returns>the interfaceIDMapping has been created</returns>
    public static InterfaceIDMappingType New_InterfaceIDMapping(this MappingType mappingObject,
        ExternalInterfaceType systemUnitInterface, ExternalInterfaceType roleInterface)
    {
        // This overload assigns the interface objects themselves, and the property setters turn
        // them into the stored references.
        var interfaceIdMapping = mappingObject.InterfaceIDMapping.Append();
        interfaceIdMapping.SystemUnitInterface = systemUnitInterface;
        interfaceIdMapping.RoleInterface = roleInterface;
        return interfaceIdMapping;
    }

    /// <summary>
    /// this method has to add interfaceNameMapping element to the existing caex instance,
    /// the new element contains different name for named ExternalInterface
    /// </summary>
    /// <param name="systemUnitInterfaceName">the system unit interface name</param>
    /// <param name="roleInterfaceName">the role interface name</param>
    /// <returns>the interfaceNameMapping has been created</returns>
    public static InterfaceNameMappingType New_InterfaceNameMapping(this MappingType mappingObject,
        string systemUnitInterfaceName, string roleInterfaceName)
    {
        // The entry is always appended, so duplicate name pairs are possible.
        var interfaceName = mappingObject.InterfaceNameMapping.Append();
        interfaceName.SystemUnitInterfaceName = systemUnitInterfaceName;
        interfaceName.RoleInterfaceName = roleInterfaceName;
        return interfaceName;
    }
}
