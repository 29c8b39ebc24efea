/*
 * Builds CAEX documents through the engine's wrapper types and checks what the model keeps,
 * derives and refuses. One theory builds a plant with interfaces, a link, role mappings, a
 * revision and an external reference in both schema versions, then reloads it and compares. The
 * facts check inheritance, derivation, instantiation, library import, unique naming and the errors
 * a sequence gives for the wrong kind of object. Tests that register the external reference
 * resolver or the unique name service unregister it in a finally block, because the service
 * locator is shared; the xUnit collection keeps these tests from running in parallel with each
 * other.
 */
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Services;
using Valberio.Engine.Xml.Extensions;
using Xunit;
using static Valberio.Engine.CAEX.CAEXDocument;

namespace Valberio.Engine.Tests;

[Collection("ServiceLocator")]
public class ModelTests
{
    /// <summary>
    /// Runs once per schema: attribute type libraries and interface ID mappings exist only in 3.0,
    /// while interface name mappings and "elementID:interfaceName" link sides belong to 2.15.
    /// </summary>
    [Theory]
    [InlineData(CAEXSchema.CAEX2_15)]
    [InlineData(CAEXSchema.CAEX3_0)]
    public void Model_BuiltThroughWrappers_IsKeptBySaveAndLoad(CAEXSchema schema)
    {
        var is3 = schema == CAEXSchema.CAEX3_0;
        // A fresh temporary folder holds old.valberio; the finally block deletes it with
        // everything in it.
        var dir = Directory.CreateTempSubdirectory("valberio-model-").FullName;
        // The resolver has to be registered so that the alias "Old" can be followed into the
        // second file; the UnRegister in finally keeps it from staying registered in the shared
        // locator.
        ExternalReferenceResolver.Register();
        try
        {
            // the former version of the class lives in another document
            var oldPath = Path.Combine(dir, "old.valberio");
            var old = New_CAEXDocument(schema);
            // The older Drive has the same path, SUCL/Drive, as the new one, so "Old@SUCL/Drive"
            // below can resolve inside the other document.
            old.CAEXFile.New_SystemUnitClassLibHierarchy("SUCL").SystemUnitClass.Append("Drive").Version = "1.0.0";
            // The file has to exist on disk before the reloaded document follows the alias to it.
            old.SaveToFile(oldPath, false);

            var document = New_CAEXDocument(schema);
            var file = document.CAEXFile;
            // Maps the alias "Old" to oldPath; the OldVersion text below uses this alias as its
            // prefix.
            file.New_ExternalReference(oldPath, "Old");
            var signal = file.New_InterfaceClassLibHierarchy("ICL").LibraryElements.Append("Signal");
            var motor = file.New_RoleClassLibHierarchy("RCL").LibraryElements.Append("Motor");
            motor.New_Attribute("Speed");
            motor.ExternalInterface.Append("Power");
            var sucl = file.New_SystemUnitClassLibHierarchy("SUCL");
            var drive = sucl.SystemUnitClass.Append("Drive");
            sucl.SystemUnitClass.Append("Drive2");
            drive.Version = "1.2";
            // The revision's NewVersion and OldVersion are written as plain child strings through
            // the wrapper's XName; OldVersions() and NewVersions() resolve them after reloading.
            var revision = drive.New_Revision(new DateTime(2024, 5, 6, 7, 8, 9), "me");
            revision.Node.SetStringValue(revision.XName("NewVersion"), "SUCL/Drive2");
            revision.Node.SetStringValue(revision.XName("OldVersion"), "Old@SUCL/Drive");

            var plant = file.New_InstanceHierarchy("IH").InternalElement.Append("Plant");
            var a = plant.InternalElement.Append("A");
            var b = plant.InternalElement.Append("B");
            // Value, unit and data type are compared together as one tuple after reloading.
            a.SetAttributeValue("Rpm", "1500", "1/min", "xs:double");
            var output = a.ExternalInterface.Append("Out");
            // AddReference returns true when the reference is accepted and stores the class path,
            // read back as "ICL/Signal".
            Assert.True(output.AddReference(signal));
            var input = b.ExternalInterface.Append("In");
            // Link sides are given as interface objects; after reloading they are resolved again
            // by ID, and in 2.15 they are stored as partner side strings.
            var link = plant.InternalLink.Append("L");
            link.AInterface = output;
            link.BInterface = input;
            var supported = a.SupportedRoleClass.Append();
            supported.RoleClass = motor;
            // Maps the element's Rpm attribute to the role's Speed attribute, created on motor
            // above.
            var mapping = supported.New_MappingObject();
            mapping.New_AttributeNameMapping("Rpm", "Speed");
            var requirements = a.RoleRequirements.Append();
            requirements.RoleClass = motor;
            if (is3)
            {
                // The attribute type library is used only in the 3.0 branch.
                var temperature = file.AttributeTypeLib.Append("ATL").AttributeType.Append("Temperature");
                // The first call adds an attribute named after the type.
                Assert.Equal("Temperature", b.AddAttributeTypeReference(temperature)!.Name);
                Assert.Null(b.AddAttributeTypeReference(temperature));   // unique by default
                // Pairs the element's Out interface with a Power interface appended to the role
                // requirements.
                requirements.New_MappingObject().New_InterfaceIDMapping(output, requirements.ExternalInterface.Append("Power"));
            }
            else
            {
                // In 2.15 the interface mapping goes by name on the supported role class, and a
                // mapping object for role requirements is refused with an exception.
                mapping.New_InterfaceNameMapping("Out", "Power");
                Assert.Throws<Exception>(() => requirements.New_MappingObject());
            }

            // From here on the checks read only the reloaded copy; IDs from the originals are
            // compared with the reloaded ones.
            var loaded = CoreTests.SaveAndLoad(document);
            var lfile = loaded.CAEXFile;

            // Libraries come back grouped by kind, with the instance hierarchy first and the
            // attribute type library last, not in the order they were created.
            Assert.Equal(is3 ? ["IH", "ICL", "RCL", "SUCL", "ATL"] : ["IH", "ICL", "RCL", "SUCL"], lfile.Select(l => l.Name));
            // The reloaded XML must pass schema validation; the joined messages become the failure
            // text.
            Assert.True(loaded.XDocument.Root!.SchemaManager().Validate(loaded.XDocument, out var messages), string.Join("\n", messages));
            var lplant = lfile.InstanceHierarchy["IH"].InternalElement["Plant"];
            var la = lplant.InternalElement["A"];
            var rpm = la.Attribute["Rpm"];
            Assert.Equal(("1500", "1/min", "xs:double"), (rpm.Value, rpm.Unit, rpm.AttributeDataType));
            Assert.Equal("ICL/Signal", la.ExternalInterface["Out"].RefBaseClassPath);
            Assert.Equal("Signal", la.ExternalInterface["Out"].Reference?.Name);

            var llink = lplant.InternalLink["L"];
            Assert.Equal(output.ID, llink.AInterface?.ID);
            Assert.Equal(input.ID, llink.BInterface?.ID);
            // The element that owns each linked interface is reported as the side's system unit;
            // here A and B.
            Assert.Equal(["A", "B"], new[] { llink.ASystemUnitClass?.Name, llink.BSystemUnitClass?.Name });
            if (!is3)
            {
                // The 2.15 partner side string splits into element ID and interface name; setting
                // only side B's interface part to "In2" gives b.ID + ":In2".
                Assert.Equal((a.ID, "Out"), (llink.GetRefPartnerSideAInternalElementId(), llink.GetRefPartnerSideAExternalInterfaceId()));
                llink.SetRefPartnerSideBExternalInterfaceId("In2");
                Assert.Equal(b.ID + ":In2", llink.RefPartnerSideB);
            }

            var lsupported = la.SupportedRoleClass.First();
            Assert.Equal("RCL/Motor", lsupported.RefRoleClassPath);
            Assert.Equal("Motor", lsupported.RoleClass?.Name);
            Assert.Equal(("Rpm", "Speed"), (lsupported.MappingObject.AttributeNameMapping.First().SystemUnitAttributeName,
                lsupported.MappingObject.AttributeNameMapping.First().RoleAttributeName));
            var lrequirements = la.RoleRequirements.First();
            Assert.Equal("Motor", lrequirements.RoleClass?.Name);
            if (is3)
            {
                Assert.Equal("ATL/Temperature", lplant.InternalElement["B"].Attribute["Temperature"].RefAttributeType);
                Assert.Equal("Temperature", lplant.InternalElement["B"].Attribute["Temperature"].AttributeTypeReference?.Name);
                Assert.Equal("Out", lrequirements.MappingObject.InterfaceIDMapping.First().SystemUnitInterface?.Name);
            }
            else
            {
                Assert.Equal("Power", lsupported.MappingObject.InterfaceNameMapping.First().RoleInterfaceName);
            }

            // The path resolves in the loaded document itself, not in old.valberio, which has the
            // same path.
            var ldrive = (SystemUnitFamilyType)loaded.FindByPath("SUCL/Drive");
            // The version text "1.2" is read as the semantic version 1.2.0.
            Assert.Equal(new Version(1, 2, 0), ldrive.SemanticVersion()!.Version);
            var lrevision = ldrive.Revision.First();
            Assert.Equal(("me", new DateTime(2024, 5, 6, 7, 8, 9)), (lrevision.AuthorName, lrevision.RevisionDate));
            Assert.Equal(oldPath, loaded.ExternalReferenceFromAlias("Old").Path);
            // OldVersions follows "Old@SUCL/Drive" through the resolver into a separately loaded
            // document, which the NotSame check confirms.
            var former = Assert.Single(ldrive.OldVersions());
            Assert.Equal(("Drive", "1.0.0"), (((CAEXObject)former).Name, former.Version));
            Assert.NotSame(loaded, former.CAEXDocument);
            // NewVersions resolves "SUCL/Drive2" inside the same document to the same wrapper
            // FindByPath returns.
            Assert.Equal(loaded.FindByPath("SUCL/Drive2"), Assert.Single(ldrive.NewVersions()));
        }
        finally
        {
            ExternalReferenceResolver.UnRegister();
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void Inheritance_AndInstantiation_FollowTheBaseClasses()
    {
        // Schema 3.0 is needed for the attribute type library used below.
        var document = New_CAEXDocument(CAEXSchema.CAEX3_0);
        var file = document.CAEXFile;
        var icl = file.New_InterfaceClassLibHierarchy("ICL");
        var signal = icl.LibraryElements.Append("Signal");
        signal.New_Attribute("Range");
        // Analog is nested under Signal and also takes Signal as its base class.
        var analog = signal.InterfaceClass.Append("Analog");
        Assert.True(analog.AddReference(signal));

        var rcl = file.New_RoleClassLibHierarchy("RCL");
        var baseRole = rcl.LibraryElements.Append("Base");
        baseRole.New_Attribute("Speed");
        baseRole.ExternalInterface.Append("Power");
        var motor = rcl.LibraryElements.Append("Motor");
        // Role classes and attribute types chain through the BaseClass property: Base, then Motor,
        // then ServoMotor.
        motor.BaseClass = baseRole;
        var servoMotor = rcl.LibraryElements.Append("ServoMotor");
        servoMotor.BaseClass = motor;
        servoMotor.New_Attribute("Torque");

        var sucl = file.New_SystemUnitClassLibHierarchy("SUCL");
        var machine = sucl.SystemUnitClass.Append("Machine");
        machine.SetAttributeValue("Weight", "10");
        machine.SetAttributeValue("Voltage", "230");
        var supply = machine.ExternalInterface.Append("Supply");
        var drive = sucl.SystemUnitClass.Append("Drive");
        // System unit classes chain through AddReference: Machine, then Drive, then Servo.
        Assert.True(drive.AddReference(machine));
        var servo = sucl.SystemUnitClass.Append("Servo");
        Assert.True(servo.AddReference(drive));
        // Servo's own Weight of 5 overrides Machine's 10.
        servo.SetAttributeValue("Weight", "5");

        var atl = file.AttributeTypeLib.Append("ATL");
        var temperature = atl.AttributeType.Append("Temperature");
        temperature.New_Attribute("Max");
        var celsius = atl.AttributeType.Append("Celsius");
        celsius.BaseClass = temperature;

        // inheritance through two levels; an own attribute overrides the inherited one
        Assert.Equal(["Drive", "Machine"], servo.GetReferenceHierarchy().Select(c => c.Name));
        // With true, Servo's own Weight of 5 wins; with false, the Weight read at the next line is
        // Machine's 10.
        Assert.Equal([("Weight", "5"), ("Voltage", "230")], servo.GetInheritedAttributesAndDescendants(true).Select(x => (x.Name, x.Value)));
        Assert.Equal("10", servo.GetInheritedAttributesAndDescendants(false).Single(x => x.Name == "Weight").Value);
        // Supply is inherited from Machine across two levels and comes back as the same object.
        Assert.Equal(supply, Assert.Single(servo.GetInheritedInterfaces(true)));
        // IsInherited is true for Servo's Weight because a base class defines Weight, and false
        // for Machine's, which has no base.
        Assert.True(servo.Attribute["Weight"].IsInherited);
        Assert.False(machine.Attribute["Weight"].IsInherited);
        // Speed comes from Base through Motor, and Torque is ServoMotor's own.
        Assert.Equal(["Speed", "Torque"], servoMotor.GetInheritedAttributesAndDescendants(true).Select(x => x.Name));

        // derivation tests
        Assert.True(servo.ClassIsDerivedFrom("SUCL/Machine"));
        Assert.True(servo.ClassIsDerivedFrom(machine));
        Assert.False(machine.ClassIsDerivedFrom(servo));
        var broken = sucl.SystemUnitClass.Append("Broken");
        broken.RefBaseClassPath = "SUCL/Missing";
        // A base path that cannot be resolved gives null, not false, so the answer stays
        // undetermined.
        Assert.Null(broken.ClassIsDerivedFrom("SUCL/Machine"));
        // Analog's base is Signal, and Sensor, which is based on Analog, counts as derived from
        // Signal as well.
        Assert.True(analog.IsDerivedFromInterfaceClass("ICL/Signal"));
        var plant = file.New_InstanceHierarchy("IH").InternalElement.Append("Plant");
        var sensor = plant.ExternalInterface.Append("Sensor");
        Assert.True(sensor.AddReference(analog));
        Assert.True(sensor.IsDerivedFromInterfaceClass("ICL/Signal"));
        Assert.False(sensor.IsDerivedFromInterfaceClass("ICL/Other"));

        // refused references: to itself, in a cycle, to an object of the wrong kind
        Assert.False(servo.CanAddReference(servo));
        // Machine taking Servo as its base would close the cycle Machine, Servo, Drive, Machine;
        // the refusal leaves Machine's base path unset.
        Assert.False(machine.AddReference(servo));
        Assert.Null(machine.RefBaseClassPath);
        // An internal element may refer to a system unit class but not to an interface.
        Assert.False(plant.CanAddReference(sensor));
        Assert.True(plant.CanAddReference(servo));

        // instances carry the attributes and interfaces of their class and point back at it
        var instance = (InternalElementType)servo.CreateClassInstance();
        Assert.True(plant.Insert(instance));
        Assert.Equal("SUCL/Servo", instance.RefBaseSystemUnitPath);
        Assert.Equal(servo, instance.Reference);
        Assert.Equal([("Weight", "5"), ("Voltage", "230")], instance.Attribute.Select(x => (x.Name, x.Value)));
        Assert.Equal("Supply", instance.ExternalInterface.Single().Name);
        // The copied interface keeps its name but gets a new ID, and the instance gets an ID of
        // its own.
        Assert.NotEqual(supply.ID, instance.ExternalInterface.Single().ID);
        Assert.False(string.IsNullOrEmpty(instance.ID));

        // Instantiating a role class gives role requirements that point at that role class and
        // carry Torque plus the inherited Speed and Power.
        var role = (RoleRequirementsType)servoMotor.CreateClassInstance();
        Assert.NotNull(instance.RoleRequirements.Insert(role));
        Assert.Equal(servoMotor, role.RoleClass);
        Assert.Equal(["Torque", "Speed"], role.Attribute.Select(x => x.Name));
        Assert.Equal("Power", role.ExternalInterface.Single().Name);
        // Derivation is followed two levels up, from ServoMotor through Motor to Base.
        Assert.True(role.IsDerivedFromRoleClass("RCL/Base"));
        Assert.False(role.IsDerivedFromRoleClass("RCL/Other"));

        // An attribute type instance becomes an attribute named Celsius that refers to its type
        // and carries the Max sub-attribute from Temperature.
        var degrees = celsius.CreateClassInstance();
        Assert.True(instance.Insert(degrees));
        Assert.Equal(celsius, degrees.AttributeTypeReference);
        Assert.Equal("Max", degrees.Attribute.Single().Name);

        // The update copies Range, which Analog inherits from Signal, onto the sensor.
        sensor.UpdateWithAddedAttributes(analog);
        Assert.Equal("Range", sensor.Attribute.Single().Name);

        // an attribute overridden in the instance keeps its value when the instance is updated
        instance.Attribute["Weight"].Value = "7";
        servo.New_Attribute("Color");
        instance.UpdateWithAddedAttributes(servo);
        // Weight keeps the overriding 7 rather than Servo's 5, the newly added Color is appended,
        // and Celsius, inserted earlier, stays without a value.
        Assert.Equal([("Celsius", null), ("Weight", "7"), ("Voltage", "230"), ("Color", null)], instance.Attribute.Select(x => (x.Name, x.Value)));
        Assert.Equal("5", servo.Attribute["Weight"].Value);

        var requirements = instance.RoleRequirements.Append();
        // Empty role requirements with no role class can neither be updated nor match a role
        // class.
        Assert.False(requirements.UpdateInstance());
        Assert.False(requirements.HasRoleClassReference(motor, true));
        requirements.RoleClass = motor;
        // With true, a match on a base class also counts, so Motor's requirements match Base.
        Assert.True(requirements.HasRoleClassReference(baseRole, true));
        // The update copies Speed and Power, which Motor inherits from Base.
        Assert.True(requirements.UpdateInstance());
        Assert.Equal(["Speed"], requirements.Attribute.Select(x => x.Name));
        Assert.Equal(["Power"], requirements.ExternalInterface.Select(x => x.Name));
    }

    [Fact]
    public void SourceDocumentInformation_WithoutWritingTime_TakesOne()
    {
        // A bare XElement without a namespace is enough to back the wrapper.
        var source = new SourceDocumentInformationType(new System.Xml.Linq.XElement("SourceDocumentInformation"));
        var time = new DateTime(2024, 1, 2, 3, 4, 5);
        source.LastWritingDateTime = time;
        Assert.Equal(time, source.LastWritingDateTime);
    }

    [Fact]
    public void ImportLibrary_RewritesAliasReferencesThatResolveInTheTarget()
    {
        var source = New_CAEXDocument(CAEXSchema.CAEX3_0);
        // Two aliases: Roles points to a library whose target path exists in the importing
        // document, and Other to one that does not.
        source.CAEXFile.New_ExternalReference("roles.valberio", "Roles");
        source.CAEXFile.New_ExternalReference("other.valberio", "Other");
        var library = source.CAEXFile.New_SystemUnitClassLibHierarchy("Machines");
        var machine = library.SystemUnitClass.Append("M");
        machine.SupportedRoleClass.Append().RefRoleClassPath = "Roles@RCL/Motor";
        library.SystemUnitClass.Append("M2").RefBaseClassPath = "Other@Lib/X";

        var target = New_CAEXDocument(CAEXSchema.CAEX3_0);
        var motor = target.CAEXFile.New_RoleClassLibHierarchy("RCL").LibraryElements.Append("Motor");
        // The import works on a copy; the source library keeps its own references, as the last
        // check shows.
        var imported = target.CAEXFile.ImportSystemUnitClassLib(library);

        // The imported node belongs to the target document, and the library can be found there by
        // name.
        Assert.Same(target.XDocument, imported.Node.Document);
        Assert.Equal(imported, target.CAEXFile.SystemUnitClassLib["Machines"]);
        var supported = imported.SystemUnitClass["M"].SupportedRoleClass.First();
        // "Roles@RCL/Motor" resolves in the target, so it is rewritten to the local path
        // "RCL/Motor" and bound to the target's Motor.
        Assert.Equal("RCL/Motor", supported.RefRoleClassPath);
        Assert.Equal(motor, supported.RoleClass);
        // "Other@Lib/X" cannot resolve in the target, so it is kept, and only the Other alias is
        // copied into the target.
        Assert.Equal("Other@Lib/X", imported.SystemUnitClass["M2"].RefBaseClassPath);
        Assert.Equal(["Other"], target.CAEXFile.ExternalReference.Select(e => e.Alias));
        Assert.Equal("Roles@RCL/Motor", machine.SupportedRoleClass.First().RefRoleClassPath);

        // Importing into a 2.15 document is refused with NotSupportedException.
        Assert.Throws<NotSupportedException>(() => New_CAEXDocument(CAEXSchema.CAEX2_15).CAEXFile.ImportSystemUnitClassLib(library));
    }
    [Fact]
    public void ClassInstance215_LinkSidesPointAtTheInstance()
    {
        // A 2.15 class whose internal link joins its own interface In to the Motor child's Power
        // interface.
        var document = New_CAEXDocument(CAEXSchema.CAEX2_15);
        var pump = document.CAEXFile.New_SystemUnitClassLibHierarchy("SUCL").SystemUnitClass.Append("Pump");
        var input = pump.ExternalInterface.Append("In");
        var power = pump.InternalElement.Append("Motor").ExternalInterface.Append("Power");
        var link = pump.InternalLink.Append("L1");
        link.AInterface = input;
        link.BInterface = power;

        var instance = (InternalElementType)pump.CreateClassInstance();
        Assert.True(document.CAEXFile.New_InstanceHierarchy("IH").Insert(instance));
        // After instantiation, side A names the instance's ID with ":In" and resolves to the
        // instance's copy of In, not to the class's interface.
        Assert.Equal(instance.ID + ":In", instance.InternalLink["L1"].RefPartnerSideA);
        Assert.Equal(instance.ExternalInterface["In"], instance.InternalLink["L1"].AInterface);
    }

    [Fact]
    public void AttributeFromType_WithUniqueNameService_IsNamedAfterTheType()
    {
        var document = New_CAEXDocument(CAEXSchema.CAEX3_0);
        var temperature = document.CAEXFile.AttributeTypeLib.Append("ATL").AttributeType.Append("Temperature");
        var element = document.CAEXFile.New_InstanceHierarchy("IH").InternalElement.Append("E");
        // With the name service registered, duplicate attributes are numbered; it is unregistered
        // in finally because the locator is shared.
        UniqueNameService.Register();
        try
        {
            Assert.Equal("Temperature", element.AddAttributeTypeReference(temperature)!.Name);
            // With false, a second attribute of the same type is allowed, and the service names it
            // Temperature_1; a lookup by type path gives Temperature_2.
            Assert.Equal("Temperature_1", element.AddAttributeTypeReference(temperature, false)!.Name);
            Assert.Equal("Temperature_2", element.AddAttributeTypeReference("ATL/Temperature", false)!.Name);
        }
        finally
        {
            UniqueNameService.UnRegister();
        }
    }

    [Fact]
    public void SequenceInsert_OfAnotherKind_GivesTheSequenceMessage()
    {
        var plant = New_CAEXDocument(CAEXSchema.CAEX3_0).CAEXFile.New_InstanceHierarchy("IH").InternalElement.Append("Plant");
        // Going through the non-generic sequence interface lets an external interface be offered
        // to the internal element sequence.
        ICAEXSequence sequence = plant.InternalElement;
        var wrongKind = plant.ExternalInterface.Append("Out");
        // Both Insert and InsertAt reject the wrong kind with an InvalidCastException whose
        // message says the object cannot be inserted.
        Assert.Contains("cannot be inserted", Assert.Throws<InvalidCastException>(() => sequence.Insert(wrongKind, false)).Message);
        Assert.Contains("cannot be inserted", Assert.Throws<InvalidCastException>(() => sequence.InsertAt(0, wrongKind)).Message);
    }
}
