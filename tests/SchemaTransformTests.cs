using System.Text;
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.Schema;
using Valberio.Engine.Services;
using Xunit;

namespace Valberio.Engine.Tests;

[Collection("ServiceLocator")]
public class SchemaTransformTests
{
    /// <summary>
    /// 2.15 input with no namespace. It holds the edition and writer header in
    /// AdditionalInformation, link partners as ID:name paths, and a role attribute qualified as
    /// Sensor.Range. A MappingObject with interface name mappings sits on both the element and the
    /// class.
    /// </summary>
    private const string Document215 = """
        <CAEXFile FileName="plant.valberio" SchemaVersion="2.15">
          <AdditionalInformation QuaviFenVersion="2.0" />
          <AdditionalInformation>
            <WriterHeader>
              <WriterName>Writer</WriterName><WriterID>W1</WriterID><WriterVendor>Vendor</WriterVendor>
              <WriterVersion>1.0</WriterVersion><LastWritingDateTime>2024-01-02T03:04:05</LastWritingDateTime>
            </WriterHeader>
          </AdditionalInformation>
          <AdditionalInformation><x:Note xmlns:x="urn:note">kept</x:Note></AdditionalInformation>
          <ExternalReference Path="lib.valberio" Alias="lib" />
          <InstanceHierarchy Name="Plant">
            <InternalElement Name="Robot" ID="r1" RefBaseSystemUnitPath="SUCLib/Machine">
              <Attribute Name="Length" AttributeDataType="xs:double"><Value>2</Value></Attribute>
              <ExternalInterface Name="Power" RefBaseClassPath="ICLib/Plug" />
              <InternalElement Name="Motor" ID="m1"><ExternalInterface Name="In" /></InternalElement>
              <SupportedRoleClass RefRoleClassPath="RCLib/Drive" />
              <SupportedRoleClass RefRoleClassPath="RCLib/Sensor" />
              <InternalLink Name="Cable" RefPartnerSideA="m1:In" RefPartnerSideB="r1:Power" />
              <RoleRequirements RefBaseRoleClassPath="RCLib/Drive">
                <Attribute Name="Speed" />
                <Attribute Name="Sensor.Range" />
              </RoleRequirements>
              <MappingObject>
                <AttributeNameMapping SystemUnitAttributeName="Length" RoleAttributeName="Speed" />
                <InterfaceNameMapping SystemUnitInterfaceName="Power" RoleInterfaceName="DrivePort" />
              </MappingObject>
            </InternalElement>
          </InstanceHierarchy>
          <InterfaceClassLib Name="ICLib">
            <InterfaceClass Name="Plug"><InterfaceClass Name="SubPlug" RefBaseClassPath="ICLib/Plug" /></InterfaceClass>
          </InterfaceClassLib>
          <RoleClassLib Name="RCLib">
            <RoleClass Name="Drive"><ExternalInterface Name="DrivePort" /></RoleClass>
            <RoleClass Name="Sensor" RefBaseClassPath="RCLib/Drive" />
          </RoleClassLib>
          <SystemUnitClassLib Name="SUCLib">
            <SystemUnitClass Name="Machine">
              <ExternalInterface Name="Power" />
              <SupportedRoleClass RefRoleClassPath="RCLib/Drive">
                <MappingObject><InterfaceNameMapping SystemUnitInterfaceName="Power" RoleInterfaceName="DrivePort" /></MappingObject>
              </SupportedRoleClass>
            </SystemUnitClass>
          </SystemUnitClassLib>
        </CAEXFile>
        """;

    /// <summary>
    /// 3.0 input in the CAEX namespace. It has interface IDs, a nested interface, a two-part
    /// RoleRequirements and an ID mapping inside it, and an attribute typed from an
    /// AttributeTypeLib.
    /// </summary>
    private const string Document30 = """
        <CAEXFile FileName="plant.valberio" SchemaVersion="3.0" xmlns="http://www.dke.de/CAEX">
          <SuperiorStandardVersion>QuaviFen 2.10</SuperiorStandardVersion>
          <SourceDocumentInformation OriginName="Writer" OriginID="W1" OriginVersion="1.0" OriginProjectID="P1" LastWritingDateTime="2024-01-02T03:04:05" />
          <ExternalReference Path="lib.valberio" Alias="lib" />
          <InstanceHierarchy Name="Plant">
            <InternalElement Name="Robot" ID="r1" RefBaseSystemUnitPath="SUCLib/Machine">
              <SourceObjectInformation OriginID="W1" SourceObjID="o1" />
              <Attribute Name="Length" RefAttributeType="ATLib/Length"><Value>2</Value></Attribute>
              <ExternalInterface Name="Power" ID="p1" RefBaseClassPath="ICLib/Plug"><ExternalInterface Name="Pin" ID="p2" /></ExternalInterface>
              <InternalElement Name="Motor" ID="m1"><ExternalInterface Name="In" ID="i1" /></InternalElement>
              <SupportedRoleClass RefRoleClassPath="RCLib/Drive" />
              <InternalLink Name="Cable" RefPartnerSideA="i1" RefPartnerSideB="p1" />
              <RoleRequirements RefBaseRoleClassPath="RCLib/Drive">
                <Attribute Name="Speed" />
                <MappingObject>
                  <AttributeNameMapping SystemUnitAttributeName="Length" RoleAttributeName="Speed" />
                  <InterfaceIDMapping SystemUnitInterfaceID="p1" RoleInterfaceID="d1" />
                </MappingObject>
              </RoleRequirements>
              <RoleRequirements RefBaseRoleClassPath="RCLib/Sensor"><Attribute Name="Range" /></RoleRequirements>
            </InternalElement>
          </InstanceHierarchy>
          <InterfaceClassLib Name="ICLib">
            <InterfaceClass Name="Plug"><ExternalInterface Name="Contact" ID="c1" /></InterfaceClass>
          </InterfaceClassLib>
          <RoleClassLib Name="RCLib">
            <RoleClass Name="Drive"><ExternalInterface Name="DrivePort" ID="d1" /></RoleClass>
            <RoleClass Name="Sensor" RefBaseClassPath="RCLib/Drive" />
          </RoleClassLib>
          <SystemUnitClassLib Name="SUCLib"><SystemUnitClass Name="Machine" ID="s1" /></SystemUnitClassLib>
          <AttributeTypeLib Name="ATLib"><AttributeType Name="Length" AttributeDataType="xs:double" Unit="m" /></AttributeTypeLib>
        </CAEXFile>
        """;

    private static CAEXDocument Load(string xml) => CAEXDocument.LoadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(xml)));

    /// <summary>
    /// The transformer is unregistered even when the transform throws, so other tests never see it
    /// registered.
    /// </summary>
    private static CAEXDocument Transform(CAEXDocument document, CAEXDocument.CAEXSchema schema)
    {
        var transformer = CAEXSchemaTransformer.Register();
        try
        {
            return transformer.TransformTo(document, schema);
        }
        finally
        {
            CAEXSchemaTransformer.UnRegister();
        }
    }

    /// <summary>
    /// Uses the scope's namespace, so the same helper works for both schemas. Single fails on zero
    /// or several matches.
    /// </summary>
    private static XElement Named(XElement scope, string tag, string name) =>
        scope.Descendants(scope.Name.Namespace + tag).Single(e => (string)e.Attribute("Name") == name);

    private static void AssertValidAndLoads(CAEXDocument result, XmlSchemaManager manager, CAEXDocument.CAEXSchema schema)
    {
        Assert.True(manager.Validate(result.XDocument, out var messages), string.Join("\n", messages));
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".valberio");
        try
        {
            result.SaveToFile(file, true);
            // Reloading from a file checks that the schema is detected from the saved content.
            Assert.Equal(schema, CAEXDocument.LoadFromFile(file).Schema);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void Upgrade_To30_ConvertsEveryKindAndIsValid()
    {
        var source = Load(Document215);
        // Auto update is switched on to check that the transform switches it off while running and
        // back on afterwards.
        LookupService.Register().IsAutoUpdateEnabled = true;
        // Started opposite to the expected values, so the asserts also prove that the event fired.
        var (autoUpdateDuring, activeDuring) = (true, false);
        var transformer = CAEXSchemaTransformer.Register();
        transformer.TransformationStarted += (_, _) =>
            (autoUpdateDuring, activeDuring) = (ServiceLocator.AutoUpdateService.IsAutoUpdateEnabled, CAEXDocument.IsTransformationActive);
        CAEXDocument result;
        try
        {
            result = transformer.TransformTo(source, CAEXDocument.CAEXSchema.CAEX3_0);
            Assert.False(autoUpdateDuring);
            Assert.True(ServiceLocator.AutoUpdateService.IsAutoUpdateEnabled);
            // A target the source cannot be converted to gives null and leaves auto update on.
            Assert.Null(transformer.TransformTo(source, CAEXDocument.CAEXSchema.Unknown));
            Assert.True(ServiceLocator.AutoUpdateService.IsAutoUpdateEnabled);
        }
        finally
        {
            CAEXSchemaTransformer.UnRegister();
            LookupService.UnRegister();
        }

        Assert.True(activeDuring);
        Assert.False(CAEXDocument.IsTransformationActive);
        // The source keeps its schema; the result is a separate document.
        Assert.Equal(CAEXDocument.CAEXSchema.CAEX2_15, source.Schema);
        XNamespace ns = VALBERIOSchemaManager3_0.CAEXNamespace;
        var root = result.XDocument.Root;
        Assert.Equal(CAEXDocument.CAEXSchema.CAEX3_0, result.Schema);
        Assert.Equal("3.0", (string)root.Attribute("SchemaVersion"));
        // QuaviFenVersion "2.0" becomes "QuaviFen 2.0".
        Assert.Equal("QuaviFen 2.0", root.Element(ns + "SuperiorStandardVersion").Value);
        var origin = root.Element(ns + "SourceDocumentInformation");
        Assert.Equal(("Writer", "W1", "Vendor", "1.0"), ((string)origin.Attribute("OriginName"), (string)origin.Attribute("OriginID"),
            (string)origin.Attribute("OriginVendor"), (string)origin.Attribute("OriginVersion")));
        // AdditionalInformation in a foreign namespace is carried over, while the WriterHeader
        // becomes SourceDocumentInformation.
        Assert.Equal("kept", root.Descendants(XName.Get("Note", "urn:note")).Single().Value);
        Assert.Empty(root.Descendants(ns + "WriterHeader"));
        Assert.Equal("lib", (string)root.Element(ns + "ExternalReference").Attribute("Alias"));

        // IDs where 3.0 requires them; links and interface mappings refer to them.
        Assert.All(root.Descendants().Where(e => e.Name.LocalName is "InternalElement" or "SystemUnitClass" or "ExternalInterface"),
            e => Assert.False(string.IsNullOrEmpty((string)e.Attribute("ID"))));
        var robot = Named(root, "InternalElement", "Robot");
        var power = robot.Element(ns + "ExternalInterface");
        var link = robot.Element(ns + "InternalLink");
        // The ID:name link partners are rewritten to the IDs generated for those interfaces.
        Assert.Equal((string)Named(robot, "InternalElement", "Motor").Element(ns + "ExternalInterface").Attribute("ID"), (string)link.Attribute("RefPartnerSideA"));
        Assert.Equal((string)power.Attribute("ID"), (string)link.Attribute("RefPartnerSideB"));
        Assert.Equal("SUCLib/Machine", (string)robot.Attribute("RefBaseSystemUnitPath"));
        // SubPlug was nested inside Plug and still refers to it by path.
        Assert.Equal("ICLib/Plug", (string)Named(root, "InterfaceClass", "SubPlug").Attribute("RefBaseClassPath"));
        Assert.Equal("xs:double", (string)Named(robot, "Attribute", "Length").Attribute("AttributeDataType"));

        // The qualified attribute gets its own RoleRequirements; the MappingObject moves into the first.
        var requirements = robot.Elements(ns + "RoleRequirements").ToArray();
        Assert.Equal(new[] { "RCLib/Drive", "RCLib/Sensor" }, requirements.Select(r => (string)r.Attribute("RefBaseRoleClassPath")));
        Assert.Equal(new[] { "Speed" }, requirements[0].Elements(ns + "Attribute").Select(a => (string)a.Attribute("Name")));
        Assert.Equal(new[] { "Range" }, requirements[1].Elements(ns + "Attribute").Select(a => (string)a.Attribute("Name")));
        Assert.Null(robot.Element(ns + "MappingObject"));
        Assert.Equal(2, robot.Elements(ns + "SupportedRoleClass").Count());
        var drivePort = (string)Named(root, "ExternalInterface", "DrivePort").Attribute("ID");
        var mapping = requirements[0].Element(ns + "MappingObject");
        Assert.Equal("Speed", (string)mapping.Element(ns + "AttributeNameMapping").Attribute("RoleAttributeName"));
        var idMapping = mapping.Element(ns + "InterfaceIDMapping");
        // The name mapping becomes an ID mapping between Power's generated ID and DrivePort's ID.
        Assert.Equal(((string)power.Attribute("ID"), drivePort), ((string)idMapping.Attribute("SystemUnitInterfaceID"), (string)idMapping.Attribute("RoleInterfaceID")));
        var machine = Named(root, "SystemUnitClass", "Machine");
        // The mapping inside the class's SupportedRoleClass is converted as well.
        var classMapping = machine.Descendants(ns + "InterfaceIDMapping").Single();
        Assert.Equal(((string)machine.Element(ns + "ExternalInterface").Attribute("ID"), drivePort),
            ((string)classMapping.Attribute("SystemUnitInterfaceID"), (string)classMapping.Attribute("RoleInterfaceID")));
        Assert.Empty(root.Descendants(ns + "InterfaceNameMapping"));

        AssertValidAndLoads(result, VALBERIOSchemaManager3_0.Instance, CAEXDocument.CAEXSchema.CAEX3_0);
    }

    [Fact]
    public void Downgrade_To215_ConvertsEveryKindAndIsValid()
    {
        var result = Transform(Load(Document30), CAEXDocument.CAEXSchema.CAEX2_15);

        var root = result.XDocument.Root;
        Assert.Equal(CAEXDocument.CAEXSchema.CAEX2_15, result.Schema);
        Assert.Equal(XNamespace.None, root.Name.Namespace);
        Assert.Equal("2.15", (string)root.Attribute("SchemaVersion"));
        var information = root.Elements("AdditionalInformation").ToArray();
        // "QuaviFen 2.10" becomes QuaviFenVersion 2.10 in the first AdditionalInformation.
        Assert.Equal("2.10", (string)information[0].Attribute("QuaviFenVersion"));
        var header = information[1].Element("WriterHeader");
        // The order of the header children is checked. OriginProjectID becomes WriterProjectID,
        // and no vendor is written because the source has none.
        Assert.Equal(new[] { "WriterName", "WriterID", "WriterVersion", "LastWritingDateTime", "WriterProjectID" }, header.Elements().Select(e => e.Name.LocalName));
        Assert.Equal(("Writer", "W1", "P1"), (header.Element("WriterName").Value, header.Element("WriterID").Value, header.Element("WriterProjectID").Value));
        Assert.Empty(root.Elements().Where(e => e.Name.LocalName is "SuperiorStandardVersion" or "SourceDocumentInformation" or "AttributeTypeLib"));
        Assert.Empty(root.Descendants("SourceObjectInformation"));
        Assert.Equal("lib", (string)root.Element("ExternalReference").Attribute("Alias"));

        // The attribute keeps the data type and unit of its type; nested interfaces are dropped.
        var robot = Named(root, "InternalElement", "Robot");
        var length = Named(robot, "Attribute", "Length");
        // The attribute takes the data type and unit of its attribute type and loses
        // RefAttributeType.
        Assert.Equal(("xs:double", "m", null), ((string)length.Attribute("AttributeDataType"), (string)length.Attribute("Unit"), (string)length.Attribute("RefAttributeType")));
        // Pin inside Power and Contact inside Plug are removed.
        Assert.Empty(root.Descendants("ExternalInterface").Where(e => e.Parent.Name.LocalName is "ExternalInterface" or "InterfaceClass"));
        Assert.Equal("SUCLib/Machine", (string)robot.Attribute("RefBaseSystemUnitPath"));
        Assert.Equal("RCLib/Drive", (string)Named(root, "RoleClass", "Sensor").Attribute("RefBaseClassPath"));

        var link = robot.Element("InternalLink");
        // The interface IDs go back to ID:name paths, so i1 becomes m1:In and p1 becomes r1:Power.
        Assert.Equal(("m1:In", "r1:Power"), ((string)link.Attribute("RefPartnerSideA"), (string)link.Attribute("RefPartnerSideB")));

        // One RoleRequirements; the further one's attribute is qualified and its role a supported role class.
        var requirements = robot.Elements("RoleRequirements").Single();
        // The second requirement's attribute is prefixed with the name of its role class.
        Assert.Equal(new[] { "Speed", "Sensor.Range" }, requirements.Elements("Attribute").Select(a => (string)a.Attribute("Name")));
        Assert.Equal(new[] { "RCLib/Drive", "RCLib/Sensor" }, robot.Elements("SupportedRoleClass").Select(s => (string)s.Attribute("RefRoleClassPath")));
        Assert.Null(requirements.Element("MappingObject"));
        var mapping = robot.Element("MappingObject");
        // The MappingObject is moved out of RoleRequirements to follow it directly.
        Assert.Same(requirements, mapping.ElementsBeforeSelf().Last());
        Assert.Equal("Speed", (string)mapping.Element("AttributeNameMapping").Attribute("RoleAttributeName"));
        var nameMapping = mapping.Element("InterfaceNameMapping");
        // The ID mapping goes back to interface names: p1 to Power and d1 to DrivePort.
        Assert.Equal(("Power", "DrivePort"), ((string)nameMapping.Attribute("SystemUnitInterfaceName"), (string)nameMapping.Attribute("RoleInterfaceName")));

        AssertValidAndLoads(result, VALBERIOSchemaManager2_15.Instance, CAEXDocument.CAEXSchema.CAEX2_15);
    }

    [Fact]
    public void RoundTrip_215To30To215_KeepsInternalLinksAndRoles()
    {
        // Upgrading and then downgrading must give back the original link partners, role
        // attributes and name mapping.
        var result = Transform(Transform(Load(Document215), CAEXDocument.CAEXSchema.CAEX3_0), CAEXDocument.CAEXSchema.CAEX2_15);

        var robot = Named(result.XDocument.Root, "InternalElement", "Robot");
        var link = robot.Element("InternalLink");
        Assert.Equal(("m1:In", "r1:Power"), ((string)link.Attribute("RefPartnerSideA"), (string)link.Attribute("RefPartnerSideB")));
        Assert.Equal(new[] { "Speed", "Sensor.Range" }, robot.Element("RoleRequirements").Elements("Attribute").Select(a => (string)a.Attribute("Name")));
        var nameMapping = robot.Element("MappingObject").Element("InterfaceNameMapping");
        Assert.Equal(("Power", "DrivePort"), ((string)nameMapping.Attribute("SystemUnitInterfaceName"), (string)nameMapping.Attribute("RoleInterfaceName")));
        Assert.True(VALBERIOSchemaManager2_15.Instance.Validate(result.XDocument, out var messages), string.Join("\n", messages));
    }

    [Fact]
    public void TransformTo_SameSchema_ReturnsSameDocument()
    {
        var document = Load(Document30);
        // The same instance is returned, not a copy.
        Assert.Same(document, Transform(document, CAEXDocument.CAEXSchema.CAEX3_0));
    }
}
