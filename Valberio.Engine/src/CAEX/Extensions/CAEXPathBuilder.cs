using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.CAEX.Extensions
{
    /// <summary>
    /// Splits, builds and classifies CAEX reference strings: class paths ("Lib/Class/SubClass"),
    /// alias paths ("alias@Lib/Class"), InternalLink partner references ("ID:InterfaceName" or a
    /// bare interface ID) and attribute references ("ID/Attribute/SubAttribute").
    /// </summary>
    /// <remarks>
    /// Syntax used by every member:
    /// <list type="bullet">
    /// <item>'/' separates the objects of a path, ':' separates an interface from its owner.</item>
    /// <item>An alias ends with the first '@' that comes before any separator, e.g. "alias@Lib/Class".</item>
    /// <item>In CAEX 3.0 (and when no schema is known) a name may be enclosed in brackets to
    /// contain separators: "Lib/[a/b]" has the two names "Lib" and "a/b". In CAEX 2.15 brackets
    /// are ordinary characters.</item>
    /// <item>Object names inside one path part may further be separated by '.', e.g. the CAEX 2.15
    /// qualified name "Motor.Power" (see <see cref="PathPartObjectNames"/>).</item>
    /// </list>
    /// Empty parts are kept, as with <see cref="string.Split(char[])"/>: "Lib/" gives "Lib" and "".
    /// </remarks>
    public static class CAEXPathBuilder
    {
        /// <summary>Separates an alias from the path that follows it.</summary>
        public const char AliasSeparator = '@';

        /// <summary>Separates the objects (hierarchy levels) of a path.</summary>
        public const char ObjectSeparator = '/';

        /// <summary>Separates an interface from the element that owns it.</summary>
        public const char InterfaceSeparator = ':';

        /// <summary>Separates object names inside one path part, e.g. in qualified names.</summary>
        public const char ObjectNameSeparator = '.';

        /// <summary>Starts a bracketed name (CAEX 3.0).</summary>
        public const char OpenBracket = '[';

        /// <summary>Ends a bracketed name (CAEX 3.0).</summary>
        public const char CloseBracket = ']';

        private static readonly char[] PathSeparators = { ObjectSeparator, InterfaceSeparator };

        private static readonly char[] ObjectNameSeparators = { ObjectSeparator, InterfaceSeparator, ObjectNameSeparator };

        #region Path splitting

        /// <summary>
        /// Splits a CAEX path into its names. An alias, if present, is returned as the first item
        /// without its '@'; "alias@Lib/Class" gives "alias", "Lib", "Class".
        /// </summary>
        /// <param name="path">The path; null gives an empty array, "" gives one empty name.</param>
        /// <param name="schema">The CAEX schema that decides whether brackets enclose names.</param>
        /// <param name="keepBrackets">true to keep the brackets around bracketed names (CAEX 3.0).</param>
        public static string[] PathNameArray(string path, CAEXDocument.CAEXSchema schema, bool keepBrackets = false)
        {
            if (path == null)
            {
                return Array.Empty<string>();
            }

            var parts = Split(path, UsesBrackets(schema), keepBrackets, PathSeparators, out var alias);
            if (alias != null)
            {
                parts.Insert(0, alias);
            }

            return parts.ToArray();
        }

        /// <summary>
        /// Extension form of <see cref="PathNameArray(string, CAEXDocument.CAEXSchema, bool)"/>
        /// without brackets.
        /// </summary>
        /// <remarks>
        /// The static three-parameter form stays a plain (non-extension) method, so it can also be
        /// called by its simple name through <c>using static</c>.
        /// </remarks>
        public static string[] PathNameArray(this string path, CAEXDocument.CAEXSchema schema)
        {
            return PathNameArray(path, schema, false);
        }

        /// <summary>
        /// As <see cref="PathNameArray(string, CAEXDocument.CAEXSchema, bool)"/>, but an alias keeps
        /// its separator: "alias@Lib/Class" gives "alias@", "Lib", "Class". Use
        /// <see cref="IsAlias"/> to test the first item.
        /// </summary>
        public static string[] PathNameArrayWithSeparator(this string path, CAEXDocument.CAEXSchema schema)
        {
            if (path == null)
            {
                return Array.Empty<string>();
            }

            var parts = Split(path, UsesBrackets(schema), false, PathSeparators, out var alias);
            if (alias != null)
            {
                parts.Insert(0, alias + AliasSeparator);
            }

            return parts.ToArray();
        }

        /// <summary>
        /// Splits a path or a path part into all the object names it contains, separated by '/',
        /// ':' or '.'. An alias is dropped. For example the CAEX 2.15 qualified attribute name
        /// "Motor.Power.Max" gives "Motor", "Power", "Max".
        /// </summary>
        /// <param name="path">The path or path part; null gives an empty array.</param>
        /// <param name="schema">The CAEX schema that decides whether brackets enclose names.</param>
        /// <param name="keepBrackets">true to keep the brackets around bracketed names (CAEX 3.0).</param>
        public static string[] PathPartObjectNames(this string path, CAEXDocument.CAEXSchema schema, bool keepBrackets = false)
        {
            if (path == null)
            {
                return Array.Empty<string>();
            }

            return Split(path, UsesBrackets(schema), keepBrackets, ObjectNameSeparators, out _).ToArray();
        }

        /// <summary>
        /// Tells whether a path part, as returned by <see cref="PathNameArrayWithSeparator"/>, is an
        /// alias, i.e. ends with '@'.
        /// </summary>
        public static bool IsAlias(this string pathPart)
        {
            return !string.IsNullOrEmpty(pathPart)
                && pathPart.Length > 1
                && pathPart[pathPart.Length - 1] == AliasSeparator;
        }

        #endregion

        #region Alias

        /// <summary>
        /// Gets the alias of a reference: "alias@Lib/Class" gives "alias". Returns an empty string
        /// (never null) when the reference has no alias.
        /// </summary>
        /// <param name="reference">The path or ID reference.</param>
        /// <param name="schema">The schema; null behaves as CAEX 3.0.</param>
        /// <remarks>
        /// Plain (non-extension) form so that it can be called by its simple name through
        /// <c>using static</c> and with a single argument.
        /// </remarks>
        public static string AliasFromReference(string reference, CAEXDocument.CAEXSchema? schema = null)
        {
            var index = AliasSeparatorIndex(reference, UsesBrackets(schema));
            return index < 0 ? string.Empty : reference.Substring(0, index);
        }

        /// <summary>
        /// Extension form of <see cref="AliasFromReference(string, CAEXDocument.CAEXSchema?)"/>.
        /// </summary>
        public static string AliasFromReference(this string reference, CAEXDocument.CAEXSchema schema)
        {
            return AliasFromReference(reference, (CAEXDocument.CAEXSchema?)schema);
        }

        /// <summary>
        /// Removes the alias and its '@' from a reference: "alias@Lib/Class" gives "Lib/Class". A
        /// reference without alias is returned unchanged (null stays null).
        /// </summary>
        /// <param name="reference">The path or ID reference.</param>
        /// <param name="schema">The schema; null behaves as CAEX 3.0.</param>
        public static string RemoveAlias(this string reference, CAEXDocument.CAEXSchema? schema = null)
        {
            var index = AliasSeparatorIndex(reference, UsesBrackets(schema));
            return index < 0 ? reference : reference.Substring(index + 1);
        }

        /// <summary>
        /// Tells whether the reference starts with an alias ("alias@...").
        /// </summary>
        public static bool IsReferenceWithAlias(this string reference, CAEXDocument.CAEXSchema caexSchemaVersion)
        {
            return AliasSeparatorIndex(reference, UsesBrackets(caexSchemaVersion)) >= 0;
        }

        #endregion

        #region InternalLink references

        /// <summary>
        /// Gets the element ID of an InternalLink partner reference. In the form
        /// "IE-ID:InterfaceName" (CAEX 2.15) this is the part before ':'; a value without ':' is a
        /// bare interface ID (CAEX 3.0) and is returned as it is.
        /// </summary>
        /// <param name="reference">The value of RefPartnerSideA or RefPartnerSideB.</param>
        /// <param name="isInterfaceRef">true when the value has no interface name part, so the
        /// returned ID is the ID of the interface itself.</param>
        /// <returns>The ID, or an empty string for a null or empty reference.</returns>
        public static string InternalElementIDInInternalLinkReference(string reference, out bool isInterfaceRef)
        {
            isInterfaceRef = false;
            if (string.IsNullOrEmpty(reference))
            {
                return string.Empty;
            }

            var index = reference.IndexOf(InterfaceSeparator);
            if (index < 0)
            {
                isInterfaceRef = true;
                return reference;
            }

            return reference.Substring(0, index);
        }

        /// <summary>
        /// Gets the interface name of an InternalLink partner reference "IE-ID:InterfaceName", i.e.
        /// the part after ':'. A bare interface ID (no ':') has no name part and gives an empty string.
        /// </summary>
        /// <param name="reference">The value of RefPartnerSideA or RefPartnerSideB.</param>
        /// <param name="isInterfaceRef">true when the value has no interface name part (bare
        /// interface ID).</param>
        public static string ExternalInterfaceNameInInternalLinkReference(this string reference, out bool isInterfaceRef)
        {
            isInterfaceRef = false;
            if (string.IsNullOrEmpty(reference))
            {
                return string.Empty;
            }

            var index = reference.IndexOf(InterfaceSeparator);
            if (index < 0)
            {
                isInterfaceRef = true;
                return string.Empty;
            }

            return reference.Substring(index + 1);
        }

        /// <summary>
        /// Tells whether the InternalLink partner reference has the form "ID:InterfaceName", i.e.
        /// refers to an interface by its owner's ID and its name.
        /// </summary>
        public static bool IsInterfaceReference(this string reference)
        {
            return !string.IsNullOrEmpty(reference) && reference.IndexOf(InterfaceSeparator) >= 0;
        }

        #endregion

        #region Attribute references

        /// <summary>
        /// Gets the instance ID of an attribute reference "ID/Attribute/SubAttribute" (as used in
        /// RefAttributeType of an attribute mirror). An alias stays in front of the ID
        /// ("alias@ID").
        /// </summary>
        /// <param name="reference">The reference value.</param>
        /// <param name="document">The document the reference is used in; gives the schema and the
        /// library names an ID must differ from. May be null.</param>
        /// <param name="isAttributeReference">true when the value is an attribute reference.</param>
        /// <returns>The ID, or an empty string when the value is no attribute reference (e.g. a
        /// class path "AttributeTypeLib/Type").</returns>
        public static string InstanceIDInAttributeReference(this string reference, CAEXDocument document, out bool isAttributeReference)
        {
            isAttributeReference = TrySplitAttributeReference(reference, SchemaOf(document), RootOf(document),
                out var id, out _);
            return id;
        }

        /// <summary>
        /// Gets the attribute path of an attribute reference "ID/Attribute/SubAttribute": the
        /// names after the ID ("Attribute", "SubAttribute").
        /// </summary>
        /// <param name="reference">The reference value.</param>
        /// <param name="document">The document the reference is used in. May be null.</param>
        /// <param name="isAttributeReference">true when the value is an attribute reference.</param>
        /// <returns>The attribute names, or an empty array when the value is no attribute reference.</returns>
        public static string[] AttributePathInAttributeReference(this string reference, CAEXDocument document, out bool isAttributeReference)
        {
            isAttributeReference = TrySplitAttributeReference(reference, SchemaOf(document), RootOf(document),
                out _, out var attributePath);
            return attributePath;
        }

        /// <summary>
        /// Gets the interface ID of an interface attribute reference "InterfaceID/Attribute" (as
        /// used in RoleAttributeName / SystemUnitAttributeName of an AttributeNameMapping).
        /// </summary>
        /// <param name="reference">The reference value; a plain attribute name is no interface
        /// attribute reference.</param>
        /// <param name="document">The document the reference is used in. May be null.</param>
        /// <param name="isValidPath">true when the value is an ID followed by an attribute path.</param>
        /// <returns>The interface ID, or an empty string.</returns>
        public static string ExternalInterfaceIDInAttributeReference(this string reference, CAEXDocument document, out bool isValidPath)
        {
            return InstanceIDInAttributeReference(reference, document, out isValidPath);
        }

        /// <summary>
        /// As <see cref="InstanceIDInAttributeReference"/>, for an element that may not (yet) belong
        /// to a <see cref="CAEXDocument"/>: the schema and library names come from the element's tree.
        /// </summary>
        internal static string InstanceIDInAttributeReference(string reference, XElement context, out bool isAttributeReference)
        {
            var document = context == null ? null : CAEXDocument.Document(context);
            var schema = document != null ? SchemaOf(document) : context?.CAEXSchema();
            var root = document != null ? RootOf(document) : context?.AncestorsAndSelf().LastOrDefault();
            isAttributeReference = TrySplitAttributeReference(reference, schema, root, out var id, out _);
            return id;
        }

        #endregion

        #region ID checks

        /// <summary>
        /// Tells whether the value can be the ID part of an attribute reference: it is not empty,
        /// contains no path separator characters and is not the name of a library of the document
        /// (which would make "Name/Attribute" a class path). An alias in front is ignored.
        /// </summary>
        /// <remarks>Only the form is checked; the ID need not exist in the document.</remarks>
        public static bool IsValidAttributeReferenceID(string id, CAEXDocument document)
        {
            return IsValidID(id, document);
        }

        /// <summary>
        /// Tells whether the value is an ID rather than a path, e.g. the RefBaseSystemUnitPath of an
        /// InternalElement mirror: it is not empty and, after an alias, contains no path separator
        /// characters; with a document it must also differ from the names of its libraries.
        /// </summary>
        /// <remarks>Only the form is checked; the ID need not exist in the document.</remarks>
        public static bool IsValidID(string id, CAEXDocument document = null)
        {
            return IsValidReferenceID(id, SchemaOf(document), RootOf(document));
        }

        /// <summary>
        /// Tells whether the value contains a character that has a meaning in a CAEX path: '/', ':',
        /// '@' and, in CAEX 3.0, '[' and ']'.
        /// </summary>
        public static bool ContainsPathSeparatorChars(string id, CAEXDocument document)
        {
            return ContainsPathSeparatorChars(id, SchemaOf(document));
        }

        #endregion

        #region Path building

        /// <summary>
        /// Writes a name as a path part: in CAEX 3.0 a name that contains a separator ('/', ':',
        /// '@') or that is itself enclosed in brackets is written in brackets, so that
        /// <see cref="PathNameArray(string, CAEXDocument.CAEXSchema, bool)"/> gives it back.
        /// </summary>
        internal static string PathPartOfName(string name, CAEXDocument.CAEXSchema? schema)
        {
            if (string.IsNullOrEmpty(name) || !UsesBrackets(schema))
            {
                return name ?? string.Empty;
            }

            var needsBrackets = name.IndexOf(ObjectSeparator) >= 0
                || name.IndexOf(InterfaceSeparator) >= 0
                || name.IndexOf(AliasSeparator) >= 0
                || (name[0] == OpenBracket && name[name.Length - 1] == CloseBracket);

            return needsBrackets ? OpenBracket + name + CloseBracket : name;
        }

        #endregion

        #region Private helpers

        private static bool UsesBrackets(CAEXDocument.CAEXSchema? schema)
        {
            return schema != CAEXDocument.CAEXSchema.CAEX2_15;
        }

        private static CAEXDocument.CAEXSchema? SchemaOf(CAEXDocument document)
        {
            return document?.XDocument?.Root?.CAEXSchema();
        }

        private static XElement RootOf(CAEXDocument document)
        {
            return document?.XDocument?.Root;
        }

        private static bool ContainsPathSeparatorChars(string id, CAEXDocument.CAEXSchema? schema)
        {
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            if (id.IndexOf(ObjectSeparator) >= 0 || id.IndexOf(InterfaceSeparator) >= 0 || id.IndexOf(AliasSeparator) >= 0)
            {
                return true;
            }

            return UsesBrackets(schema) && (id.IndexOf(OpenBracket) >= 0 || id.IndexOf(CloseBracket) >= 0);
        }

        private static bool IsValidReferenceID(string id, CAEXDocument.CAEXSchema? schema, XElement root)
        {
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            var plainID = RemoveAlias(id, schema);
            if (string.IsNullOrEmpty(plainID) || ContainsPathSeparatorChars(plainID, schema))
            {
                return false;
            }

            return !IsLibraryName(plainID, root);
        }

        private static bool IsLibraryName(string name, XElement root)
        {
            if (root == null)
            {
                return false;
            }

            return root.Elements().Any(e => e.IsLibrary() && e.Attribute("Name")?.Value == name);
        }

        /// <summary>
        /// Splits "ID/Attribute/SubAttribute" (optionally "alias@ID/...") into the ID and the
        /// attribute names. With an alias the ID must have the form of a GUID, because the library
        /// names of the external document are not known here and "alias@Lib/Type" is a class path.
        /// </summary>
        private static bool TrySplitAttributeReference(string reference, CAEXDocument.CAEXSchema? schema, XElement root,
            out string instanceID, out string[] attributePath)
        {
            instanceID = string.Empty;
            attributePath = Array.Empty<string>();
            if (string.IsNullOrEmpty(reference))
            {
                return false;
            }

            var parts = Split(reference, UsesBrackets(schema), false, PathSeparators, out var alias);
            if (parts.Count < 2 || parts.Skip(1).Any(string.IsNullOrEmpty))
            {
                return false;
            }

            var id = parts[0];
            if (alias != null)
            {
                if (!id.IsGUID() || ContainsPathSeparatorChars(id, schema))
                {
                    return false;
                }
            }
            else if (!IsValidReferenceID(id, schema, root))
            {
                return false;
            }

            instanceID = alias != null ? alias + AliasSeparator + id : id;
            attributePath = parts.Skip(1).ToArray();
            return true;
        }

        /// <summary>
        /// The index of the '@' that ends an alias, or -1. The alias must be non-empty and the '@'
        /// must come before any path separator (outside brackets when brackets are used).
        /// </summary>
        private static int AliasSeparatorIndex(string reference, bool brackets)
        {
            if (string.IsNullOrEmpty(reference))
            {
                return -1;
            }

            var depth = 0;
            for (var i = 0; i < reference.Length; i++)
            {
                var c = reference[i];
                if (brackets && c == OpenBracket)
                {
                    depth++;
                }
                else if (brackets && c == CloseBracket && depth > 0)
                {
                    depth--;
                }
                else if (depth == 0)
                {
                    if (c == AliasSeparator)
                    {
                        return i > 0 ? i : -1;
                    }

                    if (c == ObjectSeparator || c == InterfaceSeparator)
                    {
                        return -1;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Splits at the separators outside brackets. The alias (text before the first '@' of the
        /// first part) is returned separately, without '@'.
        /// </summary>
        private static List<string> Split(string path, bool brackets, bool keepBrackets, char[] separators, out string alias)
        {
            alias = null;
            var parts = new List<string>();
            var aliasIndex = AliasSeparatorIndex(path, brackets);
            var start = 0;
            if (aliasIndex >= 0)
            {
                alias = path.Substring(0, aliasIndex);
                start = aliasIndex + 1;
            }

            var current = new StringBuilder();
            var depth = 0;
            for (var i = start; i < path.Length; i++)
            {
                var c = path[i];
                if (brackets && c == OpenBracket)
                {
                    depth++;
                }
                else if (brackets && c == CloseBracket && depth > 0)
                {
                    depth--;
                }
                else if (depth == 0 && Array.IndexOf(separators, c) >= 0)
                {
                    parts.Add(Unbracket(current.ToString(), brackets && !keepBrackets));
                    current.Clear();
                    continue;
                }

                current.Append(c);
            }

            parts.Add(Unbracket(current.ToString(), brackets && !keepBrackets));
            return parts;
        }

        /// <summary>
        /// Removes one pair of brackets that encloses the whole name ("[a/b]" gives "a/b";
        /// "[a]b[c]" is left as it is).
        /// </summary>
        private static string Unbracket(string name, bool removeBrackets)
        {
            if (!removeBrackets || name.Length < 2 || name[0] != OpenBracket || name[name.Length - 1] != CloseBracket)
            {
                return name;
            }

            var depth = 0;
            for (var i = 0; i < name.Length; i++)
            {
                if (name[i] == OpenBracket)
                {
                    depth++;
                }
                else if (name[i] == CloseBracket && depth > 0)
                {
                    depth--;
                    if (depth == 0 && i < name.Length - 1)
                    {
                        return name;
                    }
                }
            }

            return depth == 0 ? name.Substring(1, name.Length - 2) : name;
        }

        #endregion
    }
}
