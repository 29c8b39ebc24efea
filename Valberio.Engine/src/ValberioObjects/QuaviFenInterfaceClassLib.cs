using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;

namespace Valberio.Engine.ValberioObjects
{
    /// <summary>
    /// Holds the name and class paths of the standard interface class library, such as
    /// "QuaviFenInterfaceClassLib/QuaviFenBaseInterface/ExternalDataConnector".
    /// </summary>
    public static class QuaviFenInterfaceClassLib
    {
        /// <summary>
        /// "QuaviFenInterfaceClassLib"
        /// </summary>
        public const string QuaviFenInterfaceClassLibName = "QuaviFenInterfaceClassLib";

        /// <summary>
        /// "QuaviFenInterfaceClassLib/QuaviFenBaseInterface/ExternalDataConnector"
        /// </summary>
        public const string ExternalDataConnector = QuaviFenInterfaceClassLibName + "/QuaviFenBaseInterface/" + nameof(ExternalDataConnector);

        /// <summary>
        /// True when the interface's class is the external data connector (also when only named by
        /// its path, the library not being loaded) or derives from it.
        /// </summary>
        public static bool IsExternalDataConnector(this ExternalInterfaceType externalInterface) =>
            externalInterface.RefBaseClassPath == ExternalDataConnector || externalInterface.IsDerivedFromInterfaceClass(ExternalDataConnector);
    }
}
