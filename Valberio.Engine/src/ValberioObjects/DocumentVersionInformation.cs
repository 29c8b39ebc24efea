using Valberio.Engine.Xml.Extensions;
using System;
using System.Xml.Linq;

namespace Valberio.Engine.ValberioObjects
{
    public class DocumentVersionInformation
    {
        public DocumentVersionInformation()
        {
            DocumentIdentifier = "";
            Version = "1.0.0";
        }

        public DocumentVersionInformation(XElement element)
        {
            // For an AdditionalInformation element, the values are read from its Document child.
            // Any other element is read directly.
            var add3DInfo = element.Name.LocalName == "AdditionalInformation" ? element.Element(element.XName("Document")) : element;
            // When no Document child exists, both properties stay null rather than taking the
            // defaults "" and "1.0.0".
            if (add3DInfo == null) return;
            DocumentIdentifier = add3DInfo.Attribute("DocumentIdentifier")?.Value ?? "";
            Version = add3DInfo.Attribute("Version")?.Value ?? "1.0.0";
        }

        public string DocumentIdentifier { get; set; }
        public string Version { get; set; }


        /// <summary>
        /// Returns true, if the element is not an AdditionalInformation node or a Document node is a child element of the element.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        internal static bool IsValidDocumentNode(XElement element)
        {
            // An AdditionalInformation element is valid only if it has a Document child. Any other
            // element is always valid.
            return element.Name.LocalName != "AdditionalInformation" || element.Element(element.XName("Document")) != null;
        }
    }

}
