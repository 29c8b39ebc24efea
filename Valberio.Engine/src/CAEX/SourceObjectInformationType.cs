using System;
using Valberio.Engine.Services;
using System.Xml.Linq;

namespace Valberio.Engine.CAEX
{
	/// <summary>
	/// Provides wrapper access to 
	/// <SourceObjectInformation> CAEX element.
	/// </summary>
	public class SourceObjectInformationType : CAEXWrapper<string>
    {
        /// <summary>
        /// Constructor that only initializes an instance with
        /// a corresponding XML document/element node.
        /// </summary>
        /// <param name="sourceObjectInformationNode">
        /// Reference to CAEX element to build on.
        /// </param>
        /// <remarks>
        /// When called from the static property Constructor, the
        /// reference to XML document/element is passed to this c'tor.
        /// Do not make the c'tor private or protected.
        /// </remarks>
        public SourceObjectInformationType(XElement sourceObjectInformationNode)
            : base(sourceObjectInformationNode)
        { }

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
            // Unlike the document-level information, no OriginID is generated here, so it stays
            // empty until set explicitly.
            set
            {
                if (OriginID == value)
                    return;
                SetXAttributeValue("OriginID", value);
                RaisePropertyChanged("OriginID");
            }
        }

		/// <summary>
		/// The SourceObjectID is a string defined by the exporter and has to be unique 
		/// within the exported system unit class library.
		/// </summary>
        public string SourceObjID
        {
            get
            {
                return GetXAttributeValue("SourceObjID");
            }
            // Uniqueness within the library is not checked by this setter; any string, including a
            // duplicate, is written as given.
            set
            {
                // Equal values return early so that no notification is raised for an assignment
                // that changes nothing.
                if (SourceObjID == value)
                    return;
                SetXAttributeValue("SourceObjID", value);
                RaisePropertyChanged("SourceObjID");
            }
        }

        #region Static members

        /// <summary>
        /// Static constructor function.
        /// </summary>
        internal static Func<XElement, SourceObjectInformationType> Constructor
        {
            // A new wrapper is created for each element passed in; wrappers hold no state apart
            // from their element.
            get { return n => new SourceObjectInformationType(n); }
        }
        #endregion Static members
    }
}
