/*
 * Manages DMS credential mappings for users and groups: it lists, adds, changes and deletes mapped
 * DMS logins, and checks them against their DMS volumes. Lookups go through the user-mapping
 * service from Unity, and the result rows are turned into DmsCredentialModel objects. Every write
 * goes to the database first, then UpdateCacheAfterMapping refreshes the per-user cache entry for
 * the caller's bearer token and, when Redis is enabled, writes a notification key. Add and delete
 * also update the DmsManager credential cache for the user and, for a group, for each member.
 * Verification decrypts the stored password, re-encrypts it for the DMS mapping, and asks the
 * repository to log in to the volume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Composition;
using Unity;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Http;
using log4net;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using StackExchange.Redis;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    /// <summary>
    /// Admin business logic for DMS credentials, built on BaseAdminLogic, which supplies
    /// LoggedinUser and GetUserGroupService.
    /// </summary>
    public class DmsCredential : BaseAdminLogic
    {
        /// <summary>
        /// Gives access to the current request; UpdateCacheAfterMapping reads the Authorization
        /// header through it.
        /// </summary>
        private IHttpContextAccessor httpContextAccessor;
        /// <summary>
        /// Wraps the injected cache factory in a delegate, so callers get a cache factory by
        /// calling it.
        /// </summary>
        protected Func<ICacheFactory> GetCacheFactory;
        /// <summary>
        /// Set by the constructor, though no method here reads it; Redis is reached through a new
        /// ConnectionMultiplexer instead.
        /// </summary>
        private readonly Microsoft.Extensions.Caching.Distributed.IDistributedCache _distributedCache;
        /// <summary>
        /// Supplies the RedisCache:Enable flag and the RedisCache:Configuration connection string.
        /// </summary>
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Filled by Unity property injection and called once per operation to get a user-mapping
        /// service.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IUserMapping> GetUserMappingService { get; set; }

        [global::Unity.Dependency]
        public Func<FolderBusiness> GetDmsFolderBusiness { get; set; }

        /// <summary>
        /// One logger for the class; each public operation logs its failure here before rethrowing,
        /// except VerifyDmsCredential, which only logs.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Stores the injected request accessor, cache factory, distributed cache and configuration
        /// for later calls.
        /// </summary>
        public DmsCredential(IHttpContextAccessor _httpContextAccessor, ICacheFactory cacheFactor, Microsoft.Extensions.Caching.Distributed.IDistributedCache distributedCache, IConfiguration configuration)
        {
            httpContextAccessor = _httpContextAccessor;
            GetCacheFactory = () => cacheFactor;
            _distributedCache = distributedCache;
            _configuration = configuration;
        }


        /// <summary>
        /// Reads the algorithm name from AppSetting.CryptographyDBAlgorithm; a missing or
        /// unparseable value gives CryptographyAlgorithm.None.
        /// </summary>
        public CryptographyAlgorithm EncryptionConfiguration
        {
            get
            {
                if (Enum.TryParse(AppSetting.CryptographyDBAlgorithm, out CryptographyAlgorithm algorithm))
                {
                    return algorithm;
                }
                else
                {
                    return CryptographyAlgorithm.None;
                }
            }
        }

        /// <summary>
        /// True when the logged-in user has any of the three admin privileges; without a login
        /// service or user it is false.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if (ServiceHelper.LoginService != null && ServiceHelper.LoginService.User != null && ServiceHelper.LoginService.User != null)
                {
                    // Privileges are refreshed for the current product first, so that a recent
                    // grant or revoke counts in this check.
                    LoggedinUser.RefreshPrivileges(LoggedinUser.ProductId);
                    // The combined privilege set for "DEFAULT"; a null set means no privileges and
                    // gives false.
                    var privilege = ServiceHelper.LoginService.User.GetCombinedPrivileges("DEFAULT", String.Empty, 4L);
                    if (privilege == null)
                        return false;

                    if (privilege.GetPrivilege(AdminPrivileges.CanManageSecurity) || privilege.GetPrivilege(AdminPrivileges.CanModifyAdminUserMapping)
                        || privilege.GetPrivilege(AdminPrivileges.CanModifySelfUserMapping))
                        return true;

                    return false;
                }
                return false;
            }
        }

        #region Service API

        /// <summary>
        /// With IsEnabled, returns the mappings of every distinct key. Without it, returns the
        /// caller's own mappings only when the array is exactly one key equal to the caller's ID;
        /// otherwise the list is empty. For example, caller 5 asking for {5} gets its own rows, but
        /// {5,7} or {5,5} returns nothing.
        /// </summary>
        public async Task<List<DmsCredentialModel>> GetDmsCredential(long[] userKeys)
        {
            try
            {
                var credentialService = GetUserMappingService();
                List<DmsCredentialModel> dmsCredentialModels = new List<DmsCredentialModel>();
                // Used only as a converter through Data2Model; its own values are never returned.
                var IdMap = new DmsCredentialModel();
                // Removes duplicate keys, so {5,5,7} queries users 5 and 7 once each.
                var ids = userKeys.Select(i => i).Distinct();
                // Used only by the non-privileged branch to compare the requested key with the
                // caller's ID.
                var loggedUser = ServiceHelper.LoginService.User as TrsUser;

                if (IsEnabled)
                {
                    foreach (var id in ids)
                    {
                        IUser IdUser = VELVOVOUser.GetUser(id);
                        foreach (UserMapping credentialMapping in credentialService.GetUserMappingList(IdUser))
                        {
                            dmsCredentialModels.Add(IdMap.Data2Model(credentialMapping));
                        }
                    }
                }
                else
                {
                    // The check uses the raw array length, before duplicates are removed.
                    if (userKeys.Length == 1 && userKeys[0] == loggedUser.ID)
                    {
                        IUser IdUser = VELVOVOUser.GetUser(userKeys[0]);
                        foreach (UserMapping cred in credentialService.GetUserMappingList(IdUser))
                        {
                            dmsCredentialModels.Add(IdMap.Data2Model(cred));
                        }
                    }
                }

                // All work is synchronous, so the result is wrapped in a completed task.
                return await Task.FromResult(dmsCredentialModels);
            }
            catch (Exception ex)
            {
                Log.Error("GetDmsCredential", ex);
                // Rethrows with the original stack after logging.
                throw;
            }
        }

        /// <summary>
        /// Returns the mappings of every group that each distinct user key belongs to, without an
        /// IsEnabled check. Key 0 adds no groups. A user in two groups gets both groups' rows, and
        /// a group shared by two keys is listed once per key.
        /// </summary>
        public async Task<List<DmsCredentialModel>> GetDmsCredentialOfGroupsByUserKey(long[] userKeys)
        {
            try
            {
                var credentialService = GetUserMappingService();
                List<DmsCredentialModel> dmsCredentialModels = new List<DmsCredentialModel>();
                var IdMap = new DmsCredentialModel();
                var ids = userKeys.Select(i => i).Distinct();
                var loggedUser = ServiceHelper.LoginService.User as TrsUser;
                foreach (var id in ids)
                {
                    IUser user = VELVOVOUser.GetUser(id);
                    // Group IDs for this key only; the list starts empty for each key.
                    ArrayList groups = new ArrayList();
                    if (id != 0)
                    {
                        var group = user.GetRelations(false);
                        foreach (IGroup item in group)
                        {
                            groups.Add(item.ID);
                        }
                    }
                    foreach (var item in groups)
                    {
                        IUser IdUser = VELVOVOUser.GetUser((long)item);
                        // Groups that are not activated are skipped.
                        if (IdUser == null || IdUser.IsActivated)
                        {
                            foreach (UserMapping credentialMapping in credentialService.GetUserMappingList(IdUser))
                            {
                                dmsCredentialModels.Add(IdMap.Data2Model(credentialMapping));
                            }
                        }
                    }
                }
                return await Task.FromResult(dmsCredentialModels);
            }
            catch (Exception ex)
            {
                Log.Error("GetDmsCredential", ex);
                throw;
            }

        }

        /// <summary>
        /// Update cache system after mapping credential for user
        /// </summary>
        /// <param name="idUser">IUser object</param>
        /// <param name="map">IUserMapping object</param>
        public void UpdateCacheAfterMapping(IUser idUser, IUserMapping map)
        {
            // Bearer token of the current request; it is the key of the cached user entry.
            var sToken = httpContextAccessor?.HttpContext?.Request?.Headers["Authorization"];
            var token = sToken.ToString().Replace("Bearer ", "");

            var cacheFactory = GetCacheFactory();
            // Cache manager scoped by the user's name, so entries of other users are not affected.
            var cacheMnr = cacheFactory.GetCacheManager(idUser.Name, "User_Info_" + idUser.Name);
            // Removes the user entry and the "Viewer_" entry for this token before the fresh user
            // is stored.
            cacheMnr.RemoveData(token);
            cacheMnr.RemoveData("Viewer_" + token);
            // Reloads the user so the cache holds data that includes the new mapping.
            var user = VELVOVOUser.GetUser(idUser.ID, true);
            cacheMnr.AddOrUpdatePermanently(token, user);

            // A missing or non-boolean RedisCache:Enable value parses to false and skips the
            // notification.
            bool.TryParse(_configuration["RedisCache:Enable"], out var distributedcache);
            if (distributedcache)
            {
                // The key joins name and token with "__", e.g. name u1 and token abc give
                // "u1__abc", with "Notification_UserMap" as its value.
                var cachenotifymap = idUser.Name + "__" + token;
                // Opens a connection for this call only; the using declaration disposes it when
                // the method returns.
                using var connectionMultiplexer = ConnectionMultiplexer.Connect(_configuration["RedisCache:Configuration"], null);
                var database = connectionMultiplexer.GetDatabase();
                database.StringSet(cachenotifymap, "Notification_UserMap");
            }
        }

        /// <summary>
        /// Deletes mapping id of userkey, then clears cached credentials. Returns false when
        /// GetDmsCredential does not return that mapping, including when the caller may not see it
        /// under the IsEnabled rule.
        /// </summary>
        public async Task<bool> DeleteDmsCredential(long id, long userkey)
        {
            try
            {
                IUser idUser = VELVOVOUser.GetUser(userkey);
                IUser user = idUser;
                var credentialService = GetUserMappingService();
                IUserMapping map = credentialService.CreateUserMapping();
                map.User = user;
                map.ID = id;
                // Reads the existing rows through the same privilege rule as listing, to find the
                // stored volume, mapped name and DMS of the mapping.
                List<DmsCredentialModel> dmsCredentialModels = await this.GetDmsCredential(new[] { userkey });
                if (dmsCredentialModels == null || dmsCredentialModels.Count == 0)
                {
                    return await Task.FromResult(false);
                }

                var row = dmsCredentialModels.FirstOrDefault(e => e.UserMappingKey == id);
                if (row == null)
                {
                    return await Task.FromResult(false);
                }
                // These stored values are copied onto the mapping before DeleteDb, since the
                // caller passes only the ID.
                map.DataModel.Volume = row.Volume.ToString();
                map.DataModel.MappedUserName = row.MappedUserName;
                map.DataModel.Dms = row.Dms;
                map.DeleteDb();

                // The cache refresh comes after the database delete, so the reloaded user no
                // longer has the mapping.
                UpdateCacheAfterMapping(idUser, map);

                using IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository();
                // With no driver endpoint for this DMS, or no matching volume, the DMS cache step
                // is skipped and true is still returned.
                string driverUrl = ServiceHelper.DmsManager.GetDriverServiceEndpoint(row.Dms);
                if (!string.IsNullOrEmpty(driverUrl))
                {
                    DmsVolume dmsVolume = repository.GetVolume(driverUrl, row.Volume);
                    if (dmsVolume != null)
                    {
                        ServiceHelper.DmsManager.RemoveCachedCredential(dmsVolume, user, row.MappedUserName);
                        // For a group, each member's cached credential for this mapped name is
                        // removed as well, since members use the group's mapping.
                        if (user.DataModel.Type == (long)VelvovoUsergroupType.Group)
                        {
                            var group = GetUserGroupService().GetUserGroup(userkey);
                            var relations = group.GetRelations(false);
                            foreach (IUser item in relations)
                            {
                                // Remove DMSCredential in cache
                                ServiceHelper.DmsManager.RemoveCachedCredential(dmsVolume, item, row.MappedUserName);
                            }
                        }
                    }
                }

                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.Error("DeleteDmsCredential", ex);
                throw;
            }

        }

        /// <summary>
        /// userkeys is a comma-separated list, e.g. "3,8" inserts the same mapping for users 3 and
        /// 8. A non-numeric entry makes long.Parse throw, the error is logged and rethrown, and
        /// users processed before it keep their inserted rows.
        /// </summary>
        public async Task<bool> AddDmsCredential(DmsCredentialModel dmsCredentialModel, string userkeys)
        {
            try
            {
                var keys = userkeys.Split(',');
                for (int i = 0; i < keys.Length; i++)
                {
                    IUser idUser = VELVOVOUser.GetUser(long.Parse(keys[i]));
                    IUser user = idUser;
                    var credentialService = GetUserMappingService();
                    IUserMapping map = credentialService.CreateUserMapping();
                    map.User = user;
                    map.DataModel.Volume = dmsCredentialModel.Volume.ToString();
                    map.DataModel.MappedUserName = dmsCredentialModel.MappedUserName;
                    map.DataModel.Dms = dmsCredentialModel.Dms;
                    // The incoming password is decrypted with DES, with MappedUserName as the last
                    // argument, and read back through DecryptValue.
                    IEncodeString encryptPassword = CryptographyProvider.InitializeFactories().ExecuteCreation(CryptographyAlgorithm.DES, dmsCredentialModel.EncryptedPassword, true, dmsCredentialModel.MappedUserName);
                    // The plain password is re-encoded as DesEncode with the user's Name before
                    // being stored.
                    map.UserPassword = new DesEncode(encryptPassword.DecryptValue, false, map.User.Name);
                    map.InsertDb();
                    IUser IdUser = idUser;
                    // Runs for each key, so each user's cache entry for the caller's token is
                    // refreshed in turn.
                    UpdateCacheAfterMapping(IdUser, map);

                    using IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository();
                    // A repository is opened per key and disposed at the end of each loop pass.
                    string driverUrl = ServiceHelper.DmsManager.GetDriverServiceEndpoint(dmsCredentialModel.Dms);
                    if (!string.IsNullOrEmpty(driverUrl))
                    {
                        DmsVolume dmsVolume = repository.GetVolume(driverUrl, dmsCredentialModel.Volume);
                        ServiceHelper.DmsManager.AddCachedCredential(dmsVolume, user);
                        // Group members also get the credential added to the DmsManager cache.
                        if (user.DataModel.Type == (long)VelvovoUsergroupType.Group)
                        {
                            var group = GetUserGroupService().GetUserGroup(long.Parse(keys[i]));
                            var relations = group.GetRelations(false);
                            foreach (IUser item in relations)
                            {
                                ServiceHelper.DmsManager.AddCachedCredential(dmsVolume, item);
                            }
                        }
                    }
                }

                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.Error("AddDmsCredential", ex);
                throw;
            }

        }

        /// <summary>
        /// Updates mapping id of userkey with new DMS, volume, mapped name and password, handling
        /// the password as AddDmsCredential does. Only the user cache is refreshed; the DmsManager
        /// cached credential is not changed here.
        /// </summary>
        public async Task<bool> ModifyDmsCredential(DmsCredentialModel dmsCredentialModel, long userkey, long id)
        {
            try
            {

                IUser idUser = VELVOVOUser.GetUser(userkey);
                IUser user = idUser;
                var credentialService = GetUserMappingService();
                IUserMapping map = credentialService.CreateUserMapping();
                map.ID = id;
                map.User = user;
                map.DataModel.Dms = dmsCredentialModel.Dms;
                map.DataModel.Volume = dmsCredentialModel.Volume.ToString();
                map.DataModel.MappedUserName = dmsCredentialModel.MappedUserName;
                IEncodeString encryptPassword = CryptographyProvider.InitializeFactories().ExecuteCreation(CryptographyAlgorithm.DES, dmsCredentialModel.EncryptedPassword, true, dmsCredentialModel.MappedUserName);
                map.UserPassword = new DesEncode(encryptPassword.DecryptValue, false, map.User.Name);
                map.UpdateDb();
                IUser IdUser = idUser;
                UpdateCacheAfterMapping(IdUser, map);

                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.Error("ModifyDmsCredential", ex);
                throw;
            }

        }

        /// <summary>
        /// Lists credentials for md.UserKeys, adds group credentials when asked, and marks
        /// isWarning on each row that fails the login check.
        /// </summary>
        public async Task<List<DmsCredentialModel>> VerifyAllDmsCredential(VerifyDMSViewModel md)
        {
            try
            {
                string password = string.Empty;
                var dmsCredentialModels = await GetDmsCredential(md.UserKeys);
                // Group rows are added only for users who also ask for combined credentials.
                if (md.IsUser && md.IsCheckShowCombinedCredentials)
                {
                    dmsCredentialModels = dmsCredentialModels.Concat(await GetDmsCredentialOfGroupsByUserKey(md.UserKeys)).ToList();
                }
                // When the counts match, the list is kept as is; otherwise only rows whose key is
                // in MappingKeys stay, e.g. 3 rows and keys {10,12} leave rows 10 and 12.
                if (md.MappingKeys.Count != dmsCredentialModels.Count)
                {
                    dmsCredentialModels = dmsCredentialModels.Where(x => md.MappingKeys.Contains(x.UserMappingKey)).ToList();
                }



                DmsVolume dmsVolume;
                using IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository();
                foreach (var item in dmsCredentialModels)
                {
                    // A row whose DMS has no driver in the repository is marked as a warning and
                    // not checked.
                    if (repository.DmsDrivers.FirstOrDefault(x => x.Equals(item.Dms)) == null)
                    {
                        item.isWarning = true;
                        continue;
                    }
                    // Decrypts with the configured algorithm and the row's UserName, then
                    // re-encrypts for the mapping with MappedUserName.
                    IEncodeString decryptPassword = CryptographyProvider.InitializeFactories().ExecuteCreation(EncryptionConfiguration, item.EncryptedPassword, true, item.UserName);
                    password = decryptPassword.DecryptValue;
                    IEncodeString encryptPassword = CryptographyProvider.InitializeFactories().ExecuteCreation(EncryptionConfiguration, password, false, item.MappedUserName);
                    VELTATIA.TRS.WCF.DMS.Domain.DmsCredential credential = new VELTATIA.TRS.WCF.DMS.Domain.DmsCredential()
                    {
                        UserName = item.UserName,
                        Password = password,
                        DmsMappings = new List<DmsMapping> { new DmsMapping
                        {
                            Dms = item.Dms,
                            EncryptedPassword = encryptPassword.EncryptValue,
                            MappedUserName = item.MappedUserName,
                            Volume = item.Volume
                        } }
                    };
                    string driverUrl = ServiceHelper.DmsManager.GetDriverServiceEndpoint(item.Dms);
                    dmsVolume = repository.GetVolume(driverUrl, item.Volume);
                    // For "File System", an exception from the login check is caught and the row
                    // is marked with no warning. The volume name is also left as the repository
                    // returned it.
                    if (item.Dms == "File System")
                    {
                        if (dmsVolume == null || credential == null || credential.DmsMappings == null)
                        {
                            item.isWarning = true;
                        }
                        else
                        {
                            try
                            {
                                if (repository.VerifyVolumeLogin(credential, dmsVolume, item.MappedUserName, decryptPassword.DecryptValue))
                                {
                                    item.isWarning = false;
                                }
                                else
                                {
                                    item.isWarning = true;
                                }
                            }
                            catch
                            {
                                item.isWarning = false;
                            }
                        }
                    }
                    else
                    {
                        // For other DMS types, the volume name is set to the row's volume, and a
                        // login exception goes to the outer catch, which logs and rethrows.
                        if (dmsVolume == null || credential == null || credential.DmsMappings == null)
                        {
                            item.isWarning = true;
                        }
                        else
                        {
                            dmsVolume.Name = item.Volume;
                            if (repository.VerifyVolumeLogin(credential, dmsVolume, item.MappedUserName, decryptPassword.DecryptValue))
                            {
                                item.isWarning = false;
                            }
                            else
                            {
                                item.isWarning = true;
                            }
                        }
                    }

                }

                return await Task.FromResult(dmsCredentialModels);
            }
            catch (Exception ex)
            {
                Log.Error("VerifyAllDmsCredential", ex);
                throw;
            }

        }

        /// <summary>
        /// Checks one credential against its volume and returns the result; any exception is logged
        /// and gives the current result, false unless the login check already succeeded.
        /// </summary>
        public async Task<bool> VerifyDmsCredential(DmsCredentialModel model)
        {
            bool result = false;
            try
            {
                DmsVolume dmsVolume;
                using var repository = ServiceHelper.GetDmsMetaRepository();
                // Here the incoming password is decrypted with DES and MappedUserName; it is
                // re-encrypted with the configured algorithm.
                IEncodeString decryptPasswordDMS =
                    CryptographyProvider.InitializeFactories().ExecuteCreation(CryptographyAlgorithm.DES, model.EncryptedPassword, true, model.MappedUserName);
                string password = decryptPasswordDMS.DecryptValue;
                IEncodeString encryptPasswordDMS =
                    CryptographyProvider.InitializeFactories().ExecuteCreation(EncryptionConfiguration, password, false, model.MappedUserName);
                VELTATIA.TRS.WCF.DMS.Domain.DmsCredential credential = new VELTATIA.TRS.WCF.DMS.Domain.DmsCredential()
                {
                    UserName = model.MappedUserName,
                    Password = password,
                    DmsMappings = new List<DmsMapping> { new DmsMapping
                        {
                            Dms = model.Dms,
                            EncryptedPassword = encryptPasswordDMS.EncryptValue,
                            MappedUserName = model.MappedUserName,
                            Volume = model.Volume
                        } }
                };
                string driverUrl = ServiceHelper.DmsManager.GetDriverServiceEndpoint(model.Dms);
                // A null volume, e.g. for an unknown volume name, gives false.
                dmsVolume = repository.GetVolume(driverUrl, model.Volume);
                if (dmsVolume == null || credential == null || credential.DmsMappings == null)
                {
                    result = false;
                }
                else
                {
                    // The volume name is set to the requested volume before the login check.
                    dmsVolume.Name = model.Volume;
                    if (repository.VerifyVolumeLogin(credential, dmsVolume, model.MappedUserName, decryptPasswordDMS.DecryptValue))
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }

                return await Task.FromResult(result);
            }
            catch (Exception ex)
            {
                Log.Error("VerifyAllDmsCredential", ex);
            }
            // Reached only after an exception, returning the result as it stood at that point.
            return await Task.FromResult(result);
        }
        #endregion

    }
}
