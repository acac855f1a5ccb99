/*
 * Joins two path parts with a separator chosen by the caller, after trimming trailing separators
 * from each part.
 */
using System;
using System.IO;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic.Helper
{
    /// <summary>
    /// The constructor is private and throws, so Combine is called statically.
    /// </summary>
    public class PathHelper
    {
        private PathHelper()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only trailing separators are trimmed, and only the current platform's
        /// Path.DirectorySeparatorChar and AltDirectorySeparatorChar count; leading ones on path2
        /// stay. Example on Windows with '/': ("m1\", "us/", '/') gives "m1/us". When path1 is
        /// empty, path2 comes back untrimmed, and when path2 is empty, the trimmed path1 is
        /// returned.
        /// </summary>
        public static string Combine(string path1, string path2, char directorySeparatorChar)
        {
            var separatorChars = new[]
            {
                Path.DirectorySeparatorChar,
                Path.AltDirectorySeparatorChar
            };

            var noPath1 = StringHelper.IsNullOrEmpty(path1, true);
            if (noPath1) return path2;

            path1 = path1.TrimEnd(separatorChars);

            var noPath2 = StringHelper.IsNullOrEmpty(path2, true);
            if (noPath2) return path1;
            path2 = path2.TrimEnd(separatorChars);

            return $"{path1}{directorySeparatorChar}{path2}";
        }
    }
}
