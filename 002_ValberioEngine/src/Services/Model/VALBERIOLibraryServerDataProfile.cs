using Valberio.Engine.Resources.Files;
using Valberio.Engine.Services.Interfaces;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Valberio.Engine.Services.Model
{
  /// <summary>
  /// Per-content-type location and login on a library server. An empty UserName or Password falls
  /// back to the server profile's values.
  /// </summary>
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
      QuaviFenEdition = VALBERIOEditionEnum.AllEditions;
    }

    /// <summary>
    /// The folder depends on the content type. Administration and Documentation share the Catalogue
    /// folder. Unlisted types leave Folder null.
    /// </summary>
    public VALBERIOLibraryServerDataProfile(VALBERIOFileContentType contentType) : this()
    {
      switch (contentType)
      {
        case VALBERIOFileContentType.Library:
          Folder = LIBFOLDER;
          break;
        case VALBERIOFileContentType.Collection:
          Folder = COLLECTIONFOLDER;
          break;
        case VALBERIOFileContentType.Example:
          Folder = EXAMPLEFOLDER;
          break;
        case VALBERIOFileContentType.Administration:
        case VALBERIOFileContentType.Documentation:
          Folder = CATALOGUEFOLDER;
          break;
        case VALBERIOFileContentType.Signature:
          Folder = SIGNFOLDER;
          break;
        case VALBERIOFileContentType.Backup:
          Folder = BACKUPFOLDER;
          break;
        default:
          break;
      }

      ContentType = contentType;
    }

    public VALBERIOEditionEnum QuaviFenEdition { get; set; }

    public VALBERIOFileContentType ContentType { get; set; }

    public string Folder { get; set; }

    [XmlIgnore, JsonIgnore]
    public bool IsAnonymous { get => UserName == "anonymous"; }

    public string UserName { get; set; }

    /// <summary>
    /// Prefix is the enum's ordinal position, so Library at index 2 with "a.valberio" gives "_2_a.valberio".
    /// Reordering the enum breaks older backup names.
    /// </summary>
    public static string BackupFileName(string fileName, VALBERIOFileContentType contentType)
    {
      var contentTypeValues = Array.IndexOf(Enum.GetValues(typeof(VALBERIOFileContentType)), contentType);
      return $"_{contentTypeValues}_{fileName}";
    }

    /// <summary>
    /// Reads only the single digit at index 1 and drops a three-character prefix, so this only
    /// works for ordinals 0 to 9. A name shorter than two characters throws.
    /// </summary>
    public static VALBERIOFileContentType BackupFileType(string fileName, out string originalName)
    {
      originalName = fileName;
      if (!int.TryParse(fileName[1].ToString(), out var index))
      {
        // no valid backup file
        return VALBERIOFileContentType.Unknown;
      }

      originalName = fileName.Substring(3);
      var contentTypeValues = Enum.GetValues(typeof(VALBERIOFileContentType));
      // A digit beyond the enum's length throws from GetValue.
      return (VALBERIOFileContentType)contentTypeValues.GetValue(index);
    }

    public VALBERIOFileContentType ContentTypeFromFile(string filePath)
    {
      if (ContentType == VALBERIOFileContentType.Backup)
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
