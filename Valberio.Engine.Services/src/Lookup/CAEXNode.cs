/*
 * Models one XML element of a CAEX document as a tree node, with child nodes in a ClassTable keyed
 * by identifier and a list of reference objects stored on the node. Nodes that share a key are
 * chained through NodeWithIdenticalID and NodeWithIdenticalName as singly linked lists. AllNodes
 * walks such a chain, LastAmbiguousNode finds its tail for appending, and GetUpdatedNode unlinks a
 * node whose identifier changed. The Update methods rewrite stored references after an ID, name,
 * attribute path or interface name changes, choosing the element each reference should now point
 * to. Any reference whose Update returns false is dropped. Children and ElementReferences are
 * created lazily and may be null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Xml.Extensions;
using static Valberio.Engine.Services.LookupService;

namespace Valberio.Engine.Services.Lookup
{
    /// <summary>
    /// Node of the CAEX hierarchy with element, have a reference to the corresponding XML element
    /// and optionally referenced through an identifier, were the referred node have the same name but different path respective identifier
    /// </summary>
    internal class CAEXNode
    {
        public CAEXNode(XElement element)
        {
            Element = element;
        }
        internal IEnumerable<IDReference> AttributeReferences => IDReferences.Where(r => r.IsAttribute) ?? Array.Empty<IDReference>();
        internal ClassTable Children { get; private set; }
        
        internal XElement Element { get; set; }
        internal IEnumerable<IDReference> ElementMirrors => IDReferences.Where(r => r.IsInternalElementMirror) ?? Array.Empty<IDReference>();
        internal List<CAEXNodeReference> ElementReferences { get; private set; }
        /// <summary>
        /// A null ElementReferences yields an empty sequence, so the filtered views built on it
        /// enumerate as empty on a node with no references.
        /// </summary>
        internal IEnumerable<IDReference> IDReferences => ElementReferences?.OfType<IDReference>() ?? Array.Empty<IDReference>();
        internal IEnumerable<IDReference> InterfaceMirrors => IDReferences.Where(r => r.IsInterfaceMirror) ?? Array.Empty<IDReference>();
        internal IEnumerable<IDReference> InternalLinks => IDReferences.Where(r => r.IsInternalLinkReference) ?? Array.Empty<IDReference>();
        /// <summary>
        /// Next node in the chain of nodes stored under the same key with the same ID; null ends
        /// the chain.
        /// </summary>
        internal CAEXNode NodeWithIdenticalID { get; set; }
        /// <summary>
        /// Next node in the chain of nodes stored under the same key with the same name; null ends
        /// the chain.
        /// </summary>
        internal CAEXNode NodeWithIdenticalName { get; set; }
        internal IEnumerable<CAEXNodeReference> PathReferences => ElementReferences?.OfType<PathReference>() ?? Array.Empty<PathReference>();
        /// <summary>
        /// This node's path references followed by those the child table reports through
        /// AllPathReferences.
        /// </summary>
        internal IEnumerable<CAEXNodeReference> SelfAndDescendantPathReferences => 
            PathReferences.Concat(Children?.AllPathReferences ?? Array.Empty<CAEXNodeReference>());

        /// <summary>
        /// The getter creates an empty child table as a side effect and returns null for an unknown
        /// name. The setter ignores null, so a child cannot be cleared this way, and it replaces
        /// any existing entry.
        /// </summary>
        internal CAEXNode this[string name]
        {
            get
            {
                if (Children == null) Children = new ClassTable();
                return Children.TryGetValue(name, out var node) ? node : null;
            }
            set
            {
                if (value == null) return;
                if(Children == null) Children = new ClassTable();
                Children[name] = value;
            }
        }

        internal CAEXNode AddNewChildNode(string identifier, Identifier identType, XElement xElement)
        {
            if (Children == null) Children = new ClassTable();
            return Children.AddNewNode(identifier, identType, xElement);
        }

        /// <summary>
        /// No duplicate check: adding the same reference twice stores it twice.
        /// </summary>
        internal void AddReference(CAEXNodeReference reference)
        {
            if (ElementReferences == null) ElementReferences = new List<CAEXNodeReference>();
            ElementReferences.Add(reference);
        }

        /// <summary>
        /// This node followed, recursively, by its successors along the chain for ident. Example: A
        /// linked to B by name gives [A, B] for NAME. Identifier.ANY gives an empty sequence.
        /// </summary>
        internal IEnumerable<CAEXNode> AllNodes(Identifier ident)
        {
            switch (ident)
            {
                case Identifier.ID:
                    return new[] { this }.Concat(NodeWithIdenticalID?.AllNodes(ident) ?? Array.Empty<CAEXNode>());
                
                case Identifier.NAME:
                    return new[] { this }.Concat(NodeWithIdenticalName?.AllNodes(ident) ?? Array.Empty<CAEXNode>());
                
                default:
                    return Array.Empty<CAEXNode>();
            }
        }

        /// <summary>
        /// Removes the first reference matching both element and attribute name and reports it with
        /// its old value and a null new value. The list is reset to null when it empties. The call
        /// then repeats along the name chain, so matching references on nodes sharing this name are
        /// removed too.
        /// </summary>
        internal void DeleteReference(XElement xElement, string attribute)
        {
            if (ElementReferences != null)
            {
                var reference = ElementReferences.FirstOrDefault(e => e.ReferenceAttributeName == attribute && e.Element == xElement);
                if (reference != null)
                {
                    LookUpService.OnReferenceUpdate(Element, reference, reference.ReferenceAttributeValue, null);
                    ElementReferences.Remove(reference);
                }

                if (ElementReferences.Count == 0) ElementReferences = null;
            }

            NodeWithIdenticalName?.DeleteReference(xElement, attribute);
        }

        /// <summary>
        /// Unlinks the node for xElement from this node's ID or name chain and returns it, or
        /// returns null when no chain member holds xElement. newRoot receives the node that now
        /// heads the rest of the chain at this level. Example: for chain A→B→C with xElement on B,
        /// the call returns B, relinks A→C and sets newRoot to A. With xElement on A it returns A,
        /// detaches it and sets newRoot to B.
        /// </summary>
        internal CAEXNode GetUpdatedNode(XElement xElement, Identifier identifier, out CAEXNode newRoot) // recursive search for node
        {
            newRoot = null;
            
            if (Element == xElement) // found matching element?
            {
                
                switch (identifier)
                {   // update node for the identifier that have changed, as the node have become the new root for CAEX elements that previously referred to the old node 
                    case Identifier.ID:
                        newRoot = NodeWithIdenticalID;
                        NodeWithIdenticalID = null;
                        break;
                    case Identifier.NAME:
                        newRoot = NodeWithIdenticalName;
                        NodeWithIdenticalName = null;
                        break;
                }
                return this;
            }

            // search further down the hierarchy
            var node = IdenticalNode(identifier)?.GetUpdatedNode(xElement, identifier, out newRoot);
            // Links this node to whatever replaced its successor; when nothing matched below, that
            // is the same successor, so the chain is unchanged.
            SetIdenticalNode(identifier, newRoot);
            
            newRoot = this;
            return node;
        }

        /// <summary>
        /// Follows the chain to its tail; AddNode appends new ambiguous nodes there. Any other
        /// identifier returns this node.
        /// </summary>
        internal CAEXNode LastAmbiguousNode(Identifier identifier)
        {
            return identifier switch
            {   // find the ultimate node for the specific identifier of an ambiguous tree
                Identifier.ID => NodeWithIdenticalID?.LastAmbiguousNode(Identifier.ID) ?? this,
                Identifier.NAME => NodeWithIdenticalName?.LastAmbiguousNode(Identifier.NAME) ?? this,
                _ => this
            };
        }

        /// <summary>
        /// Any other identifier leaves both links untouched.
        /// </summary>
        internal void SetIdenticalNode(Identifier identifier, CAEXNode node)
        {
            switch (identifier)
            {   // sets adjacent pointer to an ambiguous tree for additional nodes
                case Identifier.ID:
                    NodeWithIdenticalID = node;
                    break;
                case Identifier.NAME:
                    NodeWithIdenticalName = node;
                    break;
            }
        }
        /// <summary>
        /// Each ID reference is normally updated against this node's element. When that element's
        /// CAEX ID differs from newID, internal link references are redirected to the external
        /// interface they name and attribute references to the attribute they name. The loop runs
        /// over a copy because failed updates remove entries.
        /// </summary>
        internal void UpdateIDReferences(string oldID, string newID) //update all references with this ID
        {
            if (ElementReferences != null)
            {
                foreach (var idReference in ElementReferences.OfType<IDReference>().ToList()) //prevent modifying during enumeration
                {
                    var xElement = Element;
                    if (Element.CAEXIDOfElement() != newID)
                        if (idReference.IsInternalLinkReference)
                            xElement = ReferencedExternalInterface(idReference);
                        else if (idReference.IsAttribute)
                            xElement = ReferencedAttribute(idReference);

                    if (idReference.Update(xElement, oldID, newID) == false) ElementReferences.Remove(idReference);
                }
            }
        }

        /// <summary>
        /// Every path reference is updated against the element of the node that stores it, then the
        /// same rename is applied to each child in the table, so the whole subtree below this node
        /// is rewritten.
        /// </summary>
        internal void UpdatePathReferences(string oldName, string newName) //update all references that goes through this path
        {
            if (ElementReferences != null)
            {
                foreach (var pathReference in ElementReferences.OfType<PathReference>().ToList())
                {
                    if (pathReference.Update(this.Element, oldName, newName) == false) ElementReferences.Remove(pathReference);
                }
            }

            if (Children != null)
            {
                foreach (var node in Children.Values)
                {
                    node.UpdatePathReferences(oldName, newName);
                }
            }
        }

        /// <summary>
        /// The target element defaults to this node's element. When a new path is given, every
        /// occurrence of oldPath in the reference value is replaced with newPath, and the result is
        /// parsed as an attribute path. If it names an attribute, that attribute's node on the
        /// wrapper becomes the target, which may be null when no such attribute exists.
        /// </summary>
        internal void UpdateAttributeReferences(string oldPath, string newPath)
        {
            var attributesWrapper = Element.CreateCAEXWrapper() as IObjectWithAttributes;

            foreach (var idReference in AttributeReferences.ToList())
            {
                var newPathElement = Element;
                if (!string.IsNullOrEmpty(newPath) && oldPath != null)
                {
                    var attributePath =
                        idReference.ReferenceAttributeValue.Replace(oldPath, newPath)
                            .AttributePathInAttributeReference(attributesWrapper?.CAEXDocument(),
                                out var isAttributeReference);
                    if (isAttributeReference && attributesWrapper != null)
                        newPathElement = attributesWrapper.Attribute[attributePath]?.Node;
                }

                if (idReference.UpdateAttributeReference(newPathElement, oldPath, newPath) == false)
                    ElementReferences?.Remove(idReference);
            }
        }

        /// <summary>
        /// Returns the named attribute's node when the reference names an attribute and the element
        /// wraps a SystemUnitClassType; otherwise it returns null in that case, or this node's
        /// element when the reference is not an attribute reference.
        /// </summary>
        private XElement ReferencedAttribute(IDReference attributeReference)
        {
            var attributePath = attributeReference.ReferenceAttributeValue
                .AttributePathInAttributeReference(Element?.CaexDocument(), out var isAttributeReference);
            if (isAttributeReference)
                return (Element?.CreateCAEXWrapper() as SystemUnitClassType)?.Attribute[attributePath]?.Node;
            return Element;
        }

        /// <summary>
        /// When Element is null the comparison with false fails, so null is returned; an element
        /// that is already an external interface is returned as it is.
        /// </summary>
        private XElement ReferencedExternalInterface(IDReference internalLinkReference)
        {  // external interfaces with internal links: .../SomeName.SomeInterface:InternalLink:SomeExternalInterfaceName
            if (Element?.IsExternalInterface() == false)
            {
                var interfaceName = internalLinkReference.ReferenceAttributeValue
                    .ExternalInterfaceNameInInternalLinkReference(out _);

                return (Element.CreateCAEXWrapper() as IObjectWithExternalInterface)?.ExternalInterface[interfaceName]?.Node;
            }
            return Element;
        }

        /// <summary>
        /// Each internal link is rewritten against the external interface it names; links whose
        /// update fails are removed from this node.
        /// </summary>
        internal void UpdateInterfaceReferences(string oldName, string newName) //update all references within internal links that goes through external interfaces
        {
            foreach (var pathReference in InternalLinks.ToList())
            {
                if (pathReference.UpdateInternalLinkReference(ReferencedExternalInterface(pathReference), oldName, newName) == false) ElementReferences?.Remove(pathReference);
            }
        }
        /// <summary>
        /// ANY maps to this node itself; values outside the enum throw.
        /// </summary>
        CAEXNode IdenticalNode(Identifier identifier)
        {
            return identifier switch
            {   // access to identical node
                Identifier.ID => NodeWithIdenticalID,
                Identifier.NAME => NodeWithIdenticalName,
                Identifier.ANY => this,
                _ => throw new ArgumentOutOfRangeException(nameof(identifier))
            };
        }

        /// <summary>
        /// ID and NAME select which chain a call walks; ANY disables identifier filtering in
        /// AliasTable.
        /// </summary>
        internal enum Identifier
        {
            ID,
            NAME,
            ANY
        }
    }
}
