using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.API.Core.Business
{
    /// <summary>
    /// What the DMS browse dialog keeps between calls: the custom columns stored in the config
    /// table, read once and shared by every user until refreshed, and the descriptors of the
    /// documents a Documentum search found.
    /// </summary>
    public class BrowseDialogCache
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string DmsCustomColumnsKey = "DmsCustomColumns";

        [Dependency]
        public Func<DmsCustomColumn> CreateDmsCustomColumn { get; set; }

        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }

        [Dependency]
        public Func<DmsObjectDescriptor> CreateDmsObjectDescriptor { get; set; }

        [Dependency]
        public Func<DocumentumQuery> CreateDocumentumQuery { get; set; }

        protected ICacheManager CacheManager
        {
            get { return GetCacheFactory().GetCacheManager(typeof(BrowseDialogCache).FullName); }
        }

        /// <summary>
        /// The stored custom columns; read from the config table on first use.
        /// </summary>
        public IList<DmsCustomColumn> DmsCustomColumns
        {
            get
            {
                if (CacheManager.GetData(DmsCustomColumnsKey) is IList<DmsCustomColumn> columns)
                {
                    return columns;
                }
                RefreshDmsCustomColumns();
                return (IList<DmsCustomColumn>)CacheManager.GetData(DmsCustomColumnsKey);
            }
        }

        /// <summary>
        /// Reads the custom columns from the config table again.
        /// </summary>
        public void RefreshDmsCustomColumns()
        {
            var columns = CreateDmsCustomColumn().GetCustomColumns();
            CacheManager.AddOrUpdatePermanently(DmsCustomColumnsKey, columns);
            if (Log.IsDebugEnabled) Log.Debug($"RefreshDmsCustomColumns: {columns.Count} column(s)");
        }

        /// <summary>
        /// The descriptor of one rendition (content type) of the document in a Documentum search
        /// row (the DQL columns DmsSearch selects), kept under DMS, volume, object id and type so
        /// that the same row read again is not described twice. The size is in KB; the custom
        /// column attributes that the row holds become the descriptor's attributes.
        /// </summary>
        public DmsObjectDescriptor CacheFileDocumentumSearch(DataRow row, DmsVolume volume, string dms, string type, IList<DmsCustomColumn> customColumns)
        {
            var objectId = row["r_object_id"].ToString();
            var key = $"{dms}:{volume.Name}:{objectId}:{type}";
            if (CacheManager.GetData(key) is DmsObjectDescriptor cached)
            {
                return cached;
            }

            using (var query = CreateDocumentumQuery())
            {
                var name = row["object_name"].ToString();
                var folderPath = query.GetFullPathFromQuery(volume, row["i_folder_id"].ToString());
                var descriptor = CreateDmsObjectDescriptor();
                descriptor.InitilizeData(dms, volume.Name, name, row["r_version_label"].ToString(), objectId, row["i_chronicle_id"].ToString(),
                    string.IsNullOrEmpty(folderPath) ? name : folderPath.TrimEnd('/') + "/" + name, type,
                    Convert.ToDateTime(row["r_modify_date"]), row["r_content_size"], Convert.ToBoolean(row["r_is_virtual_doc"]),
                    query.GetExtension(query.GetFormats(volume), type), row["title"].ToString(), row["a_status"].ToString());
                descriptor.DocumentType = row["r_object_type"].ToString();
                descriptor.Size = Math.Round(descriptor.Size / 1024);
                descriptor.CacheKey = key;
                descriptor.Attributes = new Hashtable();
                foreach (var column in (customColumns ?? new List<DmsCustomColumn>()).Where(c => !string.IsNullOrEmpty(c.Attribute) && row.Table.Columns.Contains(c.Attribute)))
                {
                    descriptor.Attributes[column.Attribute] = Convert.ToString(row[column.Attribute]);
                }

                CacheManager.AddOrUpdate(key, descriptor);
                return descriptor;
            }
        }

        /// <summary>
        /// Gives the descriptor the values of the custom columns' attributes that the document has
        /// (several values joined by ", ").
        /// </summary>
        public void FillCustomColumnsAttribute(IList<DmsAttributeInfo> attributes, IList<DmsCustomColumn> customColumns, DmsObjectDescriptor descriptor)
        {
            descriptor.Attributes = descriptor.Attributes ?? new Hashtable();
            if (attributes == null || customColumns == null)
            {
                return;
            }

            foreach (var column in customColumns.Where(c => !string.IsNullOrEmpty(c.Attribute)))
            {
                var values = attributes.Where(a => string.Equals(a.Name, column.Attribute, StringComparison.OrdinalIgnoreCase))
                    .SelectMany(a => a.Values ?? new List<object>()).ToList();
                if (values.Count > 0)
                {
                    descriptor.Attributes[column.Attribute] = string.Join(", ", values);
                }
            }
        }
    }
}
