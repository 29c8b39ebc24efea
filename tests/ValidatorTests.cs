/*
 * Tests the validator service. One document with planted faults must yield an exact list of
 * findings, and repairing each finding must clear it. Smaller documents check external file
 * references on disk, inside a package container and over FTP, the answers for proposed IDs and
 * names, and the repair option for each kind of finding. xUnit creates a new instance for each
 * test, so each test gets its own temporary directory, deleted in Dispose. The validator is
 * registered globally and unregistered in finally, inside the ServiceLocator collection.
 */
using System.IO.Packaging;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Services;
using Valberio.Engine.Services.Interfaces;
using Valberio.Engine.ValberioObjects;
using Xunit;

namespace Valberio.Engine.Tests;

[Collection("ServiceLocator")]
public class ValidatorTests : IDisposable
{
    /// <summary>
    /// Findings for relative file references carry full paths under this directory, so expected
    /// messages are built with PathOf.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("valberio-validator-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private string PathOf(string name) => Path.Combine(_dir, name);

    /// <summary>
    /// Reduces a finding to a comparable tuple. The element name falls back to the XML local name
    /// when there is no Name attribute, as for CAEXFile or ExternalReference.
    /// </summary>
    private static (ValidationTypeEnum, string, string, string, RepairTypeEnum) Row(ValidationElement f) =>
        (f.ValidationType, f.Element.Attribute("Name")?.Value ?? f.Element.Name.LocalName, f.ValidatedAttribute, f.ValidationInformation, f.AvailableRepairOptions);

    /// <summary>
    /// Single fails the test when a finding is missing or repeated. Element is compared by node
    /// reference.
    /// </summary>
    private static ValidationElement Finding(IEnumerable<IValidationResult> findings, CAEXWrapper element, ValidationTypeEnum type) =>
        findings.Cast<ValidationElement>().Single(f => f.Element == element.Node && f.ValidationType == type);

    /// <summary>
    /// Plant/A (ID shared by B, attributes x and x, interface p, link L to a missing partner), B, C
    /// (no ID); class Pump based on a missing class; an external reference to a missing file; no
    /// SchemaVersion, no QuaviFen version, no source document information.
    /// </summary>
    private static CAEXDocument BrokenDocument()
    {
        var doc = CAEXDocument.New_CAEXDocument();
        var plant = doc.CAEXFile.InstanceHierarchy.Append("Plant");
        var a = plant.InternalElement.Append("A");
        // B takes A's ID, which produces two "not unique ID" findings, one for each element.
        plant.InternalElement.Append("B").ID = a.ID;
        // Setting the attribute to null removes C's ID entirely, which gives an "undefined ID"
        // finding.
        plant.InternalElement.Append("C").Node.SetAttributeValue("ID", null);
        a.Attribute.Append("x");
        // Two sibling attributes named x each get a name finding.
        a.Attribute.Append("x");
        var link = a.InternalLink.Append("L");
        link.RefPartnerSideA = a.ExternalInterface.Append("p").ID;
        // Side B points to an ID that does not exist, which is reported both as an unresolved
        // reference and as a link-level fault.
        link.RefPartnerSideB = "nowhere";
        doc.CAEXFile.SystemUnitClassLib.Append("Lib").SystemUnitClass.Append("Pump").RefBaseClassPath = "Lib/Missing";
        // The relative path is resolved against the folder the document is saved to.
        doc.CAEXFile.New_ExternalReference("missing.valberio", "ext");
        doc.CAEXFile.Node.SetAttributeValue("SchemaVersion", null);
        doc.CAEXFile.SourceDocumentInformation.First().Remove(false);
        return doc;
    }

    [Fact]
    public void ValidateAll_ReportsEachFault_RepairRemovesIt_ValidDocumentYieldsNothing()
    {
        ValidatorService.Register();
        try
        {
            var validator = ServiceLocator.GetService<IValidator>();
            var doc = BrokenDocument();
            // Saving under the temporary directory lets the missing external file be reported with
            // its full path.
            doc.SaveToFile(PathOf("plant.valberio"), true);

            var findings = validator.ValidateAll(doc).Cast<ValidationElement>().ToList();

            const RepairTypeEnum none = RepairTypeEnum.None;
            // The findings come in a fixed order: file metadata, then IDs, names, references, the
            // file check, and finally the link summary. The link appears twice with different
            // repair options.
            Assert.Equal(new[]
            {
                (ValidationTypeEnum.QuaviFenMetaDataValidation, "CAEXFile", "QuaviFenVersion", "undefined QuaviFen version", RepairTypeEnum.CreateQuaviFenVersion),
                (ValidationTypeEnum.QuaviFenMetaDataValidation, "CAEXFile", "SourceDocumentInformation", "undefined source information", RepairTypeEnum.CreateSourceDocumentInformation),
                (ValidationTypeEnum.QuaviFenMetaDataValidation, "CAEXFile", "SchemaVersion", "Undefined schema version", RepairTypeEnum.SetSchemaVersion),
                (ValidationTypeEnum.IDValidation, "A", "ID", "not unique ID", RepairTypeEnum.GenerateUniqueIDForDoubles),
                (ValidationTypeEnum.IDValidation, "B", "ID", "not unique ID", RepairTypeEnum.GenerateUniqueIDForDoubles),
                (ValidationTypeEnum.IDValidation, "C", "ID", "undefined ID", RepairTypeEnum.GenerateUniqueIDWhenEmpty),
                (ValidationTypeEnum.NameValidation, "x", "Name", "Name shall be unique across all siblings", RepairTypeEnum.GenerateUniqueName),
                (ValidationTypeEnum.NameValidation, "x", "Name", "Name shall be unique across all siblings", RepairTypeEnum.GenerateUniqueName),
                (ValidationTypeEnum.IDReferenceValidation, "L", "RefPartnerSideB", "unresolvable ID", RepairTypeEnum.IDReferenceOption | RepairTypeEnum.RemoveElement),
                (ValidationTypeEnum.PathReferenceValidation, "Pump", "RefBaseClassPath", "unresolvable path", RepairTypeEnum.PathReferenceOption),
                (ValidationTypeEnum.FileReferenceValidation, "ExternalReference", "Path", "file not found: " + PathOf("missing.valberio"), none),
                (ValidationTypeEnum.IDReferenceValidation, "L", "RefPartnerSideB", "The Internal Link contains undefined references.", RepairTypeEnum.RemoveElement),
            }, findings.Select(Row));

            // Repair must succeed for every finding that offers an option. The file finding offers
            // none and is skipped.
            Assert.All(findings.Where(f => f.AvailableRepairOptions != none), f => Assert.True(validator.Repair(f)));

            // The repairs removed the broken link, cleared the unresolvable base class path and
            // set the schema version to "3.0".
            Assert.Empty(doc.CAEXFile.InstanceHierarchy.First().InternalElement.First().InternalLink);
            Assert.Null(doc.CAEXFile.SystemUnitClassLib.First().SystemUnitClass.First().RefBaseClassPath);
            Assert.Equal("3.0", doc.CAEXFile.SchemaVersion);
            // Only the missing file remains after repair.
            var left = Assert.Single(validator.ValidateAll(doc).Cast<ValidationElement>());
            Assert.Equal(ValidationTypeEnum.FileReferenceValidation, left.ValidationType);

            // Creating the file, even an empty one, is enough for the reference to resolve.
            File.WriteAllText(PathOf("missing.valberio"), "");
            Assert.Empty(validator.ValidateAll(doc));
        }
        finally
        {
            ValidatorService.UnRegister();
        }
    }

    [Fact]
    public void ValidateAll_WithContainer_ResolvesFileReferencesToItsParts()
    {
        var validator = ValidatorService.Register();
        try
        {
            var doc = CAEXDocument.New_CAEXDocument();
            // This reference points at a package part, relative to the document.
            doc.CAEXFile.New_ExternalReference("lib/lib.valberio", "lib");
            var a = doc.CAEXFile.InstanceHierarchy.Append("Plant").InternalElement.Append("A");
            // Adds two connectors with a RefURI attribute: one names a part written below, the
            // other names a part that does not exist.
            foreach (var (name, uri) in new[] { ("present", "lib/data.bin"), ("absent", "lib/missing.bin") })
            {
                var connector = a.ExternalInterface.Append(name);
                connector.RefBaseClassPath = QuaviFenInterfaceClassLib.ExternalDataConnector;
                var refUri = RefURIAttributeType.Create(doc);
                refUri.Value = uri;
                connector.Attribute.Insert(refUri);
            }
            var package = PathOf("plant.quavifen");
            // Writes an OPC package holding the document, the referenced library and the data
            // part.
            using (var zip = Package.Open(package, FileMode.Create))
            {
                foreach (var (part, text) in new[] { ("plant.valberio", doc.XDocument.ToString()), ("lib/lib.valberio", "<CAEXFile/>"), ("lib/data.bin", "data") })
                {
                    using var writer = new StreamWriter(zip.CreatePart(PackUriHelper.CreatePartUri(new Uri(part, UriKind.Relative)), "application/octet-stream").GetStream());
                    writer.Write(text);
                }
            }

            // Pairs each file finding with the name of the element that holds the checked
            // attribute. A parent without a Name, such as the file root, is labelled
            // ExternalReference.
            IEnumerable<(string, string)> FileFindings(IEnumerable<ValidationElement> findings) => findings
                .Where(f => f.ValidationType == ValidationTypeEnum.FileReferenceValidation)
                .Select(f => (f.Element.Parent!.Attribute("Name")?.Value ?? "ExternalReference", f.ValidationInformation));

            // Without a container none of the three targets exists on disk, so all three are
            // reported.
            Assert.Equal(3, FileFindings(validator.ValidateAll(doc)).Count());
            using var container = new QuaviFenContainer(package);
            // With the container, the library and data.bin resolve as package parts, and only the
            // absent part remains.
            Assert.Equal(new[] { ("absent", "unresolved external File reference") }, FileFindings(validator.ValidateAll(doc, container)));
        }
        finally
        {
            ValidatorService.UnRegister();
        }
    }

    [Fact]
    public void ValidateAll_FtpReferenceThatCannotBeReached_IsAFinding()
    {
        var validator = ValidatorService.Register();
        try
        {
            var doc = CAEXDocument.New_CAEXDocument();
            const string path = "ftp://127.0.0.1:1/missing.valberio"; // nothing listens on this port
            doc.CAEXFile.New_ExternalReference(path, "ftp");

            var finding = Assert.Single(validator.ValidateAll(doc).Cast<ValidationElement>(), f => f.ValidationType == ValidationTypeEnum.FileReferenceValidation);

            // The expected message includes a double space before "to"; the comparison is exact.
            Assert.Equal("can't resolve path reference " + path + "  to an existing file", finding.ValidationInformation);
        }
        finally
        {
            ValidatorService.UnRegister();
        }
    }

    [Fact]
    public void IDAndNameValidation_AnswerForProposedValues()
    {
        var validator = ValidatorService.Register();
        try
        {
            var doc = CAEXDocument.New_CAEXDocument();
            var plant = doc.CAEXFile.InstanceHierarchy.Append("Plant");
            var a = plant.InternalElement.Append("A");
            var b = plant.InternalElement.Append("B");
            // An empty proposed value checks the element's current ID, which is still unique at
            // this point.
            Assert.Equal((true, ""), validator.IDValidation(b, ""));
            b.ID = a.ID;
            // After copying A's ID, the same call reports a duplicate, while a fresh GUID passes.
            Assert.Equal((false, "ID is not unique"), validator.IDValidation(b, ""));
            Assert.Equal((true, ""), validator.IDValidation(b, Guid.NewGuid().ToString()));
            Assert.Throws<ArgumentNullException>(() => validator.IDValidation(null!, "id"));

            a.Attribute.Append("x");
            var y = a.Attribute.Append("y");
            Assert.Equal((false, "Name shall not be empty."), validator.NameValidation(y, ""));
            // An attribute name must not clash with a sibling attribute; an unused name returns
            // null as its message.
            Assert.Equal((false, "Name shall be unique across all siblings."), validator.NameValidation(y, "x"));
            Assert.Equal((true, (string?)null), validator.NameValidation(y, "z"));
            Assert.Equal((true, (string?)null), validator.NameValidation(b, "A")); // instance names may repeat in CAEX 3.0

            var lib = doc.CAEXFile.SystemUnitClassLib.Append("SUCLib");
            doc.CAEXFile.RoleClassLib.Append("RCLib");
            // Library names are compared across library kinds, so a SystemUnitClassLib cannot take
            // a RoleClassLib's name.
            Assert.Equal((false, "All library names shall be unique."), validator.NameValidation(lib, "RCLib"));
            var pump = lib.SystemUnitClass.Append("Pump");
            pump.SystemUnitClass.Append("Motor");
            var size = pump.Attribute.Append("Size");
            // Child classes and attributes of one class share the same sibling name space.
            Assert.Equal((false, "Name shall be unique across all siblings."), validator.NameValidation(size, "Motor"));
        }
        finally
        {
            ValidatorService.UnRegister();
        }
    }

    [Fact]
    public void Repair_AppliesTheOptionOfEachKindOfFinding()
    {
        var validator = ValidatorService.Register();
        try
        {
            var doc = CAEXDocument.New_CAEXDocument();
            var lib = doc.CAEXFile.SystemUnitClassLib.Append("Lib");
            lib.SystemUnitClass.Append("S");
            var twin = lib.SystemUnitClass.Append("U");
            lib.SystemUnitClass.Append("U");
            var plant = doc.CAEXFile.InstanceHierarchy.Append("Plant");
            var removable = plant.InternalElement.Append("A");
            // The alias "ext" is not declared, but Lib/S exists in this document, so the alias can
            // simply be dropped.
            removable.RefBaseSystemUnitPath = "ext@Lib/S";
            var unresolved = plant.InternalElement.Append("B");
            // Neither the alias nor Lib/T resolves, so the path itself is the fault.
            unresolved.RefBaseSystemUnitPath = "other@Lib/T";
            var nameless = plant.InternalElement.Append("C");
            nameless.Node.SetAttributeValue("Name", "");
            var badChars = plant.InternalElement.Append("D");
            // The control character makes the name an invalid XML name.
            badChars.Node.SetAttributeValue("Name", "d\u0001");
            var noID = plant.InternalElement.Append("E");
            noID.Node.SetAttributeValue("ID", null);

            var all = validator.ValidateAll(doc).ToList();
            Assert.Equal(RepairTypeEnum.ChangeRootDocument, Finding(all, unresolved, ValidationTypeEnum.PathReferenceValidation).AvailableRepairOptions);
            Assert.Equal("undefined ID", Finding(all, noID, ValidationTypeEnum.IDValidation).ValidationInformation);
            // Without strict ID checks, an instance element still reports a missing ID as a full
            // finding.
            Assert.Equal("undefined ID", Finding(validator.ValidateAllWithoutStrictID(doc), noID, ValidationTypeEnum.IDValidation).ValidationInformation);
            var classMember = twin.InternalElement.Append("M");
            classMember.Node.SetAttributeValue("ID", null);
            // Inside a class, the same fault is only a warning.
            Assert.Equal("warning:\n undefined ID", Finding(validator.ValidateAllWithoutStrictID(doc), classMember, ValidationTypeEnum.IDValidation).ValidationInformation);

            var aliasFindings = validator.ValidateAliasReferences(doc).ToList();
            Assert.Equal(2, aliasFindings.Count);
            var alias = Finding(aliasFindings, removable, ValidationTypeEnum.MissingAliasReferenceValidation);
            Assert.Equal((RepairTypeEnum.RemoveAlias, "removable alias"), (alias.AvailableRepairOptions, alias.ValidationInformation));
            Assert.Equal(RepairTypeEnum.PathReferenceOption, Finding(aliasFindings, unresolved, ValidationTypeEnum.MissingAliasReferenceValidation).AvailableRepairOptions);
            // Repairing the alias findings strips the resolvable alias and clears the unresolvable
            // path.
            Assert.All(aliasFindings, f => Assert.True(validator.Repair(f)));
            Assert.False(RepairTypeEnum.CheckAliasInExternalReference.HasFlag(RepairTypeEnum.NotRepairable));
            Assert.Equal("Lib/S", removable.RefBaseSystemUnitPath);
            Assert.Null(unresolved.RefBaseSystemUnitPath);

            // These findings come from the list taken before the alias repairs and still apply,
            // because those repairs touched other elements.
            var repairs = new (CAEXWrapper, ValidationTypeEnum, RepairTypeEnum)[]
            {
                (nameless, ValidationTypeEnum.NameValidation, RepairTypeEnum.GenerateNameWhenEmpty),
                (badChars, ValidationTypeEnum.NameValidation, RepairTypeEnum.GenerateXmlName),
                (twin, ValidationTypeEnum.ClassPathValidation, RepairTypeEnum.RenameClassPathForDoubles),
            };
            foreach (var (element, type, option) in repairs)
            {
                var finding = Finding(all, element, type);
                Assert.Equal(option, finding.AvailableRepairOptions);
                Assert.True(validator.Repair(finding));
            }
            // The empty name becomes "_1", the control character is encoded as "_x0001_", and the
            // second class named U is renamed "U_1".
            Assert.Equal(("_1", "d_x0001_", "U_1"), (nameless.Name, badChars.Name, twin.Name));
            // After the repairs no name or class path finding remains.
            Assert.DoesNotContain(validator.ValidateAll(doc).Cast<ValidationElement>(), f => f.ValidationType is ValidationTypeEnum.NameValidation or ValidationTypeEnum.ClassPathValidation);
        }
        finally
        {
            ValidatorService.UnRegister();
        }
    }
}
