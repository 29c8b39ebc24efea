namespace Valberio.Engine.CAEX;

/// <summary>
/// Marks a library that holds interface classes.
/// </summary>
public interface IInterfaceClassContainer
{
}
