namespace Valberio.Engine.CAEX;

/// <summary>
/// An object that holds external interfaces.
/// </summary>
public interface IObjectWithExternalInterface
{
    ExternalInterfaceSequence ExternalInterface { get; }
}
