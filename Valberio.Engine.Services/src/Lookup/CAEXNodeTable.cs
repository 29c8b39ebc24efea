/*
 * Holds one level of the lookup tree as a map from identifier string to CAEXNode, where each key
 * holds the head of a chain of nodes sharing that identifier. AddNewNode and AddNode either reuse
 * a head or append a new node to its chain, and NodeGroups flattens the tree into path-keyed
 * groups. The static helpers test where an element sits relative to the root of a CAEX object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Xml.Extensions;
using static Valberio.Engine.Services.Lookup.CAEXNode;

namespace Valberio.Engine.Services.Lookup
{
    internal class CAEXNodeTable : Dictionary<string, CAEXNode>
    {
        public CAEXNodeTable(CAEXDocument document)
        {
            Document = document;
        }

        internal CAEXDocument Document { get; }

        /// <summary>
        /// With a null root only the local name is compared, so the whole document matches.
        /// </summary>
        internal static bool IsDescendantWithName(XElement xElement, XElement root, string elementName, bool includeSelf)
        {
            return root == null ? xElement.Name.LocalName == elementName :
                xElement.Name.LocalName == elementName && xElement.IsDescendant(root, includeSelf);
        }

        internal static bool IsDescendant(XElement xElement, XElement root, bool includeSelf)
        {
            return root == null || xElement?.IsDescendant(root, includeSelf) == true;
        }

        /// <summary>
        /// Null stands for the whole file; any other object is cast to CAEXWrapper to get its node.
        /// </summary>
        internal static XElement Root(CAEXBasicObject caexObject) => caexObject is CAEXFileType ? null : ((CAEXWrapper)caexObject).Node;

        /// <summary>
        /// Only the chain head is compared. A head with no element, or with this same element, is
        /// reused and given the element; otherwise a new node is created and appended.
        /// </summary>
        internal CAEXNode AddNewNode(string identifier, Identifier identType, XElement xElement)
        {
            if (TryGetValue(identifier, out var node))
                if (node.Element == null || node.Element == xElement)
                {
                    node.Element = xElement;
                    return node;
                }

            node = new CAEXNode(xElement);

            AddNode(identifier, identType, ref node);
            return node;
        }

        /// <summary>
        /// The ref parameter lets a placeholder head with a null element adopt the new node's
        /// element and replace the caller's node, so both share one object. A head that already has
        /// an element instead gets the node appended to the tail of its chain for identType.
        /// </summary>
        internal void AddNode(string identifier, Identifier identType, ref CAEXNode node)
        {   // introduce a new node or make it adjacent to an already existing
            if (TryGetValue(identifier, out var existingNode))
                if (existingNode.Element == null)
                {
                    existingNode.Element = node.Element;
                    node = existingNode;
                }
                else
                    existingNode.LastAmbiguousNode(identType).SetIdenticalNode(identType, node);
            else
                this[identifier] = node;
        }

        /// <summary>
        /// Keys are paths joined with "/", and only NAME recurses into children. Example: key "A"
        /// with child "B" gives the groups "A" and "A/B".
        /// </summary>
        internal Dictionary<string, IEnumerable<CAEXNode>> NodeGroups(string name, Identifier id)
        {  // group nodes based on the given identifier; useful for finding adjacent nodes
            var nodeGroups = new Dictionary<string, IEnumerable<CAEXNode>>();
            foreach (var (key, value) in this)
            {
                var currentPath = name == null ? key : $"{name}/{key}";
                nodeGroups.Add(currentPath, value.AllNodes(id));
                if (id == Identifier.NAME && value.Children != null)
                    foreach (var (childName, childNodes) in value.Children.NodeGroups(currentPath, id))
                    {
                        nodeGroups.Add(childName, childNodes);
                    }
            }

            return nodeGroups;
        }
        
    }
}
