using System;
using Valberio.Engine.Services;
using System.Xml;
using System.Xml.Linq;

namespace Valberio.Engine.CAEX
{
	/// <summary>
	/// Provides wrapper access to 
	/// <SourceDocumentInformation> CAEX element.
	/// </summary>
    public class SourceDocumentInformationType : CAEXWrapper
    {
        /// <summary>
        /// Constructor that only initializes an instance with
        /// a corresponding XML document/element node.
        /// </summary>
        /// <param name="sourceDocumentInformationNode">
        /// Reference to CAEX element to build on.
        /// </param>
        /// <remarks>
        /// When called from the static property Constructor, the
        /// reference to XML document/element is passed to this c'tor.
        /// Do not make the c'tor private or protected.
        /// </remarks>
        public SourceDocumentInformationType(XElement sourceDocumentInformationNode)
            : base(sourceDocumentInformationNode)
        {
			// if no OriginID is given, make sure that you set one
            if (string.IsNullOrWhiteSpace(OriginID))
                OriginID = CAEXObject.NewGUID;
        }

        /// <summary>
		/// A time stamp is stored that contains the information 
		/// about the time at which the VALBERIO instance document was written during the export process.
		/// </summary>
        public DateTime LastWritingDateTime
        {
            // The attribute text is parsed as an XML dateTime and converted to local time; a
            // missing or malformed attribute makes XmlConvert throw rather than return a default.
            get
            {
                return
                    XmlConvert.ToDateTime(
                        GetXAttributeValue(
                            "LastWritingDateTime"),
                        XmlDateTimeSerializationMode.Local);
            }
            // A missing attribute is not parsed for the comparison, so the first value can be
            // written.
            set
            {
                // Equal values return early so no change notification is raised and the element is
                // left untouched.
                if (!string.IsNullOrEmpty(GetXAttributeValue("LastWritingDateTime")) && LastWritingDateTime == value)
                    return;
                // Written in local-time serialization mode so that reading it back through the
                // getter yields the same DateTime value.
                SetXAttributeValue(
                    "LastWritingDateTime",
                    XmlConvert.ToString(value, XmlDateTimeSerializationMode.Local));
                // The notification is raised only after the attribute has been written, so
                // listeners read the new value.
                RaisePropertyChanged("LastWritingDateTime");
            }
        }

        /// <summary>
		/// The OriginID links the exporter AWE/SE and importer AWE/SE 
		/// involved in the automation engineering process and provides 
		/// additional information to trace the data flow.
		/// </summary>
        public string OriginID
        {
            get
            {
                return GetXAttributeValue("OriginID");
            }
            // The constructor assigns a new GUID when this attribute is empty or whitespace, so
            // setting null or blank here is undone the next time a wrapper is built on the
            // element.
            set
            {
                // Skipping equal values keeps repeated assignments from raising redundant
                // notifications; the same guard is used by every setter in this class.
                if (OriginID == value)
                    return;
                SetXAttributeValue("OriginID", value);
                RaisePropertyChanged("OriginID");
            }
        }

        /// <summary>
		/// The OriginName is used to trace the data flow within the 
		/// automation engineering process.
		/// </summary>
        public string OriginName
        {
            get
            {
                return GetXAttributeValue("OriginName");
            }
            set
            {
                if (OriginName == value)
                    return;
                SetXAttributeValue("OriginName", value);
                RaisePropertyChanged("OriginName");
            }
        }

        /// <summary>
		/// The OriginProjectID contains additional information about the project
		/// in which the CAEX instance document originated.
		/// </summary>
        public string OriginProjectID
        {
            get
            {
                return GetXAttributeValue("OriginProjectID");
            }
            set
            {
                if (OriginProjectID == value)
                    return;
                SetXAttributeValue("OriginProjectID", value);
                RaisePropertyChanged("OriginProjectID");
            }
        }

        /// <summary>
		/// The OriginProjectTitle contains additional information about the project
		/// in which the CAEX instance document originated.
		/// </summary>
        public string OriginProjectTitle
        {
            get
            {
                return GetXAttributeValue("OriginProjectTitle");
            }
            set
            {
                if (OriginProjectTitle == value)
                    return;
                SetXAttributeValue("OriginProjectTitle", value);
                RaisePropertyChanged("OriginProjectTitle");
            }
        }

        /// <summary>
		/// The OriginRelease is a string defined by the exporter and has to be unique within 
		/// the exporter product. The exporter has to define a unique version number for the 
		/// exporter version (OriginRelease). This could be. e.g. 16.08.02.35.
		/// </summary>
        public string OriginRelease
        {
            get
            {
                return GetXAttributeValue("OriginRelease");
            }
            set
            {
                if (OriginRelease == value)
                    return;
                SetXAttributeValue("OriginRelease", value);
                RaisePropertyChanged("OriginRelease");
            }
        }

        /// <summary>
		/// The OriginVendor contains additional information about the exporting product vendor.
		/// </summary>
        public string OriginVendor
        {
            get
            {
                return GetXAttributeValue("OriginVendor");
            }
            set
            {
                if (OriginVendor == value)
                    return;
                SetXAttributeValue("OriginVendor", value);
                RaisePropertyChanged("OriginVendor");
            }
        }

        /// <summary>
		/// The OriginVendorURL contains additional information about the exporting product vendor.
		/// This should contain a valid url to the vendor's homepage.
		/// </summary>
        public string OriginVendorURL
        {
            get
            {
                return GetXAttributeValue("OriginVendorURL");
            }
            set
            {
                if (OriginVendorURL == value)
                    return;
                SetXAttributeValue("OriginVendorURL", value);
                RaisePropertyChanged("OriginVendorURL");
            }
        }

        /// <summary>
		/// The OriginVersion is a string defined by the exporter and has to be unique within 
		/// the exporter product. The exporter has to define a unique version number for the exporter 
		/// version (OriginVersion). This could be. e.g. 16.08.02.35.
		/// </summary>
        public string OriginVersion
        {
            get
            {
                return GetXAttributeValue("OriginVersion");
            }
            set
            {
                if (OriginVersion == value)
                    return;
                SetXAttributeValue("OriginVersion", value);
                RaisePropertyChanged("OriginVersion");
            }
        }

        #region Static members

        /// <summary>
        /// Static constructor function.
        /// </summary>
        internal static Func<XElement, SourceDocumentInformationType> Constructor
        {
            // Each call returns a fresh delegate, and each invocation of it creates a new wrapper
            // around the given element.
            get { return n => new SourceDocumentInformationType(n); }
        }
        #endregion Static members

        #region Nested class

		/// <summary>
		/// Holds the property values of a
		/// <SourceDocumentInformation> CAEX element.
		/// </summary>
        public record Properties
        {
            /// <summary>
            /// These members mirror the wrapper's attributes as plain values; nothing in this
            /// record reads or writes the XML element.
            /// </summary>
            public string OriginName { get; set; }
            public string OriginID { get; set; }
            public string OriginVendor { get; set; }
            public string OriginVendorURL { get; set; }
            public string OriginVersion { get; set; }
            public string OriginRelease { get; set; }
            /// <summary>
            /// Being a value type, this defaults to DateTime.MinValue when unset, unlike the string
            /// members, which default to null.
            /// </summary>
            public DateTime LastWritingDateTime { get; set; }
            public string OriginProjectTitle { get; set; }
            public string OriginProjectID { get; set; }
        }

        #endregion Nested class
    }
}
