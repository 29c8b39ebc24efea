using System.Reflection;
using System.Xml.Linq;

namespace Valberio.Engine.Schema;

/// <summary>
/// Schema manager of one CAEX version. The schema is read from an XSD embedded in this assembly.
/// </summary>
public abstract class VALBERIOSchemaManager : XmlSchemaManager
{
    protected VALBERIOSchemaManager(Stream schemaStream, XNamespace targetNamespace)
        : base(schemaStream, targetNamespace)
    {
    }

    /// <summary>
    /// Writes this manager's CAEX version to the SchemaVersion attribute of the CAEXFile node. A
    /// null node is ignored.
    /// </summary>
    public abstract void SetSchemaVersion(XElement caexFileNode);

    /// <summary>
    /// Opens the embedded XSD whose manifest name ends with the file name, e.g.
    /// "Valberio.Engine.src.Schema.CAEX_ClassModel_V3.0.xsd".
    /// </summary>
    protected static Stream SchemaResource(string schemaFileName)
    {
        Assembly assembly = typeof(VALBERIOSchemaManager).Assembly;
        string name = assembly.GetManifestResourceNames()
            .FirstOrDefault(n => n.EndsWith("." + schemaFileName, StringComparison.Ordinal));
        return (name is null ? null : assembly.GetManifestResourceStream(name))
               ?? throw new InvalidOperationException(
                   $"The schema '{schemaFileName}' is not embedded in {assembly.GetName().Name}.");
    }

    /// <summary>
    /// Writes <see cref="XmlSchemaManager.SchemaLocation"/> on the root with the schema file name,
    /// prefixed by folderPath when one is given (joined with '/', or with a backslash for a path
    /// written with backslashes only). The other xsi location form is removed and xmlns:xsi is
    /// declared when missing.
    /// </summary>
    protected void WriteSchemaLocation(XElement root, string folderPath, string schemaFileName, string namespacePrefix,
        XName otherLocation)
    {
        ArgumentNullException.ThrowIfNull(root);
        char separator = folderPath?.Contains('\\') == true && !folderPath.Contains('/') ? '\\' : '/';
        string file = string.IsNullOrEmpty(folderPath)
            ? schemaFileName
            : folderPath.TrimEnd('/', '\\') + separator + schemaFileName;
        if (root.GetPrefixOfNamespace(Xsi) is null) root.SetAttributeValue(XNamespace.Xmlns + "xsi", NsXsi);
        root.Attribute(otherLocation)?.Remove();
        root.SetAttributeValue(SchemaLocation, namespacePrefix + file);
    }
}
