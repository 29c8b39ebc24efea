using Valberio.Engine.CAEX;
using Valberio.Engine.Services.Model;

namespace Valberio.Engine.Services.Interfaces;

/// <summary>
/// Signs CAEX objects and verifies their signatures.
/// </summary>
public interface ISigning : IAMLService
{
    /// <summary>The canonical text of the object that a signature covers.</summary>
    string CAEXNodeToString(CAEXObject caexObject);

    /// <summary>Computes the signature value of the object.</summary>
    string ComputeSignature(CAEXObject CAEXObjectToSign, string privateKey, string passPhrase);

    /// <summary>Creates a signature for the object.</summary>
    string CreateSignature(CAEXObject CAEXObjectToSign, string privateKey, string passPhrase, string publicKey = null);

    /// <summary>Generates a key pair protected by the pass phrase.</summary>
    (string privateKey, string publicKey) GenerateKeys(string passPhrase);

    /// <summary>Verifies the signature stored in the object's signature header; null if not verified.</summary>
    bool? VerifySignature(CAEXObject CAEXObjectToVerify, string? publicKey = null);

    /// <summary>Verifies the given signature of the object; null if not verified.</summary>
    bool? VerifySignature(CAEXObject CAEXObjectToVerify, string signature, string publicKey);

    /// <summary>Builds the enveloped signature object.</summary>
    XMLSignature ToEnvelopedSignature(string signatureID, string signatureValue, string publicKey);
}
