/*
 * Wraps one repository volume in a document management system and offers login, existence checks,
 * file lookup by object or chronicle id, folder creation and mapping between content types and
 * file extensions. Collaborators come in as Unity-injected factories, and each repository call
 * gets a fresh meta repository from the service helper and usually calls Login first so the volume
 * carries credentials. Login gathers the user mappings for the current user and for an optional
 * user named in app settings, re-encrypts their passwords for each mapped user and passes them to
 * the credential overload, which decrypts the first mapping for this repository. Directories, the
 * root folder and content types are cached on the instance; HasFile answers go to a cache manager
 * and are cleared through RemoveFromCache.
 */
#region Using

using System;
using System.Collections;
using System.Configuration;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Runtime.Caching;
using System.Reflection;

using log4net;
using Unity;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Configuration.Interface;

using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

using VELTATIA.TRS.Cache;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using IVolume = VELTATIA.TRS.eCTD.Core.Interface.Dms.IVolume;
#endregion

namespace VELTATIA.TRS.eCTD.Core.Base.Dms
{
    /// <summary>
    /// Instances made through the parameterless constructor have no settings or volume, so Login
    /// returns at once for them and any member that reads _volume fails; Open(settings, dmsVolume)
    /// builds working instances through CreateVolumeThreeParams.
    /// </summary>
    public class Volume : IVolume
    {
        //Cache key format: HasFileCacheKey: {0}

        private const string HasFileCacheKey = "HasFileCacheKey: {0}";

        #region Dependency Injection

        /// <summary>
        /// Cached result of GetUserMappingDbAccess, filled on first use by the UserMappingDbAccess
        /// property.
        /// </summary>
        private IUserMapping _userMappingDbAccess;
        /// <summary>
        /// Cached result of GetConfigDbAccess, filled on first use by the ConfigDbAccess property.
        /// </summary>
        private IConfig _configDbAccess;

        /// <summary>
        /// Algorithm used for every password encryption and decryption in both login paths.
        /// </summary>
        public CryptographyAlgorithm EncryptionConfiguration
        {
            // Parses the configured algorithm name and falls back to TripleDes when the setting is
            // missing or is not a member of the enum.
            get => Enum.TryParse(AppSetting.CryptographyDBAlgorithm, out CryptographyAlgorithm result) ? result : CryptographyAlgorithm.TripleDes;
        }

        [Dependency]
        public Func<IUser> CreateUser { get; set; }

        [Dependency]
        public Func<IUserMapping> GetUserMappingDbAccess { get; set; }
        /// <summary>
        /// Creates the mapping accessor once and reuses it; it stays null while no factory has been
        /// injected, and GetMappings would then fail.
        /// </summary>
        protected IUserMapping UserMappingDbAccess
        {
            get
            {
                if (_userMappingDbAccess == null && GetUserMappingDbAccess != null)
                {
                    _userMappingDbAccess = GetUserMappingDbAccess();
                }
                return _userMappingDbAccess;
            }
        }

        [Dependency]
        public Func<IConfig> GetConfigDbAccess { get; set; }
        /// <summary>
        /// Same lazy pattern as UserMappingDbAccess, used only for the default version label lookup
        /// in GetFileFromChronicleId.
        /// </summary>
        protected IConfig ConfigDbAccess
        {
            get
            {
                if (_configDbAccess == null && GetConfigDbAccess != null)
                {
                    _configDbAccess = GetConfigDbAccess();
                }
                return _configDbAccess;
            }
        }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<IDriver> CreateDriver { get; set; }

        [Dependency]
        public Lazy<IDirectoryPath> DirectoryPathService { get; set; }


        [Dependency]
        public Lazy<ICacheFactory> CacheFactory { get; set; }
        /// <summary>
        /// Fetched on every access by the full type name of DirectoryPath, so the HasFile entries
        /// live in the cache of that name rather than one owned by this class.
        /// </summary>
        protected ICacheManager CacheManager => CacheFactory.Value.GetCacheManager(typeof(DirectoryPath).FullName);

        /// <summary>
        /// Turns a repository folder into an IDirectory; CreateDirectory and RootDirectory both go
        /// through it.
        /// </summary>
        [Dependency]
        public Func<IConfigurationSettings, DmsFolder, IDirectory> CreateDirectoryFromVolume { get; set; }

        /// <summary>
        /// Used by Open(settings, dmsVolume) to build a volume that the driver does not yet hold.
        /// </summary>
        [Dependency]
        public Func<IConfigurationSettings, string, DmsVolume, IVolume> CreateVolumeThreeParams { get; set; }

        #endregion

        protected readonly IConfigurationSettings _settings = null;
        protected readonly DmsVolume _volume = null;
        /// <summary>
        /// Two-way cache between repository content types (keys) and lower-case dotted extensions
        /// (values), filled by GetContentType and GetExtension.
        /// </summary>
        protected Dictionary<string, string> _contentTypeExtDic = new Dictionary<string, string>();
        protected string _name = null;
        protected string _userName = null;
        protected string _password = null;
        /// <summary>
        /// Sorted mappings for the current user followed by those of the app-settings user, built
        /// once per instance by Login or LoginDms.
        /// </summary>
        private ArrayList _userMappings = null;
        /// <summary>
        /// Static, so the first mapping load is serialized across all Volume instances and not only
        /// within one.
        /// </summary>
        protected static object _userMappingsLock = new object();
        /// <summary>
        /// Directories already created or found, keyed by the path object, so reuse depends on how
        /// the path type defines equality.
        /// </summary>
        protected readonly Hashtable _directories = new Hashtable();
        protected IDirectory _rootDirectory = null;

        [InjectionConstructor]
        public Volume()
        {
        }

        /// <summary>
        /// Used when the volume is built for a known repository volume; name may be null, and Name
        /// then falls back to the volume's own name.
        /// </summary>
        public Volume(IConfigurationSettings settings, string name, DmsVolume volume)
               : this()
        {
            _settings = settings;
            _name = name;
            _volume = volume;
        }

        #region IDisposable Members

        /// <summary>
        /// Only drops references; after this, CreateDirectory, RootDirectory, GetContentType and
        /// GetExtension can no longer work on this instance.
        /// </summary>
        public virtual void Dispose()
        {
            _contentTypeExtDic = null;
            CreateDirectoryFromVolume = null;
            CreateVolumeThreeParams = null;
            _configDbAccess = null;

            _rootDirectory = null;
            _userMappingDbAccess = null;
        }

        #endregion

        #region IVolume Members

        // facade
        public IVolume Open(IConfigurationSettings settings, IPath path)
        {
            // An invalid path gives null instead of an exception, so callers must check the
            // result.
            if (!path.IsValid) return null;

            string driverName = path.Driver;
            // A fresh driver object is created only to open the named driver for the settings
            // context.
            IDriver driver = this.CreateDriver().Open(settings.Context, driverName);
            if (driver == null) throw new DriverNotFoundException(driverName);

            string volumeName = path.Volume;
            // Missing driver and missing volume raise different exceptions, letting callers tell
            // which part of the path was wrong.
            IVolume volume = driver.OpenVolume(settings, volumeName);
            if (volume == null) throw new VolumeNotFoundException(driver, volumeName);

            return volume;
        }

        // facade
        public IVolume Open(IConfigurationSettings settings, string driverName, string objectId)
        {
            IDriver driver = this.CreateDriver().Open(settings.Context, driverName);
            if (driver == null) throw new DriverNotFoundException(driverName);

            // The driver name is passed where the other overload passes the volume name, and
            // objectId only appears in the exception.
            IVolume volume = driver.OpenVolume(settings, driverName);
            if (volume == null) throw new VolumeNotFoundException(driver, objectId);

            return volume;
        }

        // facade
        public IVolume Open(IConfigurationSettings settings, DmsVolume dmsVolume)
        {
            if (dmsVolume == null) throw new ArgumentNullException(nameof(dmsVolume));

            // The driver is found by the repository name of the volume, through the service
            // helper's DMS manager.
            string driverName = this.GetServiceHelper().DmsManager.GetDriverName(dmsVolume.DmsRepositoryName);
            IDriver driver = settings.Context.GetDmsDriver(driverName);

            string volumeName = dmsVolume.Name;
            // A volume the driver already holds is reused; otherwise a new one is built and
            // registered, so later calls for the same name get the same instance and its caches.
            IVolume volume = driver.GetVolume(volumeName);
            if (volume == null)
            {
                volume = CreateVolumeThreeParams(settings, volumeName, dmsVolume);
                driver.AddVolume(volume);
            }

            return volume;
        }

        public virtual string UserName
        {
            get { return _userName; }
        }

        public virtual string Password { get { return _password; } }

        /// <summary>
        /// One logger for the class, shared by every instance and by the timing scopes around
        /// repository calls.
        /// </summary>
        private readonly static ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Takes the first mapping whose Dms matches this volume's repository name, ignoring case,
        /// and decrypts its password with the mapped user name as key, which matches how Login()
        /// encrypted it. The logged-on flag is set even when no mapping matches, leaving _userName
        /// null, so a later Login() call will not short-circuit. Exceptions are logged and
        /// swallowed, and the result is read back from the handle's flag.
        /// </summary>
        protected virtual bool Login(DmsCredential credential)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "Login DmsCredential"))
            {
                try
                {
                    DmsMapping mapping = credential.DmsMappings?.FirstOrDefault(t => t.Dms.Equals(_volume.DmsRepositoryName, StringComparison.InvariantCultureIgnoreCase));
                    if (mapping != null)
                    {
                        _userName = mapping.MappedUserName;
                        IEncodeString unencryptResult = CryptographyProvider.InitializeFactories().ExecuteCreation(EncryptionConfiguration, mapping.EncryptedPassword, true, _userName);
                        _password = unencryptResult.DecryptValue;
                    }
                    _volume.IsLoggedOn = true;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Login threw exception: ", e);
                    Log.Debug("DmsVolume.Login failed.", e);
                }
            }

            return this.Handle.IsLoggedOn;
        }

        public virtual void Login()
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "Login"))
            {
                if (this._settings == null) return;
                // Skips the work only when the volume is flagged as logged on and a user name was
                // stored, which Login(credential) does only when a mapping matched.
                if (_volume.IsLoggedOn && !string.IsNullOrEmpty(_userName)) return;

                // Double-checked load: the outer test avoids the lock once mappings exist, and the
                // inner test stops a second thread that waited on the lock from loading them
                // again.
                if (_userMappings == null)
                {
                    lock (_userMappingsLock)
                    {
                        if (_userMappings == null)
                        {
                            // The current user's mappings come first and the app-settings user's
                            // follow, so the first repository match in Login(credential) favors
                            // the current user.
                            _userMappings = new ArrayList(GetMappings(_settings.User));
                            IUser user = GetUserFromConfig();
                            if (user != null)
                                _userMappings.AddRange(new ArrayList(GetMappings(user)));
                        }
                    }
                }

                var credential = new DmsCredential()
                {
                    UserName = _settings.User.DataModel.UserName,
                    DmsMappings = new List<DmsMapping>(),
                };

                CryptographyProvider cryptProvider = CryptographyProvider.InitializeFactories();
                // ToArray takes a snapshot so the loop does not walk the list itself.
                foreach (UserMapping userMapping in _userMappings.ToArray())
                {
                    var _volumeName = userMapping.DataModel.Volume;
                    var dmsMapping = new DmsMapping()
                    {
                        Dms = userMapping.DataModel.Dms,
                        Volume = _volumeName,
                        MappedUserName = userMapping.DataModel.MappedUserName,
                        EncryptedPassword = userMapping.UserPassword.EncryptValue,
                    };
                    // The stored password is decrypted with the owning user's name as key, then
                    // encrypted again with the mapped user name, the key Login(credential) later
                    // uses to decrypt it.
                    IEncodeString passwd = cryptProvider.ExecuteCreation(EncryptionConfiguration, dmsMapping.EncryptedPassword, true, userMapping.User.Name);
                    string decryptPassword = passwd.DecryptValue; ;
                    IEncodeString unencryptResult = cryptProvider.ExecuteCreation(EncryptionConfiguration, decryptPassword, false, dmsMapping.MappedUserName);
                    dmsMapping.EncryptedPassword = unencryptResult.EncryptValue;
                    credential.DmsMappings.Add(dmsMapping);
                }

                // Any failure inside Login(credential) shows up only as a false result, which
                // turns into LoginFailedException here.
                if (this.Login(credential))
                    return;

                if (Log.IsDebugEnabled) Log.Debug("Login failed to dms");
                throw new LoginFailedException(this);
            }
        }

        /// <summary>
        /// The path is not used; it only labels the timer before delegating to Login().
        /// </summary>
        public virtual void Login(IPath path)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "Login IPath path"))
            {
                Login();
            }
        }

        /// <summary>
        /// The object id is not used; it only labels the timer before delegating to Login().
        /// </summary>
        public virtual void Login(string objId)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "Login string objId"))
            {
                Login();
            }
        }

        // Get user from appSetting for user to connect to dms
        private IUser GetUserFromConfig()
        {
            // Both settings must be present, not empty and not whitespace, or no extra user is
            // added.
            string userName = ConfigurationManager.AppSettings["Credential UserName"];
            string encryptedPassword = ConfigurationManager.AppSettings["Credential EncryptedPassword"];

            if (String.IsNullOrWhiteSpace(userName) || String.IsNullOrWhiteSpace(encryptedPassword))
                return null;

            var userNameWithoutLogin = userName;
            var loginStart = userName.IndexOf("\\");
            if (loginStart != -1)
            {
                userNameWithoutLogin = userName.Substring(loginStart + 1);
            }

            var user = CreateUser();
            IUser signIn = user.GetUser(userNameWithoutLogin, false);// To avoid stackoverflow issue we have added false insted of checking ecOnBehalf This value is not used in else where
            // Compares the stored encrypted password with the configured encrypted string as-is,
            // with no decryption; a missing user or a mismatch throws, and Login() lets that
            // exception escape while LoginDms logs it.
            if (signIn == null || signIn.Password.EncryptValue != encryptedPassword)
            {
                throw new Exception("Invalid user name or password [" + userName + "]");
            }
            return signIn;
        }

        /// <summary>
        /// Asks the data layer for the user's mappings for this repository's driver, keeps those
        /// that Match this volume and sorts them with UserMappingComparer, so earlier entries are
        /// tried first.
        /// </summary>
        protected virtual IUserMapping[] GetMappings(IUser user)
        {
            string driverName = this.GetServiceHelper().DmsManager.GetDriverName(_volume.DmsRepositoryName);
            CollectionBase userMappingColl = UserMappingDbAccess.GetUserMappingList(user, driverName);
            var userMappingArray = new List<IUserMapping>();
            foreach (IUserMapping userMapping in userMappingColl)
            {
                if (Match(userMapping))
                    userMappingArray.Add(userMapping);
            }
            userMappingArray.Sort(new UserMappingComparer(this));
            return userMappingArray.ToArray();
        }


        #region Sorting
        /// <summary>
        /// Orders mappings by their volume names, case-insensitively, with wildcard entries after
        /// named ones.
        /// </summary>
        protected class UserMappingComparer : IComparer<IUserMapping>
        {
            protected readonly Volume _volume = null;
            public UserMappingComparer(Volume volume)
            {
                _volume = volume;
            }

            public virtual int Compare(IUserMapping x, IUserMapping y)
            {
                // Reference equality only; two distinct mappings with equal volumes still reach
                // the comparison below.
                if (x == y) return 0;

                IUserMapping __x = x;
                IUserMapping __y = y;

                string xVolume = __x.DataModel.Volume.ToLower();
                string yVolume = __y.DataModel.Volume.ToLower();

                // A "*" mapping on the left sorts after the other, and one on the right sorts
                // before, so catch-all mappings end up last.
                if (xVolume == "*") return 1;
                if (yVolume == "*") return -1;

                // The arguments are swapped, so names sort in descending ordinal order: "abc"
                // comes before "ab" because comparing "ab" with "abc" gives a negative value.
                return string.CompareOrdinal(yVolume, xVolume);
            }
        }
        #endregion

        /// <summary>
        /// A mapping applies if its volume is "*" or if its volume text contains this volume's
        /// name, ignoring case; for Name "docs", the mapping volumes "Docs" and "MainDocs" both
        /// match.
        /// </summary>
        protected virtual bool Match(IUserMapping mapping)
        {
            string vol = mapping.DataModel.Volume;
            if (vol == "*" || vol.ToLower().IndexOf(Name.ToLower()) >= 0)
                return true;

            return false;
        }
        #endregion


        #region IVolume Members

        /// <summary>
        /// Returns the name given to the constructor, or the repository volume's name when none was
        /// given, and keeps it for later calls.
        /// </summary>
        public virtual string Name
        {
            get
            {
                if (_name == null)
                    _name = _volume.Name;
                return _name;
            }
        }

        #endregion

        #region IVolume Members

        /// <summary>
        /// Logs in and then looks up the object; any non-folder object counts as a file, and a
        /// missing object gives false instead of an exception.
        /// </summary>
        public virtual bool IsFile(string objId)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "IsFile"))
            {
                try
                {
                    using (var timer2 = LogTimerFactory.DMSTimer(Log, "IsFile"))
                    {
                        using (IDmsMetaRepository repository = this.GetServiceHelper().GetDmsMetaRepository())
                        {
                            Login(objId);
                            DmsObject dmsObject = repository.VolumeGetDmsObjectFromID(_volume, objId);
                            return (dmsObject != null && !(dmsObject is DmsFolder));
                        }
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("IsFile threw exception: ", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Drops the cached HasFile answer for one object so the next HasFile call asks the
        /// repository again.
        /// </summary>
        public void RemoveFromCache(string objId)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "RemoveFromCache"))
            {
                var key = string.Format(HasFileCacheKey, objId);
                CacheManager.RemoveData(key);
            }
        }

        public virtual bool HasFile(string objId)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "HasFile"))
            {
                var key = string.Format(HasFileCacheKey, objId);
                try
                {
                    // Anything other than a boxed bool in the cache reads as null and is treated
                    // as a miss.
                    var cachedHasFileValue = CacheManager.GetData(key) as bool?;

                    if (cachedHasFileValue.HasValue)
                    {
                        return cachedHasFileValue.Value;
                    }

                    using (IDmsMetaRepository repository = this.GetServiceHelper().GetDmsMetaRepository())
                    {
                        Login(objId);
                        var dmsObject = repository.VolumeGetDmsObjectFromID(_volume, objId);
                        bool result = dmsObject != null && !(dmsObject is DmsFolder);
                        // Both true and false are cached, so a file added later stays unseen until
                        // RemoveFromCache or expiry.
                        CacheManager.AddOrUpdate(key, result);
                        return result;
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("HasFile threw exception: ", e);
                    // The key is removed before rethrowing so a failed lookup leaves no cached
                    // answer behind.
                    CacheManager.RemoveData(key);
                    throw;
                }
            }
        }


        /// <summary>
        /// When an answer is cached, the caller's statusOfFile wins: it is returned, and it is
        /// written back if it differs, so a cached false becomes true when the caller passes true.
        /// Only on a cache miss does the repository decide.
        /// </summary>
        public virtual bool HasFile(string objId, bool statusOfFile)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "HasFile"))
            {
                // Set before the try so the catch block removes the same key.
                string key = "";
                key = string.Format(HasFileCacheKey, objId);
                try
                {
                    var cachedHasFileValue = CacheManager.GetData(key) as bool?;
                    if (cachedHasFileValue.HasValue)
                    {
                        if (cachedHasFileValue.Value == statusOfFile)
                            return statusOfFile; // return value in cache is match with is the version is active or not
                        else
                        {
                            //if is version is activate it return in cache is false so add the actual status and return true.
                            // is is Not Active version return cache as TRUE. Add the cache False and return false
                            CacheManager.AddOrUpdate(key, statusOfFile);
                            return statusOfFile;
                        }
                    }

                    using (IDmsMetaRepository repository = this.GetServiceHelper().GetDmsMetaRepository())
                    {
                        Login(objId);
                        var dmsObject = repository.VolumeGetDmsObjectFromID(_volume, objId);
                        bool result = dmsObject != null && !(dmsObject is DmsFolder);
                        CacheManager.AddOrUpdate(key, result);
                        return result;
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("HasFile threw exception: ", e);
                    CacheManager.RemoveData(key);
                    throw;
                }
            }
        }


        /// <summary>
        /// Unlike HasFile, the answer is not cached, and any exception is logged and rethrown.
        /// </summary>
        public virtual bool HasDirectory(string objId)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "HasDirectory"))
            {
                try
                {
                    using (IDmsMetaRepository repository = this.GetServiceHelper().GetDmsMetaRepository())
                    {
                        Login(objId);
                        var dmsObject = repository.VolumeGetDmsObjectFromID(_volume, objId);
                        return (dmsObject is DmsFolder);
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("HasDirectory threw exception: ", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Fetches the object and requires a DmsFile; with labels given, the matching labeled
        /// version is picked, and either a non-file or a missing labeled version raises
        /// FileNotFoundException.
        /// </summary>
        public virtual DmsFile GetFileFromObjectId(string objectId, Label[] labels)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "GetFileFromObjectId"))
            {
                try
                {
                    using (IDmsMetaRepository repository = this.GetServiceHelper().GetDmsMetaRepository())
                    {
                        Login(objectId);
                        DmsFile file = repository.VolumeGetDmsObject(_volume, objectId) as DmsFile;
                        if (file == null) throw new FileNotFoundException(this, objectId, labels);
                        if (!new LabelHelper().IsNullOrEmpty(labels))
                            file = new File().GetFile(file, labels);
                        if (file == null) throw new FileNotFoundException(this, objectId, labels);

                        return file;
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetFileFromObjectId threw exception: ", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs before the timed block, so login failures escape without being logged by this
        /// method.
        /// </summary>
        public virtual DmsFile GetFileFromChronicleId(string chronicleId, Label[] labels, string jobID = null)
        {
            Login(chronicleId);
            LabelHelper labelHelper = new LabelHelper();
            DmsFile file = null;

            using (var timer = LogTimerFactory.DMSTimer(Log, "GetFileFromChronicleId"))
            {
                try
                {
                    using (IDmsMetaRepository repository = this.GetServiceHelper().GetDmsMetaRepository())
                    {
                        // Only the first label's value is used; an empty array passes null as the
                        // label.
                        file = repository.VolumeGetDmsObjectFromLabel(_volume, chronicleId, labels.FirstOrDefault()?.Value) as DmsFile;
                    }
                }
                catch (Exception e)
                {
                    // Errors here are logged at debug level and swallowed so the default label
                    // fallback below still runs.
                    Log.Debug($"GetDmsObjectFromLabel(\"{chronicleId}\", \"{labelHelper.ToString(labels)}\"", e);
                }
            }

            //try the default version label if we didn't get the file with the specified version labels
            if (file == null)
            {
                // Looks up the "DefaultVersionLabel" entry under "VersionLabel"; when it is
                // missing, file stays null and the method throws.
                var defVerLabel = ConfigDbAccess.GetConfig("DefaultVersionLabel", "VersionLabel");
                if (defVerLabel != null)
                {
                    using (var timer = LogTimerFactory.DMSTimer(Log, "GetFileFromChronicleId"))
                    {
                        using (IDmsMetaRepository repository = this.GetServiceHelper().GetDmsMetaRepository())
                        {
                            // Unlike the first lookup, exceptions from this call propagate to the
                            // caller.
                            file = repository.VolumeGetDmsObjectFromLabel(_volume, chronicleId, defVerLabel.StringValue) as DmsFile;
                        }
                    }

                    // The warning is logged whether or not the default label found the file.
                    if (string.IsNullOrEmpty(jobID))
                    {
                        WriteLogDefaultVersionLabel(chronicleId, labels, defVerLabel);
                    }
                    else
                    {
                        // With a job id, one warning is logged per job, chronicle id, requested
                        // labels and default label, tracked by this key in the process-wide memory
                        // cache.
                        string key = "{0}_DefaultVersionLabelUsed_{1}_{2}_{3}";
                        key = string.Format(key, jobID, chronicleId, labelHelper.ToString(labels), defVerLabel.StringValue);
                        // Get it from cache
                        object inmemoryitem = MemoryCache.Default.Get(key);

                        if (inmemoryitem == null) // Item not in cache
                        {
                            CacheItemPolicy policy = new CacheItemPolicy();
                            // in memory policy set
                            policy.AbsoluteExpiration = new DateTimeOffset(DateTime.Now.AddDays(DateTime.MaxValue.Minute));
                            // Now the memory is store with policy defined
                            MemoryCache.Default.Set(key, 1, policy);
                            WriteLogDefaultVersionLabel(chronicleId, labels, defVerLabel);
                        }
                    }
                }
            }

            if (file == null) throw new FileNotFoundException(this, chronicleId, labels);
            return file;
        }

        /// <summary>
        /// Logs, through the context's logger, a warning that names the chronicle id, the requested
        /// labels and the default label used instead.
        /// </summary>
        private void WriteLogDefaultVersionLabel(string chronicleId, Label[] labels, IConfig defVerLabel)
        {
            LabelHelper labelHelper = new LabelHelper();
            ITrsLogger logger = _settings.Context.LogManager.GetLogger(GetType());
            LogEntry logEntry = new LogEntry(new LogMessages().DefaultVersionLabelUsed);
            logEntry.AddArgument("ChronicleId", chronicleId);
            logEntry.AddArgument("Bind Version", labelHelper.ToString(labels));
            logEntry.AddArgument("Default Version Label", defVerLabel.StringValue);
            logger.Warn(logEntry);
        }

        public virtual IDirectory CreateDirectory(IDirectoryPath path)
        {
            // A directory already made for this path is returned with no login or repository call.
            IDirectory directory = _directories[path] as IDirectory;
            if (directory == null)
            {

                // facade
                Login(path);

                string directoryName = path.FullNameWithoutVolume;
                try
                {
                    using (var timer = LogTimerFactory.DMSTimer(Log, "CreateDirectory"))
                    {
                        using (IDmsMetaRepository repository = this.GetServiceHelper().GetDmsMetaRepository())
                        {
                            // The folder path without the volume part is sent to the repository,
                            // and the resulting directory is cached under the path.
                            DmsFolder dmsFolder = repository.VolumeCreateFolder(_volume, directoryName, null);
                            directory = CreateDirectoryFromVolume(_settings, dmsFolder);
                            _directories[path] = directory;
                        }
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsDebugEnabled) Log.Debug(e.Message, e);
                    var errMessage = $"Can't create directory '{directoryName}' in volume '{_volume.Name}'";
                    // Any failure, including login or factory errors inside the try, becomes
                    // DirectoryNotFoundException naming the directory and volume, with the cause
                    // kept as inner exception.
                    throw new System.IO.DirectoryNotFoundException(errMessage, e);
                }
            }
            return directory;
        }

        /// <summary>
        /// The underlying repository volume; Login(credential) reads its logged-on flag through
        /// here.
        /// </summary>
        public virtual DmsVolume Handle
        {
            get
            {
                return _volume;
            }
        }

        public virtual IDirectory RootDirectory
        {
            get
            {
                // A repository is opened on every read, although the root folder is fetched only
                // on the first one.
                using (IDmsMetaRepository repository = this.GetServiceHelper().GetDmsMetaRepository())
                {
                    if (_rootDirectory == null)
                        _rootDirectory = CreateDirectoryFromVolume(_settings, repository.VolumeGetRootFolder(Handle));
                    return _rootDirectory;
                }
            }
        }

        /// <summary>
        /// Normalizes the extension to a dotted form, so "pdf" becomes ".pdf", then searches the
        /// cache by value, ignoring case. On a miss it asks the repository for the content types of
        /// "pdf", takes the first, or uses "pdf" itself when there are none, and caches it against
        /// ".pdf". A null extension gives null.
        /// </summary>
        public virtual ContentType GetContentType(string extension)
        {
            var helper = new ContentTypeHelper();

            if (extension == null) return null;
            if (!extension.StartsWith("."))
                extension = $".{extension}";

            string repositoryContentType = null;

            var foundPair = _contentTypeExtDic
                .Where(pair => string.Equals(extension, pair.Value, StringComparison.InvariantCultureIgnoreCase))
                .Select(pair => new { Key = pair.Key, Value = pair.Value })
                .FirstOrDefault();

            if (foundPair != null)
            {
                repositoryContentType = foundPair.Key;
            }
            else
            {
                try
                {
                    using (var timer = LogTimerFactory.DMSTimer(Log, "GetContentType"))
                    {
                        using (IDmsMetaRepository repository = this.GetServiceHelper().GetDmsMetaRepository())
                        {
                            var dosExt = extension.Substring(1);
                            var contentTypes = repository
                                              .VolumeDosExt2ContentType(Handle, dosExt)
                                              .Select(x => new ContentType(x))
                                              .ToList();
                            if (contentTypes == null || contentTypes.Count == 0)
                                repositoryContentType = dosExt;
                            else
                                repositoryContentType = helper.ToString(contentTypes.FirstOrDefault());
                            // The check keeps the first extension stored for a content type, so a
                            // later different extension with the same type does not replace it.
                            if (!_contentTypeExtDic.ContainsKey(repositoryContentType))
                            {
                                _contentTypeExtDic.Add(repositoryContentType, extension.ToLower());
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetContentType threw exception: ", e);
                    throw;
                }
            }

            // Both cached and freshly fetched results are parsed from the stored string the same
            // way.
            return helper.Parse(repositoryContentType);
        }

        /// <summary>
        /// Reads the content type's cached extension, otherwise asks the repository; an empty
        /// answer falls back to the content type text, so "pdf" becomes ".pdf". The result always
        /// starts with a dot and is lower case, and null or empty input gives null.
        /// </summary>
        public virtual string GetExtension(ContentType contentType)
        {
            if (contentType == null || string.IsNullOrEmpty(contentType.Value)) return null;

            var repositoryContentType = contentType.Value;
            string extension = null;

            if (_contentTypeExtDic.ContainsKey(repositoryContentType))
            {
                extension = _contentTypeExtDic[repositoryContentType];
            }
            else
            {
                try
                {
                    using (var timer = LogTimerFactory.DMSTimer(Log, "GetExtension"))
                    {
                        using (IDmsMetaRepository repository = this.GetServiceHelper().GetDmsMetaRepository())
                        {
                            extension = repository.VolumeContentType2DosExt(Handle, contentType.Value);

                            if (string.IsNullOrEmpty(extension)) extension = repositoryContentType;
                            if (!extension.StartsWith(".")) extension = $".{extension}";
                            extension = extension.ToLower();

                            // Shares the cache with GetContentType, so an extension found here
                            // also serves later GetContentType calls for it.
                            if (!_contentTypeExtDic.ContainsKey(repositoryContentType))
                            {
                                _contentTypeExtDic.Add(repositoryContentType, extension);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetExtension threw exception: ", e);
                    throw;
                }
            }

            return extension;
        }

        #endregion

        /// <summary>
        /// Unlike Login(), this logs in directly against the repository, trying mappings in sorted
        /// order until one sets the volume's logged-on flag and keeping its credentials. A failing
        /// mapping is logged and the next is tried; a bad app-settings user is only logged. No
        /// mappings or no success raise LoginFailedException.
        /// </summary>
        public void LoginDms()
        {
            if (this._settings == null) return;
            if (_volume.IsLoggedOn && !string.IsNullOrEmpty(_userName)) return;

            // Unlike Login(), the load here takes no lock.
            if (_userMappings == null)
            {
                _userMappings = new ArrayList(GetMappings(_settings.User));
                try
                {
                    IUser user = GetUserFromConfig();
                    if (user != null)
                    {
                        _userMappings.AddRange(new ArrayList(GetMappings(user)));
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("Error while getting mapping user from config", e);
                    }
                }
            }

            using (IDmsMetaRepository repository = this.GetServiceHelper().GetDmsMetaRepository())
            {
                CryptographyProvider cryptProvider = CryptographyProvider.InitializeFactories();
                foreach (UserMapping userMapping in _userMappings)
                {
                    // The stored password is decrypted with the owning user's name as key and sent
                    // to the repository in plain form.
                    IEncodeString passwd = cryptProvider.ExecuteCreation(EncryptionConfiguration, userMapping.UserPassword.EncryptValue, true, userMapping.User.Name);
                    string decryptPassword = passwd.DecryptValue;
                    try
                    {
                        repository.VolumeLogin(_volume, userMapping.DataModel.MappedUserName, decryptPassword);
                        if (_volume.IsLoggedOn)
                        {
                            _userName = userMapping.DataModel.MappedUserName;
                            _password = decryptPassword;
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        if (Log.IsErrorEnabled) Log.Error("Error while logging in DMS Volume: " + this._volume.Name, e);
                    }
                }
            }

            if (Log.IsDebugEnabled) Log.Debug("Login failed to dms");

            throw new LoginFailedException(this);
        }

        /// <summary>
        /// The driver is looked up again on each access from the repository name and settings
        /// context, not stored on the instance.
        /// </summary>
        public IDriver Driver
        {
            get
            {
                string driverName = this.GetServiceHelper().DmsManager.GetDriverName(_volume.DmsRepositoryName);
                return _settings.Context.GetDmsDriver(driverName);
            }
        }
    }
}
