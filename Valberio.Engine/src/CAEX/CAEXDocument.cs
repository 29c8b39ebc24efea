using System.Xml;
using System.Xml.Linq;
using Valberio.Engine.CAEX.Commands;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Schema;
using Valberio.Engine.Services;
using Valberio.Engine.Services.Interfaces;
using Valberio.Engine.ValberioObjects;
using Valberio.Engine.XML;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.CAEX;

/// <summary>
/// A CAEX document: created new, loaded from a file or stream, edited through its
/// <see cref="CAEXFile"/> and saved. The schema (CAEX 2.15 or 3.0) is read from the root's
/// namespace.
/// </summary>
public class CAEXDocument : XDocumentWrapper, IAMLFile
{
    /// <summary>
    /// The CAEX schema versions.
    /// </summary>
    public enum CAEXSchema
    {
        CAEX2_15,
        CAEX3_0,
        Unknown
    }

    private CAEXDocument(XDocument document) : base(document)
    {
        document.AddAnnotation(this);
    }

    /// <summary>
    /// True while a document is being transformed to another schema.
    /// </summary>
    public static bool IsTransformationActive { get; private set; }

    /// <summary>
    /// The per-document change events, raised after the global ones of <see cref="CaexCommand"/>.
    /// </summary>
    public DocumentCommands Commands { get; } = new();

    /// <summary>
    /// The file the document was loaded from or last saved to.
    /// </summary>
    public string FilePath { get; private set; }

    public CAEXSchema Schema => XDocument.Root?.CAEXSchema() ?? CAEXSchema.Unknown;

    /// <summary>
    /// The schema version as written in a CAEX file, "2.15" or "3.0".
    /// </summary>
    public string SchemaVersionString => Schema == CAEXSchema.CAEX3_0 ? "3.0" : "2.15";

    public CAEXFileType CAEXFile => new(XDocument.Root);

    /// <summary>
    /// References are kept up to date only outside a schema transformation.
    /// </summary>
    public bool SupportsAutoUpdate => !IsTransformationActive;

    /// <summary>
    /// The CAEX document that holds the node, null if there is none.
    /// </summary>
    public static CAEXDocument Document(XNode node) => node?.Document?.Annotation<CAEXDocument>();

    /// <summary>
    /// Creates a new document with an empty CAEXFile of the given schema.
    /// </summary>
    public static CAEXDocument New_CAEXDocument(CAEXSchema schema = CAEXSchema.CAEX3_0)
    {
        var manager = SchemaManagerOf(schema);
        var root = manager.CreateElement(null, (manager.Namespace ?? XNamespace.None) + "CAEXFile");
        manager.SetSchemaLocation(root, "");
        return new CAEXDocument(new XDocument(root));
    }

    public static CAEXDocument LoadFromStream(Stream stream, bool leaveOpen = false)
    {
        try
        {
            return new CAEXDocument(XDocument.Load(stream, LoadOptions.SetLineInfo));
        }
        finally
        {
            if (!leaveOpen)
                stream.Dispose();
        }
    }

    public static CAEXDocument LoadFromFile(string filePath)
    {
        using var stream = File.OpenRead(filePath);
        var document = LoadFromStream(stream);
        document.FilePath = Path.GetFullPath(filePath);
        return document;
    }

    /// <summary>
    /// Saves the document; the CAEXFile's FileName becomes the name of the file.
    /// </summary>
    public void SaveToFile(string filePath, bool prettyPrint)
    {
        XDocument.Root?.SetAttributeValue("FileName", Path.GetFileName(filePath));
        XDocument.Save(filePath, prettyPrint ? SaveOptions.None : SaveOptions.DisableFormatting);
        FilePath = Path.GetFullPath(filePath);
    }

    public CAEXObject FindByID(string id, bool resolveAlias = true) =>
        ServiceLocator.QueryService.FindByID(this, id, resolveAlias);

    public CAEXObject FindByPath(string path, bool resolveAlias = true) =>
        ServiceLocator.QueryService.FindByPath(this, path, resolveAlias);

    public ExternalReferenceType ExternalReferenceFromAlias(string alias) =>
        CAEXFile.ExternalReference.FirstOrDefault(e => e.Alias == alias);

    /// <summary>
    /// True when the path is an attribute reference (an instance ID followed by an attribute path).
    /// </summary>
    public bool IsAttributeReference(string path) =>
        Schema == CAEXSchema.CAEX3_0 && path.InstanceIDInAttributeReference(this, out var isReference) != null && isReference;

    /// <summary>
    /// Creates a detached element of the wrapper type <typeparamref name="T"/> in this document's schema.
    /// </summary>
    public T Create<T>() where T : CAEXWrapper
    {
        var root = XDocument.Root;
        var name = root.Name.Namespace + CAEXTypeDictionary.Instance.TagName(typeof(T));
        var element = root.SchemaManager().CreateElement(null, name) ?? new XElement(name);
        return element.CreateCAEXWrapper() as T;
    }

    /// <summary>
    /// A new document that holds this document's content in the target schema's namespace, for a
    /// schema transformer to complete.
    /// </summary>
    public CAEXDocument TransformToSchema(CAEXSchema targetSchema)
    {
        var manager = SchemaManagerOf(targetSchema);
        var root = new XElement(XDocument.Root);
        foreach (var element in root.DescendantsAndSelf().Where(e => e.Name.Namespace == XDocument.Root.Name.Namespace))
            element.Name = (manager.Namespace ?? XNamespace.None) + element.Name.LocalName;
        root.Attributes().Where(a => a.Name.Namespace == "http://www.w3.org/2001/XMLSchema-instance" || a.IsNamespaceDeclaration).Remove();
        manager.SetSchemaVersion(root);
        manager.SetSchemaLocation(root, "");
        IsTransformationActive = true;
        return new CAEXDocument(new XDocument(root)) { FilePath = FilePath };
    }

    private static VALBERIOSchemaManager SchemaManagerOf(CAEXSchema schema) =>
        schema == CAEXSchema.CAEX2_15 ? VALBERIOSchemaManager2_15.Instance : VALBERIOSchemaManager3_0.Instance;

    /// <summary>
    /// Ends the schema transformation begun by <see cref="TransformToSchema"/>.
    /// </summary>
    public void FinalizeSchemaTransformation() => IsTransformationActive = false;

    /// <summary>
    /// Tells every registered service that keeps per-document data that this document is no longer used.
    /// </summary>
    public void Unload()
    {
        foreach (var registry in ServiceLocator.ServicesDictionary.Values.OfType<IXMLDocumentRegistry>().Distinct().ToList())
            registry.RemoveDocument(this);
    }

    public void Dispose()
    {
        Unload();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The change events of one document.
    /// </summary>
    public class DocumentCommands
    {
        public event EventHandler<CAEXElementChangeEventArgs> CAEXElementChanged;

        public event EventHandler<CAEXElementChangeEventArgs> CAEXElementChanging;

        internal void RaiseChange(CAEXElementChangeEventArgs args) => CAEXElementChanged?.Invoke(args.CAEXDocument, args);

        internal void RaiseChanging(CAEXElementChangeEventArgs args) => CAEXElementChanging?.Invoke(args.CAEXDocument, args);
    }
}
