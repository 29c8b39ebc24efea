using Valberio.Engine.CAEX;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// Releases a document loaded for an external reference.
/// </summary>
public interface IXMLExternalUnload
{
    /// <summary>Unloads the document the external reference points to.</summary>
    void UnloadExternalDocument(ExternalReferenceType externalReference);
}
