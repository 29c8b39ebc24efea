using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.Services.Lookup
{
    /// <summary>
    /// The lookup tables of one document: classes by path (with the path references to them), IDs
    /// (with the ID references to them), references by alias and references by name. Fills them
    /// from the document and keeps them in step with the changes the LookupService passes on.
    /// </summary>
    internal class LookupTables
    {
        private readonly LookupService _service;
        private readonly CAEXDocument.CAEXSchema _schema;

        /// <summary>
        /// ID references whose ID is blank; kept apart so that they never join the entry of an
        /// element without ID.
        /// </summary>
        private readonly List<CAEXNodeReference> _blankIDReferences = new List<CAEXNodeReference>();

        /// <summary>
        /// Every path, ID and alias reference registered for an element, with the action that
        /// takes it out of its table again.
        /// </summary>
        private readonly Dictionary<XElement, List<(CAEXNodeReference Reference, Action Remove)>> _referencesOfElement =
            new Dictionary<XElement, List<(CAEXNodeReference Reference, Action Remove)>>();

        public LookupTables(LookupService service, CAEXDocument document)
        {
            _service = service;
            _schema = document.Schema;
            ClassTable = new ClassTable(document);
            AliasTable = new AliasTable(document);
            IDTable = new IDTable(document);
            NameRefTable = new NameReferenceTable();
        }

        internal AliasTable AliasTable { get; }

        internal ClassTable ClassTable { get; }

        internal IDTable IDTable { get; }

        internal NameReferenceTable NameRefTable { get; }

        internal void AddElementAndDescendants(CAEXFileType caexFile)
        {
            if (caexFile?.Node != null)
                AddElementAndDescendants(caexFile.Node);
        }

        /// <summary>
        /// Classes and elements with ID are registered first, so that the references of the same
        /// subtree find their targets.
        /// </summary>
        internal void AddElementAndDescendants(XElement element)
        {
            var nodes = element.DescendantsAndSelf().ToList();
            foreach (var node in nodes)
            {
                if (node.IsCAEXClass())
                    AddClass(node);
                if (node.IsElementWithMandatoryID())
                    IDTable.AddIDElement(IDKey(node.CAEXIDOfElement()), node, null);
            }

            foreach (var node in nodes)
            {
                Refresh(node, null);
                NameRefTable.Add(node);
            }
        }

        /// <summary>
        /// Called before element is removed. The references held by the subtree go first; then
        /// classes and IDs. References from outside that pointed into the subtree are registered
        /// again by their (possibly auto-updated) values.
        /// </summary>
        internal void DeleteElementAndDescendants(XElement element)
        {
            var nodes = element.DescendantsAndSelf().ToList();
            var removed = new HashSet<XElement>(nodes);
            foreach (var node in nodes)
            {
                RemoveReferences(node, null);
                NameRefTable.Remove(node);
            }

            var pointingIn = new List<CAEXNodeReference>();
            if (element.IsCAEXClass() && ClassNodeOf(element) is { } classNode)
            {
                pointingIn.AddRange(HeldPathReferences(classNode).Select(h => h.Reference));
                ClassTable.Delete(element, ClassPathParts(element));
            }

            foreach (var node in nodes)
            {
                var hasID = node.IsElementWithMandatoryID() || node.Attribute("ID") != null;
                if (hasID && IDTable.FindByID(IDKey(node.CAEXIDOfElement()))?.AllNodes(CAEXNode.Identifier.ID)
                        .FirstOrDefault(n => n.Element == node) is { } idNode)
                    pointingIn.AddRange(idNode.IDReferences);

                if ((node.IsAttribute() || node.IsExternalInterface()) && OwnerHasID(node))
                {
                    if (OwnerNode(node) is { } ownerNode)
                        pointingIn.AddRange(ownerNode.IDReferences);
                    if (node.IsAttribute())
                        IDTable.DeleteAttributeReference(node);
                    else
                        IDTable.DeleteInterfaceReference(node);
                }

                if (hasID)
                    IDTable.Delete(node);
            }

            foreach (var reference in pointingIn.Where(r => !removed.Contains(r.Element)).Distinct().ToList())
                Refresh(reference.Element, reference.ReferenceAttributeName);
        }

        /// <summary>
        /// Path references within caexObject (itself included if includeSelf), local and by alias.
        /// </summary>
        internal IEnumerable<CAEXNodeReference> PathReferencesByFilter(CAEXBasicObject caexObject, string elementName,
            bool includeSelf)
        {
            return ClassTable.PathReferencesByFilter(caexObject, elementName, includeSelf)
                .Concat(AliasTable.AliasReferencesByFilter(caexObject, elementName, includeSelf)
                    .Select(a => a.Item2)
                    .Where(a => a.IsPathReference));
        }

        /// <summary>
        /// ID references within caexObject (itself included if includeSelf): local ones, blank ones
        /// and those by alias.
        /// </summary>
        internal IEnumerable<CAEXNodeReference> IDReferencesByFilter(CAEXBasicObject caexObject, string elementName,
            bool includeSelf)
        {
            var root = CAEXNodeTable.Root(caexObject);
            return IDTable.IDReferencesByFilter(caexObject, elementName, includeSelf)
                .Concat(_blankIDReferences.Where(r => string.IsNullOrEmpty(elementName)
                    ? CAEXNodeTable.IsDescendant(r.Element, root, includeSelf)
                    : CAEXNodeTable.IsDescendantWithName(r.Element, root, elementName, includeSelf)))
                .Concat(AliasTable.AliasReferencesByFilter(caexObject, elementName, includeSelf)
                    .Select(a => a.Item2)
                    .Where(a => !a.IsPathReference));
        }

        /// <summary>
        /// Objects that refer to the class at classPath or to a class derived from it, also through
        /// classes of external documents; only classes if onlyClasses. A scope other than the
        /// file keeps only objects below it.
        /// </summary>
        internal IEnumerable<CAEXBasicObject> AllClassReferencesDeep(string classPath, string elementName,
            bool onlyClasses, CAEXBasicObject scope)
        {
            var result = ClassTable.AllClassReferencesDeep(classPath, elementName, onlyClasses);
            foreach (var reference in AliasTable.AllReferencesToDerivedExternalClasses(classPath, elementName, onlyClasses))
            {
                var caexObject = reference.CaexObject;
                if (caexObject == null)
                    continue;
                result = result.Append(caexObject);
                if (caexObject is IClassWithBaseClassReference derivedClass)
                    result = result.Concat(ClassTable.AllClassReferencesDeep(derivedClass.CAEXPath(), elementName, onlyClasses));
            }

            if (scope == null)
                return result;
            var root = CAEXNodeTable.Root(scope);
            return result.Where(o => CAEXNodeTable.IsDescendant(o.Node, root, false));
        }

        internal void ChangeIDRef(XElement element, string attributeName, string oldValue, string newValue)
        {
            ChangeReference(element, attributeName, oldValue, newValue);
        }

        internal void ChangePathRef(XElement element, string attributeName, string oldValue, string newValue)
        {
            ChangeReference(element, attributeName, oldValue, newValue);
        }

        /// <summary>
        /// After element was renamed: a class moves to its new path (references to it are
        /// rewritten when auto update is on), interface and attribute references by name follow,
        /// and references by the old name are given the new one.
        /// </summary>
        internal void ChangeName(XElement element, string oldName, string newName)
        {
            if (element.IsCAEXClass())
                RenameClass(element, oldName ?? "", newName ?? "");

            if (element.IsExternalInterface())
            {
                if (OwnerHasID(element))
                    IDTable.ChangeInterfaceName(element, oldName, newName);
            }
            else if (element.IsAttribute() && OwnerHasID(element))
                IDTable.ChangeAttributeName(element, oldName, newName);

            NameRefTable.ChangeName(element, oldName, newName);
            // The element may have become, or stopped being, an override by its new name.
            NameRefTable.Add(element);
        }

        internal void Clear()
        {
            ClassTable.Clear();
            AliasTable.Clear();
            IDTable.Clear();
            NameRefTable.Clear();
            _blankIDReferences.Clear();
            _referencesOfElement.Clear();
        }

        /// <summary>
        /// A class is kept under its name at the node of its parent class, a library at the top;
        /// a class without name under "".
        /// </summary>
        private CAEXNode AddClass(XElement element)
        {
            var name = element.CAEXNameOfElement() ?? "";
            if (element.Parent is { } parent && parent.IsCAEXClass())
                return (ClassNodeOf(parent) ?? AddClass(parent)).AddNewChildNode(name, CAEXNode.Identifier.NAME, element);
            return ClassTable.AddNewNode(name, CAEXNode.Identifier.NAME, element);
        }

        /// <summary>
        /// The first node of the chain that holds the class, or null.
        /// </summary>
        private CAEXNode ClassNodeOf(XElement element)
        {
            var level = LevelOf(element);
            return level != null && level.TryGetValue(element.CAEXNameOfElement() ?? "", out var node) ? node : null;
        }

        /// <summary>
        /// The table that holds the class: the children of its parent class's node, or the top table.
        /// </summary>
        private ClassTable LevelOf(XElement element)
        {
            return element.Parent is { } parent && parent.IsCAEXClass()
                ? ClassNodeOf(parent)?.Children
                : ClassTable;
        }

        private static string[] ClassPathParts(XElement element)
        {
            return element.AncestorsAndSelf()
                .TakeWhile(e => e.IsCAEXClass())
                .Reverse()
                .Select(e => e.CAEXNameOfElement() ?? "")
                .ToArray();
        }

        /// <summary>
        /// The path references held by the node and the nodes below it, with the node holding each.
        /// </summary>
        private static IEnumerable<(CAEXNode Holder, CAEXNodeReference Reference)> HeldPathReferences(CAEXNode node)
        {
            return node.PathReferences.Select(r => (node, r))
                .Concat(node.Children?.Values
                            .SelectMany(c => c.AllNodes(CAEXNode.Identifier.NAME))
                            .SelectMany(HeldPathReferences)
                        ?? Enumerable.Empty<(CAEXNode, CAEXNodeReference)>());
        }

        /// <summary>
        /// Moves the node of the class to its new name; references that do not lead to their node
        /// any more (auto update off) are registered again by their values.
        /// </summary>
        private void RenameClass(XElement element, string oldName, string newName)
        {
            var level = LevelOf(element);
            if (level == null)
                return;

            level.UpdatedPathReferences(oldName, newName, element);
            if (!level.TryGetValue(newName, out var head) ||
                head.AllNodes(CAEXNode.Identifier.NAME).FirstOrDefault(n => n.Element == element) is not { } node)
                return;

            foreach (var (holder, reference) in HeldPathReferences(node).ToList())
            {
                if (PathNodeOf(reference.Element, reference.ReferenceAttributeValue, false) != holder)
                    Refresh(reference.Element, reference.ReferenceAttributeName);
            }
        }

        /// <summary>
        /// The table node for a path value; null for an alias value. With create, missing nodes
        /// are added without element.
        /// </summary>
        private CAEXNode PathNodeOf(XElement element, string value, bool create)
        {
            if (!string.IsNullOrEmpty(AliasOf(value)))
                return null;

            var path = ClassTable.GetPath(element, value);
            if (path == " ")
            {
                if (ClassTable.TryGetValue(path, out var blankNode))
                    return blankNode;
                return create ? ClassTable.AddNewNode(path, CAEXNode.Identifier.NAME, null) : null;
            }

            return ClassTable.FindByPath(path) ?? (create ? ClassTable.AddPathElement(path, null) : null);
        }

        private void ChangeReference(XElement element, string attributeName, string oldValue, string newValue)
        {
            if (string.IsNullOrEmpty(attributeName))
                attributeName = element.PathReferenceValue();
            if (string.IsNullOrEmpty(attributeName))
                return;

            foreach (var (target, reference) in Refresh(element, attributeName))
                _service.OnReferenceUpdate(target, reference, oldValue, newValue);
            NameRefTable.ChangeNameReference(element, attributeName, oldValue, newValue);
        }

        /// <summary>
        /// Takes the references of the attribute out and registers them again as the attribute is
        /// now; returns the new path and ID references with the element they lead to.
        /// </summary>
        private List<(XElement Target, CAEXNodeReference Reference)> Refresh(XElement element, string attributeName)
        {
            RemoveReferences(element, attributeName);
            return AddReferences(element, attributeName);
        }

        /// <summary>
        /// Registers the path and ID references of the element (of all its reference attributes,
        /// or of attributeName only) that are present or required by the schema.
        /// </summary>
        private List<(XElement Target, CAEXNodeReference Reference)> AddReferences(XElement element, string attributeName)
        {
            var added = new List<(XElement, CAEXNodeReference)>();
            if (element.IsElementWithPathReference())
            {
                foreach (var name in element.PathReferenceAttributes())
                    if (IsReferenceAttribute(element, name, attributeName) && AddPathReference(element, name) is { } pathReference)
                        added.Add(pathReference);
            }

            if (element.IsElementWithIDReference())
            {
                foreach (var name in element.IDReferenceAttributes())
                    if (IsReferenceAttribute(element, name, attributeName) && AddIDReference(element, name) is { } idReference)
                        added.Add(idReference);
            }

            return added;
        }

        private static bool IsReferenceAttribute(XElement element, string name, string attributeName)
        {
            if (string.IsNullOrEmpty(name) || (attributeName != null && name != attributeName))
                return false;
            return name == "Value"
                   || element.Attribute(name) != null
                   || element.SchemaManager().IsRequiredAttribute(null, element.Name, name);
        }

        private (XElement, CAEXNodeReference)? AddPathReference(XElement element, string attributeName)
        {
            var value = attributeName == "Value" ? element.Value : element.Attribute(attributeName)?.Value;
            var alias = AliasOf(value);
            if (!string.IsNullOrEmpty(alias))
            {
                AddAliasReference(alias, CAEXNode.Identifier.NAME, element, attributeName);
                return null;
            }

            var node = PathNodeOf(element, value, true);
            var reference = new PathReference(element, attributeName);
            node.AddReference(reference);
            Register(element, reference, () => node.DeleteReference(element, attributeName));
            return (node.Element, reference);
        }

        /// <summary>
        /// The reference is kept at the entry of the ID it leads to: for a CAEX 2.15 internal link
        /// the ID of the element before ':', for a mirror attribute the ID of the owner.
        /// </summary>
        private (XElement, CAEXNodeReference)? AddIDReference(XElement element, string attributeName)
        {
            var value = element.Attribute(attributeName)?.Value;
            var alias = AliasOf(value);
            if (!string.IsNullOrEmpty(alias))
            {
                AddAliasReference(alias, CAEXNode.Identifier.ID, element, attributeName);
                return null;
            }

            var id = element.IsInternalLink() && _schema == CAEXDocument.CAEXSchema.CAEX2_15
                ? CAEXPathBuilder.InternalElementIDInInternalLinkReference(value ?? "", out _)
                : element.IDFromReference(attributeName);
            var reference = new IDReference(element, attributeName);
            if (string.IsNullOrWhiteSpace(id))
            {
                _blankIDReferences.Add(reference);
                Register(element, reference, () => _blankIDReferences.Remove(reference));
                return (null, reference);
            }

            var node = IDTable.FindByID(id) ?? IDTable.AddNewNode(id, CAEXNode.Identifier.ID, null);
            node.AddReference(reference);
            Register(element, reference, () => node.DeleteReference(element, attributeName));
            return (node.Element, reference);
        }

        private void AddAliasReference(string alias, CAEXNode.Identifier identifier, XElement element, string attributeName)
        {
            AliasTable.AddAliasReference(alias, identifier, element, attributeName);
            // An equal reference already in the table is kept by AddAliasReference; that one is
            // registered.
            var reference = AliasTable[alias].First(r => r.Element == element && r.ReferenceAttributeName == attributeName);
            Register(element, reference, () => RemoveAliasReference(reference));
        }

        /// <summary>
        /// Removes exactly this reference; its alias is looked up, as it may have been renamed.
        /// </summary>
        private void RemoveAliasReference(AliasReference reference)
        {
            foreach (var (alias, references) in AliasTable)
            {
                if (!references.Remove(reference))
                    continue;
                if (references.Count == 0)
                    AliasTable.Remove(alias);
                return;
            }
        }

        private void Register(XElement element, CAEXNodeReference reference, Action remove)
        {
            if (!_referencesOfElement.TryGetValue(element, out var references))
            {
                references = new List<(CAEXNodeReference, Action)>();
                _referencesOfElement[element] = references;
            }

            references.Add((reference, remove));
        }

        /// <summary>
        /// Takes the path, ID and alias references of the element (or of attributeName only) out
        /// of their tables.
        /// </summary>
        private void RemoveReferences(XElement element, string attributeName)
        {
            if (!_referencesOfElement.TryGetValue(element, out var references))
                return;

            foreach (var entry in references
                         .Where(e => attributeName == null || e.Reference.ReferenceAttributeName == attributeName)
                         .ToList())
            {
                entry.Remove();
                references.Remove(entry);
            }

            if (references.Count == 0)
                _referencesOfElement.Remove(element);
        }

        /// <summary>
        /// The entry of the system unit class or internal element that owns the attribute or
        /// interface; that is where references to it are kept.
        /// </summary>
        private CAEXNode OwnerNode(XElement element)
        {
            var ownerID = Owner(element)?.CAEXIDOfElement();
            return string.IsNullOrEmpty(ownerID) ? null : IDTable.FindByID(ownerID);
        }

        /// <summary>
        /// False when the owning system unit class or internal element has no ID: the IDTable
        /// methods for attributes and interfaces cannot look such an owner up.
        /// </summary>
        private static bool OwnerHasID(XElement element)
        {
            var owner = Owner(element);
            return owner == null || owner.Attribute("ID") != null;
        }

        private static XElement Owner(XElement element)
        {
            return element.Ancestors().FirstOrDefault(a => a.IsSystemUnitClass() || a.IsInternalElement());
        }

        private string AliasOf(string value)
        {
            return string.IsNullOrEmpty(value) ? null : CAEXPathBuilder.AliasFromReference(value, _schema);
        }

        private static string IDKey(string id)
        {
            return string.IsNullOrWhiteSpace(id) ? " " : id;
        }

        /// <summary>
        /// The kind of reference an element holds.
        /// </summary>
        internal enum ReferenceTypeEnum
        {
            PathReference,
            IDReference,
            AliasReference,
            NameReference
        }
    }
}
