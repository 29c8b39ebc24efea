/*
 * Gives the logic role class library its full class paths, role derivation tests and a wrapper
 * tied to a document. The predicates pass the paths to IsDerivedFromRoleClass, and the wrapper's
 * properties hand the same paths to QuaviFenClass to fetch single role classes. RoleClassLib
 * returns the wrapper: it reuses a library of that name already in the document, or imports a
 * bundled one chosen by name and versions. Unlike the interface library wrappers here, this
 * wrapper has no IsLoaded check.
 */
using Valberio.Engine.ValberioObjects.Extensions;
using Valberio.Engine.Resources.VALBERIOStandard;
using System.Xml.Linq;

using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;

namespace Valberio.Engine.ValberioObjects
{
    /// <summary>
    /// Holds the name and full class paths of the logic role class library, such as
    /// "QuaviFenLogicRoleClassLib/LogicModelObject".
    /// </summary>
    public static class QuaviFenLogicRoleClassLib
    {
        /// <summary>
        /// "QuaviFenLogicRoleClassLib"
        /// </summary>
        public const string QuaviFenLogicRoleClassLibName = "QuaviFenLogicRoleClassLib";

        /// <summary>
        /// "QuaviFenLogicRoleClassLib/InterlockingSourceGroup"
        /// </summary>
        public const string InterlockingSourceGroup = QuaviFenLogicRoleClassLibName + "/" + nameof(InterlockingSourceGroup);

        /// <summary>
        /// "QuaviFenLogicRoleClassLib/InterlockingTargetGroup"
        /// </summary>
        public const string InterlockingTargetGroup = QuaviFenLogicRoleClassLibName + "/" + nameof(InterlockingTargetGroup);

        /// <summary>
        /// "QuaviFenLogicRoleClassLib/LogicModelObject"
        /// </summary>
        public const string LogicModelObject = QuaviFenLogicRoleClassLibName + "/" + nameof(LogicModelObject);

        /// <summary>
        /// This accepts any IObjectWithRoleReference. IsDerivedFromRoleClass decides what counts as
        /// derived from the given full path.
        /// </summary>
        public static bool IsInterlockingSourceGroup(IObjectWithRoleReference role) => role.IsDerivedFromRoleClass(InterlockingSourceGroup);

        public static bool IsInterlockingTargetGroup(IObjectWithRoleReference role) => role.IsDerivedFromRoleClass(InterlockingTargetGroup);

        public static bool IsLogicModelObject(IObjectWithRoleReference role) => role.IsDerivedFromRoleClass(LogicModelObject);
    }

    public class QuaviFenLogicRoleClassLibType : VALBERIOLibraryType<RoleFamilyType>, IRoleClassContainer
    {
        internal QuaviFenLogicRoleClassLibType(XElement roleClassLib) : base(roleClassLib)
        {
            // Children named by AttributeNames.RoleClass become RoleFamilyType objects owned by
            // this wrapper.
            CreateElementSequence = (o) => new CAEXSequenceOfCAEXObjectsWithReference<RoleFamilyType>(o, AttributeNames.RoleClass, RoleFamilyType.Constructor, () => this);
        }

        /// <summary>
        /// Each of these properties calls QuaviFenClass with the full path on every access, for
        /// example "QuaviFenLogicRoleClassLib/InterlockingSourceGroup".
        /// </summary>
        public RoleFamilyType InterlockingSourceGroup => this.QuaviFenClass(QuaviFenLogicRoleClassLib.InterlockingSourceGroup);

        public RoleFamilyType InterlockingTargetGroup => this.QuaviFenClass(QuaviFenLogicRoleClassLib.InterlockingTargetGroup);

        public RoleFamilyType LogicModelObject => this.QuaviFenClass(QuaviFenLogicRoleClassLib.LogicModelObject);

        public static QuaviFenLogicRoleClassLibType RoleClassLib(CAEXDocument document)
        {
            // A library already present under the name constant is wrapped and returned without
            // loading.
            var lib = document.CAEXFile.RoleClassLib[QuaviFenLogicRoleClassLib.QuaviFenLogicRoleClassLibName];
            if (lib != null)
            {
                return new QuaviFenLogicRoleClassLibType(lib.Node);
            }

            // When GetQuaviFenLibrary returns no stream for this name and these versions, the
            // result is null.
            var stream = VALBERIOLibraries.GetQuaviFenLibrary(QuaviFenLogicRoleClassLib.QuaviFenLogicRoleClassLibName, document.QuaviFenVersion(), document.SchemaVersionString);
            if (stream == null) return null;

            // Role class libraries go through ImportRoleClassLib and are cast to RoleClassLibType,
            // following the same steps as the interface library loaders.
            lib = LoadExternalLibrary(document, stream, (doc) => document.CAEXFile.ImportRoleClassLib(doc.CAEXFile.RoleClassLib[QuaviFenLogicRoleClassLib.QuaviFenLogicRoleClassLibName])) as RoleClassLibType;
            return new QuaviFenLogicRoleClassLibType(lib?.Node);
        }

        /// <summary>
        /// Exposes the base LibraryElements as RoleClass.
        /// </summary>
        public CAEXSequenceOfCAEXObjectsWithReference<RoleFamilyType> RoleClass => this.LibraryElements;
    }
}
