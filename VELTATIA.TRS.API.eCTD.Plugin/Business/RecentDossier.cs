/*
 * Keeps each user's lists of recently opened and pinned dossiers and turns them into the dossiers
 * widget model. The lists live in a per-user registry store under Dossiers.Widget, with one
 * XML-serialized value per entry. GetDossiersWidgetSetting reads them and
 * SaveDossiersWidgetSetting rewrites them in full, and SaveRecentDossier, UpdateDossiers and
 * RemoveRecentDossier each follow that read-modify-save pattern. LoadDossiesWidget reads the
 * stored lists, GetListDossiers filters and caps them using the limits from
 * GetMaximumDossierRecord, and GetInformationDossiers fills in application details from the
 * database, dropping entries whose application returns neither a name nor a region. Most methods
 * log exceptions and return an empty or false result; GetInforApplication logs and rethrows
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using System.Xml.Serialization;
using System.IO;
using System.Linq;
using System.Data;
using Microsoft.AspNetCore.Hosting;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;


namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class RecentDossier : IDisposable
    {
        /// <summary>
        /// One logger shared by all instances, named after the declaring type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private IPropertyService _propertyService;
        private IHostingEnvironment _environment;
        /// <summary>
        /// Source of the widget limits. Only the three-argument constructor assigns it, so
        /// GetMaximumDossierRecord and GetConfigFromDefaultWidget need an instance built that way.
        /// </summary>
        private readonly Core.Business.Dashboard _dashboardService;

        /// <summary>
        /// User whose settings are read and written. When null or empty, GetDossiersWidgetSetting
        /// and SaveDossiersWidgetSetting fall back to the logged-on user's name from ServiceHelper.
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// Factory invoked on every read and every save to open the registry behind the User Logon
        /// key; the Unity container sets it.
        /// </summary>
        [Dependency]
        public Func<RegistryFactory> GetRegistryFactory { get; set; }
        /// <summary>
        /// Consulted only when UserName is empty, to take the current login name.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> ServiceHelper { get; set; }
        public List<DossiersWidgetModel> DossiersWidget { get; set; }

        /// <summary>
        /// Cache behind ConfigDossiers; null means not yet loaded. An empty list is cached as well,
        /// so a lookup that found no limits is not retried for this instance.
        /// </summary>
        private List<int> _configDossier = null;
        /// <summary>
        /// Widget limits loaded once per instance. Element 0 is the maximum number of recent
        /// dossiers and element 1 the maximum number of pins, in the order GetMaximumDossierRecord
        /// adds them. UpdateDossiers reads element 1 from here, while GetListDossiers calls
        /// GetMaximumDossierRecord directly on each call.
        /// </summary>
        public List<int> ConfigDossiers
        {
            get
            {
                if (_configDossier == null)
                {
                    _configDossier = GetMaximumDossierRecord();
                }
                return _configDossier;
            }
        }
        /// <summary>
        /// Lazily created repository; GetInforApplication casts its value to IApplicationDBAccess
        /// to query application details.
        /// </summary>
        [Dependency]
        public System.Lazy<IDBApplicationRepository> GetDBApplicationRepository { get; set; }
        /// <summary>
        /// Registry subkey under each user's key that holds both dossier lists.
        /// </summary>
        private const string DossierWidgetsKey = "Dossiers.Widget";
        private const string DashboardSettingsKey = "Dashboards.Settings";
        /// <summary>
        /// Filled only by GetListRecentDossiers and GetListPinDossiers when parsing XML. The
        /// registry-based methods build their own DossiersWidgetSetting and do not read or write
        /// this property.
        /// </summary>
        public DossiersModel Dossiers { get; set; } = new DossiersModel();
        /// <summary>
        /// Serves two roles: the recent widget's name in the dashboard settings and the registry
        /// subkey that holds recent entries. PinDossierName plays the same two roles for pins.
        /// </summary>
        private const string RecentDossierName = "recent-dossiers";
        private const string PinDossierName = "pinned-dossiers";
        /// <summary>
        /// Put on every dossier that GetListDossiers lists. RecentClass or HideRecentClass is then
        /// chosen for each recent entry, depending on whether the stored pins have reached the pin
        /// limit.
        /// </summary>
        private const string IconClass = "ectd-icon ectd-icon-custom";
        private const string RecentClass = "recent";
        private const string HideRecentClass = "hiderecent";
        /// <summary>
        /// Key passed to the registry factory to open the registry that holds the per-user
        /// settings.
        /// </summary>
        private const string UserLogonFactoryKey = "User Logon";

        /// <summary>
        /// Constructor for deserialize
        /// </summary>
        [InjectionConstructor]
        public RecentDossier()
        {
        }

        /// <summary>
        /// Used when the caller supplies the services directly. This is the only path that sets
        /// _dashboardService, the property service and the hosting environment.
        /// </summary>
        public RecentDossier(IPropertyService propertyService,
            Core.Business.Dashboard dashboardService, IHostingEnvironment env)
        {
            _environment = env;
            _dashboardService = dashboardService;
            _propertyService = propertyService;
        }

        /// <summary>
        /// Load new or selected dossiers widget
        /// </summary>
        public async Task<DossiersWidgetModel> LoadDossiesWidget(string tabName, CancellationToken cancelToken)
        {
            // Reads the user's stored lists, builds the filtered widget model, then enriches it
            // from the database. A cancellation seen before either later step yields a new empty
            // model. An exception is logged and also yields an empty model.
            try
            {
                DossiersWidgetSetting dossiersWidgetSetting = new DossiersWidgetSetting();
                dossiersWidgetSetting = GetDossiersWidgetSetting();

                if (cancelToken.IsCancellationRequested)
                {
                    return new DossiersWidgetModel();
                }

                dossiersWidgetSetting.DossiersWidget = await GetListDossiers(dossiersWidgetSetting.Dossiers, tabName,
                    cancelToken);
                if (dossiersWidgetSetting.DossiersWidget != null)
                {
                    if (cancelToken.IsCancellationRequested)
                    {
                        return new DossiersWidgetModel();
                    }

                    // GetInformationDossiers fills the entries in place and may remove some, so
                    // its return value is not needed; the same object is returned below.
                    await GetInformationDossiers(dossiersWidgetSetting.DossiersWidget, cancelToken);


                    return await Task.FromResult(dossiersWidgetSetting.DossiersWidget);
                }

                return await Task.FromResult(dossiersWidgetSetting.DossiersWidget);
            }
            catch (Exception ex)
            {
                Log.Error("LoadDossiesWidget thrown error", ex);
            }

            return await Task.FromResult(new DossiersWidgetModel());
        }

        /// <summary>
        /// Get additional information of recent and pin dossiers
        /// </summary>
        public async Task<DossiersWidgetModel> GetInformationDossiers(DossiersWidgetModel dossiers,
            CancellationToken cancelToken, DossiersWidgetModel dossiersClient = null)
        {
            try
            {
                // When both lists are empty there is nothing to look up, so no database query is
                // made. Both lists must be non-null for this check.
                if (dossiers.RecentDossiersWidgetModel.Count == 0 && dossiers.PinDossiersWidgetModel.Count == 0)
                {
                    await Task.CompletedTask;
                    return dossiers;
                }

                // Recent entries are enriched before pins. Each call may remove entries from its
                // own list and from storage.
                await GetData(dossiers.RecentDossiersWidgetModel, cancelToken);
                await GetData(dossiers.PinDossiersWidgetModel, cancelToken);

                return dossiers;
            }
            catch (Exception ex)
            {
                Log.Error("GetInformationDossiers thrown error", ex);
            }

            await Task.CompletedTask;
            return dossiers;
        }

        private async Task<List<DossiersWidgetModel>> GetData(List<DossiersWidgetModel> input,
            CancellationToken cancelToken)
        {
            try
            {
                // Each entry costs one database query through GetInforApplication. If cancellation
                // is seen mid-loop, a new empty list is returned, but entries already processed
                // keep their filled fields because they are changed in place.
                foreach (DossiersWidgetModel dossier in input)
                {
                    if (cancelToken.IsCancellationRequested)
                    {
                        await Task.CompletedTask;
                        return new List<DossiersWidgetModel>();
                    }

                    // GetInforApplication rethrows database errors, so a failure here ends the
                    // loop. The catch below logs it and returns input with only the earlier
                    // entries filled and no removals done.
                    DossiersWidgetModel info = await GetInforApplication(dossier.ApplicationKey);

                    dossier.ApplicationName = info.ApplicationName;
                    dossier.Region = info.Region;
                    dossier.Sequences = info.Sequences;
                    dossier.LatestSubmissionStatus = info.LatestSubmissionStatus;
                }

                if (input != null)
                {
                    // An entry counts as gone when both name and region are null or empty, which
                    // is what GetInforApplication returns when its query has no rows. Example: key
                    // 42 with no row gives a null name and a null region, so it is removed from
                    // the list and from storage.
                    var deleteApplications = input.Where((t) =>
                        (t.ApplicationName == string.Empty || t.ApplicationName == null) &&
                        (t.Region == string.Empty || t.Region == null)).ToList();
                    if (deleteApplications.Any())
                    {
                        foreach (var app in deleteApplications)
                        {
                            // Removal goes through input by index while the loop walks the
                            // separate ToList copy, so changing input does not disturb the
                            // iteration.
                            input.RemoveAt(input.IndexOf(app));
                            // RemoveRecentDossier reads and saves the whole setting again for each
                            // removed key. It drops both the pin and the recent entry that have
                            // product id 0 and this key.
                            await RemoveRecentDossier(app.ApplicationKey);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Error("GetData thrown error", ex);
            }

            return input;
        }

        /// <summary>
        /// Update Pin or Unpin dossiers setting
        /// </summary>
        /// <param name="dossierCurrent">Dossier need update</param>
        public async Task<bool> UpdateDossiers(DossiersWidgetModel dossierCurrent, CancellationToken cancelToken)
        {
            // Pin on the incoming dossier is its current state: true means unpin it, false means
            // pin it. Returns false when the stored lists are missing, the pin limit is reached or
            // an error is logged. Otherwise the setting is saved and true is returned, even when
            // no matching entry was found.
            try
            {
                DossiersWidgetSetting dossiersWidget = new DossiersWidgetSetting();
                // Element 1 of ConfigDossiers is the pin limit. With no limits loaded the value is
                // 0, and the limit check below then refuses every new pin.
                int maximumPinRecord = ConfigDossiers.Count > 0 ? ConfigDossiers[1] : 0;
                dossiersWidget = GetDossiersWidgetSetting();

                if (dossiersWidget.Dossiers == null)
                {
                    return await Task.FromResult(false);
                }

                if (dossierCurrent.Pin)
                {
                    // Matches on both application key and product id, the same pair that forms the
                    // stored value name.
                    int index = dossiersWidget.Dossiers.PinDossiers.FindIndex(f =>
                        ((f.ApplicationKey == dossierCurrent.ApplicationKey) &&
                         (f.ProductId == dossierCurrent.ProductId)));
                    if (index >= 0)
                    {
                        dossiersWidget.Dossiers.PinDossiers.RemoveAt(index);
                    }
                }
                else
                {
                    // A dossier can be pinned only if it is in the recent list. It also stays in
                    // the recent list, and GetListDossiers later keeps it out of the recent
                    // section.
                    int index = dossiersWidget.Dossiers.RecentDossiers.FindIndex(f =>
                        ((f.ApplicationKey == dossierCurrent.ApplicationKey) &&
                         (f.ProductId == dossierCurrent.ProductId)));
                    if (index >= 0)
                    {
                        // Example: with a limit of 5 and 5 pins stored, the request fails here
                        // before anything is saved.
                        if (dossiersWidget.Dossiers.PinDossiers.Count >= maximumPinRecord)
                        {
                            return await Task.FromResult(false);
                        }

                        PinDossiersModel pinDossiers = new PinDossiersModel();
                        RecentDossiersModel recentDossiers = dossiersWidget.Dossiers.RecentDossiers[index];
                        pinDossiers.ProductId = recentDossiers.ProductId;
                        pinDossiers.ApplicationKey = recentDossiers.ApplicationKey;
                        // Local time is stored. When the pins are read back, they are ordered by
                        // this date, newest first.
                        pinDossiers.PinDate = DateTime.Now;
                        dossiersWidget.Dossiers.PinDossiers.Add(pinDossiers);
                    }
                }

                // Rewrites both lists in full, so the recent entries are saved back unchanged.
                SaveDossiersWidgetSetting(dossiersWidget);
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to save widget settings", ex);
            }

            return await Task.FromResult(false);
        }

        /// <summary>
        /// This functions to indentify the recemt dossiers not duplicated with Pin dossier
        /// </summary>
        public async Task<List<RecentDossiersModel>> GetRecentDossierNotDuplicatedWithPinDossier(DossiersModel dossiers)
        {
            // Keeps the recent entries in their original order, dropping any whose product id and
            // application key pair is also pinned. On error, the entries collected so far are
            // returned.
            List<RecentDossiersModel> recents = new List<RecentDossiersModel>();
            try
            {
                foreach (var item in dossiers.RecentDossiers)
                {
                    if (!dossiers.PinDossiers.Exists(o => o.ProductId == item.ProductId &&
                                                          o.ApplicationKey == item.ApplicationKey))
                    {
                        recents.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetRecentDossierNotDuplicatedWithPinDossier thrown error", ex);
            }

            await Task.CompletedTask;
            return recents;
        }

        /// <summary>
        /// Get dossiers widget. This functions for show dossiers widget.
        /// </summary>
        public async Task<DossiersWidgetModel> GetListDossiers(DossiersModel dossiers, string tabName,
            CancellationToken cancelToken)
        {
            // Builds the display model. Every pin with product id 0 goes in without a cap. Recent
            // entries with product id 0 are then added, unless already pinned, until the recent
            // limit is reached. Entries with any other product id are ignored in both lists.
            DossiersWidgetModel list = new DossiersWidgetModel();

            var recentDossiers = dossiers.RecentDossiers;
            var pinDossiers = dossiers.PinDossiers;
            // Limits are read afresh here rather than from ConfigDossiers. Element 0 is the recent
            // limit and element 1 the pin limit. An empty result sets both to 0, which leaves the
            // recent section empty.
            var configWidget = GetMaximumDossierRecord();
            int maximumPinRecord = configWidget.Count > 0 ? configWidget[1] : 0;
            int maximumRecordOfRecent = configWidget.Count > 0 ? configWidget[0] : 0;
            try
            {
                foreach (PinDossiersModel pinDossier in pinDossiers)
                {
                    // The pin list is not cut to the pin limit here; all stored pins with product
                    // id 0 are shown.
                    if (pinDossier.ProductId == 0)
                    {
                        DossiersWidgetModel pinWidget = new DossiersWidgetModel();

                        pinWidget.ProductId = Convert.ToInt32(pinDossier.ProductId);
                        pinWidget.ApplicationKey = Convert.ToInt32(pinDossier.ApplicationKey);
                        pinWidget.Pin = true;
                        pinWidget.Date = pinDossier.PinDate;
                        pinWidget.ProductIconClass = IconClass;
                        pinWidget.PinIconClass = string.Empty;
                        list.PinDossiersWidgetModel.Add(pinWidget);
                    }
                }

                // When the input comes from GetDossiersWidgetSetting it is sorted newest first, so
                // the cap below keeps the most recent entries. On cancellation, whatever has been
                // built so far is returned.
                foreach (var recent in recentDossiers)
                {
                    if (cancelToken.IsCancellationRequested)
                    {
                        return list;
                    }

                    DossiersWidgetModel recentDossier = new DossiersWidgetModel();
                    if (recent.ProductId == 0)
                    {
                        recentDossier.ProductId = Convert.ToInt32(recent.ProductId);
                        recentDossier.ApplicationKey = Convert.ToInt32(recent.ApplicationKey);
                        recentDossier.Pin = false;
                        recentDossier.Date = recent.RecentDate;
                        recentDossier.ProductIconClass = IconClass;
                        // The count is over all stored pins, of any product id. Example: with a
                        // limit of 3, three stored pins give HideRecentClass and two give
                        // RecentClass.
                        recentDossier.PinIconClass = pinDossiers.Count >= maximumPinRecord
                            ? HideRecentClass
                            : RecentClass;
                        // Skips recent entries already shown as pins. Pinning does not take an
                        // entry out of the recent list, so the overlap is filtered here.
                        if (!list.PinDossiersWidgetModel.Exists(r => (r.ProductId == recentDossier.ProductId) &&
                                                                     (r.ApplicationKey ==
                                                                      recentDossier.ApplicationKey)))
                        {
                            // Skipped pinned entries do not count toward the cap. Example: with a
                            // limit of 2 and recents A, B and C, where B is pinned, the section
                            // gets A and C.
                            if (list.RecentDossiersWidgetModel.Count < maximumRecordOfRecent)
                                list.RecentDossiersWidgetModel.Add(recentDossier);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetListDossiers thrown error", ex);
            }

            await Task.CompletedTask;
            return list;
        }

        /// <summary>
        /// This function return list of max Recent and Pin dossier records for query database. 
        /// </summary>
        public List<int> GetMaximumDossierRecord()
        {
            // Prefers the dashboard's saved widget settings and falls back to the widget items'
            // defaults only when those settings are null or empty. A limit that fails to parse is
            // left out, so the list can have fewer than two elements, and callers read it by
            // position.
            WidgetSettings dashboardSettings = new WidgetSettings();
            List<int> maximumDossier = new List<int>();
            try
            {
                dashboardSettings = _dashboardService.GetWidgetsSetting();

                if (dashboardSettings.Settings != null && dashboardSettings.Settings.Length > 0)
                {
                    // Takes the Records value of the first setting with the recent widget's name,
                    // read through MultiRecordsWidgetSettingModel, and turns it into a string for
                    // TryParse. The pin limit below is found the same way.
                    string maximumDossierRecord = dashboardSettings.Settings.Where(t => t.Name == RecentDossierName)
                        .Select(t => (t as MultiRecordsWidgetSettingModel).Records).FirstOrDefault().ToString();
                    string pinDossierRecord = dashboardSettings.Settings.Where(t => t.Name == PinDossierName)
                        .Select(t => (t as MultiRecordsWidgetSettingModel).Records).FirstOrDefault().ToString();

                    int maxRecentRecord = 0;
                    if (Int32.TryParse(maximumDossierRecord, out maxRecentRecord))
                    {
                        maximumDossier.Add(maxRecentRecord);
                    }

                    int maxPinRecord = 0;
                    if (Int32.TryParse(pinDossierRecord, out maxPinRecord))
                    {
                        maximumDossier.Add(maxPinRecord);
                    }

                    return maximumDossier;
                }

                maximumDossier = GetConfigFromDefaultWidget();
            }
            catch (Exception ex)
            {
                Log.Error("GetMaximumDossierRecord thrown error", ex);
            }

            return maximumDossier;
        }

        /// <summary>
        /// Collect value from default widgets configuration
        /// </summary>
        public List<int> GetConfigFromDefaultWidget()
        {
            // Reads DefaultRecords by reflection, so widget items of any runtime type can be
            // checked; an item without that property counts as 0. Element 0 is the recent default
            // and element 1 the pin default, as in GetMaximumDossierRecord. An error is logged and
            // an empty list is returned.
            List<int> maximumDossier = new List<int>();
            try
            {
                List<VELTATIA.TRS.API.Core.Models.Widgets.WidgetItem> widgetItems =
                    _dashboardService.WidgetItems.ToList();

                // Because the selected values are ints, a missing widget name makes FirstOrDefault
                // yield 0, so that limit becomes 0 rather than being left out.
                string maximumDossierRecord = widgetItems.Where(t => t.Name == RecentDossierName)
                    .Select(t =>
                        t.GetType().GetProperty(nameof(VELTATIA.TRS.API.Core.Models.Widgets.MultiRecordsWidget
                                .DefaultRecords)) != null
                            ? (int)t.GetType().GetProperty(nameof(VELTATIA.TRS.API.Core.Models.Widgets.MultiRecordsWidget
                                .DefaultRecords)).GetValue(t, null)
                            : 0).FirstOrDefault().ToString();

                string pinDossierRecord = widgetItems.Where(t => t.Name == PinDossierName)
                    .Select(t =>
                        t.GetType().GetProperty(nameof(VELTATIA.TRS.API.Core.Models.Widgets.MultiRecordsWidget
                                .DefaultRecords)) != null
                            ? (int)t.GetType().GetProperty(nameof(VELTATIA.TRS.API.Core.Models.Widgets.MultiRecordsWidget
                                .DefaultRecords)).GetValue(t, null)
                            : 0).FirstOrDefault().ToString();

                int maxRecentRecord = 0;
                if (Int32.TryParse(maximumDossierRecord, out maxRecentRecord))
                {
                    maximumDossier.Add(maxRecentRecord);
                }

                int maxPinRecord = 0;
                if (Int32.TryParse(pinDossierRecord, out maxPinRecord))
                {
                    maximumDossier.Add(maxPinRecord);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to load user widgets", ex);
            }

            return maximumDossier;
        }


        /// <summary>
        /// This function to get list of recent dossiers from setting
        /// </summary>
        public void GetListRecentDossiers(XmlNode element)
        {
            // Parses child elements that each carry ProductId, ApplicationKey and RecentDate. The
            // list is assigned to Dossiers only after every child parses. A missing or malformed
            // field throws, is logged, and leaves Dossiers.RecentDossiers as it was.
            DossiersWidgetSetting setting = new DossiersWidgetSetting();
            List<RecentDossiersModel> recentDossiers = new List<RecentDossiersModel>();
            try
            {
                foreach (XmlNode childItem in element.ChildNodes)
                {
                    RecentDossiersModel recent = new RecentDossiersModel();
                    recent.ProductId = Convert.ToInt32(childItem.SelectSingleNode("ProductId").InnerText);
                    recent.ApplicationKey = Convert.ToInt32(childItem.SelectSingleNode("ApplicationKey").InnerText);
                    recent.RecentDate = Convert.ToDateTime(childItem.SelectSingleNode("RecentDate").InnerText);
                    recentDossiers.Add(recent);
                }

                if (recentDossiers != null && recentDossiers.Count > 0)
                {
                    // Distinct uses the model type's Equals. The entries are then ordered newest
                    // first, so a later cap keeps the latest ones.
                    recentDossiers = recentDossiers
                        .Distinct()
                        .OrderByDescending(o => o.RecentDate)
                        .ToList();
                }

                Dossiers.RecentDossiers = recentDossiers;
            }
            catch (Exception ex)
            {
                Log.Error("GetListRecentDossiers thrown error", ex);
            }
        }

        /// <summary>
        /// This function to get Recent or Pin dossiers from current user's setting
        /// </summary>
        public void GetDossiers(XmlElement element)
        {
            // Expects the recent list as the element's first child and the pin list as its second.
            // Each helper catches its own errors, so a bad recent list does not stop the pin list
            // from being read.
            DossiersWidgetSetting setting = new DossiersWidgetSetting();

            try
            {
                GetListRecentDossiers(element.ChildNodes[0]);
                GetListPinDossiers(element.ChildNodes[1]);
            }
            catch (Exception ex)
            {
                Log.Error("GetListRecentDossiers thrown error", ex);
            }
        }

        /// <summary>
        /// This function to get list of Pin dossiers from setting
        /// </summary>
        public void GetListPinDossiers(XmlNode element)
        {
            // Parses in the same way as GetListRecentDossiers but reads PinDate and fills
            // Dossiers.PinDossiers. On any error, the previous pin list stays.
            DossiersWidgetSetting setting = new DossiersWidgetSetting();
            List<PinDossiersModel> pinDossiers = new List<PinDossiersModel>();

            try
            {
                foreach (XmlNode childItem in element.ChildNodes)
                {
                    PinDossiersModel pin = new PinDossiersModel();
                    pin.ProductId = Convert.ToInt32(childItem.SelectSingleNode("ProductId").InnerText);
                    pin.ApplicationKey = Convert.ToInt32(childItem.SelectSingleNode("ApplicationKey").InnerText);
                    pin.PinDate = Convert.ToDateTime(childItem.SelectSingleNode("PinDate").InnerText);
                    pinDossiers.Add(pin);
                }

                if (pinDossiers != null && pinDossiers.Count > 0)
                {
                    pinDossiers = pinDossiers
                        .Distinct()
                        .OrderByDescending(o => o.PinDate)
                        .ToList();
                }

                Dossiers.PinDossiers = pinDossiers;
            }
            catch (Exception ex)
            {
                Log.Error("GetListPinDossiers thrown error", ex);
            }
        }

        /// <summary>
        /// This Function to Save Recent Dossier
        /// </summary>
        public async Task<bool> SaveRecentDossier(long applicationKey, int widgetMaximumRecords)
        {
            // Touches only entries with product id 0. Reopening a dossier that is already listed
            // refreshes its date. Otherwise a new entry is added, and the stored list is held to
            // at most twice the widget limit.
            try
            {
                DossiersWidgetSetting dossierWidgetSetting = new DossiersWidgetSetting();
                dossierWidgetSetting = GetDossiersWidgetSetting();

                int recentDossier = dossierWidgetSetting.Dossiers.RecentDossiers.FindIndex(
                    f =>
                        (f.ApplicationKey == applicationKey) && (f.ProductId == 0));
                if (recentDossier != -1)
                {
                    dossierWidgetSetting.Dossiers.RecentDossiers[recentDossier].RecentDate = DateTime.Now;
                }
                else
                {
                    RecentDossiersModel dossier = new RecentDossiersModel();
                    dossier.ProductId = 0;
                    // A key above the Int32 range makes Convert throw OverflowException, which is
                    // logged and reported as false.
                    dossier.ApplicationKey = Convert.ToInt32(applicationKey);
                    dossier.RecentDate = DateTime.Now;
                    // Example: a limit of 5 allows 10 stored entries. When 10 are already stored,
                    // a new dossier takes the else branch.
                    if (dossierWidgetSetting.Dossiers.RecentDossiers.Count < widgetMaximumRecords * 2)
                    {
                        dossierWidgetSetting.Dossiers.RecentDossiers.Add(dossier);
                    }
                    else
                    {
                        dossierWidgetSetting.Dossiers.RecentDossiers
                            .OrderByDescending(o => o.RecentDate);
                        if (dossierWidgetSetting.Dossiers.RecentDossiers.Count > 0)
                        {
                            // The list comes from GetDossiersWidgetSetting sorted newest first, so
                            // the last element is the oldest. Dropping it before the add keeps the
                            // count at the cap: 10 stays 10.
                            dossierWidgetSetting.Dossiers.RecentDossiers.RemoveAt(
                                dossierWidgetSetting.Dossiers.RecentDossiers.Count - 1);
                        }

                        dossierWidgetSetting.Dossiers.RecentDossiers.Add(dossier);
                    }
                }

                // Saved in both branches, including a plain date refresh.
                SaveDossiersWidgetSetting(dossierWidgetSetting);
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.Error("SaveRecentDossier thrown error", ex);
            }

            return await Task.FromResult(false);
        }

        /// <summary>
        /// This function to get information from dossiers by applicationKey
        /// </summary>
        public async Task<DossiersWidgetModel> GetInforApplication(long applicationkey)
        {
            // Reads the first row of the first table: column 0 is the name, 1 the region, 3 the
            // sequence count and 4 the latest submission status. A null dataset or an empty table
            // returns an empty model, which GetData treats as a deleted application.
            var inforApp = new DossiersWidgetModel();
            try
            {
                var applicationDBAccess = (IApplicationDBAccess)GetDBApplicationRepository.Value;
                int value = 0;
                var dataset = applicationDBAccess.GetInforApplcationByKey(applicationkey);
                if (dataset == null || dataset.Tables[0].Rows.Count == 0)
                {
                    return inforApp;
                }

                inforApp.ApplicationName = dataset.Tables[0].Rows[0][0].ToString();
                inforApp.Region = dataset.Tables[0].Rows[0][1].ToString();
                // A sequence value that does not parse as an integer, such as an empty or DBNull
                // cell, becomes 0.
                inforApp.Sequences = Int32.TryParse(dataset.Tables[0].Rows[0][3].ToString(), out value) ? value : 0;
                inforApp.LatestSubmissionStatus = dataset.Tables[0].Rows[0][4].ToString();
            }
            catch (Exception ex)
            {
                Log.Error("GetInforApplication thrown error", ex);
                // Unlike the other methods, this one rethrows after logging, so database errors
                // reach the caller.
                throw;
            }

            await Task.CompletedTask;
            return inforApp;
        }
        /// <summary>
        ///  This function to remove a recent dossiers.
        /// </summary>
        public async Task<bool> RemoveRecentDossier(long applicationKey)
        {
            // Matches only product id 0. A pinned dossier loses both its pin and its recent entry;
            // an unpinned one loses only its recent entry. The setting is saved and true is
            // returned even when nothing matched.
            try
            {
                DossiersWidgetSetting dossierWidgetSetting = new DossiersWidgetSetting();
                dossierWidgetSetting = GetDossiersWidgetSetting();
                int pinDossier = dossierWidgetSetting.Dossiers.PinDossiers.FindIndex(
                    f =>
                        (f.ApplicationKey == applicationKey) && (f.ProductId == 0));
                if (pinDossier != -1)
                {
                    if (dossierWidgetSetting.Dossiers.PinDossiers.Count == 0)
                    {
                        return false;
                    }
                    else
                    {
                        dossierWidgetSetting.Dossiers.PinDossiers.RemoveAt(pinDossier);
                        int recentDossier = dossierWidgetSetting.Dossiers.RecentDossiers.FindIndex(f =>
                            (f.ApplicationKey == applicationKey) && (f.ProductId == 0));
                        if (recentDossier != -1)
                        {
                            if (dossierWidgetSetting.Dossiers.RecentDossiers.Count == 0)
                            {
                                return false;
                            }

                            dossierWidgetSetting.Dossiers.RecentDossiers.RemoveAt(recentDossier);
                        }

                        SaveDossiersWidgetSetting(dossierWidgetSetting);
                        return await Task.FromResult(true);
                    }
                }

                int index = dossierWidgetSetting.Dossiers.RecentDossiers.FindIndex(f =>
                    (f.ApplicationKey == applicationKey) && (f.ProductId == 0));
                if (index != -1)
                {
                    if (dossierWidgetSetting.Dossiers.RecentDossiers.Count == 0)
                    {
                        return false;
                    }

                    dossierWidgetSetting.Dossiers.RecentDossiers.RemoveAt(index);
                }

                SaveDossiersWidgetSetting(dossierWidgetSetting);
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.Error("RemoveRecentDossier thrown error", ex);
            }

            return await Task.FromResult(false);
        }

        /// <summary>
        /// This function to get current dossier of user.
        /// </summary>
        private DossiersWidgetSetting GetDossiersWidgetSetting()
        {
            // Resolves the user, then walks the registry path: user, Dossiers.Widget, then the
            // recent and pinned subkeys, creating any missing key rather than failing. Each
            // non-empty value is deserialized as one model. Deserialization errors are not caught
            // here and reach the caller's catch. Both lists come back ordered newest first.
            DossiersWidgetSetting setting = new DossiersWidgetSetting();

            var user = UserName;
            if (String.IsNullOrEmpty(user))
            {
                user = ServiceHelper.Invoke().LoginService.User.Name;
            }

            // A fresh registry is created from the factory on every read and every save.
            var registry = GetRegistryFactory.Invoke().CreateRegistry(UserLogonFactoryKey);
            // Opened read-only first; the key is created only when it is absent.
            var regkStaff = registry.Users.OpenSubKey(user, false);
            if (regkStaff == null)
            {
                regkStaff = registry.Users.CreateSubKey(user);
            }

            var widgetSettings = regkStaff.OpenSubKey(DossierWidgetsKey, false);
            if (widgetSettings == null)
            {
                widgetSettings = regkStaff.CreateSubKey(DossierWidgetsKey);
            }

            var dossierSettings = widgetSettings.OpenSubKey(RecentDossierName, false);
            if (dossierSettings == null)
            {
                dossierSettings = widgetSettings.CreateSubKey(RecentDossierName);
            }

            List<RecentDossiersModel> recentDossiers = new List<RecentDossiersModel>();
            var recentNames = dossierSettings.GetValueNames();
            foreach (var recentName in recentNames)
            {
                var recent = dossierSettings.GetValue(recentName)?.ToString();
                if (!string.IsNullOrEmpty(recent))
                {
                    // A new XmlSerializer is built for each stored value.
                    using (TextReader sr = new StringReader(recent))
                    {
                        var recentDossiersModel =
                            (RecentDossiersModel?) (new XmlSerializer(
                                typeof(RecentDossiersModel))).Deserialize(sr);
                        if (recentDossiersModel != null)
                        {
                            recentDossiers.Add(recentDossiersModel);
                        }
                    }
                }
            }

            if (recentDossiers != null && recentDossiers.Count > 0)
            {
                recentDossiers = recentDossiers
                    .Distinct()
                    .OrderByDescending(o => o.RecentDate)
                    .ToList();
            }

            //Assign to dossier's setting
            setting.Dossiers.RecentDossiers = recentDossiers;

            // Pin dossier
            var pinDossierSettings = widgetSettings.OpenSubKey(PinDossierName, false);
            if (pinDossierSettings == null)
            {
                pinDossierSettings = widgetSettings.CreateSubKey(PinDossierName);
            }

            List<PinDossiersModel> pinDossiers = new List<PinDossiersModel>();
            var pinNames = pinDossierSettings.GetValueNames();
            foreach (var pinName in pinNames)
            {
                var pin = pinDossierSettings.GetValue(pinName)?.ToString();
                if (!string.IsNullOrEmpty(pin))
                {
                    using (TextReader sr = new StringReader(pin))
                    {
                        var pinDossiersModel =
                            (PinDossiersModel?) (new XmlSerializer(typeof(PinDossiersModel))).Deserialize(sr);
                        if (pinDossiersModel != null)
                        {
                            pinDossiers.Add(pinDossiersModel);
                        }
                    }
                }
            }

            if (pinDossiers != null && pinDossiers.Count > 0)
            {
                pinDossiers = pinDossiers
                    .Distinct()
                    .OrderByDescending(o => o.PinDate)
                    .ToList();
            }

            //Assign to dossier's setting
            setting.Dossiers.PinDossiers = pinDossiers;

            return setting;
        }

        /// <summary>
        /// Opens the same registry path as GetDossiersWidgetSetting, then replaces each list's
        /// values wholesale. All values are deleted and every entry in the setting is written back,
        /// so the setting passed in becomes the full stored state. Nothing is committed until
        /// registry.Save at the end.
        /// </summary>
        private void SaveDossiersWidgetSetting(DossiersWidgetSetting setting)
        {
            var user = UserName;
            if (String.IsNullOrEmpty(user))
            {
                user = ServiceHelper.Invoke().LoginService.User.Name;
            }

            var registry = GetRegistryFactory.Invoke().CreateRegistry(UserLogonFactoryKey);
            var regkStaff = registry.Users.OpenSubKey(user, false);
            if (regkStaff == null)
            {
                regkStaff = registry.Users.CreateSubKey(user);
            }

            var widgetSettings = regkStaff.OpenSubKey(DossierWidgetsKey, false);
            if (widgetSettings == null)
            {
                widgetSettings = regkStaff.CreateSubKey(DossierWidgetsKey);
            }

            var dossierSettings = widgetSettings.OpenSubKey(RecentDossierName, false);
            if (dossierSettings == null)
            {
                dossierSettings = widgetSettings.CreateSubKey(RecentDossierName);
            }

            dossierSettings.DeleteAllValues();
            //Recents dossier
            foreach (var dossier in setting.Dossiers.RecentDossiers)
            {
                var dossierSerializer = new XmlSerializer(dossier.GetType());
                var writer = new StringWriter();
                dossierSerializer.Serialize(writer, dossier);
                var dossierStringXml = writer.ToString();
                // Value names take the form ProductId.ApplicationKey, for example 0.42. Two
                // entries with the same pair end up as a single value, holding the one written
                // last.
                dossierSettings.SetValue($"{dossier.ProductId}.{dossier.ApplicationKey}", dossierStringXml);
            }

            // Pin dossier
            var pinDossierSettings = widgetSettings.OpenSubKey(PinDossierName, false);
            if (pinDossierSettings == null)
            {
                pinDossierSettings = widgetSettings.CreateSubKey(PinDossierName);
            }

            pinDossierSettings.DeleteAllValues();
            foreach (var dossier in setting.Dossiers.PinDossiers)
            {
                var dossierSerializer = new XmlSerializer(dossier.GetType());
                var writer = new StringWriter();
                dossierSerializer.Serialize(writer, dossier);
                var dossierStringXml = writer.ToString();
                pinDossierSettings.SetValue($"{dossier.ProductId}.{dossier.ApplicationKey}", dossierStringXml);
            }

            //Commit Save changes
            registry.Save();
        }

        /// <summary>
        /// Drops only the references to the property service and the hosting environment; the
        /// dashboard service and the injected factories are not touched.
        /// </summary>
        public void Dispose()
        {
            _propertyService = null;
            _environment = null;
        }
    }
}
