/*
 * Wraps the QuaviFenInterfaceClassLib interface class library of a CAEX document. The static
 * loader returns the copy already in the document, or else imports a bundled copy matched to the
 * document's versions. IsLoaded reports whether the library is present without loading it.
 */
using System.Xml.Linq;
using Valberio.Engine.CAEX;

using Valberio.Engine.ValberioObjects.Extensions;
using Valberio.Engine.Resources.VALBERIOStandard;
using Valberio.Engine.CAEX.Extensions;

namespace Valberio.Engine.ValberioObjects
{
    public class QuaviFenInterfaceClassLibType : VALBERIOLibraryType<InterfaceFamilyType>, IInterfaceClassContainer
    {
        internal QuaviFenInterfaceClassLibType(XElement roleClassLib) : base(roleClassLib)
        {
            // Child elements named by AttributeNames.InterfaceClass become InterfaceFamilyType
            // objects whose owner is this wrapper.
            CreateElementSequence = (o) => new CAEXSequenceOfCAEXObjectsWithReference<InterfaceFamilyType>(o, AttributeNames.InterfaceClass, InterfaceFamilyType.Constructor, () => this);
        }

        public CAEXSequenceOfCAEXObjectsWithReference<InterfaceFamilyType> InterfaceClass => this.LibraryElements;

        public static QuaviFenInterfaceClassLibType InterfaceClassLib(CAEXDocument document)
        {
            // The lookup is by library name, so a library already in the document is wrapped and
            // nothing is imported.
            var lib = document.CAEXFile.InterfaceClassLib["QuaviFenInterfaceClassLib"];
            if (lib != null)
            {
                return new QuaviFenInterfaceClassLibType(lib.Node);
            }

            // The bundled library is chosen by the document's QuaviFen version together with
            // its schema version.
            var stream = VALBERIOLibraries.QuaviFenInterfaceClassLib(document.QuaviFenVersion(), document.SchemaVersionString);
            // Without a bundled stream for these versions, the method returns null and never calls
            // LoadExternalLibrary.
            if (stream == null) return null;

            // The callback takes the library of the same name out of the loaded document and
            // passes it to this document's ImportInterfaceClassLib.
            lib = LoadExternalLibrary(document, stream, (doc) => document.CAEXFile.ImportInterfaceClassLib(doc.CAEXFile.InterfaceClassLib["QuaviFenInterfaceClassLib"])) as InterfaceClassLibType;
            return new QuaviFenInterfaceClassLibType(lib?.Node);
        }

        public static bool IsLoaded(CAEXDocument document)
        {
            if (document == null) return false;

            // This only checks presence by name and never loads or imports.
            return document.CAEXFile.InterfaceClassLib["QuaviFenInterfaceClassLib"] != null;
        }
    }
}
