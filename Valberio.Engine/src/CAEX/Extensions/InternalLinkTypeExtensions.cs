using System.Linq;

namespace Valberio.Engine.CAEX.Extensions;

/// <summary>
/// this class provide extensions for class InternalLinkType
/// </summary>
public static class InternalLinkTypeExtensions
{
    /// <summary>
    /// Gets the RefPartnerSideAExternalInterfaceId of the InternalLink object
    /// </summary>
    /// <param name="internalLink">the InternalLink object</param>
    /// <returns>the RefPartnerSideAExternalInterfaceId of the InternalLink object</returns>
    public static string GetRefPartnerSideAExternalInterfaceId(this InternalLinkType internalLink)
    {
        // The reference is expected in the form "elementId:interfaceId". For example, "E1:I7"
        // splits into ["E1","I7"].
        var splitedId = internalLink.RefPartnerSideA.Split(':');
        // Split always returns at least one entry, so only the length check matters. Any reference
        // without exactly one colon, such as "E1" or "a:b:c", yields "".
        if (!splitedId.Any() || splitedId.Length != 2)
        {
            return "";
        }
        return splitedId[1];
    }

    /// <summary>
    /// Gets the RefPartnerSideAInternalElementId of the InternalLink object
    /// </summary>
    /// <param name="internalLink">the InternalLink object</param>
    /// <returns>the RefPartnerSideAInternalElementId of the InternalLink object</returns>
    public static string GetRefPartnerSideAInternalElementId(this InternalLinkType internalLink)
    {
        var splitedId = internalLink.RefPartnerSideA.Split(':');
        // Split never returns an empty array, so this is the text before the first colon, or the
        // whole string when there is none.
        return splitedId.FirstOrDefault() ?? "";
    }

    /// <summary>
    /// Gets the RefPartnerSideBExternalInterfaceId of the InternalLink object
    /// </summary>
    /// <param name="internalLink">the InternalLink object</param>
    /// <returns>the RefPartnerSideBExternalInterfaceId of the InternalLink object</returns>
    public static string GetRefPartnerSideBExternalInterfaceId(this InternalLinkType internalLink)
    {
        // This follows the same "elementId:interfaceId" rule as side A. A reference that does not
        // have exactly two parts yields "".
        var splitedId = internalLink.RefPartnerSideB.Split(':');
        if (!splitedId.Any() || splitedId.Length != 2)
        {
            return "";
        }
        return splitedId[1];
    }

    /// <summary>
    /// Gets the RefPartnerSideBInternalElementId of the InternalLink object
    /// </summary>
    /// <param name="internalLink">the InternalLink object</param>
    /// <returns>the RefPartnerSideBInternalElementId of the InternalLink object</returns>
    public static string GetRefPartnerSideBInternalElementId(this InternalLinkType internalLink)
    {
        var splitedId = internalLink.RefPartnerSideB.Split(':');
        // Without a colon, the whole reference is returned as the element ID.
        return splitedId.FirstOrDefault() ?? "";
    }

    /// <summary>
    /// Sets the RefPartnerSideAExternalInterfaceId to the InternalLink object
    /// </summary>
    /// <param name="internalLink">the InternalLink object</param>
    /// <param name="id">the RefPartnerSideAExternalInterfaceId to be set</param>
    public static void SetRefPartnerSideAExternalInterfaceId(this InternalLinkType internalLink, string id)
    {
        var splitedId = internalLink.RefPartnerSideA.Split(':');
        // When the reference does not have exactly two parts, it is left unchanged and nothing
        // signals the skip.
        if (!splitedId.Any() || splitedId.Length != 2)
        {
            return;
        }

        splitedId[1] = id;
        // For example, "E1:I7" with id "I9" becomes "E1:I9".
        internalLink.RefPartnerSideA = string.Join(":", splitedId);
    }

    /// <summary>
    /// Sets the RefPartnerSideAInternalElementId to the InternalLink object
    /// </summary>
    /// <param name="internalLink">the InternalLink object</param>
    /// <param name="id">the RefPartnerSideAInternalElementId to be set</param>
    public static void SetRefPartnerSideAInternalElementId(this InternalLinkType internalLink, string id)
    {
        var splitedId = internalLink.RefPartnerSideA.Split(':');
        // This check never fails, so the first segment is always replaced. A reference with no
        // colon becomes just the new ID.
        if (!splitedId.Any())
        {
            return;
        }

        splitedId[0] = id;
        // Any extra segments after the first colon are kept. For example, "E1:I7" with id "E2"
        // becomes "E2:I7".
        internalLink.RefPartnerSideA = string.Join(":", splitedId);
    }

    /// <summary>
    /// Sets the RefPartnerSideBExternalInterfaceId to the InternalLink object
    /// </summary>
    /// <param name="internalLink">the InternalLink object</param>
    /// <param name="id">the RefPartnerSideBExternalInterfaceId to be set</param>
    public static void SetRefPartnerSideBExternalInterfaceId(this InternalLinkType internalLink, string id)
    {
        var splitedId = internalLink.RefPartnerSideB.Split(':');
        // When the reference does not have exactly two parts, it is left unchanged.
        if (!splitedId.Any() || splitedId.Length != 2)
        {
            return;
        }

        splitedId[1] = id;
        // Only the interface segment changes. The element segment before the colon is kept as it
        // was.
        internalLink.RefPartnerSideB = string.Join(":", splitedId);
    }

    /// <summary>
    /// Sets the RefPartnerSideBInternalElementId to the InternalLink object
    /// </summary>
    /// <param name="internalLink">the InternalLink object</param>
    /// <param name="id">the RefPartnerSideBInternalElementId to be set</param>
    public static void SetRefPartnerSideBInternalElementId(this InternalLinkType internalLink, string id)
    {
        var splitedId = internalLink.RefPartnerSideB.Split(':');
        // The first segment is always replaced. A reference with no colon becomes just the new ID.
        if (!splitedId.Any())
        {
            return;
        }

        splitedId[0] = id;
        // The interface part after the colon is preserved.
        internalLink.RefPartnerSideB = string.Join(":", splitedId);
    }
}
