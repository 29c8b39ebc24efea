using System.Xml.Linq;

namespace Valberio.Engine.Services.Lookup
{
    /// <summary>
    /// An element reported in a query result, together with the name of the attribute it is
    /// reported for.
    /// </summary>
    internal class ReferenceElement : CAEXReference
    {
        public ReferenceElement(XElement element, string referenceAttributeName)
            : base(element, referenceAttributeName)
        {
        }
    }
}
