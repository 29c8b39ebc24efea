/*
 * One folder entry on a library server, with its own optional login, an edition filter and a
 * content kind. VALBERIOLibraryServer.Credentials uses its non-empty user name and password in
 * place of the server's.
 */
using System.Net;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Valberio.Engine.Services.Interfaces;

namespace Valberio.Engine.Services.Model;

public class VALBERIOLibraryServerData : PasswordProtected, ICredentials
{
    public VALBERIOLibraryServerData()
    {
        // Unless set otherwise, an entry applies to every edition.
        QuaviFenEdition = VALBERIOEditionEnum.AllEditions;
    }

    public string UserName { get; set; }

    [XmlIgnore]
    [JsonIgnore]
    public bool IsAnonymous => UserName == VALBERIOLibraryServer.ANONYMOUS;

    public string Folder { get; set; }

    public VALBERIOEditionEnum QuaviFenEdition { get; set; }

    public VALBERIOFileContentType ContentType { get; set; }
}
