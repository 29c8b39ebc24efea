using System.Xml.Linq;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// Checks and generates names that are unique among the CAEX siblings.
/// </summary>
public interface IUniqueName : IAMLService, ISuspendable
{
    /// <summary>True if the name of the element is unique among its siblings.</summary>
    bool IsUniqueCAEXName(XElement element);

    /// <summary>A name for a new child with the given tag under parent, based on the tag name.</summary>
    string UniqueCAEXName(XElement parent, string elementTagName);

    /// <summary>A name for a new child with the given tag under parent, based on defaultName.</summary>
    string UniqueCAEXName(XElement parent, string elementTagName, string defaultName);
}
