/*
 * Names the kinds of content a file can hold, each paired with a human-readable text in its
 * Description attribute.
 */
using System.ComponentModel;

namespace Valberio.Engine.Resources.Files;

[TypeConverter(typeof(EnumDescriptionTypeConverter))] 
public enum VALBERIOFileContentType
{
    [Description("Library File")]           LibraryFile,
    [Description("Library-Collection File")]LibraryCollectionFile,
    [Description("Example File")]           ExampleFile,
    [Description("Library Catalogue")]       LibraryCatalog,
    [Description("Class Catalogue")]        ClassRepository,
    [Description("Signing Data")]           SignatureData,
    [Description("Backups")]                BackupData,
    /// <summary>
    /// None is declared last, so its value is 7, and default(VALBERIOFileContentType) is
    /// LibraryFile rather than None.
    /// </summary>
    [Description("undefined")]              None
}
