using System;
using Valberio.Engine.CAEX;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// Keeps references consistent while a document is edited.
/// </summary>
public interface IAutoUpdate : IAMLService
{
    /// <summary>Raised after a referencing value was rewritten.</summary>
    event EventHandler<UpdateEventArgs> ReferenceUpdated;

    /// <summary>Switches the rewriting of references on or off.</summary>
    bool IsAutoUpdateEnabled { get; set; }

    /// <summary>Starts tracking the references of the document now instead of on first use.</summary>
    void AddDocument(CAEXDocument doc);
}
