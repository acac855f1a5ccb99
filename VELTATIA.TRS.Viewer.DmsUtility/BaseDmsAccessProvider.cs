/*
 * Gives the viewer a DMS access layer that turns full paths into volumes, folders and files
 * through a meta repository, while subclasses supply the path mapping, client endpoint, volume
 * typing and query execution. Every repository call goes through the DmsMetaRepository property,
 * which asks a singleton for a repository bound to the current credential. That credential is the
 * one passed to the constructor or, if none was passed, one taken from a credential cache by cache
 * ID. Path lookups split a full path into host, volume and relative path, fetch the volume with
 * its root folder filled in, then resolve the folder or file by relative path, object ID or
 * version label. Folder listings are filtered and sorted before they are returned, and most
 * failures are logged and rethrown, with file misses raised as "FileNotFound|" exceptions.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System.Data;
using VELTATIA.TRS.Common.Win.IO;
using System.Configuration;
using DmsVolume = VELTATIA.TRS.WCF.DMS.Domain.DmsVolume;
using Directory = System.IO.Directory;

namespace VELTATIA.TRS.Viewer.DmsUtility
{
    internal abstract class BaseDmsAccessProvider : IDisposable
    {   
        protected const string DEFAULTVOLUMEPATHCONFIG = "DefaultVolumePath";

        protected log4net.ILog _log = log4net.LogManager.GetLogger(typeof(BaseDmsAccessProvider));
        private string _FDView = string.Empty;
        /// <summary>
        /// Credential given at construction; when it is null, the DmsCredential property falls back
        /// to the credential cache, keyed by _cacheID.
        /// </summary>
        DmsCredential _dmsCredential = null;
        string _cacheID = string.Empty;
        public BaseDmsAccessProvider(string cacheID, DmsCredential dmsCredential)
        {
            _dmsCredential = dmsCredential;
            _cacheID = cacheID;
        }

        /// <summary>
        /// Maps a caller's path to the path the repository understands; GetDmsVolume and
        /// GetDmsVolumeName apply it before splitting, but GetRelativePath does not.
        /// </summary>
        protected abstract string GetRealFullPath(string fullPath);
        internal abstract DmsVolumeType GetVolumeType(WCF.DMS.Domain.DmsVolume dmsVolume);
        internal abstract string GetArchiveType(DmsVolumeType volumeType);
        /// <summary>
        /// The endpoint passed to every repository call that splits a path, lists volumes or looks
        /// a volume up, so it decides how host, volume and relative path are parsed.
        /// </summary>
        internal abstract string GetClientEndPoint();
        internal abstract DataTable ExecuteQuery(WCF.DMS.Domain.DmsVolume dmsVolume, string queryString); 

        #region Properties

        private String CacheID
        {
            get
            {
                return  !String.IsNullOrEmpty(_cacheID) ? _cacheID : String.Empty;
            }
        }

        /// <summary>
        /// Resolves the mapped path to a volume name and fetches that volume with its RootFolder
        /// set, which GetDmsFolder relies on to answer root paths without another call.
        /// </summary>
        internal virtual WCF.DMS.Domain.DmsVolume GetDmsVolume(string fullPath)
        {
            WCF.DMS.Domain.DmsVolume volume = null;
            try
            {
                fullPath = GetRealFullPath(fullPath);
                string hostName, volumeName, relativePath;
                DmsMetaRepository.SplitFullName(GetClientEndPoint(), fullPath, out hostName, out volumeName, out relativePath);
                volume = GetDmsVolumeByVolumeName(volumeName);

            }
            catch (Exception ex)
            {
                // Volume is assigned only by the last statement in the try block, so any failure
                // leaves it null and the exception is always rethrown.
                if (volume == null)
                {                    
                    throw ex;
                }
            }

            // A lookup that returns no volume becomes an exception carrying the mapped path, so
            // callers never receive null.
            if (volume == null)
            {
                throw new Exception(String.Format("Volume not found for path {0}", fullPath));
            }

            return volume;
        }

        /// <summary>
        /// Unlike GetDmsVolume this only splits the path and does not query the repository, so it
        /// succeeds for a volume name that does not exist; only an empty name is rejected.
        /// </summary>
        internal virtual string GetDmsVolumeName(string fullPath)
        {
            string volume = null;
            try
            {   
                fullPath = GetRealFullPath(fullPath);
                string hostName, volumeName, relativePath;
                DmsMetaRepository.SplitFullName(GetClientEndPoint(), fullPath, out hostName, out volumeName, out relativePath);
                volume = volumeName;                
            }
            catch (Exception ex)
            {
                this._log.Error(ex);
                throw;
            }

            if(String.IsNullOrEmpty(volume))
            {
                throw new Exception(String.Format("Volume not found for path {0}", fullPath));
            }

            return volume;
        }

        /// <summary>
        /// Fetched from the singleton on every access using the credential resolved at that moment,
        /// so each call uses whatever credential DmsCredential currently yields.
        /// </summary>
        internal IDmsMetaRepository DmsMetaRepository
        {
            get
            {
                return VELTATIA.TRS.Viewer.DmsUtility.DmsMetaRepository.GetInstance().GetDmsMetaRepository( DmsCredential );
            }
        }

        protected DmsCredential DmsCredential
        {
            get
            {   
                // The constructor's credential wins when present; otherwise the cache is
                // consulted.
                DmsCredential dmsCredential = _dmsCredential;
                if (dmsCredential == null)
                {
                    string dmsCredentialKey = (_dmsCredential != null) ? _dmsCredential.UserName : String.Empty;
                    // This branch is reached only when no credential was given, so the key
                    // computed above is the empty string and the lookup depends on CacheID.
                    DmsCredential cachedDmsCredential = DmsCredentialCache.GetInstance().GetDmsCredentialFromCache( CacheID, dmsCredentialKey );                    
                    // A cached credential with no DMS mappings is ignored, so the property returns
                    // null in that case as well as on a cache miss.
                    if (cachedDmsCredential != null && cachedDmsCredential.DmsMappings.Count > 0)
                    {                        
                       dmsCredential = cachedDmsCredential;
                    }
                }
                else
                {
                    dmsCredential = _dmsCredential;
                }
                return dmsCredential;                
            }
        }
        #endregion

      
        /// <summary>
        /// Every volume handed out by this class has its RootFolder filled in here; GetVolumes and
        /// GetRootPath fill it in themselves.
        /// </summary>
        protected virtual WCF.DMS.Domain.DmsVolume GetDmsVolumeByVolumeName(string volumeName)
        {
            string clientEndPoint = GetClientEndPoint();
            WCF.DMS.Domain.DmsVolume volume = this.DmsMetaRepository.GetVolume(clientEndPoint, volumeName);
            volume.RootFolder = this.DmsMetaRepository.VolumeGetRootFolder(volume);
            return volume;
        }


        /// <summary>
        /// Logs in with the given user name and password and reports success from the volume's
        /// IsLoggedOn flag; any exception is logged and yields false.
        /// </summary>
        internal bool LoginDmsVolumeWithoutSecurity(WCF.DMS.Domain.DmsVolume dmsVolume, string fullName, string password)
        {
            bool result = false;
            try
            {
                DmsMetaRepository.VolumeLogin(dmsVolume, fullName, password);
                result = dmsVolume.IsLoggedOn;
            }
            catch (Exception exep)
            {
                _log.Error("Failed to login to DmsVolume", exep);
            }
            return result;
        }

        internal  bool LoginDmsVolumeWithSecurity(WCF.DMS.Domain.DmsVolume dmsVolume)
        {
            bool result = false;
            try
            {
                // A non-negative logon handle counts as success and a negative one as failure.
                int logonHandle = this.DmsMetaRepository.VolumeTryLogin(DmsCredential, dmsVolume, null );
                
                result = (logonHandle >= 0);
                if (result == true)
                {
                    // The log lines read the first DMS mapping, so a null credential or one
                    // without mappings throws here; since result is set first, the catch logs it
                    // and the computed result is still returned.
                    _log.Info("logged to DmsVolume (Dms: " + DmsCredential.DmsMappings[0].Dms + ", Volume:" + DmsCredential.DmsMappings[0].Volume + ", Username: " + DmsCredential.DmsMappings[0].MappedUserName );
                }
                else
                {
                    _log.Info("cannot logged to DmsVolume (Dms: " + DmsCredential.DmsMappings[0].Dms + ", Volume:" + DmsCredential.DmsMappings[0].Volume + ", Username: " + DmsCredential.DmsMappings[0].MappedUserName );                    
                }
            }
            catch (Exception exep)
            {
                _log.Error("Failed to login to DmsVolume", exep);
            }
            return result;
        }

        /// <summary>
        /// Converts repository volumes into viewer DmsVolume objects holding only the name and root
        /// folder path; an empty or null volume list yields an empty list and an info log.
        /// </summary>
        internal virtual List<VELTATIA.TRS.Viewer.DmsUtility.DmsVolume> GetVolumes(string dmsDriver)
        {          
            string clientEndPoint = GetClientEndPoint();
            List<VELTATIA.TRS.Viewer.DmsUtility.DmsVolume> volumes = new List<VELTATIA.TRS.Viewer.DmsUtility.DmsVolume>();
            
            List<VELTATIA.TRS.WCF.DMS.Domain.DmsVolume> dmsVolumes = null;
            try
            {                
               dmsVolumes = this.DmsMetaRepository.Volumes(clientEndPoint).ToList<VELTATIA.TRS.WCF.DMS.Domain.DmsVolume>();
            
                if (dmsVolumes != null && dmsVolumes.Count > 0)
                {
                    foreach (WCF.DMS.Domain.DmsVolume dmsVolume in dmsVolumes)
                    {
                        dmsVolume.RootFolder = this.DmsMetaRepository.VolumeGetRootFolder(dmsVolume);
                        VELTATIA.TRS.Viewer.DmsUtility.DmsVolume vol = new VELTATIA.TRS.Viewer.DmsUtility.DmsVolume();
                        vol.Name = dmsVolume.Name;
                        // A volume without a root folder gets an empty root path instead of null.
                        vol.RootFolderPath = (dmsVolume.RootFolder!=null) ? dmsVolume.RootFolder.FullPath : string.Empty;
                        volumes.Add(vol);

                        this._log.Info(string.Format("Accessed to the volume {0} on the DMS driver {1} .", dmsVolume, dmsDriver));
                    }
                }
                else
                {
                    this._log.Info(string.Format("Cannot access to the DMS driver {0} .", dmsDriver));
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from a single volume's root folder lookup, discards
                // the partial list and is wrapped with the driver name.
                throw new Exception(string.Format("Fail to Get Volumes on the DMS driver {0}", dmsDriver), ex);
            }
           
            return volumes;
        }

        /// <summary>
        /// True when the path resolves to a folder and false when the lookup returns null;
        /// resolution errors are logged and rethrown rather than reported as false.
        /// </summary>
        internal virtual bool IsPathAccessible(string fullPath)
        {
            WCF.DMS.Domain.DmsFolder dmsFolder = null;
            try
            {
                dmsFolder = GetDmsFolder(fullPath);

            }
            catch (Exception exp)
            {
                this._log.Error(@"Failde to check path accessible by path: " + fullPath, exp);
                throw exp;
            }
            return (dmsFolder != null);

        }     

        internal virtual WCF.DMS.Domain.DmsFolder GetDmsFolder(WCF.DMS.Domain.DmsVolume dmsVolume, string relativeFolderPath)
        {
            WCF.DMS.Domain.DmsFolder dmsFolder = null;
            try
            {           
                dmsFolder =  this.DmsMetaRepository.VolumeGetDmsFolder(dmsVolume, relativeFolderPath);                
                return dmsFolder;
            }
            catch (Exception exp)
            {
                this._log.Error(string.Format("Failed to get DMS folder from relative path:{0}.", relativeFolderPath), exp);
                throw exp;
            }
        }            

        /// <summary>
        /// Returns the repository's sub-folders sorted by SortListDmsFolder; a null or empty result
        /// is returned unchanged.
        /// </summary>
        internal virtual IList<WCF.DMS.Domain.DmsFolder> GetDmsFolders(WCF.DMS.Domain.DmsFolder dmsFolder)
        {
            IList<WCF.DMS.Domain.DmsFolder> subFolders = new List<WCF.DMS.Domain.DmsFolder>();

            try
            {
                subFolders = this.DmsMetaRepository.FolderGetFolders(dmsFolder);
                if (subFolders != null && subFolders.Count > 0)
                {                   
                    subFolders = SortListDmsFolder(subFolders);
                }
            }
            catch (Exception exp)
            {
                this._log.Error(string.Format("Failed to get dmsFolder of:{0}.", dmsFolder.Name), exp);
                throw exp;
            }

            return subFolders;
        }

        /// <summary>
        /// Resolves the volume for an archived location and reloads its root folder before
        /// returning that folder's full path.
        /// </summary>
        internal virtual string GetRootPath(string archivedLocation)
        {
            WCF.DMS.Domain.DmsVolume dmsVolne = GetDmsVolume(archivedLocation);
            dmsVolne.RootFolder = this.DmsMetaRepository.VolumeGetRootFolder(dmsVolne);
            return dmsVolne.RootFolder.FullPath;
        }


        /// <summary>
        /// When dmsObjId is given, the folder is looked up by ID instead of by relative path; an
        /// object that is not a folder comes back as null because of the as cast.
        /// </summary>
        internal virtual WCF.DMS.Domain.DmsFolder GetDmsFolder(string fullPath, string dmsObjId = "" )
        {
            try
            {

                WCF.DMS.Domain.DmsVolume volume = GetDmsVolume(fullPath);

                string relativePath = GetRelativePath(fullPath);

                // An empty or one-character relative path, for example "\", is treated as the
                // volume root and answered from the RootFolder that GetDmsVolume loaded.
                if (string.IsNullOrEmpty(relativePath) || relativePath.Length == 1)
                {
                    return volume.RootFolder;
                }

                if (!string.IsNullOrEmpty(dmsObjId))
                {                    
                    return this.DmsMetaRepository.VolumeGetDmsObjectFromID(volume, dmsObjId) as WCF.DMS.Domain.DmsFolder;
                }

                return GetDmsFolder(volume, relativePath);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        internal virtual string GetNativeUrlRepository(WCF.DMS.Domain.DmsFile dmsFile)
        {
            string url = "";
            try
            {
                url = this.DmsMetaRepository.GetNativeUrlRepository(DmsCredential ,dmsFile);
                return url;
            }
            catch (Exception exp)
            {
                throw exp; 
            }

        }

        /// <summary>
        /// Prefers the parent object's InitialID; without a parent it falls back to the file path
        /// up to its last backslash, so "\\vol\\a\\b.txt" gives "\\vol\\a".
        /// </summary>
        internal virtual string GetParentInitialID(WCF.DMS.Domain.DmsFile dmsFile)
        {
            DmsObject dmsObjParent = null;
            string parentInitialID = string.Empty;
            try
            {
                dmsObjParent = this.DmsMetaRepository.ObjectGetParent(dmsFile);
                // When FullPath contains no backslash, LastIndexOf returns -1 and Substring
                // throws, which the catch rethrows.
                parentInitialID = dmsObjParent != null ? dmsObjParent.InitialID : dmsFile.FullPath.Substring(0, dmsFile.FullPath.LastIndexOf("\\"));
            }
            catch (Exception exp)
            {
                throw exp;
            }
            return parentInitialID;
        }        

        /// <summary>
        /// Sorts by name ignoring case, then re-sorts with OrdinalStringComparer; OrderBy is
        /// stable, so names the second comparer treats as equal keep the case-insensitive order.
        /// </summary>
        protected IList<WCF.DMS.Domain.DmsFolder> SortListDmsFolder(IList<WCF.DMS.Domain.DmsFolder> subFolders)
        {       
            OrdinalStringComparer sort = new OrdinalStringComparer();
            
            subFolders = subFolders.OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase).ToList();           

            return subFolders.OrderBy(f => f.Name, sort).ToList();
        }

        /// <summary>
        /// An empty content type defaults to the extension without its dot, so
        /// "\\vol\\doc\\report.pdf" asks for content type "pdf".
        /// </summary>
        internal virtual WCF.DMS.Domain.DmsFile GetDmsFile(string fullPath, string contenType = "")
        {
            try
            {
        
                if (String.IsNullOrEmpty(contenType))
                {
                    contenType = System.IO.Path.GetExtension(fullPath).Replace(".", "");
                }

                WCF.DMS.Domain.DmsVolume volume = GetDmsVolume(fullPath);

                string relativePath = GetRelativePath(fullPath);

                // The relative path is normalised and forward slashes are turned into backslashes
                // before lookup, so "a/./b.pdf" style input reaches the repository in backslash
                // form.
                relativePath = VELTATIA.TRS.Common.Win.IO.Path.ResolveRelativePaths(relativePath).Replace(@"/", @"\");

                return GetDmsFile(volume, relativePath, contenType);
            }
            catch (ConfigurationException ex)
            {
                _log.ErrorFormat("File is not found by full path {0} and objectId {1}. Error message: {2} ", fullPath, ex);
                // Every failure, including a missing volume, is rethrown as a plain exception
                // whose message is "FileNotFound|" followed by the full path.
                throw new Exception("FileNotFound|" + fullPath);
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("File is not found by full path {0}. Error message: {1} ", fullPath, ex);
                throw new Exception("FileNotFound|" + fullPath);
            }
        }

        /// <summary>
        /// Tries the path as given and, when nothing is found, tries again with the extension
        /// removed: "\\a\\b.pdf" is retried as "\\a\\b" with the same content type.
        /// </summary>
        internal virtual WCF.DMS.Domain.DmsFile GetDmsFile(WCF.DMS.Domain.DmsVolume dmsVolume, string relativePath, string contenType = "", bool multiContentType = false)
        {
            WCF.DMS.Domain.DmsFile dmsFile = null;
            try
            {   

                dmsFile = this.DmsMetaRepository.VolumeGetDmsFileFromPath(dmsVolume, relativePath, contenType);
                if (dmsFile == null)
                {
                    relativePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(relativePath),
                        System.IO.Path.GetFileNameWithoutExtension(relativePath));
                    dmsFile = this.DmsMetaRepository.VolumeGetDmsFileFromPath(dmsVolume, relativePath, contenType);
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Dms file is not found by relative path: {0}; content type {1}. Error message: {2}", relativePath, contenType, ex);

                // With multiContentType set, a failure on a volume whose name does not contain
                // "Electronic" is only logged and null is returned, so a caller can try another
                // content type; otherwise it becomes a "FileNotFound|" exception.
                if (!multiContentType || dmsVolume.Name.Contains(DmsVolumeType.Electronic.ToString()))
                {
                    throw new Exception("FileNotFound|" + relativePath);
                }
            }
            if (dmsFile == null)
            {
                _log.InfoFormat("File is not found by path: {0}; conten type: {1}", relativePath, contenType);

                // Same rule for a lookup that returned null; the path in the message may be the
                // one with its extension removed.
                if (!multiContentType || dmsVolume.Name.Contains(DmsVolumeType.Electronic.ToString()))
                {
                    throw new Exception("FileNotFound|" + relativePath);
                }
            }
            return dmsFile;
        }

        /// <summary>
        /// A missing object is logged at info level and returned as null; only repository
        /// exceptions are rethrown.
        /// </summary>
        internal virtual DmsObject GetDmsObject(WCF.DMS.Domain.DmsVolume dmsVolume, string objectId)
        {
            DmsObject dmsObject = null;

            try
            {
                dmsObject = this.DmsMetaRepository.VolumeGetDmsObjectFromID(dmsVolume, objectId);
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("DmsOject is not found by objectId {0}. Error message: {1}", objectId, ex);
                throw ex;
            }
            if (dmsObject == null)
            {
                _log.InfoFormat("DmsOject is not found by objectId {0}. Error message: {1}", objectId);

            }
            return dmsObject;
        }


        /// <summary>
        /// Looks the file up by object ID on the volume of fullPath; with an empty objectId, or
        /// when the object is not a file, it logs and returns null without any path lookup.
        /// </summary>
        internal virtual WCF.DMS.Domain.DmsFile GetDmsFileWithObjectId(string fullPath, string objectId)
        {
            try
            {
                WCF.DMS.Domain.DmsVolume volume = GetDmsVolume(fullPath);

                WCF.DMS.Domain.DmsFile dmsFile = null;
                                
                if (!string.IsNullOrEmpty(objectId))
                {
                    DmsObject dmsObj = this.GetDmsObject(volume, objectId);
                    if (dmsObj is WCF.DMS.Domain.DmsFile)
                    {
                        dmsFile = dmsObj as WCF.DMS.Domain.DmsFile;
                    }
                }

                if (dmsFile == null)
                {
                    _log.InfoFormat("File is not found by full path {0} and objectId {1}", fullPath, objectId);
                }
        
                return dmsFile;
            }
            catch (ConfigurationException ex)
            {
                _log.ErrorFormat("File is not found by full path {0} and objectId {1}. Error message: {2} ", fullPath, objectId, ex);
                throw ex;
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("File is not found by full path {0} and objectId {1}. Error message: {2} ", fullPath, objectId, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Fetches the object by ID and, when its version label differs from the requested one,
        /// asks the repository for the version with that label; an object that is not a file yields
        /// null.
        /// </summary>
        internal virtual WCF.DMS.Domain.DmsFile GetDmsFile(string fullPath, string versionLabel, string objectId)
        {
            WCF.DMS.Domain.DmsFile dmsFile = null;
            try
            {
                WCF.DMS.Domain.DmsVolume volume = GetDmsVolume(fullPath);

                DmsObject dmsObj = this.GetDmsObject(volume, objectId);
                if (dmsObj is WCF.DMS.Domain.DmsFile)
                {
                    dmsFile = dmsObj as WCF.DMS.Domain.DmsFile;

                    if (dmsFile.VersionLabel != versionLabel)
                    {
                        dmsFile = this.DmsMetaRepository.FileGetFileVersionLabel(dmsFile, versionLabel);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("File is not found by full path: {0}; version label: {1}; objectId: - {2}. Error message: {3} ", fullPath, versionLabel, objectId, ex);
                throw ex;
            }
            return dmsFile;
        }

        /// <summary>
        /// Scans the children of the parent folder for the first file whose name matches fileName
        /// ignoring case and whose checksum equals the given one; a missing parent folder returns
        /// null.
        /// </summary>
        internal virtual WCF.DMS.Domain.DmsFile GetDmsFileByCheckSum(string fileName, string checksum, string parentPath, string rootPath)
        {
            WCF.DMS.Domain.DmsFile dmsfile = null;
            try
            {
                WCF.DMS.Domain.DmsFolder parentFolder = this.GetDmsFolder(parentPath, "");
                if (parentFolder == null)
                {
                    return null;
                }
                // GetFolderChildren already removes system folders and sorts the list, so when
                // several files match, the first in that order wins.
                var children = this.GetFolderChildren(parentFolder) as List<DmsObject>;
                foreach (var dmsObj in children)
                {
                    if (dmsObj is WCF.DMS.Domain.DmsFile)
                    {
                        WCF.DMS.Domain.DmsFile file = dmsObj as WCF.DMS.Domain.DmsFile;

                        string extension = System.IO.Path.GetExtension(fileName);

                        // The checksum is requested only for files whose name already matches,
                        // because && stops at the first false test.
                        if (System.IO.Path.GetFileName(file.FullPath).Equals(System.IO.Path.GetFileName(fileName), StringComparison.CurrentCultureIgnoreCase) &&
                                                   checksum == this.DmsMetaRepository.FileGetChecksumNoContentype(file))
                        {
                            dmsfile = file;
                            break;
                        }
                    }
                }
            }           
            catch (Exception ex)
            {
                throw ex;
            }
            return dmsfile;
        }

        /// <summary>
        /// GetDmsFile throws a "FileNotFound|" exception when the path does not resolve, so the
        /// version lookup only runs for a found file.
        /// </summary>
        internal virtual WCF.DMS.Domain.DmsFile GetDmsFileWithVersionLabel(string fullPath, string versionLabel)
        {
            WCF.DMS.Domain.DmsFile dmsFile  = GetDmsFile(fullPath, "");
            WCF.DMS.Domain.DmsFile dmsFileV = this.DmsMetaRepository.FileGetFileVersionLabel(dmsFile, versionLabel);
            return dmsFileV;
        }

        /// <summary>
        /// Looks the file up by initial ID plus version label on the volume of filePath; an object
        /// that is not a file comes back as null.
        /// </summary>
        internal virtual WCF.DMS.Domain.DmsFile VolumeGetDmsFile(string filePath, string initailId, string versionLabel)
        {
            WCF.DMS.Domain.DmsFile dmsFile = null;
            try
            {
                WCF.DMS.Domain.DmsVolume volume = GetDmsVolume(filePath);
                dmsFile = this.DmsMetaRepository.VolumeGetDmsObjectFromLabel(volume, initailId, versionLabel) as WCF.DMS.Domain.DmsFile;
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Volume does not found the dms file object by the path: {0}; initial-id: {1}; version label: {2};. Error message: {3} ", filePath, initailId, versionLabel, ex);
                throw ex;
            }
            return dmsFile;
        }

        /// <summary>
        /// Copies the repository's attributes into a new list; errors are logged and rethrown.
        /// </summary>
        internal virtual List<DmsAttribute> GetObjectAttributes(DmsObjectInfo objInfo)
        {
            List<DmsAttribute> attrs = new List<DmsAttribute>();
            try
            {
                attrs.AddRange( this.DmsMetaRepository.ObjectGetAttributes(objInfo ) );
            }
            catch (Exception ex)
            {
                _log.Error("There is an error during obtaining Attributes of a given dms object.", ex);
                throw;
            }
            return attrs;
        }


        /// <summary>
        /// Filters out system folders and then sorts; a null or empty result from the repository is
        /// returned unchanged.
        /// </summary>
        internal virtual IList<DmsObject> GetFolderChildren(WCF.DMS.Domain.DmsFolder dmsFolder)
        {
            IList<VELTATIA.TRS.WCF.DMS.Domain.DmsObject> folderChildren = new List<VELTATIA.TRS.WCF.DMS.Domain.DmsObject>();

            try
            {
                folderChildren = this.DmsMetaRepository.FolderGetChildren(dmsFolder);
                if (folderChildren != null && folderChildren.Count > 0)
                {
                    folderChildren= SortListDmsObject(RemoveSystemFolders(folderChildren));
                }
            }
            catch (Exception exp)
            {
                this._log.Error(string.Format("Failed to get children of:{0}.", dmsFolder.Name), exp);
                throw exp;
            }
            return folderChildren;
        }


        /// <summary>
        /// Drops folders whose names are two characters ending in "$", such as "C$"; files are
        /// always kept.
        /// </summary>
        private IList<DmsObject> RemoveSystemFolders(IList<DmsObject> children)
        { 
            return children.Where(child => !((child is WCF.DMS.Domain.DmsFolder) && (child.Name.EndsWith("$")) && (child.Name.Length == 2))).ToList();

        }

        protected IList<DmsObject> SortListDmsObject(IList<DmsObject> dmsObjects)
        {
            IList<DmsObject> sortDmsObjects = dmsObjects;

            OrdinalStringComparer sort = new OrdinalStringComparer();

            // Ordering by "is DmsFolder" puts false before true, so files and other non-folder
            // objects come first and folders follow, each group by name ignoring case; for a
            // folder "b", a file "A" and a folder "a" the order is "A", "a", "b".
            sortDmsObjects = sortDmsObjects.OrderBy(f => f is WCF.DMS.Domain.DmsFolder)
                               .ThenBy(f => f.Name, StringComparer.OrdinalIgnoreCase)
                               .ThenBy(f => f is WCF.DMS.Domain.DmsFile)
                               .ThenBy(f => f.Name, StringComparer.OrdinalIgnoreCase).ToList();

            // A second, stable pass with the same key structure applies OrdinalStringComparer, so
            // it decides the final order and ties keep the first pass's order.
            return sortDmsObjects.OrderBy(f => f is WCF.DMS.Domain.DmsFolder)
                               .ThenBy(f => f.Name, sort)
                               .ThenBy(f => f is WCF.DMS.Domain.DmsFile)
                               .ThenBy(f => f.Name, sort).ToList();
        }

        /// <summary>
        /// Disposes the repository obtained from the singleton for the current credential.
        /// </summary>
        public void Dispose()
        {
            this.DmsMetaRepository.Dispose();
        }

        /// <summary>
        /// Searches pluginPath and all its subdirectories for names matching the pattern and keeps
        /// those that still exist; no matches yield an empty list.
        /// </summary>
        private List<string> GetPluginDirectories(string pluginPath, string pluginDirPattern)
        {
            var pluginDirectories = new List<string>();
            var dirs = Directory.GetDirectories( pluginPath, pluginDirPattern, SearchOption.AllDirectories).ToList();
            foreach (var dir in dirs)
            {
                if (Directory.Exists(dir))
                {
                    pluginDirectories.Add(dir);
                }

            }
            return pluginDirectories.Any() ? pluginDirectories : new List<string>();
        }


        
        /// <summary>
        /// Splits the path as given, without GetRealFullPath, and returns an empty string when the
        /// repository yields no relative path.
        /// </summary>
        internal string GetRelativePath(string fullPath)
        {
            string hostName, volumeName, relativePath;
            DmsMetaRepository.SplitFullName(GetClientEndPoint(), fullPath, out hostName, out volumeName, out relativePath);
            return (string.IsNullOrEmpty(relativePath))? string.Empty : relativePath;
        }


        /// <summary>
        /// Default for subclasses to override; the base class has no repository URL.
        /// </summary>
        internal virtual string GetRepositoryUrl()
        {
            return string.Empty;
        }

        /// <summary>
        /// Default passes the path through unchanged; subclasses may override it.
        /// </summary>
        internal virtual String ResolveSpecialCharacters(String path)
        {
            return path;
        }

        /// <summary>
        /// Default returns the file's own FullPath, or an empty string for a null file, and ignores
        /// the driver and credential.
        /// </summary>
        internal virtual string GetFullPathByDmsProvider(WCF.DMS.Domain.DmsFile dmsFile, string dmsDriver, DmsCredential dmsCredential = null)
        {
            return (dmsFile != null) ? dmsFile.FullPath : string.Empty;

        }

        /// <summary>
        /// Case sensitivity is asked of the repository for this provider's client endpoint.
        /// </summary>
        public bool GetIsCasesensitive()
        {
            return this.DmsMetaRepository.IsCaseSensitive(this.GetClientEndPoint());
        }

        public string VolumeContentType2DosExt(WCF.DMS.Domain.DmsVolume volume, string contentType)
        {
            return DmsMetaRepository.VolumeContentType2DosExt(volume, contentType);
        }
  
    }
}
