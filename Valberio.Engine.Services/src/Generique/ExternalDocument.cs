/*
 * Keeps one external document as a node in a reference graph: the documents it uses, the documents
 * that use it, and every URL it was reached by. Remove drops one incoming edge, or all of them
 * when no user is given, and once no user remains it releases its own outgoing edges recursively
 * before handing itself to the unload callback. A document is therefore unloaded only after
 * nothing refers to it.
 */
using Valberio.Engine.CAEX;
using System.Collections.Generic;
using System.Linq;

namespace Valberio.Engine.Services.Generique
{
    internal class ExternalDocument
    {
        internal HashSet<ExternalDocument> Referenced { get; } = new HashSet<ExternalDocument>();

        internal HashSet<ExternalDocument> ReferencedBy { get; } = new HashSet<ExternalDocument>();

        internal HashSet<string> URLs { get; } = new HashSet<string>();

        internal ExternalDocument(CAEXDocument document, bool load)
        {
            Loaded = load;
            CAEXDocument = document;
            // An empty or null file name is replaced by a new GUID, so unnamed documents still get
            // a distinct name.
            DocumentName = !string.IsNullOrEmpty(document.CAEXFile.FileName) ? document.CAEXFile.FileName : System.Guid.NewGuid().ToString();
        }

        internal void Remove(ExternalDocument usingDocument, System.Action<ExternalDocument> unload)
        {
            //nur referenzen rausnehmen;
            if (usingDocument != null)
            {
                _ = usingDocument.Referenced.Remove(this);
                _ = ReferencedBy.Remove(usingDocument);
            }
            else
            {
                //nur referenzen rausnehmen;
                foreach (ExternalDocument reference in ReferencedBy)
                {
                    _ = reference.Referenced.Remove(this);
                }
                ReferencedBy.Clear();
            }

            //dokument nicht mehr benutzt.
            if (ReferencedBy.Count == 0)
            {
                //auch kinder referenzen rausnehmen.
                foreach (ExternalDocument reference in Referenced.ToList())
                {
                    // The loop walks a copy because each child's Remove(this, ...) deletes this
                    // node from Referenced while the loop is running.
                    reference.Remove(this, unload);
                }
                Referenced.Clear();
                unload.Invoke(this);
            }
        }

        internal bool Loaded { get; set; }

        internal CAEXDocument CAEXDocument { get; }

        internal string DocumentName { get; }
    }
}
