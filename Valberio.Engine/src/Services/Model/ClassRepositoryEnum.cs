/*
 * Names the class repositories and maps between them, CAEX objects and repository file names.
 * ClassRepository sorts a CAEX class or its library into one of the four concrete repositories.
 * ClassRepositoryFileName gives the JSON file name for that repository, so a caller can go from an
 * object to the file that holds its repository.
 */
using Valberio.Engine.CAEX;

namespace Valberio.Engine.Services.Model;

public enum ClassRepositoryEnum
{
    AttributeTypeRepository,

    RoleClassRepository,

    InterfaceClassRepository,

    SystemUnitClassRepository,

    /// <summary>
    /// Returned when an object fits no repository.
    /// </summary>
    Undefined,

    /// <summary>
    /// The latest released version of each class of all repositories, merged into one.
    /// </summary>
    MergedLatestReleasedVersions
}

public static class ClassRepositoryEnumExtension
{
    public static string ClassRepositoryFileName(this ClassRepositoryEnum repositoryType)
    {
        // Only the four concrete repositories have a file, so Undefined and
        // MergedLatestReleasedVersions get an empty string.
        switch (repositoryType)
        {
            case ClassRepositoryEnum.InterfaceClassRepository:
                return "InterfaceClass.json";

            case ClassRepositoryEnum.SystemUnitClassRepository:
                return "SystemUnitClass.json";

            case ClassRepositoryEnum.AttributeTypeRepository:
                return "AttributeType.json";

            case ClassRepositoryEnum.RoleClassRepository:
                return "RoleClass.json";

            default:
                return "";
        }
    }

    public static ClassRepositoryEnum ClassRepository(this CAEXObject libraryOrClass)
    {
        // A class and the library type that holds it map to the same repository; for example, both
        // RoleFamilyType and RoleClassLibType give RoleClassRepository. Type patterns never match
        // null, so a null argument falls through to Undefined.
        switch (libraryOrClass)
        {
            case InterfaceFamilyType:
                return ClassRepositoryEnum.InterfaceClassRepository;

            case InterfaceClassLibType:
                return ClassRepositoryEnum.InterfaceClassRepository;

            case SystemUnitFamilyType:
                return ClassRepositoryEnum.SystemUnitClassRepository;

            case SystemUnitClassLibType:
                return ClassRepositoryEnum.SystemUnitClassRepository;

            case AttributeFamilyType:
                return ClassRepositoryEnum.AttributeTypeRepository;

            case AttributeTypeLibType:
                return ClassRepositoryEnum.AttributeTypeRepository;

            case RoleFamilyType:
                return ClassRepositoryEnum.RoleClassRepository;

            case RoleClassLibType:
                return ClassRepositoryEnum.RoleClassRepository;

            default:
                return ClassRepositoryEnum.Undefined;
        }
    }
}
