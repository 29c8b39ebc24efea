using Valberio.Engine.XML;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// A service that keeps data per document and can forget a document.
/// </summary>
public interface IXMLDocumentRegistry
{
    /// <summary>Drops everything kept for the document.</summary>
    void RemoveDocument(XDocumentWrapper document);
}
