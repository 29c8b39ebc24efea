/*
 * Converts a CAEX document to a requested edition, but only documents in schema CAEX 2.15; any
 * other document comes back unchanged. Such a document is first converted to CAEX 3.0 by a schema
 * transform service. Its external references are then re-pointed to the newest catalog file of the
 * edition, and every CAEX class lacking an ID or version gets a new GUID or "1.0.0". Finally,
 * attribute declarations are tied to attribute types from the class catalog or to newly created
 * local types. Messages go to the caller's logger, and the library catalog loaded while exchanging
 * references is kept in a field for later path lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Xml.Extensions;
using Valberio.Engine.Services.Interfaces;
using Valberio.Engine.Services.Model;
using System.Xml.Linq;
using Valberio.Engine.Resources.Catalogue;
using ClassRepositoryItem = Valberio.Engine.Resources.Catalogue.ClassRepositoryItem;

namespace Valberio.Engine.Services.VALBERIOTransformer
{
    public class VALBERIOEditionTransformer : IAMLEditionTransform, IAMLService
    {
        /// <summary>
        /// Set at the start of each TransformToEdition call and used by every later step; when it
        /// is null all messages are dropped.
        /// </summary>
        private Action<IAMLEditionTransform, string> _logger;
        /// <summary>
        /// Null until ExchangeExternals loads the catalog; GetDocumentLinkForNewEdition and
        /// DocumentPath both return an empty string while it is null.
        /// </summary>
        private PublicLibraryCatalog _libraryCatalog;

        internal VALBERIOEditionTransformer()
            : base() { }

        /// <summary>
        /// Registers a new instance as the IAMLEditionTransform service and also returns it for
        /// direct use; UnRegister removes that service registration.
        /// </summary>
        public static VALBERIOEditionTransformer Register()
        {
            VALBERIOEditionTransformer transformer = new VALBERIOEditionTransformer();
            ServiceLocator.Register<IAMLEditionTransform>(transformer);
            return transformer;
        }

        public static void UnRegister()
        {
            ServiceLocator.UnRegister<IAMLEditionTransform>();
        }

        public bool IsError(string message)
        {
            // The prefix test is case-sensitive and matches the "ERROR:" messages this class logs,
            // e.g. "ERROR: No suitable edition found ..." counts as an error, "Attribute Type
            // length created." does not.
            return message.StartsWith("ERROR");
        }

        public CAEXDocument TransformToEdition(IAMLLibraryService libService, CAEXDocument document, VALBERIOEditionEnum edition, Action<IAMLEditionTransform, string> logger)
        {
            _logger = logger;

            CAEXDocument transformedDocument;
            bool hadAttributeTypeLib = false;
            // hadAttributeTypeLib is set only on this branch, so PrepareAttributeTypeLibrary runs
            // for every document converted here and for no other.
            if (document.Schema == CAEXDocument.CAEXSchema.CAEX2_15)
            {
                hadAttributeTypeLib = true;
                // The schema transformer is obtained through BeginService with its Register method
                // and released with EndService and UnRegister right after the single TransformTo
                // call.
                ServiceLocator.BeginService(CAEXSchemaTransformer.Register, out ISchemaTransform service);
                transformedDocument = service.TransformTo(document, CAEXDocument.CAEXSchema.CAEX3_0);
                ServiceLocator.EndService(CAEXSchemaTransformer.UnRegister, service);
            }
            // transformation to A3L3 or UnknowDocument: Nothing to do for document.
            else
            {
                return document;
            }

            // This step must come before PrepareAttributeTypeLibrary, because it loads the library
            // catalog that DocumentPath later reads.
            ExchangeExternals(libService, transformedDocument, edition);

            // Walks every nested element of the CAEX file, not only direct children, so classes at
            // any depth get an ID and version.
            foreach (XElement caexNode in transformedDocument.CAEXFile.Node.Descendants())
            {
                if (caexNode.IsCAEXClass(true))
                {
                    CAEXObject caexObject = (CAEXObject)caexNode.CreateCAEXWrapper();

                    if (string.IsNullOrWhiteSpace(caexObject.ID))
                    {
                        // Only empty or whitespace IDs and versions are replaced; existing values
                        // are kept.
                        caexObject.ID = CAEXObject.NewGUID;
                    }
                    if (string.IsNullOrWhiteSpace(caexObject.Version))
                    {
                        caexObject.Version = "1.0.0";
                    }
                }
            }

            if (hadAttributeTypeLib)
            {
                PrepareAttributeTypeLibrary(libService, transformedDocument, edition);
            }

            return transformedDocument;
        }

        private void ExchangeExternals(IAMLLibraryService libService, CAEXDocument transformedDocument, VALBERIOEditionEnum edition)
        {
            // Without external references no catalog is loaded and nothing is logged.
            if (transformedDocument.CAEXFile.ExternalReference.Count == 0)
            {
                return;
            }
            if (libService.ServerProfile.LibraryCatalogData == null)
            {
                _logger?.Invoke(this, "ERROR: External references could not be replaced; no library catalog available.");
                return;
            }
            using (ExternalReferenceResolver.NoSynchronizationContextScope.Enter())
            {
                // The asynchronous load is waited on synchronously through Result inside the scope
                // opened above; a null result is handled below.
                _libraryCatalog = libService.LoadLibraryCatalogAsync(libService.ServerProfile.LibraryCatalogData).Result;
            }
            if (_libraryCatalog == null)
            {
                _logger?.Invoke(this, "ERROR: External references could not be replaced; access to library catalog is not possible.");
                return;
            }

            foreach (ExternalReferenceType externalReference in transformedDocument.CAEXFile.ExternalReference)
            {
                // Version references are left untouched; only the other references are looked up.
                if (externalReference.IsVersionReference)
                {
                    continue;
                }
                // An empty link leaves the old path in place; the lookup has already logged why.
                string newDocumentLink = GetDocumentLinkForNewEdition(externalReference.Path, edition);
                if (!string.IsNullOrEmpty(newDocumentLink))
                {
                    _logger?.Invoke(this, $"ExternalReference {externalReference.Path} replaced.\n\tPath to new edition {newDocumentLink}.");
                    externalReference.Path = newDocumentLink;
                }
            }
        }
        /// <summary>
        /// Finds every catalog library that offers the given path as a download link of any of its
        /// versions. It then keeps those libraries' versions whose edition matches, groups them by
        /// library name and returns the first link ending in ".valberio" from a group's highest
        /// semantic version. Each failure logs an error and yields an empty string.
        /// </summary>
        private string GetDocumentLinkForNewEdition(string path, VALBERIOEditionEnum edition)
        {
            if (_libraryCatalog == null)
            {
                return "";
            }

            List<PublicLibraryCatalog.Library> existingLibrary = new List<PublicLibraryCatalog.Library>();
            foreach (PublicLibraryCatalog.LibraryType libraryType in _libraryCatalog.LibraryTypes)
            {
                foreach (PublicLibraryCatalog.Library library in libraryType.Libraries)
                {
                    foreach (PublicLibraryCatalog.LibraryVersion version in library.Versions)
                    {
                        // The path must equal the link text exactly; a library is added once for
                        // each of its versions that matches.
                        if (version.AllDownloadLinks.Where(l => l.Item1 == path).Any())
                        {
                            existingLibrary.Add(library);
                        }
                    }
                }
            }

            // no library in the catalog found -> no version found -> return
            if (existingLibrary.Count == 0)
            {
                _logger?.Invoke(this, "ERROR: No suitable edition found for external reference " + path + ".");
                return "";
            }

            //nach edition und name filtern 
            IEnumerable<PublicLibraryCatalog.LibraryVersion> versionLibraries = existingLibrary
                    .SelectMany(library => library.Versions
                        .Where(version => version.VALBERIOEdition.VALBERIOEditionFromEditionString() == edition));
            // wenn keine Edition gefunden wurde - return
            if (!versionLibraries.Any())
            {
                // Reached when matching libraries exist but none of their versions belongs to the
                // requested edition.
                _logger?.Invoke(this, "ERROR: No suitable edition found for external reference " + path + ".");
                return "";
            }

            //das letzte wird reingeladen.
            foreach (IGrouping<string, PublicLibraryCatalog.LibraryVersion> groupedLibraries in versionLibraries.GroupBy(l => l.LibraryName()))
            {
                // Example: a group holding versions 1.0.0 and 2.1.0 yields 2.1.0; groups are tried
                // in order and the first one with a ".valberio" link ends the search.
                PublicLibraryCatalog.LibraryVersion latestVersion = groupedLibraries.OrderByDescending(l => l.SemanticVersion).FirstOrDefault();
                if (latestVersion != null)
                {
                    // erste valberioLink finden(nicht Code/Dokumentation oder ZIP-Checksumme)
                    string link = latestVersion.AllDownloadLinks.FirstOrDefault(l => l.Item1.EndsWith(".valberio")).Item1;
                    // A version without such a link falls through to the next library group.
                    if (link != null)
                    {
                        return link;
                    }
                }
            }

            // no library found -> return error.
            _logger?.Invoke(this, "ERROR: No suitable edition found for external reference " + path + ".");
            return "";
        }

        private void PrepareAttributeTypeLibrary(IAMLLibraryService libService, CAEXDocument transformedDocument, VALBERIOEditionEnum edition)
        {
            // Keyed by the lower-cased attribute name, so "Length" and "LENGTH" share one list,
            // one catalog lookup and one target type.
            Dictionary<string, List<AttributeType>> attributeTypeReferences = new Dictionary<string, List<AttributeType>>();

            foreach (CAEXObject caexObject in transformedDocument.CAEXFile)
            {
                // Attribute type libraries and instance hierarchies are skipped; attributes in all
                // other top-level objects are collected.
                if (!(caexObject is AttributeTypeLibType || caexObject is InstanceHierarchyType))
                {
                    foreach (AttributeType attributeType in caexObject.Descendants<AttributeType>())
                    {
                        // Nested attributes are skipped, so only an attribute whose parent is not
                        // itself an attribute is linked.
                        if (attributeType.CAEXParent is AttributeType)
                        {
                            continue;
                        }
                        string lowerCaseName = attributeType.Name.ToLower();
                        if (!attributeTypeReferences.TryGetValue(lowerCaseName, out List<AttributeType> attributeTypes))
                        {
                            attributeTypes = new List<AttributeType>();
                            attributeTypeReferences[lowerCaseName] = attributeTypes;
                        }
                        attributeTypes.Add(attributeType);
                    }
                }
            }

            // No collected attributes means the class catalog is never loaded.
            if (attributeTypeReferences.Count == 0)
            {
                return;
            }
            if (libService.ServerProfile.ClassCatalogData == null)
            {
                _logger?.Invoke(this, "ERROR: AttributeType references are not assignable; No attribute type catalog available.");
                return;
            }

            IClassRepository classRepository = null;
            using (ExternalReferenceResolver.NoSynchronizationContextScope.Enter())
            {
                classRepository = libService.LoadClassRepositoryAsync(libService.ServerProfile.ClassCatalogData, ClassRepositoryEnum.MergedLatestReleasedVersions).Result;
            }

            if (classRepository == null)
            {
                _logger?.Invoke(this, "ERROR: AttributeType references are not assignable; No attribute type catalog available.");
                return;
            }
            // The comparer is set before searching; SearchSimilar gets the first attribute's name
            // and that name's length.
            classRepository.StringComparisonAlgorithm = StringComparisonAlgorithmEnum.EndsWithStringComparer;
            foreach (KeyValuePair<string, List<AttributeType>> attributeReferences in attributeTypeReferences)
            {
                AttributeType attributeType = attributeReferences.Value[0];
                // Among the matches of the target edition, the one with the highest parsed
                // LibraryVersion wins; with no match a local type is created instead.
                ClassRepositoryItem latestVersion = classRepository
                    .SearchSimilar(attributeType.Name, attributeType.Name.Length)
                    .Where(e => e.VALBERIOEdition == edition.VALBERIOEditionString())
                    .OrderByDescending(v => Resources.Files.SemanticVersion.Parse(v.LibraryVersion)).FirstOrDefault();

                if (latestVersion != null)
                {
                    ReferenceExternalAttributeType(transformedDocument, latestVersion, attributeReferences.Value);
                }
                else
                {
                    CreateAttributeTypeForReference(transformedDocument, attributeReferences.Value);
                }
            }
        }

        /// <summary>
        /// Builds a new attribute type from the group's first attribute and places it in the first
        /// AttributeTypeLib, appending a library named "Transformed_AttributeTypeLib" when none
        /// exists. Every attribute of the group is then pointed at it.
        /// </summary>
        private void CreateAttributeTypeForReference(CAEXDocument transformedDocument, List<AttributeType> attributeTypes)
        {
            AttributeTypeLibType attributeTypeLib = transformedDocument.CAEXFile.AttributeTypeLib.FirstOrDefault();
            if (attributeTypeLib == null)
            {
                attributeTypeLib = transformedDocument.CAEXFile.AttributeTypeLib.Append("Transformed_AttributeTypeLib");
            }
            AttributeFamilyType attributeTypeToMove = attributeTypes[0].CreateAttributeType();
            // The instance returned by Insert is the one renamed and versioned below, so it
            // replaces the created one.
            attributeTypeToMove = attributeTypeLib.AttributeType.Insert(attributeTypeToMove, false);
            // changing first letter of type name to lower case.
            string name = attributeTypeToMove.Name;
            // Example: "Length" becomes "length"; the rest of the name is kept.
            attributeTypeToMove.Name = char.ToLower(name[0]) + name.Remove(0, 1);
            _logger?.Invoke(this, "Attribute Type " + attributeTypeToMove.Name + " created.");
            attributeTypeToMove.Version = "1.0.0";
            attributeTypeToMove.ID = CAEXObject.NewGUID;
            foreach (AttributeType attributeType in attributeTypes)
            {
                // Every attribute of the group, not only the first, gets this type as its
                // reference.
                attributeType.AttributeTypeReference = attributeTypeToMove;
            }
        }

        /// <summary>
        /// Looks up the catalog entry behind a class catalog item: the "AttributeTypeLib" library
        /// type, then the library by name, then the version by library version and the document's
        /// schema version string. It returns that version's first ".valberio" link, and any missing
        /// step yields an empty string.
        /// </summary>
        private string DocumentPath(CAEXDocument transformedDocument, ClassRepositoryItem classItem)
        {
            if (_libraryCatalog == null)
            {
                return string.Empty;
            }

            // The lookup depends on the catalogue loaded in ExchangeExternals; when that step
            // returned early, this yields an empty path and the reference is logged as an error.
            PublicLibraryCatalog.LibraryType libraryType = _libraryCatalog["AttributeTypeLib"];
            if (libraryType == null)
            {
                return string.Empty;
            }
            PublicLibraryCatalog.Library library = libraryType[classItem.LibraryName];
            if (library == null)
            {
                return string.Empty;
            }
            PublicLibraryCatalog.LibraryVersion version = library[classItem.LibraryVersion, transformedDocument.SchemaVersionString];
            if (version == null)
            {
                return string.Empty;
            }
            return version.AllDownloadLinks.FirstOrDefault(l => l.Item1.EndsWith(".valberio")).Item1;
        }

        private void ReferenceExternalAttributeType(CAEXDocument transformedDocument, ClassRepositoryItem latestVersion, List<AttributeType> attributeTypes)
        {
            // An empty path leaves the attributes unchanged and logs an error below.
            string referencePath = DocumentPath(transformedDocument, latestVersion);
            if (!string.IsNullOrEmpty(referencePath))
            {
                // An existing reference with the same path is reused, so several attribute types
                // from one library share one external reference.
                ExternalReferenceType externalReference = transformedDocument.CAEXFile.ExternalReference.FirstOrDefault(e => e.Path == referencePath);
                if (externalReference == null)
                {
                    Resources.Files.VALBERIOFileMetaModel fileMetaModel = new Resources.Files.VALBERIOFileMetaModel(referencePath, Resources.Files.VALBERIOFileContentType.LibraryFile);
                    externalReference = transformedDocument.CAEXFile.ExternalReference.Append();
                    externalReference.Path = referencePath;
                    // The alias comes from the file metadata model built from the path and is the
                    // prefix of every reference string below.
                    externalReference.Alias = fileMetaModel.AliasNameFromParts;
                    _logger?.Invoke(this, "Insert ExternalReference to " + referencePath + ".");
                }

                // The reference reads alias, '@', CAEX path; for alias "Lib" and path "Lib/Length"
                // this gives "Lib@Lib/Length".
                string asset = $"{externalReference.Alias}{'@'}{latestVersion.CaexPath}";
                _logger?.Invoke(this, "Insert AttributeType reference to " + asset + ".");
                foreach (AttributeType attributeType in attributeTypes)
                {
                    attributeType.RefAttributeType = asset;
                }
            }
            else
            {
                _logger?.Invoke(this, "ERROR: No library found for attribute type " + latestVersion.CaexPath + ".");
            }
        }
    }
}
