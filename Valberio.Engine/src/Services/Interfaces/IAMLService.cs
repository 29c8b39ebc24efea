namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// Marker for every service that can be kept in the ServiceLocator.
/// </summary>
public interface IAMLService
{
}
