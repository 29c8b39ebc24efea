/*
 * Tests that a registered LookupService answers the same queries as the default query service and,
 * with auto update on, rewrites references when a class is renamed, an ID changes or an alias
 * changes. Plant builds one fixed document for either schema. IE and Link reach into it by name.
 * WithLookup registers the service, collects its ReferenceUpdated events into a list and
 * unregisters it in a finally block. Key and Keys turn query results into sorted path strings, so
 * the results of two services can be compared without relying on order or object identity.
 */
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.Services;
using Valberio.Engine.Services.Interfaces;
using Xunit;
using static Valberio.Engine.CAEX.CAEXDocument;

namespace Valberio.Engine.Tests;

/// <summary>
/// xUnit runs classes that share a collection name one after another; this matters because
/// registering LookupService replaces the process-wide ServiceLocator.QueryService.
/// </summary>
[Collection("ServiceLocator")]
public class LookupTests
{
    /// <summary>
    /// The elements that later tests look up or change carry these IDs. IdNew is assigned during a
    /// test, and IdMissing is carried by no element, so references to it dangle.
    /// </summary>
    private const string IdPlant = "6f1c0e7a-0000-4000-8000-000000000001";
    private const string IdIe1 = "6f1c0e7a-0000-4000-8000-000000000002";
    private const string IdIe2 = "6f1c0e7a-0000-4000-8000-000000000003";
    private const string IdP1 = "6f1c0e7a-0000-4000-8000-000000000004";
    private const string IdP2 = "6f1c0e7a-0000-4000-8000-000000000005";
    private const string IdNew = "6f1c0e7a-0000-4000-8000-0000000000ff";
    private const string IdMissing = "6f1c0e7a-0000-4000-8000-0000000000ee";

    /// <summary>
    /// SUCLib/Pump with a derived class; IH/plant holding ie1 (of Pump, with interface p1 and
    /// attribute Len), ie2 (of an external class, interface p2, in 3.0 a mirror of ie1/Len), a
    /// mirror of ie1, elements of a missing class and of a missing master, and a link between p1 and p2.
    /// </summary>
    private static CAEXDocument Plant(CAEXSchema schema)
    {
        var doc = New_CAEXDocument(schema);
        // With the alias "ext" declared, ie2's "ext@Lib/Valve" counts as an alias reference; the
        // alias test expects exactly one such element.
        doc.CAEXFile.ExternalReference.Append(("Alias", "ext"), ("Path", "ext.valberio"));
        var lib = doc.CAEXFile.SystemUnitClassLib.Append("SUCLib");
        lib.SystemUnitClass.Append("Pump");
        lib.SystemUnitClass.Append("SpecialPump").RefBaseClassPath = "SUCLib/Pump";
        var plant = doc.CAEXFile.InstanceHierarchy.Append("IH").InternalElement.Append("plant");
        plant.ID = IdPlant;
        var ie1 = plant.InternalElement.Append("ie1");
        ie1.ID = IdIe1;
        ie1.RefBaseSystemUnitPath = "SUCLib/Pump";
        ie1.ExternalInterface.Append("p1").ID = IdP1;
        ie1.Attribute.Append("Len");
        var ie2 = plant.InternalElement.Append("ie2");
        ie2.ID = IdIe2;
        ie2.RefBaseSystemUnitPath = "ext@Lib/Valve";
        ie2.ExternalInterface.Append("p2").ID = IdP2;
        // Only the 3.0 document gets an attribute mirror, written as "element ID/attribute name".
        if (schema == CAEXSchema.CAEX3_0)
            ie2.Attribute.Append("LenMirror").RefAttributeType = IdIe1 + "/Len";
        var mirror = plant.InternalElement.Append("mirror");
        mirror.ID = "6f1c0e7a-0000-4000-8000-000000000006";
        // A RefBaseSystemUnitPath holding ie1's ID makes this element a mirror of ie1; the 2.15 ID
        // test expects it to follow a change of that ID.
        mirror.RefBaseSystemUnitPath = IdIe1;
        var orphan = plant.InternalElement.Append("orphan");
        orphan.ID = "6f1c0e7a-0000-4000-8000-000000000007";
        // orphan names a class that doesn't exist and lost names an ID that doesn't exist, so the
        // queries also meet dangling references.
        orphan.RefBaseSystemUnitPath = "SUCLib/Missing";
        plant.InternalElement.Append("lost").RefBaseSystemUnitPath = IdMissing;
        var link = plant.InternalLink.Append("L");
        // The two schemas write partner sides differently: 3.0 uses the interface ID, and 2.15
        // uses "element ID:interface name", e.g. IdIe1 + ":p1".
        link.RefPartnerSideA = schema == CAEXSchema.CAEX3_0 ? IdP1 : IdIe1 + ":p1";
        link.RefPartnerSideB = schema == CAEXSchema.CAEX3_0 ? IdP2 : IdIe2 + ":p2";
        return doc;
    }

    /// <summary>
    /// Assumes the first InstanceHierarchy's first element is plant and that child names are
    /// unique; First throws if no child has the name.
    /// </summary>
    private static InternalElementType IE(CAEXDocument doc, string name) =>
        doc.CAEXFile.InstanceHierarchy.First().InternalElement.First().InternalElement.First(i => i.Name == name);

    private static InternalLinkType Link(CAEXDocument doc) =>
        doc.CAEXFile.InstanceHierarchy.First().InternalElement.First().InternalLink.First();

    /// <summary>Runs the action with a registered LookupService (auto update as given).</summary>
    private static void WithLookup(bool autoUpdate, Action<LookupService, List<UpdateEventArgs>> action)
    {
        // Registering makes this service ServiceLocator.QueryService until UnRegister runs in the
        // finally block, even when an assertion inside the action throws.
        var service = LookupService.Register();
        var updates = new List<UpdateEventArgs>();
        EventHandler<UpdateEventArgs> handler = (_, e) => updates.Add(e);
        try
        {
            // The mode is set before the action, so every change the action makes runs under it.
            service.IsAutoUpdateEnabled = autoUpdate;
            service.ReferenceUpdated += handler;
            action(service, updates);
        }
        finally
        {
            service.ReferenceUpdated -= handler;
            LookupService.UnRegister();
        }
    }

    [Fact]
    public void Rename_WithAutoUpdate_ReferencesFollowAndEventFires()
    {
        var doc = Plant(CAEXSchema.CAEX3_0);
        WithLookup(true, (service, updates) =>
        {
            Assert.Same(service, ServiceLocator.QueryService);
            // FindByPath returns a general object, so it is cast to reach Name; renaming Pump
            // should rewrite ie1's class path and raise an event with the old and new values.
            var pump = (SystemUnitFamilyType)doc.FindByPath("SUCLib/Pump");
            pump.Name = "Pump2";

            Assert.Equal("SUCLib/Pump2", IE(doc, "ie1").RefBaseSystemUnitPath);
            Assert.Contains(updates, u => u.OldValue == "SUCLib/Pump" && u.NewValue == "SUCLib/Pump2");
            // After the rename the new path must resolve to the same XML node.
            Assert.Equal(pump.Node, doc.FindByPath("SUCLib/Pump2")?.Node);

            // A renamed master attribute: its mirror follows, and the mirror of a sibling whose
            // name begins with the same characters stays.
            IE(doc, "ie1").Attribute.Append("LenMax");
            // "IdIe1/LenMax" begins with the same characters as "IdIe1/Len". Renaming Len to
            // Length must turn the first mirror's reference into "IdIe1/Length" and leave
            // "IdIe1/LenMax" alone, so references must be matched as whole paths, not as prefixes.
            var lenMaxMirror = IE(doc, "ie2").Attribute.Append("LenMaxMirror");
            lenMaxMirror.RefAttributeType = IdIe1 + "/LenMax";
            // Len was appended first, so First() returns it, not LenMax.
            IE(doc, "ie1").Attribute.First().Name = "Length";
            Assert.Equal(IdIe1 + "/Length", IE(doc, "ie2").Attribute.First().RefAttributeType);
            Assert.Equal(IdIe1 + "/LenMax", lenMaxMirror.RefAttributeType);
        });
        Assert.IsType<QueryService>(ServiceLocator.QueryService);
    }

    [Theory]
    [InlineData(CAEXSchema.CAEX3_0)]
    [InlineData(CAEXSchema.CAEX2_15)]
    public void ChangeID_WithAutoUpdate_InternalLinkPartnerFollows(CAEXSchema schema)
    {
        // Both schemas run, because each stores link partners in its own form.
        var doc = Plant(schema);
        WithLookup(true, (service, updates) =>
        {
            Assert.NotNull(doc.FindByID(IdIe1));
            if (schema == CAEXSchema.CAEX3_0)
            {
                // 3.0: the partner side holds the interface ID.
                IE(doc, "ie1").ExternalInterface.First().ID = IdNew;
                Assert.Equal(IdNew, Link(doc).RefPartnerSideA);
            }
            else
            {
                // 2.15: the partner side holds "element ID:interface name".
                IE(doc, "ie1").ID = IdNew;
                Assert.Equal(IdNew + ":p1", Link(doc).RefPartnerSideA);
                Assert.Equal(IdNew, IE(doc, "mirror").RefBaseSystemUnitPath);
            }
            // StartsWith covers both forms of the new value: IdNew alone in 3.0 and IdNew + ":p1"
            // in 2.15.
            Assert.Contains(updates, u => u.NewValue?.StartsWith(IdNew) == true);
        });
    }

    [Fact]
    public void RenameAlias_WithAutoUpdate_RewritesAliasPrefix()
    {
        var doc = Plant(CAEXSchema.CAEX3_0);
        WithLookup(true, (service, updates) =>
        {
            // Of the document's elements, only ie2 uses the "ext" alias.
            Assert.Single(service.ElementsWithAliasReference(doc.CAEXFile, "ext"));
            doc.CAEXFile.ExternalReference.First().Alias = "ext2";
            Assert.Equal("ext2@Lib/Valve", IE(doc, "ie2").RefBaseSystemUnitPath);
            Assert.Contains(updates, u => u.NewValue == "ext2@Lib/Valve");
        });
    }

    [Fact]
    public void AutoUpdateOff_LeavesReferencesAlone()
    {
        // The same three kinds of change as in the auto-update tests, but with auto update off the
        // references must keep their old values and no event may fire.
        var doc = Plant(CAEXSchema.CAEX3_0);
        WithLookup(false, (service, updates) =>
        {
            // Asserting first gives a clear failure instead of a NullReferenceException on the
            // next line.
            Assert.NotNull(doc.FindByPath("SUCLib/Pump"));
            doc.FindByPath("SUCLib/Pump").Name = "Pump2";
            IE(doc, "ie1").ExternalInterface.First().ID = IdNew;
            doc.CAEXFile.ExternalReference.First().Alias = "ext2";

            Assert.Equal("SUCLib/Pump", IE(doc, "ie1").RefBaseSystemUnitPath);
            Assert.Equal(IdP1, Link(doc).RefPartnerSideA);
            Assert.Equal("ext@Lib/Valve", IE(doc, "ie2").RefBaseSystemUnitPath);
            Assert.Empty(updates);
        });
    }

    /// <summary>
    /// Builds a path from the root down, using each element's Name attribute or, when there is
    /// none, its local name, e.g. ".../IH/plant/ie1".
    /// </summary>
    private static string Key(XElement e) =>
        string.Join("/", e.AncestorsAndSelf().Reverse().Select(a => a.Attribute("Name")?.Value ?? a.Name.LocalName));

    /// <summary>
    /// Ordinal sorting makes the arrays comparable whatever order a service returns the objects in.
    /// </summary>
    private static string[] Keys(IEnumerable<CAEXBasicObject> objects) =>
        objects.Select(o => Key(o.Node)).OrderBy(k => k, StringComparer.Ordinal).ToArray();

    /// <summary>
    /// Flattens each reference to "group key|element path|reference attribute name", so both the
    /// grouping and the attribute being referenced take part in the comparison.
    /// </summary>
    private static string[] Keys(ILookup<string, ICAEXReference> lookup) =>
        lookup.SelectMany(g => g.Select(r => $"{g.Key}|{Key(r.CaexObject.Node)}|{r.ReferenceAttributeName}"))
            .OrderBy(k => k, StringComparer.Ordinal).ToArray();

    [Theory]
    [InlineData(CAEXSchema.CAEX3_0)]
    [InlineData(CAEXSchema.CAEX2_15)]
    public void Queries_AnswerAsDefaultQueryService(CAEXSchema schema)
    {
        var doc = Plant(schema);
        // Taken before WithLookup registers the LookupService, so it serves as the reference
        // answer.
        IQuery d = ServiceLocator.DefaultQueryService;
        var ie1 = IE(doc, "ie1");
        WithLookup(true, (q, _) =>
        {
            Assert.Equal(d.FindByID(doc, IdP1)?.Node, q.FindByID(doc, IdP1)?.Node);
            Assert.Equal(d.FindByPath(doc, "SUCLib/SpecialPump")?.Node, q.FindByPath(doc, "SUCLib/SpecialPump")?.Node);
            Assert.Equal(Keys(d.AllElementsWithIDReference(doc.CAEXFile)), Keys(q.AllElementsWithIDReference(doc.CAEXFile)));
            Assert.Equal(Keys(d.AllElementsWithCAEXPathReference(doc.CAEXFile)), Keys(q.AllElementsWithCAEXPathReference(doc.CAEXFile)));
            Assert.Equal(Keys(d.AllElementsWithIDs(doc.CAEXFile)), Keys(q.AllElementsWithIDs(doc.CAEXFile)));
            Assert.Equal(Keys(d.AllElementsWithIDs(doc.CAEXFile, IdIe1)), Keys(q.AllElementsWithIDs(doc.CAEXFile, IdIe1)));
            // An ID that no element carries checks that both services agree when nothing matches.
            Assert.Equal(Keys(d.AllElementsWithIDs(doc.CAEXFile, IdMissing)), Keys(q.AllElementsWithIDs(doc.CAEXFile, IdMissing)));
            Assert.Equal(Keys(d.AllElementsIdentifiedByCAEXPath(doc.CAEXFile)), Keys(q.AllElementsIdentifiedByCAEXPath(doc.CAEXFile)));
            // Includes SpecialPump, which derives from Pump, so deep references cover derived
            // classes as well as direct users.
            Assert.Equal(Keys(d.AllClassReferencesDeep(doc, "SUCLib/Pump")), Keys(q.AllClassReferencesDeep(doc, "SUCLib/Pump")));
            Assert.Equal(Keys(d.InternalElementMirrors(ie1)), Keys(q.InternalElementMirrors(ie1)));
            Assert.Equal(Keys(d.InternalLinksToElement(ie1)), Keys(q.InternalLinksToElement(ie1)));
            var len = ie1.Attribute.First();
            Assert.Equal(Keys(d.AttributeMirrors(len)), Keys(q.AttributeMirrors(len)));
            Assert.Equal(d.IsMaster(len), q.IsMaster(len));
        });
    }
}
