using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Administration of the monitored instances kept in VELVOVO_HEALTHMONITOR. An update or delete
    /// is true when it changed a row, false when no row has the ID, and null when the store gave no
    /// answer.
    /// </summary>
    public class HealthMonitorService : IHealthMonitorService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<IHealthMonitorDBAccess> GetHealthMonitorDBAccess { get; set; }

        public bool? UpdateAlias(long id, string alias)
        {
            Log.Debug($"UpdateAlias {id}: {alias}");
            var rows = GetHealthMonitorDBAccess().UpdateAlias(id, alias ?? string.Empty);
            return rows.HasValue ? rows.Value > 0 : null;
        }

        public bool? DeleteInstance(long id)
        {
            Log.Debug($"DeleteInstance {id}");
            var rows = GetHealthMonitorDBAccess().Delete(id);
            return rows.HasValue ? rows.Value > 0 : null;
        }

        /// <summary>
        /// Newest first; an empty table gives an empty list.
        /// </summary>
        public IList<VelvovoHealthMonitor> GetAll()
        {
            return GetHealthMonitorDBAccess().GetListHealthMonitor() ?? new List<VelvovoHealthMonitor>();
        }
    }
}
