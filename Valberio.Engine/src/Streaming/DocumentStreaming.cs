/*
 * Scans CAEX XML with a forward-only reader and picks out only the elements it needs, without
 * loading the whole document. The streaming methods turn each matching element into a wrapper
 * through the type dictionary. They stop once a predicate accepts an element name; for external
 * references, that is the first library or instance hierarchy element. The versioning methods
 * combine ExternalReference entries with Revision entries found under library elements to decide
 * which referenced files are newer or older than the input file. ReadFromRemote runs before any
 * reader is opened from a URL, because it fills the reader settings with credentials for HTTP
 * sources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Resources.Files;
using Valberio.Engine.Xml;

namespace Valberio.Engine.Streaming
{
    public static class DocumentStreaming
    {
        #region External Reference

        /// <summary>
        /// Reads <see cref="ExternalReferenceType"/>s from the input url.
        /// </summary>
        public static IEnumerable<ExternalReferenceType> ReadExternalReferenceType(string inputUrl)
        {
            // Only references that come before the first library or hierarchy element are
            // returned; later ones are never read.
            return StreamElementWithName(inputUrl, "ExternalReference", CanCloseExternalReferenceStream)
                .Cast<ExternalReferenceType>();
        }

        /// <summary>
        /// Reads <see cref="ExternalReferenceType"/>s from the input IO stream.
        /// </summary>
        public static IEnumerable<ExternalReferenceType> ReadExternalReferenceType(Stream inputStream)
        {
            return StreamElementWithName(inputStream, "ExternalReference", CanCloseExternalReferenceStream)
                .Cast<ExternalReferenceType>();
        }

        #endregion

        #region Streaming methods

        /// <summary>
        /// Streams a specified local XML file from input url or web based xml file containing only the specified term.
        /// </summary>
        public static IEnumerable<ICAEXWrapper> StreamElementWithName(string inputUrl, string elementName,
                                                            Predicate<string> canClose)
        {
            // The results are collected eagerly, so a failure partway through can be turned into
            // an empty result by the catch below.
            var resultElements = new List<ICAEXWrapper>();
            if (string.IsNullOrWhiteSpace(inputUrl)) throw new ArgumentException("'inputUrl' cannot be null or whitespace.", nameof(inputUrl));
            if (string.IsNullOrWhiteSpace(elementName)) throw new ArgumentException("'elementName' cannot be null or whitespace.", nameof(elementName));
			var settings = new XmlReaderSettings();

            // This fails only for strings that are not absolute URIs, so a relative file path
            // gives an empty sequence rather than an exception.
            if (!ReadFromRemote(inputUrl, settings, out _))
            {
                return Array.Empty<ICAEXWrapper>();
            }

            try
            {
                using (var reader = XmlReader.Create(inputUrl, settings))
                {
                    //use a factory to create caex  wrappers
                    CAEXTypeDictionary.Instance.TryGetCreator(elementName, out var create);

                    // MoveToContent puts the reader on the root element and Read steps inside it,
                    // so the root itself is never tested against elementName.
                    reader.MoveToContent();
                    reader.Read();

                    var cancel = false;
                    // The cancel flag is checked before any further element is examined, so the
                    // stopping element and everything after it are never matched.
                    while (!reader.EOF && !cancel)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == elementName)
                            {
                                // ReadFrom consumes the whole matched subtree, so descendants with
                                // the same name are not returned as separate items.
                                var element = XNode.ReadFrom(reader) as XElement;
                                var caexWrapper = create?.Invoke(element);
                                resultElements.Add(caexWrapper);
                                // ReadFrom has moved the reader to the next node: reading again would skip an adjacent match.
                                continue;
                            }
                            else if (canClose != null && canClose(reader.Name))
                            {
                                // Stops at the first non-matching element that the predicate
                                // accepts. Matches collected before it are kept.
                                cancel = true;
                            }
                        }
                        reader.Read();
                    }

                    reader.Close();
                }
            }
            catch
            {
                // Any reader or parse error, even near the end of the file, discards the matches
                // found so far and gives an empty sequence.
                return Array.Empty<ICAEXWrapper>();
            }

            return resultElements;
        }

        /// <summary>
        /// Streams the elements with the specified name from the input IO stream.
        /// </summary>
        public static IEnumerable<ICAEXWrapper> StreamElementWithName(Stream inputStream, string elementName,
                                                            Predicate<string> canClose)
        {
            // In an iterator method, these argument checks run only when enumeration starts, not
            // when the method is called.
            if (inputStream == null) throw new ArgumentNullException(nameof(inputStream));
            if (string.IsNullOrWhiteSpace(elementName)) throw new ArgumentException("'elementName' cannot be null or whitespace.", nameof(elementName));

            // Unlike the URL overload, there is no catch here. Parse errors reach the caller
            // during enumeration, after earlier items have already been yielded.
            using (var reader = XmlReader.Create(inputStream))
            {
                //use a factory to create caex  wrappers
                CAEXTypeDictionary.Instance.TryGetCreator(elementName, out var create);

                reader.MoveToContent();
                reader.Read();

                var cancel = false;
                while (!reader.EOF && !cancel)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == elementName)
                        {
                            var element = XNode.ReadFrom(reader) as XElement;
                            // Between items the reader stays open. If enumeration stops early, the
                            // reader is disposed through the using block.
                            yield return create?.Invoke(element);
                            // ReadFrom has moved the reader to the next node.
                            continue;
                        }
                        else if (canClose?.Invoke(reader.Name) ?? false)
                        {
                            cancel = true;
                        }
                    }
                    reader.Read();
                }

                reader.Close();
            }
        }

        /// <summary>
        /// Returns false only when the string is not an absolute URI. For http or https, it puts a
        /// URL resolver on the settings and leaves localPath as the input. For any other absolute
        /// scheme, such as file, it returns the local path form.
        /// </summary>
        internal static bool ReadFromRemote(string inputUrl, XmlReaderSettings settings, out string localPath)
        {
            localPath = inputUrl;
            if (!Uri.TryCreate(inputUrl, UriKind.Absolute, out var uri))
            {
                return false;
            }

            if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            {
                var userInfo = uri.GetComponents(UriComponents.UserInfo, UriFormat.UriEscaped);
                if (!string.IsNullOrEmpty(userInfo))
                {
                    // Example: the user info "user:p%3Ax" splits into "user" and "p%3Ax", which
                    // gives the password "p:x".
                    var parts = userInfo.Split(':', StringSplitOptions.None);
                    // The parts are split while still escaped, then unescaped, as GetUri escapes them.
                    var userName = Uri.UnescapeDataString(parts[0]);
                    // If there is no colon, or more than one, the password is empty.
                    var password = parts.Length == 2 ? Uri.UnescapeDataString(parts[1]) : "";
                    var credentials = new NetworkCredential(userName, password);
                    settings.XmlResolver = new XmlUrlResolver { Credentials = credentials };
                }
                else
                {
                    // Without user info in the URL, the default credentials of the current
                    // security context are sent.
                    settings.XmlResolver = new XmlUrlResolver { Credentials = CredentialCache.DefaultCredentials };
                }

                return true;
            }

            // Both callers in this class discard this value and open the original string.
            localPath = uri.LocalPath;
            return true;
        }

        private static bool CanCloseExternalReferenceStream(string name)
        {
            // These are exact, case-sensitive matches on the qualified name, so a prefixed library
            // element does not stop the scan.
            return name == "RoleClassLib" || name == "SystemUnitClassLib" || name == "AttributeTypeLib" ||
                   name == "InstanceHierarchy" || name == "InterfaceClassLib";
        }

        #endregion
        #region Versioning

        /// <summary>
        /// Gets the new versions of an QuaviFen file based on an input
        /// url.This function will search the ExternalReference list and
        /// check if the references is an new version and if so return the path
        /// to the valberio file.
        /// </summary>
        /// <param name="inputUrl">The input URL.</param>
        public static IEnumerable<string> NewDocumentVersions(string inputUrl)
        {
            return DocumentVersions(inputUrl, true);
        }

        /// <summary>
        /// Gets the old versions of an QuaviFen file based on an input
        /// url.This function will search the ExternalReference list and 
        /// check if the references is an old version and if so return the path
        /// to the valberio file.
        /// </summary>
        /// <param name="inputUrl">The input URL.</param>
        public static IEnumerable<string> OldDocumentVersions(string inputUrl)
        {
            return DocumentVersions(inputUrl, false);
        }

        /// <summary>
        /// Builds a table keyed by alias, where null means undecided, true means newer and false
        /// means older than the input file. It then returns the paths whose entry equals the
        /// requested direction. Entries start from ExternalReference elements, and Revision
        /// elements inside library elements can override them.
        /// </summary>
        private static IEnumerable<string> DocumentVersions(string inputUrl, bool newVersions)
        {
            // Returns null when the file's metadata has no version string, which turns off version
            // comparison for that file.
            SemanticVersion GetVersion(string url)
            {
                var file = new VALBERIOFileMetaModel(url, VALBERIOFileContentType.LibraryFile);
                return string.IsNullOrEmpty(file.Version) ? null : file.SemanticVersion;
            }

            var settings = new XmlReaderSettings();

            if (!ReadFromRemote(inputUrl, settings, out string _))
            {
                return Array.Empty<string>();
            }

            // A later reference with the same alias overwrites the earlier entry and its path.
            Dictionary<string, bool?> VersionReferenceTable = new Dictionary<string, bool?>();
            Dictionary<string, string> paths = new Dictionary<string, string>();

            // This is also true before any alias has been seen, so a library block that comes
            // before every matching reference is skipped.
            bool StopReading()
            {
                return VersionReferenceTable.Values.All(v => v.HasValue);
            }


            SemanticVersion currentVersion = null;
            // If the input file has no version, every entry stays null unless a Revision sets it.
            currentVersion = GetVersion(inputUrl);

            try
            {
                using (var reader = XmlReader.Create(inputUrl, settings))
                {
                    reader.MoveToContent();
                    reader.Read();

                    while (!reader.EOF)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.Name)
                            {
                                case "ExternalReference":
                                {
                                    var element = XNode.ReadFrom(reader) as XElement;

                                    var erType = (ExternalReferenceType)ReadFromStream("ExternalReference", element);
                                    // A version reference qualifies when its direction flag
                                    // matches the request, or when it carries no version at all.
                                    if (erType.IsVersionReference &&
                                        ((newVersions && erType.IsNewVersionReference) ||
                                         (!newVersions && erType.IsOldVersionReference)
                                        || erType.Version == null))
                                    {
                                        VersionReferenceTable[erType.Alias] = null;
                                        paths[erType.Alias] = erType.Path;

                                        if (currentVersion != null)
                                        {
                                            // Example: with input version 2.0.0, a referenced file
                                            // at 2.1.0 gives true and counts as new, while 1.5.0
                                            // gives false.
                                            var version = GetVersion(erType.Path);

                                            if (version != null)
                                            {
                                                // Equal versions give false, so such a file is
                                                // listed among the old versions.
                                                VersionReferenceTable[erType.Alias] = version > currentVersion;
                                            }
                                        }
                                    }

                                    // ReadFrom has moved the reader to the next node.
                                    continue;
                                }
                                case "SystemUnitClassLib":
                                case "RoleClassLib":
                                case "InterfaceClassLib":
                                case "AttributeTypeLib":
                                {
                                    // This break only leaves the switch. The outer loop still
                                    // reads to the end of the file and steps into this library's
                                    // children.
                                    if (StopReading())
                                        break;

                                    // ReadSubtree keeps the inner scan inside this library
                                    // element. Closing it puts the outer reader on the library's
                                    // end tag.
                                    var sub = reader.ReadSubtree();
                                    // After ReadFrom the sub reader may already stand on the next Revision.
                                    while ((sub.NodeType == XmlNodeType.Element && sub.Name == "Revision") || sub.ReadToFollowing("Revision"))
                                    {
                                        var element = XNode.ReadFrom(sub) as XElement;

                                        var revision = (RevisionType)ReadFromStream("Revision", element);

                                        if (!string.IsNullOrEmpty(revision.NewVersion))
                                        {
                                            var alias = CAEXPathBuilder.AliasFromReference(revision.NewVersion);
                                            // A NewVersion revision marks the alias as newer,
                                            // overriding any version comparison. Aliases with no
                                            // ExternalReference are added to the table but are
                                            // never returned, because the result is drawn from
                                            // paths.
                                            VersionReferenceTable[alias] = true;
                                            // This break leaves only the Revision loop, so the
                                            // rest of this library is skipped.
                                            if (StopReading())
                                                break;
                                        }
                                        else if (!string.IsNullOrEmpty(revision.OldVersion))
                                        {
                                            var alias = CAEXPathBuilder.AliasFromReference(revision.OldVersion);
                                            VersionReferenceTable[alias] = false;
                                            if (StopReading())
                                                break;
                                        }
                                    }

                                    sub.Close();
                                    break;
                                }
                            }
                        }
                        reader.Read();
                    }

                    reader.Close();
                }
            }
            catch
            {
                return Array.Empty<string>();
            }

            // Null entries match neither true nor false, so undecided aliases are left out of both
            // the new and the old results.
            return paths.Where(d => VersionReferenceTable[d.Key] == newVersions).Select(d => d.Value);
        }
        #endregion
	    /// <summary>
	    /// The creator is looked up by the given name rather than by the element's own name, so the
	    /// caller chooses which wrapper type is built.
	    /// </summary>
	    internal static ICAEXWrapper /*Can be null!*/ ReadFromStream(string elementName, XElement element)
	    {
		    CAEXTypeDictionary.Instance.TryGetCreator(elementName, out var create);
		    return create?.Invoke(element);

	    }
    }
}
