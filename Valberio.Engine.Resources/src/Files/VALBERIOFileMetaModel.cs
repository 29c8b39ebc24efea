/*
 * Splits resource file names into producer, domain, library type, extension, edition and version,
 * and builds names and version comparisons back from those parts. The constructor unescapes the
 * path and assigns URL, whose setter derives FileType from the path ending. It then passes the
 * file name to SetFileName, which picks a parser by ContentType. ContentType is fixed before both
 * steps because each of them switches on it. GetLatestVersions uses IsNewVersion to drop
 * superseded entries, and that comparison works only on library files parsed from the full
 * underscore form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Valberio.Engine.Resources.Files
{
    public class VALBERIOFileMetaModel
    {
        public const char SubNameChar = '.';

        public const string VALBERIO_PRODUCER = "QuaviFen";
        /// <summary>
        /// Its length of 11 characters also sets how much text is cut from a path when the edition
        /// is taken from the path.
        /// </summary>
        public const string VALBERIOEdition1 = "VALBERIOEd1";
        public const string VALBERIOEdition2 = "VALBERIOEd2";
        public const string BASE_DOMAIN = "Base";
        public const string AUTOMATIONCOMPONENT_DOMAIN = "AutomationComponent";
        public const string LOGIC_DOMAIN = "Logic";

        /// <summary>
        /// Only the library-file parser sets this to true, and only for a name with at least five
        /// parts. IsNewVersion compares versions only when both models have it set. Nothing resets
        /// it to false.
        /// </summary>
        private bool _isConsistentLibtype;
        private string _url;

        public VALBERIOFileMetaModel(string filePath, VALBERIOFileContentType fileType)
        {
            ContentType = fileType;
            // FilePath is unescaped, so "%20" becomes a space, while URL keeps the string exactly
            // as it was passed.
            FilePath = Uri.UnescapeDataString(filePath);
            // Must come after the ContentType assignment, because the URL setter derives FileType
            // from ContentType.
            URL = filePath;

            // A null or empty path skips parsing and leaves every name part null.
            if (!string.IsNullOrEmpty(FilePath))
            {
                SetFileName(Path.GetFileName(FilePath));
            }
        }

        /// <summary>
        /// Can be called again with another name. Each parser overwrites only the parts it finds,
        /// so parts from an earlier call stay.
        /// </summary>
        public void SetFileName(string fileName)
        {
            FileName = fileName;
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
                default:
                    break;
            }
        }

        private void AnalyzeFileNameAsExampleFile()
        {
            string[] fileNameElements = Path.GetFileNameWithoutExtension(FileName).Split('_');
            int cnt = 0;

            // E.g. "QuaviFen_Base_RoleClassLib_VALBERIOEd2_1.0.0" fills all five parts. With fewer
            // than four parts nothing is set, and parts beyond the fifth are ignored.
            if (fileNameElements.Length >= 4)
            {
                // Producer, Domain, LibType, VALBERIOEd are required elements
                Producer = fileNameElements[cnt++];
                Domain = fileNameElements[cnt++];
                LibType = fileNameElements[cnt++];
                Edition = fileNameElements[cnt++];

                if (cnt < fileNameElements.Length)
                {
                    Version = fileNameElements[cnt++];
                }
            }
        }

        /// <summary>
        /// Parts are joined without separators and dots in Version become underscores, e.g.
        /// "QuaviFenBaseRoleClassLibVALBERIOEd21_0_0".
        /// </summary>
        public string AliasNameFromParts
        {
            get
            {
                // Empty parts are skipped, so a model with no parsed parts gives an empty string.
                // Unlike FileNameFromParts, there is no fallback to the file name.
                var result = new StringBuilder();
                if (!string.IsNullOrEmpty(Producer))
                {
                    result.Append(Producer);
                }
                if (!string.IsNullOrEmpty(Domain))
                {
                    result.Append(Domain);
                }
                if (!string.IsNullOrEmpty(LibType))
                {
                    result.Append(LibType);
                }
                if (!string.IsNullOrEmpty(Extension))
                {
                    result.Append(Extension);
                }
                if (!string.IsNullOrEmpty(Edition))
                {
                    result.Append(Edition);
                }
                if (!string.IsNullOrEmpty(Version))
                {
                    result.Append(Version.Replace('.', '_'));
                }
                return result.ToString();
            }
        }

        public string IdentifyingName
        {
            get
            {
                // Leaves out Extension and Version, so every version of one producer, domain, type
                // and edition gives the same text, e.g. "QuaviFenBaseRoleClassLibVALBERIOEd2".
                // Names that differ only in Extension also collide.
                var result = new StringBuilder();
                if (!string.IsNullOrEmpty(Producer))
                {
                    result.Append(Producer);
                }
                if (!string.IsNullOrEmpty(Domain))
                {
                    result.Append(Domain);
                }
                if (!string.IsNullOrEmpty(LibType))
                {
                    result.Append(LibType);
                }
                if (!string.IsNullOrEmpty(Edition))
                {
                    result.Append(Edition);
                }
                return result.ToString();
            }
        }

        public VALBERIOFileContentType ContentType { get; }

        public string? Domain { get; set; }

        public string? SubDomain
        {
            get
            {
                if (string.IsNullOrEmpty(Domain))
                {
                    return null;
                }

                string[] domains = Domain.Split(SubNameChar);
                // Only a split into exactly two pieces yields a sub-domain: "Base.Sub" gives
                // "Sub", while "Base" and "A.B.C" both return the whole Domain.
                return domains.Length == 2 ? domains[1] : Domain;
            }
        }

        public string? MainDomain
        {
            get
            {
                if (string.IsNullOrEmpty(Domain))
                {
                    return null;
                }

                // Returns the text before the first dot, so "A.B.C" gives "A". Without a dot, the
                // whole Domain is returned.
                return Domain.Split(SubNameChar)[0];
            }
        }

        public string? Edition { get; set; }

        public string? Extension { get; set; }

        public string? FileNameFromParts
        {
            get
            {
                // '_' is written only between parts that are present, and Version keeps its dots,
                // e.g. "QuaviFen_Base_RoleClassLib_VALBERIOEd2_1.0.0". With no parts at all, the
                // last segment of FilePath is returned, extension included.
                var result = new StringBuilder();
                bool isPreviousPart = false;
                if (!string.IsNullOrEmpty(Producer))
                {
                    result.Append(Producer);
                    isPreviousPart = true;
                }
                if (!string.IsNullOrEmpty(Domain))
                {
                    if (isPreviousPart)
                    {
                        result.Append('_');
                    }
                    result.Append(Domain);
                    isPreviousPart = true;
                }
                if (!string.IsNullOrEmpty(LibType))
                {
                    if (isPreviousPart)
                    {
                        result.Append('_');
                    }
                    result.Append(LibType);
                    isPreviousPart = true;
                }
                if (!string.IsNullOrEmpty(Extension))
                {
                    if (isPreviousPart)
                    {
                        result.Append('_');
                    }
                    result.Append(Extension);
                    isPreviousPart = true;
                }
                if (!string.IsNullOrEmpty(Edition))
                {
                    if (isPreviousPart)
                    {
                        result.Append('_');
                    }
                    result.Append(Edition);
                    isPreviousPart = true;
                }
                if (!string.IsNullOrEmpty(Version))
                {
                    if (isPreviousPart)
                    {
                        result.Append('_');
                    }
                    result.Append(Version);
                }

                // remove the last '_'
                if (result.Length > 0)
                {
                    return result.ToString().TrimEnd('_');
                }

                // use file name
                return Path.GetFileName(FilePath);
            }
        }

        public VALBERIOFileType FileType { get; set; }

        public bool IsConsistent
        {
            get
            {
                // Library files also need a Version. Extension is optional for every content type,
                // and whitespace-only parts count as missing.
                if (ContentType == VALBERIOFileContentType.LibraryFile)
                {
                    return !string.IsNullOrWhiteSpace(Producer) && !string.IsNullOrWhiteSpace(Domain) &&
                           !string.IsNullOrWhiteSpace(LibType) && !string.IsNullOrWhiteSpace(Edition) &&
                           !string.IsNullOrWhiteSpace(Version);
                }
                // Collection and example files are checked only for producer, domain and edition.
                return !string.IsNullOrWhiteSpace(Producer) && !string.IsNullOrWhiteSpace(Domain) &&
                       !string.IsNullOrWhiteSpace(Edition);
            }
        }

        public bool IsExtension => !string.IsNullOrEmpty(Extension);

        public string? LibType { get; set; }

        public string? FilePath { get; set; }

        /// <summary>
        /// Lazily yields each document that no other document supersedes according to IsNewVersion.
        /// The inner loop enumerates documents again for every element.
        /// </summary>
        public static IEnumerable<VALBERIOFileMetaModel> GetLatestVersions(IEnumerable<VALBERIOFileMetaModel> documents)
        {
            foreach (VALBERIOFileMetaModel document in documents)
            {
                // check all other documents for new version
                bool wasFound = false;
                foreach (VALBERIOFileMetaModel otherDocument in documents)
                {
                    // This is a reference comparison, so only the same object is skipped. A
                    // separate model with identical parts is still compared.
                    if (otherDocument == document)
                    {
                        continue;
                    }

                    // The comparison is strict, so equal versions never supersede each other: of
                    // 1.0.0, 1.1.0 and 1.1.0, both 1.1.0 entries are returned. Entries that can't
                    // be compared, such as collection files, are always returned.
                    if (otherDocument.IsNewVersion(document))
                    {
                        wasFound = true;
                        break;
                    }
                }
                if (!wasFound)
                {
                    yield return document;
                }
            }
        }

        public string? Producer { get; set; }

        public string URL
        {
            get => _url;
            set
            {
                _url = value;
                // Collection and example files are always Catalog, whatever their ending. Any
                // other content type leaves FileType unchanged.
                switch (ContentType)
                {
                    case VALBERIOFileContentType.LibraryFile:
                        // The checks are case-sensitive, so e.g. ".VALBERIO" gives Unknown.
                        FileType = _url.EndsWith(".amlx") ? VALBERIOFileType.QuaviFenContainer
                            : _url.EndsWith(".valberio") ? VALBERIOFileType.QuaviFenXMLDocument
                            : _url.EndsWith(".zip") ? VALBERIOFileType.ZipArchive
                            : VALBERIOFileType.Unknown;
                        break;
                    case VALBERIOFileContentType.LibraryCollectionFile:
                    case VALBERIOFileContentType.ExampleFile:
                        FileType = VALBERIOFileType.Catalog;
                        break;
                    default:
                        break;
                }
            }
        }

        public string? Alias { get; set; }

        public string? Version { get; set; }

        /// <summary>
        /// Gets a SemanticVersion for the Version property.
        /// </summary>
        public SemanticVersion? SemanticVersion
        {
            get
            {
                // Null when Version is empty or TryParseStrict rejects it. The text is parsed
                // again on every read.
                if (!string.IsNullOrEmpty(Version) && Files.SemanticVersion.TryParseStrict(Version, out SemanticVersion? result))
                {
                    return result;
                }

                return null;
            }
        }

        /// <summary>
        /// Matches the QuaviFen version string exactly: "2.0" needs the first edition, "2.1" and
        /// "2.10" need the second, and anything else, such as "2.1.0", gives false.
        /// </summary>
        public bool IsDocumentEdition(string quaviFenVersion) =>
            quaviFenVersion switch
            {
                "2.0" => Edition == VALBERIOEdition1,
                "2.1" => Edition == VALBERIOEdition2,
                "2.10" => Edition == VALBERIOEdition2,
                _ => false,
            };

        public bool IsNewVersion(VALBERIOFileMetaModel oldVersionModel)
        {
            // Both models must come from full library-file names. The version must be strictly
            // greater, and the other parts must match by case-sensitive ordinal comparison. E.g.
            // "..._RoleClassLib_VALBERIOEd2_1.1.0" is newer than "..._VALBERIOEd2_1.0.0" but not
            // newer than "..._VALBERIOEd1_1.0.0".
            if (_isConsistentLibtype && oldVersionModel._isConsistentLibtype)
            {
                return SemanticVersion is not null &&
                       oldVersionModel is not null &&
                       SemanticVersion > oldVersionModel.SemanticVersion &&
                       Producer == oldVersionModel.Producer &&
                       Domain == oldVersionModel.Domain &&
                       Extension == oldVersionModel.Extension &&
                       LibType == oldVersionModel.LibType &&
                       Edition == oldVersionModel.Edition;
            }

            return false;
        }

        public string? FileName { get; private set; }

        private void AnalyzeFileNameAsLibraryFile()
        {
            // Only the text after the last dot is cut, so "..._1.0.0.valberio" keeps "1.0.0", but
            // a name with no extension, such as "..._1.0.0", leaves "1.0".
            string[] fileNameElements = Path.GetFileNameWithoutExtension(FileName).Split('_');
            int cnt = 0;

            // Expected layout is Producer_Domain_LibType[_Extension]_Edition_Version.
            if (fileNameElements.Length >= 5)
            {
                // Producer, Domain, LibType, VALBERIOEd and version are required elements
                Producer = fileNameElements[cnt++];
                Domain = fileNameElements[cnt++];
                LibType = fileNameElements[cnt++];

                // An Extension is read only when there are exactly six parts. With seven or more,
                // Edition and Version come from the fourth and fifth parts and the rest is
                // ignored.
                if (fileNameElements.Length == 6)
                {
                    Extension = fileNameElements[cnt++];
                }

                Edition = fileNameElements[cnt++];
                Version = fileNameElements[cnt];
                _isConsistentLibtype = true;
                // The full form returns here, so the edition is never looked up in the path.
                return;
            }
            else if (fileNameElements.Length > 0)
            {
                // handle base library files of VALBERIO for short notation
                Domain = fileNameElements[0];
            }

            // Takes the edition ("VALBERIOEd" and its number) from the first "VALBERIOEd" found anywhere in the path,
            // case-insensitive, e.g. ".../VALBERIOEd2/Base.valberio" gives "VALBERIOEd2". A match at index 0 is
            // ignored.
            int valberioEdindex = FilePath.IndexOf("VALBERIOEd", StringComparison.InvariantCultureIgnoreCase);
            if (valberioEdindex > 0)
            {
                // The cut is as long as "VALBERIOEd1", so one character after the match is kept,
                // in the path's own casing: "/valberioed2/" gives "valberioed2". The short form
                // sets no Producer.
                Edition = FilePath.Substring(valberioEdindex, VALBERIOEdition1.Length);
            }
        }

        private void AnalyzeFileNameAsLibraryCollectionsFile()
        {
            // Expected layout is Producer_Domain_Edition[_Version], with no library type. Parts
            // after the fourth are ignored.
            string[] fileNameElements = Path.GetFileNameWithoutExtension(FileName).Split('_');
            int cnt = 0;

            // E.g. "QuaviFen_Base_VALBERIOEd2_1.0.0" gives producer, domain, edition and version.
            // With fewer than three parts nothing is set.
            if (fileNameElements.Length >= 3)
            {
                // Producer, Domain and VALBERIOEd are required elements
                Producer = fileNameElements[cnt++];
                Domain = fileNameElements[cnt++];
                Edition = fileNameElements[cnt++];

                if (fileNameElements.Length >= 4)
                {
                    Version = fileNameElements[cnt++];
                }
            }
        }
    }
}
