using Valberio.Engine.CAEX;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// Loads the documents that external references point to.
/// </summary>
public interface IExternalReferenceResolver : IAMLService
{
    /// <summary>The referenced document, or null together with a message why it could not be loaded.</summary>
    (CAEXDocument document, string message) LoadOrGetReferencedDocument(ExternalReferenceType externalReference);
}
