using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.WCF.DMS.Domain;
using System;
using System.Data;
using System.Configuration;
using Unity;

namespace VELTATIA.TRS.Viewer.DmsUtility
{
    /// <summary>
    /// Cara client-end access Provider
    /// </summary>
    internal class CaraDmsAccessProvider: BaseDmsAccessProvider
    {
        private const string CARA_ENDPOINT = "Cara Endpoints";
        private const string DEFAULTVOLUMEPATHVALUE = "Cara";
        /// <summary>
        /// Cara access provider  constructor
        /// </summary>
        /// <param name="cacheID">cache ID</param>
        /// <param name="dmsCredential">dms  credential</param>
        public CaraDmsAccessProvider(string cacheID, DmsCredential dmsCredential) :base(cacheID, dmsCredential)
        {
        }
        /// <summary>
        /// GetDmsFile
        /// </summary>
        /// <param name="dmsVolume"></param>
        /// <param name="relativePath"></param>
        /// <param name="contenType"></param>
        /// <param name="multiContentType"></param>
        /// <returns>DmsFile</returns>
        internal override  WCF.DMS.Domain.DmsFile GetDmsFile(WCF.DMS.Domain.DmsVolume dmsVolume, string relativePath, string contenType = "", bool multiContentType=false)
        {
            // Leading backslashes are stripped so the path is always relative to the volume before
            // the base lookup.
            relativePath = relativePath.TrimStart('\\');
            // Always passes false for multiContentType, whatever the caller asked for.
            return base.GetDmsFile(dmsVolume, relativePath, contenType, false);
        }
        /// <summary>
        /// Gets the volume type
        /// </summary>
        /// <param name="dmsVolume"></param>
        /// <returns>type</returns>
        internal override DmsVolumeType GetVolumeType(WCF.DMS.Domain.DmsVolume dmsVolume)
        {
            return DmsVolumeType.ContentService;
        }
        /// <summary>
        /// Gets the volume by the path
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns>DMS volume</returns>
        internal override  WCF.DMS.Domain.DmsVolume GetDmsVolume(string fullPath)
        {
            WCF.DMS.Domain.DmsVolume dmsVolume = null;
            try
            {
                // Normalised first so that SplitFullName and the volume-name fallback both see the
                // path with its volume prefix.
                fullPath = GetRealFullPath(fullPath);
                string server, volumeName, volumePath;
                if (DmsMetaRepository.SplitFullName(GetClientEndPoint(), fullPath, out server, out volumeName, out volumePath) == false)
                {
                    // When the path cannot be split against the configured endpoint, the volume
                    // name is taken from the path itself.
                    volumeName = GetVolumeNameByPath(fullPath);
                }

                dmsVolume = GetDmsVolumeByVolumeName(volumeName);
            }
            catch (Exception ex)
            {
                // The exception is rethrown only when no volume was found; "throw ex" resets the
                // stack trace to this line.
                if (dmsVolume == null)
                    throw ex;
            }

            // Reached when lookup returned null without throwing, so a missing volume always ends
            // in an exception.
            if (dmsVolume == null)
            {
                throw new Exception(string.Format("Volume not found for path {0}", fullPath));
            }

            return dmsVolume;
        }
        /// <summary>
        /// GetVolumeNameByPath
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        private string GetVolumeNameByPath(string fullPath)
        {
            string volName = string.Empty;
            fullPath = fullPath.Trim(Path.DirectorySeparatorChar);
            var parts = fullPath.Split(Path.DirectorySeparatorChar);

            string fullName = fullPath;
            // Only a two-part path such as "Cara\Legacy" yields its second part, "Legacy"; any
            // other shape returns the whole trimmed path.
            if (parts.Length == 2)
            {
                fullName = parts[1];
                volName = fullName;
            }
            return fullName;
        }
        /// <summary>
        /// gets the dms folder
        /// </summary>
        /// <param name="dmsVolume"></param>
        /// <param name="relativeFolderPath"></param>
        /// <returns>Folder</returns>
        internal override WCF.DMS.Domain.DmsFolder GetDmsFolder(WCF.DMS.Domain.DmsVolume dmsVolume, string relativeFolderPath)
        {
            relativeFolderPath = relativeFolderPath.TrimStart('\\');
            return base.GetDmsFolder(dmsVolume, relativeFolderPath);
        }
        internal override string GetClientEndPoint()
        {
            string clientEndPoint = string.Empty;
            // Null when the "Cara Endpoints" app setting is absent.
            clientEndPoint = ConfigurationManager.AppSettings[CARA_ENDPOINT];
            return clientEndPoint;
        }
        /// <summary>
        ///  Prefixes the path with the configured default volume path unless it already starts with "Cara".
        /// Example:  Converts "Legacy\EN00OA000000000000048001621803710" to "Cara\Legacy\EN00OA000000000000048001621803710"
        /// </summary>
        /// <returns>Dms Style Path</returns>
        protected override string GetRealFullPath(string fullPath)
        {
            var defaultVolumePath = ViewerAppSettings.GetConfigValue<string>(DEFAULTVOLUMEPATHCONFIG, DEFAULTVOLUMEPATHVALUE);
            // The check is against the fixed "Cara" prefix, not the configured value, so a path
            // starting with "Cara" is never prefixed even when another default is configured.
            if (!fullPath.ToLower().StartsWith(DEFAULTVOLUMEPATHVALUE.ToLower()))
            {
                return defaultVolumePath + "\\" + fullPath;
            }
            return fullPath;
        }

        /// <summary>
        /// Return path relative to parent path 
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="parentPath"></param>
        /// <returns></returns>
        internal static string GetRelativePath(string fullPath, string parentPath)
        {
            // The parent path is escaped and matched case-insensitively, and only a leading
            // occurrence is removed. Example: "Cara\Legacy\Doc\" with parent "Cara"
            // gives "Legacy\Doc".
            return System.Text.RegularExpressions.Regex.Replace(fullPath.TrimEnd(Path.DirectorySeparatorChar), "^" + System.Text.RegularExpressions.Regex.Escape(parentPath), string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase)?.TrimStart(Path.DirectorySeparatorChar);
        }
        internal override DataTable ExecuteQuery(WCF.DMS.Domain.DmsVolume dmsVolume, string queryString)
        {
            // Queries are not available through this provider, so callers must not call
            // ExecuteQuery.
            throw new NotSupportedException();
        }
        /// <summary>
        ///  Gets the Dms configured in "VELTATIA.TRS.WCF.DMS.DmsAccessFactory.config" for the passed volume type
        /// </summary>
        /// <param name="volumeType"></param>
        /// <returns></returns>
        internal override string GetArchiveType(DmsVolumeType volumeType)
        {
            if(volumeType == DmsVolumeType.ContentService)
                return "Cara" ;
            return string.Empty;
        }

    }
}
