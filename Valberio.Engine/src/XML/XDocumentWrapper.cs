using System.Xml.Linq;

namespace Valberio.Engine.XML
{
    /// <summary>
    /// A wrapper of one XML document.
    /// </summary>
    public abstract class XDocumentWrapper
    {
        protected XDocumentWrapper(XDocument document)
        {
            XDocument = document;
        }

        /// <summary>
        /// The wrapped XML document.
        /// </summary>
        public XDocument XDocument { get; }
    }
}
