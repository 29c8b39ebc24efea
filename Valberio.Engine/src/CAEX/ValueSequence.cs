/*
 * Presents the same-named child elements of an owner XML element as a list of typed values. Reads
 * take the base class's Elements and turn each one into a value with the nested converter's
 * ConvertFrom. Writes turn a value into content with ConvertTo and hand it to command helpers.
 * Append and Prepend place new elements after the last or before the first existing one, or under
 * the owner when none exist. The converter picks its delegates from the type argument when it is
 * built; for types other than bool, Object, string and DateTime, SetConverters must be called
 * before any read or write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

#nullable enable
namespace Valberio.Engine.CAEX
{
    using Xml.Extensions;
    public class ValueSequence<TDataType> : NamedElementSequence<TDataType>
    {
        /// <summary>
        /// Each constructor assigns a default converter; replacing it changes how every later read
        /// and write is done.
        /// </summary>
        public ElementValueConverter<TDataType> ValueConverter { get; set; }

        /// <summary>
        /// Get or set value at the given index
        /// </summary>
        /// <param name="i">Index in sequence</param>
        public override TDataType this[int i]
        {
            // Walks the elements and converts each one up to i, so an access costs O(i); an index
            // out of range throws from ElementAt.
            get => (Values.ElementAt(i));
            // Overwrites the content of the existing i-th element through the converter; it never
            // adds an element.
            set => ValueConverter.SetElementValue(Elements.ElementAt(i), value);
        }

        public int IndexOf(XElement element) => base.IndexOf(element);

        /// <summary>
        /// All three constructors pass the owner, element name and filter to the base class and
        /// differ only in how the owner is given and which elements are selected.
        /// </summary>
        public ValueSequence(XElement owner, string elementName, Func<CAEXWrapper>? getCAEXOwner = null) :
            base(owner, elementName, getCAEXOwner)
        {
            ValueConverter = new ElementValueConverter<TDataType>();
        }

        public ValueSequence(XElement owner, string elementName, Predicate<XElement> condition) : 
            base(owner, elementName, condition)
        {
            ValueConverter = new ElementValueConverter<TDataType>();
        }

        public ValueSequence(Func<XElement> getOwner, string elementName, Predicate<XElement> condition) :
            base(getOwner, elementName, condition)
        {
            ValueConverter = new ElementValueConverter<TDataType>();
        }

        /// <summary>
        /// Pairs an element with the value read from it at enumeration time; changing Value does
        /// not write back to Node.
        /// </summary>
        public class ElementValue
        {
            public XElement Node;
            public TDataType Value;
            
            public ElementValue(XElement el, TDataType val)
            {
                Node = el;
                Value = val;
            }
        }

        /// <summary>
        /// Lazy, so each enumeration reconverts the current elements.
        /// </summary>
        public IEnumerable<ElementValue> ElementAndValues => 
            Elements.Select(e => new ElementValue(e, ValueConverter.GetElementValue(e))); 
        
        /// <summary>
        /// Access to value of sequence items
        /// </summary>
        public IEnumerable<TDataType> Values => Elements.Select(ValueConverter.GetElementValue);

        /// <summary>
        /// Appends an empty element.
        /// </summary>
        public XElement Append() => Append(default(TDataType)!);

        /// <summary>
        /// Prepends an empty element.
        /// </summary>
        public XElement Prepend() => Prepend(default(TDataType)!);

        /// <summary>
        /// Append new element to the sequence
        /// </summary>
        /// <param name="value">New element's content</param>
        /// <returns>Appended XElement</returns>
        public XElement Append(TDataType value)
        {
            // Converted first, so a failing conversion leaves the document unchanged.
            Object objToAdd = ValueConverter.ConvertTo(value);
            XElement? newElement;
            // special case Additional Information
            if (Owner.IsAdditionalInformation() && string.IsNullOrEmpty(ElementName.NamespaceName))
            {
                // For an AdditionalInformation owner and an unqualified name, the child is named
                // "Document" whatever ElementName is, and it is added as the owner's last child.
                XElement ai = new XElement("Document", objToAdd);
                Owner.Add(ai);
                newElement = ai;
            }
            else if(Exists)
            {
                // When the sequence already has elements, the new one goes next to LastElement,
                // which keeps the run together.
                newElement = Commands.AddNewCmd.AddNewElement(LastElement, ElementName, objToAdd, true);
                if (newElement == null)
                {
                    throw new Exception($"Could not add {ElementName} to {Owner.Name}");
                }
            }
            else
            {
                // With no existing element, the new element is created directly under the owner.
                newElement = Commands.AddNewCmd.AddNewElement(Owner, ElementName, objToAdd);
                if (newElement == null)
                {
                    throw new Exception($"Could not add {ElementName} to {Owner.Name}");
                }
            }

            return newElement;
        }

        public TDataType At(int index) => Values.ElementAt(index);

        public override IEnumerator<TDataType> GetEnumerator() => Values.GetEnumerator();

        /// <summary>
        /// Add an element with given content before the (first) element already contained in the sequence. 
        /// </summary>
        /// <param name="value">Content of the new element</param>
        public XElement Prepend(TDataType value)
        {
            // An empty sequence has no first element to insert before, so prepending is the same
            // as appending.
            if (!Exists) return Append(value);
            
            Object objToAdd = ValueConverter.ConvertTo(value);
            
            XElement newElement = new XElement(ElementName, objToAdd) ??
                                  throw new Exception($"Could not add {ElementName} to {Owner.Name}");
            // special case Additional Information
            if (Owner.IsAdditionalInformation() && string.IsNullOrEmpty(ElementName.NamespaceName))
            {
                // Unlike Append, this branch keeps ElementName as the element's name and inserts
                // it with plain LINQ to XML.
                FirstElement.AddBeforeSelf(newElement);
            }
            else
            {
                Commands.AddCmd.AddSibling(FirstElement, newElement, false);
            }
            return newElement;
        }

        /// <summary>
        /// Holds a pair of delegates; ConvertFrom reads a T from an element and ConvertTo turns a T
        /// into XML content.
        /// </summary>
        public class ElementValueConverter<T>
        {
            internal Func<XElement, T> ConvertFrom;
            internal Func<T, Object> ConvertTo;
            public ElementValueConverter()
            {
                if (typeof(T) == typeof(bool))
                {
                    ConvertTo = ElementToString;
                    // The explicit bool cast of XElement parses xs:boolean text and throws
                    // FormatException on other text; the cast through Object turns the bool into
                    // T.
                    ConvertFrom = (xElement =>
                    {
                        var b = (bool)xElement;
                        return (T)(Object)b;
                    });
                }
                else if (typeof(T) == typeof(Object))
                {
                    // Object values pass through unchanged, so an XElement or other XML node can
                    // be stored as child content.
                    ConvertTo = (d =>
                    {
                        return d;
                    });
                    ConvertFrom = (xElement =>
                    {
                        if (typeof(T) == typeof(Object))
                        {
                            // Returns the concatenated text of the element and all its
                            // descendants.
                            return (T)(Object)(xElement.Value);
                        }

                        var reader = xElement.CreateReader();
                        reader.MoveToContent();

                        return (T)(Object)(reader.ReadInnerXml());
                    });
                }
                else if (typeof(T) == typeof(string))
                {
                    ConvertTo = (d =>
                    {
                        // A null string stays null, which is not a string, so SetElementValue
                        // sends it to the content command.
                        return d as string;
                    });
                    ConvertFrom = (xElement =>
                    {
                        var s = (string)xElement;
                        return (T)(Object)s;
                    });
                }
                else if (typeof(T) == typeof(DateTime))
                {
                    ConvertTo = DateTimeToString;
                    ConvertFrom = (xElement =>
                    {
                        // The explicit DateTime cast parses xs:dateTime text and throws on
                        // anything else.
                        var b = (DateTime)xElement;
                        return (T)(Object)b;
                    });
                }
            }

            /// <summary>
            /// Replaces both delegates together; this is the only way to support types the
            /// constructor does not handle.
            /// </summary>
            public void SetConverters(Func<XElement, T> convertFrom, Func<T, Object> convertTo)
            {
                ConvertTo = convertTo;
                ConvertFrom = convertFrom;
            }
            
            internal static string ElementToString (T d)
            {
                // For bool this gives "True" or "False".
                return d.ToString() ?? "";
            }

            internal static string DateTimeToString (T d)
            {
                var date = ((DateTime?)Convert.ChangeType(d, typeof(DateTime)));
                if (date != null)
                {
                    // Local mode converts the value to local time and writes it with the local
                    // offset.
                    return XmlConvert.ToString((DateTime)date,XmlDateTimeSerializationMode.Local);
                }

                return "";
            }

            /// <summary>
            /// Set the value of the XElement adequately.
            /// </summary>
            /// <param name="element">XElement object to set</param>
            /// <param name="value">New element value</param>
            public void SetElementValue(XElement element, T value)
            {
                var convertedValue = ConvertTo(value);
                // The strings made by the bool, DateTime and string converters take the value
                // command; any other object, such as an XElement, becomes element content.
                if (convertedValue is string objString)
                {
                    Commands.SetElementValueCmd.SetValue(element, objString);
                }
                else
                {
                    Commands.SetElementContentCmd.SetValue(element, convertedValue);
                }
            }

            /// <summary>
            /// Get the value of the XElement adequately.
            /// </summary>
            public T GetElementValue(XElement element)
            {
                // Throws NullReferenceException when no converter was set for T.
                return ConvertFrom(element);
            }
            
        }

    }
    
    
}
