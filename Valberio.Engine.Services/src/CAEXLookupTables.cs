/*
 * Keeps four lazily created lookup tables over one CAEX XML tree: an ID table keyed by normalized
 * GUIDs, a path table keyed by split CAEX paths, a name table keyed by names, and an alias table
 * keyed by aliases of external references. AddElementAndDescendants registers elements that hold
 * IDs or paths, and elements whose attributes point at others; RemoveElementAndDescendants undoes
 * that. Reference edits arrive in pairs: OnChangingReference removes the key of the old value and
 * OnChangedReference adds the key of the new one, while Update re-keys an element whose own ID,
 * path, alias or name changed. After a table change the LookupService gets OnReferenceUpdate for
 * the referencing element and, when it differs, for the referenced element. The Find methods
 * flatten a table into an ILookup of ICAEXReference, narrowed to descendants of the given object
 * unless that object is a CAEXFileType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Commands;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Services.VALBERIO;
using Valberio.Engine.Services.Interfaces;
using Valberio.Engine.Xml.Extensions;
using CAEXBasicObjectExtensions = Valberio.Engine.CAEX.Extensions.CAEXBasicObjectExtensions;
using static Valberio.Engine.CAEX.Extensions.CAEXPathBuilder;
using static Valberio.Engine.CAEX.Extensions.StringExtensions;
using static Valberio.Engine.Xml.Extensions.XmlCAEXAttributes;
using static Valberio.Engine.Xml.Extensions.XmlCAEXSchema;

//// ReSharper disable ArrangeBraces_foreach
//// ReSharper disable ForCanBeConvertedToForeach
//// ReSharper disable ArrangeMethodOrOperatorBody
//// ReSharper disable MergeIntoPattern
//// ReSharper disable MergeSequentialChecks
namespace Valberio.Engine.Services
{
  /// <summary>
  /// One instance serves one root element; all four tables start as null and are created on first
  /// access through their properties.
  /// </summary>
  internal class CAEXLookupTables : ITable
  {
    /// <summary>
    /// IDReferenceKey stores a reference here when it is non-empty but does not normalize to a
    /// GUID; IsSpecialRefKey maps it to "" in the Find results.
    /// </summary>
    internal const string INVALIDREF = "#INVALIDREF#"; // key to use in reference tables for all invalid references
    /// <summary>
    /// IDKeyFromValue uses this for elements whose ID does not normalize to a GUID, and
    /// PathKeyFromElement uses it for elements without a path; the Find methods turn it into "".
    /// </summary>
    internal const string NOKEY = "#NOKEY#"; // key to use in reference tables for CAEXNode without reference to resolve
    /// <summary>
    /// NoReferenceKey returns this when a reference value is empty but the attribute exists or the
    /// schema requires it, so such references are still tracked under one shared key.
    /// </summary>
    internal const string NOREF = "#NOREF#"; // key to use in reference tables for CAEXNode without valid reference information

    /// <summary>
    /// Read once from the root and used wherever reference strings are split into path parts.
    /// </summary>
    private readonly CAEXDocument.CAEXSchema _schema;
    private readonly LookupService _lookupService;

    /// <summary>
    /// The backing fields stay null until the matching property is first read, which is why
    /// ClearTables uses null-conditional calls.
    /// </summary>
    private CAEXReferenceTable _aliasTable;
    private IDReferenceTable _iDTable;
    private CAEXNameReferenceTable _nameTable;
    private CAEXPathReferenceTable _pathTable;

    internal CAEXLookupTables(LookupService lookupService, XElement root)
    {
      Root = root;
      _schema = root.CAEXSchema();
      _lookupService = lookupService;
    }

    /// <summary>
    /// Empties only tables that already exist and keeps the table objects, so later reads through
    /// the properties do not allocate again.
    /// </summary>
    public void ClearTables()
    {
      _aliasTable?.Clear();
      _iDTable?.Clear();
      _pathTable?.Clear();
      _nameTable?.Clear();
    }

    internal CAEXReferenceTable AliasTable => _aliasTable ?? (_aliasTable = new CAEXReferenceTable());

    private IDReferenceTable IDTable => _iDTable ?? (_iDTable = new IDReferenceTable());

    private CAEXNameReferenceTable NameTable => _nameTable ?? (_nameTable = new CAEXNameReferenceTable());

    private CAEXPathReferenceTable PathTable => _pathTable ?? (_pathTable = new CAEXPathReferenceTable());

    private XElement Root { get; }

    /// <summary>
    /// Walks the element and every descendant in document order; one node can land in several
    /// tables if it is a named class, holds an ID and carries references at the same time.
    /// </summary>
    internal void AddElementAndDescendants(LookupService service, XElement element)
    {
      foreach (var node in element.DescendantsAndSelf())
      {
        // Only CAEX class elements with a non-empty name get a path-table entry, keyed by their
        // CAEX path split with the document schema.
        if (node.IsCAEXClass() && !string.IsNullOrEmpty(node.CAEXNameOfElement()))
          PathTable.AddElement(node.CAEXPath().PathNameArray(_schema), node);

        if (node.IsElementWithPathReference())
          AddWithPathReference(service, node);

        if (node.IsElementWithID())
          AddWithID(node);

        if (node.IsElementWithIDReference())
          AddWithIDReference(service, node);

        if (node.IsElementWithNameReference())
          AddWithNameReference(service, node);
      }
    }

    /// <summary>
    /// Files the node under its normalized ID, or NOKEY, and then looks for attributes in every
    /// alias table of the lookup service whose value ends with that key. Each match is attached to
    /// the node's collection, so alias references that were read before this node existed now
    /// resolve to it.
    /// </summary>
    internal void AddWithID(XElement node)
    {
      var key = IDKeyFromElement(node);

      var nodeList = IDTable.AddElement(key, node);

      // this node may has been referenced due to an xlink:href attribute in a referenced external file
      foreach (var item in _lookupService.GetAliasTables())
      {
        foreach (var pair in item)
        {
          foreach (var obj in pair.Value.ElementReferences)
          {
            var attribute = obj as XAttribute;
            if (attribute != null && attribute.Value.EndsWith(key))
              nodeList.Add(obj, true);
          }
        }
      }
    }

    /// <summary>
    /// For each ID reference attribute of the node, ActionWithIDReference picks the key and the
    /// table (ID table or alias table); this lambda adds the reference and notifies the service.
    /// </summary>
    internal void AddWithIDReference(LookupService service, XElement node)
    {

      ActionWithIDReference(node, (key, attribute, table) =>
      {
        // use AliasReferenceKey here because normal IDTable doesn't  contains aliases
        NodeCollection nodeList = table.AddReference(key, attribute);
        service.OnReferenceUpdate(node, attribute, attribute?.Value);
        // nodeList.Element is the referenced element; the second notification is skipped when the
        // node references itself so the service is not told twice.
        if (nodeList != null && !ReferenceEquals(nodeList.Element, node))
        {
          // this node may be part of a referenced external file, for which a concete reference is not yet available and it is referenced as wildcard (e.g. myfolder/*)
          service.OnReferenceUpdate(nodeList.Element, attribute, attribute?.Value);
        }
        return nodeList;
      }, add: true);
    }

    /// <summary>
    /// Name references are added once per key that ActionWithNameReference produces, which for
    /// non-internal-link nodes means once per path part.
    /// </summary>
    internal void AddWithNameReference(LookupService service, XElement node)
    {
      ActionWithNameReference(node, (key, attribute, table) =>
      {
        NodeCollection nodeList = table.AddReference(key, attribute);
        service.OnReferenceUpdate(node, attribute, attribute?.Value);
        return nodeList;
      });
    }

    /// <summary>
    /// ActionWithPathReference passes a table only for alias references; those are filed under the
    /// trimmed alias in path[0] and return without notifying the service.
    /// </summary>
    internal void AddWithPathReference(LookupService service, XElement node)
    {
      ActionWithPathReference(node, (key, path, attribute, table) =>
      {
        if (table != null)
          return AliasTable.AddReference(path[0], attribute);
        // path is null only when the reference value was empty; the key then is NOREF, because an
        // empty key never reaches this lambda.
        NodeCollection nodeList = path == null
          ? PathTable.AddReference(key, attribute)
          : PathTable.AddReference(path, attribute);
        // attribute may be an XElement for CAEX attributes whose value is element text; the
        // Value() extension reads either kind.
        service.OnReferenceUpdate(node, attribute, attribute != null ? attribute.Value() : null);
        return nodeList;
      });
    }

    /// <summary>
    /// Picks ID-table entries with at least one internal link attribute among their references and
    /// yields the referenced element. For an external interface it yields the nearest
    /// SystemUnitClass or InternalElement ancestor instead, which is null if there is none. As an
    /// iterator it reads the ID table only while the caller enumerates.
    /// </summary>
    internal IEnumerable<XElement> ElementsWithInternalLinkRelations()
    {
      var contentList =
        from p in IDTable
        where p.Value.ElementReferences.Any(o =>
        {
          var attribute = o as XAttribute;
          return attribute != null && attribute.IsInternalLinkAttribute();
        })
        select p;

      foreach (var idPair in contentList)
      {
        var element = idPair.Value.Element;

        // A key can hold references without a registered element, for example a reference to an ID
        // not loaded yet.
        if (element != null)  // may not always exist
        {
          // internal interface belong to higher element
          if (element.IsExternalInterface())
            yield return element.Ancestors().FirstOrDefault(e => e.IsSystemUnitClass() || e.IsInternalElement());
          else
            yield return element;
        }
      }
    }

    /// <summary>
    /// Groups the path-table elements by their CAEX path string and wraps each with its own tag
    /// name; any object other than the file narrows the result to descendants of its node.
    /// </summary>
    internal ILookup<string, ICAEXReference> FindAllElementsIdentifiedByCAEXPath(CAEXBasicObject caexObject)
    {
      if (caexObject is CAEXFileType)
        return PathTable.AllElementsWithPath().ToLookup(pair => pair.CAEXPath(), pair => (ICAEXReference)new ReferenceElement(pair, pair.Name.LocalName));
      else
        return PathTable.AllElementsWithPath().Where(el => el.IsDescendant(caexObject.Node)).ToLookup(pair => pair.CAEXPath(), pair => (ICAEXReference)new ReferenceElement(pair, pair.Name.LocalName));
    }

    /// <summary>
    /// Flattens the alias table into (key, attribute) pairs with NOKEY shown as "", and wraps the
    /// attribute's owner element with the attribute name. The elementName filter, which matches the
    /// owner's local name, is applied only when the whole file is queried.
    /// </summary>
    internal ILookup<string, ICAEXReference> FindAllElementsWithAliasReference(CAEXBasicObject caexObject, string elementName = "")
    {
      if (caexObject is CAEXFileType)
        if (string.IsNullOrEmpty(elementName))
          return AliasTable.SelectMany(p => p.Value.ElementReferences.Select(x => new { Key = (p.Key == NOKEY ? "" : p.Key), Value = x })).ToLookup(pair => pair.Key, pair => (ICAEXReference)new ReferenceElement(pair.Value.Parent, pair.Value.Name()));
        else
          return AliasTable.SelectMany(p => p.Value.ElementReferences.Where(r => r.Parent.Name.LocalName == elementName).Select(x => new { Key = (p.Key == NOKEY ? "" : p.Key), Value = x })).ToLookup(pair => pair.Key, pair => (ICAEXReference)new ReferenceElement(pair.Value.Parent, pair.Value.Name()));
      else
        return AliasTable.SelectMany(p => p.Value.ElementReferences.Select(x => new { Key = (p.Key == NOKEY ? "" : p.Key), Value = x })).Where(v => v.Value.Parent.IsDescendant(caexObject.Node)).ToLookup(pair => pair.Key, pair => (ICAEXReference)new ReferenceElement(pair.Value.Parent, pair.Value.Name()));
    }

    /// <summary>
    /// Alias references are split by IsIdReference on the attribute name and its owner; this method
    /// returns the non-ID part and the next one the ID part, so together they cover the alias table
    /// once.
    /// </summary>
    internal IEnumerable<XObject> AllElementsWithPathReferenceContainingAlias()
    {
      return AliasTable.SelectMany(p => p.Value.ElementReferences).Where(e => !IsIdReference(e.Name(), e.Parent));
    }

    internal IEnumerable<XObject> AllElementsWithIDReferenceContainingAlias()
    {
      return AliasTable.SelectMany(p => p.Value.ElementReferences).Where(e => IsIdReference(e.Name(), e.Parent));
    }

    /// <summary>
    /// Merges path-table references with the non-ID alias references. The lookup key is the
    /// reference value itself, not the table key, and values starting with NOREF or INVALIDREF
    /// become "". includeSelf also keeps references held directly by the object's own node.
    /// </summary>
    internal ILookup<string, ICAEXReference> FindAllElementsWithCAEXPathReference(CAEXBasicObject caexObject, bool includeSelf = false)
    {
      var aliasReferences = AllElementsWithPathReferenceContainingAlias();
      if (caexObject is CAEXFileType)
        return PathTable.AllElementsWithPathRefs().Concat(aliasReferences).ToLookup(pair => IsSpecialRefKey(pair.Value()) ? "" : pair.Value(), pair => (ICAEXReference)new ReferenceElement(pair.Parent, pair.Name()));
      else if (includeSelf)
        return PathTable.AllElementsWithPathRefs().Concat(aliasReferences).Where(p => ReferenceEquals(p.Parent, caexObject.Node) || p.Parent.IsDescendant(caexObject.Node)).ToLookup(
          pair => IsSpecialRefKey(pair.Value()) ? "" : pair.Value(), pair => (ICAEXReference)new ReferenceElement(pair.Parent, pair.Name()));
      else
        return PathTable.AllElementsWithPathRefs().Concat(aliasReferences).Where(p => p.Parent.IsDescendant(caexObject.Node)).ToLookup(
          pair => IsSpecialRefKey(pair.Value()) ? "" : pair.Value(), pair => (ICAEXReference)new ReferenceElement(pair.Parent, pair.Name()));
    }

    /// <summary>
    /// Keys here are table keys, the normalized GUIDs, with the special reference keys mapped to
    /// "".
    /// </summary>
    internal ILookup<string, ICAEXReference> FindAllElementsWithIDReference(CAEXBasicObject caexObject)
    {
      if (caexObject is CAEXFileType)
        return IDTable.SelectMany(p => p.Value.ElementReferences.Select(x => new { Key = (IsSpecialRefKey(p.Key) ? "" : p.Key), Value = x })).ToLookup(pair => pair.Key, pair => (ICAEXReference)new ReferenceElement(pair.Value.Parent, pair.Value.Name()));

      return IDTable.SelectMany(p => p.Value.ElementReferences.Select(x => new { Key = (IsSpecialRefKey(p.Key) ? "" : p.Key), Value = x })).Where(v => v.Value.Parent.IsDescendant(caexObject.Node)).ToLookup(pair => pair.Key, pair => (ICAEXReference)new ReferenceElement(pair.Value.Parent, pair.Value.Name()));
    }

    /// <summary>
    /// Lists the elements that hold IDs, each paired with the attribute name "ID"; unlike the
    /// reference queries, the descendant filter tests the parent of the ID-holding element.
    /// </summary>
    internal ILookup<string, ICAEXReference> FindAllElementsWithIDs(CAEXBasicObject caexObject)
    {
      if (caexObject is CAEXFileType)
        return IDTable.SelectMany(p => p.Value.Elements.Select(x => new { Key = (p.Key == NOKEY ? "" : p.Key), Value = x })).ToLookup(pair => pair.Key, pair => (ICAEXReference)new ReferenceElement(pair.Value, "ID"));

      return IDTable.SelectMany(p => p.Value.Elements.Select(x => new { Key = (p.Key == NOKEY ? "" : p.Key), Value = x })).Where(v => v.Value.Parent.IsDescendant(caexObject.Node)).ToLookup(pair => pair.Key, pair => (ICAEXReference)new ReferenceElement(pair.Value, "ID"));
    }

    /// <summary>
    /// Same flattening as the ID reference query, applied to the name table.
    /// </summary>
    internal ILookup<string, ICAEXReference> FindAllElementsWithNameReference(CAEXBasicObject caexObject)
    {
      if (caexObject is CAEXFileType)
        return NameTable.SelectMany(p => p.Value.ElementReferences.Select(x => new { Key = (IsSpecialRefKey(p.Key) ? "" : p.Key), Value = x })).ToLookup(pair => pair.Key, pair => (ICAEXReference)new ReferenceElement(pair.Value.Parent, pair.Value.Name()));

      return NameTable.SelectMany(p => p.Value.ElementReferences.Select(x => new { Key = (IsSpecialRefKey(p.Key) ? "" : p.Key), Value = x })).Where(v => v.Value.Parent.IsDescendant(caexObject.Node)).ToLookup(pair => pair.Key, pair => (ICAEXReference)new ReferenceElement(pair.Value.Parent, pair.Value.Name()));
    }

    internal NodeCollection FindNodeListWithAlias(string alias)
    {
      return AliasTable[alias];
    }

    /// <summary>
    /// Returns null for a null or empty id. An id carrying an alias is looked up in the alias table
    /// under its trimmed alias. Otherwise it is looked up under the normalized GUID.
    /// </summary>
    internal NodeCollection FindNodeListWithID(string id, out bool isAlias)
    {
      isAlias = false;
      if (string.IsNullOrEmpty(id))
        return null;

      if (!id.IsReferenceWithAlias(_schema))
        return IDTable[id.NormalizedGUID()];

      isAlias = true;
      // The path-splitting overload returns the first part with its trailing '@' removed; only
      // that alias is used as the key and the rest of the id is ignored here.
      return AliasTable[AliasReferenceKey(id, out _)];
    }

    /// <summary>
    /// Splits the path with the document schema. If the first part is not an alias, the whole part
    /// array is looked up from index 0; otherwise the alias table is used. For example, a first
    /// part "Lib@" is looked up as "Lib".
    /// </summary>
    internal NodeCollection FindNodeListWithPath(string path, out bool isAlias)
    {
      isAlias = false;
      string[] pathParts;
      if (AliasReferenceKey(path, out pathParts) == null)
        return PathTable[pathParts, 0];

      isAlias = true;
      return AliasTable[pathParts[0]];
    }

    /// <summary>
    /// For each ID entry referenced by an internal link, yields the target if it is an external
    /// interface. Otherwise it takes each interface reference that splits into exactly two parts
    /// under CAEX 3.0 rules and yields the target's ExternalInterface child named by the second
    /// part. Duplicates are not removed, so an interface named by several links appears several
    /// times.
    /// </summary>
    internal IEnumerable<XElement> InterfacesWithInternalLinkRelations()
    {
      var contentList =
        from p in IDTable
        where p.Value.ElementReferences.Any(o =>
        {
          var attribute = o as XAttribute;
          return attribute != null && attribute.IsInternalLinkAttribute();
        })
        select p;

      foreach (var idPair in contentList)
      {
        var element = idPair.Value.Element;
        if (element != null) // may not always exist
        {
          if (element.IsExternalInterface())
            yield return element;
          else
          {


            // find all elements referencing par of path
            var nameInterfaceList =
              from elementReference in idPair.Value.ElementReferences
              where elementReference is XAttribute attribute && attribute.Value.IsInterfaceReference()
              let pathParts = PathNameArray(elementReference.Value(), CAEXDocument.CAEXSchema.CAEX3_0)
              where pathParts.Length == 2
              let nameInterface = element.Elements(element.XName("ExternalInterface")).FirstOrDefault(n => n.CAEXNameOfElement() == pathParts[1])
              where nameInterface != null
              select nameInterface;

            foreach (var nameInterface in nameInterfaceList)
            {
              yield return nameInterface;
            }
          }
        }
      }
    }

    /// <summary>
    /// Runs after a reference value has changed and files the key of the new value. element is the
    /// owner of the changed attribute when there is one, else the changed element itself, and it is
    /// the first element the service is told about.
    /// </summary>
    internal void OnChangedReference(LookupService service, CAEXElementChangeEventArgs changeInfo, CAEXElementChangeMode changeMode)
    {
      string key;
      NodeCollection nodeList = null;
      bool changed = false;
      var element = changeInfo.CAEXAttribute != null
        ? changeInfo.CAEXAttribute.Parent
        : changeInfo.CAEXElement;
      switch (changeMode)
      {
        case CAEXElementChangeMode.IDReferenceChanged:
          // The ID case also needs IsIdReference, because attributes such as RefBaseClassPath
          // count as ID references only on some element kinds.
          if (changeInfo.CAEXElement != null && changeInfo.CAEXElement.IsElementWithIDReference() &&
        IsIdReference(changeInfo.CAEXAttributeName, changeInfo.CAEXElement))
          {
            // An empty NewValue gives NOREF or ""; an empty key adds nothing and sets no change
            // flag.
            key = IDKeyFromReference((string)changeInfo.NewValue, changeInfo.CAEXAttribute, changeInfo.CAEXAttributeName,
              changeInfo.CAEXElement, out var table, out var isAlias);
            if (!string.IsNullOrEmpty(key))
            {
              // An alias reference is also filed in the lookup tables of the document that the
              // alias points to.
              if (isAlias)
                UpdateAliasReference(changeInfo.CAEXElement, changeInfo.CAEXAttribute,
                  (string)changeInfo.NewValue, changeInfo.CAEXAttributeName, true);
              nodeList = table.AddReference(key, changeInfo.CAEXAttribute);
              changed = true;
            }
          }
          break;
        case CAEXElementChangeMode.NameReferenceChanged:
          if (changeInfo.CAEXElement != null && changeInfo.CAEXElement.IsElementWithNameReference())
          {
            key = NameKeyFromReference((string)changeInfo.NewValue, changeInfo.CAEXAttribute, changeInfo.CAEXAttributeName,
              changeInfo.CAEXElement, out var _, out var table);
            if (!string.IsNullOrEmpty(key))
            {
              nodeList = table.AddReference(key, changeInfo.CAEXAttribute);
              changed = true;
            }
          }
          break;
        case CAEXElementChangeMode.PathReferenceChanged:
          if (changeInfo.CAEXElement != null && changeInfo.CAEXElement.IsElementWithPathReference())
          {
            key = PathKeyFromReference((string)changeInfo.NewValue, changeInfo.CAEXAttribute, changeInfo.CAEXAttributeName,
              changeInfo.CAEXElement, out var isAlias, out var pathParts);
            // For an alias reference the key is the trimmed alias; otherwise pathParts decide
            // between the single-key and the part-array entry.
            if (isAlias)
            {
              AliasTable.AddReference(key, changeInfo.CAEXAttribute);
              changed = true;
            }
            else if (pathParts == null)
            {
              nodeList = PathTable.AddReference(key, changeInfo.CAEXAttribute);
              changed = true;
            }
            else
            {
              nodeList = PathTable.AddReference(pathParts, changeInfo.CAEXAttribute);
              changed = true;
            }

            // changed parent element of attribute/element maybe member(s) of a name reference -> add reference to that node and later on remove from different
            if (element != null)
            {
              // The owner's subtree is scanned again for name references, because a path change
              // can change which nodes those names resolve to.
              foreach (var node in element.DescendantsAndSelf())
              {
                if (node.IsElementWithNameReference())
                {
                  AddWithNameReference(service, node);
                  changed = true;
                }
              }
            }
          }
          break;
      }

      // When no table changed, the service is not notified.
      if (!changed)
        return;

      service.OnReferenceUpdate(element, changeInfo.CAEXAttribute, changeInfo.NewValue?.ToString());
      if (nodeList != null && !ReferenceEquals(element, nodeList.Element))
      {
        service.OnReferenceUpdate(nodeList.Element, changeInfo.CAEXAttribute, changeInfo.NewValue?.ToString());
      }
    }

    /// <summary>
    /// Runs before a reference value changes and removes the key that the old value produced.
    /// Unlike the changed handler it does not check IsIdReference and always notifies the service,
    /// passing the new value.
    /// </summary>
    internal void OnChangingReference(LookupService service, CAEXElementChangeEventArgs changeInfo, CAEXElementChangeMode changeMode)
    {
      string key;
      NodeCollection nodeList = null;
      var element = changeInfo.CAEXAttribute != null
        ? changeInfo.CAEXAttribute.Parent
        : changeInfo.CAEXElement;
      switch (changeMode)
      {
        case CAEXElementChangeMode.IDReferenceWillChange:
          key = IDKeyFromReference((string)changeInfo.OldValue, changeInfo.CAEXAttribute, changeInfo.CAEXAttributeName,
            changeInfo.CAEXElement, out var idDict, out var isAlias);
          if (!string.IsNullOrEmpty(key))
          {
            if (isAlias)
              UpdateAliasReference(changeInfo.CAEXElement, changeInfo.CAEXAttribute,
                (string)changeInfo.OldValue, changeInfo.CAEXAttributeName, false);
            nodeList = idDict.RemoveReference(key, changeInfo.CAEXAttribute);
          }
          break;
        case CAEXElementChangeMode.NameReferenceWillChange:
          key = NameKeyFromReference((string)changeInfo.OldValue, changeInfo.CAEXAttribute, changeInfo.CAEXAttributeName,
            changeInfo.CAEXElement, out var _, out var nameDict);
          if (!string.IsNullOrEmpty(key))
            nodeList = nameDict.RemoveReference(key, changeInfo.CAEXAttribute);
          break;
        case CAEXElementChangeMode.PathReferenceWillChange:
          key = PathKeyFromReference((string)changeInfo.OldValue, changeInfo.CAEXAttribute, changeInfo.CAEXAttributeName,
            changeInfo.CAEXElement, out isAlias, out var pathParts);
          if (isAlias)
            nodeList = AliasTable.RemoveReference(key, changeInfo.CAEXAttribute);
          else if (pathParts == null)
            nodeList = PathTable.RemoveReference(key, changeInfo.CAEXAttribute);
          else
            nodeList = PathTable.RemoveReference(pathParts, changeInfo.CAEXAttribute);
          break;
      }

      service.OnReferenceUpdate(element, changeInfo.CAEXAttribute, changeInfo.NewValue?.ToString());
      if (nodeList != null && !ReferenceEquals(nodeList.Element, element))
      {
        service.OnReferenceUpdate(nodeList.Element, changeInfo.CAEXAttribute, changeInfo.NewValue?.ToString());
      }
    }

    /// <summary>
    /// The element's own path entry goes first. References are removed while walking the subtree,
    /// and ID-holding nodes are collected and removed only after the walk, so all references in the
    /// subtree are gone before any target ID entry is dropped.
    /// </summary>
    internal void RemoveElementAndDescendants(LookupService service, XElement element, bool autoUpdate)
    {
      if (element.IsCAEXClass())
        RemoveWithPath(element, autoUpdate);

      var idElements = new List<XElement>();
      // All connected id references in clouds are again searched in RemoveWithIDReference...
      foreach (var node in element.DescendantsAndSelf())
      {
        if (node.IsRevision())
          RemoveRevision(service, node);

        if (node.IsElementWithIDReference())
          RemoveWithIDReference(service, node);

        // There may be the case where the referenced element is a part of a name reference but doesn't have a name reference itselfvor the contrary.
        // eg. - A[C] | B[C[D]]
        // where C is part of a name reference and D itself references C but newly created
        if (node.IsElementWithNameReference())
          RemoveWithNameReference(service, node);
        else if (IsReferencedName(node))
          NameTable.RemoveElement(node.CAEXNameOfElement(), node, autoUpdate);

        if (node.IsElementWithPathReference())
          RemoveWithPathReference(service, node);

        if (node.IsElementWithID())
          idElements.Add(node);
      }

      foreach (var node in idElements)
      {
        RemoveWithID(node, autoUpdate);
      }
    }

    /// <summary>
    /// When a Revision element is removed, resolves its OldVersion path to the older element and
    /// drops those of that element's revisions whose NewVersion alias resolves to this document's
    /// file. The relative case changes the process-wide current directory to the other document's
    /// folder and then sets it to this document's folder.
    /// </summary>
    private static void RemoveRevision(LookupService service, XElement removedRevision)
    {
      // First needs an ancestor with another name and throws if the revision has none.
      var revisionRoot = removedRevision.Ancestors().First(n => n.Name.LocalName != "Revision");
      var caexDocument = removedRevision.CaexDocument();
      var oldVersionNode = removedRevision.Element(removedRevision.XName("OldVersion"));
      if (oldVersionNode == null || string.IsNullOrEmpty(oldVersionNode.Value))
        return;
      var element = service.FindByPath(caexDocument, oldVersionNode.Value, false);
      if (element == null || element.TagName != revisionRoot.Name.LocalName)
        return;
      var doc = CAEXBasicObjectExtensions.CAEXDocument(element);
      // ToList copies the matches first, so rev.Remove() inside the loop does not change the
      // sequence being enumerated.
      foreach (var rev in (from r in element.Revision
                           where !string.IsNullOrEmpty(r.NewVersion)
                           select r).ToList())
      {
        var alias = AliasFromReference(rev.NewVersion, doc.Schema);
        if (string.IsNullOrEmpty(alias))
          continue;
        var reference = doc.ExternalReferenceFromAlias(alias);
        if (reference == null)
          continue;
        var path = reference.Path;
        // An absolute reference path is compared to this document's file path as given.
        if (path == caexDocument.FilePath)
        {
          // rev.NewVersion points to absolute path of this caexDocument, so remove that rev (otherwise ToLastRecentRevisions() will cause ArgEx in CAEX.extValue())
          rev.Remove();
          continue;
        }

        var dir = Path.GetDirectoryName(doc.FilePath);
        if (!string.IsNullOrEmpty(dir))
          Directory.SetCurrentDirectory(dir);
        // Path.GetFullPath resolves a relative path against the current directory, which is why
        // that directory is set to the referencing document's folder just before.
        if (Path.GetFullPath(path) == caexDocument.FilePath)
          // rev.NewVersion points to relative (to actual CAEX document) path of this caexDocument, so remove that rev (otherwise ToLastRecentRevisions() will cause ArgEx in CAEX.extValue())
          rev.Remove();
        dir = Path.GetDirectoryName(caexDocument.FilePath);
        if (!string.IsNullOrEmpty(dir))
          Directory.SetCurrentDirectory(Path.GetDirectoryName(caexDocument.FilePath));
      }
    }

    /// <summary>
    /// Re-keys an element whose own ID, path, alias or name changed. With auto update, the tables
    /// move the element through UpdateElement; otherwise it is removed with reference updating off
    /// and added again. Name changes are handled only in the auto-update branch.
    /// </summary>
    internal void Update(CAEXElementChangeEventArgs changeInfo, CAEXElementChangeMode changeMode, bool isAutoUpdateEnabled)
    {
      if (isAutoUpdateEnabled)
      {
        switch (changeMode)
        {
          case CAEXElementChangeMode.IDChanged:
            IDTable.UpdateElement(IDKeyFromValue((string)changeInfo.OldValue), IDKeyFromValue((string)changeInfo.NewValue),
              changeInfo.CAEXElement);
            break;
          case CAEXElementChangeMode.PathChanged:
            if (!changeInfo.CAEXElement.IsCAEXClass())
              break;
            // Only the last path segment changed, so the old key is rebuilt from the new one: new
            // parts ["Lib","A","New"] with OldValue "Old" give ["Lib","A","Old"].
            var pathNameArray = PathKeyFromElement(changeInfo.CAEXElement);
            var oldValue = new string[pathNameArray.Length];
            pathNameArray.CopyTo(oldValue, 0);
            oldValue[oldValue.Length - 1] = (string)changeInfo.OldValue;
            PathTable.UpdateElement(oldValue, pathNameArray, changeInfo.CAEXElement);
            break;
          case CAEXElementChangeMode.AliasChanged:
            // Only a change of the Alias attribute re-keys the alias table.
            if (changeInfo.CAEXAttributeName != "Alias")
              break;
            AliasTable.UpdateElement(changeInfo.OldValue as string, changeInfo.NewValue as string, changeInfo.CAEXElement);
            break;
          case CAEXElementChangeMode.NameChanged:
            if (changeInfo.CAEXElement.IsCAEXClass())
              break;
            NameTable.UpdateElement((string)changeInfo.OldValue, (string)changeInfo.NewValue, changeInfo.CAEXElement);
            break;
        }
      }
      else
      {
        switch (changeMode)
        {
          case CAEXElementChangeMode.IDChanged:
            IDTable.RemoveElement(IDKeyFromValue((string)changeInfo.OldValue), changeInfo.CAEXElement, false);
            IDTable.AddElement(IDKeyFromValue((string)changeInfo.NewValue), changeInfo.CAEXElement);
            break;
          case CAEXElementChangeMode.AliasChanged:
            if (changeInfo.CAEXAttributeName != "Alias")
              break;
            AliasTable.RemoveElement(changeInfo.OldValue as string, changeInfo.CAEXElement, false);
            AliasTable.AddElement(changeInfo.NewValue as string, changeInfo.CAEXElement);
            break;
          case CAEXElementChangeMode.PathChanged:
            var path = PathKeyFromElement(changeInfo.CAEXElement);
            var tempKey = new string[path.Length];
            path.CopyTo(tempKey, 0);
            tempKey[tempKey.Length - 1] = (string)changeInfo.OldValue;
            PathTable.RemoveElement(tempKey, changeInfo.CAEXElement, false);
            PathTable.AddElement(path, changeInfo.CAEXElement);
            break;
        }
      }
    }
    #region Private functions

    /// <summary>
    /// Decides from the attribute name and the kind of owner whether an attribute value is an ID
    /// rather than a path or name; RefBaseClassPath counts only on mirrored external interfaces,
    /// and any name not listed gives false.
    /// </summary>
    private static bool IsIdReference(string attributeName, XElement node)
    {
      switch (attributeName)
      {
        case "RefAttributeType":
          return node.IsAttributeMirror();
        case "RefBaseSystemUnitPath":
          return node.IsIEMirror();
        case "RefBaseClassPath":
          return node.IsExternalInterface() && node.IsICMirror();
        case "SystemUnitInterfaceID":
        case "RoleInterfaceID":
        case "RefPartnerSideA":
        case "RefPartnerSideB":
          return true;
        case "RoleAttributeName":
        case "SystemUnitAttributeName":
          return node.IsInterfaceAttributeReferenceWithID();
      }
      return false;
    }

    /// <summary>
    /// Matches by prefix, so keys that only begin with NOREF or INVALIDREF count as special too.
    /// </summary>
    private static bool IsSpecialRefKey(string key)
    {
      if (string.IsNullOrEmpty(key))
        return false;
      return key.StartsWith(NOREF) || key.StartsWith(INVALIDREF);
    }

    /// <summary>
    /// Files or removes an alias reference in the tables of the document that holds the aliased
    /// element, and then notifies the service for that element.
    /// </summary>
    private void UpdateAliasReference(XElement node, XAttribute attribute, string attributeValue,
      string attributeName, bool add = true)
    {
      // Takes the text after the first '@': "Lib@abc" gives "abc". Without '@', IndexOf returns -1
      // and Substring(0) keeps the whole value.
      var aliasReference = attributeValue.Substring(attributeValue.IndexOf('@') + 1);

      var aliasElement = _lookupService.FindByID(node.CaexDocument(), attributeValue);
      if (aliasElement == null)
        return; // fallen through attribute could be Value_ChangedEvent and not ID_ChangedEvent
      // The key must come from the tables of the aliased element's document, not from this
      // instance, because the target lives there.
      var lookupTables = _lookupService.GetTables(aliasElement);
      if (lookupTables == null)
        return;

      var key = lookupTables.IDKeyFromReference(aliasReference,
        attribute, attributeName, node, out var table, out var _);
      if (string.IsNullOrEmpty(key))
        return;

      if (add)
        table.AddReference(key, attribute, aliasElement.Node);
      else
        table.RemoveReference(key, attribute);

      _lookupService.OnReferenceUpdate(aliasElement.Node, attribute, attributeValue);
    }

    /// <summary>
    /// For each ID reference attribute present on the node, computes key and table, skips empty
    /// keys and attributes that IsIdReference rejects, and keeps alias targets in step before
    /// calling the action. The action's return value is not used.
    /// </summary>
    private void ActionWithIDReference(XElement node, Func<string, XAttribute, NodeDictionary<NodeCollection>, NodeCollection> action, bool add)
    {
      foreach (var attributeName in node.IDReferenceAttributes())
      {
        var attribute = node.Attribute(attributeName);
        if (attribute == null)
          continue;

        var result = IDKeyFromReference(attribute.Value, attribute, attributeName,
          node, out var idTable,
          out var isAlias);
        if (string.IsNullOrEmpty(result))
          continue;

        if (!IsIdReference(attributeName, node))
          continue;  // some other attribute named e.g. RefID or ExternalInterfaceID

        if (isAlias)
          UpdateAliasReference(node, attribute, attribute.Value, attributeName, add);

        action.Invoke(result, attribute, idTable);
      }
    }

    /// <summary>
    /// The attribute may be absent, in which case the key comes from NoReferenceKey. Internal links
    /// get one action call with that key. Other nodes get one call per path part, and none when the
    /// reference was empty and pathParts stayed null.
    /// </summary>
    private void ActionWithNameReference(XElement node, Func<string, XAttribute, NodeDictionary<NodeCollection>, NodeCollection> action)
    {
      foreach (var attributeName in node.NameReferenceAttributes())
      {
        var attribute = node.Attribute(attributeName);
        var reference = attribute?.Value;
        var key = NameKeyFromReference(reference, attribute, attributeName, node, out var pathParts, out var nameTable);
        if (node.IsInternalLink())
        {
          if (!string.IsNullOrEmpty(key))
            action.Invoke(key, attribute, nameTable);
        }
        else if (pathParts != null)
        {
          // Path reference can be empty e.g. in ExternalInterface ->  <ExternalInterface Name="eClassIRDI" ID="3ef0fbe7-f055-49a6-9b50-d5cbfa5eee81" RefBaseClassPath="eClassIRDI_iec_attribute_matcher_v1/" />
          foreach (var path in pathParts)
            action.Invoke(path, attribute, nameTable);
        }
      }
    }

    private void ActionWithPathReference(XElement node, Func<string, string[], XObject, NodeDictionary<NodeCollection>, NodeCollection> action)
    {
      foreach (var attributeName in node.PathReferenceAttributes())
      {
        string reference;
        XObject attribute;

        // For "Value" the element text is the reference and the element itself stands in the
        // attribute slot.
        if (attributeName == "Value") // CAEXAttributeType element has no Value attribute but its value in file corresponds to XElement.Value
        {
          reference = node.Value;
          attribute = node;

        }
        else
        {
          attribute = node.Attribute(attributeName);
          if (attribute == null)
            continue;
          reference = attribute.Value();
        }

        // reference now holds the table key rather than the raw value; an empty key skips the
        // action.
        reference = PathKeyFromReference(reference, attribute, attributeName, node, out var isAlias, out var pathParts);
        if (!string.IsNullOrEmpty(reference))
          action.Invoke(reference, pathParts, attribute, isAlias ? AliasTable : null);
      }
    }

    /// <summary>
    /// Returns the first path part without its trailing '@' when it is an alias, and switches table
    /// to the alias table only then. Otherwise it returns null, leaves table untouched and still
    /// outputs the split parts, which callers use as the key.
    /// </summary>
    private string AliasReferenceKey(string reference, out string[] pathParts, ref NodeDictionary<NodeCollection> table)
    {
      pathParts = reference.PathNameArrayWithSeparator(_schema);
      if (pathParts.Length == 0 || !pathParts[0].IsAlias())
        return null;
      table = AliasTable;
      pathParts[0] = pathParts[0].TrimEnd('@');
      return pathParts[0];
    }

    /// <summary>
    /// Same as the overload above, without choosing a table.
    /// </summary>
    private string AliasReferenceKey(string reference, out string[] pathParts)
    {
      pathParts = reference.PathNameArrayWithSeparator(_schema);
      if (pathParts.Length == 0 || !pathParts[0].IsAlias())
        return null;
      pathParts[0] = pathParts[0].TrimEnd('@');
      return pathParts[0];
    }

    /// <summary>
    /// The attribute value is null when the element has no ID attribute; IDKeyFromValue then
    /// decides the key.
    /// </summary>
    private static string IDKeyFromElement(XElement element)
    {
      return IDKeyFromValue(element.Attribute("ID")?.Value);
    }

    /// <summary>
    /// Starts with the ID table. An empty reference gives NoReferenceKey's result, an alias gives
    /// the trimmed alias with the alias table, and anything else gives the first path part as a
    /// normalized GUID.
    /// </summary>
    private string IDKeyFromReference(string reference, XAttribute attribute, string attributeName, XElement owner, out NodeDictionary<NodeCollection> table, out bool isAlias)
    {
      table = IDTable;
      isAlias = false;
      if (string.IsNullOrEmpty(reference))
        return NoReferenceKey(attribute, attributeName, owner);

      var key = AliasReferenceKey(reference, out var pathParts, ref table);
      if (!string.IsNullOrEmpty(key))
      {
        isAlias = true;
        return key;
      }

      return IDReferenceKey(pathParts[0]);
    }

    /// <summary>
    /// Element IDs that do not normalize to a GUID all share NOKEY.
    /// </summary>
    private static string IDKeyFromValue(string idValue)
    {
      var id = idValue.NormalizedGUID();
      if (!string.IsNullOrEmpty(id))
        return id;

      return NOKEY;
    }

    /// <summary>
    /// Unlike IDKeyFromValue, this keeps missing (NOREF) and malformed (INVALIDREF) references
    /// apart.
    /// </summary>
    private static string IDReferenceKey(string key)
    {
      if (string.IsNullOrEmpty(key))
        return NOREF;
      key = key.NormalizedGUID();

      if (!string.IsNullOrEmpty(key))
        return key;

      return INVALIDREF;
    }

    /// <summary>
    /// Scans every name-table entry for the node, so the cost grows with the table size.
    /// </summary>
    private bool IsReferencedName(XElement node)
    {
      // This way of a search needs to check every element but as this function is only called when removing a node (and its descendants) which has no explicit name reference.
      return NameTable.Any(col => col.Value.Elements.Contains(node));
    }

    /// <summary>
    /// A RefAttributeType on an attribute mirror is resolved as an attribute path and keyed by its
    /// first part, or "" when it gives no parts. Other references are keyed by their alias, or else
    /// by their last path part.
    /// </summary>
    private string NameKeyFromReference(string reference, XAttribute attribute, string attributeName, XElement owner, out string[] pathParts, out NodeDictionary<NodeCollection> table)
    {
      table = NameTable;
      pathParts = null;
      if (string.IsNullOrEmpty(reference))
        return NoReferenceKey(attribute, attributeName, owner);

      if (owner.IsAttributeMirror() && attributeName == "RefAttributeType")
      {
        pathParts = reference.AttributePathInAttributeReference(owner.CaexDocument(), out var _);
        return pathParts.Length == 0 ? string.Empty : pathParts[0];
      }

      var key = AliasReferenceKey(reference, out pathParts, ref table);
      return key ?? pathParts[pathParts.Length - 1];
    }

    /// <summary>
    /// Returns "" only when the attribute is absent, an owner and a non-blank name are given, and
    /// the schema does not require the attribute, so absent optional attributes are not tracked. A
    /// present but empty attribute, or an absent required one, gives NOREF.
    /// </summary>
    private static string NoReferenceKey(XObject attribute, string attributeName, XElement owner)
    {
      if (attribute == null && owner != null && !(string.IsNullOrWhiteSpace(attributeName) ||
        owner.SchemaManager().IsRequiredAttribute(null, owner.Name, attributeName)))
        return "";

      return NOREF;
    }

    /// <summary>
    /// Elements without a CAEX path share the single-part key NOKEY.
    /// </summary>
    private string[] PathKeyFromElement(XElement element)
    {
      var path = element.CAEXPath();
      if (!string.IsNullOrEmpty(path))
        return path.PathNameArray(_schema);

      return new[] { NOKEY };
    }

    // Note: The name "reference" can be confusing here, but attribute is not always a reference in XML context.
    // If it is a reference, then attribute can also be a XElement due to CAEXAttributes with its value directly in their element.
    // If attribute is null, then reference is in fact the value of an attribute or element (owner).
    private string PathKeyFromReference(string reference, XObject elementReference, string attributeName, XElement owner, out bool isAlias, out string[] pathParts)
    {
      isAlias = false;
      pathParts = null;
      if (string.IsNullOrEmpty(reference))
        return NoReferenceKey(elementReference, attributeName, owner);

      // The table chosen by the alias overload is not needed here; callers get AliasTable from
      // isAlias.
      NodeDictionary<NodeCollection> _ = null;
      var aliasReference = AliasReferenceKey(reference, out pathParts, ref _);
      isAlias = !string.IsNullOrEmpty(aliasReference);
      var key = isAlias ? aliasReference : pathParts[pathParts.Length - 1];
      if (!isAlias)
      {
        if (pathParts.Length == 1)
        {
          var ownerName = owner?.Parent?.CAEXNameOfElement();
          if (ownerName == key)
          {
            // part of the path refers to external interface (node name)
            pathParts = owner?.Parent?.AncestorsAndSelf().Select(n => n.Attribute("Name")?.Value)
              .Where(c => !string.IsNullOrEmpty(c)).Reverse().ToArray();
          }
        }
      }

      return key;
    }

    private void RemoveWithID(XElement node, bool updateReferences)
    {
      // updateReferences is passed on to the ID table, which decides what happens to references
      // still filed under this key.
      IDTable.RemoveElement(IDKeyFromElement(node), node, updateReferences);
    }

    /// <summary>
    /// Mirror of AddWithIDReference: removes each ID reference and notifies the referencing node
    /// and, when different, the referenced element.
    /// </summary>
    private void RemoveWithIDReference(LookupService service, XElement node)
    {
      ActionWithIDReference(node, (key, attribute, table) =>
      {
        NodeCollection nodeList = table.RemoveReference(key, attribute);
        service.OnReferenceUpdate(node, attribute, attribute?.Value);
        if (nodeList != null && !ReferenceEquals(nodeList.Element, node))
        {
          // this node may part of a referenced external file, for which a concete refrence is not yet available and it is referenced as wildcard (e.g. myfolder/*)
          service.OnReferenceUpdate(nodeList.Element, attribute, attribute?.Value);
        }
        return null;
      }, add: false);
    }

    /// <summary>
    /// Mirror of AddWithNameReference, removing each name key; only the referencing node is
    /// notified.
    /// </summary>
    private void RemoveWithNameReference(LookupService service, XElement node)
    {
      ActionWithNameReference(node, (key, attribute, table) =>
      {
        table.RemoveReference(key, attribute);
        service.OnReferenceUpdate(node, attribute, attribute?.Value);
        return null;
      });
    }

    /// <summary>
    /// Uses the element's current path, so it must run before the element is renamed or moved.
    /// </summary>
    private void RemoveWithPath(XElement node, bool updateReferences)
    {
      PathTable.RemoveElement(PathKeyFromElement(node), node, updateReferences);
    }

    /// <summary>
    /// Mirror of AddWithPathReference; unlike the add path, an alias removal also notifies the
    /// service for the node.
    /// </summary>
    private void RemoveWithPathReference(LookupService service, XElement node)
    {
      ActionWithPathReference(node, (key, path, attribute, table) =>
      {
        if (table != null)
        {
          table.RemoveReference(key, attribute);
        }
        else if (path == null)
        {
          PathTable.RemoveReference(key, attribute);
        }
        else
        {
          PathTable.RemoveReference(path, attribute);
        }
        service.OnReferenceUpdate(node, attribute, attribute != null ? attribute.Value() : null);
        return null;
      });
    }
    #endregion Private functions
  }
}
