using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Resources.VALBERIOStandard;
using Valberio.Engine.ValberioObjects;
using Valberio.Engine.ValberioObjects.Extensions;
using Valberio.Engine.Xml.Extensions;
using Xunit;
using static Valberio.Engine.CAEX.CAEXDocument;

namespace Valberio.Engine.Tests;

[Collection("ServiceLocator")]
public class LibrariesTests
{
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

    [Theory]
    [InlineData("2.0", "2.15", "2.0")]
    [InlineData("2.10", "3.0", "2.10")]
    [InlineData("2.1", "CAEX3.0", "2.10")]   // 2.1 shares the 2.10 folder
    public void StandardLibraries_EachNameAndPairing_AreValidDocumentsHoldingTheirClasses(string valberio, string caex, string stated)
    {
        Assert.Equal(8, Names.Length);
        foreach (var name in Names)
        {
            using var stream = VALBERIOLibraries.GetQuaviFenLibrary(name, valberio, caex);
            if (name == LibraryResources.QuaviFenBaseAttributeTypeLib && caex == "2.15")
            {
                Assert.Null(stream);   // CAEX 2.15 has no attribute type libraries
                continue;
            }
            Assert.NotNull(stream);
            var document = LoadFromStream(stream!, true);
            Assert.True(document.XDocument.Root!.SchemaManager().Validate(document.XDocument, out var messages), name + string.Join("\n", messages));
            Assert.Equal(stated, document.QuaviFenVersion());
            Assert.Equal([name], document.CAEXFile.Select(l => l.Name));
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
        Assert.False(QuaviFenInterfaceClassLibType.IsLoaded(document));

        var interfaces = QuaviFenInterfaceClassLibType.InterfaceClassLib(document);
        Assert.True(QuaviFenInterfaceClassLibType.IsLoaded(document));
        Assert.Equal(document.CAEXFile.InterfaceClassLib["QuaviFenInterfaceClassLib"].Node, interfaces.Node);
        Assert.Equal("QuaviFenBaseInterface", interfaces.InterfaceClass.Single().Name);

        var logic = QuaviFenLogicInterfaceClassLibType.InterfaceClassLib(document);
        var plc = QuaviFenPLCopenXMLInterfaceClassLibType.InterfaceClassLib(document);
        var roles = QuaviFenLogicRoleClassLibType.RoleClassLib(document);
        Assert.True(QuaviFenLogicInterfaceClassLibType.IsLoaded(document) && QuaviFenPLCopenXMLInterfaceClassLibType.IsLoaded(document));
        Assert.Equal(7, logic.InterfaceClass.Count());
        Assert.Equal("VariableInterface", plc.InterfaceClass.Single().Name);
        Assert.Equal(QuaviFenLogicRoleClassLib.LogicModelObject, roles.LogicModelObject.CAEXPath());
        Assert.Equal(3, new[] { roles.LogicModelObject, roles.InterlockingSourceGroup, roles.InterlockingTargetGroup }.Select(r => r.Node).Distinct().Count());

        // the Is… tests on the document's own classes and instances
        var own = document.CAEXFile.New_InterfaceClassLibHierarchy("Own").InterfaceClass.Append("Var");
        own.RefBaseClassPath = QuaviFenLogicInterfaceClassLib.VariableInterface;
        Assert.True(QuaviFenLogicInterfaceClassLib.IsVariableInterface(own));
        Assert.False(QuaviFenLogicInterfaceClassLib.IsLogicModelInterface(own));
        Assert.False(QuaviFenPLCopenXMLInterfaceClassLib.IsVariableInterface(own));

        var element = document.CAEXFile.New_InstanceHierarchy("IH").InternalElement.Append("E");
        var connector = element.ExternalInterface.Append("Data");
        connector.RefBaseClassPath = QuaviFenInterfaceClassLib.ExternalDataConnector;
        Assert.True(connector.IsExternalDataConnector());
        var requirement = element.RoleRequirements.Append();
        requirement.RoleClass = roles.InterlockingSourceGroup;
        Assert.True(QuaviFenLogicRoleClassLib.IsInterlockingSourceGroup(requirement));
        Assert.False(QuaviFenLogicRoleClassLib.IsLogicModelObject(requirement));
        Assert.True(document.XDocument.Root!.SchemaManager().Validate(document.XDocument, out var messages), string.Join("\n", messages));
    }

    [Fact]
    public void Adapters_OnDocumentHoldingTheirLibrary_DoNotImportAgain()
    {
        var document = New_CAEXDocument();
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
        var lib = own.CAEXFile.New_RoleClassLibHierarchy(QuaviFenLogicRoleClassLib.QuaviFenLogicRoleClassLibName);
        var wrapped = QuaviFenLogicRoleClassLibType.RoleClassLib(own);
        Assert.Equal(lib.Node, wrapped.Node);
        Assert.Empty(wrapped.RoleClass);
        Assert.Null(wrapped.LogicModelObject);
    }

    [Fact]
    public void UnsupportedVersions_GiveNull()
    {
        Assert.Null(VALBERIOLibraries.GetQuaviFenLibrary(LibraryResources.QuaviFenInterfaceClassLib, "1.0", "3.0"));
        Assert.Null(VALBERIOLibraries.GetQuaviFenLibrary(LibraryResources.QuaviFenInterfaceClassLib, "2.10", "2.0"));
        Assert.Null(VALBERIOLibraries.GetQuaviFenLibrary(LibraryResources.QuaviFenInterfaceClassLib, "2.10", ""));
        Assert.Null(VALBERIOLibraries.GetQuaviFenLibrary("NoSuchLib", "2.10", "3.0"));

        // a document stating an unsupported version gets no library
        var document = New_CAEXDocument();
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
        var refUri = RefURIAttributeType.Create(document);
        Assert.Equal("refURI", refUri.Name);
        Assert.True(refUri.IsRefURIAttribute);
        Assert.Equal(schema == CAEXSchema.CAEX3_0 ? QuaviFenBaseAttributeTypeLib.RefURI : null, refUri.RefAttributeType);

        refUri.Value = "/lib/a%20b.valberio#Node";
        Assert.True(refUri.IsFile());
        Assert.False(refUri.IsAbsoluteUri());
        Assert.Equal("lib/a b.valberio", refUri.FilePath);
        Assert.Equal("#Node", refUri.ReferencedNode);
        Assert.True(refUri.UriReferencesAreEqual("/lib/a b.valberio#Node"));

        refUri.TheUri = new Uri("file:///data/a%20b.valberio#Node");
        Assert.True(refUri.IsFile() && refUri.IsAbsoluteUri());
        Assert.Equal("/data/a b.valberio", refUri.FilePath);
        Assert.Equal("#Node", refUri.ReferencedNode);

        refUri.TheUri = new Uri("https://host/a.valberio");
        Assert.True(refUri.IsAbsoluteUri());
        Assert.False(refUri.IsFile());
        Assert.Equal("", refUri.FilePath);
    }
}
