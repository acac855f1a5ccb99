/*
 * Finds vault documents for the viewer by path and by MD5 checksum, using the base provider's
 * folder, volume and repository helpers. GetDmsFileByCheckSum is the entry point. When the parent
 * folder exists, it runs a binder-node query scoped to that folder. Otherwise it climbs the
 * relative path to the nearest existing ancestor and scans back down to the same depth. When
 * nothing matches, it falls back to sibling folders under the same parent that share the full path
 * but have other object IDs. Other overrides map paths onto the configured volume, read the
 * endpoint from app settings and add missing extensions from the content type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.WCF.DMS.Domain;
using Path = VELTATIA.TRS.Common.Win.IO.Path;
using DirectoryInfo = System.IO.DirectoryInfo;

namespace VELTATIA.TRS.Viewer.DmsUtility
{
    /// <summary>
    /// Vault-specific provider; every volume it sees is reported as DmsHitachi, and GetArchiveType
    /// maps that type back to the default volume name.
    /// </summary>
    internal class TortenexVaultDmsAccessProvider : BaseDmsAccessProvider
    {
        /// <summary>
        /// Key looked up in appSettings by GetClientEndPoint.
        /// </summary>
        private const string VEEVAVAULT_ENDPOINT = "TortenexVault Endpoints";
        /// <summary>
        /// Fallback volume prefix when the base config key is absent; also returned as the archive
        /// type.
        /// </summary>
        private const string DEFAULTVOLUMEPATHVALUE = "TortenexVault";

        #region Constructors

        public TortenexVaultDmsAccessProvider(string cacheID, DmsCredential dmsCredential)
            : base(cacheID, dmsCredential)
        {

        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Prefixes the configured volume unless the path already starts with "veevavault"
        /// (case-insensitive). With the default volume, "Study1\doc.pdf" becomes
        /// "TortenexVault\Study1\doc.pdf".
        /// </summary>
        protected override string GetRealFullPath(string fullPath)
        {
            string volumePath = ViewerAppSettings.GetConfigValue<string>(DEFAULTVOLUMEPATHCONFIG, DEFAULTVOLUMEPATHVALUE);
            if(!fullPath.ToLower().StartsWith("veevavault"))
                return volumePath + "\\" + fullPath;
            else
                return fullPath;
        }

        internal override DmsVolumeType GetVolumeType(WCF.DMS.Domain.DmsVolume dmsVolume)
        {
            return DmsVolumeType.DmsHitachi;
        }

        /// <summary>
        /// Returns null when the key is missing from appSettings, since the indexer does not throw.
        /// </summary>
        internal override string GetClientEndPoint()
        {
            string endPoint = string.Empty;
            endPoint = ConfigurationManager.AppSettings[VEEVAVAULT_ENDPOINT];
            return endPoint;
        }

        /// <summary>
        /// Get the path of the specific file or folder relative to the root path.
        /// </summary>
        /// <param name="fullPath">The file or enclosing directory full path to retrieve the relative path info.</param>
        /// <param name="parentPath">The root path to lookup the relative path info.</param>
        /// <returns>The specific path with the root path removed (case-insensitive) and without leading or trailing directory separators.</returns>
        /// <example>File "C:\test\level1-1\file1.txt" and root "C:\test" result in "level1-1\file1.txt".</example>
        internal static string GetRelativePath(string fullPath, string parentPath)
        {
            // The pattern is anchored with ^ and the parent is regex-escaped, so only a leading
            // match is removed. If parentPath is not a prefix, the result is fullPath with its
            // separators trimmed.
            string childPath = Regex.Replace(
                fullPath.TrimEnd(Path.DirectorySeparatorChar),
                "^" + Regex.Escape(parentPath),
                string.Empty,
                RegexOptions.IgnoreCase)
                .TrimStart(Path.DirectorySeparatorChar);
            return childPath;
        }

        /// <summary>
        /// Delegates to the metadata repository, sending the query to the endpoint read from
        /// appSettings.
        /// </summary>
        internal override DataTable ExecuteQuery(WCF.DMS.Domain.DmsVolume dmsVolume, string queryString)
        {
            DataTable result = new DataTable();
            string endPoint = GetClientEndPoint();
            result = this.DmsMetaRepository.ExecuteQuery(endPoint, dmsVolume, queryString);
            return result;
        }
        /// <summary>
        /// A path without an extension gets one derived from the file's content type, e.g.
        /// "Reports\summary" with "pdf" becomes "Reports\summary.pdf". A null file yields an empty
        /// string.
        /// </summary>
        internal override string GetFullPathByDmsProvider(WCF.DMS.Domain.DmsFile dmsFile, string dmsDriver, DmsCredential dmsCredential)
        {
            if (dmsFile == null)
                return string.Empty;
            string fullPath = dmsFile.FullPath;
            string fileExtension = Path.GetExtension(fullPath);
            if (string.IsNullOrEmpty(fileExtension))
            {
                string ext =DmsAccessUtil.GetContentType2DosExt(dmsFile.Volume, dmsFile.ContentType, dmsDriver, dmsCredential);
                fullPath = fullPath + "." + ext;
            }
            return fullPath;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Backslashes are doubled before quotes are escaped. If the order were reversed, the
        /// backslash inserted before a quote would be doubled as well. Example: O'Brien becomes
        /// O\'Brien. A null value stays null.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Looks up a document under one binder node by checksum and loads each hit by a
        /// synthesized native ID. It returns the first one whose NativeObjectID equals that ID
        /// case-insensitively. Any exception is logged and gives null.
        /// </summary>
        private WCF.DMS.Domain.DmsFile GetFileByTortenexQuery(WCF.DMS.Domain.DmsVolume dmsVolume, WCF.DMS.Domain.DmsFolder parentFolder,string checksum)
        {
            try
            {
                string InitialID = parentFolder.InitialID;
                string[] arrayID = InitialID.Split(';');
                string BinderID = arrayID.Where(x => x.StartsWith("BI")).FirstOrDefault()?.Remove(0, 2);
                if (BinderID.Contains("@")) BinderID = BinderID.Remove(BinderID.IndexOf("@"));

                // All interpolated values pass through EscapeQueryValue, so quotes in folder names
                // cannot end the string literal.
                string query = $@"SELECT document__sysr.id, document__sysr.major_version_number__v, document__sysr.minor_version_number__v FROM binder_node__sys WHERE 
				parent_node__sysr.name__v = '{EscapeQueryValue(parentFolder.Name)}' and binder__sysr.id = '{EscapeQueryValue(BinderID)}' and document__sysr.md5checksum__v='{EscapeQueryValue(checksum)}'";

                _log.Info($"GetFileByTortenexQuery : Open file in {parentFolder.FullPath} and checksum = {checksum}");
                DataTable dataTable = DmsAccessUtil.ExecuteQuery(parentFolder.FullPath, query, DmsCredential);

                if (dataTable != null && dataTable.Rows != null && dataTable.Rows.Count > 0)
                {
                    foreach (DataRow dr in dataTable.Rows)
                    {
                        string Id = dr["document__sysr.id"].ToString();
                        string Major = dr["document__sysr.major_version_number__v"].ToString();
                        string Minor = dr["document__sysr.minor_version_number__v"].ToString();
                        string initialID = "DO" + Id + "@" + Major + "." + Minor + ";" + InitialID;
                        WCF.DMS.Domain.DmsFile dmsFile = this.DmsMetaRepository.VolumeGetDmsObjectFromID(dmsVolume, initialID) as WCF.DMS.Domain.DmsFile;
                        if (dmsFile != null)
                        {
                            // Accepts the loaded object only when it resolves to exactly that
                            // version ID, so a different version of the same document is skipped.
                            if (string.Compare(dmsFile.NativeObjectID, initialID, true) == 0)
                            {
                                return dmsFile;
                            }
                        }
                    }
                    return null;
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to GetFileByTortenexQuery", ex);
                return null;
            }
        }

        /// <summary>
        /// Climbs to the nearest existing ancestor of parentPath, then scans down as many levels as
        /// it climbed. If that finds nothing, it repeats the scan in same-path sibling folders. The
        /// level is shared by ref with TryToGetParentFolder.
        /// </summary>
        private WCF.DMS.Domain.DmsFile GetFileByScanFolderRecursive(string checksum, string parentPath, int maximumParentLevel, string[] folderNames, ref int level)
        {
            try
            {
                WCF.DMS.Domain.DmsFolder parentFolder = TryToGetParentFolder(parentPath, maximumParentLevel, folderNames, ref level);
                WCF.DMS.Domain.DmsFile dmsFile = GetDmsFileByLevelAndChecksum(parentFolder, level, checksum);//Tim trong thanh phan
                if (dmsFile == null && parentFolder != null) // Tim trong trung Folder name
                {
                    IEnumerable<WCF.DMS.Domain.DmsFolder> folderD = GetFolderByPathInCaseDuplicateFolderName(parentFolder);
                    if (folderD != null)
                    {
                        foreach (WCF.DMS.Domain.DmsFolder item in folderD)
                        {
                            // The duplicate list contains the ancestor itself, which has already
                            // been scanned, so it is skipped by ObjectID.
                            if (item.ObjectID == parentFolder.ObjectID) continue;
                            else
                            {
                                dmsFile = GetDmsFileByLevelAndChecksum(item, level, checksum);
                                if (dmsFile != null)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                return dmsFile;
            }
            catch (Exception ex)
            {
                _log.Error("Fail to execute GetFileByScanFolderRecursive: ", ex);
                return null;
            }
        }

        /// <summary>
        /// Walks rootFolderNames from last to first, stripping each name from parentPath and
        /// querying the resulting folder. For unmatched duplicates of that folder, it descends only
        /// through subfolders whose names come after the duplicate's name in the original order.
        /// </summary>
        private WCF.DMS.Domain.DmsFile GetFileWithDuplicateFolders(WCF.DMS.Domain.DmsVolume dmsVolume, string checksum, string parentPath, List<string> rootFolderNames)
        {
            try
            {
                WCF.DMS.Domain.DmsFile dmsFile = null;

                //Copy List<string> rootFolderNames
                List<string> list = rootFolderNames.Select(item => (string)item.Clone()).ToList();
                //Reverse
                rootFolderNames.Reverse();
                foreach (string folderName in rootFolderNames)
                {
                    // TrimEnd treats the folder name as a set of characters and removes any
                    // trailing run of them, then the trailing separator. The stripped path carries
                    // over into the next iteration.
                    parentPath = parentPath.TrimEnd(folderName.ToCharArray()).TrimEnd('\\');
                    WCF.DMS.Domain.DmsFolder parentFolder = GetDmsFolder(parentPath, ""); //Get Raw folder
                    dmsFile = GetFileByTortenexQuery(dmsVolume, parentFolder, checksum); //Search file in raw folder (new version)
                    if (dmsFile == null && parentFolder != null)
                    {
                        IEnumerable<WCF.DMS.Domain.DmsFolder> folderD = GetFolderByPathInCaseDuplicateFolderName(parentFolder); //Folder trung ten
                        if (folderD != null)
                        {
                            foreach (WCF.DMS.Domain.DmsFolder item in folderD)
                            {
                                if (item.ObjectID == parentFolder.ObjectID) continue; //Bo qua, da tim (new version)
                                else
                                {
                                    dmsFile = GetFileByTortenexQuery(dmsVolume, item, checksum);
                                    if (dmsFile != null)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        // Once every name has been consumed, there is nothing left
                                        // to descend into.
                                        if (list.Count==0)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            //Format lai name                             
                                            string pathHandle = item.FullPath.TrimEnd('\\');
                                            DirectoryInfo directoryInfo = new DirectoryInfo(pathHandle);
                                            string name = directoryInfo.Name;
                                            // If the name is not in the list, IndexOf gives -1 and
                                            // RemoveRange(0, 0) removes nothing. Otherwise the
                                            // name and all names before it are dropped.
                                            int index = list.IndexOf(name);
                                            list.RemoveRange(0, index + 1);
                                            var child = this.DmsMetaRepository.FolderGetChildren(item)
                                     .Where(c => c is WCF.DMS.Domain.DmsFolder)
                                     .Select(c => c as WCF.DMS.Domain.DmsFolder).ToList();
                                            dmsFile = GetFileWithDuplicateFoldersRecursive(dmsVolume, checksum, child, list);
                                            if (dmsFile != null)
                                            {
                                                return dmsFile;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return dmsFile;
            }
            catch(Exception ex)
            {
                _log.Error("Fail to execute GetFileWithDuplicateFolders: ", ex);
                return null;
            }
        }

        /// <summary>
        /// Depth-first search over folders whose last path segment appears in folderNames. Each one
        /// is queried, and if that misses, its subfolders are searched. Folders with other names
        /// are skipped together with their whole subtree. It returns the first hit or null.
        /// </summary>
        private WCF.DMS.Domain.DmsFile GetFileWithDuplicateFoldersRecursive(WCF.DMS.Domain.DmsVolume dmsVolume, string checksum, List<WCF.DMS.Domain.DmsFolder> folders, List<string> folderNames)
        {
            try
            {
                WCF.DMS.Domain.DmsFile dmsFile = null; //ket qua tra ve = null neu k thay
                foreach (WCF.DMS.Domain.DmsFolder item in folders)
                {
                    string pathHandle = item.FullPath.TrimEnd('\\');
                    DirectoryInfo directoryInfo = new DirectoryInfo(pathHandle);
                    string name = directoryInfo.Name;
                    if (folderNames.Contains(name))
                    {
                        dmsFile = GetFileByTortenexQuery(dmsVolume, item, checksum);
                        if (dmsFile != null)
                        {
                            break;
                        }
                        else
                        {
                            //Get Children
                            var child = this.DmsMetaRepository.FolderGetChildren(item)
                                .Where(c => c is WCF.DMS.Domain.DmsFolder)
                                .Select(c => c as WCF.DMS.Domain.DmsFolder).ToList();
                            dmsFile = GetFileWithDuplicateFoldersRecursive(dmsVolume, checksum, child, folderNames); //Get child
                            if (dmsFile != null)
                            {
                                break;
                            }
                        }
                    }
                }
                return dmsFile;
            }
            catch(Exception ex)
            {
                _log.Error("Fail to execute GetFileWithDuplicateFoldersRecursive: ", ex);
                return null;
            }
        }

        /// <summary>
        /// Loads the folder's parent by ParentObjectId and returns its child folders whose FullPath
        /// equals this folder's. The result includes the folder itself, so callers that need only
        /// the others must filter by ObjectID. An empty match gives null rather than an empty
        /// sequence.
        /// </summary>
        private IEnumerable<WCF.DMS.Domain.DmsFolder> GetFolderByPathInCaseDuplicateFolderName(WCF.DMS.Domain.DmsFolder folder)
        {
            if (folder != null)
            {
                WCF.DMS.Domain.DmsVolume dmsVolume = GetDmsVolume(folder.FullPath);
                var result = this.DmsMetaRepository.VolumeGetDmsObjectFromID(dmsVolume, folder.ParentObjectId) as WCF.DMS.Domain.DmsFolder;
                if (result != null)
                {
                    var myListOfDirectories = this.DmsMetaRepository.FolderGetChildren(result);
                    var duplicateNamedFolders = myListOfDirectories
                                           .Where(c => c is WCF.DMS.Domain.DmsFolder && c.FullPath == folder.FullPath)
                                           .Select(c => c as WCF.DMS.Domain.DmsFolder);
                    // Count() evaluates the lazy query once here, and callers enumerate it again,
                    // which calls FolderGetChildren's result filter a second time.
                    return duplicateNamedFolders.Count() > 0 ? duplicateNamedFolders : null;
                }
            }
            return null;
        }

        /// <summary>
        /// Recursive checksum search limited in depth: level is decremented on entry, and once it
        /// is below zero, subfolders are no longer entered. With level 1 it checks files in
        /// parentFolder and in its direct subfolders only. An empty checksum gives null.
        /// </summary>
        private WCF.DMS.Domain.DmsFile GetDmsFileByLevelAndChecksum(WCF.DMS.Domain.DmsFolder parentFolder, int level, string checksum)
        {
            if (!string.IsNullOrEmpty(checksum))
            {
                var child = this.DmsMetaRepository.FolderGetChildren(parentFolder);
                if (child != null)
                {
                    level--;
                    foreach (var chil in child)
                    {
                        // When level < 0 a folder also enters this branch, the cast gives null and
                        // the folder is skipped.
                        if (chil is WCF.DMS.Domain.DmsFile || level < 0)
                        {
                            var c = chil as WCF.DMS.Domain.DmsFile;
                            if (c != null && this.DmsMetaRepository.FileGetChecksumNoContentype(c) == checksum)
                                return c;
                        }
                        else if (chil is WCF.DMS.Domain.DmsFolder)
                        {
                            var fol = chil as WCF.DMS.Domain.DmsFolder;
                            if (fol != null)
                            {
                                var dmsFile = GetDmsFileByLevelAndChecksum(fol, level, checksum);
                                if (dmsFile != null)
                                    return dmsFile;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Strips the last not-yet-consumed name from path and tries that folder, recursing upward
        /// until one exists or maximumParentLevel is reached. With path "R\A\B", names ["A","B"]
        /// and level 0: i = 5-1 = 4, j = 3, giving "R\A" and level 1. A retry gives "R" and level
        /// 2, which is where the recursion stops.
        /// </summary>
        private WCF.DMS.Domain.DmsFolder TryToGetParentFolder(string path, int maximumParentLevel, string[] folderNames, ref int level)
        {
            //Tinh tu sau qua truoc
            int i = path.Length - folderNames[folderNames.Length - 1 - level].Length;
            int j = i - Path.DirectorySeparatorChar.ToString().Length;
            string parentPath = path.TrimEnd(Path.DirectorySeparatorChar).Remove(j);
            _log.Debug("Open new parent folder: " + parentPath);
            // level ends as the number of levels climbed, which the caller uses as the search
            // depth back down.
            level++;
            var parentFolder = GetDmsFolder(parentPath, "");
            if (parentFolder == null)
                return maximumParentLevel > level ? TryToGetParentFolder(parentPath, maximumParentLevel, folderNames, ref level) : null;
            else
                return parentFolder;
        }
        /// <summary>
        /// Entry point for checksum lookup. A direct folder match is searched with the binder
        /// query. A missing folder leads to a climb-and-scan relative to rootPath. After a direct
        /// match that finds nothing, every same-path folder is tried with the query and then with a
        /// full subtree scan.
        /// </summary>
        internal override WCF.DMS.Domain.DmsFile GetDmsFileByCheckSum(string fileName, string checksum, string parentPath, string rootPath)
        {
            try
            {
                WCF.DMS.Domain.DmsVolume dmsVolume = GetDmsVolume(parentPath);
                WCF.DMS.Domain.DmsFile dmsFile = null;
                WCF.DMS.Domain.DmsFolder parentFolder = GetDmsFolder(parentPath, "");
                if (parentFolder == null)
                {
                    string relativePath = GetRelativePath(parentPath, rootPath);
                    // Empty when parentPath equals rootPath or lies outside it, in which case
                    // there is nothing to climb.
                    if (string.IsNullOrEmpty(relativePath)) return null;
                    string[] folderNames = relativePath.Split(Path.DirectorySeparatorChar); //split path
                    // The climb can go up at most once per relative segment, which also keeps the
                    // index into folderNames non-negative.
                    int maximumParentFolderLevel = folderNames.Length;
                    int folderLevel = 0;
                    dmsFile = GetFileByScanFolderRecursive(checksum, parentPath, maximumParentFolderLevel, folderNames, ref folderLevel);
                }
                else
                {
                    //Query
                    dmsFile = GetFileByTortenexQuery(dmsVolume, parentFolder,checksum);
                }
                // Only runs when the folder was found directly; the climb path does its own
                // duplicate handling.
                if (dmsFile == null && parentFolder != null)
                {
                    IEnumerable<WCF.DMS.Domain.DmsFolder> folderD = GetFolderByPathInCaseDuplicateFolderName(parentFolder);
                    if (folderD != null)
                    {
                        // This loop includes the folder already queried above, so that folder is
                        // also scanned through all its descendants.
                        foreach (WCF.DMS.Domain.DmsFolder folder in folderD)
                        {
                            dmsFile = GetFileByTortenexQuery(dmsVolume, folder, checksum);
                            if (dmsFile == null)
                                dmsFile = GetDmsFileByScanningAllChildrenFolders(folder, checksum);
                            if (dmsFile != null)
                            {
                                break;
                            }
                        }
                    }
                }

                return dmsFile;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to GetDmsFileByCheckSum", ex);
                return null;
            }
        }


        /// <summary>
        /// Descends from targetFolder one relative segment at a time, matching child folders whose
        /// name equals the segment (case-insensitive) or contains it in parentheses. When the path
        /// is exhausted, it looks for the file by name and checksum.
        /// </summary>
        private WCF.DMS.Domain.DmsFile GetDmsFileByScanningParentFolders(WCF.DMS.Domain.DmsFolder targetFolder, string fileName, string checksum, string relativePath)
        {
            WCF.DMS.Domain.DmsFile dmsFile = null;
            if (string.IsNullOrEmpty(relativePath))
            {
                dmsFile = GetDmsFileUnderParentByChecksum(targetFolder, fileName, checksum);
            }
            else
            {
                string[] folderNames = relativePath.Split(Path.DirectorySeparatorChar);

                //Get the child folders which has the same name
                IList<DmsObject> children = this.DmsMetaRepository.FolderGetChildren(targetFolder);
                if (children != null && children.Count > 0)
                {
                    List<DmsObject> childFolders = children.ToList()
                        .Where(child => (child is WCF.DMS.Domain.DmsFolder && (folderNames[0].Equals(child.Name, StringComparison.CurrentCultureIgnoreCase) || child.Name.Contains("(" + folderNames[0] + ")"))))
                        .ToList();

                    foreach (DmsObject childFolder in childFolders)
                    {
                        // The pattern is not anchored, so every case-insensitive occurrence of the
                        // first segment is removed, not only the leading one. For example,
                        // "Project\Docs" with first segment "Project" becomes "Docs".
                        string newRelativePath = Regex.Replace(
                            relativePath.TrimEnd(Path.DirectorySeparatorChar),
                            Regex.Escape(folderNames[0]),
                            string.Empty,
                            RegexOptions.IgnoreCase)
                            .TrimStart(Path.DirectorySeparatorChar);
                        dmsFile = GetDmsFileByScanningParentFolders(childFolder as WCF.DMS.Domain.DmsFolder, fileName, checksum, newRelativePath);
                        if (dmsFile != null)
                        {
                            return dmsFile;
                        }
                    }
                }
            }
            return dmsFile;
        }

        /// <summary>
        /// Matches a direct child file by file name (case-insensitive) and checksum. The loop does
        /// not stop at a hit, so when several children match, the last one in child order is
        /// returned.
        /// </summary>
        private WCF.DMS.Domain.DmsFile GetDmsFileUnderParentByChecksum(WCF.DMS.Domain.DmsFolder targetFolder, string fileName, string checksum)
        {
            if (targetFolder == null) return null;

            WCF.DMS.Domain.DmsFile result = null;
            List<DmsObject> children = this.DmsMetaRepository.FolderGetChildren(targetFolder)?.ToList();
            if (children == null || children.Count() == 0) return null;

            foreach (object child in children)
            {
                if (child is WCF.DMS.Domain.DmsFile)
                {
                    var childFile = child as WCF.DMS.Domain.DmsFile;
                    if (Path.GetFileName(childFile.FullPath).Equals(Path.GetFileName(fileName), StringComparison.CurrentCultureIgnoreCase)
                        && checksum == this.DmsMetaRepository.FileGetChecksumNoContentype(childFile))
                    {
                        result = childFile;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Depth-first search through all descendants in child order, returning the first file
        /// whose checksum matches. A null folder or an empty checksum gives null.
        /// </summary>
        private WCF.DMS.Domain.DmsFile GetDmsFileByScanningAllChildrenFolders(WCF.DMS.Domain.DmsFolder folder, string checksum)
        {
            if (folder == null || string.IsNullOrEmpty(checksum))
                return null;

            WCF.DMS.Domain.DmsFile dmsFile = null;
            IList<DmsObject> children = this.DmsMetaRepository.FolderGetChildren(folder);

            if (children != null && children.Count > 0)
            {
                foreach (DmsObject child in children)
                {
                    if (child is WCF.DMS.Domain.DmsFile)
                    {
                        var childFile = child as WCF.DMS.Domain.DmsFile;
                        if (childFile != null && this.DmsMetaRepository.FileGetChecksumNoContentype(childFile) == checksum)
                            return childFile;
                    }
                    else if (child is WCF.DMS.Domain.DmsFolder)
                    {
                        dmsFile = GetDmsFileByScanningAllChildrenFolders(child as WCF.DMS.Domain.DmsFolder, checksum);
                    }
                    if (dmsFile != null)
                    {
                        return dmsFile;
                    }
                }
            }

            return dmsFile;
        }

        /// <summary>
        /// Replaces every colon with a hyphen, e.g. "a:b" becomes "a-b".
        /// </summary>
        internal override string ResolveSpecialCharacters(string path)
        {
            return path.Replace(":", "-");
        }

        /// <summary>
        /// Only DmsHitachi, the type GetVolumeType reports, maps to the default volume name; any
        /// other type gives an empty string.
        /// </summary>
        internal override string GetArchiveType(DmsVolumeType volumeType)
        {
            if (volumeType == DmsVolumeType.DmsHitachi)
            {
                return DEFAULTVOLUMEPATHVALUE;
            }
            else
                return string.Empty;
        }
        #endregion
    }
}
