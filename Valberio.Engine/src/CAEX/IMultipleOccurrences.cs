namespace Valberio.Engine.CAEX;

/// <summary>
/// Marks an element that may occur several times beside siblings of type <typeparamref name="T"/>.
/// </summary>
public interface IMultipleOccurrences<T> where T : CAEXObject
{
}
