using Valberio.Engine.CAEX;
using Valberio.Engine.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Valberio.Engine.Services.Generique
{
    /// <summary>
    /// Caches one value per XDocument, built on first request through CreateNew; keys compare by
    /// reference identity of the XDocument.
    /// </summary>
    public class DocumentReferenceDictionary<T> : Dictionary<XDocument, T>
    {
        internal Func<CAEXDocument, T> CreateNew;

        private T _lastUsedTable;

        /// <summary>
        /// Returns default for a null document, when CreateNew is unset, or when the root is not a
        /// CAEX document; such misses are not cached.
        /// </summary>
        public T GetOrLoadValue(XDocument document, bool removeDisposed = false)
        {
            lock (_semaphore)
            {
                if (document == null)
                {
                    return default;
                }
                // Purging only on request keeps the usual lookup cheap; the requested document
                // itself is never purged here.
                if (removeDisposed)
                {
                    // if the document is null oder UnLoad - remove
                    // and Key in the dictionary
                    ClearDisposed(document);
                }

                // Writes the hit into the shared field, so a caller outside the lock may see the
                // value of another lookup.
                if (TryGetValue(document, out _lastUsedTable))
                {
                    return _lastUsedTable;
                }
                // If the document not contain in the table, you must add it by using the CreateNew Method.

                if (CreateNew == null)
                {
                    return default;
                }
                else
                {
                    // document is not yet in the table, have to be loaded
                    CAEXDocument caexDocument = CAEXDocument.Document(document.Root);
                    if (caexDocument == null)
                    {
                        return default;
                    }
                    // Added only after CreateNew succeeds, so a throwing factory leaves no
                    // entry behind.
                    _lastUsedTable = CreateNew.Invoke(caexDocument);

                    Add(document, _lastUsedTable);
                }

                return _lastUsedTable;
            }
        }

        /// <summary>
        /// Reads under the lock, and writes nothing.
        /// </summary>
        public bool IsLoaded(XDocument document)
        {
            lock (_semaphore)
            {
                return TryGetValue(document, out _);
            }
        }

        /// <summary>
        /// <para>Entfernt den zugehörigen Eintrag aus der Liste.
        /// Vorher wird die übergebene Aktion auf den Eintrag angewendet.
        /// </para>
        /// </summary>
        /// <param name="document"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public bool RemoveFromTable(XDocument document, Action<T> action = null)
        {
            if (document == null)
            {
                return false;
            }
            lock (_semaphore)
            {
                // The lookup happens under the lock, so no other thread adds or removes in between.
                if (!TryGetValue(document, out T value))
                {
                    return false;
                }

                // The action sees the value while it is still in the dictionary.
                action?.Invoke(value);
                return Remove(document);
            }
        }


        /// <summary>
        /// Keys are copied to a list first because removing while enumerating Keys would throw.
        /// </summary>
        private void ClearDisposed(XDocument document)
        {
            foreach (XDocument key in Keys.Where(doc => doc == null 
                || CAEXDocument.Document(doc.Root) == null).ToList().Where(key => key != document))
            {
                Remove(key);
            }
        }

        private readonly object _semaphore = new object();
    }
}
