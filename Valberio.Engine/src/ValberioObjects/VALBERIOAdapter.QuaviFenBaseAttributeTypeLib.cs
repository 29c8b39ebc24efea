using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;

namespace Valberio.Engine.ValberioObjects
{
    /// <summary>
    /// Holds the name and class paths of the base attribute type library, such as
    /// "QuaviFenBaseAttributeTypeLib/refURI".
    /// </summary>
    public static class QuaviFenBaseAttributeTypeLib
    {
        /// <summary>
        /// "QuaviFenBaseAttributeTypeLib"
        /// </summary>
        public const string QuaviFenBaseAttributeTypeLibName = "QuaviFenBaseAttributeTypeLib";

        /// <summary>
        /// "QuaviFenBaseAttributeTypeLib/refURI"
        /// </summary>
        public const string RefURI = QuaviFenBaseAttributeTypeLibName + "/" + RefURIAttributeType.REF_URI_ATTRIBUTE;

        /// <summary>
        /// True when the attribute's type (RefAttributeType) is the refURI attribute type or derives from it.
        /// </summary>
        public static bool IsRefUri(AttributeType attribute) =>
            attribute.RefAttributeType == RefURI || attribute.AttributeTypeReference?.ClassIsDerivedFrom(RefURI) == true;
    }
}
