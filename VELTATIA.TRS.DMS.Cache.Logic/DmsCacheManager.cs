/*
 * Decides whether a DMS file may use the local cache and keeps the cache and a working file in
 * step. Unity injects the cache factory and then calls Initialize to build the cache. GetData
 * reports the cache path and whether caching applies, and the caller hands that flag and path back
 * to SetData along with the working file path. SetData either registers the working file and moves
 * or copies it into the cache, or copies an existing cached file out to the working location.
 */
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.Logging;
using VELTATIA.TRS.DMS.Cache.Interface;
using System;
using System.IO;
using log4net;
using System.Reflection;
using VELTATIA.TRS.WCF.DMS.Implementation.MD5;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;
using VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.DMS.Cache.Logic
{
    public class DmsCacheManager : IDmsCacheManager
    {
        private static readonly ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private IDmsCache _cache = null;

        [Dependency]
        public Func<VELTATIA.TRS.DMS.Cache.Interface.IDmsCache> CreateDmsCacheInstance { get; set; }

        [InjectionMethod]
        public void Initialize()
        {
            _cache = CreateDmsCacheInstance();
        }

        public String GetData(DmsFile file, String contentType, out Boolean cacheAllowed)
        {
            // Caching is refused when Initialize produced no cache or the cache reports no room
            // for file.Size; in that case null is returned.
            cacheAllowed = _cache != null && _cache.IsAvailable(file.Size);           

            return cacheAllowed ? _cache.GetCachePath(file , contentType) : null;
        }

        public void SetData(DmsFile file, String contentType, Boolean cacheAllowed, string path, String cachedPath)
        {
            if (!cacheAllowed) return;

            string localPathDir;
            using (LogTimerFactory.FileSystemTimer(log, "GetDirectoryName for localPathDir"))
            {
                localPathDir = Path.GetDirectoryName(path);
            }


            // An empty cachedPath means there is no cache entry yet. The file is registered, and
            // the MD5 of the working file is computed only if Register invokes the callback.
            if (StringHelper.IsNullOrEmpty(cachedPath, true))
            {
                cachedPath = _cache.Register(file, contentType, () => new DmsMD5().GetMD5(path));

                string cachedPathDir;
                using (LogTimerFactory.FileSystemTimer(log, "GetDirectoryName for localPathDir"))
                {
                    cachedPathDir = Path.GetDirectoryName(cachedPath);
                }

                // When both paths share a directory, the file is moved, so nothing remains at path
                // afterwards; otherwise it is copied with overwrite.
                if (StringHelper.Equals(cachedPathDir, localPathDir, true, true, true))
                {
                    using (LogTimerFactory.FileSystemTimer(log, "ommon.Win.IO.File.Move(path, cachedPath)"))
                    {
                        Common.Win.IO.File.Move(path, cachedPath);
                    }
                }
                else
                {
                    using (LogTimerFactory.FileSystemTimer(log, "Common.Win.IO.File.Copy(path, cachedPath, true)"))
                    {
                        Common.Win.IO.File.Copy(path, cachedPath, true);
                    }

                }
            }
            else
            {
                string cachedPathDir = System.IO.Path.GetDirectoryName(cachedPath);
                // An existing entry is copied over the working path only when it sits in a
                // different directory.
                if (!StringHelper.Equals(cachedPathDir,localPathDir, true, true, true))
                {
                    using (LogTimerFactory.FileSystemTimer(log, "Common.Win.IO.File.Copy(cachedPath, path, true)"))
                    {
                        Common.Win.IO.File.Copy(cachedPath, path, true);
                    }
                }
            }
        }
    }
}
