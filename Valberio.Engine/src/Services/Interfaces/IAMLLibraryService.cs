using System.Threading.Tasks;
using Valberio.Engine.Resources.Catalogue;
using Valberio.Engine.Services.Model;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// Access to a library server: its profile, the public library catalogue and the class repositories.
/// </summary>
public interface IAMLLibraryService : IAMLService
{
    /// <summary>The profile of the library server.</summary>
    VALBERIOLibraryServerProfile ServerProfile { get; }

    /// <summary>Loads the class repository of the given kind.</summary>
    Task<IClassRepository> LoadClassRepositoryAsync(VALBERIOLibraryServerDataProfile dataProfile, ClassRepositoryEnum repository);

    /// <summary>Loads the public library catalogue.</summary>
    Task<PublicLibraryCatalog> LoadLibraryCatalogAsync(VALBERIOLibraryServerDataProfile dataProfile);
}
