namespace Valberio.Engine.CAEX;

/// <summary>
/// An object that references a role class by its path.
/// </summary>
public interface IObjectWithRoleReference
{
    /// <summary>
    /// The referenced role class, null when the reference does not resolve.
    /// </summary>
    RoleFamilyType RoleClass { get; }

    /// <summary>
    /// The path of the referenced role class.
    /// </summary>
    string RoleReference { get; set; }
}
