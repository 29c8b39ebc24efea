namespace Valberio.Engine.Services.Model;

/// <summary>
/// The format edition; stored as a number in the profile JSON.
/// </summary>
public enum VALBERIOEditionEnum
{
    Edition1,

    Edition2,

    AllEditions
}
