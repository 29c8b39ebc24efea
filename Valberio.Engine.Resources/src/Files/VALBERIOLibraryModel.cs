/*
 * Builds a library name from producer, domain and library type, with the optional extension placed
 * between the domain and the type suffix.
 */
namespace Valberio.Engine.Resources.Files
{
    public static class VALBERIOLibraryModel
    {
        /// <summary>
        /// Builds Producer_Domain[_Extension]_&lt;Type&gt;Lib, e.g. ("QuaviFen", "Base",
        /// RoleClass) gives "QuaviFen_Base_RoleClassLib". An empty extension is not null and
        /// yields a doubled underscore. Other library types give an empty string.
        /// </summary>
        public static string LibraryName(string producer, string domain, VALBERIOLibraryTypeEnum libType, string? extension = null)
        {
            // The switch tests the library type and whether extension is null. Producer and domain
            // are not checked, so a null one interpolates as nothing, e.g. (null, "Base",
            // RoleClass) gives "_Base_RoleClassLib".
            return (libType, extension) switch
            {
                (VALBERIOLibraryTypeEnum.AttributeType, null) => $"{producer}_{domain}_AttributeTypeLib",
                (VALBERIOLibraryTypeEnum.AttributeType, not null) => $"{producer}_{domain}_{extension}_AttributeTypeLib",
                (VALBERIOLibraryTypeEnum.RoleClass, null) => $"{producer}_{domain}_RoleClassLib",
                (VALBERIOLibraryTypeEnum.RoleClass, not null) => $"{producer}_{domain}_{extension}_RoleClassLib",
                (VALBERIOLibraryTypeEnum.InterfaceClass, null) => $"{producer}_{domain}_InterfaceClassLib",
                (VALBERIOLibraryTypeEnum.InterfaceClass, not null) => $"{producer}_{domain}_{extension}_InterfaceClassLib",
                (VALBERIOLibraryTypeEnum.SystemUnitClass, null) => $"{producer}_{domain}_SystemUnitClassLib",
                (VALBERIOLibraryTypeEnum.SystemUnitClass, not null) => $"{producer}_{domain}_{extension}_SystemUnitClassLib",
                _ => ""
            };
        }
    }
}
