/*
 * Describes one library-server storage profile: the content type it holds, the sub-folder chosen
 * for that type, the edition it accepts and a user name. Backup files carry their content type in
 * a name prefix, which BackupFileName writes and BackupFileType reads back. ContentTypeFromFile
 * reads that prefix only when the profile itself holds backup data; otherwise it returns the
 * profile's own content type.
 */
using Files = Valberio.Engine.Resources.Files;
using Valberio.Engine.Services.Interfaces;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Valberio.Engine.Services.Model
{
  public class VALBERIOLibraryServerDataProfile : PasswordProtected, ICredentials
  {
    public const string BACKUPFOLDER = "Backups";

    public const string CATALOGUEFOLDER = "Catalogue";

    public const string COLLECTIONFOLDER = "Collections";

    public const string EXAMPLEFOLDER = "Examples";

    public const string LIBFOLDER = "Libraries";

    public const string SIGNFOLDER = "Keys";

    public VALBERIOLibraryServerDataProfile()
    {
      // Starting at AllEditions makes SupportsEdition accept any edition until a specific one is
      // set.
      QuaviFenEdition = VALBERIOEditionEnum.AllEditions;
    }

    /// <summary>
    /// The folder depends on the content type. ClassRepository and LibraryCatalog share the Catalogue
    /// folder. Unlisted types leave Folder null.
    /// </summary>
    public VALBERIOLibraryServerDataProfile(Files.VALBERIOFileContentType contentType) : this()
    {
      switch (contentType)
      {
        case Files.VALBERIOFileContentType.LibraryFile:
          Folder = LIBFOLDER;
          break;
        case Files.VALBERIOFileContentType.LibraryCollectionFile:
          Folder = COLLECTIONFOLDER;
          break;
        case Files.VALBERIOFileContentType.ExampleFile:
          Folder = EXAMPLEFOLDER;
          break;
        case Files.VALBERIOFileContentType.ClassRepository:
        case Files.VALBERIOFileContentType.LibraryCatalog:
          Folder = CATALOGUEFOLDER;
          break;
        case Files.VALBERIOFileContentType.SignatureData:
          Folder = SIGNFOLDER;
          break;
        case Files.VALBERIOFileContentType.BackupData:
          Folder = BACKUPFOLDER;
          break;
        default:
          break;
      }

      ContentType = contentType;
    }

    public VALBERIOEditionEnum QuaviFenEdition { get; set; }

    public Files.VALBERIOFileContentType ContentType { get; set; }

    public string Folder { get; set; }

    [XmlIgnore, JsonIgnore]
    public bool IsAnonymous { get => UserName == "anonymous"; }

    public string UserName { get; set; }

    /// <summary>
    /// Prefix is the enum's ordinal position, so ExampleFile at index 2 with "a.valberio" gives "_2_a.valberio".
    /// Reordering the enum breaks older backup names.
    /// </summary>
    public static string BackupFileName(string fileName, Files.VALBERIOFileContentType contentType)
    {
      // Enum.GetValues returns the values sorted by their underlying value, so this index is the
      // position in that sorted list, not the numeric value itself.
      var contentTypeValues = Array.IndexOf(Enum.GetValues(typeof(Files.VALBERIOFileContentType)), contentType);
      return $"_{contentTypeValues}_{fileName}";
    }

    public static Files.VALBERIOFileContentType BackupFileType(string fileName, out string originalName)
    {
      originalName = fileName;
      // Only the single character after the leading underscore is read, so "_2_a.valberio" gives
      // index 2 and, below, the name "a.valberio" from position 3 on; a name with no digit there
      // comes back unchanged with None.
      if (!int.TryParse(fileName[1].ToString(), out var index))
      {
        // no valid backup file
        return Files.VALBERIOFileContentType.None;
      }

      originalName = fileName.Substring(3);
      var contentTypeValues = Enum.GetValues(typeof(Files.VALBERIOFileContentType));
      // Looks the index up in the same sorted value list that BackupFileName used, so writing and
      // reading a prefix stay in step.
      return (Files.VALBERIOFileContentType)contentTypeValues.GetValue(index);
    }

    public Files.VALBERIOFileContentType ContentTypeFromFile(string filePath)
    {
      if (ContentType == Files.VALBERIOFileContentType.BackupData)
      {
        return BackupFileType(Path.GetFileName(filePath), out _);
      }
      else
      {
        return ContentType;
      }
    }

    public bool SupportsEdition(VALBERIOEditionEnum edition)
    {
      return QuaviFenEdition == VALBERIOEditionEnum.AllEditions || QuaviFenEdition == edition;
    }
  }
}
