using System.Xml.Linq;

namespace Valberio.Engine.Services.Model;

/// <summary>
/// An XML signature, as stored in a signature header or built as an enveloped signature.
/// </summary>
public class XMLSignature
{
    private XElement _signature;

    /// <summary>
    /// Reads the signature XML; malformed text throws an XmlException.
    /// </summary>
    public void LoadFromString(string xml)
    {
        _signature = XElement.Parse(xml);
    }

    /// <summary>
    /// The signature XML without formatting, or an empty string before anything is loaded.
    /// </summary>
    public override string ToString() => _signature?.ToString(SaveOptions.DisableFormatting) ?? "";
}
