/*
 * Keeps each viewer user's recent and pinned dossiers as two JSON lists in their user preferences
 * and builds the dashboard's dossier widget from them. SaveRecentDossier and UpdateDossiers each
 * load a list through LoadList, change it in memory and write the whole list back through
 * SaveList. LoadDossiesWidget reads both lists, fetches their dossiers in one lookup, drops and
 * re-saves entries whose dossiers did not come back, and maps the rest to widget items.
 * GetMaximumRecords supplies the recent and pin limits from the user's widget settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Unity;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Models.Widgets;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// The viewer's recent and pinned dossier lists of the dashboard's dossier widget. Both lists are
    /// kept as user preferences of the signed-in viewer user ("recent-dossiers", "pinned-dossiers",
    /// each a JSON list); the dossiers' names, regions, sequence counts and statuses come from the
    /// viewer's dossier table when the widget is loaded.
    /// </summary>
    public class RecentDossierBusiness : ViewerBaseBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RecentDossierBusiness));
        /// <summary>
        /// Both names are preference keys and also the widget setting names that GetMaximumRecords
        /// looks up.
        /// </summary>
        private const string RecentDossierName = "recent-dossiers";
        private const string PinDossierName = "pinned-dossiers";
        private const string IconClass = "viewer-icon viewer-icon-custom";
        /// <summary>
        /// One of these two classes is chosen for each recent item: hiderecent once the pins have
        /// reached their limit, otherwise recent.
        /// </summary>
        private const string RecentClass = "recent";
        private const string HideRecentClass = "hiderecent";
        private const int DefaultRecentRecords = 10;

        /// <summary>
        /// Unity fills this factory; GetMaximumRecords calls it for a fresh Dashboard each time and
        /// disposes it.
        /// </summary>
        [Dependency]
        public Func<Dashboard> GetDashboardFunc { get; set; }

        /// <summary>
        /// Puts the dossier at the top of the user's recent list. Up to twice the widget's limit is
        /// kept, so that the widget can still fill its limit when some recent dossiers are pinned;
        /// beyond that the oldest entry goes.
        /// </summary>
        public async Task<bool> SaveRecentDossier(long dossierKey)
        {
            try
            {
                // Sorted newest first, so the last element is the oldest entry and is the one
                // removed below.
                List<RecentDossiersModel> recents = LoadList<RecentDossiersModel>(RecentDossierName).OrderByDescending(r => r.RecentDate).ToList();
                RecentDossiersModel recent = recents.FirstOrDefault(r => r.ApplicationKey == dossierKey);
                // A dossier already in the list is only re-dated, so it never appears twice and
                // the list does not grow.
                if (recent == null)
                {
                    int maximumRecords = (await GetMaximumRecords()).Item1;
                    // With a recent limit of 10, entries are removed until 19 remain, so the list
                    // holds at most 20 after the add.
                    while (recents.Count > 0 && recents.Count >= maximumRecords * 2)
                    {
                        recents.RemoveAt(recents.Count - 1);
                    }
                    // A key beyond the int range makes Convert.ToInt32 throw; the catch below logs
                    // it and the method returns false.
                    recent = new RecentDossiersModel { ApplicationKey = Convert.ToInt32(dossierKey) };
                    recents.Add(recent);
                }
                recent.RecentDate = DateTime.Now;
                SaveList(RecentDossierName, recents);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("SaveRecentDossier thrown error", ex);
            }
            return false;
        }

        /// <summary>
        /// The widget's pinned dossiers (newest pin first, all of them) and recent dossiers (newest
        /// first, those not pinned, up to the limit). Dossiers no longer in the viewer are dropped
        /// from both stored lists.
        /// </summary>
        public async Task<DossiersWidgetModel> LoadDossiesWidget(string tabName)
        {
            DossiersWidgetModel widget = new DossiersWidgetModel();
            try
            {
                List<RecentDossiersModel> recents = LoadList<RecentDossiersModel>(RecentDossierName).OrderByDescending(r => r.RecentDate).ToList();
                // Both lists are sorted before pruning, and RemoveAll keeps their order, so the
                // widget shows the newest first.
                List<PinDossiersModel> pins = LoadList<PinDossiersModel>(PinDossierName).OrderByDescending(p => p.PinDate).ToList();
                // With both lists empty there is nothing to look up, and the dossier service is
                // not called.
                if (recents.Count == 0 && pins.Count == 0)
                {
                    return widget;
                }

                // Keys from both lists are deduplicated so that a dossier that is both recent and
                // pinned is fetched once.
                long[] keys = recents.Select(r => (long)r.ApplicationKey).Concat(pins.Select(p => (long)p.ApplicationKey)).Distinct().ToArray();
                // A null result counts as an empty list and null entries are skipped. Two dossiers
                // with the same key make ToDictionary throw, which leaves the widget empty.
                var dossiers = (DIContainerAccess.Instance.Resolve<IEctdDossierService>().GetDossierListByIDs(keys, GetHostName())
                    ?? new List<VELTATIA.TRS.Viewer.Entity.DossierView.Dossier>()).Where(d => d != null).ToDictionary(d => d.DossierKey);

                // Entries whose dossier was not returned are removed from the stored list for
                // good. The list is saved only when something was removed.
                if (recents.RemoveAll(r => !dossiers.ContainsKey(r.ApplicationKey)) > 0)
                {
                    SaveList(RecentDossierName, recents);
                }
                if (pins.RemoveAll(p => !dossiers.ContainsKey(p.ApplicationKey)) > 0)
                {
                    SaveList(PinDossierName, pins);
                }

                Tuple<int, int> maximumRecords = await GetMaximumRecords();
                // Every pin is shown; the pin limit is applied only when pinning, in
                // UpdateDossiers.
                foreach (PinDossiersModel pin in pins)
                {
                    DossiersWidgetModel item = ToWidgetModel(dossiers[pin.ApplicationKey], pin.ProductId, pin.PinDate);
                    item.Pin = true;
                    item.PinIconClass = string.Empty;
                    widget.PinDossiersWidgetModel.Add(item);
                }
                // Pinned dossiers are skipped before the limit applies. For example, 20 recents of
                // which 3 are pinned and a limit of 10 give the newest 10 of the other 17.
                foreach (RecentDossiersModel recent in recents.Where(r => !pins.Exists(p => p.ApplicationKey == r.ApplicationKey)).Take(maximumRecords.Item1))
                {
                    DossiersWidgetModel item = ToWidgetModel(dossiers[recent.ApplicationKey], recent.ProductId, recent.RecentDate);
                    // For example, with a pin limit of 5 and 5 pins, every recent item gets
                    // hiderecent.
                    item.PinIconClass = pins.Count >= maximumRecords.Item2 ? HideRecentClass : RecentClass;
                    widget.RecentDossiersWidgetModel.Add(item);
                }
            }
            catch (Exception ex)
            {
                // The widget is still returned, holding whatever items were added before the
                // failure.
                Log.Error($"LoadDossiesWidget ({tabName}) thrown error", ex);
            }
            return widget;
        }

        /// <summary>
        /// Pins or unpins a dossier: Pin true means the dossier is pinned now, so it is unpinned;
        /// otherwise a recent dossier is pinned, unless the pins are at the widget's limit.
        /// </summary>
        public async Task<bool> UpdateDossiers(DossiersWidgetModel dossierCurrent)
        {
            try
            {
                List<PinDossiersModel> pins = LoadList<PinDossiersModel>(PinDossierName);
                if (dossierCurrent.Pin)
                {
                    // Unpinning a dossier that is not pinned saves the unchanged list and still
                    // returns true.
                    pins.RemoveAll(p => p.ApplicationKey == dossierCurrent.ApplicationKey);
                }
                else
                {
                    // A dossier can be pinned only if it is in the recent list and not already
                    // pinned.
                    if (!LoadList<RecentDossiersModel>(RecentDossierName).Exists(r => r.ApplicationKey == dossierCurrent.ApplicationKey)
                        || pins.Exists(p => p.ApplicationKey == dossierCurrent.ApplicationKey))
                    {
                        return false;
                    }
                    // The pin limit is checked against the stored pins, including any whose
                    // dossiers are gone.
                    if (pins.Count >= (await GetMaximumRecords()).Item2)
                    {
                        return false;
                    }
                    // The product id is taken from the request, not from the recent entry.
                    pins.Add(new PinDossiersModel { ProductId = dossierCurrent.ProductId, ApplicationKey = dossierCurrent.ApplicationKey, PinDate = DateTime.Now });
                }
                SaveList(PinDossierName, pins);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("UpdateDossiers thrown error", ex);
            }
            return false;
        }

        /// <summary>
        /// The date is the pin date for pinned items and the recent date for recent ones; the key
        /// is narrowed to int as in SaveRecentDossier.
        /// </summary>
        private DossiersWidgetModel ToWidgetModel(VELTATIA.TRS.Viewer.Entity.DossierView.Dossier dossier, int productId, DateTime date)
        {
            return new DossiersWidgetModel
            {
                ProductId = productId,
                ApplicationKey = Convert.ToInt32(dossier.DossierKey),
                ApplicationName = dossier.Name,
                Region = dossier.Region,
                Sequences = dossier.SequenceCount,
                RepositoryType = dossier.ArchiveType,
                LatestSubmissionStatus = dossier.WorkflowStatus.ToString(),
                Date = date,
                ProductIconClass = IconClass
            };
        }

        /// <summary>
        /// The recent limit (Item1) and the pin limit (Item2): the user's widget settings where set,
        /// else 10 recent dossiers and the pinned dossiers widget's default.
        /// </summary>
        private async Task<Tuple<int, int>> GetMaximumRecords()
        {
            int recent = DefaultRecentRecords;
            // These defaults stay when a setting is absent or unusable, or when reading the
            // settings throws.
            int pinned = new PinnedDossiers().DefaultRecords;
            try
            {
                using (Dashboard dashboard = GetDashboardFunc())
                {
                    WidgetSettingModel[] settings = await dashboard.LoadWidgetSettings();
                    // A setting that is not a multi-records setting, or that has Records of zero
                    // or less, is ignored.
                    if (settings?.FirstOrDefault(s => s.Name == RecentDossierName) is MultiRecordsWidgetSettingModel recentSetting && recentSetting.Records > 0)
                    {
                        recent = recentSetting.Records;
                    }
                    if (settings?.FirstOrDefault(s => s.Name == PinDossierName) is MultiRecordsWidgetSettingModel pinSetting && pinSetting.Records > 0)
                    {
                        pinned = pinSetting.Records;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged only as a warning, because the widget still works with the default
                // limits.
                Log.Warn("The dossier widget's settings could not be read; the default limits apply", ex);
            }
            return Tuple.Create(recent, pinned);
        }

        private List<T> LoadList<T>(string configName)
        {
            UserPreference preference = DIContainerAccess.Instance.Resolve<IUserManagementService>().GetUserPreference(CurrentUser.ID, configName);
            // A missing preference, an empty value or the JSON literal null all give an empty
            // list.
            return string.IsNullOrEmpty(preference?.ConfigValue)
                ? new List<T>()
                : JsonConvert.DeserializeObject<List<T>>(preference.ConfigValue) ?? new List<T>();
        }

        private void SaveList<T>(string configName, List<T> list)
        {
            // The serialized list replaces the whole stored value under the same name.
            DIContainerAccess.Instance.Resolve<IUserManagementService>().SaveUserPreference(new UserPreference
            {
                UserKey = CurrentUser.ID,
                ConfigName = configName,
                ConfigValue = JsonConvert.SerializeObject(list)
            });
        }

        private static string GetHostName()
        {
            var request = DIContainerAccess.Instance.Resolve<IHttpContextAccessor>().HttpContext?.Request;
            return request == null ? string.Empty : $"{request.Scheme}://{request.Host}{request.PathBase}";
        }
    }
}
