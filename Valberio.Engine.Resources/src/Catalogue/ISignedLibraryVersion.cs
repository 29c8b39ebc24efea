using System;
using System.Collections.Generic;

namespace Valberio.Engine.Resources.Catalogue;

/// <summary>
/// Contract for a downloadable library version carrying its links, revision and signature.
/// </summary>
public interface ISignedLibraryVersion
{
    /// <summary>
    /// public installation link
    /// </summary>
    [Obsolete("Links are saved in the DownloadLinks Collection")]
    string DownloadLink { get; set; }

    /// <summary>
    /// Holds the installation links that replace the single obsolete DownloadLink.
    /// </summary>
    List<string> DownloadLinks { get; set; }

    /// <summary>
    /// Revision tag in downloaded library
    /// </summary>
    PublicLibraryCatalog.LibraryRevision Revision { get; set; }

    /// <summary>
    /// center protocol string
    /// </summary>
    string Signature { get; set; }
}
