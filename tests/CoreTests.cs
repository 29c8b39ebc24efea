/*
 * xUnit tests of the document core. They cover building a document and reading it back from a
 * file, telling the schema from the root namespace, and the order of change events raised by
 * wrapper edits. They also cover the schema manager's child order, required attributes, choices
 * and validation. The class belongs to the "ServiceLocator" collection, so xUnit does not run it
 * in parallel with other classes of that collection, which share static events and services.
 */
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Commands;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Schema;
using Valberio.Engine.Xml.Extensions;
using Xunit;
using static Valberio.Engine.CAEX.CAEXDocument;

namespace Valberio.Engine.Tests;

[Collection("ServiceLocator")]
public class CoreTests
{
    /// <summary>
    /// Saves into a fresh temporary folder under the fixed name plant.valberio and reads the file
    /// back, so every loaded document's FileName is "plant.valberio". The folder is removed in
    /// finally, even when saving or loading throws.
    /// </summary>
    internal static CAEXDocument SaveAndLoad(CAEXDocument document)
    {
        var dir = Directory.CreateTempSubdirectory("valberio-core-").FullName;
        try
        {
            var path = Path.Combine(dir, "plant.valberio");
            document.SaveToFile(path, true);
            return LoadFromStream(File.OpenRead(path));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// Runs once per schema with the version string that both the document and the CAEXFile
    /// SchemaVersion attribute must report after the round trip.
    /// </summary>
    [Theory]
    [InlineData(CAEXSchema.CAEX2_15, "2.15")]
    [InlineData(CAEXSchema.CAEX3_0, "3.0")]
    public void NewDocument_BuildSaveLoad_KeepsContent(CAEXSchema schema, string version)
    {
        var document = New_CAEXDocument(schema);
        var ih = document.CAEXFile.New_InstanceHierarchy("IH");
        var pump = ih.InternalElement.Append("Pump");
        pump.InternalElement.Append("Motor");
        pump.Description = "main pump";
        document.CAEXFile.New_SystemUnitClassLibHierarchy("SUCLib").SystemUnitClass.Append("PumpClass");

        var loaded = SaveAndLoad(document);

        Assert.Equal(schema, loaded.Schema);
        Assert.Equal(version, loaded.SchemaVersionString);
        Assert.Equal(version, loaded.CAEXFile.SchemaVersion);
        Assert.Equal("plant.valberio", loaded.CAEXFile.FileName);
        // Comparing the whole XML text checks that saving and loading change nothing, not only the
        // values asserted one by one.
        Assert.Equal(document.XDocument.ToString(), loaded.XDocument.ToString());
        var loadedPump = loaded.CAEXFile.InstanceHierarchy["IH"].InternalElement["Pump"];
        Assert.Equal(pump.ID, loadedPump.ID);
        Assert.Equal("main pump", loadedPump.Description);
        // FindByID, FindByPath and Document(node) must work on the loaded document, so loading has
        // to set up lookup by ID and path and the link from a node back to its document.
        Assert.Equal(loadedPump, loaded.FindByID(pump.ID));
        Assert.Equal("PumpClass", loaded.FindByPath("SUCLib/PumpClass")?.Name);
        Assert.Same(loaded, CAEXDocument.Document(loadedPump.Node));
        // Validate returns false and fills messages when the XML breaks the schema; the joined
        // messages serve as the failure text.
        Assert.True(loaded.XDocument.Root!.SchemaManager().Validate(loaded.XDocument, out var messages), string.Join("\n", messages));
    }

    [Theory]
    [InlineData("<CAEXFile xmlns='http://www.dke.de/CAEX' FileName='a' SchemaVersion='3.0'/>", CAEXSchema.CAEX3_0)]
    // the schema is told by the namespace, not by the version attribute
    [InlineData("<CAEXFile FileName='a' SchemaVersion='3.0'/>", CAEXSchema.CAEX2_15)]
    public void LoadedDocument_SchemaIsReadFromNamespace(string xml, CAEXSchema expected)
    {
        using var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml));
        var document = LoadFromStream(stream, true);

        // After LoadFromStream with true as the second argument, the stream must still be
        // readable; the using declaration disposes it at the end of the test.
        Assert.True(stream.CanRead);
        Assert.Equal(expected, document.Schema);
        // The CAEXSchema() extension on the CAEXFile must agree with the document's Schema.
        Assert.Equal(expected, document.CAEXFile.CAEXSchema());
    }

    [Fact]
    public void WrapperEdits_RaiseChangingThenChanged()
    {
        var document = New_CAEXDocument(CAEXSchema.CAEX3_0);
        var ih = document.CAEXFile.New_InstanceHierarchy("IH");
        var seen = new List<string>();
        var perDocument = new List<CAEXElementChangeMode>();
        // The static command events fire for any document, so these handlers keep only events of
        // this document; the per-document handler needs no such filter.
        EventHandler<CAEXElementChangeEventArgs> changing = (_, e) =>
        {
            if (e.CAEXDocument == document) seen.Add("Changing " + e.ChangeMode + " " + e.CAEXElement.Name.LocalName + " " + e.NewValue);
        };
        EventHandler<CAEXElementChangeEventArgs> changed = (_, e) =>
        {
            if (e.CAEXDocument == document) seen.Add("Changed " + e.ChangeMode + " " + e.CAEXElement.Name.LocalName + " " + e.NewValue);
        };
        EventHandler<CAEXElementChangeEventArgs> onDocument = (_, e) => perDocument.Add(e.ChangeMode);
        // All three handlers are removed in finally, so a failing edit leaves no handler attached
        // to the static events for later tests.
        CaexCommand.CAEXElementChangingEvent += changing;
        CaexCommand.CAEXElementChangedEvent += changed;
        document.Commands.CAEXElementChanged += onDocument;
        try
        {
            var element = ih.InternalElement.Append("E1");
            element.Name = "E2";
            element.Attribute.Append("A").Value = "1";
            element.Attribute["A"].Value = "2";
            element.Remove();
        }
        finally
        {
            CaexCommand.CAEXElementChangingEvent -= changing;
            CaexCommand.CAEXElementChangedEvent -= changed;
            document.Commands.CAEXElementChanged -= onDocument;
        }

        // Each edit yields a Changing then Changed pair. Appending an attribute and assigning its
        // value gives two Add pairs, the second for its Value element. Assigning to an existing
        // Value gives SetValue. NewValue is empty except for SetName and SetValue.
        Assert.Equal(
        [
            "Changing Add InternalElement ", "Changed Add InternalElement ",
            "Changing SetName InternalElement E2", "Changed SetName InternalElement E2",
            "Changing Add Attribute ", "Changed Add Attribute ", "Changing Add Value ", "Changed Add Value ",
            "Changing SetValue Value 2", "Changed SetValue Value 2",
            "Changing Remove InternalElement ", "Changed Remove InternalElement "
        ], seen);
        // The document's own event fires once per Changed entry above: six modes in the same
        // order.
        Assert.Equal([CAEXElementChangeMode.Add, CAEXElementChangeMode.SetName, CAEXElementChangeMode.Add, CAEXElementChangeMode.Add,
            CAEXElementChangeMode.SetValue, CAEXElementChangeMode.Remove], perDocument);
    }

    [Theory]
    [InlineData(CAEXSchema.CAEX2_15)]
    [InlineData(CAEXSchema.CAEX3_0)]
    public void SchemaManager_InsertsInSchemaOrder_AndValidates(CAEXSchema schema)
    {
        var document = New_CAEXDocument(schema);
        var ie = document.CAEXFile.New_InstanceHierarchy("IH").InternalElement.Append("E");
        ie.InternalElement.Append("Child");
        ie.New_Attribute("A");
        ie.ExternalInterface.Append("I");
        ie.Description = "d";
        ie.New_Revision(new DateTime(2024, 1, 2), "me");

        // The children were added as InternalElement, Attribute, ExternalInterface, Description
        // and Revision, yet they end up in schema sequence order.
        Assert.Equal(["Description", "Revision", "Attribute", "ExternalInterface", "InternalElement"],
            ie.Node.Elements().Select(e => e.Name.LocalName));
        // required attributes come with a new element
        Assert.False(string.IsNullOrEmpty(ie.ExternalInterface["I"].ID));
        var manager = ie.Node.SchemaManager();
        // InsertNew creates the element with its required attributes: an InternalLink needs Name
        // and both partner sides. Order() sorts the names so attribute order does not matter. The
        // link is removed again before the document is validated.
        var link = manager.InsertNew(ie.Node, ie.XName("InternalLink"))!;
        Assert.Equal(["Name", "RefPartnerSideA", "RefPartnerSideB"], link.Attributes().Select(a => a.Name.LocalName).Order());
        link.Remove();
        // optional attributes on request; a choice for one element takes its element once
        Assert.Contains("RefBaseClassPath", manager.CreateElement(ie.Node.Name, ie.XName("ExternalInterface"), true)!.Attributes().Select(a => a.Name.LocalName));
        var constraint = manager.InsertNew(ie.Attribute["A"].Node, ie.XName("Constraint"))!;
        // Constraint holds a choice: the first UnknownType is inserted, and a second insertion
        // returns null because the choice already holds its element.
        Assert.NotNull(manager.InsertNew(constraint, ie.XName("UnknownType")));
        Assert.Null(manager.InsertNew(constraint, ie.XName("UnknownType")));
        constraint.Remove();

        Assert.True(manager.Validate(document.XDocument, out var messages), string.Join("\n", messages));

        // Each negative case edits a copy of the XDocument, so the document checked above stays
        // valid.
        var missingName = new XDocument(document.XDocument);
        missingName.Descendants(ie.XName("InternalElement")).Last().Attribute("Name")!.Remove();
        Assert.False(manager.Validate(missingName, out messages));
        Assert.Contains(messages, m => m.Contains("'Name'"));
        var wrongOrder = new XDocument(document.XDocument);
        // An Attribute placed before Description breaks the sequence order, so validation must
        // fail.
        wrongOrder.Descendants(ie.XName("Description")).Single().AddBeforeSelf(new XElement(ie.XName("Attribute"), new XAttribute("Name", "late")));
        Assert.False(manager.Validate(wrongOrder, out messages));
        Assert.NotEmpty(messages);
    }

    /// <summary>
    /// A small schema without a namespace, built from an in-memory string. A top-level AB and an A
    /// holding B make joined parent and child names collide. B requires exactly two Y children.
    /// SetSchemaLocation does nothing here.
    /// </summary>
    private sealed class SmallSchema() : XmlSchemaManager(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(
        """
        <xs:schema xmlns:xs="http://www.w3.org/2001/XMLSchema">
          <xs:element name="AB"><xs:complexType><xs:sequence><xs:element name="X"/></xs:sequence></xs:complexType></xs:element>
          <xs:element name="A"><xs:complexType><xs:sequence><xs:element name="B"><xs:complexType><xs:sequence>
            <xs:element name="Y" minOccurs="2" maxOccurs="2"/></xs:sequence></xs:complexType></xs:element></xs:sequence></xs:complexType></xs:element>
        </xs:schema>
        """)), XNamespace.None)
    {
        public override XName SchemaLocation => "noNamespaceSchemaLocation";
        internal override void SetSchemaLocation(XElement root, string folderPath) { }
    }

    [Fact]
    public void SchemaManager_KeepsJoinedNamesApart_AndRequiresRepeatedChildren()
    {
        // ChildElementNames(null, "AB") asks for the children of top-level AB, and ("A", "B") for
        // the children of B inside A. If the names were joined, both would read "AB", and the
        // second call would return X.
        var manager = new SmallSchema();
        // "A" + "B" must not be taken for the top-level "AB"
        Assert.Equal(["X"], manager.ChildElementNames(null, "AB", false));
        // Y has minOccurs 2, so it is required in B; CreateElement adds it once, as the following
        // assertion shows.
        Assert.Equal(["Y"], manager.ChildElementNames("A", "B", false));
        // a child that must occur twice is required
        Assert.Equal(["Y"], manager.CreateElement("A", "B")!.Elements().Select(e => e.Name.LocalName));
    }
}
