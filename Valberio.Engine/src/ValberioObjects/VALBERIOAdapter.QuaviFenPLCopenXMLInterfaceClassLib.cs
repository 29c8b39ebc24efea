/*
 * Gives the PLCopen XML interface class library its name, a single VariableInterface path with a
 * derivation test, and a wrapper tied to a document. The wrapper follows the same steps as the
 * logic interface library: it reuses the library found by name in the document, or else fetches a
 * bundled stream by name, QuaviFen version and schema version, imports it and wraps the imported
 * node. IsLoaded only checks whether the library is present.
 */
using Valberio.Engine.ValberioObjects.Extensions;
using Valberio.Engine.Resources.VALBERIOStandard;
using System.Xml.Linq;

using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;

namespace Valberio.Engine.ValberioObjects
{
    /// <summary>
    /// Only one class path is defined here,
    /// "QuaviFenPLCopenXMLInterfaceClassLib/VariableInterface".
    /// </summary>
    public static class QuaviFenPLCopenXMLInterfaceClassLib
    {
        /// <summary>
        /// "QuaviFenPLCopenXMLInterfaceClassLib"
        /// </summary>
        public const string QuaviFenPLCopenXMLInterfaceClassLibName = "QuaviFenPLCopenXMLInterfaceClassLib";

        /// <summary>
        /// "QuaviFenPLCopenXMLInterfaceClassLib/VariableInterface"
        /// </summary>
        public const string VariableInterface = QuaviFenPLCopenXMLInterfaceClassLibName + "/" + nameof(VariableInterface);

        /// <summary>
        /// This tests against the path "QuaviFenPLCopenXMLInterfaceClassLib/VariableInterface".
        /// It is a different class from the VariableInterface of the logic library, even though the
        /// short names match.
        /// </summary>
        public static bool IsVariableInterface(InterfaceClassType interfaceClass) => interfaceClass.IsDerivedFromInterfaceClass(VariableInterface);
    }

    public class QuaviFenPLCopenXMLInterfaceClassLibType : VALBERIOLibraryType<InterfaceFamilyType>, IInterfaceClassContainer
    {
        internal QuaviFenPLCopenXMLInterfaceClassLibType(XElement roleClassLib) : base(roleClassLib)
        {
            // Each InterfaceClass child is wrapped as an InterfaceFamilyType owned by this
            // wrapper.
            CreateElementSequence = (o) => new CAEXSequenceOfCAEXObjectsWithReference<InterfaceFamilyType>(o, AttributeNames.InterfaceClass, InterfaceFamilyType.Constructor, () => this);
        }

        public CAEXSequenceOfCAEXObjectsWithReference<InterfaceFamilyType> InterfaceClass => this.LibraryElements;

        public static QuaviFenPLCopenXMLInterfaceClassLibType InterfaceClassLib(CAEXDocument document)
        {
            // A library already present under the name constant is wrapped and returned without
            // loading.
            var lib = document.CAEXFile.InterfaceClassLib[QuaviFenPLCopenXMLInterfaceClassLib.QuaviFenPLCopenXMLInterfaceClassLibName];
            if (lib != null)
            {
                return new QuaviFenPLCopenXMLInterfaceClassLibType(lib.Node);
            }

            // When GetQuaviFenLibrary returns no stream for these versions, the result is null.
            var stream = VALBERIOLibraries.GetQuaviFenLibrary(QuaviFenPLCopenXMLInterfaceClassLib.QuaviFenPLCopenXMLInterfaceClassLibName, document.QuaviFenVersion(), document.SchemaVersionString);
            if (stream == null) return null;

            // The callback imports the same-named library from the loaded document, and lib?.Node
            // below is null when the cast does not produce an InterfaceClassLibType.
            lib = LoadExternalLibrary(document, stream, (doc) => document.CAEXFile.ImportInterfaceClassLib(doc.CAEXFile.InterfaceClassLib[QuaviFenPLCopenXMLInterfaceClassLib.QuaviFenPLCopenXMLInterfaceClassLibName])) as InterfaceClassLibType;
            return new QuaviFenPLCopenXMLInterfaceClassLibType(lib?.Node);
        }

        public static bool IsLoaded(CAEXDocument document)
        {
            // A null document is reported as not loaded instead of throwing.
            if (document == null) return false;

            return document.CAEXFile.InterfaceClassLib[QuaviFenPLCopenXMLInterfaceClassLib.QuaviFenPLCopenXMLInterfaceClassLibName] != null;
        }
    }
}
