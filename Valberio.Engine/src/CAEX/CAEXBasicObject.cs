using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Xml.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Valberio.Engine.CAEX;

/// <summary>
/// Class that implements the group of attributes and elements
/// that are assigned to Engineering Information, Reference Information,
/// and Properties.
/// </summary>
public class CAEXBasicObject : CAEXWrapper, ICAEXContainer, ICAEXBasicObject
{
    /// <summary>
    /// Constructor with defined <see cref="XElement"/>.
    /// </summary>
    /// <param name="basicNode"><see cref="XElement"/></param>
    public CAEXBasicObject(XElement basicNode) : base(basicNode)
    {
    }

    /// <summary>
    /// Equivalent to AdditionalInformation element of CAEX schema.
    /// </summary>
    public ValueSequence<object> AdditionalInformation
    {
        get => new(Node, "AdditionalInformation", () => this);
    }

    /// <summary>
    /// Equivalent to ChangeMode attribute for CAEX schema.
    /// </summary>
    public ChangeMode ChangeMode
    {
        // The stored value is lowercase while the enum members start uppercase, so the first
        // letter is raised before a case-insensitive parse. A missing, empty or unknown value
        // yields Undefined rather than throwing.
        get => Enum.TryParse(UppercaseFirst(GetXAttributeValue("ChangeMode")), true, out ChangeMode value)
            ? value
            : ChangeMode.Undefined;
        set
        {
            // Returning early skips both the attribute write and the change notification when
            // nothing changes.
            if (ChangeMode == value)
                return;
            // Undefined removes the attribute by passing null, so a cleared mode leaves no empty
            // attribute behind. Other modes are written in lowercase, for example State becomes
            // "state".
            SetXAttributeValue("ChangeMode", value == ChangeMode.Undefined ? null : value.ToString().ToLower());
            RaisePropertyChanged("ChangeMode");
        }
    }

    /// <summary>
    /// Equivalent to IsInherited attribute for CAEX schema.
    /// </summary>
    public bool IsInherited => CAEXParent is IClassWithBaseClassReference baseClass && baseClass.IsInherited(this);

    /// <summary>
    /// Equivalent to Copyright attribute for CAEX schema.
    /// </summary>
    public string Copyright
    {
        get => Node.GetStringValue(XmlCAEXSchema.XName(Node, "Copyright"));
        set => Node.SetStringValue(XmlCAEXSchema.XName(Node, "Copyright"), value);
    }

    /// <summary>
    /// Equivalent to CopyrightType element for CAEX schema.
    /// </summary>
    public CopyrightType CopyrightElement => new(Element("Copyright"));

    /// <summary>
    /// Equivalent to Description attribute for CAEX schema.
    /// </summary>
    public string Description
    {
        get => Node.GetStringValue(XmlCAEXSchema.XName(Node, "Description"));
        set => Node.SetStringValue(XmlCAEXSchema.XName(Node, "Description"), value);
    }

    /// <summary>
    /// Equivalent to DescriptionType element for CAEX schema.
    /// </summary>
    public DescriptionType DescriptionElement => new(Element("Description"));

    /// <summary>
    /// Equivalent to RevisionType elements for CAEX schema.
    /// </summary>
    public CAEXSequence<RevisionType> Revision
    {
        get => new(Node, "Revision", RevisionType.Constructor, () => this);
    }

    /// <summary>
    /// Equivalent to SourceObjectInformationType element for CAEX schema.
    /// </summary>
    public CAEXSequence<SourceObjectInformationType> SourceObjectInformation
    {
        get => new(Node, "SourceObjectInformation", SourceObjectInformationType.Constructor, () => this);
    }

    /// <summary>
    /// Equivalent to Version attribute for CAEX schema.
    /// </summary>
    public string Version
    {
        get => Node.GetStringValue(XmlCAEXSchema.XName(Node, "Version"));
        set => Node.SetStringValue(XmlCAEXSchema.XName(Node, "Version"), value);
    }

    /// <summary>
    /// Equivalent to VersionType element for CAEX schema.
    /// </summary>
    public VersionType VersionElement => new(Element("Version"));

    /// <summary>
    /// Method for getting a <see cref="ICAEXSequence"/> for a given
    /// <see cref="ICAEXWrapper"/>.
    /// </summary>
    /// <param name="caexObject"><see cref="ICAEXWrapper"/></param>
    /// <returns><see cref="ICAEXSequence"/></returns>
    public virtual ICAEXSequence CAEXSequence(ICAEXWrapper caexObject)
    {
        // A sequence is returned only for direct children of this object. Any other parent, or any
        // type other than Revision and SourceObjectInformation, gives null, and derived classes
        // extend this by overriding.
        ICAEXSequence sequence = caexObject.CAEXParent == this
            ? caexObject switch
            {
                RevisionType => Revision,
                SourceObjectInformationType => SourceObjectInformation,
                _ => null
            }
            : null;
        return sequence;
    }

    /// <summary>
    /// Method for getting a <see cref="CAEXSequence{T}"/> for a given type <see cref="CAEXWrapper"/>.
    /// </summary>
    /// <typeparam name="T"><see cref="CAEXWrapper"/></typeparam>
    /// <returns><see cref="CAEXSequence{T}"/></returns>
    public virtual CAEXSequence<T> Container<T>() where T : CAEXWrapper
    {
        // The base class offers no typed container, so callers must handle null unless a derived
        // class overrides this.
        return null;
    }

    /// <summary>
    /// Method for inserting an <see cref="CAEXWrapper"/> as first or last element.
    /// </summary>
    /// <param name="caexObject"><see cref="CAEXWrapper"/></param>
    /// <param name="asFirst">Insert as first or last element.</param>
    /// <returns>Returns whether the object was inserted.</returns>
    public virtual bool Insert(CAEXWrapper caexObject, bool asFirst = true)
    {
        // Only Revision and SourceObjectInformation objects are accepted here. Success means the
        // sequence returned a non-null inserted item.
        return caexObject switch
        {
            RevisionType o => Revision.Insert(o, asFirst) != null,
            SourceObjectInformationType o => SourceObjectInformation.Insert(o, asFirst) != null,
            _ => false
        };
    }

    /// <summary>
    /// Method for importing any <see cref="CAEXWrapper"/>
    /// into the sequence with with a new name and possibly with its subclasses.
    /// </summary>
    /// <param name="caexObject">Object to be cloned.</param>
    /// <param name="name">The name of the cloned object.</param>
    /// <param name="withSubclasses">Determines whether to clone with its descendants.</param>
    /// <returns>Returns the cloned object or <c>null</c>.</returns>
    public virtual CAEXWrapper Import(CAEXWrapper caexObject, string name, bool withSubclasses = false)
    {
        // Unsupported types are not imported and give null instead of an exception.
        return caexObject switch
        {
            RevisionType o => Revision.Import(o, name, withSubclasses),
            SourceObjectInformationType o => SourceObjectInformation.Import(o, name, withSubclasses),
            _ => null
        };
    }

    /// <summary>
    /// Method for inserting an object at a particular position.
    /// </summary>
    /// <param name="pos">Desired position in sequence.</param>
    /// <param name="caexObject">CAEX object to be placed in the sequence.</param>
    /// <returns>Returns whether the object was inserted.</returns>
    public virtual bool Insert(int pos, CAEXWrapper caexObject)
    {
        switch (caexObject)
        {
            // InsertAt returns nothing useful here, so success is checked afterwards by looking
            // the object up in the sequence.
            case RevisionType type:
                Revision.InsertAt(pos, type);
                return Revision.Contains(type);
            case SourceObjectInformationType type:
                SourceObjectInformation.InsertAt(pos, type);
                return SourceObjectInformation.Contains(type);
            default:
                return false;
        }
    }

    /// <summary>
    /// Equivalent to a New_* CAEXObject of object <see cref="RevisionType"/>.
    /// </summary>
    /// <param name="date">Date of the <see cref="RevisionType"/></param>
    /// <param name="author">Author of the <see cref="RevisionType"/></param>
    /// <param name="asFirst">Insert as first or append object.</param>
    /// <returns><see cref="RevisionType"/></returns>
    public RevisionType New_Revision(DateTime date, string author, bool asFirst = true)
    {
        // Prepend or Append may fail and return null. In that case no date or author is set and
        // null is passed on to the caller.
        var instance = asFirst ? Revision.Prepend() : Revision.Append();
        if (instance == null)
            return null;
        instance.RevisionDate = date;
        instance.AuthorName = author;
        return instance;
    }

    /// <summary>
    /// Null and empty input both give an empty string, so the ChangeMode parse sees a string and
    /// falls back to Undefined.
    /// </summary>
    internal static string UppercaseFirst(string s)
    {
        if (string.IsNullOrEmpty(s))
            return string.Empty;
        var a = char.ToUpper(s[0]);
        // The range slice keeps the rest unchanged, so "state" becomes "State". A one-character
        // string gives an empty slice.
        return a + s[1..];
    }

    /// <summary>
    /// Method for getting properties of <see cref="CAEXBasicObject"/> class, so we can use the Selection functionality
    /// of Valberio.Engine.CAEX namespace.
    /// </summary>
    /// <param name="propertyName">The property name equal to CAEX schema attribute for <see cref="CAEXBasicObject"/> class.</param>
    /// <returns>If the provided property of this class, a wrapper of that class as an object.</returns>
    internal virtual object Property(string propertyName)
    {
        // Property names must match the schema attribute names exactly and with the same case.
        // Unknown names give null, so selection code can tell them apart from values.
        return propertyName switch
        {
            "Version" => Version,
            "Description" => Description,
            "ChangeMode" => ChangeMode,
            "Copyright" => Copyright,
            _ => null
        };
    }
}

/// <summary>
/// Enumerates XML elements as wrappers of type T, optionally tied to the sequence they came from.
/// </summary>
public class CAEXEnumerable<T> : IEnumerable<T> where T : CAEXWrapper
{
    private readonly IEnumerable<XElement> _elements;
    private readonly CAEXSequence<T> _sequence;

    public CAEXEnumerable(CAEXSequence<T> sequence, IEnumerable<XElement> elements)
    {
        // A null element source is replaced by an empty array, so enumeration yields nothing
        // instead of failing.
        _elements = elements ?? Array.Empty<XElement>();
        _sequence = sequence;
    }

    /// <summary>
    /// Without a sequence, the enumerator receives null for it and works only from the elements.
    /// </summary>
    public CAEXEnumerable(IEnumerable<XElement> elements): this(null, elements)
    {
    }

    /// <summary>
    /// <inheritdoc />
    /// </summary>
    /// <returns><inheritdoc /></returns>
    public IEnumerator<T> GetEnumerator()
    {
        // A new enumerator is created on each call, so the source elements are read again every
        // time this is enumerated.
        return new CAEXSequenceEnumerator<T>(_sequence, _elements);
    }
    
    /// <summary>
    /// <inheritdoc />
    /// </summary>
    /// <returns><inheritdoc /></returns>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
    
}
