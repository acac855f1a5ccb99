/*
 * Provides DMS access for file-system volumes addressed by double-backslash paths. A path without
 * that prefix gets the configured default root put in front of it. A found volume name must be a
 * single segment. Folder and file lookups reach the base provider unchanged. Volume type and
 * archive type are fixed to the local Windows values, and queries are refused.
 */
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Implementation.MD5;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Common.Win.IO;
using System;
using System.Configuration;
using System.Linq;

namespace VELTATIA.TRS.Viewer.DmsUtility
{
    internal class FileSystemDmsAccessProvider : BaseDmsAccessProvider
    {
        private const string FILE_SYSTEM_ENDPOINT = "File System Endpoints";
        private const string DEFAULTVOLUMEPATHVALUE = "\\\\";


        public FileSystemDmsAccessProvider(string cacheID, DmsCredential dmsCredential)
            : base(cacheID, dmsCredential)
        {

        }

        internal override DmsVolumeType GetVolumeType(WCF.DMS.Domain.DmsVolume dmsVolume)
        {
            // Always retrun the LocalWindows
            return DmsVolumeType.LocalWindows;
        }

        protected override WCF.DMS.Domain.DmsVolume GetDmsVolumeByVolumeName(string volumeName)
        {
            string retType, neteworkName, volumName;
            // Only retType from the split is used. The base lookup still receives the original
            // volumeName.
            this.DmsMetaRepository.SplitFullName(volumeName, out retType, out neteworkName, out volumName);

            WCF.DMS.Domain.DmsVolume result = base.GetDmsVolumeByVolumeName(volumeName);
            if (result != null)
            {
                // A found File System volume must be a single segment once its outer backslashes
                // are removed: "\share\" passes, "\server\share" throws. When the base lookup
                // finds nothing, null is returned without this check.
                if (retType == "File System")
                {
                    string tmpName = volumeName.TrimStart('\\').TrimEnd('\\');
                    if (tmpName.Split('\\').Length > 1)
                        throw new Exception(string.Format("Volume not found for type:'{0}' volume:'{1}'", retType, volumeName));
                }
            }
            return result;
        }

        internal override bool IsPathAccessible(string fullPath)
        {
            bool result = false;
            WCF.DMS.Domain.DmsFolder item = null;
            try
            {
                // Uses the two-argument lookup with an empty relative path, so the full path
                // itself names the folder.
                item = GetDmsFolder(fullPath, string.Empty);
                if (item != null)
                {
                    // A folder counts as accessible only when it has at least one child. An empty
                    // or missing folder gives false.
                    return (GetFolderChildren(item).Count() > 0);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failde to check path accessible by path: " + fullPath, ex);
                throw ex;
            }

            return result;
        }


        internal override WCF.DMS.Domain.DmsFolder GetDmsFolder(WCF.DMS.Domain.DmsVolume dmsVolume, string fullPath)
        {
            return base.GetDmsFolder(dmsVolume, fullPath);
        }

        internal override string GetParentInitialID(WCF.DMS.Domain.DmsFile dmsFile)
        {
            DmsObject parentObj = null;
            string parentInitID = string.Empty;
            try
            {
                parentObj = DmsMetaRepository.ObjectGetParent(dmsFile);
                // Without a parent object, the file's full path is cut at its last backslash, so
                // "\\srv\share\a\b.txt" gives "\\srv\share\a"; that path must contain a backslash.
                // With a parent, its InitialID is appended to the volume root path minus that
                // path's trailing separator.
                parentInitID = (parentObj == null) ? dmsFile.FullPath.Substring(0, dmsFile.FullPath.LastIndexOf("\\")) :
                    string.Format("{0}{1}", dmsFile.Volume.RootFolder.FullPath.TrimEnd(Path.DirectorySeparatorChar), parentObj.InitialID);
            }
            catch (Exception ex) { throw ex; }
            return parentInitID;
        }

        internal override string GetClientEndPoint()
        {
            string clientEndPoint = string.Empty;
            clientEndPoint = System.Configuration.ConfigurationManager.AppSettings[FILE_SYSTEM_ENDPOINT];
            return clientEndPoint;
        }

        protected override string GetRealFullPath(string fullPath)
        {
            string defaultVolumePath = ViewerAppSettings.GetConfigValue<string>(DEFAULTVOLUMEPATHCONFIG, DEFAULTVOLUMEPATHVALUE);
            // No separator is inserted, and the test uses the fixed two-backslash constant. With
            // the default setting, "srv\share" becomes "\\srv\share".
            if (!(fullPath.ToLower().StartsWith(DEFAULTVOLUMEPATHVALUE)))
                return defaultVolumePath + fullPath;
            else
                return fullPath;
        }

        internal static string GetRelativePath(string fullPath, string parentPath)
        {
            string result = fullPath;
            parentPath = parentPath.TrimEnd(Path.DirectorySeparatorChar);
            // Unlike the other providers, the parent may occur anywhere in fullPath. It is skipped
            // together with one following separator. With backslashes, "\\srv\share\a\b" and
            // parent "\\srv\share\" give "a\b". When fullPath equals the parent, the skip runs
            // past its end and fullPath is returned unchanged.
            int index = fullPath.IndexOf(parentPath, StringComparison.InvariantCultureIgnoreCase);
            if (index != -1)
            {
                index += (parentPath.Length + 1);
                if (!(fullPath.Length < index))
                    result = fullPath.Substring(index).TrimEnd(Path.DirectorySeparatorChar);
            }
            return result;
        }

        internal override System.Data.DataTable ExecuteQuery(WCF.DMS.Domain.DmsVolume dmsVolume, string queryString)
        {
            throw new NotSupportedException();
        }

        internal override string GetArchiveType(DmsVolumeType volumeType)
        {
            if (volumeType == DmsVolumeType.LocalWindows)
            {
                return "File System";
            }
            return string.Empty;
        }
    }
}
