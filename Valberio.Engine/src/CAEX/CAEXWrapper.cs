using System.ComponentModel;
using System.Xml.Linq;
using Valberio.Engine.CAEX.Commands;
using Valberio.Engine.Services;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.CAEX;

/// <summary>
/// Base of every wrapper of a CAEX element. A wrapper holds no state of its own besides the
/// element, so two wrappers of the same element are equal. A wrapper whose element does not exist
/// yet (<see cref="Exists"/> is false) knows its <see cref="Owner"/>, so that <see cref="InsertNew"/>
/// can create it there.
/// </summary>
public class CAEXWrapper : ICAEXWrapper, INotifyPropertyChanged
{
    public CAEXWrapper(XElement node)
    {
        Node = node;
        Owner = node?.Parent;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The wrapped element.
    /// </summary>
    public XElement Node { get; private set; }

    /// <summary>
    /// The parent element; for a wrapper whose element does not exist, the element to create it in.
    /// </summary>
    public XElement Owner { get; set; }

    /// <summary>
    /// True when the wrapped element exists.
    /// </summary>
    public bool Exists => Node != null;

    public XDocument Document => Node?.Document ?? Owner?.Document;

    public string TagName => Node?.Name.LocalName ?? CAEXTypeDictionary.Instance.TagName(GetType());

    /// <summary>
    /// The CAEX document that holds this element, null when it is detached.
    /// </summary>
    public CAEXDocument CAEXDocument => CAEXDocument.Document(Node ?? Owner);

    public CAEXWrapper CAEXParent => (Node?.Parent ?? Owner)?.CreateCAEXWrapper();

    /// <summary>
    /// The CAEX schema of this element.
    /// </summary>
    public CAEXDocument.CAEXSchema CAEXSchema() => (Node ?? Owner ?? new XElement("CAEXFile")).CAEXSchema();

    /// <summary>
    /// The name of a tag in the namespace of this element's schema.
    /// </summary>
    public XName XName(string tagName) => XmlCAEXSchema.XName(Node ?? Owner, tagName);

    /// <summary>
    /// The first child element with the given tag, null if there is none.
    /// </summary>
    public XElement Element(string tagName) => Node?.Element(XName(tagName));

    public CAEXWrapper CAEXChild(string tagName) => Element(tagName)?.CreateCAEXWrapper();

    public IEnumerable<CAEXWrapper> CAEXChildren(string tagName) =>
        Node?.Elements(XName(tagName)).Select(e => e.CreateCAEXWrapper()) ?? [];

    public string GetXAttributeValue(string attributeName) => Node?.Attribute(attributeName)?.Value;

    /// <summary>
    /// Sets an attribute of the element; null removes it.
    /// </summary>
    public void SetXAttributeValue(string attributeName, string value)
    {
        if (Node != null)
            SetAttributeValueCmd.SetValue(Node, attributeName, value);
    }

    /// <summary>
    /// Sets an attribute to the value's text; a CAEX object is written as its path, referenced from this object.
    /// </summary>
    public void SetXAttributeValue(string attributeName, object value) =>
        SetXAttributeValue(attributeName, value is CAEXObject referencedObject ? referencedObject.GetReferencePath(this) : value?.ToString());

    protected internal void RaisePropertyChanged(string propertyName) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Which of the class names qualifies the name "ClassName.Name"; empty if none does.
    /// </summary>
    public static string ClassQualifier(IEnumerable<string> classNames, string name) =>
        classNames.FirstOrDefault(c => !string.IsNullOrEmpty(c) && name?.StartsWith(c + ".") == true) ?? "";

    /// <summary>
    /// Makes a detached copy of this element.
    /// </summary>
    /// <param name="deepCopy">If false, child objects of the same tag (nested elements) are left out.</param>
    /// <param name="assignNewIDs">If true, the copy and its descendants get new IDs.</param>
    /// <param name="includeSubClasses">If false, the subclasses nested in a class are left out.</param>
    public CAEXWrapper Copy(bool deepCopy = true, bool assignNewIDs = true, bool includeSubClasses = false)
    {
        if (Node == null)
            return null;
        var copy = new XElement(Node);
        if (!deepCopy || (!includeSubClasses && Node.IsCAEXClass()))
            copy.Elements(Node.Name).Remove();
        if (assignNewIDs)
            copy.MakeUnique();
        return copy.CreateCAEXWrapper();
    }

    /// <summary>
    /// Creates the element of a wrapper that does not exist yet, in its <see cref="Owner"/>.
    /// </summary>
    public void InsertNew()
    {
        if (Exists || Owner == null)
            return;
        Node = AddNewCmd.AddNewElement(Owner, XName(TagName), null);
    }

    /// <summary>
    /// Removes the element. With relations, the internal links to it are removed too.
    /// </summary>
    public virtual void Remove(bool removeRelations = true)
    {
        if (Node?.Parent == null)
            return;
        CAEXDocument grouped = null;
        if (removeRelations)
        {
            var links = (this switch
            {
                SystemUnitClassType element => ServiceLocator.QueryService.InternalLinksToElement(element),
                ExternalInterfaceType externalInterface => ServiceLocator.QueryService.InternalLinksToInterface(externalInterface),
                _ => []
            }).ToList();
            // The links go in the same undo step as the element.
            if (links.Count > 0 && ServiceLocator.UndoRedoService?.BeginTransaction(CAEXDocument, "Remove " + TagName) == true)
                grouped = CAEXDocument;
            foreach (var link in links)
                link.Remove(false);
        }
        RemoveCmd.RemoveElement(Node);
        if (grouped != null)
            ServiceLocator.UndoRedoService.EndTransaction(grouped);
    }

    public override bool Equals(object obj) =>
        ReferenceEquals(this, obj) || (obj is CAEXWrapper other && Node != null && ReferenceEquals(Node, other.Node));

    public override int GetHashCode() => Node?.GetHashCode() ?? 0;

    public static bool operator ==(CAEXWrapper left, CAEXWrapper right) => left?.Equals(right) ?? right is null;

    public static bool operator !=(CAEXWrapper left, CAEXWrapper right) => !(left == right);
}

/// <summary>
/// A wrapper of an element whose text is a value of type <typeparamref name="TDataType"/>.
/// </summary>
public class CAEXWrapper<TDataType> : CAEXWrapper
{
    public CAEXWrapper(XElement node) : base(node)
    {
    }
}
