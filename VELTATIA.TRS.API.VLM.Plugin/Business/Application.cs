using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using System;
using System.Linq;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.VLM.Plugin.Business
{
    /// <summary>
    /// Opens submission applications and caches them per user; dependencies are supplied as
    /// factories by Unity and resolved lazily.
    /// </summary>
    public class Application : IDisposable
    {
        /// <summary>
        /// Placeholders are user name then application id, e.g. user "jdoe" and id 42 give
        /// "IEctdApplication_jdoe_42".
        /// </summary>
        private const string ApplicationCacheKey = "IEctdApplication_{0}_{1}";

        private IEctdApplication _ectdApplicationService;
        private IServiceHelper _serviceHelper;
        private ICacheFactory _cacheFactory;

        [Dependency]
        public Func<IEctdApplication> GetEctdApplicationService { get; set; }

        /// <summary>
        /// Resolved once on first use; stays null if the factory was never injected or was cleared
        /// by Dispose.
        /// </summary>
        protected IEctdApplication EctdApplicationService
        {
            get
            {
                if (_ectdApplicationService == null && GetEctdApplicationService != null)
                {
                    _ectdApplicationService = GetEctdApplicationService();
                }
                return _ectdApplicationService;
            }
        }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }

        protected ICacheFactory CacheFactory
        {
            get
            {
                if (_cacheFactory == null && GetCacheFactory != null)
                {
                    _cacheFactory = GetCacheFactory();
                }

                return _cacheFactory;
            }
        }

        /**
         * By default, this method will open application with useCache = true and loads all its submissions.
         * In some cases (loading very huge application or ctd data manipulation), recommendation is
         * useCache = false and set listSubmissionId. listSubmissionId will be any submissionId or leafNodeKey's submissionId.
         */
        public async Task<IEctdApplication> GetApplication(long id, bool useCache = true, long[] listSubmissionId = null, bool isFilterDetach = false)
        {
            // The cache manager is scoped to the logged-in user and this type, so one user's
            // opened application is never served to another.
            var user = ServiceHelper.LoginService.User.Name;
            var cacheManager = CacheFactory.GetCacheManager(user, typeof(Application).FullName);
            var cacheKey = GetApplicationCacheKey(user, id);

            IEctdApplication application = null;
            if (useCache)
            {
                // A cached entry of another type reads as null and triggers a fresh open.
                application = cacheManager.GetData(cacheKey) as IEctdApplication;
            }

            if (application == null)
            {
                application = EctdApplicationService;
                application.SetFilterDetach(isFilterDetach);
                // A null or empty list opens every submission; a non-empty list limits loading
                // to those submissions.
                if (listSubmissionId == null || listSubmissionId.Length == 0)
                {
                    application = application.Open(id);
                }
                else if (listSubmissionId != null && listSubmissionId.Count() > 0)
                {
                    // Only the listed submissions are loaded.
                    application = application.Open(id, listSubmissionId);
                }

                if (application == null)
                {
                    //Exceptionally happen when cache is started with tampered data
                    cacheManager.RemoveData(cacheKey);
                    // Clearing the key keeps a bad entry from being served on the next call.
                    return await Task.FromResult<IEctdApplication>(null);
                }

                // Stored with no expiry; a partial open with useCache false is not stored, so it
                // never replaces the full cached application for later callers.
                if (useCache || listSubmissionId == null || listSubmissionId.Length == 0)
                {
                    cacheManager.AddOrUpdatePermanently(cacheKey, application);
                }
            }

            return await Task.FromResult(application);
        }

        protected string GetApplicationCacheKey(string user, long appId)
        {
            return string.Format(ApplicationCacheKey, user, appId);
        }

        #region IDisposable Support

        /// <summary>
        /// Only drops the factories; instances already resolved stay referenced.
        /// </summary>
        public void Dispose()
        {
            GetEctdApplicationService = null;
            GetCacheFactory = null;
            GetServiceHelper = null;
        }

        #endregion
    }
}
