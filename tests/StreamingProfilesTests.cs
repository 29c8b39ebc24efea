using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Commands;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Services;
using Valberio.Engine.Services.Model;
using Valberio.Engine.Streaming;
using Valberio.Engine.ValberioObjects;
using Valberio.Engine.Xml.Extensions;
using Xunit;
using ContentType = Valberio.Engine.Resources.Files.VALBERIOFileContentType;

namespace Valberio.Engine.Tests;

[Collection("ServiceLocator")]
public class StreamingProfilesTests : IDisposable
{
    private const string Lib = "QuaviFen_Base_RoleClassLib_VALBERIOEd2_";

    private readonly string _dir = Directory.CreateTempSubdirectory("streaming-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Saves the document unindented, so that sibling elements are adjacent in the file.
    /// </summary>
    private string Save(CAEXDocument document, string fileName)
    {
        var path = Path.Combine(_dir, fileName);
        document.SaveToFile(path, false);
        return path;
    }

    [Fact]
    public void Streaming_FindsAllAdjacentElements()
    {
        var document = CAEXDocument.New_CAEXDocument();
        var file = document.CAEXFile;
        foreach (var alias in new[] { "a", "b", "c" })
            file.New_ExternalReference(alias + ".valberio", alias);
        var hierarchy = file.New_InstanceHierarchy("Plant");
        hierarchy.InternalElement.Append("IE1");
        hierarchy.InternalElement.Append("IE2");
        var path = Save(document, "plant.valberio");
        Assert.Contains("/><ExternalReference", File.ReadAllText(path));

        Assert.Equal(["a", "b", "c"], DocumentStreaming.ReadExternalReferenceType(path).Select(e => e.Alias));
        using (var stream = File.OpenRead(path))
            Assert.Equal(["a.valberio", "b.valberio", "c.valberio"],
                DocumentStreaming.ReadExternalReferenceType(stream).Select(e => e.Path).ToArray());

        var elements = DocumentStreaming.StreamElementWithName(path, "InternalElement", null);
        Assert.Equal(["IE1", "IE2"], elements.Cast<InternalElementType>().Select(e => e.Name));
    }

    [Fact]
    public void DocumentVersions_ByFileNameVersionAndByAdjacentRevisions()
    {
        var document = CAEXDocument.New_CAEXDocument();
        var file = document.CAEXFile;
        file.New_ExternalReference(Lib + "1.0.0.valberio", "v100").MakeVersionReference(null);
        file.New_ExternalReference(Lib + "1.2.0.valberio", "v120").MakeVersionReference(null);
        file.New_ExternalReference("next.valberio", "next").MakeVersionReference(true);
        file.New_ExternalReference("previous.valberio", "previous").MakeVersionReference(false);
        file.New_ExternalReference("other.valberio", "other");
        var lib = file.New_RoleClassLibHierarchy("Lib");
        foreach (var (tag, reference) in new[] { ("NewVersion", "next@Lib"), ("OldVersion", "previous@Lib") })
        {
            var revision = lib.New_Revision(new DateTime(2024, 1, 1), "author", false);
            revision.Node.SetStringValue(revision.Node.XName(tag), reference);
        }

        var path = Save(document, Lib + "1.1.0.valberio");

        Assert.Equal([Lib + "1.2.0.valberio", "next.valberio"], DocumentStreaming.NewDocumentVersions(path).Order(StringComparer.Ordinal));
        Assert.Equal([Lib + "1.0.0.valberio", "previous.valberio"], DocumentStreaming.OldDocumentVersions(path).Order(StringComparer.Ordinal));
    }

    /// <summary>
    /// The caller's signing service: the abstract members are the cryptography it supplies.
    /// </summary>
    private class TestSigning : SignatureServiceBase
    {
        public override (string privateKey, string publicKey) GenerateKeys(string passPhrase) => ("private", "public");

        public override XMLSignature ToEnvelopedSignature(string signatureID, string signatureValue, string publicKey)
        {
            var signature = new XMLSignature();
            signature.LoadFromString($"<Signature Id=\"{signatureID}\"><SignatureValue>{signatureValue}</SignatureValue><KeyInfo>{publicKey}</KeyInfo></Signature>");
            return signature;
        }
    }

    [Fact]
    public void SignatureHeader_IsAppendedReadAndLeftOutOfTheCanonicalText()
    {
        var document = CAEXDocument.New_CAEXDocument();
        document.CAEXFile.New_ExternalReference("lib.valberio", "lib");
        var element = document.CAEXFile.New_InstanceHierarchy("Plant").InternalElement.Append("Pump");
        element.RefBaseSystemUnitPath = "lib@Lib/Pump";
        var service = new TestSigning();
        var unsigned = service.CAEXNodeToString(element);
        Assert.DoesNotContain("lib@", unsigned);
        Assert.DoesNotContain("\n", unsigned);

        // Signing: the text is computed with the empty header in place, then the header is filled.
        var (privateKey, publicKey) = service.GenerateKeys("pass");
        var header = element.AppendSignatureHeader();
        Assert.Same(header, element.GetSignatureHeader());
        var signed = service.ComputeSignature(element, privateKey, "pass");
        Assert.DoesNotContain(CAEXSignatureHeader.SignatureAttributeName, signed);
        Assert.Throws<ArgumentNullException>(() => service.CreateSignature(element, privateKey, ""));

        var signature = service.ToEnvelopedSignature("S1", "VALUE", publicKey);
        SetElementValueCmd.SetValue(header, "\n\t" + signature);
        Assert.Equal(signature.ToString(), element.GetXMLSignature().ToString());
        Assert.Equal(signed, service.CAEXNodeToString(element));
        Assert.Same(header, element.AppendSignatureHeader());
        Assert.Equal(signed, service.CAEXNodeToString(element));

        Assert.True(element.DeleteSignature());
        Assert.Null(element.GetXMLSignature());
    }

    private static VALBERIOLibraryServerProfile Profile()
    {
        var profile = new VALBERIOLibraryServerProfile
        {
            ServerName = "localhost", PortNumber = 8443, NetworkProtocol = NetworkProtocolEnum.WebDAV,
            BaseAddress = "/home/%UserName/", UserName = "anna", Password = "secret",
        };
        profile.LibraryData.Add(new VALBERIOLibraryServerDataProfile(ContentType.LibraryFile) { QuaviFenEdition = VALBERIOEditionEnum.Edition1 });
        profile.LibraryData.Add(new VALBERIOLibraryServerDataProfile(ContentType.LibraryFile) { QuaviFenEdition = VALBERIOEditionEnum.Edition2, UserName = "bob" });
        profile.AdministrationData.Add(new VALBERIOLibraryServerDataProfile(ContentType.LibraryCatalog));
        profile.BackupData = new VALBERIOLibraryServerDataProfile(ContentType.BackupData);
        return profile;
    }

    [Fact]
    public void Profile_JsonRoundTrip_KeepsTwoDataProfiles()
    {
        var loaded = VALBERIOLibraryServerProfile.LoadFromString(Profile().Serialize());

        Assert.Equal(("localhost", "localhost", "anna", "secret", NetworkProtocolEnum.WebDAV),
            (loaded.ServerName, loaded.ServiceName, loaded.UserName, loaded.Password, loaded.NetworkProtocol));
        Assert.Equal([(VALBERIOEditionEnum.Edition1, null), (VALBERIOEditionEnum.Edition2, "bob")],
            loaded.LibraryData.Select(d => (d.QuaviFenEdition, d.UserName)));
        Assert.All(loaded.LibraryData, d => Assert.Equal(("Libraries", ContentType.LibraryFile), (d.Folder, d.ContentType)));
        Assert.Equal("Catalogue", loaded.LibraryCatalogData.Folder);
        Assert.Equal("Backups", loaded.BackupData.Folder);

        var path = Path.Combine(_dir, "profile.json");
        File.WriteAllText(path, loaded.Serialize());
        Assert.Equal(loaded.Serialize(), VALBERIOLibraryServerProfile.LoadFromFile(path).Serialize());
    }

    [Fact]
    public void Profile_UriCredentialsAndLogins()
    {
        var profile = Profile();
        var bob = profile.LibraryData[1];

        Assert.Equal("https://bob:secret@localhost:8443/home/bob/Libraries/a.valberio", profile.GetUri(bob, "a.valberio").ToString());
        Assert.Equal("https://anna:secret@localhost:8443/home/anna/Libraries", profile.GetUri(profile.LibraryData[0]).ToString());
        var credentials = profile.Credentials(bob);
        Assert.Equal(("bob", "secret"), (credentials.UserName, credentials.Password));
        Assert.Same(bob, profile.GetData(new VALBERIOLibraryServerDataProfile(ContentType.LibraryFile) { QuaviFenEdition = VALBERIOEditionEnum.Edition2 }));
        // reserved characters in the password stay inside the user information
        profile.Password = "p@ss/w:rd";
        var escaped = profile.GetUri(profile.LibraryData[0]);
        Assert.Equal(("localhost", "anna:p%40ss%2Fw%3Ard"), (escaped?.Host, escaped?.UserInfo));

        for (var i = 0; i < 4; i++)
            profile.LoginFailed();
        Assert.False(profile.CanTryLogin);
        profile.ResetFailedLogins();
        Assert.True(profile.CanTryLogin);
        profile.Block();
        Assert.False(profile.CanTryLogin);
    }

    [Fact]
    public void Backup_NameIsRecognisedAndRestoredToItsProfile()
    {
        var profile = Profile();
        var backup = VALBERIOLibraryServerDataProfile.BackupFileName(Lib + "1.0.0.valberio", ContentType.LibraryFile);

        Assert.Equal("_0_" + Lib + "1.0.0.valberio", backup);
        Assert.Equal(ContentType.LibraryFile, VALBERIOLibraryServerDataProfile.BackupFileType(backup, out var original));
        Assert.Equal(Lib + "1.0.0.valberio", original);
        Assert.Equal(ContentType.LibraryFile, profile.BackupData.ContentTypeFromFile("/x/" + backup));

        Assert.Same(profile.LibraryData[1], profile.RestorationData(backup, out original));
        Assert.Equal(Lib + "1.0.0.valberio", original);
        var catalogBackup = VALBERIOLibraryServerDataProfile.BackupFileName("LibraryDatabase.json", ContentType.LibraryCatalog);
        Assert.Same(profile.LibraryCatalogData, profile.RestorationData(catalogBackup, out _));
        Assert.Equal(ContentType.None, VALBERIOLibraryServerDataProfile.BackupFileType("plain.valberio", out _));
    }

    [Fact]
    public void Streaming_ATagWithoutWrapperClass_Ends()
    {
        var document = CAEXDocument.New_CAEXDocument();
        var element = document.CAEXFile.New_InstanceHierarchy("Plant").InternalElement.Append("IE");
        element.SetAttributeValue("Rpm", "1500");
        element.SetAttributeValue("Load", "3");
        var path = Save(document, "values.valberio");

        using var stream = File.OpenRead(path);
        Assert.Equal([null, null], DocumentStreaming.StreamElementWithName(stream, "Value", null).Take(10));
    }
}
