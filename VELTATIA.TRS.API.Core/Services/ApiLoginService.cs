/*
 * Implements ILoginService for API requests by resolving the current user from the request's
 * bearer token and claims. The User getter looks the token up in a per-user cache region. On a
 * miss it loads the user by the sid claim, sets its product to ISM and caches it without expiry
 * under that token. The folder properties build paths from the configured cache path, or AppData,
 * plus the assembly company name. They create the directories on first access and keep the result
 * in fields. Logon, logoff and the events do nothing and report success.
 */
using System;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System.Reflection;
using Unity;

namespace VELTATIA.TRS.API.Core.Services
{
    public class ApiLoginService : ILoginService
    {
        private const string SERVICE_NAME = "API";

        protected IUser _userService;

        protected IHttpContextAccessor _httpContextAccessor;

        /// <summary>
        /// Resolved once per instance. Later reads of User return it without touching the cache.
        /// </summary>
        protected IUser _loggedInUser;
        protected string _sessionFolder;
        protected string _sessionRootFolder;

        protected Func<ICacheFactory> GetCacheFactory;
        protected Func<IConfiguration> GetConfiguration;
        protected string _commonSessionFolder;

        /// <summary>
        /// Static, so User resolution is serialized across all instances in the process, not per
        /// request.
        /// </summary>
        private static object lockedObj = new object();

        public ApiLoginService(IUser userService, IHttpContextAccessor httpContextAccessor, ICacheFactory cacheFactory, IConfiguration configuration)
        {
            _userService = userService;
            _httpContextAccessor = httpContextAccessor;
            // Read once at construction. It is null when the context or the T-Token header is
            // missing.
            SsoAccessToken = httpContextAccessor?.HttpContext?.Request?.Headers["T-Token"];
            this.GetCacheFactory = () => cacheFactory;
            this.GetConfiguration = () => configuration;
        }

        #region Properties
        public string Service { get; set; } = "API";

        public IUser User
        {
            get
            {
                if (_loggedInUser == null)
                {
                    // Double-checked: the second test inside the lock returns a user that another
                    // thread resolved while this one waited.
                    lock (lockedObj)
                    {
                        if (_loggedInUser != null)
                        {
                            return _loggedInUser;
                        }
                        var ent = _httpContextAccessor?.HttpContext?.Request?.Headers["Authorization"];
                        // ent is null only when there is no context or request. A missing header
                        // yields an empty value, so token becomes an empty string.
                        if (ent is null) return null;
                        // Removes "Bearer " wherever it occurs, so "Bearer abc" becomes "abc".
                        var token = ent?.ToString().Replace("Bearer ", "");
                        var _sessionId = _httpContextAccessor?.HttpContext?.User?.FindFirst("sid")?.Value;
                        var name = _httpContextAccessor?.HttpContext?.User?.FindFirst("nameid")?.Value;
                        // Both the sid and nameid claims are required. Without either, no user is
                        // resolved and nothing is cached.
                        if (String.IsNullOrEmpty(_sessionId) || String.IsNullOrEmpty(name)) return null;
                        var _userLoginInfo = GetCacheFactory().GetCacheManager(name, "User_Info_" + name);
                        _loggedInUser = _userLoginInfo.GetData(token) as IUser;

                        if (_loggedInUser == null)
                        {
                            // The sid claim must parse as a long, or long.Parse throws. If no ISM
                            // product is listed, the product id falls back to 0.
                            _loggedInUser = _userService.GetUser(long.Parse(_sessionId), true);
                            // API core checks the privileges of the administration product (ISM); a plugin's logic moves the user to its own.
                            if (_loggedInUser != null) _loggedInUser.ProductId = GetProducts().GetProductByName(nameof(TrsProducts.ISM))?.ID ?? 0;
                            // Stored without expiry under the raw token, so later requests with
                            // the same token skip the user service until the entry is evicted.
                            _userLoginInfo.AddOrUpdatePermanently(token, _loggedInUser);
                        }
                    }
                }
                return _loggedInUser;
            }

            // Bypasses the lookup. Setting null makes the next read resolve the user again.
            set { _loggedInUser = value; }
        }

        public IUser GetUser(VelvovoUsergroup velvovoUser)
        {
            return _userService.GetUser(velvovoUser, true);
        }

        public string SessionFolder
        {
            get
        {
            // The path is built only once a user name is known. With no user, the field stays null
            // and the next read tries again.
            if (String.IsNullOrEmpty(_sessionFolder))
            {
                // Uses the assembly's company name, or VELTATIA.technology when that value is
                // null, as the middle path segment.
                string companyName = GetType().Assembly.GetCustomAttribute<System.Reflection.AssemblyCompanyAttribute>().Company ?? "VELTATIA.technology";
                string userName = User?.Name;

                string codecachepath = GetConfiguration().GetValue<string>("Cache:Path");

                // An empty setting or the literal %AppData% means the application data folder. Any
                // other value is used as given.
                if (string.IsNullOrWhiteSpace(codecachepath) || string.Equals(codecachepath, "%AppData%", StringComparison.OrdinalIgnoreCase))
                {
                    codecachepath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                }

                if (userName != null)
                {
                    _sessionFolder = System.IO.Path.Combine(codecachepath, companyName, userName);
                    if (!System.IO.Directory.Exists(_sessionFolder))
                    {
                        System.IO.Directory.CreateDirectory(_sessionFolder);
                    }

                }
            }
            return _sessionFolder;
        }
        set { _sessionFolder = value; }
    }

    public string SessionRootFolder
    {
        get
        {
            // Same root as SessionFolder without the user segment, so it needs no logged-in user
            // and is set after the first read.
            if (String.IsNullOrEmpty(_sessionRootFolder))
            {
                string companyName = GetType().Assembly.GetCustomAttribute<System.Reflection.AssemblyCompanyAttribute>().Company ?? "VELTATIA.technology";

                string codecachepath = GetConfiguration().GetValue<string>("Cache:Path");
                
                if (string.IsNullOrWhiteSpace(codecachepath) || string.Equals(codecachepath, "%AppData%", StringComparison.OrdinalIgnoreCase))
                {
                    codecachepath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                }

                _sessionRootFolder = System.IO.Path.Combine(codecachepath, companyName);
                if (!System.IO.Directory.Exists(_sessionRootFolder))
                {
                    System.IO.Directory.CreateDirectory(_sessionRootFolder);
                }
            }
            return _sessionRootFolder;
        }
        set { _sessionRootFolder = value; }
    }

    public DateTime LogOnDate { get; set; }

    public virtual string SsoAccessToken { get; set; }
    #endregion

    #region Service Definitions
    /// <summary>
    /// Handlers are discarded, so subscribers never receive LoggedOn or LoggedOff.
    /// </summary>
    event EventHandler ILoginService.LoggedOn
    {
        add { }
        remove { }
    }

    event EventHandler ILoginService.LoggedOff
    {
        add { }
        remove { }
    }

    /// <summary>
    /// No per-request session exists to end or start, so both calls just report success.
    /// </summary>
    public bool LogOff()
    {
        return true;
    }

    public bool LogOn()
    {
    return true;
}
#endregion

    #region Public methods
    public void UpdateTitle()
    {
    }

    #endregion

    #region Dependency setters

    /// <summary>
    /// Filled by Unity property injection. ConfigHelper backs CommonSessionFolder, and GetProducts
    /// is needed on the User cache-miss path.
    /// </summary>
    [Dependency]
    public Func<ConfigRetrievalHelper> ConfigHelper { get; set; }

    [Dependency]
    public Func<IProducts> GetProducts { get; set; }

    public string CommonSessionFolder
    {
        get
        {
            if (string.IsNullOrEmpty(_commonSessionFolder))
                {
                // A relative configured path is created against the working directory, then stored
                // as an absolute path.
                _commonSessionFolder = ConfigHelper().GetStringConfig("CommonSessionFolder");
                if (!System.IO.Directory.Exists(_commonSessionFolder))
                {
                    System.IO.Directory.CreateDirectory(_commonSessionFolder);
                }
                _commonSessionFolder = System.IO.Path.GetFullPath(_commonSessionFolder);
            }
            return _commonSessionFolder;
        }
        set { _commonSessionFolder = value; }
    }

        /// <summary>
        /// Same path rule as SessionFolder, but for any given user and without caching. A null user
        /// or name returns null and creates nothing.
        /// </summary>
        public string GetSessionFolder(IUser userLogin)
        {
            string sessionFolder = null;
            string companyName = GetType().Assembly.GetCustomAttribute<System.Reflection.AssemblyCompanyAttribute>().Company ?? "VELTATIA.technology";
            string username = userLogin?.Name;

            string cacheFilePath = GetConfiguration().GetValue<string>("Cache:Path");

            if (string.IsNullOrWhiteSpace(cacheFilePath) || string.Equals(cacheFilePath, "%AppData%", StringComparison.OrdinalIgnoreCase))
            {
                cacheFilePath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }

            if (username != null)
            {
                sessionFolder = System.IO.Path.Combine(cacheFilePath, companyName, username);
                if (!System.IO.Directory.Exists(sessionFolder))
                    {
                    System.IO.Directory.CreateDirectory(sessionFolder);
                }
            }
            return sessionFolder;
        }

        #endregion
    }
}
