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
    /// Opens the embedded XSD, e.g. "Valberio.Engine.src.Schema.CAEX_ClassModel_V3.0.xsd".
    /// </summary>
    protected static Stream SchemaResource(string schemaFileName) =>
        typeof(VALBERIOSchemaManager).Assembly.GetManifestResourceStream("Valberio.Engine.src.Schema." + schemaFileName);

    /// <summary>
    /// Writes <see cref="XmlSchemaManager.SchemaLocation"/> on the root with the schema file name,
    /// prefixed by folderPath and '/' when one is given. The other xsi location form is removed
    /// and xmlns:xsi is declared when missing.
    /// </summary>
    protected void WriteSchemaLocation(XElement root, string folderPath, string schemaFileName, string namespacePrefix,
        XName otherLocation)
    {
        string file = string.IsNullOrEmpty(folderPath) ? schemaFileName : folderPath.TrimEnd('/') + "/" + schemaFileName;
        if (root.GetPrefixOfNamespace(Xsi) is null) root.SetAttributeValue(XNamespace.Xmlns + "xsi", NsXsi);
        root.Attribute(otherLocation)?.Remove();
        root.SetAttributeValue(SchemaLocation, namespacePrefix + file);
    }
}
