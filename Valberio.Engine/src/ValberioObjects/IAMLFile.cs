/*
 * Describes a disposable handle to an AML file, identified by its file path.
 */
using System;

namespace Valberio.Engine.ValberioObjects
{
    public interface IAMLFile : IDisposable
    {
        string FilePath { get; }
    }
}
