namespace Valberio.Engine.CAEX;

/// <summary>
/// Marks a library that holds system unit classes.
/// </summary>
public interface ISystemUnitClassContainer
{
}
