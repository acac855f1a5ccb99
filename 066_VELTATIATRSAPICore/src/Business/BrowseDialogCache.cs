using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Cache;

namespace VELTATIA.TRS.API.Core.Business
{
    /// <summary>
    /// What the DMS browse dialog keeps between calls: the custom columns stored in the config
    /// table, read once and shared by every user until refreshed.
    /// </summary>
    public class BrowseDialogCache
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string DmsCustomColumnsKey = "DmsCustomColumns";

        [Dependency]
        public Func<DmsCustomColumn> CreateDmsCustomColumn { get; set; }

        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }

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
    }
}
