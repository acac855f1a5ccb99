/*
 * Resolves volume types, folders and files on a repository that answers text queries through
 * DmsMetaRepository, with the endpoint read from app settings. The volume type is found by probing
 * a configured table: rows mean FirstDoc, anything else means Documentum. A folder lookup queries
 * dm_folder by path and then loads the first hit by its object id. A file lookup without a content
 * type tries each type mapped from the file extension. ExecuteQuery returns an empty table when
 * the endpoint can't run queries, and both GetVolumeType and the folder listing rely on that.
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
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace VELTATIA.TRS.Viewer.DmsUtility
{
    internal class DocumentumDmsAccessProvider : BaseDmsAccessProvider
    {
        private const string DOCUMENTUM_ENDPOINT = "Documentum Endpoints";
        private const string DEFAULTVOLUMEPATHVALUE = "documentum\\Docbases";

        #region Constructor

        public DocumentumDmsAccessProvider(string cacheID, DmsCredential dmsCredential)
            : base(cacheID, dmsCredential)
        {

        }

        #endregion

        #region Override Methods

        internal override DmsVolumeType GetVolumeType(WCF.DMS.Domain.DmsVolume dmsVolume)
        {
            // The probe table name comes from viewer configuration and is formatted straight into
            // the query text.
            string tableName = ViewerAppSettings.GetViewerConfigValue<string>("FirstDoc.IdentifyTable", "fdk_app_config");// determine if has FirstDoc IdentifyTable

            string queryString = string.Format("select * from {0}", tableName);

            // Any row in the probe table marks a FirstDoc volume. No rows, an empty table from an
            // endpoint that can't execute queries, or any failure all fall back to Documentum.
            try
            {
                DataTable dt = ExecuteQuery(dmsVolume, queryString);

                if (dt.Rows.Count > 0)
                {
                    return DmsVolumeType.FirstDoc;
                }

                return DmsVolumeType.Documentum;
            }
            catch
            {
                return DmsVolumeType.Documentum;
            }
        }

        internal override WCF.DMS.Domain.DmsFolder GetDmsFolder(WCF.DMS.Domain.DmsVolume dmsVolume, string relativeFolderPath)
        {
            string queryString = string.Empty;
            DataTable result = null;
            DataRowCollection rows = null;
            WCF.DMS.Domain.DmsFolder item = null;

            string clientEndPoint = GetClientEndPoint();

            try
            {
                // Folder paths in the query use forward slashes, so "\Cabinet\Sub\" becomes
                // "/Cabinet/Sub".
                relativeFolderPath = relativeFolderPath.Replace("\\", "/").TrimEnd('/');

                // Doubling single quotes keeps the path a single literal inside the quoted query.
                relativeFolderPath = relativeFolderPath.Replace("'", "''");

                queryString = string.Format("select r_object_id from dm_folder where any lower(r_folder_path) = lower('{0}')", relativeFolderPath);

                // This calls the repository directly. Unlike the ExecuteQuery override, it is not
                // skipped when the endpoint can't execute queries.
                result = DmsMetaRepository.ExecuteQuery(clientEndPoint, dmsVolume, queryString);
                rows = result.Rows;

                // Only the first matching id is used. Null is returned when no row matches or the
                // object loaded for that id isn't a folder.
                if (rows.Count >= 1)
                {
                    DmsObject dmsObject = this.DmsMetaRepository.VolumeGetDmsObjectFromID(dmsVolume, Convert.ToString(rows[0]["r_object_id"]));
                    if (dmsObject is WCF.DMS.Domain.DmsFolder) item = dmsObject as WCF.DMS.Domain.DmsFolder;
                }
                return item;
            }
            catch (Exception ex)
            {
                // The error is logged with the normalized, quote-doubled path and then rethrown.
                _log.Error(string.Format("Failed to get dms folder from relative path {0}.", relativeFolderPath), ex);
                throw ex;
            }
        }

        internal override WCF.DMS.Domain.DmsFile GetDmsFile(WCF.DMS.Domain.DmsVolume dmsVolume, string relativePath, string contenType = "", bool multiContentType = false)
        {
            try
            {
                // Without an explicit content type, each type mapped to the file's extension is
                // tried in order and the first file found wins. The multi flag tells the base call
                // whether more than one type exists.
                if (string.IsNullOrEmpty(contenType))
                {
                    var ext = Path.GetExtension(relativePath);
                    IList<string> contentTypes = this.DmsMetaRepository.VolumeDosExt2ContentType(dmsVolume, ext);
                    if (contentTypes != null && contentTypes.Count > 0)
                    {

                        bool hasMultiContentType = (contentTypes.Count > 1);
                        WCF.DMS.Domain.DmsFile file = null;
                        foreach (string contentTypeItem in contentTypes)
                        {
                            file = base.GetDmsFile(dmsVolume, relativePath, contentTypeItem, hasMultiContentType);
                            if (file != null)
                            {
                                return file;
                            }
                        }

                        if (file == null)
                        {
                            // The "FileNotFound|" prefix is what the catch below looks for to tell
                            // a missing file apart from other failures.
                            throw new Exception(string.Format("FileNotFound|" + relativePath));
                        }

                    }
                }

                // Reached when a content type was given, or when the extension maps to no type.
                return base.GetDmsFile(dmsVolume, relativePath, contenType);
            }
            catch (Exception ex)
            {
                _log.Error("There is an error during GetDmsFile.", ex);
                // An error whose message contains the marker is rethrown as a fresh FileNotFound
                // exception. Any other error is only logged, and the method returns null.
                if (ex.Message.IndexOf("FileNotFound") >= 0)
                {
                    throw new Exception(string.Format("FileNotFound|" + relativePath));
                }
            }

            return null;
        }

        internal DataTable GetFirstDocFoldersByFolderPath(WCF.DMS.Domain.DmsVolume dmsVolume, string path)
        {
            DataTable table = new DataTable();

            path = path.Replace("\\", "/").TrimEnd('/');
            // A root-only path such as "\" normalizes to empty, and an empty table is returned
            // without querying.
            if (path.Length == 0)
                return table;

            path = path.Replace("'", "''");

            string queryString = string.Empty;

            // Lists each folder beneath the path, descending into subfolders, with its id, name
            // and path. It goes through ExecuteQuery, so it yields an empty table when the
            // endpoint can't run queries.
            queryString = string.Format(@"select 
                                              r_object_id,
                                              object_name,
                                              r_folder_path	
                                        from dm_folder (all)
                                        where folder('{0}', DESCEND)", path);

            table = ExecuteQuery(dmsVolume, queryString);

            return table;
        }

        internal override DataTable ExecuteQuery(WCF.DMS.Domain.DmsVolume dmsVolume, string queryString)
        {
            DataTable table = new DataTable();

            string clientEndPoint = GetClientEndPoint();
            // An endpoint that doesn't support execution produces an empty table rather than an
            // error.
            if (this.DmsMetaRepository.CanSupportExecute(clientEndPoint))
                table = DmsMetaRepository.ExecuteQuery(clientEndPoint, dmsVolume, queryString);

            return table;
        }

        internal override string GetClientEndPoint()
        {
            string clientEndPoint = string.Empty;
            clientEndPoint = System.Configuration.ConfigurationManager.AppSettings[DOCUMENTUM_ENDPOINT];
            return clientEndPoint;
        }

        protected override string GetRealFullPath(string fullPath)
        {
            string defaultVolumePath = ViewerAppSettings.GetConfigValue<string>(DEFAULTVOLUMEPATHCONFIG, DEFAULTVOLUMEPATHVALUE);
            // The test uses the fixed literal. With the default setting, "Repo1\Folder" becomes
            // "documentum\Docbases\Repo1\Folder".
            if (!(fullPath.ToLower().StartsWith("documentum")))
                return defaultVolumePath + "\\" + fullPath;
            else
                return fullPath;
        }

        /// <summary>
        /// Removes a leading case-insensitive occurrence of parentPath;
        /// "X\Docs\a.pdf" with parent "X\Docs" gives "a.pdf".
        /// </summary>
        internal static string GetRelativePath(string fullPath, string parentPath)
        {
            // Trailing separators on fullPath are trimmed before the match, and leading ones on
            // the result after it. The parent is escaped, so only a literal match at the start is
            // removed.
            return Regex.Replace(fullPath.TrimEnd(Path.DirectorySeparatorChar), "^" + Regex.Escape(parentPath), string.Empty, RegexOptions.IgnoreCase).TrimStart(Path.DirectorySeparatorChar);
        }

        internal override string GetArchiveType(DmsVolumeType volumeType)
        {
            string repoType = string.Empty;

            // FirstDoc and Documentum map to their names. Unknown and any other type give an empty
            // string.
            switch (volumeType)
            {
                case DmsVolumeType.Documentum:
                    repoType = "Documentum";
                    break;
                case DmsVolumeType.FirstDoc:
                    repoType = "FirstDoc";
                    break;
                case DmsVolumeType.Unknown:
                default:
                    break;
            }
            return repoType;
        }

        #endregion
    }
}
