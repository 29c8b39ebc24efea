using System;
using System.Linq;
using System.Xml.Linq;

namespace Valberio.Engine.Xml.Extensions
{
    /// <summary>
    /// XML attribute specific Linq operations.
    /// </summary>
    public static class XmlLinqExtensions
    {
        /// <summary>
        /// Adds attribute after self
        /// </summary>
        public static void AddAfterSelf(this XAttribute self, XAttribute value)
        {
            AddToIndex(self, value, isAfter: true);
        }

        /// <summary>
        /// Adds attribute before self
        /// </summary>
        public static void AddBeforeSelf(this XAttribute self, XAttribute value)
        {
            AddToIndex(self, value, isAfter: false);
        }

        /// <summary>
        /// XElement keeps attributes as a linked list with no positional insert. The whole set is
        /// rebuilt so the new attribute lands beside self in document order.
        /// </summary>
        private static void AddToIndex(XAttribute self, XAttribute value, bool isAfter)
        {
            if (self == null) throw new ArgumentNullException(nameof(self));
            if (value == null) throw new ArgumentNullException(nameof(value));

            var parent = self.Parent;
            // A detached attribute has no sibling order to insert into.
            if (parent == null) throw new ArgumentException("Attribute does not belong to any element.");

            var attributes = parent.Attributes().ToList();
            int index = attributes.IndexOf(self);
            // For example, with attributes [A, B, C] and self = B, inserting X after gives index
            // 2, so the order becomes [A, B, X, C]; inserting before gives [A, X, B, C].
            attributes.Insert(index + (isAfter ? 1 : 0), value);

            // All attributes are removed first so that re-adding the list does not hit duplicates.
            // A name already on the element is refused before the removal, so no attribute is lost.
            if (parent.Attribute(value.Name) != null) throw new InvalidOperationException("Duplicate attribute.");
            parent.RemoveAttributes();
            parent.Add(attributes);
        }
    }
}
