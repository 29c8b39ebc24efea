using System;
using System.IO;
using System.Xml.Linq;
using Valberio.Engine.CAEX;

namespace Valberio.Engine.ValberioObjects
{
    /// <summary>
    /// Base of the adapters of the standard libraries: a library whose elements are of type
    /// <typeparamref name="T"/>, plus the loading of a bundled library into a document.
    /// </summary>
    public abstract class VALBERIOLibraryType<T> : CAEXLibrary<T> where T : CAEXObject
    {
        protected VALBERIOLibraryType(XElement libraryNode) : base(libraryNode)
        {
        }

        /// <summary>
        /// The class with the full path <paramref name="classPath"/> (library name first), null if
        /// the document holds none of that type.
        /// </summary>
        public T QuaviFenClass(string classPath) => CAEXDocument?.FindByPath(classPath, false) as T;

        /// <summary>
        /// Loads the library document from <paramref name="stream"/> (the stream is disposed) and
        /// lets <paramref name="importLibrary"/> import from it into <paramref name="document"/>.
        /// Returns the import result, or null when the loaded document has another schema.
        /// </summary>
        protected static CAEXWrapper LoadExternalLibrary(CAEXDocument document, Stream stream, Func<CAEXDocument, CAEXWrapper> importLibrary)
        {
            var libraryDocument = CAEXDocument.LoadFromStream(stream);
            try
            {
                return libraryDocument.Schema == document.Schema ? importLibrary(libraryDocument) : null;
            }
            finally
            {
                // The loaded document is only the source of the copy; services drop what they hold of it.
                libraryDocument.Unload();
            }
        }
    }
}
