using VELTATIA.TRS.API.eCTD.Plugin.Business.ApplicationLogic;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Enums;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Loads eCTD applications for the signed-in user and keeps the loaded ones in a per-user
    /// cache. Do not call OpenApplication after Dispose, because ApplicationBusiness is invoked
    /// outside the try block.
    /// </summary>
    public class ApplicationLoaderBusiness : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string ApplicationCacheKey = "IEctdApplication_{0}_{1}";
        private const string ApplicationPrivilegeCacheKey = "IEctdApplicationPrivilege_{0}_{1}";

        [Dependency]
        public Func<object, OpenFlag, ApplicationLoaderByNodeGroup> GetApplicationLoaderByNodeGroup2Params { get; set; }

        [Dependency]
        public Func<Application> ApplicationBusiness { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }

        /// <summary>
        /// Returns null when the application cannot be loaded, when the user may read none of its
        /// submissions, or on any error. Errors are logged, not thrown.
        /// </summary>
        public async Task<Models.Application> OpenApplication(long id, bool openNodeGroup = false, bool isFilterDetach = false)
        {
            Models.Application result = null;
            var appModel = ApplicationBusiness();
            try
            {
                var user = GetServiceHelper().LoginService.User.Name;
                var appCache = GetCacheFactory().GetCacheManager(user, typeof(Application).FullName);

                var appKey = GetApplicationCacheKey(user, id);

                // Remove previous Application Openning to do full load
                appCache.RemoveData(appKey);

                var app = await GetApplication(id, openNodeGroup, isFilterDetach);
                if (app == null)
                {
                    return await Task.FromResult(result);
                }

                var application = new Models.Application
                {
                    ApplicationName = app.Name,
                    Id = app.DataModel.ApplicationKey,
                    ApplicationNumber = app.DataModel.ApplicationNumber,
                    ApplicationType = app.DataModel.ApplicationType,
                    CreatedDate = app.DataModel.CreationDate,
                    Description = app.Description,
                    IsDeleted = app.DataModel.IsDeleted,
                    LoadVirtualScroll = false,
                };

                //Get level one for sequences to show up by default
                appModel.listSequence = new List<SequenceManagementModel>();
                // listSequence is read back after this call, so it starts empty on each open.
                application.Submissions = appModel.GetSubmissions(app, OpenApplicationOption.Whole, null);
                application.ListSequenceManager = appModel.listSequence;
                result = application;
            }
            catch (Exception ex)
            {
                Log.Error("OpenApplication throws exception", ex);
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// With useCache true, a cached application is returned without checking privileges again.
        /// A key looks like "IEctdApplication_u1_42".
        /// </summary>
        public async Task<IEctdApplication> GetApplication(long id, bool openNodeGroup = false, bool isFilterDetach = false, bool useCache = true)
        {
            IEctdApplication result = null;
            try
            {
                var user = GetServiceHelper().LoginService.User.Name;
                var appCache = GetCacheFactory().GetCacheManager(user, typeof(Application).FullName);
                var appKey = GetApplicationCacheKey(user, id);
                result = null;

                if (useCache)
                {
                    result = appCache.GetData(appKey) as IEctdApplication;
                }

                if (result == null)
                {
                    var openFlag = GetOpenFlag();
                    var appLoader = GetApplicationLoaderByNodeGroup2Params(id, openFlag);

                    appLoader.SetFilterDetach(isFilterDetach);
                    appLoader.Open();

                    var appPrivilegeKey = string.Format(ApplicationPrivilegeCacheKey, user, id);
                    var privileges = false;

                    // One readable submission is enough to grant access, so the loop stops at the
                    // first one.
                    foreach (ISubmission sub in appLoader?.EctdApplication?.Submissions)
                    {
                        if (sub.Privileges.GetPrivilege(AccessPrivileges.Read))
                        {
                            privileges = true;
                            break;
                        }
                    }

                    appCache.AddOrUpdatePermanently(appKey, privileges);
                    if (!privileges)
                    {
                        // This is caught below and logged, so the caller gets null rather than the
                        // exception.
                        throw new UnauthorizedAccessException();
                    }

                    // Node groups load only after the access check has passed.
                    if (openNodeGroup)
                    {
                        appLoader.OnThreadStart();
                    }

                    result = appLoader.EctdApplication;
                    appCache.AddOrUpdatePermanently(appKey, result);
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetApplication throws exception", ex);
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Without settings, the flag is Read|FolderList. If both settings are "true", it adds
        /// RetrieveLifeCycleState and RetrieveMetaDataState. A setting that is not a boolean string
        /// makes Convert.ChangeType throw FormatException.
        /// </summary>
        public OpenFlag GetOpenFlag()
        {
            var openFlag = OpenFlag.Read;

            // AutoSynchMode is on unless it is configured otherwise. Leaf synchronisation is off
            // unless configured.
            var autoSynchMode = true;
            var autoSynchInLeafMode = false;
            var temp = (object)System.Configuration.ConfigurationManager.AppSettings["AutoSynchMode"];
            if (temp != null)
            {
                autoSynchMode = (bool)Convert.ChangeType(temp, typeof(bool));
            }

            temp = (object)System.Configuration.ConfigurationManager.AppSettings["AutoSynchModeInLeaf"];
            if (temp != null)
            {
                autoSynchInLeafMode = (bool)Convert.ChangeType(temp, typeof(bool));
            }
            // Leaf synchronisation counts only when AutoSynchMode is on.
            if (autoSynchMode)
                openFlag |= OpenFlag.FolderList;
            else
                autoSynchInLeafMode = false;
            if (autoSynchInLeafMode)
                openFlag |= OpenFlag.RetrieveLifeCycleState | OpenFlag.RetrieveMetaDataState;
            return openFlag;
        }

        protected string GetApplicationCacheKey(string user, long appId)
        {
            return string.Format(ApplicationLoaderBusiness.ApplicationCacheKey, user, appId);
        }

        public void Dispose()
        {
            this.ApplicationBusiness = null;
        }
    }
}
