/*
 * Gives the logic interface class library its full class paths, derivation tests and a wrapper
 * tied to a document. The predicates pass the path constants to IsDerivedFromInterfaceClass. The
 * wrapper finds the library in a CAEX document by the same name constant, or fetches a bundled
 * copy chosen by library name, QuaviFen version and schema version and imports it. IsLoaded only
 * checks whether the library is present.
 */
using Valberio.Engine.ValberioObjects.Extensions;
using Valberio.Engine.Resources.VALBERIOStandard;
using System.Xml.Linq;

using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;

namespace Valberio.Engine.ValberioObjects
{
    /// <summary>
    /// Holds the name and full class paths of the logic interface class library. Each path is the
    /// library name, a slash, then the class name, for example
    /// "QuaviFenLogicInterfaceClassLib/LogicModelInterface". These strings are what the
    /// derivation tests below compare against, so renaming a constant changes which classes match.
    /// </summary>
    public static class QuaviFenLogicInterfaceClassLib
    {
        /// <summary>
        /// "QuaviFenLogicInterfaceClassLib"
        /// </summary>
        public const string QuaviFenLogicInterfaceClassLibName = "QuaviFenLogicInterfaceClassLib";

        /// <summary>
        /// "QuaviFenLogicInterfaceClassLib/SequencingLogicModelInterface"
        /// </summary>
        public const string SequencingLogicModelInterface = QuaviFenLogicInterfaceClassLibName + "/" + nameof(SequencingLogicModelInterface);

        /// <summary>
        /// "QuaviFenLogicInterfaceClassLib/LogicModelElementInterface"
        /// </summary>
        public const string LogicModelElementInterface = QuaviFenLogicInterfaceClassLibName + "/" + nameof(LogicModelElementInterface);

        /// <summary>
        /// "QuaviFenLogicInterfaceClassLib/VariableInterface"
        /// </summary>
        public const string VariableInterface = QuaviFenLogicInterfaceClassLibName + "/" + nameof(VariableInterface);

        /// <summary>
        /// "QuaviFenLogicInterfaceClassLib/BehaviourLogicModelInterface"
        /// </summary>
        public const string BehaviourLogicModelInterface = QuaviFenLogicInterfaceClassLibName + "/" + nameof(BehaviourLogicModelInterface);

        /// <summary>
        /// "QuaviFenLogicInterfaceClassLib/InterlockingVariableInterface"
        /// </summary>
        public const string InterlockingVariableInterface = QuaviFenLogicInterfaceClassLibName + "/" + nameof(InterlockingVariableInterface);

        /// <summary>
        /// "QuaviFenLogicInterfaceClassLib/LogicModelInterface"
        /// </summary>
        public const string LogicModelInterface = QuaviFenLogicInterfaceClassLibName + "/" + nameof(LogicModelInterface);

        /// <summary>
        /// "QuaviFenLogicInterfaceClassLib/InterlockingLogicModelInterface"
        /// </summary>
        public const string InterlockingLogicModelInterface = QuaviFenLogicInterfaceClassLibName + "/" + nameof(InterlockingLogicModelInterface);

        /// <summary>
        /// Each predicate tests derivation from one full path, so IsLogicModelInterface(c) asks
        /// IsDerivedFromInterfaceClass whether c derives from
        /// "QuaviFenLogicInterfaceClassLib/LogicModelInterface".
        /// </summary>
        public static bool IsBehaviourLogicModelInterface(InterfaceClassType interfaceClass) => interfaceClass.IsDerivedFromInterfaceClass(BehaviourLogicModelInterface);
        public static bool IsInterlockingLogicModelInterface(InterfaceClassType interfaceClass) => interfaceClass.IsDerivedFromInterfaceClass(InterlockingLogicModelInterface);
        public static bool IsInterlockingVariableInterface(InterfaceClassType interfaceClass) => interfaceClass.IsDerivedFromInterfaceClass(InterlockingVariableInterface);
        public static bool IsLogicModelElementInterface(InterfaceClassType interfaceClass) => interfaceClass.IsDerivedFromInterfaceClass(LogicModelElementInterface);
        public static bool IsLogicModelInterface(InterfaceClassType interfaceClass) => interfaceClass.IsDerivedFromInterfaceClass(LogicModelInterface);
        public static bool IsSequencingLogicModelInterface(InterfaceClassType interfaceClass) => interfaceClass.IsDerivedFromInterfaceClass(SequencingLogicModelInterface);
        public static bool IsVariableInterface(InterfaceClassType interfaceClass) => interfaceClass.IsDerivedFromInterfaceClass(VariableInterface);
    }

    /// <summary>
    /// Typed view over the logic interface class library element, whose elements are its
    /// InterfaceClass children.
    /// </summary>
    public class QuaviFenLogicInterfaceClassLibType : VALBERIOLibraryType<InterfaceFamilyType>, IInterfaceClassContainer
    {
        internal QuaviFenLogicInterfaceClassLibType(XElement roleClassLib) : base(roleClassLib)
        {
            // Wraps each child named by AttributeNames.InterfaceClass as an InterfaceFamilyType
            // owned by this wrapper, the same scheme the other interface library wrappers in these
            // files use.
            CreateElementSequence = (o) => new CAEXSequenceOfCAEXObjectsWithReference<InterfaceFamilyType>(o, AttributeNames.InterfaceClass, InterfaceFamilyType.Constructor, () => this);
        }

        /// <summary>
        /// Exposes the base LibraryElements under the name InterfaceClass.
        /// </summary>
        public CAEXSequenceOfCAEXObjectsWithReference<InterfaceFamilyType> InterfaceClass => this.LibraryElements;

        public static QuaviFenLogicInterfaceClassLibType InterfaceClassLib(CAEXDocument document)
        {
            // The lookup uses the name constant, and a library already present is wrapped directly
            // without loading anything.
            var lib = document.CAEXFile.InterfaceClassLib[QuaviFenLogicInterfaceClassLib.QuaviFenLogicInterfaceClassLibName];
            if (lib != null)
            {
                return new QuaviFenLogicInterfaceClassLibType(lib.Node);
            }

            // GetQuaviFenLibrary selects the bundled library by its name plus the document's
            // QuaviFen and schema versions. A null stream ends with a null result.
            var stream = VALBERIOLibraries.GetQuaviFenLibrary(QuaviFenLogicInterfaceClassLib.QuaviFenLogicInterfaceClassLibName, document.QuaviFenVersion(), document.SchemaVersionString);
            if (stream == null) return null;

            // The callback picks the same-named library out of the loaded document and hands it to
            // this document's ImportInterfaceClassLib. The returned object is cast to
            // InterfaceClassLibType.
            lib = LoadExternalLibrary(document, stream, (doc) => document.CAEXFile.ImportInterfaceClassLib(doc.CAEXFile.InterfaceClassLib[QuaviFenLogicInterfaceClassLib.QuaviFenLogicInterfaceClassLibName])) as InterfaceClassLibType;
            // lib?.Node is null when the cast above does not produce an InterfaceClassLibType.
            return new QuaviFenLogicInterfaceClassLibType(lib?.Node);
        }

        public static bool IsLoaded(CAEXDocument document)
        {
            // A null document is reported as not loaded instead of throwing.
            if (document == null) return false;

            // Presence is decided by the same name lookup that InterfaceClassLib tries first, and
            // nothing is loaded here.
            return document.CAEXFile.InterfaceClassLib[QuaviFenLogicInterfaceClassLib.QuaviFenLogicInterfaceClassLibName] != null;
        }
    }
}
