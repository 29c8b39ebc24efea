/*
 * Lists the file formats; the default value is QuaviFenXMLDocument, not Unknown.
 */
namespace Valberio.Engine.Resources.Files;

public enum VALBERIOFileType
{
    QuaviFenXMLDocument,
    QuaviFenContainer,
    Catalog,
    ZipArchive,
    Unknown
}
