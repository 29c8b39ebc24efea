/*
 * Holds one library server's connection settings and its lists of per-content-type data profiles,
 * and from them builds credentials, URIs and the data profile that fits a document's edition or a
 * backup file name. Each data profile may carry its own folder, user name and password, and an
 * empty user name or password falls back to the server's value. Failed logins are counted only in
 * memory, through a private field that neither serializer writes, so a freshly loaded profile can
 * always try to log in. Profiles round-trip as indented JSON, and after loading, a missing
 * ServiceName is copied from ServerName.
 */
using Valberio.Engine.ValberioObjects.Extensions;
using Valberio.Engine.CAEX;
using Files = Valberio.Engine.Resources.Files;
using Valberio.Engine.Services.Interfaces;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Valberio.Engine.Services.Model;

/// <summary>
/// IJsonOnDeserialized makes System.Text.Json call OnDeserialized once LoadFromString has filled
/// every property.
/// </summary>
public class VALBERIOLibraryServerProfile : PasswordProtected, ICredentials, IJsonOnDeserialized
{
  /// <summary>
  /// The lookup methods return the first entry that supports an edition, so list order decides
  /// which profile wins when several match.
  /// </summary>
  public List<VALBERIOLibraryServerDataProfile> LibraryData { get; set; } = new List<VALBERIOLibraryServerDataProfile>();
  public List<VALBERIOLibraryServerDataProfile> LibrayCollectionData { get; set; } = new List<VALBERIOLibraryServerDataProfile>();
  public List<VALBERIOLibraryServerDataProfile> ExampleData { get; set; } = new List<VALBERIOLibraryServerDataProfile>();
  /// <summary>
  /// Holds the class repository, library catalog and signature profiles, which LibraryCatalogData,
  /// ClassCatalogData, SignatureData and GetData read by content type.
  /// </summary>
  public List<VALBERIOLibraryServerDataProfile> AdministrationData { get; set; } = new List<VALBERIOLibraryServerDataProfile>();

  public string BaseAddress { get; set; }

  public const string ANONYMOUS = "anonymous";

  [XmlIgnore, JsonIgnore]
  public bool IsAnonymous { get => UserName == ANONYMOUS; }

  public string UserName { get; set; }

  /// <summary>
  /// User name and password fall back separately, so a data profile with only a user name is paired
  /// with the server's password; whitespace-only values count as empty.
  /// </summary>
  public NetworkCredential Credentials(VALBERIOLibraryServerDataProfile data)
  {
    return new NetworkCredential()
    {
      UserName = string.IsNullOrWhiteSpace(data.UserName) ? UserName : data.UserName,
      Password = string.IsNullOrWhiteSpace(data.Password) ? Password : data.Password,
    };
  }

  public void LoginFailed()
  {
    _invalidTries++;
  }


  /// <summary>
  /// With MaxTries at 3, CanTryLogin stays true after zero, one or two LoginFailed calls and turns
  /// false after the third.
  /// </summary>
  private const int MaxTries = 3;
  private int _invalidTries = 0;

  [XmlIgnore, JsonIgnore]
  public bool CanTryLogin { get => _invalidTries < MaxTries; }

  public const string LoginWarning = "The maximum number of unauthorized logins has been reached." +
              "Check your login information.";

  public void ResetFailedLogins()
  {
    _invalidTries = 0;
  }

  public AccessRightsEnum AccessRights { get; set; }

  public NetworkProtocolEnum NetworkProtocol { get; set; }

  public string ServerName { get; set; }

  public string ServiceName { get; set; }

  /// <summary>
  /// Older profiles without ServiceName get the server name as their service name.
  /// </summary>
  void IJsonOnDeserialized.OnDeserialized()
  {
    if (string.IsNullOrEmpty(ServiceName))
    {
      ServiceName = ServerName;
    }
  }

  /// <summary>
  /// An unlisted protocol gives an empty prefix, so ServerURL is the bare server name and GetUri
  /// adds no user information.
  /// </summary>
  [XmlIgnore, JsonIgnore]
  public string ProtocolName
  {
    get
    {
      var result = NetworkProtocol switch
      {
        NetworkProtocolEnum.WebDAV => "https://",
        NetworkProtocolEnum.WebDAVHttp => "http://",
        NetworkProtocolEnum.File => "file://",
        NetworkProtocolEnum.FTP => "ftp://",
        _ => "",
      };
      return result;
    }
  }

  [XmlIgnore, JsonIgnore]
  public string ServerURL
  {
    get { return ProtocolName + ServerName; }
  }

  public int PortNumber { get; set; }

  /// <summary>
  /// "%UserName" is replaced by the data profile's user, or else the server's user. Throws if
  /// BaseAddress is null.
  /// </summary>
  public string GetResolvedBaseAddress(VALBERIOLibraryServerDataProfile data)
  {
    if (!BaseAddress.Contains("%UserName"))
    {
      return BaseAddress;
    }

    // Example: BaseAddress "home/%UserName/lib", a data profile with an empty user name and a
    // server user "reader" give "home/reader/lib". Here only null or empty counts as missing, so a
    // whitespace-only data user name is used as is.
    return BaseAddress.Replace("%UserName", data is null || string.IsNullOrEmpty(data.UserName) ? this.UserName : data.UserName);
  }

  [XmlIgnore, JsonIgnore]
  public VALBERIOLibraryServerDataProfile? LibraryCatalogData
  {
    get { return AdministrationData?.FirstOrDefault(l => l.ContentType == Files.VALBERIOFileContentType.LibraryCatalog); }
  }

  public VALBERIOLibraryServerDataProfile BackupData { get; set; }

  [XmlIgnore, JsonIgnore]
  public VALBERIOLibraryServerDataProfile? ClassCatalogData
  {
    get { return AdministrationData?.FirstOrDefault(l => l.ContentType == Files.VALBERIOFileContentType.ClassRepository); }
  }

  [XmlIgnore, JsonIgnore]
  public VALBERIOLibraryServerDataProfile? SignatureData
  {
    get { return AdministrationData?.FirstOrDefault(l => l.ContentType == Files.VALBERIOFileContentType.SignatureData); }
  }

  public Uri GetUri(VALBERIOLibraryServerDataProfile dataProfile, string fileName = null)
  {
    var uriString = ServerURL.TrimEnd('/');
    if (PortNumber > 0)
    {
      uriString = uriString + ":" + PortNumber.ToString();
    }

    if (!string.IsNullOrEmpty(BaseAddress))
    {
      uriString = uriString + "/" + GetResolvedBaseAddress(dataProfile).Trim('/');
    }

    if (!string.IsNullOrEmpty(dataProfile.Folder))
    {
      uriString = uriString + "/" + dataProfile.Folder.Trim('/');
    }

    if (!string.IsNullOrEmpty(fileName))
    {
      uriString = uriString + "/" + fileName.Trim('/');
    }

    if (ProtocolName.StartsWith("http"))
    {
      var theUserPassword = string.IsNullOrWhiteSpace(dataProfile.Password) ? this.Password : dataProfile.Password;
      var theUserName = string.IsNullOrWhiteSpace(dataProfile.UserName)
        ? this.UserName
        : dataProfile.UserName;
      if (!string.IsNullOrEmpty(theUserName))
      {
        // Escaped, so that a reserved character in the name or password does not end the user
        // information.
        var authentication = string.IsNullOrEmpty(theUserPassword)
          ? Uri.EscapeDataString(theUserName) + "@"
          : Uri.EscapeDataString(theUserName) + ":" + Uri.EscapeDataString(theUserPassword) + "@";
        // Inserted after the string is assembled, because the port and path are appended to
        // ServerURL first.
        uriString = uriString.Insert(ProtocolName.Length, authentication);
      }
    }

    // Returns null when the assembled text is not an absolute URI, for example when ProtocolName
    // is empty.
    return Uri.TryCreate(uriString, UriKind.Absolute, out var uri) ? uri : null;
  }

  /// <summary>
  /// One shared options instance serves every Serialize call.
  /// </summary>
  private static readonly JsonSerializerOptions _options = new() { WriteIndented = true };

  public string Serialize()
  {
    return JsonSerializer.Serialize(this, _options);
  }

  public static VALBERIOLibraryServerProfile LoadFromString(string jsonString)
  {
    // Uses default options, so JSON property names must match this class's property names,
    // including their case.
    return JsonSerializer.Deserialize<VALBERIOLibraryServerProfile>(jsonString);
  }

  public static VALBERIOLibraryServerProfile LoadFromFile(string filePath)
  {
    return LoadFromString(File.ReadAllText(filePath));
  }

  public VALBERIOLibraryServerDataProfile LibraryDataForDocument(CAEXDocument valberioDocument)
  {
    // The edition comes from the document's version, and an AllEditions entry matches any edition.
    var edition = valberioDocument.QuaviFenVersion().VALBERIOEditionFromVersion();
    return LibraryData.FirstOrDefault(l => l.SupportsEdition(edition));
  }

  public VALBERIOLibraryServerDataProfile LibraryCollectionDataForDocument(CAEXDocument valberioDocument)
  {
    var edition = valberioDocument.QuaviFenVersion().VALBERIOEditionFromVersion();
    return LibrayCollectionData.FirstOrDefault(l => l.SupportsEdition(edition));
  }

  public VALBERIOLibraryServerDataProfile ExampleDataForDocument(CAEXDocument valberioDocument)
  {
    var edition = valberioDocument.QuaviFenVersion().VALBERIOEditionFromVersion();
    return ExampleData.FirstOrDefault(l => l.SupportsEdition(edition));
  }

  /// <summary>
  /// An exact edition match wins over an AllEditions profile that merely supports the edition.
  /// Backup and unknown types search an empty list and return null.
  /// </summary>
  public VALBERIOLibraryServerDataProfile GetData(VALBERIOLibraryServerDataProfile data)
  {
    // Starts as an empty list, so content types not listed below skip both loops and return null.
    var list = new List<VALBERIOLibraryServerDataProfile>();
    switch (data.ContentType)
    {
      case Files.VALBERIOFileContentType.LibraryFile:
        list = LibraryData;
        break;
      case Files.VALBERIOFileContentType.LibraryCollectionFile:
        list = LibrayCollectionData;
        break;
      case Files.VALBERIOFileContentType.ExampleFile:
        list = ExampleData;
        break;
      case Files.VALBERIOFileContentType.ClassRepository:
      case Files.VALBERIOFileContentType.LibraryCatalog:
      case Files.VALBERIOFileContentType.SignatureData:
        list = AdministrationData;
        break;
      default:
        break;
    }

    // Guards against a list property set to null, which a JSON null value can do.
    if (list is null)
    {
      return null;
    }

    foreach (var theData in list)
    {
      if (theData.ContentType == data.ContentType && theData.QuaviFenEdition == data.QuaviFenEdition)
      {
        return theData;
      }
    }

    // Second pass for entries that support the edition without naming it. Example: with entries
    // [AllEditions, Ed2], a request for Ed2 returns the Ed2 entry from the first pass, while a
    // request for Ed3 returns the AllEditions entry here.
    foreach (var theData in list)
    {
      if (theData.ContentType == data.ContentType && theData.SupportsEdition(data.QuaviFenEdition))
      {
        return theData;
      }
    }

    return null;
  }

  /// <summary>
  /// The edition is read from the original file name, as "VALBERIOEd2". When no edition text
  /// is found, the first profile that supports AllEditions is used.
  /// </summary>
  public VALBERIOLibraryServerDataProfile RestorationData(string fileName, out string originalFileName)
  {
    // A name without a digit at index 1 yields None, which falls to the default arm and returns
    // null. Class repository and library catalog profiles are returned without checking the
    // edition.
    Files.VALBERIOFileContentType fileType = VALBERIOLibraryServerDataProfile.BackupFileType(fileName, out originalFileName);
    // The edition is read from the original file name after BackupFileType has stripped its
    // three-character prefix.
    var edition = new Files.VALBERIOFileMetaModel(originalFileName, fileType).Edition.VALBERIOEditionFromEditionString();

    return fileType switch
    {
      Files.VALBERIOFileContentType.LibraryFile => LibraryData.FirstOrDefault(d => d.SupportsEdition(edition)),
      Files.VALBERIOFileContentType.ExampleFile => ExampleData.FirstOrDefault(d => d.SupportsEdition(edition)),
      Files.VALBERIOFileContentType.LibraryCollectionFile => LibrayCollectionData.FirstOrDefault(d => d.SupportsEdition(edition)),
      Files.VALBERIOFileContentType.ClassRepository => ClassCatalogData,
      Files.VALBERIOFileContentType.LibraryCatalog => LibraryCatalogData,
      _ => null,
    };
  }

  /// <summary>
  /// Sets the count past the limit, so CanTryLogin stays false until ResetFailedLogins is called.
  /// </summary>
  public void Block()
  {
    _invalidTries = MaxTries + 1;
  }
}
