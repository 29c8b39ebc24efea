namespace Valberio.Engine.Services.Model;

/// <summary>
/// A login on a library server. Declared here, not in Services.Interfaces, so that the profile
/// classes bind to it rather than to System.Net.ICredentials.
/// </summary>
public interface ICredentials
{
    string UserName { get; }

    string Password { get; }
}
