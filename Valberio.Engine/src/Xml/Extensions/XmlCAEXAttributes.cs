using System.Xml.Linq;
using Valberio.Engine.CAEX.Extensions;

namespace Valberio.Engine.Xml.Extensions
{
    /// <summary>
    /// Reads CAEX reference attributes that hold the ID of a master element (mirror references).
    /// </summary>
    /// <remarks>
    /// Each member gives the raw candidate; whether it really is an ID and not a class path is
    /// decided by <see cref="CAEXPathBuilder.IsValidID"/> and
    /// <see cref="CAEXPathBuilder.IsValidAttributeReferenceID"/>.
    /// </remarks>
    public static class XmlCAEXAttributes
    {
        /// <summary>
        /// Gets the master ID of an Attribute: the ID part of an attribute reference
        /// "ID/Attribute/..." in its RefAttributeType.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The ID, or an empty string when the element is no Attribute or its
        /// RefAttributeType is no attribute reference (e.g. a class path).</returns>
        public static string AttributeMasterID(this XElement element)
        {
            if (element == null || !element.IsBasicAttribute())
            {
                return string.Empty;
            }

            var reference = element.Attribute("RefAttributeType")?.Value;
            if (string.IsNullOrEmpty(reference))
            {
                return string.Empty;
            }

            return CAEXPathBuilder.InstanceIDInAttributeReference(reference, element, out _);
        }

        /// <summary>
        /// Gets the master ID candidate of an ExternalInterface: the value of its RefBaseClassPath,
        /// which holds the master's ID when the interface is a mirror.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value, or an empty string when the element is no ExternalInterface or has
        /// no RefBaseClassPath.</returns>
        public static string ICMasterID(this XElement element)
        {
            if (element == null || !element.IsExternalInterface())
            {
                return string.Empty;
            }

            return element.Attribute("RefBaseClassPath")?.Value ?? string.Empty;
        }

        /// <summary>
        /// Gets the master ID candidate of an InternalElement: the value of its
        /// RefBaseSystemUnitPath, which holds the master's ID when the element is a mirror.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value, or an empty string when the element is no InternalElement or has no
        /// RefBaseSystemUnitPath.</returns>
        public static string IEMasterID(this XElement element)
        {
            if (element == null || !element.IsInternalElement())
            {
                return string.Empty;
            }

            return element.Attribute("RefBaseSystemUnitPath")?.Value ?? string.Empty;
        }
    }
}
