using System.Xml;
using System.Xml.Linq;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Services;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.CAEX;

/// <summary>
/// A Revision of a CAEX object: date, author and the paths of the object's old or new version.
/// </summary>
public class RevisionType : CAEXBasicObject
{
    public RevisionType(XElement revisionNode) : base(revisionNode)
    {
    }

    internal static Func<XElement, RevisionType> Constructor => n => new RevisionType(n);

    /// <summary>
    /// The RevisionDate element; the default date when it is missing or empty.
    /// </summary>
    public DateTime RevisionDate
    {
        get => ChildValue("RevisionDate") is { Length: > 0 } text
            ? XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.Local)
            : default;
        set => SetChildValue("RevisionDate", XmlConvert.ToString(value, XmlDateTimeSerializationMode.Local));
    }

    public string AuthorName
    {
        get => ChildValue("AuthorName");
        set => SetChildValue("AuthorName", value);
    }

    /// <summary>
    /// The path of the object's old version (the OldVersion element).
    /// </summary>
    public string OldVersion => ChildValue("OldVersion");

    /// <summary>
    /// The path of the object's new version (the NewVersion element).
    /// </summary>
    public string NewVersion => ChildValue("NewVersion");

    /// <summary>
    /// True when the old version is another object that this object extends: the OldVersion path,
    /// without its alias, is not the path of the object that holds this revision.
    /// </summary>
    public bool IsExtension =>
        !string.IsNullOrEmpty(OldVersion)
        && CAEXParent is CAEXObject owner
        && CAEXPathBuilder.RemoveAlias(OldVersion, CAEXSchema()) != owner.CAEXPath();

    /// <summary>
    /// The object at the OldVersion path (also in an external document), null if it does not resolve.
    /// </summary>
    public CAEXObject OldVersionObject => VersionObject(OldVersion);

    /// <summary>
    /// The object at the NewVersion path (also in an external document), null if it does not resolve.
    /// </summary>
    public CAEXObject NewVersionObject => VersionObject(NewVersion);

    private CAEXObject VersionObject(string path) =>
        string.IsNullOrEmpty(path) || CAEXDocument == null
            ? null
            : ServiceLocator.QueryService.FindByPath(CAEXDocument, path, true);

    private string ChildValue(string tagName) => Node.GetStringValue(XName(tagName));

    private void SetChildValue(string tagName, string value) => Node.SetStringValue(XName(tagName), value);
}
