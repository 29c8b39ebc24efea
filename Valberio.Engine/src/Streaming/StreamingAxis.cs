using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace Valberio.Engine.Streaming;

/// <summary>
/// The purpose of the StreamingAxis class is to read matching elements from XML that is treated as a stream,
/// i.e. the XML can be very large and is only processed once.
/// </summary>
internal static class StreamingAxis
{
    /// <summary>
    /// Yields each element named matchName in document order; a matching element's subtree is read
    /// whole, while non-matching elements are descended into, so nested matches are found too.
    /// </summary>
    private static IEnumerable<XElement> SimpleStreamAxis(string inputUrl, string matchName)
    {
        using var xmlReader = XmlReader.Create(inputUrl);
        xmlReader.MoveToContent();
        // Steps past the root element so the root itself is never yielded, even if it has the
        // matching name.
        xmlReader.Read();
        while (!xmlReader.EOF)
        {
            // No extra Read after ReadFrom: it already leaves the reader on the node after the
            // element, and reading again would skip a sibling match.
            if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == matchName)
                yield return XNode.ReadFrom(xmlReader) as XElement;
            else
                xmlReader.Read();
        }
        xmlReader.Close();
    }
}
