using System;

namespace Valberio.Engine.CAEX.Commands
{
    /// <summary>
    ///     Kinds of change announced with a <see cref="CAEXElementChangeEventArgs"/>. Flags: one
    ///     change may carry several kinds (e.g. a Name that is also a name reference).
    /// </summary>
    [Flags]
    public enum CAEXElementChangeMode
    {
        /// <summary>No change kind.</summary>
        None = 0,

        /// <summary>An element was added.</summary>
        Add = 1 << 0,

        /// <summary>An element is removed.</summary>
        Remove = 1 << 1,

        /// <summary>A value (element text or content, or a plain attribute) was set.</summary>
        SetValue = 1 << 2,

        /// <summary>The ID attribute was set.</summary>
        SetID = 1 << 3,

        /// <summary>The Name attribute was set.</summary>
        SetName = 1 << 4,

        /// <summary>An attribute holding an ID reference was set.</summary>
        SetIDReference = 1 << 5,

        /// <summary>An attribute (or version element text) holding a path reference was set.</summary>
        SetPathReference = 1 << 6,

        /// <summary>An attribute holding a name reference was set.</summary>
        SetNameReference = 1 << 7,

        /// <summary>An ID has changed.</summary>
        IDChanged = 1 << 8,

        /// <summary>A name has changed.</summary>
        NameChanged = 1 << 9,

        /// <summary>A path has changed.</summary>
        PathChanged = 1 << 10,

        /// <summary>An alias has changed.</summary>
        AliasChanged = 1 << 11,

        /// <summary>An ID reference has changed.</summary>
        IDReferenceChanged = 1 << 12,

        /// <summary>An ID reference is about to change.</summary>
        IDReferenceWillChange = 1 << 13,

        /// <summary>A name reference has changed.</summary>
        NameReferenceChanged = 1 << 14,

        /// <summary>A name reference is about to change.</summary>
        NameReferenceWillChange = 1 << 15,

        /// <summary>A path reference has changed.</summary>
        PathReferenceChanged = 1 << 16,

        /// <summary>A path reference is about to change.</summary>
        PathReferenceWillChange = 1 << 17
    }
}
