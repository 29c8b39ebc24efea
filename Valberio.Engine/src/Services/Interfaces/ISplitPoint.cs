using System.Xml.Linq;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// An element (library, instance hierarchy or internal element) where a document can be split.
/// </summary>
public interface ISplitPoint
{
    /// <summary>The document holding the element; null once the element is detached.</summary>
    XDocument Document { get; }

    /// <summary>The element.</summary>
    XElement Node { get; }
}
