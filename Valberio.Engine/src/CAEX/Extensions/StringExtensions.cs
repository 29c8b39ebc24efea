using System;

namespace Valberio.Engine.CAEX.Extensions
{
    /// <summary>
    /// String helpers for CAEX IDs.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Gets the normalized form of a GUID: lower case, hyphenated, without braces
        /// ("d" format, the form of <see cref="CAEXObject.NewGUID"/>). Differently written forms of
        /// the same GUID ("{ABC...}", "abc...") give the same result.
        /// </summary>
        /// <param name="id">The ID.</param>
        /// <returns>The normalized GUID, or an empty string (never null) when the value is null or
        /// not a GUID.</returns>
        public static string NormalizedGUID(this string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return string.Empty;
            }

            return Guid.TryParse(id.Trim(), out var guid) ? guid.ToString("D") : string.Empty;
        }

        /// <summary>
        /// Tells whether the value is a GUID in any of the usual forms (with or without braces or
        /// hyphens).
        /// </summary>
        public static bool IsGUID(this string id)
        {
            return !string.IsNullOrWhiteSpace(id) && Guid.TryParse(id.Trim(), out _);
        }
    }
}
