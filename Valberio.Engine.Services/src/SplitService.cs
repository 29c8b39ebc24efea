/*
 * Keeps, for each loaded document, a list of split points (libraries or internal elements) and
 * moves them into a new CAEX document saved at a given path. SetSplitPoint and RemoveSplitPoint
 * edit the per-document list in SplitPointTable. Split reads that list, drops entries whose
 * Document is null, and moves each entry with SplitLibrary or SplitInternalElement. It then
 * rewrites alias references through UpdateExternals, saves the new document, and appends an
 * external reference to it in the source. Source references to moved content get an "alias@"
 * prefix; references in the split document that use the same alias have it stripped. Register
 * creates and publishes the instance, and UnRegister empties the table and detaches the event
 * handler.
 */
namespace Valberio.Engine.Services
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Valberio.Engine.CAEX;
    using System.Xml.Linq;
    using Valberio.Engine.CAEX.Commands;
    using Valberio.Engine.CAEX.Extensions;
    using Valberio.Engine.Services.Generique;
    using Valberio.Engine.Services.Interfaces;
    using Valberio.Engine.XML;
    using Valberio.Engine.Xml.Extensions;
    /// <inheritdoc cref="ISplit" />
    public class SplitService : ISplit
    {
        #region Fields

        /// <summary>
        /// Maps a document to its pending split points. The key is the XDocument in Split and
        /// RemoveDocument and caexObject.Document elsewhere. CreateNew supplies an empty list for a
        /// document that has no entry yet.
        /// </summary>
        private readonly DocumentReferenceDictionary<List<ISplitPoint>> SplitPointTable;

        #endregion

        #region Constructors
        /// <summary>
        /// Private, so the only way to build an instance is Register, which also publishes it in
        /// the ServiceLocator.
        /// </summary>
        private SplitService()
        {
            SplitPointTable = new DocumentReferenceDictionary<List<ISplitPoint>>();
            // This static subscription is undone by UnRegister, which detaches the handler of the
            // instance it takes back from the ServiceLocator.
            CaexCommand.CAEXElementChangingEvent += CAEXElementChangingHandler;
            SplitPointTable.CreateNew = d => new List<ISplitPoint>();
        }

        #endregion

        #region public Methods

        /// <summary>
        /// Registers this instance.
        /// </summary>
        public static SplitService Register()
        {
            // Every call builds a fresh instance with its own empty table and event subscription.
            var srv = new SplitService();

            ServiceLocator.Register<ISplit>(srv);

            return srv;
        }

        /// <summary>
        /// UnRegisters the registered service.
        /// </summary>
        public static void UnRegister()
        {
            var srv = ServiceLocator.UnRegister<ISplit>() as SplitService;

            // Returns quietly when nothing is registered under ISplit or the registered service is
            // not a SplitService.
            if (srv == null)
            {
                return;
            }

            // Dropping all pending split points of every document here means a later Register
            // starts with no state.
            srv.SplitPointTable.Clear();

            CaexCommand.CAEXElementChangingEvent -= srv.CAEXElementChangingHandler;
        }

        /// <inheritdoc />
        public void RemoveSplitPoint(ISplitPoint caexObject)
        {
            var splitPointList = SplitPointTable.GetOrLoadValue(caexObject.Document, false);

            if (splitPointList.Contains(caexObject))
            {
                splitPointList.Remove(caexObject);
            }
        }

        /// <inheritdoc />
        public void RemoveDocument(XDocumentWrapper document)
        {
            // ClearList is passed along with the key so the list removed for this document can be
            // emptied too.
            SplitPointTable.RemoveFromTable(document.XDocument, ClearList);
        }

        private void ClearList(List<ISplitPoint> list)
        {
            list.Clear();
        }

        /// <inheritdoc />
        public void SetSplitPoint(ISplitPoint caexObject)
        {
            // An already registered object is ignored, so the list holds no duplicates.
            var splitPointList = SplitPointTable.GetOrLoadValue(caexObject.Document, false);

            if (splitPointList.Contains(caexObject))
            {
                return;
            }

            // Only internal-element split points take part in the nesting checks below.
            var internalElementSplitPoints = splitPointList.OfType<InternalElementType>().ToList();

            // With no internal-element split points yet, any non-element object is added as is.
            // This includes a library that contains none.
            if (internalElementSplitPoints.Count == 0 && !(caexObject is InternalElementType))
            {
                splitPointList.Add(caexObject);
                return        ;
            }

            // These three library kinds hold no internal elements, so they are added without the
            // descendant and ancestor checks.
            if (caexObject is InterfaceClassLibType || caexObject is RoleClassLibType || caexObject is AttributeTypeLibType)
            {
                splitPointList.Add(caexObject);
                return;
            }

            //check child nodes for InternalElement nodes that are already defined as split-points
            //new split-point shouldn't be below any of them
            var existingSplitPoints = caexObject.Node.Descendants()
                .Where(d => internalElementSplitPoints.Any(s => s.Node == d)).ToList();

            //remove all split-points that are descendants of the newly added split-point
            splitPointList.RemoveAll(s => existingSplitPoints.Contains(s.Node));

            //if the new object is an internal element and the original split-point is it's ancestor then return.
            if (caexObject is InternalElementType && caexObject.Node.Ancestors().Any(d => splitPointList.Any(s => s.Node == d))
                )
            {
                //if there are other split-points the new split-point should not be added.
                return;
            }

            // Example: with element A registered, adding its parent B first removes A as a
            // descendant, then adds B. Adding a child C of A adds nothing, because its ancestor A
            // is a split point.
            splitPointList.Add(caexObject);
        }

        /// <inheritdoc />
        public CAEXDocument Split(CAEXDocument sourceDocument, string alias, string filePath)
        {

            // Returns false only when a relative path could not be saved as given, which asks the
            // caller to retry with the full path. Non-file URIs count as done without saving. On
            // the second try, a failure to save is thrown to the caller.
            bool SaveSplitDocument(CAEXDocument splitDocument, string path, bool getFullPath)
            {
                // The retry passes true here, so a relative path is resolved against the current
                // directory.
                if (getFullPath)
                {
                    path = Path.GetFullPath(path);
                }

                try
                {
                    // A relative path such as "sub\b.valberio" fails to parse as an absolute URI.
                    // It skips the block and returns getFullPath, which is false on the first
                    // attempt, so the caller retries.
                    if (Uri.TryCreate(path, UriKind.Absolute, out var folderUri))
                    {
                        if (folderUri.IsAbsoluteUri && folderUri.IsFile)
                        {
                            splitDocument.SaveToFile(path, true);
                            return true;
                        }

                        if (!folderUri.IsFile)
                        {
                            return true;
                        }
                        else
                        {
                            // Reached only for a file URI that is not absolute, which cannot
                            // happen after an absolute parse. The result depends only on the
                            // attempt.
                            return getFullPath;
                        }
                    }
                }
                catch when (!getFullPath)
                {
                    return false;
                }

                return getFullPath;
            }

            // Null or empty arguments are all reported as ArgumentNullException, including an
            // empty alias or path.
            if (sourceDocument == null)
            {
                throw new ArgumentNullException(nameof(sourceDocument));
            }

            if (string.IsNullOrEmpty(alias))
            {
                throw new ArgumentNullException(nameof(alias));
            }

            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            // Compared as plain strings, so the same file written with a different path form
            // passes this check.
            if (filePath == sourceDocument.CAEXFile.FileName)
            {
                throw new ArgumentException("File path is equal to source document");
            }

            var splitPointList = SplitPointTable.GetOrLoadValue(sourceDocument.XDocument, false);

            // Split points whose Document is null are dropped for good before anything is moved.
            splitPointList.RemoveAll(sp => sp.Document == null);

            // With nothing to move, no document is created, nothing is saved and the source gets
            // no external reference.
            if (splitPointList.Count == 0)
            {
                return null;
            }

            // A UniqueName service is started for the duration of the split and ended in the
            // finally block below.
            ServiceLocator.BeginService<IUniqueName>(UniqueNameService.Register, out var uniqueNameService);
            var splitDocument = CAEXDocument.New_CAEXDocument(sourceDocument.Schema);
            // Undo recording for the new document is paused while content is moved into it, and
            // resumed once it is saved. An exception before the save leaves it paused.
            ServiceLocator.UndoRedoService?.Pause(splitDocument);

            // Moves happen in this fixed order: attribute type libraries, then interface class,
            // role class and system unit class libraries, then instance hierarchies, and internal
            // elements last.
            foreach (var library in splitPointList.Where(e => e.Node.IsAttributeTypeLib()))
            {
                SplitLibrary(sourceDocument, splitDocument, (CAEXObject)library, alias);
            }
            foreach (var library in splitPointList.Where(e => e.Node.IsInterfaceClassLib()))
            {
                SplitLibrary(sourceDocument, splitDocument, (CAEXObject)library, alias);
            }
            foreach (var library in splitPointList.Where(e => e.Node.IsRoleClassLib()))
            {
                SplitLibrary(sourceDocument, splitDocument, (CAEXObject)library, alias);
            }
            foreach (var library in splitPointList.Where(e => e.Node.IsSystemUnitClassLib()))
            {
                SplitLibrary(sourceDocument, splitDocument, (CAEXObject)library, alias);
            }
            foreach (var library in splitPointList.Where(e => e.Node.IsInstanceHierarchy()))
            {
                SplitLibrary(sourceDocument, splitDocument, (CAEXObject)library, alias);
            }
            foreach (var ie in splitPointList.Where(e => e.Node.IsInternalElement()))
            {
                SplitInternalElement(sourceDocument, splitDocument, (InternalElementType)ie, alias);
            }

            // Runs after every object has been moved, so all alias references in the split
            // document can be resolved or copied.
            UpdateExternals(sourceDocument, splitDocument, alias);

            try
            {
                // First tries the path as given, and retries with the full path only when the
                // first attempt reports false.
                if (!SaveSplitDocument(splitDocument, filePath, false))
                {
                    SaveSplitDocument(splitDocument, filePath, true);
                }
            }
            finally
            {
                ServiceLocator.EndService(UniqueNameService.UnRegister, uniqueNameService);
                ServiceLocator.UndoRedoService?.Resume(splitDocument);
            }

            // All split points of the source are discarded once the split succeeds, and the table
            // entry is removed.
            splitPointList.Clear();
            SplitPointTable.Remove(sourceDocument.XDocument);

            // Runs only after a save that did not throw, so a failed save leaves the source
            // without a reference to the new file.
            AddExternalReferenceIfNeeded(sourceDocument, alias, filePath);

            return splitDocument;
        }

        /// <inheritdoc />
        public CAEXDocument Split(CAEXDocument sourceDocument, ISplitPoint splitPoint, string alias, string filePath)
        {
            if (sourceDocument == null)
            {
                throw new ArgumentNullException(nameof(sourceDocument));
            }

            if (string.IsNullOrEmpty(alias))
            {
                throw new ArgumentNullException(nameof(alias));
            }

            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            if (filePath == sourceDocument.CAEXFile.FileName)
            {
                throw new ArgumentException("File path is equal to source document");
            }

            // Unlike the other overload, this one does not check whether the list is empty, since
            // the caller names the split point directly.
            var splitPointList = SplitPointTable.GetOrLoadValue(sourceDocument.XDocument, false);

            splitPointList.RemoveAll(sp => sp.Document == null);

            if (splitPointList.Contains(splitPoint))
            {
                splitPointList.Remove(splitPoint);
            }

            ServiceLocator.BeginService<IUniqueName>(UniqueNameService.Register, out var uniqueNameService);
            var splitDocument = CAEXDocument.New_CAEXDocument(sourceDocument.Schema);
            ServiceLocator.UndoRedoService?.Pause(splitDocument);

            // A library is moved whole. An internal element leaves a mirror behind that refers to
            // it through the alias.
            if (splitPoint.Node.IsLibrary())
            {
                SplitLibrary(sourceDocument, splitDocument, (CAEXObject)splitPoint, alias);
            }
            else if (splitPoint.Node.IsInternalElement())
            {
                SplitInternalElement(sourceDocument, splitDocument, (InternalElementType)splitPoint, alias);
            }

            UpdateExternals(sourceDocument, splitDocument, alias);

            try
            {
                // Saved directly with the path as given, without the relative-then-full-path retry
                // of the other overload.
                splitDocument.SaveToFile(filePath, true);
            }
            finally
            {
                ServiceLocator.EndService(UniqueNameService.UnRegister, uniqueNameService);
                ServiceLocator.UndoRedoService?.Resume(splitDocument);
            }

            splitPointList.Clear();
            SplitPointTable.Remove(sourceDocument.XDocument);

            AddExternalReferenceIfNeeded(sourceDocument, alias, filePath);

            return splitDocument;
        }

        /// <inheritdoc />
        public IEnumerable<ISplitPoint> SplitPoints(CAEXDocument document)
        {
            // The filter hides entries whose Document is null but does not remove them from the
            // stored list.
            return document == null
                ? Array.Empty<ISplitPoint>()
                : SplitPointTable.GetOrLoadValue(document.XDocument, false)
                    ?.Where(s => s.Document != null) ?? Array.Empty<ISplitPoint>();
        }

        #endregion

        #region Private Methods

        private static void UpdateAliasReferences(CAEXDocument sourceDocument, CAEXDocument splitDocument,
            string alias)
        {
            // get all references with an alias path provided in the split-document
            var referencesWithAlias = splitDocument.AllElementsWithAliasReference();

            // iterate over all references found
            foreach (var references in referencesWithAlias)
            {
                // Groups are keyed by the alias text, and a trailing '@' is trimmed before it is
                // compared with the split alias.
                var referenceAlias = references.Key.TrimEnd('@');
                var externalReferences = references.ToList();

                // if alias provided is same as alias found in the reference
                if (referenceAlias == alias)
                {
                    // remove the alias from the reference
                    var aliasIdentifier = alias + "@";
                    // These references now point into this very document, so the "alias@" prefix
                    // is cut off. Example: alias "Lib1" turns "Lib1@SUCLib/Pump" into
                    // "SUCLib/Pump".
                    foreach (var reference in externalReferences)
                    {
                        var referenceValue = reference.ReferenceAttributeValue;
                        if (referenceValue.StartsWith(aliasIdentifier))
                        {
                            var newReferenceValue = referenceValue.Substring(aliasIdentifier.Length,
                                referenceValue.Length - aliasIdentifier.Length);
                            reference.SetValue(newReferenceValue);
                        }
                    }
                }
                else // copy the external reference into the split document
                {
                    // get corresponding external reference by alias
                    var externalReferenceType =
                        sourceDocument.CAEXFile.ExternalReference[("Alias", referenceAlias)];
                    // A reference under any other alias keeps working only if the source declares
                    // that alias. Then its ExternalReference is copied here, and unknown aliases
                    // are left as they are.
                    if (externalReferenceType != null)
                    {
                        // insert copy of external reference into split document
                        splitDocument.CAEXFile.ExternalReference.Insert(externalReferenceType.Copy(true) as ExternalReferenceType, true);
                    }
                }
            }
        }

        private static void AddExternalReferenceIfNeeded(CAEXDocument sourceDocument, string alias,
            string filePath)
        {
            // Runs unconditionally, so each completed split adds one ExternalReference with the
            // alias to the source.
            var extRef = sourceDocument.CAEXFile.ExternalReference.Append();
            extRef.Alias = alias;

            if (!string.IsNullOrEmpty(sourceDocument.FilePath))
            {
                var sourceFolder = Path.GetDirectoryName(sourceDocument.FilePath);

                // A target in the source folder or below it is stored relative, e.g. source
                // "C:\m\a.valberio" and target "C:\m\sub\b.valberio" give ".\sub\b.valberio". Only the
                // folder prefix is replaced, and only when a separator follows it.
                if (!string.IsNullOrEmpty(sourceFolder) && !string.IsNullOrEmpty(sourceDocument.FilePath) &&
                    filePath.StartsWith(sourceFolder + Path.DirectorySeparatorChar))
                {
                    // Any other target path, or any source without a file path, is stored
                    // unchanged.
                    filePath = "." + filePath.Substring(sourceFolder.Length);
                }
            }

            extRef.Path = filePath;
        }

        private void CAEXElementChangingHandler(object sender, CAEXElementChangeEventArgs e)
        {
            if (!(sender is XDocument))
            {
                return;
            }
        }

        /// <summary>
        /// Collects references made by ID from objects outside the library to objects inside it. A
        /// group whose ID resolves to no object is skipped.
        /// </summary>
        private static List<ICAEXReference> CrossLibraryIDReferences(CAEXDocument sourceDocument,
            CAEXObject library)
        {
            var ret = new List<ICAEXReference>();
            var refs = sourceDocument.AllElementsWithIDReference();
            foreach (var group in refs)
            {
                var caexObject = sourceDocument.FindByID(group.Key, true);
                if (caexObject == null)
                {
                    continue;
                }

                if (!Equals(caexObject.Library(), library))
                {
                    continue;
                }

                // Only references whose owning object belongs to a different library are kept.
                // References inside the library stay local and are not prefixed.
                ret.AddRange(group.ToList().Select(reference => new
                    {
                        reference, caex = reference.CaexObject
                    })
                    .Where(a => !Equals(a.caex.Library(), library))
                    .Select(a => a.reference));
            }

            return ret;
        }


        private static void SplitInternalElement(CAEXDocument sourceDocument,
            CAEXDocument splitDocument, InternalElementType internalElement, string alias)
        {
            // The mirror stays in the source at the element's place and points to the moved
            // element as "alias@" plus its ID.
            var mirrorIe = internalElement.CreateMirror();
            mirrorIe.RefBaseSystemUnitPath = alias + "@" + internalElement.ID;
            internalElement.InsertAfter(mirrorIe);

            var refs =
                ServiceLocator.QueryService.AllElementsWithIDReference(sourceDocument.CAEXFile, "").ToList();
            foreach (var group in refs)
            {
                var caexObject = sourceDocument.FindByID(group.Key, true);
                if (caexObject == null)
                {
                    continue;
                }

                // Only ID targets that lie within the moved element matter here.
                if (!caexObject.Node.IsDescendant(internalElement.Node, true))
                {
                    continue;
                }

                foreach (var reference in group)
                {
                    // References made from inside the moved element travel with it, so they keep
                    // their plain value.
                    if (reference.CaexObject.Node.IsDescendant(internalElement.Node, false))
                    {
                        continue;
                    }

                    // Example: with alias "Ext", a reference "abc" from outside becomes "Ext@abc".
                    reference.SetValue(alias + "@" + reference.ReferenceAttributeValue);
                }
            }

            IAutoUpdate srv = ServiceLocator.GetService<IAutoUpdate>();
            // Auto-update is switched off around the removal and back on only if it was on before.
            // A missing or disabled service just removes the element.
            if (srv != null && srv.IsAutoUpdateEnabled)
            {
                srv.IsAutoUpdateEnabled = false;
                internalElement.Remove(false);
                srv.IsAutoUpdateEnabled = true;
            }
            else
            {
                internalElement.Remove(false);
            }

            // The element gets its own new instance hierarchy, named after the element, in the
            // split document.
            splitDocument.CAEXFile.InstanceHierarchy.Append(internalElement.Name).Insert(internalElement, false);

            // references to objects that were moved into the split document get the alias
            var splitReferences = sourceDocument.AllElementsWithIDReference()
                .Where(g => splitDocument.FindByID(g.Key, true) != null)
                .SelectMany(g => g);

            // Any remaining source reference whose ID now resolves in the split document is also
            // prefixed with the alias.
            foreach (var reference in splitReferences)
            {
                reference.SetValue(alias + "@" + reference.ReferenceAttributeValue);
            }
        }

        private static void SplitLibrary(CAEXDocument sourceDocument, CAEXDocument splitDocument,
            CAEXObject library,
            string alias)
        {
            // Path references are matched by the library name as their first path segment.
            // References from inside the library itself are excluded because they stay local.
            var refs = sourceDocument.AllElementsWithCAEXPathReference().SelectMany(x => x)
                .Where(el => el.CaexObject != null && el.ReferenceAttributeValue != null &&
                             el.ReferenceAttributeValue.StartsWith(library.Name + "/") &&
                             el.CaexObject.Library() != library)
                .Concat(CrossLibraryIDReferences(sourceDocument, library));

            // The query is lazy and filters on reference values. Materializing it first fixes the
            // set before SetValue changes those values.
            foreach (var reference in refs.ToList())
            {
                // Example: alias "Lib1" turns a path reference "SUCLib/Pump" into
                // "Lib1@SUCLib/Pump".
                reference.SetValue(alias + "@" + reference.ReferenceAttributeValue);
            }

            IAutoUpdate srv = ServiceLocator.GetService<IAutoUpdate>();
            if (srv != null && srv.IsAutoUpdateEnabled)
            {
                srv.IsAutoUpdateEnabled = false;
                library.Remove(false);
                srv.IsAutoUpdateEnabled = true;
            }
            else
            {
                library.Remove(false);
            }

            // Inserted after removal from the source, so the library exists in only one document
            // at a time.
            splitDocument.CAEXFile.Insert(library, false);
        }

        /// <summary>
        /// The single step run after all moves; it delegates to UpdateAliasReferences for the alias
        /// fix-ups.
        /// </summary>
        private static void UpdateExternals(CAEXDocument sourceDocument, CAEXDocument splitDocument, string alias)
        {
            UpdateAliasReferences(sourceDocument, splitDocument, alias);
        }

        #endregion
    }
}
