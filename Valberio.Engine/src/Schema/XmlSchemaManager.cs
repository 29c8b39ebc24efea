/*
 * Compiles an XML schema read from a stream and indexes its elements so that callers can ask, for
 * a parent and child element name, which attributes, children, occurrence bounds, value types and
 * documentation the schema allows. The constructor runs ParseSchema, which walks each global
 * element of the compiled schema and recurses through sequences and choices to fill the Elements
 * dictionary. Every query then looks up that dictionary with XmlSchemaInfo and returns an empty
 * sequence, null, XmlTypeCode.None or a sentinel number when the pair is unknown. The editing
 * methods build elements with defaults and required attributes and children, and place them using
 * the order that SiblingBefore reads from the parent's entry. Validate re-reads a whole document
 * through a schema-validating reader.
 */
using System.Collections;
using System.IO.Packaging;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

using Valberio.Engine.Xml.Extensions;

using File = System.IO.File;
using FileAccess = System.IO.FileAccess;
using Package = System.IO.Packaging.Package;

namespace Valberio.Engine.Schema;

/// <summary>
/// Derived classes supply the schema location name and how it is written onto a root element.
/// </summary>
public abstract class XmlSchemaManager
{
    protected XmlSchemaManager(Stream schemaStream, XNamespace targetNamespace)
    {
        // The empty file name makes ParseSchema take its stream branch. Field initializers such as
        // Elements have already run at this point, so the dictionary exists while it is filled.
        ParseSchema("", targetNamespace, schemaStream);
    }
    public XNamespace Namespace { get; set; }
    public XmlSchemaSet SchemaSet { get; private set; }
    public abstract XName SchemaLocation { get; }
    protected XmlSchema? Schema { get; set; }

    internal abstract void SetSchemaLocation(XElement root, string folderPath);

    /// <summary>
    /// Returns true for a complex type whose content is a sequence holding exactly one xs:any, or
    /// for a complex type with simple content and no sequence particle.
    /// </summary>
    public static bool AcceptsAny(XmlSchemaElement schemaElement)
    {
        if (schemaElement.ElementSchemaType is not XmlSchemaComplexType complex) return false;
        if (complex.ContentTypeParticle is not XmlSchemaSequence seq) return complex.ContentModel is XmlSchemaSimpleContent;
        return seq.Items.Count == 1 && seq.Items[0] is XmlSchemaAny;
    }
    /// <summary>
    /// The datatype's code comes first and the type's own TypeCode is the fallback. The result is
    /// None for a null attribute or an attribute with no resolved type.
    /// </summary>
    public static XmlTypeCode AttributeValueType(XmlSchemaAttribute? schemaAttribute)
    {
        if (schemaAttribute?.AttributeSchemaType is null) return XmlTypeCode.None;
        return (schemaAttribute.AttributeSchemaType.Datatype?.TypeCode ?? schemaAttribute.AttributeSchemaType.TypeCode);
    }
    /// <summary>
    /// A choice with maxOccurs 1 lets only one of its alternatives appear.
    /// </summary>
    public static bool IsChoiceForOneElement(XmlSchemaElement schemaElement)
    {
        if (schemaElement.ElementSchemaType is not XmlSchemaComplexType complex) return false;
        var particle = complex.ContentTypeParticle;
        return particle is XmlSchemaChoice && particle.MaxOccurs == 1;
    }

    /// <summary>
    /// The element is returned only when Insert placed it. That happens only when the parent and
    /// child pair is known, because the private Insert always succeeds.
    /// </summary>
    public virtual XElement? AddNew(XElement parent, XName childName, object content)
    {
        XElement newElement = new(childName, content);
        return Insert(parent, newElement) ? newElement : null;
    }
    /// <summary>
    /// No schema lookup happens here; the element goes straight after the given sibling.
    /// </summary>
    public virtual XElement AddNewAfterSelf(XElement siblingBefore, XName childName, object content)
    {
        XElement newElement = new(childName, content);
        siblingBefore.AddAfterSelf(newElement);
        return newElement;
    }
    public IEnumerable<string> AttributeNames(XName parentName, XName childName, bool required = false)
    {
        return Attributes(parentName, childName, required).Select(a => a.Name);
    }
    /// <summary>
    /// The required flag chooses between the info's RequiredAttributes and AllAttributes lists.
    /// </summary>
    public IEnumerable<XmlSchemaAttribute> Attributes(XName parentName, XName childName, bool required = false)
    {
        if (!XmlSchemaInfo(parentName, childName, out var info)) return [];

        return required ? info.RequiredAttributes : info.AllAttributes;
    }

    /// <summary>
    /// Yields the facets of the attribute's simple-type restriction. It yields nothing when the
    /// attribute is unknown or its type content is not a restriction.
    /// </summary>
    public IEnumerable<object> AttributeValueRestrictions(XName parentName, XName childName, string attributeName)
    {
        if (Attributes(parentName, childName).FirstOrDefault(a => a.Name == attributeName)
            ?.AttributeSchemaType?.Content is not XmlSchemaSimpleTypeRestriction restriction) yield break;
        foreach (XmlSchemaObject facet in restriction.Facets) yield return facet;
    }
    public XmlTypeCode AttributeValueType(XName parentName, XName childName, string attributeName)
    {
        var schemaAttribute = Attributes(parentName, childName).FirstOrDefault(a => a.Name == attributeName);
        return schemaAttribute is not null ? AttributeValueType(schemaAttribute) : XmlTypeCode.None;
    }
    /// <summary>
    /// The particle checked is the child declaration's schema parent, that is, the sequence or
    /// choice that contains it.
    /// </summary>
    public bool CanAddNew(XElement parent, XName childName)
    {
        return XmlSchemaInfo(parent.Name, childName, out var info)
               && CanAddNew(info.SchemaElement.Parent as XmlSchemaParticle, parent, childName);
    }
    public IEnumerable<XName> ChildElementNames(XName parentName, XName childName, bool includeChoice)
    {
        return XmlSchemaInfo(parentName, childName, out var info) ? includeChoice ? info.Optional : info.WithoutChoice : [];
    }
    public IEnumerable<XmlSchemaElement> ChildElements(XName parentName, XName childName, bool includeChoice = false)
    {
        return XmlSchemaInfo(parentName, childName, out var info) ? info.GetChildElements(includeChoice) : [];
    }
    public IEnumerable<XName> Choices(XName parentName, XName childName)
    {
        return XmlSchemaInfo(parentName, childName, out var info) ? info.Choices : [];
    }
    /// <summary>
    /// The lookup uses the element's own parent. A parentless element is therefore found under its
    /// bare name, the key used for top-level elements.
    /// </summary>
    public virtual XAttribute? CreateAttribute(XElement element, string attributeName)
    {
        if (!XmlSchemaInfo(element.Parent?.Name, element.Name, out var info)) return null;
        var attribute = info.AllAttributes.FirstOrDefault(a => a.Name == attributeName);
        return attribute is not null ? CreateAttribute(element, attribute) : null;
    }
    public virtual XElement? CreateElement(XName parentName, XName childName, bool allAttributes = false)
    {
        return XmlSchemaInfo(parentName, childName, out var info) ? CreateElement(info, childName, allAttributes) : null;
    }
    public string GetAnnotation(XmlSchemaElement schemaElement)
    {
        // The declaration's own documentation comes before its type's.
        if (schemaElement?.Annotation is not null) return GetAnnotation((XmlSchemaAnnotated)schemaElement);
        return schemaElement?.ElementSchemaType?.Annotation is null
            ? ""
            : GetAnnotation(schemaElement.ElementSchemaType);
    }
    public string GetAnnotation(XmlSchemaAttribute? schemaAttribute)
    {
        if (schemaAttribute?.Annotation is not null) return GetAnnotation((XmlSchemaAnnotated)schemaAttribute);
        return schemaAttribute?.AttributeSchemaType?.Annotation is null
            ? ""
            : GetAnnotation(schemaAttribute.AttributeSchemaType);
    }
    /// <summary>
    /// Only the first documentation item is read, and each of its markup nodes adds its inner text
    /// as one line. An annotation that holds no documentation gives an empty string.
    /// </summary>
    public string GetAnnotation(XmlSchemaAnnotated schemaElement)
    {
        StringBuilder annotation = new();
        if (schemaElement.Annotation is not null)
        {
            var ann = schemaElement.Annotation.Items.OfType<XmlSchemaDocumentation>().FirstOrDefault();
            if (ann is null) return annotation.ToString();
            if (ann.Markup is not null)
                foreach (string line in ann.Markup.Select(n => n?.InnerText))
                    annotation.AppendLine(line);
        }
        else
        {
            // With no annotation on the object itself, elements and attributes go to their own
            // overloads, which then try their type's annotation. Any other object gives an empty
            // string.
            switch (schemaElement)
            {
                case XmlSchemaElement el:
                    return GetAnnotation(el);
                case XmlSchemaAttribute at:
                    return GetAnnotation(at);
            }
        }

        return annotation.ToString();
    }
    public bool HasChoiceOfElements(XName parentName, XName childName, out bool onlyOne)
    {
        onlyOne = false;
        if (!XmlSchemaInfo(parentName, childName, out var info)) return false;
        if (info.SchemaElement.ElementSchemaType is not XmlSchemaComplexType complex) return false;
        if (complex.ContentTypeParticle is not XmlSchemaChoice) return false;
        // onlyOne is true when the choice itself may occur only once.
        onlyOne = complex.ContentTypeParticle.MaxOccurs == 1;
        return true;
    }
    public bool HasSequenceOfSimpleElements(XName parentName, XName childName, out bool onlyOne)
    {
        onlyOne = false;
        if (!XmlSchemaInfo(parentName, childName, out var info)) return false;
        if (info.SchemaElement.ElementSchemaType is not XmlSchemaComplexType complex) return false;
        if (complex.ContentTypeParticle is not XmlSchemaSequence seq) return false;
        // onlyOne is set from the sequence even when the method returns false, which happens when
        // the sequence is not a single xs:any.
        onlyOne = seq.MaxOccurs == 1;
        return seq.Items.Count == 1 && seq.Items[0] is XmlSchemaAny;
    }
    /// <summary>
    /// Unlike InsertNew, this does not check CanAddNew, so it can add a second alternative to a
    /// single choice.
    /// </summary>
    public bool Insert(XElement parent, XElement child)
    {
        return XmlSchemaInfo(parent.Name, child.Name, out var info) && Insert(info, parent, child);
    }
    public virtual XElement? InsertNew(XElement parent, XName childName, bool allAttributes = false)
    {
        return XmlSchemaInfo(parent.Name, childName, out var info) ? InsertNew(info, parent, childName, allAttributes) : null;
    }
    public bool IsChoice(string parentName, string childName)
    {
        return XmlSchemaInfo(parentName, childName, out var info) && info.SchemaElement.Parent is XmlSchemaChoice;
    }
    public bool IsDefinedAttribute(XName parentName, XName childName, string attributeName)
    {
        return Attributes(parentName, childName).FirstOrDefault(a => a.Name == attributeName) is not null;
    }
    public bool IsParent(XElement parent, XName childName)
    {
        // Keys are the parent's local name, a '/' and the child's local name, as built in
        // ParseElement.
        return Elements.ContainsKey(parent.Name.LocalName + "/" + childName.LocalName);
    }
    public bool IsRequiredAttribute(XName parentName, XName childName, string attributeName)
    {
        return Attributes(parentName, childName).FirstOrDefault(a => a.Name == attributeName)?.Use is XmlSchemaUse.Required;
    }
    public decimal MaxOccurrence(string parentName, string childName)
    {
        // Returns 0 when the pair is unknown. MinOccurrence returns -1 instead.
        return XmlSchemaInfo(parentName, childName, out var info) ? info.SchemaElement.MaxOccurs : 0;
    }
    /// <summary>
    /// A schema without a maxOccurs limit reports decimal.MaxValue as its upper bound. -1 here
    /// means the pair is unknown.
    /// </summary>
    public decimal MinOccurrence(XName parentName, XName childName)
    {
        return XmlSchemaInfo(parentName, childName, out var info) ? info.SchemaElement.MinOccurs : -1;
    }
    public XmlSchemaElement? SchemaElement(XName parentName, XName childName)
    {
        return XmlSchemaInfo(parentName, childName, out var info) ? info.SchemaElement : null;
    }
    public XElement? SiblingBefore(XElement parent, XName childName)
    {
        return XmlSchemaInfo(parent.Name, childName, out var info) ? SiblingBefore(info, parent, childName) : null;
    }
    /// <summary>
    /// Every validation event adds a message with its line number and marks the result failed. Line
    /// numbers refer to the saved copy of the document.
    /// </summary>
    public bool Validate(XDocument source, out string[] messages)
    {
        bool hasErrors = false;
        List<string> validationMessages = [];
        try
        {
            XmlReaderSettings settings = new()
            {
                ValidationType = ValidationType.Schema,
                Schemas = SchemaSet,
                IgnoreWhitespace = true,
                IgnoreComments = true,
                IgnoreProcessingInstructions = true
            };

            settings.ValidationEventHandler += (_, e) =>
            {
                validationMessages.Add($"Line {e.Exception.LineNumber}:\t {e.Message}");
                hasErrors = true;
            };
            using Stream stream = new MemoryStream();
            // The document is serialized and rewound so that the validating reader sees it from
            // the start.
            source.Save(stream);
            stream.Position = 0;
            XmlReader reader = XmlReader.Create(stream, settings);
            // Reading to the end is what drives validation; the handler fires during Read.
            while (reader.Read())
            {
                // no-op
            }
        }
        catch (XmlSchemaValidationException ex)
        {
            validationMessages.Add(ex.Message);
        }

        messages = validationMessages.ToArray();
        return !hasErrors;
    }
    public XmlTypeCode ValueType(XName parentName, XName childName)
    {
        return XmlSchemaInfo(parentName, childName, out var info)
            ? info.SchemaElement.ElementSchemaType is null
                ? XmlTypeCode.None
                : info.SchemaElement.ElementSchemaType.Datatype?.TypeCode
                  ?? info.SchemaElement.ElementSchemaType.TypeCode
            : XmlTypeCode.None;
    }

    internal const string NsXhtml = "http://www.w3.org/1999/xhtml";
    internal const string NsXsi = "http://www.w3.org/2001/XMLSchema-instance";
    /// <summary>
    /// Each entry is stored under "parent/child" and also under the bare element name. The
    /// bare-name alias keeps the first entry registered for that name.
    /// </summary>
    internal readonly Dictionary<string, XmlSchemaElementInfo> Elements = new();
    internal XNamespace Xmlns = XNamespace.Get("http://www.w3.org/2000/xmlns/");
    internal XNamespace Xsi = XNamespace.Get(NsXsi);

    /// <summary>
    /// Qualifies a local name with the target namespace, so that it matches the qualified names in
    /// the info lists.
    /// </summary>
    internal XName Name(string n)
    {
        return Namespace == XNamespace.None ? n : Namespace + n;
    }
    /// <summary>
    /// ("order", "line") looks up "order/line". A null parent looks up the bare child name.
    /// </summary>
    protected bool XmlSchemaInfo(XName? p, XName? c, out XmlSchemaElementInfo? info)
    {
        return Elements.TryGetValue((p is null ? "" : p.LocalName + "/") + c?.LocalName, out info);
    }

    /// <summary>
    /// Adding is refused only when all of these hold: the container is a choice, its maxOccurs is
    /// 1, the parent already has elements, and it already has a child of that name.
    /// </summary>
    private static bool CanAddNew(XmlSchemaParticle? schemaElement, XElement parent, XName child)
    {
        return schemaElement is null || !parent.HasElements || !(schemaElement is XmlSchemaChoice)
               || !parent.Elements(child).Any() || schemaElement.MaxOccurs != 1;
    }
    private static XAttribute? CreateAttribute(XContainer node, XmlSchemaAttribute attribute)
    {
        // The schema default or fixed value wins. Otherwise a type-based default value is used.
        object value = attribute.DefaultValue ?? attribute.FixedValue ?? AttributeValueType(attribute).DefaultDecodedValue();
        if (attribute.Name == null) return null;
        XAttribute newAttribute = new(attribute.Name, value);
        node.Add(newAttribute);
        return newAttribute;
    }
    private static XName? ParentsName(XObject node)
    {
        return node.Parent?.Name;
    }
    private XElement CreateElement(XmlSchemaElementInfo info, XName child, bool allAttributes = false)
    {
        XElement newElement = new(child);
        // A simple-typed element gets the schema default unless that is empty. Otherwise it gets a
        // type-based encoded default.
        if (info.SchemaElement.ElementSchemaType is XmlSchemaSimpleType simpleType)
        {
            newElement.Value = !string.IsNullOrEmpty(info.SchemaElement.DefaultValue)
                ? info.SchemaElement.DefaultValue
                : simpleType.TypeCode.DefaultEncodedValue();
        }
        foreach (var attr in allAttributes ? info.AllAttributes : info.RequiredAttributes)
        {
            CreateAttribute(newElement, attr);
        }
        // Required children are built recursively through the public overload keyed
        // "child/required". If that lookup fails it returns null, and adding null adds nothing.
        foreach (XName element in info.Required)
        {
            newElement.Add(CreateElement(child, element, allAttributes));
        }
        return newElement;
    }
    private bool Insert(XmlSchemaElementInfo? info, XElement parent, XElement child)
    {
        // A null sibling means the child belongs at the front of the parent.
        XElement? before = SiblingBefore(info, parent, child.Name);
        if (before is not null)
            before.AddAfterSelf(child);
        else
            parent.AddFirst(child);
        return true;
    }
    private XElement? InsertNew(XmlSchemaElementInfo info, XElement parent, XName child, bool allAttributes = false)
    {
        // Checks the choice rule before building, so a single choice already filled yields null.
        if (!CanAddNew(info.SchemaElement.Parent as XmlSchemaParticle, parent, child)) return null;
        XElement newElement = CreateElement(parent.Name, child, allAttributes);

        XElement? before = SiblingBefore(info, parent, child);
        if (before is not null)
            before.AddAfterSelf(newElement);
        else
            parent.AddFirst(newElement);
        return newElement;
    }
    private void ParseElement(string parentElement, XmlSchemaElement element)
    {
        // A '/', which no XML name holds, keeps the parent's and the child's name apart; a
        // top-level element is keyed by its name alone.
        string key = (string.IsNullOrEmpty(parentElement) ? "" : parentElement + "/") + element.Name;
        // Skipping known keys also stops recursion on self-nesting types. For an element a that
        // contains a, the key "a/a" already exists on the second visit.
        if (Elements.TryGetValue(key, out _)) return;

        XmlSchemaElementInfo mySchemaElementInfo = new(element);
        Elements.Add(key, mySchemaElementInfo);

        if (element.Name is not null && !Elements.TryGetValue(element.Name, out _))
            Elements.Add(element.Name, mySchemaElementInfo);

        if (element.ElementSchemaType is not XmlSchemaComplexType complexType) return;
        // Sequences, choices and all-groups are handled alike. Only the element's local name
        // becomes the parent part of child keys.
        if (complexType.ContentTypeParticle is XmlSchemaGroupBase sequence) ParseSequence(element.Name, sequence);
    }
    private void ParseSchema(string schemaFile, XNamespace targetNamespace, Stream? schemaStream = null)
    {
        Namespace = targetNamespace;

        XmlUrlResolver xmlResolver = new();
        SchemaSet = new();

        // A stream is added under the target namespace, or with no namespace when it is None.
        // Otherwise the file path is added.
        if (string.IsNullOrEmpty(schemaFile) && schemaStream is not null)
            SchemaSet.Add(targetNamespace == XNamespace.None ? null : targetNamespace.NamespaceName,
                XmlReader.Create(schemaStream));
        else if (schemaFile is not null)
            SchemaSet.Add(null, schemaFile);

        // The resolver is set before Compile, so that includes and imports can be resolved during
        // compilation.
        SchemaSet.XmlResolver = xmlResolver;
        SchemaSet.Compile();
        Schema = null;
        // Schema ends up as the last schema the set enumerates, and only that schema's global
        // elements are indexed.
        foreach (XmlSchema schema in SchemaSet.Schemas())
        {
            Schema = schema;
        }
        if (Schema is null) return;
        foreach (XmlSchemaElement element in Schema.Elements.Values)
            ParseElement("", element);

        // SetInfo runs once per entry, after the whole tree has been registered.
        foreach (XmlSchemaElementInfo info in Elements.Values) info.SetInfo(Namespace);
    }
    /// <summary>
    /// Nested sequences and choices are flattened under the same parent name. Items of any other
    /// kind, such as xs:any, are skipped.
    /// </summary>
    private void ParseSequence(string? name, XmlSchemaGroupBase sequence)
    {
        foreach (XmlSchemaObject item in sequence.Items)
        {
            switch (item)
            {
                case XmlSchemaElement element:
                    ParseElement(name, element);
                    break;
                case XmlSchemaSequence sub:
                    ParseSequence(name, sub);
                    break;
                case XmlSchemaChoice sub:
                    ParseSequence(name, sub);
                    break;
            }
        }
    }
    /// <summary>
    /// Finds the element after which a new child should go, using the order of the parent's
    /// Optional list; null means insert first. Example: with Optional [a, b, c], children a and c,
    /// and a new b, the last child c is not b and the first child a is not b. b's index is 1 and
    /// a's index 0 is not greater, so the loop reaches a at index 0 and b goes after a.
    /// </summary>
    private XElement? SiblingBefore(XmlSchemaElementInfo? info, XElement parent, XName childName)
    {
        if (!parent.HasElements) return null;
        XElement last = parent.LastElement();
        // A new child of the same name as the last child goes right after it, at the end of that
        // run.
        if (last.Name == childName) return last;
        // This looks up the parent element's own entry, keyed by its parent's name and its name.
        // Without that entry no order is known.
        if (!XmlSchemaInfo(ParentsName(parent), parent.Name, out var grandParentInfo)) return null;
        XElement first = parent.FirstElement();
        // Returns the last element of the run that starts with the first child.
        if (first.Name == childName) return first.ElementsAfterSelf(childName).LastOrDefault() ?? first;
        // info must be non-null here. The public callers only pass info from a successful lookup.
        int grandParentIndex = grandParentInfo.Optional.IndexOf(Name(info.SchemaElement.Name));
        if (grandParentIndex == 0) return null;
        // If the first existing child ranks after the new one, the new one goes first.
        if (grandParentInfo.Optional.IndexOf(first.Name) > grandParentIndex) return null;
        for (int vi = grandParentIndex; vi >= 0; vi--)
        {
            // Walks back from the new child's position. It returns the last child if it matches,
            // otherwise the end of the run of the nearest earlier name that is present.
            if (last.Name == grandParentInfo.Optional[vi]) return last;
            first = parent.Element(grandParentInfo.Optional[vi]);
            if (first is not null) return first.ElementsAfterSelf(grandParentInfo.Optional[vi]).LastOrDefault() ?? first;
        }
        return null;
    }
}
