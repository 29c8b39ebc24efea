/*
 * Holds the names of eight fixed libraries as constants and reports whether a given name is one of
 * them.
 */
namespace Valberio.Engine.Resources.VALBERIOStandard;


public static class LibraryResources
{
    public const string QuaviFenBPRInterfaceClassLib            = "QuaviFenBPRInterfaceClassLib"; 
    public const string QuaviFenBPRRoleClassLib                 = "QuaviFenBPRRoleClassLib"; 
    public const string QuaviFenBaseRoleClassLib                = "QuaviFenBaseRoleClassLib"; 
    public const string QuaviFenBaseAttributeTypeLib            = "QuaviFenBaseAttributeTypeLib"; 
    public const string QuaviFenInterfaceClassLib               = "QuaviFenInterfaceClassLib"; 
    public const string QuaviFenLogicRoleClassLib               = "QuaviFenLogicRoleClassLib"; 
    public const string QuaviFenLogicInterfaceClassLib          = "QuaviFenLogicInterfaceClassLib"; 
    public const string QuaviFenPLCopenXMLInterfaceClassLib     = "QuaviFenPLCopenXMLInterfaceClassLib";

    /// <summary>
    /// Compares with exact, case-sensitive equality, so a null name or a name that differs only in
    /// case or surrounding spaces returns false; for example, Exist("QuaviFenBaseRoleClassLib") is
    /// true.
    /// </summary>
    public static bool Exist(string libraryName)
    {
        // The switch pattern accepts only constants, which is why the names are const fields, and
        // a new library must be added both as a constant and to this pattern.
        return libraryName switch
        {
            QuaviFenBaseAttributeTypeLib
            or QuaviFenBPRInterfaceClassLib
            or QuaviFenBaseRoleClassLib
            or QuaviFenBPRRoleClassLib
            or QuaviFenInterfaceClassLib
            or QuaviFenLogicRoleClassLib 
            or QuaviFenLogicInterfaceClassLib 
            or QuaviFenPLCopenXMLInterfaceClassLib => true,
            _ => false
        };
    }
}
