using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Valberio.Engine.CAEX.Commands
{
    /// <summary>
    ///     Command that sets the text of an element (replacing all its child nodes); undo puts the former nodes back.
    /// </summary>
    public class SetElementValueCmd : SetElementContentCmd
    {
        private SetElementValueCmd(XElement element, List<XNode> newNodes, bool newIsEmpty)
            : base(element, newNodes, newIsEmpty)
        {
        }

        /// <summary>
        ///     Sets the element's text, recorded for undo; null empties the element. Nothing is
        ///     recorded when the element already holds exactly this text.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The new text.</param>
        public static void SetValue(XElement element, string value)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));

            var unchanged = value == null
                ? element.IsEmpty
                : !element.IsEmpty && element.Nodes().All(n => n.NodeType == XmlNodeType.Text) && element.Value == value;
            if (unchanged)
                return;

            var nodes = string.IsNullOrEmpty(value) ? new List<XNode>() : new List<XNode> { new XText(value) };
            InsertCmd.Run(new SetElementValueCmd(element, nodes, value == null), element);
        }
    }
}
