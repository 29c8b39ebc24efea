using System;
using System.IO;
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Schema;

namespace Valberio.Engine.ValberioObjects;

/// <summary>
///     Represents the RefURIAttributeType that is used to link libraries to the QuaviFenInterfaceClassLib::AbstractLinkage class.
/// </summary>
public class RefURIAttributeType : AttributeType
{
    public const string REF_URI_ATTRIBUTE = "refURI";

    public RefURIAttributeType(XElement attributeNode) : base(attributeNode)
    {
    }

    /// <summary>
    ///     Returns the path of the QuaviFen file. ONLY if the URI is a file.
    /// </summary>
    public string FilePath
    {
        get
        {
            if (TheUri == null)
            {
                return "";
            }

            if (TheUri.IsAbsoluteUri)
            {
                if (!IsFile())
                {
                    return "";
                }

                // A '#' at index 0 is not treated as a fragment start, so a path beginning with
                // '#' is returned unchanged.
                var hashIndex = TheUri.LocalPath.IndexOf('#');

                return hashIndex > 0 ? TheUri.LocalPath.Remove(hashIndex) : TheUri.LocalPath;
            }

            // Relative URIs are unescaped and have leading slashes removed, e.g.
            // "/lib/a%20b.valberio#x" gives "lib/a b.valberio#x" before the fragment is cut.
            var path = RelativePath(TheUri);

            var index = path.IndexOf('#');
            return index > 0 ? path.Remove(index) : path;
        }
    }

    /// <summary>
    ///     Returns <value>true</value> if this is a refURI attribute.
    /// </summary>
    public bool IsRefURIAttribute => this.CAEXSchema() != CAEXDocument.CAEXSchema.CAEX2_15 ? QuaviFenBaseAttributeTypeLib.IsRefUri(this) || Name == REF_URI_ATTRIBUTE : Name == REF_URI_ATTRIBUTE;

    /// <summary>
    /// Absolute URIs use the parsed fragment; relative ones split the original string on '#',
    /// because a relative Uri does not expose Fragment.
    /// </summary>
    public string ReferencedNode => IsAbsoluteUri() ? TheUri.Fragment : Fragment();

    /// <summary>
    ///     Returns a URI for this attribute. If the attribute value is null or empty, null is returned.
    /// </summary>
    public Uri TheUri
    {
        // Null for null or empty Value. Otherwise a standard parse is tried first; only
        // unparseable values fall through to the file-based fallback, which may also return null.
        get => string.IsNullOrEmpty(Value) ? null : Uri.TryCreate(Value, UriKind.RelativeOrAbsolute, out var uri) ? uri : TryCreateUri();
        set => Value = value != null ? value.ToString() : "";
    }

    /// <summary>
    ///     Creates a new instance of a RefURIAttributeType.
    /// </summary>
    /// <param name="doc">The CAEXDocument.</param>
    public static RefURIAttributeType Create(CAEXDocument doc)
    {
        var attributeType = doc.Create<AttributeType>();

        attributeType.Name = REF_URI_ATTRIBUTE;

        if (doc.Schema != CAEXDocument.CAEXSchema.CAEX2_15)
        {
            attributeType.RefAttributeType = "QuaviFenBaseAttributeTypeLib/refURI";
        }

        return new RefURIAttributeType(attributeType.Node);
    }

    /// <summary>
    ///     Is the attribute a absolut URI string.
    /// </summary>
    /// <returns>Returns true if the Uri is valide and an absolut URI string.</returns>
    public bool IsAbsoluteUri()
    {
        return TheUri != null && TheUri.IsAbsoluteUri;
    }

    /// <summary>
    ///     Checks if the Uri is to a file.
    /// </summary>
    /// <returns>Returns true if the Uri is valide and is to a file.</returns>
    public bool IsFile()
    {
        // Every relative URI counts as a file.
        return TheUri != null && ((TheUri.IsAbsoluteUri && TheUri.Scheme.Equals("file", StringComparison.InvariantCultureIgnoreCase)) || !TheUri.IsAbsoluteUri);
    }

    public bool UriReferencesAreEqual(string refUri)
    {
        // Compares unescaped forms so "a%20b" and "a b" count as equal; Value must not be null.
        return Uri.UnescapeDataString(refUri) == Uri.UnescapeDataString(Value);
    }

    private static string RelativePath(Uri uri)
    {
        return Uri.UnescapeDataString(uri.OriginalString).TrimStart('/');
    }

    private string Fragment()
    {
        if (TheUri == null || TheUri.IsAbsoluteUri)
        {
            return string.Empty;
        }

        var splitted = TheUri.OriginalString.Split('#');

        // Only the text between the first and second '#' is kept.
        return splitted.Length > 1 ? $"#{splitted[1]}" : string.Empty;
    }

    /// <summary>
    /// Fallback for values Uri.TryCreate rejects; any exception from path or file APIs yields null
    /// rather than propagating.
    /// </summary>
    private Uri TryCreateUri()
    {
        try
        {
            if (Value == null)
            {
                return null;
            }

            // For "dir/file.valberio#Frag", Path.GetExtension returns ".valberio#Frag"; the fragment is cut
            // off so the file-existence check sees "dir/file.valberio".
            var ext = Path.GetExtension(Value);

            if (ext == null)
            {
                return null;
            }

            var i = ext.IndexOf('#');

            string completePath;

            if (i > 0)
            {
                ext = ext.Substring(0, i);

                var dir = Path.GetDirectoryName(Value);

                completePath = Path.GetFileNameWithoutExtension(Value) + ext;

                if (!string.IsNullOrEmpty(dir))
                {
                    completePath = Path.Combine(dir, completePath);
                }
            }
            else
            {
                completePath = Value;
            }

            if (File.Exists(completePath))
            {
                // The returned Uri is built from the full Value, so a fragment present in Value is
                // kept in the result.
                return new Uri("file:///" + Path.GetFullPath(Value));
            }

            // try to make it absolute by using the current opened VALBERIOFile as base
            var valberioFilePath = CAEXDocument.FilePath;

            if (string.IsNullOrEmpty(valberioFilePath))
            {
                return null;
            }

            var baseDirectory = Path.GetDirectoryName(valberioFilePath);

            if (!Directory.Exists(baseDirectory))
            {
                return null;
            }

            completePath = Path.Combine(baseDirectory, completePath);

            if (!File.Exists(completePath))
            {
                return null;
            }

            return new Uri("file:///" + Path.Combine(baseDirectory, Value));
        }
        catch
        {
            return null;
        }
    }
}
