using System;
using System.IO;

namespace VELTATIA.TRS.Viewer.Utilities
{
    /// <summary>
    /// Path forms of a submission file: the file-system form (GetUncPath) and the relative form
    /// used under the cache folder and cache URL (GetVDPath).
    /// </summary>
    public static class PathUtil
    {
        public static string GetUncPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return path;
            if (Uri.TryCreate(path, UriKind.Absolute, out var uri) && uri.IsFile)
            {
                return uri.LocalPath;
            }
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// "\\server\share\app\0001" and "C:\app\0001" give "server/share/app/0001" and "app/0001".
        /// </summary>
        public static string GetVDPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return string.Empty;
            var relative = path.Replace('\\', '/');
            var scheme = relative.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0) relative = relative.Substring(scheme + 3);
            if (relative.Length > 1 && relative[1] == ':') relative = relative.Substring(2);
            return relative.TrimStart('/');
        }
    }
}
