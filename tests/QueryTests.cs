/*
 * Tests the default query service on a plant document that is saved, reloaded from disk and refers
 * by alias to a second library file, and also tests how the service locator registers, suspends,
 * begins and ends services. Each test object gets its own temporary folder named by a GUID,
 * created in the constructor and deleted in Dispose, which also unregisters the external reference
 * resolver so it does not reach the next test. SaveAndLoad writes both files so that relative
 * alias paths resolve against the plant file's folder. The tests cover lookups by path and ID,
 * reverse reference tables, mirrors and links, the caching of external documents, and whether
 * loaded lookup tables change any answer.
 */
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.Services;
using Valberio.Engine.Services.Interfaces;
using Valberio.Engine.ValberioObjects;
using Xunit;

namespace Valberio.Engine.Tests;

/// <summary>
/// Issue 5: the default query service on documents built through the model, the service registry,
/// and external documents reached through an alias.
/// </summary>
[Collection("ServiceLocator")]
public sealed class QueryTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own folder.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public QueryTests() => Directory.CreateDirectory(_folder);

    public void Dispose()
    {
        // This runs even when the test never registered the resolver.
        ExternalReferenceResolver.UnRegister();
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Saves libs/lib.valberio (RemoteLib/Remote, LibPlant/Unit) and, in plant/, a document that refers to it
    /// under the alias "lib" by a path relative to its own folder; returns the plant document
    /// loaded from its file.
    /// </summary>
    private CAEXDocument SaveAndLoad(string plantFile = "plant/main.valberio", string libPath = "../libs/lib.valberio")
    {
        Directory.CreateDirectory(Path.Combine(_folder, "libs"));
        var lib = CAEXDocument.New_CAEXDocument();
        var remoteLib = lib.CAEXFile.SystemUnitClassLib.Append("RemoteLib");
        // The fixed ID lets a test look the library up as "lib@lib-id".
        remoteLib.ID = "lib-id";
        remoteLib.SystemUnitClass.Append("Remote");
        lib.CAEXFile.InstanceHierarchy.Append("LibPlant").InternalElement.Append("Unit");
        lib.SaveToFile(Path.Combine(_folder, "libs", "lib.valberio"), true);

        var doc = CAEXDocument.New_CAEXDocument();
        var file = doc.CAEXFile;
        // The relative path is resolved from the plant file's folder: plant/ plus
        // ../libs/lib.valberio reaches libs/lib.valberio.
        file.ExternalReference.Append(("Alias", "lib"), ("Path", libPath));
        file.InterfaceClassLib.Append("ICLib").LibraryElements.Append("Port").ID = "port-id";
        var sucLib = file.SystemUnitClassLib.Append("SUCLib");
        sucLib.SystemUnitClass.Append("Base").ExternalInterface.Append("pa");
        sucLib.SystemUnitClass.Append("Derived").RefBaseClassPath = "SUCLib/Base";
        // Chain Base, then Derived, then Derived2, used for direct and deep class reference
        // queries.
        sucLib.SystemUnitClass.Append("Derived2").RefBaseClassPath = "SUCLib/Derived";
        var cell = file.InstanceHierarchy.Append("Plant").InternalElement.Append("Cell");
        var a = cell.InternalElement.Append("A");
        a.RefBaseSystemUnitPath = "SUCLib/Base";
        var pa = a.ExternalInterface.Append("pa");
        pa.RefBaseClassPath = "ICLib/Port";
        var b = cell.InternalElement.Append("B");
        var pb = b.ExternalInterface.Append("pb");
        // The interface based on the external data connector class is the only one
        // AllExternalDataReferences finds.
        b.ExternalInterface.Append("data").RefBaseClassPath = QuaviFenInterfaceClassLib.ExternalDataConnector;
        // MirrorA's base reference is A's ID rather than a path, which makes it a mirror of A and
        // an ID reference to it.
        cell.InternalElement.Append("MirrorA").RefBaseSystemUnitPath = a.ID;
        // R refers to a class in the library file through the alias "lib".
        cell.InternalElement.Append("R").RefBaseSystemUnitPath = "lib@RemoteLib/Remote";
        var link = cell.InternalLink.Append("L");
        link.AInterface = pa;
        link.BInterface = pb;
        var path = Path.Combine(_folder, plantFile);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        doc.SaveToFile(path, true);
        // The document is returned as loaded from its file, so it has the file path that relative
        // aliases need.
        return CAEXDocument.LoadFromFile(path);
    }

    /// <summary>
    /// Sorting the names keeps the assertions independent of lookup order.
    /// </summary>
    private static IEnumerable<string> Names(IEnumerable<ICAEXReference> refs) =>
        refs.Select(r => ((CAEXObject)r.CaexObject).Name).OrderBy(n => n);

    [Fact]
    public void DefaultQueryServiceFindsAndRelatesObjects()
    {
        // Registered before loading, so that the "lib@" path below can be followed.
        ExternalReferenceResolver.Register();
        var doc = SaveAndLoad();
        var query = ServiceLocator.QueryService;
        var file = doc.CAEXFile;
        Assert.IsType<QueryService>(query);

        var a = (InternalElementType)query.FindByPath(doc, "Plant/Cell/A");
        var b = (InternalElementType)query.FindByPath(doc, "Plant/Cell/B");
        var baseClass = query.FindByPath(doc, "SUCLib/Base");
        Assert.Equal(a, query.FindByID(doc, a.ID));
        Assert.Equal("Remote", query.FindByPath(doc, "lib@RemoteLib/Remote").Name);

        var pa = a.ExternalInterface["pa"];
        // Reverse tables are keyed by the referenced ID, path, alias or name; MirrorA refers to
        // A's ID and link L to pa's ID.
        Assert.Equal(["MirrorA"], Names(query.AllElementsWithIDReference(file)[a.ID]));
        Assert.Equal(["L"], Names(query.ElementsWithIDReference(file, pa.ID)));
        // A and Derived refer to "SUCLib/Base" by path; Derived2 refers to Derived and is not
        // listed.
        Assert.Equal(["A", "Derived"], Names(query.AllElementsWithCAEXPathReference(file)["SUCLib/Base"]));
        Assert.Equal(["A", "Derived"], Names(query.ElementsWithCAEXPathReference(file, "SUCLib/Base")));
        Assert.Equal(["R"], Names(query.AllElementsWithAliasReference(file)["lib"]));
        Assert.Equal(["R"], Names(query.ElementsWithAliasReference(file, "lib")));
        Assert.Equal(["pa"], Names(query.AllElementsWithNameReference(file)["pa"]));
        // an empty attribute name stands for the element value, when read and when set
        b.Description = "old";
        // The reference points at the Description element itself, with an empty attribute name.
        var valueReference = new CAEXReference(b.Node.Element(b.XName("Description"))!, "");
        valueReference.SetValue("new");
        Assert.Equal(("new", "new"), (valueReference.ReferenceAttributeValue, b.Description));

        // Direct references give only Derived; the deep form also follows Derived2's reference to
        // Derived.
        Assert.Equal(["Derived"], query.AllClassReferences(baseClass).Select(c => c.Name));
        Assert.Equal(["Derived", "Derived2"], query.AllClassReferencesDeep(baseClass).Select(c => c.Name));
        Assert.Equal(["Derived", "Derived2"], query.AllClassReferencesDeep(doc, "SUCLib/Base").Select(c => c.Name));

        Assert.Equal(["MirrorA"], query.InternalElementMirrors(a).Select(m => m.Name));
        // A has a mirror and so is a master; B has none.
        Assert.True(query.IsMaster(a));
        Assert.False(query.IsMaster(b));

        Assert.Equal(["L"], query.InternalLinksToElement(a).Select(l => l.Name));
        // Only pa and pb take part in a link; the data interface does not.
        Assert.Equal(["pa", "pb"], query.InterfacesWithInternalLinkRelations(file).Select(i => i.Name));
        Assert.Equal(["data"], query.AllExternalDataReferences(doc).Select(i => i.Name));
        // The external data interface lies under B, so none is found under A.
        Assert.Empty(query.AllExternalDataReferences(doc, a));

        Assert.True(query.IsReferenced(baseClass));
        // Nothing refers to Derived2, so it is not referenced.
        Assert.False(query.IsReferenced(query.FindByPath(doc, "SUCLib/Derived2")));
    }

    [Fact]
    public void RegistryRegistersFindsAndScopesServices()
    {
        // The parent already has an InternalElement named X, so a unique name for X becomes X_1.
        var parent = new XElement("P", new XElement("InternalElement", new XAttribute("Name", "X")));
        var service = UniqueNameService.Register();
        try
        {
            Assert.Same(service, ServiceLocator.UniqueNameService);
            // The default query service is found both by its property and by its concrete type.
            Assert.Same(ServiceLocator.QueryService, ServiceLocator.GetService<QueryService>());

            // A service found registered is resumed but stays registered after EndService.
            service.Suspend();
            // BeginService finds the suspended service, resumes it and returns it instead of
            // registering a new one.
            ServiceLocator.BeginService<IUniqueName>(UniqueNameService.Register, out var found);
            Assert.Same(service, found);
            Assert.Equal("X_1", found.UniqueCAEXName(parent, "InternalElement", "X"));
            ServiceLocator.EndService(UniqueNameService.UnRegister, found);
            Assert.Same(service, ServiceLocator.UniqueNameService);
        }
        finally
        {
            UniqueNameService.UnRegister();
        }
        Assert.Null(ServiceLocator.UniqueNameService);

        // A service BeginService creates is removed again by EndService.
        ServiceLocator.BeginService<IUniqueName>(UniqueNameService.Register, out var started);
        Assert.Same(started, ServiceLocator.UniqueNameService);
        ServiceLocator.EndService(UniqueNameService.UnRegister, started);
        Assert.Null(ServiceLocator.UniqueNameService);
    }

    [Fact]
    public void ExternalDocumentsAreResolvedRelativeToTheUsingFileAndShared()
    {
        // The resolver instance is kept to unload and load documents directly.
        var resolver = ExternalReferenceResolver.Register();
        var doc = SaveAndLoad();
        // A second user in another folder reaches the same file by another relative path.
        var other = SaveAndLoad("other/deeper/main2.valberio", "../../libs/lib.valberio");
        var reference = doc.CAEXFile.ExternalReference.First();

        var external = reference.ExternalDocument;
        // Both relative paths end at the same absolute file path.
        Assert.Equal(Path.Combine(_folder, "libs", "lib.valberio"), external.FilePath);
        // The external document is cached: repeated access and a second referring document get the
        // same object.
        Assert.Same(external, reference.ExternalDocument);
        Assert.Same(external, other.CAEXFile.ExternalReference.First().ExternalDocument);
        // An alias path lookup lands in the cached document's XML.
        Assert.Same(external.XDocument, doc.FindByPath("lib@RemoteLib/Remote").Node.Document);

        resolver.UnloadExternalDocument(reference);
        // After unloading, the next access loads a new document object.
        Assert.NotSame(external, reference.ExternalDocument);

        var missing = doc.CAEXFile.ExternalReference.Append(("Alias", "gone"), ("Path", "gone.valberio"));
        // A file that is not there gives no document and a message naming the path, and an alias
        // path lookup through it gives null.
        var (document, message) = resolver.LoadOrGetReferencedDocument(missing);
        Assert.Null(document);
        Assert.Contains("gone.valberio", message);
        Assert.Null(doc.FindByPath("gone@RemoteLib/Remote"));
    }

    [Fact]
    public void AliasReferenceReachesTheSecondFileOnlyThroughAResolver()
    {
        var doc = SaveAndLoad();
        var r = (InternalElementType)doc.FindByPath("Plant/Cell/R");
        // Without a registered resolver, the alias reference cannot be followed and gives null.
        Assert.Null(r.Reference);

        ExternalReferenceResolver.Register();
        // Registering after loading is enough; the alias is resolved when the reference is read.
        var remote = r.Reference;
        Assert.Equal("Remote", remote.Name);
        Assert.Same(doc.CAEXFile.ExternalReference.First().ExternalDocument, remote.CAEXDocument);
        // An ID prefixed with the alias and "@" finds the object in the external document.
        Assert.Equal(remote, doc.FindByID("lib@" + remote.ID));

        // An alias that only begins with "lib" is another alias.
        ((InternalElementType)doc.FindByPath("Plant/Cell")).InternalElement.Append("R2").RefBaseSystemUnitPath = "lib2@RemoteLib/Remote";
        Assert.Equal(["R"], Names(ServiceLocator.QueryService.ElementsWithAliasReference(doc.CAEXFile, "lib")));
    }

    [Fact]
    public void LoadedTablesGiveTheSameAnswers()
    {
        ExternalReferenceResolver.Register();
        var doc = SaveAndLoad();
        var external = doc.CAEXFile.ExternalReference.First().ExternalDocument;
        var query = ServiceLocator.QueryService;
        var a = (CAEXObject)doc.FindByPath("Plant/Cell/A");
        var remoteID = doc.FindByPath("lib@RemoteLib/Remote").ID;
        // The tables hold classes by path and three element kinds by ID; the other answers must not change.
        string[] ids = [a.ID, "port-id", "lib@" + remoteID, "lib@lib-id", "none"];
        string[] paths = ["SUCLib/Derived", "Plant/Cell/A", "Plant/Cell/A/pa", "lib@RemoteLib/Remote", "lib@LibPlant/Unit", "SUCLib/None"];
        // The answers go into one array in a fixed order, with the key lists sorted, so two runs
        // can be compared element by element.
        Func<object[]> answers = () =>
        [
            .. ids.Select(id => query.FindByID(doc, id)),
            .. paths.Select(p => query.FindByPath(doc, p)),
            .. query.AllElementsWithIDs(doc.CAEXFile, a.ID).SelectMany(g => g).Select(r => r.CaexObject),
            .. query.AllElementsWithIDs(doc.CAEXFile).Select(g => g.Key).Order(),
            .. query.AllElementsIdentifiedByCAEXPath(doc.CAEXFile).Select(g => g.Key).Order(),
        ];
        var without = answers();
        Assert.Equal(2, without.Count(o => o == null));

        // The default query service also implements the lookup table interface.
        var tables = (ILookUpTable)query;
        try
        {
            // Tables are loaded for the external document too, because the alias lookups run
            // inside it.
            foreach (var d in new[] { doc, external })
            {
                tables.LoadIDTable(d);
                tables.LoadPathTable(d);
            }
            Assert.True(tables.IDTableIsLoaded(doc) && tables.PathTableIsLoaded(external));
            Assert.Equal(without, answers());
        }
        finally
        {
            // Unloading in finally keeps loaded tables from carrying over to other tests through
            // the shared service.
            foreach (var d in new[] { doc, external })
            {
                tables.UnloadIDTable(d);
                tables.UnloadPathTable(d);
            }
        }
        Assert.False(tables.IDTableIsLoaded(doc) || tables.PathTableIsLoaded(doc));
    }

    [Fact]
    public void UnRegisterOfTheQueryServiceKeepsTheDefault()
    {
        var defaultQuery = ServiceLocator.QueryService;
        // With only the default in place, UnRegister removes nothing and returns null, and the
        // default stays.
        Assert.Null(ServiceLocator.UnRegister<IQuery>());
        Assert.Same(defaultQuery, ServiceLocator.QueryService);

        var replacement = new QueryService();
        ServiceLocator.Register<IQuery>(replacement);
        try
        {
            Assert.Same(replacement, ServiceLocator.QueryService);
        }
        finally
        {
            // UnRegister returns the replacement it removed, and the default comes back.
            Assert.Same(replacement, ServiceLocator.UnRegister<IQuery>());
        }
        Assert.Same(defaultQuery, ServiceLocator.QueryService);
    }
}
