/*
 * Subclasses CAEXReferenceTable and overrides its element and reference registration, but each
 * override passes its arguments straight to the base unchanged.
 */
namespace Valberio.Engine.Services
{
    using System.Xml.Linq;

    internal class IDReferenceTable : CAEXReferenceTable
    {
        public override NodeCollection AddElement(string key, XElement element)
        {
            return base.AddElement(key, element);
        }

        /// <summary>
        /// The default null for referencedElement is passed on to the base unchanged.
        /// </summary>
        public override NodeCollection AddReference(string key, XAttribute reference, XElement referencedElement = null)
        {
            return base.AddReference(key, reference, referencedElement);
        }
    }
}
