namespace Valberio.Engine.Services.Model;

/// <summary>
/// Base of the library server profiles: the password of a login. It is a public read/write
/// property so that JSON and XML serialisation keep it.
/// </summary>
public abstract class PasswordProtected
{
    public string Password { get; set; }
}
