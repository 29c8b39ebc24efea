using System;
using System.Xml.Linq;

namespace Valberio.Engine.CAEX.Commands
{
    /// <summary>
    ///     Command that removes an element from its parent; undo puts the same element back at its place.
    /// </summary>
    public class RemoveCmd : CaexCommand
    {
        private readonly XElement _element;

        /// <summary>
        /// Where the element was before the last execution.
        /// </summary>
        private InsertCmd.NodeLocation _origin;

        private RemoveCmd(XElement element)
        {
            _element = element;
            DisplayName = "Remove " + element.Name.LocalName;
        }

        /// <summary>
        ///     Removes the element, recorded for undo. A detached element is left alone (nothing recorded).
        /// </summary>
        /// <param name="element">The element to remove.</param>
        public static void RemoveElement(XElement element)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            if (InsertCmd.LocationOf(element) == null)
                return;

            InsertCmd.Run(new RemoveCmd(element), element);
        }

        /// <inheritdoc />
        public override void Execute()
        {
            _origin = InsertCmd.Detach(_element);
        }

        /// <inheritdoc />
        public override void UnExecute()
        {
            if (_origin != null)
                InsertCmd.Attach(_element, _origin);
        }
    }
}
