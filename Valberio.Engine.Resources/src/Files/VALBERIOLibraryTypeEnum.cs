/*
 * Lists the four kinds of class or type a library holds.
 */
namespace Valberio.Engine.Resources.Files;

public enum VALBERIOLibraryTypeEnum
{
    AttributeType,
    RoleClass,
    InterfaceClass,
    SystemUnitClass
}
