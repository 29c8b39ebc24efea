/*
 * xUnit tests of the QuaviFen libraries and the services around them. They load each embedded
 * library for several pairs of library and CAEX versions. They check that the adapter types import
 * a library into a document at most once, and that unsupported versions give null. They parse
 * refURI values as relative, file and web URIs. They run the edition transformer, which moves a
 * CAEX 2.15 document to CAEX 3.0 with a catalogue and class repository served by a local stub.
 * Like CoreTests, the class sits in the "ServiceLocator" collection because it registers global
 * services.
 */
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Resources.Catalogue;
using VALBERIOFileContentType = Valberio.Engine.Resources.Files.VALBERIOFileContentType;
using Valberio.Engine.Resources.VALBERIOStandard;
using Valberio.Engine.Services;
using Valberio.Engine.Services.Interfaces;
using Valberio.Engine.Services.Model;
using Valberio.Engine.Services.VALBERIOTransformer;
using ClassRepositoryItem = Valberio.Engine.Resources.Catalogue.ClassRepositoryItem;
using Valberio.Engine.ValberioObjects;
using Valberio.Engine.ValberioObjects.Extensions;
using Valberio.Engine.Xml.Extensions;
using Xunit;
using static Valberio.Engine.CAEX.CAEXDocument;

namespace Valberio.Engine.Tests;

[Collection("ServiceLocator")]
public class LibrariesTests
{
    /// <summary>
    /// Reads every public field of LibraryResources by reflection and casts each value to string,
    /// so each field is expected to be a static string naming one library.
    /// </summary>
    private static readonly string[] Names = typeof(LibraryResources).GetFields().Select(f => (string)f.GetValue(null)!).ToArray();

    // the classes the code names, by library
    private static readonly string[] ClassPaths =
    [
        QuaviFenBaseAttributeTypeLib.RefURI, QuaviFenInterfaceClassLib.ExternalDataConnector,
        "QuaviFenBaseRoleClassLib/QuaviFenBaseRole/Group", "QuaviFenBaseRoleClassLib/QuaviFenBaseRole/Facet",
        QuaviFenLogicInterfaceClassLib.SequencingLogicModelInterface, QuaviFenLogicInterfaceClassLib.LogicModelElementInterface,
        QuaviFenLogicInterfaceClassLib.VariableInterface, QuaviFenLogicInterfaceClassLib.BehaviourLogicModelInterface,
        QuaviFenLogicInterfaceClassLib.InterlockingVariableInterface, QuaviFenLogicInterfaceClassLib.LogicModelInterface,
        QuaviFenLogicInterfaceClassLib.InterlockingLogicModelInterface, QuaviFenLogicRoleClassLib.InterlockingSourceGroup,
        QuaviFenLogicRoleClassLib.InterlockingTargetGroup, QuaviFenLogicRoleClassLib.LogicModelObject,
        QuaviFenPLCopenXMLInterfaceClassLib.VariableInterface,
    ];

    /// <summary>
    /// Each row gives a library version, a CAEX version string and the version the loaded document
    /// must state. "CAEX3.0" shows that a prefixed CAEX version is accepted. "2.1" is answered from
    /// the 2.10 resources, so the stated version is 2.10.
    /// </summary>
    [Theory]
    [InlineData("2.0", "2.15", "2.0")]
    [InlineData("2.10", "3.0", "2.10")]
    [InlineData("2.1", "CAEX3.0", "2.10")]   // 2.1 shares the 2.10 folder
    public void StandardLibraries_EachNameAndPairing_AreValidDocumentsHoldingTheirClasses(string valberio, string caex, string stated)
    {
        // The count of eight fails the test when a field is added to or removed from
        // LibraryResources.
        Assert.Equal(8, Names.Length);
        foreach (var name in Names)
        {
            using var stream = VALBERIOLibraries.GetQuaviFenLibrary(name, valberio, caex);
            // Only the attribute type library is missing for CAEX 2.15; every other name and
            // pairing must give a stream.
            if (name == LibraryResources.QuaviFenBaseAttributeTypeLib && caex == "2.15")
            {
                Assert.Null(stream);   // CAEX 2.15 has no attribute type libraries
                continue;
            }
            Assert.NotNull(stream);
            // Every resource must be a schema-valid document; the library name prefixes the
            // failure messages.
            var document = LoadFromStream(stream!, true);
            Assert.True(document.XDocument.Root!.SchemaManager().Validate(document.XDocument, out var messages), name + string.Join("\n", messages));
            Assert.Equal(stated, document.QuaviFenVersion());
            // Each resource holds exactly one top-level library, named as its resource name.
            Assert.Equal([name], document.CAEXFile.Select(l => l.Name));
            // Only the class paths starting with this library's name and a slash are looked up,
            // and the object found must give back the same path from CAEXPath().
            foreach (var path in ClassPaths.Where(p => p.StartsWith(name + "/")))
                Assert.True(document.FindByPath(path, false) is CAEXObject c && c.CAEXPath() == path, path);
        }
    }

    [Theory]
    [InlineData(CAEXSchema.CAEX2_15)]
    [InlineData(CAEXSchema.CAEX3_0)]
    public void Adapters_ImportTheirLibraryAndTestDocumentClasses(CAEXSchema schema)
    {
        var document = New_CAEXDocument(schema);
        // A new document holds no QuaviFen library; the first InterfaceClassLib call imports one,
        // so IsLoaded turns true afterwards.
        Assert.False(QuaviFenInterfaceClassLibType.IsLoaded(document));

        var interfaces = QuaviFenInterfaceClassLibType.InterfaceClassLib(document);
        Assert.True(QuaviFenInterfaceClassLibType.IsLoaded(document));
        // The adapter wraps the same node as the library now listed in CAEXFile under that name.
        Assert.Equal(document.CAEXFile.InterfaceClassLib["QuaviFenInterfaceClassLib"].Node, interfaces.Node);
        Assert.Equal("QuaviFenBaseInterface", interfaces.InterfaceClass.Single().Name);

        var logic = QuaviFenLogicInterfaceClassLibType.InterfaceClassLib(document);
        var plc = QuaviFenPLCopenXMLInterfaceClassLibType.InterfaceClassLib(document);
        var roles = QuaviFenLogicRoleClassLibType.RoleClassLib(document);
        Assert.True(QuaviFenLogicInterfaceClassLibType.IsLoaded(document) && QuaviFenPLCopenXMLInterfaceClassLibType.IsLoaded(document));
        // The logic interface library holds seven interface classes, and the PLCopen library holds
        // one, named VariableInterface.
        Assert.Equal(7, logic.InterfaceClass.Count());
        Assert.Equal("VariableInterface", plc.InterfaceClass.Single().Name);
        Assert.Equal(QuaviFenLogicRoleClassLib.LogicModelObject, roles.LogicModelObject.CAEXPath());
        // Three distinct nodes show that the three role properties point to three different role
        // classes.
        Assert.Equal(3, new[] { roles.LogicModelObject, roles.InterlockingSourceGroup, roles.InterlockingTargetGroup }.Select(r => r.Node).Distinct().Count());

        // the Is… tests on the document's own classes and instances
        var own = document.CAEXFile.New_InterfaceClassLibHierarchy("Own").LibraryElements.Append("Var");
        // The Is tests go by RefBaseClassPath. Var derives from the logic VariableInterface, so
        // the PLCopen test for a class of the same name is false.
        own.RefBaseClassPath = QuaviFenLogicInterfaceClassLib.VariableInterface;
        Assert.True(QuaviFenLogicInterfaceClassLib.IsVariableInterface(own));
        Assert.False(QuaviFenLogicInterfaceClassLib.IsLogicModelInterface(own));
        Assert.False(QuaviFenPLCopenXMLInterfaceClassLib.IsVariableInterface(own));

        var element = document.CAEXFile.New_InstanceHierarchy("IH").InternalElement.Append("E");
        var connector = element.ExternalInterface.Append("Data");
        connector.RefBaseClassPath = QuaviFenInterfaceClassLib.ExternalDataConnector;
        Assert.True(connector.IsExternalDataConnector());
        // Setting RoleClass on the requirement makes it count as an InterlockingSourceGroup but
        // not as a LogicModelObject.
        var requirement = element.RoleRequirements.Append();
        requirement.RoleClass = roles.InterlockingSourceGroup;
        Assert.True(QuaviFenLogicRoleClassLib.IsInterlockingSourceGroup(requirement));
        Assert.False(QuaviFenLogicRoleClassLib.IsLogicModelObject(requirement));
        // The imported libraries and the edits together must still form a schema-valid document.
        Assert.True(document.XDocument.Root!.SchemaManager().Validate(document.XDocument, out var messages), string.Join("\n", messages));
    }

    [Fact]
    public void Adapters_OnDocumentHoldingTheirLibrary_DoNotImportAgain()
    {
        var document = New_CAEXDocument();
        // Each adapter is called twice, yet CAEXFile must list each library once, in the order of
        // the first calls.
        for (var i = 0; i < 2; i++)
        {
            Assert.NotNull(QuaviFenInterfaceClassLibType.InterfaceClassLib(document));
            Assert.NotNull(QuaviFenLogicInterfaceClassLibType.InterfaceClassLib(document));
            Assert.NotNull(QuaviFenPLCopenXMLInterfaceClassLibType.InterfaceClassLib(document));
            Assert.NotNull(QuaviFenLogicRoleClassLibType.RoleClassLib(document));
        }
        Assert.Equal(["QuaviFenInterfaceClassLib", "QuaviFenLogicInterfaceClassLib", "QuaviFenPLCopenXMLInterfaceClassLib", "QuaviFenLogicRoleClassLib"],
            document.CAEXFile.Select(l => l.Name));

        // a library of that name the document built itself is wrapped as it is
        var own = New_CAEXDocument();
        // A library the document created under the adapter's library name is taken as it is:
        // nothing is imported into it, so it stays empty and LogicModelObject is null.
        var lib = own.CAEXFile.New_RoleClassLibHierarchy(QuaviFenLogicRoleClassLib.QuaviFenLogicRoleClassLibName);
        var wrapped = QuaviFenLogicRoleClassLibType.RoleClassLib(own);
        Assert.Equal(lib.Node, wrapped.Node);
        Assert.Empty(wrapped.RoleClass);
        Assert.Null(wrapped.LogicModelObject);
    }

    [Fact]
    public void UnsupportedVersions_GiveNull()
    {
        // An unknown library version, an unsupported or empty CAEX version and an unknown name
        // each give null rather than an exception.
        Assert.Null(VALBERIOLibraries.GetQuaviFenLibrary(LibraryResources.QuaviFenInterfaceClassLib, "1.0", "3.0"));
        Assert.Null(VALBERIOLibraries.GetQuaviFenLibrary(LibraryResources.QuaviFenInterfaceClassLib, "2.10", "2.0"));
        Assert.Null(VALBERIOLibraries.GetQuaviFenLibrary(LibraryResources.QuaviFenInterfaceClassLib, "2.10", ""));
        Assert.Null(VALBERIOLibraries.GetQuaviFenLibrary("NoSuchLib", "2.10", "3.0"));

        // a document stating an unsupported version gets no library
        var document = New_CAEXDocument();
        // The version stated on the document's VALBERIOFile decides what the adapters load; with
        // 1.0 they return null and add nothing to CAEXFile.
        document.CAEXFile.VALBERIOFile().QuaviFenVersion = "1.0";
        Assert.Null(QuaviFenInterfaceClassLibType.InterfaceClassLib(document));
        Assert.Null(QuaviFenLogicRoleClassLibType.RoleClassLib(document));
        Assert.Empty(document.CAEXFile);
    }

    [Theory]
    [InlineData(CAEXSchema.CAEX2_15)]
    [InlineData(CAEXSchema.CAEX3_0)]
    public void RefUri_OnRelativeAndAbsolutePaths(CAEXSchema schema)
    {
        var document = New_CAEXDocument(schema);
        // On CAEX 3.0 the created attribute refers to the library's RefURI attribute type; on
        // 2.15, which has no attribute type libraries, RefAttributeType stays null.
        var refUri = RefURIAttributeType.Create(document);
        Assert.Equal("refURI", refUri.Name);
        Assert.True(refUri.IsRefURIAttribute);
        Assert.Equal(schema == CAEXSchema.CAEX3_0 ? QuaviFenBaseAttributeTypeLib.RefURI : null, refUri.RefAttributeType);

        // A value beginning with a slash counts as a relative file reference. FilePath drops the
        // slash and turns %20 into a space. The fragment stays as ReferencedNode with its "#". The
        // comparison with the unescaped form succeeds.
        refUri.Value = "/lib/a%20b.valberio#Node";
        Assert.True(refUri.IsFile());
        Assert.False(refUri.IsAbsoluteUri());
        Assert.Equal("lib/a b.valberio", refUri.FilePath);
        Assert.Equal("#Node", refUri.ReferencedNode);
        Assert.True(refUri.UriReferencesAreEqual("/lib/a b.valberio#Node"));

        // For a file URI the path keeps its leading slash and is unescaped the same way; the
        // fragment is read as before.
        refUri.TheUri = new Uri("file:///data/a%20b.valberio#Node");
        Assert.True(refUri.IsFile() && refUri.IsAbsoluteUri());
        Assert.Equal("/data/a b.valberio", refUri.FilePath);
        Assert.Equal("#Node", refUri.ReferencedNode);

        // A web URI is absolute but no file, so FilePath is empty.
        refUri.TheUri = new Uri("https://host/a.valberio");
        Assert.True(refUri.IsAbsoluteUri());
        Assert.False(refUri.IsFile());
        Assert.Equal("", refUri.FilePath);
    }

    /// <summary>
    /// Download links in the catalogue; the distinct file names let the assertions tell which
    /// catalogue entry the transformer chose.
    /// </summary>
    private const string BaseEd1 = "https://lib/QuaviFen_Base_RoleClassLib_VALBERIOEd1_1.0.0.valberio";
    private const string BaseEd2 = "https://lib/QuaviFen_Base_RoleClassLib_VALBERIOEd2_1.1.0.valberio";
    private const string AttributesEd2 = "https://lib/QuaviFen_Base_AttributeTypeLib_VALBERIOEd2_1.2.0.valberio";
    private const string AttributesEd1 = "https://lib/QuaviFen_Base_AttributeTypeLib_VALBERIOEd1_2.0.0.valberio";

    /// <summary>
    /// The role class library lists the 2.15 version the test document refers to and two 3.0
    /// versions. The expected replacement is the 1.1.0 entry, whose links start with a PDF, so that
    /// link has to be passed over. The attribute type library offers 1.2.0 and 2.0.0 for 3.0.
    /// </summary>
    private static readonly string CatalogueJson = $$"""
        { "Libraries": [
            { "CAEXType": "RoleClassLib", "Libraries": [ { "Name": "QuaviFen_Base_RoleClassLib", "Versions": [
              { "Version": "1.0.0", "CAEXVersion": "2.15", "DownloadLinks": [ "{{BaseEd1}}" ] },
              { "Version": "1.0.0", "CAEXVersion": "3.0", "DownloadLinks": [ "https://lib/old.valberio" ] },
              { "Version": "1.1.0", "CAEXVersion": "3.0", "DownloadLinks": [ "https://lib/doc.pdf", "{{BaseEd2}}" ] } ] } ] },
            { "CAEXType": "AttributeTypeLib", "Libraries": [ { "Name": "QuaviFen_Base_AttributeTypeLib", "Versions": [
              { "Version": "1.2.0", "CAEXVersion": "3.0", "DownloadLinks": [ "{{AttributesEd2}}" ] },
              { "Version": "2.0.0", "CAEXVersion": "3.0", "DownloadLinks": [ "{{AttributesEd1}}" ] } ] } ] } ] }
        """;

    /// <summary>A library server over a local catalogue folder and an in-memory class repository.</summary>
    private sealed class LocalLibraryService(string? catalogueFolder) : IAMLLibraryService, IClassRepository
    {
        /// <summary>
        /// Without a catalogue folder the profile has no administration data, which leads to the
        /// errors checked in the test without a catalogue; with one, catalogue and class repository
        /// share that folder.
        /// </summary>
        public VALBERIOLibraryServerProfile ServerProfile { get; } = new()
        {
            AdministrationData = catalogueFolder == null ? [] :
            [
                new(VALBERIOFileContentType.LibraryCatalog) { Folder = catalogueFolder },
                new(VALBERIOFileContentType.ClassRepository) { Folder = catalogueFolder },
            ]
        };

        public StringComparisonAlgorithmEnum StringComparisonAlgorithm { get; set; }

        /// <summary>
        /// Returns matches only under EndsWithStringComparer, so the transformer must set that
        /// algorithm before searching. A match needs the path to end, case-insensitively, with a
        /// slash and the first length characters of name. For "Length" with length 6, all three
        /// entries match; "Speed" matches none.
        /// </summary>
        public IEnumerable<ClassRepositoryItem> SearchSimilar(string name, int length) =>
            new ClassRepositoryItem[]
            {
                new("length", "QuaviFen_Base_AttributeTypeLib/length", "", "QuaviFen_Base_AttributeTypeLib", "1.0.0", "VALBERIOEd2"),
                new("length", "QuaviFen_Base_AttributeTypeLib/length", "", "QuaviFen_Base_AttributeTypeLib", "1.2.0", "VALBERIOEd2"),
                new("length", "QuaviFen_Base_AttributeTypeLib/length", "", "QuaviFen_Base_AttributeTypeLib", "2.0.0", "VALBERIOEd1"),
            }.Where(i => StringComparisonAlgorithm == StringComparisonAlgorithmEnum.EndsWithStringComparer &&
                         i.CaexPath.EndsWith("/" + name[..length], StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Only the merged latest released repository is served; any other kind gets null.
        /// </summary>
        public Task<IClassRepository> LoadClassRepositoryAsync(VALBERIOLibraryServerDataProfile dataProfile, ClassRepositoryEnum repository) =>
            Task.FromResult<IClassRepository>(repository == ClassRepositoryEnum.MergedLatestReleasedVersions ? this : null!);

        /// <summary>
        /// Reads the catalogue file from the profile's folder under the catalogue's fixed file
        /// name.
        /// </summary>
        public Task<PublicLibraryCatalog> LoadLibraryCatalogAsync(VALBERIOLibraryServerDataProfile dataProfile) =>
            Task.FromResult(VALBERIOLibraries.ReadQuaviFenLibraryInformation(Path.Combine(dataProfile.Folder, PublicLibraryCatalog.FileName))!);
    }

    /// <summary>
    /// A CAEX 2.15 document with one external reference the catalogue knows and one it does not. It
    /// also holds a role class with Length and Speed and an interface class with a lower-case
    /// length, so both the case-insensitive repository match and an unmatched attribute come up.
    /// </summary>
    private static CAEXDocument Document215()
    {
        var document = New_CAEXDocument(CAEXSchema.CAEX2_15);
        var file = document.CAEXFile;
        file.New_ExternalReference(BaseEd1, "Base");
        file.New_ExternalReference("unknown.valberio", "Other");
        var motor = file.New_RoleClassLibHierarchy("RCL").LibraryElements.Append("Motor");
        motor.New_Attribute("Length");
        motor.New_Attribute("Speed");
        file.New_InterfaceClassLibHierarchy("ICL").LibraryElements.Append("Port").New_Attribute("length");
        return document;
    }

    /// <summary>
    /// Registers the edition transformer, fetches it back through the service locator and
    /// unregisters it in finally. The log callback checks that the sender is the registered
    /// transformer and collects each message.
    /// </summary>
    private static (CAEXDocument, List<string>) Transform(string? catalogueFolder, VALBERIOEditionEnum edition = VALBERIOEditionEnum.Edition2)
    {
        var log = new List<string>();
        var transformer = VALBERIOEditionTransformer.Register();
        try
        {
            var result = ServiceLocator.GetService<IAMLEditionTransform>().TransformToEdition(new LocalLibraryService(catalogueFolder), Document215(),
                edition, (t, m) => { Assert.Same(transformer, t); log.Add(m); });
            return (result, log);
        }
        finally
        {
            VALBERIOEditionTransformer.UnRegister();
        }
    }

    [Fact]
    public void EditionTransformer_MovesDocumentToAskedEditionWithCatalogueLinksAndAttributeTypes()
    {
        var dir = Directory.CreateTempSubdirectory("valberio-edition-").FullName;
        try
        {
            // The catalogue is written under the fixed name that the stub service reads from the
            // folder.
            File.WriteAllText(Path.Combine(dir, PublicLibraryCatalog.FileName), CatalogueJson);
            var (result, log) = Transform(dir);
            var file = result.CAEXFile;

            Assert.Equal(CAEXSchema.CAEX3_0, result.Schema);
            // The known 2.15 link becomes the 1.1.0 link, the unknown reference is kept with one
            // error logged, and a third reference for the attribute types is appended.
            Assert.Equal([BaseEd2, "unknown.valberio", AttributesEd2], file.ExternalReference.Select(e => e.Path));
            Assert.Equal(["ERROR: No suitable edition found for external reference unknown.valberio."], log.Where(m => m.StartsWith("ERROR")));

            var motor = (RoleFamilyType)result.FindByPath("RCL/Motor", false);
            var port = (InterfaceFamilyType)result.FindByPath("ICL/Port", false);
            // Transformed classes get an ID and version 1.0.0.
            Assert.All(new CAEXObject[] { motor, port }, c => Assert.True(!string.IsNullOrEmpty(c.ID) && c.Version == "1.0.0"));

            // the latest edition-2 version from the repository, through an external reference added for it
            var alias = file.ExternalReference.Last().Alias;
            // Attribute types are written as alias@path through the appended external reference;
            // Length and length both match the same repository entry.
            Assert.False(string.IsNullOrEmpty(alias));
            Assert.Equal(alias + "@QuaviFen_Base_AttributeTypeLib/length", motor.Attribute["Length"].RefAttributeType);
            Assert.Equal(alias + "@QuaviFen_Base_AttributeTypeLib/length", port.Attribute["length"].RefAttributeType);

            // an attribute the repository does not know gets a type of its own
            var speed = file.AttributeTypeLib["Transformed_AttributeTypeLib"].AttributeType["speed"];
            // Speed has no repository match, so it gets a lower-case speed type of version 1.0.0
            // in a new Transformed_AttributeTypeLib, and the attribute's type reference resolves
            // to that node.
            Assert.Equal("1.0.0", speed.Version);
            Assert.Equal(speed.Node, motor.Attribute["Speed"].AttributeTypeReference.Node);

            // edition 1 asked for: the attribute types come from the repository's edition-1 version
            (result, _) = Transform(dir, VALBERIOEditionEnum.Edition1);
            // With Edition1 asked for, the appended reference points to the link of the 2.0.0
            // entry, the only edition-1 item in the repository.
            Assert.Equal(AttributesEd1, result.CAEXFile.ExternalReference.Last().Path);
        }
        finally
        {
            // The temporary catalogue folder is removed even when an assertion fails.
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void EditionTransformer_WithoutCatalogue_LogsErrorsAndStillTransforms()
    {
        // Without a catalogue both replacement steps log errors, yet the schema still moves to
        // 3.0. The original reference stays, and the indexer finds no
        // Transformed_AttributeTypeLib.
        var (result, log) = Transform(null);

        Assert.Equal(CAEXSchema.CAEX3_0, result.Schema);
        Assert.Equal(["ERROR: External references could not be replaced; no library catalog available.",
                      "ERROR: AttributeType references are not assignable; No attribute type catalog available."], log.Where(m => m.StartsWith("ERROR")));
        Assert.Equal(BaseEd1, result.CAEXFile.ExternalReference.First().Path);
        Assert.Null(result.CAEXFile.AttributeTypeLib["Transformed_AttributeTypeLib"]);
    }
}
