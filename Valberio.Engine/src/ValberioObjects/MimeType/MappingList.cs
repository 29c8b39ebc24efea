/*
 * Holds a static table from a media type string to the file extensions listed for it, stored in
 * lowercase without a leading dot. Lookup by type is a direct key access using the default
 * case-sensitive string comparer, so "image/png" yields ["png"] while "Image/PNG" finds nothing.
 * Finding a type from an extension means scanning the value lists, and some extensions appear
 * under more than one key: "ico" under both icon types, and "bat" under application/x-msdownload
 * and application/octet-stream. The collection initializer calls Add for each entry, so a repeated
 * key would throw when the type is first initialized.
 */
using System.Collections.Generic;

namespace Valberio.Engine.ValberioObjects.MimeType
{
    internal partial class MappingList
    {
        // List based on Table of content for Content-Types from https://en.wikipedia.org/wiki/Media_type
        internal static Dictionary<string, List<string>> Mappings = new Dictionary<string, List<string>>
        {
            {"application/7z-x-compressed", new List<string> {"7z" } },
			{"application/zip", new List<string> {"zip" } },
			{"application/vnd.ms-cab-compressed", new List<string> {"cab" } },
			{"application/vnd.rar-x-compressed", new List<string> {"rar" } },
			{"application/x-tar", new List<string> {"tar" } },

			{"application/pdf", new List<string> {"pdf" } },
			{"application/msword", new List<string> {"doc", "dot" } },
			{"application/vnd.openxmlformats-officedocument.wordprocessingml.document", new List<string> {"docx",} },
			{"application/vnd.ms-excel", new List<string> {"xls", "xlt", "xla" } },
			{"application/vnd.ms-excel.sheet.binary.macroEnabled.12", new List<string> {"xlsb", } },
			{"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", new List<string> {"xlsx", } },

			{"image/gif", new List<string> {"gif" } },
			{"image/png", new List<string> {"png" } },
			{"image/jpeg", new List<string> {"jfif", "pjpeg", "jpeg", "pjp", "jpg" } },
			{"image/bmp", new List<string> {"bmp" } },
			{"image/webp", new List<string> {"webp" } },
			{"image/avif", new List<string> {"avif" } },
			{"image/apng", new List<string> {"apng" } },
			{"image/vnd.microsoft.icon", new List<string> {"ico" } },
			{"image/x-icon", new List<string> {"ico", "cur" } },
			{"image/svg+xml", new List<string> {"svg" } },

			{"text/html", new List<string> {"html", "htm", "shtm", "shtml" } },
			{"text/xml", new List<string> {"xml" } },
			{"text/css", new List<string> {"css" } },
			{"text/plain", new List<string> {"txt", "text", "conf", "def", "for", "i", "in" } },
			{"application/x-msdownload", new List<string> {"dll", "com", "bat", "exe" } },
			{"application/octet-stream", new List<string> {"bin", "cmx", "cnb", "cpt", "dat", "deploy", "dist", "dmp", "dms", "dpk", "dump", "elc", "fm", "gpg", "img", "msp", "pgp", "pkg", "print", "rb", "safariextz", "sig", "skp", "slb", "sxg", "tmp", "blend", "msx", "bat", "msi" }},
			{"application/x-bzip2", new List<string> {"bz2", "boz" }  },
		};

        /// <summary>
        /// Does nothing; Mappings is static and filled by the type initializer, so reading it needs
        /// no instance.
        /// </summary>
        public MappingList()
        {
        }
    }
}
