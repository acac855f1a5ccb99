/*
 * Stores dashboard tabs and widget settings in a hierarchical registry created by the registry
 * factory. Under Users, each user name owns a dashboards subtree, a per-user widget-settings
 * subtree and a default-dashboard value, and a UserPublic entry holds shared widget settings. Each
 * widget is stored as XML in a value named after the widget, inside a subkey of the same name, and
 * readers of stored widgets rename the XML root element before deserializing. Public dashboards
 * are found by scanning every user's subtree through GetAllDashboard, which first repairs
 * duplicated administrator entries; callers merge them with the current user's private dashboards.
 * Methods that write settings call Save on a registry they created and mostly add an audit entry
 * for the logged-on user, and widget types come from MEF exports of this assembly, discovered once
 * per process.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using log4net;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using Microsoft.Extensions.Localization;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.API.Core.Models.Widgets;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets;
using System.Text.RegularExpressions;
using Unity;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using Newtonsoft.Json;

namespace VELTATIA.TRS.API.Core.Business
{
    /// <summary>
    /// No registry or open key is held in a field; each method calls CreateRegistry itself, so a
    /// key returned by FindDashboard comes from a different call than the registry a caller later
    /// saves. Dispose is empty, so disposing an instance releases nothing.
    /// </summary>
    public class Dashboard : IDisposable
    {
        /// <summary>
        /// Subkey under each user name key that holds one subkey per dashboard. A dashboard subkey
        /// carries IsPublic and IsSystem values and one child subkey per widget, whose value, named
        /// like the widget, stores that widget as XML.
        /// </summary>
        private const string DashboardSettingsKey = "TRS.Dashboards.Settings";
        /// <summary>
        /// Subkey under each user name key whose IsDefault value holds the name (a string, not a
        /// flag) of that user's default dashboard.
        /// </summary>
        private const string DashboardDefaultKey = "TRS.Dashboards.Default";
        /// <summary>
        /// Per-user subkey with one child per widget setting; child names may carry a "--" suffix,
        /// which GetWidgetsSetting strips to find the setting type.
        /// </summary>
        private const string WidgetSettingKey = "TRS.Widgets.Settings";
        /// <summary>
        /// Shared widget settings, kept under the UserPublic pseudo-user rather than any real user
        /// name; SaveWidgetSetting writes here only for settings that are both multiple-instance
        /// and public.
        /// </summary>
        private const string WidgetSettingKeyPublic = "TRS.Widgets.Settings.Public";
        private const string IsPublic = "IsPublic";
        private const string IsSystem = "IsSystem";
        private const string IsDefault = "IsDefault";
        /// <summary>
        /// Names of the three fixed dashboards handled by the administrator repair in
        /// GetAllDashboard. DeleteDashboardSettings and the switch in CreateDashboardDefauld
        /// compare against literal strings with the same text, so a change here must be mirrored
        /// there.
        /// </summary>
        private const string eCTDXPress = "eCTDXPress";
        private const string AnalyticWidget = "Analytic-Widget";
        private const string Viewer = "Viewer";
        /// <summary>
        /// Factory key passed to CreateRegistry by every registry-touching method; its Users subkey
        /// has one child per user name plus the UserPublic entry.
        /// </summary>
        private const string UserLogonFactoryKey = "User Logon";
        private const string UserPublic = "UserPublic";
        /// <summary>
        /// Widget name prefix checked with StartsWith. Matching widgets take their audit title from
        /// JSON configuration, keep their incoming Configuration on layout updates and lose their
        /// per-user widget setting when removed from a dashboard.
        /// </summary>
        private const string AdvanceSearchName = "advance-search";

        /// <summary>
        /// Read only for ContentRootPath, where CreateDashboardDefauld finds the XML files that
        /// seed the fixed dashboards.
        /// </summary>
        private readonly IHostingEnvironment _environment;
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Invoked on each use, so the login service, its current user and the audit service are
        /// fetched afresh every time rather than cached.
        /// </summary>
        protected Func<IServiceHelper> ServiceHelper { get; set; }
        protected Func<RegistryFactory> GetRegistryFactory { get; set; }
        public Func<IProducts> GetProducts { get; set; }
        /// <summary>
        /// Maps a widget base name to a setting instance whose runtime type picks the XmlSerializer
        /// and expected root element when widget settings are read back. It is set by the
        /// constructor and also marked for container property injection.
        /// </summary>
        [Dependency]
        public Func<string, WidgetSettingModel> GetWidgetsetingModel { get; set; }
        /// <summary>
        /// Built once per process on first access: a MEF container over this assembly collects
        /// every exported WidgetItem with its IWidgetItemInfo metadata. ToList fixes the result so
        /// later enumerations do not query the container again. Metadata can be read without
        /// creating a part; touching Value creates it.
        /// </summary>
        private static readonly Lazy<IEnumerable<Lazy<Models.Widgets.WidgetItem, Models.Widgets.IWidgetItemInfo>>> ExportedWidgets = new Lazy<IEnumerable<Lazy<Models.Widgets.WidgetItem, Models.Widgets.IWidgetItemInfo>>>(() =>
            new System.ComponentModel.Composition.Hosting.CompositionContainer(new System.ComponentModel.Composition.Hosting.AssemblyCatalog(typeof(Dashboard).Assembly)).GetExports<Models.Widgets.WidgetItem, Models.Widgets.IWidgetItemInfo>().ToList());
        /// <summary>
        /// Starts as the shared exported list, so all instances see the same Lazy entries, and a
        /// widget part created through Value is shared by them unless the property is replaced.
        /// </summary>
        public IEnumerable<Lazy<Models.Widgets.WidgetItem, Models.Widgets.IWidgetItemInfo>> WidgetItemsMetadata { get; set; } = ExportedWidgets.Value;
        public IEnumerable<Models.Widgets.WidgetItem> WidgetItems { get; set; }

        public IEnumerable<WidgetSettingModel> WidgetSettings { get; set; }
        /// <summary>
        /// Used only by GetAllDashboard to read users' status, so that dashboards of not-approved
        /// users are left out.
        /// </summary>
        protected Func<IDBUserGroupRepository> GetUserRepository { get; private set; }

        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }

        /// <summary>
        /// Only stores the factories; no registry or login access happens here. Most methods later
        /// dereference LoginService.User without a null check.
        /// </summary>
        public Dashboard(IConfiguration configuration, IHostingEnvironment env, Func<IServiceHelper> serviceHelper, Func<RegistryFactory> registryFactory, Func<IProducts> getProducts, Func<IDBUserGroupRepository> userRepo, Func<string, WidgetSettingModel> widgetsetting)
        {
            _configuration = configuration;
            _environment = env;
            ServiceHelper = serviceHelper;
            GetRegistryFactory = registryFactory;
            GetProducts = getProducts;
            GetUserRepository = userRepo;
            GetWidgetsetingModel = widgetsetting;
        }

        /// <summary>
        /// Returns true once ResizeWidget (when asked) and SaveWidgetSetting succeed, and false
        /// after logging any exception. An empty array reaches widgetSettings[0], throws
        /// IndexOutOfRangeException and so yields false; a null array fails the same way.
        /// </summary>
        public async Task<bool> SaveSettings(MultiRecordsWidgetSettingModel[] widgetSettings)
        {
            try
            {
                ArrayList newSettings = new ArrayList();
                foreach (MultiRecordsWidgetSettingModel setting in widgetSettings)
                {
                    // Round-trips each setting through JSON into a fresh
                    // MultiRecordsWidgetSettingModel, so the saved list holds separate objects,
                    // not the caller's instances.
                    WidgetSettingModel setting2 = JsonConvert.DeserializeObject<MultiRecordsWidgetSettingModel>(JsonConvert.SerializeObject(setting));
                    newSettings.Add(setting2);
                }
                // Only the first element's Resize and TabName are consulted. A non-null Resize
                // there makes every setting in the array rewrite its XML inside that tab's
                // dashboard, before the per-user widget settings are saved.
                if (widgetSettings[0].Resize != null) await ResizeWidget(widgetSettings.Cast<WidgetSettingModel>().ToArray(), widgetSettings[0].TabName);
                SaveWidgetSetting(newSettings.Cast<WidgetSettingModel>().ToArray());
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to save widget settings", ex);
            }
            return await Task.FromResult(false);
        }

        /// <summary>
        /// Settings is null when the current user has no readable per-user widget settings, since
        /// GetWidgetsSetting returns an empty result in that case.
        /// </summary>
        public async Task<WidgetSettingModel[]> LoadWidgetSettings()
        {
            return await Task.FromResult(GetWidgetsSetting().Settings);
        }

        /// <summary>
        /// Merges public dashboards of all users with the current user's private ones and sorts by
        /// Order; OrderBy is stable, so on equal Order a public dashboard stays ahead of a private
        /// one. "ALL" returns everything; any other value keeps only exact, case-sensitive name
        /// matches, which can be several when different users own dashboards with that name.
        /// </summary>
        public async Task<DashboardTabSettingModel[]> LoadTabSettings(string dashboardName = "ALL")
        {
            DashboardTabSettings result = new DashboardTabSettings();
            var publicDashboard = await GetPublicDashboards();
            var userDashboard = await GetDashboardSetting(false);
            if (userDashboard.Settings != null && userDashboard.Settings.Any())
            {
                result.Settings = publicDashboard.Settings.Concat(userDashboard.Settings).ToArray();
            }
            else
            {
                result.Settings = publicDashboard.Settings;
            }

            // With nothing found, the null Settings array is returned as it is rather than an
            // empty array.
            if (result.Settings != null && result.Settings.Any())
            {
                if (dashboardName != "ALL")
                {
                    return await Task.FromResult(result.Settings.Where(s => s.Name == dashboardName).OrderBy(s => s.Order).ToArray());
                }

                return await Task.FromResult(result.Settings.OrderBy(s => s.Order).ToArray());
            }

            return await Task.FromResult(result.Settings);
        }

        /// <summary>
        /// Rejects a name already used by any dashboard of any user, public or private, comparing
        /// case-insensitively, then writes only the new dashboard under the current user's subtree.
        /// Failures are logged and rethrown, so callers get the exception rather than false.
        /// </summary>
        public async Task<bool> AddNewDashboard(DashboardTabSettingModel dashboard, bool isRecordLog = true)
        {
            try
            {
                bool isPublic = dashboard.IsPublic;
                DashboardTabSettings newSettings = new DashboardTabSettings();
                var userDashboard = await GetDashboardSetting(false);
                var publicDashboard = await GetPublicDashboards();
                // GetAllDashboard may run the administrator repair before answering, so adding a
                // dashboard can delete and re-create the fixed dashboards.
                var allUser = GetAllDashboard();
                if (allUser.Settings != null && Array.FindIndex(allUser.Settings, t => t.Name.Equals(dashboard.Name, StringComparison.OrdinalIgnoreCase)) != -1)
                {
                    throw new Exception("Dashboard already exists");
                }
                newSettings.Settings = isPublic ? publicDashboard.Settings : userDashboard.Settings;

                if (newSettings.Settings != null)
                {
                    // Order becomes the count of existing dashboards with the same visibility, set
                    // on the passed object; for example three public dashboards give a new public
                    // one Order 3.
                    dashboard.Order = newSettings.Settings.Length;
                    newSettings.Settings = newSettings.Settings.Append(dashboard).ToArray();
                }
                // SaveDashboardSetting writes IsPublic and widget XML but not IsSystem, so a
                // dashboard added here reads back as non-system and RemoveDashboard will delete
                // it.
                SaveDashboardSetting([dashboard], isRecordLog);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to add new dashboard with name: " + dashboard.Name, ex);
                throw;
            }
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Finds the source by case-insensitive name among public dashboards of all users and the
        /// current user's private ones. The copy is then created through AddNewDashboard, so the
        /// new name must be unused and an Add audit entry is written.
        /// </summary>
        public async Task<bool> CopyDashboard(UpdateDashboardModel dashboard)
        {
            try
            {
                DashboardTabSettings newSettings = new DashboardTabSettings();

                var extendedDashboards = await GetPublicDashboards();
                var userDashboard = await GetDashboardSetting(false);
                // Starting from an empty array lets the Concat calls below run even when either
                // source returns null Settings.
                newSettings.Settings = new DashboardTabSettingModel[0];
                if (extendedDashboards.Settings != null)
                {
                    newSettings.Settings = newSettings.Settings.Concat(extendedDashboards.Settings).ToArray();
                }

                if (userDashboard.Settings != null)
                {
                    newSettings.Settings = newSettings.Settings.Concat(userDashboard.Settings).ToArray();
                }
                var userDashboardModel = newSettings.Settings.Where(x => x.Name.Equals(dashboard.OldDashboard.Name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (userDashboardModel == null)
                {
                    throw new Exception("Dashboard you want to copy is not exist");
                }

                var newDashboard = dashboard.NewDashboard;
                // The copy takes the source's widget array itself, so the same widget objects are
                // serialized under the new dashboard's key.
                newDashboard.Widgets = userDashboardModel.Widgets;
                await this.AddNewDashboard(newDashboard);


            }
            catch (Exception ex)
            {
                // Logs against the new name, then rethrows, including the not-found exception
                // above.
                Log.Error("Failed to copy dashboard with name: " + dashboard.NewDashboard.Name, ex);
                throw;
            }
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Renames a dashboard and/or moves it between public and private, by one of three paths.
        /// With no stored key, no private dashboards and a private target, it saves a private copy
        /// of a public dashboard. Turning a public dashboard private deletes and re-creates it.
        /// Otherwise it renames in place and updates IsPublic. A missing dashboard throws.
        /// </summary>
        public async Task<bool> UpdateDashboard(DashboardSettingModel dashboard)
        {
            try
            {
                var userDashboard = await GetDashboardSetting(dashboard.IsPublic);
                var extendedDashboards = await GetPublicDashboards();

                DashboardTabSettingModel dashboardExisting = null;
                var allDashboard = GetAllDashboard();
                if (allDashboard?.Settings != null)
                {
                    // This clash check uses case-sensitive equality, unlike AddNewDashboard. A
                    // match blocks the update only when the name is changing, so saving with
                    // NewName equal to Name passes.
                    dashboardExisting = allDashboard.Settings.FirstOrDefault(x => x.Name == dashboard.NewName);
                }

                if ((dashboardExisting != null) && (dashboard.NewName != dashboard.Name))
                {
                    throw new Exception("Dashboard already exists");
                }

                // FindDashboard needs Name, IsPublic and IsSystem all to match; for a private
                // dashboard only the current user's subtree is searched.
                IRegistryKey dashboardKeyRoot = FindDashboard(dashboard);
                // With no matching key, no private dashboards for the user and a private target,
                // the public dashboard of that name is saved into the current user's subtree as
                // private under the same name. The public original stays, and SaveDashboardSetting
                // records an Add audit entry rather than a Modify one.
                if (dashboardKeyRoot == null && userDashboard.Settings == null && dashboard.IsPublicNew == false)
                {
                    var publicDashboardModel = extendedDashboards.Settings.FirstOrDefault(x => x.Name == dashboard.Name);
                    publicDashboardModel.IsPublic = false;
                    SaveDashboardSetting([publicDashboardModel]);
                    return true;
                }
                if (dashboardKeyRoot != null)
                {
                    var registryFactory = GetRegistryFactory.Invoke();
                    IRegistry registry = registryFactory.CreateRegistry(UserLogonFactoryKey);

                    // Only a public-to-private change takes this path: the public dashboard is
                    // removed without its own audit entry, and a private one is written for the
                    // current user under NewName with the old widgets.
                    if (dashboard.IsPublic != dashboard.IsPublicNew && dashboard.IsPublicNew == false)
                    {
                        // RemoveDashboard returns false for a system dashboard without deleting
                        // it; that result is not checked, so the private copy below is still
                        // written.
                        await RemoveDashboard(new DashboardSettingModel()
                        {
                            Name = dashboard.Name,
                            NewName = dashboard.NewName,
                            IsPublic = true
                        }, false);

                        // The enclosing branch requires IsPublicNew to be false, so the widgets
                        // come from the public list here.
                        var userDashboardModel = dashboard.IsPublicNew == false ?
                            extendedDashboards.Settings.FirstOrDefault(x => x.Name == dashboard.Name) :
                            userDashboard.Settings.FirstOrDefault(x => x.Name == dashboard.Name);
                        DashboardTabSettingModel[] newSettings = new DashboardTabSettingModel[] {
                            new DashboardTabSettingModel()
                            {
                                IsPublic = dashboard.IsPublicNew,
                                IsSystem = dashboard.IsSystem,
                                Name = dashboard.NewName,
                                Widgets = userDashboardModel.Widgets
                            }
                        };
                        SaveDashboardSetting(newSettings, false);
                    }
                    else
                    {
                        // Covers unchanged visibility and private-to-public. The key is renamed
                        // under its parent, the owning user's dashboards root, and its IsPublic
                        // value is rewritten. A private dashboard made public stays in its owner's
                        // subtree and is seen as public because GetAllDashboard scans every user.
                        if (dashboard.NewName != dashboard.Name)
                        {
                            dashboardKeyRoot.Parent.RenameSubKey(dashboard.Name, dashboard.NewName);
                        }
                        dashboardKeyRoot.SetValue(IsPublic, dashboard.IsPublicNew);
                    }

                    // Persists the edits before the Modify audit entry, whose task is not awaited,
                    // so the update returns without waiting for the audit to finish.
                    registry.Save();

                    ServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(ServiceHelper().LoginService.User.Name,
                    ServiceHelper().LoginService.User.ID, (int)AuditModules.AdminDashboard,
                    "AuditTrail.Dashboard.Modify.Setting",
                    new string[] { dashboard.Name, dashboard.IsPublic ? "Public" : "Private", dashboard.NewName, dashboard.IsPublicNew ? "Public" : "Private" }));
                    return await Task.FromResult(true);
                }
                // Reached when no key matched and the private-copy shortcut above did not apply.
                throw new Exception($"Dashboard '{dashboard.Name}' is not exist");
            }
            catch (Exception)
            {
                throw;
            }
            
        }

        /// <summary>
        /// Deletes a dashboard and all its widget subkeys from the subtree of whichever user owns
        /// it. A system dashboard yields false and is left untouched. A missing one throws inside
        /// the try, so it is also logged and turned into false, and callers never see an exception.
        /// </summary>
        public async Task<bool> RemoveDashboard(DashboardSettingModel dashboard, bool isRecordLog = true)
        {
            try
            {
                IRegistryKey dashboardKeyRoot = FindDashboard(dashboard);

                if (dashboardKeyRoot != null)
                {
                    if (Convert.ToBoolean(dashboardKeyRoot.GetValue(IsSystem, false)) == true)
                    {
                        return await Task.FromResult(false);
                    }

                    var registryFactory = GetRegistryFactory.Invoke();
                    IRegistry registry = registryFactory.CreateRegistry(UserLogonFactoryKey);
                    // Parent is the owning user's dashboards root, so a public dashboard owned by
                    // another user is deleted from that user's subtree.
                    dashboardKeyRoot.Parent.DeleteSubKeyTree(dashboard.Name);
                    registry.Save();

                    // UpdateDashboard passes false here so a visibility change records one Modify
                    // entry rather than a Delete as well.
                    if (isRecordLog)
                    {
                        ServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(ServiceHelper().LoginService.User.Name,
                                ServiceHelper().LoginService.User.ID, (int)AuditModules.AdminDashboard,
                                "AuditTrail.Dashboard.Delete",
                                new string[] { dashboard.Name, dashboard.IsPublic ? "Public" : "Private" }));
                    }

                    return await Task.FromResult(true);
                }
                throw new Exception("Delete dashboard is not exist");
                

            }
            catch (Exception ex)
            {
                Log.Error("Failed to delete dashboard with name: " + dashboard.Name, ex);
            }
            return await Task.FromResult(false);
        }
        /// <summary>
        /// Reads the current user's own dashboards whose IsPublic flag equals the argument; public
        /// dashboards owned by others are not included. Settings stays null when the user has no
        /// dashboards root or none match. A missing user key is created as a side effect, though
        /// nothing here saves the registry.
        /// </summary>
        public async Task<DashboardTabSettings> GetDashboardSetting(bool isPublic)
        {
            DashboardTabSettings result = new DashboardTabSettings();
            var userName = ServiceHelper().LoginService.User.Name;
            var registryFactory = GetRegistryFactory.Invoke();
            IRegistry registry = registryFactory.CreateRegistry(UserLogonFactoryKey);
            IRegistryKey registryKey = registry.Users.OpenSubKey(userName);
            if (registryKey == null)
            {
                registryKey = registry.Users.CreateSubKey(userName);
            }
            IRegistryKey dashboardKeyRoot = registryKey.OpenSubKey(DashboardSettingsKey);
            if (dashboardKeyRoot == null)
            {
                return result;
            }

            string[] dashBoards = dashboardKeyRoot.GetSubKeyNames();

            foreach (var dashboard in dashBoards)
            {
                DashboardTabSettingModel dashboardModel = new DashboardTabSettingModel();
                // A missing IsPublic or IsSystem value reads as false through the default passed
                // to GetValue.
                bool isPublicDashboard = Convert.ToBoolean(dashboardKeyRoot.OpenSubKey(dashboard).GetValue(IsPublic, false));
                bool isSystemDashboard = Convert.ToBoolean(dashboardKeyRoot.OpenSubKey(dashboard).GetValue(IsSystem, false));
                if (isPublicDashboard == isPublic)
                {
                    IRegistryKey dashboardKey = dashboardKeyRoot.OpenSubKey(dashboard);
                    string[] widgetNames = dashboardKey.GetSubKeyNames();
                    ArrayList widgetSettings = new ArrayList();
                    foreach (string widgetName in widgetNames)
                    {
                        // Each widget subkey stores its XML in a value named like the subkey
                        // itself; a missing or empty value skips the widget without logging.
                        string value = dashboardKey.OpenSubKey(widgetName).GetValue(widgetName)?.ToString();
                        try
                        {
                            if (!string.IsNullOrEmpty(value))
                            {
                                using (TextReader re = new StringReader(value))
                                {
                                    var xmlDoc = XDocument.Load((re));
                                    if (xmlDoc != null)
                                    {
                                        // The root element is forced to "Widget" before
                                        // deserializing as MultiRecordsWidgetSettingModel, so XML
                                        // written with a type-specific root is still read by this
                                        // one serializer. ResizeWidget writes the same root name
                                        // by text replacement.
                                        xmlDoc.Root.Name = "Widget";
                                        using (TextReader rd = new StringReader(xmlDoc.ToString()))
                                        {
                                            var serializer = new XmlSerializer(typeof(MultiRecordsWidgetSettingModel));
                                            var order = serializer.Deserialize(rd);
                                            if (order != null)
                                            {
                                                widgetSettings.Add(order);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            // Malformed XML drops only this widget; the dashboard is still
                            // returned with the widgets that did parse.
                            Log.Error("Cannot load Widget from Xml value:" + value + " by error: " + x.ToString());
                            continue;
                        }
                    }

                    dashboardModel.IsPublic = isPublicDashboard;
                    dashboardModel.IsSystem = isSystemDashboard;
                    dashboardModel.Name = dashboard;
                    dashboardModel.Widgets = widgetSettings.Cast<MultiRecordsWidgetSettingModel>().ToArray();


                    // Appending rebuilds the array for each dashboard; result order follows the
                    // order GetSubKeyNames returns.
                    if (result.Settings == null)
                        result.Settings = new DashboardTabSettingModel[] { dashboardModel };
                    else
                        result.Settings = result.Settings.Append(dashboardModel).ToArray();
                }
            }

            return result;
        }

        /// <summary>
        /// For each dashboard, creates its key if needed, writes IsPublic, deletes widget subkeys
        /// no longer in Widgets, then writes each widget's XML. All edits are saved once at the
        /// end. IsSystem is not written, so existing keys keep theirs and new keys read as
        /// non-system; a null Widgets array throws.
        /// </summary>
        public void SaveDashboardSetting(DashboardTabSettingModel[] settings, bool isRecordLog = true)
        {
            var userName = ServiceHelper().LoginService.User.Name;

            DashboardTabSettings soSetting = new DashboardTabSettings()
            {
                Settings = settings
            };

            var registryFactory = GetRegistryFactory.Invoke();
            IRegistry registry = registryFactory.CreateRegistry(UserLogonFactoryKey);
            IRegistryKey registryKey = registry.Users.OpenSubKey(userName);
            if (registryKey == null)
            {
                registryKey = registry.Users.CreateSubKey(userName);
            }
            IRegistryKey dashboardKeyRoot = registryKey.OpenSubKey(DashboardSettingsKey);
            if (dashboardKeyRoot == null)
            {
                dashboardKeyRoot = registryKey.CreateSubKey(DashboardSettingsKey);
            }

            foreach (var setting in settings)
            {
                IRegistryKey dashboardKey = dashboardKeyRoot.OpenSubKey(setting.Name);
                if (dashboardKey == null)
                {
                    dashboardKey = dashboardKeyRoot.CreateSubKey(setting.Name);
                }
                dashboardKey.SetValue(IsPublic, setting.IsPublic);

                // Stored subkey names matching no incoming widget name, ignoring case, are
                // removed; stored A, B and C with incoming a and C removes only B.
                var deleteSettings = dashboardKey.GetSubKeyNames().Where(w => setting.Widgets.All(s => !s.Name.Equals(w, StringComparison.OrdinalIgnoreCase))).ToArray();
                if (deleteSettings != null && deleteSettings.Length > 0)
                {
                    foreach (var widget in deleteSettings)
                    {
                        dashboardKey.DeleteSubKey(widget);
                    }

                }
                foreach (var widget in setting.Widgets)
                {

                    var key = dashboardKey.OpenSubKey(widget.Name);
                    if (key == null)
                    {
                        key = dashboardKey.CreateSubKey(widget.Name);
                    }
                    // The serializer uses the widget's runtime type, so the stored root element
                    // follows that type; the readers here rename the root before deserializing.
                    XmlSerializer xmlSerializer = new XmlSerializer(widget.GetType());
                    StringWriter textWriter = new StringWriter();
                    xmlSerializer.Serialize(textWriter, widget);
                    string xmlString = textWriter.ToString();

                    // The value name equals the widget name, and every reader in this class looks
                    // the XML up by that name.
                    key.SetValue(widget.Name, xmlString);
                }

                // Audit arguments come from the first dashboard in settings, and one entry is
                // added per dashboard when isRecordLog is true; the callers in this class pass one
                // dashboard at a time.
                var name = settings[0]?.Name;
                var isPublic = settings[0].IsPublic ? "Public" : "Private";
                if (isRecordLog)
                {
                    ServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(ServiceHelper().LoginService.User.Name,
                                    ServiceHelper().LoginService.User.ID, (int)AuditModules.AdminDashboard,
                                    "AuditTrail.Dashboard.Add",
                                    new string[] { name, isPublic }));
                }
                
                
            }

            // An empty settings array writes nothing but still calls Save.
            registry.Save();
        }

        /// <summary>
        /// Rewrites the XML of widgets already stored in the named tab with the incoming settings,
        /// including Resize; incoming widgets with no stored subkey are skipped. The tab is looked
        /// up by case-sensitive name among public dashboards of all users and the current user's
        /// private ones, and the first match is used.
        /// </summary>
        public async Task ResizeWidget(WidgetSettingModel[] widgetSettings, string tabName)
        {
            DashboardTabSettings result = new DashboardTabSettings();
            var publicDashboard = await GetPublicDashboards();
            var userDashboard = await GetDashboardSetting(false);
            if (userDashboard.Settings != null && userDashboard.Settings.Any())
            {
                result.Settings = publicDashboard.Settings.Concat(userDashboard.Settings).ToArray();
            }
            else
            {
                result.Settings = publicDashboard.Settings;
            }
            DashboardTabSettingModel dashboard = result.Settings.FirstOrDefault(x => x.Name == tabName);
            // FindDashboard receives the tab's own IsPublic and IsSystem, so it returns that
            // dashboard's key; the owner's path is then reopened through this method's registry.
            IRegistryKey dashboardKeyRoot = FindDashboard(new DashboardSettingModel()
            {
                Name = dashboard.Name,
                IsPublic = dashboard.IsPublic,
                IsSystem = dashboard.IsSystem
            });

            if (dashboardKeyRoot != null)
            {
                var registryFactory = GetRegistryFactory.Invoke();
                IRegistry registry = registryFactory.CreateRegistry(UserLogonFactoryKey);
                // Parent.Parent climbs from the dashboard key past the dashboards root to the
                // owning user's key, whose name reopens the same path, so public tabs are edited
                // in their owner's subtree.
                IRegistryKey registryKey = registry.Users.OpenSubKey(dashboardKeyRoot.Parent.Parent.Name);
                if (registryKey == null)
                {
                    registryKey = registry.Users.CreateSubKey(dashboardKeyRoot.Parent.Parent.Name);
                }
                IRegistryKey dashboardKey = registryKey.OpenSubKey(DashboardSettingsKey);
                if (dashboardKey == null)
                {
                    dashboardKey = registryKey.CreateSubKey(DashboardSettingsKey);
                }
                // dashboardKeyRoot.Name is the dashboard's own name, giving the key whose children
                // are the widgets.
                IRegistryKey widgetKeyRoot = dashboardKey.OpenSubKey(dashboardKeyRoot.Name);

                foreach (var widgetSetting in widgetSettings)
                {
                    var widgetEntityModel = GetWidgetsetingModel(widgetSetting.Name);

                    IRegistryKey widgetKey = widgetKeyRoot.OpenSubKey(widgetSetting.Name);
                    if (widgetKey != null)
                    {
                        using (TextReader re = new StringReader(widgetKey.GetValue(widgetSetting.Name)?.ToString()))
                        {
                            // The incoming setting is copied into a MultiRecordsWidgetSettingModel
                            // through JSON, and its Resize is set explicitly from the input.
                            var setting = JsonConvert.DeserializeObject<MultiRecordsWidgetSettingModel>(JsonConvert.SerializeObject(widgetSetting));

                            setting.Resize = widgetSetting.Resize;
                            // When called from SaveSettings the inputs are
                            // MultiRecordsWidgetSettingModel objects, so the serializer type and
                            // the copied object's type match.
                            XmlSerializer xmlSerializer = new XmlSerializer(widgetSetting.GetType());
                            StringWriter textWriter = new StringWriter();
                            xmlSerializer.Serialize(textWriter, setting);
                            string xmlString = textWriter.ToString();
                            // The word-bounded pattern replaces every whole-word occurrence of the
                            // type name, in opening and closing tags alike. For example
                            // <MultiRecordsWidgetSettingModel ...> becomes <Widget ...>, the root
                            // that the dashboard readers force.
                            string pattern = @"\bMultiRecordsWidgetSettingModel\b";
                            string output = Regex.Replace(xmlString, pattern, "Widget");

                            widgetKey.SetValue(widgetSetting.Name, output);
                        }
                    }

                }

                // Saved only when the tab's key was found; otherwise the method returns without
                // writing.
                registry.Save();
            }

        }

        /// <summary>
        /// Reads the current user's widget settings, each deserialized as the type
        /// GetWidgetsetingModel returns for its base name. If none parse, an empty result with null
        /// Settings is returned and public settings are not consulted. Otherwise the public
        /// settings from GetPublicWidgetSettings are appended after the user's own.
        /// </summary>
        public WidgetSettings GetWidgetsSetting()
        {
            WidgetSettings result = new WidgetSettings();
            var userName = ServiceHelper().LoginService.User.Name;
            var registryFactory = GetRegistryFactory.Invoke();
            IRegistry registry = registryFactory.CreateRegistry(UserLogonFactoryKey);
            IRegistryKey registryKey = registry.Users.OpenSubKey(userName);
            if (registryKey == null)
            {
                registryKey = registry.Users.CreateSubKey(userName);
            }
            IRegistryKey widgetSettingsKeyRoot = registryKey.OpenSubKey(WidgetSettingKey);
            if (widgetSettingsKeyRoot == null)
            {
                widgetSettingsKeyRoot = registryKey.CreateSubKey(WidgetSettingKey);
            }

            ArrayList widgetSettings = new ArrayList();

            foreach (IRegistryKey widgetItem in widgetSettingsKeyRoot.GetSubKeys())
            {
                string widgetName = widgetItem.Name;
                // A key name with "--" after its first character keeps only the text before the
                // first "--" for the type lookup, so "advance-search--3" becomes "advance-search".
                // A name starting with "--" gives index 0 and stays whole. The value is still read
                // under the full key name.
                if (widgetName.IndexOf("--") > 0)
                {
                    widgetName = widgetName.Substring(0, widgetName.IndexOf("--"));
                }
                string value = widgetItem.GetValue(widgetItem.Name)?.ToString();
                WidgetSettingModel widgetSettingModel = GetWidgetsetingModel(widgetName);
                try
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        using (TextReader re = new StringReader(value))
                        {
                            var xmlDoc = XDocument.Load((re));
                            if (xmlDoc != null)
                            {
                                // The root becomes the type's XmlType name when that attribute
                                // exists, otherwise the class name, which is the root
                                // XmlSerializer expects for a type without an XmlRoot attribute. A
                                // null model from the lookup throws here, and the widget is logged
                                // and skipped.
                                xmlDoc.Root.Name = widgetSettingModel.GetType().GetCustomAttribute<XmlTypeAttribute>()?.TypeName ?? widgetSettingModel.GetType().Name;
                                using (TextReader rd = new StringReader(xmlDoc.ToString()))
                                {
                                    var serializer = new XmlSerializer(widgetSettingModel.GetType());
                                    var order = serializer.Deserialize(rd);
                                    if (order != null)
                                    {
                                        widgetSettings.Add(order);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    Log.Error("Cannot load XML from Widget: " + value + " ,by error: " + x.ToString());
                    continue;
                }
            }

            // The list itself is never null, so this only tests for zero entries.
            if (widgetSettings == null || !widgetSettings.ToArray().Any())
            {
                return result;
            }

            var publicWidgetSetting = GetPublicWidgetSettings();

            // Public settings are placed after the user's own entries.
            widgetSettings.AddRange(publicWidgetSetting);

            result.Settings = widgetSettings.Cast<WidgetSettingModel>().ToArray();

            return result;
        }

        /// <summary>
        /// Uses the same reading scheme as GetWidgetsSetting, but over the UserPublic pseudo-user's
        /// shared subtree, creating it if absent. A subkey with no value is not pre-checked:
        /// StringReader throws on null and XDocument.Load on empty text, and either error is
        /// caught, logged and skipped.
        /// </summary>
        public ArrayList GetPublicWidgetSettings()
        {
            var registryFactory = GetRegistryFactory.Invoke();
            IRegistry registry = registryFactory.CreateRegistry(UserLogonFactoryKey);
            IRegistryKey registryKey = registry.Users.OpenSubKey(UserPublic);
            if (registryKey == null)
            {
                registryKey = registry.Users.CreateSubKey(UserPublic);
            }
            IRegistryKey widgetSettingsKeyRoot = registryKey.OpenSubKey(WidgetSettingKeyPublic);
            if (widgetSettingsKeyRoot == null)
            {
                widgetSettingsKeyRoot = registryKey.CreateSubKey(WidgetSettingKeyPublic);
            }

            ArrayList widgetSettings = new ArrayList();

            foreach (IRegistryKey widgetItem in widgetSettingsKeyRoot.GetSubKeys())
            {
                string widgetName = widgetItem.Name;
                if (widgetName.IndexOf("--") > 0)
                {
                    widgetName = widgetName.Substring(0, widgetName.IndexOf("--"));
                }
                string value = widgetItem.GetValue(widgetItem.Name)?.ToString();
                WidgetSettingModel widgetSettingModel = GetWidgetsetingModel(widgetName);
                try
                {
                    using (TextReader re = new StringReader(value))
                    {
                        var xmlDoc = XDocument.Load((re));
                        if (xmlDoc != null)
                        {
                            xmlDoc.Root.Name = widgetSettingModel.GetType().GetCustomAttribute<XmlTypeAttribute>()?.TypeName ?? widgetSettingModel.GetType().Name;
                            using (TextReader rd = new StringReader(xmlDoc.ToString()))
                            {
                                var serializer = new XmlSerializer(widgetSettingModel.GetType());
                                var order = serializer.Deserialize(rd);
                                if (order != null)
                                {
                                    widgetSettings.Add(order);
                                }
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    Log.Error("Cannot load Widget from Xml value:" + value + " by error: " + x.ToString());
                    continue;
                }

            }
            return widgetSettings;
        }

        /// <summary>
        /// Writes each setting's XML under its own name: to the shared UserPublic tree when it is
        /// both multiple-instance and public, otherwise to the current user's tree. Nothing is
        /// deleted, so keys for settings absent from the array remain. Both roots are created even
        /// if unused, and one Save ends the call.
        /// </summary>
        public void SaveWidgetSetting(WidgetSettingModel[] settings)
        {
            WidgetSettings soSetting = new WidgetSettings()
            {
                Settings = settings
            };

            XmlDocument _doc = new XmlDocument();
            _doc.PreserveWhitespace = true;

            var registryFactory = GetRegistryFactory.Invoke();
            IRegistry registry = registryFactory.CreateRegistry(UserLogonFactoryKey);

            IRegistryKey registryWidgetPublicKey = registry.Users.OpenSubKey(UserPublic);
            if (registryWidgetPublicKey == null)
            {
                registryWidgetPublicKey = registry.Users.CreateSubKey(UserPublic);
            }
            IRegistryKey widgetSettingPublicKeyRoot = registryWidgetPublicKey.OpenSubKey(WidgetSettingKeyPublic);
            if (widgetSettingPublicKeyRoot == null)
            {
                widgetSettingPublicKeyRoot = registryWidgetPublicKey.CreateSubKey(WidgetSettingKeyPublic);
            }

            var userName = ServiceHelper().LoginService.User.Name;
            IRegistryKey registryKey = registry.Users.OpenSubKey(userName);
            if (registryKey == null)
            {
                registryKey = registry.Users.CreateSubKey(userName);
            }
            IRegistryKey widgetSettingsKeyRoot = registryKey.OpenSubKey(WidgetSettingKey);
            if (widgetSettingsKeyRoot == null)
            {
                widgetSettingsKeyRoot = registryKey.CreateSubKey(WidgetSettingKey);
            }

            foreach (WidgetSettingModel setting in settings)
            {
                // A public setting that is not multiple-instance still goes to the current user's
                // tree.
                if (setting.IsMultipleWidget && setting.IsPublic)
                {
                    IRegistryKey widgetPublicKey = widgetSettingPublicKeyRoot.OpenSubKey(setting.Name);
                    if (widgetPublicKey == null)
                    {
                        widgetPublicKey = widgetSettingPublicKeyRoot.CreateSubKey(setting.Name);
                    }

                    XmlSerializer xmlSerializer = new XmlSerializer(setting.GetType());
                    StringWriter textWriter = new StringWriter();
                    xmlSerializer.Serialize(textWriter, setting);
                    string xmlString = textWriter.ToString();

                    widgetPublicKey.SetValue(setting.Name, xmlString);
                }
                else
                {
                    IRegistryKey dashboardKey = widgetSettingsKeyRoot.OpenSubKey(setting.Name);
                    if (dashboardKey == null)
                    {
                        dashboardKey = widgetSettingsKeyRoot.CreateSubKey(setting.Name);
                    }
                    XmlSerializer xmlSerializer = new XmlSerializer(setting.GetType());
                    StringWriter textWriter = new StringWriter();
                    xmlSerializer.Serialize(textWriter, setting);
                    string xmlString = textWriter.ToString();

                    dashboardKey.SetValue(setting.Name, xmlString);
                }

            }

            registry.Save();
        }

        /// <summary>
        /// Refreshes the user's privileges, reads the combined set for the product looked up by a
        /// fixed name, and returns the requested flag. With no logged-on user the null-conditional
        /// calls leave privileges null and the result is false. It awaits only completed tasks, so
        /// it finishes synchronously.
        /// </summary>
        public async Task<bool> GetPrivilege(AdminPrivileges privilege = AdminPrivileges.CollaborationAnalytics)
        {
            ServiceHelper().LoginService.User?.RefreshPrivileges();
            var products = GetProducts();
            var products_ = products.GetProductByName("ISM");
            var privileges = ServiceHelper().LoginService.User?.GetCombinedPrivileges("DEFAULT", string.Empty, products_.ID);
            if (privileges != null)
            {
                return await Task.FromResult(privileges.GetPrivilege(privilege));
            }
            return await Task.FromResult(false);
        }

        /// <summary>
        /// Returns every dashboard, public and private, from every user key, skipping users whose
        /// repository record has the NotApproved status bit; user keys with no repository match are
        /// kept. Names are not de-duplicated, so same-named dashboards of two users both appear.
        /// Before reading, duplicated administrator entries are repaired, which can delete and
        /// rewrite keys.
        /// </summary>
        public DashboardTabSettings GetAllDashboard()
        {
            // The repair runs only when more than one user key named exactly "Administrator" or
            // "administrator" has a dashboards root. The three fixed dashboards are then deleted
            // from those keys and re-created under the current user.
            if (CheckDuplicateAdministrator())
            {
                ArrayList ListDealWith = DeleteDashboardSettings();
                if (ListDealWith.Count > 0)
                {
                    CreateDashboardDefauld(ListDealWith);
                }
            }
            var userRepository = GetUserRepository.Invoke();
            // Loads users for the approval check below; their UserName is compared to the key name
            // case-sensitively.
            var users = userRepository.FindAllUsers(false);

            DashboardTabSettings result = new DashboardTabSettings();
            var registryFactory = GetRegistryFactory.Invoke();
            IRegistry registry = registryFactory.CreateRegistry(UserLogonFactoryKey);
            var userLogon = registry.Users;
            IRegistryKey[] userLogonKeys = userLogon.GetSubKeys();
            if (userLogonKeys == null || !userLogonKeys.Any())
            {
                return result;
            }

            foreach (var keys in userLogonKeys)
            {
                IRegistryKey dashboardKeyRoot = keys.OpenSubKey(DashboardSettingsKey);
                if (dashboardKeyRoot == null)
                {
                    continue;
                }
                string[] dashBoards = dashboardKeyRoot.GetSubKeyNames();
                var userOnLogon = users.FirstOrDefault(x => x.UserName == keys.Name);
                if (userOnLogon != null)
                {
                    // Bitwise AND with the NotApproved flag: any non-zero result means the flag is
                    // set, and that user's dashboards are left out.
                    var userStatus = userOnLogon.Status & (long)VELTATIA.TRS.Common.Data.Interface.Enums.UserStatus.NotApproved;
                    if (userStatus > 0)
                    {
                        continue;
                    }

                }
                if (dashBoards != null)
                {
                    foreach (var dashboard in dashBoards)
                    {
                        DashboardTabSettingModel dashboardModel = new DashboardTabSettingModel();
                        // Widget parsing below mirrors GetDashboardSetting: the root is forced to
                        // "Widget", and unreadable widgets are logged and skipped.
                        bool isPublicDashboard = Convert.ToBoolean(dashboardKeyRoot.OpenSubKey(dashboard).GetValue(IsPublic, false));
                        bool isSystemDashboard = Convert.ToBoolean(dashboardKeyRoot.OpenSubKey(dashboard).GetValue(IsSystem, false));

                        IRegistryKey dashboardKey = dashboardKeyRoot.OpenSubKey(dashboard);
                        string[] widgetNames = dashboardKey.GetSubKeyNames();
                        ArrayList widgetSettings = new ArrayList();
                        foreach (string widgetName in widgetNames)
                        {
                            string value = dashboardKey.OpenSubKey(widgetName).GetValue(widgetName)?.ToString();
                            try
                            {
                                if (!string.IsNullOrEmpty(value))
                                {
                                    using (TextReader re = new StringReader(value))
                                    {
                                        var xmlDoc = XDocument.Load((re));
                                        if (xmlDoc != null)
                                        {
                                            xmlDoc.Root.Name = "Widget";
                                            using (TextReader rd = new StringReader(xmlDoc.ToString()))
                                            {
                                                var serializer = new XmlSerializer(typeof(MultiRecordsWidgetSettingModel));
                                                var order = serializer.Deserialize(rd);
                                                if (order != null)
                                                {
                                                    widgetSettings.Add(order);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception x)
                            {
                                Log.Error("Cannot load Widget from Xml value:" + value + " by error: " + x.ToString());
                                continue;
                            }
                        }

                        dashboardModel.IsPublic = isPublicDashboard;
                        dashboardModel.IsSystem = isSystemDashboard;
                        dashboardModel.Name = dashboard;
                        dashboardModel.Widgets = widgetSettings.Cast<MultiRecordsWidgetSettingModel>().ToArray();


                        if (result.Settings == null)
                            result.Settings = new DashboardTabSettingModel[] { dashboardModel };
                        else
                            result.Settings = result.Settings.Append(dashboardModel).ToArray();

                    }
                }

            }

            return result;
        }

        /// <summary>
        /// Filters GetAllDashboard to public entries and contains no await, so it completes
        /// synchronously. Null or empty Settings are returned unchanged.
        /// </summary>
        public async Task<DashboardTabSettings> GetPublicDashboards()
        {
            DashboardTabSettings result = GetAllDashboard();
            if (result.Settings != null && result.Settings.Any())
            {
                result.Settings = result.Settings.Where(s => s.IsPublic).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Replaces a dashboard's widget list with the incoming one. Stored widgets still present
        /// keep their stored data but take the new Position and Resize, plus Configuration for
        /// advanced-search ones. New widgets are added as given; missing ones are deleted with some
        /// of their widget settings. Per-user widget settings gain new names, then the dashboard
        /// subtree is rewritten, saved and audited.
        /// </summary>
        public async Task<bool> UpdateDashboardLayout(DashboardTabSettingModel dashboard)
        {
            try
            {
                // Accumulates old titles as "A, B, " with a trailing separator that
                // RecordLogDashboard trims.
                var nameOldWidgets = string.Empty;
                var oldWidgets = new List<WidgetSettingModel>();


                // IsPublic and IsSystem of the incoming model must match the stored flags, or the
                // dashboard is reported as missing.
                IRegistryKey dashboardKeyRoot = FindDashboard(new DashboardSettingModel()
                {
                    Name = dashboard.Name,
                    IsPublic = dashboard.IsPublic,
                    IsSystem = dashboard.IsSystem
                });

                if (dashboardKeyRoot != null)
                {
                    List<WidgetSettingModel> lstWidgett = new List<WidgetSettingModel>();
                    foreach (string widgetName in dashboardKeyRoot.GetSubKeyNames())
                    {

                        string value = dashboardKeyRoot.OpenSubKey(widgetName).GetValue(widgetName)?.ToString();
                        try
                        {
                            if (!string.IsNullOrEmpty(value))
                            {
                                using (TextReader re = new StringReader(value))
                                {
                                    var xmlDoc = XDocument.Load((re));
                                    if (xmlDoc != null)
                                    {
                                        xmlDoc.Root.Name = "Widget";
                                        using (TextReader rd = new StringReader(xmlDoc.ToString()))
                                        {
                                            var serializer = new XmlSerializer(typeof(MultiRecordsWidgetSettingModel));
                                            var order = serializer.Deserialize(rd);
                                            if (order != null)
                                            {
                                                lstWidgett.Add(order as MultiRecordsWidgetSettingModel);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            Log.Error("Cannot load Widget from Xml value:" + value + " by error: " + x.ToString());
                            continue;
                        }
                    }
                    // oldWidgets keeps only Name, Title and Configuration of the stored widgets.
                    foreach (var ow in lstWidgett)
                    {
                        oldWidgets.Add(new WidgetSettingModel()
                        {
                            Configuration = ow.Configuration,
                            Name = ow.Name,
                            Title = ow.Title
                        });

                        // Advanced-search widgets contribute the Title from their JSON
                        // configuration; others contribute their stored Title, skipped when empty.
                        if (ow.Name.StartsWith(AdvanceSearchName))
                        {
                            var configOld = this.ParseConfigurationAdvanceSearch(ow.Configuration);
                            nameOldWidgets += configOld.Title + ", ";
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(ow.Title))
                            {
                                nameOldWidgets += ow.Title + ", ";
                            }
                        }
                    }

                    // Keeps stored widgets whose names appear in the incoming list, ignoring case.
                    // The stored objects are kept, so any field the loop below does not overwrite
                    // survives.
                    var newSettings = lstWidgett.Where(x => dashboard.Widgets.Any(w => w.Name.Equals(x.Name, StringComparison.OrdinalIgnoreCase))).ToArray();
                    foreach (MultiRecordsWidgetSettingModel widget in dashboard.Widgets)
                    {

                        // For example, stored W1 at position 0 and incoming w1 at position 2 moves
                        // the stored W1 to position 2 and keeps the stored spelling W1.
                        var index = Array.FindIndex(newSettings, t => t.Name.Equals(widget.Name, StringComparison.OrdinalIgnoreCase));
                        if (index != -1)
                        {
                            newSettings[index].Position = widget.Position;
                            newSettings[index].Resize = widget.Resize;
                            if (widget.Name.StartsWith(AdvanceSearchName))
                            {
                                newSettings[index].Configuration = widget.Configuration;
                            }
                        }
                        else
                        {
                            // Incoming widgets with no stored counterpart are appended as
                            // received.
                            newSettings = newSettings.Append(widget).ToArray();
                        }
                    }
                    newSettings = newSettings.Cast<WidgetSettingModel>().ToArray();
                    // Includes the UserPublic shared settings after the user's own, when the user
                    // has any.
                    WidgetSettings widgetSettings = GetWidgetsSetting();

                    if (widgetSettings.Settings == null || !widgetSettings.Settings.Any())
                    {
                        widgetSettings.Settings = newSettings;
                    }
                    else
                    {
                        // deleteSettings holds the entries of newSettings whose names are absent
                        // from the current widget settings; appending them makes SaveWidgetSetting
                        // create those keys. Entries already present are saved back as they were
                        // read.
                        var deleteSettings = newSettings.Where(x => widgetSettings.Settings.All(s => !s.Name.Equals(x.Name, StringComparison.OrdinalIgnoreCase))).ToArray();
                        if (deleteSettings != null && deleteSettings.Any())
                        {
                            if (widgetSettings.Settings == null || widgetSettings.Settings.Length < 1)
                            {
                                widgetSettings.Settings = deleteSettings;
                            }
                            else
                            {
                                widgetSettings.Settings = widgetSettings.Settings.Concat(deleteSettings).ToArray();
                            }
                        }
                    }

                    // Writes every entry back, each routed by its own IsMultipleWidget and
                    // IsPublic flags to the shared or the current user's tree.
                    SaveWidgetSetting(widgetSettings.Settings);


                    // Update dashboard

                    var registryFactory = GetRegistryFactory.Invoke();
                    IRegistry registry = registryFactory.CreateRegistry(UserLogonFactoryKey);

                    IRegistryKey registryWidgetPublicKey = registry.Users.OpenSubKey(UserPublic);
                    if (registryWidgetPublicKey == null)
                    {
                        registryWidgetPublicKey = registry.Users.CreateSubKey(UserPublic);
                    }
                    // The owning user is found by climbing from the dashboard key, so a public
                    // dashboard is rewritten in its owner's subtree even when another user edits
                    // it.
                    IRegistryKey registryKey = registry.Users.OpenSubKey(dashboardKeyRoot.Parent.Parent.Name);
                    if (registryKey == null)
                    {
                        registryKey = registry.Users.CreateSubKey(dashboardKeyRoot.Parent.Parent.Name);
                    }
                    IRegistryKey dashboardSettingsKeyRoot = registryKey.OpenSubKey(DashboardSettingsKey);
                    if (dashboardSettingsKeyRoot == null)
                    {
                        dashboardSettingsKeyRoot = registryKey.CreateSubKey(DashboardSettingsKey);
                    }

                    IRegistryKey dashboardKey = dashboardSettingsKeyRoot.OpenSubKey(dashboardKeyRoot.Name);

                    // Finds stored widgets whose exact name is missing from newSettings. Names
                    // kept by the case-insensitive match above keep their stored spelling, so they
                    // do not appear here.
                    var deleteWidgets = lstWidgett.Where(o => !newSettings.Any(n => n.Name == o.Name))?.ToArray();
                    if (deleteWidgets != null && deleteWidgets.Any())
                    {
                        foreach (var widget in deleteWidgets)
                        {
                            dashboardKey.DeleteSubKeyTree(widget.Name);

                            // Advanced-search widgets and private multiple-instance widgets lose
                            // their widget-setting key in the owner's per-user tree. Public
                            // multiple-instance ones lose theirs in the shared UserPublic tree.
                            // Other widgets keep their widget settings.
                            if (widget.Name.StartsWith(AdvanceSearchName) ||
                                widget.IsMultipleWidget && !widget.IsPublic)
                            {
                                registryKey.OpenSubKey(WidgetSettingKey).DeleteSubKey(widget.Name);
                            }
                            else if (widget.IsMultipleWidget && widget.IsPublic)
                            {
                                registryWidgetPublicKey.OpenSubKey(WidgetSettingKeyPublic).DeleteSubKey(widget.Name);
                            }
                        }
                    }


                    // Each remaining and new widget is serialized with its runtime type and
                    // written under its name, replacing earlier XML.
                    foreach (var widget in newSettings)
                    {

                        IRegistryKey widgetKey = dashboardKey.OpenSubKey(widget.Name);
                        if (widgetKey == null)
                        {
                            widgetKey = dashboardKey.CreateSubKey(widget.Name);
                        }

                        XmlSerializer xmlSerializer = new XmlSerializer(widget.GetType());
                        StringWriter textWriter = new StringWriter();
                        xmlSerializer.Serialize(textWriter, widget);
                        string xmlString = textWriter.ToString();

                        widgetKey.SetValue(widget.Name, xmlString);
                    }

                    // The audits run only after Save, and both compare against the incoming
                    // dashboard.Widgets.
                    registry.Save();

                    RecordLogDashboard(dashboard, nameOldWidgets);
                    RecordLogAdvancedSearchWidget(dashboard, oldWidgets);
                    return await Task.FromResult(true);
                }
                throw new Exception("Dashboard " + dashboard.Name + " is not exist");


            }
            catch (Exception ex)
            {
                Log.Error("Failed to update dashboard layout: " + dashboard.Name, ex);
                throw;
            }
            
        }

        /// <summary>
        /// Chooses among three audit messages from the old and new title lists and writes none when
        /// both are empty. Trim then TrimEnd(',') turns "A, B, " into "A, B". New titles are the
        /// incoming widgets' Title values joined with ", ", whereas old advanced-search widgets
        /// were named by their configuration title.
        /// </summary>
        private void RecordLogDashboard(DashboardTabSettingModel dashboard, string oldWidgetNames)
        {
            TrsHistory audit;
            string nameNewWidgets = string.Join(", ", dashboard.Widgets.Select(x => x.Title).ToArray());
            string oldWidgetNamesTrim = oldWidgetNames.Trim().TrimEnd(',');
            // For example, old "" with new "Chart" gives OldEmpty, and old "Chart" with no
            // incoming widgets gives RemoveAllWidgets.
            if (string.IsNullOrEmpty(oldWidgetNamesTrim) && string.IsNullOrEmpty(nameNewWidgets))
            {
                return;
            }
            else if (string.IsNullOrEmpty(oldWidgetNamesTrim))
            {
                audit = new TrsHistory(
                    ServiceHelper().LoginService.User.ID,
                    (int)AuditModules.AdminDashboard,
                    "AuditTrail.Dashboard.Edit.OldEmpty",
                    new string[] { dashboard.Name, nameNewWidgets });
            }
            else if (string.IsNullOrEmpty(nameNewWidgets))
            {
                audit = new TrsHistory(
                    ServiceHelper().LoginService.User.ID,
                    (int)AuditModules.AdminDashboard,
                    "AuditTrail.Dashboard.Edit.RemoveAllWidgets",
                    new string[] { dashboard.Name, oldWidgetNamesTrim });
            }
            else
            {
                audit = new TrsHistory(
                    ServiceHelper().LoginService.User.ID,
                    (int)AuditModules.AdminDashboard,
                    "AuditTrail.Dashboard.Edit",
                    new string[] { dashboard.Name, oldWidgetNamesTrim, dashboard.Name, nameNewWidgets });
            }

            // These TrsHistory entries carry only the user ID, so the audit manager is given the
            // current user before AuditAsync; the task is not awaited.
            IAuditTrailManager auditTrail = ServiceHelper().AuditTrailService;
            auditTrail.User = ServiceHelper().LoginService.User;
            auditTrail.AuditAsync(audit);
        }
        /// <summary>
        /// Audits advanced-search additions and changes by matching each incoming widget's Name
        /// against the NameWidget of the stored configurations. Unmatched incoming widgets count as
        /// additions; matched ones count as modifications only when watched fields differ; removed
        /// ones produce no entry. Any exception, such as malformed configuration JSON, is logged
        /// and swallowed, so the layout update still succeeds.
        /// </summary>
        private void RecordLogAdvancedSearchWidget(DashboardTabSettingModel dashboard, List<WidgetSettingModel> oldWidgets)
        {
            try
            {
                var oldWidgetsAdvancedSearch = oldWidgets.Where(x => x.Name.StartsWith(AdvanceSearchName)).ToList();
                var newWidgetsAdvancedSearch = dashboard.Widgets.Where(x => x.Name.StartsWith(AdvanceSearchName)).ToList();

                if (newWidgetsAdvancedSearch.Count > 0 || oldWidgetsAdvancedSearch.Count > 0)
                {
                    var oldAdvancedSearchConfig = new List<AdvanceSearchConfigurationModel>();
                    var auditTrail = ServiceHelper().AuditTrailService;
                    auditTrail.User = ServiceHelper().LoginService.User;

                    foreach (var oldWidget in oldWidgetsAdvancedSearch)
                    {
                        // Stored widgets with empty configuration are left out, so an incoming
                        // widget with the same name is audited as an addition.
                        if (!string.IsNullOrEmpty(oldWidget.Configuration))
                        {
                            oldAdvancedSearchConfig.Add(JsonConvert.DeserializeObject<AdvanceSearchConfigurationModel>(oldWidget.Configuration));
                        }
                    }

                    var oldWidgetNames = oldAdvancedSearchConfig.Select(x => x.NameWidget).ToList();
                    var newWidgetsToAudit = newWidgetsAdvancedSearch.Where(x => !oldWidgetNames.Contains(x.Name)).ToList();

                    if (newWidgetsToAudit.Count > 0)
                    {
                        foreach (var wdgSetting in newWidgetsToAudit)
                        {
                            var configModel = JsonConvert.DeserializeObject<AdvanceSearchConfigurationModel>(wdgSetting.Configuration);
                            // A missing chart type or search name records the empty-widget
                            // addition with title and size only. "Pivot" records column and row,
                            // and any other chart type records its group-by field.
                            if (string.IsNullOrEmpty(configModel.TypeChart) || string.IsNullOrEmpty(configModel.AdvanceSearchName))
                            {
                                auditTrail.AuditAsync(new TrsHistory(ServiceHelper().LoginService.User.ID,
                                    (int)AuditModules.AdminDashboard,
                                    "AuditTrail.Dashboard.Advance.Search.Empty.Add",
                                    new string[] { configModel.Title, dashboard.Name, $"{configModel.Width},{configModel.Height}" }));
                            }
                            else if (configModel.TypeChart == "Pivot")
                            {
                                auditTrail.AuditAsync(new TrsHistory(ServiceHelper().LoginService.User.ID,
                                    (int)AuditModules.AdminDashboard,
                                    "AuditTrail.Dashboard.AdvanceSearch.Pivot.Add",
                                    new string[] { configModel.Title, dashboard.Name,
                                            $"{configModel.Width},{configModel.Height}",
                                            configModel.AdvanceSearchName,
                                            configModel.Column,
                                            configModel.Row }));
                            }
                            else
                            {
                                auditTrail.AuditAsync(new TrsHistory(ServiceHelper().LoginService.User.ID,
                                    (int)AuditModules.AdminDashboard,
                                    "AuditTrail.Dashboard.AdvanceSearch.Pie.Bar.Add",
                                    new string[] { configModel.Title, dashboard.Name,
                                            $"{configModel.Width},{configModel.Height}",
                                            configModel.AdvanceSearchName,
                                            configModel.TypeChart,
                                            configModel.GroupBy }));
                            }
                        }
                    }

                    // Matched widgets are compared field by field, after the old description is
                    // built from the stored configuration.
                    var updatedWidgets = newWidgetsAdvancedSearch.Where(x => oldWidgetNames.Contains(x.Name)).ToList();

                    if (updatedWidgets.Count > 0)
                    {
                        foreach (var widget in updatedWidgets)
                        {
                            string oldString = string.Empty;

                            var oldWdConfig = oldAdvancedSearchConfig.FirstOrDefault(x => x.NameWidget == widget.Name);
                            if (oldWdConfig != null)
                            {
                                var newWdConfig = JsonConvert.DeserializeObject<AdvanceSearchConfigurationModel>(widget.Configuration);
                                if (oldWdConfig.TypeChart == "Pivot")
                                {
                                    oldString = $"Widget '{oldWdConfig.Title}' of dashboard '{dashboard.Name}' was modified size ({oldWdConfig.Width}, {oldWdConfig.Height}), Advanced Search '{oldWdConfig.AdvanceSearchName}', Type '{oldWdConfig.TypeChart}', Column '{oldWdConfig.Column}', Row '{oldWdConfig.Row}'";
                                }
                                else
                                {
                                    oldString = $"Widget '{oldWdConfig.Title}' of dashboard '{dashboard.Name}' was modified size ({oldWdConfig.Width}, {oldWdConfig.Height}), Advanced Search '{oldWdConfig.AdvanceSearchName}', Type '{oldWdConfig.TypeChart}', Group by '{oldWdConfig.GroupBy}'";
                                }

                                // For a new Pivot chart, a change in title, size, type, row or
                                // column records a Pivot modification and moves on. If none of
                                // these differ, control falls through to the general check, whose
                                // only extra field is GroupBy, so a Pivot whose GroupBy changed
                                // records the Pie/Bar modification.
                                if (newWdConfig.TypeChart == "Pivot")
                                {
                                    if (newWdConfig.Title != oldWdConfig.Title ||
                                    newWdConfig.Height != oldWdConfig.Height ||
                                    newWdConfig.Width != oldWdConfig.Width ||
                                    newWdConfig.TypeChart != oldWdConfig.TypeChart ||
                                    newWdConfig.Row != oldWdConfig.Row ||
                                    newWdConfig.Column != oldWdConfig.Column)
                                    {
                                        var newString = $"'{newWdConfig.Title}', size ({newWdConfig.Width}, {newWdConfig.Height}), Advanced Search '{newWdConfig.AdvanceSearchName}', Type '{newWdConfig.TypeChart}', Column '{newWdConfig.Column}', Row '{newWdConfig.Row}'.";

                                        auditTrail.AuditAsync(new TrsHistory(ServiceHelper().LoginService.User.ID,
                                            (int)AuditModules.AdminDashboard,
                                            "AuditTrail.Dashboard.AdvanceSearch.Pivot.Modify",
                                            new string[] { oldString, newString }));
                                        continue;
                                    }
                                }
                                // For non-Pivot charts, a change in title, size, type or group-by
                                // records one modification; unchanged widgets record nothing.
                                if (newWdConfig.Title != oldWdConfig.Title ||
                                newWdConfig.Height != oldWdConfig.Height ||
                                newWdConfig.Width != oldWdConfig.Width ||
                                newWdConfig.TypeChart != oldWdConfig.TypeChart ||
                                newWdConfig.GroupBy != oldWdConfig.GroupBy)
                                {
                                    var newString = $"'{newWdConfig.Title}', size ({newWdConfig.Width}, {newWdConfig.Height}), Advanced Search '{newWdConfig.AdvanceSearchName}', Type '{newWdConfig.TypeChart}', Group by '{newWdConfig.GroupBy}'.";

                                    auditTrail.AuditAsync(new TrsHistory(ServiceHelper().LoginService.User.ID,
                                    (int)AuditModules.AdminDashboard,
                                    "AuditTrail.Dashboard.AdvanceSearch.Pie.Bar.Modify",
                                    new string[] { oldString, newString }));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed RecordLogAdvancedSearchWidget at: ", ex);
            }
        }
        // Find Dashboard from Registry
        public IRegistryKey FindDashboard(DashboardSettingModel dashboard)
        {
            // For a private dashboard only the current user's subtree is searched, with the user
            // name matched ignoring case; for a public one every user's subtree is searched. A hit
            // needs the exact, case-sensitive name plus equal IsPublic and IsSystem. The loops do
            // not stop at a hit, so with several matches the last one enumerated is returned. Null
            // means nothing matched.
            IRegistryKey result = null;
            var registryFactory = GetRegistryFactory.Invoke();
            IRegistry registry = registryFactory.CreateRegistry(UserLogonFactoryKey);

            IRegistryKey[] userLogons = registry.Users.GetSubKeys();

            if (!dashboard.IsPublic)
            {
                var userName = ServiceHelper().LoginService.User.Name;

                userLogons = userLogons.Where(key => key.Name.Equals(userName, StringComparison.OrdinalIgnoreCase)).ToArray();
            }

            if (userLogons == null || !userLogons.Any())
            {
                return result;
            }

            foreach (var userLogon in userLogons)
            {
                IRegistryKey dashboardKeyRoot = userLogon.OpenSubKey(DashboardSettingsKey);
                if (dashboardKeyRoot == null)
                {
                    continue;
                }
                string[] dashboards = dashboardKeyRoot.GetSubKeyNames();

                if (dashboards != null)
                {
                    foreach (var name in dashboards)
                    {
                        DashboardTabSettingModel setting = new DashboardTabSettingModel();
                        bool isPublic = Convert.ToBoolean(dashboardKeyRoot.OpenSubKey(name).GetValue(IsPublic, false));
                        bool isSystem = Convert.ToBoolean(dashboardKeyRoot.OpenSubKey(name).GetValue(IsSystem, false));

                        if (dashboard.Name == name && dashboard.IsPublic == isPublic && dashboard.IsSystem == isSystem)
                        {
                            result = dashboardKeyRoot.OpenSubKey(name);
                        }
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Builds one default setting per exported widget plus a pinned-dossiers entry, saves them
        /// through SaveWidgetSetting and returns the same array. Optional properties are read by
        /// reflection from each widget's runtime type, and a missing property gives 0 or null.
        /// Calling Value creates every exported widget part.
        /// </summary>
        public WidgetSettingModel[] DefaultSettings()
        {
            WidgetSettings result = new WidgetSettings();
            IEnumerable<Lazy<Models.Widgets.WidgetItem, Models.Widgets.IWidgetItemInfo>> mefWidgets = this.WidgetItemsMetadata;
            result.Settings = mefWidgets.Select(t => new MultiRecordsWidgetSettingModel()
            {
                Name = t.Value.Name,
                Records = t.Value.GetType().GetProperty("DefaultRecords") != null ? (int)t.Value.GetType().GetProperty("DefaultRecords").GetValue(t.Value) : 0,
                Colors = t.Value.GetType().GetProperty("Colors") != null ? (string)t.Value.GetType().GetProperty("Colors").GetValue(t.Value, null) : null,
                MaximumRecords = t.Value.GetType().GetProperty("MaximumRecords") != null ? (int)t.Value.GetType().GetProperty("MaximumRecords").GetValue(t.Value) : 0,
                GeneralData = t.Value.GetType().GetProperty("GeneralData") != null ? (string)t.Value.GetType().GetProperty("GeneralData").GetValue(t.Value) : null,
                Top = t.Value.GetType().GetProperty("Top") != null ? (int)t.Value.GetType().GetProperty("Top").GetValue(t.Value) : 0,
                Resize = t.Value.GetType().GetProperty("Resize") != null ? (string)t.Value.GetType().GetProperty("Resize").GetValue(t.Value) : null,
            }).ToArray();
            Models.Widgets.PinnedDossiers pinnedDossiers = new Models.Widgets.PinnedDossiers();
            MultiRecordsWidgetSettingModel pinnedDossierSetting = new MultiRecordsWidgetSettingModel()
            {
                Records = pinnedDossiers.DefaultRecords,
                Name = pinnedDossiers.Name,
            };
            if (result.Settings == null)
                result.Settings = new WidgetSettingModel[] { pinnedDossierSetting };
            else
                result.Settings = result.Settings.Append(pinnedDossierSetting).ToArray();

            // IsMultipleWidget and IsPublic are not set here, so each entry is routed by whatever
            // values these models start with.
            SaveWidgetSetting(result.Settings);
            return result.Settings;
        }
        /// <summary>
        /// Stores only the dashboard name in the current user's IsDefault value, overwriting any
        /// earlier one; IsPublic appears only in the audit text. The audit call is synchronous, and
        /// errors are logged and rethrown.
        /// </summary>
        public bool SetDefaultDashboard(DashboardSettingModel dashboard)
        {
            try
            {
                var userName = ServiceHelper().LoginService.User.Name;
                var registryFactory = GetRegistryFactory.Invoke();
                IRegistry registry = registryFactory.CreateRegistry(UserLogonFactoryKey);
                IRegistryKey registryKey = registry.Users.OpenSubKey(userName);
                if (registryKey == null)
                {
                    registryKey = registry.Users.CreateSubKey(userName);
                }
                IRegistryKey dashboardKeyRoot = registryKey.OpenSubKey(DashboardDefaultKey);
                if (dashboardKeyRoot == null)
                {
                    dashboardKeyRoot = registryKey.CreateSubKey(DashboardDefaultKey);
                }

                dashboardKeyRoot.SetValue(IsDefault, dashboard.Name);

                registry.Save();

                ServiceHelper().AuditTrailService.Audit(new TrsHistory(ServiceHelper().LoginService.User.ID,
                    (int)AuditModules.UserLogon,
                    "AuditTrail.User.SetAsDefaultDashboard",
                    new string[] { dashboard.Name, dashboard.IsPublic ? "Public" : "Private" }));

            }
            catch (Exception ex)
            {
                Log.Error("Failed to set default dashboard: " + dashboard.Name, ex);
                throw;
            }

            return true;
        }

        /// <summary>
        /// Returns an anonymous object whose name is null when no default was stored; the cast
        /// throws if a non-string value is stored there. Missing keys are created, but the registry
        /// is not saved.
        /// </summary>
        public object GetDefaultDashboard()
        {
            string name = null;
            try
            {
                var userName = ServiceHelper().LoginService.User.Name;
                var registryFactory = GetRegistryFactory.Invoke();
                IRegistry registry = registryFactory.CreateRegistry(UserLogonFactoryKey);
                IRegistryKey registryKey = registry.Users.OpenSubKey(userName);
                if (registryKey == null)
                {
                    registryKey = registry.Users.CreateSubKey(userName);
                }
                IRegistryKey dashboardKeyRoot = registryKey.OpenSubKey(DashboardDefaultKey);
                if (dashboardKeyRoot == null)
                {
                    dashboardKeyRoot = registryKey.CreateSubKey(DashboardDefaultKey);
                }

                name = (string)dashboardKeyRoot.GetValue(IsDefault);

            }
            catch (Exception ex)
            {
                Log.Error("Failed to get default dashboard of " + ServiceHelper().LoginService.User.Name, ex);
                throw;
            }
            return new
            {
                name = name
            };
        }
        /// <summary>
        /// Uses the synchronous Audit call, unlike the layout audits.
        /// </summary>
        public void RecordLogActionExportDashboard(DashboardHistoryModel model)
        {
            ServiceHelper().AuditTrailService.Audit(new TrsHistory(ServiceHelper().LoginService.User.ID,
                (int)AuditModules.AdminDashboard,
                "AuditTrail.Dashboard.Export",
                new string[] { model.WidgetName, model.DashboardName }));
        }

        /// <summary>
        /// Empty or null configuration yields a model with default values instead of a parse error,
        /// so the caller can still read its Title.
        /// </summary>
        private AdvanceSearchConfigurationModel ParseConfigurationAdvanceSearch(string configuration)
        {
            if (string.IsNullOrEmpty(configuration))
            {
                return new AdvanceSearchConfigurationModel();
            }
            return JsonConvert.DeserializeObject<AdvanceSearchConfigurationModel>(configuration);
        }

        /// <summary>
        /// True only when at least two user keys spelled exactly "Administrator" or "administrator"
        /// each have a dashboards root; other casings are not counted.
        /// </summary>
        private bool CheckDuplicateAdministrator()
        {
            var registryFactory = GetRegistryFactory.Invoke();
            IRegistry registry = registryFactory.CreateRegistry(UserLogonFactoryKey);
            var userLogon = registry.Users;
            IRegistryKey[] userLogonKeys = userLogon.GetSubKeys();
            if ((userLogonKeys.Where(x => (x.Name.Equals("Administrator") || x.Name.Equals("administrator")) && x.OpenSubKey(DashboardSettingsKey, false) != null).Count() > 1))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// From each such administrator key, deletes the three fixed dashboards and records each
        /// deleted name. It removes the dashboards root if left empty and saves after each key. A
        /// name present under both keys is recorded twice, and the list is sorted with the default
        /// comparer before return.
        /// </summary>
        private ArrayList DeleteDashboardSettings()
        {
            ArrayList ListAdministrator = new ArrayList();
            var registryFactory = GetRegistryFactory.Invoke();
            IRegistry registry = registryFactory.CreateRegistry(UserLogonFactoryKey);
            var userLogon = registry.Users;
            IRegistryKey[] userLogonKeys = userLogon.GetSubKeys();
            if (userLogonKeys == null || !userLogonKeys.Any())
            {
                return new ArrayList();
            }
            foreach (var keys in userLogonKeys)
            {
                if ((keys.Name.Equals("Administrator") || keys.Name.Equals("administrator")))
                {
                    IRegistryKey dashboardSettingKeyRoot = keys.OpenSubKey(DashboardSettingsKey, false);
                    if (dashboardSettingKeyRoot != null)
                    {
                        foreach (var name in dashboardSettingKeyRoot.GetSubKeyNames())
                        {
                            // Literal names with the same text as the three fixed-name constants
                            // above.
                            if (name.Equals("eCTDXPress") || name.Equals("Analytic-Widget") || name.Equals("Viewer"))
                            {
                                ListAdministrator.Add(name);
                                dashboardSettingKeyRoot.DeleteSubKeyTree(name);
                            }
                        }
                        if (dashboardSettingKeyRoot.GetSubKeyNames().Count() == 0)
                        {
                            keys.DeleteSubKey(DashboardSettingsKey);
                        }
                        registry.Save();
                    }
                }
            }
            ListAdministrator.Sort();
            return ListAdministrator;
        }
        /// <summary>
        /// Re-creates the fixed dashboards named in the list under the current user's key, not
        /// under the administrator keys they were removed from. Each is seeded from an XML file in
        /// the content root with a "Widgets" root element, written the way SaveDashboardSetting
        /// writes widgets, and saved before the next one.
        /// </summary>
        private void CreateDashboardDefauld(ArrayList listDashboardDefauld)
        {
            var userName = ServiceHelper().LoginService.User.Name;
            var registryFactory = GetRegistryFactory.Invoke();
            IRegistry registry = registryFactory.CreateRegistry(UserLogonFactoryKey);
            IRegistryKey registryKey = registry.Users.OpenSubKey(userName);
            if (registryKey == null)
            {
                registryKey = registry.Users.CreateSubKey(userName);
            }
            IRegistryKey dashboardSettingKeyRoot = registryKey.OpenSubKey(DashboardSettingsKey);
            if (dashboardSettingKeyRoot == null)
            {
                dashboardSettingKeyRoot = registryKey.CreateSubKey(DashboardSettingsKey);
            }

            foreach (var name in listDashboardDefauld)
            {
                switch (name)
                {
                    // The first fixed dashboard is marked system and public, so RemoveDashboard
                    // refuses to delete it. Analytic-Widget has no case of its own: it is
                    // re-created only inside this case, public but not system, and only when the
                    // list also contains it.
                    case "eCTDXPress":
                        IRegistryKey eCTDXPressDashboardKeyRoot = dashboardSettingKeyRoot.OpenSubKey(eCTDXPress);
                        if (eCTDXPressDashboardKeyRoot == null)
                        {
                            eCTDXPressDashboardKeyRoot = dashboardSettingKeyRoot.CreateSubKey(eCTDXPress);
                        }
                        eCTDXPressDashboardKeyRoot.SetValue(IsSystem, true);
                        eCTDXPressDashboardKeyRoot.SetValue(IsPublic, true);
                        WidgetSettingModel[] eCTDXPressSetting = new WidgetSettingModel[0];
                        // The seed file is read relative to ContentRootPath; a missing file throws
                        // out of this method and through GetAllDashboard.
                        using (StreamReader reader = new StreamReader(Path.Combine(_environment.ContentRootPath, "Widgets-eCTDXPress.xml")))
                        {
                            var serializer = new XmlSerializer(typeof(WidgetSettingModel[]), new XmlRootAttribute("Widgets"));
                            foreach (WidgetSettingModel setting in serializer.Deserialize(reader) as WidgetSettingModel[])
                            {
                                IRegistryKey eCTDXPressDashboardKey = eCTDXPressDashboardKeyRoot.OpenSubKey(setting.Name);
                                if (eCTDXPressDashboardKey == null)
                                {
                                    eCTDXPressDashboardKey = eCTDXPressDashboardKeyRoot.CreateSubKey(setting.Name);
                                }
                                XmlSerializer xmlSerializer = new XmlSerializer(setting.GetType());
                                StringWriter textWriter = new StringWriter();
                                xmlSerializer.Serialize(textWriter, setting);
                                string xmlString = textWriter.ToString();
                                eCTDXPressDashboardKey.SetValue(setting.Name, xmlString);
                            }
                        }
                        registry.Save();


                        if (listDashboardDefauld.Contains(AnalyticWidget))
                        {
                            IRegistryKey AnalyticWidgetDashboardKeyRoot = dashboardSettingKeyRoot.OpenSubKey(AnalyticWidget);
                            if (AnalyticWidgetDashboardKeyRoot == null)
                            {
                                AnalyticWidgetDashboardKeyRoot = dashboardSettingKeyRoot.CreateSubKey(AnalyticWidget);
                            }
                            AnalyticWidgetDashboardKeyRoot.SetValue(IsSystem, false);
                            AnalyticWidgetDashboardKeyRoot.SetValue(IsPublic, true);
                            WidgetSettingModel[] AnalyticWidgetSetting = new WidgetSettingModel[0];
                            using (StreamReader reader = new StreamReader(Path.Combine(_environment.ContentRootPath, "Widgets-AnalyticWidget.xml")))
                            {
                                var serializer = new XmlSerializer(typeof(WidgetSettingModel[]), new XmlRootAttribute("Widgets"));
                                foreach (WidgetSettingModel setting in serializer.Deserialize(reader) as WidgetSettingModel[])
                                {
                                    IRegistryKey AnalyticWidgetDashboardKey = AnalyticWidgetDashboardKeyRoot.OpenSubKey(setting.Name);
                                    if (AnalyticWidgetDashboardKey == null)
                                    {
                                        AnalyticWidgetDashboardKey = AnalyticWidgetDashboardKeyRoot.CreateSubKey(setting.Name);
                                    }
                                    XmlSerializer xmlSerializer = new XmlSerializer(setting.GetType());
                                    StringWriter textWriter = new StringWriter();
                                    xmlSerializer.Serialize(textWriter, setting);
                                    string xmlString = textWriter.ToString();
                                    AnalyticWidgetDashboardKey.SetValue(setting.Name, xmlString);
                                }
                            }
                            registry.Save();
                        }
                        break;
                    // Viewer is marked system and public and is seeded from its own file; a name
                    // listed twice rewrites the same keys again.
                    case "Viewer":
                        IRegistryKey ViewerrDashboardKeyRoot = dashboardSettingKeyRoot.OpenSubKey(Viewer);
                        if (ViewerrDashboardKeyRoot == null)
                        {
                            ViewerrDashboardKeyRoot = dashboardSettingKeyRoot.CreateSubKey(Viewer);
                        }
                        ViewerrDashboardKeyRoot.SetValue(IsSystem, true);
                        ViewerrDashboardKeyRoot.SetValue(IsPublic, true);
                        WidgetSettingModel[] ViewerrSetting = new WidgetSettingModel[0];
                        using (StreamReader reader = new StreamReader(Path.Combine(_environment.ContentRootPath, "Widgets-Viewer.xml")))
                        {
                            var serializer = new XmlSerializer(typeof(WidgetSettingModel[]), new XmlRootAttribute("Widgets"));
                            foreach (WidgetSettingModel setting in serializer.Deserialize(reader) as WidgetSettingModel[])
                            {
                                IRegistryKey ViewerrDashboardKey = ViewerrDashboardKeyRoot.OpenSubKey(setting.Name);
                                if (ViewerrDashboardKey == null)
                                {
                                    ViewerrDashboardKey = ViewerrDashboardKeyRoot.CreateSubKey(setting.Name);
                                }
                                XmlSerializer xmlSerializer = new XmlSerializer(setting.GetType());
                                StringWriter textWriter = new StringWriter();
                                xmlSerializer.Serialize(textWriter, setting);
                                string xmlString = textWriter.ToString();
                                ViewerrDashboardKey.SetValue(setting.Name, xmlString);
                            }
                        }
                        registry.Save();
                        break;
                }

            }
        }
        /// <summary>
        /// Lists widgets whose runtime type has a Dimension property and whose Product is "common"
        /// or contained in productName, both compared lowercased; productName "AlphaBeta" admits a
        /// widget with Product "beta". Titles and descriptions are localized from metadata keys,
        /// and Dimension is read by reflection. The list is then filtered by the analytics
        /// privilege.
        /// </summary>
        public List<WidgetInfoModel> GetWidgetListByDashboardName(string productName, IStringLocalizer CommonLocalizer)
        {
            var common = "common";
            var widgets = WidgetItemsMetadata.Where(x =>
               x.Value.GetType().GetProperty("Dimension") != null && (x.Value.Product.ToLower() == common || productName.ToLower().Contains(x.Value.Product.ToLower()))
            ).Select(x => new WidgetInfoModel
            {
                Title = CommonLocalizer[x.Metadata.Title].Value,
                Description = CommonLocalizer[x.Metadata.Description].Value,
                Tag = x.Metadata.Tag,
                Thumbnail = x.Value.Thumbnail,
                Product = x.Value.Product,
                Name = x.Value.Name,
                IsMultipleWidget = x.Value.IsMultipleWidget,
                IsVisible = x.Value.IsVisible,
                Privilege = x.Value.Privilege,
                Dimension = x.Value.GetType().GetProperty("Dimension").GetValue(x.Value, null),
                Value = x.Value
            }).ToList();
            return this.CheckPrivilegeAnalytic(widgets);
        }

        /// <summary>
        /// Removes widgets that require CollaborationAnalytics when the user lacks it. Reading
        /// Result does not block, because GetPrivilege awaits only completed tasks.
        /// </summary>
        private List<WidgetInfoModel> CheckPrivilegeAnalytic(List<WidgetInfoModel> widgets)
        {
            if (!this.GetPrivilege(AdminPrivileges.CollaborationAnalytics).Result)
            {
                widgets = widgets.Where(x => (long)x.Privilege != (long)AdminPrivileges.CollaborationAnalytics).ToList();
            }
            return widgets;
        }
        /// <summary>
        /// Shared logger for the class, named after the declaring type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void Dispose() { }
    }
}
