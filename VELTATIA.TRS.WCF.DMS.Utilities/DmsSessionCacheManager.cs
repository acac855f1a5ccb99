using System;
using System.Runtime.Caching;
using log4net;

namespace VELTATIA.TRS.WCF.DMS.Utilities
{
    /// <summary>
    /// This class is used for management session in-memory between DMS and Objectstore
    /// </summary>
    public class DmsSessionCacheManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (DmsSessionCacheManager));

        /// <summary>
        /// MemoryCache.Default is shared by the whole process, so these keys must not clash with
        /// keys that other code stores there.
        /// </summary>
        private readonly ObjectCache cache = MemoryCache.Default;

        /// <summary>
        /// Get a SessionObject object from cache
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public SessionObject Get(string key)
        {
            // Returns null when the key is absent, has expired, or holds a failed-cache marker
            // rather than a SessionObject.
            return cache.Get(key) as SessionObject;
        }

        public string GetFailedCache(string key)
		{
			return cache.Get(key) as string;
		}
		
        /// <summary>
        /// Add a SessionObject object to cache
        /// </summary>
        /// <param name="object2cached"></param>
        /// <param name="key"></param>
        /// <param name="idleExpiredDuration"></param>
        public void Add(SessionObject object2cached, string key, double idleExpiredDuration)
        {
            // Sliding expiry: each read resets the idle timer, and the entry is evicted after
            // idleExpiredDuration seconds without access.
            CacheItemPolicy policy = new CacheItemPolicy
                                         {
                                             SlidingExpiration = TimeSpan.FromSeconds(idleExpiredDuration),
                                             RemovedCallback = CacheEntryRemovedCallback
                                         };
            cache.Set(key, object2cached, policy);
        }
		
		public void AddFailedCache(string key, double idleExpiredDuration)
		{
			CacheItemPolicy policy = new CacheItemPolicy
                                         {
                                             SlidingExpiration = TimeSpan.FromSeconds(idleExpiredDuration),
                                             RemovedCallback = CacheEntryRemovedCallback
                                         };
			// The string marker reads back only through GetFailedCache; Get returns null for this
			// key.
			cache.Set(key, "true", policy);
		}


        /// <summary>
        /// Runs on expiry, on Remove and when Set replaces a key, so re-adding a key disposes the
        /// session object it replaces. String markers are skipped.
        /// </summary>
        private static void CacheEntryRemovedCallback(CacheEntryRemovedArguments args)
        {
            SessionObject obj = args.CacheItem.Value as SessionObject;
            if (obj != null)
                obj.Dispose();	
            obj = null;
        }
        /// <summary>
        /// Remove a SessionObject object from cache
        /// </summary>
        /// <param name="key"></param>
        public void Remove(string key)
        {
            if(cache.Contains(key))
                cache.Remove(key);
        }
    }
}
