/*
 * Keeps a tree of CAEX nodes keyed by name, one table level per path segment, and answers path
 * lookups, reference queries and rename or delete updates over it. Paths are split into name parts
 * using the document's schema, or CAEX 2.15 when no document is attached. The recursive indexer
 * walks one part per level through each node's child table. Adding a path creates any missing
 * parents. Delete and UpdatedPathReferences split the node matching a given XElement out of its
 * key.
 */
using Valberio.Engine.Resources;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Valberio.Engine.Xml.Extensions;
using System.Xml.Linq;
using static Valberio.Engine.Services.Lookup.LookupTables;
using Valberio.Engine.Services.Interfaces;

namespace Valberio.Engine.Services.Lookup
{
    internal class ClassTable : CAEXNodeTable
    {
        #region Constructors
        /// <summary>
        /// The document may be null; path splitting then falls back to the CAEX 2.15 schema.
        /// </summary>
        public ClassTable(CAEXDocument? document) : base(document) { }
        internal ClassTable() : this(null as CAEXDocument) { }
        #endregion

        #region Internal members
        internal IEnumerable<CAEXNodeReference> AllPathReferences
        {
            // Lazily flattens each top-level node's own and descendant path references, so the
            // result reflects the table when it is enumerated.
            get { return Values.SelectMany(c => c.SelfAndDescendantPathReferences); }
        }

        /// <summary>
        /// Creates a node for each missing segment and returns the node of the last one; only that
        /// node gets xElement, created parents get null. For "Lib/A/B" with only "Lib" present, the
        /// recursive call adds A with no element, then B is added under it.
        /// </summary>
        internal CAEXNode AddPathElement(string path, XElement? xElement)
        {
            var PathParts = CAEXPathBuilder.PathNameArray(path, Document?.Schema ?? CAEXDocument.CAEXSchema.CAEX2_15, false);
            // All parts but the last; empty for a single-segment path, which then becomes a
            // top-level node.
            var ParentPathArray = PathParts[..^1];

            if (ParentPathArray.Length > 0)
            {
                if (this[ParentPathArray, 0] is not { } ParentNode)
                    ParentNode = AddPathElement(string.Join(@"/", ParentPathArray), null);

                return ParentNode.AddNewChildNode(PathParts[^1], CAEXNode.Identifier.NAME, xElement);
            }

            return AddNewNode(PathParts[^1], CAEXNode.Identifier.NAME, xElement);
        }

        /// <summary>
        /// Walks each top-level node and then, recursively, its child table, yielding every element
        /// that wraps as a class with a base class reference; a parent comes before its
        /// descendants.
        /// </summary>
        internal IEnumerable<IClassWithBaseClassReference> AllClasses()
        {
            var Classes = Enumerable.Empty<IClassWithBaseClassReference>();

            foreach (var Value in Values)
            {
                if (Value.Element.CreateCAEXWrapper() is IClassWithBaseClassReference ClassReference)
                    Classes = Classes.Concat([ClassReference]);

                Classes = Classes.Concat(Value.Children?.AllClasses() ?? []);
            }

            return Classes;
        }

        /// <summary>
        /// Builds a lookup from node name to a Name-attribute reference for each node whose element
        /// is the root of caexRoot or lies below it; nodes without an element are skipped.
        /// </summary>
        internal ILookup<string,ICAEXReference> AllClasses(CAEXBasicObject caexRoot)
        {
            var root = Root(caexRoot);

            return this.NodeGroups(null, CAEXNode.Identifier.NAME)
                .Select(n => (n.Key, n.Value.Where(v => v.Element != null && IsDescendant(v.Element,root,true))
                                            .Select(e => new ReferenceElement(e.Element,"Name"))))
                .SelectMany(descendant => descendant.Item2, (descendant,element) => (descendant.Item1, element))
                .ToLookup( p => p.Item1, p => p.element as ICAEXReference );
        }

        internal IEnumerable<ICAEXReference> AllPathReferencesToObject(CAEXObject caexObject)
        {
            var node = FindByPath(caexObject.CAEXPath());
            if(node == null) return [];
            return node.PathReferences;
        }


        /// <summary>
        /// Tries a direct path lookup first, then scans only the top-level entries for a reference
        /// held by this exact XElement instance under attributeName. An entry matches only when
        /// that reference's name differs from the entry's key.
        /// </summary>
        internal CAEXNode? FindByReference(string path, XElement xElement, string attributeName)
        {
            if (FindByPath(path) is { } node)
                return node;

            // Search all the nodes for a reverse reference to this path.
            foreach (var entry in this)
            {
                if (entry.Value.PathReferences.FirstOrDefault(r => r.ReferenceAttributeName == attributeName && ReferenceEquals(r.Element, xElement)) is { } reference)
                    if (reference.ReferenceName != entry.Key)
                        return entry.Value;
            }

            return null;
        }

        /// <summary>
        /// Removes the node matching xElement at the path in pathParts, one part per recursion
        /// level; pathParts must hold at least one part. With parts left over, it descends into the
        /// children of every node under the first part.
        /// </summary>
        internal void Delete(XElement xElement, string[] pathParts)
        {
            var RestArray = pathParts.Skip(1).ToArray();

            if (TryGetValue(pathParts[0], out var Value))
            {
                if (RestArray.Length == 0)
                {
                    var UntouchedNodesMatch = Value.GetUpdatedNode(xElement, CAEXNode.Identifier.NAME, out var NewNode);

                    UntouchedNodesMatch?.UpdatePathReferences(null, null);

                    // A null NewNode means nothing is left under the key, so the key is removed;
                    // otherwise the remainder replaces it.
                    if (NewNode is null)
                    {
                        Remove(pathParts[0]);

                        // A removed node that elements still refer to goes into the shared static
                        // list.
                        if (UntouchedNodesMatch?.ElementReferences?.Any() == true)
                            DeletedNodesWithReference.Add(UntouchedNodesMatch);
                    }
                    else
                        this[pathParts[0]] = NewNode;
                }
                else
                {
                    foreach (var Node in Value.AllNodes(CAEXNode.Identifier.NAME))
                        Node.Children?.Delete(xElement, RestArray);
                }
            }
        }

        internal IEnumerable<CAEXReference> DescendantPathReferencesToPath(CAEXBasicObject caexRoot,string classPath, string elementName, bool onlyClasses)
        {
            var root = Root(caexRoot);
            return this.PathReferencesToPathByFilter(classPath, elementName, onlyClasses)
                .Where(e => IsDescendant(e.Element,root,true));
        }

        internal IEnumerable<CAEXNodeReference> FilteredPathReferences(Func<XElement?, bool> predicate)
        {
            return AllPathReferences.Where(p => predicate(p.Element));
        }

        /// <summary>
        /// Maps a reference value to a lookup path. A value equal to the parent's name, when the
        /// parent is a CAEX class, becomes the parent's full path. A blank value becomes a single
        /// space, the same key FindByPath uses for blank paths.
        /// </summary>
        internal static string GetPath(XElement xElement, string value)
        {
            if (!string.IsNullOrEmpty(value) && value == xElement.Parent?.CAEXNameOfElement() && xElement.Parent?.IsCAEXClass() == true)
                return xElement.Parent.CAEXPath();

            return string.IsNullOrWhiteSpace(value) ? @" " : value;
        }

        internal CAEXNode? FindByPath(string caexPath)
        {
            if (string.IsNullOrWhiteSpace(caexPath))
                caexPath = " ";

            var pathParts = CAEXPathBuilder.PathNameArray(caexPath, Document?.Schema ?? CAEXDocument.CAEXSchema.CAEX2_15, false);

            return this[pathParts, 0];
        }

        /// <summary>
        /// Access a CAEX node by the parts of its path. This is a recursive method that looks for the sub-nodes by the supplied path parts.
        /// </summary>
        /// <param name="pathParts">The supplied path parts</param>
        /// <param name="index">The index of the path part at which this recursion of the method is looking for a node in the dictionaries</param>
        internal new CAEXNode? this[string[] pathParts, int index]
        {
            // Hides the base indexer and returns null as soon as a part has no key at its level;
            // pathParts must have an element at index. For [A,B], A is found here and B is looked
            // up in A's child table.
            get
            {
                if (TryGetValue(pathParts[index], out var Node))
                    return index + 1 == pathParts.Length ? Node : Node.Children?[pathParts, index + 1];

                return null;
            }
        }

        /// <summary>
        /// Only references whose element lies under the document root of caexObject pass;
        /// includeSelf decides whether the root counts. A non-empty elementName adds a name check.
        /// </summary>
        internal IEnumerable<CAEXNodeReference> PathReferencesByFilter(CAEXBasicObject caexObject, string elementName, bool includeSelf)
        {
            var docRoot = Root(caexObject);

            if (!string.IsNullOrEmpty(elementName))
                return FilteredPathReferences(e => IsDescendantWithName(e, docRoot, elementName, includeSelf));

            return FilteredPathReferences(e => IsDescendant(e, docRoot, includeSelf));
        }

        internal IEnumerable<CAEXReference> PathReferencesToPathByFilter(string classPath, string elementName, bool onlyClasses)
        {
            var node = this[CAEXPathBuilder.PathNameArray(classPath, Document?.Schema ?? CAEXDocument.CAEXSchema.CAEX2_15, false), 0];

            // Because && binds tighter than ||, a non-empty elementName rejects the node only when
            // its element's local name differs. A node with no element then yields nothing.
            if (node == null || !string.IsNullOrEmpty(elementName) && node.Element?.Name.LocalName != elementName)
                return [];

            if (onlyClasses)
                return node.PathReferences.Where(r => r.Element is { } element && element.IsCAEXClass());

            return node.PathReferences;
        }

        /// <summary>
        /// This method first searches for the node that is referenced by the given path. It then searches for all the nodes that have the element name if it is given.
        /// When the flag <paramref name="onlyClasses"/> is set,
        /// The method then searches recursively down for each node that is a CAEXClass and has the same element name for all of its references.
        /// </summary>
        /// <param name="classPath">The CAEX path that is being referenced.</param>
        /// <param name="elementName">The name of the element that is referencing the path.</param>
        /// <param name="onlyClasses">Attempt to recursively search for references that are classes.</param>
        /// <returns>All the references found</returns>
        internal IEnumerable<CAEXBasicObject> AllClassReferencesDeep(string classPath, string elementName, bool onlyClasses)
        {
            var ReferencesByPathAndType = PathReferencesToPathByFilter(classPath,elementName, onlyClasses)
                .Select(r => r.CaexObject) ?? []; // The objects that have an explicit reference

            foreach (var ReferenceObject in ReferencesByPathAndType)
                if (!(ReferenceObject is not IClassWithBaseClassReference && onlyClasses))
                {
                    if (ReferenceObject is IClassWithBaseClassReference RefClass)
                        ReferencesByPathAndType = ReferencesByPathAndType.Concat(AllClassReferencesDeep(RefClass.CAEXPath(), elementName, onlyClasses));
                }

            return ReferencesByPathAndType;
        }

        #region Move to Nodes
        /// <summary>
        /// Moves the node matching xElement from oldName to newName. The remainder stays under
        /// oldName, or the key is dropped when nothing remains. The moved node is then added under
        /// newName and its references are rewritten. Does nothing when oldName is absent.
        /// </summary>
        internal void UpdatedPathReferences(string oldName, string newName,XElement xElement)
        {
            if (!TryGetValue(oldName, out var currentNode))
                return;

            // The node that doesn't match oldPath
            var UntouchedNodesMatch = currentNode.GetUpdatedNode(xElement, CAEXNode.Identifier.NAME, out var NewNode);

            // Remove the old name from the reference.
            if (NewNode is not null)
                this[oldName] = NewNode;
            else
                Remove(oldName);

            if(UntouchedNodesMatch is not null)
            {
                AddNode(newName, CAEXNode.Identifier.NAME, ref UntouchedNodesMatch);

                UntouchedNodesMatch.UpdatePathReferences(oldName, newName);
            }
        }
        #endregion Move to Nodes
        #endregion Internal members
        #region private members
        /// <summary>
        /// Static and shared by all tables; Delete appends removed nodes that still have element
        /// references.
        /// </summary>
        internal static List<CAEXNode> DeletedNodesWithReference = [];
        #endregion private members
    }
}
