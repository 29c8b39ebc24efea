/*
 * Tests MergeService, SplitService and ExternalReferenceResolver on documents saved as files in a
 * temporary directory that belongs to one test. SplitSource and MergeTarget build and save the
 * starting documents. Each test registers the services it uses and unregisters them in finally,
 * because they change the shared ServiceLocator state of the collection. The merge tests check
 * imported content, renaming of a clashing alias, version choice, protocol messages and failure on
 * a schema mismatch. The split tests check moved split points, references rewritten with the alias
 * prefix, mirrors left in place, a failed split, reloading and a split followed by a merge.
 */
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Services;
using Xunit;

namespace Valberio.Engine.Tests;

[Collection("ServiceLocator")]
public class MergeSplitTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own directory, which
    /// Dispose deletes recursively.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("valberio-mergesplit-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private string PathOf(string name) => Path.Combine(_dir, name);

    /// <summary>
    /// A: RoleLib/Pump, InstanceHierarchy Plant with Station (role requirement RoleLib/Pump), Unit and
    /// Copy (a mirror of Unit); saved as a.valberio.
    /// </summary>
    private CAEXDocument SplitSource(out InternalElementType unit)
    {
        var a = CAEXDocument.New_CAEXDocument();
        a.CAEXFile.RoleClassLib.Append("RoleLib").LibraryElements.Append("Pump");
        var plant = a.CAEXFile.InstanceHierarchy.Append("Plant");
        plant.InternalElement.Append("Station").RoleRequirements.Append().RefBaseRoleClassPath = "RoleLib/Pump";
        unit = plant.InternalElement.Append("Unit");
        // Copy refers to Unit by ID, which makes it a mirror of Unit; after the split its
        // reference needs the alias prefix.
        plant.InternalElement.Append("Copy").RefBaseSystemUnitPath = unit.ID;
        a.SaveToFile(PathOf("a.valberio"), true);
        return a;
    }

    /// <summary>
    /// B (b.valberio): SUCLib/Motor (version 1.0), RoleLib (version 2.0), InstanceHierarchy BPlant whose
    /// Pump references "other@OtherLib/Valve"; A (a.valberio): ExternalReference lib → b.valberio and
    /// InstanceHierarchy Plant with Drive of class lib@SUCLib/Motor.
    /// </summary>
    private CAEXDocument MergeTarget(out ExternalReferenceType lib, CAEXDocument.CAEXSchema schemaOfB = CAEXDocument.CAEXSchema.CAEX3_0)
    {
        var b = CAEXDocument.New_CAEXDocument(schemaOfB);
        var sucLib = b.CAEXFile.SystemUnitClassLib.Append("SUCLib");
        sucLib.Version = "1.0";
        sucLib.SystemUnitClass.Append("Motor");
        b.CAEXFile.RoleClassLib.Append("RoleLib").Version = "2.0";
        // B's own external reference must reach A through the merge, as
        // Merge_ImportsReferencedDocument asserts.
        b.CAEXFile.New_ExternalReference("other.valberio", "other");
        b.CAEXFile.InstanceHierarchy.Append("BPlant").InternalElement.Append("Pump").RefBaseSystemUnitPath = "other@OtherLib/Valve";
        b.SaveToFile(PathOf("b.valberio"), true);

        var a = CAEXDocument.New_CAEXDocument();
        // The relative path is saved in A, and a.valberio is written to the same directory as
        // b.valberio.
        lib = a.CAEXFile.New_ExternalReference("b.valberio", "lib");
        a.CAEXFile.InstanceHierarchy.Append("Plant").InternalElement.Append("Drive").RefBaseSystemUnitPath = "lib@SUCLib/Motor";
        a.SaveToFile(PathOf("a.valberio"), true);
        return a;
    }

    [Fact]
    public void Merge_ImportsReferencedDocument()
    {
        var merge = MergeService.Register();
        try
        {
            var a = MergeTarget(out var lib);

            // A successful merge imports B's libraries and hierarchies, removes the "lib"
            // reference and strips the alias from Drive's path, leaving "SUCLib/Motor".
            Assert.True(merge.Merge(a, lib, out var protocol));

            Assert.Equal("Motor", a.CAEXFile.SystemUnitClassLib["SUCLib"].SystemUnitClass.First().Name);
            Assert.NotNull(a.CAEXFile.RoleClassLib["RoleLib"]);
            Assert.Equal("Pump", a.CAEXFile.InstanceHierarchy["BPlant"].InternalElement.First().Name);
            var er = Assert.Single(a.CAEXFile.ExternalReference);
            Assert.Equal(("other", "other.valberio"), (er.Alias, er.Path));
            Assert.Equal("SUCLib/Motor", a.CAEXFile.InstanceHierarchy["Plant"].InternalElement.First().RefBaseSystemUnitPath);
            Assert.Empty(protocol); // nothing replaced or skipped; "other" came with BPlant's import
        }
        finally
        {
            MergeService.UnRegister();
        }
    }

    [Fact]
    public void Merge_RenamesAClashingAliasInTheImportedReferences()
    {
        var merge = MergeService.Register();
        try
        {
            var a = MergeTarget(out var lib);
            // A already uses "other" for a different file, so the imported reference is renamed to
            // "other_2", and B's Pump reference is rewritten to match.
            a.CAEXFile.New_ExternalReference("x.valberio", "other");

            Assert.True(merge.Merge(a, lib, out _));

            Assert.Equal([("other", "x.valberio"), ("other_2", "other.valberio")], a.CAEXFile.ExternalReference.Select(e => (e.Alias, e.Path)));
            Assert.Equal("other_2@OtherLib/Valve", a.CAEXFile.InstanceHierarchy["BPlant"].InternalElement.First().RefBaseSystemUnitPath);
        }
        finally
        {
            MergeService.UnRegister();
        }
    }

    [Fact]
    public void Merge_KeepsNewerLibraryAndReplacesOlder()
    {
        var merge = MergeService.Register();
        try
        {
            var a = MergeTarget(out var lib);
            // A's SUCLib (1.1) is newer than B's (1.0) and is kept, still empty; A's RoleLib (1.9)
            // is older than B's (2.0) and is replaced. Both outcomes are logged in the protocol.
            a.CAEXFile.SystemUnitClassLib.Append("SUCLib").Version = "1.1";
            a.CAEXFile.RoleClassLib.Append("RoleLib").Version = "1.9";

            Assert.True(merge.Merge(a, lib, out var protocol));

            var sucLib = Assert.Single(a.CAEXFile.SystemUnitClassLib);
            Assert.Equal("1.1", sucLib.Version);
            Assert.Empty(sucLib.SystemUnitClass);
            Assert.Equal("2.0", Assert.Single(a.CAEXFile.RoleClassLib).Version);
            Assert.Contains("SUCLib with version 1.0 has not been imported. An identical or newer version already exists.", protocol);
            Assert.Contains("RoleLib with version 1.9 has been replaced with version 2.0 from the external source.", protocol);
        }
        finally
        {
            MergeService.UnRegister();
        }
    }

    [Fact]
    public void Merge_AcrossSchemasWithoutAutoTransform_Fails()
    {
        var merge = MergeService.Register();
        try
        {
            // B is saved in 2.15 while A uses the default schema; the merge must fail and leave A
            // unchanged, keeping its external reference and importing no library.
            var a = MergeTarget(out var lib, CAEXDocument.CAEXSchema.CAEX2_15);

            Assert.False(merge.Merge(a, lib, out var protocol));

            Assert.Equal("External source has a different CAEX schema version.", protocol[0]);
            Assert.Same(lib.Node, Assert.Single(a.CAEXFile.ExternalReference).Node);
            Assert.Empty(a.CAEXFile.SystemUnitClassLib);
        }
        finally
        {
            MergeService.UnRegister();
        }
    }

    [Fact]
    public void Split_MovesSplitPointsIntoReferencedDocument()
    {
        var split = SplitService.Register();
        try
        {
            var a = SplitSource(out var unit);
            var roleLib = a.CAEXFile.RoleClassLib.First();
            var unitId = unit.ID;
            var plantIH = a.CAEXFile.InstanceHierarchy.First();
            split.SetSplitPoint(roleLib);
            split.SetSplitPoint(unit);
            // Plant holds Unit, so adding Plant removes Unit as a split point; removing Plant and
            // adding Unit again restores the pair roleLib and Unit.
            split.SetSplitPoint(plantIH); // takes the place of Unit, which it holds
            Assert.Equal(new[] { roleLib.Node, plantIH.Node }, split.SplitPoints(a).Select(s => s.Node));
            split.RemoveSplitPoint(plantIH);
            split.SetSplitPoint(unit);
            Assert.Equal(new[] { roleLib.Node, unit.Node }, split.SplitPoints(a).Select(s => s.Node));

            // Unit moves into B as an InstanceHierarchy named Unit and keeps its ID. In A, a new
            // element named Unit with a new ID mirrors it through "ext@" + unitId, and the
            // references held by Station and Copy gain the "ext@" prefix.
            var b = split.Split(a, "ext", PathOf("b.valberio"));

            Assert.True(File.Exists(PathOf("b.valberio")));
            Assert.Equal("RoleLib", b.CAEXFile.RoleClassLib.First().Name);
            Assert.Equal(unitId, b.CAEXFile.InstanceHierarchy["Unit"].InternalElement.First().ID);
            Assert.Empty(a.CAEXFile.RoleClassLib);
            var er = Assert.Single(a.CAEXFile.ExternalReference);
            Assert.Equal(("ext", "./b.valberio"), (er.Alias, er.Path));
            var plant = a.CAEXFile.InstanceHierarchy.First().InternalElement;
            Assert.Equal("ext@RoleLib/Pump", plant["Station"].RoleRequirements.First().RefBaseRoleClassPath);
            Assert.Equal("ext@" + unitId, plant["Copy"].RefBaseSystemUnitPath);
            var mirror = plant.Single(ie => ie.Name == "Unit");
            Assert.Equal("ext@" + unitId, mirror.RefBaseSystemUnitPath);
            Assert.NotEqual(unitId, mirror.ID);
            // A successful split clears the document's split points.
            Assert.Empty(split.SplitPoints(a));
        }
        finally
        {
            SplitService.UnRegister();
        }
    }

    [Fact]
    public void Split_ThenLoad_ResolvesAliasReference()
    {
        var split = SplitService.Register();
        try
        {
            // A split into a folder that is missing throws and adds no reference.
            var failed = SplitSource(out _);
            split.SetSplitPoint(failed.CAEXFile.RoleClassLib.First());
            // The target folder doesn't exist, so saving throws, and the document must not be left
            // with an external reference to a file that was never written.
            Assert.ThrowsAny<IOException>(() => split.Split(failed, "ext", PathOf("missing/b.valberio")));
            Assert.Empty(failed.CAEXFile.ExternalReference);

            var a = SplitSource(out _);
            // This overload takes the element to split directly instead of using split points set
            // beforehand.
            split.Split(a, a.CAEXFile.RoleClassLib.First(), "ext", PathOf("b.valberio"));
            a.SaveToFile(PathOf("a.valberio"), true);
        }
        finally
        {
            SplitService.UnRegister();
        }

        var reloaded = CAEXDocument.LoadFromFile(PathOf("a.valberio"));
        // Without a registered resolver, an alias path isn't followed into the referenced file.
        Assert.Null(reloaded.FindByPath("ext@RoleLib/Pump"));
        ExternalReferenceResolver.Register();
        try
        {
            var pump = reloaded.FindByPath("ext@RoleLib/Pump");
            Assert.IsType<RoleFamilyType>(pump);
            // The element found comes from the loaded b.valberio, and its document's FilePath is
            // that file's full path.
            Assert.Equal(PathOf("b.valberio"), CAEXDocument.Document(pump.Node).FilePath);
        }
        finally
        {
            ExternalReferenceResolver.UnRegister();
        }
    }

    [Fact]
    public void SplitThenMerge_PutsElementBackInPlaceOfItsMirror()
    {
        var split = SplitService.Register();
        var merge = MergeService.Register();
        LookupService.Register(); // its alias references include mirrors (alias@ID)
        try
        {
            var a = SplitSource(out var unit);
            var unitId = unit.ID;
            // With Copy removed, Unit has exactly one mirror, so the protocol holds a single
            // replacement line.
            a.CAEXFile.InstanceHierarchy.First().InternalElement["Copy"].Remove(false); // one mirror only
            split.SetSplitPoint(unit);
            split.Split(a, "ext", PathOf("b.valberio"));

            Assert.True(merge.Merge(a, a.CAEXFile.ExternalReference.First(), out var protocol));

            // The merge puts B's Unit back where its mirror was, removes the reference to B and
            // adds no second InstanceHierarchy.
            Assert.Equal(["Mirror Unit replaced with Unit"], protocol);
            Assert.Empty(a.CAEXFile.ExternalReference);
            var ih = Assert.Single(a.CAEXFile.InstanceHierarchy);
            Assert.Equal(unitId, Assert.Single(ih.InternalElement, ie => ie.Name == "Unit").ID);
        }
        finally
        {
            // The services are unregistered in the reverse order of their registration.
            LookupService.UnRegister();
            MergeService.UnRegister();
            SplitService.UnRegister();
        }
    }

    [Fact]
    public void Split_KeepsReferencesIntoALibraryWhoseNameStartsWithTheSplitOne()
    {
        var split = SplitService.Register();
        try
        {
            var a = CAEXDocument.New_CAEXDocument(CAEXDocument.CAEXSchema.CAEX3_0);
            var roles = a.CAEXFile.RoleClassLib.Append("Roles");
            roles.LibraryElements.Append("DriveRole");
            // "RolesExtra" begins with "Roles". Splitting Roles must not turn "RolesExtra/AuxRole"
            // into "ext@RolesExtra/AuxRole", so library names must be matched whole.
            a.CAEXFile.RoleClassLib.Append("RolesExtra").LibraryElements.Append("AuxRole");
            var aux = a.CAEXFile.InstanceHierarchy.Append("Plant").InternalElement.Append("Aux");
            aux.RoleRequirements.Append().RefBaseRoleClassPath = "RolesExtra/AuxRole";

            split.SetSplitPoint(roles);
            split.Split(a, "ext", PathOf("b.valberio"));

            Assert.Equal("RolesExtra/AuxRole", aux.RoleRequirements.First().RefBaseRoleClassPath);
        }
        finally
        {
            SplitService.UnRegister();
        }
    }
}
