/*
 * Keeps one shared empty lookup for each type pair, built by grouping an empty sequence under a
 * default key.
 */
using System;
using System.Linq;

namespace Valberio.Engine.Services
{
    public static class EmptyLookup<TKey, TElement>
    {
        internal static Func<TElement, TKey> KeySelector => x => default(TKey);

        public static ILookup<TKey, TElement> Instance { get; } =
             Enumerable.Empty<TElement>().ToLookup(KeySelector);
    }
}
