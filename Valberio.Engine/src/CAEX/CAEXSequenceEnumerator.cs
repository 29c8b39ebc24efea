using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.CAEX;

/// <summary>
/// A (forward) enumerator for <see cref="CAEXSequence{T}"/>.
/// </summary>
public class CAEXSequenceEnumerator<T> : IEnumerator<T> where T : CAEXWrapper
{
    private readonly IEnumerator _iterator;
    private readonly CAEXSequence<T> _sequence;

    /// <summary>
    ///  Initializes a new instance of a <see cref="CAEXSequenceEnumerator{T}" /> class with the specified sequenz and collection of xml-elements.
    /// </summary>
    /// <param name="sequence">The <see cref="CAEXSequence{T}"/>, for which the enumerator shall provide elements.</param>
    /// <param name="elements">The collection of <see cref="XElement"/>s to enumerate. Typically, these <see cref="XElement"/>s belong to the children of <see cref="CAEXSequence{T}.OwnerNode"/>.</param>
    public CAEXSequenceEnumerator(CAEXSequence<T> sequence, IEnumerable<XElement> elements)
    {
        // A null elements collection leaves the iterator null, so MoveNext returns false straight
        // away and Reset does nothing.
        _iterator = elements?.GetEnumerator();
        _sequence = sequence;
    }

    /// <inheritdoc />
    public T Current => _sequence == null ? ((XElement)_iterator.Current).CreateCAEXWrapper() as T : _sequence.CreateCaexWrapper((XElement)_iterator.Current);

    object IEnumerator.Current => Current;

    /// <inheritdoc />
    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }

    /// <inheritdoc />
    public bool MoveNext()
    {
        if (_iterator is null)
            return false;

        if (_iterator.MoveNext())
        {
            // A null item is skipped by advancing once more. Only one item is skipped, so two
            // nulls in a row make Current null.
            if (_iterator.Current is null)
                return _iterator.MoveNext();
            return true;
        }

        return false;
    }

    /// <inheritdoc />
    public void Reset()
    {
        _iterator?.Reset();
    }
}
