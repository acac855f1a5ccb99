using System;
using System.Collections;
using System.Data;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Win.Interface.Report;
using VELTATIA.TRS.ISM.Report.Interface.Models;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.ISM.Report.Logic
{
    /// <summary>
    /// Report texts shared by the reports, and the reports a user or group may run: a report is
    /// granted by an access entry of type Reports on its ID.
    /// </summary>
    public class ReportManager : IReportManager
    {
        [Dependency]
        public IServiceHelper ServiceHelper { get; set; }

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public Func<IDBAclEntryRepository> GetDBAclEntryRepository { get; set; }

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

        /// <summary>
        /// Every report of this program as a ReportPrivilege, checked when the security object
        /// (combined: or one of its groups) is granted it.
        /// </summary>
        public ArrayList GetReports(long securityObjectId, bool isCombined)
        {
            var granted = GetDBAclEntryRepository().GetObjectKey(securityObjectId, isCombined).Tables[0].Rows
                              .Cast<DataRow>().Select(row => Convert.ToInt64(row["ObjectKey"])).ToList();
            var reports = typeof(AbstractReportItem).Assembly.GetTypes()
                              .Where(type => type.IsSubclassOf(typeof(AbstractReportItem)) && !type.IsAbstract)
                              .Select(type => (AbstractReportItem)Container.Resolve(type))
                              .Select(report => new ReportPrivilege { Key = report.ID, ReportName = report.Name, Product = report.Product, Category = report.Category, Checked = granted.Contains(report.ID) });
            return new ArrayList(reports.OrderBy(report => report.Key).ToList());
        }

        /// <summary>
        /// Grants (isChecked) or revokes the report of the key for the security object.
        /// </summary>
        public void SaveReports(long securityObjectId, string securityObjectName, string reportKey, string reportName, bool isChecked)
        {
            var entry = new VelvovoAclentry { ObjectType = (int)DB.Interface.Tables.ObjectType.Reports, ObjectKey = long.Parse(reportKey), UserKey = securityObjectId };
            GetDBAclEntryRepository().DeleteDbObject(entry);
            if (isChecked)
            {
                entry.Privilege = (long)AccessPrivileges.Read;
                GetDBAclEntryRepository().AddNew(entry);
            }
        }
    }
}
