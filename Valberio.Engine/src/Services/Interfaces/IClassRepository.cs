using System.Collections.Generic;
using Valberio.Engine.Resources.Catalogue;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// A searchable collection of published classes.
/// </summary>
public interface IClassRepository
{
    /// <summary>How names are compared when searching.</summary>
    StringComparisonAlgorithmEnum StringComparisonAlgorithm { get; set; }

    /// <summary>Items whose names are similar to name, compared over length characters.</summary>
    IEnumerable<ClassRepositoryItem> SearchSimilar(string name, int length);
}
