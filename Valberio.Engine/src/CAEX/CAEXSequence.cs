using System.Xml.Linq;
using Valberio.Engine.CAEX.Commands;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.CAEX;

/// <summary>
/// The child objects of one tag under an owner element, as wrappers of type <typeparamref name="T"/>.
/// New objects are created with the attributes that the schema requires; every edit goes through
/// the change commands.
/// </summary>
public class CAEXSequence<T> : NamedElementSequence<T>, ICAEXSequence where T : CAEXWrapper
{
    private readonly Func<XElement, T> _create;

    public CAEXSequence(XElement owner, string tagName, Func<XElement, T> create, Func<CAEXWrapper> getCAEXOwner)
        : base(owner, tagName, getCAEXOwner)
    {
        _create = create;
    }

    /// <summary>
    /// The element at the index, null if there is none; setting replaces it.
    /// </summary>
    public override T this[int i]
    {
        get => Elements.ElementAtOrDefault(i) is XElement element ? _create(element) : null;
        set
        {
            var old = Elements.ElementAtOrDefault(i);
            if (old == null || value?.Node == null)
                return;
            AddCmd.AddSibling(old, value.Node, true);
            RemoveCmd.RemoveElement(old);
        }
    }

    /// <summary>
    /// The first object with the name, null if there is none.
    /// </summary>
    public T this[string name] => this[("Name", name)];

    /// <summary>
    /// The first object whose attribute has the value, null if there is none.
    /// </summary>
    public T this[(string attribute, string value) attributeValuePair] =>
        Elements.FirstOrDefault(e => e.Attribute(attributeValuePair.attribute)?.Value == attributeValuePair.value) is XElement element
            ? _create(element)
            : null;

    public T CreateCaexWrapper(XElement element) => _create(element);

    public bool Contains(T caexObject) => caexObject?.Node != null && Elements.Contains(caexObject.Node);

    public int IndexOf(ICAEXWrapper caexObject) => caexObject?.Node == null ? -1 : IndexOf(caexObject.Node);

    public override IEnumerator<T> GetEnumerator() => new CAEXSequenceEnumerator<T>(this, Elements.ToList());

    public T Append() => AddNew(false, []);

    public T Append(string name) => AddNew(false, [("Name", name)]);

    public T Append(params (string, object)[] attributeValueTuples) => AddNew(false, attributeValueTuples);

    public T Prepend() => AddNew(true, []);

    /// <summary>
    /// Inserts the object as the first or the last of the sequence; an object that has a parent is
    /// moved (the commands move it as one step).
    /// </summary>
    /// <returns>The inserted object, null if the sequence has no owner.</returns>
    public T Insert(T caexObject, bool asFirst = true)
    {
        CheckInsertable(caexObject);
        if (Owner == null)
            return null;
        var node = caexObject.Node;
        var others = Others(node);
        if (asFirst && others.FirstOrDefault() is XElement first)
            AddCmd.AddSibling(first, node, false);
        else if (!asFirst && others.LastOrDefault() is XElement last)
            AddCmd.AddSibling(last, node, true);
        else
            InsertCmd.InsertElement(Owner, node);
        return _create(node);
    }

    /// <summary>
    /// Inserts the object before the object at the index (counted without the object itself), or
    /// last when the index is past the end.
    /// </summary>
    public T InsertAt(int index, T caexObject)
    {
        CheckInsertable(caexObject);
        if (Others(caexObject.Node).ElementAtOrDefault(index) is not XElement at)
            return Insert(caexObject, false);
        AddCmd.AddSibling(at, caexObject.Node, false);
        return _create(caexObject.Node);
    }

    /// <summary>
    /// Inserts a copy of the object, with new IDs, under a new name.
    /// </summary>
    public T Import(T caexObject, string name, bool withSubclasses = false)
    {
        if (caexObject?.Node == null)
            throw new ArgumentNullException(nameof(caexObject));
        if (caexObject.Copy(true, true, withSubclasses) is not T copy)
            return null;
        if (name != null)
            copy.Node.SetAttributeValue("Name", name);
        return Insert(copy, false);
    }

    public void RemoveElement(ICAEXWrapper caexObject)
    {
        if (caexObject?.Node != null && Elements.Contains(caexObject.Node))
            RemoveCmd.RemoveElement(caexObject.Node);
    }

    public void Move(int oldIndex, int newIndex)
    {
        if (this[oldIndex] is not T moved || oldIndex == newIndex)
            return;
        InsertAt(newIndex, moved);
    }

    private void CheckInsertable(ICAEXWrapper caexObject)
    {
        if (caexObject?.Node == null)
            throw new ArgumentNullException(nameof(caexObject));
        if (caexObject.Node.Name.LocalName != ElementName.LocalName)
            throw new InvalidCastException($"A {caexObject.Node.Name.LocalName} cannot be inserted into a sequence of {ElementName.LocalName}");
    }

    /// <summary>
    /// The elements of the sequence other than the one being placed.
    /// </summary>
    private IEnumerable<XElement> Others(XElement node) => Elements.Where(e => e != node);

    /// <summary>
    /// Adds a new element with the schema's required attributes and an ID where one is mandatory.
    /// </summary>
    private T AddNew(bool asFirst, (string name, object value)[] attributeValues)
    {
        if (Owner == null)
            return null;
        var template = Owner.SchemaManager().CreateElement(Owner.Name, ElementName) ?? new XElement(ElementName);
        foreach (var (name, value) in attributeValues)
            template.SetAttributeValue(name, value);
        if (template.IsElementWithMandatoryID() && string.IsNullOrEmpty(template.Attribute("ID")?.Value))
            template.SetAttributeValue("ID", CAEXObject.NewGUID);
        object[] content = [.. template.Attributes(), .. template.Nodes()];
        var element = asFirst && FirstElement is XElement first
            ? AddNewCmd.AddNewElement(first, ElementName, content, false)
            : !asFirst && LastElement is XElement last
                ? AddNewCmd.AddNewElement(last, ElementName, content, true)
                : AddNewCmd.AddNewElement(Owner, ElementName, content);
        return element == null ? null : _create(element);
    }

    #region ICAEXSequence

    ICAEXWrapper ICAEXSequence.First => this[0] ?? throw new InvalidOperationException($"The sequence holds no {ElementName.LocalName}");

    ICAEXWrapper ICAEXSequence.Last => LastElement is XElement element ? _create(element) : null;

    ICAEXWrapper ICAEXSequence.this[(string, string) attributeValuePair] => this[attributeValuePair];

    ICAEXWrapper ICAEXSequence.this[int i]
    {
        get => this[i];
        set => this[i] = (T)value;
    }

    ICAEXWrapper ICAEXSequence.Append() => Append();

    ICAEXWrapper ICAEXSequence.Append(params (string, object)[] attributeValueTuples) => Append(attributeValueTuples);

    ICAEXWrapper ICAEXSequence.At(int index) => this[index];

    IEnumerator<ICAEXWrapper> ICAEXSequence.GetEnumerator() => GetEnumerator();

    void ICAEXSequence.Insert(ICAEXWrapper caexObject, bool asFirst)
    {
        CheckInsertable(caexObject);
        Insert((T)caexObject, asFirst);
    }

    void ICAEXSequence.InsertAt(int index, ICAEXWrapper caexObject)
    {
        CheckInsertable(caexObject);
        InsertAt(index, (T)caexObject);
    }

    ICAEXWrapper ICAEXSequence.Prepend() => Prepend();

    ICAEXWrapper ICAEXSequence.Prepend(params (string, object)[] attributeValueTuples) => AddNew(true, attributeValueTuples);

    #endregion
}

/// <summary>
/// A sequence of CAEX objects (objects with name and ID).
/// </summary>
public class CAEXSequenceOfCAEXObjects<T> : CAEXSequence<T> where T : CAEXObject
{
    public CAEXSequenceOfCAEXObjects(XElement owner, string tagName, Func<XElement, T> create, Func<CAEXWrapper> getCAEXOwner)
        : base(owner, tagName, create, getCAEXOwner)
    {
    }
}

/// <summary>
/// A sequence of CAEX objects that reference a base class or master.
/// </summary>
public class CAEXSequenceOfCAEXObjectsWithReference<T> : CAEXSequenceOfCAEXObjects<T> where T : CAEXObject
{
    public CAEXSequenceOfCAEXObjectsWithReference(XElement owner, string tagName, Func<XElement, T> create, Func<CAEXWrapper> getCAEXOwner)
        : base(owner, tagName, create, getCAEXOwner)
    {
    }
}

/// <summary>
/// The attributes of an object; nested attributes are reached by an attribute path.
/// </summary>
public class AttributeSequence : CAEXSequenceOfCAEXObjects<AttributeType>
{
    public AttributeSequence(XElement owner, Func<XElement, AttributeType> create, Func<CAEXWrapper> getCAEXOwner)
        : base(owner, "Attribute", create, getCAEXOwner)
    {
    }

    /// <summary>
    /// The attribute at the path of names (an attribute, then its nested attributes), null if there is none.
    /// </summary>
    public AttributeType this[string[] attributePath]
    {
        get
        {
            if (attributePath == null || attributePath.Length == 0)
                return null;
            var attribute = this[attributePath[0]];
            for (int i = 1; i < attributePath.Length && attribute != null; i++)
                attribute = attribute.Attribute[attributePath[i]];
            return attribute;
        }
    }
}

/// <summary>
/// The external interfaces of an object.
/// </summary>
public class ExternalInterfaceSequence : CAEXSequenceOfCAEXObjects<ExternalInterfaceType>
{
    public ExternalInterfaceSequence(XElement owner, Func<XElement, ExternalInterfaceType> create, Func<CAEXWrapper> getCAEXOwner)
        : base(owner, "ExternalInterface", create, getCAEXOwner)
    {
    }
}
