using System.Xml.Linq;
using Valberio.Engine.Schema;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.CAEX.Extensions;

/// <summary>
/// Helpers on any CAEX wrapper: its document and schema, its descendants, ancestors and library.
/// </summary>
public static class CAEXBasicObjectExtensions
{
    /// <summary>
    /// The CAEX document that holds the object, null when it is detached.
    /// </summary>
    public static CAEXDocument CAEXDocument(this ICAEXWrapper caexObject) =>
        caexObject is CAEXWrapper wrapper
            ? wrapper.CAEXDocument
            : CAEX.CAEXDocument.Document(caexObject?.Node);

    /// <summary>
    /// The schema manager of the object's schema.
    /// </summary>
    public static VALBERIOSchemaManager VALBERIOSchemaManager(this ICAEXWrapper caexObject) =>
        (caexObject?.Node ?? (caexObject as CAEXWrapper)?.Owner ?? new XElement("CAEXFile")).SchemaManager();

    /// <summary>
    /// The name of the object (its Name attribute), or its tag name when it has no name.
    /// </summary>
    public static string Name(this ICAEXWrapper caexObject) =>
        caexObject?.Node?.Attribute("Name")?.Value ?? caexObject?.TagName;

    /// <summary>
    /// The wrappers of all descendant elements that have one, in document order.
    /// </summary>
    public static IEnumerable<CAEXWrapper> Descendants(this ICAEXWrapper caexObject) =>
        (caexObject?.Node?.Descendants() ?? []).Select(e => e.CreateCAEXWrapper()).Where(w => w != null);

    /// <summary>
    /// The descendants of the type <typeparamref name="T"/>, in document order.
    /// </summary>
    public static IEnumerable<T> Descendants<T>(this ICAEXWrapper caexObject) where T : CAEXWrapper =>
        caexObject.Descendants().OfType<T>();

    /// <summary>
    /// The nearest ancestor of the type <typeparamref name="T"/>, null if there is none.
    /// </summary>
    public static T FirstAncestor<T>(this ICAEXWrapper caexObject) where T : CAEXWrapper =>
        (caexObject?.Node?.Ancestors() ?? []).Select(e => e.CreateCAEXWrapper()).OfType<T>().FirstOrDefault();

    /// <summary>
    /// The nearest ancestor with the tag, null if there is none.
    /// </summary>
    public static CAEXWrapper FirstAncestor(this ICAEXWrapper caexObject, string tagName) =>
        caexObject?.Node?.Ancestors().FirstOrDefault(e => e.Name.LocalName == tagName)?.CreateCAEXWrapper();

    /// <summary>
    /// The library or instance hierarchy that holds the object (the object itself if it is one),
    /// null if there is none.
    /// </summary>
    public static CAEXObject Library(this ICAEXWrapper caexObject) =>
        caexObject?.Node?.AncestorsAndSelf().FirstOrDefault(e => e.IsLibrary())?.CreateCAEXWrapper() as CAEXObject;

    /// <summary>
    /// True for the objects of the format whose ID the schema demands and which are identified by
    /// a GUID: internal elements, external interfaces and system unit classes.
    /// </summary>
    public static bool IsVALBERIOObject(this ICAEXWrapper caexObject) =>
        caexObject?.Node?.IsElementWithMandatoryID() == true;
}
