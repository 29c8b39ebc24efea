using System.Xml.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.ValberioObjects.Extensions;

namespace Valberio.Engine.ValberioObjects
{
    /// <summary>
    /// An internal element seen as a facet: an internal element whose role (role requirement or
    /// supported role class) is the standard facet role class or derives from it.
    /// </summary>
    public class VALBERIOFacet : InternalElementType
    {
        private const string FacetRoleClassPath = "QuaviFenBaseRoleClassLib/QuaviFenBaseRole/Facet";

        public VALBERIOFacet(XElement internalElementNode) : base(internalElementNode)
        {
        }

        /// <summary>
        /// True when the element has a role that is the facet role class or derives from it.
        /// </summary>
        public bool IsFacet => this.HasRoleDerivedFrom(FacetRoleClassPath);
    }
}
