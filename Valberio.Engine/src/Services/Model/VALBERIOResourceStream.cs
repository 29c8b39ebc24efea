/*
 * Bundles an open stream with the file's format and name so they travel together; all three are
 * fixed at construction, and the stream is neither opened nor disposed here. The format is this
 * namespace's VALBERIOFileType, not the Files type that VALBERIOFileModel sets.
 */
using System.IO;
using Valberio.Engine;

namespace Valberio.Engine.Services.Model;

/// <summary>
///     holds the relevant valberio file stream.
/// </summary>
public class VALBERIOResourceStream
{
    public VALBERIOResourceStream(Stream valberioFileStream, VALBERIOFileType valberioFileType, string valberioFileName)
    {
        VALBERIOFileStream = valberioFileStream;
        VALBERIOFileType   = valberioFileType;
        VALBERIOFileName   = valberioFileName;
    }

    public Stream VALBERIOFileStream { get; }

    public VALBERIOFileType VALBERIOFileType { get; }

    public string VALBERIOFileName { get; }
}
