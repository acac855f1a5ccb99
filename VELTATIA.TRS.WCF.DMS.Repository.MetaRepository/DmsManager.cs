using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Unity;
using Unity;

using log4net;
using Newtonsoft.Json;

using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.Common.Win.IO;

using Path = VELTATIA.TRS.Common.Win.IO.Path;
using Directory = VELTATIA.TRS.Common.Win.IO.Directory;

namespace VELTATIA.TRS.WCF.DMS.Repository.MetaRepository
{
    public class DmsManager : IDmsManager, IDisposable
    {
        #region Private Members

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string PrivateCachedVolumesName = "{0}PrivateCachedVolumes";

        private const string VolumeListCacheName = "{0}Volumes";

        private const string DmsEndpointCacheKey = "DmsEndpointArray";

        private const string DmsDriverCacheKey = "DmsdriverArray";

        private const string EndPointToDriverCacheKey = "EndPointToDriver";

        private const string CanSupportSearchCacheKey = "CanDmsSupportSearch";

        private const string UrlDataObjectFormat = "UniformResourceLocator";

        private const string ShellDataObjectFormat = "Shell IDList Array";

        private const string UserMappingCacheKey = "UserCacheUserMapping";

        private const string UserCacheName = "DMSRepository";

        private IEqualityComparer<DmsMapping> _dmsMappingComparer;

        private Dictionary<string, string> _endPointToDriver = null;

        private bool? _canDmsSupportSearch = null;

        private string[] _dmsEndpointArray = null;

        private string[] _dmsdriverArray = null;

        #endregion

        #region Constructor

        public DmsManager()
        {
        }
        #endregion

        #region Private Property

        public IDmsMetaRepository Repository
        {
            get { return GetServiceHelper().GetDmsMetaRepository(); }
        }

        public CryptographyAlgorithm EncryptionConfiguration
        {
            get
            {
                return Enum.TryParse(AppSetting.CryptographyDBAlgorithm, out CryptographyAlgorithm CryptographyDBAlgorithm) ? CryptographyDBAlgorithm : CryptographyAlgorithm.Sha512;
            }
        }

        #endregion

        #region Dependencies Injection
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<IUserMapping> GetUserMapping { get; set; }

        [Dependency]
        public Lazy<ICacheFactory> CacheFactory { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Common.Core.Interface.IDmsCredentialProvider> CreateDmsCredentialProvider { get; set; }
        #endregion

        #region Properties

        protected ICacheManager CacheManager
        {
            get
            {
                return CacheFactory.Value.GetCacheManager(typeof(DmsManager).FullName);
            }
        }

        /// <summary>
        /// Volume list cache key
        /// </summary>
        /// <param name="endpointName"></param>
        /// <returns></returns>
        protected string VolumeListCacheKeyName(string endpointName)
        {
            return string.Format(VolumeListCacheName, endpointName);
        }

        protected string PrivateCachedVolumeKeyName(string endpointName)
        {
            return string.Format(PrivateCachedVolumesName, endpointName);
        }

        /// <summary>
        /// Gets the endpoint to driver name mapping.
        /// </summary>
        /// <value>The endpoint to driver.</value>
        public Dictionary<string, string> EndPointToDriver
        {
            get
            {
                if (_endPointToDriver == null)
                {
                    _endPointToDriver = CacheManager.GetData(EndPointToDriverCacheKey) as Dictionary<string, string>;

                    if (_endPointToDriver is Dictionary<string, string>) return _endPointToDriver;

                    using (var repo = Repository)
                    {
                        _endPointToDriver = repo.EndPointToDriver;
                        CacheManager.AddOrUpdatePermanently(EndPointToDriverCacheKey, _endPointToDriver);
                    }
                }
                return _endPointToDriver;
            }

        }

        /// <summary>
        /// Check whether the DMS is supported the searching servver.
        /// If all DMS do not support the search server, the search mode on the SearchFrameControl cannot show the related controls
        /// </summary>
        public bool CanSupportSearch
        {
            get
            {
                if (_canDmsSupportSearch != null) return _canDmsSupportSearch.Value;

                if (CacheManager.Contains(CanSupportSearchCacheKey))
                {
                    _canDmsSupportSearch = Convert.ToBoolean(CacheManager.GetData(CanSupportSearchCacheKey));
                }
                else
                {
                    using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
                    {
                        foreach (string dm in GetEndpointNames())
                        {
                            _canDmsSupportSearch = dmsMetaRepository.CanSupportSearch(dm);
                            if (_canDmsSupportSearch.Value)
                            {
                                break;
                            }
                        }
                        CacheManager.AddOrUpdatePermanently(CanSupportSearchCacheKey, _canDmsSupportSearch);
                    }
                }

                return _canDmsSupportSearch ?? false;
            }
        }

        public string GetSupportLookupObjectID()
        {
            string objecID = string.Empty;
            string[] allDriver = GetEndpointNames();
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                foreach (string dm in allDriver)
                {
                    objecID = dmsMetaRepository.GetSupportLookupObjectID(dm);
                    if (!string.IsNullOrEmpty(objecID))
                    {
                        break;
                    }
                }
            }
            return objecID;
        }

        public SearchTypeEnum GetSearchType(string endpoint)
        {
            SearchTypeEnum existingEnum = SearchTypeEnum.FullTextSearch;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                existingEnum = dmsMetaRepository.GetSearchType(endpoint);
            }
            return existingEnum;
        }

        public bool FillTabPageAfterSelect(string endpoint)
        {
            bool retVal = false;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                retVal = dmsMetaRepository.FillTabPageAfterSelect(endpoint);
            }
            return retVal;
        }

        public string GetDefaultTabePageName()
        {
            string tabPageName = string.Empty;
            string[] allDriver = GetEndpointNames();
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                foreach (string dm in allDriver)
                {
                    tabPageName = dmsMetaRepository.GetDefaultTabePageName(dm);
                    if (!string.IsNullOrEmpty(tabPageName))
                    {
                        break;
                    }
                }
            }
            return tabPageName;
        }

        public bool IsFilterWithPath(string endpoint)
        {
            bool retVal = false;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                retVal = dmsMetaRepository.IsFilterWithPath(endpoint);
            }
            return retVal;
        }

        public bool GetAttributeByQuery(string endpoint)
        {
            bool retVal = false;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                retVal = dmsMetaRepository.GetAttributeByQuery(endpoint);
            }
            return retVal;
        }

        public bool ParseDescriptorPath(string endpoint)
        {
            bool retVal = false;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                retVal = dmsMetaRepository.ParseDescriptorPath(endpoint);
            }
            return retVal;
        }

        public bool GetDefaultSortingDisable(string endpoint)
        {
            bool retVal = false;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                retVal = dmsMetaRepository.GetDefaultSortingDisable(endpoint);
            }
            return retVal;
        }

        public string GetInitSearchDriverName()
        {
            string driverName = string.Empty;
            string[] allDriver = GetEndpointNames();
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                foreach (string dm in allDriver)
                {
                    driverName = dmsMetaRepository.GetInitSearchDriverName(dm);
                    if (!string.IsNullOrEmpty(driverName))
                    {
                        break;
                    }
                }
            }
            return driverName;
        }

        public bool GetSearchSetup(string endpoint)
        {
            bool retVal = false;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                retVal = dmsMetaRepository.GetSearchSetup(endpoint);
            }
            return retVal;
        }

        public bool DoInitNativeItems(string endpoint)
        {
            bool retVal = false;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                retVal = dmsMetaRepository.DoInitNativeItems(endpoint);
            }
            return retVal;
        }

        public bool FilterWithDescriptor(string endpoint)
        {
            bool retVal = false;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                retVal = dmsMetaRepository.FilterWithDescriptor(endpoint);
            }
            return retVal;
        }

        public bool EnableDocumentType(string endpoint)
        {
            bool retVal = false;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                retVal = dmsMetaRepository.EnableDocumentType(endpoint);
            }
            return retVal;
        }

        public bool IgnoreCaseComparePath(string endpoint)
        {
            bool retVal = false;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                retVal = dmsMetaRepository.IgnoreCaseComparePath(endpoint);
            }
            return retVal;
        }

        public bool AdjustReferencePathOnDmsDriver(string drivername)
        {
            bool retVal = false;
            string[] allDriver = GetEndpointNames();
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                foreach (string dm in allDriver)
                {
                    if (drivername.ToLower() == GetDriverName(dm).ToLower())
                    {
                        retVal = dmsMetaRepository.AdjustReferencePathOnDmsDriver(dm);
                        break;
                    }
                }
            }
            return retVal;
        }

        public bool GetNetworkPathToSplitPath(string endpoint)
        {
            bool retVal = false;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                retVal = dmsMetaRepository.GetNetworkPathToSplitPath(endpoint);
            }
            return retVal;
        }

        public bool GetReferencePathToSplitPath(string endpoint)
        {
            bool retVal = false;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                retVal = dmsMetaRepository.GetReferencePathToSplitPath(endpoint);
            }
            return retVal;
        }

        public bool IsSupportedToMove(string drivername)
        {
            bool retVal = false;
            string[] allDriver = GetEndpointNames();
            foreach (string dm in allDriver)
            {
                if (drivername.ToLower().Trim() == GetDriverName(dm).ToLower().Trim())
                {
                    using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
                    {
                        retVal = dmsMetaRepository.IsSupportedToMove(dm);
                    }
                    break;
                }
            }
            return retVal;
        }

        public bool GetEnableSelectButton(string drivername)
        {
            bool retVal = false;
            string[] allDriver = GetEndpointNames();
            foreach (string dm in allDriver)
            {
                if (drivername == GetDriverName(dm))
                {
                    using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
                    {
                        retVal = dmsMetaRepository.GetEnableSelectButton(dm);
                    }
                    break;
                }
            }
            return retVal;
        }

        public bool DisplayDriverNameAtNode(string drivername)
        {
            bool retVal = false;
            string[] allDriver = GetEndpointNames();
            foreach (string dm in allDriver)
            {
                if (drivername == GetDriverName(dm))
                {
                    using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
                    {
                        retVal = dmsMetaRepository.DisplayDriverNameAtNode(dm);
                    }
                    break;
                }
            }
            return retVal;
        }

        public string GetDriverNameToAppendPath()
        {
            string retVal = string.Empty;
            string[] allDriver = GetEndpointNames();
            foreach (string dm in allDriver)
            {
                using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
                {
                    retVal = dmsMetaRepository.GetDriverNameToAppendPath(dm);
                    if (retVal != string.Empty)
                    {
                        break;
                    }
                }
            }
            return retVal;
        }

        public string GetServiceEndpointForLogin()
        {
            string retVal = string.Empty;
            string[] allDriver = GetEndpointNames();
            foreach (string dm in allDriver)
            {
                using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
                {
                    retVal = dmsMetaRepository.GetServiceEndpointForLogin(dm);

                    if (retVal != string.Empty)
                    {
                        retVal = dm;
                        break;
                    }
                }
            }
            return retVal;
        }

        public string GetPathFromDescriptorFullPath(string endpoint, string desFullpath)
        {
            string retVal = string.Empty;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                retVal = dmsMetaRepository.GetPathFromDescriptorFullPath(endpoint, desFullpath);
            }
            return retVal;
        }

        public bool IsCaseInsensitiveToCheckPathInCombo(string endpoint)
        {
            bool retVal = false;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                retVal = dmsMetaRepository.IsCaseInsensitiveToCheckPathInCombo(endpoint);
            }
            return retVal;
        }

        public string GetFullPathFromFullPath(string endpoint, string desFullpath)
        {
            string retVal = string.Empty;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                retVal = dmsMetaRepository.GetFullPathFromFullPath(endpoint, desFullpath);
            }
            return retVal;
        }

        public bool ShowFoldersWithPeformace(string endpoint)
        {
            bool retVal = false;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                retVal = dmsMetaRepository.ShowFoldersWithPeformace(endpoint);
            }
            return retVal;
        }

        public string GetEndPointFromRelativePath(string path)
        {
            string retVal = string.Empty;
            string[] allDriver = GetEndpointNames();
            foreach (string dm in allDriver)
            {
                using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
                {
                    retVal = dmsMetaRepository.GetEndPointFromRelativePath(dm, path);

                    if (retVal != string.Empty)
                    {
                        retVal = dm;
                        break;
                    }
                }
            }
            return retVal;
        }

        public bool IsMidas(string endpoint)
        {
            bool retVal = false;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                retVal = dmsMetaRepository.IsMidas(endpoint);
            }
            return retVal;
        }


        /// <summary>
        /// Return invalid name char of DMS.
        /// </summary>
        public IList<char> GetInvalidNameChars(out string drivername)
        {
            IList<char> invalidChars = null;
            drivername = string.Empty;
            string[] allDriver = GetEndpointNames();
            foreach (string dm in allDriver)
            {
                using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
                {
                    bool retVal = dmsMetaRepository.EnableInvalidNameChar(dm);
                    if (retVal)
                    {
                        invalidChars = dmsMetaRepository.InvalidNameChars(dm);
                        drivername = GetDriverName(dm);
                        break;

                    }
                }
            }
            return invalidChars;
        }

        public bool SupportReadOnlyOperation(string endpoint)
        {
            bool retVal = false;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                retVal = dmsMetaRepository.SupportReadOnlyOperation(endpoint);
            }
            return retVal;
        }

        public bool EnableBindVersion(string endpoint)
        {
            bool retVal = false;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                retVal = dmsMetaRepository.EnableBindVersion(endpoint);
            }
            return retVal;
        }

        public bool LoadAttributes(string endpoint)
        {
            bool load = false;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                load = dmsMetaRepository.LoadAttributes(endpoint);
            }
            return load;
        }

        public bool ValidDosExtension(string endpoint, string dosExtension)
        {
            bool retVal = false;
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                retVal = dmsMetaRepository.ValidDosExtension(endpoint, dosExtension);
            }
            return retVal;
        }

        public string GetDefaultDriverForCheckExistingFiles()
        {
            string driverName = string.Empty;

            string[] allDriver = GetEndpointNames();
            using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                foreach (string dm in allDriver)
                {
                    driverName = dmsMetaRepository.GetDefaultDriverForCheckExistingFiles(dm);
                    if (!string.IsNullOrEmpty(driverName))
                    {
                        break;
                    }
                }
            }
            return driverName;
        }

        protected IEqualityComparer<DmsMapping> DmsMappingComparer
        {
            get
            {
                if (_dmsMappingComparer == null)
                {
                    _dmsMappingComparer = new VELTATIA.TRS.Common.Utility.Helper.EqualityComparer<DmsMapping>((x, y) =>
                        {
                            return string.Compare(x.Volume, y.Volume, true) == 0
                                && string.Compare(x.Domain, y.Domain, true) == 0
                                && string.Compare(x.MappedUserName, y.MappedUserName, true) == 0;
                        }, x => x.GetHashCode());
                }
                return _dmsMappingComparer;
            }
        }
        #endregion

        #region Class ServiceBase Members

        /// <summary>
        /// DDMS Construction / Reconstruction
        /// </summary>
        public void InitializeService()
        {
        }

        /// <summary>
        /// Get dosEndpoints from Config file
        /// </summary>
        /// <returns>endpoint list</returns>
        public string[] GetEndpointNames()
        {
            if (_dmsEndpointArray == null)
            {
                _dmsEndpointArray = CacheManager.GetData(DmsEndpointCacheKey)
                    as string[];

                if (_dmsEndpointArray is string[]) return _dmsEndpointArray;

                using (var repo = Repository)
                {
                    _dmsEndpointArray = repo.EndpointNames.ToArray();
                    CacheManager.AddOrUpdatePermanently(DmsEndpointCacheKey, _dmsEndpointArray);
                }
            }
            return _dmsEndpointArray;
        }

        public string GetEndpointForFullPath(string fullPath)
        {
            string endPointName = null;
            if (fullPath.StartsWith("\\\\"))
            {
                endPointName = this.GetDriverServiceEndpoint("File System");
            }
            else
            {
                foreach (var endPoint in this.GetEndpointNames())
                {
                    string volumePrefix = this.EndPointToDriver[endPoint];
                    if (fullPath.ToLower().StartsWith(volumePrefix.ToLower()))
                    {
                        endPointName = endPoint;
                        break;
                    }
                }
            }

            return endPointName;
        }

        /// <summary>
        /// Get the DmsVolume from a given fullpath
        /// </summary>
        /// <param name="fullPath">full path to a volume root</param>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        public DmsVolume GetDmsVolumeFromFullPath(string fullPath, out string relativePath)
        {
            relativePath = null;
            using (var timer = LogTimerFactory.DMSTimer(Log, "GetDmsVolumeFromFullPath"))
            {
                using (var repo = GetServiceHelper().GetDmsMetaRepository())
                {
                    string endPoint = this.GetEndpointForFullPath(fullPath);
                    if (endPoint != null)
                    {
                        string driverName, volumeName, splitRelativePath;
                        if (repo.SplitFullName(endPoint, fullPath, out driverName, out volumeName, out splitRelativePath))
                        {
                            relativePath = splitRelativePath;
                            return repo.GetVolume(endPoint, volumeName);
                        }
                    }
                }
            }
            if (Log.IsErrorEnabled) Log.Error("GetDmsVolumeFromFullPath throwing NotSupportedException");
            throw new NotSupportedException("Unsupported full path '" + fullPath + "'");
        }

        public DmsVolume GetDmsVolumeFromFullPath(string fullPath)
        {
            string relativePath;
            return GetDmsVolumeFromFullPath(fullPath, out relativePath);
        }

        /// <summary>
        /// Get the driver name from a DOS endpoint
        /// </summary>
        /// <param name="dmsRepositoryName">DMS endpoint name</param>
        /// <returns>driver name</returns>
        public string GetDriverName(string dmsRepositoryName)
        {
            if (dmsRepositoryName == null || dmsRepositoryName.Trim() == "") return string.Empty;
            else if (EndPointToDriver.ContainsKey(dmsRepositoryName)) return EndPointToDriver[dmsRepositoryName];

            string errMessage = "Non-supported DMS Repository: " + dmsRepositoryName;
            if (Log.IsErrorEnabled)
            {
                Log.Error(errMessage);
            }
            throw new NotSupportedException(errMessage);
        }

        /// <summary>
        /// Get the volume name from a given full path
        /// </summary>
        /// <param name="fullPath">full path of the volume</param>
        /// <returns>volume name</returns>
        public string GetVolumeName(string fullPath)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "GetVolumeName"))
            {
                using (var repo = GetServiceHelper().GetDmsMetaRepository())
                {
                    string endPoint = this.GetEndpointForFullPath(fullPath);
                    if (endPoint != null)
                    {
                        string driverName, volumeName, relativePath;
                        if (repo.SplitFullName(endPoint, fullPath, out driverName, out volumeName, out relativePath))
                        {
                            return volumeName;
                        }
                    }
                }
            }
            if (Log.IsErrorEnabled) Log.Error("GetVolumeName throwing NotSupportedException");
            throw new NotSupportedException("Unsupported full path '" + fullPath + "'");
        }

        /// <summary>
        /// Get the path from a given full path
        /// </summary>
        /// <param name="fullPath">full path of the volume</param>
        /// <returns>path without volume name</returns>
        public string GetFullNameWithoutVolume(string fullPath)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "GetFullNameWithoutVolume"))
            {
                using (var repo = GetServiceHelper().GetDmsMetaRepository())
                {
                    string endPoint = this.GetEndpointForFullPath(fullPath);
                    if (endPoint != null)
                    {
                        string driverName, volumeName, relativePath;
                        if (repo.SplitFullName(endPoint, fullPath, out driverName, out volumeName, out relativePath))
                        {
                            return relativePath;
                        }
                    }
                }
            }
            if (Log.IsErrorEnabled) Log.Error("GetFullNameWithoutVolume throwing NotSupportedException");
            throw new NotSupportedException("Unsupported full path '" + fullPath + "'");
        }

        /// <summary>
        /// Make up a full path with a given driver name, volume name, and path
        /// </summary>
        /// <param name="drivername">driver name</param>
        /// <param name="volumename">volume name</param>
        /// <param name="pathname">path</param>
        /// <returns>full path</returns>
        public string GetFullName(string drivername, string volumename, string pathname)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "GetFullName"))
            {
                using (var repo = GetServiceHelper().GetDmsMetaRepository())
                {
                    string fullName;
                    if (repo.CombineFullName(drivername, volumename, pathname, out fullName))
                    {
                        return fullName;
                    }
                }
            }
            if (Log.IsErrorEnabled) Log.Error("GetFullName throwing exception");
            throw new NotSupportedException("Unsupported driver '" + drivername + "'");
        }

        /// <summary>
        /// Copies a source file to the Target location, using a specified object name.
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="targetLocation"></param>
        /// <param name="objectName"></param>
        /// <param name="docType"></param>
        /// <param name="initialVersion"></param>
        /// <returns></returns>
        public DmsFile Copy(DmsFile sourceFile, DmsFolder targetLocation, string objectName, string docType, string initialVersion)
        {
            if (targetLocation == null) return null;
            using (var timer = LogTimerFactory.DMSTimer(Log, "Copy(DmsFile sourceFile, DmsFolder targetLocation, string objectName, string docType, string initialVersion)"))
            {
                using (var repo = GetServiceHelper().GetDmsMetaRepository())
                {
                    DmsFile newFile = null;

                    bool isSameVol = string.Compare(sourceFile.Volume.Name, targetLocation.Volume.Name, true) == 0;
                    if ((sourceFile.DmsRepositoryName == targetLocation.DmsRepositoryName && repo.CanSupportDirectCopy(targetLocation.DmsRepositoryName)) && isSameVol)
                    {
                        if (Path.HasExtension(sourceFile.Name) && !Path.HasExtension(objectName))
                            objectName += Path.GetExtension(sourceFile.Name);

                        newFile = repo.FileCopyTo(sourceFile, targetLocation, objectName, docType, initialVersion);
                    }
                    else
                    {
                        string distinationFileContentType = sourceFile.ContentType; //target content type with the new extension
                        using (TempFile tempFile = new TempFile())
                        {
                            //Get the file
                            string localSourceFilePath = tempFile.GetTempFileName();
                            repo.FileGetFileWithContentType(sourceFile, distinationFileContentType, localSourceFilePath);

                            string targetFileName = objectName;
                            string sourceExt = Path.GetExtension(sourceFile.FullPath);
                            if (!Path.HasExtension(objectName) || string.Compare(Path.GetExtension(objectName), sourceExt, true) != 0)
                                targetFileName = objectName + sourceExt;

                            //Create the file at the new location
                            using (Stream localfileStream = new FileStream(tempFile.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                DmsRendition newFileRendition = repo.FolderCreateRenditionWithStream(targetLocation, localfileStream, targetFileName, null, 0);
                                newFile = repo.RenditionGetFile(newFileRendition);
                            }

                            try
                            {
                                // A way to synchronize file between drivers
                                // Now it just needs to check in the new file
                                repo.FileCheckIn(newFile);
                            }
                            catch
                            {
                                repo.FileUndoCheckOut(newFile);
                                if (Log.IsErrorEnabled) Log.Error("Copy throwing");
                                throw;
                            }
                        }
                    }
                    return newFile;
                }
            }
        }


        /// <summary>
        /// Copies a source file to the Target location, using a specified object name.
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="targetLocation"></param>
        /// <param name="objectName"></param>
        /// <param name="initialVersion"></param>
        /// <returns></returns>
        public DmsFile Copy(DmsFile sourceFile, DmsFolder targetLocation, string objectName, string initialVersion)
        {
            DmsFile newFile = null;
            using (var timer = LogTimerFactory.WebServiceTimer(Log, "Copy(DmsFile sourceFile, DmsFolder targetLocation, string objectName, string initialVersion)"))
            {
                using (var repo = GetServiceHelper().GetDmsMetaRepository())
                {
                    bool isSameVol = string.Compare(sourceFile.Volume.Name, targetLocation.Volume.Name, true) == 0;

                    if ((sourceFile.DmsRepositoryName == targetLocation.DmsRepositoryName && repo.CanSupportDirectCopy(targetLocation.DmsRepositoryName)) && isSameVol)
                    {
                        if (Path.HasExtension(sourceFile.Name) && !Path.HasExtension(objectName))
                            objectName += Path.GetExtension(sourceFile.Name);

                        newFile = repo.FileCopyTo(sourceFile, targetLocation, objectName, string.Empty, initialVersion);
                    }
                    else
                    {
                        using (TempFile tempFile = new TempFile())
                        {
                            //Get the file
                            string localSourceFilePath = tempFile.GetTempFileName(sourceFile.Name);
                            repo.FileGetFileWithContentType(sourceFile, sourceFile.ContentType, tempFile.FullName);

                            //Create the file at the new location
                            string targetFileName = objectName;
                            string sourceExt = Path.GetExtension(sourceFile.FullPath);
                            if (!Path.HasExtension(objectName) || string.Compare(Path.GetExtension(objectName), sourceExt, true) != 0)
                                targetFileName = objectName + sourceExt;

                            using (Stream localfileStream = new FileStream(tempFile.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                DmsRendition newFileRendition = repo.FolderCreateRenditionWithStream(targetLocation, localfileStream, targetFileName, null, 0);
                                newFile = repo.RenditionGetFile(newFileRendition);
                            }
                        }
                    }
                }
            }
            return newFile;
        }

        /// <summary>
        ///	Copies a source dms file to the Target location
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="targetLocation"></param>
        /// <param name="initialVersion"></param>
        /// <returns></returns>
        public DmsFile Copy(DmsFile sourceFile, DmsFolder targetLocation, string initialVersion)
        {
            return Copy(sourceFile, targetLocation, sourceFile.Name, initialVersion);
        }

        public DmsFile Copy(DmsFile sourceFile, DmsVolume targetVolume, string relativePath, string initialVersion)

        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "Copy"))
            {
                using (var repo = GetServiceHelper().GetDmsMetaRepository())
                {
                    string driverName = repo.EndPointToDriver[targetVolume.DmsRepositoryName];
                    string documentType = repo.VolumeGetDefaultDocTypeForDmsObject(targetVolume, driverName);

                    //Createing hierarchy
                    string[] hierarchyFolders = relativePath.Split(new char[] { '/', '\\' });
                    DmsFolder targetFolder = repo.VolumeGetRootFolder(targetVolume); //DESCR: This will raise an exception, if there's no sufficient rights....
                    for (int i = 0; i < hierarchyFolders.Length - 1; i++)
                    {
                        if (i == 0 && hierarchyFolders[0] == string.Empty) continue;
                        targetFolder = repo.FolderCreateFolder(targetFolder, hierarchyFolders[i]);
                    }

                    return Copy(sourceFile, targetFolder, System.IO.Path.GetFileNameWithoutExtension(hierarchyFolders[hierarchyFolders.Length - 1]), initialVersion);
                }
            }
        }

        /// <summary>
        ///	Moves a source DmsFile to the Target location, using a specified object name.
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="targetLocation"></param>
        /// <param name="objectName"></param>
        /// <param name="initialVersion"></param>
        /// <returns></returns>
        public DmsFile Move(DmsFile sourceFile, DmsFolder targetLocation, string objectName, string initialVersion)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "Move(DmsFile sourceFile, DmsFolder targetLocation, string objectName, string initialVersion)"))
            {
                using (var repo = GetServiceHelper().GetDmsMetaRepository())
                {
                    DmsFolder parentFolder = repo.ObjectGetParent(sourceFile) as DmsFolder;
                    if ((parentFolder != null) && (string.Compare(parentFolder.FullPath, targetLocation.FullPath, true) == 0) && (string.Compare(sourceFile.Name, objectName, true) == 0))
                    {
                        // same filename, same folder, don't do any thing
                        return sourceFile;
                    }
                    DmsFile movedFile = null;
                    if (sourceFile.DmsRepositoryName == targetLocation.DmsRepositoryName)
                    {
                        if (Path.HasExtension(sourceFile.Name) && !Path.HasExtension(objectName))
                            objectName += Path.GetExtension(sourceFile.Name);

                        movedFile = repo.FileMoveTo(sourceFile, targetLocation, objectName, initialVersion);
                    }
                    else
                    {
                        movedFile = Copy(sourceFile, targetLocation, objectName, initialVersion);
                        DmsVolume volume = sourceFile.Volume;
                        repo.VolumeDelete(volume, sourceFile);
                    }

                    return movedFile;
                }
            }
        }

        /// <summary>
        ///	Moves a source DmsFile to the target location
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="targetLocation"></param>
        /// <param name="initialVersion"></param>
        /// <returns></returns>
        public DmsFile Move(DmsFile sourceFile, DmsFolder targetLocation, string initialVersion)
        {
            return Move(sourceFile, targetLocation, sourceFile.Name, initialVersion);
        }

        /// <summary>
        /// Rename filename(exclude the version label) of dmsFile
        /// </summary>
        /// <param name="file"></param>
        /// <param name="desPath"></param>
        public void Rename(DmsFile file, string desPath)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "Rename(DmsFile file, string desPath)"))
            {
                using (var repo = GetServiceHelper().GetDmsMetaRepository())
                {
                    repo.FileRename(file, desPath);
                }
            }
        }

        /// <summary>
        /// Searching with searching pattern and search subfolders or not
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="searchPattern"></param>
        /// <param name="includeSubFolder"></param>
        /// <param name="displayMode"></param>
        /// <returns>DMS Document Collection</returns>
        public IList<DmsDocumentInfo> FileSearch(DmsFolder folder, string searchPattern, bool includeSubFolder, DisplayMode displayMode)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "FileSearch("))
            {
                using (var repo = GetServiceHelper().GetDmsMetaRepository())
                {
                    return repo.FileSearch(folder, searchPattern, includeSubFolder, displayMode);
                }
            }
        }

        /// <summary>
        /// Get Destination file via source content.
        /// </summary>
        /// <param name="sourceContent">Should be the latest doc version which be choosed by user.</param>
        /// <param name="destDir">Destination directory.noneed URI or local... just DmsFolder</param>
        /// <param name="fileName">Destination file name, If this file name existed, error happen.
        /// exampe:
        /// 1.normal filename (notice: the extension depend on SAVEAS LIST)
        /// 2.URL Address</param>
        /// <param name="contentType">ContentType for saving as</param>
        /// <returns>DmsFile which is the destination file</returns>
        public DmsFile Copy(DmsContent sourceContent, DmsFolder destDir, string fileName, string contentType)
        {
            DmsFile retVal = null;

            using (var timer = LogTimerFactory.WebServiceTimer(Log,
                "CopyFileToDestination - sourceContent: '" + sourceContent?.DmsFile?.FullPath + "', destDir: '" + destDir?.FullPath + "', fileName: '" +
                fileName + "', contentType: '" + contentType + "'"))
            {
                using (var repo = GetServiceHelper().GetDmsMetaRepository())
                {
                    //English's judgment the extension of current DmsDokument.
                    //And attach it as the extension of destination DmsDokument.
                    fileName = System.IO.Path.ChangeExtension(fileName, contentType);

                    if (GetDriverName(sourceContent.DmsFile.DmsRepositoryName) == "Documentum")
                    {
                        contentType = sourceContent.ContentType;
                    }

                    //proof is same location or not.
                    bool isSameVol = string.Compare(sourceContent.DmsFile.Volume.Name, destDir.Volume.Name, true) == 0;

                    if ((sourceContent.DmsFile.DmsRepositoryName == destDir.DmsRepositoryName && repo.CanSupportDirectCopy(destDir.DmsRepositoryName)) &&
                        isSameVol)
                    {
                        DmsFile retVerFile = null;

                        if (string.Compare(sourceContent.DmsFile.ContentType, contentType, StringComparison.InvariantCultureIgnoreCase) != 0)
                        {
                            // retrieve the file with a new content type
                            string volumePath;
                            this.GetDmsVolumeFromFullPath(sourceContent.DmsFile.FullPath, out volumePath);

                            if (GetDriverName(sourceContent.DmsFile.DmsRepositoryName) != "TortenexVault"
                                && GetDriverName(sourceContent.DmsFile.DmsRepositoryName) != "Documentum")
                            {
                                volumePath = System.IO.Path.ChangeExtension(volumePath, contentType);
                            }

                            retVerFile = repo.VolumeGetDmsFileFromPath(sourceContent.DmsFile.Volume, volumePath, contentType);

                            retVerFile = this.ResolveFileVersionAndUpdateContentType(sourceContent, repo, retVerFile);
                        }

                        if (retVerFile == null)
                        {
                            retVerFile = sourceContent.DmsFile;

                            if (GetDriverName(retVerFile.DmsRepositoryName) == "Cara")
                            {
                                if (!String.Equals(retVerFile.ContentType, contentType, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Cara is checking whether the dms file is source content or local file source by comparing the content-type
                                    // if file content type is changed, then set as a new file and checkout will upload a new version after set as a new file checkin
                                    retVerFile.ContentType = contentType;
                                }
                            }

                            if (GetDriverName(sourceContent.DmsFile.DmsRepositoryName) == "Documentum")
                            {
                                if (!String.Equals(retVerFile.ContentType, contentType, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    retVerFile.ContentType = contentType;
                                }
                                else
                                {
                                    retVerFile.ContentType = string.Empty;
                                }
                            }
                        }

                        using (var ctft = LogTimerFactory.DMSTimer(Log, "CopyFileToDestination: '" + retVerFile.FullPath + "', FileName: '" + fileName + "'"))
                        {
                            retVal = repo.FileCopyTo(retVerFile, destDir, fileName, string.Empty, string.Empty);
                        }
                    }
                    else
                    {
                        //seperate, so that log4net can correctly identify the GetFile from the FolderCreateRenditionWithStream
                        using (var ctf = LogTimerFactory.DMSTimer(Log,
                            "CopyFileToDestination - Copy: '" + sourceContent.DmsFile.FullPath + "', FileName: '" + fileName + "'"))
                        {
                            using (TempFile file = new TempFile())
                            {
                                string localFilePath = file.GetTempFileName();
                                var sourceCheckSum = "";
                                //Get the file
                                using (var gf = LogTimerFactory.DMSTimer(Log, "CopyFileToDestination - Copy - FileGetFile: '" + sourceContent.DmsFile.FullPath + "', CheckSum: '" + sourceCheckSum + "'"))
                                {
                                    repo.FileGetFileWithContentType(sourceContent.DmsFile, sourceContent.ContentType, file.FullName, sourceCheckSum);
                                }

                                //Create the file at the new location
                                using (var localfileStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                                {
                                    DmsRendition newFileRendition;
                                    using (var cf = LogTimerFactory.DMSTimer(Log,
                                        "CopyFileToDestination - Copy - FolderCreateRenditionWithStream: '" + destDir.FullPath + "', fileName: '" + fileName + "'"))
                                    {
                                        newFileRendition = repo.FolderCreateRenditionWithStream(destDir, localfileStream, fileName, null, 0);
                                    }
                                    using (var gf = LogTimerFactory.DMSTimer(Log, "CopyFileToDestination - Copy - RenditionGetFile: '" + newFileRendition.FilePath + "'"))
                                    {
                                        retVal = repo.RenditionGetFile(newFileRendition);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        ///	Resolve file version and the content type
        /// </summary>
        /// <param name="sourceContent"></param>
        /// <param name="repo"></param>
        /// <param name="srcDmsFile"></param>
        /// <returns></returns>
        private DmsFile ResolveFileVersionAndUpdateContentType(DmsContent sourceContent, IDmsMetaRepository repo, DmsFile srcDmsFile)
        {
            try
            {
                var verlabel = srcDmsFile?.VersionLabel;
                var whereVerlabel = sourceContent?.DmsFile?.VersionLabel;
                if (!string.IsNullOrWhiteSpace(verlabel) &&
                    !string.IsNullOrWhiteSpace(whereVerlabel) &&
                    !verlabel.Equals(whereVerlabel, StringComparison.OrdinalIgnoreCase))
                {
                    // different version label so retrieve the correct file now
                    srcDmsFile = repo.FileGetFileVersionLabel(srcDmsFile, whereVerlabel);
                }

                var contentType = sourceContent?.ContentType;
                if (srcDmsFile != null && srcDmsFile.ContentTypes?.Contains(contentType) == true && !string.Equals(srcDmsFile.ContentType, contentType, StringComparison.OrdinalIgnoreCase))
                {
                    srcDmsFile.ContentType = contentType;
                }
            }
            catch (Exception ex)
            {
                Log.Error("ResolveFileVersionAndUpdateContentType throw ex: ", ex);
            }

            return srcDmsFile;
        }

        #endregion

        #region Implement IDmsManager

        /// <summary>
        /// Gets The Driver Service Endpoint.
        /// </summary>
        /// <param name="drivername">The Driver Name.</param>
        /// <returns>The Driver endpoint name.</returns>
        public string GetDriverServiceEndpoint(string drivername)
        {
            if (drivername == null || drivername == string.Empty) return string.Empty;

            try
            {
                foreach (string ep in EndPointToDriver.Keys)
                    if (EndPointToDriver[ep].CompareTo(drivername) == 0)
                        return ep;
                return string.Empty;
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) Log.Error("GetDriverServiceEndpoint threw exception: ", ex);
                throw;
            }
        }

        /// <summary>
        ///	Get the Drivername from fullPath
        /// </summary>
        /// <param name="fullpath"></param>
        /// <returns></returns>
        public string GetDrivernameFromFullpath(string fullpath)
        {
            try
            {
                string drivername, volumename, pathname;
                using(var t = LogTimerFactory.DMSTimer(Log, "GetDrivernameFromFullpath"))
                {
                    using (var metarepo = GetServiceHelper().GetDmsMetaRepository())
                    {
                        if (metarepo.SplitFullName(fullpath, out drivername, out volumename, out pathname))
                        {
                            return drivername;
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) Log.Error("GetDrivernameFromFullpath threw exception: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Get dmsDriver from DMS dmsEndpoints
        /// </summary>
        /// <returns></returns>
        public string[] GetDriverNameList()
        {
            if (_dmsdriverArray == null)
            {
                _dmsdriverArray = CacheManager.GetData(DmsDriverCacheKey)
                    as string[];

                if (_dmsdriverArray is string[]) return _dmsdriverArray;

                using (var repo = Repository)
                {
                    _dmsdriverArray = repo.DmsDrivers.ToArray();
                    CacheManager.AddOrUpdatePermanently(DmsDriverCacheKey, _dmsdriverArray);
                }

                List<string> listDrivers = new List<string>();

                foreach (string dmsName in _dmsdriverArray)
                {
                    string connectionString = GetDriverServiceEndpoint(dmsName);
                    listDrivers.Add(dmsName);
                }

                _dmsdriverArray = listDrivers.ToArray();
            }
            return _dmsdriverArray;

        }

        public bool LoginProcedure(DmsVolume dmsVolume, string location = null)
        {
            return LoginProcedure(dmsVolume, location, false);
        }

        public bool LoginProcedure(DmsVolume dmsVolume, string location, bool suppressDlg)
        {
            bool needReply = false;
            return LoginProcedure(dmsVolume, location, suppressDlg, null, ref needReply);
        }

        //DESCR: First release of gui didn't provide the DmsMapping.MappedUserName property. Thus, the logon process only relies on the user's login name.
        //Because in the VolumeList DmsMapping.MappedUserName is not set,
        //upon webserver startup after installation we need to fake the DmsMapping.MappedUserName by the ILogOnUser.Name and Domain property.
        private bool IsCachedCredential(DmsVolume dmsVolume, IUser loginUser)
        {
            string strLoginUser;
            DmsCredential cachedCredential;
            string dmsName;
            ICacheManager userCacheManager;
            UserMappingCollection cachedUserMapping;
            IUserMapping userMapping;

            try
            {
                strLoginUser = loginUser.DataModel.UserName;
                cachedCredential = null;
                dmsName = dmsVolume.DmsRepositoryName + strLoginUser + "Credentials";

                userCacheManager = CacheFactory.Value.GetCacheManager(strLoginUser, UserCacheName);
                cachedCredential = userCacheManager.GetData(dmsName) as DmsCredential;

                if (cachedCredential != null)
                {
                    cachedUserMapping = loginUser is TrsUser ? ((TrsUser)loginUser).VelvovoUserMapping : null;

                    foreach (DmsMapping mapping in cachedCredential.DmsMappings)
                    {
                        userMapping = cachedUserMapping?.Cast<IUserMapping>().FirstOrDefault(x => StringHelper.Equals(GetVolumnFromPath(x.DataModel.Volume)?.Name ?? string.Empty, dmsVolume.Name, true, true, true) &&
                                                                                            StringHelper.Equals(x.DataModel.MappedUserName, mapping.MappedUserName, true, true, true));

                        if (StringHelper.Equals(GetVolumnFromPath(mapping.Volume)?.Name ?? string.Empty, dmsVolume.Name, true, true, true) && userMapping != null)
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        private DmsVolume GetVolumnFromPath(string path)
        {
            var dmsVolume = new DmsVolume();

            try
            {
                dmsVolume = GetDmsVolumeFromFullPath(path);
            }
            catch (NotSupportedException)
            {
                dmsVolume = null;
            }

            return dmsVolume;
        }

        private void AddCachedCredential(DmsVolume dmsVolume, DmsCredential credential)
        {
            DmsCredential cachedDmsCr = null;
            string volRepoName = dmsVolume.DmsRepositoryName + credential.UserName + "Credentials";

            //DmsCrendential
            ICacheManager userCacheManager = CacheFactory.Value.GetCacheManager(credential.UserName, UserCacheName);
            cachedDmsCr = userCacheManager.GetData(volRepoName) as DmsCredential;

            if (cachedDmsCr != null)
            {
                lock (cachedDmsCr.DmsMappings)
                {
                    foreach (DmsMapping mapping in credential.DmsMappings)
                    {
                        if (!cachedDmsCr.DmsMappings.Contains(mapping, DmsMappingComparer))
                        {
                            cachedDmsCr.DmsMappings.Add(mapping);
                        }
                    }
                }
            }
            else
            {
                userCacheManager.AddOrUpdate(volRepoName, credential);
            }
        }

        private void CheckVolumeLogonWithWindowAuthentication(IUser loginUser, DmsVolume dmsVolume)
        {
            if (loginUser.UserType == UserType.WindowsAccount && !dmsVolume.IsLoggedOn)
            {
                try
                {
                    IServiceHelper serviceHelper = GetServiceHelper();
                    using (var timer = LogTimerFactory.DMSTimer(Log, "LoginProcedure for volume : '" + dmsVolume.Name + "', user : '" + loginUser.DataModel.UserName + "' "))
                    {
                        using (var disposableDmsRep = serviceHelper.GetDmsMetaRepository())
                        {
                            if (!disposableDmsRep.WindowsAuthEnabled(dmsVolume.DmsRepositoryName)) return;
                            var dmsCredential = new DmsCredential
                            {
                                UserName = serviceHelper.LoginService.User.Name,
                                DmsMappings = new List<DmsMapping>()
                            };

                            DmsMapping windowsMap = new DmsMapping
                            {
                                Dms = GetDriverName(dmsVolume.DmsRepositoryName),
                                Volume = dmsVolume.Name,
                                MappedUserName = string.IsNullOrEmpty(loginUser.Domain) ? loginUser.Name : loginUser.Domain + "\\" + loginUser.Name
                            };
                            IEncodeString windowsPassword = CryptographyProvider.InitializeFactories()
                                .ExecuteCreation(EncryptionConfiguration, loginUser.Password.DecryptValue, false, windowsMap.MappedUserName);

                            windowsMap.EncryptedPassword = windowsPassword.EncryptValue;
                            dmsCredential.DmsMappings = new List<DmsMapping> { windowsMap };

                            bool isLogon = disposableDmsRep.VolumeTryLogin(dmsCredential, dmsVolume) >= 0;
                            if (isLogon)
                            {
                                IUserMapping userMap = GetUserMapping();
                                UserMappingCollection userMappings = userMap.GetUserMappingList(loginUser) as UserMappingCollection;

                                IUserMapping newUserMap = null;

                                    newUserMap = userMap.CreateUserMapping();
                                    newUserMap.User = loginUser;
                                    newUserMap.DataModel.MappedUserName = windowsMap.MappedUserName;
                                    newUserMap.DataModel.Dms = windowsMap.Dms;
                                    newUserMap.DataModel.Volume = dmsVolume.Name;
                                    newUserMap.UserPassword = windowsPassword;

                                SaveUserMapping(userMappings, dmsVolume.Name, newUserMap, windowsMap.Dms, false);

                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }
        }

        /// <summary>
        /// Check whether the login user did logon
        /// If is Homepage, do nothing
        /// If is Browser, dmsVolume not null, check login user for volume
        /// If is Search, dmsVolume null, check any volume did login, pass check if one volume logged on
        /// </summary>
        public bool LoginProcedure(DmsVolume dmsVolume, string location, bool suppressDlg, string replyMessage, ref bool needReply)
        {
            if (dmsVolume == null)
            {
                Log.Debug("LoginProcedure: Volume is null. Checking fail!");
                return false;
            }

            bool refreshCredentials = false;
            if (CheckRefreshDMSCache())
            {
                refreshCredentials = true;
            }

            IServiceHelper serviceHelper = GetServiceHelper();
            IUser loginUser = serviceHelper.LoginService.User;
            if (loginUser == null)
            {
                Log.Debug("LoginProcedure: LogOnUser is null. Checking fail!");
                return false;
            }
            if (IsCachedCredential(dmsVolume, loginUser))
            {
                dmsVolume.LogOnName = loginUser.DataModel.UserName;
                dmsVolume.IsLoggedOn = true;
                Log.Debug("LoginProcedure: Volume '" + dmsVolume.Name + "' is already logged on");

                return true;
            }
            Log.Debug("LoginProcedure: Volume '" + dmsVolume.Name + "' - Checking ...");

            string volumeName = dmsVolume.Name;
            string driverName = GetDriverName(dmsVolume.DmsRepositoryName);

            CheckVolumeLogonWithWindowAuthentication(loginUser, dmsVolume);

            string objectId = string.Empty;

            List<DmsMapping> userMappings;
            using (var metaRepository = serviceHelper.GetDmsMetaRepository())
            {
                if (refreshCredentials)
                {
                    (metaRepository as IDmsRepositoryCore).LoggedOnUser = CreateDmsCredentialProvider.Invoke().GetDmsCredential();
                }

                userMappings = (metaRepository as IDmsRepositoryCore).LoggedOnUser.DmsMappings.Where(x => x.Dms == "*" || string.Compare(x.Dms, driverName, true) == 0)
                                                                                               .ToList();
                if (metaRepository.IsRequiredLoginLocation(dmsVolume.DmsRepositoryName) && location != null)
                    objectId = GetObjectIdFromPath(dmsVolume.Name, ref location);
            }

            if (HasAccessToObject(dmsVolume, objectId, userMappings))
            {
                Log.Debug("LoginProcedure: Volume '" + dmsVolume.Name + "' is already logged on");
                return true;
            }

            DmsCredential dmsCredential = new DmsCredential
            {
                UserName = loginUser.DataModel.UserName,
                DmsMappings = new List<DmsMapping>()
            };

            CryptographyProvider cryptographyProvider =
                CryptographyProvider.InitializeFactories();
            foreach (DmsMapping mapping in userMappings)
            {
                string volumePath = mapping.Volume;
                if (volumePath == "*" || volumePath.ToLower().IndexOf(volumeName.ToLower()) >= 0)
                    if (!dmsCredential.DmsMappings.Contains(mapping, DmsMappingComparer))
                    {
                        dmsCredential.DmsMappings.Add(mapping);
                    }
            }

            using (var logon = LogTimerFactory.DMSTimer(Log, "LoginProceduce"))
            {
                using (var repository = serviceHelper.GetDmsMetaRepository())
                {
                    int status = repository.VolumeTryLogin(dmsCredential, dmsVolume, objectId);
                    if (status >= 0)
                    {
                        // a DMS driver was able to logon, cache the login
                        AddCachedCredential(dmsVolume, dmsCredential);

                        Log.Debug("LoginProcedure: Volume '" + dmsVolume.Name + "' is logged on");
                        return true;
                    }
                }
            }

            if (suppressDlg)
            {
                Log.Debug("LoginProcedure: Volume '" + dmsVolume.Name + "' is not logged on. Stop checking!");
                return false;
            }

            if (userMappings.Count == 0 || dmsCredential.DmsMappings.Count == 0)
            {
                Log.Debug("LoginProcedure: Volume '" + dmsVolume.Name + "' is not logged on. Stop checking!");
                return false;
            }

            if (HasAccessToObject(dmsVolume, objectId, userMappings))
            {
                Log.Debug("LoginProcedure: Volume '" + dmsVolume.Name + "' is logged on. Checking successfull");
                return true;
            }

            return false;
        }

        private string GetObjectIdFromPath(string volumeName, ref string path)
        {
            if (Directory.Exists(path))
            {
                var fsUtil = new VELTATIA.TRS.Common.Win.Base.FileSystemUtil();
                path = fsUtil.ConvertToNetworkPath(path);
            }

            // remove volume
            string objectId = string.Empty;
            if (path.StartsWith(@"\\"))
            {
                objectId = path.Substring(volumeName.Length);
            }
            else if (path.IndexOf(@":\") == 1)
            {
                objectId = path.Substring(2);
            }
            if (!objectId.EndsWith("\\"))
            {
                // add '\' to show the folder list
                if (Directory.Exists(path))
                {
                    objectId += "\\";
                }
            }

            return objectId;

        }

        private bool HasAccessToObject(DmsVolume dmsVolume, string objectID, IEnumerable<DmsMapping> userMappings)
        {
            try
            {
                IServiceHelper serviceHelper = GetServiceHelper();
                using (var t = LogTimerFactory.DMSTimer(Log, "HasAccessToObject"))
                {
                    using (var repository = serviceHelper.GetDmsMetaRepository())
                    {
                        if (serviceHelper.LoginService.User != null && IsSameUserLoggedIn(dmsVolume, userMappings))
                        {
                            if (!StringHelper.IsNullOrEmpty(objectID,true))
                            {
                                return (repository as IDmsRepositoryCore).VolumeHasAccess(dmsVolume, objectID);
                            }
                            return true;
                        }
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("HasAccessToObject threw exception: ", e);
                throw;
            }
        }

        private bool IsSameUserLoggedIn(DmsVolume dmsVolume, IEnumerable<DmsMapping> userMappings)
        {
            if (dmsVolume == null || !dmsVolume.IsLoggedOn) return false;

            string volumename = dmsVolume.Name;
            string drivername = GetDriverName(dmsVolume.DmsRepositoryName);
            string loginname = dmsVolume.LogOnName;
            if (loginname == null) return false;

            int pos1 = loginname.IndexOf(@"\");
            if (pos1 > -1)
                loginname = loginname.Substring(pos1 + 1);

            // if the loginname used for the logon did match the volumes loginname
            // return user have logged on...
            if (StringHelper.Equals(loginname, GetServiceHelper().LoginService.User.Name, true, true, true)) return true;

            foreach (DmsMapping map in userMappings)
            {
                string mapname = map.MappedUserName;
                string mapvolume = map.Volume;

                int pos2 = mapname.IndexOf(@"\");
                if (pos2 > -1)
                    mapname = mapname.Substring(pos2 + 1);

                // is volumename the same as the mappingvolume
                if (StringHelper.Equals(mapname, loginname, true, true, true)
                    && (mapvolume.Equals("*") || StringHelper.Equals(mapvolume, volumename, true, true, true)))
                {
                    return true;
                }
            }

            if (IsInTemporaryMap(drivername, volumename, loginname)) return true;

            return false;
        }

        private bool IsInTemporaryMap(string driverName, string volumeName, string loginName)
        {
            string dmsUserName = GetServiceHelper().LoginService.User.Name;
            ICacheManager userCacheManager = CacheFactory.Value.GetCacheManager(dmsUserName, typeof(DmsManager).FullName);
            var userMappings = userCacheManager.GetData(UserMappingCacheKey) as ConcurrentBag<IUserMapping>;
            if (userMappings == null || userMappings.Count < 1) return false;

            foreach (IUserMapping map in userMappings)
            {
                string mapname = map.DataModel.MappedUserName;
                int pos2 = mapname.IndexOf(@"\");
                if (pos2 > -1)
                    mapname = mapname.Substring(pos2 + 1);

                // is volumename the same as the mappingvolume
                if (StringHelper.Equals(map.DataModel.Dms, driverName, true, true, true)
                    && StringHelper.Equals(map.DataModel.Volume, volumeName, true, true, true)
                    && StringHelper.Equals(mapname, loginName, true, true, true))
                {
                    return true;
                }
            }
            return false;
        }

        public void SaveUserMapping(CollectionBase userMappings, string volumeName, IUserMapping userMap, string driverName, bool isSavePermanent)
        {
            TrsUser loginUser = GetServiceHelper().LoginService.User as TrsUser;
            if (isSavePermanent)
            {
                bool isUpdateDb = false;

                foreach (IUserMapping um in userMappings)
                {
                    if (StringHelper.Equals(um.DataModel.Dms, driverName, true, true, true)
                        && StringHelper.Equals(um.DataModel.Volume, volumeName, true, true, true)
                        && StringHelper.Equals(um.DataModel.MappedUserName, userMap.DataModel.MappedUserName, true, true, true))
                    {
                        um.UserPassword = userMap.UserPassword;
                        um.UpdateDb();
                        isUpdateDb = true;
                        break;
                    }
                }

                if (!isUpdateDb)
                {
                    userMap.InsertDb();
                }

                loginUser.RefreshVelvovoUserMapping();
            }
            else
            {
                if (!IsInTemporaryMap(driverName, volumeName, userMap.DataModel.MappedUserName))
                {
                    ICacheManager userCacheManager = CacheFactory.Value.GetCacheManager(loginUser.Name, typeof(DmsManager).FullName);
                    var userMapByUser = userCacheManager.GetData(UserMappingCacheKey) as ConcurrentBag<IUserMapping>;
                    if (userMapByUser == null) userMapByUser = new ConcurrentBag<IUserMapping>();
                    userMapByUser.Add(userMap);
                    userCacheManager.AddOrUpdate(UserMappingCacheKey, userMapByUser);

                    lock (loginUser.VelvovoUserMapping)
                    {
                        loginUser.AddVelvovoUserMapping(userMap as VELTATIA.TRS.Common.Security.Base.UserMapping);
                    }
                }
            }

            // set user mapping cache
            var user = loginUser.DataModel.VelvovoUsermappings.FirstOrDefault(t => t.Dms.Equals(driverName, StringComparison.InvariantCultureIgnoreCase)
                && t.Volume.Equals(volumeName, StringComparison.InvariantCultureIgnoreCase)
                && t.MappedUserName.Equals(userMap.DataModel.MappedUserName, StringComparison.InvariantCultureIgnoreCase));
            var sc = CryptographyProvider.InitializeFactories();
            if (user != null)
            {

                IEncodeString password = sc.ExecuteCreation(EncryptionConfiguration,
                    userMap.UserPassword.DecryptValue, false, user.MappedUserName);
                user.EncryptedPassword = password.EncryptValue;
            }
            else
            {
                IEncodeString password = sc.ExecuteCreation(EncryptionConfiguration,
                    userMap.UserPassword.DecryptValue, false, userMap.DataModel.MappedUserName);
                VELTATIA.TRS.Common.Data.Domain.VelvovoUsermapping newUserMapping = new VELTATIA.TRS.Common.Data.Domain.VelvovoUsermapping
                {
                    Dms = driverName,
                    Volume = volumeName,
                    MappedUserName = userMap.DataModel.MappedUserName,
                    EncryptedPassword = password.EncryptValue
                };
                lock (loginUser.DataModel.VelvovoUsermappings)
                {
                    var allCasheMapping = loginUser.DataModel.VelvovoUsermappings.Any(t => t.Dms == newUserMapping.Dms && t.Volume == newUserMapping.Volume
                    && t.MappedUserName == newUserMapping.MappedUserName && t.EncryptedPassword== newUserMapping.EncryptedPassword);
                    if (!allCasheMapping)
                    {
                        loginUser.DataModel.VelvovoUsermappings.Add(newUserMapping);
                    }
                }
            }
        }

        private IUserMapping CreateNewUserMapping(string driverName, string volumeName, string loginName, string plainPassword)
        {
            IUserMapping userMap = GetUserMapping().CreateUserMapping();
            if (userMap != null)
            {
                IEncodeString password =
                    CryptographyProvider.InitializeFactories().ExecuteCreation(EncryptionConfiguration, plainPassword, false, GetServiceHelper().LoginService.User.Name);

                userMap.User = GetServiceHelper().LoginService.User;
                userMap.DataModel.MappedUserName = loginName;
                userMap.DataModel.Dms = driverName;
                userMap.DataModel.Volume = volumeName;
                userMap.UserPassword = password;
            }
            return userMap;
        }

        /// <summary>
        /// Gets a DmsVolume.
        /// </summary>
        /// <param name="endpointName"></param>
        /// <param name="name">The volume name.</param>
        /// <returns>The DmsVolume object.</returns>
        public DmsVolume GetVolume(string endpointName, string name)
        {
            DmsVolume volume = null;
            IServiceHelper serviceHelper = GetServiceHelper();
            ICacheManager cacheManager = CacheFactory.Value.GetCacheManager(serviceHelper.LoginService.User.Name, UserCacheName);
            string cachedVolumesName = VolumeListCacheKeyName(endpointName);

            if (cacheManager.Contains(cachedVolumesName))
            {
                IList<DmsVolume> cachedVolumes = cacheManager.GetData(cachedVolumesName) as IList<DmsVolume>;
                volume = cachedVolumes?.FirstOrDefault(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase));

                if (volume != null)
                {
                    return volume;
                }
            }

            try
            {
                using (var repo = serviceHelper.GetDmsMetaRepository())
                {
                    volume = repo.GetVolume(endpointName, name);
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetVolume throws exception", ex);
            }

            if (volume != null)
            {
                cachedVolumesName = PrivateCachedVolumeKeyName(endpointName);
                ConcurrentDictionary<string, DmsVolume> cachedVolumeDic =
                    cacheManager.GetData(cachedVolumesName) as ConcurrentDictionary<string, DmsVolume>;
                if (cachedVolumeDic == null) cachedVolumeDic = new ConcurrentDictionary<string, DmsVolume>();
                cachedVolumeDic.TryAdd(name, volume);
                //we do set the update the cache so that when the check get DmsMappings, the volumeinformation can be read... else it will get null.
                cacheManager.AddOrUpdate(cachedVolumesName, cachedVolumeDic);
            }
            else
            {
                Log.Error("Volume '" + name + "' of '" + endpointName + "' is null.");
            }

            return volume;
        }

        /// <summary>
        /// LogOnProcedure
        /// </summary>
        /// <param name="dmsVolume"></param>
        /// <param name="location"></param>
        /// <param name="userID"></param>
        /// <param name="password"></param>
        /// <param name="applyMapping"></param>
        /// <returns></returns>
        public bool LogOnProcedure(DmsVolume dmsVolume, string location, string userID, string password, bool applyMapping)
        {
            if (dmsVolume == null)
            {
                Log.Debug("LogOnProcedure: Volume is null. Checking fail!");
                return false;
            }

            IServiceHelper serviceHelper = GetServiceHelper();
            IUser loginUser = serviceHelper.LoginService.User;
            if (loginUser == null)
            {
                Log.Debug("LogOnProcedure: LogOnUser is null. Checking fail!");
                return false;
            }

            if (IsCachedCredential(dmsVolume, loginUser))
            {
                dmsVolume.LogOnName = loginUser.DataModel.UserName;
                dmsVolume.IsLoggedOn = true;
                Log.Debug("LogOnProcedure: Volume '" + dmsVolume.Name + "' is already logged on");

                return true;
            }

            Log.Debug("LogOnProcedure: Volume '" + dmsVolume.Name + "' - Checking ...");

            string volumeName = dmsVolume.Name;
            string driverName = GetDriverName(dmsVolume.DmsRepositoryName);

            CheckVolumeLogonWithWindowAuthentication(loginUser, dmsVolume);

            string objectId = string.Empty;
            List<DmsMapping> userMappings;
            using (var metaRepository = serviceHelper.GetDmsMetaRepository())
            {
                userMappings = (metaRepository as IDmsRepositoryCore).LoggedOnUser.DmsMappings.Where(x => x.Dms == "*" || string.Compare(x.Dms, driverName, true) == 0).ToList();

                if (metaRepository.IsRequiredLoginLocation(dmsVolume.DmsRepositoryName) && location != null)
                    objectId = GetObjectIdFromPath(dmsVolume.Name, ref location);
            }

            if (HasAccessToObject(dmsVolume, objectId, userMappings))
            {
                Log.Debug("LogOnProcedure: Volume '" + dmsVolume.Name + "' is already logged on");
                return true;
            }

            DmsCredential dmsCredential = new DmsCredential
            {
                UserName = loginUser.DataModel.UserName,
                DmsMappings = new List<DmsMapping>()
            };

            CryptographyProvider cryptographyProvider = CryptographyProvider.InitializeFactories();

            foreach (DmsMapping mapping in userMappings)
            {
                string volumePath = mapping.Volume;
                if (volumePath == "*" || volumePath.ToLower().IndexOf(volumeName.ToLower()) >= 0)
                {
                    if (!dmsCredential.DmsMappings.Contains(mapping, DmsMappingComparer))
                    {
                        dmsCredential.DmsMappings.Add(mapping);
                    }
                }
            }

            using (var logon = LogTimerFactory.DMSTimer(Log, "LogOnProcedure"))
            {
                using (var repository = serviceHelper.GetDmsMetaRepository())
                {
                    int status = repository.VolumeTryLogin(dmsCredential, dmsVolume, objectId);
                    if (status >= 0)
                    {
                        // a DMS driver was able to logon, cache the login
                        AddCachedCredential(dmsVolume, dmsCredential);
                        Log.Debug("LogOnProcedure: Volume '" + dmsVolume.Name + "' is logged on");
                        return true;
                    }
                }
            }

            //Did not check in basic mode... 
            bool isLogon = false;
            try
            {
                if (StringHelper.IsNullOrEmpty(userID, true))
                {
                    Log.Debug("LogOnProcedure: Volume '" + volumeName + "' is not logged on. No UserID provided.");
                    throw new Exception("Log on failed.", new Exception("Invalid username or password."));
                }

                IUserMapping userMap = CreateNewUserMapping(driverName, volumeName, userID, password);
                DmsMapping newMapping = new DmsMapping
                {
                    Dms = userMap.DataModel.Dms,
                    Volume = volumeName,
                    MappedUserName = userMap.DataModel.MappedUserName,
                    EncryptedPassword = userMap.UserPassword.EncryptValue
                };

                string plainTextPassword = new DesEncode(newMapping.EncryptedPassword, true, dmsCredential.UserName).DecryptValue;
                newMapping.EncryptedPassword = new DesEncode(plainTextPassword, false, newMapping.MappedUserName).EncryptValue;

                dmsCredential.DmsMappings.Add(newMapping);

                using (var logon = LogTimerFactory.DMSTimer(Log, "LoginProceduce - VolumeTryLogin"))
                {
                    using (var repository = serviceHelper.GetDmsMetaRepository())
                    {
                        if (repository.VolumeTryLogin(dmsCredential, dmsVolume) > -1)
                        {
                            IUserMapping serviceUserMapping = GetUserMapping();
                            UserMappingCollection userMappingCollection = serviceUserMapping.GetUserMappingList(loginUser) as UserMappingCollection;

                            SaveUserMapping(userMappingCollection, volumeName, userMap, driverName, applyMapping);
                            AddCachedCredential(dmsVolume, dmsCredential);
                            isLogon = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                Log.Debug("LogOnProcedure: Volume '" + dmsVolume.Name + "' is not logged on. Client cancel the adding new user mapping.");
                return false;
            }

            if (isLogon)
            {
                Log.Debug("LogOnProcedure: Volume '" + dmsVolume.Name + "' is logged on. Checking successfull");
                return true;
            }
            return false;
        }

        public void RemoveCachedCredential(DmsVolume dmsVolume, IUser loginUser, string mappedUserName)
        {
            try
            {
                string strLoginUser = loginUser?.DataModel?.UserName;
                if (strLoginUser == null)
                {
                    return;
                }

                DmsCredential cachedDmsCr = null;
                string volRepoName = dmsVolume.DmsRepositoryName + strLoginUser + "Credentials";

                //DmsCrendential
                ICacheManager userCacheManager = CacheFactory.Value.GetCacheManager(strLoginUser, UserCacheName);
                cachedDmsCr = userCacheManager.GetData(volRepoName) as DmsCredential;

                UserMappingCollection cachedUserMapping = (loginUser as TrsUser)?.VelvovoUserMapping;

                if (cachedDmsCr != null)
                {
                    for (int i = 0; i < cachedDmsCr.DmsMappings.Count; i++)
                    {
                        DmsMapping mapping = cachedDmsCr.DmsMappings[i];
                        IUserMapping userMapping = cachedUserMapping?.Cast<IUserMapping>().FirstOrDefault(x => StringHelper.Equals(x.DataModel.Volume, dmsVolume.Name, true, true, true) &&
                                                                                            StringHelper.Equals(x.DataModel.MappedUserName, mapping.MappedUserName, true, true, true));

                        if (StringHelper.Equals(mapping.Volume, dmsVolume.Name, true, true, true) && userMapping != null)
                        {
                            cachedDmsCr.DmsMappings.RemoveAt(i);
                            break;
                        }
                    }
                }

                string key = "RefreshDMSCredentials" + strLoginUser;
                object data = userCacheManager.GetData(key);
                bool isExsitValue ;
                if (data == null) 
                {
                    isExsitValue = false;
                }
                else
                {
                    string valueString = JsonConvert.SerializeObject(data);
                    isExsitValue = Boolean.Parse(valueString);
                }
                
                if (isExsitValue==false)
                {
                    userCacheManager.AddOrUpdate(key, true);
                }
            }
            catch (Exception)
            {
                Log.Debug("Can not remove cache: User Login '" + loginUser.DataModel.UserName + "', Volume '" + dmsVolume.Name + "'");
            }
        }

        private bool CheckRefreshDMSCache()
        {
            IUser logOnUser = GetServiceHelper().LoginService?.User;
            if (logOnUser == null)
            {
                return false;
            }

            try
            {
                bool isExsitValue;
                object data;
                string strLoginUser = logOnUser.DataModel.UserName;
                string key = "RefreshDMSCredentials" + strLoginUser;

                ICacheManager userCacheManager = CacheFactory.Value.GetCacheManager(strLoginUser, UserCacheName);
                data = userCacheManager.GetData(key);

                if (data == null)
                {
                    isExsitValue = false;
                }
                else
                {
                    string valueString = JsonConvert.SerializeObject(data);
                    isExsitValue = Boolean.Parse(valueString);
                }

                if (isExsitValue == true)
                {
                    IUser dmsUser = logOnUser.GetUser(logOnUser.ID, true);
                    GetServiceHelper().LoginService.User.DataModel.VelvovoUsermappings = dmsUser.DataModel.VelvovoUsermappings;
                    userCacheManager.AddOrUpdate(key, false);
                    return true;
                }
            }
            catch (Exception)
            {
                Log.Debug("Check Refresh Cache DMS Mapping Failed: User Login '" + logOnUser.DataModel.UserName + "'");
                return false;
            }
            return false;
        }


        public void AddCachedCredential(DmsVolume dmsVolume, IUser loginUser)
        {
            try
            {
                string strLoginUser = loginUser?.DataModel?.UserName;
                if (strLoginUser == null)
                {
                    return;
                }

                DmsCredential cachedDmsCr = null;
                string volRepoName = dmsVolume.DmsRepositoryName + strLoginUser + "Credentials";

                //DmsCrendential
                ICacheManager userCacheManager = CacheFactory.Value.GetCacheManager(strLoginUser, UserCacheName);
                cachedDmsCr = userCacheManager.GetData(volRepoName) as DmsCredential;

                bool isExsitValue;
                object data;

                string key = "RefreshDMSCredentials" + strLoginUser;

                data = userCacheManager.GetData(key);
                if (data == null)
                {
                    isExsitValue = false;
                }
                else
                {
                    string valueString = JsonConvert.SerializeObject(data);
                    isExsitValue = Boolean.Parse(valueString);
                }

                if (isExsitValue == false)
                {
                    userCacheManager.AddOrUpdate(key, true);
                }
            }
            catch
            {
                Log.Debug("Can not add cache: User Login '" + loginUser.DataModel.UserName + "', Volume '" + dmsVolume.Name + "'");
            }
        }


        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Log Off
        /// If it is only one volume info for User, remove volume with other info
        /// 
        /// </summary>
        public void LogOffProcedure(DmsVolume dmsVolume)
        {
            IServiceHelper serviceHelper = GetServiceHelper();
            IUser loginUser = serviceHelper.LoginService.User;

            try
            {
                string strLoginUser = loginUser?.DataModel?.UserName;
                if (strLoginUser == null)
                {
                    return;
                }

                DmsCredential cachedDmsCr = null;
                string volRepoName = dmsVolume.DmsRepositoryName + strLoginUser + "Credentials";

                //DmsCrendential
                ICacheManager userCacheManager = CacheFactory.Value.GetCacheManager(strLoginUser, UserCacheName);
                cachedDmsCr = userCacheManager.GetData(volRepoName) as DmsCredential;

                UserMappingCollection cachedUserMapping = (loginUser as TrsUser)?.VelvovoUserMapping;

                if (cachedDmsCr != null)
                {
                    for (int i = cachedDmsCr.DmsMappings.Count - 1; i >= 0; i--)
                    {
                        DmsMapping mapping = cachedDmsCr.DmsMappings[i];
                        IUserMapping userMapping = cachedUserMapping?.Cast<IUserMapping>().FirstOrDefault(x => StringHelper.Equals(x.DataModel.Volume, dmsVolume.Name, true, true, true) &&
                                                                                            StringHelper.Equals(x.DataModel.MappedUserName, mapping.MappedUserName, true, true, true));
                        if (StringHelper.Equals(mapping.Volume, dmsVolume.Name, true, true, true) && userMapping != null)
                        {
                            cachedDmsCr.DmsMappings.RemoveAt(i);
                        }
                    }
                }
                string key = "RefreshDMSCredentials" + strLoginUser;

                object data = userCacheManager.GetData(key);
                bool isExsitValue;

                if (data == null)
                {
                    isExsitValue = false;
                }
                else
                {
                    string valueString = JsonConvert.SerializeObject(data);
                    isExsitValue = Boolean.Parse(valueString);
                }

                if (isExsitValue == false)
                {
                    userCacheManager.AddOrUpdate(key, true);
                }
            }
            catch (Exception)
            {
                Log.Debug("Can not log off volume: User Login '" + loginUser.DataModel.UserName + "', Volume '" + dmsVolume.Name + "'");
            }
        }

        #endregion

        public bool GetIsCachedCredential(DmsVolume dmsVolume)
        {
            IServiceHelper serviceHelper = GetServiceHelper();
            IUser loginUser = serviceHelper.LoginService.User;
            return IsCachedCredentialWithoutMapping(dmsVolume, loginUser);
        }

        //DESCR: First release of gui didn't provide the DmsMapping.MappedUserName property. Thus, the logon process only relies on the user's login name.
        //Because in the VolumeList DmsMapping.MappedUserName is not set,
        //upon webserver startup after installation we need to fake the DmsMapping.MappedUserName by the ILogOnUser.Name and Domain property.
        private bool IsCachedCredentialWithoutMapping(DmsVolume dmsVolume, IUser loginUser)
        {
            string strLoginUser;
            DmsCredential cachedCredential;
            string dmsName;
            ICacheManager userCacheManager;
            UserMappingCollection cachedUserMapping;
            IUserMapping userMapping;

            try
            {
                strLoginUser = loginUser.DataModel.UserName;
                cachedCredential = null;
                dmsName = dmsVolume.DmsRepositoryName + strLoginUser + "Credentials";

                userCacheManager = CacheFactory.Value.GetCacheManager(strLoginUser, UserCacheName);
                cachedCredential = userCacheManager.GetData(dmsName) as DmsCredential;

                if (cachedCredential != null)
                {
                    cachedUserMapping = loginUser is TrsUser ? ((TrsUser)loginUser).VelvovoUserMapping : null;

                    foreach (DmsMapping mapping in cachedCredential.DmsMappings)
                    {
                        userMapping = cachedUserMapping?.Cast<IUserMapping>().FirstOrDefault(x => StringHelper.Equals(x.DataModel.Volume ?? string.Empty, dmsVolume.Name, true, true, true) &&
                                                                                            StringHelper.Equals(x.DataModel.MappedUserName, mapping.MappedUserName, true, true, true));

                        if (StringHelper.Equals(mapping.Volume ?? string.Empty, dmsVolume.Name, true, true, true) && userMapping != null)
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }
    }
}
