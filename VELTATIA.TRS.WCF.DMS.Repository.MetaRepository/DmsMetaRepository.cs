/*
 * Decides which DMS drivers are licensed, maps configured endpoint names to those drivers, and
 * answers capability and metadata questions about each endpoint by passing them to that endpoint's
 * driver repository. Set UnityContainer first, then call InitializeRepositories once. That call
 * stores the driver collection, drops unlicensed driver types from it, and builds EndPointToDriver
 * from the appSettings entries. Each per-endpoint query then goes through EndPointToRepository,
 * which resolves the driver's named child container and tags the repository with the endpoint and
 * the current LoggedOnUser. The query reads a single value from the repository and disposes it
 * when the using block ends. License results are shared through MemoryCache.Default for 30
 * minutes.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Linq;
using System.Runtime.Caching;
using ObjectCache = System.Runtime.Caching.ObjectCache;
using log4net.Util;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Utilities;
using Unity;

namespace VELTATIA.TRS.WCF.DMS.Repository.MetaRepository
{
    public partial class DmsMetaRepository : IDmsMetaRepository, IDmsRepositoryCore, IDmsMetaExecute, IDisposable
    {
        /// <summary>
        /// Backing store for RepositoryPropertieses. It stays null until that property is first
        /// read, which then fills it once for every known endpoint.
        /// </summary>
        protected IDictionary<string, IDmsRepositoryProperties> repositoryPropertieses;
        /// <summary>
        /// Prefix of the cache keys that CheckLicense uses for license results.
        /// </summary>
        protected string DmsLicenseCacheName => "DmsLicenseCache";
        /// <summary>
        /// Must be set before InitializeRepositories runs, because CheckLicense resolves
        /// ILicenseService from it and EndPointToRepository resolves each driver's named child
        /// container from it.
        /// </summary>
        public IUnityContainer UnityContainer { get; set; }

        #region private fields

        /// <summary>
        /// MemoryCache.Default is one cache for the whole process, so license results cached here
        /// are also seen by every other instance of this class.
        /// </summary>
        private readonly ObjectCache _cache = System.Runtime.Caching.MemoryCache.Default;

        #endregion private fields

        /// <summary>
        /// Empty constructor; all dependencies arrive later through UnityContainer and
        /// InitializeRepositories.
        /// </summary>
        public DmsMetaRepository()
        {
        }

        /// <summary>
        /// Order matters here: licenses are checked first so that unlicensed driver types are
        /// removed from DmsExportFactories before DmsDrivers is read to look up endpoints. Calling
        /// this a second time replaces EndPointToDriver with a new map, but DmsDrivers and
        /// RepositoryPropertieses keep any values they already cached.
        /// </summary>
        public void InitializeRepositories(IDriverCollection driverCollection)
        {
            DriverCollection = driverCollection;
            EndPointToDriver = new Dictionary<string, string>();
            // ToList takes a snapshot of name and type, so the loop below is unaffected when
            // CheckLicense replaces DriverCollection.DmsExportFactories during the iteration.
            var lds =
                DriverCollection.DmsExportFactories.Select(
                    f => new { DriverName = f.Metadata.DriverName, DriverType = f.Metadata.DriverType }).ToList();

            // When two drivers share a name and type, the second check is answered from the cache
            // entry written by the first.
            foreach (var ld in lds)
            {
                CheckLicense(ld.DriverName, ld.DriverType);
            }

            // This is normally the first read of DmsDrivers, so the list is built in SortOrder
            // from the factories that remain after licensing. If DmsDrivers was read earlier, its
            // cached list may still contain removed drivers.
            foreach (var driverName in DmsDrivers)
            {
                // The setting key is the driver name plus " Endpoints". For example, a driver
                // named X reads the appSettings key "X Endpoints".
                var endpointKey = driverName + " Endpoints";
                var endpointings = System.Configuration.ConfigurationManager.AppSettings[endpointKey];
                // A driver without this setting simply gets no endpoints.
                if (null == endpointings) continue;
                // The value is split on ';' with no trimming. For example, "A;B;" yields "A", "B"
                // and an empty string, and the empty string becomes an endpoint key too.
                var endpoints = endpointings.Split(';');
                foreach (var endpoint in endpoints)
                {
                    // Dictionary.Add throws ArgumentException when an endpoint name repeats,
                    // whether inside one setting or across two drivers. This aborts initialization
                    // partway through.
                    EndPointToDriver.Add(endpoint, driverName);
                }
            }
        }

        /// <summary>
        /// Every per-endpoint query goes through this method; callers own the returned repository
        /// and dispose it.
        /// </summary>
        private IDmsRepository EndPointToRepository(string endPoint)
        {
            // The whole resolution runs inside a timer scope named EndPointToRepository, which
            // ends when the block exits.
            using (LogTimerFactory.DMSTimer(Log, "EndPointToRepository"))
            {
                try
                {
                    // An endpoint that is not in the map makes the indexer throw
                    // KeyNotFoundException. The catch below logs it and rethrows it unchanged.
                    var driverName = EndPointToDriver[endPoint];
                    // Each driver has its own child container, registered under the driver's name.
                    var container = UnityContainer.Resolve<IUnityContainer>(driverName);
                    var dmsRepositories = container.Resolve<IDmsRepository>();
                    dmsRepositories.EndPointName = endPoint;
                    // The user is copied at resolve time, so changing LoggedOnUser later affects
                    // only repositories resolved afterwards.
                    dmsRepositories.LoggedOnUser = LoggedOnUser;

                    return dmsRepositories;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("EndPointToRepository threw exception", e);
                    // A bare throw keeps the original stack trace for callers.
                    throw;
                }
            }
        }

        /// <summary>
        /// Works out whether a driver is licensed, using a cached result when one exists. When it
        /// is not licensed, it removes factories from the collection.
        /// </summary>
        private void CheckLicense(string driverName, string driverType)
        {
            // Example: driverType "Default" and driverName "X" give the key
            // "DmsLicenseCache_Default_X".
            var cacheKey = $"{DmsLicenseCacheName}_{driverType}_{driverName}";
            var licensingService = UnityContainer.Resolve<ILicenseService>();
            var driverActivation = _cache.Get(cacheKey);
            // A missing or expired entry triggers a fresh check against the license service.
            if (driverActivation == null)
            {
                var expirationDate = DateTimeOffset.UtcNow.AddMinutes(30);
                // Type "default" is matched case-insensitively through ToLower. When the service
                // has a "DMS Agent" feature for this driver name, that named license decides the
                // result.
                if (driverType.ToLower().Equals(@"default") &&
                    licensingService.HasFeature("DMS Agent", driverName))
                {
                    driverActivation = licensingService.CheckEnabledLicenseForFeature("DMS Agent", driverName, true);
                }
                else
                {
                    // Otherwise a default-type driver counts as licensed without any license call,
                    // thanks to the short-circuiting ||. Any other type is checked against the
                    // "DMS Agent" feature under its type name. For example, type "Default" with no
                    // named feature gives true, while type "Custom" asks the service about
                    // "Custom".
                    driverActivation = driverType.ToLower().Equals(@"default") ||
                                       licensingService.CheckEnabledLicenseForFeature("DMS Agent", driverType, true);
                }

                // The result is stored as an object with an absolute expiration 30 minutes after
                // this check. A licensing change therefore takes up to 30 minutes to be seen.
                _cache.Set(cacheKey, driverActivation, expirationDate);
            }

            // The cached object is converted back to bool here, on cache hits as well as fresh
            // checks.
            var licensed = Convert.ToBoolean(driverActivation);

            if (!licensed)
            {
                if (Log.IsErrorEnabled) Log.Error($"No license for driver name: {driverName}, driver type: {driverType}");
                // Removal is by DriverType, so every factory of that type is dropped, not just the
                // one named driverName. Except also removes duplicate factories from the remaining
                // sequence, and the reassigned sequence is lazy LINQ over the previous one.
                if (DriverCollection.DmsExportFactories != null &&
                    DriverCollection.DmsExportFactories.Count() > 0)
                    DriverCollection.DmsExportFactories =
                        DriverCollection.DmsExportFactories.Except(DriverCollection.DmsExportFactories.Where(
                            t => t.Metadata.DriverType == driverType));
            }
        }

        /// <summary>
        /// Assigned only by InitializeRepositories; CheckLicense may replace its DmsExportFactories
        /// sequence.
        /// </summary>
        private IDriverCollection DriverCollection { get; set; }

        /// <summary>
        /// Maps each endpoint name to its resolved repository, seen through its properties
        /// interface.
        /// </summary>
        public IDictionary<string, IDmsRepositoryProperties> RepositoryPropertieses
        {
            get
            {
                // Built on the first read and never rebuilt. Endpoints added by a later
                // InitializeRepositories call, and later changes to LoggedOnUser, are not
                // reflected here.
                if (repositoryPropertieses == null)
                {
                    repositoryPropertieses = new Dictionary<string, IDmsRepositoryProperties>();
                    foreach (var endpoint in EndpointNames)
                    {
                        // These repositories are not created in a using block, unlike those in the
                        // per-endpoint queries, so they remain held in the dictionary.
                        var dmsRepository = EndPointToRepository(endpoint);
                        // The implicit conversion compiles only because IDmsRepository converts to
                        // IDmsRepositoryProperties. For the same reason, the explicit casts in the
                        // query methods below succeed for any repository returned.
                        IDmsRepositoryProperties dmsRepositoryProperties = dmsRepository;
                        repositoryPropertieses.Add(endpoint, dmsRepositoryProperties);
                    }
                }

                return repositoryPropertieses;
            }
        }

        /// <summary>
        /// Null until DmsDrivers is first read; from then on the list is fixed.
        /// </summary>
        private IList<string> _dmsDrivers = null;

        public IList<string> DmsDrivers
        {
            get
            {
                if (_dmsDrivers == null)
                {
                    // Sorted by the factories' SortOrder metadata. This order sets the sequence in
                    // which InitializeRepositories reads endpoint settings, and so which driver
                    // hits a duplicate-endpoint failure.
                    _dmsDrivers = DriverCollection.DmsExportFactories.OrderBy(f => f.Metadata.SortOrder).Select(f => f.Metadata.DriverName).ToList();
                }

                return _dmsDrivers;
            }
        }

        /// <summary> 
        /// The dms endpoints Key = endpoint name, driver name  
        /// </summary> 
        public Dictionary<string, string> EndPointToDriver { get; private set; }

        /// <summary>
        /// Builds a new list from the map's keys on every read. Reading it before
        /// InitializeRepositories throws, because EndPointToDriver is still null.
        /// </summary>
        public IList<string> EndpointNames => EndPointToDriver.Keys.ToList();

        /// <summary>
        /// Pure string concatenation. For example, endpoint "Main" gives "MainCredentials".
        /// </summary>
        public string EndpointCachedCredentialsName(string endpoint)
        {
            return endpoint + "Credentials";
        }


        /// <summary>
        /// Copied onto every repository that EndPointToRepository resolves.
        /// </summary>
        public DmsCredential LoggedOnUser { get; set; }



        /// <summary>
        /// Same values as EndpointNames.
        /// </summary>
        public IList<string> DmsRepositories => EndpointNames;

        public string DefaultDriver
        {
            get
            {
                // Returns the first factory whose DriverType equals "Default" ignoring case, or
                // null when there is none. It reads the current factory sequence, so it reflects
                // any license pruning already done.
                var defaultExportFactory =
                    DriverCollection.DmsExportFactories.FirstOrDefault(
                        d => string.Equals(d.Metadata.DriverType, "Default", StringComparison.InvariantCultureIgnoreCase));
                return defaultExportFactory?.Metadata.DriverName;
            }
        }


        /// <summary>
        /// Always returns null. The repository is still resolved, so an unknown endpoint throws
        /// here just as in the other queries.
        /// </summary>
        public Icon Icons(string endpoint)
        {
            using (EndPointToRepository(endpoint))
            {
                return null;
            }
        }

        /// <summary>
        /// Typical query shape: resolve the endpoint's repository, view it as
        /// IDmsRepositoryProperties, read a single value, and dispose the repository when the using
        /// block ends. An unknown endpoint surfaces as KeyNotFoundException.
        /// </summary>
        public bool CanSupportSearch(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.CanSupportSearch;
            }
        }

        public bool CanSupportSearchFreeText(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.CanSupportSearchFreeText;
            }
        }

        /// <summary>
        /// Returns the repository's value as it is; no processing happens here.
        /// </summary>
        public string GetSupportLookupObjectID(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.GetSupportLookupObjectid;
            }
        }

        public SearchTypeEnum GetSearchType(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.GetSearchtype;
            }
        }

        public bool FillTabPageAfterSelect(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.FillTabPageAfterselect;
            }
        }

        public string GetDefaultTabePageName(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.GetDefaultTabePagename;
            }
        }

        public bool IsFilterWithPath(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.IsFilterWithpath;
            }
        }

        public bool GetAttributeByQuery(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.GetAttributeByquery;
            }
        }

        public bool ParseDescriptorPath(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.ParseDescriptorpath;
            }
        }

        public bool GetDefaultSortingDisable(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.GetDefaultSortingdisable;
            }
        }

        public string GetInitSearchDriverName(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.GetInitSearchDrivername;
            }
        }

        public bool GetSearchSetup(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.GetSearchsetup;
            }
        }

        public bool DoInitNativeItems(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.DoInitNativeitems;
            }
        }

        public bool FilterWithDescriptor(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.FilterWithdescriptor;
            }
        }

        public bool EnableDocumentType(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.EnableDocumenttype;
            }
        }

        public bool IgnoreCaseComparePath(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.IgnoreCaseComparepath;
            }
        }

        public bool AdjustReferencePathOnDmsDriver(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.AdjustReferencePathOnDmsdriver;
            }
        }

        public bool GetNetworkPathToSplitPath(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.GetNetworkPathToSplitpath;
            }
        }

        public bool GetReferencePathToSplitPath(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.GetReferencePathToSplitpath;
            }
        }

        /// <summary>
        /// The endpoint comes from dmsFile.Volume.DmsRepositoryName, so dmsFile and its Volume must
        /// not be null.
        /// </summary>
        public void DeleteFilesInFolder(DmsFile dmsFile)
        {
            using (var repository = EndPointToRepository(dmsFile.Volume.DmsRepositoryName))
            {
                var prop = (IDmsRepositoryProperties) repository;
                prop.DeleteFilesInFolder(dmsFile);
            }
        }

        public bool IsSupportedToMove(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.IsSupportedToMove();
            }
        }

        public bool GetEnableSelectButton(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.GetEnableSelectButton();
            }
        }

        public bool DisplayDriverNameAtNode(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.DisplayDriverNameAtNode();
            }
        }

        public string GetDriverNameToAppendPath(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.GetDriverNameToAppendPath();
            }
        }

        public string GetServiceEndpointForLogin(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.GetServiceEndpointForLogin();
            }
        }

        /// <summary>
        /// Passes desFullpath through unchanged; the endpoint's repository does the path
        /// conversion.
        /// </summary>
        public string GetPathFromDescriptorFullPath(string endpoint, string desFullpath)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.GetPathFromDescriptorFullPath(desFullpath);
            }
        }

        public bool IsCaseInsensitiveToCheckPathInCombo(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.IsCaseInsensitiveToCheckPathInCombo();
            }
        }

        public string GetFullPathFromFullPath(string endpoint, string fullpath)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.GetFullPathFromFullPath(fullpath);
            }
        }

        public bool ShowFoldersWithPeformace(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.ShowFoldersWithPerformance();
            }
        }

        /// <summary>
        /// All arguments besides endpoint are passed to the repository unchanged, and its string
        /// result is returned as it is.
        /// </summary>
        public string SetContentType4Counter(string endpoint, Hashtable fileExtLookup, string contentType,
            string renditionContentType, DmsFile mapFile, DmsVolume mapVol, string key, string rendtionVolume)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.SetContentType4Counter(fileExtLookup, contentType, renditionContentType, mapFile, mapVol,
                    key, rendtionVolume);
            }
        }

        public string GetEndPointFromRelativePath(string endpoint, string path)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.GetEndPointFromRelativePath(path);
            }
        }

        public bool IsMidas(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.IsMidas();
            }
        }

        public bool EnableInvalidNameChar(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.EnableInvalidNameChar();
            }
        }

        /// <summary>
        /// The out parameter dmsFile is filled by the repository's own FoundNewerVersion before the
        /// repository is disposed.
        /// </summary>
        public bool FoundNewerVersion(string endpoint, DmsVolume dmsVolume, string dmsDocInitialID,
            string dmsRenVersionLabel, VersionNumberHelper versionNumberHelper, out DmsFile dmsFile)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.FoundNewerVersion(dmsVolume, dmsDocInitialID, dmsRenVersionLabel, versionNumberHelper,
                    out dmsFile);
            }
        }

        public bool SupportReadOnlyOperation(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.SupportReadOnlyOperation();
            }
        }

        public bool EnableBindVersion(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.EnableBindVersion();
            }
        }

        public bool LoadAttributes(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.LoadAttributes();
            }
        }

        public bool ValidDosExtension(string endpoint, string dosExtension)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.ValidDosExtension(dosExtension);
            }
        }

        public string GetDefaultDriverForCheckExistingFiles(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.GetDefaultDriverForCheckExistingFiles();
            }
        }

        /// <summary>
        /// Calls IDmsRepository directly, with no cast to the properties interface.
        /// </summary>
        public bool CanSupportBatchTask(string endpoint, string task, string targetPath)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                return repository.CanSupportBatchTask(task, targetPath);
            }
        }

        /// <summary>
        /// Checking the endpoint up front turns a null, empty or unknown endpoint into
        /// ArgumentException, where EndPointToRepository would throw NullReferenceException or
        /// KeyNotFoundException.
        /// </summary>
        public IDictionary<string, object> PerformBatchTask(string endpoint, string task,
            IDictionary<string, string> parameters)
        {
            if (string.IsNullOrEmpty(endpoint))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in GetVolume endpoint is null");
                throw new ArgumentException("Argument exception in GetVolume endpoint is null");
            }

            if (!EndPointToDriver.ContainsKey(endpoint))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in GetVolume endpoint is unknown: " + endpoint);
                throw new ArgumentException("Argument exception in GetVolume endpoint is unknown: " + endpoint);
            }

            using (var repository = EndPointToRepository(endpoint))
            {
                // The returned dictionary is produced before the repository is disposed.
                return repository.PerformBatchTask(task, parameters);
            }
        }

        public bool IsVolumeSearchCriteria(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.IsVolumeSearchCriteria;
            }
        }

        public bool CanSupportRendition(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.CanSupportRendition;
            }
        }

        public bool IsCreateNewArchiveDocument(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.IsCreateNewArchiveDocument;
            }
        }

        public bool CanSupportDirectCopy(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.CanSupportDirectCopy;
            }
        }

        /// <summary>
        /// The list reference is taken from the repository just before the repository is disposed
        /// at the end of the using block.
        /// </summary>
        public IList<string> SearchCriteria(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.SearchCriteria;
            }
        }

        public IList<DmsVolume> Volumes(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.Volumes;
            }
        }

        /// <summary>
        /// Arguments are checked in order: name must not be null (an empty name is allowed), then
        /// endpoint must be non-empty and present in EndPointToDriver. Only after both checks is a
        /// repository resolved.
        /// </summary>
        public DmsVolume GetVolume(string endpoint, string name)
        {
            if (name == null)
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in GetVolume name is null");
                throw new ArgumentException("Argument exception in GetVolume name is null");
            }

            if (string.IsNullOrEmpty(endpoint))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in GetVolume endpoint is null");
                throw new ArgumentException("Argument exception in GetVolume endpoint is null");
            }

            if (!EndPointToDriver.ContainsKey(endpoint))
            {
                if (Log.IsErrorEnabled) Log.Error("Argument exception in GetVolume endpoint is unknown: " + endpoint);
                throw new ArgumentException("Argument exception in GetVolume endpoint is unknown: " + endpoint);
            }

            using (var repository = EndPointToRepository(endpoint))
            {
                // The volume lookup by name is done entirely by the endpoint's repository.
                return repository.GetVolume(name);
            }
        }

        /// <summary>
        /// Returns the repository's list reference without copying it.
        /// </summary>
        public IList<char> InvalidNameChars(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.InvalidNameChars;
            }
        }

        public IList<char> InvalidFileNameChars(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.InvalidFileNameChars;
            }
        }

        public IList<char> InvalidFolderNameChars(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.InvalidFolderNameChars;
            }
        }

        public bool CanSupportDocumentType(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.CanSupportDocumentType;
            }
        }

        /// <summary>
        /// Last capability flag, following the same resolve, read and dispose pattern as the
        /// queries above.
        /// </summary>
        public bool CanSupportAttribute(string endpoint)
        {
            using (var repository = EndPointToRepository(endpoint))
            {
                var prop = (IDmsRepositoryProperties) repository;
                return prop.CanSupportAttribute;
            }
        }
    }
}
