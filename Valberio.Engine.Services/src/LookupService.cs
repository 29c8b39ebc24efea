/*
 * Keeps one set of lookup tables per loaded CAEX document and answers reference, ID, path, alias,
 * mirror and internal-link queries from those tables. A document's tables are built the first time
 * any query or change handler asks the document dictionary for them, through
 * CreateTablesForDocument. After that they are kept current by handlers on the static CaexCommand
 * change events, which run while the instance is subscribed. Register places the single instance
 * in the ServiceLocator as IQuery and IAutoUpdate, and UnRegister detaches and clears it.
 * Reference rewrites reported back by the tables raise ReferenceUpdated only while auto-update is
 * enabled and the owning document supports it.
 */
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Commands;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Services.Generique;
using Valberio.Engine.Services.Interfaces;
using Valberio.Engine.Services.Lookup;
using Valberio.Engine.XML;
using Valberio.Engine.Xml.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Valberio.Engine.Services
{
    /// <summary>
    /// ServiceLocator(USingLocationsService) for access to all CAEXObjects in the document.<br/>
    /// Different lookups provide information e.g. about <br/>
    ///  - reference lists<br/>
    ///  - external interface reference<br/>
    ///  - element mirror, external interface mirror, attribute mirror<br/>
    /// </summary>
    public class LookupService 
        : IQuery, IAMLService, IAutoUpdate, IXMLDocumentRegistry
    {
        /// <summary>
        /// Holds the ReferenceUpdated subscribers; they are raised only through OnReferenceUpdate,
        /// after SupportsUpdate has agreed.
        /// </summary>
        private readonly WeakEventSource<UpdateEventArgs> _myEventSource = new WeakEventSource<UpdateEventArgs>();
        /// <summary>
        /// One LookupTables per document, created on demand through the CreateNew factory set in
        /// the constructor; every query and change handler reads its tables from here.
        /// </summary>
        private readonly DocumentReferenceDictionary<LookupTables> _caexElementDictionary;
        private readonly Array _changeModeValues;
        /// <summary>
        /// Set while a change handler runs, so change events raised by the tables' own updates are
        /// ignored instead of re-entering the handlers.
        /// </summary>
        private bool _paused;
        /// <summary>
        /// Documents whose tables are being built right now; a second request for the same document
        /// during the build is rejected in CreateTablesForDocument.
        /// </summary>
        private List<CAEXDocument> _documentsLoading = new List<CAEXDocument>();

        /// <summary>
        /// Register this service as value for the service locator.<br/>
        /// Thereby <code> ServiceLocator.QueryService  </code> will refer to this services resources for queries.
        /// </summary>
        public static LookupService Register()
        {
            // The constructor already stores this instance in the static LookUpService, so
            // UnRegister can find it even if the locator has since been changed.
            var value = new LookupService();
            ServiceLocator.Register<IQuery>(value);
            ServiceLocator.Register<IAutoUpdate>(value);

            return value;
        }

        /// <summary>
        /// Unregister this service as value for the service locator. <br/>
        /// Thereby <code> ServiceLocator.QueryService  </code> will refer to <br/>
        /// the <see cref="T:Valberio.Engine.Services.DefaultQueryService"/> on the next call.
        /// </summary>
        public static void UnRegister()
        {
            // Clears whatever instance the constructor last recorded, then also unregisters and
            // clears the instance the locator holds, if that one is a LookupService.
            LookUpService?.Dispose();
            if (ServiceLocator.GetService<IAutoUpdate>() is LookupService lookupService)
            {
                ServiceLocator.UnRegister<IQuery>();
                ServiceLocator.UnRegister<IAutoUpdate>();
                lookupService.Dispose();
            }
        }

        /// <summary>
        /// Construct over <see cref="T:Valberio.Engine.Services.LookupService"/> directly acc. to value in the locator.<br/>
        /// The usage is e.g.
        ///   var queryService = ServiceLocator.LookupService<br/>
        ///   queryService.Reset();<br/>
        ///   foreach (var doc in documents)<br/>
        ///     queryService.AddDocument(doc);<br/> 
        ///  
        /// </summary>
        private LookupService()
        {
            _caexElementDictionary = new DocumentReferenceDictionary<LookupTables>();
            // Subscribing to the static events keeps this instance reachable from CaexCommand
            // until Dispose or Suspend removes the handlers.
            CaexCommand.CAEXElementChangedEvent += CAEXElementChangedHandler;
            CaexCommand.CAEXElementChangingEvent += CAEXElementChangingHandler;
            _changeModeValues = Enum.GetValues(typeof(CAEXElementChangeMode));
            // Building tables is deferred to the dictionary: it calls CreateTablesForDocument when
            // a document's tables are requested and not yet present.
            _caexElementDictionary.CreateNew = CreateTablesForDocument;
            LookUpService = this;
        }

        internal void Resume()
        {
            // Removing the handlers first keeps Resume from subscribing them twice when they are
            // already attached, which would run every update twice.
            Suspend();
            CaexCommand.CAEXElementChangedEvent += CAEXElementChangedHandler;
            CaexCommand.CAEXElementChangingEvent += CAEXElementChangingHandler;
        }

        internal void Suspend()
        {
            CaexCommand.CAEXElementChangedEvent -= CAEXElementChangedHandler;
            CaexCommand.CAEXElementChangingEvent -= CAEXElementChangingHandler;
        }

        /// <summary>
        /// Builds the tables from the whole CAEXFile of the document. During the build the change
        /// handlers are detached and the service is taken out of the locator, so locator queries
        /// made while loading don't go back into this half-filled service. The finally block always
        /// registers and resumes again, even when the build throws.
        /// </summary>
        private LookupTables CreateTablesForDocument(CAEXDocument document)
        {
            LookupTables lookupTables = null;
            try
            {
                Suspend();
                ServiceLocator.UnRegister<IQuery>();
                ServiceLocator.UnRegister<IAutoUpdate>();
                // A second request for a document that is already loading would start a nested
                // build of the same tables, so it fails instead.
                if (_documentsLoading.Contains(document))
                    throw new InvalidOperationException("LookupService Document Registration");
                _documentsLoading.Add(document);
                lookupTables = new LookupTables(this, document);
                lookupTables?.AddElementAndDescendants(document.CAEXFile);
                _documentsLoading.Remove(document);
            }
            finally
            {
                ServiceLocator.Register<IQuery>(this);
                ServiceLocator.Register<IAutoUpdate>(this);
                Resume();
            }

            // Reached only when the build succeeded; the dictionary receives the filled tables.
            return lookupTables;
        }

        /// <inheritdoc />
        public event EventHandler<UpdateEventArgs> ReferenceUpdated
        {
            // Subscription goes through the weak event source rather than a plain delegate field.
            add => _myEventSource.Subscribe(value);
            remove => _myEventSource.Unsubscribe(value);
        }

        /// <inheritdoc />
        public bool IsAutoUpdateEnabled { get; set; }

        /// <summary>
        /// If LookupService has been registered by Register(), it provides access to last instanced service.
        /// </summary>
        internal static LookupService LookUpService { get; private set; }

        /// <inheritdoc />
        public void AddDocument(CAEXDocument doc)
        {
            if (doc == null)
                throw new ArgumentNullException(nameof(doc));
            // The returned tables are not used; calling GetOrLoadValue makes the dictionary hold
            // tables for the document, building them now if needed.
            _caexElementDictionary.GetOrLoadValue(doc.XDocument);
        }

        /// <inheritdoc />
        public IEnumerable<CAEXObject> AllClassReferences(CAEXDocument document,
            string classPath,
            string elementName = "")
        {
            // A null document or one without an XDocument yields an empty sequence, not an
            // exception.
            if (document?.XDocument == null)
                return Array.Empty<CAEXObject>();
            // Entries whose object isn't a CAEXObject come out as null items, because the
            // projection uses "as".
            return _caexElementDictionary
                .GetOrLoadValue(document.XDocument)
                ?.ClassTable
                .PathReferencesToPathByFilter(classPath, elementName, true)
                .Select(r => r.CaexObject as CAEXObject) ?? Array.Empty<CAEXObject>();
        }


        /// <inheritdoc />
        public IEnumerable<CAEXObject> AllClassReferences(CAEXObject caexObject)
        {
            // Only classes that can carry a base class reference can be referenced this way, so
            // any other object gets an empty result.
            if (caexObject is not IClassWithBaseClassReference)
                return Array.Empty<CAEXObject>();
            return _caexElementDictionary
                   .GetOrLoadValue(caexObject.Document)
                   ?.ClassTable
                   .AllPathReferencesToObject(caexObject)
                   .Select(r => r.CaexObject)
                   .OfType<IClassWithBaseClassReference>()
                   .Cast<CAEXObject>()
               ?? Array.Empty<CAEXObject>();
        }

        /// <inheritdoc />
        public IEnumerable<CAEXObject> AllClassReferencesDeep(CAEXObject caexObject)
        {
            // Walks derived classes recursively: with B referencing A and C referencing B, calling
            // it for A returns B, then C. The foreach still runs over the direct references taken
            // before the loop, and each step appends that item's own deep result to a lazily
            // concatenated sequence.
            if (caexObject is not IClassWithBaseClassReference)
                return Array.Empty<CAEXObject>();
            var result =
                AllClassReferences(caexObject);
            foreach (var item in result)
            {
                result = result.Concat(AllClassReferencesDeep(item));
            }
            return result;
        }

        /// <inheritdoc />
        public IEnumerable<CAEXObject> AllClassReferencesDeep(CAEXDocument document, string classPath,
            string elementName = "")
        {
            // Unlike the shallow overload, a blank classPath also returns empty here.
            if (document?.XDocument == null || string.IsNullOrWhiteSpace(classPath))
                return Array.Empty<CAEXObject>();
            var table = _caexElementDictionary.GetOrLoadValue(document.XDocument);
            if (table == null)
                return Array.Empty<CAEXObject>();
            // The null passes no object to narrow the search, and the result keeps only CAEXObject
            // items.
            return table.AllClassReferencesDeep(classPath, elementName, true, null)
                     .OfType<CAEXObject>();
        }

        /// <inheritdoc />
        public ILookup<string, ICAEXReference> AllElementsIdentifiedByCAEXPath(CAEXBasicObject caexObject)

        {
            if (caexObject == null)
                throw new ArgumentNullException(nameof(caexObject));
            // No empty fallback is given here, so the result is null when the dictionary returns
            // no tables for the document.
            return _caexElementDictionary.GetOrLoadValue(caexObject.Document)?
                .ClassTable
                .AllClasses(caexObject);
        }

        /// <inheritdoc />
        public ILookup<string, ICAEXReference> AllElementsWithAliasReference(CAEXBasicObject caexObject,
            string elementName = "")
        {
            if (caexObject == null)
                throw new ArgumentNullException(nameof(caexObject));
            // Each alias reference is a pair; its first item is the lookup key and its second item
            // the grouped reference.
            return _caexElementDictionary.GetOrLoadValue(caexObject.Document)?
                .AliasTable
                .AliasReferencesByFilter(caexObject, elementName, true)
                .ToLookup(p => p.Item1, p => (ICAEXReference) p.Item2) ??
                   EmptyLookup<string, ICAEXReference>.Instance;
        }

        /// <inheritdoc />
        public ILookup<string, ICAEXReference> AllElementsWithCAEXPathReference(CAEXBasicObject caexObject,
            string elementName = "",
            bool includeSelf = false)
        {
            if (caexObject == null)
                throw new ArgumentNullException(nameof(caexObject));
            // Grouped by the value of the path reference attribute, so all elements that refer to
            // the same path share one key.
            return _caexElementDictionary.GetOrLoadValue(caexObject.Document)?
                .PathReferencesByFilter(caexObject, elementName, includeSelf)
                .ToLookup(p => p.ReferenceAttributeValue, p => (ICAEXReference) p) ??
                   EmptyLookup<string, ICAEXReference>.Instance;
        }

        /// <inheritdoc />
        public ILookup<string, ICAEXReference> AllElementsWithIDReference(CAEXBasicObject caexObject,
            string elementName = "")
        {
            if (caexObject == null)
                throw new ArgumentNullException(nameof(caexObject));
            // Grouped by the referenced ID; the true passed to the filter is fixed and not exposed
            // to callers.
            return _caexElementDictionary.GetOrLoadValue(caexObject.Document)?
                .IDReferencesByFilter(caexObject, elementName, true)
                .ToLookup(p => p.ReferenceID, p => (ICAEXReference) p) ??
                   EmptyLookup<string, ICAEXReference>.Instance;
        }

        /// <inheritdoc />
        public ILookup<string, ICAEXReference> AllElementsWithIDs(CAEXBasicObject caexObject,
            string ID = "") =>
            caexObject == null
                ? throw new ArgumentNullException(nameof(caexObject))
                : _caexElementDictionary.GetOrLoadValue(caexObject.Document)?
                      .IDTable.AllElementsWithID(caexObject, ID)
                      .ToLookup(p => p.Item1, p => (ICAEXReference) p.Item2) ??
                  EmptyLookup<string, ICAEXReference>.Instance;

        /// <inheritdoc />
        public IEnumerable<SystemUnitClassType> AllElementsWithInternalLinks(CAEXBasicObject caexObject) =>
            caexObject?.Document == null
                ? throw new ArgumentNullException(nameof(caexObject))
                : ServiceLocator.DefaultQueryService.AllElementsWithInternalLinks(caexObject);

        /// <inheritdoc />
        public ILookup<string, ICAEXReference> AllElementsWithNameReference(CAEXBasicObject caexObject,
            string elementName = "")
        {
            if (caexObject?.Document == null)
                throw new ArgumentNullException(nameof(caexObject));
            // Requires a document, unlike several sibling methods that only check the object
            // itself.
            var table = _caexElementDictionary.GetOrLoadValue(caexObject.Document);
            return table == null
                ? EmptyLookup<string, ICAEXReference>.Instance
                : table
                    .NameRefTable
                    .GetAllElementsWithNameReference(caexObject, elementName)
                    .ToLookup(p => p.ReferenceName, p => (ICAEXReference) p);
        }

        /// <inheritdoc />
        public IEnumerable<ExternalInterfaceType> AllExternalDataReferences(CAEXDocument document,
            CAEXBasicObject caexObject = null) =>
            AllExternalInterfacesOfType(document,
                "QuaviFenInterfaceClassLib/QuaviFenBaseInterface/ExternalDataConnector", caexObject);


        /// <inheritdoc />
        public IEnumerable<ExternalInterfaceType> AllExternalInterfacesOfType(CAEXDocument document,
            string interfaceClassPath,
            CAEXBasicObject caexObject = null)
        {
            // A null or empty class path throws, while a null caexObject leaves the search over
            // the whole document.
            if (string.IsNullOrEmpty(interfaceClassPath))
                throw new ArgumentNullException(nameof(interfaceClassPath));
            // The document itself is dereferenced without a check here.
            var table = _caexElementDictionary.GetOrLoadValue(document.XDocument);
            // Searches InterfaceClass elements derived from interfaceClassPath, with false for the
            // flag the other deep searches pass as true, limited to caexObject when one is given,
            // and keeps only external interfaces.
            return table == null
                ? Array.Empty<ExternalInterfaceType>()
                : table.AllClassReferencesDeep(interfaceClassPath,
                    "InterfaceClass",
                    false,
                    caexObject)
                    .OfType<ExternalInterfaceType>();
        }

        /// <inheritdoc />
        public IEnumerable<InternalElementType> AllInternalElementsWithInternalLinks(CAEXBasicObject caexObject) =>
            caexObject?.Document == null
                ? throw new ArgumentNullException(nameof(caexObject))
                : ServiceLocator.DefaultQueryService.AllInternalElementsWithInternalLinks(caexObject);

        /// <inheritdoc />
        public IEnumerable<AttributeType> AttributeMirrors(AttributeType master)

        {
            // The attribute must belong to a document, because its mirrors are looked up in that
            // document's ID table.
            if (master?.Document == null)
                throw new ArgumentNullException(nameof(master));
            return _caexElementDictionary.GetOrLoadValue(master.Document)?
                       .IDTable.AttributeMirrors(master)
                   ?? Array.Empty<AttributeType>();
        }


        /// <inheritdoc />
        public IEnumerable<ICAEXReference> ElementsWithAliasReference(CAEXBasicObject caexObject, string alias,
            string elementName = "")
        {
            if (caexObject?.Document == null)
                throw new ArgumentNullException(nameof(caexObject));
            // Identifier.ANY lets the alias table match the alias however it is used in the
            // reference.
            return _caexElementDictionary.GetOrLoadValue(caexObject.Document)?
                       .AliasTable
                       .ElementsWithAliasReference(caexObject, alias, CAEXNode.Identifier.ANY,
                           elementName)
                   ?? Array.Empty<CAEXNodeReference>();
        }

        /// <inheritdoc />
        public IEnumerable<ICAEXReference> ElementsWithCAEXPathReference(CAEXBasicObject caexObject,
            string caexPath,
            string elementName = "")
        {
            if (caexObject?.Document == null)
                throw new ArgumentNullException(nameof(caexObject));
            // A blank path returns null, not an empty sequence, so callers have to handle both.
            if (string.IsNullOrWhiteSpace(caexPath))
                return null;
            var table = _caexElementDictionary.GetOrLoadValue(caexObject.Document);
            // A path that starts with an alias from an external reference is looked up in the
            // alias table and then narrowed to exact matches of the full reference value. Any
            // other path is looked up among the descendant path references in the class table.
            var alias = CAEXPathBuilder.AliasFromReference(caexPath, caexObject.CAEXSchema());
            return string.IsNullOrEmpty(alias)
                ? table?.ClassTable.DescendantPathReferencesToPath(caexObject, caexPath, elementName, false) ??
                  Array.Empty<CAEXReference>()
                : table?.AliasTable.ElementsWithAliasReference(caexObject, alias, CAEXNode.Identifier.NAME,
                        elementName)
                    ?.Where(a => a.ReferenceAttributeValue == caexPath)
                  ??
                  Array.Empty<CAEXNodeReference>();
        } 

        /// <inheritdoc />
        public IEnumerable<ICAEXReference> ElementsWithIDReference(CAEXBasicObject caexObject, string ID,
            string elementName = "")
        {
            // Only the object is checked; its document is passed on as is.
            if (caexObject == null)
                throw new ArgumentNullException(nameof(caexObject));
            var table = _caexElementDictionary.GetOrLoadValue(caexObject.Document);
            // Same split as ElementsWithCAEXPathReference: an aliased ID is matched in the alias
            // table with Identifier.ID, and a plain ID goes to the ID table.
            var alias = CAEXPathBuilder.AliasFromReference(ID, caexObject.CAEXSchema());
            return string.IsNullOrEmpty(alias)
                ? table?.IDTable.ElementsWithIDReference(caexObject, ID, elementName) ??
                  Array.Empty<ICAEXReference>()
                : table?.AliasTable.ElementsWithAliasReference(caexObject, alias, CAEXNode.Identifier.ID, elementName)
                    ?.Where(a => a.ReferenceAttributeValue == ID)
                  ?? Array.Empty<CAEXNodeReference>();
        }

        /// <inheritdoc />
        public IEnumerable<SystemUnitClassType> ElementsWithInternalLinkRelations(CAEXBasicObject caexObject)
        {
            if (caexObject == null)
                throw new ArgumentNullException(nameof(caexObject));
            // Returns empty when the document has no tables, never null.
            return _caexElementDictionary.GetOrLoadValue(caexObject.Document)?
                       .IDTable.ElementsWithInternalLinkRelations(caexObject)
                   ?? Array.Empty<SystemUnitClassType>();
        }


        /// <inheritdoc />
        public IEnumerable<ExternalInterfaceType> ExternalInterfaceMirrors(ExternalInterfaceType master) =>
            master == null
                ? throw new ArgumentNullException(nameof(master))
                : _caexElementDictionary.GetOrLoadValue(master.Document)?.IDTable
                          .FindByID(master.ID)?
                          .InterfaceMirrors
                          .Select(r => r.CaexObject as ExternalInterfaceType)
                  ?? Array.Empty<ExternalInterfaceType>();

        /// <inheritdoc />
        public CAEXObject FindByID(CAEXDocument doc, string id, bool resolveAlias = true)
        {
            // A blank id or a null document gives null instead of an exception.
            if (string.IsNullOrWhiteSpace(id) || doc == null)
                return null;
            var alias = CAEXPathBuilder.AliasFromReference(id, doc.Schema);
            // An ID with an alias belongs to an externally referenced document; without
            // resolveAlias, or when the alias or its document can't be found, the result is null.
            if (!string.IsNullOrEmpty(alias))
            {
                if (!resolveAlias)
                    return null;
                var refType = doc.ExternalReferenceFromAlias(alias);
                if (refType == null)
                    return null;
                var externalDocument = refType.ExternalDocument;
                if (externalDocument == null)
                    return null;
                // The alias is stripped and the lookup continues in the external document, which
                // may in turn resolve aliases of its own.
                return externalDocument.FindByID(CAEXPathBuilder.RemoveAlias(id, null), true);
            }

            // A local hit is an XElement, which is wrapped in a new CAEX object; null at any step
            // yields null.
            return _caexElementDictionary.GetOrLoadValue(doc.XDocument)?
                       .IDTable
                       .FindByID(id)?
                       .Element?
                       .CreateCAEXWrapper()
                   as CAEXObject;
        }

        /// <inheritdoc />
        public CAEXObject FindByPath(CAEXDocument doc, string path, bool resolveAlias = true)
        {
            // Mirrors FindByID, with paths looked up in the class table instead of IDs in the ID
            // table.
            if (string.IsNullOrWhiteSpace(path) || doc == null)
                return null;
            var alias = CAEXPathBuilder.AliasFromReference(path, doc.Schema);
            if (!string.IsNullOrEmpty(alias))
            {
                if (!resolveAlias)
                    return null;
                var refType = doc.ExternalReferenceFromAlias(alias);
                // Recursion with the external document runs through this method again; a missing
                // external document is then caught by the doc == null check at the top.
                return (refType == null) ? null : FindByPath(refType.ExternalDocument, CAEXPathBuilder.RemoveAlias(path, null), true);
            }
            return _caexElementDictionary.GetOrLoadValue(doc.XDocument)?
                       .ClassTable.FindByPath(path)?
                       .Element?
                       .CreateCAEXWrapper()
                   as CAEXObject;
        }

        /// <inheritdoc />
        public IEnumerable<ExternalInterfaceType> InterfacesWithInternalLinkRelations(CAEXBasicObject caexObject)
        {
            if (caexObject == null)
                throw new ArgumentNullException(nameof(caexObject));
            // Internal link relations of interfaces are read from the ID table.
            return _caexElementDictionary.GetOrLoadValue(caexObject.Document)?
                       .IDTable.InterfacesWithInternalLinkRelations(caexObject)
                   ?? Array.Empty<ExternalInterfaceType>();
        }

        /// <inheritdoc />
        public IEnumerable<InternalElementType> InternalElementMirrors(InternalElementType master) =>
            master == null
                ? throw new ArgumentNullException(nameof(master))
                : _caexElementDictionary.GetOrLoadValue(master.Document)?
                      .IDTable.FindByID(master.ID)?
                      .ElementMirrors
                      .Select(r => r.CaexObject as InternalElementType)
                  ?? Array.Empty<InternalElementType>();

        /// <inheritdoc />
        public IEnumerable<InternalLinkType> InternalLinksToElement(SystemUnitClassType systemUnitClass)
        {
            if (systemUnitClass == null)
                throw new ArgumentNullException(nameof(systemUnitClass));
            // The ID table gives the links that point at this system unit class; no tables means
            // an empty result.
            return _caexElementDictionary.GetOrLoadValue(systemUnitClass.Document)?
                       .IDTable.InternalLinksToElement(systemUnitClass)
                   ?? Array.Empty<InternalLinkType>();
        }

        /// <inheritdoc />
        public IEnumerable<InternalLinkType> InternalLinksToInterface(ExternalInterfaceType externalInterface)
        {
            if (externalInterface == null)
                throw new ArgumentNullException(nameof(externalInterface));
            // Same as InternalLinksToElement, for links whose ends point at this interface.
            return _caexElementDictionary.GetOrLoadValue(externalInterface.Document)?
                       .IDTable.InternalLinksToInterface(externalInterface)
                   ?? Array.Empty<InternalLinkType>();
        }

        /// <inheritdoc />
        public bool IsMaster(InternalElementType element) =>
            element == null
                ? throw new ArgumentNullException(nameof(element))
                : _caexElementDictionary.GetOrLoadValue(element.Document)?
                    .IDTable.FindByID(element.ID)?
                    .ElementMirrors.Any() ?? false;

        /// <inheritdoc />
        public bool IsMaster(ExternalInterfaceType element) =>
            element == null
                ? throw new ArgumentNullException(nameof(element))
                : _caexElementDictionary.GetOrLoadValue(element.Document)?
                    .IDTable.FindByID(element.ID)?
                    .InterfaceMirrors.Any() ?? false;

        /// <inheritdoc />
        public bool IsMaster(AttributeType attribute) =>
            attribute == null
                ? throw new ArgumentNullException(nameof(attribute))
                : _caexElementDictionary.GetOrLoadValue(attribute.Document)?
                      .IDTable.IsAttributeMaster(attribute) ??
                  false;

        /// <inheritdoc />
        public bool IsReferenced(CAEXObject caexObject) =>
            caexObject.Node.Elements(caexObject.Node.Name)
                .Any(e => e.Attribute(e.PathReferenceAttributeName())?.Value == caexObject.CAEXPath())
            || _caexElementDictionary.GetOrLoadValue(caexObject.Document, false)?.ClassTable.FindByPath(caexObject.CAEXPath())?
                .ElementReferences?.Count > 0;

        /// <inheritdoc />
        public void RemoveDocument(XDocumentWrapper document)
        {
            var doc = document?.XDocument;
            if (doc == null) throw new ArgumentNullException(nameof(document));
            // ClearTables is handed to the dictionary so the removed document's tables are emptied
            // as well as dropped.
            _caexElementDictionary.RemoveFromTable(doc, ClearTables);
        }

        /// <summary>
        /// ChangeMode is a flag set, so one event can run several handlers, always in the order
        /// written here: add, name, ID, path reference, ID reference, value, name reference.
        /// </summary>
        private void CAEXElementChangedHandler(Object sender, CAEXElementChangeEventArgs e)
        {
            if (_paused)
                return;
            if (e?.CAEXDocument == null) return;
            // Set before the tables are touched so that change events raised by the updates below
            // return at once.
            _paused = true;
            if (e.ChangeMode.HasFlag(CAEXElementChangeMode.Add))
                HandleAdded(e);
            if (e.ChangeMode.HasFlag(CAEXElementChangeMode.SetName))
                HandleNameChanged(e);
            if (e.ChangeMode.HasFlag(CAEXElementChangeMode.SetID))
                HandleIDChanged(e);
            if (e.ChangeMode.HasFlag(CAEXElementChangeMode.SetPathReference))
                HandlePathRefChanged(e);
            if (e.ChangeMode.HasFlag(CAEXElementChangeMode.SetIDReference))
                HandleIDRefChanged(e);
            if (e.ChangeMode.HasFlag(CAEXElementChangeMode.SetValue))
                HandleValueChanged(e);
            if (e.ChangeMode.HasFlag(CAEXElementChangeMode.SetNameReference))
                HandleNameRefChanged(e);

            _paused = false;
        }

        /// <summary>
        /// Removal is handled here and not in the changed handler, so the tables are updated on
        /// this earlier notification.
        /// </summary>
        private void CAEXElementChangingHandler(Object sender, CAEXElementChangeEventArgs e)
        {
            if (_paused)
                return;
            _paused = true;
            // No null check on the arguments happens here; HandleDeleting checks the element and
            // document.
            if (e.ChangeMode.HasFlag(CAEXElementChangeMode.Remove))
                HandleDeleting(e);
            _paused = false;
        }

        /// <summary>
        /// Callback for RemoveDocument; a null entry is ignored.
        /// </summary>
        private void ClearTables(LookupTables tables)
        {
            tables?.Clear();

        }

        /// <summary>
        /// Detaches the event handlers and drops all tables, which leaves the instance with no
        /// tables; the static reference is cleared as well.
        /// </summary>
        private void Dispose()
        {
            CaexCommand.CAEXElementChangedEvent -= CAEXElementChangedHandler;
            CaexCommand.CAEXElementChangingEvent -= CAEXElementChangingHandler;
            _caexElementDictionary.Clear();
            LookUpService = null;
        }

        private void HandleAdded(CAEXElementChangeEventArgs e)
        {
            if (e.CAEXElement == null || e.CAEXDocument?.XDocument == null)
                return;
            // Read before GetOrLoadValue on purpose: tables that this call creates are built from
            // the whole CAEXFile, which already holds the new element, so only tables that existed
            // before are given it.
            var wasLoaded = _caexElementDictionary.IsLoaded(e.CAEXDocument.XDocument);
            var lookupTables = _caexElementDictionary.GetOrLoadValue(e.CAEXDocument.XDocument, false);
            if (wasLoaded)
                lookupTables?.AddElementAndDescendants(e.CAEXElement);
        }

        private void HandleDeleting(CAEXElementChangeEventArgs e)
        {
            if (e.CAEXElement == null || e.CAEXDocument?.XDocument == null)
                return;
            // Updates the tables when auto-update is enabled or the document's tables are already
            // loaded; otherwise the deletion is ignored.
            if (!(IsAutoUpdateEnabled || _caexElementDictionary.IsLoaded(e.CAEXDocument.XDocument)))
                return;
            var table = _caexElementDictionary.GetOrLoadValue(e.CAEXDocument.XDocument, false);
            // Descendants are removed together with the element, so no entries remain for removed
            // children.
            table?.DeleteElementAndDescendants(e.CAEXElement);
        }

        private void HandleIDChanged(CAEXElementChangeEventArgs e)
        {
            if (e.CAEXElement == null)
                return;
            // Values that are not strings become null here and are passed on as null.
            var oldValue = e.OldValue as string;
            var newValue = e.NewValue as string;
            var table = _caexElementDictionary.GetOrLoadValue(e.CAEXDocument.XDocument,false);
            table?.IDTable.UpdateIDReferences(e.CAEXElement, oldValue, newValue);
        }

        /// <summary>
        /// Passes the attribute name along, so the tables know which ID reference attribute
        /// changed.
        /// </summary>
        private void HandleIDRefChanged(CAEXElementChangeEventArgs e)
        {
            if (e.CAEXElement == null)
                return;
            var oldValue = e.OldValue as string;
            var newValue = e.NewValue as string;
            var table = _caexElementDictionary.GetOrLoadValue(e.CAEXDocument.XDocument, false);
            table?.ChangeIDRef(e.CAEXElement, e.CAEXAttributeName, oldValue, newValue);
        }

        private void HandleNameRefChanged(CAEXElementChangeEventArgs e)
        {
            if (e.CAEXElement == null)
                return;
            var oldValue = e.OldValue as string;
            var newValue = e.NewValue as string;
            var table = _caexElementDictionary.GetOrLoadValue(e.CAEXDocument.XDocument, false);
            // Only elements that refer by name alone update the name reference table; other
            // elements are left alone.
            if (e.CAEXElement.IsElementWithNameOnlyReference())
                table?.NameRefTable.ChangeNameReference(e.CAEXElement, e.CAEXAttributeName, oldValue, newValue);
        }

        /// <summary>
        /// The name change goes to the tables as a whole, not to a single sub-table, since a new
        /// name changes the element's path as well.
        /// </summary>
        private void HandleNameChanged(CAEXElementChangeEventArgs e)
        {
            if (e.CAEXElement == null || e.CAEXDocument == null)
                return;
            var oldValue = e.OldValue as string;
            var newValue = e.NewValue as string;
            var table = _caexElementDictionary.GetOrLoadValue(e.CAEXDocument.XDocument, false);
            table?.ChangeName(e.CAEXElement, oldValue, newValue);

        }

        /// <summary>
        /// Old and new path values are handed to the tables together with the changed attribute's
        /// name.
        /// </summary>
        private void HandlePathRefChanged(CAEXElementChangeEventArgs e)
        {
            if (e.CAEXElement == null)
                return;
            var oldValue = e.OldValue as string;
            var newValue = e.NewValue as string;
            var table = _caexElementDictionary.GetOrLoadValue(e.CAEXDocument.XDocument, false);
            table?.ChangePathRef(e.CAEXElement, e.CAEXAttributeName, oldValue, newValue);
        }

        private void HandleValueChanged(CAEXElementChangeEventArgs e)
        {
            if (e.CAEXElement == null)
                return;
            var oldValue = e.OldValue as string;
            var newValue = e.NewValue as string;
            var table = _caexElementDictionary.GetOrLoadValue(e.CAEXDocument.XDocument, false);
            // Only the "Alias" attribute triggers an update, which renames alias references from
            // old to new value; other value changes leave the tables untouched.
            switch (e.CAEXAttributeName)
            {
                case "Alias": 
                    table?.AliasTable.UpdateAliasReferences(oldValue, newValue, false); 
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Collects alias references from the whole CAEXFile, grouped first by alias and then by
        /// the full referenced path. Each path is resolved across its alias; when elementName is
        /// given, classes with a different tag are dropped. A group is kept when its class is
        /// classPath itself or, for example, when B derives from A and classPath is A's path,
        /// because A appears in B's reference hierarchy.
        /// </summary>
        private IEnumerable<ICAEXReference> ExternalReferences(CAEXDocument document,
            string classPath,
            string elementName = "")
        {
            IEnumerable<ICAEXReference> result = Array.Empty<ICAEXReference>();
            foreach (var aliasGroup in AllElementsWithAliasReference(document.CAEXFile).ToArray())
            {
                foreach (var pathGroup in aliasGroup.GroupBy(a => a.ReferenceAttributeValue).ToArray())
                {
                    var referencedClass = document.FindByPath(pathGroup.Key, true) as IClassWithBaseClassReference;
                    referencedClass = (referencedClass != null && !string.IsNullOrEmpty(elementName) && referencedClass.TagName != elementName) ? null : referencedClass;
                    if (referencedClass?.CAEXPath() == classPath)
                    {
                        result = result.Concat(pathGroup);
                    }
                    else if (referencedClass != null)
                    {
                        // The hierarchy is read with the class's own family type; any other class
                        // kind has an empty hierarchy and never matches.
                        IEnumerable<IClassWithBaseClassReference> classHierarchy = referencedClass switch
                        {
                            InterfaceFamilyType _ => referencedClass.GetReferenceHierarchy<InterfaceFamilyType>(),
                            SystemUnitFamilyType _ => referencedClass.GetReferenceHierarchy<SystemUnitFamilyType>(),
                            RoleFamilyType _ => referencedClass.GetReferenceHierarchy<RoleFamilyType>(),
                            AttributeFamilyType _ => referencedClass.GetReferenceHierarchy<AttributeFamilyType>(),
                            _ => Array.Empty<IClassWithBaseClassReference>(),
                        };
                        if (classHierarchy.Any(h => h.CAEXPath() == classPath))
                            result = result.Concat(pathGroup);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// All three conditions must hold: a reference, auto-update enabled on this service, and a
        /// document that reports auto-update support.
        /// </summary>
        internal bool SupportsUpdate( CAEXReference reference)
        {
            return reference != null 
                && IsAutoUpdateEnabled
                && reference.CaexObject?.CAEXDocument?.SupportsAutoUpdate == true;
        }

        /// <summary>
        /// Called back when a referenced element's value is rewritten; the event is raised only if
        /// SupportsUpdate agrees for the reference.
        /// </summary>
        internal void OnReferenceUpdate(XElement referencedElement, CAEXReference reference, string oldValue, String newValue)
        {
            if (SupportsUpdate(reference))
                _myEventSource.Raise( this, new UpdateEventArgs(referencedElement, reference, oldValue, newValue));
        }
    }
}
