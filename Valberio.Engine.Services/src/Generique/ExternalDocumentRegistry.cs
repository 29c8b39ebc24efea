/*
 * Registers loaded external documents by document name and maps each URL to such a name, so
 * several URLs can lead to one ExternalDocument. Load registers a document, or reuses an entry
 * with the same file name, then records the URL and the edge from the using document.
 * GetFromExternalReference resolves a reference's path through the URL map and adds a missing edge
 * from the referencing document. Every unload path hands the node's Remove the
 * Unload(ExternalDocument) callback, which drops the node's URL and name entries and unloads its
 * CAEXDocument if it is still marked loaded.
 */
using Valberio.Engine.CAEX;
using Valberio.Engine.XML;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Valberio.Engine.Services.Generique
{
    internal class ExternalDocumentRegistry
    {
        private readonly NameValueCollection _externalDocumentNamesByURL = new NameValueCollection();
        private readonly Dictionary<string, ExternalDocument> _externalDocumentsByName = new Dictionary<string, ExternalDocument>();

        internal ExternalDocument GetFromURL(string URL)
        {
            if (string.IsNullOrEmpty(URL))
            {
                return null;
            }
            // The NameValueCollection indexer returns null for an unknown URL, which yields null
            // without a name lookup.
            string documentName = _externalDocumentNamesByURL[URL];
            return documentName == null ? null : GetFromName(documentName);
        }

        internal ExternalDocument GetFromName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            _ = _externalDocumentsByName.TryGetValue(name, out ExternalDocument externalDocument);
            return externalDocument;
        }

        internal (CAEXDocument document, string errorMessage) GetFromExternalReference(ExternalReferenceType externalReference)
        {
            string URL = externalReference?.Path;
            if (string.IsNullOrEmpty(URL))
            {
                return (null, "No Path in ExternalReference defined");
            }
            if (externalReference.Document == null)
            {
                return (null, "External Reference is not part of a Document");
            }
            ExternalDocument externalDocument = GetFromURL(URL);
            if (externalDocument != null)
            {
                // The referencing document is found by its file name; if it is not registered
                // itself, no edge is added.
                ExternalDocument usingDocument = GetFromName(externalReference.CAEXDocument.CAEXFile.FileName);
                //Test if externalDocument is also in ReferencedBy
                if (usingDocument != null && externalDocument.ReferencedBy.FirstOrDefault(r => r.CAEXDocument.XDocument == externalReference.Document) == null)
                {
                    // The edge is added only when no existing user wraps the same XDocument as the
                    // reference's document.
                    externalDocument.ReferencedBy.Add(usingDocument);
                    usingDocument.Referenced.Add(externalDocument);
                }
            }

            // A null document with a null message means the path is valid but no document is
            // registered for that URL yet.
            return (externalDocument?.CAEXDocument, null);
        }

        internal ExternalDocument Load(ExternalDocument usingDocument, string URL, CAEXDocument document)
        {
            // A document whose file name is already registered is not kept: the new instance is
            // unloaded and the URL maps to the existing entry, e.g. one library reached through
            // two URLs ends as one entry holding both URLs.
            if (!_externalDocumentsByName.TryGetValue(document.CAEXFile.FileName, out ExternalDocument externalDocument))
            {
                externalDocument = new ExternalDocument(document, true);
                _externalDocumentsByName[externalDocument.DocumentName] = externalDocument;
            }
            else
            {
                //unload new document
                document.Unload();
            }
            _ = externalDocument.URLs.Add(URL);
            // Setting through the indexer replaces any name previously stored for this URL.
            _externalDocumentNamesByURL[URL] = externalDocument.DocumentName;

            if (usingDocument != null)
            {
                _ = usingDocument.Referenced.Add(externalDocument);
                _ = externalDocument.ReferencedBy.Add(usingDocument);
            }

            return externalDocument;
        }

        internal void Unload(ExternalDocument externalDocument)
        {
            foreach (string URL in externalDocument.URLs)
            {
                _externalDocumentNamesByURL.Remove(URL);
            }
            _ = _externalDocumentsByName.Remove(externalDocument.DocumentName);
            // Loaded guards CAEXDocument.Unload: the XDocumentWrapper overload clears it first, so
            // a document unloaded from outside is only taken out of the maps here, not unloaded
            // again.
            if (externalDocument.Loaded)
            {
                externalDocument.Loaded = false;
                externalDocument.CAEXDocument.Unload();
            }
        }

        internal void Unload(string documentName)
        {
            ExternalDocument externalDocument = GetFromName(documentName);
            if (externalDocument == null)
            {
                return;
            }

            externalDocument.Remove(null, Unload);
        }

        internal void Remove(ExternalDocument usingDocument, ExternalDocument externalDocument)
        {
            externalDocument.Remove(usingDocument, Unload);
        }

        internal void Clear()
        {
            // Only the maps are emptied; no document is unloaded and the reference sets of the
            // entries stay as they are.
            _externalDocumentNamesByURL.Clear();
            _externalDocumentsByName.Clear();
        }

        internal void Unload(XDocumentWrapper document)
        {
            // The entry is found by XDocument identity across all registered documents.
            ExternalDocument externalDocument = _externalDocumentsByName.Values.FirstOrDefault(d => d.CAEXDocument.XDocument == document.XDocument);

            if (externalDocument != null)
            {
                externalDocument.Loaded = false;
                externalDocument.Remove(null, Unload);
            }
        }
    }
}
