/*
 * Schema manager for CAEX 2.15. One shared instance loads the embedded 2.15 XSD with no target
 * namespace, stamps the version onto a CAEXFile node and writes the schema location.
 */
using System.Xml.Linq;

namespace Valberio.Engine.Schema;

/// <summary>
/// Schema manager of CAEX 2.15 (no target namespace).
/// </summary>
public sealed class VALBERIOSchemaManager2_15 : VALBERIOSchemaManager
{
    public const string SchemaFileName = "CAEX_ClassModel_V2.15.xsd";
    public const string SchemaVersion = "2.15";

    public static VALBERIOSchemaManager2_15 Instance { get; } = new();

    private VALBERIOSchemaManager2_15() : base(SchemaResource(SchemaFileName), XNamespace.None)
    {
    }

    /// <summary>
    /// xsi:noNamespaceSchemaLocation.
    /// </summary>
    public override XName SchemaLocation => Xsi + "noNamespaceSchemaLocation";

    public override void SetSchemaVersion(XElement caexFileNode)
    {
        caexFileNode?.SetAttributeValue("SchemaVersion", SchemaVersion);
    }

    internal override void SetSchemaLocation(XElement root, string folderPath)
    {
        // No namespace goes before the file name, and any xsi:schemaLocation attribute is removed.
        WriteSchemaLocation(root, folderPath, SchemaFileName, "", Xsi + "schemaLocation");
    }
}
