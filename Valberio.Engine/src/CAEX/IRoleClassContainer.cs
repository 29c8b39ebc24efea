namespace Valberio.Engine.CAEX;

/// <summary>
/// Marks a library that holds role classes.
/// </summary>
public interface IRoleClassContainer
{
}
