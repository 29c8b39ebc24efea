using System.Collections.Generic;
using Valberio.Engine.CAEX;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// Moves marked parts of a document into a new document that the source then references.
/// </summary>
public interface ISplit : IAMLService, IXMLDocumentRegistry
{
    /// <summary>Removes the split point.</summary>
    void RemoveSplitPoint(ISplitPoint caexObject);

    /// <summary>Marks the object as split point.</summary>
    void SetSplitPoint(ISplitPoint caexObject);

    /// <summary>Moves all split points of the document into a new document saved at filePath and referenced by alias.</summary>
    CAEXDocument Split(CAEXDocument sourceDocument, string alias, string filePath);

    /// <summary>Moves the given split point into a new document saved at filePath and referenced by alias.</summary>
    CAEXDocument Split(CAEXDocument sourceDocument, ISplitPoint splitPoint, string alias, string filePath);

    /// <summary>The split points of the document.</summary>
    IEnumerable<ISplitPoint> SplitPoints(CAEXDocument document);
}
