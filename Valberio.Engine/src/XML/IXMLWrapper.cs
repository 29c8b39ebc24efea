using System.Xml.Linq;

namespace Valberio.Engine.XML
{
    /// <summary>
    /// A wrapper of one XML element.
    /// </summary>
    public interface IXMLWrapper
    {
        /// <summary>
        /// The wrapped element; null when the wrapper stands for an element that does not exist yet.
        /// </summary>
        XElement Node { get; }

        /// <summary>
        /// The local name of the element's tag.
        /// </summary>
        string TagName { get; }
    }
}
