using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Valberio.Engine.Resources.Files;

namespace Valberio.Engine.Resources.Catalogue;

public record ClassRepositoryItem(string ClassName,
    string CaexPath,
    string BasePath,
    string LibraryName,
    string LibraryVersion,
    string VALBERIOEdition,
    string? ID = null);

/// <summary>
/// A <see cref="PublicLibraryCatalog"/> contains all publicly provided VALBERIO Base Libraries.
/// </summary>
public class PublicLibraryCatalog : IJsonOnDeserialized
{
    /// <summary>
    /// A collection of <see cref="LibraryType"/>s containing all supported VALBERIO library types 
    /// </summary>
    [JsonPropertyName("Libraries")]
    public List<LibraryType> LibraryTypes { get; set; } = [];

    /// <inheritdoc />
    void IJsonOnDeserialized.OnDeserialized()
    {
        // Runs once System.Text.Json has filled the catalogue; it links each version to its owning
        // library, fills in missing keys and editions, and turns single download links into lists.
        foreach (LibraryType libraryType in LibraryTypes)
        {
            foreach (Library library in libraryType.Libraries)
            {
                foreach (var libraryVersion in library.Versions)
                {
                    // Runs before Library is set, so anything in the revision chain that reads
                    // RelatedLibraryVersion.Library must wait until this pass has finished.
                    libraryVersion.OnDeserialized();
                    libraryVersion.Library = library;
                    // A version without its own key falls back to the catalogue-wide key; an empty
                    // string counts as missing too.
                    if (string.IsNullOrEmpty(libraryVersion.PublicKey))
                    {
                        libraryVersion.PublicKey = PublicKey;
                    }

                    // Old LibraryDatabases didn't have an VALBERIO Version. First Editions are installed with version 2.15, 
                    // second Editions with version 3.0
                    if (string.IsNullOrEmpty(libraryVersion.VALBERIOEdition))
                    {
                        // Any CAEX version other than "2.15" or "3.0" leaves VALBERIOEdition empty.
                        switch (libraryVersion.CAEXVersion)
                        {
                            case "2.15":
                                libraryVersion.VALBERIOEdition = "VALBERIOEd1";
                                break;
                            case "3.0":
                                libraryVersion.VALBERIOEdition = "VALBERIOEd2";
                                break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gets the published library version with the specified version number or, if it is not listed,
    /// the highest version for the specified CAEX version.
    /// </summary>
    public LibraryVersion? GetPublishedLibraryVersion(string libraryName, string libraryVersion, string libraryType, string CAEXVersion)
    {
        var libType = this[libraryType];
        if (libType is null)
        {
            return null;
        }

        var library = libType[libraryName];
        if (library is null)
        {
            return null;
        }

        // Pads a short version to three parts so it matches the stored form, e.g. "2" becomes
        // "2.0.0" and "2.1" becomes "2.1.0"; a version with three or more parts is left as it is.
        for (int partCount = libraryVersion.Split('.').Length; partCount < 3; partCount++)
        {
            libraryVersion += ".0";
        }

        // The CAEX version must match exactly here; only the fallback normalises it through
        // IsCaexVersion.
        return library[libraryVersion, CAEXVersion] ?? library.HighestVersion(CAEXVersion);
    }

    /// <summary> 
    /// A <see cref="LibraryType"/> contains all VALBERIO libraries of one specific type. For example all public
    /// VALBERIO Standard Libraries.
    /// </summary>
    public class LibraryType
    {
        public string CAEXType { get; set; } = null!;
        public List<Library> Libraries { get; set; } = [];

        /// <summary>
        /// Returns null when no library has this name, even though the return type is not nullable;
        /// callers check for null.
        /// </summary>
        public Library this[string name] => Libraries.FirstOrDefault(l => l.Name == name);

        /// <summary>
        /// Adds the library when it is missing, so a name never appears twice through this path.
        /// </summary>
        public Library GetOrCreate(string name)
        {
            Library library = this[name];
            if (library is null)
            {
                library = new Library
                {
                    Name = name
                };
                Libraries.Add(library);
            }

            return library;
        }
    }

    /// <summary>
    /// A <see cref="Library"/> contains all versions of one specific VALBERIO Library.
    /// </summary>
    public class Library
    {
        /// <summary>
        /// Gets the library versions
        /// </summary>
        public List<LibraryVersion> Versions { get; set; } = [];

        /// <summary>
        /// Gets the library name
        /// </summary>
        public string Name { get; set; } = null!;

        /// <summary>
        /// Maps a spelling such as "CAEX3_0" or "3.0" to "3.0", and likewise for 2.15. Any other
        /// value is returned unchanged.
        /// </summary>
        internal static string FormatCAEXVersionString(string caexVersion)
        {
            if (caexVersion.EndsWith("3.0") || caexVersion.EndsWith("3_0"))
                return "3.0";
            if (caexVersion.EndsWith("2.15") || caexVersion.EndsWith("2_15"))
                return "2.15";
            return caexVersion;
        }

        public LibraryVersion? HighestVersion(string caexVersion)
        {
            // The comparison in the Aggregate call keeps i2 when the versions are equal, so among
            // equal versions the last one listed wins.
            var semverLibraries = Versions.Where(v => v.IsCaexVersion(caexVersion)).ToList();

            if (semverLibraries.Count == 0) return null;
            if (semverLibraries.Count == 1) return semverLibraries[0];

            return semverLibraries.Aggregate((i1, i2) => i1.SemanticVersion > i2.SemanticVersion ? i1 : i2);
        }

        /// <summary>
        /// Compares both strings exactly, without padding or normalising either of them.
        /// </summary>
        public LibraryVersion? this[string libVersion, string caexVersion] =>
            Versions.FirstOrDefault(l => l.Version == libVersion && l.CAEXVersion == caexVersion);
    }

    public class LibraryVersion : ISignedLibraryVersion
    {
        public string Version { get; set; }
        public string CAEXVersion { get; set; }
        public string VALBERIOEdition { get; set; }
        public bool IsArchived { get; set; }
        [Obsolete("Links are saved in the DownloadLinks Collection")]
        public string DownloadLink { get; set; }
        /// <summary>
        /// If different download links are available, e.g. if a stable version can be manually validated to be unchanged this can be written to the Download links
        /// </summary>
        public List<string> DownloadLinks { get; set; } = [];
        [XmlIgnore]
        [JsonIgnore]
        public IEnumerable<(string link, ISignedLibraryVersion entryData)> AllDownloadLinks

        {
            get
            {
                // Collects links from this version first and then from each revision in the chain,
                // pairing every link with the entry that holds it.
                IEnumerable<(string link, ISignedLibraryVersion entryData)> links = this.GetLinks();

                var currentRevision = Revision;

                while (currentRevision != null)
                {
                    links = links.Concat(currentRevision.GetLinks());
                    currentRevision = currentRevision.Revision;
                }

                return links;
            }
        }

        public string Description { get; set; }
        public string Sources { get; set; }
        public string Signature { get; set; }
        public string PublicKey { get; set; }
        /// <summary>
        /// Chain of revisions of this library version.
        /// </summary>
        public LibraryRevision? Revision { get; set; }

        /// <summary>
        /// Returns the version as <see cref="Version"/> which can be used to compare two library versions to each other.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public System.Version NetVersion => this.SemanticVersion.Version;

        /// <summary>
        /// Returns the version as <see cref="SemanticVersion"/> which can be used to compare two library versions to each other.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public SemanticVersion SemanticVersion
        {
            get
            {
                // Reading this property can change Version: a single-part value such as "3" is
                // stored back as "3.0" before parsing.
                if (Version.Split('.', '-').Length < 2)
                    Version += ".0";

                // A version that fails strict parsing is treated as 1.0.0, so in HighestVersion it
                // ranks the same as a real 1.0.0.
                if (!SemanticVersion.TryParseStrict(Version, out var semver))
                    return new SemanticVersion("1.0.0");

                return semver;
            }
        }

        /// <summary>
        /// Adds the specified fileName to the source collection. 
        /// </summary>
        /// <param name="fileName"></param>
        public void AddSource(string fileName)
        {
            // With no earlier sources, fileName becomes the whole list, and the duplicate check
            // below then returns early.
            if (string.IsNullOrEmpty(Sources))
                Sources = fileName;

            var sources = Sources.Split(';').ToList();

            if (sources.Any(s => s == fileName))
                return;

            sources.Add(fileName);

            Sources = string.Join(";", sources);
        }

        /// <summary>
        /// A pointer to the library this version belongs to.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public Library Library { get; set; }

        /// <inheritdoc />
        internal void OnDeserialized()
        {
            // Moves the old single DownloadLink into DownloadLinks before the revisions are
            // processed.
            this.TransformLink();

            if(Revision != null)
                Revision.OnDeserialized(this);
        }

        public bool IsCaexVersion(string caexVersion)
        {
            // The stored CAEXVersion is compared as it is, and only the argument is normalised.
            return this.CAEXVersion == Library.FormatCAEXVersionString(caexVersion);
        }
    }

    public class LibraryRevision : ISignedLibraryVersion
    {
        /// <summary>
        /// Optional; DownloadLink for the revision itself
        /// </summary>
        [Obsolete("Links are saved in the DownloadLinks Collection")]
        public string DownloadLink { get; set; }

        /// <summary>
        /// If different download links are available, e.g. if a stable version can be manually validated to be unchanged this can be written to the Download links
        /// </summary>
        public List<string> DownloadLinks { get; set; }

        /// <summary>
        /// Signature of the Revision
        /// </summary>
        public string Signature { get; set; }

        /// <summary>
        /// The next Revision  
        /// </summary>
        public LibraryRevision? Revision { get; set; }

        [XmlIgnore, JsonIgnore]
        public LibraryVersion RelatedLibraryVersion { get; set; }

        /// <inheritdoc />
        internal void OnDeserialized(LibraryVersion libVersion)
        {
            this.TransformLink();
            RelatedLibraryVersion = libVersion;

            // Every revision in the chain points back to the same version, not to the revision
            // before it.
            Revision?.OnDeserialized(libVersion);
        }
    }

    /// <summary>
    /// The <see cref="FileName"/> where the <see cref="PublicLibraryCatalog"/> is stored.
    /// </summary>
    public static string FileName => "LibraryDatabase.json";

    public LibraryType? this[string caexTagName] =>
        LibraryTypes.FirstOrDefault(l => l.CAEXType == caexTagName);

    public bool IsArchived(string libraryName, string libraryVersion, string edition)
    {
        foreach (var libType in LibraryTypes)
        {
            foreach (var lib in libType.Libraries)
            {
                // Finds a match only when name, version and edition are all equal; the CAEX type
                // is not checked.
                if (lib.Name == libraryName &&
                    (lib.Versions.FirstOrDefault(v => v.Version == libraryVersion && v.VALBERIOEdition == edition)?.IsArchived ?? false))
                    return true;
            }
        }

        return false;
    }

    public LibraryType GetOrCreate(string caexTagName)
    {
        var libraryType = this[caexTagName];
        if (libraryType is null)
        {
            libraryType = new LibraryType { CAEXType = caexTagName };
            LibraryTypes.Add(libraryType);
        }

        return libraryType;
    }

    public Library? this[string caexTagName, string libraryName] =>
        this[caexTagName]?[libraryName];

    /// <summary>
    /// Gets the public key of the whole repository used to sign the library files.
    /// </summary>
    public string PublicKey { get; set; }


    public bool LibraryVersionIsListed(string tagName, string libraryName, string version, string caexVersion)
    {
        var libType = this[tagName];
        if (libType is null)
        {
            return false;
        }

        var library = libType[libraryName];
        if (library is null)
        {
            return false;
        }

        return library[version, caexVersion] is not null;
    }

    public LibraryVersion? LibVersion(string tagName, string libraryName, string version, string caexVersion)
    {
        var libType = this[tagName];

        if (libType is null)
            return null;

        var library = libType[libraryName];
        if (library is null)
        {
            return null;
        }

        return library[version, caexVersion];
    }


    /// <summary>
    /// Returns null when the type is unknown, but an empty list when the library is unknown. An
    /// empty caexVersion returns the live Versions list rather than a copy.
    /// </summary>
    public List<LibraryVersion>? LibVersions(string tagName, string libraryName, string caexVersion)
    {
        var libType = this[tagName];

        if (libType is null)
            return null;

        var library = libType[libraryName];

        if (library != null)
        {
            if (string.IsNullOrEmpty(caexVersion))
            { 
                return library.Versions;
            }
            else
            {
                return library.Versions.Where(v => v.IsCaexVersion(caexVersion)).ToList();
            }
        }

        return new();
    }

    public List<Library>? Libraries(string tagName)
    {
        var libType = this[tagName];

        return libType?.Libraries;
    }

    public void Save(string filePath)
    {
        var serializerOptions = new JsonSerializerOptions { WriteIndented = true };
        var jsonString = JsonSerializer.Serialize(this, serializerOptions);

        File.WriteAllText(filePath, jsonString);
    }

    public Stream SerializeToStream()
    {
        var serializerOptions = new JsonSerializerOptions { WriteIndented = true };
        var jsonString = JsonSerializer.Serialize(this, serializerOptions);
        var stream = new MemoryStream();
        // The writer is left open on purpose, because disposing it would also close the stream
        // being returned.
        var writer = new StreamWriter(stream);
        writer.Write(jsonString);
        writer.Flush();
        // Rewinds the stream so the caller reads from the beginning.
        stream.Position = 0;
        return stream;
    }
}

public static class SignedLibraryVersionExtensions
{
    internal static IEnumerable<(string link, ISignedLibraryVersion entryData)> GetLinks(this ISignedLibraryVersion signedLibraryVersion)
    { 
        // A null or empty DownloadLinks list gives an empty sequence.
        return signedLibraryVersion.DownloadLinks?.Any() != true ? [] :
            signedLibraryVersion.DownloadLinks.Select(l => (l, signedLibraryVersion));
    }

    public static void AddDownloadLink(this ISignedLibraryVersion signedLibraryVersion, string linkAddress)
    {
        if (string.IsNullOrEmpty(linkAddress))
            return;

        // Creates the list when it is null; empty links and duplicates are ignored.
        var links = signedLibraryVersion.DownloadLinks ?? (signedLibraryVersion.DownloadLinks = new List<string>());

        if (!links.Contains(linkAddress))
        {
            links.Add(linkAddress);
        }
    }

    /// <summary>
    /// Converts old Single Link and Download Links to a collection
    /// </summary>
    /// <param name="signedLibraryVersion"></param>
    [Obsolete("only used internal for version transformation")]
    internal static void TransformLink(this ISignedLibraryVersion signedLibraryVersion)
    {
        // Clears the old field once its value has been moved, so a later save writes only the
        // list.
        if (!string.IsNullOrEmpty(signedLibraryVersion.DownloadLink))
        {
            signedLibraryVersion.AddDownloadLink(signedLibraryVersion.DownloadLink);
            signedLibraryVersion.DownloadLink = null;
        }
        else if (signedLibraryVersion.DownloadLinks == null)
        {
            signedLibraryVersion.DownloadLinks = new List<string>();
        }
    }

    /// <summary>
    /// Appends to the end of the chain, not right after this entry. The new revision points back to
    /// the version at the root of the chain.
    /// </summary>
    public static ISignedLibraryVersion AddRevision(this ISignedLibraryVersion signedLibraryVersion, string signature)
    {
        var lastRevision = signedLibraryVersion.LastRevision();

        lastRevision.Revision = new PublicLibraryCatalog.LibraryRevision()
        {
            Signature = signature,
            RelatedLibraryVersion = signedLibraryVersion as PublicLibraryCatalog.LibraryVersion ?? 
                           (signedLibraryVersion as PublicLibraryCatalog.LibraryRevision).RelatedLibraryVersion,
        };

        return lastRevision.Revision;
    }

    public static ISignedLibraryVersion AddRevision(this ISignedLibraryVersion signedLibraryVersion, PublicLibraryCatalog.LibraryRevision revision)
    {
        var lastRevision = signedLibraryVersion.LastRevision();

        // Cuts off any chain the passed revision already carried, so it becomes the new tail.
        lastRevision.Revision = revision;
        revision.Revision = null;
        revision.RelatedLibraryVersion = signedLibraryVersion as PublicLibraryCatalog.LibraryVersion ??
                                         (signedLibraryVersion as PublicLibraryCatalog.LibraryRevision).RelatedLibraryVersion;

        return lastRevision.Revision;
    }

    /// <summary>
    /// returns the description of a library version.
    /// If revision is passed along the description of the related version is returned.
    /// </summary>
    /// <param name="signedLibraryVersion"></param>
    /// <returns></returns>
    public static string Description(this ISignedLibraryVersion signedLibraryVersion)
    {
        PublicLibraryCatalog.LibraryVersion? libraryVersion = signedLibraryVersion as PublicLibraryCatalog.LibraryVersion;

        if (libraryVersion is not null)
        {
            return libraryVersion.Description;
        }
        if (signedLibraryVersion is PublicLibraryCatalog.LibraryRevision revision)
        {
            return revision.RelatedLibraryVersion.Description();
        }

        return string.Empty;
    }

    public static string LibraryName(this ISignedLibraryVersion signedLibraryVersion)
    {
        PublicLibraryCatalog.LibraryVersion? libraryVersion = signedLibraryVersion as PublicLibraryCatalog.LibraryVersion;

        if (libraryVersion is not null)
        {
            return libraryVersion.Library.Name;
        }
        if (signedLibraryVersion is PublicLibraryCatalog.LibraryRevision revision)
        {
            return revision.RelatedLibraryVersion.LibraryName();
        }

        return "";
    }

    public static void SetDescription(this ISignedLibraryVersion signedLibraryVersion, string description)
    {
        PublicLibraryCatalog.LibraryVersion? libraryVersion = signedLibraryVersion as PublicLibraryCatalog.LibraryVersion;

        if (libraryVersion is not null)
        {
            libraryVersion.Description = description;
        }
        // A plain if is used here, not else-if; the two casts cannot both succeed, so only one
        // branch ever runs.
        if (signedLibraryVersion is PublicLibraryCatalog.LibraryRevision revision)
        {
            revision.RelatedLibraryVersion.SetDescription(description);
        }
    }

    /// <summary>
    /// returns the verion of a library version.
    /// If revision is passed along the version of the related library version is returned.
    /// </summary>
    /// <param name="signedLibraryVersion"></param>
    /// <returns></returns>
    public static string Version(this ISignedLibraryVersion signedLibraryVersion)
    {
        PublicLibraryCatalog.LibraryVersion? libraryVersion = signedLibraryVersion as PublicLibraryCatalog.LibraryVersion;

        if (libraryVersion is not null)
        {
            return libraryVersion.Version;
        }
        if (signedLibraryVersion is PublicLibraryCatalog.LibraryRevision revision)
        {
            return revision.RelatedLibraryVersion.Version();
        }

        return string.Empty;
    }

    /// <summary>
    /// Walks the chain recursively and returns the entry itself when it has no revision.
    /// </summary>
    private static ISignedLibraryVersion LastRevision(this ISignedLibraryVersion signedLibraryVersion)
    {
        return signedLibraryVersion.Revision is null ? 
            signedLibraryVersion : 
            signedLibraryVersion.Revision.LastRevision();
    }
}
