using Valberio.Engine.CAEX;

namespace Valberio.Engine.ValberioObjects
{
    /// <summary>
    /// A CAEX object that holds attributes (an instance, a class or a role requirement), seen
    /// as the owner of VALBERIO standard attributes. It wraps the same element as the object.
    /// </summary>
    public class ObjectWithVALBERIOAttributes : CAEXWrapper
    {
        /// <param name="objectWithAttributes">The object whose element is wrapped.</param>
        public ObjectWithVALBERIOAttributes(IObjectWithAttributes objectWithAttributes) : base(objectWithAttributes.Node)
        {
        }
    }
}
