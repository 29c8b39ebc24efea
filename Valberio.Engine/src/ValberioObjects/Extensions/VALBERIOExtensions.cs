using System.Collections.Generic;
using System.Linq;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.Services;

namespace Valberio.Engine.ValberioObjects.Extensions
{
    /// <summary>
    /// VALBERIO views of CAEX objects: the QuaviFen version and the writers of a document, groups,
    /// and the cardinality of external interfaces.
    /// </summary>
    public static class VALBERIOExtensions
    {
        private const string GroupRoleClassPath = "QuaviFenBaseRoleClassLib/QuaviFenBaseRole/Group";
        private const string CardinalityAttribute = "Cardinality";
        private const string MinOccurAttribute = "MinOccur";
        private const string MaxOccurAttribute = "MaxOccur";

        /// <summary>
        /// The QuaviFen version the document follows: the version it states, otherwise "2.0" for a
        /// CAEX 2.15 document and "2.10" for a CAEX 3.0 document.
        /// </summary>
        public static string QuaviFenVersion(this CAEXDocument document)
        {
            var stated = document.CAEXFile.QuaviFenVersion();
            return string.IsNullOrEmpty(stated) ? ValberioObjects.VALBERIOFile.DefaultQuaviFenVersion(document.Schema) : stated;
        }

        /// <summary>
        /// The QuaviFen version the file states, "" if it states none.
        /// </summary>
        public static string QuaviFenVersion(this CAEXFileType caexFile) => caexFile.VALBERIOFile().QuaviFenVersion;

        /// <summary>
        /// The writers the file records (2.15: writer headers, 3.0: source document information).
        /// </summary>
        public static IEnumerable<MetaInformation> GetMetaInformation(this CAEXFileType caexFile) => caexFile.VALBERIOFile().GetMetaInformation();

        /// <summary>
        /// The file seen as a VALBERIO document.
        /// </summary>
        public static VALBERIOFile VALBERIOFile(this CAEXFileType caexFile) => new(caexFile.Node);

        /// <summary>
        /// True when the element has a role that is the group role class or derives from it.
        /// </summary>
        public static bool IsVALBERIOGroup(this InternalElementType internalElement) => internalElement.HasRoleDerivedFrom(GroupRoleClassPath);

        /// <summary>
        /// True when the interface belongs to an instance hierarchy and its Cardinality attribute
        /// gives a whole number as MinOccur or MaxOccur, so that its internal links can be counted against it.
        /// </summary>
        public static bool HasVerifiableCardinality(this ExternalInterfaceType externalInterface) =>
            externalInterface.Node.Ancestors(externalInterface.XName("InstanceHierarchy")).Any() &&
            (externalInterface.MinCardinality() != null || externalInterface.MaxCardinality() != null);

        /// <summary>
        /// The MaxOccur of the interface's Cardinality attribute, null if it gives no whole number.
        /// </summary>
        public static int? MaxCardinality(this ExternalInterfaceType externalInterface) => Occurrence(externalInterface, MaxOccurAttribute);

        /// <summary>
        /// The MinOccur of the interface's Cardinality attribute, null if it gives no whole number.
        /// </summary>
        public static int? MinCardinality(this ExternalInterfaceType externalInterface) => Occurrence(externalInterface, MinOccurAttribute);

        /// <summary>
        /// True when more internal links end at the interface than its MaxOccur allows.
        /// </summary>
        public static bool MaxCardinalityViolation(this ExternalInterfaceType externalInterface) =>
            externalInterface.MaxCardinality() is int max && LinkCount(externalInterface) > max;

        /// <summary>
        /// True when fewer internal links end at the interface than its MinOccur demands.
        /// </summary>
        public static bool MinCardinalityViolation(this ExternalInterfaceType externalInterface) =>
            externalInterface.MinCardinality() is int min && LinkCount(externalInterface) < min;

        /// <summary>
        /// True when a role requirement or supported role class of the element references the role
        /// class at <paramref name="roleClassPath"/> or one derived from it.
        /// </summary>
        internal static bool HasRoleDerivedFrom(this InternalElementType internalElement, string roleClassPath) =>
            internalElement.RoleRequirements.Any(r => r.IsDerivedFromRoleClass(roleClassPath)) ||
            internalElement.SupportedRoleClass.Any(s => s.IsDerivedFromRoleClass(roleClassPath));

        private static int? Occurrence(ExternalInterfaceType externalInterface, string occurrence) =>
            int.TryParse(externalInterface.Attribute[CardinalityAttribute]?.Attribute[occurrence]?.Value?.Trim(), out var value) ? value : null;

        private static int LinkCount(ExternalInterfaceType externalInterface) =>
            ServiceLocator.QueryService.InternalLinksToInterface(externalInterface).Count();
    }
}
