using System;
using System.IO;
using System.IO.Packaging;

namespace Valberio.Engine.ValberioObjects
{
    /// <summary>
    /// A container file: a package that holds a document together with the files it refers to,
    /// each stored as a part. Opened read-only; dispose it to close the file.
    /// </summary>
    public class QuaviFenContainer : IAMLFile
    {
        private readonly Package _package;

        /// <summary>
        /// Opens the container file at <paramref name="filePath"/> for reading.
        /// </summary>
        public QuaviFenContainer(string filePath)
        {
            FilePath = Path.GetFullPath(filePath);
            _package = Package.Open(FilePath, FileMode.Open, FileAccess.Read);
        }

        public string FilePath { get; }

        /// <summary>
        /// The part that a relative reference (as written in the document, e.g. "lib/file.valberio")
        /// points to; null if the container holds no such part or the reference cannot name a part.
        /// </summary>
        public PackagePart GetPart(Uri relativeUri)
        {
            try
            {
                // A null or absolute reference, or one that cannot name a part, throws an ArgumentException.
                var partUri = PackUriHelper.CreatePartUri(relativeUri);
                return _package.PartExists(partUri) ? _package.GetPart(partUri) : null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        public void Dispose()
        {
            _package.Close();
            GC.SuppressFinalize(this);
        }
    }
}
