/*
 * GetData reports a cacheAllowed flag through an out parameter, and SetData takes that flag back
 * together with the source and cached paths.
 */
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.DMS.Cache.Interface
{
    public interface IDmsCacheManager
    {
        string GetData(DmsFile file, string contentType, out bool cacheAllowed);
        void SetData(DmsFile file, string contentType, bool cacheAllowed, string path, string cachedPath);
    }
}
