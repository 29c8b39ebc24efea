namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// A service that can be switched off for a while and on again.
/// </summary>
public interface ISuspendable
{
    /// <summary>Switches the service off until Resume is called.</summary>
    void Suspend();

    /// <summary>Switches the service on again.</summary>
    void Resume();
}
