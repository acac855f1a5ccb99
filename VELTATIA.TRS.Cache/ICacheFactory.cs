/*
 * Hands out ICacheManager instances by optional session and manager name, and clears them all.
 */
namespace VELTATIA.TRS.Cache
{
    public interface ICacheFactory
    {
        ICacheManager GetCacheManager();

        ICacheManager GetCacheManager(string cacheManagerName);

        ICacheManager GetCacheManager(string sessionName, string cacheManagerName);

        void ClearAll();
    }
}
