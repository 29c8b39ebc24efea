using System;
using System.Linq;
using System.Xml.Linq;
using Valberio.Engine.Services;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.CAEX.Commands
{
    /// <summary>
    ///     Command that inserts an element into a parent at the position the schema orders it. An
    ///     element that already has a parent is moved, so the very same XElement ends up inserted.
    ///     Also holds the placement helpers shared by the element commands.
    /// </summary>
    public class InsertCmd : CaexCommand
    {
        private readonly XElement _parent;
        private readonly XElement _child;

        /// <summary>
        /// Where the child was before the first execution; null when it was detached.
        /// </summary>
        private readonly NodeLocation _origin;

        /// <summary>
        /// Where the first execution placed the child; repeated on redo.
        /// </summary>
        private NodeLocation _target;

        private InsertCmd(XElement parent, XElement child)
        {
            _parent = parent;
            _child = child;
            _origin = LocationOf(child);
            DisplayName = "Insert " + child.Name.LocalName;
        }

        /// <summary>
        ///     Inserts <paramref name="child"/> into <paramref name="parent"/> at its schema position
        ///     (appended when the schema does not know the pair), recorded for undo.
        /// </summary>
        /// <param name="parent">The new parent.</param>
        /// <param name="child">The element to insert; removed from its current parent first.</param>
        /// <returns>The inserted element (the same object as <paramref name="child"/>).</returns>
        public static XElement InsertElement(XElement parent, XElement child)
        {
            if (parent == null) throw new ArgumentNullException(nameof(parent));
            if (child == null) throw new ArgumentNullException(nameof(child));
            CheckNotInside(parent, child);

            Run(new InsertCmd(parent, child), parent);
            return child;
        }

        /// <summary>
        ///     Executes a new command on the document of <paramref name="node"/> and records it for undo.
        /// </summary>
        internal static void Run(CaexCommand cmd, XNode node)
        {
            cmd.CAEXDocument = CAEXDocument.Document(node);
            cmd.Execute();
            ServiceLocator.UndoRedoService?.PushCommand(cmd);
        }

        /// <inheritdoc />
        public override void Execute()
        {
            if (_origin != null)
                Detach(_child);

            if (_target == null)
                _target = Attach(_child, _parent, () => InsertBySchema(_parent, _child));
            else
                Attach(_child, _target);
        }

        /// <inheritdoc />
        public override void UnExecute()
        {
            Detach(_child);
            if (_origin != null)
                Attach(_child, _origin);
        }

        /// <summary>
        ///     Position of a node: its container, the node before it and its index among the container's nodes.
        /// </summary>
        internal sealed class NodeLocation
        {
            internal NodeLocation(XContainer container, XNode previous, int index)
            {
                Container = container;
                Previous = previous;
                Index = index;
            }

            internal XContainer Container { get; }

            internal XNode Previous { get; }

            internal int Index { get; }
        }

        /// <summary>
        ///     The element or document holding the node; null when the node is detached.
        /// </summary>
        internal static XContainer ContainerOf(XNode node)
            => (XContainer)node.Parent ?? node.Document;

        /// <summary>
        ///     Current position of the node; null when it is detached.
        /// </summary>
        internal static NodeLocation LocationOf(XNode node)
        {
            var container = ContainerOf(node);
            return container == null
                ? null
                : new NodeLocation(container, node.PreviousNode, node.NodesBeforeSelf().Count());
        }

        /// <summary>
        ///     Puts a detached element back at a recorded position: after the recorded previous node
        ///     if it is still there, else at the recorded index.
        /// </summary>
        internal static void PlaceAt(NodeLocation location, XElement element)
        {
            var container = location.Container;
            if (location.Previous == null)
            {
                container.AddFirst(element);
                return;
            }

            if (ContainerOf(location.Previous) == container)
            {
                location.Previous.AddAfterSelf(element);
                return;
            }

            var nodes = container.Nodes().ToList();
            if (location.Index <= 0)
                container.AddFirst(element);
            else if (location.Index >= nodes.Count)
                container.Add(element);
            else
                nodes[location.Index - 1].AddAfterSelf(element);
        }

        /// <summary>
        ///     Adds the child at its schema position, or appends it when the schema manager does not know the pair.
        /// </summary>
        internal static void InsertBySchema(XElement parent, XElement child)
        {
            var manager = parent.SchemaManager();
            if (manager == null || !manager.Insert(parent, child))
                parent.Add(child);
        }

        /// <summary>
        ///     Throws if the container is the element itself or lies inside it.
        /// </summary>
        internal static void CheckNotInside(XContainer container, XElement element)
        {
            if (container == element || (container is XElement parent && parent.Ancestors().Contains(element)))
                throw new InvalidOperationException("An element cannot be placed inside itself.");
        }

        /// <summary>
        ///     Places a detached element by <paramref name="place"/>, announcing it as Add, and
        ///     returns where it landed.
        /// </summary>
        internal static NodeLocation Attach(XElement element, XContainer container, Action place)
        {
            var xdoc = container.Document;
            var args = new CAEXElementChangeEventArgs(element, CAEXDocument.Document(container), CAEXElementChangeMode.Add);
            OnCAEXElementChangingEvent(xdoc, args);
            place();
            OnCAEXElementChangedEvent(xdoc, args);
            return LocationOf(element);
        }

        /// <summary>
        ///     Places a detached element at a recorded position, announcing it as Add.
        /// </summary>
        internal static void Attach(XElement element, NodeLocation location)
            => Attach(element, location.Container, () => PlaceAt(location, element));

        /// <summary>
        ///     Removes the element from its container, announcing it as Remove, and returns where it
        ///     was; does nothing and returns null when it is detached.
        /// </summary>
        internal static NodeLocation Detach(XElement element)
        {
            var location = LocationOf(element);
            if (location == null)
                return null;

            // Taken before removal: afterwards the element has no document.
            var xdoc = element.Document;
            var args = new CAEXElementChangeEventArgs(element, CAEXDocument.Document(element), CAEXElementChangeMode.Remove);
            OnCAEXElementChangingEvent(xdoc, args);
            element.Remove();
            OnCAEXElementChangedEvent(xdoc, args);
            return location;
        }
    }
}
