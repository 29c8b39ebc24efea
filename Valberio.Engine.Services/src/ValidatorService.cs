/*
 * Finds rule violations in a CAEX document and repairs them. Each validation pass walks one kind
 * of element or reference, mostly through groups that ServiceLocator.QueryService returns. Each
 * pass lazily yields ValidationElement records; a record holds a key, the checked attribute, a
 * short message, an optional long description and the RepairTypeEnum flags that Repair later acts
 * on. The public validate methods first load the query service's ID and path lookup tables when
 * they are missing. They then return a lazy sequence that, at its end, unloads only the tables
 * this run loaded; two static flags track which ones. Single-object checks are also offered
 * through NameValidation and IDValidation, and file references are resolved on disk, in a
 * container, or over HTTP, HTTPS and FTP.
 */
using System;using System.Collections.Concurrent;using System.Collections.Generic;using System.ComponentModel;using System.IO;using System.Linq;using System.Net.Http;using System.Threading.Tasks;using System.Xml;using System.Xml.Linq;using Valberio.Engine.ValberioObjects;using Valberio.Engine.ValberioObjects.Extensions;using Valberio.Engine.CAEX;using Valberio.Engine.CAEX.Extensions;using Valberio.Engine.Resources.Files;using Valberio.Engine.Services.Interfaces;using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.Services;

/// <summary>
/// Encapsulates validation functionality from the CAEXDocument and its dependencies
/// </summary>
public class ValidatorService:IValidator<ValidationElement>
{
    /// <summary>
    /// Keys used for issues raised against the document root: a schema version that is present but
    /// unusable, a missing QuaviFen version, and a missing schema version.
    /// </summary>
    internal const string       INVALIDSCHEMAKEY    = "InvalidSchemaVersion";
    internal const string       NOAMLVERSIONKEY     = "NoQuaviFenVersion";
    internal const string       NOSCHEMAKEY         = "NoSchemaVersion";
    /// <summary>
    /// Key used when an external reference has an empty alias, so its issues still carry a
    /// non-empty key; ValidateExternalReference compares keys with this value to pick the
    /// GenerateNameWhenEmpty repair and the matching messages.
    /// </summary>
    internal const string       NONAMEKEY           = "#CAEXNoName#";
    /// <summary>
    /// InitValidation sets these only when it had to load a table itself, so that
    /// FinalizeValidation unloads just the tables this run loaded and leaves tables loaded
    /// elsewhere in place. Both flags are static, so every instance and every run shares them.
    /// </summary>
    private static bool         _unloadIDTable;
    private static bool         _unloadPathTable;

    /// <summary>
    /// Private, so instances come only from Register, which also publishes the instance to the
    /// ServiceLocator.
    /// </summary>
    private ValidatorService() {}
    /// <summary>
    /// Resolves a relative path against the directory of the document that owns caexFile. With an
    /// empty FilePath the directory stays empty, and GetFullPath resolves against the process's
    /// current directory. A null directory, from a null FilePath or one naming a root, raises the
    /// exception that the catch turns into returning relativePath unchanged. Example: FilePath
    /// C:\docs\plant.aml and relativePath lib\a.aml give C:\docs\lib\a.aml. Any other failure, such
    /// as invalid path characters, also returns relativePath, or an empty string when it is null.
    /// </summary>
    public static string NormalizeFilePath(string relativePath, CAEXFileType caexFile)
    {
        string rootDocDir = "", rootDocPath = caexFile.CAEXDocument.FilePath;
        if(rootDocPath != "") { rootDocDir = Path.GetDirectoryName(rootDocPath); } 
        try { return Path.GetFullPath(Path.Combine(rootDocDir ?? throw new NullReferenceException("rootPath"), relativePath)); }
        catch { return relativePath ?? ""; }
    }

    /// <summary>
    /// Creates an instance and registers it under IValidator, so code that resolves validation
    /// through ServiceLocator receives this object; the instance is also returned for direct use.
    /// </summary>
    public static ValidatorService Register()
    {
        var validatorService = new ValidatorService();
        ServiceLocator.Register<IValidator>(validatorService);
        return validatorService;
    }

    /// <summary>
    /// Removes whatever IValidator registration the ServiceLocator currently holds.
    /// </summary>
    public static void UnRegister() => ServiceLocator.UnRegister<IValidator>();

    /// <summary>
    /// Checks whether an ID is used by more than one element of the object's document. A null
    /// object is rejected with an exception, and the message is empty on success.
    /// </summary>
    public (bool validationResult, string message) IDValidation(CAEXObject caexObject, string ID)
    {
        if (caexObject == null) { throw new ArgumentNullException(nameof(caexObject)); }
        // A null or empty ID argument means the object's current ID is checked.
        if (string.IsNullOrEmpty(ID)) { ID = caexObject.ID; }
        // An object not attached to any document has nothing to collide with and passes.
        if (caexObject.CAEXDocument() == null) { return (true, ""); }
        var valberioObjectWithSameIdAsCaexObject = ServiceLocator.QueryService.AllElementsWithIDs(caexObject.CAEXDocument()?.CAEXFile, ID);
        // Only the first group returned for this ID is counted: two or more members mean the ID is
        // shared. A null or empty result counts as unique.
        if (valberioObjectWithSameIdAsCaexObject != null && valberioObjectWithSameIdAsCaexObject.Count > 0 && valberioObjectWithSameIdAsCaexObject.First()?.Count() > 1) { return (false, "ID is not unique"); }
        return (true, "");
    }

    /// <summary>
    /// True when another Facet sibling under the same parent carries this CAEX name. Non-facet
    /// siblings and the node itself are ignored, and a node without a parent never collides.
    /// </summary>
    private static bool FacetNameIsUsed(XElement facetNode, string name)
    {
        var facetParentNode = facetNode.Parent;
        return facetParentNode != null && facetParentNode.Elements().Any(e => e != facetNode && e.IsFacet() && e.CAEXNameOfElement() == name);
    }

    /// <summary>
    /// Sibling-name check used by NameValidation and GetNameValidationIssues; the parent must be
    /// non-null. Inside a class or library, names are shared across two kinds of children: an
    /// attribute-like child collides with children that have the parent's own tag (nested classes),
    /// and a nested class collides with Attribute children. Example: a SystemUnitClass holding an
    /// Attribute Length and a nested SystemUnitClass Length reports a collision for both.
    /// </summary>
    private static bool NameIsUsed(XElement caexNode, string name)
    {
        var originalNameUsed = false;
        if (caexNode.Parent.IsCAEXClass(includeLibraryType: true)) {
            if (caexNode.IsAttributeOrType()) {
                // Children with the parent's own tag are the nested classes, so an attribute or
                // type name is compared against their names. The node itself is excluded.
                originalNameUsed = caexNode.Parent!.Elements(caexNode.Parent.Name).Any(n => n != caexNode && n.Attribute("Name")?.Value == name);
            }
            else if (caexNode.IsCAEXClass(includeLibraryType: true)) {
                // A nested class compares its name against the Attribute children of the same
                // parent.
                originalNameUsed = caexNode.Parent!.Elements(caexNode.XName("Attribute")).Any(n => n.Attribute("Name")?.Value == name);
            }
        }
        // Independent of the cross-kind check, any sibling with the same tag and Name collides.
        // The node itself is excluded by reference comparison, so a single element never collides
        // with its own name.
        return originalNameUsed || caexNode.Parent!.Elements(caexNode.Name).Any(caex => caexNode != caex && caex.Attribute("Name")?.Value == name);
    }

    /// <summary>
    /// Validates a proposed name for an existing object. An empty name always fails. Otherwise
    /// checks run only for objects with a CAEXParent, and the first failing check decides the
    /// message: sibling uniqueness where ElementNameShallBeUnique applies, then facet uniqueness,
    /// then library-name uniqueness among library siblings. Passing returns a null message.
    /// </summary>
    public (bool result, string? validationInformation) NameValidation(CAEXObject caexObject, string name)
    {
        if (caexObject == null) { throw new ArgumentNullException(nameof(caexObject)); }
        if (string.IsNullOrEmpty(name)) { return (false, "Name shall not be empty."); }
        var caexObjectNode = caexObject.Node;
        if (caexObject.CAEXParent != null)
        {
            if (ElementNameShallBeUnique(caexObjectNode) && caexObjectNode.Parent != null &&
                NameIsUsed(caexObjectNode, name))
                return (false, "Name shall be unique across all siblings.");

            if (caexObjectNode.IsFacet() && FacetNameIsUsed(caexObjectNode, name))
                return (false, "Name of 'Facet' shall be unique across all 'Facet'-siblings.");

            // Library names are compared only against other libraries under the same parent,
            // excluding the node itself.
            if (caexObjectNode.IsLibrary() && caexObjectNode.Parent != null &&
                caexObjectNode.Parent.Elements()
                    .Any(caex => caexObjectNode != caex && caex.IsLibrary() && caex.Attribute("Name")?.Value == name))
                return (false, "All library names shall be unique.");
        }
        return (true, null);
    }
    /// <summary>
    /// Decides where sibling names must be unique: under CAEX2_15 for every element; otherwise only
    /// for classes and libraries, facets and basic attributes.
    /// </summary>
    private static bool ElementNameShallBeUnique(XElement node) => node.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15 || node.IsCAEXClass(includeLibraryType: true) || node.IsFacet() || node.IsBasicAttribute();

    /// <summary>
    /// Applies every repair whose flag is set in the element's AvailableRepairOptions and reports
    /// whether any of them changed something. The repairs run in the fixed order below. A compound
    /// |= on bool always evaluates its right side, so each applicable repair runs even after an
    /// earlier one returned true. Example: SetSchemaVersion plus GenerateUniqueName runs
    /// RepairSchemaVersion and then RenameElement, and returns true if either returned true.
    /// </summary>
    public bool Repair(ValidationElement validation)
    {
        bool applied = false;
        var validationElement = validation;
        RepairTypeEnum availableOptions = validationElement.AvailableRepairOptions;
        // RemoveElement overrides everything else: the element is removed and no other repair
        // runs, because the remaining repairs would act on a node that is gone.
        if (availableOptions.HasFlag(RepairTypeEnum.RemoveElement)==true) { return validationElement.RemoveElement(); }
        if (availableOptions.HasFlag(RepairTypeEnum.SetSchemaVersion) == true) { applied |= validationElement.RepairSchemaVersion();}
        if (availableOptions.HasFlag(RepairTypeEnum.CreateQuaviFenVersion) == true) { applied |= validationElement.RepairQuaviFenVersion();}

        // WriterHeader and SourceDocumentInformation are the schema-dependent forms of the same
        // header, so either flag leads to RepairWriterHeader.
        if ((availableOptions & (RepairTypeEnum.CreateWriterHeader | RepairTypeEnum.CreateSourceDocumentInformation)) != 0) { applied |= validationElement.RepairWriterHeader(); }

        // The three ID flags raised by GetIDValidationIssues and ValidateIDReference's siblings
        // share a single call to RepairID.
        if ((availableOptions & (RepairTypeEnum.GenerateUniqueIDWhenEmpty | RepairTypeEnum.GenerateValidGUID | RepairTypeEnum.GenerateUniqueIDForDoubles)) != 0) { applied |= validationElement.RepairID(); }

        // The full option set is passed so RenameElement can see which naming flag was raised. If
        // RenameClassPathForDoubles is also set, RenameElement runs a second time further down.
        if ((availableOptions & (RepairTypeEnum.GenerateUniqueName | RepairTypeEnum.GenerateNameWhenEmpty | RepairTypeEnum.GenerateXmlName)) != 0) { applied |= validationElement.RenameElement(availableOptions); }

        if (availableOptions.HasFlag(RepairTypeEnum.RemoveAlias) == true) { applied |= validationElement.RemoveAlias(); }

        // The reference flags raised by the ID, path and alias reference checks all lead to
        // RemoveAttributeValue.
        if ((availableOptions & (RepairTypeEnum.IDReferenceOption | RepairTypeEnum.PathReferenceOption | RepairTypeEnum.RemoveEmptyReference )) != 0) { applied |= validationElement.RemoveAttributeValue(); }

        // Raised by GetExternalDataReferenceValidationIssues when the referenced file was found
        // relative to the document's directory.
        if (availableOptions.HasFlag(RepairTypeEnum.ChangeFileURL) == true) { applied |= validationElement.ChangeFileURLToRelative(); }

        if (availableOptions.HasFlag(RepairTypeEnum.RenameClassPathForDoubles) == true) { applied |= validationElement.RenameElement(availableOptions); }

        // Raised by ValidateNameReference for mapping name references whose class-side element did
        // not resolve.
        if (availableOptions.HasFlag(RepairTypeEnum.RemoveUnresolvedNameReference) == true) { applied |= validationElement.RemoveAttributeValue(); }

        return applied;
    }

    /// <summary>
    /// Awaits for all validations regarding rules for the CAEXDocument as well as the leveraged CAEXSchema
    /// </summary>
    public IEnumerable<ValidationElement> ValidateAll(CAEXDocument document, bool generateLongDescription = false)
    {
        // The lookup tables are loaded eagerly here, but the returned sequence is lazy. No check
        // runs until it is enumerated, and the tables are unloaded only when enumeration reaches
        // the end. A caller that stops early therefore leaves them loaded and the static flags
        // set.
        InitValidation(document);
        return GetAllValidationIssues(document, null, generateLongDescription);
    }

    /// <summary>
    /// Awaits for all validation regarding rules for the CAEXDocument as well as the leveraged CAEXSchema also including a check
    /// for external references to files outside of the provided container.
    /// </summary>
    public IEnumerable<ValidationElement> ValidateAll(CAEXDocument document, QuaviFenContainer container,bool generateLongDescription= false)
    {
        // The container changes how file references are resolved: relative references must be
        // parts of the container, and absolute ones are reported even when they can be reached.
        InitValidation(document);
        return GetAllValidationIssues(document, container, generateLongDescription);
    }
    /// <summary>
    /// Awaits for all validation regarding rules for the CAEXDocument as well as the leveraged CAEXSchema without StrictID checks.
    /// </summary>
    public IEnumerable<ValidationElement> ValidateAllWithoutStrictID(CAEXDocument document,QuaviFenContainer? container=null,bool generateLongDescription = false)
    {
        // strictIDValidation false only affects empty IDs on InternalElements and
        // ExternalInterfaces nested inside classes; these are then reported as warnings instead of
        // errors.
        InitValidation(document);
        return GetAllValidationIssues(document, container, generateLongDescription, strictIDValidation: false);
    }

    /// <summary>
    /// Awaits for all validations regarding rules for the CAEXDocument as well as the leveraged CAEXSchema
    /// </summary>
    public IEnumerable<ValidationElement> ValidateAliasReferences(CAEXDocument document, bool generateLongDescription = false)
    {
        // finalize true makes this single pass unload the lookup tables itself, because
        // GetAllValidationIssues, which normally does it, is not involved.
        InitValidation(document);
        return GetAliasReferenceValidationIssues(document, generateLongDescription, true);
    }

    /// <summary>
    /// Groups from AllElementsWithAliasReference are keyed by the alias found in a reference, and
    /// each group is checked once by ValidateAliasReference. finalize stays false when called from
    /// GetAllValidationIssues, so the tables are unloaded only once, after the last pass.
    /// </summary>
    private static  IEnumerable<ValidationElement> GetAliasReferenceValidationIssues(CAEXDocument doc, bool generateLongDescription = false, bool finalize = false)
    {
        var allAliasReferences = ServiceLocator.QueryService.AllElementsWithAliasReference(doc.CAEXFile);
        foreach (var elementWithIDs in allAliasReferences)
        {
            foreach (var validationElement in ValidateAliasReference(doc, elementWithIDs.Key, new List<ICAEXReference>(elementWithIDs), generateLongDescription))
                yield return validationElement;
        }
        if(finalize) FinalizeValidation(doc);
    }

    /// <summary>
    /// Loads the ID and path lookup tables that the passes query, unless they are already loaded
    /// for this document.
    /// </summary>
    private static void InitValidation(CAEXDocument document)
    {
        // Without an ILookUpTable query service nothing is loaded and both flags stay as they are.
        if (ServiceLocator.QueryService is not ILookUpTable lookupTable){return;}
        if (!lookupTable.IDTableIsLoaded(document)) {
            // The flag is set before loading, so FinalizeValidation undoes exactly this load.
            _unloadIDTable = true;
            lookupTable.LoadIDTable(document);
        }

        if (!lookupTable.PathTableIsLoaded(document))
        {
            _unloadPathTable = true;
            lookupTable.LoadPathTable(document);
        }
    }
    /// <summary>
    /// Unloads only the tables that InitValidation marked, then clears both flags so a later run
    /// starts fresh. Without an ILookUpTable it returns before clearing anything.
    /// </summary>
    private static void FinalizeValidation(CAEXDocument document)
    {
        if (ServiceLocator.QueryService is not ILookUpTable lookupTable){return;}
        if(_unloadIDTable) lookupTable.UnloadIDTable(document);
        if(_unloadPathTable) lookupTable.UnloadPathTable(document);
        _unloadIDTable = false;
        _unloadPathTable = false;
    }

    /// <summary>
    /// Chains all passes into one lazy sequence. Each pass is itself lazy, so a pass starts only
    /// after the previous one has been fully enumerated, and FinalizeValidation runs only if the
    /// caller enumerates everything. strictIDValidation is passed only to the ID pass, and
    /// container only to the two external file passes.
    /// </summary>
    internal static IEnumerable<ValidationElement> GetAllValidationIssues(CAEXDocument doc, QuaviFenContainer? container, bool generateLongDescription = false, bool strictIDValidation = true)
    {
        //Please Note: Ordering affects actual validation results!!
        foreach(var validationElement in GetMetaDataValidationIssues(doc, generateLongDescription))
             yield return validationElement;

        foreach(var validationElement in GetIDValidationIssues(doc, generateLongDescription, strictIDValidation))
            yield return validationElement;

        foreach(var validationElement in GetNameValidationIssues(doc, generateLongDescription))
             yield return validationElement;

        foreach(var validationElement in GetPathValidationIssues(doc, generateLongDescription))
             yield return validationElement;

        foreach(var validationElement in GetIDReferenceValidationIssues(doc, generateLongDescription))
             yield return validationElement;

        foreach(var validationElement in GetCardinalityValidationIssues(doc, generateLongDescription))
             yield return validationElement;

        foreach(var validationElement in GetPathReferenceValidationIssues(doc, generateLongDescription))
             yield return validationElement;

        foreach (var validationElement in GetNameReferenceValidationIssues(doc, generateLongDescription))
            yield return validationElement;
        
        foreach(var validationElement in GetExternalReferenceValidationIssues(doc, container, generateLongDescription))
             yield return validationElement;
        
        foreach(var validationElement in GetAliasReferenceValidationIssues(doc, generateLongDescription))
             yield return validationElement;
        
        foreach(var validationElement in GetExternalDataReferenceValidationIssues(doc, container, generateLongDescription))
             yield return validationElement;
        
        foreach (var validationElement in GetInternalLinksValidationIssues(doc, generateLongDescription))
            yield return validationElement;
        
        // Reached only after the last issue has been consumed; this unloads the tables
        // InitValidation loaded for this run.
        FinalizeValidation(doc);
    }

    private static IEnumerable<ValidationElement> GetInternalLinksValidationIssues(CAEXDocument doc, bool generateLongDescription = false)
    {
        // Every InternalLink whose partner references are not both defined is reported, with
        // RemoveElement as its only repair.
        var allInternalLinks=  doc.CAEXFile.Descendants<InternalLinkType>();

        foreach (var internalLink in allInternalLinks)
        {
            if (!internalLink.IsDefined)
            {
                // The key is the link's Name, typed as an ID-reference issue. The checked
                // attribute names side A when AInterface or ASystemUnitClass is null, and side B
                // otherwise.
                var validationKey = new ValidationKey(internalLink.Name, ValidationTypeEnum.IDReferenceValidation);
                var validationElement = new ValidationElement(internalLink.Node, validationKey)
                {
                    ValidatedAttribute = internalLink.AInterface==null||internalLink.ASystemUnitClass == null? "RefPartnerSideA" : "RefPartnerSideB",
                    AvailableRepairOptions = RepairTypeEnum.RemoveElement
                };

                if (generateLongDescription)
                {
                    validationElement.LongDescription = "The Internal Link contains undefined references.";
                }

                // Set regardless of generateLongDescription, unlike LongDescription above.
                validationElement.ValidationInformation =
                    "The Internal Link contains undefined references.";
                yield return validationElement;
            }
        }
    }

    /// <summary>
    /// Yields one issue at the document root when no QuaviFen version is present, and nothing
    /// otherwise. The long text names the expected location, which differs between CAEX2_15 and
    /// later schemas.
    /// </summary>
    private static IEnumerable<ValidationElement> GetQuaviFenVersionValidationIssues(CAEXDocument doc, bool generateLongDescription = false)
    {
        // Any non-empty version string passes; its value is not compared with anything here.
        if(!string.IsNullOrEmpty(doc.CAEXFile.QuaviFenVersion())) yield break;
        var validationKey = new ValidationKey(NOAMLVERSIONKEY, ValidationTypeEnum.QuaviFenMetaDataValidation);
        var longDescription = doc.Schema == CAEXDocument.CAEXSchema.CAEX2_15 ? "The element 'AdditionalInformation' shall have an attribute 'QuaviFenVersion'. The value of this attribute shall be '2.0' to correspond to this standard." :
                "Each VALBERIO CAEX document shall store the VALBERIO version which this standard follows in the CAEX element 'SuperiorStandardVersion'. The value of this element shall be 'QuaviFen 2.1' in order to correspond to the present standard";
        var element = new ValidationElement(doc.CAEXFile.Node, validationKey)
        {
            ValidatedAttribute = "QuaviFenVersion", AvailableRepairOptions = RepairTypeEnum.CreateQuaviFenVersion,
            ValidationInformation = "undefined QuaviFen version",
            LongDescription = generateLongDescription?longDescription:""
        };

        yield return element;
    }

    /// <summary>
    /// Yields at most one issue. A missing SchemaVersion attribute is told apart from one that is
    /// present but either maps to an unknown schema or differs from the document's own version
    /// string. Both cases offer SetSchemaVersion.
    /// </summary>
    private static IEnumerable<ValidationElement> GetCAEXSchemaValidationIssues(CAEXDocument doc, bool generateLongDescription = false)
    {
        if (string.IsNullOrEmpty(doc.CAEXFile.SchemaVersion))
        {
            var validationKey = new ValidationKey(NOSCHEMAKEY, ValidationTypeEnum.QuaviFenMetaDataValidation);

            var validationElement = new ValidationElement(doc.CAEXFile.Node, validationKey)
            {ValidatedAttribute = "SchemaVersion", AvailableRepairOptions = RepairTypeEnum.SetSchemaVersion,
             LongDescription = generateLongDescription?"Each CAEX document shall specify which CAEX version it requires. The version number of a CAEX document shall be stored in the 'SchemaVersion' root Attribute.":"",
             ValidationInformation = "Undefined schema version"};

            yield return validationElement;
        }
        else if (doc.Schema == CAEXDocument.CAEXSchema.Unknown || doc.SchemaVersionString != doc.CAEXFile.SchemaVersion)
        {
            var validationKey = new ValidationKey(INVALIDSCHEMAKEY, ValidationTypeEnum.QuaviFenMetaDataValidation);

            var validationElement = new ValidationElement(doc.CAEXFile.Node, validationKey)
            {ValidatedAttribute = "SchemaVersion", AvailableRepairOptions = RepairTypeEnum.SetSchemaVersion,
             LongDescription =
                 generateLongDescription ? "Each CAEX document shall specify which CAEX version it requires. The version number of a CAEX document doesn't fit to the version number specified in the CAEX schema file." : "",
             ValidationInformation = "Invalid schema version"
            };

            yield return validationElement;
        }
    }

    private static IEnumerable<ValidationElement> GetExternalReferenceValidationIssues(CAEXDocument doc, QuaviFenContainer? container, bool generateLongDescription = false)
    {
        // Distinct keeps each alias once, because ValidateExternalReference already handles every
        // reference that shares an alias. Without it, a duplicated alias would be reported once
        // per duplicate. Null and empty aliases each form one key as well.
        var allExternalReferences = doc.CAEXFile.ExternalReference.Select(e => e.Alias).Distinct();

        foreach (var alias in allExternalReferences)
        {
            foreach (var validationElement in ValidateExternalReference(doc.CAEXFile, container, alias, generateLongDescription))
                yield return validationElement;
        }
    }

    private static IEnumerable<ValidationElement> GetIDReferenceValidationIssues(CAEXDocument doc, bool generateLongDescription = false)
    {
        // Groups are keyed by the referenced ID, so all references to one ID are resolved together
        // in ValidateIDReference.
        var allIDReferences = ServiceLocator.QueryService.AllElementsWithIDReference(doc.CAEXFile);
        foreach (var elementWithIDs in allIDReferences)
        {
            foreach (var validationElement in ValidateIDReference(doc, elementWithIDs.Key, new List<ICAEXReference>(elementWithIDs), generateLongDescription))
                yield return validationElement;
        }
    }

    private static IEnumerable<ValidationElement> GetCardinalityValidationIssues(CAEXDocument doc, bool generateLongDescription = false)
    {
        // Only ExternalInterfaces are checked for cardinality limits.
        var allExternalInterfaces=  doc.CAEXFile.Descendants<ExternalInterfaceType>();

        foreach (var externalInterface in allExternalInterfaces)
        {
            foreach (var element in ValidateCardinality(externalInterface, generateLongDescription))
                yield return element;
        }
    }

    /// <summary>
    /// Turns a file reference into an existing local path, or an empty string. Leading slashes are
    /// removed first, so a value such as /data/x.csv is treated as relative. A relative URI is
    /// combined with directory and made absolute; the result must be a file-scheme URI whose
    /// LocalPath names an existing file. Example: data/x.csv with directory C:\docs gives
    /// C:\docs\data\x.csv if that file exists. Other schemes, unparseable values and missing files
    /// all give an empty string.
    /// </summary>
    private static string FilePathFromValue(string path, string directory)
    {
        if (string.IsNullOrEmpty(path)) { return string.Empty; }
        path = path.TrimStart('/');

        if (!Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out var uri))
        {
            return string.Empty;
        }

        if (!uri.IsAbsoluteUri)
        {
            var absolutePath = Path.GetFullPath(Path.Combine(directory, path));
            if (!Uri.TryCreate(absolutePath, UriKind.RelativeOrAbsolute, out uri))
            {
                return string.Empty;
            }
        }

        // An absolute path from GetFullPath parses as a file URI; a second check is still needed
        // for inputs that were already absolute with another scheme.
        if (!uri.IsAbsoluteUri || !uri.Scheme.Equals("file", StringComparison.InvariantCultureIgnoreCase))
        {
            return string.Empty;
        }

        if (string.IsNullOrEmpty(uri.LocalPath))
        {
            return string.Empty;
        }

        return !File.Exists(uri.LocalPath) ? string.Empty : uri.LocalPath;
    }

    /// <summary>
    /// Checks file references of external data connectors. References are grouped by FilePath, and
    /// the first member of each group decides for the whole group: a null TheUri, or a file that
    /// CanLocateFile finds, skips the group. Otherwise every member gets its own issue, keyed by
    /// the file path.
    /// </summary>
    private static IEnumerable<ValidationElement> GetExternalDataReferenceValidationIssues(CAEXDocument doc,
        QuaviFenContainer? container, bool generateLongDescription = false)
    {
        var allExternalReferences = ServiceLocator.QueryService
            .AllExternalDataReferences(doc)
            .Where(ext => ext.IsExternalDataConnector() && ext.RefURIAttribute != null &&
                          ext.RefURIAttribute.IsFile())
            .GroupBy(extRef => extRef.RefURIAttribute.FilePath);
            
        foreach (var group in allExternalReferences)
        {
            var uri = group.First().RefURIAttribute.TheUri;
            var value = group.First().RefURIAttribute.FilePath;
            var containerUri = "";

            // containerUri only receives CanLocateFile's message and is not used afterwards.
            if (uri == null || CanLocateFile(container, doc.CAEXFile, value, out containerUri)) {continue;}
            foreach (var externalInterface in group)
            {
                var path = externalInterface.RefURIAttribute;
                var validationKey = new ValidationKey(group.Key, ValidationTypeEnum.FileReferenceValidation);
                var validationElement = new ValidationElement(path.Node, validationKey)
                {
                    ValidatedAttribute = path.Name
                };
                // A document directory is known only when the document's FilePath parses as an
                // absolute URI. The directory of its LocalPath is then used to look for the file
                // relative to the document.
                string? directory = null;
                if (!string.IsNullOrEmpty(path.CAEXDocument.FilePath) &&
                    Uri.TryCreate(path.CAEXDocument.FilePath, UriKind.Absolute, out var uriDoc))
                    directory = Path.GetDirectoryName(uriDoc.LocalPath);

                if (generateLongDescription)
                {
                    validationElement.LongDescription =
                        $"The URI {path.Value}, defined in {path.CAEXParent.Name()} cannot be resolved to an existing local file.";
                }

                if (!string.IsNullOrEmpty(directory))
                {
                    var localizedPath = FilePathFromValue(path.FilePath, directory);

                    // Finding the file this way adds ChangeFileURL and replaces the long
                    // description, even when generateLongDescription is false, so the short
                    // message below switches to the invalid-URL wording.
                    if (!string.IsNullOrEmpty(localizedPath) && File.Exists(localizedPath))
                    {
                        validationElement.LongDescription =
                            "The URL " + path.Value +
                            " is not a valid file URL. A local file could be identified at a relative position.";
                        validationElement.AvailableRepairOptions |= RepairTypeEnum.ChangeFileURL;
                    }
                }

                // The short message depends on whether a repair was added above. When
                // AvailableRepairOptions still equals None, the reference counts as unresolved.
                validationElement.ValidationInformation =
                    validationElement.AvailableRepairOptions == RepairTypeEnum.None
                        ? "unresolved external File reference"
                        : "invalid usage of file URL";
                yield return validationElement;
            }
        }
    }

    /// <summary>
    /// Checks every ID group from AllElementsWithIDs. Each object in a group gets at most one
    /// issue, from the first branch that applies: blank ID, then a non-GUID ID on a VALBERIO
    /// object, then an ID rejected by IsValidAttributeReferenceID, then a duplicate. Because of
    /// this order, a duplicated malformed ID is reported as malformed rather than as a duplicate:
    /// two VALBERIO objects sharing abc each get an incorrectly formatted ID issue.
    /// </summary>
    private static IEnumerable<ValidationElement> GetIDValidationIssues(CAEXDocument doc, bool generateLongDescription = false, bool strictIDValidation = true)
    {
        var allIDs = ServiceLocator.QueryService.AllElementsWithIDs(doc.CAEXFile);
        foreach (var elementIDs in allIDs)
        {
            var validationKey = new ValidationKey(elementIDs.Key, ValidationTypeEnum.IDValidation);
            // The group is materialized once so that its Count can be used for the duplicate check
            // and the long text.
            var items = elementIDs.ToList();
            foreach (var caexObject in items.Where(item => item.CaexObject != null))
            {
                // Blank keys cover both missing and whitespace-only IDs. The repair is
                // GenerateUniqueIDWhenEmpty for a truly empty ID and GenerateValidGUID for
                // whitespace. SystemUnitClasses are exempt from needing an ID.
                if (string.IsNullOrWhiteSpace(elementIDs.Key))
                {
                    if (caexObject.CaexObject!.Node.IsSystemUnitClass()) continue;
                    // Without strict checking, an InternalElement or ExternalInterface inside a
                    // class gets only a warning, marked by the warning prefix in its message.
                    if (!strictIDValidation && IsInstanceInClass(caexObject.CaexObject))
                    {
                        yield return new ValidationElement(caexObject.CaexObject.Node, validationKey)
                        {
                            ValidatedAttribute = "ID",
                            ValidationInformation = "warning:\n undefined ID",
                            LongDescription = generateLongDescription
                                ? "this instance is a class element and will get an automatically generated ID, when the class gets instantiated."
                                : "",
                            AvailableRepairOptions =
                                (string.IsNullOrEmpty(((CAEXObject)caexObject.CaexObject).ID) ? RepairTypeEnum.GenerateUniqueIDWhenEmpty : RepairTypeEnum.GenerateValidGUID)
                        };
                    }
                    else
                    {
                        yield return new ValidationElement(caexObject.CaexObject.Node, validationKey)
                        {
                            ValidatedAttribute = "ID",
                            ValidationInformation = "undefined ID",
                            LongDescription = generateLongDescription ? "this instance should have a unique ID." : "",
                            AvailableRepairOptions =
                                (string.IsNullOrEmpty(((CAEXObject)caexObject.CaexObject).ID) ? RepairTypeEnum.GenerateUniqueIDWhenEmpty : RepairTypeEnum.GenerateValidGUID)
                        };
                    }
                }
                else if (!elementIDs.Key.IsGUID() && caexObject.CaexObject!.IsVALBERIOObject())
                {
                    yield return new ValidationElement(caexObject.CaexObject.Node,validationKey)
                    {
                        ValidatedAttribute = "ID", ValidationInformation = "incorrectly formatted ID",
                        LongDescription = generateLongDescription ? "The ID " + elementIDs.Key + " is not recognized as a valid ID for an VALBERIO object." : "",
                        AvailableRepairOptions = RepairTypeEnum.GenerateValidGUID
                    };
                }
                else if (!CAEXPathBuilder.IsValidAttributeReferenceID(elementIDs.Key, doc))
                {
                    // When ContainsPathSeparatorChars is true the message names separator
                    // characters; otherwise it says the ID equals a library name.
                    var message = CAEXPathBuilder.ContainsPathSeparatorChars(elementIDs.Key, doc)? "ID should not contain path separator chars": "ID should not be equal to a name of a library";
                    yield return new ValidationElement(caexObject.CaexObject.Node, validationKey)
                    {
                        ValidatedAttribute = "ID", ValidationInformation = message,
                        LongDescription = generateLongDescription ?
                                $"The {elementIDs.Key} {message}." : "",
                        AvailableRepairOptions = RepairTypeEnum.GenerateValidGUID
                    };
                }
                else if (items.Count > 1)
                {
                    // Reached only for a well-formed ID shared by more than one element. Every
                    // sharer gets its own issue, with the count in the long text, for example
                    // "used by 3 elements".
                    yield return new ValidationElement(caexObject.CaexObject.Node, validationKey)
                    {
                        ValidatedAttribute ="ID", ValidationInformation = "not unique ID", 
                        LongDescription = generateLongDescription ? $"The ID {elementIDs.Key} is used by {items.Count} elements." : "", AvailableRepairOptions = RepairTypeEnum.GenerateUniqueIDForDoubles
                    };
                }
            }
        }
    }

    /// <summary>
    /// Walks every XML descendant of the root and checks those that carry a Name attribute; classes
    /// and libraries are skipped here. Each node yields at most one issue, in this order: empty
    /// name, characters not allowed in XML, then sibling uniqueness where ElementNameShallBeUnique
    /// applies.
    /// </summary>
    private static IEnumerable<ValidationElement> GetNameValidationIssues(CAEXDocument doc, bool generateLongDescription = false)
    {
        var elementsWithName = doc.CAEXFile.Node.Descendants();
        foreach (var node in elementsWithName)
        {
            if(node.IsCAEXClass(includeLibraryType:true)) continue;
            var name = node.Attribute("Name");
            if(name==null) continue;
            if (string.IsNullOrEmpty(name.Value))
            {
                // The key is the empty name itself, so all nameless elements share one key.
                var emptyNameKey = new ValidationKey(name.Value, ValidationTypeEnum.NameValidation);
                yield return new ValidationElement(node, emptyNameKey)
                {
                    ValidatedAttribute ="Name", ValidationInformation = "The element shall have a defined name",
                    LongDescription = generateLongDescription ? "No Name defined." : "",
                    AvailableRepairOptions = RepairTypeEnum.GenerateNameWhenEmpty
                };
                continue;
            }
            string? xmlCharError = null;
            try
            {
                // VerifyXmlChars throws an XmlException for the first character outside the
                // allowed XML character range, and its message becomes the long description.
                XmlConvert.VerifyXmlChars(name.Value);
            }
            catch (XmlException e)
            {
                xmlCharError = e.Message;
            }

            if (xmlCharError != null)
            {
                var invalidCharsKey = new ValidationKey(name.Value, ValidationTypeEnum.NameValidation);
                yield return new ValidationElement(node, invalidCharsKey)
                {
                    ValidatedAttribute ="Name", ValidationInformation = "Name contains invalid xml charachters",
                    LongDescription = generateLongDescription ? xmlCharError : "",
                    AvailableRepairOptions = RepairTypeEnum.GenerateXmlName
                };
                continue;
            }
            
            // Every sibling sharing the name gets its own issue, because each node is visited and
            // NameIsUsed excludes only the node itself.
            if(ElementNameShallBeUnique(node) && NameIsUsed(node,name.Value))
            {
                var validationKey = new ValidationKey(name.Value, ValidationTypeEnum.NameValidation);
                yield return new ValidationElement(node, validationKey)
                {
                    ValidatedAttribute ="Name", ValidationInformation = "Name shall be unique across all siblings",
                    LongDescription = generateLongDescription ? "The Name " + name.Value + " is used several times." : "",
                    AvailableRepairOptions = RepairTypeEnum.GenerateUniqueName
                };
            }
        }
    }

    /// <summary>
    /// True only for an InternalElement or ExternalInterface that has an ancestor accepted by
    /// IsCAEXClass(false). Any other object type returns false.
    /// </summary>
    private static bool IsInstanceInClass(CAEXBasicObject obj)
    {
        if (obj is InternalElementType)
        {
            // Only an element inside a class counts; one in an instance hierarchy needs its ID.
            return obj.Node.Ancestors().Any(n => n.IsCAEXClass(false));
        }

        if (obj is not ExternalInterfaceType) return false;
        return obj.Node.Ancestors().Any(n => n.IsCAEXClass(false));
    }

    /// <summary>
    /// Metadata pass, run first in GetAllValidationIssues: the QuaviFen version, then the writer
    /// header or source information, then the schema version.
    /// </summary>
    private static IEnumerable<ValidationElement> GetMetaDataValidationIssues(CAEXDocument doc,
        bool generateLongDescription = false)
    {
        foreach (var validationElement in GetQuaviFenVersionValidationIssues(doc, generateLongDescription))
            yield return validationElement;

        // The header check returns a single element or null rather than a sequence, so it is
        // yielded only when not null.
        var writerHeaderValidationIssues = GetWriterHeaderValidationIssues(doc);
        if (writerHeaderValidationIssues != null)
            yield return writerHeaderValidationIssues;

        foreach (var validationElement in GetCAEXSchemaValidationIssues(doc, generateLongDescription))
            yield return validationElement;
    }

    private static IEnumerable<ValidationElement> GetPathReferenceValidationIssues(CAEXDocument doc, bool generateLongDescription = false)
    {
        // Groups are keyed by the referenced CAEX path, so each distinct path is resolved once in
        // ValidatePathReference.
        var allCaexPathReferences = ServiceLocator.QueryService.AllElementsWithCAEXPathReference(doc.CAEXFile);
        foreach (var elementWithIDs in allCaexPathReferences)
        {
            foreach (var validationElement in ValidatePathReference(doc, elementWithIDs.Key, new List<ICAEXReference>(elementWithIDs), generateLongDescription))
                yield return validationElement;
        }
    }

    private static IEnumerable<ValidationElement> GetNameReferenceValidationIssues(CAEXDocument doc,
        bool generateLongDescription = false)
    {
        // Groups are keyed by the referenced name. Resolution results are read from the mapping
        // objects themselves, so no document is passed on.
        var allNameReferences = ServiceLocator.QueryService.AllElementsWithNameReference(doc.CAEXFile);
        foreach (var elementWithIDs in allNameReferences)
        foreach (var validationElement in ValidateNameReference(elementWithIDs.Key, new List<ICAEXReference>(elementWithIDs), generateLongDescription))
            yield return validationElement;
    }

    /// <summary>
    /// Reports name references in interface and attribute name mappings whose class-side element
    /// did not resolve although an identifier for it is set. An empty identifier or a resolved
    /// element gives no issue. Any other object type or reference attribute leaves validationKey
    /// null, so nothing is yielded for it. The only repair offered is
    /// RemoveUnresolvedNameReference.
    /// </summary>
    private static IEnumerable<ValidationElement> ValidateNameReference(string key, IEnumerable<ICAEXReference> items, bool generateLongDescription = false)
    {
        foreach (var item in items)
        {
            if (item.CaexObject == null) continue;
            ValidationKey? validationKey = null;
            string typeString = "";
            switch (item.CaexObject)
            {
                case InterfaceNameMappingType interfaceNameMapping:
                {
                    switch (item.ReferenceAttributeName)
                    {
                        case "RoleInterfaceName":
                            // A RoleInterfaceName reference counts as unresolved when the
                            // mapping's RoleClassElement is null while RoleClassElementIdentifier
                            // holds a value.
                            if (interfaceNameMapping.RoleClassElement == null &&
                                !string.IsNullOrEmpty(interfaceNameMapping.RoleClassElementIdentifier))
                            {
                                validationKey = new ValidationKey(key,
                                    ValidationTypeEnum.RoleInterfaceReferenceValidation);
                                typeString = "RoleClass Interface reference in InterfaceNameMapping";
                            }

                            break;
                        case "SystemUnitInterfaceName":
                            // The same rule applies to the SystemUnitClass side of the mapping.
                            if (interfaceNameMapping.SystemUnitClassElement == null &&
                                !string.IsNullOrEmpty(interfaceNameMapping.SystemUnitClassElementIdentifier))
                            {
                                validationKey = new ValidationKey(key,
                                    ValidationTypeEnum.SystemUnitClassInterfaceReferenceValidation);
                                typeString = "SystemUnitClass Interface reference in InterfaceNameMapping";
                            }

                            break;
                    }

                    break;
                }
                case AttributeNameMappingType attributeNameMapping:
                {
                    switch (item.ReferenceAttributeName)
                    {
                        case "RoleAttributeName":
                            // Attribute name mappings follow the same rule as interface name
                            // mappings, using their role and SystemUnitClass elements.
                            if (attributeNameMapping.RoleClassElement == null &&
                                !string.IsNullOrEmpty(attributeNameMapping.RoleClassElementIdentifier))
                            {
                                validationKey = new ValidationKey(key,
                                    ValidationTypeEnum.RoleAttributeReferenceValidation);
                                typeString = "RoleClass Attribute reference in AttributeNameMapping";
                            }

                            break;
                        case "SystemUnitAttributeName":
                            if (attributeNameMapping.SystemUnitClassElement == null &&
                                !string.IsNullOrEmpty(attributeNameMapping.SystemUnitClassElementIdentifier))
                            {
                                validationKey = new ValidationKey(key,
                                    ValidationTypeEnum.SystemUnitClassAttributeReferenceValidation);
                                typeString = "SystemUnitClass Attribute reference in AttributeNameMapping";
                            }

                            break;
                    }

                    break;
                }
            }

            // LongDescription is null rather than empty when it is not requested.
            if (validationKey != null)
            {
                var validationElement = new ValidationElement(item.CaexObject.Node, validationKey)
                {
                    AvailableRepairOptions =
                        RepairTypeEnum.RemoveUnresolvedNameReference,
                    ValidatedAttribute = item.ReferenceAttributeName,
                    ValidationInformation = "unresolved " + typeString,
                    LongDescription = generateLongDescription
                        ? $"The {validationKey.Key} found in {item.ReferenceAttributeName} cannot be resolved to a valid element."
                        : null
                };
                yield return validationElement;
            }
        }
    }

    /// <summary>
    /// Groups are keyed by CAEX path. An empty key collects nameless objects, and each is reported
    /// with GenerateNameWhenEmpty. A key with several members is split by runtime type, and only
    /// members of the same type are reported as an ambiguous path: two SystemUnitClasses at
    /// SUCLib/Pump are both reported, while two objects of different types sharing a path are not.
    /// </summary>
    private static IEnumerable<ValidationElement> GetPathValidationIssues(CAEXDocument doc, bool generateLongDescription = false)
    {
        var allCAEXClassPaths = ServiceLocator.QueryService.AllElementsIdentifiedByCAEXPath(doc.CAEXFile);
        foreach (var pathElement in allCAEXClassPaths)
        {
            var validationKey = new ValidationKey(pathElement.Key, ValidationTypeEnum.ClassPathValidation);

            var items = pathElement.ToList();

            //nameless CAEXBasicObjects
            if (string.IsNullOrEmpty(pathElement.Key))
            {
                // Entries without a CaexObject are skipped, because a ValidationElement needs a
                // node.
                foreach (var validationElement in items.Where(item => item.CaexObject != null)
                    .Select(item => new ValidationElement(item.CaexObject!.Node, validationKey)
                    {
                        AvailableRepairOptions = RepairTypeEnum.GenerateNameWhenEmpty,
                        ValidatedAttribute = "Name",
                        ValidationInformation = "undefined Name",
                        LongDescription = generateLongDescription
                            ? $"Missing name in {item.CaexObject!.TagName} of {item.CaexObject.CAEXParent!.TagName}."
                            : null
                    }))
                    yield return validationElement;
                continue;
            }

            // Elements with multiple possible identified targets
            if (items.Count <= 1) continue;

            // Grouping by runtime type means only identically typed targets count as competing for
            // the same path.
            var groupedByType = items.GroupBy(s => s.CaexObject!.GetType());
            foreach (var groupPart in groupedByType)
            {
                var elements = groupPart.ToList();
                if (elements.Count <= 1) continue;

                var option = RepairTypeEnum.None;

                // Renaming is offered only when ElementsWithCAEXPathReference finds no element
                // that references this path; otherwise the option stays None.
                if (!ServiceLocator.QueryService.ElementsWithCAEXPathReference(doc.CAEXFile, pathElement.Key).Any()) { option = RepairTypeEnum.RenameClassPathForDoubles; }

                foreach (var validationElement in elements.Select(item => new ValidationElement(item.CaexObject!.Node,validationKey)
                    {
                        AvailableRepairOptions = option,
                        ValidatedAttribute = "Name",
                        ValidationInformation = "not a unique CAEX path",
                        LongDescription = generateLongDescription ? "The path " + pathElement.Key + " has multiple possible identified targets." : null
                    }))
                    yield return validationElement;
            }
        }
    }

    /// <summary>
    /// Under CAEX2_15 the header is the first meta-information entry; later schemas need at least
    /// one SourceDocumentInformation. A null result means there is nothing to report. No long
    /// description is set in either case.
    /// </summary>
    private static ValidationElement? GetWriterHeaderValidationIssues(CAEXDocument doc)
    {
        if (doc.Schema == CAEXDocument.CAEXSchema.CAEX2_15)
        {
            var validationKey = new ValidationKey("WriterHeader", ValidationTypeEnum.QuaviFenMetaDataValidation);
            return doc.CAEXFile.GetMetaInformation().FirstOrDefault() != null
                ? null
                : new ValidationElement(doc.CAEXFile.Node, validationKey)
                {
                    ValidatedAttribute ="WriterHeader", AvailableRepairOptions = RepairTypeEnum.CreateWriterHeader,
                    ValidationInformation = "undefined writer header"
                };
        }
        else
        {
            var validationKey = new ValidationKey("SourceDocumentInformation", ValidationTypeEnum.QuaviFenMetaDataValidation);
            return doc.CAEXFile.SourceDocumentInformation.Count != 0
                ? null
                : new ValidationElement(doc.CAEXFile.Node, validationKey)
                {
                    ValidatedAttribute ="SourceDocumentInformation",
                    AvailableRepairOptions = RepairTypeEnum.CreateSourceDocumentInformation,
                    ValidationInformation = "undefined source information"
                };
        }
    }

    /// <summary>
    /// A trailing @ is trimmed from the key before it is compared with the ExternalReference
    /// aliases, and a defined alias yields an empty list. For an undefined alias, each reference is
    /// tried locally after every alias@ occurrence is removed from its value. If the rest resolves
    /// as a path, or as a valid ID, the alias can simply be removed; otherwise PathReferenceOption
    /// is offered. Example: Lib@SUCLib/Pump with no alias Lib and a local SUCLib/Pump becomes a
    /// removable alias.
    /// </summary>
    private static List<ValidationElement> ValidateAliasReference(CAEXDocument doc, string alias, IEnumerable<ICAEXReference> items, bool generateLongDescription = false)
    {
        alias = alias.TrimEnd('@');
        if (doc.CAEXFile.ExternalReference.Any(ex => ex.Alias == alias)) return [];
        var validationKey = new ValidationKey(alias, ValidationTypeEnum.MissingAliasReferenceValidation);
        var result = new List<ValidationElement>();

        foreach (var item in items.Where(item => item.CaexObject != null))
        {
            var element = new ValidationElement(item.CaexObject!.Node, validationKey)
            {
                ValidatedAttribute = item.ReferenceAttributeName,
                ValidationInformation = "alias reference not defined in external reference",
                LongDescription = generateLongDescription
                    ? "The document contains no external reference defining the alias " + alias + "."
                    : null
            };
            var pathValue = item.CaexObject.Node.Attribute(item.ReferenceAttributeName)?.Value;
            // References with an empty attribute value are dropped without any issue.
            if(string.IsNullOrEmpty(pathValue)) continue;
            var path = pathValue.Replace(alias + "@", "");
            // IsValidAttributeReferenceID guards the ID lookup, so a stripped value that could not
            // be an ID is only tried as a path.
            if (doc.FindByPath(path, true) != null || (CAEXPathBuilder.IsValidAttributeReferenceID(path, doc) && doc.FindByID(path, true) != null))
            {
                element.ValidationInformation = "removable alias";
                element.AvailableRepairOptions = RepairTypeEnum.RemoveAlias;
            }
            else
            {
                element.AvailableRepairOptions = RepairTypeEnum.PathReferenceOption;
            }
            result.Add(element);
        }

        return result;
    }

    /// <summary>
    /// Checks every external reference that uses alias. An empty alias, or one used more than once,
    /// first yields an alias issue for each such reference; only an empty alias gets a repair. Each
    /// reference's Path is then checked: a QuaviFen edition different from the document's yields a
    /// warning, and a path CanLocateFile cannot resolve yields a file issue. One reference can
    /// therefore produce an alias issue, an edition issue and a file issue.
    /// </summary>
    private static IEnumerable<ValidationElement> ValidateExternalReference(CAEXFileType caexFile, QuaviFenContainer? container, string alias, bool generateLongDescription = false)
    {
        var externalReferenceWithSameAlias = caexFile.ExternalReference.Where(e => e.Alias == alias).ToList();
        if (string.IsNullOrEmpty(alias) || externalReferenceWithSameAlias.Count > 1)
        {
            var validationKey = new ValidationKey(string.IsNullOrEmpty(alias)? NONAMEKEY: alias, ValidationTypeEnum.AliasValidation);
            var longDescription = validationKey.Key==NONAMEKEY?"No alias name defined for the external reference.": "The alias name of an external reference has to be unique and shall not contain names of CAEX objects.";
            foreach (var validationElement in externalReferenceWithSameAlias.Select(referenceType =>
                         new ValidationElement(referenceType.Node, validationKey)
                         {
                             ValidatedAttribute = "Alias", AvailableRepairOptions = validationKey.Key==NONAMEKEY? RepairTypeEnum.GenerateNameWhenEmpty: RepairTypeEnum.None,ValidationInformation = validationKey.Key==NONAMEKEY?"undefined alias":"alias is not unique",
                             LongDescription = generateLongDescription?longDescription: ""
                         }))
                yield return validationElement;
        } 
        
        foreach (var extReference in externalReferenceWithSameAlias)
        {
            var fileRef = extReference.Path;
            // This default message is kept only when Path is empty; otherwise CanLocateFile
            // overwrites it with its own reason.
            string message = "can't resolve reference " + fileRef + " to an existing file";
            if (!string.IsNullOrEmpty(fileRef))
            {
                 if (!extReference.IsVersionReference)
                 {
                     // The edition check applies only to non-version references and only when
                     // VALBERIOFileMetaModel, built from the reference text, reports a non-empty
                     // Edition.
                     var fileMetaModel = new VALBERIOFileMetaModel(fileRef, default);
                     if (!string.IsNullOrEmpty(fileMetaModel.Edition) && !fileMetaModel.IsDocumentEdition(caexFile.CAEXDocument.QuaviFenVersion()))
                     {
                         var editionKey = new ValidationKey(fileMetaModel.Edition, ValidationTypeEnum.FileReferenceValidation);
                         yield return new ValidationElement(extReference.Node, editionKey)
                         {
                             ValidatedAttribute ="Path", AvailableRepairOptions = RepairTypeEnum.None, ValidationInformation = "Reference to wrong QuaviFen edition.",
                             LongDescription = generateLongDescription? $"The documents edition is different from the referenced file {fileMetaModel.FileName} {fileMetaModel.Edition}.":""
                         };
                     }
                 }
                 // A located file ends the checks for this reference; any edition warning has
                 // already been yielded.
                 if (CanLocateFile(container, caexFile, fileRef, out message)) continue; 
            }
       
            // The file issue uses NONAMEKEY for an empty alias, matching the key of the alias
            // issue above.
            var validationKey = new ValidationKey(string.IsNullOrEmpty(alias)? NONAMEKEY: alias, ValidationTypeEnum.FileReferenceValidation);
            var validationElement = new ValidationElement(extReference.Node, validationKey)
            {
                ValidatedAttribute ="Path", ValidationInformation =message,
                LongDescription = generateLongDescription? "The path value could not be resolved to an external source. A path shall contain an URI which shall be resolvable to an absolute or relative source.":""
            };
            yield return validationElement;
        }
    }

    /// <summary>
    /// Skips interfaces whose cardinality cannot be verified. Maximum and minimum violations are
    /// checked independently, so both can be reported for one interface; neither offers a repair.
    /// </summary>
    private static IEnumerable<ValidationElement> ValidateCardinality(ExternalInterfaceType externalInterface, bool generateLongDescription = false)
    {
        if (!externalInterface.HasVerifiableCardinality()) yield break;
        if (externalInterface.MaxCardinalityViolation())
        {
            
            var validationKey = new ValidationKey(externalInterface.Name, ValidationTypeEnum.CardinalityValidation);
            var longDescription = $"The allowed maximal number of internal links, set as {externalInterface.MaxCardinality()} is violated";
            var validationElement = new ValidationElement(externalInterface.Node, validationKey)
            {
                ValidatedAttribute ="Cardinality", AvailableRepairOptions = RepairTypeEnum.None,ValidationInformation = "The maximum allowed number of internal links is violated",
                LongDescription = generateLongDescription?longDescription: ""
            };
            yield return validationElement;
        }
        if (externalInterface.MinCardinalityViolation())
        {
            
            var validationKey = new ValidationKey(externalInterface.Name, ValidationTypeEnum.CardinalityValidation);
            var longDescription = $"The allowed minimum number of internal links, set as {externalInterface.MinCardinality()} is violated";
            var validationElement = new ValidationElement(externalInterface.Node, validationKey)
            {
                ValidatedAttribute ="Cardinality", AvailableRepairOptions = RepairTypeEnum.None,ValidationInformation = "The minimum allowed number of internal links is violated", 
                LongDescription = generateLongDescription?longDescription: ""
            };
            yield return validationElement;

        }
        
       
    }

    /// <summary>
    /// Reachability check for absolute remote references. Relative or unparseable values, and any
    /// scheme other than HTTP, HTTPS and FTP, return false. HTTP and HTTPS succeed on a success
    /// status code from ExternalReferenceResolver. FTP succeeds only when the download request
    /// answers CommandOK. Every exception counts as not found.
    /// </summary>
    private static bool CanLocateExternalFileReference(string fileRef)
    {
        if (!Uri.TryCreate(fileRef, UriKind.Absolute, out var uri)) return false;
        if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
        {
            try
            {
                // The request is waited on synchronously with Result inside
                // NoSynchronizationContextScope. Any failure, including the AggregateException
                // that Result wraps around a faulted task, ends in the catch below.
                using (ExternalReferenceResolver.NoSynchronizationContextScope.Enter())
                {
                    var response = ExternalReferenceResolver.GetResponseFromWebServerAsync(uri).Result;
                    return response is {IsSuccessStatusCode: true};
                }
            }
            catch { return false; }
        }
        if (uri.Scheme == Uri.UriSchemeFtp)
        {
            try
            {
                var request = (System.Net.FtpWebRequest)System.Net.WebRequest.Create(uri);

                request.Method = System.Net.WebRequestMethods.Ftp.DownloadFile;

                using (var response = (System.Net.FtpWebResponse)request.GetResponse())
                {
                    return response?.StatusCode == System.Net.FtpStatusCode.CommandOK;
                }
            }
            catch { return false; }
        }

        return false;
    }

    /// <summary>
    /// Resolves fileRef and returns true with an empty message when it is found, or false with the
    /// reason. Without a container, absolute file URIs must exist locally, other absolute URIs must
    /// be reachable remotely, and relative ones are resolved against the document directory by
    /// NormalizeFilePath. With a container, a relative reference must name an existing part, and an
    /// absolute one always fails.
    /// </summary>
    private static bool CanLocateFile(QuaviFenContainer? container, CAEXFileType caexFile,string fileRef, out string message)
    {
        if(container == null)
        {
            if (Uri.TryCreate(fileRef, UriKind.RelativeOrAbsolute, out Uri? uri))
            {
                if (uri.IsAbsoluteUri)
                {
                    if (uri.Scheme == Uri.UriSchemeFile)
                    {
                        if (File.Exists(uri.LocalPath)) { message = string.Empty; return true; }
                        message = "file not found: " + uri.LocalPath;
                        return false;
                    }
                    else
                    {
                        if (!CanLocateExternalFileReference(fileRef))
                        {
                            message = "can't resolve path reference " + fileRef + "  to an existing file";
                            return false;
                        }
                        message = string.Empty;
                        return true;
                    }
                }
                else
                {
                    // Example: lib\a.aml in a document at C:\docs\plant.aml is looked up as
                    // C:\docs\lib\a.aml.
                    var filepath = NormalizeFilePath(fileRef, caexFile);
                    if (File.Exists(filepath)) { message = string.Empty; return true; }
                    message = "file not found: " + filepath;
                    return false;
                }
            }
            else
            {
                message = "no valid uri: " + fileRef;
                return false;
            }
        }
        else
        {
            // A relative reference such as lib/a.aml is looked up with GetPart. An absolute
            // reference is probed only to choose between the two failure messages, because a
            // container expects its own parts.
            if (Uri.TryCreate(fileRef, UriKind.Relative, out Uri? uri))
            {
                if (container.GetPart(uri) != null) { message = string.Empty; return true; }
                message = $"part not found in VALBERIO Container: {uri}";
                return false;
            }
            if (!CanLocateExternalFileReference(fileRef))
            {
                message = "can't resolve path reference " + fileRef + "  to an existing file";
                return false;
            }
            message = "reference should be a container part: " + fileRef;
            return false;
        }
        
    }
    
    /// <summary>
    /// Handles all references that share one ID value, in three cases: an empty key, a key FindByID
    /// cannot resolve, and a resolved key, which is checked for scope and target type. Repair flags
    /// accumulate with |= on each ValidationElement.
    /// </summary>
    private static IEnumerable<ValidationElement> ValidateIDReference(CAEXDocument doc, string idReference, IEnumerable<ICAEXReference> items, bool generateLongDescription = false)
    {
        var validationKey = new ValidationKey(idReference, ValidationTypeEnum.IDReferenceValidation);

        // With an empty key the raw attribute decides: no value gives RemoveEmptyReference and
        // "undefined ID", while a value gives IDReferenceOption and "unresolvable ID".
        if (string.IsNullOrEmpty(idReference))
        {
            foreach (var item in items)
            {
                if (item.CaexObject == null) continue;
                var validate = new ValidationElement(item.CaexObject.Node, validationKey)
                    { ValidatedAttribute = item.ReferenceAttributeName };
                string? id = item.CaexObject.GetXAttributeValue(item.ReferenceAttributeName);
                validate.AvailableRepairOptions |=
                    (string.IsNullOrEmpty(id) ? RepairTypeEnum.RemoveEmptyReference : RepairTypeEnum.IDReferenceOption);
                validate.ValidationInformation =
                    string.IsNullOrEmpty(id) ? "undefined ID" : "unresolvable ID";
                if (generateLongDescription)
                {
                    validate.LongDescription = string.IsNullOrEmpty(id) ? "An " + item.ReferenceAttributeName + " reference was expected for this CAEX element, but is not defined." 
                        : "The given " + item.ReferenceAttributeName + " couldn't be resolved to an existing CAEX element.";
                }

                switch (item.CaexObject)
                {
                    // InternalElements and ExternalInterfaces are offered removal unless
                    // ElementsWithIDReference finds elements for this object and value. Links and
                    // ID mappings are always offered removal.
                    case InternalElementType or ExternalInterfaceType:
                    {
                        if (ServiceLocator.QueryService.ElementsWithIDReference(item.CaexObject, id).Any()) break;
                        validate.AvailableRepairOptions |=RepairTypeEnum.RemoveElement;
                        break;
                    }
                    case InternalLinkType or InterfaceIDMappingType:
                        validate.AvailableRepairOptions |=RepairTypeEnum.RemoveElement;
                        break;
                }

                yield return validate;
            }
        }
        else
        {
            var identifiedObject = doc.FindByID(idReference, true);
            if (identifiedObject == null)
            {
                // Every reference to an unknown ID gets IDReferenceOption, plus RemoveElement
                // under the same rules as for empty references.
                foreach (var item in items)
                {
                    if (item.CaexObject == null) continue;
                    var validate = new ValidationElement(item.CaexObject.Node, validationKey)
                        { ValidatedAttribute = item.ReferenceAttributeName };
                    validate.AvailableRepairOptions |= RepairTypeEnum.IDReferenceOption;
                    validate.ValidationInformation =
                        "unresolvable ID";
                    if (generateLongDescription)
                    {
                        validate.LongDescription = 
                            "The given " + item.ReferenceAttributeName + " couldn't be resolved to an existing CAEX element.";
                    }
                    
                    string? id = item.CaexObject.GetXAttributeValue(item.ReferenceAttributeName);
                    switch (item.CaexObject)
                    {
                        case InternalElementType or ExternalInterfaceType:
                        {
                            if (ServiceLocator.QueryService.ElementsWithIDReference(item.CaexObject, id).Any()) break;
                            validate.AvailableRepairOptions |=RepairTypeEnum.RemoveElement;
                            break;
                        }
                        case InternalLinkType or InterfaceIDMappingType:
                            validate.AvailableRepairOptions |=RepairTypeEnum.RemoveElement;
                            break;
                    }
                    yield return validate;
                }
            }
            else
            {
                // The scope is the nearest SystemUnitFamily ancestor when the target lives in a
                // SystemUnitClassLib, and otherwise the nearest InterfaceFamily ancestor. A target
                // with no such ancestor has no scope restriction.
                var library = identifiedObject.Library();
                CAEXWrapper? masterParent = library is SystemUnitClassLibType? identifiedObject.FirstAncestor<SystemUnitFamilyType>(): identifiedObject.FirstAncestor<InterfaceFamilyType>();
                foreach (var item in items)
                {
                    if (item.CaexObject == null) continue;
                    var validate = new ValidationElement(item.CaexObject.Node, validationKey)
                        { ValidatedAttribute = item.ReferenceAttributeName };
                    if (masterParent != null)
                    {
                        // A reference is out of scope when its own nearest ancestor with the
                        // scope's tag is a different element. For example, an element inside one
                        // SystemUnitClass that refers to a target inside another SystemUnitClass.
                        if(masterParent != item.CaexObject.FirstAncestor(masterParent.TagName))
                        {
                            validate.AvailableRepairOptions |= RepairTypeEnum.IDReferenceOption|RepairTypeEnum.RemoveElementNotInScope;
                            validate.ValidationInformation = item.CaexObject?.TagName + " has reference to an object out of allowed scope";
                            if (generateLongDescription)
                            {
                                validate.LongDescription =
                                    "The referenced CAEX-Element via " + item.ReferenceAttributeName + " is defined outside the class or library bounds of this object which is not allowed.";
                            }

                            yield return validate;
                        }
                    }
                    // The type checks below work on the same ValidationElement, so flags and
                    // messages set by the scope check carry over into any further issue yielded
                    // for this item.
                    switch (item.CaexObject)
                    {
                        case InterfaceIDMappingType or ExternalInterfaceType:
                        {
                            // ID mappings and ExternalInterfaces must point at an
                            // ExternalInterface; any other target is reported and ends this item's
                            // checks.
                            if (identifiedObject is not ExternalInterfaceType)
                            {
                                validate.AvailableRepairOptions |= RepairTypeEnum.IDReferenceOption;
                                validate.ValidationInformation = "referenced object is not an ExternalInterface";
                                if (generateLongDescription)
                                {
                                    validate.LongDescription =
                                        $"The referenced CAEX-Element  via {item.ReferenceAttributeName} is an {identifiedObject.TagName} an not an ExternalInterface.";
                                }

                                yield return validate;
                                break;
                            }

                            // For interface ID mappings, a RoleInterfaceID or
                            // SystemUnitInterfaceID reference is accepted only while the mapping's
                            // matching class element is resolved; continue then moves on to the
                            // next reference. Any other attribute name, or an unresolved class
                            // element, is reported as outside the mapping's scope.
                            if (item.CaexObject is MappingElementType<ExternalInterfaceType> map)
                            {
                                switch (item.ReferenceAttributeName)
                                {
                                    case "RoleInterfaceID" when map.RoleClassElement != null:
                                    case "SystemUnitInterfaceID" when map.SystemUnitClassElement != null:
                                        continue;
                                    default:
                                    {
                                        validate.AvailableRepairOptions |= RepairTypeEnum.IDReferenceOption;
                                        validate.ValidationInformation = "reference to object out of allowed scope";
                                        if (generateLongDescription)
                                        {
                                            validate.LongDescription =
                                                "The referenced " + item.ReferenceAttributeName + " could not be found in the scope of the mapping.";
                                        }

                                        yield return validate;
                                        break;
                                    }
                                }
                            }

                            break;
                        }
                        // An InternalElement's ID reference must point at another InternalElement.
                        case InternalElementType:
                            if (identifiedObject is not InternalElementType){ 
                                validate.AvailableRepairOptions |= RepairTypeEnum.IDReferenceOption;
                                validate.ValidationInformation = "referenced object is not an InternalElement";
                                if (generateLongDescription)
                                {
                                    validate.LongDescription =
                                        "The referenced CAEX-Element is an " + identifiedObject.TagName + " an not an InternalElement.";
                                }

                                yield return validate;
                            }
                            break;
                        case InternalLinkType:
                            // InternalLink partners are checked according to the target's schema:
                            // under CAEX2_15 the target must be a SystemUnitClassType, otherwise
                            // an ExternalInterface.
                            if (identifiedObject.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15)
                            {
                                if (identifiedObject is not SystemUnitClassType)
                                {
                                    validate.AvailableRepairOptions |= RepairTypeEnum.IDReferenceOption;
                                    validate.ValidationInformation = "referenced object is not an InternalElement";
                                    if (generateLongDescription)
                                    {
                                        validate.LongDescription =
                                            "The referenced CAEX-Element is an " + identifiedObject.TagName + " an not an InternalElement.";
                                    }

                                    yield return validate;
                                }
                            }
                            else
                            {
                                if (identifiedObject is not ExternalInterfaceType)
                                {
                                    validate.AvailableRepairOptions |= RepairTypeEnum.IDReferenceOption;
                                    validate.ValidationInformation = "referenced object is not an ExternalInterface";
                                    if (generateLongDescription)
                                    {
                                        validate.LongDescription =
                                            "The referenced CAEX-Element is an " + identifiedObject.TagName + " an not an ExternalInterface.";
                                    }

                                    yield return validate;
                                }
                            }
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Follows ValidateIDReference for CAEX path references: an empty key, an unresolvable path,
    /// and a resolved path whose target type is checked. RoleRequirements and SupportedRoleClass
    /// references that fail are also offered RemoveElement.
    /// </summary>
    private static IEnumerable<ValidationElement> ValidatePathReference(CAEXDocument doc, string path, IEnumerable<ICAEXReference> items,
        bool generateLongDescription = false)
    {
        var validationKey = new ValidationKey(path, ValidationTypeEnum.PathReferenceValidation);
        if (string.IsNullOrEmpty(path))
        {
            foreach (var item in items)
            {
                // NewVersion and OldVersion references may be empty and are skipped.
                if (item.CaexObject == null || item.ReferenceAttributeName == "NewVersion" || item.ReferenceAttributeName == "OldVersion") continue;
                var validate = new ValidationElement(item.CaexObject.Node, validationKey)
                    { ValidatedAttribute = item.ReferenceAttributeName };
                string? value = item.CaexObject.GetXAttributeValue(item.ReferenceAttributeName);
                
                // The raw attribute decides between RemoveEmptyReference for a missing value and
                // PathReferenceOption for a value that only normalized to an empty key.
                validate.AvailableRepairOptions |=
                    (string.IsNullOrEmpty(value) ? RepairTypeEnum.RemoveEmptyReference : RepairTypeEnum.PathReferenceOption);
                validate.ValidationInformation = string.IsNullOrEmpty(value) ? "undefined path" : "unresolvable path";
                if (generateLongDescription)
                {
                    validate.LongDescription = "The '" + item.ReferenceAttributeName + "' - Attribute has no value and shall be removed.";
                }

                if (item.CaexObject is RoleRequirementsType or SupportedRoleClassType)
                {
                    validate.AvailableRepairOptions |= RepairTypeEnum.RemoveElement;
                }

                yield return validate;
            }
        }
        else
        {
            var identifiedObject = doc.FindByPath(path, true);
            if (identifiedObject == null)
            {
                // A path that carries an alias points into an external document, so
                // ChangeRootDocument is offered instead of clearing it. The long text also says
                // whether an ExternalReferenceResolver service is registered to look there.
                var containsAlias = path.IsReferenceWithAlias(caexSchemaVersion: doc.Schema);
                foreach (var item in items.Where(item => item.CaexObject != null))
                {
                    // References whose Owner has a Name equal to the path are skipped; the static
                    // Equals also handles a missing Owner or Name.
                    if (Equals(item.CaexObject!.Owner?.Attribute("Name")?.Value, validationKey.Key)) continue;
                    var validationElement = new ValidationElement(item.CaexObject.Node, validationKey)
                    {
                        ValidatedAttribute = item.ReferenceAttributeName,
                        AvailableRepairOptions =
                            containsAlias ? RepairTypeEnum.ChangeRootDocument : RepairTypeEnum.PathReferenceOption,
                        ValidationInformation = containsAlias
                            ? "unresolvable path containing alias"
                            : "unresolvable path"
                    };
                    if (generateLongDescription)
                    {
                        validationElement.LongDescription = containsAlias 
                            ? ServiceLocator.ExternalReferenceResolverService == null ?
                            $"The '{item.ReferenceAttributeName}' - Attribute value '{path}' could not be found in an externally referenced document.\nYou can try again, enabling the ExternalReference Resolver service."
                            : $"The '{item.ReferenceAttributeName}' - Attribute value '{path}' could not be found in the externally referenced document."
                            : $"The '{item.ReferenceAttributeName}' - Attribute value '{path}' does not reference an existing object.";
                    }

                    switch (item.CaexObject)
                    {
                        //Allow Removal of settings for other versions:
                        case RoleRequirementsType or SupportedRoleClassType:
                            validationElement.AvailableRepairOptions |= RepairTypeEnum.RemoveElement;
                            break;
                    }
                    yield return validationElement;
                }
            }
            else
            {
                // Each reference attribute expects a specific target family. A matching target
                // skips the item with continue, and a mismatch yields an issue offering
                // PathReferenceOption. Attribute names not listed yield nothing.
                foreach (var item in items)
                {
                    switch (item.ReferenceAttributeName)
                    {
                        case "RefAttributeType":
                        {
                            if (identifiedObject is AttributeFamilyType) continue;
                            var validate = new ValidationElement(item.CaexObject.Node, validationKey)
                            {
                                ValidatedAttribute = item.ReferenceAttributeName,
                                AvailableRepairOptions = RepairTypeEnum.PathReferenceOption,
                                ValidationInformation = "path reference to an attribute expected"
                            };

                            if (generateLongDescription)
                            {
                                validate.LongDescription = "The referenced CAEX-Element is an " +
                                                           identifiedObject.TagName + " an not an Attribute.";
                            }

                            yield return validate;
                            break;
                        }
                        case "RefBaseSystemUnitPath":
                        {
                            if (identifiedObject is SystemUnitFamilyType) continue;
                            var validate = new ValidationElement(item.CaexObject.Node, validationKey)
                            {
                                ValidatedAttribute = item.ReferenceAttributeName,
                                AvailableRepairOptions = RepairTypeEnum.PathReferenceOption,
                                ValidationInformation = "path reference to a SystemUnit class expected"
                            };

                            if (generateLongDescription)
                            {
                                validate.LongDescription =
                                    "The referenced CAEX-Element is an " + identifiedObject.TagName +
                                    " an not a SystemUnitClass.";
                            }

                            yield return validate;
                            break;
                        }
                        case "RefRoleClassPath" or "RefBaseRoleClassPath":
                        {
                            if (identifiedObject is RoleFamilyType) continue;
                            var validate = new ValidationElement(item.CaexObject.Node, validationKey)
                            {
                                ValidatedAttribute = item.ReferenceAttributeName,
                                AvailableRepairOptions = RepairTypeEnum.PathReferenceOption,
                                ValidationInformation = "path reference to a role class expected"
                            };

                            if (generateLongDescription)
                            {
                                validate.LongDescription =
                                    "The referenced CAEX-Element is an " + identifiedObject.TagName +
                                    " an not a RoleClass.";
                            }

                            yield return validate;
                            break;
                        }
                        // RefBaseClassPath is shared by several class kinds, so the when guards
                        // pick the expected target from the referencing object's type; the first
                        // matching case wins.
                        case "RefBaseClassPath" when item.CaexObject is AttributeFamilyType:
                        {
                            if (identifiedObject is AttributeFamilyType) continue;
                            var validate = new ValidationElement(item.CaexObject.Node, validationKey)
                            {
                                ValidatedAttribute = item.ReferenceAttributeName,
                                AvailableRepairOptions = RepairTypeEnum.PathReferenceOption,
                                ValidationInformation = "path reference to an attribute type expected"
                            };

                            if (generateLongDescription)
                            {
                                validate.LongDescription = "The referenced CAEX-Element is an " +
                                                           identifiedObject.TagName + " an not an AttributeType.";
                            }

                            yield return validate;
                            break;
                        }
                        case "RefBaseClassPath" when item.CaexObject is RoleFamilyType:
                        {
                            if (identifiedObject is RoleFamilyType) continue;
                            var validate = new ValidationElement(item.CaexObject.Node, validationKey)
                            {
                                ValidatedAttribute = item.ReferenceAttributeName,
                                AvailableRepairOptions = RepairTypeEnum.PathReferenceOption,
                                ValidationInformation = "path reference to a role class expected"
                            };

                            if (generateLongDescription)
                            {
                                validate.LongDescription =
                                    "The referenced CAEX-Element is an " + identifiedObject.TagName +
                                    " an not a RoleClass.";
                            }

                            yield return validate;
                            break;
                        }
                        case "RefBaseClassPath" when item.CaexObject is ExternalInterfaceType or InterfaceFamilyType:
                        {
                            if (identifiedObject is InterfaceFamilyType) continue;
                            var validate = new ValidationElement(item.CaexObject.Node, validationKey)
                            {
                                ValidatedAttribute = item.ReferenceAttributeName,
                                AvailableRepairOptions = RepairTypeEnum.PathReferenceOption,
                                ValidationInformation = "path reference to an interface class expected"
                            };

                            if (generateLongDescription)
                            {
                                validate.LongDescription =
                                    "The referenced CAEX-Element is an " + identifiedObject.TagName +
                                    " an not an InterfaceClass.";
                            }

                            yield return validate;
                            break;
                        }
                        case "RefBaseClassPath" when item.CaexObject is SystemUnitFamilyType:
                            // On a matching target, break leaves the switch, which here has the
                            // same effect as continue because nothing follows the switch in the
                            // loop.
                            if (identifiedObject is SystemUnitFamilyType) break;
                            {
                                var validate = new ValidationElement(item.CaexObject.Node, validationKey)
                                {
                                    ValidatedAttribute = item.ReferenceAttributeName,
                                    AvailableRepairOptions = RepairTypeEnum.PathReferenceOption,
                                    ValidationInformation = "path reference to a SystemUnit class expected"
                                };

                                if (generateLongDescription)
                                {
                                    validate.LongDescription =
                                        "The referenced CAEX-Element is an " + identifiedObject.TagName +
                                        " an not a SystemUnitClass.";
                                }

                                yield return validate;
                                break;
                            }
                    }
                }
            }
        }
    }
}
