using System.Collections;
using System.Xml.Linq;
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

    protected NamedElementSequence(XElement owner, string elementName, Func<CAEXWrapper>? getCAEXOwner = null)
    {
        _getOwner = () => owner;
        _elementName = elementName;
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

    public virtual IEnumerator<T> GetEnumerator() => Enumerable.Empty<T>().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
