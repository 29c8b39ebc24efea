namespace Valberio.Engine.Services.Model;

/// <summary>
/// Derived from the URL extension for file content types.
/// </summary>
public enum VALBERIOFileType
{
    QuaviFenXMLDocument,

    // valberio file, expected to be a container
    QuaviFenContainer,

    LibraryCatalog,

    ZipArchive,

    // unknown container type, will not be read
    Unknown
}
