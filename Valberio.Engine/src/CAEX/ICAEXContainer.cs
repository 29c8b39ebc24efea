
/*
 * Describes a CAEX wrapper that other CAEX objects can be inserted into.
 */
namespace Valberio.Engine.CAEX
{
    public interface ICAEXContainer : ICAEXWrapper, XML.IXMLWrapper
    {
        bool Insert(CAEXWrapper caexObject, bool asFirst = true);
    }
}
