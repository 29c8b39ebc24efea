using System.IO;
using Valberio.Engine.CAEX;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// Merges the document behind an external reference into the referencing document.
/// </summary>
public interface IMerge : IAMLService
{
    /// <summary>Merges the document read from externalSource; the reference is removed afterwards.</summary>
    bool Merge(CAEXDocument document, ExternalReferenceType externalReference, Stream externalSource, out string[] mergeProtocol, bool autoTransform = false);

    /// <summary>Merges the document the external reference points to; the reference is removed afterwards.</summary>
    bool Merge(CAEXDocument document, ExternalReferenceType externalReference, out string[] mergeProtocol, bool autoTransform = false);
}
