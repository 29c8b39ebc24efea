using System.Collections;
using System.Xml.Linq;
using Valberio.Engine.CAEX.Commands;
using Valberio.Engine.Xml.Extensions;

#nullable enable
namespace Valberio.Engine.CAEX;

/// <summary>
/// The child elements of one tag under an owner element, read anew on every access.
/// </summary>
public abstract class NamedElementSequence<T> : IEnumerable<T>
{
    private readonly Func<XElement?> _getOwner;
    private readonly string _elementName;
    private readonly Predicate<XElement>? _condition;
    private readonly Func<CAEXWrapper>? _getCAEXOwner;

    protected NamedElementSequence(XElement owner, string elementName, Func<CAEXWrapper>? getCAEXOwner = null)
    {
        _getOwner = () => owner;
        _elementName = elementName;
        _getCAEXOwner = getCAEXOwner;
    }

    protected NamedElementSequence(XElement owner, string elementName, Predicate<XElement> condition)
        : this(() => owner, elementName, condition)
    {
    }

    protected NamedElementSequence(Func<XElement> getOwner, string elementName, Predicate<XElement> condition)
    {
        _getOwner = getOwner;
        _elementName = elementName;
        _condition = condition;
    }

    public abstract T this[int i] { get; set; }

    /// <summary>
    /// The element that holds the sequence; null when it does not exist.
    /// </summary>
    public XElement? Owner => _getOwner();

    /// <summary>
    /// The wrapper of the owner.
    /// </summary>
    public CAEXWrapper? CAEXOwner => _getCAEXOwner?.Invoke() ?? Owner?.CreateCAEXWrapper();

    public bool IsOwnerDefined => Owner != null;

    /// <summary>
    /// The tag of the elements, in the owner's namespace.
    /// </summary>
    public XName ElementName => XmlCAEXSchema.XName(Owner!, _elementName);

    public IEnumerable<XElement> Elements =>
        Owner?.Elements(ElementName).Where(e => _condition == null || _condition(e)) ?? [];

    public int Count => Elements.Count();

    /// <summary>
    /// True when the sequence holds at least one element.
    /// </summary>
    public bool Exists => Elements.Any();

    public XElement? FirstElement => Elements.FirstOrDefault();

    public XElement? LastElement => Elements.LastOrDefault();

    public int IndexOf(XElement element) => Elements.ToList().IndexOf(element);

    /// <summary>
    /// Removes every element of the sequence.
    /// </summary>
    public void Remove()
    {
        foreach (var element in Elements.ToList())
            RemoveCmd.RemoveElement(element);
    }

    public void RemoveAt(int index)
    {
        var element = Elements.ElementAtOrDefault(index);
        if (element != null)
            RemoveCmd.RemoveElement(element);
    }

    public virtual IEnumerator<T> GetEnumerator() => Enumerable.Empty<T>().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
