/*
 * Turns the current user's recent jobs into per-day counts of caching and discovery jobs for a
 * dashboard widget. GetCachingJobWidgets finds the widget's setting by name and turns its record
 * count into a window of days ending today. It queries the job report service for the user's jobs
 * in that window, passing the region lists taken from the license business. Each job's start time
 * is moved into the user's time zone and reduced to a date string, and the method then counts
 * caching and discovery jobs for each of the most recent dates. The injection constructor only
 * hands the data access to the base class, while the two-argument constructor also sets the
 * dashboard field and resolves the login and user services from the container.
 */
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Viewer.JobView.DataAccess.Interface;
using VELTATIA.TRS.Viewer.JobView.Entity;
using VELTATIA.TRS.Viewer.JobView.Logic;
using VELTATIA.TRS.Viewer.JobView.Service.Contract;
using VELTATIA.TRS.Viewer.Plugin;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Threading.Tasks;
using Unity;
using Dashboard = VELTATIA.TRS.API.Core.Business.Dashboard;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    public class JobCachingBusiness : JobViewBusiness
    {
        private readonly Dashboard _dashboardService;
        /// <summary>
        /// Name of the entry in the caller's widget settings that switches this widget on and holds
        /// its record count.
        /// </summary>
        private readonly string WIDGET_NAME = "viewer-caching-status";
        private ApiLoginService _apiLoginService;
        private ApiUserService _apiUserService;

        /// <summary>
        /// Unity sets this factory through property injection after construction.
        /// </summary>
        [Dependency]
        public Func<Dashboard> GetDashboardFunc { get; set; }

        [InjectionConstructor]
        public JobCachingBusiness(IJobDBAccess dbAccess) : base(dbAccess)
        {
        }

        public JobCachingBusiness(IJobDBAccess dbAccess, Dashboard dashboardService): base(dbAccess)
        {
            _dashboardService = dashboardService;
            _apiUserService = DIContainerAccess.Instance.Resolve<ApiUserService>();
            _apiLoginService = DIContainerAccess.Instance.Resolve<ApiLoginService>();
        }

        /// <summary>
        /// Returns an empty list when the settings are null or hold no entry with this widget's
        /// name, or when the report service returns null.
        /// </summary>
        public async Task<List<CachingJobWiget>> GetCachingJobWidgets(string userId, TimeSpan diffTime, string tabName, VELTATIA.TRS.API.Core.Models.WidgetSettingModel[] widgetSettings, string timeZoneid)
        {
            List<CachingJobWiget> result = new List<CachingJobWiget>();

            var widgetSetting = widgetSettings?.FirstOrDefault(s => s.Name == WIDGET_NAME);
            if (widgetSetting is not null)
            {
                // The matched setting is read as a MultiRecordsWidgetSettingModel, and a record
                // count of 0 falls back to 5 days.
                int pageSize = (widgetSetting as VELTATIA.TRS.API.Core.Models.MultiRecordsWidgetSettingModel).Records == 0
                    ? 5 : (widgetSetting as VELTATIA.TRS.API.Core.Models.MultiRecordsWidgetSettingModel).Records;

                // endTime is 23:59:59 today in server local time, and startDateTime steps back to
                // midnight pageSize-1 days earlier. For example, with pageSize 5 and today as day
                // D, endTime minus 5 days plus 1 second gives 00:00:00 on day D-4, so the window
                // spans five calendar days.
                DateTime endTime = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                DateTime startDateTime = endTime.AddDays(-pageSize).AddSeconds(1);

                LicenseBusiness businessFunc = DIContainerAccess.Instance.Resolve<LicenseBusiness>();
                List<string> listDTDSupport = businessFunc.GetListDTDSupport();
                List<string> listDTDeCTD4Support = businessFunc.GetListDTDeCTD4Support();
                List<string> listDTDEAEUSupport = businessFunc.GetListDTDEAEUSupport();

                // The lists become comma-separated strings, and "eCTD4" is removed from each entry
                // of the second list.
                string regionSupporteCTD = string.Join(",", listDTDSupport.Select(key => key));
                string regionSupporteCTD4 = string.Join(",", listDTDeCTD4Support.Select(key => key.Replace("eCTD4", "")));
                string regionSupportEAEU = string.Join(",", listDTDEAEUSupport.Select(key => key));
                // PageSize Int32.MaxValue fetches every matching job in one page, so the date
                // trimming below sees all of them. Region lists that join to an empty string are
                // sent as "None".
                CachingJobReportPagingCondition condition = new CachingJobReportPagingCondition
                {
                    PageIndex = 1,
                    PageSize = Int32.MaxValue,
                    DossierType = "1,0,1,3,4",
                    JobType = "-1,1,4,2,8,5,7,6,10,11,0",
                    SortColumn = "StartDateTime",
                    SortType = "ASC",
                    Status = "-1,0,1,3",
                    UserId = userId,
                    StartDateTime = startDateTime.ToString("yyyy/MM/dd"),
                    EndDateTime = $"{endTime.ToString("yyyy/MM/dd")} 23:59:59",
                    FilterObjectList = new List<VELTATIA.TRS.Viewer.Entity.Report.FilterObject>() {
                        new VELTATIA.TRS.Viewer.Entity.Report.FilterObject(){ ColumnName = "JobType",DataType = OleDbType.Integer,Type = VELTATIA.TRS.Viewer.Entity.FilterType.None ,Value= "-2" },
                        new VELTATIA.TRS.Viewer.Entity.Report.FilterObject(){ ColumnName = "DossierType",DataType = OleDbType.VarWChar,Type= VELTATIA.TRS.Viewer.Entity.FilterType.None ,Value="-2"},
                        new VELTATIA.TRS.Viewer.Entity.Report.FilterObject(){ ColumnName = "FolderName",DataType = OleDbType.VarWChar,Type = VELTATIA.TRS.Viewer.Entity.FilterType.None ,Value=""},
                        new VELTATIA.TRS.Viewer.Entity.Report.FilterObject(){ ColumnName = "RepositoryName",DataType = OleDbType.VarWChar,Type = VELTATIA.TRS.Viewer.Entity.FilterType.None ,Value=""},
                        new VELTATIA.TRS.Viewer.Entity.Report.FilterObject(){ ColumnName = "StartDateTime",DataType = OleDbType.Integer,Type= VELTATIA.TRS.Viewer.Entity.FilterType.None ,Value=""},
                        new VELTATIA.TRS.Viewer.Entity.Report.FilterObject(){ ColumnName = "EndDateTime",DataType = OleDbType.Integer, Type = VELTATIA.TRS.Viewer.Entity.FilterType.None, Value= "1991-01-01 00:00:00" },
                        new VELTATIA.TRS.Viewer.Entity.Report.FilterObject(){ ColumnName = "UpdatingBy",DataType = OleDbType.Integer, Type = VELTATIA.TRS.Viewer.Entity.FilterType.None, Value= "1991-01-01 00:00:00" },
                        new VELTATIA.TRS.Viewer.Entity.Report.FilterObject(){ ColumnName = "StatusFlag",DataType = OleDbType.VarWChar,Type= VELTATIA.TRS.Viewer.Entity.FilterType.None ,Value="-2"}
                    },
                    ListRegionSupporteCTD = string.IsNullOrEmpty(regionSupporteCTD) ? "None" : regionSupporteCTD,
                    ListRegionSupporteCTD4 = string.IsNullOrEmpty(regionSupporteCTD4) ? "None" : regionSupporteCTD4,
                    ListRegionSupportEAEU = string.IsNullOrEmpty(regionSupportEAEU) ? "None" : regionSupportEAEU
                };

                // Resolves IJobViewService from the container and runs the caching report with the
                // condition built above.
                JobViewReport resultData = DIContainerAccess.Instance.ResolveFunc((IJobViewService e) => e.GetCachingJobReport(condition));
                if (resultData is not null)
                {
                    // A job with no StartDateTime is counted under the current time. Caching and
                    // Discovery are 1 or 0 flags, set by a case-insensitive substring match on the
                    // text of JobType.
                    List<CachingJobWiget> data = resultData.JobViewList.Select(x => new CachingJobWiget
                    {
                        CachedDate = FormatDateAccordingTimezone(x.StartDateTime ?? DateTime.Now, timeZoneid),
                        CachedOnlyDate = FormatDateAccordingTimezone(x.StartDateTime ?? DateTime.Now, timeZoneid).ToString("yyyy/MM/dd"),
                        Caching = x.JobType.ToString().ToLower().Contains("caching") ? (long)1 : 0,
                        Discovery = x.JobType.ToString().ToLower().Contains("discovery") ? (long)1 : 0
                    }).ToList();

                    // Distinct keeps the order in which dates first appear, so the output follows
                    // the report's ascending StartDateTime sort unless trimming reorders it.
                    List<string> listDateWithoutDups = data.Select(x => x.CachedOnlyDate).Distinct().ToList();
                    if (listDateWithoutDups.Count > pageSize)
                    {
                        // yyyy/MM/dd strings sort chronologically, so this keeps the latest
                        // pageSize dates and puts them back in ascending order. For example, 7
                        // distinct dates with pageSize 5 keep the last 5.
                        listDateWithoutDups = listDateWithoutDups.OrderByDescending(x => x).Take(pageSize).OrderBy(x => x).ToList();
                    }

                    foreach (string date in listDateWithoutDups)
                    {
                        // Builds one entry per date, counting that date's flagged jobs. CachedDate
                        // is parsed back from the date string with Convert.ToDateTime, which uses
                        // the current culture.
                        result.Add(new CachingJobWiget
                        {
                            CachedDate = Convert.ToDateTime(date),
                            CachedOnlyDate = date,
                            Caching = data.Where(x => x.CachedOnlyDate == date && x.Caching != 0).Count(),
                            Discovery = data.Where(x => x.CachedOnlyDate == date && x.Discovery != 0).Count()
                        });
                    }
                }

                return result;
            }

            return result;
        }

        /// <summary>
        /// Treats the value as server local time and converts it to the zone named by timeZoneid
        /// through DateTimeHelper.
        /// </summary>
        private DateTime FormatDateAccordingTimezone(DateTime datetime, string timeZoneid)
        {
            return DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(datetime, timeZoneid);
        }
    }
}
