/*
 * Contract for a keyed in-memory cache that CacheManager fulfils: reads, typed listing, timed or
 * permanent writes, and removal by key, by keyword or wholesale.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Caching;

namespace VELTATIA.TRS.Cache
{
    public interface ICacheManager
    {
        object GetData(string key);

    IEnumerable<KeyValuePair<string, T>> GetCaches<T>();

        bool Contains(string key);

        void AddOrUpdate(string key, object value);

        void AddOrUpdate(string key, object value, TimeSpan slidingExpiration);

        void AddOrUpdate(string key, object value, CacheEntryRemovedCallback removedCallback);

        void AddOrUpdate(string key, object value, TimeSpan slidingExpiration, CacheEntryRemovedCallback removedCallback);

        void AddOrUpdatePermanently(string key, object value);

        void RemoveData(string key);

        void TouchKey(string key);

        void ClearCacheByKeyword(string keyword);

        /// <summary>
        /// In CacheManager, ClearCache keeps permanent entries while ClearAll removes them too.
        /// </summary>
        void ClearCache();

        void ClearAll();
    }
}
