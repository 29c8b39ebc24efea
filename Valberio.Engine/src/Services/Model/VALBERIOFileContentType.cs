/*
 * Kinds of file content; VALBERIOFileModel parses names only for the first three.
 */
namespace Valberio.Engine.Services.Model;

public enum VALBERIOFileContentType
{
    LibraryFile,

    LibraryCollectionFile,

    ExampleFile,

    LibraryCatalog,

    ClassRepository,

    SignatureData
}
