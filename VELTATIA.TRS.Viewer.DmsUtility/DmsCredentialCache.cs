/*
 * Stores and reads DMS credentials per viewer user, in a cache obtained from the ICacheFactory
 * resolved through the DI container. One shared instance serves all callers, and each method first
 * resolves the user's cache, then works on one entry by cache ID. A cached DmsCredential is
 * returned as is. A cached TrsUser is turned into a credential by re-encrypting each mapped
 * password, and domain users also get the logged-on user's mappings. Update and remove read
 * through that same path, change the mapping list and write the result back as a DmsCredential.
 */
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;
using System;
using System.Linq;
using VELTATIA.TRS.Common.Security.Base;
using System.Reflection;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Security.Cryptography;

namespace VELTATIA.TRS.Viewer.DmsUtility
{
    class DmsCredentialCache
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance only once, even when several
        /// threads ask at the same time; the private constructor leaves GetInstance as the only way
        /// to reach it.
        /// </summary>
        private static readonly Lazy<DmsCredentialCache> _instance = new Lazy<DmsCredentialCache>
            (() => new DmsCredentialCache());
        private static ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private DmsCredentialCache() { }
        internal static DmsCredentialCache GetInstance()
        {            
            return _instance.Value;
        }
        /// <summary>
        /// Resolves the factory on every call and passes both the user name and the region
        /// "User_Info_" plus that name, so user "alice" uses region "User_Info_alice".
        /// </summary>
        internal ICacheManager GetCacheManager(string userName)
        {
            var cacheManager = DIContainerAccess.Instance.Resolve<ICacheFactory>().GetCacheManager(userName, "User_Info" + "_" + userName);

            return cacheManager;
        }

        /// <summary>
        /// Replaces any entry already stored under cacheID; the null-conditional operators stop the
        /// log message from throwing when newDmsCredential is null.
        /// </summary>
        internal void CacheDmsCredential(string cacheID, DmsCredential newDmsCredential, string userName)
        {
            var cache = GetCacheManager(userName);
            _log.Info("Caching Dms Credential of '" + newDmsCredential?.DmsRepositoryName + " - " + newDmsCredential?.UserName + "' with CacheId: " + cacheID + ".");
            cache.AddOrUpdate(cacheID, newDmsCredential);
        }

        /// <summary>
        /// Returns a cached DmsCredential directly. A cached TrsUser instead yields a freshly built
        /// credential that is not written back. A missing entry, or an entry of any other type,
        /// gives null.
        /// </summary>
        internal DmsCredential GetDmsCredentialFromCache(string cacheID, string userName)
        {            
            _log.Info("Loading Dms Credention with CacheId: " + cacheID + ".");
            var cache = GetCacheManager(userName);            
            var dmsCredential = cache.GetData(cacheID) as DmsCredential;
            if (dmsCredential != null)
            {
                return dmsCredential;
            }
            var vwrUser = cache.GetData(cacheID) as TRS.Common.Security.Base.TrsUser;
            if (vwrUser != null)
            {
                // Stops with null when user management finds no user of that name; the result is
                // used only for this check.
                var velvovoUser = DIContainerAccess.Instance.ResolveFunc<IUserManagementService, TrsVwrUser>(x => x.GetUserByName(vwrUser.Name));
                if (velvovoUser == null)
                    return null;
                var userMappings = vwrUser.VelvovoUserMapping.Cast<UserMapping>().ToList();
                if (userMappings == null || userMappings.Count == 0)
                    return null;
                dmsCredential = new DmsCredential();
                dmsCredential.DmsMappings = new List<DmsMapping>();
                foreach (var mapping in userMappings)
                {
                    TrsUser mappedUser = mapping.User as TrsUser;
                    var user = DIContainerAccess.Instance.ResolveFunc<IUserManagementService, IUserGroup>(x => x.GetUserGroup(mappedUser.ID));
                    // The key that decrypts the stored password is the mapped user's name, unless
                    // the group lookup returns a TrsVwrUser. In that case domain users use its
                    // Name and all others use its FullName.
                    string defaultKey = null;
                    defaultKey = mappedUser.Name;
                    if (user != null)
                    {
                        if (user is TrsVwrUser)
                        {
                            defaultKey = (user as TrsVwrUser).UserType == UserType.Domain ? (user as TrsVwrUser).Name : (user as TrsVwrUser).FullName;
                        }
                    }
                    var dmsMapping = new DmsMapping
                    {
                        Dms = mapping.DataModel.Dms,
                        MappedUserName = mapping.DataModel.MappedUserName,                       
                        Volume = mapping.DataModel.Volume,                       
                    };
                    // Each password is decrypted with that per-user key and then encrypted again
                    // keyed by MappedUserName, so every mapping in the result is keyed by its own
                    // mapped user name.
                    string password = new DesEncode(mapping.DataModel.EncryptedPassword, true, defaultKey).DecryptValue;//decrypted
                    dmsMapping.EncryptedPassword = new DesEncode(password, false, dmsMapping.MappedUserName).EncryptValue;//encrypted
                    dmsCredential.DmsMappings.Add(dmsMapping);
                }
                // Only domain users get the logged-on user's mappings. Each one is added only when
                // no mapping has the same Dms and Volume (compared case-insensitively), so the
                // user's own mappings take precedence.
                if (vwrUser.UserType == TRS.Common.Security.Interface.UserType.Domain)
                {
                    var loggedOnDmsCredential = DIContainerAccess.Instance.ResolveFunc<IServiceHelper, DmsCredential>(e => e.GetDmsMetaRepository().LoggedOnUser);
                    
                    if (loggedOnDmsCredential != null && loggedOnDmsCredential.DmsMappings?.Count > 0)
                    {
                        foreach (var dmsSso in loggedOnDmsCredential?.DmsMappings)
                        {
                            if (!dmsCredential.DmsMappings.Any(x => string.Equals(x.Dms, dmsSso.Dms, StringComparison.InvariantCultureIgnoreCase) &&
                        string.Equals(x.Volume, dmsSso.Volume, StringComparison.InvariantCultureIgnoreCase)))
                                dmsCredential.DmsMappings.Add(dmsSso);
                        }
                    }
                }
                return dmsCredential;
            }             
            return null;
        }

        /// <summary>
        /// Removes the entry only when Contains reports the ID.
        /// </summary>
        internal void ClearCredentialCache(string cacheID, string userName)
        {
            _log.Info("Removing Dms Credention related to CacheId: " + cacheID + ".");
            var cache = GetCacheManager(userName);
            if (cache.Contains(cacheID))
                cache.RemoveData(cacheID);
        }
        /// <summary>
        /// Replaces or appends, matching on Dms and Volume case-insensitively. A matched item is
        /// removed and the new one appended, so it moves to the end: [A, B, C] with a new B becomes
        /// [A, C, B].
        /// </summary>
        private void UpdateListDmdMapping(List<DmsMapping> dmsMappings, DmsMapping item)
        {
            int foundIndex = dmsMappings.FindIndex(mapping =>
                string.Equals(mapping.Dms, item.Dms, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(mapping.Volume, item.Volume, StringComparison.InvariantCultureIgnoreCase));
            if (foundIndex >= 0)
            {
                dmsMappings.RemoveAt(foundIndex);
                dmsMappings.Add(item);
            }
            else
            {
                dmsMappings.Add(item);
            }
        }
        /// <summary>
        /// Does nothing when the list is null or empty. Otherwise the cached mapping list is
        /// replaced as a whole, not merged. A rebuilt TrsUser credential is stored back, so later
        /// reads take the DmsCredential branch. When there is no credential, or its list is null, a
        /// new one named after the viewer user is stored.
        /// </summary>
        internal void UpdateDmsCredentialCache(string cacheID, List<DmsMapping> dmsMappings, string vwrUserName)
        {
            DmsCredential dmsCredential = null;
            if (dmsMappings != null && dmsMappings.Count > 0)
            {
                dmsCredential = GetDmsCredentialFromCache(cacheID, vwrUserName);
                if (dmsCredential != null && dmsCredential.DmsMappings != null)
                {
                    dmsCredential.DmsMappings = dmsMappings;
                    CacheDmsCredential(cacheID, dmsCredential, vwrUserName);
                    _log.Info("Updated an existing Dms Credential of " + vwrUserName + " with CacheId: " + cacheID + ".");
                }
                else
                {
                    dmsCredential = new DmsCredential();
                    dmsCredential.UserName = vwrUserName;
                    dmsCredential.DmsMappings = dmsMappings;
                    CacheDmsCredential(cacheID, dmsCredential, vwrUserName);
                    _log.Info("Updated a new Dms Credential of " + vwrUserName + " with CacheId: " + cacheID + ".");
                }

            }
        }

        /// <summary>
        /// Works on a copy of the cached list and drops the first mapping that matches on Dms and
        /// Volume. The credential is written back even when nothing matched, which also replaces a
        /// cached TrsUser entry. Nothing is written when there is no credential or mapping list.
        /// </summary>
        internal void RemoveItemCache(DmsMapping dmsMapping, string cacheID, string userName)
        {
            DmsCredential dmsCredential = GetDmsCredentialFromCache(cacheID, userName);
            List<DmsMapping> dmsMappings = new List<DmsMapping>();
            if (dmsCredential != null && dmsCredential.DmsMappings != null)
            {
                dmsMappings = dmsCredential.DmsMappings.ToList<DmsMapping>();
                int foundIndex = dmsMappings.FindIndex(mapping =>
                    string.Equals(mapping.Dms, dmsMapping.Dms, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(mapping.Volume, dmsMapping.Volume, StringComparison.InvariantCultureIgnoreCase));
                if (foundIndex >= 0)
                {
                    _log.Info("Removing Dms Mapping: " + dmsMapping.Dms + " - " + dmsMapping.Volume + " - " +
                               dmsMapping.MappedUserName + " with CacheId: " + cacheID + ".");
                    dmsMappings.RemoveAt(foundIndex);
                    dmsCredential.DmsMappings = dmsMappings;
                }
                CacheDmsCredential(cacheID, dmsCredential, userName);
            }
        }
    }
}
