using System;
using Valberio.Engine.CAEX;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// Data of one schema transformation.
/// </summary>
public class SchemaTransformationEventArgs : EventArgs
{
    /// <summary>Creates the event data for transforming source to target.</summary>
    public SchemaTransformationEventArgs(CAEXDocument source, CAEXDocument.CAEXSchema target)
    {
        SourceDocument = source;
        TargetSchema = target;
    }

    /// <summary>The document to transform.</summary>
    public CAEXDocument SourceDocument { get; }

    /// <summary>The schema to transform to.</summary>
    public CAEXDocument.CAEXSchema TargetSchema { get; }

    /// <summary>The transformed document.</summary>
    public CAEXDocument TargetDocument { get; set; }
}
