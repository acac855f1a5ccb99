/*
 * Keeps objects in memory by string key, with one lifetime in minutes shared by every entry.
 * ObjectCacheManager stores ObjectCache wrappers, which hold the data and the time it was stored,
 * in a SortedList and locks its SyncRoot around each access. Expiry is checked only when GetData
 * reads a key, and a stale entry is removed then. When CacheExpireMinutes is zero or below,
 * nothing is stored and reads return null.
 */
using System;

namespace VELTATIA.TRS.Common.Utility.Helper
{
    /// <summary>
    /// 缓存管理类
    /// </summary>
    public class ObjectCacheManager
    {
        private int expireMinutes = 0;
        private System.Collections.SortedList cacheList = new System.Collections.SortedList();

        /// <summary>
        /// Changing this also changes the lifetime of entries already stored, because each read
        /// compares an entry's age with the current value.
        /// </summary>
        public int CacheExpireMinutes
        {
            set { expireMinutes = value; }
            get { return expireMinutes; }
        }

        /// <summary>
        /// 取数据
        /// </summary>
        /// <param name="key">键值</param>
        /// <returns>返回object类型数据</returns>
        public object GetData(string key)
        {
            // A null result therefore means missing, expired, disabled or a stored null.
            if (CacheExpireMinutes <= 0) return null;   //没有缓存时间设置

            lock (cacheList.SyncRoot)
            {
                if (cacheList.ContainsKey(key))
                {
                    ObjectCache ch = cacheList[key] as ObjectCache;

                    // Example with 10 minutes: an entry stored 9.5 minutes ago is returned, and
                    // one stored 10 minutes ago is removed.
                    if ((DateTime.Now - ch.CacheTime).TotalMinutes < CacheExpireMinutes)
                    {
                        return ch.Data;
                    }
                    else
                    {
                        // Clear takes the same lock again, which a lock statement allows on the
                        // same thread.
                        Clear(key);
                    }

                }
            }
            return null;
        }

        /// <summary>
        /// 设置缓存 被缓存的数据必须是object类型
        /// </summary>
        /// <param name="key">键值</param>
        /// <param name="data">数据</param>
        public void SetData(string key, object data)
        {
            if (CacheExpireMinutes <= 0) return;
            lock (cacheList.SyncRoot)
            {
                ObjectCache oc = new ObjectCache();
                oc.CacheTime = DateTime.Now;
                oc.Data = data;
                // Overwrites any entry with this key and restarts its age. A null key throws,
                // because SortedList rejects null keys.
                cacheList[key] = oc;
            }
        }

        /// <summary>
        /// 清除某个key的缓存
        /// </summary>
        /// <param name="key"></param>
        public void Clear(string key)
        {
            lock (cacheList.SyncRoot)
            {
                if (cacheList.ContainsKey(key)) cacheList.Remove(key);
            }
        }

        /// <summary>
        /// 清除所有缓存
        /// </summary>
        public void ClearAll()
        {
            lock (cacheList.SyncRoot)
            {
                cacheList.Clear();
            }
        }
    }

    /// <summary>
    /// 缓存数据的类
    /// </summary>
    public class ObjectCache
    {
        private DateTime cacheTime;

        /// <summary>
        /// 缓存缓存时间
        /// </summary>
        public DateTime CacheTime
        {
            set { cacheTime = value; }
            get { return cacheTime; }
        }

        private object data;

        /// <summary>
        /// 缓存的数据
        /// </summary>
        public object Data
        {
            set { data = value; }
            get { return data; }
        }
    }
}
