/*
 * Gives access to application services through factory delegates that Unity injects. Most
 * properties call their factory on first access and cache the result. LoginService and
 * PropertyService call their factory on every access. Language, resource, file-utility and
 * string-parser services are also added to a list the first time they are created.
 * InitializeService walks that list in creation order, and UnloadAllServices walks it in reverse,
 * so neither touches a service that has not been accessed yet.
 */
using Unity;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace VELTATIA.TRS.API.Core.Services
{
    public class ApiServiceHelper : IServiceHelper
    {
        ILoginService _loginService;
        IDmsManager _dmsmanager;
        ILanguageService _languageService;
        IResourceService _resourceService;
        IConfigService _configService;
        IFileUtilityService _fileUtilityService;
        IStringParserService _stringParserService;
        IAuditTrailManager _auditTrailService;
        ITemplateManager _templateManager;
        /// <summary>
        /// Services in the order they were first resolved. Only four of the cached properties add
        /// to this list; the others are never initialized or unloaded here.
        /// </summary>
        List<IService> _serviceList;

        public ApiServiceHelper()
        {
            _serviceList = new List<IService>();
        }

        /// <summary>
        /// Not cached: every read invokes the factory again, so whether the same instance comes
        /// back depends on the factory.
        /// </summary>
        public ILoginService LoginService
        {
            get
            {
                return GetLoginService();
            }
        }
        [Dependency]
        public Func<ILoginService> GetLoginService { get; set; }

        public IDmsManager DmsManager
        {
            get
            {
                // When no factory was injected, the property returns null instead of throwing, and
                // it retries on the next read.
                if (_dmsmanager == null && GetDmsManager != null)
                {
                    _dmsmanager = GetDmsManager();
                }
                return _dmsmanager;
            }
        }
        [Dependency]
        public Func<IDmsManager> GetDmsManager { get; set; }

        public ILanguageService LanguageService
        {
            get
            {
                if (_languageService == null && GetLanguageService != null)
                {
                    _languageService = GetLanguageService();
                    // The result must also implement IService; otherwise this cast throws
                    // InvalidCastException and nothing is cached.
                    _serviceList.Add((IService)_languageService);
                }
                return _languageService;
            }
        }
        [Dependency]
        public Func<ILanguageService> GetLanguageService { get; set; }

        public IPropertyService PropertyService
        {
            get
            {
                // Like LoginService, this reads through the factory each time with no caching.
                return GetPropertyService();
            }
        }
        [Dependency]
        public Func<IPropertyService> GetPropertyService { get; set; }

        public IResourceService ResourceService
        {
            get
            {
                if (_resourceService == null && GetResourceService != null)
                {
                    _resourceService = GetResourceService();
                    _serviceList.Add((IService)_resourceService);
                }
                return _resourceService;
            }
        }
        [Dependency]
        public Func<IResourceService> GetResourceService { get; set; }

        public virtual IConfigService ConfigService
        {
            get
            {
                if (_configService == null && GetConfigService != null)
                {
                    _configService = GetConfigService();
                }
                return _configService;
            }
        }
        [Dependency]
        public virtual Func<IConfigService> GetConfigService { get; set; }

        public IFileUtilityService FileUtilityService
        {
            get
            {
                if (_fileUtilityService == null && GetFileUtilityService != null)
                {
                    _fileUtilityService = GetFileUtilityService();
                    _serviceList.Add(_fileUtilityService);
                }
                return _fileUtilityService;
            }
        }
        [Dependency]
        public Func<IFileUtilityService> GetFileUtilityService { get; set; }

        public IStringParserService StringParserService
        {
            get
            {
                if (_stringParserService == null && GetStringParserService != null)
                {
                    _stringParserService = GetStringParserService();
                    _serviceList.Add(_stringParserService);
                }
                return _stringParserService;
            }
        }
        [Dependency]
        public Func<IStringParserService> GetStringParserService { get; set; }

        public virtual IAuditTrailManager AuditTrailService
        {
            get
            {
                if (_auditTrailService == null && GetAuditTrailService != null)
                {
                    _auditTrailService = GetAuditTrailService();
                }
                return _auditTrailService;
            }
        }
        [Dependency]
        public virtual Func<IAuditTrailManager> GetAuditTrailService { get; set; }

        public virtual ITemplateManager TemplateManager
        {
            get
            {
                if (_templateManager == null && GetTemplateManager != null)
                {
                    _templateManager = GetTemplateManager();
                }
                return _templateManager;
            }
        }
        [Dependency]
        public virtual Func<ITemplateManager> GetTemplateManager { get; set; }

        /// <summary>
        /// Both accessors throw NotSupportedException unconditionally, so callers of this helper
        /// cannot use DMS mapping caches.
        /// </summary>
        public virtual IList<DmsMapping> DmsMappingCachings
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        [Dependency]
        public Func<IDmsMetaRepository> DmsMetaRepositoryFunc { get; set; }

        /// <summary>
        /// Invokes the factory on every call, so a fresh repository may be returned each time.
        /// </summary>
        public IDmsMetaRepository GetDmsMetaRepository()
        {
            return DmsMetaRepositoryFunc();
        }

        /// <summary>
        /// Initializes services in the order they were first accessed, which is the order they were
        /// added to the list.
        /// </summary>
        public void InitializeService()
        {
            foreach (var service in _serviceList)
            {
                service.InitializeService();
            }
        }

        public void UnloadAllServices()
        {
            // Reverses the list in place so the most recently created service unloads first. The
            // list stays reversed after this call.
            _serviceList.Reverse();
            foreach (IService service in _serviceList)
            {
                Trace.WriteLine($"Unload service '{service}' - Start.");
                service.UnloadService();
                Trace.WriteLine($"Unload service '{service}' - End.");
            }
        }

        public void Dispose()
        {
        }
    }
}
