/*
 * Keeps, for one CAEXDocument, a map from each alias string to the AliasReference entries whose
 * element attribute uses that alias. Entries are added and removed one element at a time, and the
 * LookUpService is told through OnReferenceUpdate whenever SupportsUpdate accepts the entry. The
 * update target is found by resolving the reference value as a path in the element's document.
 * Queries flatten the lists and filter them by alias, identifier kind, element name, and whether
 * the element lies under the root of a given CAEX object. Renaming an alias rewrites every
 * reference stored under it and moves its list to the new key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Xml.Extensions;
using static Valberio.Engine.Services.LookupService;

using static Valberio.Engine.Services.Lookup.CAEXNode;

namespace Valberio.Engine.Services.Lookup
{
    /// <summary>
    /// RemoveFromAliasTable drops a key once its list is empty, and UpdateAliasReferences moves
    /// whole lists between keys.
    /// </summary>
    internal class AliasTable : Dictionary<string, List<AliasReference>>
    {
        public AliasTable(CAEXDocument document)
        {
            Document = document;
        }

        /// <summary>
        /// Flattened lazily, so the sequence reflects the table at the time it is enumerated, not
        /// when the property was read.
        /// </summary>
        internal IEnumerable<AliasReference> AliasReferences => Values.SelectMany(s => s);



        internal CAEXDocument Document { get; }

        internal void AddAliasReference(string alias, Identifier identifier, XElement xElement,
            string attribute)
        {
            var aliasReference = new AliasReference(xElement, attribute)
            {
                Identifier = identifier
            };
            if (!TryGetValue(alias, out var lstAlias))
            {
                lstAlias = new List<AliasReference>();
                this[alias] = lstAlias;
            }

            // Duplicates are detected by element and attribute name only; for a repeated pair the
            // stored entry is kept, but the notification below still runs with the new object.
            if (lstAlias.Any(r => r.Element == xElement && r.ReferenceAttributeName == attribute) == false)
                lstAlias.Add(aliasReference);
            // When FindByPath cannot resolve the value, a null node is passed; the old value is
            // null because this is a new reference.
            if (LookUpService.SupportsUpdate(aliasReference))
                LookUpService.OnReferenceUpdate(LookUpService.FindByPath(xElement.CaexDocument(),
                    aliasReference.ReferenceAttributeValue, true)?.Node, aliasReference,
                    null, aliasReference.ReferenceAttributeValue);
        }

        /// <summary>
        /// Yields (alias, reference) pairs; includeSelf lets a reference on the root element itself
        /// match.
        /// </summary>
        internal IEnumerable<(string alias, AliasReference)> AliasReferencesByFilter(CAEXBasicObject caexObject, string elementName,
            bool includeSelf)
        {
            // Root is null for a CAEXFileType, and both descendant checks then accept every
            // element, so the whole document is searched.
            var root = CAEXNodeTable.Root(caexObject);

            var allAliasReferences = this.SelectMany(v => v.Value.Select(y => (v.Key, y)));

            if (!string.IsNullOrEmpty(elementName))
                return allAliasReferences.Where(r => CAEXNodeTable.IsDescendantWithName(r.Item2.Element, root, elementName, includeSelf));

            return allAliasReferences.Where(r => CAEXNodeTable.IsDescendant(r.Item2.Element, root, includeSelf));
            
        }

        /// <summary>
        /// Yields path references whose target, resolved in Document, is a class derived from
        /// classPath. Targets that cannot be resolved, whose tag differs from a non-empty
        /// elementName, or that do not implement IClassWithBaseClassReference are skipped.
        /// </summary>
        internal IEnumerable<CAEXReference> AllReferencesToDerivedExternalClasses(string classPath, string elementName,
            bool onlyClasses)
        {
            foreach ((var aliasReference, var refClass) in AllPathReferences().Select(aliasReference => new
                { aliasReference, refClass = Document.FindByPath(aliasReference.ReferenceAttributeValue, true) })
                .Select(a => (a.aliasReference, a.refClass)))
            {
                if (refClass == null)
                    continue;
                if (!string.IsNullOrEmpty(elementName) && refClass.TagName != elementName)
                    continue;
                // This tests the referencing element, not the referenced class.
                if (onlyClasses && aliasReference.Element.IsCAEXClass() == false)
                    continue;
                if (refClass is not IClassWithBaseClassReference classWithBaseClass) continue;
                // Compared with true, so a null result counts as not derived.
                if (classWithBaseClass.ClassIsDerivedFrom(classPath)==true)
                    yield return aliasReference;
            }
        }

        /// <summary>
        /// An empty alias searches every alias, and an unknown alias gives an empty result.
        /// Identifier.ANY turns off the identifier filter. The root element itself never matches,
        /// because includeSelf is false.
        /// </summary>
        internal IEnumerable<CAEXNodeReference> ElementsWithAliasReference(CAEXBasicObject caexObject, string alias, 
            Identifier identifier = Identifier.ANY, string elementName="")
        {
            var root = CAEXNodeTable.Root(caexObject);

            IEnumerable<AliasReference> references;

            if (string.IsNullOrEmpty(alias))
                references = this.SelectMany(v => v.Value).ToList(); // toList required to avoid modification while enumerating
            else
            {
                if (!TryGetValue(alias, out var aliasReferences))
                    return Array.Empty<CAEXNodeReference>();
                references = aliasReferences;
            }

            if (identifier != Identifier.ANY)
                references = references.Where(a => a.Identifier == identifier);

            if (string.IsNullOrEmpty(elementName))
                return references.Where(r => CAEXNodeTable.IsDescendant(r.Element, root, false));

            return references.Where(r => CAEXNodeTable.IsDescendantWithName(r.Element, root, elementName, false));
        }

        /// <summary>
        /// Removes the first entry for xElement under alias, whatever its attribute name, and
        /// reports oldReference as the old value and the current attribute value as the new one.
        /// The key is deleted once its list is empty.
        /// </summary>
        internal void RemoveFromAliasTable(string alias, XElement xElement, string oldReference)
        {
            if (!TryGetValue(alias, out var lstAlias))
                return;
            var aliasRef = lstAlias.FirstOrDefault(a => a.Element == xElement);
            if (aliasRef != null)
            {
                lstAlias.Remove(aliasRef);
                if (LookUpService.SupportsUpdate(aliasRef))
                    LookUpService.OnReferenceUpdate(LookUpService.FindByPath(xElement.CaexDocument(), aliasRef.ReferenceAttributeValue, true)?.Node,
                        aliasRef, 
                        oldReference, aliasRef.ReferenceAttributeValue);
            }

            if (lstAlias.Count == 0)
                Remove(alias);
        }

        /// <summary>
        /// Does nothing when oldAlias is blank or unknown, or when newAlias is blank and delete is
        /// false. Otherwise each reference is rewritten and its list is taken off the old key. With
        /// delete the list is then discarded; without it the list is appended to an existing list
        /// for newAlias or stored under it. Example: renaming "A" (1 entry) to "B" (2 entries)
        /// leaves "B" with 3 entries and no "A".
        /// </summary>
        internal void UpdateAliasReferences(string oldAlias, string newAlias, bool delete = false)
        {
            if ( string.IsNullOrWhiteSpace(oldAlias) || !TryGetValue(oldAlias, out var lstAlias))
                return;

            if (!string.IsNullOrWhiteSpace(newAlias) | delete)
            {
                foreach (var aliasReference in lstAlias)
                    aliasReference.Update(aliasReference.Element, oldAlias, newAlias);
                Remove(oldAlias);
                if (delete) return;
                if (TryGetValue(newAlias, out var aliasList))
                    aliasList.AddRange(lstAlias);
                else
                    this[newAlias] = lstAlias;
            }
        }

        /// <summary>
        /// Only entries flagged IsPathReference, used by AllReferencesToDerivedExternalClasses.
        /// </summary>
        IEnumerable<AliasReference> AllPathReferences() => this.SelectMany(v => v.Value.Where(a => a.IsPathReference));
    }
}
