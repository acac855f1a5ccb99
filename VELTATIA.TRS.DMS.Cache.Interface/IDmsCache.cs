/*
 * Cache for DMS files: a room check by size, a cache-path lookup, and a registration call that
 * takes the checksum as a deferred Func<string>.
 */
using System;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.DMS.Cache.Interface
{
    public interface IDmsCache
    {
        bool IsAvailable(long size);
        string GetCachePath(DmsFile serverFile, string contentType);
        string Register(DmsFile serverLocationInfo, string contentType, Func<string> getChecksum);
    }
}
