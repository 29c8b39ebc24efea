using Valberio.Engine.ValberioObjects.Extensions;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Valberio.Engine.Services
{
#pragma warning disable IL2026
    /// <summary>
    /// Implements IMerge service.
    /// Provides functionality to merge another VALBERIO document/object into a given VALBERIO docuemnt/object.
    /// </summary>
    /// <seealso cref="Valberio.Engine.Services.Interfaces.IMerge" />
    public class MergeService : IMerge
    {
        /// <summary>
        /// Registers the single instance with service locator.
        /// </summary>
        public static MergeService Register()
        {
            // Each call creates a new instance and registers it as the IMerge service.
            var service = new MergeService();
            ServiceLocator.Register<IMerge>(service);
            return service;
        }

        /// <summary>
        /// Unregisters the service from the service locator.
        /// </summary>
        public static void UnRegister()
        {
            ServiceLocator.UnRegister<IMerge>();
        }

        /// <summary>
        /// Merges the external ValbeRio document supplied as Stream or resolved via external reference path in referenced document.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="externalReference">The external reference.</param>
        /// <param name="externalSource">The external source.</param>
        /// <param name="mergeProtocol">The merge protocol.</param>
        /// <returns></returns>
        public bool Merge(CAEXDocument document, ExternalReferenceType externalReference, System.IO.Stream externalSource, out string[] mergeProtocol, bool autoTransform = false)
        {
            // The usings dispose the loaded and the transformed source once the merge is done.
            using var loaded = CAEXDocument.LoadFromStream(externalSource, false);
            var source = loaded;

            // Equal schemas merge directly without a transformer. Both sides null also compare
            // equal here.
            if (source?.Schema == document?.Schema)
            {
                return Merge(document, source, externalReference, out mergeProtocol);
            }

            if (!autoTransform)
            {
                mergeProtocol = ["External source has a different CAEX schema version.", "Please transform the current document to the same schema version."];
                return false;
            }
            // A schema transformer is registered only for the duration of this call, and only when
            // none is registered already, so an existing registration is left in place.
            bool schemaTransformerToUnregister = false;
            var caexTransformer = ServiceLocator.GetService<ISchemaTransform>();
            if (caexTransformer == null)
            {
                caexTransformer = CAEXSchemaTransformer.Register();
                schemaTransformerToUnregister = true;
            }

            // With a null target, the source is passed on untransformed.
            if (document != null)
            {
                source = caexTransformer.TransformTo(source, document.Schema);
            }

            if (schemaTransformerToUnregister)
            {
                CAEXSchemaTransformer.UnRegister();
            }

            using (source)
            {
                return Merge(document, source, externalReference, out mergeProtocol);
            }
        }

        /// <summary>
        /// Merges the specified document and resolves the external reference (if the external document is not avaulable yet)
        /// </summary>
        /// <param name="document">The document which should be merged into.</param>
        /// <param name="externalReference">The external reference which should be merged.</param>
        /// <param name="mergeProtocol">The merge protocol.</param>
        /// <returns></returns>
        public bool Merge(CAEXDocument document, ExternalReferenceType externalReference, out string[] mergeProtocol, bool autoTransform = false)
        {
            // Check if the external reference resolver is registered
            ExternalReferenceResolver externalReferenceResolver;
            // This is paired with EndService below, so a resolver started here is ended after the
            // merge.
            ServiceLocator.BeginService(ExternalReferenceResolver.Register, out externalReferenceResolver);

            // Load or get the referenced document
            var result = LoadExternalSource(document, externalReference, out CAEXDocument source, out mergeProtocol, autoTransform);

            // The using disposes the loaded or transformed source once the merge is done.
            using (source)
            {
                // Short-circuit keeps the load protocol when loading failed, and the merge
                // overwrites it otherwise.
                var mergeResult = result && Merge(document, source, externalReference, out mergeProtocol);

                ServiceLocator.EndService(ExternalReferenceResolver.UnRegister, externalReferenceResolver);
                return mergeResult;
            }
        }

        #region Private member
        /// <summary>
        /// Imports libraries and instancehierarchies from other document.
        /// Also the external Hyperlinks and InstanceHirarchies are copyied to a new document.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="source">The source.</param>
        /// <param name="mergeProtocol">The merge protocol.</param>
        /// <returns></returns>
        private static bool Merge(CAEXDocument document, CAEXDocument source, ExternalReferenceType externalReference, out string[] mergeProtocol)
        {
            // The out value is assigned up front so it is set on every early false return.
            mergeProtocol = Array.Empty<string>();

            List<string> protocol = [];
            // A source alias that the target uses for another path gets the suffix "_2", together
            // with the source references that use it, before anything is copied, so the copies and
            // the external references carried with them keep pointing at the source's library.
            foreach (var clashing in source.CAEXFile.ExternalReference.Where(s => document.CAEXFile.ExternalReference.Any(e => e.Alias == s.Alias && e.Path != s.Path)).ToList())
            {
                foreach (var reference in ServiceLocator.QueryService.ElementsWithAliasReference(source.CAEXFile, clashing.Alias, string.Empty).ToList())
                    reference.SetValue(clashing.Alias + "_2" + reference.ReferenceAttributeValue[clashing.Alias.Length..]);
                clashing.Alias += "_2";
            }

            // Libraries are imported before instance hierarchies, and externals come last, because
            // ImportExternals searches the target for alias references that only exist once the
            // hierarchies have been imported.
            if (!ImportLibraries(document, source, protocol)) return false;
            if (!ImportInstanceHierarchies(document, source, externalReference.Alias, protocol)) return false;
            if (!ImportExternals(document, source, protocol)) return false;

            // Unload Document - free resources
            (ServiceLocator.ExternalReferenceResolverService as IXMLExternalUnload)?.UnloadExternalDocument(externalReference);
            // The merged reference is dropped from the target, since its content now lives in the
            // target itself.
            externalReference.Remove(false);

            // Alias references are repaired only after every import step has succeeded. Any false
            // return above skips both the unload and this repair.
            Validate(document);

            mergeProtocol = [.. protocol];
            return true;
        }

        /// <summary>
        /// Finds the mirrors that reference the single element of the given instancehierarchy (compared by the normalized ID)
        /// and that are not located inside an VALBERIO group.
        /// </summary>
        /// <param name="aliasMirrors">The alias mirrors.</param>
        /// <param name="instanceHierarchy">The instance hierarchy.</param>
        /// <returns></returns>
        private static List<ICAEXReference> FindMasterMirrors(IEnumerable<ICAEXReference> aliasMirrors, InstanceHierarchyType instanceHierarchy)
        {
            // The alias prefix is stripped and the IDs are compared as normalized GUIDs, so
            // spellings that differ only in GUID formatting still match. Mirrors whose parent is
            // an VALBERIO group are excluded.
            return aliasMirrors
                .Where(m => IDsEqual(CAEXPathBuilder.RemoveAlias(m.CaexObject.GetXAttributeValue(m.ReferenceAttributeName), null), instanceHierarchy.InternalElement[0].ID))
                .Where(m => m.CaexObject.CAEXParent is not InternalElementType internalElement || !internalElement.IsVALBERIOGroup())
                .ToList();
        }

        /// <summary>
        /// Compares the identifiers normalized.
        /// </summary>
        /// <param name="id1">The id1.</param>
        /// <param name="id2">The id2.</param>
        /// <returns></returns>
        private static bool IDsEqual(string id1, string id2)
        {
            return id1.NormalizedGUID().Equals(id2.NormalizedGUID());
        }

        /// <summary>
        /// Replaces the instancehiararchy of the first mirror with the content of the instancehierarchy of 
        /// the master and removes the master from the instancehierarchies.
        /// </summary>
        /// <param name="firstMirror"></param>
        /// <param name="instanceHierarchy">The instance hierarchy.</param>
        private static void ReplaceMirrorWithInstanceHierarchyContent(ICAEXReference firstMirror, InstanceHierarchyType instanceHierarchy)
        {
            (firstMirror.CaexObject.CAEXParent as CAEXObject)?.Insert(instanceHierarchy.InternalElement[0], true);
            // The master element is inserted into the mirror's parent first, then the mirror is
            // removed, so the mirror's slot is filled before it goes away.
            firstMirror.CaexObject.Remove(false);
        }

        /// <summary>
        /// Returns only external libraries. If an library have to be replaced (due external version is higher),
        /// the old library will be removed in the method. The protocol contains the changes.
        /// </summary>
        /// <typeparam name="T">Sequence of Libraries</typeparam>
        /// <param name="target">The target collection.</param>
        /// <param name="source">The source collection (external source).</param>
        /// <param name="protocol">The protocol collecting the changes.</param>
        /// <returns></returns>
        private static List<T> ExternalLibrariesForImport<T>(CAEXSequenceOfCAEXObjects<T> target, IEnumerable<T> source, ICollection<string> protocol) where T : CAEXObject
        {
            List<T> result = [];
            foreach (var library in source)
            {
                // Libraries are matched by Name only, and only the first target library with that
                // name is considered.
                var refLibrary = target.FirstOrDefault(lib => lib.Name == library.Name);
                if (refLibrary != null)
                {
                    // Both versions must parse as System.Version, so a value like "1.0.0" works
                    // and "v1" does not. Versions compare per component, so 1.10 is newer than
                    // 1.9. If either version fails to parse, the target library is kept and the
                    // source library is skipped.
                    if (Version.TryParse(library.Version, out Version sourceVersion) && Version.TryParse(refLibrary.Version, out Version libraryVersion))
                    {
                        // On equal versions the existing target library wins.
                        if (sourceVersion > libraryVersion)
                        {
                            protocol.Add($"{refLibrary.Name} with version {libraryVersion} has been replaced with version {sourceVersion} from the external source.");
                            // The older target library is removed right away, before the new one
                            // is imported by the caller.
                            refLibrary.Remove(false);
                            result.Add(library);
                        }
                        else
                        {
                            protocol.Add($"{library.Name} with version {sourceVersion} has not been imported. An identical or newer version already exists.");
                        }
                    }
                    else
                    {
                        protocol.Add($"{library.Name} has not been imported. Version could not been identified!");
                    }
                }
                else
                {
                    result.Add(library);
                }
            }

            return result;
        }

        /// <summary>
        /// Imports the external references.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="source">The source.</param>
        /// <param name="protocol">The protocol collecting the changes.</param>
        /// <returns></returns>
        private static bool ImportExternals(CAEXDocument document, CAEXDocument source, List<string> protocol)
        {
            foreach (var externalReference in source.CAEXFile.ExternalReference)
            {
                // Check if the External Reference is already existent in current document
                if (!document.CAEXFile.ExternalReference.Any(e => e.Path == externalReference.Path))
                {
                    // Rename alias to avoid conflicts
                    if (document.CAEXFile.ExternalReference.FirstOrDefault(e => e.Alias == externalReference.Alias) != null)
                    {
                        // A clashing alias gets the suffix once, so "Lib" becomes "Lib_2". This
                        // renames the reference object of the source document.
                        externalReference.Alias += "_2";
                    }

                    // Check if there are external references to this document in imported instance hierarchies
                    if (externalReference.Path != document.CAEXFile.FileName
                        && ServiceLocator.QueryService.ElementsWithAliasReference(document.CAEXFile, externalReference.Alias, string.Empty).ToList().Count > 0)
                    {
                        protocol.Add($"ExternalReference Alias:{externalReference.Alias} Path:{externalReference.Path} added!");
                        var newExternalReference = document.CAEXFile.New_ExternalReference(externalReference.Path, externalReference.Alias);
                        if (externalReference.IsVersionReference)
                        {
                            // The version-reference flag is carried over to the new reference.
                            newExternalReference.MakeVersionReference(null);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Imports the instance hierarchies from the given CAEX document.
        /// An external instancehierarchy with a single element replaces its only referencing mirror, if one exists.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="source">The source.</param>
        /// <param name="alias">The alias.</param>
        /// <param name="protocol">The protocol collecting the changes.</param>
        /// <returns></returns>
        private static bool ImportInstanceHierarchies(CAEXDocument document, CAEXDocument source, string alias, List<string> protocol)
        {
            // Instance hierarchies go through the same name and version gate as libraries.
            var instanceHierarchies = ExternalLibrariesForImport(document.CAEXFile.InstanceHierarchy, source.CAEXFile.InstanceHierarchy, protocol).ToList();

            // With nothing to import, the alias query on the document is skipped.
            if (!instanceHierarchies.Any()) return true;

            // Find alias references in the document for master IH identifier check (if SingleElement then Master else Mirror)
            var aliasMirrors = QueryResult.ElementsWithAliasReference(document, alias)
                .Where(a => a.CaexObject is InternalElementType)
                .ToList();

            foreach (var instanceHierarchy in instanceHierarchies)
            {
                //If the instancehierarchy has a single element and a mirror is refenced than switch the mirror with the master,
                //otherwise import the instancehierarchy
                if (instanceHierarchy.InternalElement.Count == 1)
                {
                    var masterMirrors = FindMasterMirrors(aliasMirrors, instanceHierarchy);
                    // Replacement needs exactly one matching mirror. With zero or several matches,
                    // the whole hierarchy is imported unchanged.
                    if (masterMirrors.Count == 1)
                    {
                        var firstMirror = masterMirrors.First();
                        protocol.Add("Mirror " + firstMirror.CaexObject.Name() + " replaced with " + instanceHierarchy.InternalElement[0].Name);
                        ReplaceMirrorWithInstanceHierarchyContent(firstMirror, instanceHierarchy);
                        // A replaced master is not imported as a separate hierarchy.
                        continue;
                    }
                }
                document.CAEXFile.ImportInstanceHierarchy(instanceHierarchy);
            }

            return true;
        }

        /// <summary>
        /// Imports the libraries from the given CAEX document.
        /// </summary>
        /// <param name="document">The CAEX document.</param>
        /// <param name="source">The external source as CAEX document.</param>
        /// <param name="protocol">The protocol collecting the changes.</param>
        /// <returns></returns>
        private static bool ImportLibraries(CAEXDocument document, CAEXDocument source, ICollection<string> protocol)
        {
            // Matching, and removal of older target libraries, happens for all four library kinds
            // before any import starts.
            var classLibraries = ExternalLibrariesForImport(document.CAEXFile.SystemUnitClassLib, source.CAEXFile.SystemUnitClassLib, protocol);
            var roleClassLibraries = ExternalLibrariesForImport(document.CAEXFile.RoleClassLib, source.CAEXFile.RoleClassLib, protocol);
            var interfaceClassLibraries = ExternalLibrariesForImport(document.CAEXFile.InterfaceClassLib, source.CAEXFile.InterfaceClassLib, protocol);
            var attributeTypeLibraries = ExternalLibrariesForImport(document.CAEXFile.AttributeTypeLib, source.CAEXFile.AttributeTypeLib, protocol);

            // Attribute type libraries are imported first, then interface, role and system unit
            // class libraries.
            foreach (var library in attributeTypeLibraries)
            {
                document.CAEXFile.ImportAttributeTypeLib(library);
            }

            foreach (var library in interfaceClassLibraries)
            {
                document.CAEXFile.ImportInterfaceClassLib(library);
            }

            foreach (var library in roleClassLibraries)
            {
                document.CAEXFile.ImportRoleClassLib(library);
            }

            foreach (var library in classLibraries)
            {
                document.CAEXFile.ImportSystemUnitClassLib(library);
            }
            return true;
        }

        /// <summary>
        /// Loads the external source.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="externalReference">The external reference.</param>
        /// <param name="source">The source.</param>
        /// <param name="mergeProtocol">The merge protocol.</param>
        /// <param name="autoTransform">Defines if the schema of the document and the source will be transformed to the same version (first found).</param>
        /// <returns></returns>
        private static bool LoadExternalSource(CAEXDocument document, ExternalReferenceType externalReference, out CAEXDocument source, out string[] mergeProtocol, bool autoTransform)
        {
            // This returns either a document, or null together with a message that becomes the
            // protocol.
            (source, var message) = ServiceLocator.ExternalReferenceResolverService.LoadOrGetReferencedDocument(externalReference);

            // Unable to resolve document - return false
            if (source == null)
            {
                mergeProtocol = [message];
                return false;
            }

            // Check schema version and possibly update source
            if (Version.TryParse(document.SchemaVersionString, out Version documentVersion) && Version.TryParse(source.SchemaVersionString, out Version sourceVersion))
            {
                if (documentVersion != sourceVersion)
                {
                    if (!autoTransform)
                    {
                        mergeProtocol = ["External source has a different CAEX schema version.", "Please transform the current document to the same schema version."];
                        return false;
                    }
                    bool schemaTransformerToUnregister = false;
                    var caexTransformer = ServiceLocator.GetService<ISchemaTransform>();
                    if (caexTransformer == null)
                    {
                        caexTransformer = CAEXSchemaTransformer.Register();
                        schemaTransformerToUnregister = true;
                    }

                    // The source is transformed to the target's schema. The target is never
                    // changed.
                    source = caexTransformer.TransformTo(source, document.Schema);

                    if (schemaTransformerToUnregister)
                    {
                        CAEXSchemaTransformer.UnRegister();
                    }
                }
            }
            else
            {
                mergeProtocol = ["Couldn't identify schema version from files."];
                return false;
            }

            // Null signals success here, and the caller replaces it with the merge protocol.
            mergeProtocol = null;
            return true;
        }

        /// <summary>
        /// Validates and repais the CAEX Document
        /// </summary>
        /// <param name="document">The document.</param>
        private static void Validate(CAEXDocument document)
        {
            // Check if the validator is registered
            ValidatorService validator;
            // The validator is started for this repair and ended again right afterwards.
            ServiceLocator.BeginService(ValidatorService.Register, out validator);

            // Only alias reference errors marked repairable are fixed. Any other errors stay
            // unreported.
            ValidationResult.Repairable(validator.ValidateAliasReferences(document, false))
                .ToList()
                .ForEach(e => validator.Repair(e));

            ServiceLocator.EndService(ValidatorService.UnRegister, validator);
        }
        #endregion
    }
#pragma warning restore IL2026
}
