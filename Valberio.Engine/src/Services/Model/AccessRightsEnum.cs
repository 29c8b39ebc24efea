namespace Valberio.Engine.Services.Model;

/// <summary>
/// The access rights on a library server, stored as a number in the profile JSON and by name in
/// XML (so the default, Read, needs a name). No caller reads a member yet.
/// </summary>
public enum AccessRightsEnum
{
    Read,

    ReadWrite
}
