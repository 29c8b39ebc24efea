using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Valberio.Engine.ValberioObjects;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Services.Interfaces;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.Services
{
    /// <summary>
    ///     The class that holds a collection of methods to facilitate Xml query work.
    /// </summary>
    public class QueryService : IQuery, IAMLService, ILookUpTable
    {
        private Dictionary<CAEXDocument, ILookup<string, ICAEXReference>> _IDLookup;
        private Dictionary<CAEXDocument, ILookup<string, ICAEXReference>> _PathLookup;
        
        /// <summary>
        ///     Retrieves a collection of CAEXObjects (SystemUnitClasses, RoleClasses or InterfaceClasses) which directly refer to
        ///     the given CAEXObject.
        /// </summary>
        /// <param name="document">The CAEXDocument the CAEXObject is associated to.</param>
        /// <param name="classPath">Specifies the Class that is referenced directly by the one which will be returned.</param>
        /// <param name="elementName">Defines the type of CAEXObjects that will be returned.</param>
        /// <returns>CAEXObject</returns>
        public IEnumerable<CAEXObject> AllClassReferences(CAEXDocument document, string classPath, string elementName = "")
        {
            return from r in ElementsWithCAEXPathReference(document.CAEXFile, classPath, elementName)
                   where r.CaexObject.Node.IsCAEXClass()
                   select (CAEXObject)r.CaexObject;
        }

        /// <summary>
        ///     Retrieves a collection of CAEXObjects (SystemUnitClasses, RoleClasses or InterfaceClasses) which directly refer to
        ///     the given CAEXObject.
        /// </summary>
        /// <param name="caexObject">The CAEXObject which will be searched.</param>
        public IEnumerable<CAEXObject> AllClassReferences(CAEXObject caexObject)
        {
            return from r in ElementsWithCAEXPathReference(caexObject.CAEXDocument().CAEXFile, caexObject.CAEXPath(), caexObject.Node.Name.LocalName)
                   where r.CaexObject.Node.IsCAEXClass()
                   select (CAEXObject)r.CaexObject;
        }

        /// <summary>
        ///     Retrieves a collection of CAEXObjects (SystemUnitClasses, RoleClasses or InterfaceClasses) which directly or
        ///     indicectly refer to the given CAEXObject.
        /// </summary>
        /// <param name="caexObject">The CAEXObject which will be searched.</param>
        public IEnumerable<CAEXObject> AllClassReferencesDeep(CAEXObject caexObject)
        {
            var refs = AllClassReferences(caexObject);
            foreach (var caexClass in refs)
            {
                yield return caexClass;
                // Recurses for each referring class, with no visited set. A cycle of class
                // references would recurse until the stack overflows. A class reachable through
                // two routes is yielded once per route.
                foreach (var subclass in AllClassReferencesDeep(caexClass))
                    yield return subclass;
            }
        }

        /// <summary>
        ///     Retrieves a collection of CAEXObjects (SystemUnitClasses, RoleClasses or InterfaceClasses) which directly or
        ///     indicectly refer to the given CAEXObject.
        /// </summary>
        /// <param name="document">The CAEXDocument the CAEXObject is associated to.</param>
        /// <param name="classPath">Specifies the Class that is referenced by the ones which will be returned.</param>
        /// <param name="elementName">Defines the type of CAEXObjects that will be returned.</param>
        public IEnumerable<CAEXObject> AllClassReferencesDeep(CAEXDocument document, string classPath,
                                                              string elementName = "")
        {
            var refs = AllClassReferences(document, classPath, elementName);
            foreach (var caexClass in refs)
            {
                yield return caexClass;
                // The same elementName filter is applied at every level, so the chain only follows
                // classes of that element type.
                foreach (var subclass in AllClassReferencesDeep(document, caexClass.CAEXPath(), elementName))
                    yield return subclass;
            }
        }

        /// <summary>
        ///     Returns a collection of all CAEXObjects which are able to be referenced by a given CAEXPath within the given
        ///     CAEXObject.
        /// </summary>
        /// <param name="caexObject">
        ///     CAEXObject whithin which the elements
        ///     shall be found that are able to be referenced by a simple CAEXPath.
        /// </param>
        /// <returns>List of named CAEXObjects</returns>
        public ILookup<string, ICAEXReference> AllElementsIdentifiedByCAEXPath(CAEXBasicObject caexObject)
        {
            ILookup<string, ICAEXReference> result;
            // A loaded path table is returned for the whole document, regardless of which object
            // inside it was passed. Only without a table is the search limited to the descendants
            // of caexObject.
            return _PathLookup == null || !_PathLookup.TryGetValue(caexObject.CAEXDocument, out result)
                       ? AllElementsIdentifiedByCAEXPathFromDocument(caexObject)
                       : result;
        }

        /// <summary>
        ///     Retrieves a collection of all elements with references to CAEXObjects by alias within the given
        ///     CAEXObject.
        /// </summary>
        /// <param name="caexObject">The CAEXObject specifying the scope.</param>
        /// <param name="elementName">Optional parameter that can select a specific type of referring element.</param>
        public ILookup<string, ICAEXReference> AllElementsWithAliasReference(CAEXBasicObject caexObject,
                                                                             string elementName = "")
        {
            var resultList = new List<(string alias, ICAEXReference element)>(); // e.g. $1/Pressure /
            var refs = GetReferences(caexObject, d => d.IsElementWithPathReference(), elementName)?.ToList();
            if (refs == null || refs.Count == 0)
                return EmptyLookup<string, ICAEXReference>.Instance;

            for (var i = 0; i < refs.Count; i++)
            {
                var element = refs[i];
                foreach (var attribName in element.PathReferenceAttributes())
                {
                    string refValue;
                    if (attribName == "Value")
                        refValue = element.Value;
                    else
                    {
                        // Skip an attribute that is absent unless the schema makes it required. A
                        // required but absent attribute is treated as an empty value and is then
                        // dropped by the empty check below.
                        if (element.Attribute(attribName) == null &&
                            !caexObject.VALBERIOSchemaManager().IsRequiredAttribute(null, element.Name, attribName))
                            continue;
                        refValue = element.Attribute(attribName)?.Value ?? "";
                    }
                    // Empty and non-alias values are skipped, so the result only holds references
                    // whose value begins with an alias. The key is the alias alone, not the full
                    // reference value.
                    if (string.IsNullOrEmpty(refValue)) continue;
                    if (!refValue.IsReferenceWithAlias(caexObject.CAEXSchema()))
                        continue;
                    resultList.Add((refValue.AliasFromReference(caexObject.CAEXSchema()), new CAEXReference(element, attribName)));
                }
            }
            return resultList.ToLookup(pair => pair.alias, pair => pair.element);
        }

        /// <summary>
        ///     Retrieves a collection of all elements with references to CAEXObjects by CAEXPath within the given
        ///     CAEXObject.
        /// </summary>
        /// <param name="caexObject">The CAEXObject specifying the scope.</param>
        /// <param name="elementName">Optional parameter that can select a specific type of referring element.</param>
        /// <param name="includeSelf">Define whether CAEXObject shall itself be considered.</param>
        public ILookup<string, ICAEXReference> AllElementsWithCAEXPathReference(CAEXBasicObject caexObject,
                                                                                string elementName = "",
                                                                                bool includeSelf = false)
        {
            var resultList = new List<(string path, ICAEXReference element)>();
            var refs = GetReferences(caexObject, d => d.IsElementWithPathReference(), elementName, includeSelf)?.ToList();
            if (refs == null || refs.Count == 0)
                return EmptyLookup<string, ICAEXReference>.Instance;

            for (var i = 0; i < refs.Count; i++)
            {
                var element = refs[i];
                foreach (var attribName in element.PathReferenceAttributes())
                {
                    string refValue;
                    if (attribName == "Value")
                        refValue = element.Value;
                    else
                    {
                        if (element.Attribute(attribName) == null &&
                            !caexObject.VALBERIOSchemaManager().IsRequiredAttribute(null, element.Name, attribName))
                            continue;
                        refValue = element.Attribute(attribName)?.Value ?? "";
                    }
                    // Unlike the alias variant, empty values are kept, so a required but missing
                    // attribute appears under the "" key.
                    resultList.Add((refValue, new CAEXReference(element, attribName)));
                }
            }
            return resultList.ToLookup(pair => pair.path, pair => pair.element);
        }

        /// <summary>
        ///     Retrieves a collection of all elements with references to CAEXObjects by ID within the given
        ///     CAEXObject.
        /// </summary>
        /// <param name="caexObject">The CAEXObject specifying the scope.</param>
        /// <param name="elementName">Optional parameter that can select a specific type of referring element.</param>
        public ILookup<string, ICAEXReference> AllElementsWithIDReference(CAEXBasicObject caexObject, string elementName = "")
        {
            var refs = GetReferences(caexObject, d => d.IsElementWithIDReference(), elementName)?.ToList();
            if (refs == null || refs.Count == 0)
                return EmptyLookup<string, ICAEXReference>.Instance;

            // Initialize list
            var resultList = new List<(string id, ICAEXReference element)>(); // e.g. _4712

            // Loop through every element with an ID reference
            for (var i = 0; i < refs.Count; i++)
            {
                var element = refs[i];
                foreach (var attribName in element.IDReferenceAttributes())
                {
                    // If attribute is present or required, study it, else go to next attribute
                    if (element.Attribute(attribName) != null ||
                        caexObject.VALBERIOSchemaManager().IsRequiredAttribute(null, element.Name, attribName))
                        resultList.Add((element.IDFromReference(attribName), new CAEXReference(element, attribName)));
                }
            }
            return resultList.ToLookup(pair => pair.id, pair => pair.element);
        }

        /// <summary>
        ///     Searches the document for the specifed ID values what are intended to be mandatory.
        /// </summary>
        /// <param name="caexObject">The CAEXObject specifying the scope.</param>
        /// <param name="ID">An ID value to search for.</param>
        public ILookup<string, ICAEXReference> AllElementsWithIDs(CAEXBasicObject caexObject, string ID = "")
        {
            // The table is used only when it is non-empty and has this document. With a specific
            // ID, the matching group is rewrapped into a one-key lookup. An unknown ID gives a
            // lookup with no groups.
            if (_IDLookup?.Count > 0 && _IDLookup.TryGetValue(caexObject.CAEXDocument, out var lookup))
            {
                if (!string.IsNullOrEmpty(ID))
                    return lookup[ID].ToLookup(d=>ID,d=>d);
                return lookup;
            }
            if (!string.IsNullOrEmpty(ID))
            {
                // Without a table, only the descendants of the given object are scanned, not the
                // whole document. The ID argument becomes the key of every hit.
                var refs = caexObject.Node.Descendants()
                                           .Where(d => d.IsElementWithMandatoryID() && d.CAEXIDOfElement() == ID)
                                           .Select(e => new { e, id = ID })
                                           .ToLookup(pair => pair.id, pair => (ICAEXReference)new CAEXReference(pair.e, "ID"));
                return refs ?? EmptyLookup<string, ICAEXReference>.Instance;
            }
            return AllElementsWithIDsFromDocument(caexObject);
        }

        /// <summary>
        ///     Retrieves a list of elements of type SystemUnitClassType which has a common relation on an internal link.
        /// </summary>
        /// <param name="caexObject">The CAEXObject specifying the scope, e.g. an internal element or a role class.</param>
        public IEnumerable<SystemUnitClassType> AllElementsWithInternalLinks(CAEXBasicObject caexObject)
        {
            return new CAEXEnumerable<SystemUnitClassType>(caexObject
                                                               .Node
                                                               .Descendants(caexObject.XName("InternalLink"))
                                                               .Select(n => n.Parent)
                                                               .Distinct());
        }

        /// <summary>
        ///     Retrieves a collection of all elements with references to CAEXObjects by Name within the given
        ///     CAEXObject.
        /// </summary>
        /// <param name="caexObject">The CAEXObject specifying the scope.</param>
        /// <param name="elementName">Optional parameter that can select a specific type of referring element.</param>
        public ILookup<string, ICAEXReference> AllElementsWithNameReference(CAEXBasicObject caexObject, string elementName = "")
        {
            var resultList = new List<(string id, ICAEXReference element)>(); // e.g. RobotArm1
            var refs = GetReferences(caexObject, d => d.IsElementWithNameAndIDReference(), elementName)?.ToList();
            if (refs == null || refs.Count == 0)
                return EmptyLookup<string, ICAEXReference>.Instance;

            for (var i = 0; i < refs.Count; i++)
            {
                var element = refs[i];
                foreach (var attribName in element.NameReferenceAttributes())
                {
                    // If attribute is present or required, study it, else go to next attribute
                    if (element.Attribute(attribName) != null ||
                        caexObject.VALBERIOSchemaManager().IsRequiredAttribute(null, element.Name, attribName))
                    {
                        var id = element.Attribute(attribName)?.Value ?? "";
                        // For an InternalLink, the key is the interface name taken from the link
                        // reference. For an attribute or attribute type, only values with no
                        // attribute path are kept; every other element is keyed by the raw
                        // attribute value.
                        if (element.IsInternalLink())
                        {
                            var ifaceRef = id.ExternalInterfaceNameInInternalLinkReference(out _);
                            resultList.Add((ifaceRef, new CAEXReference(element, attribName)));
                        }
                        else if (element.IsAttributeOrType())
                        {
                            if (id.AttributePathInAttributeReference(caexObject.CAEXDocument, out _).Length == 0)
                                resultList.Add((id, new CAEXReference(element, attribName)));
                        }
                        else resultList.Add((id, new CAEXReference(element, attribName)));
                    }
                }
            }
            return resultList.ToLookup(pair => pair.id, pair => pair.element);
        }

        /// <summary>
        /// Returns all external data connectors in a CAEXDocument, but also allowes given an optional caexObject, to only return all external data connectors within a CAEXObject.
        /// <remarks>CAEXObject is usually a CAEXFile, SystemUnitClass or InternalElement </remarks>
        /// </summary>
        /// <param name="document">CAEXDocument with scope</param>
        /// <param name="caexObject">Optional.</param>
        /// <returns>List of all ExternalInterface CAEXObjects having QuaviFenBaseInterfaceClassLib/DataConnector as base interface</returns>
        public IEnumerable<ExternalInterfaceType> AllExternalDataReferences(CAEXDocument document, CAEXBasicObject caexObject = null)
        {
            var obj = caexObject ?? document.CAEXFile;
            return new CAEXEnumerable<ExternalInterfaceType>(obj.Node.Descendants(obj.XName("ExternalInterface"))).Where(n => n.IsExternalDataConnector());
        }

        /// <summary>
        /// Returns all external data connectors with a certain interface class (like 'PLCopenXML_DataConnector', or 'SC_ComSignal_Interface/async' ) in a CAEXDocument. 
        /// <para></para>An optional caexObject can be provided to only return all external data connectors within a specific CAEXObject.
        /// <remarks>CAEXObject is usually a CAEXFile, SystemUnitClass or InternalElement </remarks>
        /// </summary>
        /// <param name="document">CAEXDocument with scope</param>
        /// <param name="interfaceClassPath">InterfaceClass path of the desired interface type</param>
        /// <param name="caexObject">Optional.</param>
        /// <returns>List of all ExternalInterface CAEXObjects having the specified InterfaceClassPath</returns>
        public IEnumerable<ExternalInterfaceType> AllExternalInterfacesOfType(CAEXDocument document, string interfaceClassPath, CAEXBasicObject caexObject = null)
        {
            var obj = caexObject ?? document.CAEXFile;
            // As in AllExternalDataReferences, the search is limited to caexObject when one is
            // given.
            return new CAEXEnumerable<ExternalInterfaceType>(obj.Node.Descendants(obj.XName("ExternalInterface"))).Where(n => n.IsDerivedFromInterfaceClass(interfaceClassPath));
        }

        /// <summary>
        ///     Retrieves a list of elements of type InternalElementType which has a common relation on an internal link.
        /// </summary>
        /// <param name="caexObject">The CAEXObject specifying the scope.</param>
        public IEnumerable<InternalElementType> AllInternalElementsWithInternalLinks(CAEXBasicObject caexObject)
        {
            return new CAEXEnumerable<InternalElementType>(caexObject
                                                               .Node
                                                               .Descendants(caexObject.XName("InternalLink"))
                                                               .Select(n => n.Parent).Where(p => p?.Name.LocalName == "InternalElement")
                                                               .Distinct());
        }

        /// <summary>
        /// Retrieves all Attributes which are mirrors of the master attribute
        /// </summary>
        /// <param name="master">The master element to search mirrors for</param>
        ///  <returns>
        ///     A list of Attributes whose reference points to the master attribute
        /// </returns>
        public IEnumerable<AttributeType> AttributeMirrors(AttributeType master)
        {
            if (master == null) throw new ArgumentNullException(nameof(master));

            // The master ID comes from the nearest ancestor that is not itself an Attribute, so
            // nested attributes resolve to their owning element. Mirrors are the attributes that
            // refer to that ID, and whose attribute path, joined with "/", is a suffix of the
            // master's CAEXPath.
            var masterID = master.Node.Ancestors().FirstOrDefault(a => a.Name.LocalName != "Attribute").CAEXIDOfElement();
            var masterPath = master.CAEXPath();
            return ElementsWithIDReference(master.CAEXDocument().CAEXFile, masterID)
                   .Where(e => e.CaexObject is AttributeType)
                   .Select(mirror => new { mirror, attributeReference = mirror.CaexObject.GetXAttributeValue(mirror.ReferenceAttributeName) })
                   .Select(a => new { a, refPath = string.Join("/", a.attributeReference.AttributePathInAttributeReference(master.CAEXDocument(), out _)) })
                   .Where(a => masterPath.EndsWith(a.refPath))
                   .Select(a => a.a.mirror.CaexObject as AttributeType)
                   .ToList();
        }

        /// <summary>
        ///     Retrieves a list of all elements with references to CAEXObjects by alias within the given
        ///     CAEXObject.
        /// </summary>
        /// <param name="caexObject">The CAEXObject specifying the scope.</param>
        /// <param name="alias">The alias to be searched for.</param>
        /// <param name="elementName">Optional parameter that can select a specific type of referring element.</param>
        public IEnumerable<ICAEXReference> ElementsWithAliasReference(CAEXBasicObject caexObject, string alias,
                                                                      string elementName = "")
        {
            var resultList = new List<ICAEXReference>(); // e.g. $1/Pressure /
            var refs = GetReferences(caexObject, d => d.IsElementWithPathReference(), elementName)?.ToList();
            if (refs == null || refs.Count == 0)
                return Array.Empty<ICAEXReference>();

            for (var i = 0; i < refs.Count; i++)
            {
                var element = refs[i];
                foreach (var attribName in element.PathReferenceAttributes())
                {
                    string refValue;
                    if (attribName == "Value")
                        refValue = element.Value;
                    else
                    {
                        if (element.Attribute(attribName) == null &&
                            !caexObject.VALBERIOSchemaManager().IsRequiredAttribute(null, element.Name, attribName))
                            continue;
                        refValue = element.Attribute(attribName)?.Value ?? "";
                    }
                    if (!string.IsNullOrEmpty(refValue) && refValue.IsReferenceWithAlias(caexObject.CAEXSchema()) &&
                        refValue.AliasFromReference(caexObject.CAEXSchema()) == alias)
                        resultList.Add(new CAEXReference(element, attribName));
                }
            }
            return resultList;
        }

        /// <summary>
        ///     Retrieves a collection of all elements with references to CAEXObjects by CAEXPath within the given
        ///     CAEXObject.
        /// </summary>
        /// <param name="caexObject">The CAEXObject specifying the scope.</param>
        /// <param name="caexPath">The CAEXPath to be searched for.</param>
        /// <param name="elementName">Optional parameter that can select a specific type of referring element.</param>
        public IEnumerable<ICAEXReference> ElementsWithCAEXPathReference(CAEXBasicObject caexObject,
                                                                         string caexPath,
                                                                         string elementName = "")
        {
            if (caexObject == null || string.IsNullOrEmpty(caexPath)) return Array.Empty<ICAEXReference>();

            // The base class is resolved once, so that references by the base class name count as
            // well. When the path cannot be resolved, baseClass is null and only exact path
            // matches are counted.
            var baseClass = caexObject.CAEXDocument == null ? null : FindByPath(caexObject.CAEXDocument, caexPath);
            var resultList = new List<ICAEXReference>(); // e.g. /SystemUnitClassLib/RobotWithGripper/class

            var refs = GetReferences(caexObject,
                                     d => d.IsDirectReferenceToBaseClass(baseClass) ||
                                          d.IsElementWithPathReference(caexPath), elementName)
                       .Where(r => r.IsDescendant(caexObject.Node, true))
                       .ToList();
            if (refs.Count == 0)
                return Array.Empty<ICAEXReference>();

            for (var i = 0; i < refs.Count; i++)
            {
                var element = refs[i];
                foreach (var attribName in element.PathReferenceAttributes())
                {
                    string refValue;
                    if (attribName == "Value")
                        refValue = element.Value;
                    else
                    {
                        if (element.Attribute(attribName) == null &&
                            !caexObject.VALBERIOSchemaManager().IsRequiredAttribute(null, element.Name, attribName))
                            continue;
                        // Unlike the lookup variants, a required but missing attribute gives null
                        // here. Null never equals a non-empty caexPath.
                        refValue = element.Attribute(attribName)?.Value;
                    }
                    // A match is an exact string equality with the full path, or with the base
                    // class Name. Values that only start with the path are not counted.
                    if (refValue == caexPath || refValue == baseClass?.Name)
                        resultList.Add(new CAEXReference(element, attribName));
                }
            }
            return resultList;
        }

        /// <summary>
        ///     Retrieves a collection of all elements with references to CAEXObjects by ID within the given
        ///     CAEXObject.
        /// </summary>
        /// <param name="caexObject">The CAEXObject specifying the scope.</param>
        /// <param name="ID">The ID to be searched for.</param>
        /// <param name="elementName">Optional parameter that can select a specific type of referring element.</param>
        public IEnumerable<ICAEXReference> ElementsWithIDReference(CAEXBasicObject caexObject, string ID,
                                                                   string elementName = "")
        {
            // An empty ID ends the search at once, so a blank reference never matches every
            // element.
            if (caexObject == null || string.IsNullOrEmpty(ID)) yield break;

            var references = GetReferences(caexObject, d => d.IsElementWithIDReference(ID), elementName)?.ToList();
            if (references == null || references.Count == 0)
                yield break;

            // Loop through every element with an ID reference
            for (var i = 0; i < references.Count; i++)
            {
                var element = references[i];

                // Special treatment for InternalLink
                if (element.IsInternalLink())
                {
                    // An InternalLink carries two ID references, and only the sides that point to
                    // this ID are returned. A link whose both sides point to it yields two
                    // references.
                    foreach (var (attribute, _) in element.IDReferencesInInternalLink().Where(r=>r.Item2 == ID))
                    {
                        yield return new CAEXReference(element, attribute);
                    }
                }
                // Special treatment for InterfaceIDMapping
                else if (element.IsInterfaceIDMapping())
                {
                    foreach (var (attribute, _) in element.IDReferenceInMapping().Where(r=>r.Item2 == ID))
                    {
                        yield return new CAEXReference(element, attribute);
                    }
                }
                // generic way to study elements with ID references
                else
                {
                    // The remaining element types are taken to carry their ID reference in the
                    // first listed reference attribute. The predicate in GetReferences has already
                    // matched the ID.
                    yield return new CAEXReference(element, element.IDReferenceAttributes()[0]);
                }
            }
        }

        /// <summary>
        /// Retrieves a list of all elements of type SystemUnitClassType which have one same relation on the same internal link.
        /// </summary>
        /// <param name="caexObject">The CAEXObject specifying the scope.</param>
        public IEnumerable<SystemUnitClassType> ElementsWithInternalLinkRelations(CAEXBasicObject caexObject)
        {
            return new CAEXEnumerable<InternalLinkType>(
                caexObject.Node.Descendants(caexObject.Node.XName("InternalLink")))
                .SelectMany(l => LinkedClasses(l).Distinct());
        }

        
        /// <summary>
        ///     Retrieves all ExternalInterfaces which are instances of the master element via its ID
        /// </summary>
        /// <param name="master">The master element to search mirrors for</param>
        ///  <returns>
        ///     An IEnumerable of ExternalInterfaces whose RefBaseClassPath is the ID of the master
        /// </returns>
        public IEnumerable<ExternalInterfaceType> ExternalInterfaceMirrors(ExternalInterfaceType master)
        {
            if (master == null) throw new ArgumentNullException(nameof(master));
            // An element without an ID can have no mirrors, so the scan is skipped. Mirrors are
            // elements whose reference attribute holds the master ID exactly.
            return string.IsNullOrEmpty(master.ID)
                       ? Array.Empty<ExternalInterfaceType>()
                       : new CAEXEnumerable<ExternalInterfaceType>(master
                                                                       .Document.Descendants(
                                                                           master.Node.XName("ExternalInterface"))
                                                                       .Where(i => i.Attribute("RefBaseClassPath")
                                                                                    ?.Value == master.ID));
        }

        /// <summary>
        /// Gets the element which has the appropriate ID.
        /// </summary>
        /// <param name="caexDocument">The CAEXDocument to search for the ID.</param>
        /// <param name="id">The ID of the element and can contain an alias as well.</param>
        /// <param name="resolveAlias">Specify whether the alias should be resolved or not.</param>
        /// <exception cref="ArgumentNullException">Is thrown when the document is NULL.</exception>
        public CAEXObject FindByID(CAEXDocument caexDocument, string id, bool resolveAlias = true)
        {
            if (caexDocument == null) throw new ArgumentNullException(nameof(caexDocument));
            if (string.IsNullOrEmpty(id))
                return null;

            var refAlias = id.AliasFromReference(caexDocument.Schema); //e.g. $1, if ID is like $1/_1234
            if (!string.IsNullOrEmpty(refAlias))
            {
                var externalReferenceType = caexDocument.ExternalReferenceFromAlias(refAlias);
                if (externalReferenceType == null || externalReferenceType.ExternalDocument == null) return null;

                if (_IDLookup?.Count > 0 && _IDLookup.TryGetValue(externalReferenceType.ExternalDocument,
                                                                  out var lookup))
                {
                    // The lookup is keyed by the ID without its alias, so the alias is stripped
                    // before indexing. An ID missing from the table is searched as without one.
                    var resolve = lookup[id.RemoveAlias()]; //e.g. $1/_1234
                    return resolve?.FirstOrDefault()?.CaexObject as CAEXObject ?? FindByID(externalReferenceType.ExternalDocument, id.RemoveAlias(), resolveAlias);
                }
                else
                {
                    // Without a table for the external document, the search recurses into that
                    // document with the alias removed. The recursive call then uses its own table
                    // or a full scan.
                    return FindByID(externalReferenceType.ExternalDocument, id.RemoveAlias(),
                                    resolveAlias);
                }
            }
            // A loaded table answers first. It holds only ExternalInterfaces, InternalElements and
            // SystemUnitClasses, so an ID it lacks falls through to the scan below.
            if (_IDLookup?.Count > 0 && _IDLookup.TryGetValue(caexDocument, out var idLookup)
                && idLookup[id].FirstOrDefault()?.CaexObject is CAEXObject found)
            {
                return found;
            }
            // Fallback full scan: every element in the whole XDocument whose ID attribute equals
            // the ID exactly (ordinal, case-sensitive). The first match in document order is
            // taken, so with duplicate IDs the earliest one wins.
            return caexDocument.XDocument.Descendants()
                               .FirstOrDefault(x => id.Equals(x.Attribute("ID")?.Value))
                               ?.CreateCAEXWrapper() as CAEXObject;
        }

        /// <summary>
        /// Gets the element which has the appropriate CAEXPath.
        /// </summary>
        /// <param name="caexDocument">The document to be searched.</param>
        /// <param name="path">The path to locate the element.</param>
        /// <param name="resolveAlias">Specifies whether the alias should be resolved or not.</param>
        /// <exception cref="ArgumentNullException">Is thrown when document is NULL.</exception>
        public CAEXObject FindByPath(CAEXDocument caexDocument, string path, bool resolveAlias = true)
        {
            // An empty path returns null before the document is checked, so a null document with
            // an empty path does not throw.
            if (string.IsNullOrEmpty(path)) return null;
            if (caexDocument == null) throw new ArgumentNullException(nameof(caexDocument));

            var refAlias = path.AliasFromReference(caexDocument.Schema); //e.g. $1, if path is like $1/r1/R1
            XElement start;
            if (!string.IsNullOrEmpty(refAlias))
            {
                var externalReferenceType = caexDocument.ExternalReferenceFromAlias(refAlias);
                if (externalReferenceType == null || externalReferenceType.ExternalDocument == null) return null;

                if (_PathLookup == null || !_PathLookup.TryGetValue(externalReferenceType.ExternalDocument, out var lookup))
                {
                    return FindByPath(externalReferenceType.ExternalDocument, path.RemoveAlias(),
                                      resolveAlias);
                }
                else
                {
                    var resolve = lookup[path.RemoveAlias()]; //e.g. $1/_1234
                    return resolve?.FirstOrDefault()?.CaexObject as CAEXObject ?? FindByPath(externalReferenceType.ExternalDocument, path.RemoveAlias(), resolveAlias);
                }
            }
            // An attribute reference is resolved in two steps. First the owner is found by its
            // instance ID through FindByID, then the attribute is found by its attribute path
            // inside that owner. A missing owner or a non-attribute owner gives null.
            if (caexDocument.IsAttributeReference(path))
            {
                var obj = FindByID(caexDocument, path.InstanceIDInAttributeReference(caexDocument, out _)) as IObjectWithAttributes;
                if (obj == null) return null;
                return obj.Attribute[path.AttributePathInAttributeReference(caexDocument, out _)];
            }
            // The path table holds only CAEX classes, keyed by CAEXPath. A path to anything else,
            // such as an instance element, finds no entry here and falls through to the walk below.
            if (_PathLookup != null && _PathLookup.TryGetValue(caexDocument, out var pathLookup)
                && pathLookup[path].FirstOrDefault()?.CaexObject is CAEXObject found)
            {
                return found;
            }
            // Walk from the CAEXFile root, taking for each path segment the first direct child
            // whose Name matches. For example, "Lib/Robot/Arm" takes three steps, and a missing
            // segment at any level returns null.
            var pathNames = path.PathNameArrayWithSeparator(caexDocument.Schema);
            start = caexDocument.CAEXFile.Node;
            foreach (var pathPart in pathNames)
            {
                start = start.Elements().FirstOrDefault(el => (el.Attribute("Name")?.Value == pathPart));
                if (start == null) return null;
            }
            return start.CreateCAEXWrapper() as CAEXObject;
        }

        /// <summary>
        /// Checks to see the document is using a full ID lookup.
        /// </summary>
        public bool IDTableIsLoaded(CAEXDocument document)
        {
            return _IDLookup?.Count > 0 && _IDLookup.ContainsKey(document);
        }

        /// <summary>
        /// Retrieves a list of all elements of type ExternalInterfaceType which have one internal link relation.
        /// </summary>
        /// <param name="caexObject">The CAEXObject specifying the scope.</param>
        public IEnumerable<ExternalInterfaceType> InterfacesWithInternalLinkRelations(CAEXBasicObject caexObject)
        {
            return new CAEXEnumerable<InternalLinkType>(caexObject.Node.Descendants(caexObject.Node.XName("InternalLink")))
                .SelectMany(l => LinkedInterfaces(l).Distinct());
        }

        /// <summary>
        /// Retrieves all InternalElements which are instances of the master element via its ID
        /// </summary>
        /// <param name="master">The master element to search mirrors for</param>
        ///  <returns>
        /// An IEnumerable of InternalElements whose RefBaseSystemUnitPath is the ID of the master
        /// </returns>
        public IEnumerable<InternalElementType> InternalElementMirrors(InternalElementType master)
        {
            if (master == null) throw new ArgumentNullException(nameof(master));
            return string.IsNullOrEmpty(master.ID)
                       ? Array.Empty<InternalElementType>()
                       : new CAEXEnumerable<InternalElementType>(master
                                                                     .Document.Descendants(
                                                                         master.Node.XName("InternalElement"))
                                                                     .Where(i => i.Attribute("RefBaseSystemUnitPath")
                                                                                    ?.Value == master.ID));
        }

        /// <summary>
        /// Retrieves all InternalLinks belonging to the given CAEXClass 
        /// </summary>
        public IEnumerable<InternalLinkType> InternalLinksToElement(SystemUnitClassType systemUnitClass)
        {

            if (systemUnitClass == null) throw new ArgumentNullException(nameof(systemUnitClass));
            // Links are gathered from the class and from every ancestor, since a link is stored in
            // a container above the elements it joins. They are then kept only if one end resolves
            // to this class.
            var result = systemUnitClass.Node.AncestorsAndSelf()
                                                 .SelectMany(e => e.Elements(systemUnitClass.XName("InternalLink")))
                                                 .ToList();

            // this covers all internal links over the boundaries of the system unit class hierarchy.
            // so you're be able to find it, even if you're searching from a parent class
            var siblings = systemUnitClass.Node.Parent?.Elements(systemUnitClass.XName("InternalElement"));
            if (siblings != null)
            {
                foreach (var sibling in siblings)
                {
                    // Links stored under siblings (and the siblings' ancestors) are added too. The
                    // shared ancestors are scanned again, which gives duplicates that the later
                    // Distinct removes.
                    if (sibling != systemUnitClass.Node)
                    {
                        result.AddRange(sibling.AncestorsAndSelf()
                                               .SelectMany(e =>
                                                           e.Elements(systemUnitClass.XName("InternalLink"))));
                    }
                }
            }
            return result.Where(il => il != null)
                         .Select(il => new InternalLinkType(il))
                         .Where(link => (link.ASystemUnitClass != null && link.ASystemUnitClass.Equals(systemUnitClass)) ||
                                        (link.BSystemUnitClass != null && link.BSystemUnitClass.Equals(systemUnitClass)))
                         .Distinct()
                         .ToList();
        }

        /// <summary>
        ///     Retrieves all InternalLinks belonging to the given ExternalInterface
        /// </summary>
        public IEnumerable<InternalLinkType> InternalLinksToInterface(ExternalInterfaceType externalInterface)
        {
            if (externalInterface == null) throw new ArgumentNullException(nameof(externalInterface));
            var query = externalInterface.Node.Ancestors()
                                         .SelectMany(e => e.Elements(externalInterface.XName("InternalLink")))
                                         .Where(il => il != null)
                                         .Select(il => new InternalLinkType(il))
                                         .Where(link => (link.AInterface != null && link.AInterface.Equals(externalInterface)) ||
                                                        (link.BInterface != null && link.BInterface.Equals(externalInterface)));
            // When the interface belongs to a system unit class, the links found around that class
            // are added as well, filtered again to those that touch this interface.
            var linkedClass = externalInterface.AssociatedObject as SystemUnitClassType;
            if (linkedClass != null)
            {
                var classlinks = InternalLinksToElement(linkedClass).Where(link=> (link.AInterface != null && link.AInterface.Equals(externalInterface)) ||
                                                                                  (link.BInterface != null && link.BInterface.Equals(externalInterface)));
                query = query.Concat(classlinks);
            }
            return query.Distinct().ToList();
        }

        /// <summary>
        /// Checks to see if CAEXObject is probably a master element
        /// </summary>
        /// <param name="element">The CAEXObject to search for references</param>
        ///  <returns>
        ///     true if there are children referencing CAEXObject
        /// </returns>
        public bool IsMaster(InternalElementType element)
        {
            // The master test counts only referrers of the same kind. For example, an
            // ExternalInterface that refers to an InternalElement's ID does not make it a master.
            return ElementsWithIDReference(element.CAEXDocument().CAEXFile, element.ID).Any(e => e.CaexObject is InternalElementType);
        }

        /// <summary>
        /// Checks to see if CAEXObject is probably a master element
        /// </summary>
        /// <param name="element">The CAEXObject to search for references</param>
        ///  <returns>
        ///     true if there are children referencing CAEXObject
        /// </returns>
        public bool IsMaster(ExternalInterfaceType element)
        {
            return ElementsWithIDReference(element.CAEXDocument().CAEXFile, element.ID).Any(e => e.CaexObject is ExternalInterfaceType);
        }

        /// <summary>
        /// Checks to see if CAEXAttribute has any dependencies to mirror attributes (RefIDPath-attribute)
        /// </summary>
        /// <param name="attribute">An CAEXAttribute</param>
        public bool IsMaster(AttributeType attribute)
        {
            // Same rule as AttributeMirrors: the ID of the owning element plus a suffix match of
            // the attribute path. The result is true as soon as one mirror is found.
            var masterID = attribute.Node.Ancestors().FirstOrDefault(a => a.Name.LocalName != "Attribute").CAEXIDOfElement();
            var masterPath = attribute.CAEXPath();
            return ElementsWithIDReference(attribute.CAEXDocument().CAEXFile, masterID)
                   .Where(e => e.CaexObject is AttributeType)
                   .Select(mirror => mirror.CaexObject.GetXAttributeValue(mirror.ReferenceAttributeName))
                   .Select(attributeReference => string.Join("/", attributeReference.AttributePathInAttributeReference(attribute.CAEXDocument(), out _)))
                   .Any(masterPath.EndsWith);
        }

        /// <summary>
        /// Checks to see if CAEXObject has any dependencies to it by CAEXPath or IDRef references.
        /// </summary>
        /// <param name="caexObject">Any CAEXObject</param>
        public bool IsReferenced(CAEXObject caexObject)
        {
            var n = caexObject.Node;
            // Direct children of the same element name that refer to this path are checked first,
            // as a cheap test, before a search of the whole document.
            return n.Elements(n.Name).Any(e => e.Attribute(e.PathReferenceAttributeName())?.Value == caexObject.CAEXPath()) || 
                   ElementsWithCAEXPathReference(caexObject.CAEXDocument().CAEXFile, caexObject.CAEXPath()).Any();
        }
        

        /// <summary>
        /// Creates a lookup used for fast lookups of ID elements by ID attribute value for a document. Subscribes to
        /// source document changed event so that document modifications after aren't reflected in this lookup.
        /// </summary>
        /// <param name="document">The document to be used for the lookup.</param>
        public void LoadIDTable(CAEXDocument document)
        {
            if (_IDLookup == null) _IDLookup = new Dictionary<CAEXDocument, ILookup<string, ICAEXReference>>();
            _IDLookup[document] = AllElementsWithIDsFromDocument(document.CAEXFile);
            // Removing the handler before adding it means reloading the same document subscribes
            // only once. Without this step every reload would add one more call of the handler per
            // change event.
            document.XDocument.Changed -= XDocument_Changed;
            document.XDocument.Changed += XDocument_Changed;
        }

        /// <summary>
        /// Creates a lookup used for fast lookups of elements by CAEXPath for a document. Subscribes to
        /// source document changed event so that document modifications after aren't reflected in this lookup.
        /// </summary>
        /// <param name="document">The document to be used for the lookup.</param>
        public void LoadPathTable(CAEXDocument document)
        {
            if (_PathLookup == null) _PathLookup = new Dictionary<CAEXDocument, ILookup<string, ICAEXReference>>();
            _PathLookup[document] = AllElementsIdentifiedByCAEXPathFromDocument(document.CAEXFile);
            // This uses the same handler as LoadIDTable, so the remove-then-add keeps one
            // subscription even when both tables are loaded for the same document.
            document.XDocument.Changed -= XDocument_Changed;
            document.XDocument.Changed += XDocument_Changed;
        }

        /// <summary>
        /// Checks to see the document is using a full CAEXPath lookup.
        /// </summary>
        public bool PathTableIsLoaded(CAEXDocument document)
        {
            return _PathLookup?.ContainsKey(document) == true;
        }

        /// <summary>
        /// Forcibly unloads document from internal ID lookup cache.
        /// </summary>
        public void UnloadIDTable(CAEXDocument document)
        {
            // Removing a document that is not loaded does nothing. The Changed subscription is
            // kept after unloading.
            if (IDTableIsLoaded(document))
                _IDLookup.Remove(document);
        }

        /// <summary>
        /// Forcibly unloads document from internal Path lookup cache.
        /// </summary>
        public void UnloadPathTable(CAEXDocument document)
        {
            if (PathTableIsLoaded(document))
                _PathLookup.Remove(document);
        }

        private static IEnumerable<XElement> GetReferences(CAEXBasicObject caexObject, Func<XElement, bool> predicate, string elementName, bool includeSelf = false)
        {
            // A null object or a null node gives an empty sequence, not null, so the ?.ToList()
            // callers never see null from here.
            var n = caexObject?.Node;
            if (n != null)
            {
                if (!includeSelf)
                {
                    // An elementName narrows the search to elements with that local name in the
                    // namespace of caexObject. When includeSelf is false, the scope element itself
                    // is never tested.
                    return string.IsNullOrEmpty(elementName)
                                   ? n.Descendants().Where(predicate)
                                   : n.Descendants(caexObject.XName(elementName)).Where(predicate);
                }
                return string.IsNullOrEmpty(elementName)
                               ? n.DescendantsAndSelf().Where(predicate)
                               : n.DescendantsAndSelf(caexObject.XName(elementName)).Where(predicate);
            }
            return Array.Empty<XElement>();
        }

        /// <summary>
        ///     Retieves the SystemUnitClasses from a linkType. Also takes into account only one interface is defined.
        /// </summary>
        private static IEnumerable<SystemUnitClassType> LinkedClasses(InternalLinkType il)
        {
            if (il.ASystemUnitClass != null)
                yield return il.ASystemUnitClass;
            if (il.BSystemUnitClass != null)
                yield return il.BSystemUnitClass;
        }

        /// <summary>
        ///     Retieves the ExternalInterfaces from a linkType. Also takes into account only one interface is defined.
        /// </summary>
        private static IEnumerable<ExternalInterfaceType> LinkedInterfaces(InternalLinkType il)
        {
            if (il.AInterface != null)
                yield return il.AInterface;
            if (il.BInterface != null)
                yield return il.BInterface;
        }

        /// <summary>
        ///     Converts a resultlist into a lookup object
        /// </summary>
        /// <param name="resultList">List to be converted</param>
        /// <returns>A lookup containing all results from the search</returns>
        private static ILookup<string, ICAEXReference> ToLookup(IEnumerable<(string, ICAEXReference)> resultList)
        {
            return resultList.ToLookup(pair => pair.Item1, pair => pair.Item2);
        }
        
        
        private static ILookup<string, ICAEXReference> AllElementsIdentifiedByCAEXPathFromDocument(CAEXBasicObject caexObject)
        {
            // Keyed by CAEXPath, and only CAEX classes are indexed. Classes that share a path are
            // grouped under one key, and the lookup returns the first of them.
            return caexObject.Node.Descendants()
                       .Where(d => d.IsCAEXClass())
                       .Select(e => new { e, id = e.CAEXPath() })
                       .ToLookup(pair => pair.id, pair => (ICAEXReference)new CAEXReference(pair.e, "Name"))
                   ?? EmptyLookup<string, ICAEXReference>.Instance;
        }

        private static ILookup<string, ICAEXReference> AllElementsWithIDsFromDocument(CAEXBasicObject caexObject)
        {
            // Keyed by the element's ID. Duplicate IDs fall into one group, and readers take the
            // first in document order.
            return caexObject.Node.Descendants()
                       .Where(d => d.IsElementWithMandatoryID())
                       .Select(e => new { e, id = e.CAEXIDOfElement() })
                       .ToLookup(pair => pair.id, pair => (ICAEXReference)new CAEXReference(pair.e, "ID"))
                   ?? EmptyLookup<string, ICAEXReference>.Instance;
        }

        /// <summary>
        /// Attaching this handler does not update or clear the ID and path tables, because no case
        /// changes them. After a document is edited, a loaded table can return elements that were
        /// removed or renamed, or can miss new ones, until LoadIDTable or LoadPathTable is called
        /// again.
        /// </summary>
        private void XDocument_Changed(object sender, XObjectChangeEventArgs e)
        {
            switch (e.ObjectChange)
            {
                case XObjectChange.Add:
                    break;
                case XObjectChange.Remove:
                    break;
                case XObjectChange.Name:
                    break;
                case XObjectChange.Value:
                    break;
            }
        }
    }
}
