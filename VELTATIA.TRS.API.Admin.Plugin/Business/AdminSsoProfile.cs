using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Models;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using Unity;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    /// <summary>
    /// Admin operations on single sign-on profiles and their DMS mappings, each delegated to
    /// ISsoProfileService.
    /// </summary>
    public class AdminSsoProfile : BaseAdminLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<ISsoProfileService> GetSsoProfileService { get; set; }
        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }

        public AdminSsoProfile()
        {
        }

        /// <summary>
        /// Read failures are logged and swallowed, so the caller gets an empty list rather than an
        /// error.
        /// </summary>
        public async Task<List<SsoProfileModel>> GetSsoProfiles()
        {
            List<SsoProfileModel> profiles = new List<SsoProfileModel>();
            try
            {
                profiles = GetSsoProfileService().GetSsoProfiles();
            }
            catch (Exception ex)
            {
                Log.Error("GetSsoProfiles", ex);
            }

            return await Task.FromResult(profiles);
        }

        /// <summary>
        /// Returns null both when nothing is found and when the lookup throws; the error appears
        /// only in the log.
        /// </summary>
        public async Task<SsoProfileModel> GetById(string id)
        {
            SsoProfileModel result = null;

            try
            {
                result = GetSsoProfileService().GetById(id);
            }
            catch (Exception ex)
            {
                Log.Error("GetById", ex);
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Write operations log and rethrow, so callers see the failure, unlike the read methods.
        /// </summary>
        public async Task<bool> AddNew(SsoProfileModel model)
        {
            return await Task.Run(() =>
            {
                try
                {
                    return GetSsoProfileService().AddNew(model);
                }
                catch (Exception ex)
                {
                    Log.Error("AddNew", ex);
                    throw ex;
                }
            });
        }

        public async Task<bool> Edit(SsoProfileModel model)
        {
            return await Task.Run(() =>
            {
                try
                {
                    return GetSsoProfileService().Edit(model);
                }
                catch (Exception ex)
                {
                    Log.Error("Edit", ex);
                    throw ex;
                }
            });
        }

        public async Task<bool> Delete(string id)
        {
            return await Task.Run(() =>
            {
                try
                {
                    return GetSsoProfileService().Delete(id);
                }
                catch (Exception ex)
                {
                    Log.Error("Delete", ex);
                    throw ex;
                }
            });
        }

        /// <summary>
        /// The third argument is always true here. Errors yield an empty list, which looks the same
        /// as having no mappings.
        /// </summary>
        public async Task<List<SsoProfileDmsMapping>> GetSsoProfileDmsMappings(string ssoProfileId, string dms)
        {
            List<SsoProfileDmsMapping> mappings = new List<SsoProfileDmsMapping>();
            try
            {
                mappings = GetSsoProfileService().GetSsoProfileDmsMappings(ssoProfileId, dms, true);
            }
            catch (Exception ex)
            {
                Log.Error("GetSsoProfileDmsMappings", ex);
            }

            return await Task.FromResult(mappings);
        }

        public async Task<bool> SaveSsoProfileDmsMappings(string ssoProfileId, string dms, List<SsoProfileDmsMapping> model)
        {
            return await Task.Run(() =>
            {
                try
                {
                    return GetSsoProfileService().SaveSsoProfileDmsMappings(ssoProfileId, dms, model);
                }
                catch (Exception ex)
                {
                    Log.Error("SaveSsoProfileDmsMappings", ex);
                    throw ex;
                }
            });
        }

        /// <summary>
        /// Clears the cache registered under the UserAuthentication type name, so profile changes
        /// are picked up on the next authentication lookup.
        /// </summary>
        public void ClearCacheSSOProfile()
        {
            this.GetCacheFactory()
                .GetCacheManager(String.Empty, typeof(VELTATIA.TRS.API.Core.Services.UserAuthentication).FullName)
                .ClearCache();
        }
    }
}
