/*
 * Wraps one System.Runtime.Caching MemoryCache per instance and tracks which keys were written as
 * permanent. Every write goes through Set, which updates that key set under a lock before writing
 * the cache. The AddOrUpdate overloads without a span fall back to a sliding window of
 * AppSetting.SessionIdleTime minutes. ClearCache uses the key set to spare permanent entries,
 * while RemoveData, ClearCacheByKeyword and ClearAll drop keys from both the set and the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using VELTATIA.TRS.Common.Configuration.AppSetting;

namespace VELTATIA.TRS.Cache
{
    /// <summary>
    /// A named in-memory cache. Entries expire after the session idle time unless they were added
    /// permanently or with their own sliding expiration; reading or touching an entry renews it.
    /// </summary>
    public class CacheManager : ICacheManager
    {
        private readonly MemoryCache _cache;
        /// <summary>
        /// Keys whose last write came through AddOrUpdatePermanently. A HashSet is not thread-safe,
        /// so every access goes through _syncRoot.
        /// </summary>
        private readonly HashSet<string> _permanentKeys = new HashSet<string>();
        private readonly object _syncRoot = new object();

        public CacheManager(string name)
        {
            Name = name;
            // Each instance gets its own MemoryCache, so two managers built with the same name
            // still hold separate entries.
            _cache = new MemoryCache(name);
        }

        public string Name { get; }

        /// <summary>
        /// Read on every add, so a change to SessionIdleTime affects later writes; with 20 the
        /// window is 20 minutes.
        /// </summary>
        private static TimeSpan DefaultSlidingExpiration => TimeSpan.FromMinutes(AppSetting.SessionIdleTime);

        public object GetData(string key)
        {
            // A null key yields null instead of the exception MemoryCache.Get throws. Stored
            // values are never null, so null also means the key is absent or expired.
            return key == null ? null : _cache.Get(key);
        }

        /// <summary>
        /// ToList copies the matches, so the result does not change when entries later expire or
        /// are removed.
        /// </summary>
        public IEnumerable<KeyValuePair<string, T>> GetCaches<T>()
    {
        // The entries whose values are of the given type, keyed by cache key.
        return _cache.Where(entry => entry.Value is T).Select(entry => new KeyValuePair<string, T>(entry.Key, (T)entry.Value)).ToList();
    }

    public bool Contains(string key)
        {
            return key != null && _cache.Contains(key);
        }

        public void AddOrUpdate(string key, object value)
        {
            AddOrUpdate(key, value, DefaultSlidingExpiration, null);
        }

        public void AddOrUpdate(string key, object value, TimeSpan slidingExpiration)
        {
            AddOrUpdate(key, value, slidingExpiration, null);
        }

        public void AddOrUpdate(string key, object value, CacheEntryRemovedCallback removedCallback)
        {
            AddOrUpdate(key, value, DefaultSlidingExpiration, removedCallback);
        }

        public void AddOrUpdate(string key, object value, TimeSpan slidingExpiration, CacheEntryRemovedCallback removedCallback)
        {
            // A zero span means no sliding expiration, so with no absolute expiration such an
            // entry never expires by time. MemoryCache rejects a negative span or one over a year
            // with ArgumentOutOfRangeException.
            var policy = new CacheItemPolicy { SlidingExpiration = slidingExpiration, RemovedCallback = removedCallback };
            Set(key, value, policy, false);
        }

        public void AddOrUpdatePermanently(string key, object value)
        {
            // NotRemovable keeps the entry from eviction under memory pressure, and with no
            // expiration set it stays until removed.
            Set(key, value, new CacheItemPolicy { Priority = CacheItemPriority.NotRemovable }, true);
        }

        public void RemoveData(string key)
        {
            // A null key is ignored rather than passed on to MemoryCache.Remove.
            if (key == null) return;
            lock (_syncRoot)
            {
                _permanentKeys.Remove(key);
            }
            _cache.Remove(key);
        }

        public void TouchKey(string key)
        {
            // Reading an entry renews its sliding expiration.
            GetData(key);
        }

        public void ClearCacheByKeyword(string keyword)
        {
            // An empty keyword would match every key, since any string contains the empty string,
            // so it returns without removing anything.
            if (string.IsNullOrEmpty(keyword)) return;
            // Keys are copied with ToList before any removal so the cache is not changed while it
            // is enumerated. The match is ordinal and case-sensitive: keyword App1 removes
            // App1_Sub and App10 alike.
            foreach (var key in _cache.Select(entry => entry.Key).Where(k => k.Contains(keyword)).ToList())
            {
                // RemoveData also drops the permanent mark, so matching permanent entries go too.
                RemoveData(key);
            }
        }

        public void ClearCache()
        {
            // Permanent entries stay; everything else goes.
            List<string> keys;
            lock (_syncRoot)
            {
                // The key list is built under the lock so the permanent set cannot change
                // mid-query; removal then runs outside the lock.
                keys = _cache.Select(entry => entry.Key).Where(k => !_permanentKeys.Contains(k)).ToList();
            }
            foreach (var key in keys)
            {
                _cache.Remove(key);
            }
        }

        public void ClearAll()
        {
            // Unlike ClearCache, this removes permanent entries as well, through RemoveData.
            foreach (var key in _cache.Select(entry => entry.Key).ToList())
            {
                RemoveData(key);
            }
        }

        private void Set(string key, object value, CacheItemPolicy policy, bool permanent)
        {
            // Set is the only write path, so a null key always throws here.
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (_syncRoot)
            {
                // Marks are updated on every write: a permanent key later rewritten through
                // AddOrUpdate loses its mark and is then removed by ClearCache.
                if (permanent) _permanentKeys.Add(key);
                else _permanentKeys.Remove(key);
            }
            // MemoryCache does not hold null values, so a null value removes the entry.
            if (value == null)
            {
                _cache.Remove(key);
                return;
            }
            // Set replaces any existing entry together with its policy, so the new expiration and
            // callback apply from this write on.
            _cache.Set(key, value, policy);
        }
    }
}
