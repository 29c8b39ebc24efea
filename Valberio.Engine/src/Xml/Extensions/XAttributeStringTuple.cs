/*
 * Pairs a LINQ to XML attribute with a separate string ID; the constructor stores both as given,
 * without checking one against the other.
 */
namespace Valberio.Engine.Xml.Extensions
{
    public struct XAttributeStringTuple
    {
        public System.Xml.Linq.XAttribute Attribute;
        public string ID;
        public XAttributeStringTuple(System.Xml.Linq.XAttribute attribute, string id)
        {
            this.Attribute = attribute;
            this.ID = id;
        }
    }
}
