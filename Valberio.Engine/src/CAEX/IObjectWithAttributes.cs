namespace Valberio.Engine.CAEX;

/// <summary>
/// An object that holds CAEX attributes.
/// </summary>
public interface IObjectWithAttributes : ICAEXWrapper
{
    /// <summary>
    /// The attributes of the object; nested attributes are reached by an attribute path.
    /// </summary>
    AttributeSequence Attribute { get; }
}
