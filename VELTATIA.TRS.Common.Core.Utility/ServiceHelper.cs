/*
 * Lazily populated service locator. Each service is created on first access from a Unity-injected
 * factory, kept in a field and, for most, timed through the DMS log timer. Several services are
 * also recorded in _serviceList in creation order, so UnloadAllServices can unload them in
 * reverse. GetDmsMetaRepository builds a fresh repository and, for a logged-on user, attaches a
 * credential. That credential's DMS mappings come from the user's groups and from an app-config
 * credential user, and can be cached per user name. The DMS manager must be initialised through
 * InitializeService before the other services are used.
 */
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Common.Core.Utility
{
    public class ServiceHelper : IServiceHelper, IDisposable
    {
        private readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const String UserDmsMappingCacheKey = "UserDmsMappings";
        /// <summary>
        /// Holds only the login, language, resource, config, file utility and string parser
        /// services. The DMS manager, audit trail, template manager and cache factory are never
        /// added, so UnloadAllServices does not unload them.
        /// </summary>
        private ArrayList _serviceList = new ArrayList();
        private ILoginService _loginService = null;
        private IDmsManager _dmsmanager = null;
        private ILanguageService _languageService = null;
        private IResourceService _resourceService = null;
        private IConfigService _configService = null;
        private IFileUtilityService _fileUtilityService = null;
        private IStringParserService _stringParserService = null;
        private IAuditTrailManager _auditTrailService = null;

        private ITemplateManager _templateManager = null;
        private ICacheFactory _cacheFactory = null;          
        /// <summary>
        /// Null means the app setting has not been read yet; after the first read it always holds
        /// true or false.
        /// </summary>
        private bool? _allowDmsMappingCaching = null;
           
        /// <summary>
        /// Called on every GetDmsMetaRepository call, so each call gets a new repository and a new
        /// credential provider.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IDmsMetaRepository> CreateDmsMetaRepository { get; set; }
        [global::Unity.Dependency]
        public Func<IDmsCredentialProvider> CreateDmsCredentialProvider { get; set; }

        /// <summary>
        /// Used only to obtain an instance for looking up the app-config credential user.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IUser> CreateUser { get; set; }

        [global::Unity.Dependency]
        public Func<ILoginService> GetLoginService { get; set; }

        /// <summary>
        /// Created once from the factory and then recorded for unloading. While GetLoginService is
        /// unset this returns null and later reads try again.
        /// </summary>
        public ILoginService LoginService
        {
            get
            {
                if ((_loginService == null) && (GetLoginService != null))
                {
                    using (Logging.Timer.LogTimerFactory.DMSTimer(Log, "LoginService"))
                    {
                        _loginService = GetLoginService();
                        _serviceList.Add(_loginService);
                    }
                }
                return _loginService;
            }
        }

        [global::Unity.Dependency]
        public Func<IDmsManager> GetDmsManager { get; set; }

        /// <summary>
        /// Created lazily like the others but not recorded for unloading; InitializeService
        /// initialises it before anything else.
        /// </summary>
        public IDmsManager DmsManager
        {
            get
            {
                if ((_dmsmanager == null) && (GetDmsManager != null))
                {
                    using (Logging.Timer.LogTimerFactory.DMSTimer(Log, "DmsManager"))
                    {
                        _dmsmanager = GetDmsManager();
                    }
                }
                return _dmsmanager;
            }
        }

        [global::Unity.Dependency]
        public Func<ILanguageService> GetLanguageService { get; set; }

        public ILanguageService LanguageService
        {
            get
            {
                if ((_languageService == null) && (GetLanguageService != null))
                {
                    using (Logging.Timer.LogTimerFactory.DMSTimer(Log, "LanguageService"))
                    {
                        _languageService = GetLanguageService();
                        _serviceList.Add(_languageService);
                    }
                }
                return _languageService;
            }
        }

        [global::Unity.Dependency]
        public Func<IPropertyService> GetPropertyService { get; set; }

        /// <summary>
        /// Not cached: every read calls the factory again, and GetPropertyService must be set or
        /// the read throws.
        /// </summary>
        public IPropertyService PropertyService
        {
            get
            {
                return GetPropertyService();
            }
        }

        [global::Unity.Dependency]
        public Func<IResourceService> GetResourceService { get; set; }
        public IResourceService ResourceService
        {
            get
            {
                if ((_resourceService == null) && (GetResourceService != null))
                {
                    using (Logging.Timer.LogTimerFactory.DMSTimer(Log, "ResourceService"))
                    {
                        _resourceService = GetResourceService();
                        _serviceList.Add(_resourceService);
                    }
                }
                return _resourceService;
            }
        }

        [global::Unity.Dependency]
        public Func<IConfigService> GetConfigService { get; set; }

        public IConfigService ConfigService
        {
            get
            {
                if ((_configService == null) && (GetConfigService != null))
                {
                    using (Logging.Timer.LogTimerFactory.DMSTimer(Log, "ConfigService"))
                    {
                        _configService = GetConfigService();
                        _serviceList.Add(_configService);
                    }
                }
                return _configService;
            }
        }

        [global::Unity.Dependency]
        public Func<IFileUtilityService> GetFileUtilityService { get; set; }

        public IFileUtilityService FileUtilityService
        {
            get
            {
                if ((_fileUtilityService == null) && (GetFileUtilityService != null))
                {
                    using (Logging.Timer.LogTimerFactory.DMSTimer(Log, "FileUtilityService"))
                    {
                        _fileUtilityService = GetFileUtilityService();
                        _serviceList.Add(_fileUtilityService);
                    }
                }
                return _fileUtilityService;
            }
        }

        [global::Unity.Dependency]
        public Func<IStringParserService> GetStringParserService { get; set; }

        public IStringParserService StringParserService
        {
            get
            {
                if ((_stringParserService == null) && (GetStringParserService != null))
                {
                    using (Logging.Timer.LogTimerFactory.DMSTimer(Log, "StringParserService"))
                    {
                        _stringParserService = GetStringParserService();
                        _serviceList.Add(_stringParserService);
                    }
                }
                return _stringParserService;
            }
        }

        [global::Unity.Dependency]
        public Func<IAuditTrailManager> GetAuditTrailService { get; set; }

        /// <summary>
        /// Lazily created but, like TemplateManager, kept out of the unload list; Dispose clears
        /// this reference.
        /// </summary>
        public IAuditTrailManager AuditTrailService
        {
            get
            {
                if ((_auditTrailService == null) && (GetAuditTrailService != null))
                {
                    using (Logging.Timer.LogTimerFactory.DMSTimer(Log, "AuditTrailService"))
                    {
                        _auditTrailService = GetAuditTrailService();
                    }
                }
                return _auditTrailService;
            }
        }

        [global::Unity.Dependency]
        public Func<ITemplateManager> GetTemplateManager { get; set; }

        public ITemplateManager TemplateManager
        {
            get
            {
                if ((_templateManager == null) && (GetTemplateManager != null))
                {
                    using (Logging.Timer.LogTimerFactory.DMSTimer(Log, "TemplateManager"))
                    {
                        _templateManager = GetTemplateManager();
                    }
                }
                return _templateManager;
            }
        }
        [global::Unity.Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }

        /// <summary>
        /// Created without the log timer and not recorded for unloading.
        /// </summary>
        public ICacheFactory CacheFactory
        {
            get
            {
                if ((_cacheFactory == null) && (GetCacheFactory != null))
                {
                    _cacheFactory = GetCacheFactory();
                }
                return _cacheFactory;
            }
        }

        /// <summary>
        /// Read once from the AllowDmsMappingCaching app setting. 'True' or 'false' parse
        /// case-insensitively, while a missing or unparsable value such as 'yes' gives false.
        /// </summary>
        public bool AllowDmsMappingCaching
        {
            get
            {
                if (_allowDmsMappingCaching == null)
                {
                    _allowDmsMappingCaching = false;

                    String allowCaching = ConfigurationManager.AppSettings["AllowDmsMappingCaching"];
                    if (allowCaching != null)
                    {
                        bool converedAllowCaching = false;
                        // On failure TryParse leaves the out value false, so bad text is stored as
                        // false.
                        bool.TryParse(allowCaching.ToString(), out converedAllowCaching);
                        _allowDmsMappingCaching = converedAllowCaching;
                    }
                }
                return _allowDmsMappingCaching.Value;
            }
        }

        /// <summary>
        /// Returns a new repository whose LoggedOnUser credential carries the current user's DMS
        /// mappings. Group mappings are added first, then mappings from the config credential user.
        /// </summary>
        public IDmsMetaRepository GetDmsMetaRepository()
        {
            using (LogTimerFactory.DMSTimer(Log, "GetDmsMetaRepository"))
            {
                IDmsMetaRepository repository = CreateDmsMetaRepository();

                // check if the user is not null, i.e. the user is logged on
                IUser loginUser = LoginService?.User;
                // Without a logged-on user the repository is returned with LoggedOnUser left
                // unset.
                if (loginUser == null) return repository;


                // Sets the credential and user mappings of the DMS Meta Repository
                DmsCredential dmsCredential = null;

                if (AllowDmsMappingCaching)
                {
                    // initialize the caching settings
                    ICacheManager manager = CacheFactory.GetCacheManager(loginUser.Name, typeof(IDmsMetaRepository).FullName);
                    // The cache is keyed by the login user name and the repository interface name.
                    // On a hit the credential is rebuilt from the user's own name and encrypted
                    // password plus the cached list, and the credential provider is not called.
                    IList<DmsMapping> list = manager.GetData(UserDmsMappingCacheKey) as IList<DmsMapping>;

                    // check if the list is already available in caching
                    if (list != null)
                    {
                        // get the credential info from the user
                        dmsCredential = new DmsCredential { UserName = loginUser.DataModel.UserName, Password = loginUser.DataModel.EncryptedPassword };

                        // add the mapping list that was retrieved from the cache
                        dmsCredential.DmsMappings = list;
                    }
                    else
                    {
                        // On a miss the provider supplies the credential, and its DmsMappings list
                        // must already exist because mappings are appended to it. The combined
                        // list is then stored, so later calls for the same user skip the group and
                        // config lookups.
                        dmsCredential = CreateDmsCredentialProvider().GetDmsCredential();

                        IList<DmsMapping> dmsMappingsFromGroups = getUserMappingFromGroupsOfUser(loginUser);

                        if (dmsMappingsFromGroups != null)
                        {
                            foreach (DmsMapping dmsMappings in dmsMappingsFromGroups) dmsCredential.DmsMappings.Add(dmsMappings);
                        }

                        IList<DmsMapping> dmsMappingsfromconfig = GetUserMappingFromConfig(loginUser.Name);

                        if (dmsMappingsfromconfig != null)
                        {
                            foreach (DmsMapping dmsMappings in dmsMappingsfromconfig) dmsCredential.DmsMappings.Add(dmsMappings);
                        }

                        // set to cache
                        manager.AddOrUpdate(UserDmsMappingCacheKey, dmsCredential.DmsMappings);
                    }
                }
                else
                {
                    // not using caching   
                    dmsCredential = CreateDmsCredentialProvider().GetDmsCredential();

                    // Same assembly as the cache-miss path, but nothing is stored, so the group
                    // and config lookups run on every call.
                    IList<DmsMapping> dmsMappingsFromGroups = getUserMappingFromGroupsOfUser(loginUser);

                    if (dmsMappingsFromGroups != null)
                    {
                        foreach (DmsMapping dmsMappings in dmsMappingsFromGroups) dmsCredential.DmsMappings.Add(dmsMappings);
                    }

                    IList<DmsMapping> dmsMappingsfromconfig = GetUserMappingFromConfig(loginUser.Name);

                    if (dmsMappingsfromconfig != null)
                    {
                        foreach (DmsMapping dmsMappings in dmsMappingsfromconfig) dmsCredential.DmsMappings.Add(dmsMappings);
                    }
                }

                // The credential is attached only after all mappings are appended.
                repository.LoggedOnUser = dmsCredential;

                return repository;
            }
        }

        /// <summary>
        /// Calls getDMSofGroupforUserByUserID with the user's own ID and projects each mapping into
        /// a DmsMapping with empty Domain and Path. Returns null when the data model's mapping
        /// collection is null.
        /// </summary>
        private IList<DmsMapping> getUserMappingFromGroupsOfUser(IUser user)
        {
            var loadMapping = user.getDMSofGroupforUserByUserID(user.ID).DataModel.VelvovoUsermappings;
            return loadMapping?.Select(t => new DmsMapping()
            {
                Dms = t.Dms,
                Volume = t.Volume,
                MappedUserName = t.MappedUserName,
                EncryptedPassword = t.EncryptedPassword,
                Domain = string.Empty,
                Path = string.Empty
            }).ToList();
        }

        /// <summary>
        /// Returns the mappings of the user named in the 'Credential UserName' setting. Returns
        /// null when either setting is blank or when that user is the one logged in. Throws when
        /// the user is not found or its stored encrypted password differs from the 'Credential
        /// EncryptedPassword' setting.
        /// </summary>
        private IList<DmsMapping> GetUserMappingFromConfig(string loginUser)
        {
            String userName = ConfigurationManager.AppSettings["Credential UserName"];
            String encryptedPassword = ConfigurationManager.AppSettings["Credential EncryptedPassword"];

            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(encryptedPassword)) return null;

            string userNameWithoutDomain = userName;

            int index = userName.IndexOf("\\");
            if (index != -1)
            {
                userNameWithoutDomain = userName.Substring(index + 1);
            }

            if ((string.Compare(loginUser, userName, true) == 0) || (string.Compare(loginUser, userNameWithoutDomain, true) == 0))
            {
                //The dms user in config file is identical to the current login user in trs, there is no need to do the mapping.
                return null;
            }
            else
            {
                IUser appConfigUser = CreateUser();
                // The lookup uses the name without its domain, so the database user must be stored
                // under the bare name.
                IUser dBUserInfo = appConfigUser.GetUser(userNameWithoutDomain, false);
                // The check is plain string equality between the stored encrypted value and the
                // configured encrypted value; nothing is decrypted here.
                if ((dBUserInfo == null) || (dBUserInfo.Password.EncryptValue != encryptedPassword))
                {
                    Exception exp = new Exception("Invalid user name or password [" + userName + "]");
                    throw exp;
                }

                var loadMapping = dBUserInfo.DataModel.VelvovoUsermappings;
                return loadMapping?.Select(t => new DmsMapping()
                {
                    Dms = t.Dms,
                    Volume = t.Volume,
                    MappedUserName = t.MappedUserName,
                    EncryptedPassword = t.EncryptedPassword,
                    Domain = string.Empty,
                    Path = string.Empty
                }).ToList();
            }
        }

        /// <summary>
        /// The list is reversed in place, so services unload in the opposite order of creation. A
        /// second call walks the list in creation order again.
        /// </summary>
        public void UnloadAllServices()
        {
            _serviceList.Reverse();
            foreach (IService service in _serviceList)
            {
                service.UnloadService();
            }
        }

        /// <summary>
        /// Reading DmsManager creates it through GetDmsManager; if that factory is unset, the
        /// property is null and this call throws.
        /// </summary>
        public void InitializeService()
        {
            //load DmsManager before any service to avoid dependency error. 
            DmsManager.InitializeService();
        }

        #region IDisposable Support
        /// <summary>
        /// Only drops the audit trail reference. Other cached services stay referenced and are not
        /// unloaded here, so UnloadAllServices must be called separately.
        /// </summary>
        public virtual void Dispose()
        {
            _auditTrailService = null;
        }
        #endregion
    }
}
