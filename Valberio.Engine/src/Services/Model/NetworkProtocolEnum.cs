namespace Valberio.Engine.Services.Model;

/// <summary>
/// Stored as a number in the profile JSON, so the member order is part of the file format.
/// </summary>
public enum NetworkProtocolEnum
{
    File,

    FTP,

    // https
    WebDAV,

    // http
    WebDAVHttp
}
