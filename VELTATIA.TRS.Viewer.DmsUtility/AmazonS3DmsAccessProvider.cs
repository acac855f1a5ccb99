/*
 * Adapts the shared DMS access provider to S3 volumes. A path without the "amazons3" prefix gets
 * the configured default volume path put in front of it. DmsMetaRepository then splits the volume
 * name out of the path, using an endpoint read from app settings. File and folder lookups go to
 * the base provider with leading backslashes removed. Volume type and archive type are fixed to
 * the S3 values, and free-form queries are refused.
 */
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Implementation.MD5;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Common.Win.IO;
using System;
using System.Data;
using System.Text.RegularExpressions;

namespace VELTATIA.TRS.Viewer.DmsUtility
{
    internal class AmazonS3DmsAccessProvider : BaseDmsAccessProvider
    {
        private const string AMAZON_S3_ENDPOINT = "AmazonS3 Endpoints";
        private const string DEFAULTVOLUMEPATHVALUE = "AmazonS3";

        public AmazonS3DmsAccessProvider(string cacheID, DmsCredential dmsCredential)
            : base(cacheID, dmsCredential)
        {

        }

        internal override WCF.DMS.Domain.DmsFile GetDmsFile(WCF.DMS.Domain.DmsVolume dmsVolume, string relativePath, string contenType = "", bool multiContentType = false)
        {
            // Relative paths are looked up without a leading backslash, so "\docs\a.pdf" becomes
            // "docs\a.pdf". multiContentType is not passed on to the base call.
            return base.GetDmsFile(dmsVolume, relativePath.TrimStart('\\'), contenType);
        }

        internal override DmsVolumeType GetVolumeType(WCF.DMS.Domain.DmsVolume dmsVolume)
        {
            return DmsVolumeType.AmazonS3;
        }

        internal override WCF.DMS.Domain.DmsVolume GetDmsVolume(string fullPath)
        {
            WCF.DMS.Domain.DmsVolume volume = null;
            try
            {
                fullPath = GetRealFullPath(fullPath);

                // Get volume name
                string retType;
                string volumeName;
                string volumePath;
                // When the repository can't split the normalized path for this endpoint, the
                // volume name is taken from the path segments instead.
                if (!this.DmsMetaRepository.SplitFullName(GetClientEndPoint(), fullPath, out retType, out volumeName, out volumePath))
                {
                    volumeName = GetVolumeNameByPath(fullPath);
                }

                volume = GetDmsVolumeByVolumeName(volumeName);
            }
            catch (Exception ex)
            {
                // volume is assigned only by the last statement of the try. It is therefore still
                // null whenever this block runs, and every exception is rethrown.
                if (volume == null)
                    throw ex;
            }

            if (volume == null)
            {
                // The message carries the normalized path, not the path the caller passed in.
                throw new Exception(string.Format("Volume not found for path {0}", fullPath));
            }

            return volume;
        }

        private string GetVolumeNameByPath(string fullPath)
        {
            fullPath = fullPath.Trim(Path.DirectorySeparatorChar);

            string[] tmp = fullPath.Split(Path.DirectorySeparatorChar);
            // Exactly two segments, such as a root and a bucket, give the second one. One segment,
            // or three or more, give the whole trimmed path.
            string volumeName = (tmp.Length == 2) ? tmp[1] : fullPath;

            return volumeName;
        }

        internal override WCF.DMS.Domain.DmsFolder GetDmsFolder(WCF.DMS.Domain.DmsVolume dmsVolume, string relativeFolderPath)
        {
            return base.GetDmsFolder(dmsVolume, relativeFolderPath.TrimStart('\\'));
        }

        internal override string GetClientEndPoint()
        {
            string clientEndPoint = string.Empty;
            // Null when the key is absent from the configuration file.
            clientEndPoint = System.Configuration.ConfigurationManager.AppSettings[AMAZON_S3_ENDPOINT];
            return clientEndPoint;
        }

        protected override string GetRealFullPath(string fullPath)
        {
            string defaultVolumePath = ViewerAppSettings.GetConfigValue<string>(DEFAULTVOLUMEPATHCONFIG, DEFAULTVOLUMEPATHVALUE);
            // The prefix test uses the fixed literal, not the configured value. With the default
            // setting, "bucket\a.pdf" becomes "AmazonS3\bucket\a.pdf".
            if (!(fullPath.ToLower().StartsWith("amazons3")))
                return defaultVolumePath + "\\" + fullPath;
            else
                return fullPath;
        }

        /// <summary>
        /// Removes a leading case-insensitive occurrence of parentPath, then any leading separators.
        /// </summary>
        internal static string GetRelativePath(string fullPath, string parentPath)
        {
            // The parent is escaped, so dots and backslashes match literally, and it must match at
            // the very start. With backslash separators, "AmazonS3\b\a.pdf\" and parent
            // "amazons3\b" give "a.pdf".
            return Regex.Replace(fullPath.TrimEnd(Path.DirectorySeparatorChar), "^" + Regex.Escape(parentPath), string.Empty, RegexOptions.IgnoreCase).TrimStart(Path.DirectorySeparatorChar);
        }

        internal override DataTable ExecuteQuery(WCF.DMS.Domain.DmsVolume dmsVolume, string queryString)
        {
            throw new NotSupportedException();
        }

        internal override string GetArchiveType(DmsVolumeType volumeType)
        {
            if (volumeType == DmsVolumeType.AmazonS3)
            {
                return DEFAULTVOLUMEPATHVALUE;
            }
            return string.Empty;
        }
    }
}
