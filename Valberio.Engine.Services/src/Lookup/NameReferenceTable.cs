using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.Services.Lookup
{
    /// <summary>
    /// The references by name (overriding elements, name mappings, CAEX 2.15 internal links,
    /// attribute mirrors) per referencing element. Names are read from the element when asked,
    /// so the table only has to follow which attributes are references.
    /// </summary>
    internal class NameReferenceTable : Dictionary<XElement, List<CAEXNodeReference>>
    {
        /// <summary>
        /// Registers every name reference of the element, replacing those registered before.
        /// </summary>
        internal void Add(XElement element)
        {
            Remove(element);
            if (!element.IsElementWithNameAndIDReference())
                return;
            foreach (var attributeName in element.NameReferenceAttributes())
                AddReference(element, attributeName);
        }

        /// <summary>
        /// Registers the attribute again after its value, or the kind of its element, changed; the
        /// values themselves are not needed.
        /// </summary>
        internal void ChangeNameReference(XElement element, string attributeName, string oldValue, string newValue)
        {
            if (TryGetValue(element, out var references))
            {
                references.RemoveAll(r => r.ReferenceAttributeName == attributeName);
                if (references.Count == 0)
                    Remove(element);
            }

            if (element.IsElementWithNameAndIDReference() && element.NameReferenceAttributes().Contains(attributeName))
                AddReference(element, attributeName);
        }

        /// <summary>
        /// After element was renamed: references that held the old name and lead to element under
        /// the new name are given the new name (only while auto update is on).
        /// </summary>
        internal void ChangeName(XElement element, string oldName, string newName)
        {
            if (string.IsNullOrEmpty(oldName) || string.IsNullOrEmpty(newName))
                return;

            foreach (var reference in Values.SelectMany(r => r)
                         .Where(r => r.Element != element && r.ReferenceAttributeValue == oldName).ToList())
            {
                if (reference.Element.Attribute(reference.ReferenceAttributeName) is { } attribute &&
                    attribute.ReferencedElement(newName) == element)
                    reference.SetValue(element, newName);
            }
        }

        /// <summary>
        /// Name references below caexObject (itself excluded), optionally only those of elements
        /// with the tag elementName. Attribute references that hold an attribute path are left out.
        /// </summary>
        internal IEnumerable<CAEXNodeReference> GetAllElementsWithNameReference(CAEXBasicObject caexObject, string elementName)
        {
            var root = CAEXNodeTable.Root(caexObject);
            return Values.SelectMany(r => r)
                .Where(r => string.IsNullOrEmpty(elementName)
                    ? CAEXNodeTable.IsDescendant(r.Element, root, false)
                    : CAEXNodeTable.IsDescendantWithName(r.Element, root, elementName, false))
                .Where(r => !r.Element.IsAttributeOrType() ||
                            CAEXPathBuilder.AttributePathInAttributeReference(r.ReferenceAttributeValue ?? "",
                                r.Element.CaexDocument(), out _).Length == 0);
        }

        /// <summary>
        /// A name reference attribute counts when it is present or required by the schema.
        /// </summary>
        private void AddReference(XElement element, string attributeName)
        {
            if (string.IsNullOrEmpty(attributeName))
                return;
            if (element.Attribute(attributeName) == null &&
                !element.SchemaManager().IsRequiredAttribute(null, element.Name, attributeName))
                return;

            if (!TryGetValue(element, out var references))
            {
                references = new List<CAEXNodeReference>();
                this[element] = references;
            }

            references.Add(new NameReference(element, attributeName));
        }

        /// <summary>
        /// The referenced name is the value itself, for an internal link the interface name in it.
        /// </summary>
        private sealed class NameReference : CAEXNodeReference
        {
            public NameReference(XElement element, string referenceAttributeName)
                : base(element, referenceAttributeName)
            {
            }

            internal override string ReferenceName
            {
                get
                {
                    var value = ReferenceAttributeValue ?? "";
                    return Element.IsInternalLink()
                        ? CAEXPathBuilder.ExternalInterfaceNameInInternalLinkReference(value, out _)
                        : value;
                }
            }
        }
    }
}
