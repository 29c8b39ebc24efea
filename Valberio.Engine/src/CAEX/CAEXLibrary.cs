using System.Collections;
using System.Xml.Linq;

namespace Valberio.Engine.CAEX;

/// <summary>
/// A library: a named CAEX object that holds a sequence of elements of one kind.
/// </summary>
public abstract class CAEXLibrary<TItem> : CAEXObject, IEnumerable<TItem> where TItem : CAEXObject
{
    private CAEXSequenceOfCAEXObjectsWithReference<TItem> _libraryElements;

    protected CAEXLibrary(XElement libraryNode) : base(libraryNode)
    {
    }

    /// <summary>
    /// Creates the sequence of the library's elements from the library node.
    /// </summary>
    protected internal Func<XElement, CAEXSequenceOfCAEXObjectsWithReference<TItem>> CreateElementSequence { get; set; }

    public CAEXSequenceOfCAEXObjectsWithReference<TItem> LibraryElements =>
        _libraryElements ??= CreateElementSequence(Node);

    public IEnumerator<TItem> GetEnumerator() => LibraryElements.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
