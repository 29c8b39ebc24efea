using System;
using System.Linq;
using System.Xml.Linq;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.CAEX.Commands
{
    /// <summary>
    ///     Command that sets, creates or removes an attribute of an element; undo restores the former
    ///     value (a removed attribute comes back as the same object at its former position).
    /// </summary>
    public class SetAttributeValueCmd : CaexCommand
    {
        private readonly XElement _element;
        private readonly XName _attributeName;
        private readonly string _oldValue;
        private readonly string _newValue;

        /// <summary>
        /// The attribute taken out by the last removal and its position, reused when it comes back.
        /// </summary>
        private XAttribute _removed;

        private int _removedIndex = -1;

        private SetAttributeValueCmd(XElement element, XName attributeName, string oldValue, string newValue)
        {
            _element = element;
            _attributeName = attributeName;
            _oldValue = oldValue;
            _newValue = newValue;
            DisplayName = "Set " + attributeName.LocalName;
        }

        /// <summary>
        ///     Sets the attribute value, recorded for undo; null removes the attribute. Nothing is
        ///     recorded when the value does not change.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="attributeName">The name of the attribute.</param>
        /// <param name="value">The new value, or null to remove the attribute.</param>
        public static void SetValue(XElement element, XName attributeName, string value)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            if (attributeName == null) throw new ArgumentNullException(nameof(attributeName));

            var oldValue = element.Attribute(attributeName)?.Value;
            if (oldValue == value)
                return;

            InsertCmd.Run(new SetAttributeValueCmd(element, attributeName, oldValue, value), element);
        }

        /// <inheritdoc />
        public override void Execute()
        {
            Apply(_oldValue, _newValue);
        }

        /// <inheritdoc />
        public override void UnExecute()
        {
            Apply(_newValue, _oldValue);
        }

        /// <summary>
        ///     The change kinds of an edit of the attribute, judged on the element's current state.
        /// </summary>
        private static CAEXElementChangeMode ChangeModeOf(XElement element, XName attributeName)
        {
            if (attributeName.Namespace != XNamespace.None)
                return CAEXElementChangeMode.SetValue;

            var name = attributeName.LocalName;
            var mode = CAEXElementChangeMode.None;
            if (name == "Name")
                mode |= CAEXElementChangeMode.SetName;
            else if (name == "ID")
                mode |= CAEXElementChangeMode.SetID;

            if (element.IDReferenceAttributes().Contains(name) && element.IsElementWithIDReference())
                mode |= CAEXElementChangeMode.SetIDReference;
            if (element.PathReferenceAttributes().Contains(name) && element.IsElementWithPathReference())
                mode |= CAEXElementChangeMode.SetPathReference;
            if (element.NameReferenceAttributes().Contains(name) && element.IsElementWithNameOnlyReference())
                mode |= CAEXElementChangeMode.SetNameReference;

            return mode == CAEXElementChangeMode.None ? CAEXElementChangeMode.SetValue : mode;
        }

        private void Apply(string oldValue, string newValue)
        {
            var xdoc = _element.Document;
            // Classifying may resolve references, so it is skipped when no event is raised.
            var notify = xdoc != null && !IsSilent;
            var caexDocument = notify ? CAEXDocument.Document(_element) : null;
            var attributeName = _attributeName.Namespace == XNamespace.None
                ? _attributeName.LocalName
                : _attributeName.ToString();

            // A change can turn the element into or out of e.g. a mirror, so the Changed event
            // carries the kinds judged before and after the edit.
            var mode = notify ? ChangeModeOf(_element, _attributeName) : CAEXElementChangeMode.None;
            if (notify)
            {
                OnCAEXElementChangingEvent(xdoc, new CAEXElementChangeEventArgs(
                    _element, caexDocument, _element.Attribute(_attributeName), attributeName, oldValue, newValue, mode));
            }

            Write(newValue);

            if (notify)
            {
                mode |= ChangeModeOf(_element, _attributeName);
                OnCAEXElementChangedEvent(xdoc, new CAEXElementChangeEventArgs(
                    _element, caexDocument, _element.Attribute(_attributeName), attributeName, oldValue, newValue, mode));
            }
        }

        private void Write(string value)
        {
            var attribute = _element.Attribute(_attributeName);
            if (value == null)
            {
                if (attribute == null)
                    return;

                _removedIndex = _element.Attributes().TakeWhile(a => a != attribute).Count();
                _removed = attribute;
                attribute.Remove();
                return;
            }

            if (attribute != null)
            {
                attribute.Value = value;
                return;
            }

            attribute = _removed != null && _removed.Parent == null ? _removed : new XAttribute(_attributeName, value);
            attribute.Value = value;

            var attributes = _element.Attributes().ToList();
            if (_removedIndex < 0 || _removedIndex >= attributes.Count)
            {
                _element.Add(attribute);
                return;
            }

            // Attributes have no positional insert: the list is rebuilt with the same objects.
            attributes.Insert(_removedIndex, attribute);
            _element.RemoveAttributes();
            _element.Add(attributes);
        }
    }
}
