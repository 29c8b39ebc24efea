using Valberio.Engine.Services;
using Valberio.Engine.Xml;
using Valberio.Engine.CAEX.Commands;
using System.Xml.Linq;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.CAEX.Extensions;

/// <summary>
/// Provides additional methods and extensions for working with InternalElementType instances.
/// </summary>
public static class InternalElementExtensions
{
    /// <summary>
    /// Determines whether the specified internal element is a master element.
    /// </summary>
    /// <param name="element">The internal element to check.</param>
    /// <returns>True if the specified internal element is a master element; otherwise, false.</returns>
    public static bool IsMaster(this InternalElementType element)
    {
        // This needs ServiceLocator.QueryService to be registered. There is no null-conditional
        // guard here, unlike the other service calls in this library.
        return ServiceLocator.QueryService.IsMaster(element);
    }

    /// <summary>
    /// Determines whether the specified internal element is overridden.
    /// </summary>
    /// <param name="internalElement">The internal element to check.</param>
    /// <returns>True if the specified internal element is overridden; otherwise, false.</returns>
    public static bool IsOverridden(this InternalElementType internalElement)
    {
        // This only reports the override state stored on the XML node.
        return internalElement.Node.IsOverridden();
    }

    /// <summary>
    /// Determines whether the specified internal element has been overridden and deleted.
    /// </summary>
    /// <param name="internalElement">The internal element to check.</param>
    /// <returns>True if the specified internal element has been overridden and deleted; otherwise, false.</returns>
    public static bool IsOverriddenDeleted(this InternalElementType internalElement)
    {
        // Both conditions must hold, so an overridden element in any change mode other than Delete
        // returns false.
        return internalElement.Node.IsOverridden() && internalElement.ChangeMode == ChangeMode.Delete;
    }
}
