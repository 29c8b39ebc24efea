/*
 * Splits a file name on underscores into producer, domain, library type, extension, edition and
 * version, following the content type given at construction, and can rebuild a file name or an
 * alias from those parts. Setting URL sorts the file into a storage format by its suffix. Parsing
 * happens only in the constructor, while the parts stay settable, so FileNameFromParts and
 * AliasNameFromParts reflect any later edits. IsNewVersion compares two models only if both names
 * were parsed as full library names, and then it requires identical parts apart from a strictly
 * higher version.
 */
using System;
using System.IO;
using System.Text;
using Valberio.Engine.Services.Interfaces;
using Files = Valberio.Engine.Resources.Files;

namespace Valberio.Engine.Services.Model;

public class VALBERIOFileModel
{
    /// <summary>
    /// These are the edition tokens as they appear in file names. The length of VALBERIOEdition1,
    /// 11 characters, is also used to cut an edition out of a name that doesn't follow the full
    /// library pattern.
    /// </summary>
    public const string VALBERIOEdition1 = "VALBERIOEd1";
    public const string VALBERIOEdition2 = "VALBERIOEd2";

    /// <summary>
    /// Set only when AnalyzeFileNameAsLibraryFile finds at least five parts, and never reset;
    /// IsNewVersion refuses to compare models that lack it.
    /// </summary>
    private bool _isConsistentLibtype;
    private string _url;

    public VALBERIOFileModel(string name, VALBERIOFileContentType fileType)
    {
        ContentType = fileType;
        Name        = name;
        // Only the three file kinds below are parsed; for LibraryCatalog, ClassRepository and
        // SignatureData every part stays null.
        switch (ContentType)
        {
            case VALBERIOFileContentType.LibraryFile:
                AnalyzeFileNameAsLibraryFile();
                break;

            case VALBERIOFileContentType.LibraryCollectionFile:
                AnalyzeFileNameAsLibraryCollectionsFile();
                break;

            case VALBERIOFileContentType.ExampleFile:
                AnalyzeFileNameAsExampleFile();
                break;
        }
    }

    /// <summary>
    /// Joins the parts without separators, for example "Prod", "Dom", "Lib", "VALBERIOEd2" give
    /// "ProdDomLibVALBERIOEd2".
    /// </summary>
    public string AliasNameFromParts
    {
        get
        {
            // Extension and Version are left out, so every version of the same library gives the
            // same alias.
            var result = new StringBuilder();
            if (!string.IsNullOrEmpty(Producer))
                result.Append(Producer);
            if (!string.IsNullOrEmpty(Domain))
                result.Append(Domain);
            if (!string.IsNullOrEmpty(LibType))
                result.Append(LibType);
            if (!string.IsNullOrEmpty(Edition))
                result.Append(Edition);
            return result.ToString();
        }
    }

    public VALBERIOFileContentType ContentType { get; }

    public string Domain { get; set; }

    public string Edition { get; set; }

    public string Extension { get; set; }

    /// <summary>
    /// Rebuilds the underscore-joined name in the order Producer, Domain, LibType, Extension,
    /// Edition, Version, skipping empty parts. This is the order in which
    /// AnalyzeFileNameAsLibraryFile reads them; for example, P, D, L, VALBERIOEd2 and 1.0.0 give
    /// "P_D_L_VALBERIOEd2_1.0.0", with no file extension added.
    /// </summary>
    public string FileNameFromParts
    {
        get
        {
            var result            = new StringBuilder();
            bool somethingWasAdded = false;
            if (!string.IsNullOrEmpty(Producer))
            {
                result.Append(Producer);
                somethingWasAdded = true;
            }

            if (!string.IsNullOrEmpty(Domain))
            {
                if (somethingWasAdded)
                    result.Append('_');

                result.Append(Domain);
                somethingWasAdded = true;
            }

            if (!string.IsNullOrEmpty(LibType))
            {
                if (somethingWasAdded)
                    result.Append('_');

                result.Append(LibType);
                somethingWasAdded = true;
            }


            if (!string.IsNullOrEmpty(Extension))
            {
                if (somethingWasAdded)
                    result.Append('_');

                result.Append(Extension);
                somethingWasAdded = true;
            }

            if (!string.IsNullOrEmpty(Edition))
            {
                if (somethingWasAdded)
                    result.Append('_');

                result.Append(Edition);
                somethingWasAdded = true;
            }

            if (!string.IsNullOrEmpty(Version))
            {
                if (somethingWasAdded)
                    result.Append('_');

                result.Append(Version);
            }

            // A separator is written only between non-empty parts, so TrimEnd removes only
            // underscores that a part itself ends with.
            return result.ToString().TrimEnd('_');
        }
    }

    public Files.VALBERIOFileType FileType { get; set; }

    public string LibType { get; set; }

    public string Name { get; set; }

    public string Producer { get; set; }

    public string URL
    {
        get => _url;
        set
        {
            _url = value;
            // For ClassRepository and SignatureData the URL is stored but FileType keeps its
            // previous value, while a LibraryCatalog is always a Catalog whatever its suffix.
            switch (ContentType)
            {
                case VALBERIOFileContentType.ExampleFile:
                case VALBERIOFileContentType.LibraryFile:
                case VALBERIOFileContentType.LibraryCollectionFile:
                    // ".amlx" is checked before ".valberio" to keep container files apart from plain
                    // documents; the checks are case-sensitive and culture-aware.
                    if (_url.EndsWith(".amlx"))
                        FileType = Files.VALBERIOFileType.QuaviFenContainer;
                    else if (_url.EndsWith(".valberio"))
                        FileType = Files.VALBERIOFileType.QuaviFenXMLDocument;
                    else if (_url.EndsWith(".zip"))
                        FileType = Files.VALBERIOFileType.ZipArchive;
                    else
                        FileType = Files.VALBERIOFileType.Unknown;
                    break;
                case VALBERIOFileContentType.LibraryCatalog:
                    FileType = Files.VALBERIOFileType.Catalog;
                    break;
            }
        }
    }

    public string Version { get; set; }

    /// <summary>
    ///     Returns a Version or Null from the Version string, if the format is correct
    /// </summary>
    public System.Version GetVersion()
    {
        // TryParse needs two to four numeric components, so "1.2.3" parses but "1" or "v1.2" give
        // null.
        if (!string.IsNullOrEmpty(Version) && System.Version.TryParse(Version, out System.Version version))
            return version;

        return null;
    }

    public bool IsNewVersion(VALBERIOFileModel oldVersionModel)
    {
        // Both models must have been parsed from a full library file name. This model then counts
        // as newer only if its version parses and compares strictly greater; for example, 1.1.0
        // against 1.0.9 passes, but equal versions do not.
        if (_isConsistentLibtype && oldVersionModel._isConsistentLibtype)
        {
            var newVersion = GetVersion();
            var oldVersion = oldVersionModel.GetVersion();
            if (newVersion == null || oldVersionModel == null || newVersion <= oldVersion)
                return false;

            // A higher version counts only for the same library: producer, domain, library type
            // and edition must match exactly, case included.
            return Producer == oldVersionModel.Producer && Domain  == oldVersionModel.Domain &&
                   LibType  == oldVersionModel.LibType  && Edition == oldVersionModel.Edition;
        }

        return false;
    }

    private void AnalyzeFileNameAsExampleFile()
    {
        // The name is split as given, extension included, and the third part is skipped;
        // "P_D_X_VALBERIOEd2" gives Producer P, Domain D and Edition VALBERIOEd2. Fewer than four
        // parts leave everything null.
        var parts = Name.Split('_');
        var pos   = 0;
        if (parts.Length >= 4)
        {
            Producer = parts[pos++];
            Domain   = parts[pos++];
            pos++;
            Edition = parts[pos++];
        }
    }

    private void AnalyzeFileNameAsLibraryCollectionsFile()
    {
        // Needs at least three parts, read as Producer, Domain and Edition in that order; any
        // extra parts are ignored and the extension is not stripped.
        string[] parts = Name.Split('_');
        int      pos   = 0;

        if (parts.Length >= 3)
        {
            Producer = parts[pos++];
            Domain   = parts[pos++];
            Edition  = parts[pos++];
        }
    }

    public bool IsConsistent
    {
        get
        {
            // Non-library kinds need only producer, domain and edition, while a library file also
            // needs LibType and Version; Extension is never required. Values that are only
            // whitespace count as missing.
            if (ContentType != VALBERIOFileContentType.LibraryFile)
            {
                return !string.IsNullOrWhiteSpace(Producer) && !string.IsNullOrWhiteSpace(Domain) &&
                       !string.IsNullOrWhiteSpace(Edition);
            }

            return !string.IsNullOrWhiteSpace(Producer) && !string.IsNullOrWhiteSpace(Domain) &&
                   !string.IsNullOrWhiteSpace(LibType)  && !string.IsNullOrWhiteSpace(Edition)  &&
                   !string.IsNullOrWhiteSpace(Version);
        }
    }

    private void AnalyzeFileNameAsLibraryFile()
    {
        // Only the text after the last dot is dropped, so "P_D_L_VALBERIOEd2_1.0.0.amlx" keeps its
        // version 1.0.0 intact.
        string[] parts = Path.GetFileNameWithoutExtension(Name).Split('_');

        int pos = 0;

        // Five parts read as Producer, Domain, LibType, Edition, Version, and exactly six put an
        // Extension before Edition, so "P_D_L_X_VALBERIOEd2_2.1" sets Extension X. With seven or
        // more parts, the fourth and fifth become Edition and Version and the rest is ignored.
        if (parts.Length >= 5)
        {
            Producer = parts[pos++];
            Domain   = parts[pos++];
            LibType  = parts[pos++];
            if (parts.Length == 6)
                Extension = parts[pos++];
            Edition               = parts[pos++];
            Version               = parts[pos];
            _isConsistentLibtype = true;
        }
        else
        {
            // no automl file, get Aliasname only
            if (parts.Length != 0)
                Domain = parts[0];
            // Index 0 is treated as not found, and Substring throws if the edition number does not
            // follow the match.
            pos = Name.IndexOf("VALBERIOEd", StringComparison.InvariantCultureIgnoreCase);
            // For "MyLib_VALBERIOEd2.amlx", Domain is MyLib and the match at index 6 gives Edition
            // "VALBERIOEd2", copied with the casing found in the name. Producer, LibType and
            // Version stay null.
            if (pos > 0)
                Edition = Name.Substring(pos, VALBERIOEdition1.Length);
        }
    }
}
