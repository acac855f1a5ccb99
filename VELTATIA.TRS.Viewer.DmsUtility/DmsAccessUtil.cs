/*
 * Gives the viewer one static entry point for document-management (DMS) work: volumes, folders,
 * files, versions, checksums, queries and per-user DMS credentials. Most methods first turn a full
 * path into a driver name with GetDmsDriver, which splits the path through the shared meta
 * repository. They then build a fresh provider with GetDmsAccessProviderInstance inside a using
 * block, make one call, and wrap the returned domain objects in viewer DmsFolder or DmsFile
 * models. Credentials are built from user and group mappings and stored in DmsCredentialCache
 * under the resolved identity plus the viewer user name; the current user and its credential are
 * also memoised in static fields. Failure handling differs per method: some log and return an
 * empty or null result, others rethrow or pass WCF errors through ProcessException.
 */
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Viewer.AuthToken;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.License;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Implementation.MD5;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using VELTATIA.TRS.WCF.DMS.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using static VELTATIA.TRS.Common.Win.IO.Path;
using Directory = VELTATIA.TRS.Common.Win.IO.Directory;
using File = VELTATIA.TRS.Common.Win.IO.File;
using Path = VELTATIA.TRS.Common.Win.IO.Path;

namespace VELTATIA.TRS.Viewer.DmsUtility
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;
    public class DmsAccessUtil
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(DmsAccessUtil));
        /// <summary>
        /// Memoised credential for CurrentUser, filled on the first read of the DmsCredential
        /// property. It is private and assigned only there, so once it is non-null the same
        /// instance is returned for the life of the type.
        /// </summary>
        private static DmsCredential _dmsCredential = null;
        /// <summary>
        /// Memoised viewer user behind CurrentUser. It is assigned only in that getter, which
        /// retries while it is still null.
        /// </summary>
        private static TrsVwrUser _currentUser = null;
        /// <summary>
        /// Canonical driver names. GetDmsAccessProviderInstance matches the caller's driver against
        /// this list without regard to case and then switches on the matched entry. A name missing
        /// from this list can therefore never reach a provider, even if a switch case exists for
        /// it.
        /// </summary>
        private static List<string> _listDmsDriver = new List<string>() { "Documentum", "FirstDoc", "SharePoint2013", "File System", "TortenexVault", "AmazonS3", "Cara" };
        private const int MAX_PATH = 260;
        /// <summary>
        /// INPROGRESS and ECTDXPRESS are treated by IsDmsTypeSupported as always supported, without
        /// consulting the license.
        /// </summary>
        private const string INPROGRESS = "InProgress";
        private const string ECTDXPRESS = "eCTDXPress";
        private const string SHARE_POINT = "SharePoint";
        private const string AMAZON_S3 = "AmazonS3";
        private const string CARA = "Cara";

        protected static DmsCredential _cacheCredential = null;

        /// <summary>
        /// Resolved from the DI container on every access rather than stored. Its GetIdentifier
        /// result is the first half of every DmsCredentialCache key used in this class; the viewer
        /// user name is the second half.
        /// </summary>
        private static IDmsAccessIdentity Identity
        {
            get { return DIContainerAccess.Instance.Resolve<IDmsAccessIdentity>(); }
        }

        #region DMS Volume

        /// <summary>
        /// Reads the volume part of a full path only by splitting it through the meta repository,
        /// so it neither logs in nor creates a provider. Compare the overload below, which asks the
        /// driver-specific provider.
        /// </summary>
        public static string GetVolumeName(string fullPath, DmsCredential dmsCredential)
        {
            string dmsName;
            string volumeName;
            string repositoryPath;

            using (IDmsMetaRepository dmsRepository = DmsMetaRepository.GetInstance().GetDmsMetaRepository(dmsCredential))
            {
                dmsRepository.SplitFullName(fullPath, out dmsName, out volumeName, out repositoryPath);
            }

            return volumeName;
        }

        /// <summary>
        /// Delegates to the provider for the given driver, so the volume name follows that driver's
        /// own path rules instead of the generic split done by the two-argument overload.
        /// </summary>
        public static string GetVolumeName(string fullPath, string dmsDriver, DmsCredential dmsCredential)
        {
            string volumeName = string.Empty;

            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                volumeName = dmsAccessProvider.GetDmsVolumeName(fullPath);
            }

            return volumeName;
        }

        /// <summary>
        /// Both ref arguments can be written back. An empty dmsDriver is replaced by the driver
        /// resolved from fullPath, and volumeName is set only when the provider finds a volume.
        /// With no volume the method returns false and leaves volumeName unchanged; true means
        /// LoginDmsVolumeWithSecurity reported success for the found volume.
        /// </summary>
        public static bool CanAccessVolume(string fullPath, ref string volumeName, ref string dmsDriver, DmsCredential dmsCredential)
        {
            bool canAccess = false;

            try
            {
                VELTATIA.TRS.WCF.DMS.Domain.DmsVolume dmsVolume = null;

                if (string.IsNullOrEmpty(dmsDriver))
                {
                    dmsDriver = GetDmsDriver(fullPath, dmsCredential);
                }

                using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
                {
                    dmsVolume = dmsAccessProvider.GetDmsVolume(fullPath);
                    
                    // Ensure that dmsVolume is not null before accessing its properties
                    if (dmsVolume != null)
                    {
                        volumeName = dmsVolume.Name;
                        canAccess = dmsAccessProvider.LoginDmsVolumeWithSecurity(dmsVolume);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including driver resolution and provider creation, is logged with
                // the path and rethrown rather than reported as false.
                _log.ErrorFormat("Failed to check Volume by full path {0}. Error message: {1}", fullPath, ex);
                throw ex;
            }
            return canAccess;
        }

        /// <summary>
        /// Same check as the ref overload, but the resolved driver and volume name stay local. An
        /// omitted driver defaults to the empty string and is resolved from fullPath.
        /// </summary>
        public static bool CanAccessVolume(DmsCredential dmsCredential, string fullPath, string dmsDriver = "")
        {
            VELTATIA.TRS.WCF.DMS.Domain.DmsVolume dmsVolume = null;
            bool canAccess = false;

            try 
            {
                if (string.IsNullOrEmpty(dmsDriver))
                {
                    dmsDriver = GetDmsDriver(fullPath, dmsCredential);
                }

                using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
                {
                    dmsVolume = dmsAccessProvider.GetDmsVolume(fullPath);
                    if (dmsVolume != null)
                    {
                        canAccess = dmsAccessProvider.LoginDmsVolumeWithSecurity(dmsVolume);
                    }
                }
            }
            catch(Exception ex) 
            {
                _log.Error($"Failed to check Volume by full path {fullPath}", ex);
                throw ex;
            }
            return canAccess;
        }

        /// <summary>
        /// Lists volumes through the provider for dmsDriver, which is passed again to the
        /// provider's GetVolumes. Errors are logged and rethrown, so an empty result means the
        /// provider returned no volumes.
        /// </summary>
        public static List<DmsVolume> GetVolumes(string dmsDriver, DmsCredential dmsCredential)
        {
            List<DmsVolume> volumes = new List<DmsVolume>();

            try
            {
                using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
                {
                    volumes = dmsAccessProvider.GetVolumes(dmsDriver);
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to GetVolumes by dms driver: {dmsDriver}", ex);
                throw ex;
            }
            return volumes;
        }

        /// <summary>
        /// Updates the DMS credential cache for the current user.
        /// </summary>
        /// <param name="dmsMappings">The list of DMS mappings to use for updating the cache.</param>
        /// <param name="vwrUserName">The username of the current viewer user.</param>
        public static void UpdateDmsCredentialCache(List<DmsMapping> dmsMappings, string vwrUserName)
        {
            // The cache entry is keyed by the current identity together with vwrUserName, the same
            // key that CreateDmsCredentialWithCheckingCache reads.
            DmsCredentialCache.GetInstance().UpdateDmsCredentialCache(Identity.GetIdentifier(), dmsMappings, vwrUserName);
        }

        /// <summary>
        /// Initial volume type to table TrsVwrDmsVolumeType
        /// </summary>
        /// <param name="path">Full path dms folder</param>
        /// <param name="dmsCredential">Dms credential</param>
        /// <returns>Volume type.</returns>
        public static DmsVolumeType InitialVolumeType(string path, string dmsDriver, DmsCredential dmsCredential)
        {
            VELTATIA.TRS.WCF.DMS.Domain.DmsVolume dmsVolume = null;
            var dmsVolumeManager = DmsVolumeManager.GetDmsVolumeManagerInstance(dmsCredential);
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                dmsVolume = dmsAccessProvider.GetDmsVolume(path);
                // A type is asked from the provider only while the volume manager still records
                // NONE for this volume name. A newly found non-NONE type is stored with the
                // volume's root folder path and returned at once.
                if (dmsVolumeManager.GetVolumeType(dmsVolume.Name) == DmsVolumeType.NONE)
                {
                    var volumeType = dmsAccessProvider.GetVolumeType(dmsVolume);
                    if (volumeType != DmsVolumeType.NONE)
                    {
                        dmsVolumeManager.UpdateDmsVolumeType(new DmsVolume { Name = dmsVolume.Name, RootFolderPath = dmsVolume.RootFolder.FullPath }, volumeType);
                        return volumeType;
                    }
                }

            }
            // Reached when a type was already stored or the provider also answered NONE. The
            // stored value is read again, so the result can still be NONE.
            return dmsVolumeManager.GetVolumeType(dmsVolume.Name);
        }

        /// <summary>
        /// The archive type depends only on the driver's provider and the volume type; the provider
        /// is disposed right after the single call.
        /// </summary>
        public static string GetArchiveType(string dmsDriver, DmsVolumeType volumeType, DmsCredential dmsCredential)
        {
            string archiveType = null;
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                archiveType = dmsAccessProvider.GetArchiveType(volumeType);
            }
            return archiveType;
        }

        /// <summary>
        /// Drops one mapping's entry for userName, under the current identity, from the credential
        /// cache.
        /// </summary>
        public static void RemoveItemCache(DmsMapping dmsMapping, string userName)
        {
            DmsCredentialCache.GetInstance().RemoveItemCache(dmsMapping, Identity.GetIdentifier(), userName);
        }

        /// <summary>
        /// The root path is computed by the driver-specific provider from a repository path, not
        /// from a full path.
        /// </summary>
        public static string GetRootPath(string repositoryPath, string dmsDriver, DmsCredential dmsCredential)
        {
            string rootPath = string.Empty;
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                rootPath = dmsAccessProvider.GetRootPath(repositoryPath);
            }
            return rootPath;
        }

        /// <summary>
        /// An omitted or empty dmsDriver is resolved from fullPath first. Failures are logged and
        /// rethrown, so false comes only from the provider reporting the path as inaccessible.
        /// </summary>
        public static bool IsPathAccessible(string fullPath, DmsCredential dmsCredential, string dmsDriver = null)
        {
            bool isAccessible = false;

            try
            {
                if (string.IsNullOrEmpty(dmsDriver))
                {
                    dmsDriver = GetDmsDriver(fullPath, dmsCredential);
                }

                using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
                {
                    isAccessible = dmsAccessProvider.IsPathAccessible(fullPath);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to check the pass accessible", ex);
                throw ex;
            }
            return isAccessible;
        }

        #endregion DMS Volume

        #region DMS Folder

        /// <summary>
        /// Any provider error is logged and turned into an empty string, so callers cannot tell a
        /// failure from a file that has no native URL.
        /// </summary>
        public static string GetNativeUrlRepository(string dmsDriver, DmsCredential dmsCredential, VELTATIA.TRS.WCF.DMS.Domain.DmsFile dmsFile)
        {
            string urlRepository = string.Empty;
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                try
                {
                    urlRepository = dmsAccessProvider.GetNativeUrlRepository(dmsFile);
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to GetNativeUrlRepository", ex);
                }
                return urlRepository;
            }
        }

        /// <summary>
        /// Returns the immediate subfolders of the folder at path, wrapped as viewer DmsFolder
        /// models. A missing target folder gives an empty list. An error while wrapping one child
        /// skips just that child; any other error stops the walk and returns whatever was
        /// collected.
        /// </summary>
        public static List<DmsFolder> GetDmsFolders(string path, string dmsDriver, DmsCredential dmsCredential)
        {
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                List<DmsFolder> subFolders = new List<DmsFolder>();
                try
                {
                    // The empty second argument asks for the folder by path alone, without an
                    // object id.
                    VELTATIA.TRS.WCF.DMS.Domain.DmsFolder targetFolder = dmsAccessProvider.GetDmsFolder(path, string.Empty);
                    if(targetFolder == null)
                    {
                        return subFolders;
                    }
                    _log.Debug(string.Format("Obtained target folder:{0}", targetFolder.FullPath));

                    List<VELTATIA.TRS.WCF.DMS.Domain.DmsFolder> subFolderOfTarget = dmsAccessProvider.GetDmsFolders(targetFolder)?.ToList();
                    foreach (var subFolderChild in subFolderOfTarget)
                    {
                        // The second clause alone excludes every child whose name ends with '$',
                        // so both 'C$' and 'Admin$' are left out. GetSubFolders and the levelled
                        // GetSubFolder use only the first clause and drop just two-character names
                        // such as 'C$'.
                        if (!((subFolderChild.Name.EndsWith("$")) && (subFolderChild.Name.Length == 2)) && !subFolderChild.Name.EndsWith("$"))
                        {
                            _log.Debug(string.Format("Obtained target folder child:{0}", subFolderChild.FullPath));

                            try
                            {
                                // Building the viewer model can fail for a single child; catching
                                // here keeps the remaining children in the result.
                                DmsFolder folder = new DmsFolder(subFolderChild, dmsDriver, dmsCredential);
                                subFolders.Add(folder);
                            }
                            catch (Exception ex)
                            {
                                _log.Error("Failed to add folder into subFolders", ex);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to GetDmsFolders by path " + path, ex);
                }
                return subFolders;
            }
        }


        /// <summary>
        /// Gets the sub folders of the given target folder.
        /// </summary>
        /// <param name="targetFolder"></param>
        /// <param name="dmsDriver"></param>
        /// <param name="dmsCredential"></param>
        /// <returns></returns>
        public static List<DmsFolder> GetDmsFolders(VELTATIA.TRS.WCF.DMS.Domain.DmsFolder targetFolder, string dmsDriver, DmsCredential dmsCredential)
        {
            // Unlike the path overload, any failure here, including one while wrapping a single
            // child, is logged and rethrown. The caller therefore gets either the full list or an
            // exception; a null targetFolder returns an empty list.
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                List<DmsFolder> subFolders = new List<DmsFolder>();
                try
                {
                    if (targetFolder == null)
                    {
                        return subFolders;
                    }
                    _log.Debug($"Obtained target folder:{targetFolder.FullPath}");
                    List<VELTATIA.TRS.WCF.DMS.Domain.DmsFolder> subFolderOfTarget = dmsAccessProvider.GetDmsFolders(targetFolder)?.ToList();
                    foreach (var subFolderChild in subFolderOfTarget)
                    {
                        if (!((subFolderChild.Name.EndsWith("$")) && (subFolderChild.Name.Length == 2)) && !subFolderChild.Name.EndsWith("$"))
                        {
                            _log.Debug($"Obtained target folder child:{subFolderChild.FullPath}");

                            DmsFolder folder = new DmsFolder(subFolderChild, dmsDriver, dmsCredential);
                            subFolders.Add(folder);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error($"Failed to GetDmsFolders by folder {targetFolder.FullPath}", ex);
                    throw ex;
                }
                return subFolders;
            }
        }

        /// <summary>
        /// Returns the provider's raw children of dmsFolder, folders and files alike, without
        /// wrapping. Failures are logged and rethrown, with WCF communication errors wrapped as
        /// DmsException by ProcessException.
        /// </summary>
        internal static IList<DmsObject> GetDmsObjects(string dmsDriver, VELTATIA.TRS.WCF.DMS.Domain.DmsFolder dmsFolder, DmsCredential dmsCredential)
        {
            IList<DmsObject> dmsObjects = null;
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                try
                {
                    dmsObjects = dmsAccessProvider.GetFolderChildren(dmsFolder);
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                    throw ProcessException(ex);
                }
            }
            return dmsObjects;
        }

        /// <summary>
        /// Lists the direct children of the folder at path. Folders are always included; files only
        /// when onlyFolder is false. A non-empty dmsObjId is passed to the provider's folder
        /// lookup. Any failure, including driver resolution, is logged and returns the items
        /// gathered so far, often an empty list.
        /// </summary>
        public static List<IDmsObject> GetFolderContent(DmsCredential dmsCredential, string path, bool onlyFolder = false, string dmsObjId = "")
        {
            List<IDmsObject> itemList = new List<IDmsObject>();
            try
            {                
                string dmsDriver = GetDmsDriver(path, dmsCredential);
                using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
                {
                    VELTATIA.TRS.WCF.DMS.Domain.DmsFolder targetFolder = dmsAccessProvider.GetDmsFolder(path, dmsObjId);
                    if (targetFolder == null)
                    {
                        return itemList;
                    }

                    var childItems = dmsAccessProvider.GetFolderChildren(targetFolder) as List<VELTATIA.TRS.WCF.DMS.Domain.DmsObject>;
                    foreach (var childItem in childItems)
                    {
                        if (childItem is VELTATIA.TRS.WCF.DMS.Domain.DmsFolder)
                        {
                            VELTATIA.TRS.WCF.DMS.Domain.DmsFolder subFolderFromDms = childItem as VELTATIA.TRS.WCF.DMS.Domain.DmsFolder;
                            DmsFolder subFolder = new DmsFolder(subFolderFromDms, dmsDriver, dmsCredential);
                            itemList.Add(subFolder);
                        }
                        else if (!onlyFolder && childItem is VELTATIA.TRS.WCF.DMS.Domain.DmsFile)
                        {
                            VELTATIA.TRS.WCF.DMS.Domain.DmsFile childFileFromDms = childItem as VELTATIA.TRS.WCF.DMS.Domain.DmsFile;
                            DmsFile childFile = new DmsFile(childFileFromDms, dmsDriver, dmsCredential);
                            itemList.Add(childFile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(string.Format("Failed to GetFolderContent by path {0}", path), ex);
            }
            return itemList;
        }

        /// <summary>
        /// Walks the whole subtree below path with no depth limit. itemList is replaced only after
        /// the full walk returns, so any failure inside the walk leaves the result empty rather
        /// than partial; a missing folder also gives an empty list. Driver resolution happens
        /// outside the try, so its errors reach the caller.
        /// </summary>
        public static List<IDmsObject> GetFolderContentRecursive(string path, bool isFileOnly, DmsCredential dmsCredential)
        {
            var dmsDriver = GetDmsDriver(path, dmsCredential);
            List<IDmsObject> itemList = new List<IDmsObject>();

            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                VELTATIA.TRS.WCF.DMS.Domain.DmsFolder targetFolder;
                try
                {
                    targetFolder = dmsAccessProvider.GetDmsFolder(path, string.Empty);
                    if (targetFolder == null)
                    {
                        return itemList;
                    }

                    itemList = GetFolderContentRecursive(dmsAccessProvider, targetFolder, dmsDriver, isFileOnly);
                }
                catch (Exception ex)
                {
                    _log.Error(string.Format("Failed to get folder content by using recursive with path {0}", path), ex);
                    targetFolder = null;
                }
            }
            return itemList;
        }

        /// <summary>
        /// Retrieves the DOS extension associated with the specified content type for a given file path.
        /// </summary>
        /// <param name="volume">The DmsVolume of the first part of the Dms object's path for which to retrieve the DOS extension.</param>
        /// <param name="pdfContentType">The pdf content type for which to retrieve the DOS extension.</param>
        /// <param name="driver">The driver to use for accessing the DMS.</param>
        /// <param name="dmsCredential">The DmsCredential to use for accessing the DMS.</param>
        /// <returns>The DOS extension associated with the specified content type for the given file path.</returns>
        internal static string GetContentType2DosExt(VELTATIA.TRS.WCF.DMS.Domain.DmsVolume volume, string pdfContentType, string driver, DmsCredential dmsCredential)
        {
            string dosExtension = string.Empty;
            try
            {
                // Errors are logged and give an empty extension, so callers must treat an empty
                // result as unknown.
                using (var dmsAccessProvider = GetDmsAccessProviderInstance(driver, dmsCredential))
                {
                    dosExtension = dmsAccessProvider.DmsMetaRepository.VolumeContentType2DosExt(volume, pdfContentType);
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to GetContentType2DosExt", ex);
            }
            return dosExtension;
        }

        /// <summary>
        /// Depth-first collector for the unlimited walk. Each subfolder model is added just before
        /// the items found inside it, unless isFileOnly suppresses folders. Models are built with
        /// the provider's LoggedOnUser credential, and the same provider instance serves the whole
        /// walk.
        /// </summary>
        private static List<IDmsObject> GetFolderContentRecursive(BaseDmsAccessProvider dmsAccessProvider, VELTATIA.TRS.WCF.DMS.Domain.DmsFolder targetFolder, string driver, bool isFileOnly)
        {
            List<IDmsObject> itemList = new List<IDmsObject>();
            if (targetFolder == null)
            {
                return itemList;
            }

            var childItems = dmsAccessProvider.GetFolderChildren(targetFolder);
            foreach (var childItem in childItems)
            {
                if (childItem is VELTATIA.TRS.WCF.DMS.Domain.DmsFolder)
                {
                    VELTATIA.TRS.WCF.DMS.Domain.DmsFolder subFolderFromDms = childItem as VELTATIA.TRS.WCF.DMS.Domain.DmsFolder;
                    if (!isFileOnly)
                    {
                        DmsFolder subFolder = new DmsFolder(subFolderFromDms, driver, dmsAccessProvider.DmsMetaRepository.LoggedOnUser);
                        itemList.Add(subFolder);
                    }
                    itemList.AddRange(GetFolderContentRecursive(dmsAccessProvider, subFolderFromDms, driver, isFileOnly));
                }
                else if (childItem is VELTATIA.TRS.WCF.DMS.Domain.DmsFile)
                {
                    VELTATIA.TRS.WCF.DMS.Domain.DmsFile childFileFromDms = childItem as VELTATIA.TRS.WCF.DMS.Domain.DmsFile;
                    DmsFile childFile = new DmsFile(childFileFromDms, driver, dmsAccessProvider.DmsMetaRepository.LoggedOnUser);
                    itemList.Add(childFile);
                }
            }
            return itemList;
        }

        /// <summary>
        /// Depth-limited walk. A searchingLevel of 1 returns only direct children, 2 adds
        /// grandchildren, and anything below 1 returns an empty list. A failure while looking up
        /// the target folder is rethrown; errors during the walk are not caught here.
        /// </summary>
        public static List<IDmsObject> GetFolderContentRecursive(DmsCredential dmsCredential, string path, int searchingLevel, bool isFileOnly = false)
        {
            var dmsDriver = GetDmsDriver(path, dmsCredential);
            List<IDmsObject> itemList = new List<IDmsObject>();

            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                VELTATIA.TRS.WCF.DMS.Domain.DmsFolder targetFolder;
                try
                {
                    targetFolder = dmsAccessProvider.GetDmsFolder(path, string.Empty);
                }
                catch (Exception ex)
                {
                    targetFolder = null;
                    throw ex;
                }
                if (targetFolder == null || searchingLevel < 1)
                {
                    return itemList;
                }
                itemList = GetFolderContentRecursive(dmsAccessProvider, targetFolder, isFileOnly, searchingLevel, dmsDriver);
            }
            return itemList;
        }

        /// <summary>
        /// searchingLevel is post-decremented in the guard. A call with 1 passes the check, lists
        /// the children, and recurses with 0, which returns at once. Each recursion level uses up
        /// one unit, and folders at the last level are still included but not opened.
        /// </summary>
        private static List<IDmsObject> GetFolderContentRecursive(BaseDmsAccessProvider dmsAccessProvider, VELTATIA.TRS.WCF.DMS.Domain.DmsFolder targetFolder, bool isFileOnly, int searchingLevel, string dmsDriver)
        {
            List<IDmsObject> itemList = new List<IDmsObject>();
            if (targetFolder == null || searchingLevel-- <= 0)
            {
                return itemList;
            }

            var childItems = dmsAccessProvider.GetFolderChildren(targetFolder);
            foreach (var childItem in childItems)
            {
                if (childItem is VELTATIA.TRS.WCF.DMS.Domain.DmsFolder)
                {
                    VELTATIA.TRS.WCF.DMS.Domain.DmsFolder subFolderFromDms = childItem as VELTATIA.TRS.WCF.DMS.Domain.DmsFolder;
                    if (!isFileOnly)
                    {
                        DmsFolder subFolder = new DmsFolder(subFolderFromDms, dmsDriver, dmsAccessProvider.DmsMetaRepository.LoggedOnUser);
                        itemList.Add(subFolder);
                    }
                    itemList.AddRange(GetFolderContentRecursive(dmsAccessProvider, subFolderFromDms, isFileOnly, searchingLevel, dmsDriver));
                }
                else if (childItem is VELTATIA.TRS.WCF.DMS.Domain.DmsFile)
                {
                    VELTATIA.TRS.WCF.DMS.Domain.DmsFile childFileFromDms = childItem as VELTATIA.TRS.WCF.DMS.Domain.DmsFile;
                    DmsFile childFile = new DmsFile(childFileFromDms, dmsDriver, dmsAccessProvider.DmsMetaRepository.LoggedOnUser);
                    itemList.Add(childFile);
                }
            }
            return itemList;
        }

        /// <summary>
        /// Returns the viewer model for the folder at path, or null when it does not exist. For the
        /// AMAZON_S3 driver, a folder whose CreationTime equals DateTime.MinValue is also reported
        /// as null. Errors are logged and rethrown through ProcessException.
        /// </summary>
        public static DmsFolder GetInformationDmsFolder(string path, DmsCredential dmsCredential)
        {
            VELTATIA.TRS.WCF.DMS.Domain.DmsFolder targetFolder = null;
            DmsFolder targetFolderModel = null;
            var dmsDriver = GetDmsDriver(path, dmsCredential);
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                try
                {
                    targetFolder = dmsAccessProvider.GetDmsFolder(path, string.Empty);
                    if (targetFolder == null || (dmsDriver == AMAZON_S3 && targetFolder.CreationTime == DateTime.MinValue))
                    {
                        return null;
                    }

                    if (targetFolder != null)
                    {
                        targetFolderModel = new DmsFolder(targetFolder, dmsDriver, dmsCredential);
                    }
                    return targetFolderModel;
                }
                catch (Exception ex)
                {
                    _log.Error(string.Format("Failed to get information of Dms Folder by path {0}", path), ex);
                    throw ProcessException(ex);
                }
            }
        }

        /// <summary>
        /// Same lookup as GetInformationDmsFolder, but it returns the provider's domain folder
        /// unwrapped and without the CreationTime check.
        /// </summary>
        public static VELTATIA.TRS.WCF.DMS.Domain.DmsFolder GetInformationDmsFolderDomain(string path, DmsCredential dmsCredential)
        {
            VELTATIA.TRS.WCF.DMS.Domain.DmsFolder targetFolder = null;
            var dmsDriver = GetDmsDriver(path, dmsCredential);
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                try
                {
                    targetFolder = dmsAccessProvider.GetDmsFolder(path, string.Empty);
                    if (targetFolder == null)
                    {
                        return null;
                    }

                    return targetFolder;
                }
                catch (Exception ex)
                {
                    _log.Error(string.Format("Failed to get information of Dms Folder by path {0}", path), ex);
                    throw ProcessException(ex);
                }
            }
        }

        /// <summary>
        /// Converts WCF transport failures into DmsException and passes every other exception
        /// through unchanged. In System.ServiceModel, both ServerTooBusyException and
        /// FaultException derive from CommunicationException, so every CommunicationException ends
        /// up wrapped. The result is thrown by the callers.
        /// </summary>
        private static Exception ProcessException(Exception ex)
        {
            // Check if the error is related to WCF service availability
            if (ex is ServerTooBusyException ||
                ex is CommunicationException ||
                ex is FaultException)
            {
                return new DmsException(ex);
            }
            
            return ex;
        }

        /// <summary>
        /// The driver is resolved from the file's own FullPath; failures are logged and rethrown.
        /// </summary>
        internal static string GetParentInitialID(VELTATIA.TRS.WCF.DMS.Domain.DmsFile dmsFile, DmsCredential dmsCredential)
        {
            string parentInitialID = string.Empty;
            var dmsDriver = GetDmsDriver(dmsFile.FullPath, dmsCredential);
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                try
                {
                    parentInitialID = dmsAccessProvider.GetParentInitialID(dmsFile);
                }
                catch (Exception ex)
                {
                    _log.Error(string.Format("Failed to get GetParentInitialID by path {0}", dmsFile.FullPath), ex);
                    throw ex;
                }
            }
            return parentInitialID;
        }

        /// <summary>
        /// Only a parent that is itself a folder comes back as a viewer model. A null dmsFolder, a
        /// non-folder parent, a missing parent or any error all give null.
        /// </summary>
        internal static DmsFolder GetParentDmsFolder(string dmsDriver, VELTATIA.TRS.WCF.DMS.Domain.DmsFolder dmsFolder, DmsCredential dmsCredential)
        {
            DmsObject fromDmsObject = null;
            DmsFolder vwrDmsFolder = null;
            try
            {
                using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
                {
                    fromDmsObject = dmsAccessProvider.DmsMetaRepository.ObjectGetParent(dmsFolder);
                    if (dmsFolder != null && fromDmsObject != null && (fromDmsObject is VELTATIA.TRS.WCF.DMS.Domain.DmsFolder))
                    {
                        vwrDmsFolder = new DmsFolder(fromDmsObject as VELTATIA.TRS.WCF.DMS.Domain.DmsFolder, dmsDriver, dmsCredential);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to GetVwrParentDmsFolder", ex);
            }
            return vwrDmsFolder;
        }

        /// <summary>
        /// Same filtering and error rules as GetDmsFolders(path, ...), but it reads all children
        /// and keeps only the folders, resolving the driver from path itself. Any exception outside
        /// a single child's wrapping stops the walk and returns the folders gathered so far.
        /// </summary>
        public static List<DmsFolder> GetSubFolder(string path, DmsCredential dmsCredential)
        {
            var dmsDriver = GetDmsDriver(path, dmsCredential);
            List<DmsFolder> subFolders = new List<DmsFolder>();
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                VELTATIA.TRS.WCF.DMS.Domain.DmsFolder targetFolder;
                try
                {
                    targetFolder = dmsAccessProvider.GetDmsFolder(path, string.Empty);
                    if (targetFolder == null)
                    {
                        return subFolders;
                    }
                    _log.Debug(string.Format("Obtained target folder:{0}", targetFolder.FullPath));
                    List<VELTATIA.TRS.WCF.DMS.Domain.DmsObject> childItems = dmsAccessProvider.GetFolderChildren(targetFolder)?.ToList();
                    foreach (var childItem in childItems)
                    {
                        if (childItem is VELTATIA.TRS.WCF.DMS.Domain.DmsFolder)
                        {
                            VELTATIA.TRS.WCF.DMS.Domain.DmsFolder subFolder = childItem as VELTATIA.TRS.WCF.DMS.Domain.DmsFolder;
                            if (!((subFolder.Name.EndsWith("$")) && (subFolder.Name.Length == 2)) && !subFolder.Name.EndsWith("$"))
                            {
                                _log.Debug(string.Format("Obtained target folder child:{0}", subFolder.FullPath));
                                try
                                {
                                    DmsFolder folder = new DmsFolder(subFolder, dmsDriver, dmsCredential);
                                    subFolders.Add(folder);
                                }
                                catch (Exception ex)
                                {
                                    _log.Error("Failed to add folder into subFolders", ex);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(string.Format("Failed to get sub folder with path {0}", path), ex);
                    targetFolder = null;
                }
                return subFolders;
            }
        }

        /// <summary>
        /// Works from the folder's already-held ReferenceDmsFolder and Driver, so the target is not
        /// looked up again. Only two-character names ending in '$' are skipped here, so 'Admin$' is
        /// kept. A failure wrapping one child skips it; any other error is rethrown through
        /// ProcessException.
        /// </summary>
        public static List<DmsFolder> GetSubFolders(DmsFolder folder, DmsCredential dmsCredential)
        {
            List<DmsFolder> subFolders = new List<DmsFolder>();
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(folder.Driver, dmsCredential))
            {
                VELTATIA.TRS.WCF.DMS.Domain.DmsFolder targetFolder = folder.ReferenceDmsFolder;
                try
                {
                    if (targetFolder == null)
                    {
                        return subFolders;
                    }
                    _log.Debug(string.Format("Obtained target folder:{0}", targetFolder.FullPath));
                    List<VELTATIA.TRS.WCF.DMS.Domain.DmsObject> childItems = dmsAccessProvider.GetFolderChildren(targetFolder)?.ToList();
                    foreach (var childItem in childItems)
                    {
                        if (childItem is VELTATIA.TRS.WCF.DMS.Domain.DmsFolder)
                        {
                            VELTATIA.TRS.WCF.DMS.Domain.DmsFolder subFolder = childItem as VELTATIA.TRS.WCF.DMS.Domain.DmsFolder;
                            if (!((subFolder.Name.EndsWith("$")) && (subFolder.Name.Length == 2)))
                            {
                                _log.Debug(string.Format("Obtained target folder child:{0}", subFolder.FullPath));
                                try
                                {
                                    DmsFolder newFolder = new DmsFolder(subFolder, folder.Driver, dmsCredential);
                                    subFolders.Add(newFolder);
                                }
                                catch (Exception ex)
                                {
                                    _log.Error("Failed to add folder into subFolders", ex);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(string.Format("Failed to get sub folder with path {0}", folder.FullPath), ex);
                    throw ProcessException(ex);
                }
                return subFolders;
            }
        }

        /// <summary>
        /// Returns subfolders down to searchingLevel levels as one flat list, each folder followed
        /// directly by its own descendants. Level 1 gives direct children, 2 adds grandchildren,
        /// and 0 or less gives nothing. Every recursive call resolves the driver again and opens
        /// its own provider.
        /// </summary>
        public static List<DmsFolder> GetSubFolder(string path, int searchingLevel, DmsCredential dmsCredential)
        {
            List<DmsFolder> subFolders = new List<DmsFolder>();
            var dmsDriver = GetDmsDriver(path, dmsCredential);
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                _log.Debug(string.Format("Attempting to get target folder:{0}", path));
                VELTATIA.TRS.WCF.DMS.Domain.DmsFolder targetFolder;
                try
                {
                    targetFolder = dmsAccessProvider.GetDmsFolder(path, string.Empty);
                    // Post-decrement: the comparison uses the incoming level, and the recursive
                    // calls below receive the reduced value.
                    if (targetFolder == null || (searchingLevel-- <= 0))
                    {
                        return subFolders;
                    }
                    _log.Debug(string.Format("Obtained target folder:{0}", targetFolder.FullPath));
                    List<VELTATIA.TRS.WCF.DMS.Domain.DmsFolder> childItems = dmsAccessProvider.GetDmsFolders(targetFolder)?.ToList();
                    foreach (var childItem in childItems)
                    {
                        if (childItem is VELTATIA.TRS.WCF.DMS.Domain.DmsFolder)
                        {
                            VELTATIA.TRS.WCF.DMS.Domain.DmsFolder subFolder = childItem as VELTATIA.TRS.WCF.DMS.Domain.DmsFolder;
                            if (!((subFolder.Name.EndsWith("$")) && (subFolder.Name.Length == 2)))
                            {
                                _log.Debug(string.Format("Obtained target folder child:{0}", subFolder.FullPath));
                                try
                                {
                                    DmsFolder folder = new DmsFolder(subFolder, dmsDriver, dmsCredential);
                                    subFolders.Add(folder);
                                    //Searches child folders by recursive
                                    subFolders.AddRange(GetSubFolder(subFolder.FullPath, searchingLevel, dmsCredential));
                                }
                                catch (Exception ex)
                                {
                                    // A failure in wrapping or in the recursive call goes on to
                                    // the outer catch, which logs it and returns the list built so
                                    // far.
                                    throw ex;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(string.Format("Failed to get sub folder with path {0}", path), ex);
                    targetFolder = null;
                }
            }
            return subFolders;
        }
        #endregion DMS Folder

        #region DMS File
        /// <summary>
        /// Takes one of two paths depending on cacheFilePath. Inside the configured cache location,
        /// the file is downloaded straight to that local path and tempFile is null. Otherwise
        /// CopyFile copies it into the DMS target and hands back the downloaded content as a
        /// TempFile. The cache branch returns true whenever no exception occurs, even when no DMS
        /// file matched sourcePath.
        /// </summary>
        public static bool CopyDMSFiletoCacheUNCFolder(string sourcePath, string cacheFilePath, out TempFile tempFile, DmsCredential dmsCredential, string objectId = null)
        {
            if (CacheConfiguration.Instance.IsFromCacheLocation(cacheFilePath))
            {
                CopyDmsFileToLocal(sourcePath, cacheFilePath, dmsCredential, objectId);
                tempFile = null;
                return true;
            }
            else
            {
                var result = CopyFile(sourcePath, cacheFilePath, out tempFile, dmsCredential, objectId);
                return result;
            }
        }

        /// <summary>
        /// The local folder is created before the DMS lookup, so it exists even when no file is
        /// found. A null objectId looks the file up by path; any other value, including empty, uses
        /// GetDmsFileWithObjectId. When no file is found, only the END line is logged and nothing
        /// is written.
        /// </summary>
        private static void CopyDmsFileToLocal(string dmsFilefullPath, string localFilePath, DmsCredential dmsCredential, string objectId = null)
        {
            _log.InfoFormat("START - Getting file from its local cache path '{0}'.", localFilePath);
            var localFolderPath = GetDirectoryName(localFilePath);
            var dmsDriver = GetDmsDriver(dmsFilefullPath, dmsCredential);

            if (!Directory.Exists(localFolderPath))
            {
                Directory.CreateDirectory(localFolderPath);
            }
            // download from DMS to local file
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                VELTATIA.TRS.WCF.DMS.Domain.DmsFile dmsFile = null;
                if (objectId == null)
                {
                    dmsFile = dmsAccessProvider.GetDmsFile(dmsFilefullPath, string.Empty);
                }
                else
                {
                    dmsFile = dmsAccessProvider.GetDmsFileWithObjectId(dmsFilefullPath, objectId);
                }

                if (dmsFile != null)
                {
                    _log.InfoFormat("InProgess - Getting the file's content from {0} to '{1}'.", dmsFilefullPath, localFilePath);
                    SaveDmsFileContentToLocal(dmsAccessProvider, localFilePath, dmsFile);
                }
            }

            _log.InfoFormat("END - Getting file from its local cache path '{0}'.", localFilePath);
        }
        /// <summary>
        /// Copies only the top-level files of sourceParentLocation into cacheFolderLocation.
        /// Subfolders are not copied, and a file already present under the same name is left as it
        /// is. A missing source copies nothing without error. A target outside the configured cache
        /// location throws, and every failure is logged and rethrown.
        /// </summary>
        public static void CopyLocalFilesToCachelocation(string sourceParentLocation, string cacheFolderLocation)
        {
            try
            {
                if (CacheConfiguration.Instance.IsFromCacheLocation(cacheFolderLocation))
                {
                    if (!Directory.Exists(cacheFolderLocation))
                    {
                        Directory.CreateDirectory(cacheFolderLocation);
                    }

                    if (Directory.Exists(sourceParentLocation) && Directory.Exists(cacheFolderLocation))
                    {
                        var fileLocalPaths = Directory.GetFiles(sourceParentLocation);
                        for (int i = 0; i < fileLocalPaths.Length; i++)
                        {
                            var outputFile = Path.Combine(cacheFolderLocation, Path.GetFileName(fileLocalPaths[i]));
                            if (!File.Exists(outputFile))
                            {
                                File.Copy(fileLocalPaths[i], outputFile);
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception(cacheFolderLocation + " is not from the configured cache location.");
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                throw ex;
            }
        }
        /// <summary>
        /// Copy DMS file to DMS. It creates new file or replaces current file if existed.
        /// </summary>
        /// <param name="sourceFilePath">full path source file to be copied from</param>
        /// <param name="targetPath">full path destination file which the source copied to</param>
        /// <returns></returns>
        private static bool CopyFile(string sourceFilePath, string targetPath, TempFile tempFile, DmsCredential dmsCredential)
        {
            // This overload fills a TempFile supplied by the caller; setting tempFile to null only
            // changes the local parameter. The target repository path comes from the provider's
            // GetRelativePath. The content type passed to create and check-in is the target path's
            // extension as returned by Path.GetExtension.
            _log.InfoFormat("START - Copying file from '{0} to '{1}'.", sourceFilePath, targetPath);
            var targetDmsDriver = GetDmsDriver(targetPath, dmsCredential);
            var sourceDmsDriver = GetDmsDriver(sourceFilePath, dmsCredential);

            using (var targetDmsAccessProvider = GetDmsAccessProviderInstance(targetDmsDriver, dmsCredential))
            {
                using (var sourceDmsAccessProvider = GetDmsAccessProviderInstance(sourceDmsDriver, dmsCredential))
                {
                    try
                    {
                        VELTATIA.TRS.WCF.DMS.Domain.DmsVolume targetVolume = targetDmsAccessProvider.GetDmsVolume(targetPath);
                        var targetRepositoryPath = targetDmsAccessProvider.GetRelativePath(targetPath);
                        VELTATIA.TRS.WCF.DMS.Domain.DmsFile sourceDmsFile = sourceDmsAccessProvider.GetDmsFile(sourceFilePath, string.Empty);
                        VELTATIA.TRS.WCF.DMS.Domain.DmsFile targetDmsFile = targetDmsAccessProvider.GetDmsFile(targetVolume, targetRepositoryPath, string.Empty, false);
                        string contentType = string.Empty;
                        
                        if (sourceDmsFile == null)
                        {
                            _log.InfoFormat("END - Copying file from '{0}' to '{1}'. The source file '{2}' does not exist.", sourceFilePath, targetPath, sourceFilePath);
                            tempFile = null;
                            return false;
                        }
                        
                        var extension = Path.GetExtension(targetRepositoryPath);
                        contentType = extension;
                        // skip and return without copying if the both files are same on contentType & checksum
                        var sourceChecksump = sourceDmsAccessProvider.DmsMetaRepository.FileGetChecksumNoContentype(sourceDmsFile);
                        var targetDmsChecksum = targetDmsAccessProvider.DmsMetaRepository.FileGetChecksumNoContentype(targetDmsFile);
                        // When the target already exists with the same checksum, its content is
                        // copied into the temp file and nothing is written to the DMS.
                        if (targetDmsFile != null && sourceChecksump == targetDmsChecksum)
                        {
                            _log.InfoFormat("InProgess - Getting the file's content from '{0}' to {1}.", targetPath, tempFile.FullName);
                            targetDmsAccessProvider.DmsMetaRepository.FileGetFile(targetDmsFile, tempFile.FullName, targetDmsChecksum);
                            _log.InfoFormat("END - Copying file from '{0}' to '{1}'. The file '{2}' is already cached.", sourceFilePath, targetPath, sourceFilePath);
                            return true;
                        }

                        _log.InfoFormat("InProgess - Getting the file's content from '{0}' to '{1}'.", sourceFilePath, tempFile.FullName);
                        sourceDmsAccessProvider.DmsMetaRepository.FileGetFile(sourceDmsFile, tempFile.FullName, sourceChecksump);
                        var folderPath = Path.GetDirectoryName(targetRepositoryPath);
                        var fileName = Path.GetFileName(targetRepositoryPath);
                        // Write sequence for a new target: ensure the folder path exists, create
                        // the file object at version "1.0", check it out, then check the temp
                        // file's content in with NextVersion.Same.
                        var dmsFolder = targetDmsAccessProvider.DmsMetaRepository.VolumeCreateFolder(targetVolume, folderPath, string.Empty);
                        targetDmsFile = targetDmsAccessProvider.DmsMetaRepository.FolderCreateFile(dmsFolder, fileName, contentType, string.Empty, "1.0");
                        targetDmsAccessProvider.DmsMetaRepository.FileCheckOut(targetDmsFile);
                        CheckInFileToDestination(targetDmsAccessProvider, tempFile.FullName, targetDmsFile, contentType, NextVersion.Same);

                        _log.InfoFormat("END - Copying file from '{0} to '{1}'.", sourceFilePath, targetPath);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Failed to copy DMS file.", ex);
                        tempFile = null;
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Copies sourceFilePath into targetPath, possibly across different drivers, each with its
        /// own provider, and returns the content in a new TempFile that the caller owns. Returns
        /// false with tempFile null when the source is missing or any step throws. Returns true
        /// when the target already matched or the copy and check-in completed.
        /// </summary>
        public static bool CopyFile(string sourceFilePath, string targetPath, out TempFile tempFile, DmsCredential dmsCredential, string objectId = null)
        {
            _log.InfoFormat("START - Copying file from '{0} to '{1}'.", sourceFilePath, targetPath);
            var targetDmsDriver = GetDmsDriver(targetPath, dmsCredential);
            var sourceDmsDriver = GetDmsDriver(sourceFilePath, dmsCredential);

            using (var targetDmsAccessProvider = GetDmsAccessProviderInstance(targetDmsDriver, dmsCredential))
            {
                using (var sourceDmsAccessProvider = GetDmsAccessProviderInstance(sourceDmsDriver, dmsCredential))
                {
                    try
                    {
                        VELTATIA.TRS.WCF.DMS.Domain.DmsVolume targetVolume = targetDmsAccessProvider.GetDmsVolume(targetPath);
                        // The repository path is what remains of targetPath after as many
                        // characters as the volume name has. For a volume named 'Vol' and a target
                        // 'Vol\a\b.pdf', it is '\a\b.pdf'.
                        var targetRepositoryPath = targetPath.Substring(targetVolume.Name.Length);
                        VELTATIA.TRS.WCF.DMS.Domain.DmsFile sourceDmsFile = null;
                        // A null objectId means a lookup by path; any other value, even an empty
                        // one, goes through GetDmsFileWithObjectId.
                        if (objectId == null)
                        {
                            sourceDmsFile = sourceDmsAccessProvider.GetDmsFile(sourceFilePath, string.Empty);
                        }
                        else
                        {
                            sourceDmsFile = sourceDmsFile = sourceDmsAccessProvider.GetDmsFileWithObjectId(sourceFilePath, objectId);
                        }
                        VELTATIA.TRS.WCF.DMS.Domain.DmsFile targetDmsFile = targetDmsAccessProvider.GetDmsFile(targetVolume, targetRepositoryPath, string.Empty, false);
                        if (sourceDmsFile == null)
                        {
                            _log.InfoFormat("END - Copying file from '{0}' to '{1}'. The source file '{2}' does not exist.", sourceFilePath, targetPath, sourceFilePath);
                            tempFile = null;
                            return false;
                        }
                        else
                        {
                            // The TempFile is created only after the source is found; on the
                            // missing-source path tempFile stays null.
                            tempFile = new TempFile();
                        }

                        // The content type stays null for both the create and the check-in below,
                        // unlike the private overload, which uses the target extension.
                        string contentType = null; 
                        // skip and return without copying if the both files are same on contentType & checksum
                        var sourceChecksump = sourceDmsAccessProvider.DmsMetaRepository.FileGetChecksumNoContentype(sourceDmsFile);
                        // The checksum comparison is skipped when no target file exists.
                        // string.Equals also treats two null checksums as equal.
                        if (targetDmsFile != null)
                        {
                            var targetDmsChecksum = targetDmsAccessProvider.DmsMetaRepository.FileGetChecksumNoContentype(targetDmsFile);
                            if (string.Equals(sourceChecksump, targetDmsChecksum))
                            {
                                _log.InfoFormat("InProgess - Getting the file's content from '{0}' to {1}.", targetPath, tempFile.FullName);
                                targetDmsAccessProvider.DmsMetaRepository.FileGetFile(targetDmsFile, tempFile.FullName, targetDmsChecksum);
                                _log.InfoFormat("END - Copying file from '{0}' to '{1}'. The file '{2}' is already cached.", sourceFilePath, targetPath, sourceFilePath);
                                return true;
                            }
                        }

                        _log.InfoFormat("InProgess - Getting the file's content from '{0}' to '{1}'.", sourceFilePath, tempFile.FullName);
                        sourceDmsAccessProvider.DmsMetaRepository.FileGetFile(sourceDmsFile, tempFile.FullName, sourceChecksump);
                        var folderPath = Path.GetDirectoryName(targetRepositoryPath);
                        var fileName = Path.GetFileName(targetRepositoryPath);
                        // VolumeCreateFolder gets the directory part of the repository path, so
                        // the folder chain exists before the file object is created in it, checked
                        // out and then checked in from the temp file.
                        var dmsFolder = targetDmsAccessProvider.DmsMetaRepository.VolumeCreateFolder(targetVolume, folderPath, string.Empty);
                        targetDmsFile = targetDmsAccessProvider.DmsMetaRepository.FolderCreateFile(dmsFolder, fileName, contentType, string.Empty, "1.0");
                        targetDmsAccessProvider.DmsMetaRepository.FileCheckOut(targetDmsFile);
                        CheckInFileToDestination(targetDmsAccessProvider, tempFile.FullName, targetDmsFile, contentType, NextVersion.Same);

                        _log.InfoFormat("END - Copying file from '{0} to '{1}'.", sourceFilePath, targetPath);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Failed to copy DMS file.", ex);
                        tempFile = null;
                        return false;
                    }
                }
            }
        }


        /// <summary>
        /// Gets the relative path of a given object based on its parent relative path.
        /// </summary>
        /// <param name="fullPath">Object full path.</param>
        /// <param name="parentPath">Parent object path.</param>
        /// <param name="archiveType">Archive type.</param>
        /// <returns>Relative path of the given object.</returns>
        public static string GetRelativePath(string fullPath, string parentPath, string archiveType)
        {
            string relativePath;
            // Dispatches on archiveType to each provider's static GetRelativePath without creating
            // a provider or using credentials. Unlike GetDmsAccessProviderInstance, the match here
            // is exact and case-sensitive. An unknown type returns an empty string instead of
            // throwing, and two archive types share one provider implementation.
            switch (archiveType)
            {
                case "SharePoint2013":
                    relativePath = SharePointDmsAccessProvider.GetRelativePath(fullPath, parentPath);
                    break;
                case "File System":
                    relativePath = FileSystemDmsAccessProvider.GetRelativePath(fullPath, parentPath);
                    break;
                case "Documentum":
                case "FirstDoc":
                    relativePath = DocumentumDmsAccessProvider.GetRelativePath(fullPath, parentPath);
                    break;
                case "TortenexVault":
                    relativePath = TortenexVaultDmsAccessProvider.GetRelativePath(fullPath, parentPath);
                    break;
                case AMAZON_S3:
                    relativePath = AmazonS3DmsAccessProvider.GetRelativePath(fullPath, parentPath);
                    break;
                case CARA:
                    relativePath = CaraDmsAccessProvider.GetRelativePath(fullPath, parentPath);
                    break;
                default:
                    relativePath = string.Empty;
                    break;
            }
            return relativePath;
        }

        /// <summary>
        /// Resolves the driver from fullPath and lets that provider compute the path relative to
        /// its volume.
        /// </summary>
        public static string GetRelativePath(string fullPath, DmsCredential dmsCredential)
        {
            string volumeName = string.Empty;
            var dmsDriver = GetDmsDriver(fullPath, dmsCredential);
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                volumeName = dmsAccessProvider.GetRelativePath(fullPath);
            }
            return volumeName;
        }

        /// <summary>
        /// Downloads the specified DMS file to the specified cache location.
        /// </summary>
        /// <param name="fullPath">The full path of the DMS file to download.</param>
        /// <param name="localFilePath">The local file path where the downloaded file should be saved.</param>
        /// <param name="versionLabel">The version label of the DMS file to download.</param>
        /// <param name="objectId">The object ID of the DMS file to download.</param>
        /// <param name="dmsCredential">The DMS credential.</param>
        /// <returns>DmsFile that is downloaded.</returns>
        public static VELTATIA.TRS.WCF.DMS.Domain.DmsFile DownloadDmsFileToCacheLocation(string fullPath, string localFilePath, string versionLabel, string objectId, DmsCredential dmsCredential)
        {
            // Normalises AltDirectorySeparatorChar to DirectorySeparatorChar before the folder and
            // extension are derived, so mixed separators still give the right parent folder.
            localFilePath = localFilePath.Replace(AltDirectorySeparatorChar, DirectorySeparatorChar);
            VELTATIA.TRS.WCF.DMS.Domain.DmsFile dmsFile;
            var localFolderPath = GetDirectoryName(localFilePath);
            var extension = GetExtension(localFilePath).TrimStart('.');
            var dmsDriver = GetDmsDriver(fullPath, dmsCredential);
            if (!Directory.Exists(localFolderPath))
            {
                Directory.CreateDirectory(localFolderPath);
            }

            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                // A non-empty objectId takes precedence over the lookup by path.
                dmsFile = !string.IsNullOrEmpty(objectId) ? dmsAccessProvider.GetDmsFileWithObjectId(fullPath, objectId) : dmsAccessProvider.GetDmsFile(fullPath, string.Empty);
                if (dmsFile != null)
                {
                    // A file with no content type borrows the local file's extension without its
                    // dot, e.g. 'pdf' for a local path ending in 'doc.pdf'.
                    if (string.IsNullOrEmpty(dmsFile.ContentType))
                    {
                        dmsFile.ContentType = extension;
                    }

                    // An empty label means the latest version. Only labels containing '.' are
                    // considered, ordered by their GetVersion form, and the last one is written
                    // into dmsFile.VersionLabel before saving. With Versions "1.0", "1.9", "1.10"
                    // and "CURRENT", the padded forms are 001.000, 001.009 and 001.010, so "1.10"
                    // is chosen and "CURRENT" is ignored.
                    if (string.IsNullOrEmpty(versionLabel))
                    {
                        var latestVersionLabel = dmsFile.Versions.Where(v => v.IndexOf('.') >= 0).OrderBy(v => GetVersion(v)).LastOrDefault();
                        if (!string.IsNullOrEmpty(latestVersionLabel) && latestVersionLabel != dmsFile.VersionLabel)
                        {
                            dmsFile.VersionLabel = latestVersionLabel;
                        }
                        SaveDmsFileContentToLocal(dmsAccessProvider, localFilePath, dmsFile);
                    }
                    else
                    {
                        // A specific label that differs from the current one is looked up by the
                        // file's InitialID in its volume. If that lookup does not return a file,
                        // the original dmsFile is saved and returned unchanged.
                        if (versionLabel != null && versionLabel != string.Empty && dmsFile.VersionLabel != versionLabel)
                        {
                            var initialId = dmsFile.InitialID;
                            var dmsObject = dmsAccessProvider.DmsMetaRepository.VolumeGetDmsObjectFromLabel(dmsFile.Volume, dmsFile.InitialID, versionLabel);
                            if (dmsObject is VELTATIA.TRS.WCF.DMS.Domain.DmsFile)
                            {
                                dmsFile = dmsObject as VELTATIA.TRS.WCF.DMS.Domain.DmsFile;
                            }
                        }
                        SaveDmsFileContentToLocal(dmsAccessProvider, localFilePath, dmsFile);
                    }
                }
            }
            // Returns the object that was saved, which may be a different version object than the
            // first lookup. Null means nothing was found and nothing was written, although the
            // local folder was already created.
            return dmsFile;
        }

        /// <summary>
        /// Retrieves the version label from the specified version string.
        /// </summary>
        /// <param name="s">The version string to parse.</param>
        /// <returns>The version label extracted from the version string.</returns>
        private static string GetVersion(string s)
        {
            // Makes dotted labels sortable as text by left-padding each segment with zeros to
            // three characters. '1.9' becomes '001.009' and '1.10' becomes '001.010', so text
            // order matches numeric order. The padding covers segments of up to three digits;
            // longer segments are left as they are.
            string[] numbers = s.Split(new char[] { '.' });
            numbers = numbers.Select(item => item.PadLeft(3, '0')).ToArray();
            return string.Join(".", numbers);
        }

        public static StreamMessageResponse FileGetStreamWithContentType(DmsFile file, string contentType, string checkSum, DmsCredential dmsCredential)
        {
            // Streams the viewer file's wrapped domain object (_dmsFile) through the provider for
            // the file's own Driver.
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(file.Driver, dmsCredential))
            {
                return dmsAccessProvider.DmsMetaRepository.FileGetStreamWithContentType(file._dmsFile, contentType, checkSum);
            }
        }

        public static void DownloadDmsFileToCacheLocation(string dmsFilePath, string cachedFilePath, DmsCredential credential, string objectId)
        {
            // Accepts only targets inside the configured cache location, then downloads the latest
            // dotted version (empty label) there. Any other target throws before the DMS is
            // contacted.
            if (CacheConfiguration.Instance.IsFromCacheLocation(cachedFilePath))
            {
                DownloadDmsFileToCacheLocation(dmsFilePath, cachedFilePath, string.Empty, objectId, credential);
            }
            else
            {
                throw new Exception(cachedFilePath + " is not from the configured cache location.");
            }
        }

        /// <summary>
        /// Downloads a file from the DMS system given its full path, writes its content into a temporary file and returns the temporary file.
        /// </summary>
        /// <param name="fullPath">The full path of the file to download.</param>
        /// <param name="dmsCredential">The DMS credential to use for downloading the file.</param>
        /// <returns>The TempFile object containing the downloaded file's content.</returns>
        public static TempFile DownloadFileFromFullPath(string fullPath, DmsCredential dmsCredential)
        {
            // Returns null when no file exists at fullPath. Otherwise it returns a new TempFile
            // holding the content of the object found by path, which the caller must dispose. No
            // objectId or version selection is applied.
            TempFile tempFile = null;
            var dmsDriver = GetDmsDriver(fullPath, dmsCredential);
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                VELTATIA.TRS.WCF.DMS.Domain.DmsFile document = dmsAccessProvider.GetDmsFile(fullPath, string.Empty);
                if (document != null)
                {
                    tempFile = new TempFile();
                    dmsAccessProvider.DmsMetaRepository.FileGetFile(document, tempFile.FullName, dmsAccessProvider.DmsMetaRepository.FileGetChecksumNoContentype(document));
                }
            }

            return tempFile;
        }
        /// <summary>
        /// Check-in wrapper used by every write path. A PathTooLongException is only logged as a
        /// warning, so the caller carries on as if the check-in had completed. Any other exception
        /// is logged and rethrown with throw;, which keeps the original stack trace.
        /// </summary>
        private static void CheckInFileToDestination(BaseDmsAccessProvider dmsAccessProvider, string tempPath, VELTATIA.TRS.WCF.DMS.Domain.DmsFile targetFile, string contentType, NextVersion nextVersion)
        {
            try 
            {   
                dmsAccessProvider.DmsMetaRepository.FileCheckInWithPath(targetFile, tempPath, contentType, nextVersion);
            }
            catch (PathTooLongException ex)
            {
                _log.WarnFormat("There is exception while checking in file to destination: {0}", ex.Message);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns every version object of dmsFile. Any failure, including driver or provider
        /// errors, is logged and gives an empty list.
        /// </summary>
        internal static List<VELTATIA.TRS.WCF.DMS.Domain.DmsFile> GetAllFilesVersion(VELTATIA.TRS.WCF.DMS.Domain.DmsFile dmsFile, string dmsDriver, DmsCredential dmsCredential)
        {
            List<VELTATIA.TRS.WCF.DMS.Domain.DmsFile> lstDmsFile = new List<VELTATIA.TRS.WCF.DMS.Domain.DmsFile>();

            try
            {
                using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
                {
                    IList<VELTATIA.TRS.WCF.DMS.Domain.DmsFile> dmsFiles = dmsAccessProvider.DmsMetaRepository.FileGetAllFilesVersion(dmsFile);
                    if (dmsFiles != null)
                    {
                        lstDmsFile.AddRange(dmsFiles);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to getGetAllFilesVersion.", ex);
            }
            return lstDmsFile;
        }

        /// <summary>
        /// Downloads the latest dotted version into a TempFile, parses it, and disposes the temp
        /// file as the using block ends. XDocument.Load reads the whole file first, so the returned
        /// document no longer depends on it. Any failure, including invalid XML, is logged and
        /// returns null.
        /// </summary>
        public static XDocument GetDmsFileContentInXml(string path, DmsCredential dmsCredential, string dmsObjectId = "")
        {
            XDocument xdoc = null;

            try
            {
                using (TempFile tempFile = new TempFile())
                {
                    SaveDmsFileToLocal(tempFile.FullName, path, dmsObjectId, dmsCredential);
                    xdoc = XDocument.Load(tempFile.FullName);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return xdoc;
        }

        /// <summary>
        /// Parses the content of exactly the dmsFile object given, without version selection. A
        /// null dmsDriver is resolved from the file's FullPath. Failures are logged and return
        /// null.
        /// </summary>
        public static XDocument GetDmsFileContentInXml(VELTATIA.TRS.WCF.DMS.Domain.DmsFile dmsFile, DmsCredential dmsCredential, string dmsDriver = null)
        {
            XDocument xdoc = null;

            try
            {
                if (dmsDriver == null) dmsDriver = GetDmsDriver(dmsFile.FullPath, dmsCredential);
                using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
                {
                    using (TempFile tempFile = new TempFile())
                    {
                        dmsAccessProvider.DmsMetaRepository.FileGetFile(dmsFile, tempFile.FullName, dmsAccessProvider.DmsMetaRepository.FileGetChecksumNoContentype(dmsFile));
                        xdoc = XDocument.Load(tempFile.FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return xdoc;
        }

        /// <summary>
        /// A non-empty objectId is preferred over the lookup by path. A ConfigurationException is
        /// rethrown to the caller; every other error is logged and returns null, as does a missing
        /// file.
        /// </summary>
        public static DmsFile GetFile(string fullPath, DmsCredential dmsCredential, string objectId = null)
        {
            var dmsDriver = GetDmsDriver(fullPath, dmsCredential);

            VELTATIA.TRS.WCF.DMS.Domain.DmsFile dmsFile = null;
            var repository = string.Empty;

            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                try
                {
                    dmsFile = !string.IsNullOrEmpty(objectId) ? dmsAccessProvider.GetDmsFileWithObjectId(fullPath, objectId) : dmsAccessProvider.GetDmsFile(fullPath, string.Empty);
                    return dmsFile == null ? null : new DmsFile(dmsFile, dmsDriver, dmsCredential as VELTATIA.TRS.WCF.DMS.Domain.DmsCredential);
                }
                catch (ConfigurationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    var _log = LogManager.GetLogger(typeof(DmsAccessUtil));
                    _log.Error("Failed to get DMS file.", ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Lists only the direct files of the folder at path. A failure looking up the folder is
        /// rethrown, and a missing folder returns an empty list. An error wrapping one file is
        /// logged and that file is skipped.
        /// </summary>
        public static List<DmsFile> GetFiles(string path, DmsCredential dmsCredential)
        {
            List<DmsFile> itemList = new List<DmsFile>();
            var dmsDriver = GetDmsDriver(path, dmsCredential);
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                VELTATIA.TRS.WCF.DMS.Domain.DmsFolder targetFolder;
                try
                {
                    targetFolder = dmsAccessProvider.GetDmsFolder(path, string.Empty);
                }
                catch (Exception ex)
                {
                    targetFolder = null;
                    throw ex;
                }
                if (targetFolder == null)
                {
                    return itemList;
                }
                var childItems = dmsAccessProvider.GetFolderChildren(targetFolder) as List<VELTATIA.TRS.WCF.DMS.Domain.DmsObject>;
                foreach (var childItem in childItems)
                {
                    try
                    {
                        if (childItem is VELTATIA.TRS.WCF.DMS.Domain.DmsFile)
                        {
                            VELTATIA.TRS.WCF.DMS.Domain.DmsFile childFileFromDms = childItem as VELTATIA.TRS.WCF.DMS.Domain.DmsFile;
                            itemList.Add(new DmsFile(childFileFromDms, dmsDriver, dmsCredential));
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error(ex);
                    }
                }
            }
            return itemList;
        }

        /// <summary>
        /// Same as the path overload, but it starts from a folder object the caller already has and
        /// skips the folder lookup. A null targetFolder gives an empty list.
        /// </summary>
        public static List<DmsFile> GetFiles(string dmsDriver, VELTATIA.TRS.WCF.DMS.Domain.DmsFolder targetFolder, DmsCredential dmsCredential)
        {
            List<DmsFile> files = new List<DmsFile>();
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                if (targetFolder == null)
                {
                    return files;
                }
                var childItems = dmsAccessProvider.GetFolderChildren(targetFolder) as List<VELTATIA.TRS.WCF.DMS.Domain.DmsObject>;
                foreach (var childItem in childItems)
                {
                    try
                    {
                        if (childItem is VELTATIA.TRS.WCF.DMS.Domain.DmsFile)
                        {
                            VELTATIA.TRS.WCF.DMS.Domain.DmsFile childFileFromDms = childItem as VELTATIA.TRS.WCF.DMS.Domain.DmsFile;
                            files.Add(new DmsFile(childFileFromDms, dmsDriver, dmsCredential));
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error(ex);
                    }
                }
            }
            return files;
        }

        /// <summary>
        /// Walks the in-memory Children of an already loaded viewer folder and returns the files
        /// exactly specificLevel levels below the start. currentLevel is raised before the children
        /// are checked, so specificLevel 1 with currentLevel 0 returns the folder's own files.
        /// Subfolders are then opened at 2, where no files are taken, and the next level stops at
        /// the currentLevel &gt; specificLevel guard. A null folder or one without children returns
        /// null, not an empty list.
        /// </summary>
        public static List<DmsFile> GetFiles(DmsFolder dmsFolder, int specificLevel, int currentLevel)
        {
            List<DmsFile> dmsFiles = new List<DmsFile>();
            if (dmsFolder == null || dmsFolder.Children.Count == 0)
            {
                return null;
            }
            // If the current level exceed the specific level
            else if (currentLevel > specificLevel)
            {
                return dmsFiles;
            }

            currentLevel++;

            foreach (var item in dmsFolder.Children)
            {
                // A file at any other level falls into the else branch, where the as cast gives
                // null and the file is skipped.
                if (item is DmsFile && currentLevel == specificLevel)
                {
                    DmsFile dmsItem = item as DmsFile;
                    dmsFiles.Add(dmsItem);
                }
                else
                {
                    DmsFolder dmsItem = item as DmsFolder;
                    if (dmsItem != null)
                    {
                        var listFile = GetFiles(dmsItem, specificLevel, currentLevel);
                        if (listFile != null)
                        {
                            dmsFiles.AddRange(listFile);
                        }
                    }
                }
            }
            return dmsFiles;
        }

        /// <summary>
        /// To obtain native file with object Id
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="objectId"></param>
        /// <param name="dmsCredential"></param>
        /// <returns></returns>
        private static VELTATIA.TRS.WCF.DMS.Domain.DmsFile GetFile(string fullPath, string objectId, DmsCredential dmsCredential)
        {
            // Looks the file up only by objectId within the volume of fullPath. An empty objectId
            // returns null, as do an object that is not a file and any failure.
            var dmsDriver = GetDmsDriver(fullPath, dmsCredential);
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                try
                {
                    VELTATIA.TRS.WCF.DMS.Domain.DmsVolume volume = dmsAccessProvider.GetDmsVolume(fullPath);
                    VELTATIA.TRS.WCF.DMS.Domain.DmsFile dmsFile = null;

                    if (!string.IsNullOrEmpty(objectId))
                    {
                        var dmsObject = dmsAccessProvider.GetDmsObject(volume, objectId);
                        if (dmsObject is VELTATIA.TRS.WCF.DMS.Domain.DmsFile)
                        {
                            dmsFile = dmsObject as VELTATIA.TRS.WCF.DMS.Domain.DmsFile;
                        }
                    }
                    return dmsFile;
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to get DMS file.", ex);
                    return null;
                }
            }
        }

        private static string GetFileCheckSumByObjectId(BaseDmsAccessProvider dmsAccessProvider, string fullPath, string ObjectId)
        {
            // Checksum of the file found by path, or by ObjectId when one is given. Empty when
            // nothing is found.
            VELTATIA.TRS.WCF.DMS.Domain.DmsFile dmsFile = null;
            if (string.IsNullOrEmpty(ObjectId))
            {
                dmsFile = dmsAccessProvider.GetDmsFile(fullPath, string.Empty);
            }
            else
            {
                dmsFile = dmsAccessProvider.GetDmsFileWithObjectId(fullPath, ObjectId);
            }
            if (dmsFile == null)
            {
                return string.Empty;
            }
            return dmsAccessProvider.DmsMetaRepository.FileGetChecksumNoContentype(dmsFile);
        }

        public static string GetFileCheckSum(VELTATIA.TRS.WCF.DMS.Domain.DmsFile dmsFile, DmsCredential dmsCredential, string dmsDriver = null)
        {
            // A null dmsDriver is resolved from the file's FullPath. The checksum is whatever
            // FileGetChecksumNoContentype reports, and failures are logged and rethrown.
            if (dmsDriver == null) dmsDriver = GetDmsDriver(dmsFile.FullPath, dmsCredential);
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                try
                {
                    return dmsAccessProvider.DmsMetaRepository.FileGetChecksumNoContentype(dmsFile);
                }
                catch (Exception ex)
                {
                    _log.Error(string.Format("Failed to get file check-sum by full Path {0}", dmsFile.FullPath), ex);
                    throw ex;
                }
            }
        }

        public static string GetFileCheckSum(string fullPath, string versionLabel, string objectId, DmsCredential dmsCredential)
        {
            var dmsDriver = GetDmsDriver(fullPath, dmsCredential);
            string checksum = string.Empty;

            VELTATIA.TRS.WCF.DMS.Domain.DmsFile dmsFile;
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
			{
				try
				{
					// Chooses the lookup by which identifiers are present. Neither gives the
					// lookup by path; both use GetDmsFile(path, label, objectId); only objectId
					// uses GetDmsFileWithObjectId; only versionLabel uses
					// GetDmsFileWithVersionLabel. For example, label "2.0" with an empty objectId
					// takes the last branch. A missing file gives an empty checksum.
					if (string.IsNullOrEmpty(versionLabel) && string.IsNullOrEmpty(objectId))
					{
						dmsFile = dmsAccessProvider.GetDmsFile(fullPath, string.Empty);
					}
					else if (!string.IsNullOrEmpty(versionLabel) && !string.IsNullOrEmpty(objectId))
					{
						dmsFile = dmsAccessProvider.GetDmsFile(fullPath, versionLabel, objectId);
					}
					else if (!string.IsNullOrEmpty(objectId))
					{
						dmsFile = dmsAccessProvider.GetDmsFileWithObjectId(fullPath, objectId);
					}
					else
					{
						dmsFile = dmsAccessProvider.GetDmsFileWithVersionLabel(fullPath, versionLabel);
					}

					return dmsFile != null ? dmsAccessProvider.DmsMetaRepository.FileGetChecksumNoContentype(dmsFile) : string.Empty;
				}
				catch (Exception ex)
				{
					_log.Error(string.Format("Failed to get file check-sum by full Path {0}", fullPath), ex);
					throw;
				}
			}
        }

        public static string GetFileObjectID(string fullPath, DmsCredential dmsCredential)
        {
            string objectID = string.Empty;

            // A path inside the configured cache location is returned unchanged as its own ID,
            // with no DMS call. Otherwise the result is the file's NativeObjectID, or empty when
            // no file is found.
            if (CacheConfiguration.Instance.IsFromCacheLocation(fullPath))
            {
                objectID = fullPath;
            }
            else
            {
                var dmsDiver = GetDmsDriver(fullPath, dmsCredential);
                using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDiver, dmsCredential))
                {
                    VELTATIA.TRS.WCF.DMS.Domain.DmsFile dmsFile = dmsAccessProvider.GetDmsFile(fullPath, string.Empty);
                    if (dmsFile != null)
                    {
                        objectID = dmsFile.NativeObjectID;
                    }
                }
            }
            return objectID;
        }

        /// <summary>
        /// Fetches a specific version by initialId and versionLabel through the provider for
        /// filePath's driver. Null when none exists; failures are logged and rethrown.
        /// </summary>
        public static DmsFile VolumeGetDmsFile(string filePath, string initialId, string versionLabel, DmsCredential dmsCredential)
        {
            DmsFile dmsFile = null;
            try
            {
                var dmsDriver = GetDmsDriver(filePath, dmsCredential);

                using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
                {
                    var objFile = dmsAccessProvider.VolumeGetDmsFile(filePath, initialId, versionLabel);
                    if (objFile != null)
                    {
                        dmsFile = new DmsFile(objFile, dmsDriver, dmsCredential as VELTATIA.TRS.WCF.DMS.Domain.DmsCredential);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get file properties by VolumeGetDmsFile.");
                throw ex;
            }
            return dmsFile;
        }

        /// <summary>
        /// Properties of the file at fullPath, or of the object with objectId when one is given. A
        /// null Attributes collection is replaced with an empty list before the properties are
        /// built. A missing file gives an empty list; failures are logged and rethrown.
        /// </summary>
        public static List<Property> GetFileProperties(DmsCredential dmsCredential, string fullPath, string objectId = "")
        {
            List<Property> fileProperties = new List<Property>();
            var dmsDriver = GetDmsDriver(fullPath, dmsCredential);
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                try
                {
                    var dmsFile = string.IsNullOrEmpty(objectId) ? dmsAccessProvider.GetDmsFile(fullPath, string.Empty) : dmsAccessProvider.GetDmsFileWithObjectId(fullPath, objectId);
                    if (dmsFile != null)
                    {
                        if (dmsFile.Attributes == null)
                        {
                            dmsFile.Attributes = new List<VELTATIA.TRS.WCF.DMS.Domain.DmsAttributeInfo>();
                        }
                        fileProperties = GetFileProperties(dmsAccessProvider, dmsFile);
                    }
                }
                catch (Exception ex)
                {
                    _log.Error($"Failed to get file properties by full Path: '{fullPath}' and ObjectId: '{objectId}'.", ex);
                    throw ex;
                }
            }
            return fileProperties;
        }

        /// <summary>
        /// Builds the list in a fixed order: Volume and r_object_id first, then one entry per DMS
        /// attribute, each with ',' as the separator argument. Size is then shown in MB. An
        /// existing "Size" attribute (exact name) is parsed and rewritten, e.g. "5242880" becomes
        /// "5 MB", and an unparsable value becomes "0 MB". With no Size attribute, dmsFile.Size is
        /// appended instead. With no attributes at all, only Volume and r_object_id are returned.
        /// </summary>
        private static List<Property> GetFileProperties(BaseDmsAccessProvider dmsAccessProvider, VELTATIA.TRS.WCF.DMS.Domain.DmsFile dmsFile)
        {
            List<Property> fileProperties = new List<Property>();
            try
            {
                List<DmsAttribute> dmsAttributes = new List<DmsAttribute>();
                fileProperties.Add(new Property("Volume", dmsFile.Volume.Name, ","));
                fileProperties.Add(new Property("r_object_id", dmsFile.NativeObjectID, ","));
                dmsAttributes = dmsAccessProvider.DmsMetaRepository.FileGetAttributes(dmsFile).ToList();
                if (dmsAttributes != null && dmsAttributes.Count > 0)
                {
                    foreach (var dmsAttribute in dmsAttributes)
                    {
                        fileProperties.Add(new Property(dmsAttribute.Name, dmsAttribute.Values, ","));
                    }

                    var fileSize = fileProperties.Where(w => w.Attribute == "Size")?.FirstOrDefault();
                    if (fileSize != null)
                    {
                        var fileSizeValue = fileSize.Value;
                        if (!string.IsNullOrEmpty(fileSizeValue))
                        {
                            double size = 0;
                            double.TryParse(fileSizeValue, out size);

                            fileSize.Value = (string.Format("{0} MB", convertFileSizeDMS(size)).ToString());
                        }
                    }
                    else
                    {
                        var fileSizebyte = dmsFile.Size;
                        fileProperties.Add(new Property("Size", string.Format("{0} MB", convertFileSizeDMS(fileSizebyte)).ToString(), ","));
                    }
                }

            }
            catch (Exception ex)
            {
                _log.Error("Failed to Get File Properties.", ex);
                throw ex;
            }
            return fileProperties;
        }

        public static double convertFileSizeDMS(double value)
        {
            // Converts bytes to megabytes (1024 × 1024) and rounds to two decimals. 1572864 gives
            // 1.5, and anything below about 5 KB rounds to 0.
            return Math.Round((double)value / (1024 * 1024), 2);
        }

        /// <summary>
        /// Version history for the file at filePath, or for objectId when given. Returns null when
        /// the file is missing or has no versions. An error whose message contains "FileNotFound"
        /// becomes a new exception with the message "FileNotFound|" plus the path; all other errors
        /// are logged and rethrown.
        /// </summary>
        public static List<DocumentInfomation> GetDocumentInformationList(DmsCredential dmsCredential, string filePath, string objectId = "")
        {
            List<DocumentInfomation> fileProperties = null;
            try
            {
                var dmsDriver = GetDmsDriver(filePath, dmsCredential);
                using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
                {
                    var dmsFile = string.IsNullOrEmpty(objectId) ? dmsAccessProvider.GetDmsFile(filePath, string.Empty) : dmsAccessProvider.GetDmsFileWithObjectId(filePath, objectId);
                    if (dmsFile != null)
                    {
                        fileProperties = GetDocumentInformationList(dmsAccessProvider, dmsFile, dmsDriver);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to Get Document Infomation List with path: '{filePath}' and ObjectId: '{objectId}'.", ex);
                // For partners API
                if (ex.Message.IndexOf("FileNotFound") >= 0)
                    throw new Exception("FileNotFound|" + filePath);
                throw ex;
            }

            return fileProperties;
        }

        /// <summary>
        /// Builds one DocumentInfomation per version returned by FileGetAllFilesVersion, each with
        /// attribute properties read under the provider's LoggedOnUser credential; every
        /// GetProperties call opens its own provider. The results are ordered by VersionLabel text,
        /// highest first. dmsFile.Versions serves only as a guard: with no versions, null is
        /// returned rather than an empty list.
        /// </summary>
        private static List<DocumentInfomation> GetDocumentInformationList(BaseDmsAccessProvider dmsAccessProvider, VELTATIA.TRS.WCF.DMS.Domain.DmsFile dmsFile, string dmsDriver)
        {
            List<DocumentInfomation> documentInfomations = null;
            try
            {
                if (dmsFile.Versions != null && dmsFile.Versions.Count > 0)
                {
                    documentInfomations = new List<DocumentInfomation>();
                    foreach (var fileVersion in dmsAccessProvider.DmsMetaRepository.FileGetAllFilesVersion(dmsFile))
                    {
                        var properties = GetProperties(fileVersion, dmsDriver, dmsAccessProvider.DmsMetaRepository.LoggedOnUser);
                        documentInfomations.Add(new DocumentInfomation(fileVersion, dmsAccessProvider.DmsMetaRepository.LoggedOnUser, dmsDriver, properties));
                    }

                    // Order by version label descending
                    documentInfomations = documentInfomations.OrderByDescending(r => r.VersionLabel).ToList();
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to Get Document Information List.", ex);
                throw ex;
            }
            return documentInfomations;
        }

        /// <summary>
        /// Get all file attribute to show in doc properties
        /// </summary>
        public static List<Property> GetProperties(VELTATIA.TRS.WCF.DMS.Domain.DmsFile dmsFile, string driver, DmsCredential dmsCredential)
        {
            List<Property> fileProperties = new List<Property>();
            List<DmsAttribute> dmsAttributes = new List<DmsAttribute>();
            // Opens a separate provider for driver just to read the attributes. Each attribute
            // becomes one Property, without the Volume, object id or Size handling of the
            // file-properties path.
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(driver, dmsCredential))
            {
                dmsAttributes = dmsAccessProvider.DmsMetaRepository.FileGetAttributes(dmsFile).ToList();
            }
            return dmsAttributes != null ? GetFileProperties(dmsAttributes) : fileProperties;
        }

        /// <summary>
        /// Null or empty attributes give an empty list.
        /// </summary>
        private static List<Property> GetFileProperties(List<DmsAttribute> dmsAttributes)
        {
            List<Property> fileProperties = new List<Property>();
            if (dmsAttributes != null && dmsAttributes.Count > 0)
            {
                foreach (var dmsAttribute in dmsAttributes)
                {
                    fileProperties.Add(new Property(dmsAttribute.Name, dmsAttribute.Values, ","));
                }
            }
            return fileProperties;
        }

        /// <summary>
        /// Counts files under folderPath. With isRecurcive false only direct files count; with
        /// true, each subfolder's total from GetFolderFileCount is added. A missing folder returns
        /// -1, which sets it apart from an empty folder's 0; a failure looking the folder up is
        /// rethrown.
        /// </summary>
        public static long GetFileCount(string folderPath, bool isRecurcive, DmsCredential dmsCredential)
        {
            var dmsDriver = GetDmsDriver(folderPath, dmsCredential);
            long count = 0;
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                VELTATIA.TRS.WCF.DMS.Domain.DmsFolder targetFolder;
                try
                {
                    targetFolder = dmsAccessProvider.GetDmsFolder(folderPath, string.Empty);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                if (targetFolder == null)
                {
                    return -1;
                }
                var folders = dmsAccessProvider.GetFolderChildren(targetFolder);
                foreach (var item in folders)
                {
                    if (item is VELTATIA.TRS.WCF.DMS.Domain.DmsFolder && isRecurcive)
                    {
                        count += GetFolderFileCount(dmsAccessProvider, item as VELTATIA.TRS.WCF.DMS.Domain.DmsFolder);
                    }
                    else if (item is VELTATIA.TRS.WCF.DMS.Domain.DmsFile)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Returns the file at fullPath in versionLabel, asking for the labelled version only when
        /// the current object's label differs.
        /// </summary>
        private static VELTATIA.TRS.WCF.DMS.Domain.DmsFile GetFileObject(BaseDmsAccessProvider dmsAccessProvider, string fullPath, string versionLabel)
        {
            VELTATIA.TRS.WCF.DMS.Domain.DmsFile dmsFile = dmsAccessProvider.GetDmsFile(fullPath, string.Empty);
            if (dmsFile == null)
            {
                return null;
            }
            else if (dmsFile.VersionLabel != versionLabel)
            {
                return dmsAccessProvider.DmsMetaRepository.FileGetFileVersionLabel(dmsFile, versionLabel);
            }
            return dmsFile;
        }

        /// <summary>
        /// Chooses the latest dotted version label with the same GetVersion ordering as
        /// DownloadDmsFileToCacheLocation. It then always reads the object again through
        /// FileGetFileVersionLabel with the chosen label before wrapping it. Null when no file
        /// exists at fullPath or the labelled lookup returns nothing.
        /// </summary>
        public static DmsFile GetFileFromFullPath(string fullPath, DmsCredential dmsCredential)
        {
            DmsFile dmsFile = null;
            var dmsDriver = GetDmsDriver(fullPath, dmsCredential);
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                var document = dmsAccessProvider.GetDmsFile(fullPath, string.Empty);
                if (document == null)
                {
                    return null;
                }
                var latestVersionLabel = document.Versions.Where(v => v.IndexOf('.') >= 0).OrderBy(v => GetVersion(v)).LastOrDefault();
                if (!string.IsNullOrEmpty(latestVersionLabel) && latestVersionLabel != document.VersionLabel)
                {
                    document.VersionLabel = latestVersionLabel;
                }
                document = dmsAccessProvider.DmsMetaRepository.FileGetFileVersionLabel(document, document.VersionLabel);
                if (document != null)
                {
                    dmsFile = new DmsFile(document, dmsDriver, dmsCredential);
                }
            }
            return dmsFile;
        }

        /// <summary>
        /// MD5 of a local file via DmsMD5, opened read-only with FileShare.Read so other readers
        /// can keep it open. Any failure, such as a missing or locked file, is logged and returns
        /// an empty string. The stream is closed in finally in every case.
        /// </summary>
        public static string GetLocalFileCheckSum(string fullPath)
        {
            FileStream fileStream = null;
            try
            {
                fileStream = File.Open(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                return new DmsMD5().GetMD5(fileStream);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to obtain the checksum of file.", ex);
                return string.Empty;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// Recursively counts every file below parrentFolder with the shared provider. An error
        /// anywhere in a subtree is logged and that subtree counts as 0, so the total reflects only
        /// the parts that could be read.
        /// </summary>
        private static long GetFolderFileCount(BaseDmsAccessProvider dmsAccessProvider, VELTATIA.TRS.WCF.DMS.Domain.DmsFolder parrentFolder)
        {
            try
            {
                long count = 0;
                var folders = dmsAccessProvider.GetFolderChildren(parrentFolder);
                foreach (var item in folders)
                {
                    if (item is VELTATIA.TRS.WCF.DMS.Domain.DmsFolder)
                    {
                        count += GetFolderFileCount(dmsAccessProvider, item as VELTATIA.TRS.WCF.DMS.Domain.DmsFolder);
                    }
                    else if (item is VELTATIA.TRS.WCF.DMS.Domain.DmsFile)
                    {
                        count++;
                    }
                }
                return count;
            }
            catch (Exception ex)
            {
                var _log = LogManager.GetLogger(typeof(DmsAccessUtil));
                _log.Error("Failed to get DMS file count.", ex);
                return 0;
            }
        }

        /// <summary>
        /// Writes the file's content to localFilePath through FileGetFileEx, passing the checksum
        /// it first reads from the repository. A null file only logs at debug level.
        /// </summary>
        private static void SaveDmsFileContentToLocal(BaseDmsAccessProvider dmsAccessProvider, string localFilePath, VELTATIA.TRS.WCF.DMS.Domain.DmsFile dmsFile)
        {
            if (dmsFile != null)
            {
                dmsAccessProvider.DmsMetaRepository.FileGetFileEx(dmsFile,
                    localFilePath,
                    dmsAccessProvider.DmsMetaRepository.FileGetChecksumNoContentype(dmsFile));
            }
            else
            {
                _log.Debug("Dms file does not exist.");
            }
        }

        /// <summary>
        /// Finds a file under parentPath by name and checksum. parentPath is normalised with
        /// FormatPathString before the lookup, and rootPath is passed through. Null when nothing
        /// matches; failures are logged and rethrown through ProcessException.
        /// </summary>
        public static DmsFile GetDmsFileByCheckSum(string parentPath, string rootPath, string fileName, string checkSum, DmsCredential credenial)
        {
            DmsFile dmsFile = null;
            var dmsDriver = GetDmsDriver(parentPath, credenial);
            try
            {
                using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, credenial))
                {
                    var document = dmsAccessProvider.GetDmsFileByCheckSum(fileName, checkSum, parentPath.FormatPathString(), rootPath);
                    if (document != null)
                    {
                        dmsFile = new DmsFile(document, dmsDriver, credenial as DmsCredential);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                throw ProcessException(ex);
            }

            return dmsFile;
        }
        #endregion DMS File

        /// <summary>
        /// volume is used both to resolve the driver and to look up the DMS volume. The object with
        /// objectId comes back as a viewer DmsFolder or DmsFile; any other kind, or no object,
        /// gives null.
        /// </summary>
        public static IDmsObject GetDmsObjectFromID(string volume, string objectId, DmsCredential dmsCredential)
        {
            IDmsObject dmsObject = null;
            var dmsDriver = GetDmsDriver(volume, dmsCredential);
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                var volume_dms = dmsAccessProvider.GetDmsVolume(volume);
                var dmsobject = dmsAccessProvider.DmsMetaRepository.VolumeGetDmsObjectFromID(volume_dms, objectId);
                if (dmsobject is VELTATIA.TRS.WCF.DMS.Domain.DmsFolder)
                {
                    VELTATIA.TRS.WCF.DMS.Domain.DmsFolder folder = dmsobject as VELTATIA.TRS.WCF.DMS.Domain.DmsFolder;
                    DmsFolder dmsFolderModel = new DmsFolder(folder, dmsDriver, dmsCredential);
                    return dmsFolderModel;
                }
                else if (dmsobject is VELTATIA.TRS.WCF.DMS.Domain.DmsFile)
                {
                    VELTATIA.TRS.WCF.DMS.Domain.DmsFile file = dmsobject as VELTATIA.TRS.WCF.DMS.Domain.DmsFile;
                    DmsFile dmsFileModel = new DmsFile(file, dmsDriver, dmsCredential);
                    return dmsFileModel;
                }
            }
            return dmsObject;
        }

        /// <summary>
        /// The driver comes from the object's DmsRepositoryName through the endpoint-to-driver map,
        /// not from a path. A null objInfo or any error returns null.
        /// </summary>
        public static List<DmsAttribute> GetObjectAttributes(DmsObjectInfo objInfo, DmsCredential dmsCredential)
        {
            List<DmsAttribute> dmsAttributes = null;

            if (objInfo != null)
            {
                try
                {
                    var dmsDriver = GetDmsDriver(objInfo, dmsCredential);
                    using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
                    {
                        dmsAttributes = dmsAccessProvider.GetObjectAttributes(objInfo);
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Cannot obtain attributes of the given Dms object", ex);
                }
            }

            return dmsAttributes;
        }

        /// <summary>
        /// Empty names are unsupported, and INPROGRESS or ECTDXPRESS are always supported. Other
        /// names are checked against the license's DmsTypeSupported list without regard to case.
        /// The driver name ending in 2013 is looked up as SHARE_POINT. If the license cannot be
        /// resolved or read, the result is false.
        /// </summary>
        public static bool IsDmsTypeSupported(string dmsDriverName)
        {
            if (string.IsNullOrEmpty(dmsDriverName)) return false;
            if (dmsDriverName == INPROGRESS || dmsDriverName == ECTDXPRESS) return true;
            // to check the dms type supported by license file
            if (dmsDriverName == "SharePoint2013")
            {
                dmsDriverName = SHARE_POINT;
            }

            try
            {
                // The license manager is resolved with a single empty-string constructor argument.
                var license = DIContainerAccess.Instance.Resolve<ILicenseManagement>(new List<object> { "" });
                return license.DmsTypeSupported.Contains(dmsDriverName, StringComparer.InvariantCultureIgnoreCase);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot check the supported features from License file.", ex);
                return false;
            }
        }

        /// <summary>
        /// Clear DMS credentials when user logout
        /// </summary>
        /// <param name="userName">Viewer User Name</param>
        public static void ClearCredentialCache(string userName)
        {
            // An empty user name is ignored. Any failure while clearing is logged and swallowed,
            // so the caller is not interrupted.
            try
            {
                if (string.IsNullOrEmpty(userName)) return;

                DmsCredentialCache.GetInstance().ClearCredentialCache(Identity.GetIdentifier(), userName);
            }
            catch (Exception error)
            {
                _log.Error("There is an error during clearing Dms credential cache.", error);
            }
        }

        /// <summary>
        /// Factory for the per-call provider. dmsDriver is matched against _listDmsDriver without
        /// regard to case, and the canonical entry picks the class; for example, 'file system'
        /// matches "File System" and yields FileSystemDmsAccessProvider, and two names share one
        /// provider class. A name that matches nothing, including null, throws "... is still not
        /// supported". dmsCredential.UserName is read first, so a null credential fails before the
        /// driver is checked.
        /// </summary>
        internal static BaseDmsAccessProvider GetDmsAccessProviderInstance(string dmsDriver, DmsCredential dmsCredential)
        {
            BaseDmsAccessProvider dmsAccessProvider = null;
            var vwrUserName = dmsCredential.UserName;

            var matchedDriverName = _listDmsDriver.FirstOrDefault(e => string.Equals(e, dmsDriver, StringComparison.InvariantCultureIgnoreCase));
            switch (matchedDriverName)
            {
                case "File System":
                    dmsAccessProvider = new FileSystemDmsAccessProvider(vwrUserName, dmsCredential);
                    break;

                case "Documentum":
                case "FirstDoc":
                    dmsAccessProvider = new DocumentumDmsAccessProvider(vwrUserName, dmsCredential);
                    break;

                case "SharePoint2013":
                    dmsAccessProvider = new SharePointDmsAccessProvider(vwrUserName, dmsCredential);
                    break;

                case "TortenexVault":
                    dmsAccessProvider = new TortenexVaultDmsAccessProvider(vwrUserName, dmsCredential);
                    break;
                case AMAZON_S3:
                    dmsAccessProvider = new AmazonS3DmsAccessProvider(vwrUserName, dmsCredential);
                    break;
                case CARA:
                    dmsAccessProvider = new CaraDmsAccessProvider(vwrUserName, dmsCredential);
                    break;
            }

            if (dmsAccessProvider == null)
            {
                throw new Exception(string.Format("{0} is still not supported", dmsDriver));
            }

            return dmsAccessProvider;
        }

        /// <summary>
        /// CreateDmsCredential
        /// </summary>
        /// <param name="dmsMappings"></param>
        /// <param name="vwrUserName"></param>
        /// <param name="isUpdateCache"></param>
        /// <returns></returns>
        public static DmsCredential CreateDmsCredentialWithCheckingCache(List<DmsMapping> dmsMappings, string vwrUserName, bool isUpdateCache = true)
        {
            //Get DMS Credential from cache
            string user = Identity.GetIdentifier();
            // The cache key is the current identity plus vwrUserName. A missing entry, or one with
            // no mappings, is replaced by a new credential holding exactly dmsMappings. Otherwise
            // the cached entry is refreshed with dmsMappings only when isUpdateCache is true, then
            // read again so the caller receives the cached instance.
            DmsCredential credential = DmsCredentialCache.GetInstance().GetDmsCredentialFromCache(user, vwrUserName);

            // update if mappings in the cache are null
            if (credential == null || credential.DmsMappings.Count == 0)
            {
                credential = new DmsCredential();
                credential.UserName = vwrUserName;
                credential.DmsMappings = dmsMappings;
                DmsCredentialCache.GetInstance().CacheDmsCredential(user, credential, vwrUserName);
            }
            else
            {
                if (isUpdateCache)
                {
                    // update the credential to the cache
                    DmsCredentialCache.GetInstance().UpdateDmsCredentialCache(user, dmsMappings, vwrUserName);
                }
                // to get again to make sure the cached is updated
                credential = DmsCredentialCache.GetInstance().GetDmsCredentialFromCache(user, vwrUserName);
            }
            return credential;
        }

        public static DmsCredential CreateDmsCredential(List<DmsMapping> dmsMappings, string vwrUserName)
        {
            // Builds a credential from the given mappings without touching the cache, unlike
            // CreateDmsCredentialWithCheckingCache.
            DmsCredential credential = new DmsCredential();
            credential.UserName = vwrUserName;
            credential.DmsMappings = dmsMappings;
            return credential;
        }

        /// <summary>
        /// Create Dms mapping for a volume
        /// </summary>
        /// <param name="dms">Dms type</param>
        /// <param name="volume">Dms volume</param>
        /// <param name="fullName">Full name of Dms volume</param>
        /// <param name="password">Password</param>
        /// <param name="isEncrypted">Whether the password is encrypted</param>
        /// <returns>Dms mapping</returns>
        public static DmsMapping CreateDmsMapping(string dms, string volume, string fullName, string password, bool isEncrypted = true)
        {
            // The mapping stores the EncryptValue that DesEncode produces from password,
            // isEncrypted and fullName. Callers that have just decoded a stored password pass
            // isEncrypted false. Domain is always empty here.
            string encryptPassword = new DesEncode(password, isEncrypted, fullName).EncryptValue;

            var vwrDmsMapping = new DmsMapping()
            {
                Dms = dms,
                Volume = volume,
                MappedUserName = fullName,
                EncryptedPassword = encryptPassword,
                Domain = string.Empty
            };

            return vwrDmsMapping;
        }

        public static DmsCredential GetDmsCredentialFromCache(string userName)
        {
            // Read-only: returns whatever the cache holds for the current identity and userName,
            // possibly null.
            return DmsCredentialCache.GetInstance().GetDmsCredentialFromCache(Identity.GetIdentifier(), userName);
        }

        /// <summary>
        /// The driver name is the DMS part that the shared meta repository's SplitFullName takes
        /// from fullPath; the volume and repository parts are discarded. Almost every method in
        /// this class calls this first to choose its provider.
        /// </summary>
        public static string GetDmsDriver(string fullPath, DmsCredential dmsCredential)
        {
            string dmsName;
            string volumeName;
            string repositoryPath;
            using (var dmsRepository = DmsMetaRepository.GetInstance().GetDmsMetaRepository(dmsCredential))
            {
                dmsRepository.SplitFullName(fullPath, out dmsName, out volumeName, out repositoryPath);
            }

            return dmsName;
        }

        /// <summary>
        /// Mapping dms name with end point. Example, DMS_1 is mapped to Documentum
        /// </summary>
        /// <param name="objInfo">Dms object whose repository name is the endpoint</param>
        /// <param name="dmsCredential">The Dms credential</param>
        /// <returns>Dms name</returns>
        public static string GetDmsDriver(DmsObjectInfo objInfo, DmsCredential dmsCredential)
        {
            string dmsDriver = string.Empty;
            using (var dmsRepository = DmsMetaRepository.GetInstance().GetDmsMetaRepository(dmsCredential))
            {
                // When the repository name is not mapped, TryGetValue yields no driver and the
                // provider lookup that follows fails.
                dmsRepository.EndPointToDriver.TryGetValue(objInfo.DmsRepositoryName, out dmsDriver);
            }
            return dmsDriver;
        }

        /// <summary>
        /// Execute query string and get the result in data table format
        /// </summary>
        /// <param name="folderPath">Dms folder path</param>
        /// <param name="queryString">Query string</param>
        /// <param name="dmsCredential">Dms credential</param>
        /// <returns>Data Table</returns>
        public static DataTable ExecuteQuery(string folderPath, string queryString, DmsCredential dmsCredential)
        {
            // Logs in to the folder's volume before running queryString. Failures are logged with
            // the query and driver, then rethrown.
            var dmsDriver = GetDmsDriver(folderPath, dmsCredential);
            DataTable dataTable = null;
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                try
                {
                    var dmsVolume = dmsAccessProvider.GetDmsVolume(folderPath);
                    dmsAccessProvider.LoginDmsVolumeWithSecurity(dmsVolume);
                    dataTable = dmsAccessProvider.ExecuteQuery(dmsVolume, queryString);
                }
                catch (Exception ex)
                {
                    _log.ErrorFormat("Failed to excute query '{0}' for Dms Driver '{1}'. Error message: {2} ", queryString, dmsDriver, ex);
                    throw ex;
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Execute query string and get the result in data table format
        /// </summary>
        /// <param name="folderPath">Dms folder path</param>
        /// <param name="queryString">Query string</param>
        /// <param name="dmsCredential">Dms credential</param>
        /// <returns>Data Table</returns>
        public static DataTable ExecuteQuery(string folderPath, string queryString, string dmsDriver, DmsCredential dmsCredential)
        {
            // Unlike the overload above, the caller names the driver and no
            // LoginDmsVolumeWithSecurity call comes before the query.
            DataTable dataTable = null;
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                try
                {
                    var dmsVolume = dmsAccessProvider.GetDmsVolume(folderPath);
                    dataTable = dmsAccessProvider.ExecuteQuery(dmsVolume, queryString);
                }
                catch (Exception ex)
                {
                    _log.ErrorFormat("Failed to excute query '{0}' for Dms Driver '{1}'. Error message: {2} ", queryString, dmsDriver, ex);
                    throw ex;
                }
            }
            return dataTable;
        }

        public static bool IsFirstDocDossier(ArchiveRepository repository)
        {
            // Exact, case-sensitive comparison of ArchiveType with a single driver literal; a null
            // repository gives false.
            if (repository != null)
            {
                return repository.ArchiveType == "FirstDoc";
            }
            return false;
        }

        /// <summary>
        /// Gets attribute value of an object
        /// </summary>
        /// <param name="attributeName">Attribute name</param>
        /// <param name="attributes">DMS object attribues</param>
        /// <returns>Value</returns>
        public static string GetObjectAttributeValue(string attributeName, List<DmsAttribute> attributes)
        {
            // The attribute name is matched without regard to case, and the first value's ToString
            // is returned. Null attributes, an empty name, no match, or a null first value all
            // give an empty string.
            var value = string.Empty;
            if (attributes != null && !string.IsNullOrEmpty(attributeName))
            {
                var attribute = attributes.FirstOrDefault(a => string.Equals(a.Name, attributeName, StringComparison.InvariantCultureIgnoreCase));
                if (attribute != null)
                {
                    if (attribute.Values != null)
                    {
                        value = attribute.Values.FirstOrDefault() != null ? attribute.Values.FirstOrDefault().ToString() : value;
                    }
                }
            }
            return value;
        }

        public static string GetFullPathByDmsProvider(VELTATIA.TRS.WCF.DMS.Domain.DmsFile dmsFile, string dmsDriver, DmsCredential dmsCredential)
        {
            // The provider is asked for the full path with the driver name and a null third
            // argument.
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                return dmsAccessProvider.GetFullPathByDmsProvider(dmsFile, dmsDriver, null);
            }
        }

        public static string ResolveSpecialCharacters(string path, string drvierName, DmsCredential dmsCredential)
        {
            // A non-empty drvierName overrides driver resolution. On any failure the original path
            // is returned unchanged, so callers always get a usable string.
            string resolvedPath = path;
            try
            {
                var dmsDriver = string.IsNullOrEmpty(drvierName) ? GetDmsDriver(path, dmsCredential) : drvierName;
                using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
                {
                    resolvedPath = dmsAccessProvider.ResolveSpecialCharacters(path);
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Failed to resolve special characters for '{0}'. Error message: {1} ", path, ex);
                resolvedPath = path;
            }
            return resolvedPath;
        }

        /// <summary>
        /// To use for read only. For any writing, please call CreateDmsMetaRepository.
        /// </summary>
        /// <param name="dmsCredential">The Dms credential</param>
        /// <returns>Dms Meta Repository</returns>
        public static IDmsMetaRepository GetDmsMetaRepository(DmsCredential dmsCredential)
        {
            // Returns the repository without disposing it; the caller owns it and should wrap it
            // in using, as the methods in this class do.
            return DmsMetaRepository.GetInstance().GetDmsMetaRepository(dmsCredential);
        }

        public static bool GetIsCasesensitive(string drivername, DmsCredential dmsCredential)
        {
            // Case sensitivity is reported by the provider for drivername.
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(drivername, dmsCredential))
            {
                return dmsAccessProvider.GetIsCasesensitive();
            }
        }

        public static void SaveDmsFileToLocal(string localFilePath, string sourcePath, string objectId, DmsCredential dmsCredential)
        {
            // Always downloads the latest dotted version (empty label) and does not check whether
            // localFilePath lies in the cache location.
            DownloadDmsFileToCacheLocation(sourcePath, localFilePath, "", objectId, dmsCredential);
        }

        public static void UploadFileToDMS(string localPath, string destinationPath, DmsCredential dmsCredential)
        {
            // A missing local file returns silently. The upload runs under the cache-location
            // credential from CreateDmsCacheLocationCredential, not dmsCredential itself. The new
            // file is created at version "1.0", checked out, then checked in from localPath with
            // no content type.
            if (!File.Exists(localPath)) return;
            var credential = CreateDmsCacheLocationCredential(dmsCredential);

            using (var fileStream = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var dmsDriver = GetDmsDriver(destinationPath, credential);
                using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, credential))
                {
                    var destVolume = dmsAccessProvider.GetDmsVolume(destinationPath);
                    var destRepoPath = string.Empty;
                    var fileName = Path.GetFileName(destinationPath);
                    VELTATIA.TRS.WCF.DMS.Domain.DmsFile destFile = null;
                    string strDummy;
                    // SplitFullName reassigns dmsDriver and yields the repository-relative path;
                    // only its directory part is used as the folder to ensure.
                    dmsAccessProvider.DmsMetaRepository.SplitFullName(destinationPath, out dmsDriver, out strDummy, out destRepoPath);
                    VELTATIA.TRS.WCF.DMS.Domain.DmsFolder destFolder = null;

                    // create directory if neccessary
                    destRepoPath = Path.GetDirectoryName(destRepoPath);
                    try
                    {
                        // A failure creating the folder is swallowed, and the existing folder is
                        // looked up instead with the cache credential.
                        destFolder = dmsAccessProvider.DmsMetaRepository.VolumeCreateFolder(destVolume, destRepoPath, string.Empty);
                    }
                    catch
                    {
                        destFolder = GetInformationDmsFolderDomain(destRepoPath, credential);
                    }
                    destFile = dmsAccessProvider.DmsMetaRepository.FolderCreateFile(destFolder, fileName, null, string.Empty, "1.0");
                    dmsAccessProvider.DmsMetaRepository.FileCheckOut(destFile);
                    CheckInFileToDestination(dmsAccessProvider, localPath, destFile, null, NextVersion.Same);
                }
                fileStream?.Close();
            }
        }

        /// <summary>
        /// Builds the credential used for writes to the cache location. With no SystemUserName app
        /// setting, exeCredential is returned as it is. An empty cache location, or one with fewer
        /// than two backslash-separated parts, returns null; 'DMS\Vol\Cache' splits into three
        /// parts and passes. The location is then split into DMS and volume, and only the system
        /// user's first mapping for that pair is kept.
        /// </summary>
        public static DmsCredential CreateDmsCacheLocationCredential(DmsCredential exeCredential)
        {
            string dms, volume;
            DmsCredential cacheCredential = new DmsCredential();
            var systemAccount = ViewerAppSettings.Configuration?.AppSettings.Settings?["SystemUserName"]?.Value;
            if (string.IsNullOrEmpty(systemAccount)) return exeCredential;
            dms = "";
            volume = "";
            string cacheFolderLocation = CacheConfiguration.Instance.GetCacheLocation();
            if (string.IsNullOrEmpty(cacheFolderLocation) || cacheFolderLocation.Split('\\').Count() < 2) return null;
            using (var dmsRepository = DmsMetaRepository.GetInstance().GetDmsMetaRepository(exeCredential))
            {
                dmsRepository.SplitFullName(cacheFolderLocation, out dms, out volume, out var p);
            }
            var user = DIContainerAccess.Instance.ResolveFunc<IUserManagementService, TrsVwrUser>(e => e.GetUserByName(systemAccount));
            // Going through CreateDmsCredential can also create or refresh the system user's entry
            // in the credential cache under the current identity.
            var vwrCacheCredential = CreateDmsCredential(user);
            var systemDmsMapping = vwrCacheCredential?.DmsMappings?.FirstOrDefault(w => w.Volume == volume && w.Dms == dms);
            if (systemDmsMapping != null)
            {
                cacheCredential.DmsMappings = new List<DmsMapping>();
                cacheCredential.DmsMappings.Add(systemDmsMapping);
            }
            // UserName is the system user's even when no mapping matched, in which case no mapping
            // list is assigned.
            cacheCredential.UserName = vwrCacheCredential?.UserName;
            return cacheCredential;
            
        }

        public static List<DocumentInfomation> GetDmsVersions(string fullPath, IDmsMetaRepository dmsMetaRepository, string objectId = "")
        {
            List<DocumentInfomation> dmsVersions = new List<DocumentInfomation>();

            try
            {
                // Uses the repository's LoggedOnUser as the credential for the version-history
                // lookup; errors are logged and rethrown.
                dmsVersions = GetDocumentInformationList(dmsMetaRepository.LoggedOnUser, fullPath, objectId);
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to get dms versions with full path: '{fullPath}' and ObjectId: '{objectId}'.", ex);
                throw ex;
            }

            return dmsVersions;
        }

        public static List<Property> GetDmsProperties(string fullPath, IDmsMetaRepository dmsMetaRepository, string objectId = "")
        {
            List<Property> dmsProperties = new List<Property>();

            try
            {
                // Uses the repository's LoggedOnUser as the credential for the property lookup;
                // errors are logged and rethrown.
                dmsProperties = GetFileProperties(dmsMetaRepository.LoggedOnUser, fullPath, objectId);
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to get dms properties with full path: '{fullPath}' and ObjectId: '{objectId}'.", ex);
                throw ex;
            }

            return dmsProperties;
        }

        /// <summary>
        /// Collects the DMS mappings of every group the user belongs to, skipping groups whose
        /// Status has bit 256 set. Each stored password is decoded with the group name and
        /// re-encoded by CreateDmsMapping with the mapped user name. A missing user group business
        /// or user group gives an empty list, as does any error.
        /// </summary>
        public static List<DmsMapping> GetDmsMappingOfGroupsByUserKey(long userKey)
        {
            try
            {
                var dmsMapping = new List<DmsMapping>();
                var _userGroupBusiness = CreateUserGroupBusiness();
                if (_userGroupBusiness != null)
                {
                    var _userGroup = _userGroupBusiness.GetUserGroup(userKey);
                    if (_userGroup != null)
                    {
                        foreach (var group in _userGroupBusiness.GetGroupofUser(userKey))
                        {
                            if (group != null && ((group.Status & 256) > 0))
                            {
                                continue;
                            }
                            var listUserMappings = DIContainerAccess.Instance.ResolveFunc<IUserManagementService, List<UserMapping>>(e => e.GetUserMappings(group.ID));
                            foreach (UserMapping userMap in listUserMappings)
                            {
                                string userName = group.Name;
                                var decryptPassword = new DesEncode(userMap.DataModel.EncryptedPassword, true, userName).DecryptValue;
                                var temDMSMapping = CreateDmsMapping(userMap.DataModel.Dms, userMap.DataModel.Volume, userMap.DataModel.MappedUserName, decryptPassword, false);
                                dmsMapping.Add(temDMSMapping);
                            }
                        }
                    }
                }
                return dmsMapping;
            }
            catch (Exception ex)
            {
                _log.Error("GetDmsMappingOfGroupsByUserKey", ex);
                // return empty dms mapping for authenticating
                return new List<DmsMapping>();
            }
        }

        private static IUserGroupBusiness CreateUserGroupBusiness(bool isTransaction = false)
        {
            // The DB access is resolved with the isTransaction flag and then passed as the
            // constructor argument of the business object.
            var _userGroupDBAccess = DIContainerAccess.Instance.Resolve<IUserGroupDBAccess>(new List<object> { isTransaction });
            IUserGroupBusiness _userGroupBusiness = DIContainerAccess.Instance.Resolve<IUserGroupBusiness>(new List<object> { _userGroupDBAccess });
            return _userGroupBusiness;
        }

        /// <summary>
        /// Resolved lazily from IAuthenticationService on the first read, then kept in a static
        /// field, so every later caller in the process sees that user. If the service's user is not
        /// a TrsVwrUser, the value stays null and the lookup is repeated on the next read.
        /// </summary>
        public static TrsVwrUser CurrentUser
        {
            get
            {
                if (_currentUser == null)
                {
                    var authenticationService = DIContainerAccess.Instance.Resolve<IAuthenticationService>();
                    _currentUser = authenticationService.User as TrsVwrUser;
                }
                return _currentUser;
            }
        }

        /// <summary>
        /// Built once from CurrentUser via CreateDmsCredential; later reads return that same
        /// instance without consulting the cache again.
        /// </summary>
        public static DmsCredential DmsCredential
        {
            get
            {
                if (_dmsCredential == null)
                {
                    _dmsCredential = CreateDmsCredential(CurrentUser);
                }
                return _dmsCredential;
            }
        }

        /// <summary>
        /// Has three outcomes. A user carrying DmsMappings goes through
        /// CreateDmsCredentialWithCheckingCache, which also refreshes the cache. A user without
        /// them gets the cached credential when it has mappings. Otherwise the user's mappings are
        /// loaded from the user management service and combined with group mappings.
        /// </summary>
        public static DmsCredential CreateDmsCredential(TrsVwrUser user)
        {
            var password = string.Empty;
            var credentails = GetDmsCredentialFromCache(user.Name);

            // create Dms credential
            List<DmsMapping> userMappings = new List<DmsMapping>();
            if (user.DmsMappings != null && user.DmsMappings.Count > 0)
            {
                credentails = CreateDmsCredentialWithCheckingCache(user.DmsMappings, user.Name);
                _log.Info("Create Dms Credential for " + user?.Name + " by CreateDmsCredentialWithCheckingCache.");
            }
            else
            {
                // Load Credentail from SQL if the cache credentail is NULL
                if (credentails == null || credentails != null && !(credentails.DmsMappings.Count > 0))
                {
                    List<UserMapping> userMapping = DIContainerAccess.Instance.ResolveFunc<IUserManagementService, List<UserMapping>>(e => e.GetUserMappings(user.ID));
                    credentails = CreateDmsCredential(userMapping, user);
                    _log.Info("Create Dms Credential for " + user?.Name + " by CreateDmsCredential.");
                }
            }

            return credentails;
        }

        /// <summary>
        /// Each stored password is decoded with the user's Name for a Windows AD user and with
        /// FullName otherwise, then re-encoded by CreateDmsMapping. Group mappings from
        /// GetDmsMappingOfGroupsByUserKey are appended after the user's own, and the combined list
        /// goes into the cache under the user's Name.
        /// </summary>
        public static DmsCredential CreateDmsCredential(List<UserMapping> userMappings, TrsVwrUser user)
        {
            DmsMapping dmsMapping = new DmsMapping();
            List<DmsMapping> dmsMappings = new List<DmsMapping>();
            if (userMappings != null && userMappings.Count > 0)
            {
                foreach (var uMap in userMappings)
                {
                    var userName = user.UserType == UserType.WindowAdUser ? user.Name : user.FullName;
                    var decryptPassword = new DesEncode(uMap.DataModel.EncryptedPassword, true, userName).DecryptValue;
                    dmsMapping = CreateDmsMapping(uMap.DataModel.Dms, uMap.DataModel.Volume, uMap.DataModel.MappedUserName, decryptPassword, false);
                    dmsMappings.Add(dmsMapping);
                }
            }

            // check if group mapping available.
            var groupMappingList = GetDmsMappingOfGroupsByUserKey(user.ID);
            if (groupMappingList != null && groupMappingList.Count > 0)
            {
                dmsMappings.AddRange(groupMappingList);
            }

            // to prevent userName is null, change to use TrsVwrUser user
            return CreateDmsCredentialWithCheckingCache(dmsMappings, user.Name);
        }

        /// <summary>
        /// Maps contentType to a DOS extension through the volume of fullPath and lower-cases it;
        /// empty when no volume is found.
        /// </summary>
        public static string GetDosExtension(string fullPath, string contentType, DmsCredential dmsCredential)
        {
            string extension = string.Empty;
            var dmsDriver = GetDmsDriver(fullPath, dmsCredential);
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                var dmsVolume = dmsAccessProvider.GetDmsVolume(fullPath);
                if (dmsVolume != null)
                {
                    extension = dmsAccessProvider.VolumeContentType2DosExt(dmsVolume, contentType);
                    extension = extension.ToLower();
                }
            }
            return extension;
        }

        /// <summary>
        /// Latest modification time of the PDFs directly in dossierFolder and in its immediate
        /// subfolders, converted with GetLocalDateTime; the '.pdf' suffix match ignores case.
        /// DateTime.Now is returned when the folder is null, holds no PDFs, or an error occurs.
        /// </summary>
        public static DateTime GetEStarECopyModifiedDate(ArchiveRepository repository, Dossier dossier, DmsFolder dossierFolder)
        {
            DateTime dateTime = DateTime.Now;
            try
            {
                var pdfDossierPath = repository.ArchivePath.TrimEnd('\\') + "\\" + dossier.Name;
                if (dossierFolder != null)
                {
                    var files = dossierFolder.ChildFiles.Where(f => f.Name.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                             .Concat(dossierFolder.ChildFolders.SelectMany(subFolder => subFolder.ChildFiles)
                                       .Where(f => f.Name.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))).ToList();
                    if (files != null && files.Count > 0)
                    {

                        // Picks the first file whose ModifiedDateTime equals the overall maximum.
                        var maxModifiedDate = files.FirstOrDefault(i => i.ModifiedDateTime == files.Max(item => item.ModifiedDateTime));

                        if (maxModifiedDate != null) dateTime = maxModifiedDate.ModifiedDateTime.GetLocalDateTime();
                    }
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("There is an error during getting DMS folder information nonEctd for '{0}' dossier. {1}", dossier.Name, ex);
            }
            return dateTime;
        }

        /// <summary>
        /// Checks if the DMS system supports version control features.
        /// </summary>
        /// <param name="driver">The driver name of the DMS system.</param>
        /// <param name="dmsCredential">The DMS credential object for accessing the DMS system.</param>
        /// <returns>True if the DMS supports version control features, false otherwise.</returns>
        public static bool CanSupportVersion(string driver, DmsCredential dmsCredential)
        {
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(driver, dmsCredential))
            {
                // Version support is decided by the repository for this provider's client
                // endpoint.
                return dmsAccessProvider.DmsMetaRepository.CanSupportVersion(dmsAccessProvider.GetClientEndPoint());
            }
        }
        
        public static string VolumeDownloadFolder(VELTATIA.TRS.WCF.DMS.Domain.DmsVolume volume, string folderPath, DmsCredential dmsCredential, string dmsDriver)
        {
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                // Delegates the folder download to the repository of the provider for dmsDriver
                // and returns its string result.
                return dmsAccessProvider.DmsMetaRepository.VolumeDownloadFolder(volume, folderPath);
            }
        }
        
        public static VELTATIA.TRS.WCF.DMS.Domain.DmsVolume GetDmsVolume(string fullPath, DmsCredential dmsCredential, string dmsDriver)
        {
            using (var dmsAccessProvider = GetDmsAccessProviderInstance(dmsDriver, dmsCredential))
            {
                // Volume lookup through the provider for the named driver; the driver is not
                // resolved from fullPath here.
                return dmsAccessProvider.GetDmsVolume(fullPath);
            }
        }

        /// <summary>
        /// Splits fullPath into DMS name, volume name and repository path, in that tuple order,
        /// using the same SplitFullName as GetDmsDriver.
        /// </summary>
        public static (string, string, string) GetDmsParts(string fullPath, DmsCredential dmsCredential)
        {
            string dmsName;
            string volumeName;
            string repositoryPath;
            
            using (var dmsRepository = DmsMetaRepository.GetInstance().GetDmsMetaRepository(dmsCredential))
            {
                dmsRepository.SplitFullName(fullPath, out dmsName, out volumeName, out repositoryPath);
            }
           
            return (dmsName, volumeName, repositoryPath);
        }
    }
}
