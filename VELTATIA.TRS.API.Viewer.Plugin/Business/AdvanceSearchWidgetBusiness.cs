/*
 * Builds chart data for advance-search dashboard widgets and exports it to HTML, Excel or CSV
 * files. Each public entry point first loads the dossiers of a saved advanced search, keeping only
 * those the current user is licensed and granted to see. It then flattens them into
 * AdvanceSearchDbModel rows. Those rows are grouped by property name, through reflection, into
 * pie/bar totals or a pivot matrix. Colors come from the widget's JSON configuration in the
 * dashboard settings, with the shared default palette as fallback. The export path runs the same
 * grouping on a region-filtered row set and writes the files into a fresh per-call folder under
 * the session folder.
 */
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;
using VELTATIA.TRS.API.Viewer.Plugin.Controllers;
using VELTATIA.TRS.API.Viewer.Plugin.Helper;
using VELTATIA.TRS.API.Viewer.Plugin.Models.AdvanceSearch;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets;
using VELTATIA.TRS.API.Viewer.Plugin.Resources;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Utility;
using VELTATIA.TRS.Viewer.AdvancedSearch.Entity;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.Dossier.Logic;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using UserPrivilegeOption = VELTATIA.TRS.API.Viewer.Plugin.Models.Admin.ReviewAndEditWorkflow;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// Holds per-instance state (the localizer factory and the cached export row limit), so one
    /// instance carries that state across every call made on it.
    /// </summary>
    public class AdvanceSearchWidgetBusiness : ViewerBaseBusiness
    {
        // Constructor
        public AdvanceSearchWidgetBusiness(IDossierSearchDBAccess dbAccess)
        {
            // The search data access is the only constructor-injected dependency; every other
            // collaborator below is resolved from the global container when the instance is built.
            _dbAccess = dbAccess;
            _advancedSearchBusiness = DIContainerAccess.Instance.Resolve<IAdvancedSearchBusiness>();
            _licenseBusinessViewer = DIContainerAccess.Instance.Resolve<LicenseBusiness>();

            // The ACL data access is resolved with the single constructor argument false and then
            // handed to the granted-object business, so access checks in this class go through
            // that particular instance.
            IAclEntryDBAccess ACLDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object>() { false });
            _grantedBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object>() { ACLDBAccess });
            // The palette is indexed by position in several places, and its last entry is reserved
            // for "Total" cells in the pivot export.
            _colorDefault = CommonHelper.DefaultColors;
            _serviceHelper = DIContainerAccess.Instance.Resolve<ServiceHelper>();
            _userPrivilegeBusiness = DIContainerAccess.Instance.Resolve<UserPrivilegeBusiness>();
        }

        // Properties
        [Dependency]
        public Func<Core.Business.Dashboard> DashboardFunc { get; set; }

        /// <summary>
        /// Reassigned at the start of each chart and status-format call to read the localizer
        /// factory from the current request's services, so it reflects whichever request called
        /// last.
        /// </summary>
        private Func<IStringLocalizerFactory> _localizerFactory { get; set; }

        // Fields
        private readonly IDossierSearchDBAccess _dbAccess;
        private readonly IAdvancedSearchBusiness _advancedSearchBusiness;
        private readonly IGrantedObjectBusiness _grantedBusiness;
        private readonly UserPrivilegeBusiness _userPrivilegeBusiness;
        private readonly LicenseBusiness _licenseBusinessViewer;
        private IServiceHelper _serviceHelper;

        private const string Unknown_Text = "Unknown";
        private const string Total_Text = "Total";
        private const string Status_Field = "Status";
        private const string NonEctd = "Non-eCTD";
        private const string DefaultAdvanceSearchName = "advance-search";
        private const string eCTD4 = "eCTD4";
        private readonly string[] _colorDefault;

        private readonly ILog _log = LogManager.GetLogger(typeof(AdvanceSearchWidgetBusiness));

        /// <summary>
        /// 1,048,576 is the row count of a single xlsx worksheet; it is the fallback per-file row
        /// limit for Excel and CSV exports.
        /// </summary>
        public const int MAX_ROWS = 1048576;
        /// <summary>
        /// The value -1 marks "not read yet"; any value of zero or more is treated as already
        /// loaded.
        /// </summary>
        private int _limitRowExport = -1;
        /// <summary>
        /// Reads the limit lazily once per instance and then serves the cached value. A missing
        /// setting, an unparsable number or any exception while reading falls back to MAX_ROWS.
        /// </summary>
        protected int LimitRowExport
        {
            get
            {
                try
                {
                    if (_limitRowExport < 0)
                    {
                        var number = VELTATIA.TRS.Viewer.Configuration.ViewerAppSettings.Configuration?.AppSettings?.Settings?["ExportDossier.LimitRowExport"]?.Value;
                        // An empty or absent setting yields MAX_ROWS. A value such as "5000" caps
                        // each export file at 5000 dossier rows.
                        _limitRowExport = string.IsNullOrEmpty(number) ? MAX_ROWS : int.Parse(number);
                    }
                }
                catch
                {
                    _limitRowExport = MAX_ROWS;
                }
                return _limitRowExport;
            }
        }

        /// <summary>
        /// Returns chart data plus the flattened rows used to draw it. Cancellation is only checked
        /// before any work starts, so a request cancelled later still runs to completion.
        /// </summary>
        public AdvanceSearchReponseModel GetWidgetData(HttpContext httpContext, CancellationToken cancellationToken, AdvanceSearchViewModel advanceSearchModel)
        {
            var result = new AdvanceSearchReponseModel();
            var dossierData = new List<AdvanceSearchDbModel>();

            if (cancellationToken.IsCancellationRequested)
            {
                return result;
            }

            // Applies the saved search, the eStar/eCopy feature licenses, the DTD license per type
            // and region, and the user's ACL grants, in that order.
            var dossiers = GetDossierByAdvanceSearchWithPrivilege(advanceSearchModel.AdvanceKey);
            if (dossiers.Count == 0)
            {
                // The text goes out in Message with Data and ExportData left unset, unlike the
                // cancelled case, which returns an empty model with no message.
                return new AdvanceSearchReponseModel { Message = "No any dossiers to show data" };
            }

            // filter by region widget
            if (advanceSearchModel.Regions != null && advanceSearchModel.Regions.Count > 0)
            {
                // Region matching here ignores case, while the export path later matches regions
                // exactly.
                dossiers = dossiers.Where(d => advanceSearchModel.Regions.Contains(d.Region, StringComparer.OrdinalIgnoreCase)).ToList();
            }

            // Convert data of dossiers
            foreach (var dossier in dossiers)
            {
                // Raw values are normalised for display. "--" becomes "Unknown", an empty
                // repository name becomes "Unknown", and Non-eCTD dossiers get an empty workflow
                // text that FormatStatusWFText turns into "Unknown".
                dossierData.Add(new AdvanceSearchDbModel
                {
                    Region = FormatUnknownValue(dossier.Region),
                    RepositoryOrConnectionName = string.IsNullOrEmpty(dossier.RepositoryOrConnectionName) ? Unknown_Text : FormatUnknownValue(dossier.RepositoryOrConnectionName),
                    Status = FormatStatusWFText(httpContext, dossier.DossierType == NonEctd ? "" : dossier.WorkflowStatus.ToString() ),
                    Subtype = FormatUnknownValue(dossier.Subtype),
                    Type = FormatUnknownValue(dossier.DossierType.ToString()),
                    HasCorrespondence = FormatUnknownValue(dossier.HasCorrespondence.ToString())
                });
            }


            // The chart type is compared without regard to case, so "pivot" and "PIVOT" both take
            // the pivot branch. Any other value, including Bar and Pie, is grouped as a pie/bar
            // chart.
            if (advanceSearchModel.TypeChart.ToLower() == "Pivot".ToLower())
            {
                result.Data = GetDataPivotChart(httpContext, dossierData, advanceSearchModel.WidgetName, advanceSearchModel.Row, advanceSearchModel.Column);
            } else
            {
                result.Data = GetDataForPieAndBarChart(httpContext, dossierData, advanceSearchModel.WidgetName, advanceSearchModel.GroupBy);
            }
            result.ExportData = dossierData;
            return result;
        }

        // Get all dossiers of dynamic search with permission of user
        private List<Dossier> GetDossierByAdvanceSearchWithPrivilege(int advanceKey)
        {
            // An unknown or deleted search key yields an empty list, which callers treat as
            // "nothing to show".
            var dossierfilter = new List<Dossier>();

            SearchFilter searchFilter = _advancedSearchBusiness.GetAdvancedSearch(advanceKey);
            if (searchFilter is null)
            {
                return dossierfilter;
            }
            var values = searchFilter.SearchCriteriaList;

            // The saved criteria are run against the global criteria definitions, scoped to the
            // current user's ID.
            List<DossierSearchCriteria> lstSearchCriteriaFieldDefinition = DossierCriteriaConfiguration.Instance.DossierSearchCriteriaList;
            var dossiersAdvanceSearch = _dbAccess.GetDossiersBySearchCriteria(lstSearchCriteriaFieldDefinition, values, CurrentUser.ID);

            // The user's grants for the Dossier object type are loaded once here and reused for
            // every dossier checked in the loop.
            List<ObjectAccess> lstAccess = _grantedBusiness.GetUserGrantedAccess(CurrentUser.ID, (long)VELTATIA.TRS.Viewer.Entity.ObjectType.Dossier);
            
            var myLicenseBiz = DIContainerAccess.Instance.Resolve<UserPrivilegeBusiness>();

            // privilege feature eStar, eCopy
            var hasLicenseEstar = myLicenseBiz.CheckFeatureLicenseOfUser("eStar");
            // Both feature licenses are checked once per call, not once per dossier.
            var hasLicenseEcopy = myLicenseBiz.CheckFeatureLicenseOfUser("eCopy");

            foreach (var dossier in dossiersAdvanceSearch)
            {
                var isNonEtcd = dossier.DossierType == NonEctd;
                // Subtype is compared without regard to case, so "ESTAR" is treated like "eStar".
                // A Non-eCTD dossier with one of these subtypes is dropped when the user lacks the
                // matching feature license.
                var isNonEtcdEstar = dossier.Subtype.Equals("eStar", StringComparison.OrdinalIgnoreCase);
                var isNonEtcdEcopy = dossier.Subtype.Equals("eCopy", StringComparison.OrdinalIgnoreCase);
                if ((isNonEtcd && isNonEtcdEstar) && !hasLicenseEstar) continue;
                if ((isNonEtcd && isNonEtcdEcopy) && !hasLicenseEcopy) continue;
                // A dossier is kept only when its type/region license passes and the user has an
                // access right to it; either check failing drops it silently.
                if (HasLicense(dossier) && _grantedBusiness.HasAccessRight(lstAccess, CurrentUser.ID, dossier, VELTATIA.TRS.Viewer.Entity.ObjectType.Dossier))
                {
                    dossierfilter.Add(dossier);
                }
            }

            return dossierfilter;
        }

        /// <summary>
        /// Groups rows by the value of one named property, for example Region. Rows [EU, EU, US]
        /// become EU=2 and US=1. The optional regions filter is used only by the export path, and
        /// only that branch numbers the groups with Index 1..n.
        /// </summary>
        private List<PieAndBarChartModel> GetDataForPieAndBarChart(HttpContext httpContext, List<AdvanceSearchDbModel> dossiers, string name, string groupByField, List<string> regions = null)
        {
            var result = new List<PieAndBarChartModel>();

            // Captures the current request so the localized error message below comes from that
            // request's culture.
            _localizerFactory = () =>
            {
                return httpContext.RequestServices.GetService(typeof(IStringLocalizerFactory)) as IStringLocalizerFactory;
            };
            IStringLocalizer stringLocalizer = _localizerFactory().Create(typeof(ViewerPluginResource));

            try
            {
                // Grouping by Status requires at least one WorkflowEdit viewer license; without
                // one an empty chart is returned rather than an error.
                if (groupByField == Status_Field)
                {
                    if (!IsHaveLicenseWorkflow())
                    {
                        return new List<PieAndBarChartModel>();
                    }
                }
                string field = GetFieldDossier(groupByField);
                // A mapped field name that is empty produces an empty chart.
                if (string.IsNullOrEmpty(field)) return result;

                // filter by region widget
                if (regions != null && regions.Count > 0)
                {
                    // This match is exact and case-sensitive. Index is assigned in grouping order,
                    // so it follows the order in which each value first appears among the filtered
                    // rows.
                    result = dossiers.Where(reg => regions.Contains(reg.Region))
                        .GroupBy(x => PropertyStringValueGetter(field, x))
                        .Select((x, index) => new PieAndBarChartModel
                        {
                            Index = index + 1,
                            TypeName = x.Key.ToString(),
                            Total = x.Count()
                        })
                        .ToList();
                } else
                {
                    // Without a region filter, Index is left at its default value, so callers of
                    // this branch do not rely on it.
                    result = dossiers
                        .GroupBy(x => PropertyStringValueGetter(field, x))
                        .Select(x => new PieAndBarChartModel
                        {
                            TypeName = x.Key.ToString(),
                            Total = x.Count()
                        })
                        .ToList();
                }

                // Colors are assigned in grouping order, before sorting, so the palette fallback
                // depends on the order in which values first appear, not on the final alphabetical
                // order.
                SetColorPieAndBarChart(name, result);

                // The result is sorted by TypeName. The export callers sort it again by Index to
                // restore the grouping order.
                return result.OrderBy(x => x.TypeName).ToList();
            }
            catch (Exception ex) 
            {
                _log.Error(ex.Message);
                // Every failure, including an unknown property name hitting the reflection getter,
                // is logged by message and replaced with the localized generic request error. The
                // original exception is not kept as the inner exception.
                throw new Exception(stringLocalizer["general.request.error"]?.Value);
            }
        }

        // Set color for Pie and Bar chart
        private void SetColorPieAndBarChart(string name, List<PieAndBarChartModel> widgetData)
        {

            using Core.Business.Dashboard dashboardBiz = this.DashboardFunc();
            // Each call creates a new Dashboard through the injected factory and disposes it when
            // the method ends.
            DashboardTabSettings dashboardSetting = dashboardBiz.GetAllDashboard();
            if (dashboardSetting is not null)
            {
                // The widget is looked up by name across all dashboard tabs, and the first widget
                // with that name wins. Tabs without a widget list are skipped.
                var _config = dashboardSetting.Settings
                    .Where(x => x.Widgets != null)
                    .SelectMany(x => x.Widgets)
                    .FirstOrDefault(x => x.Name == name)?.Configuration;

                if (!string.IsNullOrEmpty(_config))
                {
                    // The configuration is stored as JSON text and mapped onto
                    // AdvanceSearchConfigurationModel. Invalid JSON throws here, which
                    // GetDataForPieAndBarChart turns into the localized error.
                    var configModel = JsonConvert.DeserializeObject<AdvanceSearchConfigurationModel>(_config);
                    if (configModel?.Colors != null)
                    {
                        for (int i = 0; i < widgetData.Count; i++)
                        {
                            var configColorModel = configModel.Colors.FirstOrDefault(x => x.Field == widgetData[i].TypeName);
                            // A configured color for the group's value wins; otherwise the group
                            // takes the palette entry at its position. For example, the third
                            // group uses _colorDefault[2].
                            widgetData[i].Color = configColorModel != null ? configColorModel.Color : _colorDefault[i];
                        }
                        return;
                    }
                }
                else
                {
                    // This branch runs when the widget has no configuration, and colors come from
                    // the palette by position only. When a configuration exists but holds no color
                    // list, no color is set at all.
                    for (int i = 0; i < widgetData.Count; i++)
                    {
                        widgetData[i].Color = _colorDefault[i];
                    }
                }
            }

        }

        // get data pivot chart
        private List<PivotChartModel> GetDataPivotChart(HttpContext httpContext, List<AdvanceSearchDbModel> dossiers, string name, string groupByField1, string groupByField2, List<string> regions = null)
        {
            // The localizer is bound to this request so that any failure below is reported in the
            // caller's language.
            _localizerFactory = () =>
            {
                return httpContext.RequestServices.GetService(typeof(IStringLocalizerFactory)) as IStringLocalizerFactory;
            };
            IStringLocalizer stringLocalizer = _localizerFactory().Create(typeof(ViewerPluginResource));

            var actualChart = new List<PivotChartModel>();

            try
            {
                // filter by region widget
                if (regions != null && regions.Count > 0)
                {
                    // The export path passes raw region codes, so this match is exact, with "--"
                    // standing for unknown regions.
                    dossiers = dossiers.Where(x => regions.Contains(x.Region)).ToList();
                }

                // Running sum over all cells visited so far. It is written into a "Total" entry
                // after each row value, so the entry added last holds the grand total.
                int countTotalAfterField1 = 0;
                var fieldM = new List<string>();
                var fieldN = new List<string>();
                var tempModel = new List<TempPivotChartModel>();
                // get distinct field M and field N
                if (groupByField1 == Status_Field || groupByField2 == Status_Field)
                {
                    // The pivot needs the WorkflowEdit license whenever either axis is Status;
                    // without it the chart comes back empty.
                    if (!IsHaveLicenseWorkflow())
                    {
                        return actualChart;
                    }
                }
                // UI labels are mapped to property names before reflection. For example,
                // "Repository Name" becomes RepositoryOrConnectionName.
                string field1 = GetFieldDossier(groupByField1);
                string field2 = GetFieldDossier(groupByField2);

                foreach (var item in dossiers)
                {
                    fieldM.Add(PropertyStringValueGetter(field1, item));
                    fieldN.Add(PropertyStringValueGetter(field2, item));
                }

                // Distinct keeps first-seen order, which fixes the order of rows and columns
                // before the final sort.
                fieldM = fieldM.Distinct().ToList();
                fieldN = fieldN.Distinct().ToList();

                // Every combination of row and column value gets a cell, including zero counts, so
                // the export matrix has a value for every pair. Each cell rescans all rows, which
                // costs M × N × rows reflection reads.
                for (int i = 0; i < fieldM.Count; i++)
                {
                    int countTotalAfterField2 = 0;
                    for (int j = 0; j < fieldN.Count; j++)
                    {
                        int count = 0;
                        // count of fieldM vs fieldN
                        foreach (var item in dossiers)
                        {
                            if (PropertyStringValueGetter(field1, item) == fieldM[i] && PropertyStringValueGetter(field2, item) == fieldN[j])
                            {
                                count++;
                            }
                        }
                        // A and B are the row and column values, and Value is the number of
                        // dossiers that have both.
                        actualChart.Add(new PivotChartModel
                        {
                            A = fieldM[i],
                            B = fieldN[j],
                            Value = count
                        });
                        // count all of fieldN
                        if (tempModel.Count >= fieldN.Count)
                        {
                            // After the first row value, tempModel holds one entry per column
                            // value followed by a "Total" entry, so positions 0..N-1 still line up
                            // with fieldN and later rows add into them.
                            tempModel[j].Total += count;
                        }
                        else
                        {
                            // During the first row value, the column totals are created in fieldN
                            // order, seeded with that row's counts.
                            tempModel.Add(new TempPivotChartModel
                            {
                                Field = fieldN[j],
                                Total = count
                            });
                        }
                        // count total row Total
                        countTotalAfterField2 += count;
                        // Unlike countTotalAfterField2, this sum is not reset per row, which is
                        // what makes the appended "Total" entries cumulative.
                        countTotalAfterField1 += count;
                    }

                    // Row-total cell. For example, row EU with column counts 2 and 3 gets (EU,
                    // Total) = 5.
                    actualChart.Add(new PivotChartModel
                    {
                        A = fieldM[i],
                        B = Total_Text,
                        Value = countTotalAfterField2
                    });
                    // Set row Total
                    tempModel.Add(new TempPivotChartModel
                    {
                        Field = Total_Text,
                        Total = countTotalAfterField1
                    });
                }
                // Row values are sorted in descending order. "Total" rows are added only after
                // this sort, so they stay at the end of this list.
                actualChart = actualChart.OrderByDescending(x => x.A).ToList();

                // Set color for Pivot Chart
                SetColorForPivotChart(name, actualChart);

                // Add Total children fieldN vs total
                foreach (var item in tempModel)
                {
                    // The column totals, including the cumulative "Total" entries, are appended
                    // with the last palette color, after coloring has run, so configured colors
                    // never apply to them.
                    actualChart.Add(new PivotChartModel
                    {
                        A = Total_Text,
                        B = item.Field,
                        Value = item.Total,
                        Color = _colorDefault[_colorDefault.Length - 1]
                    });
                }

                // Create a list of totals to store
                var tempTotals = tempModel.Select(item => new PivotChartModel
                {
                    A = Total_Text,
                    B = item.Field,
                    Value = item.Total
                }).ToList();

                // Put the totals before the chart data
                tempTotals.AddRange(actualChart);
                // The returned list holds the uncolored totals first, then the colored cells, then
                // the colored totals again. Consumers that build a matrix keep the last value
                // written for each (A, B) pair.
                return tempTotals;
            }
            catch(Exception)
            {
                // Any failure is replaced by the localized generic error, and unlike the pie/bar
                // path nothing is logged.
                throw new Exception(stringLocalizer["general.request.error"]?.Value);
            }

        }

        // Set color for Pivot Chart
        private void SetColorForPivotChart(string name, List<PivotChartModel> widgetData)
        {
            using Core.Business.Dashboard dashboardBiz = this.DashboardFunc();
            // As with pie/bar coloring, each call creates and disposes its own Dashboard instance.
            DashboardTabSettings dashboardSetting = dashboardBiz.GetAllDashboard();

            if (dashboardSetting is not null)
            {
                var _config = dashboardSetting.Settings
                    .Where(x => x.Widgets != null)
                    .SelectMany(x => x.Widgets)
                    .FirstOrDefault(x => x.Name == name)?.Configuration;

                if (!string.IsNullOrEmpty(_config))
                {
                    var configModel = JsonConvert.DeserializeObject<AdvanceSearchConfigurationModel>(_config);

                    if (configModel?.Colors != null)
                    {
                        // Column values missing from the configured colors get palette entries by
                        // their position among those missing values.
                        var colorDefault = GetColorDefault(configModel, widgetData);
                        for (int i = 0; i < widgetData.Count; i++)
                        {
                            if (widgetData[i].B != Total_Text)
                            {
                                var configColorModel = configModel.Colors.FirstOrDefault(x => x.Field == widgetData[i].B);
                                var colorDefaultModel = colorDefault.FirstOrDefault(x => x.Item1 == widgetData[i].B);
                                // Color is keyed by column value B, so every cell in one column
                                // shares a color. A value found in neither list gets the default
                                // tuple, whose color is null.
                                widgetData[i].Color = configColorModel != null ? configColorModel.Color : colorDefaultModel.Item2;
                            }
                            else
                            {
                                // Cells in the "Total" column take the last palette color.
                                widgetData[i].Color = _colorDefault[_colorDefault.Length - 1];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the distinct values that one field takes across the user's visible dossiers in a
        /// saved search, in first-seen order. It uses the same normalisation as the chart, except
        /// that HasCorrespondence is not passed through FormatUnknownValue.
        /// </summary>
        public List<string> GetGroupDataByFieldFromDossierList(HttpContext httpContext, DossierFieldByColorModel dossierFieldByColorModel)
        {
            var dossiers = GetDossierByAdvanceSearchWithPrivilege(dossierFieldByColorModel.Key);
            var dossiersData = dossiers.Select(x => new AdvanceSearchDbModel
            {
                Region = FormatUnknownValue(x.Region),
                RepositoryOrConnectionName = FormatUnknownValue(x.RepositoryOrConnectionName),
                Status = FormatStatusWFText(httpContext, x.DossierType == NonEctd ? "" : x.WorkflowStatus.ToString()),
                Subtype = FormatUnknownValue(x.Subtype),
                Type = FormatUnknownValue(x.DossierType.ToString()),
                HasCorrespondence = x.HasCorrespondence.ToString()
            }).ToList();

            string field = GetFieldDossier(dossierFieldByColorModel.Field);

            // The field name comes from the request after label mapping, so a name that is not a
            // string property of AdvanceSearchDbModel fails in the reflection getter.
            var result = dossiersData.Select(x => PropertyStringValueGetter(field, x)).Distinct().ToList();

            return result;
        }

        // Get advance search key of widget.
        public List<int> GetAdvanceSearchUsedKey()
        {
            var advanceKeys = new List<int>();

            using Core.Business.Dashboard dashboardBiz = this.DashboardFunc();
            // Collects the search keys referenced by advance-search widgets on any dashboard tab.
            DashboardTabSettings dashboardSetting = dashboardBiz.GetAllDashboard();
            if (dashboardSetting is not null)
            {
                // Widgets are recognised by the "advance-search" name prefix, which is compared
                // with the current culture's rules.
                var dashboardWidgetSettings = dashboardSetting.Settings
                        .Where(x => x.Widgets != null)
                        .SelectMany(x => x.Widgets)
                        .Where(x => x.Name.StartsWith(DefaultAdvanceSearchName)).ToList();

                foreach (var setting in dashboardWidgetSettings)
                {
                    if (!string.IsNullOrEmpty(setting.Configuration))
                    {
                        var configModel = JsonConvert.DeserializeObject<AdvanceSearchConfigurationModel>(setting.Configuration);
                        // A key shared by several widgets is listed once, in the order first met.
                        if (!advanceKeys.Contains(configModel.AdvanceKey))
                        {
                            advanceKeys.Add(configModel.AdvanceKey);
                        }
                    }
                }
            }

            return advanceKeys;
        }

        // format unknown value
        private string FormatUnknownValue(string value)
        {
            // Only the exact "--" placeholder is replaced with "Unknown"; null and empty values
            // pass through unchanged.
            return value != "--" ? value : Unknown_Text;
        }

        // Check user has license Workflow or for Edit Submissions
        private bool IsHaveLicenseWorkflow()
        {
            // The check counts viewer licenses carrying the "WorkflowEdit" feature and passes when
            // that count is nonzero.
            return _licenseBusinessViewer.GetNumberOfLicenseViewerByFeature("WorkflowEdit") != 0;
        }

        // Used for get value of property by text
        private string PropertyStringValueGetter<T>(string propertyName, T md)
        {
            // Builds a typed delegate for the property getter on each call. The property must
            // exist on T and be declared as string; otherwise GetProperty returns null or
            // CreateDelegate throws.
            return ((Func<T, string>)typeof(T).GetProperty(propertyName).GetGetMethod().CreateDelegate(typeof(Func<T, string>)))
                  .Invoke(md);
        }

        // Get all fields widget not in config. Set value default
        private List<(string, string)> GetColorDefault(AdvanceSearchConfigurationModel configModel, List<PivotChartModel> pivotChartModels)
        {
            // Pairs each column value that has no configured color with a palette color by
            // position. For example, values [A, B, C] with only B configured give (A, palette 0)
            // and (C, palette 1).
            var result = new List<(string, string)>();
            var uniqueValues = pivotChartModels.Select(x => x.B).Distinct().ToList();
            var configValueFields = configModel.Colors.Select(x => x.Field).ToList();
            var valueNotInConfig = uniqueValues.Where(x => !configValueFields.Contains(x)).ToList(); // get value not in config

            for (int i = 0; i < valueNotInConfig.Count; i++)
            {
                // The palette index grows with the number of unconfigured values, so that count
                // must stay within the palette length.
                result.Add((valueNotInConfig[i], _colorDefault[i]));
            }

            return result;
        }

        // Change text widget to text Dossier
        private string GetFieldDossier(string text)
        {
            // Only these two widget labels differ from the property names; any other label is used
            // as the property name unchanged.
            switch (text)
            {
                case "Repository Name":
                    return "RepositoryOrConnectionName";
                case "Correspondence":
                    return "HasCorrespondence";
                default:
                    return text;
            }
        }

        // Filter workflow status
        private string FormatStatusWFText(HttpContext httpContent, string text)
        {
            // Each call creates a new localizer from the current request, once per dossier when
            // called inside the conversion loops.
            _localizerFactory = () =>
            {
                return httpContent.RequestServices.GetService(typeof(IStringLocalizerFactory)) as IStringLocalizerFactory;
            };
            IStringLocalizer stringLocalizer = _localizerFactory().Create(typeof(ViewerPluginResource));

            // Matches workflow status names exactly. Anything else, including the empty string
            // passed for Non-eCTD dossiers, becomes "Unknown".
            switch (text)
            {
                case "Completed":
                    return stringLocalizer["wf.status.completed"]?.Value;
                case "NotStarted":
                    return stringLocalizer["wf.status.notstart"]?.Value;
                case "InReview":
                    return stringLocalizer["wf.status.inreview"]?.Value;
                case "OnHold":
                    return stringLocalizer["wf.status.onhold"]?.Value;
                default:
                    return Unknown_Text;
            }
        }

        // Check the license for the dossier type and region
        private bool HasLicense(Dossier dossier)
        {
            // Non-eCTD dossiers need no DTD license.
            if (dossier.DossierType == NonEctd)
            {
                return true;
            }
            // For EAEU and eCTD dossiers, the region code itself is the DTD support key.
            if ((dossier.DossierType == "EAEU" || dossier.DossierType == "eCTD") && _licenseBusinessViewer.GetDtdSupport(dossier.Region))
            {
                return true;
            }
            // For eCTD4 the key is the type prefixed to the region, so region "EU" checks
            // "eCTD4EU". Any other dossier type fails.
            return dossier.DossierType == eCTD4 && _licenseBusinessViewer.GetDtdSupport(eCTD4 + dossier.Region);
        }

        #region Export Advance Search
        /// <summary>
        /// Writes the export files into a new folder and returns their paths. HTML produces one
        /// file. Excel and CSV produce one file per LimitRowExport dossier rows, and none when
        /// there are no rows. Nothing here is awaited, so the work runs synchronously.
        /// </summary>
        public async Task<IEnumerable<string>> ExportAdvanceSearchWidget(HttpContext httpContext, ExportAdvanceSearchRequest request, Dictionary<string, string> ViewerLocalizer)
        {
            var filesResult = new List<string>();

            var sessionPathFolder = _serviceHelper.LoginService.SessionFolder;
            // get sesion temporary folder
            string sessionId = Guid.NewGuid().ToString();
            // A random GUID folder under the session folder keeps files from separate exports
            // apart.
            var sessionTempPath = Path.Combine(sessionPathFolder, sessionId);
            // The folder is created before the dossier query, so it is left behind even when no
            // dossiers are found.
            Directory.CreateDirectory(sessionTempPath);
            // Filter region
            var filterRegions = request.Regions.Select(region => region == Unknown_Text ? "--" : region).ToList();
            // Determine if the user has privilege for read WorflowStatus
            bool isUserHavePrivilege = IsHaveWorkflowPrivilege();

            var dossierData = new List<AdvanceSearchDbModel>();
            // Sorting by name and then region fixes the row order of the dossier details in every
            // export format.
            var dossiers = GetDossierByAdvanceSearchWithPrivilege(request.AdvanceSearchKey)
                                                            .OrderBy(x => x.Name)
                                                            .ThenBy(x => x.Region)
                                                            .ToList();

            if (dossiers.Count == 0)
            {
                return filesResult;
            }
            foreach (var dossier in dossiers)
            {
                // The request's "Unknown" region was mapped back to "--" above because export rows
                // keep the raw region code, so this exact match lines up with the stored value.
                if (filterRegions.Contains(dossier.Region))
                {
                    // Region is kept raw here, unlike the widget path. Status depends on the
                    // workflow privilege: Non-eCTD gives "None", other types give the localized
                    // status name, and no privilege gives "NA".
                    dossierData.Add(new AdvanceSearchDbModel
                    {
                        DossierName = dossier.Name,
                        Type = FormatUnknownValue(dossier.DossierType.ToString()),
                        Region = dossier.Region,
                        RepositoryOrConnectionName = string.IsNullOrEmpty(dossier.RepositoryOrConnectionName) ? Unknown_Text : FormatUnknownValue(dossier.RepositoryOrConnectionName),
                        Status = isUserHavePrivilege ? (dossier.DossierType == NonEctd ? "None" : StringLocalizerHelper.GetWFStatusName(dossier.WorkflowStatus).Item1) : "NA",
                        SequenceNumber = dossier.SequenceCount,
                        URL = request.HostName.TrimEnd('/') + '/' + dossier.EncryptedUrl,
                        Subtype = FormatUnknownValue(dossier.Subtype),
                        HasCorrespondence = FormatUnknownValue(dossier.HasCorrespondence.ToString()),
                    });
                }
            }

            // Get fileName of export chart
            string fileName = $"Chart for Public Advance Search";

            // The export type is compared in upper case. Anything other than HTML falls into the
            // file branch, which writes xlsx only for "EXCEL" and CSV otherwise.
            if (request.ExportType.ToUpper().Equals("HTML"))
            {
                if (request.TypeChart == "Bar" || request.TypeChart == "Pie")
                {
                    // Sorting by Index restores the grouping order that the chart method's
                    // alphabetical sort replaced.
                    var piedata = GetDataForPieAndBarChart(httpContext, dossierData, request.WidgetName, request.GroupBy, filterRegions)
                                        .OrderBy(item => item.Index)
                                        .ToList();

                    // The chart image is embedded as given, next to the totals table and the
                    // dossier details.
                    string htmlString = BuildHTMLStringAdvanceSearch(dossierData, piedata, request.ImageChart, request.TypeChart, request.WidgetTitle);

                    // Export to file html
                    var filePath = FileNameExport(sessionTempPath, fileName, ".html");
                    ExportToHTMLFile(htmlString, filePath);

                    filesResult.Add(filePath);
                } else
                {
                    // Only "Bar" and "Pie" count as grouped charts here, matched exactly; every
                    // other chart type is exported as a pivot.
                    var pivotChart = GetDataPivotChart(httpContext, dossierData, request.WidgetName, request.Row, request.Column, filterRegions);

                    // Select chart value Y in list
                    var rowValues = pivotChart.Select(d => d.A).Distinct().ToList();
                    // Select chart value X in lsit
                    var columnValues = pivotChart.Select(d => d.B).Distinct().ToList();

                    // Move "Total" to end of the array
                    if (rowValues.Any(e => string.Equals(e, Total_Text, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        // The "Total" row label is moved to the end so it renders as the last
                        // table row.
                        var containTotal = rowValues.FirstOrDefault(e => string.Equals(e, Total_Text, StringComparison.InvariantCultureIgnoreCase));
                        rowValues.Remove(containTotal);
                        rowValues.Add(containTotal);
                    }

                    // Display value
                    columnValues = pivotChart.Select(d => d.B).Distinct().ToList();
                    // Keyed by (row, column). Because the pivot list repeats its totals, later
                    // entries overwrite earlier ones, leaving the grand total in (Total, Total).
                    var matrix = new Dictionary<(string, string), string>();
                    foreach (var d in pivotChart)
                    {
                        var key = d.A.ToString();
                        var dynamicColumnHeader = d.B.ToString();
                        var value = d.Value.ToString();
                        matrix[(key, dynamicColumnHeader)] = value;
                    }
                    // "#" is the header of the row-label column; the HTML builder skips index 0
                    // when reading cells.
                    columnValues.Insert(0, "#");

                    string htmlString = BuildHTMLStringAdvanceSearch(dossierData, pivotChart, request.ImageChart, request.TypeChart, request.WidgetTitle, rowValues, columnValues, matrix);

                    // Export to file html
                    var filePath = FileNameExport(sessionTempPath, fileName, ".html");
                    ExportToHTMLFile(htmlString, filePath);

                    filesResult.Add(filePath);
                }
            } else
            {
                // Maps column positions to dossier fields for the detail rows, in the same order
                // as the dossier headers that follow the chart columns.
                var dataMapping = new Dictionary<int, Func<AdvanceSearchDbModel, string>>
                {
                    { 0, d => d.DossierName },
                    { 1, d => d.Type },
                    { 2, d => d.Region },
                    { 3, d => d.Status },
                    { 4, d => d.SequenceNumber.ToString()},
                    { 5, d => d.RepositoryOrConnectionName },
                    { 6, d => d.URL },
                };

                if (request.TypeChart == "Bar" || request.TypeChart == "Pie")
                {
                    var piedata = GetDataForPieAndBarChart(httpContext, dossierData, request.WidgetName, request.GroupBy, filterRegions)
                                        .OrderBy(item => item.Index)
                                        .ToList();
                    // The layout is three chart columns ("#", the group field and the count), then
                    // a blank separator column, then the localized dossier columns.
                    var headers = new List<string> { "#", request.GroupBy, "Total of Dossiers", "", ViewerLocalizer["dossier-name"], ViewerLocalizer["dossier-type"], ViewerLocalizer["region"], ViewerLocalizer["status"], ViewerLocalizer["sequence"], ViewerLocalizer["repository-name"], ViewerLocalizer["dossier-url"] };
                    // These are the pie/bar summary columns by position, matching the first three
                    // headers.
                    var totaDataMapping = new Dictionary<int, Func<PieAndBarChartModel, string>>
                    {
                        { 0, d => d.Index.ToString() },
                        { 1, d => d.TypeName },
                        { 2, d => d.Total.ToString() },
                    };

                    // The export type is passed in upper case because the writer tests for exactly
                    // "EXCEL".
                    filesResult.AddRange(ExportDossierToExcelCsvFile<PieAndBarChartModel>(dossierData, sessionTempPath, piedata, request.ExportType.ToUpper(), fileName, headers, dataMapping, totaDataMapping, ViewerLocalizer));
                } else
                {
                    var pivotChart = GetDataPivotChart(httpContext, dossierData, request.WidgetName, request.Row, request.Column, filterRegions);

                    // Select chart value Y in list
                    var rowValues = pivotChart.Select(d => d.A).Distinct().ToList();

                    // Move "Total" to end of the array
                    if (rowValues.Any(e => string.Equals(e, Total_Text, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        var containTotal = rowValues.FirstOrDefault(e => string.Equals(e, Total_Text, StringComparison.InvariantCultureIgnoreCase));
                        rowValues.Remove(containTotal);
                        rowValues.Add(containTotal);
                    }

                    // Select chart value X in lsit
                    var columnValues = pivotChart.Select(d => d.B).Distinct().ToList();

                    // Display value
                    var matrix = new Dictionary<(string, string), string>();
                    // Each column value maps to itself. This dictionary is not passed on below.
                    var dynamicRowHeaders = new Dictionary<string, string>();

                    foreach (var row in columnValues)
                    {
                        dynamicRowHeaders[row] = row;
                    }
                    
                    // Get value to map to column
                    foreach (var d in pivotChart)
                    {
                        var key = d.A.ToString();
                        var dynamicColumnHeader = d.B.ToString();
                        var value = d.Value.ToString();
                        matrix[(key, dynamicColumnHeader)] = value;
                    }
                    var headers = new List<string> { "#", "", ViewerLocalizer["dossier-name"], ViewerLocalizer["dossier-type"], ViewerLocalizer["region"], ViewerLocalizer["status"], ViewerLocalizer["sequence"], ViewerLocalizer["repository-name"], ViewerLocalizer["dossier-url"] };
                    // The pivot column values are inserted after "#", before the blank separator.
                    // For example, columns [eCTD, Total] give "#", eCTD, Total, "", then the
                    // dossier headers.
                    int countPosition = 1;
                    foreach (var item in columnValues)
                    {
                        headers.Insert(countPosition, item);
                        countPosition++;
                    }
                    // "#" is prepended only after the headers are built, so the matrix writer
                    // receives columns with the row-label slot first.
                    columnValues.Insert(0, "#");

                    // The pivot export passes no summary mapping; the matrix, rows and columns
                    // take its place.
                    filesResult.AddRange(ExportDossierToExcelCsvFile<PivotChartModel>(dossierData, sessionTempPath, pivotChart, request.ExportType.ToUpper(), fileName, headers, dataMapping, null, ViewerLocalizer, rowValues, columnValues, matrix));
                }
            }

            return filesResult;
        }

        private bool IsHaveWorkflowPrivilege()
        {
            // Any review-and-edit workflow option other than None grants sight of workflow status
            // in exports.
            UserPrivilegeOption workFlowOption = _userPrivilegeBusiness.GetReviewAndEditWorkflow();
            return workFlowOption is not UserPrivilegeOption.None;
        }

        /// <summary>
        /// Splits the dossier rows into files of at most LimitRowExport rows. The whole chart list
        /// goes into every file, and only the dossier list is paged.
        /// </summary>
        private List<string> ExportDossierToExcelCsvFile<T>(List<AdvanceSearchDbModel> dossierList, string sessionTempPath, List<T> regionType, string exportType, string fileName, List<string> headers, Dictionary<int, Func<AdvanceSearchDbModel, string>> dataMapping, Dictionary<int, Func<T, string>> totaDataMapping, Dictionary<string, string> ViewerLocalizer,List<string> rowValues = null, List<string> columnValues = null,
    Dictionary<(string, string), string> matrix = null)
        {
            List<string> result = new List<string>();

            // The count includes the chart rows, so a small dossier list with a large chart can
            // still produce several files.
            int totalRows = Math.Max(dossierList.Count, regionType.Count); // Tổng số dòng cần ghi
            // Ceiling division. With 2,500,000 rows and a limit of 1,048,576, (2,500,000 +
            // 1,048,575) / 1,048,576 = 3 files.
            int totalFiles = (totalRows + LimitRowExport - 1) / LimitRowExport; // Tổng số file cần ghi

            // Only the exact value "EXCEL" produces xlsx; every other value produces CSV.
            string extension = exportType.Equals("EXCEL") ? "xlsx" : "csv";
            List<int> iteNums = new List<int>();
            for (int i = 0; i < totalFiles; i++)
            {
                iteNums.Add(i);
            }
            // At most two files are written at a time. The order of paths in the result depends on
            // which file finishes first.
            Parallel.ForEach(iteNums, new ParallelOptions() { MaxDegreeOfParallelism = 2 }, (i) =>
            {
                // Tạo tên file có prefix nếu cần
                var prefix = totalRows <= LimitRowExport ? "" : "_" + i.ToString().PadLeft(3, '0');
                // When the rows span more than one file, each name gets a three-digit part suffix
                // such as "_000" and "_001", since parallel files can share the same timestamp.
                string filePath = FileNameExport(sessionTempPath, fileName, prefix + "." + extension);

                // Lấy dữ liệu con cho file
                var subList = dossierList.Skip(i * LimitRowExport).Take(LimitRowExport).ToList();
                // Part i takes dossier rows from i × limit onward. Later parts can come out empty
                // when the chart rows set the file count.
                List<string> files;
                if (exportType.Equals("EXCEL"))
                {
                    files = ProcessExportExcel(subList, regionType, filePath, headers, dataMapping, totaDataMapping, rowValues, columnValues, matrix);
                }
                else
                {
                    files = ProcessExportCsv(subList, regionType, filePath, headers, dataMapping, totaDataMapping, rowValues, columnValues, matrix);
                }
                // The shared result list is locked because the two parallel workers append to it.
                lock (result)
                {
                    result.AddRange(files);
                }
            }
        );
            return result;
        }

        // progress export csv
        private List<string> ProcessExportCsv<T>(List<AdvanceSearchDbModel> dossierList, List<T> regionType, string filePath,
    List<string> headers, Dictionary<int, Func<AdvanceSearchDbModel, string>> dataMapping,
    Dictionary<int, Func<T, string>> totaDataMapping, List<string> rowValues = null, List<string> columnValues = null,
    Dictionary<(string, string), string> matrix = null)
        {
            var exportHelper = new ExportHelper();
            List<string> filePaths = new List<string>();
            // Without a matrix the CSV is written with chart summary rows; with one it is written
            // as a pivot table. The helper returns the paths it created.
            if (matrix == null)
            {
                filePaths = exportHelper.ExportToCsv(dossierList, filePath, headers, dataMapping, regionType, totaDataMapping);
            } else
            {
                filePaths = exportHelper.ExportToCsvByMatrix(dossierList, filePath, headers, dataMapping, rowValues, columnValues, matrix);
            }    

            return filePaths;
        }

        // progress export excel
        private List<string> ProcessExportExcel<T>(List<AdvanceSearchDbModel> dossierList, List<T> regionType, string filePath,
    List<string> headers, Dictionary<int, Func<AdvanceSearchDbModel, string>> dataMapping,
    Dictionary<int, Func<T, string>> totaDataMapping, List<string> rowValues = null, List<string> columnValues = null,
    Dictionary<(string, string), string> matrix = null)
        {
            var exportHelper = new ExportHelper();
            // A single Excel call handles both layouts and decides from the optional pivot
            // arguments.
            return exportHelper.ExportToExcel(dossierList, filePath, headers, dataMapping, regionType, totaDataMapping, rowValues, columnValues, matrix);
        }

        // Get name path of file export
        private string FileNameExport(string sessionTemPath, string fileName, string extension)
        {
            // The timestamp has one-second resolution and uses local time, so names made within
            // the same second differ only by their suffix.
            var date = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            return Path.Combine(sessionTemPath, fileName + "_" + date + extension);
        }

        private void ExportToHTMLFile(string HTMLItem, string filePath)
        {
            var content = new StringBuilder(HTMLItem);
            // Writes UTF-8 and overwrites any file already at the path.
            using (var writer = new StreamWriter(filePath, false, Encoding.UTF8))
            {
                writer.Write(content.ToString());
            }
        }

        // Build string html
        private string BuildHTMLStringAdvanceSearch<T>(List<AdvanceSearchDbModel> dossierList, List<T> dossierType, string imageChart, string typeChart, string widgetTitle, List<string> rowValues = null, List<string> columnValues = null, Dictionary<(string, string), string> matrix = null)
        {
            // Layout is a title, an optional chart image, the chart table, then the dossier detail
            // table. Every dynamic value is HTML-encoded.
            var html = new StringBuilder();
            // Image chart
            html.Append("<div><p style=\"font-weight: bold;text-align: left;margin-right: auto;margin-left: auto;width: 80%;\">" + HtmlText(widgetTitle) + "</p></div>");
            // The image string is used as the img src after HTML encoding; when it is empty, no
            // image block is written.
            if (!string.IsNullOrEmpty(imageChart))
            {
                html.Append("<div style=\"display: block;margin-left: auto;margin-right: auto;width: 80vw;height: 52vh;\"><img style=\"width: 100%;height: 100%\" src=\"" + HtmlText(imageChart) + "\" alt=\"" + HtmlText(widgetTitle) + "\" /></div>");
            }

            // Table
            if (typeChart == "Bar" || typeChart == "Pie")
            {
                // Only "Bar" and "Pie" render the summary table; any other type renders the pivot
                // matrix, which needs rows, columns and matrix.
                BuildHtmlForPieAndBarChart(dossierType, html);
            }
            else
            {
                BuildHtmlForPivotChart(html, rowValues, columnValues, matrix);
            }

            // Dossier details table
            html.Append("<div><p style=\"font-weight: bold;text-align: left;margin-right: auto;margin-left: auto;width: 80%;\">Dossier Details</p></div>");
            html.Append("<table style=\"border-collapse: collapse;width: 80%;margin-left: auto;margin-right: auto;\">");
            // Field names are read by reflection from AdvanceSearchDbModel; the URL is not a
            // column and becomes the link on the dossier name.
            var listHeader = new List<TotalByRegionModel>()
                {
                    new() { Field = "DossierName", Title = "Dossier Name"},
                    new() { Field = "Type", Title = "Dossier Type" },
                    new() { Field = "Region", Title = "Region" },
                    new() { Field = Status_Field, Title = Status_Field },
                    new() { Field = "SequenceNumber", Title = "Sequence Number" },
                    new() { Field = "RepositoryOrConnectionName", Title = "Repository Name" },
                };

            var headers = "<tr style=\"border: 1px solid black;background-color: #9e9e9e;\">";
            foreach (var key in listHeader)
            {
                headers += $"<th style=\"border: 1px solid black;\">{key.Title}</th>";
            }
            headers += "</tr>";

            html.Append(headers);

            var rows = new List<string>();
            foreach (var item in dossierList)
            {
                var alignValue = "<tr>";
                foreach (var key in listHeader)
                {
                    // A field that does not exist or holds null renders as an empty cell.
                    var value = (typeof(AdvanceSearchDbModel).GetProperty(key.Field)?.GetValue(item)?.ToString()) ?? string.Empty;
                    // Quotes are doubled and a value containing a quote, comma or newline is
                    // wrapped in quotes before HTML encoding, so such values show these quotes in
                    // the page.
                    value = value.Replace("\"", "\"\"");
                    if (value.Contains("\"") || value.Contains(",") || value.Contains("\n"))
                    {
                        value = "\"" + value + "\"";
                    }
                    if (key.Field == "DossierName")
                    {
                        // The link target is the export URL built from the host name and the
                        // dossier's URL token.
                        var url = (typeof(AdvanceSearchDbModel).GetProperty("URL")?.GetValue(item)?.ToString()) ?? string.Empty;
                        alignValue += $"<td style=\"border: 1px solid black;text-align: center;\"><a href=\"{HtmlText(url)}\" target=\"_blank\">{HtmlText(value)}</a></td>";
                    }
                    else
                    {
                        alignValue += $"<td style=\"border: 1px solid black;text-align: center;\">{HtmlText(value)}</td>";
                    }
                }
                alignValue += "</tr>";
                rows.Add(alignValue);
            }
            var content = string.Join(Environment.NewLine, rows);
            html.AppendLine(content);
            html.Append("</table>");

            return html.ToString();
        }

        // build html table for pie and bar chart
        private void BuildHtmlForPieAndBarChart<T>(List<T> dossierType, StringBuilder html)
        {
            // Reads TypeName and Total by reflection from PieAndBarChartModel, so the list items
            // are expected to be that type.
            var listHeader = new List<TotalByRegionModel>()
                {
                    new() { Field = "TypeName", Title = "Type" },
                    new() { Field = Total_Text, Title = Total_Text },
                };
            html.Append("<table style=\"border-collapse: collapse;width: 80%;margin-left: auto;margin-right: auto;\">");

            string header = "<tr style=\"border: 1px solid black;background-color: #9e9e9e;\">";

            foreach (var key in listHeader)
            {
                header += $"<th style=\"border: 1px solid black;\">{key.Title}</th>";
            }
            header += "</tr>";

            html.Append(header);
            foreach (var item in dossierType)
            {
                string alignType = "<tr>";
                foreach (var key in listHeader)
                {
                    // A missing property or a null value gives an empty cell; quoting follows the
                    // dossier table rules.
                    var value = (typeof(PieAndBarChartModel).GetProperty(key.Field)?.GetValue(item)?.ToString()) ?? string.Empty;

                    value = value.Replace("\"", "\"\"");
                    if (value.Contains("\"") || value.Contains(",") || value.Contains("\n"))
                    {
                        value = "\"" + value + "\"";
                    }
                    alignType += $"<td style=\"border: 1px solid black;text-align: center;\">{HtmlText(value)}</td>";
                }
                alignType += "</tr>";
                html.Append(alignType);
            }
            html.Append("</table>");
        }

        // build html table for pivot chart
        private void BuildHtmlForPivotChart(StringBuilder html, List<string> rowValues = null, List<string> columnValues = null, Dictionary<(string, string), string> matrix = null)
        {
            html.Append("<table style=\"border-collapse: collapse;width: 80%;margin-left: auto;margin-right: auto;\">");
            // Table header - columnHeader
            string headers = "<tr style=\"border: 1px solid black;background-color: #9e9e9e;\">";
            // The first header is the "#" placeholder inserted by the caller, above the row
            // labels.
            foreach (var columnHeader in columnValues)
            {
                headers += $"<th style=\"border: 1px solid black;\">{HtmlText(columnHeader)}</th>";
            }
            headers += "</tr>";

            html.Append(headers);

            foreach (var item in rowValues.Select((value, i) => new { i, value }))
            {
                string alignRow = "<tr>";
                alignRow += $"<td style=\"border: 1px solid black;text-align: center;\">{HtmlText(item.value)}</td>";
                // Starts at 1 to skip the "#" column, which the row label already fills.
                for (int i = 1; i < columnValues.Count; i++)
                {
                    // Each (row, column) pair must be in the matrix or the lookup throws. The
                    // pivot builder creates a cell for every combination, including totals.
                    var value = matrix[(item.value, columnValues[i])];
                    alignRow += $"<td style=\"border: 1px solid black;text-align: center;\">{HtmlText(value)}</td>";
                }
                alignRow += "</tr>";
                html.Append(alignRow);
            }
            html.Append("</table>");
        }

        // Encode text for HTML content and attribute values
        private static string HtmlText(string text)
        {
            // Null becomes an empty string, and the rest is HTML-encoded for use in both element
            // text and attribute values.
            return System.Net.WebUtility.HtmlEncode(text ?? string.Empty);
        }

        #endregion Export Advance Search
    }
}
