using System;
using System.Xml.Linq;

namespace Valberio.Engine.CAEX.Commands
{
    /// <summary>
    ///     Command that creates a new element and adds it to an owner (at its schema position) or
    ///     beside an anchor element.
    /// </summary>
    public class AddNewCmd : CaexCommand
    {
        private readonly XElement _owner;

        /// <summary>
        /// The sibling the new element is placed beside; null to place it into the owner by schema order.
        /// </summary>
        private readonly XElement _anchor;

        private readonly bool _after;

        private readonly XElement _element;

        /// <summary>
        /// Where the first execution placed the element; repeated on redo.
        /// </summary>
        private InsertCmd.NodeLocation _target;

        private AddNewCmd(XElement owner, XElement anchor, XElement element, bool after = true)
        {
            _owner = owner;
            _anchor = anchor;
            _after = after;
            _element = element;
            DisplayName = "Add " + element.Name.LocalName;
        }

        /// <summary>
        ///     Creates an element and adds it to <paramref name="owner"/> where the schema orders it
        ///     (appended when the schema does not know the pair), recorded for undo.
        /// </summary>
        /// <param name="owner">The parent of the new element.</param>
        /// <param name="name">The name of the new element.</param>
        /// <param name="content">The content of the new element (may be null).</param>
        /// <returns>The new element.</returns>
        public static XElement AddNewElement(XElement owner, XName name, object content)
        {
            if (owner == null) throw new ArgumentNullException(nameof(owner));
            if (name == null) throw new ArgumentNullException(nameof(name));

            return Run(new AddNewCmd(owner, null, new XElement(name, content)));
        }

        /// <summary>
        ///     Creates an element and adds it directly after <paramref name="anchor"/>, or, when
        ///     <paramref name="asSiblingAfter"/> is false, directly before it; recorded for undo.
        /// </summary>
        /// <param name="anchor">The sibling beside which the new element is placed.</param>
        /// <param name="name">The name of the new element.</param>
        /// <param name="content">The content of the new element (may be null).</param>
        /// <param name="asSiblingAfter">true: sibling after the anchor; false: sibling before it.</param>
        /// <returns>The new element.</returns>
        public static XElement AddNewElement(XElement anchor, XName name, object content, bool asSiblingAfter)
        {
            if (anchor == null) throw new ArgumentNullException(nameof(anchor));
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (anchor.Parent == null)
                throw new InvalidOperationException("The anchor element has no parent.");

            return Run(new AddNewCmd(anchor.Parent, anchor, new XElement(name, content), asSiblingAfter));
        }

        /// <inheritdoc />
        public override void Execute()
        {
            if (_target == null)
            {
                _target = InsertCmd.Attach(_element, _owner, () =>
                {
                    if (_anchor != null && _after)
                        _anchor.AddAfterSelf(_element);
                    else if (_anchor != null)
                        _anchor.AddBeforeSelf(_element);
                    else
                        InsertCmd.InsertBySchema(_owner, _element);
                });
            }
            else
            {
                InsertCmd.Attach(_element, _target);
            }
        }

        /// <inheritdoc />
        public override void UnExecute()
        {
            InsertCmd.Detach(_element);
        }

        private static XElement Run(AddNewCmd cmd)
        {
            InsertCmd.Run(cmd, cmd._owner);
            return cmd._element;
        }
    }
}
