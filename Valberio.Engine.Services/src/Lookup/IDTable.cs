/*
 * Keeps a table, inherited from CAEXNodeTable, that files CAEXNode entries under element IDs for
 * one CAEXDocument. It answers which elements carry an ID, which references point at an ID, and
 * which internal links reach a system unit class or an interface. Edits to the document are routed
 * here so stored references follow them: ID changes, deletions, and attribute or interface
 * renames. Elements with an empty or whitespace ID are filed under the key " ". Behaviour splits
 * on schema: in CAEX 2.15 documents internal links name interfaces through the owning system unit
 * class's entry and attribute mirrors are not tracked, while other schemas resolve links and
 * attribute references by ID. Queries taking a caexObject keep only results below the node Root
 * returns for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Services.Interfaces;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.Services.Lookup
{
    /// <summary>
    /// This class inherits from the <see cref="Dictionary{TKey,TValue}"/>.
    /// This dictionary contains internally a dictionary in order to associate 
    /// every element with ID to its useful information.
    /// </summary>
    internal class IDTable : CAEXNodeTable
    {
        #region ReferencesManagementSummary
        /*
         * The elements with ID and name would be shown as 1*
         * The elements with ID would be shown as 1 or 1**
         * The elements with name (name_or_ID) would be shown as 1***
         * A attribute (having counterpart) would be shown as 2
         * A interface (having counterpart) would be shown as 3
         
         * Actions:
         * A) Updating a dictionary entry updates its ID references and Attributes/Interfaces references.
         * B) Updating a dictionary entry, doesn't update its Name references and InternalLink (name reference) values. 
         * However, these value are updated during logging. 
         * C) Removing the 'ID' attribute replaces this value with ' '.
         * D) A deleted internal link updates respecting entry's name_or_ID references
         *
         * Triggers Table:
         *
         *          |YES*| NO | AttribReference | InterfaceReference | TriggerUpdateRef
         * A1*      | A* |    |        +        |          +         |       +
         * A)       |    |    |       A2        |         A3         |      (1)(2)(3)
         * 
         * B1*      |    |    |        +        |          +         |
         * B)       |    | B**|       B2        |         B3         |  
         * 
         * C)       | C* |    |                 |                    |
         * 
         *          |    |    |        +        |          +         |
         * B1       |    | B* |       B2        |         B3         |  
         *
         * Y1       | Y* | Y  |       Y2        |         Y3         |  
         *          |    |    |       (1)        |         (2)         |  
         *(1) Only for attributes belonging to systemUnitClass, attribute master may be changed.
         *(2) Only for interfaces belonging to systemUnitClass, interface master may be changed.
         *(3) Only for elements belonging to systemUnitClass.
         */
        #endregion
        public IDTable(CAEXDocument document) : base(document)
        {
        }

        /// <summary>
        /// This function returns a recovered/new caexNode
        /// associated with the ID.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="element"></param>
        /// <param name="caexNode"></param>
        /// <returns></returns>
        internal CAEXNode AddIDElement(string id, XElement element, CAEXNode caexNode)
        {
            // Without a node, AddNewNode creates and files one for the element. Otherwise AddNode
            // files the given node under id, taking it by ref, so the caller gets the node as
            // AddNode left it. UpdateIDReferences uses the second path to re-file a node it has
            // just split off.
            if (caexNode == null)
            {
                return AddNewNode(id, CAEXNode.Identifier.ID, element);
            }
            else
            {
                AddNode(id, CAEXNode.Identifier.ID, ref caexNode);
                return caexNode;
            }
        }

        /// <summary>
        /// A blank iD flattens every entry's ID nodes into (key, element) pairs, keeps those at or
        /// below the root, and drops null elements. A non-blank iD looks only at that entry, and an
        /// unknown iD yields an empty sequence. Each element is wrapped in a ReferenceElement
        /// naming the "ID" attribute.
        /// </summary>
        internal IEnumerable<(string, ReferenceElement)> AllElementsWithID(CAEXBasicObject caexObject, string iD)
        {
            var root = Root(caexObject);
            if (string.IsNullOrWhiteSpace(iD))
            {
                return this
                    .SelectMany(v => v.Value.AllNodes(CAEXNode.Identifier.ID)
                                            .Select(n => (v.Key, n.Element)))
                    .Where(node => IsDescendant(node.Element, root, true))
                    .Where(d => d.Element != null)
                    .Select(n => (n.Key, new ReferenceElement(n.Element, "ID")));
            }

            if (TryGetValue(iD, out var entry))
            {
                return entry.AllNodes(CAEXNode.Identifier.ID)
                        .Where(node => node.Element != null && IsDescendant(node.Element, root, true))
                        .Select(n => (iD, new ReferenceElement(n.Element, "ID")));
            }

            return Array.Empty<(string, ReferenceElement)>();
        }

        internal IEnumerable<AttributeType> AttributeMirrors(AttributeType master)
        {
            // Mirrors are tracked only outside CAEX 2.15, so this schema always yields none.
            if (master.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15)
            {
                return Array.Empty<AttributeType>();
            }

            var ownerNode = GetFromAttribute(master);
            // No entry means the attribute's owner is not a system unit class or the owner's ID is
            // not filed, so there is nothing to compare.
            if (ownerNode == null)
            {
                return Array.Empty<AttributeType>();
            }

            var path = AttributeReferencePath(master);
            // A mirror is an attribute whose reference value equals the master's attribute reference.
            return ownerNode.AttributeReferences.Where(a => a.ReferenceAttributeValue.Equals(path))
                .Select(r => (AttributeType)r.CaexObject);
        }

        internal void ChangeAttributeName(XElement xElement, string oldName, string newName)
        {
            // Attribute references do not exist in CAEX 2.15, so renaming an attribute there
            // leaves the table unchanged.
            if (xElement.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15)
            {
                return;
            }

            var attribute = new AttributeType(xElement);
            // The renamed attribute is found through its owner's entry, because that entry holds
            // the attribute references to rewrite.
            var ownerNode = GetFromAttribute(attribute);
            if (ownerNode == null)
            {
                return;
            }

            var path = AttributeReferencePath(attribute);

            // Rebuilds the path the mirrors stored before the rename: keeps everything up to and
            // including the last '/' and appends the old name, e.g. "ID/Length" renamed from
            // "Len" gives "ID/Len", so references holding the old path are moved to the
            // current one.
            var oldPath = path[..(path.LastIndexOf('/') + 1)] + oldName;
            ownerNode.UpdateAttributeReferences(oldPath, path);
        }

        internal void ChangeInterfaceName(XElement xElement, string oldName, string newName)
        {
            // First, every ID reference held by the interface's own entry is reported to the
            // lookup service with the old and new name. Second, the owning system unit class's
            // entry renames its interface references. Both steps run in every schema, and each is
            // skipped when its entry is missing.
            if (TryGetValue(xElement.CAEXIDOfElement(), out var value))
            {
                foreach (var caexReference in value.IDReferences)
                {
                    LookupService.LookUpService.OnReferenceUpdate(xElement, caexReference, oldName, newName);
                }
            }

            var interfaceElement = new ExternalInterfaceType(xElement);
            var ownerNode = GetFromInterface(interfaceElement);
            ownerNode?.UpdateInterfaceReferences(oldName, newName);
        }

        internal void Delete(XElement xElement)
        {
            // A missing ID maps to " ", the same key UpdateIDReferences and AddNewNode use for
            // elements without an ID.
            var id = xElement.CAEXIDOfElement();
            if (string.IsNullOrWhiteSpace(id))
            {
                id = " ";
            }

            if (TryGetValue(id, out var node))
            {
                // GetUpdatedNode yields the node for xElement and, through singleNode, what should
                // stay filed under the key. When nothing stays, the key is removed. Otherwise the
                // remainder replaces the old entry.
                node = node.GetUpdatedNode(xElement, CAEXNode.Identifier.ID, out var singleNode);
                // Passing null for both old and new ID tells the removed element's references that
                // the ID is gone.
                node?.UpdateIDReferences(null, null);
                if (singleNode == null)
                {
                    this.Remove(id);
                }
                else
                {
                    this[id] = singleNode;
                }
            }
        }

        internal void DeleteAttributeReference(XElement xElement)
        {
            // Runs only for attribute elements outside CAEX 2.15, the only case where attribute
            // references are tracked.
            if (!xElement.IsAttribute() || xElement.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15)
            {
                return;
            }

            var attribute = new AttributeType(xElement);
            var ownerNode = GetFromAttribute(attribute);
            if (ownerNode == null)
            {
                return;
            }

            var path = AttributeReferencePath(attribute);
            // A null replacement clears every reference in the owner's entry that held this
            // attribute's path.
            ownerNode.UpdateAttributeReferences(path, null);
        }

        internal void DeleteInterfaceReference(XElement xElement)
        {
            // Runs only for external interfaces in CAEX 2.15 documents, where internal links name
            // the interface through its owning system unit class. A null new name clears those
            // links' interface references.
            if (!xElement.IsExternalInterface() || xElement.CAEXSchema() != CAEXDocument.CAEXSchema.CAEX2_15)
            {
                return;
            }

            var externalInterface = new ExternalInterfaceType(xElement);
            var findByID = GetFromInterface(externalInterface);
            findByID?.UpdateInterfaceReferences(externalInterface.Name, null);
        }

        /// <summary>
        /// Returns the references that point at iD from elements strictly below the root; the root
        /// itself is excluded. A non-empty elementName further limits the result to referencing
        /// elements with that name. An unknown iD gives an empty sequence.
        /// </summary>
        internal IEnumerable<ICAEXReference> ElementsWithIDReference(CAEXBasicObject caexObject, string iD, string elementName = "")
        {
            var root = Root(caexObject);
            var findByID = FindByID(iD);
            if (findByID == null)
            {
                return Array.Empty<ICAEXReference>();
            }

            if (string.IsNullOrEmpty(elementName))
            {
                return findByID.IDReferences.Where(r =>
                    IsDescendant(r.Element, root, false));
            }

            return findByID.IDReferences.Where(r =>
                IsDescendantWithName(r.Element, root, elementName, false));
        }

        internal IEnumerable<SystemUnitClassType> ElementsWithInternalLinkRelations(CAEXBasicObject caexObject)
        {
            // Collects every system unit class below caexObject before filtering.
            var elements = caexObject.Descendants().Where(c => c is SystemUnitClassType).Cast<SystemUnitClassType>();
            if (caexObject.CAEXSchema() != CAEXDocument.CAEXSchema.CAEX2_15)
            {
                // Outside CAEX 2.15 internal links target interface IDs, so a class qualifies when
                // any of its interfaces, nested ones included, has an entry with internal links.
                return elements.Where(s => s.ExternalInterfaceAndDescendants.Any(HasInternalLinkWithIDReference));
            }

            // In CAEX 2.15 the links are filed under the class's own ID.
            return elements.Where(HasInternalLinkWithIDReference);
        }

        /// <summary>
        /// Finds element in the document with the ID supplied.
        /// </summary>
        /// <param name="ID">The ID of the element to be found.</param>
        /// <returns>The element with the ID supplied.</returns>
        internal CAEXNode FindByID(string ID)
        {
            // An unknown ID leaves value at its default, so the method returns null rather than
            // throwing.
            TryGetValue(ID, out var value);
            return value;
        }

        internal CAEXNode FindByReference(string ID, XElement xElement, string attributeName)
        {
            var findByID = FindByID(ID);
            if (findByID != null)
            {
                return findByID;
            }

            // Fallback when no entry is filed under ID. The scan looks for an entry holding a
            // reference from xElement through attributeName whose ReferenceID differs from that
            // entry's key, and returns the first such entry. This finds where a reference is filed
            // when the ID it stores no longer matches its key.
            foreach (var keyValuePair in this)
            {
                var reference = keyValuePair.Value.IDReferences.FirstOrDefault(r =>
                    r.ReferenceAttributeName == attributeName && r.Element == xElement);
                if (reference != null && reference.ReferenceID != keyValuePair.Key)
                {
                    return keyValuePair.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Lazily concatenates the ID references of every entry, so each enumeration reflects the
        /// table's current state.
        /// </summary>
        internal IEnumerable<CAEXNodeReference> AllIDReferences =>
            Values.SelectMany(c => c.IDReferences);

        internal IEnumerable<CAEXNodeReference> NameReferences =>
            Document?.Schema == CAEXDocument.CAEXSchema.CAEX2_15
                ? Values.SelectMany(c => c.InternalLinks)
                : Values.SelectMany(c => c.AttributeReferences);

        /// <summary>
        /// Gets the IDReference object when it exists in the element name
        /// </summary>
        /// <param name="caexObject"></param>
        /// <param name="elementName"></param>
        /// <param name="includeSelf"></param>
        /// <returns>List of IDReferences objects</returns>
        internal IEnumerable<CAEXNodeReference> IDReferencesByFilter(CAEXBasicObject caexObject, string elementName, bool includeSelf)
        {
            var root = Root(caexObject);
            // A non-empty elementName narrows the search to referencing elements with that name.
            // includeSelf decides whether a reference made by the root itself counts.
            if (!string.IsNullOrEmpty(elementName))
            {
                return AllIDReferences.Where(r =>
                         IsDescendantWithName(r.Element, root, elementName, includeSelf));
            }

            return AllIDReferences.Where(r =>
                     IsDescendant(r.Element, root, includeSelf));
        }

        internal IEnumerable<ExternalInterfaceType> InterfacesWithInternalLinkRelations(CAEXBasicObject caexObject)
        {
            var descendants = caexObject.Descendants<ExternalInterfaceType>();
            // CAEX 2.15 interfaces are matched by name through the owner's entry; other schemas
            // look up the interface's own ID.
            if (caexObject.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15)
            {
                return descendants.Where(HasInternalLinkWithNameReference);
            }

            return descendants.Where(HasInternalLinkWithIDReference);
        }

        internal IEnumerable<InternalLinkType> InternalLinksToElement(SystemUnitClassType systemUnitClass)
        {
            // In CAEX 2.15 links are filed under the system unit class's ID.
            if (systemUnitClass.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15)
            {
                return InternalLinks(systemUnitClass.ID);
            }

            var links = new List<InternalLinkType>();
            // Otherwise links are gathered for each interface, nested ones included. Distinct
            // keeps a link joining two interfaces of the same class only once.
            foreach (var ei in systemUnitClass.ExternalInterfaceAndDescendants)
            {
                links.AddRange(InternalLinks(ei.ID));
            }

            return links.Distinct();
        }

        internal IEnumerable<InternalLinkType> InternalLinksToInterface(ExternalInterfaceType externalInterface)
        {
            if (externalInterface.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15)
            {
                // For CAEX 2.15 the owner's entry holds every internal link naming any of its
                // interfaces. Each link's reference value is parsed for the interface name, and
                // only links naming this interface are kept.
                var internalLinkTypes = new List<InternalLinkType>();
                var byExternalInterface = GetFromInterface(externalInterface);
                if (byExternalInterface == null)
                {
                    return Array.Empty<InternalLinkType>();
                }

                foreach (var referenceList in byExternalInterface.InternalLinks)
                {
                    var interfaceNameInInternalLinkReference =
                        CAEXPathBuilder.ExternalInterfaceNameInInternalLinkReference(
                            referenceList.ReferenceAttributeValue, out _);
                    if (interfaceNameInInternalLinkReference == externalInterface.Name)
                    {
                        internalLinkTypes.Add((InternalLinkType)referenceList.CaexObject);
                    }
                }

                return internalLinkTypes.Distinct();
            }

            // Outside CAEX 2.15 links are filed under the interface's own ID.
            return InternalLinks(externalInterface.ID);
        }

        /// <summary>
        /// An attribute is a master when some attribute reference in its owner's entry holds
        /// exactly its reference path. This is the same test AttributeMirrors uses to select
        /// mirrors, so it is true exactly when that method would return any.
        /// </summary>
        internal bool IsAttributeMaster(AttributeType attribute)
        {
            if (attribute.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15)
            {
                return false;
            }

            var from = GetFromAttribute(attribute);
            if (from == null)
            {
                return false;
            }

            var path = AttributeReferencePath(attribute);
            foreach (var iDReference in from.AttributeReferences)
            {
                if (iDReference.ReferenceAttributeValue.Equals(path))
                {
                    return true;
                }
            }

            return false;
        }

        internal void UpdateIDReferences(XElement xElement, string oldID, string newID)
        {
            // A blank old ID maps to " ", matching the key under which ID-less elements are filed.
            if (string.IsNullOrWhiteSpace(oldID))
            {
                oldID = " ";
            }

            // The element is not yet filed under the old key. It is filed under newID, or under "
            // " when its type requires an ID, and no references are rewritten.
            if (!TryGetValue(oldID, out var node))
            {
                if (!string.IsNullOrWhiteSpace(newID))
                {
                    AddNewNode(newID, CAEXNode.Identifier.ID, xElement);
                }
                else if (xElement.IsElementWithMandatoryID())
                {
                    AddNewNode(" ", CAEXNode.Identifier.ID, xElement);
                }
                return;
            }

            // The element's node is split off the old entry first, so the old key keeps only the
            // other elements or is removed.
            node = node.GetUpdatedNode(xElement, CAEXNode.Identifier.ID, out var singleNode);
            if (singleNode == null)
            {
                this.Remove(oldID);
            }
            else
            {
                this[oldID] = singleNode;
            }

            // A blank new ID re-files the node under " " for element types that require an ID. For
            // other types the node stays out of the table and its references are left unchanged.
            if (string.IsNullOrWhiteSpace(newID))
            {
                if (xElement.IsElementWithMandatoryID())
                {
                    newID = " ";
                }
                else return;
            }
            // Worked case: oldID "A" and newID "B" take the node out of entry "A", file it under
            // "B" through AddIDElement, and then rewrite its references from "A" to "B".
            if (node != null)
            {
                this.AddIDElement(newID, xElement, node);
                node.UpdateIDReferences(oldID, newID);
            }
        }

        /// <summary>
        /// The attribute as its mirrors refer to it: the owner's ID followed by the attribute path
        /// below the owner, e.g. "ID/Len/Sub".
        /// </summary>
        private static string AttributeReferencePath(AttributeType attribute)
        {
            // The cast relies on the owner being a system unit class, which callers check through
            // GetFromAttribute first.
            var owner = (SystemUnitClassType)attribute.AttributeTreeOwner;
            // The owner's CAEXPath length is cut from the front of the attribute's CAEXPath. For
            // example, owner path "Lib/Pump" and attribute path "Lib/Pump/Len" leave "/Len",
            // giving "ID/Len" when the owner's ID is "ID".
            return owner.ID + attribute.CAEXPath()[owner.CAEXPath().Length..];
        }

        private CAEXNode GetFromAttribute(AttributeType attribute)
        {
            // Returns null when the attribute tree is not owned by a system unit class, or when
            // FindByID finds no entry for the owner's ID.
            if (attribute.AttributeTreeOwner is not SystemUnitClassType systemUnitClassType)
            {
                return null;
            }

            return FindByID(systemUnitClassType.ID);
        }

        private CAEXNode GetFromInterface(ExternalInterfaceType extInterface)
        {
            // The interface's AssociatedObject decides ownership; anything other than a system
            // unit class yields null.
            if (extInterface.AssociatedObject is not SystemUnitClassType systemUnitClass)
            {
                return null;
            }

            return FindByID(systemUnitClass.ID);
        }

        private bool HasInternalLinkWithIDReference(CAEXObject cAEXObject)
        {
            // Looks up the object's own ID, so it matches when the object is itself the target of
            // links filed by ID.
            var byExternalInterface = this.FindByID(cAEXObject.ID);
            return byExternalInterface != null && byExternalInterface.InternalLinks.Any();
        }

        private bool HasInternalLinkWithNameReference(ExternalInterfaceType extInterface)
        {
            // Goes through the owner's entry and requires some link reference to name this
            // interface, the CAEX 2.15 way of addressing interfaces.
            var byExternalInterface = GetFromInterface(extInterface);
            return byExternalInterface != null &&
                   byExternalInterface.InternalLinks.Any(i => i.LinkReferenceHasInterface(extInterface.Name));
        }

        private IEnumerable<InternalLinkType> InternalLinks(string id)
        {
            var findByID = FindByID(id);
            if (findByID == null)
            {
                return Array.Empty<InternalLinkType>();
            }

            // The as cast yields null for any referenced object that is not an InternalLinkType.
            return findByID.InternalLinks.Select(c => c.CaexObject as InternalLinkType);
        }
    }
}
