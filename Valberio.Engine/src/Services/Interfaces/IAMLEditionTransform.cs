using System;
using Valberio.Engine.CAEX;
using Valberio.Engine.Services.Model;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// Transforms a document to another format edition.
/// </summary>
public interface IAMLEditionTransform : IAMLService
{
    /// <summary>True if the logged message reports an error.</summary>
    bool IsError(string message);

    /// <summary>The document in the requested edition, using the library server for catalogue data; messages go to logger.</summary>
    CAEXDocument TransformToEdition(IAMLLibraryService libService, CAEXDocument document, VALBERIOEditionEnum edition, Action<IAMLEditionTransform, string> logger);
}
