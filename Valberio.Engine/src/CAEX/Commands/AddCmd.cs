using System;
using System.Linq;
using System.Xml.Linq;

namespace Valberio.Engine.CAEX.Commands
{
    /// <summary>
    ///     Command that adds an element as sibling after or before an existing element. An element
    ///     that already has a parent is moved, so the very same XElement ends up added.
    /// </summary>
    public class AddCmd : CaexCommand
    {
        private readonly XElement _existing;
        private readonly XElement _newNode;
        private readonly bool _after;

        /// <summary>
        /// Where the new node was before the first execution; null when it was detached.
        /// </summary>
        private readonly InsertCmd.NodeLocation _origin;

        /// <summary>
        /// Where the first execution placed the new node; repeated on redo.
        /// </summary>
        private InsertCmd.NodeLocation _target;

        private AddCmd(XElement existing, XElement newNode, bool after)
        {
            _existing = existing;
            _newNode = newNode;
            _after = after;
            _origin = InsertCmd.LocationOf(newNode);
            DisplayName = "Add " + newNode.Name.LocalName;
        }

        /// <summary>
        ///     Adds <paramref name="newNode"/> directly after (or before) <paramref name="existing"/>, recorded for undo.
        /// </summary>
        /// <param name="existing">The element beside which the new node is placed; must have a parent.</param>
        /// <param name="newNode">The element to add; removed from its current parent first.</param>
        /// <param name="after">true: after <paramref name="existing"/>; false: before it.</param>
        public static void AddSibling(XElement existing, XElement newNode, bool after)
        {
            if (existing == null) throw new ArgumentNullException(nameof(existing));
            if (newNode == null) throw new ArgumentNullException(nameof(newNode));
            if (existing.Parent == null)
                throw new InvalidOperationException("The existing element has no parent.");
            if (existing == newNode || existing.Ancestors().Contains(newNode))
                throw new InvalidOperationException("An element cannot be placed inside or beside itself.");

            InsertCmd.Run(new AddCmd(existing, newNode, after), existing);
        }

        /// <inheritdoc />
        public override void Execute()
        {
            if (_origin != null)
                InsertCmd.Detach(_newNode);

            if (_target == null)
            {
                _target = InsertCmd.Attach(_newNode, _existing.Parent, () =>
                {
                    if (_after)
                        _existing.AddAfterSelf(_newNode);
                    else
                        _existing.AddBeforeSelf(_newNode);
                });
            }
            else
            {
                InsertCmd.Attach(_newNode, _target);
            }
        }

        /// <inheritdoc />
        public override void UnExecute()
        {
            InsertCmd.Detach(_newNode);
            if (_origin != null)
                InsertCmd.Attach(_newNode, _origin);
        }
    }
}
