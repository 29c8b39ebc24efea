using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.CAEX.Commands
{
    /// <summary>
    ///     Command that replaces the content (child nodes) of an element; undo puts the former nodes back.
    /// </summary>
    public class SetElementContentCmd : CaexCommand
    {
        private readonly XElement _element;
        private readonly List<XNode> _newNodes;
        private readonly bool _newIsEmpty;
        private readonly string _newText;

        // Captured by the first execution.
        private List<XNode> _oldNodes;
        private bool _oldIsEmpty;
        private string _oldText;

        private protected SetElementContentCmd(XElement element, List<XNode> newNodes, bool newIsEmpty)
        {
            _element = element;
            _newNodes = newNodes;
            _newIsEmpty = newIsEmpty;
            _newText = string.Concat(newNodes.Select(n => n is XElement e ? e.Value : (n as XText)?.Value));
            DisplayName = "Set " + element.Name.LocalName;
        }

        /// <summary>
        ///     Replaces the element's child nodes by <paramref name="content"/> (as XContainer.Add
        ///     takes it; null leaves the element empty), recorded for undo.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="content">The new content; must not contain attributes.</param>
        public static void SetValue(XElement element, object content)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));

            // The content is built in a scratch element first, so that it is taken exactly once and
            // the resulting nodes can be put in and taken out again on redo/undo.
            var scratch = new XElement(element.Name, content);
            if (scratch.HasAttributes)
                throw new ArgumentException("The content of an element must not contain attributes.", nameof(content));
            var nodes = scratch.Nodes().ToList();
            var isEmpty = scratch.IsEmpty;
            scratch.RemoveNodes();

            InsertCmd.Run(new SetElementContentCmd(element, nodes, isEmpty), element);
        }

        /// <inheritdoc />
        public override void Execute()
        {
            if (_oldNodes == null)
            {
                _oldNodes = _element.Nodes().ToList();
                _oldIsEmpty = _element.IsEmpty;
                _oldText = _element.Value;
            }

            Apply(_oldText, _newText, _newNodes, _newIsEmpty);
        }

        /// <inheritdoc />
        public override void UnExecute()
        {
            Apply(_newText, _oldText, _oldNodes, _oldIsEmpty);
        }

        private void Apply(string oldText, string newText, List<XNode> nodes, bool isEmpty)
        {
            var xdoc = _element.Document;
            // The text of OldVersion/NewVersion is a path reference, announced under the pseudo
            // attribute name "Value".
            var isPath = _element.PathReferenceValue() == "Value";
            var args = new CAEXElementChangeEventArgs(
                _element,
                CAEXDocument.Document(_element),
                null,
                isPath ? "Value" : null,
                oldText,
                newText,
                isPath ? CAEXElementChangeMode.SetPathReference : CAEXElementChangeMode.SetValue);

            OnCAEXElementChangingEvent(xdoc, args);
            _element.ReplaceNodes(nodes);
            // No nodes but not empty means <a></a>, not <a/>.
            if (nodes.Count == 0 && !isEmpty)
                _element.Value = string.Empty;
            OnCAEXElementChangedEvent(xdoc, args);
        }
    }
}
