using Valberio.Engine.CAEX;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// Per-document ID and path tables that a query service can load for fast lookups.
/// </summary>
public interface ILookUpTable
{
    /// <summary>True if the ID table of the document is loaded.</summary>
    bool IDTableIsLoaded(CAEXDocument document);

    /// <summary>Builds the ID table of the document.</summary>
    void LoadIDTable(CAEXDocument document);

    /// <summary>True if the path table of the document is loaded.</summary>
    bool PathTableIsLoaded(CAEXDocument document);

    /// <summary>Builds the path table of the document.</summary>
    void LoadPathTable(CAEXDocument document);

    /// <summary>Drops the ID table of the document.</summary>
    void UnloadIDTable(CAEXDocument document);

    /// <summary>Drops the path table of the document.</summary>
    void UnloadPathTable(CAEXDocument document);
}
