using Valberio.Engine.ValberioObjects;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Services.Model;
using Valberio.Engine.Xml.Extensions;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Valberio.Engine.ValberioObjects
{
    /// <summary>
    /// A signature header is an AdditionalInformation element marked with VALBERIOSignature="true". Only
    /// the first such element on an object is used.
    /// </summary>
    public static class CAEXSignatureHeader
    {
        /// <summary>
        /// SignatureAttributeName ("VALBERIOSignature")
        /// </summary>
        public const string SignatureAttributeName = "VALBERIOSignature";

        /// <summary>
        /// SignatureAttributeValue ("true")
        /// </summary>
        public const string SignatureAttributeValue = "true";

        /// <summary>
        /// Appends a signature header to the caexObject (AdditionalInformation)
        /// </summary>
        /// <param name="caexObjectToSign"></param>
        /// <returns></returns>
        public static XElement AppendSignatureHeader(this CAEXObject caexObjectToSign)
        {
            if (caexObjectToSign is null) throw new ArgumentNullException(nameof(caexObjectToSign));

            // An existing header is reused, so repeated calls never add a second marked element.
            var signatureHeader = caexObjectToSign.GetSignatureHeader();
            if (signatureHeader == null)
            {
                //create AD
                signatureHeader = caexObjectToSign.CreateSignatureHeader();
            }
            else
            {
                // Only the content is cleared. The element and its marker attribute stay in place,
                // so it is still found as the header.
                signatureHeader.RemoveNodes();
            }

            return signatureHeader;
        }

        /// <summary>
        /// Deletes the signature
        /// </summary>
        /// <param name="caexObject"></param>
        public static bool DeleteSignature(this CAEXObject caexObject)
        {
            // Only the first marked header is removed.
            if (caexObject != null) caexObject.GetSignatureHeader()?.Remove();

            // The header is searched again, so this returns false if another marked header is
            // still there. A null object returns true.
            return caexObject?.GetSignatureHeader() == null;
        }

        /// <summary>
        /// Returns the signature header >AdditionalInformation<, which is specified specified by VALBERIOSignature="true", if existing, otherwise null.
        /// </summary>
        /// <param name="signedCAEXObject"></param>
        /// <returns></returns>
        public static XElement GetSignatureHeader(this CAEXObject signedCAEXObject)
        {
            // Get node and value of signature header
            return signedCAEXObject.AdditionalInformation.ElementAndValues.FirstOrDefault(e => e.Node.Attribute(SignatureAttributeName)?.Value == SignatureAttributeValue)?.Node;
        }

        /// <summary>
        /// Gets the XMLSignature, which is specified in the signature header (>AdditionalInformation<)
        /// </summary>
        /// <param name="signedCAEXObject"></param>
        /// <returns></returns>
        public static XMLSignature GetXMLSignature(this CAEXObject signedCAEXObject)
        {
            // Get node and value of signature header
            var signature = signedCAEXObject.AdditionalInformation.ElementAndValues.FirstOrDefault(e => e.Node.Attribute(SignatureAttributeName)?.Value == SignatureAttributeValue)?.Node;
            // A header that is missing or has empty text gives null, not an empty signature.
            if (!string.IsNullOrEmpty(signature?.Value))
            {
                var xmlSignature = new XMLSignature();
                // Tabs and line breaks in the stored text are removed before parsing.
                var xml = Regex.Replace(signature.Value, @"\t|\n|\r", "");
                xmlSignature.LoadFromString(xml);
                return xmlSignature;
            }


            return null;
        }

        private static XElement CreateSignatureHeader(this CAEXObject caexObjectToSign)
        {
            var signatureHeader = caexObjectToSign.New_AdditionalInformation(false);
            // Without this marker, GetSignatureHeader would not find the new element.
            signatureHeader.SetAttributeValue(SignatureAttributeName,SignatureAttributeValue);

            return signatureHeader;
        }
    }
}
