using System;
using Valberio.Engine.CAEX;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// Transforms documents between CAEX schema versions.
/// </summary>
public interface ISchemaTransform : IAMLService
{
    /// <summary>Raised before the transformation; a handler sets the target document.</summary>
    event EventHandler<SchemaTransformationEventArgs> TransformationStarted;

    /// <summary>Raised after the transformation.</summary>
    event EventHandler<SchemaTransformationEventArgs> TransformationEnded;

    /// <summary>The document in the target schema, the same document if already there, or null if not possible.</summary>
    CAEXDocument TransformTo(CAEXDocument document, CAEXDocument.CAEXSchema targetSchema);
}
