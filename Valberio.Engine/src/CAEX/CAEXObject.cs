using System.Xml.Linq;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.CAEX;

/// <summary>
/// A CAEX object: a basic object with a name and an ID.
/// </summary>
public class CAEXObject : CAEXBasicObject, ICAEXObject
{
    public CAEXObject(XElement node) : base(node)
    {
    }

    /// <summary>
    /// A new unique ID.
    /// </summary>
    public static string NewGUID => Guid.NewGuid().ToString();

    public string Name
    {
        get => GetXAttributeValue("Name");
        set
        {
            if (Name == value)
                return;
            SetXAttributeValue("Name", value);
            RaisePropertyChanged("Name");
        }
    }

    public string ID
    {
        get => GetXAttributeValue("ID");
        set
        {
            if (ID == value)
                return;
            SetXAttributeValue("ID", value);
            RaisePropertyChanged("ID");
        }
    }

    /// <summary>
    /// The CAEX path of this object: the names from its library down to it.
    /// </summary>
    public string CAEXPath() => Node.CAEXPath();

    /// <summary>
    /// The path by which the object <paramref name="from"/> references this object: the CAEX path,
    /// prefixed with the alias of the external reference when this object is in another document.
    /// </summary>
    internal string GetReferencePath(CAEXWrapper from)
    {
        var path = CAEXPath();
        var fromDocument = from?.CAEXDocument;
        var document = CAEXDocument;
        if (fromDocument == null || document == null || fromDocument == document)
            return path;
        var externalReference = fromDocument.CAEXFile.ExternalReference.FirstOrDefault(e => e.ExternalDocument == document);
        return externalReference == null ? path : $"{externalReference.Alias}@{path}";
    }
}
