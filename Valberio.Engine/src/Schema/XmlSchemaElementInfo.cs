/*
 * Flattens a compiled schema element's content model into lists of qualified child names and
 * attribute uses. SetInfo fills every list property, which stay null until it runs. It calls
 * GetChildElements twice, once keeping and once dropping elements whose parent is a choice, and
 * SchemaElements flattens nested groups in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;

namespace Valberio.Engine.Schema
{
    public class XmlSchemaElementInfo
    {
        public XmlSchemaElementInfo(XmlSchemaElement schemaElement)
        {
            SchemaElement = schemaElement;
        }

        public List<XmlSchemaAttribute> AllAttributes { get; private set; }
        public List<XName> Choices { get; private set; }
        /// <summary>
        /// For maxOccurs="unbounded" this reports decimal.MaxValue.
        /// </summary>
        public decimal MaxOccurrence => SchemaElement.MaxOccurs;
        public List<XName> Optional { get; private set; }
        public List<XName> Required { get; private set; }
        public List<XmlSchemaAttribute> RequiredAttributes { get; private set; }
        public XmlSchemaElement SchemaElement { get; }
        public List<XName> WithoutChoice { get; private set; }

        internal IEnumerable<XmlSchemaElement> GetChildElements(bool includeChoice)
        {
            // ElementSchemaType is set only by schema compilation, so an uncompiled element yields
            // no children; simple types have none either.
            var complexType = SchemaElement.ElementSchemaType as XmlSchemaComplexType;
            if (complexType == null)
                return Array.Empty<XmlSchemaElement>();

            // Empty content gives a particle that is not a group, so the result is empty.
            var sequence = complexType.ContentTypeParticle as XmlSchemaGroupBase;
            if (sequence == null)
                return Array.Empty<XmlSchemaElement>();

            return SchemaElements(sequence, includeChoice);
        }

        internal void SetInfo(XNamespace ns)
        {
            // Uses the element's local Name, so "item" under namespace "urn:a" becomes
            // {urn:a}item, and it stays unqualified when ns is None.
            XName QualifiedName(string n) => ns == XNamespace.None ? (XName)n : ns + n;

            var includeChoice = GetChildElements(true).ToList();
            var withoutChoice = GetChildElements(false).ToList();

            // Optional holds every child name, required and choice members included.
            Optional = includeChoice.Select(n => QualifiedName(n.Name)).ToList();
            WithoutChoice = withoutChoice.Select(n => QualifiedName(n.Name)).ToList();
            // Only elements whose direct parent is a choice count, so an element in a sequence
            // nested inside a choice appears in Optional but not here.
            Choices = includeChoice.Where(c => c.Parent is XmlSchemaChoice).Select(n => QualifiedName(n.Name)).ToList();
            // Only elements outside a choice with MinOccurs 1 or more count as required.
            Required = withoutChoice.Where(c => c.MinOccurs >= 1).Select(n => QualifiedName(n.Name)).ToList();
            RequiredAttributes = Attributes(true).ToList();
            AllAttributes = Attributes().ToList();
        }

        private IEnumerable<XmlSchemaAttribute> Attributes(bool required = false)
        {
            var complexType = SchemaElement.ElementSchemaType as XmlSchemaComplexType;
            if (complexType == null || complexType.AttributeUses.Count <= 0)
                yield break;

            var enumerator = complexType.AttributeUses.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // AttributeUses is keyed by qualified name; Value holds the attribute itself.
                var schemaAttribute = (XmlSchemaAttribute)enumerator.Value;
                if (schemaAttribute != null && required && schemaAttribute.Use != XmlSchemaUse.Required)
                    continue;

                yield return schemaAttribute;
            }
        }

        private IEnumerable<XmlSchemaElement> SchemaElements(XmlSchemaGroupBase sequence, bool includeChoice)
        {
            var items = new List<XmlSchemaElement>();

            foreach (var item in sequence.Items)
            {
                // A group placed directly in a choice is skipped whole, so its elements are
                // dropped too when choices are excluded.
                if (item.Parent is XmlSchemaChoice && !includeChoice)
                    continue;

                if (item is XmlSchemaGroupBase groupBase)
                {
                    // Nested sequences and choices are flattened recursively, keeping child order.
                    var elements = SchemaElements(groupBase, includeChoice).ToList();
                    if (!elements.Any())
                        continue;
                    items.AddRange(elements);
                    continue;
                }

                if (item is XmlSchemaElement e)
                    items.Add(e);
            }

            return items;
        }
    }
}
