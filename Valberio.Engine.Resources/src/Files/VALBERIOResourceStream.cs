/*
 * Holds an opened stream with its file type and file name so they travel as one value. Nothing
 * here reads, positions or disposes the stream.
 */
using System.IO;

namespace Valberio.Engine.Resources.Files
{
    public class VALBERIOResourceStream
    {
        public VALBERIOResourceStream(Stream valberioFileStream, VALBERIOFileType valberioFileType, string valberioFileName)
        {
            VALBERIOFileStream = valberioFileStream;
            VALBERIOFileType = valberioFileType;
            VALBERIOFileName = valberioFileName;
        }

        public Stream VALBERIOFileStream { get; }

        public VALBERIOFileType VALBERIOFileType { get; }

        public string VALBERIOFileName { get; }
    }
}
