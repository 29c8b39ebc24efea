using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Commands;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.ValberioObjects
{
    /// <summary>
    /// The CAEXFile element seen as a VALBERIO document: the QuaviFen version it follows and the
    /// information of its writers. CAEX 2.15 keeps the version in the attribute QuaviFenVersion of
    /// an AdditionalInformation element and each writer in an AdditionalInformation/WriterHeader;
    /// CAEX 3.0 keeps the version as "QuaviFen x.y" in a SuperiorStandardVersion element and each
    /// writer in a SourceDocumentInformation element.
    /// </summary>
    public class VALBERIOFile : CAEXWrapper
    {
        private const string QuaviFenVersionAttribute = "QuaviFenVersion";
        private const string QuaviFenStandardName = "QuaviFen";

        public VALBERIOFile(XElement caexFileNode) : base(caexFileNode)
        {
        }

        /// <summary>
        /// The QuaviFen version the document states, "" if it states none. Setting it writes the
        /// first statement, or adds one.
        /// </summary>
        public string QuaviFenVersion
        {
            get => StatedVersions().FirstOrDefault() ?? "";
            set
            {
                if (Node == null || QuaviFenVersion == value)
                    return;
                if (CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15)
                {
                    var information = Node.Elements(XName("AdditionalInformation")).FirstOrDefault(e => e.Attribute(QuaviFenVersionAttribute) != null);
                    if (information != null)
                        SetAttributeValueCmd.SetValue(information, QuaviFenVersionAttribute, value);
                    else
                        AddNewCmd.AddNewElement(Node, XName("AdditionalInformation"), new XAttribute(QuaviFenVersionAttribute, value ?? ""));
                }
                else
                {
                    var standard = Node.Elements(XName("SuperiorStandardVersion")).FirstOrDefault(e => QuaviFenVersionOf(e) != null);
                    var text = QuaviFenStandardName + " " + value;
                    if (standard != null)
                        SetElementValueCmd.SetValue(standard, text);
                    else
                        AddNewCmd.AddNewElement(Node, XName("SuperiorStandardVersion"), text);
                }
                RaisePropertyChanged(nameof(QuaviFenVersion));
            }
        }

        /// <summary>
        /// The highest QuaviFen version the document states; when it states none, the version
        /// of the standard that goes with the document's CAEX schema.
        /// </summary>
        public Version MaximalVALBERIOVersion =>
            StatedVersions().Select(v => Version.TryParse(v, out var version) ? version : null).Where(v => v != null).Max()
            ?? Version.Parse(DefaultQuaviFenVersion(CAEXSchema()));

        /// <summary>
        /// Records a writer: the entry with the same writer ID gets the new writing time, otherwise
        /// a new entry is added.
        /// </summary>
        public void SetMetaInformation(MetaInformation metaInformation)
        {
            var dateTime = XmlDateTime(metaInformation.LastWritingDateTime);
            if (CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15)
            {
                var header = WriterHeaders().FirstOrDefault(h => ChildValue(h, "WriterID") == metaInformation.WriterID);
                if (header == null)
                {
                    var information = new XElement(XName("AdditionalInformation"),
                        new XElement(XName("WriterHeader"),
                            new XElement(XName("WriterID"), metaInformation.WriterID),
                            new XElement(XName("LastWritingDateTime"), dateTime)));
                    InsertCmd.InsertElement(Node, information);
                }
                else if (header.Element(XName("LastWritingDateTime")) is XElement lastWriting)
                    SetElementValueCmd.SetValue(lastWriting, dateTime);
                else
                    AddNewCmd.AddNewElement(header, XName("LastWritingDateTime"), dateTime);
            }
            else
            {
                var source = Node.Elements(XName("SourceDocumentInformation")).FirstOrDefault(s => s.Attribute("OriginID")?.Value == metaInformation.WriterID);
                if (source == null)
                {
                    var name = XName("SourceDocumentInformation");
                    source = Node.SchemaManager().CreateElement(Node.Name, name) ?? new XElement(name);
                    source.SetAttributeValue("OriginID", metaInformation.WriterID);
                    source.SetAttributeValue("LastWritingDateTime", dateTime);
                    InsertCmd.InsertElement(Node, source);
                }
                else
                    SetAttributeValueCmd.SetValue(source, "LastWritingDateTime", dateTime);
            }
        }

        /// <summary>
        /// The writers the document records, in document order.
        /// </summary>
        internal IEnumerable<MetaInformation> GetMetaInformation()
        {
            if (CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15)
                return WriterHeaders().Select(h => new MetaInformation
                {
                    WriterID = ChildValue(h, "WriterID"),
                    LastWritingDateTime = ChildValue(h, "LastWritingDateTime")
                });
            return Node.Elements(XName("SourceDocumentInformation")).Select(s => new MetaInformation
            {
                WriterID = s.Attribute("OriginID")?.Value,
                LastWritingDateTime = s.Attribute("LastWritingDateTime")?.Value
            });
        }

        /// <summary>
        /// The QuaviFen version of a document of this schema that states none.
        /// </summary>
        internal static string DefaultQuaviFenVersion(CAEXDocument.CAEXSchema schema) =>
            schema == CAEXDocument.CAEXSchema.CAEX3_0 ? "2.10" : "2.0";

        private IEnumerable<string> StatedVersions()
        {
            if (Node == null)
                return [];
            var versions = CAEXSchema() == CAEXDocument.CAEXSchema.CAEX2_15
                ? Node.Elements(XName("AdditionalInformation")).Select(e => e.Attribute(QuaviFenVersionAttribute)?.Value.Trim())
                : Node.Elements(XName("SuperiorStandardVersion")).Select(QuaviFenVersionOf);
            return versions.Where(v => !string.IsNullOrEmpty(v));
        }

        /// <summary>
        /// The version in a "QuaviFen x.y" standard statement; null for another standard.
        /// </summary>
        private static string QuaviFenVersionOf(XElement superiorStandardVersion)
        {
            var text = superiorStandardVersion.Value.Trim();
            return text.StartsWith(QuaviFenStandardName, StringComparison.Ordinal) ? text[QuaviFenStandardName.Length..].Trim() : null;
        }

        private IEnumerable<XElement> WriterHeaders() =>
            Node.Elements(XName("AdditionalInformation")).Elements(XName("WriterHeader"));

        private string ChildValue(XElement parent, string tagName) => parent.Element(XName(tagName))?.Value;

        /// <summary>
        /// A date and time given in the current culture, written as xs:dateTime; other text unchanged.
        /// </summary>
        private static string XmlDateTime(string dateTime) =>
            DateTime.TryParse(dateTime, CultureInfo.CurrentCulture, DateTimeStyles.None, out var value)
                ? XmlConvert.ToString(value, XmlDateTimeSerializationMode.Local)
                : dateTime;
    }
}
