using System;
using System.Collections.Concurrent;
using System.Reflection;
using log4net;

namespace VELTATIA.TRS.Cache
{
    /// <summary>
    /// Hands out one cache manager per session and cache name, kept for the life of the process.
    /// </summary>
    public class CacheFactory : ICacheFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string DefaultCacheManagerName = "Default";

        private static readonly ConcurrentDictionary<string, CacheManager> CacheManagers = new ConcurrentDictionary<string, CacheManager>(StringComparer.OrdinalIgnoreCase);

        public ICacheManager GetCacheManager()
        {
            return GetCacheManager(string.Empty, DefaultCacheManagerName);
        }

        public ICacheManager GetCacheManager(string cacheManagerName)
        {
            return GetCacheManager(string.Empty, cacheManagerName);
        }

        public ICacheManager GetCacheManager(string sessionName, string cacheManagerName)
        {
            // A session (usually the user name) gets its own cache beside the shared one of the same name.
            string key = string.IsNullOrEmpty(sessionName) ? cacheManagerName ?? DefaultCacheManagerName : sessionName + "|" + cacheManagerName;
            return CacheManagers.GetOrAdd(key, name =>
            {
                if (Log.IsDebugEnabled) Log.Debug($"Creating cache manager '{name}'");
                return new CacheManager(name);
            });
        }

        public void ClearAll()
        {
            foreach (var cacheManager in CacheManagers.Values)
            {
                cacheManager.ClearAll();
            }
        }
    }
}
