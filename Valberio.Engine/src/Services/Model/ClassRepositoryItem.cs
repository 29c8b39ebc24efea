/*
 * Immutable record that locates one class by name, CAEX path, library name, version and edition,
 * with an optional ID.
 */
namespace Valberio.Engine.Services.Model;

public record ClassRepositoryItem(
    string ClassName,
    string CaexPath,
    string LibraryName,
    string LibraryVersion,
    string VALBERIOEdition,
    string ID = null);
