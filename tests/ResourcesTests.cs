using Valberio.Engine.Resources.Catalogue;
using Valberio.Engine.Resources.Files;
using Valberio.Engine.Resources.VALBERIOStandard;
using Xunit;

namespace Valberio.Engine.Tests;

public class ResourcesTests
{
    private const string Lib = "QuaviFen_Base_RoleClassLib";

    /// <summary>
    /// Catalogue cases: the key at the top level only, an archived version with a single link, a
    /// version with its own key, and one version for CAEX 2.15.
    /// </summary>
    private const string CatalogueJson = """
        {
          "PublicKey": "REPOKEY",
          "Libraries": [
            { "CAEXType": "RoleClassLib", "Libraries": [
              { "Name": "QuaviFen_Base_RoleClassLib", "Versions": [
                { "Version": "1.0.0", "CAEXVersion": "3.0" },
                { "Version": "1.1.0", "CAEXVersion": "3.0", "IsArchived": true, "DownloadLink": "https://x/a.valberio" },
                { "Version": "1.2.0", "CAEXVersion": "3.0", "PublicKey": "OWN" },
                { "Version": "2.0.0", "CAEXVersion": "2.15" }
              ] }
            ] }
          ]
        }
        """;

    private static string[] Versions(IEnumerable<PublicLibraryCatalog.LibraryVersion> versions) =>
        versions.Select(v => v.Version).ToArray();

    [Fact]
    public void PublicCatalogue_ReadQueryAndSaveRoundTrip()
    {
        var dir = Directory.CreateTempSubdirectory("valberio-catalogue-").FullName;
        try
        {
            var path = Path.Combine(dir, PublicLibraryCatalog.FileName);
            File.WriteAllText(path, CatalogueJson);
            var catalog = VALBERIOLibraries.ReadQuaviFenLibraryInformation(path)!;

            // a short version is padded to three parts; an unlisted one falls back to the highest
            var v110 = catalog.GetPublishedLibraryVersion(Lib, "1.1", "RoleClassLib", "3.0")!;
            Assert.Equal("1.1.0", v110.Version);
            Assert.Equal(Lib, v110.LibraryName());
            // 9.9 is not listed, so the highest version for CAEX 3.0 is returned. That is 1.2.0,
            // since 2.0.0 is for 2.15.
            Assert.Equal("1.2.0", catalog.GetPublishedLibraryVersion(Lib, "9.9", "RoleClassLib", "3.0")!.Version);
            // The library is listed only as a RoleClassLib.
            Assert.Null(catalog.GetPublishedLibraryVersion(Lib, "1.0.0", "InterfaceClassLib", "3.0"));

            // links are moved into the list, keys and editions are filled in on reading
            Assert.Equal(["https://x/a.valberio"], v110.DownloadLinks);
            // 1.1.0 has no key of its own and takes the catalogue's key on reading.
            Assert.Equal("REPOKEY", v110.PublicKey);
            Assert.Equal("OWN", catalog.LibVersion("RoleClassLib", Lib, "1.2.0", "3.0")!.PublicKey);
            // CAEX 2.15 is filled in as edition VALBERIOEd1.
            Assert.Equal("VALBERIOEd1", catalog.LibVersion("RoleClassLib", Lib, "2.0.0", "2.15")!.VALBERIOEdition);

            // "CAEX3_0" is accepted like "3.0"; 2.0.0 is excluded as a 2.15 version.
            Assert.Equal(["1.0.0", "1.1.0", "1.2.0"], Versions(catalog.LibVersions("RoleClassLib", Lib, "CAEX3_0")));
            // An unknown library name within a known type gives an empty list; an unknown type
            // gives null.
            Assert.Empty(catalog.LibVersions("RoleClassLib", "Unknown", "3.0")!);
            Assert.Null(catalog.LibVersions("InterfaceClassLib", Lib, "3.0"));

            // Archiving only counts in the edition of the version's CAEX version; 1.1.0 is CAEX
            // 3.0, so that is VALBERIOEd2.
            Assert.True(catalog.IsArchived(Lib, "1.1.0", "VALBERIOEd2"));
            Assert.False(catalog.IsArchived(Lib, "1.1.0", "VALBERIOEd1"));
            Assert.False(catalog.IsArchived(Lib, "1.0.0", "VALBERIOEd2"));

            var library = catalog["RoleClassLib", Lib]!;
            Assert.Equal("1.2.0", library.HighestVersion("3.0")!.Version);
            Assert.Equal("2.0.0", library.HighestVersion("CAEX2_15")!.Version);
            // No version is listed for CAEX 4.0.
            Assert.Null(library.HighestVersion("4.0"));

            var copyPath = Path.Combine(dir, "copy.json");
            catalog.Save(copyPath);
            var copy = VALBERIOLibraries.ReadQuaviFenLibraryInformation(copyPath)!;

            Assert.Equal("REPOKEY", copy.PublicKey);
            // An empty CAEX version lists all versions. The saved copy must keep the keys, the
            // archive flag and the links.
            Assert.Equal(["1.0.0", "1.1.0", "1.2.0", "2.0.0"], Versions(copy.LibVersions("RoleClassLib", Lib, "")));
            Assert.True(copy.IsArchived(Lib, "1.1.0", "VALBERIOEd2"));
            Assert.Equal(["https://x/a.valberio"], copy.LibVersion("RoleClassLib", Lib, "1.1.0", "3.0")!.DownloadLinks);
            Assert.Equal("OWN", copy.LibVersion("RoleClassLib", Lib, "1.2.0", "3.0")!.PublicKey);
            Assert.Equal("1.2.0", copy["RoleClassLib", Lib]!.HighestVersion("3.0")!.Version);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void LibraryFileNames_ParseBuildAndPickLatest()
    {
        static VALBERIOFileMetaModel LibFile(string name) => new("/lib/" + name, VALBERIOFileContentType.LibraryFile);

        var v100 = LibFile("QuaviFen_Base_RoleClassLib_VALBERIOEd2_1.0.0.valberio");
        var v120 = LibFile("QuaviFen_Base_RoleClassLib_VALBERIOEd2_1.2.0.valberio");
        var v110 = LibFile("QuaviFen_Base_RoleClassLib_VALBERIOEd2_1.1.0.valberio");
        var ext = LibFile("QuaviFen_Base_RoleClassLib_Ext_VALBERIOEd2_1.0.0.amlx");

        // Five parts are read as producer, domain, library type, edition and version; the
        // extension stays null.
        Assert.Equal(("QuaviFen", "Base", "RoleClassLib", (string)null, "VALBERIOEd2", "1.2.0"),
            (v120.Producer, v120.Domain, v120.LibType, v120.Extension, v120.Edition, v120.Version));
        Assert.Equal(0, v120.SemanticVersion!.CompareTo(new SemanticVersion(1, 2, 0)));
        Assert.Equal(VALBERIOFileType.QuaviFenXMLDocument, v120.FileType);
        Assert.Equal("QuaviFen_Base_RoleClassLib_VALBERIOEd2_1.2.0", v120.FileNameFromParts);
        // The alias drops the underscores and writes the version's dots as underscores, e.g. 1.2.0
        // as 1_2_0.
        Assert.Equal("QuaviFenBaseRoleClassLibVALBERIOEd21_2_0", v120.AliasNameFromParts);
        // VALBERIOEd2 matches document edition 2.10 but not 2.0.
        Assert.True(v120.IsDocumentEdition("2.10"));
        Assert.False(v120.IsDocumentEdition("2.0"));

        // six parts put the extension fourth
        Assert.Equal(("Ext", "VALBERIOEd2", "1.0.0"), (ext.Extension, ext.Edition, ext.Version));
        // A .amlx library file is a container.
        Assert.Equal(VALBERIOFileType.QuaviFenContainer, ext.FileType);
        Assert.Equal("QuaviFen_Base_RoleClassLib_Ext_VALBERIOEd2_1.0.0", ext.FileNameFromParts);

        Assert.True(v120.IsNewVersion(v100));
        Assert.False(v100.IsNewVersion(v120));
        Assert.False(v120.IsNewVersion(ext)); // other extension, other library
        // One latest file per library: v120 among the three base versions, and ext alone for its
        // library.
        Assert.Equal([v120, ext], VALBERIOFileMetaModel.GetLatestVersions([v100, v120, v110, ext]).ToArray());

        // short name: edition is taken from the folder
        var shortName = new VALBERIOFileMetaModel("/x/VALBERIOEd2/Base.valberio", VALBERIOFileContentType.LibraryFile);
        Assert.Equal(("Base", "VALBERIOEd2"), (shortName.Domain, shortName.Edition));
        Assert.True(shortName.IsDocumentEdition("2.10"));
        Assert.Null(shortName.SemanticVersion);
        // A file without a version is never counted as an older version.
        Assert.False(v120.IsNewVersion(shortName));

        // A collection name has four parts with no library type. The content type makes it a
        // catalog.
        var collection = new VALBERIOFileMetaModel("/c/QuaviFen_Base_VALBERIOEd2_1.0.0.json", VALBERIOFileContentType.LibraryCollectionFile);
        Assert.Equal(("QuaviFen", "Base", "VALBERIOEd2", "1.0.0"),
            (collection.Producer, collection.Domain, collection.Edition, collection.Version));
        Assert.Equal(VALBERIOFileType.Catalog, collection.FileType);

        var example = new VALBERIOFileMetaModel("/e/QuaviFen_Base_RoleClassLib_VALBERIOEd1_2.0.0.amlx", VALBERIOFileContentType.ExampleFile);
        Assert.Equal(("RoleClassLib", "VALBERIOEd1", "2.0.0"), (example.LibType, example.Edition, example.Version));
        Assert.True(example.IsDocumentEdition("2.0"));
        // The example file is typed Catalog even with a .amlx extension.
        Assert.Equal(VALBERIOFileType.Catalog, example.FileType);
    }

    [Fact]
    public void SmallRules_DomainLibraryNameResourcesAndSemanticVersion()
    {
        // The domain string depends on the edition and can be empty, as for Geometry in
        // VALBERIOEd1.
        Assert.Equal("CS", VALBERIODomainEnum.ControlIndustry.DomainString("VALBERIOEd1"));
        Assert.Equal("ControlIndustry", VALBERIODomainEnum.ControlIndustry.DomainString("VALBERIOEd2"));
        Assert.Equal("", VALBERIODomainEnum.Geometry.DomainString("VALBERIOEd1"));
        Assert.Equal("CC-Link", VALBERIODomainEnum.ControlandCommunicationsLink.DomainString("any"));

        Assert.Equal("QuaviFen_Base_RoleClassLib", VALBERIOLibraryModel.LibraryName("QuaviFen", "Base", VALBERIOLibraryTypeEnum.RoleClass));
        Assert.Equal("QuaviFen_Base_Ext_InterfaceClassLib", VALBERIOLibraryModel.LibraryName("QuaviFen", "Base", VALBERIOLibraryTypeEnum.InterfaceClass, "Ext"));
        // An enum value with no library type gives an empty name.
        Assert.Equal("", VALBERIOLibraryModel.LibraryName("QuaviFen", "Base", (VALBERIOLibraryTypeEnum)99));

        Assert.True(LibraryResources.Exist(LibraryResources.QuaviFenPLCopenXMLInterfaceClassLib));
        Assert.False(LibraryResources.Exist("quavifenbaseroleclasslib"));
        // An unlisted name, or null, gives false rather than throwing.
        Assert.False(LibraryResources.Exist(null!));

        // lenient: 1 to 4 parts; strict: exactly 3
        Assert.True(SemanticVersion.TryParse("2", out var two));
        Assert.Equal(new Version(2, 0, 0), two.Version);
        Assert.True(SemanticVersion.TryParse("1.2.3.4", out var four));
        Assert.Equal(new Version(1, 2, 3, 4), four.Version);
        Assert.False(SemanticVersion.TryParse("1.2.3.4.5", out _));
        Assert.False(SemanticVersion.TryParse("1.x", out _));
        Assert.False(SemanticVersion.TryParseStrict("1.2", out _));
        // A hyphen with no pre-release text after it is rejected.
        Assert.False(SemanticVersion.TryParseStrict("1.2.3-", out _));
        Assert.True(SemanticVersion.TryParseStrict("1.2.3-beta+build", out var beta));

        // Parts compare as numbers, so 10 is greater than 9.
        Assert.True(SemanticVersion.Parse("1.10.0") > SemanticVersion.Parse("1.9.0"));
        // A pre-release sorts below its release, and pre-releases compare among themselves, so
        // beta is above alpha.
        Assert.True(SemanticVersion.Parse("1.2.3") > beta);
        Assert.False(beta > SemanticVersion.Parse("1.2.3"));
        Assert.True(beta > SemanticVersion.Parse("1.2.3-alpha"));
        // Build metadata is ignored when comparing.
        Assert.Equal(0, SemanticVersion.Parse("1.2.3+meta").CompareTo(SemanticVersion.Parse("1.2.3")));
    }
}
