using System;
using System.Xml.Linq;

namespace Valberio.Engine.CAEX.Commands
{
    /// <summary>
    ///     CAEXElementChangeEventArgs Event Arguments
    /// </summary>
    public class CAEXElementChangeEventArgs : EventArgs
    {
        /// <summary>
        ///     The Constructor of the CAEXElementChangeEventArgs class.
        /// </summary>
        /// <param name="caexElement">The relevant called CAEX Element.</param>
        /// <param name="document">The CAEX Document.</param>
        /// <param name="changeMode">The change mode.</param>
        public CAEXElementChangeEventArgs(XElement caexElement, CAEXDocument document, CAEXElementChangeMode changeMode)
        {
            // No argument is checked for null; listeners receive exactly the references passed in.
            this.CAEXElement = caexElement;
            // When this constructor is called directly, CAEXAttribute, CAEXAttributeName, OldValue
            // and NewValue stay null, so listeners must check ChangeMode or test for null before
            // using them.
            this.ChangeMode = changeMode;
            this.CAEXDocument = document;
        }

        /// <summary>
        ///     The Constructor of the CAEXElementChangeEventArgs class.
        /// </summary>
        /// <param name="caexElement">The relevant called CAEX Element.</param>
        /// <param name="document">The CAEX Document.</param>
        /// <param name="attribute">The Attribute of the CAEX Element.</param>
        /// <param name="attributeName">The name of the CAEX attribute.</param>
        /// <param name="oldValue">The old value of the attribute.</param>
        /// <param name="newValue">The new value of the attribute.</param>
        /// <param name="changeMode">The change mode.</param>
        public CAEXElementChangeEventArgs(
            XElement caexElement,
            CAEXDocument document,
            XAttribute attribute,
            string attributeName,
            string oldValue,
            string newValue,
            CAEXElementChangeMode changeMode) : this(caexElement, document, changeMode)
        {
            // Chains to the three-argument constructor first, so the element, document and change
            // mode are set before the attribute details are added.
            this.CAEXAttribute = attribute;
            // Old and new values are plain strings copied at construction; later edits to the
            // attribute do not change what listeners see here.
            this.OldValue = oldValue;
            this.NewValue = newValue;
            // The name is stored separately from the XAttribute, so listeners can still read it
            // when that attribute object is null.
            this.CAEXAttributeName = attributeName;
        }

        /// <summary>
        /// Gets the current Attribute of the CAEX Element.
        /// </summary>
        /// <value>The CAEX Attribute.</value>
        public XAttribute CAEXAttribute { get; private set; }

        /// <summary>
        ///     Gets the current called CAEX Element.
        /// </summary>
        /// <value>The current CAEX Element.</value>
        public XElement CAEXElement { get; private set; }

        /// <summary>
        ///     Gets the CAEX Element Change Mode.
        /// </summary>
        /// <value>The CAEX Element Change Mode.</value>
        public CAEXElementChangeMode ChangeMode { get; private set; }

        /// <summary>
        /// Gets the CAEX Document.
        /// </summary>
        /// <value>
        /// The CAEX Document.
        /// </value>
        public CAEXDocument CAEXDocument { get; private set; }

        /// <summary>
        ///     Gets the value for the new CAEX Attribute value.
        /// </summary>
        /// <value>The new value of the attribute.</value>
        public string NewValue { get; private set; }

        /// <summary>
        /// Gets the CAEX Attribute name.
        /// </summary>
        /// <value>The CAEX Attribute name.</value>
        public string CAEXAttributeName { get; private set; }

        /// <summary>
        ///     Gets the old value of the current CAEX Attribute.
        /// </summary>
        /// <value>The old attribute value.</value>
        public string OldValue { get; private set; }
    }
}
