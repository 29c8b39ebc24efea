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
    /// The sequence that holds the child, null if it is not a child of this file.
    /// </summary>
    public override ICAEXSequence CAEXSequence(ICAEXWrapper caexObject)
    {
        if (caexObject.CAEXParent != this)
            return null;
        return caexObject switch
        {
            ExternalReferenceType => ExternalReference,
            SourceDocumentInformationType => SourceDocumentInformation,
            InstanceHierarchyType => InstanceHierarchy,
            InterfaceClassLibType => InterfaceClassLib,
            RoleClassLibType => RoleClassLib,
            SystemUnitClassLibType => SystemUnitClassLib,
            AttributeTypeLibType => AttributeTypeLib,
            _ => base.CAEXSequence(caexObject)
        };
    }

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
    /// Inserts a copy of the object, with new IDs, under the name; the copy, or null.
    /// </summary>
    public override CAEXWrapper Import(CAEXWrapper caexObject, string name, bool withSubclasses = false) => caexObject switch
    {
        ExternalReferenceType o => ExternalReference.Import(o, name, withSubclasses),
        SourceDocumentInformationType o => SourceDocumentInformation.Import(o, name, withSubclasses),
        InstanceHierarchyType o => InstanceHierarchy.Import(o, name, withSubclasses),
        InterfaceClassLibType o => InterfaceClassLib.Import(o, name, withSubclasses),
        RoleClassLibType o => RoleClassLib.Import(o, name, withSubclasses),
        SystemUnitClassLibType o => SystemUnitClassLib.Import(o, name, withSubclasses),
        AttributeTypeLibType o => AttributeTypeLib.Import(o, name, withSubclasses),
        _ => base.Import(caexObject, name, withSubclasses)
    };

    /// <summary>
    /// Inserts the object before the one of its kind at the position; true if it was inserted.
    /// </summary>
    public override bool Insert(int pos, CAEXWrapper caexObject) => caexObject switch
    {
        ExternalReferenceType o => ExternalReference.InsertAt(pos, o) != null,
        SourceDocumentInformationType o => SourceDocumentInformation.InsertAt(pos, o) != null,
        InstanceHierarchyType o => InstanceHierarchy.InsertAt(pos, o) != null,
        InterfaceClassLibType o => InterfaceClassLib.InsertAt(pos, o) != null,
        RoleClassLibType o => RoleClassLib.InsertAt(pos, o) != null,
        SystemUnitClassLibType o => SystemUnitClassLib.InsertAt(pos, o) != null,
        AttributeTypeLibType o => AttributeTypeLib.InsertAt(pos, o) != null,
        _ => base.Insert(pos, caexObject)
    };

    /// <summary>
    /// The instance hierarchies and libraries, in document order.
    /// </summary>
    public IEnumerator<CAEXObject> GetEnumerator() =>
        (Node?.Elements() ?? []).Where(e => e.IsLibrary()).Select(e => e.CreateCAEXWrapper()).OfType<CAEXObject>().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
