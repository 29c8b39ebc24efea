using System.Collections;
using System.Xml.Linq;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.CAEX;

/// <summary>
/// The root CAEXFile of a document: its external references, source document information (3.0),
/// instance hierarchies and libraries. Enumerating it yields the instance hierarchies and libraries.
/// </summary>
public class CAEXFileType : CAEXBasicObject, IEnumerable<CAEXObject>
{
    public CAEXFileType(XElement caexFileNode) : base(caexFileNode)
    {
    }

    internal static Func<XElement, CAEXFileType> Constructor => n => new CAEXFileType(n);

    public string FileName => GetXAttributeValue("FileName");

    /// <summary>
    /// The SchemaVersion attribute as written in the file ("2.15", "3.0").
    /// </summary>
    public string SchemaVersion => GetXAttributeValue("SchemaVersion");

    public CAEXSequence<ExternalReferenceType> ExternalReference =>
        new(Node, "ExternalReference", ExternalReferenceType.Constructor, () => this);

    /// <summary>
    /// The SourceDocumentInformation elements (CAEX 3.0; empty in 2.15).
    /// </summary>
    public CAEXSequence<SourceDocumentInformationType> SourceDocumentInformation =>
        new(Node, "SourceDocumentInformation", SourceDocumentInformationType.Constructor, () => this);

    public CAEXSequenceOfCAEXObjects<InstanceHierarchyType> InstanceHierarchy =>
        new(Node, "InstanceHierarchy", InstanceHierarchyType.Constructor, () => this);

    public CAEXSequenceOfCAEXObjects<InterfaceClassLibType> InterfaceClassLib =>
        new(Node, "InterfaceClassLib", InterfaceClassLibType.Constructor, () => this);

    public CAEXSequenceOfCAEXObjects<RoleClassLibType> RoleClassLib =>
        new(Node, "RoleClassLib", RoleClassLibType.Constructor, () => this);

    public CAEXSequenceOfCAEXObjects<SystemUnitClassLibType> SystemUnitClassLib =>
        new(Node, "SystemUnitClassLib", SystemUnitClassLibType.Constructor, () => this);

    /// <summary>
    /// The AttributeTypeLib elements (CAEX 3.0; empty in 2.15).
    /// </summary>
    public CAEXSequenceOfCAEXObjects<AttributeTypeLibType> AttributeTypeLib =>
        new(Node, "AttributeTypeLib", AttributeTypeLibType.Constructor, () => this);

    /// <summary>
    /// Inserts the object as the first or last of its kind; true if it was inserted.
    /// </summary>
    public override bool Insert(CAEXWrapper caexObject, bool asFirst = true) => caexObject switch
    {
        ExternalReferenceType o => ExternalReference.Insert(o, asFirst) != null,
        SourceDocumentInformationType o => SourceDocumentInformation.Insert(o, asFirst) != null,
        InstanceHierarchyType o => InstanceHierarchy.Insert(o, asFirst) != null,
        InterfaceClassLibType o => InterfaceClassLib.Insert(o, asFirst) != null,
        RoleClassLibType o => RoleClassLib.Insert(o, asFirst) != null,
        SystemUnitClassLibType o => SystemUnitClassLib.Insert(o, asFirst) != null,
        AttributeTypeLibType o => AttributeTypeLib.Insert(o, asFirst) != null,
        _ => base.Insert(caexObject, asFirst)
    };

    /// <summary>
    /// The instance hierarchies and libraries, in document order.
    /// </summary>
    public IEnumerator<CAEXObject> GetEnumerator() =>
        (Node?.Elements() ?? []).Where(e => e.IsLibrary()).Select(e => e.CreateCAEXWrapper()).OfType<CAEXObject>().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
