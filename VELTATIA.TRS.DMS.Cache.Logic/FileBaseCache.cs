/*
 * Keeps a disk cache of DMS files under the session's Cache folder, with an index of them
 * serialized as XML to Cache.xml. Entries form a tree of driver, volume, object ID and content
 * type. Register adds or refreshes an entry under a new GUID file name and saves the index.
 * GetCachePath walks the tree and returns a path only when the comparison chosen by
 * CompareCondition still matches the server. Sweep keeps the size under MaxSize by deleting the
 * least-recently-accessed entries and by finishing deletions that were left as ".remove" markers.
 * Unity must run Initialize after injecting the factories, because Initialize reads settings and
 * the service helper through them.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.DMS.Cache.Logic.Objects;
using VELTATIA.TRS.Common.Core.Interface;

using log4net;

using Unity;

namespace VELTATIA.TRS.DMS.Cache.Logic
{
    /// <summary>
    /// Disk cache indexed by driver, volume, object ID and content type, persisted as XML in
    /// ConfigFile.
    /// </summary>
    public class FileBaseCache : IDisposable
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so all instances share one lock; only SaveXml takes it.
        /// </summary>
        private static ReaderWriterLockSlim _readWriteLock = new ReaderWriterLockSlim();
        /// <summary>
        /// This is the in-memory index; OpenXml replaces it wholesale and SaveXml writes it out.
        /// </summary>
        private Repository _repository = new Repository();
        /// <summary>
        /// The serializer is built once for the Repository type and reused by both OpenXml and
        /// SaveXml.
        /// </summary>
        private XmlSerializer _xmlSerializer = new XmlSerializer(typeof(Repository));
        /// <summary>
        /// Stays null until Initialize sets it, so OpenXml and SaveXml need Initialize to have run
        /// first.
        /// </summary>
        private string _configFile = null;
        /// <summary>
        /// Holds the SweepFileInfo candidates, oldest first, which Sweep consumes from the front.
        /// </summary>
        private ArrayList _sweepFileList = new ArrayList();
        private AppSetting _appSettings;

        [Dependency]
        public Func<DmsFile, DmsServerFile> CreateDmsServerFileWithDmsFile { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<AppSetting> GetAppSetting { get; set; }

        /// <summary>
        /// The setting is fetched once from GetAppSetting and then reused. It stays null if no
        /// factory was injected, and Initialize then throws when it indexes the setting.
        /// </summary>
        private AppSetting AppSettings
        {
            get
            {
                if (_appSettings == null && GetAppSetting != null)
                {
                    _appSettings = GetAppSetting();
                }

                return _appSettings;
            }
        }

        /// <summary>
        /// Example: a session root of C:\S yields C:\S\Cache\.
        /// </summary>
        public string BasePath => GetServiceHelper().LoginService.SessionRootFolder + Common.Win.IO.Path.DirectorySeparatorChar + "Cache" + Common.Win.IO.Path.DirectorySeparatorChar;
        
        /// <summary>
        /// All setup happens in Initialize, which runs after Unity has set the dependency
        /// properties.
        /// </summary>
        [InjectionConstructor]
        public FileBaseCache()
        {

        }

        /// <summary>
        /// Loads the existing index, defaults the repository path, then applies MaxSize, which may
        /// trigger a sweep before the index is saved.
        /// </summary>
        [InjectionMethod]
        public void Initialize()
        {
            // The index sits directly in BasePath; for a session root of C:\S it is
            // C:\S\Cache\Cache.xml.
            _configFile = this.BasePath + "Cache.xml";

            if (Common.Win.IO.File.Exists(this.ConfigFile))
            {
                // When no Cache.xml exists, or the read fails, the new empty Repository stays in
                // place and its defaults are filled in below.
                this.OpenXml();
            }
  
            if (StringHelper.IsNullOrEmpty(this._repository.Configuration.RepositoryPath, true))
            {
                // The default is C:\S\Cache\CacheFiles\ for a session root of C:\S. It is assigned
                // directly, bypassing the RepositoryPath setter, and the literal already ends in a
                // backslash.
                this._repository.Configuration.RepositoryPath = this.BasePath + @"CacheFiles\";
            }

            // The setting is multiplied by 1024, so it is read as kilobytes; a missing or
            // non-numeric value throws here.
            this.MaxSize = Int64.Parse(AppSettings["Cache:TempFile:MaxSize"]) * 1024;

            // Saves even when nothing changed, so Cache.xml and the repository directory exist
            // after start-up unless the write fails.
            this.SaveXml();
        }

        public void Dispose()
        {
            // Saving here also persists the LastAccessTime updates that GetCachePath makes in
            // memory without saving.
            this.SaveXml();
        }

        /// <summary>
        /// Enabled is stored in Configuration, so it is persisted in the XML; when it is false,
        /// IsAvailable refuses every size.
        /// </summary>
        public Boolean Enabled
        {
            get => _repository.Configuration.Enabled;
            set => _repository.Configuration.Enabled = value;
        }

        public long MaxSize
        {
            get =>_repository.Configuration.MaxSize;

            // The old size is measured first, and the sweep runs only if the new limit is below
            // it.
            set
            {
                // Only files whose path contains "CacheFile_" are counted, as GetDirectorySize
                // shows.
                long currentRepositorySize = this.GetDirectorySize(RepositoryPath);
                _repository.Configuration.MaxSize = value;

                // Example: with 5000 bytes on disk and a new limit of 4096, Sweep runs; with a
                // limit of 8192 it does not.
                if (_repository.Configuration.MaxSize < currentRepositorySize)
                {
                    this.Sweep(currentRepositorySize);
                }
            }
        }

        public String RepositoryPath
        {
            get => _repository.Configuration.RepositoryPath;

            set
            {
                // A trailing backslash is required because paths are built by plain concatenation
                // with LocalCachePath.
                if (!value.EndsWith("\\"))
                {
                    value = value + "\\";
                }
                  
                _repository.Configuration.RepositoryPath = value;
            }
        }
        
        public String ConfigFile => this._configFile;
       
        /// <summary>
        /// GetCachePath switches on this value; a value outside its four cases leaves the
        /// comparison false, so every lookup misses.
        /// </summary>
        public CompareCondition CompareCondition
        {
            get => _repository.Configuration.CompareCondition;
            set => _repository.Configuration.CompareCondition = value;
        }
                
        public String GetTempFileName()
        {
            // Returns a random GUID name without the CacheFile_ prefix and creates no index entry
            // for it.
            return Common.Win.IO.Path.Combine(this.RepositoryPath, Guid.NewGuid().ToString());
        }     

        /// <summary>
        /// Returns null when any level of the index is missing, the file is absent on disk, or the
        /// comparison fails.
        /// </summary>
        public string GetCachePath(DmsFile serverFile, String contentType)
        {
            // Every lookup builds a new DmsServerFile, so reading DriverName and running the
            // comparisons may call the DMS services.
            var dmsServerFile = CreateDmsServerFileWithDmsFile(serverFile);

            // Each level is found with Search, which returns null on a miss, as the checks below
            // show, so a lookup never adds anything to the index.
            Driver driver = this._repository.Drivers.Search(dmsServerFile.DriverName);

            if (driver == null)
                return null;

            Volume volume = driver.Volumes.Search(dmsServerFile.VolumeName);

            if (volume == null)
                return null;

            Objects.Version version = volume.Versions.Search(dmsServerFile.NativeObjectID);

            if (version == null)
                return null;

            VELTATIA.TRS.DMS.Cache.Logic.Objects.Rendition cacheFile = version.Renditions.Search(contentType);

            if (cacheFile == null)
                return null;

            bool compareFileSucceed = false;

            // An index entry whose file was deleted from disk counts as a miss, not an error.
            if (Common.Win.IO.File.Exists(RepositoryPath + cacheFile.LocalCachePath))
            {
                switch (this.CompareCondition)
                {
                    case CompareCondition.Meta:
                        // Meta compares times, size or custom metadata against the server; see
                        // CompareMeta.
                        compareFileSucceed = this.CompareMeta(dmsServerFile, cacheFile);
                        break;

                    case CompareCondition.MD5:
                        // MD5 fetches the server checksum for this content type and compares it,
                        // as a plain string, with the checksum stored at Register.
                        compareFileSucceed = this.CompareMD5(dmsServerFile.GetChecksum(contentType), cacheFile.FileInfo.Checksum);
                        break;

                    case CompareCondition.MetaAndMD5:
                        // With && the server checksum is fetched only if the metadata already
                        // matched.
                        compareFileSucceed = this.CompareMeta(dmsServerFile, cacheFile) && this.CompareMD5(dmsServerFile.GetChecksum(contentType), cacheFile.FileInfo.Checksum);
                        break;

                    case CompareCondition.MetaOrMD5:
                        // With || the server checksum is fetched only when the metadata check
                        // fails.
                        compareFileSucceed = this.CompareMeta(dmsServerFile, cacheFile) || this.CompareMD5(dmsServerFile.GetChecksum(contentType), cacheFile.FileInfo.Checksum);
                        break;
                }
            }

            // Refreshing LastAccessTime on a hit is what orders the LRU eviction; this change is
            // not saved here.
            if (compareFileSucceed)
            {                
                cacheFile.LastAccessTime = DateTime.Now;
                // The index keeps a path relative to RepositoryPath; the caller receives the
                // absolute form.
                return this.RepositoryPath + cacheFile.LocalCachePath;
            }   
            else
                return null;
        }

        public String Register(DmsFile serverFile, String contentType, Func<string> getChecksum)
        {
            var dmsServerFile = CreateDmsServerFileWithDmsFile(serverFile);

            if (!Common.Win.IO.Directory.Exists(RepositoryPath))
            {
                // The directory is created before it is measured, so GetDirectorySize and the
                // later file operations see it.
                Common.Win.IO.Directory.CreateDirectory(this.RepositoryPath);
            }

            long currentRepositorySize = GetDirectorySize(RepositoryPath);

            // Sweeps before the new entry is added, so the new file's own size is not counted yet.
            if (currentRepositorySize > this.MaxSize) 
            {
                Log.Warn("Current Cache repository size Exceeds its Max Size. Sweep procedure has triggered.");
                this.Sweep(currentRepositorySize);
            }

            // Select creates missing levels, unlike Search, which returns null.
            VELTATIA.TRS.DMS.Cache.Logic.Objects.Rendition cacheFile = this._repository.Drivers.Select(dmsServerFile.DriverName).Volumes.Select(dmsServerFile.VolumeName).Versions.Select(dmsServerFile.NativeObjectID).Renditions.Select(contentType);

            // A null getChecksum falls back to asking the server; DmsCacheManager passes a
            // delegate that hashes the local file instead.
            string checksum = getChecksum == null
                ? dmsServerFile.GetChecksum(contentType)
                : getChecksum();

            // The stored LastWriteTime is the server's modified time for this content type, which
            // CompareMeta later matches against GetModifiedTime.
            cacheFile.FileInfo = new FileInfo(dmsServerFile.GetModifiedTime(contentType), 
                dmsServerFile.CreationTime, checksum);

            // FileSize is the size the server reports, not the bytes on disk; Sweep subtracts it
            // and CompareMeta compares it.
            cacheFile.FileSize = serverFile.Size;
            // Reset to empty so that no earlier value survives when custom metadata is off, the
            // driver is not Documentum, or the lookup throws.
            cacheFile.Custom = "";

            if (this._repository.Configuration.CustomMetadataEnabled)
            {
                // Custom metadata is gathered only for the driver named "Documentum".
                if(dmsServerFile.DriverName == "Documentum")
                {
                    try
                    {
                        // Stores the first value of the configured attribute, which CompareMeta
                        // later checks for renditions whose name differs from the file's content
                        // type.
                        cacheFile.Custom = GetCustomMetadata(dmsServerFile.Attributes, this._repository.Configuration.CustomMetadata);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Get Custom Metadata Attribute in the Documentum", ex);
                    }
                }
            }
            
            // A new or refreshed entry becomes the most recently used one, so the next sweep list
            // places it last.
            cacheFile.LastAccessTime = DateTime.Now;

            // A file locked from deletion gets an empty ".remove" marker so that a later Sweep can
            // retry.
            if (Common.Win.IO.File.Exists(RepositoryPath + cacheFile.LocalCachePath))
            {
                try
                {
                    // Deletes the entry's previous contents through the old LocalCachePath, which
                    // is still in the index at this point.
                    Common.Win.IO.File.Delete(RepositoryPath + cacheFile.LocalCachePath);
                }
                catch
                {
                    // The using block only creates an empty file. Example: the marker
                    // CacheFile_x.application_pdf.remove makes Sweep delete
                    // CacheFile_x.application_pdf.
                    using (StreamWriter sw = new StreamWriter(RepositoryPath + cacheFile.LocalCachePath + ".remove"))
                    {
                    }
                }
            }

            // Every registration gets a fresh GUID name, so old and new contents never share a
            // file. Example: CacheFile_<guid>.application_pdf.
            cacheFile.LocalCachePath = String.Format("CacheFile_{0}.{1}", Guid.NewGuid(), RemoveIllegalFileNameChars(contentType,"_"));

            // The index is saved before returning, so it already names the new file before the
            // caller writes content there.
            this.SaveXml();
            // The returned path names a file that does not exist yet; DmsCacheManager moves or
            // copies the content to it.
            return this.RepositoryPath + cacheFile.LocalCachePath;
        }        

        /// <summary>
        /// On failure the error is logged and the previous in-memory repository is kept.
        /// </summary>
        public void OpenXml()
        {
            System.IO.TextReader reader = null;

            try
            {
                reader = new StreamReader(this.ConfigFile, Encoding.UTF8);
                _repository = this._xmlSerializer.Deserialize(reader) as Repository;
                // The old sweep candidates describe the replaced index, so they are dropped; when
                // deserialization throws, this line is skipped and the list is kept.
                this._sweepFileList.Clear();
            }
            catch(Exception ex)
            {
                Log.Error("FileBaseCache - OpenXml open " + ConfigFile + " failed.", ex);
            }
            finally
            {
                if (reader != null)
                {
                    // The reader is closed in finally, so a failed read still releases the file.
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Attaches a rendition ID and a leaf ID to an existing entry so that IsCachedFile can find
        /// it. Returns false, changing nothing, when any level of the entry is missing.
        /// </summary>
        public bool AddSubIdentities(string driverName, string volumeName, string objectID, string contentType, long renditionID, long leafID)
        {
            Driver driver = this._repository.Drivers.Search(driverName);

            if (driver == null)
                return false;

            Volume volume = driver.Volumes.Search(volumeName);

            if (volume == null)
                return false;

            Objects.Version version = volume.Versions.Search(objectID);

            if (version == null)
                return false;

            Rendition cacheFile = version.Renditions.Search(contentType);

            if (cacheFile == null)
                return false;


            // Despite the name, false here means something changed and must be saved.
            var modified = true;

            if (cacheFile.RenditionID != renditionID)
            {
                cacheFile.RenditionID = renditionID;
                modified = false;
            }

            if (!cacheFile.LeafID.Contains(leafID))
            {
                // Leaf IDs accumulate without duplicates, while a new rendition ID replaces the
                // old one.
                cacheFile.LeafID.Add(leafID);
                modified = false;
            }

            if (!modified)
            {
                SaveXml();
            }

            // True means the entry exists, whether or not anything was added.
            return true;
        }

        /// <summary>
        /// Scans every rendition in the tree on each call, so the cost grows with the cache size;
        /// it stops at the first match.
        /// </summary>
        public bool IsCachedFile(IDmsRendition dmsRendition)
        {
            var renditionID = dmsRendition.ID;

            foreach (Driver driver in this._repository.Drivers)
            {
                foreach (Volume volume in driver.Volumes)
                {
                    foreach (Objects.Version version in volume.Versions)
                    {
                        foreach (Rendition rendition in version.Renditions)
                        {
                            // A rendition ID of 0 is treated as unset and never matches.
                            if (renditionID != 0 && renditionID == rendition.RenditionID)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        public bool IsCachedFile(long leafID)
        {
            foreach (Driver driver in this._repository.Drivers)
            {
                foreach (Volume volume in driver.Volumes)
                {
                    foreach (Objects.Version version in volume.Versions)
                    {
                        foreach (Rendition rendition in version.Renditions)
                        {
                            // A leaf ID of 0 is treated as unset, as the rendition ID is in the
                            // other overload.
                            if (leafID != 0 && rendition.LeafID.Contains(leafID))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Write errors are logged and swallowed, so the index on disk can lag behind memory.
        /// </summary>
        public void SaveXml()
        {
            _readWriteLock.EnterWriteLock();
            try
            {
                if (!Common.Win.IO.Directory.Exists(RepositoryPath))
                {
                    // With the default RepositoryPath under BasePath, this also creates the folder
                    // that holds ConfigFile.
                    Common.Win.IO.Directory.CreateDirectory(RepositoryPath);
                }

                // Passing false overwrites the whole index file on each save.
                TextWriter writer = new StreamWriter(this.ConfigFile, false, Encoding.UTF8);
                _xmlSerializer.Serialize(writer, _repository);
                writer.Close();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            finally
            {
                // The lock is released in finally, so a failed write never leaves it held.
                _readWriteLock.ExitWriteLock();
            }
        }

        public bool IsAvailable(Int64 size)
        {
            // Example: with MaxSize 1000, sizes up to 1000 are accepted.
            return this.Enabled && size <= this.MaxSize;
        }

        /// <summary>
        /// Deletes the cache files in the given directory, which need not be RepositoryPath. It
        /// then empties the in-memory index and saves it, even when the directory was missing.
        /// </summary>
        public void Clear(string repositoryPath)
        {
            if (Common.Win.IO.Directory.Exists(repositoryPath))
            {
                // The "Cache*" pattern also matches Cache.xml when it lies in this directory.
                string[] cacheObjFiles = Common.Win.IO.Directory.GetFiles(repositoryPath, "Cache*");

                foreach (string file in cacheObjFiles)
                {
                    try
                    {
                        Common.Win.IO.File.Delete(file);
                    }
                    catch
                    {
                        // A file that cannot be deleted gets a ".remove" marker, but Sweep looks
                        // for markers only under RepositoryPath.
                        using (StreamWriter sw = new StreamWriter(file + ".remove"))
                        {
                        }
                    }
                }
            }
            else
            {
                Log.Error("Repository Directory" + repositoryPath + " was not found.");
            }

            this._repository.RemoveAll();
            this._sweepFileList.Clear();
            this.SaveXml();
        }       

        /// <summary>
        /// Deletes the directory only when it is empty; otherwise it does nothing and logs nothing.
        /// </summary>
        public void RemoveRepositoryDirectory(string repositoryPath)
        {
            string[] dirs = Common.Win.IO.Directory.GetDirectories(repositoryPath);
            string[] filesInDir = Common.Win.IO.Directory.GetFiles(repositoryPath);

            // Only an empty directory is deleted.
            if (filesInDir.Length == 0 && dirs.Length == 0)
            {
                Common.Win.IO.Directory.Delete(repositoryPath);
                Log.Info("Cache Repository directory " + repositoryPath + " is Removed.");
            }
        }

        /// <summary>
        /// Deletes the least-recently-accessed entries until the given size is no more than MaxSize
        /// or the candidates run out.
        /// </summary>
        private void Sweep(Int64 currentRepositorySize)
        {
            // Marker files are processed first: the target named by the marker is deleted, then
            // the marker.
            string[] removeCacheFiles = Common.Win.IO.Directory.GetFiles(this.RepositoryPath, "*.remove");

            foreach(string file in removeCacheFiles)
            {
                try
                {
                    // If deleting the target throws, the marker is not deleted and stays for the
                    // next sweep.
                    Common.Win.IO.File.Delete(this.RepositoryPath + Common.Win.IO.Path.GetFileNameWithoutExtension(file));
                    Common.Win.IO.File.Delete(file);
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message, ex);
                }
            }

            // The sorted list persists across calls and is rebuilt only once it is empty; Clear and
            // OpenXml empty it along with the index they replace.
            if (this._sweepFileList.Count == 0)
            {
                this._sweepFileList = this._repository.GetSweepFileList();
            }

            // The size is the caller's measurement reduced by each removed entry's FileSize; it is
            // not measured again.
            while (currentRepositorySize > this.MaxSize && this._sweepFileList.Count > 0)
            {
                SweepFileInfo sfi = this._sweepFileList[0] as SweepFileInfo;
                VELTATIA.TRS.DMS.Cache.Logic.Objects.Rendition cacheFile = this._repository.Drivers.Search(sfi.DriverName).Volumes.Search(sfi.VolumeName).Versions.Search(sfi.ObjectID).Renditions.Search(sfi.ContentType);
                
                // Entries accessed since the list was built no longer match and are skipped.
                if (sfi.LastAccessTime == cacheFile.LastAccessTime)
                {
                    try
                    {
                        // The index entry is removed even if the delete fails.
                        if (cacheFile.FileSize > 0)
                        {
                            // Example: 5000 bytes against a MaxSize of 4096; removing a 1200-byte
                            // entry leaves 3800, and the loop ends. An entry with FileSize 0 loses
                            // its index entry, but its file is not deleted.
                            currentRepositorySize -= cacheFile.FileSize;
                            System.IO.File.Delete(this.RepositoryPath + cacheFile.LocalCachePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Could not delete file :" + this.RepositoryPath + cacheFile.LocalCachePath + " Sweep Cache Repository failed", ex);
                    }

                    this._repository.Remove(sfi);
                }

                // The front candidate is dropped whether it was removed or skipped, so the loop
                // always advances.
                this._sweepFileList.RemoveAt(0);
            }
        }

        /// <summary>
        /// Decides whether a cached rendition still matches the server by metadata, returning false
        /// on any mismatch.
        /// </summary>
        private bool CompareMeta(DmsServerFile serverFile, VELTATIA.TRS.DMS.Cache.Logic.Objects.Rendition cacheFile)
            {
                // The full metadata check applies only when the content type equals the rendition
                // name; otherwise the modified time decides.
                if (serverFile.ContentType == cacheFile.Name)
                {
                    // DateTime values are compared exactly, so a difference of a single tick
                    // counts as a change.
                    if (serverFile.LastWriteTime == cacheFile.FileInfo.LastWriteTime)
                    {
                        if (serverFile.Size == cacheFile.FileSize)
                        {
                            if (serverFile.CreationTime == cacheFile.FileInfo.CreationTime)
                            {
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    // Custom metadata is used only for the Documentum driver, and only when it is
                    // enabled and an attribute name is configured.
                    if(serverFile.DriverName == "Documentum" && this._repository.Configuration.CustomMetadataEnabled)
                    {
                        if (!string.IsNullOrEmpty(this._repository.Configuration.CustomMetadata))
                        {
                            string cCustom = cacheFile.Custom;
                            string sCustom = null;

                            try
                            {
                                sCustom = GetCustomMetadata(serverFile.Attributes, this._repository.Configuration.CustomMetadata);                                
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex.Message, ex);                                
                            }

                            // An empty or missing server value fails the whole check without
                            // trying the modified-time test below.
                            if (string.IsNullOrEmpty(sCustom)) return false;

                            if (cCustom == sCustom)
                            {
                                if (serverFile.GetModifiedTime(cacheFile.Name) == cacheFile.FileInfo.LastWriteTime)
                                {
                                    return true;
                                }
                            }
                        }
                    }                    

                    // This is also reached when the custom values differ, so a matching modified
                    // time alone still succeeds.
                    if (serverFile.GetModifiedTime(cacheFile.Name) == cacheFile.FileInfo.LastWriteTime)
                    {
                        return true;
                    }
                }

                return false;
            }

        /// <summary>
        /// Uses string equality; two null checksums compare equal, so an entry stored without a
        /// checksum matches a server that returns null.
        /// </summary>
        private bool CompareMD5(String serverChecksum, String cacheChecksum)
        {
            if (serverChecksum == cacheChecksum)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Sums only the top-level files of path, ignoring subdirectories; a missing directory
        /// gives 0.
        /// </summary>
        private long GetDirectorySize(string path)
        {
            long size = 0;
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(path);

            if (di.Exists)
            {
                System.IO.FileInfo[] fileInfos = di.GetFiles();

                foreach (System.IO.FileInfo fi in fileInfos)
                {
                    // Counts only files whose full path contains "CacheFile_" past index 0.
                    if (fi.FullName.IndexOf("CacheFile_") > 0) size += fi.Length;
                }
            }

            return size;
        }

        private string GetCustomMetadata(IList<DmsAttributeInfo> attributes, string attributeName)
        {
            // Returns an empty string when the attribute is absent, and null when the attribute
            // has no values.
            string customMetadata = string.Empty;

            // Matches the first attribute whose Name equals attributeName exactly, with case
            // counted.
            var attributeInfo = attributes.FirstOrDefault(x => x.Name == attributeName);

            if(attributeInfo != null)
            {
                // Only the first value of a multi-valued attribute is used; throws if attributes
                // is null.
                customMetadata = attributeInfo.Values.Select(value => value.ToString()).FirstOrDefault();
            }            

            return customMetadata;
        }

        private string RemoveIllegalFileNameChars(string input, string replacement = "")
        {
            // Each invalid character is replaced by the replacement string.
            String regexSearch = new string(System.IO.Path.GetInvalidFileNameChars()) + new string(System.IO.Path.GetInvalidPathChars());
            // Builds the regex on each call. Example: with "_" as the replacement,
            // "application/pdf" becomes "application_pdf", since "/" is invalid in file names.
            var r = new Regex(String.Format("[{0}]", Regex.Escape(regexSearch)));
            return r.Replace(input, replacement); 
        }
    }
}
