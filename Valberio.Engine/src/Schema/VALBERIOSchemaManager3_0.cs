using System.Xml.Linq;

namespace Valberio.Engine.Schema;

/// <summary>
/// Schema manager of CAEX 3.0 (target namespace http://www.dke.de/CAEX).
/// </summary>
public sealed class VALBERIOSchemaManager3_0 : VALBERIOSchemaManager
{
    public const string SchemaFileName = "CAEX_ClassModel_V3.0.xsd";
    public const string SchemaVersion = "3.0";

    /// <summary>
    /// Namespace of the CAEX 3.0 elements.
    /// </summary>
    public static readonly XNamespace CAEXNamespace = "http://www.dke.de/CAEX";

    // Declared after CAEXNamespace: static initializers run in text order.
    public static VALBERIOSchemaManager3_0 Instance { get; } = new();

    private VALBERIOSchemaManager3_0() : base(SchemaResource(SchemaFileName), CAEXNamespace)
    {
    }

    /// <summary>
    /// xsi:schemaLocation; its value is the namespace followed by the schema file.
    /// </summary>
    public override XName SchemaLocation => Xsi + "schemaLocation";

    public override void SetSchemaVersion(XElement caexFileNode)
    {
        caexFileNode?.SetAttributeValue("SchemaVersion", SchemaVersion);
    }

    internal override void SetSchemaLocation(XElement root, string folderPath)
    {
        WriteSchemaLocation(root, folderPath, SchemaFileName, CAEXNamespace.NamespaceName + " ",
            Xsi + "noNamespaceSchemaLocation");
    }
}
