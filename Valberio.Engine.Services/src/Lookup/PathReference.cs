using System.Xml.Linq;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Xml.Extensions;

namespace Valberio.Engine.Services.Lookup
{
    /// <summary>
    /// A reference by CAEX path to a class, kept at the node of the referenced path.
    /// </summary>
    internal class PathReference : CAEXNodeReference
    {
        public PathReference(XElement element, string referenceAttributeName)
            : base(element, referenceAttributeName)
        {
        }

        /// <summary>
        /// Called after the referenced class or one of its ancestors was renamed from oldName to
        /// newName: a value that no longer leads to the referenced element gets its current path,
        /// or the new name when it held the old name alone. Null names (removed target) and
        /// targets without an element leave the value as it is.
        /// </summary>
        internal override bool Update(XElement referencedElement, string oldName, string newName)
        {
            if (referencedElement == null || (oldName == null && newName == null))
                return true;

            var path = referencedElement.CAEXPath();
            var value = ReferenceAttributeValue;
            if (ClassTable.GetPath(Element, value) == path)
                return true;

            SetValue(referencedElement, value == oldName ? newName : path);
            return true;
        }
    }
}
