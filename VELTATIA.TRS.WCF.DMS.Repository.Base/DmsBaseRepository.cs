/*
 * Base for repositories that reach a document management service through a proxy built by an
 * injected factory. Unity property injection supplies delegates for the factory, cache, service
 * helper and user service. The factory, service helper and user service delegates are invoked on
 * first use, and their results are kept for the life of the instance. Methods that need the
 * service follow one pattern: create a proxy, open it if it is a WCF client channel, send the
 * current credential, and return the result on success. Otherwise they log and throw a DmsFault,
 * and in every case a finally block closes the proxy. Many capability flags are answered locally
 * with fixed defaults that subclasses override, while the volume list is cached per user and
 * endpoint.
 */
#region
using VELTATIA.TRS.Cache;
using System.Linq.Expressions;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Enums;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.DMS.Cache.Interface;
using VELTATIA.TRS.WCF.DMS.Contract;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceModel;
using VELTATIA.TRS.WCF.DMS.Interface;
using Convert = System.Convert;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security;
using Unity;
using Unity;
using File = System.IO.File;
#endregion
namespace VELTATIA.TRS.WCF.DMS.Repository.Base
{
    public abstract partial class DmsBaseRepository<T> : IDmsRepository where T : DmsRepositoryFactory
    {
        #region IDmsRepository Members

        /// <summary>
        /// Names the endpoint. It is copied into the factory when the factory is first built, and
        /// it prefixes the credential and volume cache names.
        /// </summary>
        public virtual string EndPointName { get; set; }

        public abstract string DriverName { get; }

        /// <summary>
        /// Each read passes the stored credential through CloneNewCredential, while the setter
        /// stores the given object as is. Every service call below sends this getter's result.
        /// </summary>
        public virtual DmsCredential LoggedOnUser
        {
            get => CloneNewCredential(_dmsCredential);
            set => _dmsCredential = value;
        }

        /// <summary>
        /// Unity fills this delegate by property injection. DmsRepositoryFactory invokes it at most
        /// once per instance, because the first non-null result is kept in _dmsRepoFactory.
        /// </summary>
        [Dependency] public Func<T> GetDmsRepositoryFactory { get; set; }

        /// <summary>
        /// Lazily built factory used by every service call to create a proxy. It returns null while
        /// the injected delegate is unset.
        /// </summary>
        protected T DmsRepositoryFactory
        {
            get
            {
                if (_dmsRepoFactory == null && GetDmsRepositoryFactory != null)
                {
                    _dmsRepoFactory = GetDmsRepositoryFactory();
                    // EndPointName is copied only here, at creation, so setting EndPointName later
                    // does not reach a factory that already exists.
                    _dmsRepoFactory.EndPointName = EndPointName;
                }

                return _dmsRepoFactory;
            }
        }

        /// <summary>
        /// Unlike the factory delegate, this one is not cached: GetVolumes invokes it on every call
        /// to obtain a cache manager.
        /// </summary>
        [Dependency] public Func<ICacheFactory> CacheFactory { get; set; }
        [Dependency] public Func<IDmsCacheManager> GetDmsCacheManager { get; set; }

        /// <summary>
        /// Disposes the factory if one was created, then drops the factory and cache delegates. The
        /// null-conditional call skips disposal when the factory was never built.
        /// </summary>
        public virtual void Dispose()
        {
            ((IDisposable)_dmsRepoFactory)?.Dispose();
            GetDmsRepositoryFactory = null;
            CacheFactory = null;
        }

        #endregion

        #region Private Variables

        /// <summary>
        /// Backing store for LoggedOnUser. It is read only through CloneNewCredential.
        /// </summary>
        private DmsCredential _dmsCredential;
        /// <summary>
        /// Filled on first access to DmsRepositoryFactory and disposed by Dispose.
        /// </summary>
        private T _dmsRepoFactory;
        private IServiceHelper _serviceHelper;
        private IUserService _userService;

        #endregion

        #region Protected

        [Dependency] public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Same lazy pattern as DmsRepositoryFactory: the delegate is called once, its result is
        /// kept, and null is returned while the delegate is unset.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null) _serviceHelper = GetServiceHelper();
                return _serviceHelper;
            }
        }

        [Dependency] public Func<IUserService> GetUserService { get; set; }

        /// <summary>
        /// Lazily resolved from GetUserService on first read, then reused. It returns null while
        /// the delegate is unset.
        /// </summary>
        public IUserService UserService
        {
            get
            {
                if (_userService == null && GetUserService != null) _userService = GetUserService();
                return _userService;
            }
        }

        /// <summary>
        /// Getter-only with no initializer, so it is null unless a subclass overrides it.
        /// </summary>
        public virtual Icon Icon { get; }

        #endregion
        #region Public

        /// <summary>
        /// Gets DmsRepository name
        /// </summary>
        public virtual string Name => GetName();

        /// <summary>
        /// Gets DmsRepository instance name
        /// </summary>
        public virtual string InstanceName => EndPointName;
        
        /// <summary>
        /// Reads the UseDmsCacheManager app setting. A missing key is treated as "true". A value
        /// that Convert.ToBoolean rejects is logged, and the default true is returned.
        /// </summary>
        protected virtual bool UseDmsCacheManager
        {
            get
            {
                var useDmsCacheManager = true;
                try
                {
                    // For example, "False" yields false, while "yes" makes Convert.ToBoolean throw
                    // a FormatException, which is caught and leaves the result at true.
                    useDmsCacheManager =
                        Convert.ToBoolean(ConfigurationManager.AppSettings["UseDmsCacheManager"] ?? "true");
                }
                catch (Exception ex)
                {
                    Log.Error("UseDmsCacheManager configuration is invalid", ex);
                }

                return useDmsCacheManager;
            }
        }

        /// <summary>
        /// Parses the configured algorithm name into the enum with the case-sensitive TryParse
        /// overload. A null or unrecognised value falls back to Rijndael.
        /// </summary>
        public CryptographyAlgorithm EncryptionConfiguration =>
            Enum.TryParse<CryptographyAlgorithm>(AppSetting.CryptographyDBAlgorithm, out CryptographyAlgorithm enmCryptographAlgorithm)?
                enmCryptographAlgorithm : CryptographyAlgorithm.Rijndael;

        /// <summary>
        /// Cache key for credentials shared by the endpoint. For an endpoint "Dms1" it is
        /// "Dms1Credentials".
        /// </summary>
        protected virtual string CredentialCacheName => EndPointName + "Credentials";

        /// <summary>
        /// Key under which GetVolumes stores the volume list inside the per-user cache manager. For
        /// endpoint "Dms1" it is "Dms1Volumes".
        /// </summary>
        protected virtual string VolumeCacheName => EndPointName + "Volumes";

        /// <summary>
        /// Per-user credential key. For endpoint "Dms1" and user "user1" the result is
        /// "Dms1user1Credentials".
        /// </summary>
        protected virtual string GetCredentialCacheName(string userName)
        {
            return EndPointName + userName + "Credentials";
        }

        /// <summary>
        ///     Gets a Boolean value indicating whether the Driver supports search or not.
        /// </summary>
        /// <returns>
        ///     true if if the driver contains searchable attributes; otherwise, false.
        /// </returns>
        public virtual bool CanSupportSearch => GetCanSupportSearch();

        /// <summary>
        /// Each of these forwarding properties calls its method on every read without caching.
        /// Those backed by service calls, such as this one, make a fresh round trip each time they
        /// are read.
        /// </summary>
        public virtual bool CanSupportSearchFreeText => GetCanSupportSearchFreeText();

        public virtual string GetSupportLookupObjectid => GetSupportLookupObjectID();

        public virtual SearchTypeEnum GetSearchtype => GetSearchType();

        public virtual bool FillTabPageAfterselect => FillTabPageAfterSelect();

        public virtual string GetDefaultTabePagename => GetDefaultTabePageName();

        public virtual bool IsFilterWithpath => IsFilterWithPath();

        public virtual bool GetAttributeByquery => GetAttributeByQuery();

        public virtual bool ParseDescriptorpath => ParseDescriptorPath();

        public virtual bool GetDefaultSortingdisable => GetDefaultSortingDisable();

        public virtual string GetInitSearchDrivername => GetInitSearchDriverName();

        public virtual bool GetSearchsetup => GetSearchSetup();

        public virtual bool DoInitNativeitems => DoInitNativeItems();

        public virtual bool FilterWithdescriptor => FilterWithDescriptor();

        public virtual bool EnableDocumenttype => EnableDocumentType();

        public virtual bool IgnoreCaseComparepath => IgnoreCaseComparePath();

        /// <summary>
        /// Every one of these flags simply returns its Get or Is method, so overriding the method
        /// changes the property too.
        /// </summary>
        public virtual bool AdjustReferencePathOnDmsdriver => AdjustReferencePathOnDmsDriver();

        public virtual bool GetNetworkPathToSplitpath => GetNetworkPathToSplitPath();

        public virtual bool GetReferencePathToSplitpath => GetReferencePathToSplitPath();

        /// <summary>
        ///     Gets a Boolean value indicating whether the Driver contains IsVolumeSearchCriteria operation name or not.
        /// </summary>
        /// <returns>
        ///     true if the driver contains IsVolumeSearchCriteria operation name; otherwise, false.
        /// </returns>
        public virtual bool IsVolumeSearchCriteria => GetIsVolumeSearchCriteria();

        public virtual bool CanSupportRendition => GetCanSupportRendition();

        public virtual bool CanSupportDirectCopy => GetCanSupportDirectCopy();

        public virtual IList<string> SearchCriteria => GetSearchCriteria();

        /// <summary>
        /// Forwards to GetVolumes, which serves repeated reads from the cache once a non-empty list
        /// is stored.
        /// </summary>
        public virtual IList<DmsVolume> Volumes => GetVolumes();

        public virtual IList<char> InvalidNameChars => GetInvalidNameChars();

        public virtual IList<char> InvalidFileNameChars => GetInvalidFileNameChars();

        public virtual IList<char> InvalidFolderNameChars => GetInvalidFolderNameChars();

        public virtual bool CanSupportDocumentType => GetCanSupportDocumentType();

        public virtual IList<DmsCredential> DmsCredentials => GetDmsCredentials();

        public virtual ICryptoProviderData CryptoProviderData => GetCryptoProviderData();

        public virtual bool VersioningControllable => GetVersioningControllable();

        public virtual FileNameDuplicationCheck FileNameDuplicationChecks => GetFileNameDuplicationChecks();

        public virtual FolderNameDuplicationCheck FolderNameDuplicationChecks => GetFolderNameDuplicationChecks();

        public virtual bool WindowsAuthEnabled => GetWindowsAuthEnabled();

        public virtual bool IsCaseSensitive => GetIsCaseSensitive();

        public virtual bool IsRequiredLoginLocation => GetIsRequiredLoginLocation();

        public virtual bool CanSupportCustomColumn => GetCanSupportCustomColumn();

        public virtual bool CanSupportPageCount => GetCanSupportPageCount();

        public virtual bool SlashNotAllowedInSingleFolderName => GetSlashNotAllowedInSingleFolderName();

        public virtual int MaxPathLength => GetMaxPathLength();

        public virtual int MaxFileNameLength => GetMaxFileNameLength();

        public virtual bool CanSupportExecute => GetCanSupportExecute();

        public virtual bool IsVDMSupported => GetIsVDMSupported();

        public virtual bool CanSupportViewVolumeProperties => GetCanSupportViewVolumeProperties();

        public virtual bool CanSupportCache => GetCanSupportCache();

        /// <summary>
        /// Fixed at false with no backing method; subclasses change it only by overriding the
        /// property itself.
        /// </summary>
        public virtual bool CanIgnoreCheckNameOccupied => false;

        public virtual bool IsCreateNewArchiveDocument => false;

        #endregion

        /// <summary>
        /// Asks the service for its instance name. The InstanceName property does not use this
        /// method; it returns EndPointName directly.
        /// </summary>
        public virtual string GetInstanceName()
        {
            IDmsDriverService driverService = null;
            // The timer wraps the whole call, so the logged duration includes proxy creation,
            // opening and closing.
            using (LogTimerFactory.DMSTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    // A new proxy is created for each call and is never shared between calls.
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    var response = driverService.GetInstanceName(LoggedOnUser);
                    // On success the service result is returned as is. Otherwise the response
                    // message becomes both the DmsFault text and the fault reason.
                    if (response.Success) return response.Result;

                    if (Log.IsErrorEnabled) Log.Error("GetInstanceName failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault {DmsMessage = response.Message},
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    // The catch also sees the FaultException thrown just above, so a failed
                    // response is logged twice, once as "failed" and once as "threw exception",
                    // before it propagates.
                    if (Log.IsErrorEnabled) Log.Error("GetInstanceName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    // Runs after both success and failure. If Create itself threw, driverService
                    // is still null and there is nothing to close.
                    if (driverService != null)
                    {
                        CloseProxy(driverService);
                    }
                }
            }
        }

        /// <summary>
        /// Same request pattern as GetInstanceName. The Name property calls this method, so every
        /// read of Name is a service round trip.
        /// </summary>
        public virtual string GetName()
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    var response = driverService.GetName(LoggedOnUser);
                    if (response.Success) return response.Result;

                    if (Log.IsErrorEnabled) Log.Error("GetName failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault {DmsMessage = response.Message},
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        CloseProxy(driverService);
                    }
                }
            }
        }

        ////6.6.4.0	GetCanSupportSearch operation
        public virtual bool GetCanSupportSearch()
        {
            // The base class answers false locally without contacting the service; drivers that
            // support search override it.
            return false;
        }

        /// <summary>
        /// Same request pattern as GetInstanceName, asking whether the service supports free-text
        /// search.
        /// </summary>
        public virtual bool GetCanSupportSearchFreeText()
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    var response = driverService.GetCanSupportSearchFreeText(LoggedOnUser);
                    if (response.Success) return response.Result;

                    if (Log.IsErrorEnabled) Log.Error("GetCanSupportSearchFreeText failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault {DmsMessage = response.Message},
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetCanSupportSearchFreeText threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        CloseProxy(driverService);
                    }
                }
            }
        }

        //// 6.6.9	GetSupportLookupObjectID operation
        public virtual string GetSupportLookupObjectID()
        {
            // The base implementation reuses the abstract DriverName, so the answer is whatever
            // the concrete driver reports as its name.
            return DriverName;
        }

        ////6.6.17	GetSearchtype operation
        public virtual SearchTypeEnum GetSearchType()
        {
            // Defaults to free-text search; subclasses with other search modes override this.
            return SearchTypeEnum.FreeText;
        }

        ////6.6.18	FillTabPageAfterselect operation
        public virtual bool FillTabPageAfterSelect()
        {
            return false;
        }

        ////6.6.18	GetDefaultTabePagename operation
        public virtual string GetDefaultTabePageName()
        {
            return string.Empty;
        }

        ////6.6.20	IsFilterWithpath operation
        public virtual bool IsFilterWithPath()
        {
            return false;
        }

        ////6.6.21	GetAttributeByquery operation
        public virtual bool GetAttributeByQuery()
        {
            return false;
        }

        ////6.6.22	ParseDescriptorpath operation
        public virtual bool ParseDescriptorPath()
        {
            return false;
        }

        ////6.6.32	GetDefaultSortingdisable operation
        public virtual bool GetDefaultSortingDisable()
        {
            return false;
        }

        ////6.6.33	GetInitSearchDrivername operation
        public virtual string GetInitSearchDriverName()
        {
            // Also falls back to DriverName, like GetSupportLookupObjectID.
            return DriverName;
        }

        ////6.6.34	GetSearchsetup operation
        public virtual bool GetSearchSetup()
        {
            return false;
        }

        ////6.6.35	DoInitNativeitems operation
        public virtual bool DoInitNativeItems()
        {
            return false;
        }

        ////6.6.36	FilterWithdescriptor operation
        public virtual bool FilterWithDescriptor()
        {
            return false;
        }

        ////6.6.38	EnableDocumenttype operation
        public virtual bool EnableDocumentType()
        {
            return false;
        }

        ////6.6.39	IgnoreCaseComparepath operation
        public virtual bool IgnoreCaseComparePath()
        {
            return false;
        }

        ////6.6.40	AdjustReferencePathOnDmsdriver operation
        public virtual bool AdjustReferencePathOnDmsDriver()
        {
            return false;
        }

        ////6.6.41	GetNetworkPathToSplitpath operation
        public virtual bool GetNetworkPathToSplitPath()
        {
            return false;
        }

        ////6.6.42	GetReferencePathToSplitpath operation
        public virtual bool GetReferencePathToSplitPath()
        {
            // Unlike the neighbouring path flags, this default is true.
            return true;
        }

        /// <summary>
        /// Empty by default; only drivers that override it delete anything.
        /// </summary>
        public virtual void DeleteFilesInFolder(DmsFile dmsFile)
        {
        }

        public virtual bool IsSupportedToMove()
        {
            return false;
        }

        public virtual bool GetEnableSelectButton()
        {
            return false;
        }

        public virtual bool DisplayDriverNameAtNode()
        {
            return false;
        }

        public virtual string GetDriverNameToAppendPath()
        {
            return string.Empty;
        }

        public virtual string GetServiceEndpointForLogin()
        {
            return string.Empty;
        }

        public virtual bool IsCaseInsensitiveToCheckPathInCombo()
        {
            return false;
        }

        /// <summary>
        /// Ensures exactly one trailing backslash is appended when missing. For example, @"C:\a"
        /// becomes @"C:\a\", while @"C:\a\" is returned unchanged. A null argument throws at
        /// EndsWith.
        /// </summary>
        public virtual string GetPathFromDescriptorFullPath(string desFullpath)
        {
            if (desFullpath.EndsWith(@"\"))
                return desFullpath;
            return desFullpath + @"\";
        }

        public virtual string GetFullPathFromFullPath(string fullpath)
        {
            // Removes nine characters starting at the backslash before "Docbases", which drops
            // @"\Docbases" but keeps the following backslash. For example, @"\\srv\Docbases\x"
            // becomes @"\\srv\x". The IndexOf search starts at index 2, so an occurrence at
            // position 0 or 1 is not the one located.
            if (fullpath.Contains(@"\Docbases\")) return fullpath.Remove(fullpath.IndexOf(@"\Docbases\", 2), 9);
            return fullpath;
        }

        public virtual bool ShowFoldersWithPerformance()
        {
            return true;
        }

        /// <summary>
        /// Returns renditionContentType unchanged; all other arguments are ignored by this default.
        /// </summary>
        public virtual string SetContentType4Counter(Hashtable fileExtLookup, string contentType,
            string renditionContentType, DmsFile mapFile, DmsVolume mapVol, string key, string rendtionVolume)
        {
            return renditionContentType;
        }

        public virtual string GetEndPointFromRelativePath(string path)
        {
            return string.Empty;
        }

        /// <summary>
        /// Defaults to true, unlike most flags here, which default to false.
        /// </summary>
        public virtual bool IsMidas()
        {
            return true;
        }

        public virtual bool EnableInvalidNameChar()
        {
            return false;
        }

        /// <summary>
        ///     Check whether any newer version is available in the DMS instance
        /// </summary>
        public virtual bool FoundNewerVersion(DmsVolume dmsVolume, string dmsDocInitialID, string dmsRenVersionLabel,
            VersionNumberHelper versionNumberHelper, out DmsFile dmsFile)
        {
            // Looks up the file by version label first and falls back to the initial ID. It then
            // reports whether any listed version sorts after the given label. The out parameter
            // receives the found file even when the answer is false, and null when neither lookup
            // yields a DmsFile.
            var result = false;
            // The as-cast turns any non-file object returned by the lookup into null, which
            // triggers the ID fallback.
            dmsFile = VolumeGetDmsObjectFromLabel(dmsVolume, dmsDocInitialID, dmsRenVersionLabel) as DmsFile;

            if (dmsFile == null)
                dmsFile = VolumeGetDmsObjectFromID(dmsVolume, dmsDocInitialID) as DmsFile;

            // If no file was found, the loop is skipped and the method returns false.
            if (dmsFile != null)
                foreach (object version in dmsFile.Versions)
                {
                    // A version entry that is not a string becomes null here and is passed to
                    // Compare as null.
                    var versionString = version as string;
                    var lessThan = false;
                    try
                    {
                        // A Compare that throws is logged at info level, and that version is
                        // skipped instead of failing the whole check.
                        lessThan = versionNumberHelper.Compare(dmsRenVersionLabel, versionString) < 0;
                    }
                    catch
                    {
                        if (Log.IsInfoEnabled)
                            Log.InfoFormat("Version compare failed for dmsRenVersionLabel = " + dmsRenVersionLabel +
                                           " and versionString = " + versionString + ".");

                        continue;
                    }

                    // A negative result means the label sorts before this version. For example,
                    // label "1.0" against versions "1.0" and "2.0" stops at "2.0" and returns
                    // true. The loop ends at the first such version.
                    if (versionNumberHelper.Compare(dmsRenVersionLabel, versionString) < 0)
                    {
                        result = true;
                        break;
                    }
                }

            return result;
        }

        public virtual bool SupportReadOnlyOperation()
        {
            return false;
        }

        /// <summary>
        ///     Returns true if the BIDD code must enable the BindVersion support; otherwise, false.
        /// </summary>
        public virtual bool EnableBindVersion()
        {
            return false;
        }

        /// <summary>
        ///     Returns true if the BIDD code must load the Attributes of a DMS object; otherwise, false.
        /// </summary>
        public virtual bool LoadAttributes()
        {
            return false;
        }

        public virtual bool ValidDosExtension(string dosExtension)
        {
            // Rejects every extension in the base class, whatever the input.
            return false; ////6.6.65	ValidDosExtension operation method
        }

        public virtual string GetDefaultDriverForCheckExistingFiles()
        {
            return string.Empty; ////6.6.66	GetDefaultDriverForCheckExistingFiles operation method
        }

        /// <summary>
        /// Batch tasks are unsupported by default. PerformBatchTask below throws for any task, so
        /// callers should check this first.
        /// </summary>
        public virtual bool CanSupportBatchTask(string task, string targetFolder)
        {
            return false;
        }

        public virtual IDictionary<string, object> PerformBatchTask(string task, IDictionary<string, string> parameters)
        {
            // The message names both the task and DriverName. For example, task "Zip" on driver
            // "X" gives "Batch task 'Zip' is not supported by the driver X".
            throw new NotSupportedException("Batch task '" + task + "' is not supported by the driver " + DriverName);
        }

        /// <summary>
        ///     Gets a Boolean value indicating whether the Driver contains IsVolumeSearchCriteria operation name or not.
        /// </summary>
        /// <returns>true if the driver contains IsVolumeSearchCriteria operation name; otherwise, false.</returns>
        public virtual bool GetIsVolumeSearchCriteria()
        {
            // Same request pattern as GetInstanceName, asking whether volume search criteria are
            // available.
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    var response = driverService.GetIsVolumeSearchCriteria(LoggedOnUser);
                    if (response.Success) return response.Result;

                    if (Log.IsErrorEnabled) Log.Error("GetIsVolumeSearchCriteria failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault {DmsMessage = response.Message},
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetIsVolumeSearchCriteria threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        CloseProxy(driverService);
                    }
                }
            }
        }

        /// <summary>
        /// Same request pattern as GetInstanceName, asking whether the service supports renditions.
        /// </summary>
        public virtual bool GetCanSupportRendition()
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    var response = driverService.GetCanSupportRendition(LoggedOnUser);
                    if (response.Success) return response.Result;

                    if (Log.IsErrorEnabled) Log.Error("GetCanSupportRendition failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault {DmsMessage = response.Message},
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetCanSupportRendition threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        CloseProxy(driverService);
                    }
                }
            }
        }

        /// <summary>
        /// Same request pattern as GetInstanceName, asking whether the service supports direct
        /// copy.
        /// </summary>
        public virtual bool GetCanSupportDirectCopy()
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    var response = driverService.GetCanSupportDirectCopy(LoggedOnUser);
                    if (response.Success) return response.Result;

                    if (Log.IsErrorEnabled) Log.Error("GetCanSupportDirectCopy failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault {DmsMessage = response.Message},
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetCanSupportDirectCopy threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        CloseProxy(driverService);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the service's list as given, with no caching; every read of SearchCriteria
        /// repeats the call.
        /// </summary>
        public virtual IList<string> GetSearchCriteria()
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    var response = driverService.GetSearchCriteria(LoggedOnUser);
                    if (response.Success) return response.Result;

                    if (Log.IsErrorEnabled) Log.Error("GetSearchCriteria failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault {DmsMessage = response.Message},
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetSearchCriteria threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        CloseProxy(driverService);
                    }
                }
            }
        }

        /// <summary>
        /// Serves the volume list from a per-user cache when a non-empty list is stored there.
        /// Otherwise it fetches the list from the service, stamps each volume with this endpoint
        /// and stores the result. Unlike the other calls, it closes the proxy inline instead of
        /// through CloseProxy.
        /// </summary>
        public virtual IList<DmsVolume> GetVolumes()
        {
            // The cache manager is keyed by the logged-on user's name plus "DMSRepository". Inside
            // it, VolumeCacheName separates endpoints, so each user and endpoint pair has its own
            // list.
            var cacheManager = CacheFactory().GetCacheManager(LoggedOnUser.UserName, "DMSRepository");

            if (cacheManager.Contains(VolumeCacheName))
            {
                var cachedObj = cacheManager.GetData(VolumeCacheName) as IList<DmsVolume>;

                // An empty list, or a cached value of another type, falls through to a fresh
                // service call instead of being returned.
                if (cachedObj?.Count > 0)
                    return cachedObj;
            }

            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    var response = driverService.GetVolumes(LoggedOnUser);
                    if (response.Success)
                    {
                        IList<DmsVolume> volumes = response.Result;
                        // Each volume records which endpoint it came from before it is cached and
                        // returned.
                        foreach (var volume in volumes) volume.DmsRepositoryName = EndPointName;

                        // Caches even an empty result. Because empty lists are not served from the
                        // cache, the next call queries the service again.
                        cacheManager.AddOrUpdate(VolumeCacheName, volumes);
                        return volumes;
                    }

                    if (Log.IsErrorEnabled) Log.Error("GetVolumes failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault {DmsMessage = response.Message},
                        new FaultReason(response.Message));
                }

                catch (EndpointNotFoundException ex)
                {
                    // An unreachable endpoint is logged with its name and replaced by a plain
                    // Exception naming the driver. The original exception appears only in the log,
                    // not as an inner exception.
                    Log.Error("Endpoint " + EndPointName + " was down", ex);
                    throw new Exception(DriverName + " service was down!");
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetVolumes threw exception", ex);
                    throw;
                }
                finally
                {
                    // A faulted channel is aborted because closing it would throw. A healthy one
                    // is closed normally, and the proxy is then disposed in either case.
                    if (driverService != null)
                    {
                        var channel = driverService as IClientChannel;
                        if (channel?.State == CommunicationState.Faulted) channel.Abort();
                        else channel?.Close();
                        driverService?.Dispose();
                    }
                }
            }
        }

        /// <summary>
        ///     Registration
        /// </summary>
        public abstract void FluentUnityRegistration(IUnityContainer container);

        /// <summary>
        /// Concrete drivers supply URL parsing, the service time zone and their Unity registrations
        /// through these abstract members.
        /// </summary>
        public abstract string VolumeGetNameFromUrl(string txtUrl);
        public abstract string GetDmsTimeZone();
    }
}
