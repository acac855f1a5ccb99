using System;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.ISM.Report.Interface.Models;

namespace VELTATIA.TRS.ISM.Report.Logic
{
    /// <summary>
    /// Report texts shared by the reports.
    /// </summary>
    public class ReportManager
    {
        [Dependency]
        public IServiceHelper ServiceHelper { get; set; }

        /// <summary>
        /// The localized title of a data column: the resource of the key mapped to the column
        /// name, or the column name itself when it is not mapped or the resource is missing.
        /// </summary>
        public string GetUIResource(ResourceKey[] resourceKeys, string columnName)
        {
            var key = resourceKeys?.FirstOrDefault(k => string.Equals(k.ResName, columnName, StringComparison.OrdinalIgnoreCase));
            if (key == null || string.IsNullOrEmpty(key.ResKey))
                return columnName;
            var resources = ServiceHelper?.ResourceService;
            if (resources == null || !resources.HasResource(key.ResKey))
                return columnName;
            return resources.GetString(key.ResKey);
        }
    }
}
