/*
 * Runs DQL queries against a Documentum repository and keeps some of the results in public
 * properties. Each query method gets a new repository service from the injected factory, times the
 * call, and disposes the service when done. Values placed inside quoted DQL literals are
 * quote-escaped first. On failure, some methods log and rethrow, GetFullPathFromQuery logs and
 * returns null, and RunQueryForCustomColumns logs and moves on to the next attribute.
 * RunQueryForCustomColumns widens an existing result table: it re-runs the caller's FROM/WHERE
 * clause once per custom attribute and joins the values back on r_object_id. GetFormats builds the
 * format-to-extension map that GetExtension reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;

namespace VELTATIA.TRS.API.Core.Business
{
    public class DocumentumQuery : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DocumentumQuery));

        private StringDictionary _formats;
        private string _folderFullPath;
        private DataTable _fileQueryResults;
        private DataTable _folderQueryResults;
        private DataTable _attribQueryResults;

        /// <summary>
        /// A factory rather than one instance: each query asks it for a fresh service. Dispose sets
        /// it to null, so any query run after Dispose fails when it invokes it.
        /// </summary>
        protected Func<IDmsMetaRepository> GetDmsMetaRepository { get; set; }

        public StringDictionary Formats
        {
            get { return _formats; }
            set { _formats = value; }
        }

        public string FolderFullPath
        {
            get { return _folderFullPath; }
            set { _folderFullPath = value; }
        }

        public DataTable FileQueryResults
        {
            get { return _fileQueryResults; }
            set { _fileQueryResults = value; }
        }

        public DataTable FolderQueryResults
        {
            get { return _folderQueryResults; }
            set { _folderQueryResults = value; }
        }

        public DataTable AttributeQueryResults
        {
            get { return _attribQueryResults; }
            set { _attribQueryResults = value; }
        }

        public DocumentumQuery(Func<IDmsMetaRepository> dmsMetaRepository)
        {
            GetDmsMetaRepository = dmsMetaRepository;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted DQL or DataTable.Select
        /// literal, e.g. O'Hara becomes O''Hara. A null value comes back as null.
        /// </summary>
        internal static string EscapeQuotes(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Loads the name, label and domain type of every attribute of docType into
        /// AttributeQueryResults, ordered by label. Returns true on success; on failure it logs and
        /// rethrows, so it never returns false.
        /// </summary>
        public bool RunQueryToRetrieveAttributesForDocType(DmsVolume vol, string docType)
        {
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "RunQueryToRetrieveAttributesForDocType"))
                using (IDmsMetaRepository service = GetDmsMetaRepository())
                {
                    string szDql = "SELECT attr_name, label_text, domain_type FROM dmi_dd_attr_info WHERE type_name = '{0}' order by label_text";
                    szDql = string.Format(szDql, EscapeQuotes(docType));
                    AttributeQueryResults = service.ExecuteQuery(vol.DmsRepositoryName, vol, szDql);
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("RunQueryToRetrieveAttributesForDocType threw exception: ", ex);
                }

                throw;
            }

        }

        /// <summary>
        /// Extracts the attribute name from a display string of the form "Label (attr_name)". It
        /// takes the text after the last "(" and drops the final character, taken to be ")". For
        /// "Author (authors)" (length 16, "(" at 7), Substring(8, 16 - 2 - 7 = 7) gives "authors".
        /// Text without "(" is returned unchanged.
        /// </summary>
        public string GetAttribNameFromTextBox(string attrib)
        {
            if (attrib.LastIndexOf("(") != -1)
            {
                return attrib.Substring(attrib.LastIndexOf("(") + 1, attrib.Length - 2 - attrib.LastIndexOf("("));
            }

            return attrib;
        }

        /// <summary>
        /// Adds one column per visible custom attribute and fills it from a separate query. Returns
        /// at once when the table is null or empty, or when there are no custom columns.
        /// </summary>
        internal void RunQueryForCustomColumns(DataTable table, DmsVolume volume, string srcQuery, IEnumerable<DmsCustomColumn> customColumns)
        {
            if (table == null || table.Rows.Count == 0 || customColumns == null)
            {
                return;
            }

            // Keeps only the FROM...WHERE part of the source query, cutting off the text before
            // the first "from" and everything from the first "order by" on. For example, "select
            // r_object_id, object_name from dm_document where x=1 order by object_name" becomes
            // "from dm_document where x=1 ".
            var query = srcQuery;
            var start = query.IndexOf("from", StringComparison.InvariantCultureIgnoreCase);
            if (start >= 0)
            {
                query = query.Substring(start);
            }
            var end = query.IndexOf("order by", StringComparison.InvariantCultureIgnoreCase);
            if (end >= 0)
            {
                query = query.Substring(0, end);
            }

            foreach (var item in customColumns.Where(x => x.CanVisible("Documentum", volume.Name)))
            {
                // Skips attributes that are already columns, so a repeated call doesn't try to add
                // a second column of the same name.
                if (table.Columns.IndexOf(item.Attribute) >= 0)
                {
                    continue;
                }

                try
                {
                    using (LogTimerFactory.DMSTimer(Log, "RunQueryForCustomColumns"))
                    using (IDmsMetaRepository service = GetDmsMetaRepository())
                    {
                        // Replaces each "dm_document" in the clause with the custom column's
                        // document type, so the attribute is read from that type.
                        string queryString = string.Format("select r_object_id,{0} {1} ", item.Attribute, query.Replace("dm_document", item.DocumentType));
                        DataTable result = service.ExecuteQuery(volume.DmsRepositoryName, volume, queryString);
                        // The column is added only after the query returns. If the query fails,
                        // the error is logged, this attribute gets no column, and the remaining
                        // attributes are still processed.
                        table.Columns.Add(item.Attribute);
                        foreach (DataRow row in result.Rows)
                        {
                            // Matches each result row to every table row with the same
                            // r_object_id. Table rows with no match keep DBNull in the new column.
                            string filter = "r_object_id='" + EscapeQuotes(row["r_object_id"].ToString()) + "'";
                            foreach (DataRow ds in table.Select(filter))
                            {
                                ds[item.Attribute] = row[item.Attribute];
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("RunQueryForCustomColumns throw an error: ", ex);
                }
            }
        }

        /// <summary>
        /// Returns the folder's r_folder_path, or null when no non-empty path comes back or the
        /// query fails. Errors are logged, not thrown. If several rows come back, the last
        /// non-empty path is used.
        /// </summary>
        public string GetFullPathFromQuery(DmsVolume vol, string folderID)
        {
            string fullPath = null;
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "GetFullPathFromQuery"))
                using (IDmsMetaRepository service = GetDmsMetaRepository())
                {

                    string szDql = "select DISTINCT r_folder_path from dm_folder where r_object_id = '{0}'";
                    szDql = string.Format(szDql, EscapeQuotes(folderID));
                    DataTable results = service.ExecuteQuery(vol.DmsRepositoryName, vol, szDql);

                    foreach (DataRow row in results.Rows)
                    {
                        if (row["r_folder_path"].ToString() != string.Empty)
                        {
                            fullPath = row["r_folder_path"].ToString();
                        }
                    }

                    return fullPath;
                }

            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("GetFullPathFromQuery threw exception: ", ex);
                }

                return null;
            }
        }

        /// <summary>
        /// Looks up the extension for a format name in the map from GetFormats. A null map, a null
        /// type or an unknown type all give an empty string. StringDictionary keys ignore case, so
        /// "PDF" matches "pdf".
        /// </summary>
        public string GetExtension(StringDictionary formats, string type)
        {
            if (formats == null) return string.Empty;
            var mimeTypeExtension = type == null ? string.Empty : formats[type];
            return (mimeTypeExtension == null) ? string.Empty : mimeTypeExtension;
        }

        /// <summary>
        /// Maps each dm_format name to its DOS extension, keeping only the first row for each name
        /// (names compared case-insensitively). A null result gives an empty map; failures are
        /// logged and rethrown.
        /// </summary>
        public StringDictionary GetFormats(DmsVolume volume)
        {
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "GetFormats"))
                using (IDmsMetaRepository service = GetDmsMetaRepository())
                {
                    var formats = new StringDictionary();
                    string query = "select name, dos_extension from dm_format";
                    var list = service.ExecuteQuery(volume.DmsRepositoryName, volume, query);
                    if (list != null)
                    {
                        foreach (DataRow row in list.Rows)
                        {
                            var formatValue = Convert.ToString(row["name"]);
                            if (!formats.ContainsKey(formatValue))
                            {
                                formats.Add(formatValue, Convert.ToString(row["dos_extension"]));
                            }
                        }
                    }
                    return formats;
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("GetFormats threw exception: ", ex);
                }

                throw;
            }
        }

        /// <summary>
        /// Only drops the factory. Services are already disposed after each query, and the result
        /// tables are left as they are.
        /// </summary>
        public void Dispose()
        {
            GetDmsMetaRepository = null;
        }
    }
}
