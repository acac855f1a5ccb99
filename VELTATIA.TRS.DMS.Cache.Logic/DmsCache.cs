/*
 * Implements IDmsCache by forwarding every call to a FileBaseCache, which is created on first use
 * from an injected factory.
 */
using VELTATIA.TRS.DMS.Cache.Interface;
using System;

using VELTATIA.TRS.WCF.DMS.Domain;
using Unity;

namespace VELTATIA.TRS.DMS.Cache.Logic
{
    public class DmsCache : IDmsCache
    {
        private FileBaseCache _fileBaseCache;

        [Dependency]
        public Func<FileBaseCache> GetFileBaseCache { get; set; }

        /// <summary>
        /// Calls the factory once and keeps the result; if the factory is unset or returns null,
        /// this returns null and the next access tries again.
        /// </summary>
        protected FileBaseCache FileBaseCache
        {
            get
            {
                if (_fileBaseCache == null && GetFileBaseCache != null)
                {
                    _fileBaseCache = GetFileBaseCache();
                }

                return _fileBaseCache;
            }
        }

        public bool IsAvailable(long size)
        {
            return FileBaseCache.IsAvailable(size);
        }

        public String GetCachePath(DmsFile serverFile, String contentType)
        {
            return FileBaseCache.GetCachePath(serverFile, contentType);
        }

        /// <summary>
        /// getChecksum is passed on unevaluated, so FileBaseCache decides whether the checksum is
        /// ever computed.
        /// </summary>
        public String Register(DmsFile serverLocationInfo, String contentType, Func<string> getChecksum)
        {
            return FileBaseCache.Register(serverLocationInfo, contentType, getChecksum);
        }
        
        public String GetTempFileName()
        {
            return FileBaseCache.GetTempFileName();
        }
    }
}
