using System.Xml.Linq;

namespace Valberio.Engine.Services.Lookup
{
    /// <summary>
    /// A reference into an external document, written as "alias@path" or "alias@ID".
    /// </summary>
    internal class AliasReference : CAEXNodeReference
    {
        public AliasReference(XElement element, string referenceAttributeName)
            : base(element, referenceAttributeName)
        {
        }

        /// <summary>
        /// NAME for a reference by path, ID for a reference by ID.
        /// </summary>
        internal CAEXNode.Identifier Identifier { get; set; }

        internal bool IsPathReference => Identifier == CAEXNode.Identifier.NAME;

        /// <summary>
        /// Puts the new alias in front of the referenced path or ID; a blank new alias, or a value
        /// that does not start with the old alias, is left as it is.
        /// </summary>
        internal override bool Update(XElement referencedElement, string oldAlias, string newAlias)
        {
            var value = ReferenceAttributeValue;
            if (string.IsNullOrWhiteSpace(newAlias) || string.IsNullOrEmpty(oldAlias) || value == null ||
                !value.StartsWith(oldAlias + "@"))
                return true;

            SetValue(referencedElement, newAlias + value.Substring(oldAlias.Length));
            return true;
        }
    }
}
