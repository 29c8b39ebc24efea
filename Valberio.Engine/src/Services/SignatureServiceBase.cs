using Valberio.Engine;
using Valberio.Engine.ValberioObjects;
using Valberio.Engine.CAEX;
using Valberio.Engine.Services.Interfaces;
using Valberio.Engine.Services.Model;
using System.Xml.Linq;

namespace Valberio.Engine.Services;

/// <summary>
/// Base for signing services. The signing and verifying methods here only check their arguments and
/// produce the canonical string. Derived classes supply the cryptography.
/// </summary>
public abstract class SignatureServiceBase : ISigning
{
  /// <summary>
  /// Serializes the node without formatting, then cuts out the signature header so the signature
  /// never covers itself. Alias prefixes such as "lib@" are also stripped, so a reference like
  /// "lib@Path" hashes the same as "Path".
  /// </summary>
  public virtual string CAEXNodeToString(CAEXObject caexObject)
  {
    var result = caexObject.Node.ToString(SaveOptions.DisableFormatting);

    var signatureNode = CAEXSignatureHeader.GetSignatureHeader(caexObject);
    if (signatureNode is not null)
    {
      // Rebuilds the header without namespace declarations so its text matches the way it appears
      // inside the serialized parent; an empty header keeps its short form "<… />".
      var stringToRemove = new XElement(signatureNode.Name.LocalName, signatureNode.Attributes(), signatureNode.IsEmpty ? null : signatureNode.Value).ToString(SaveOptions.DisableFormatting);
      if (!string.IsNullOrEmpty(stringToRemove))
      {
        var index = result.IndexOf(stringToRemove, StringComparison.Ordinal);
        if (index != -1)
        {
          result = result.Remove(index, stringToRemove.Length);
        }
        else
        {
          // The header exists but its text could not be found, so the string cannot be made
          // signature-neutral.
          throw new FormatException("Signature header not recognized");
        }
      }
    }

    // remove external references from QuaviFen
    var externalReferenceNames = caexObject.CAEXDocument.CAEXFile.ExternalReference.Select(ex => ex.Alias).ToList();
    foreach (string path in externalReferenceNames)
    {
      // Plain text replacement: any occurrence of "alias@" is removed, not only those in reference
      // paths.
      result = result.Replace(path + "@", "");
    }

    return result;
  }

  /// <summary>
  /// Null or empty key or passphrase throws ArgumentNullException, checked in the order object,
  /// key, passphrase.
  /// </summary>
  public virtual string ComputeSignature(CAEXObject CAEXObjectToSign, string privateKey, string passPhrase)
  {
    if (CAEXObjectToSign != null)
    {
      if (!string.IsNullOrEmpty(privateKey))
      {
        if (!string.IsNullOrEmpty(passPhrase))
        {
          return CAEXNodeToString(CAEXObjectToSign);
        }

        throw new ArgumentNullException(nameof(passPhrase));
      }

      throw new ArgumentNullException(nameof(privateKey));
    }

    throw new ArgumentNullException(nameof(CAEXObjectToSign));
  }

  public virtual string CreateSignature(CAEXObject CAEXObjectToSign, string privateKey, string passPhrase, string publicKey = null)
  {
    if (CAEXObjectToSign != null)
    {
      if (!string.IsNullOrEmpty(privateKey))
      {
        if (!string.IsNullOrEmpty(passPhrase))
        {
          return CAEXNodeToString(CAEXObjectToSign);
        }

        throw new ArgumentNullException(nameof(passPhrase));
      }

      throw new ArgumentNullException(nameof(privateKey));
    }

    throw new ArgumentNullException(nameof(CAEXObjectToSign));
  }

  public abstract (string privateKey, string publicKey) GenerateKeys(string passPhrase);
  /// <summary>
  /// Returns null both when no signature header is present and when one is present. A null result
  /// is never true or false here.
  /// </summary>
  public virtual bool? VerifySignature(CAEXObject CAEXObjectToVerify, string? publicKey = null)
  {
    if (CAEXObjectToVerify == null)
    {
      throw new ArgumentNullException(nameof(CAEXObjectToVerify));
    }

    if (CAEXSignatureHeader.GetSignatureHeader(CAEXObjectToVerify) is null)
    {
      return null;
    }

    return null;
  }

  /// <summary>
  /// Throws for a null object or an empty key or signature. Otherwise returns null, meaning "not
  /// verified".
  /// </summary>
  public virtual bool? VerifySignature(CAEXObject CAEXObjectToVerify, string signature, string publicKey)
  {
    if (CAEXObjectToVerify != null)
    {
      if (!string.IsNullOrEmpty(publicKey))
      {
        if (!string.IsNullOrEmpty(signature))
        {
          return null;
        }

        throw new ArgumentNullException(nameof(signature));
      }

      throw new ArgumentNullException(nameof(publicKey));
    }

    throw new ArgumentNullException(nameof(CAEXObjectToVerify));
  }

  /// <remarks>
  /// According to IEC 62714-3 (2024):
  /// 
  /// "This metamodel extension uses an enveloping signature within CAEXFile as the only option to achieve validity of signatures when distributing them externally from the QuaviFen file. This is done by adding an XAdES-BES (according to W3C) signature as a child of CAEXFile."
  /// 
  /// An enveloping signature is a digital signature format where the signature is embedded within the content being signed, rather than being a separate file.
  /// </remarks>
  public abstract XMLSignature ToEnvelopedSignature(string signatureID, string signatureValue, string publicKey);
}
