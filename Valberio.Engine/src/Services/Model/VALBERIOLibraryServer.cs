/*
 * Describes one library server: its protocol, host, port, base address and default login, plus
 * lists of folder entries for libraries, collections, examples and administration. Each
 * VALBERIOLibraryServerData entry may carry its own login, and Credentials and
 * GetResolvedBaseAddress prefer it over the server's defaults when it is non-empty. The object
 * round-trips through System.Text.Json, leaving out the computed properties marked JsonIgnore.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Valberio.Engine.Services.Interfaces;

namespace Valberio.Engine.Services.Model;

public class VALBERIOLibraryServer : PasswordProtected, ICredentials
{
    public const string ANONYMOUS = "anonymous";

    [XmlIgnore]
    [JsonIgnore]
    public bool IsAnonymous => UserName == ANONYMOUS;

    public string UserName { get; set; }

    /// <summary>
    /// Each field falls back on its own: with data.UserName empty and data.Password set, the
    /// server's user name is paired with the entry's password. data must not be null here.
    /// </summary>
    public NetworkCredential Credentials(VALBERIOLibraryServerData data)
    {
        return new NetworkCredential
        {
            UserName = string.IsNullOrEmpty(data.UserName) ? UserName : data.UserName,
            Password = string.IsNullOrEmpty(data.Password) ? Password : data.Password
        };
    }

    public AccessRightsEnum AccessRights { get; set; }

    public NetworkProtocolEnum NetworkProtocol { get; set; }

    public string ServerName { get; set; }

    [XmlIgnore]
    [JsonIgnore]
    public string ProtocolName
    {
        get
        {
            // WebDAV maps to https and WebDAVHttp to http. An unlisted protocol gives an empty
            // prefix, so ServerURL is then just ServerName.
            switch (NetworkProtocol)
            {
                case NetworkProtocolEnum.File:
                    return "file://";

                case NetworkProtocolEnum.FTP:
                    return "ftp://";

                case NetworkProtocolEnum.WebDAV:
                    return "https://";

                case NetworkProtocolEnum.WebDAVHttp:
                    return "http://";

                default:
                    return "";
            }
        }
    }

    [XmlIgnore]
    [JsonIgnore]
    public string ServerURL => ProtocolName + ServerName;

    public int PortNumber { get; set; }

    public string BaseAddress { get; set; }

    public string GetResolvedBaseAddress(VALBERIOLibraryServerData data)
    {
        // Every "%UserName" occurrence is replaced; for example, "/home/%UserName/lib" with entry
        // user u1 gives "/home/u1/lib". Unlike in Credentials, data may be null here, and the
        // server's UserName is used instead.
        if (BaseAddress.Contains("%UserName"))
            return BaseAddress.Replace("%UserName", data == null || string.IsNullOrEmpty(data.UserName) ? UserName : data.UserName);

        return BaseAddress;
    }

    public string Serialize()
    {
        var options = new JsonSerializerOptions { WriteIndented = true };
        return JsonSerializer.Serialize(this, options);
    }

    public static VALBERIOLibraryServer Deserialize(string jsonString)
    {
        return JsonSerializer.Deserialize<VALBERIOLibraryServer>(jsonString);
    }

    /// <summary>
    /// The lists start empty, so entries can be added straight after construction.
    /// </summary>
    public List<VALBERIOLibraryServerData> LibraryData { get; set; } = new();

    public List<VALBERIOLibraryServerData> LibrayCollectionData { get; set; } = new();

    public List<VALBERIOLibraryServerData> ExampleData { get; set; } = new();

    public List<VALBERIOLibraryServerData> AdministrationData { get; set; } = new();
}
