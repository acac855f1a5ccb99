/*
 * A single lazily created instance whose getters read the settings on every call, so no value is
 * kept here; the two path checks normalize slashes and ignore case.
 */
using System;
using System.IO;

namespace VELTATIA.TRS.Viewer.Configuration
{
    /// <summary>
    /// Where the viewer caches submission files: a local folder (CacheLocation) served under a
    /// virtual URL (CacheUrl). With CacheType "DMS" the files are read from the DMS path itself.
    /// </summary>
    public sealed class CacheConfiguration
    {
        private static readonly Lazy<CacheConfiguration> _instance = new Lazy<CacheConfiguration>(() => new CacheConfiguration());

        private CacheConfiguration()
        {
        }

        public static CacheConfiguration Instance => _instance.Value;

        public string GetCacheLocation()
        {
            // The fallback order is the viewer's CacheLocation, then CommonSessionFolder from the
            // viewer or program settings, then a ViewerCache folder in the temp path. The default
            // is built first, so Path.GetFullPath on it runs even when CacheLocation is set.
            return ViewerAppSettings.GetViewerConfigValue("CacheLocation", Path.GetFullPath(ViewerAppSettings.GetConfigValue("CommonSessionFolder", Path.Combine(Path.GetTempPath(), "ViewerCache"))));
        }

        public string GetCacheUrl()
        {
            return ViewerAppSettings.GetViewerConfigValue("CacheUrl", "/ViewerCache/");
        }

        public string GetCacheUrlTrimStart()
        {
            // Example: "/ViewerCache/" becomes "ViewerCache/".
            return GetCacheUrl().TrimStart('/', '\\');
        }

        public bool IsDMSCachePath()
        {
            return string.Equals(ViewerAppSettings.GetViewerConfigValue("CacheType", string.Empty), "DMS", StringComparison.OrdinalIgnoreCase);
        }

        public bool IsFromCacheLocation(string path)
        {
            return IsUnder(path, GetCacheLocation());
        }

        public bool IsFromCacheUrl(string path)
        {
            return IsUnder(path, GetCacheUrl());
        }

        private static bool IsUnder(string path, string root)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(root))
            {
                return false;
            }
            // Example: root "C:\Cache\" becomes "C:/Cache/"; "c:\cache\a.pdf" is under it,
            // "C:/CacheOld/a.pdf" is not, and "C:\Cache" itself counts by the second test.
            var normalizedRoot = root.Replace('\\', '/').TrimEnd('/') + "/";
            var normalizedPath = path.Replace('\\', '/');
            return normalizedPath.StartsWith(normalizedRoot, StringComparison.OrdinalIgnoreCase)
                   || normalizedPath.TrimEnd('/').Equals(normalizedRoot.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
        }
    }
}
