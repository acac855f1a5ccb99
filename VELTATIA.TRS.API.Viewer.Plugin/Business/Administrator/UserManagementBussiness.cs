/*
 * Records and persists viewer user preferences and answers two read requests about them.
 * SaveUserPreferences walks the incoming list and handles only six known setting names. For each
 * one it loads the stored value, or builds an unsaved default when none exists, writes an audit
 * trail entry when the value changes, and saves through the user management service resolved from
 * the DI container. Enabling the ICH column setting for the first time can also rewrite the hidden
 * column list of the dossier list setting. GetConfigValueForUserPreference overrides the PDF
 * setting from application configuration.
 */
using VELTATIA.TRS.API.Core;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Utility;
using VELTATIA.TRS.Viewer.Entity.Constant;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using VELTATIA.TRS.Viewer.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator
{
    public class UserManagementBussiness : ViewerBaseBusiness
    {
        protected ServiceHelper _serviceHelper { get; private set; }
        private readonly UserPrivilegeBusiness _privBusiness;
        private IPropertyService _propertyService;
        private DossierListBusiness _dossierListBusiness;
        /// <summary>
        /// The setting names below are matched against UserPreference.ConfigName with exact,
        /// case-sensitive comparison. Any other name is skipped by SaveUserPreferences: it is
        /// neither audited nor saved, and its Id is left as it came in.
        /// </summary>
        private readonly string CONFIG_PDF = "OpenPdf.Javascript";
        private readonly string CONFIG_TruncateWindown = "Viewer.TruncateTitle.Show";
        private readonly string CONFIG_TruncateWindownCharacter = "Viewer.TruncateTitle.NumOfChar";
        private readonly string CONFIG_FileTabsShow = "File.Tabs.Show";
        private readonly string CONFIG_SHOW_ICH_COLUMN = "Show.Ich.Column";
        private readonly string VIEWER_SHOW_MESSAGE = "Viewer.Show.Message";
        private readonly string VIEWER_LOAD_DATA_SIMULTANEOUSLY = "Viewer.LoadData.Simultaneously";

        public UserManagementBussiness(ServiceHelper serviceHelper, UserPrivilegeBusiness privBusiness, IPropertyService propertyService, DossierListBusiness dossierListBusiness)
        {
            _serviceHelper = serviceHelper;
            _privBusiness = privBusiness;
            _propertyService = propertyService;
            _dossierListBusiness = dossierListBusiness;
        }

        /// <summary>
        /// Returns the same list it was given, with Id set on each preference it saved; a null or
        /// empty list is returned at once.
        /// </summary>
        public List<UserPreference> SaveUserPreferences(List<UserPreference> userPrefs)
        {
            if (userPrefs == null || userPrefs.Count == 0)
            {
                return userPrefs;
            }

            foreach (var userPref in userPrefs)
            {
                if (userPref.ConfigName == CONFIG_PDF)
                {
                    var strLabelKeyforVlm = _privBusiness.CheckVlmLicenseOfUser() ? "Editor" : "Viewer";
                    // The fallback default is the opposite of the incoming value, so a user with
                    // no stored row always counts as a change: incoming "true" gets default
                    // "false", differs, and is audited and saved. Unlike the other branches, this
                    // one saves only when the value actually changed.
                    var userPreferenceFromDB = SetDefaultUserPrefByConfigName(userPref.ConfigName, userPref.UserKey, userPref.ConfigValue == "true" ? "false" : "true");
                    if (userPreferenceFromDB.ConfigValue != userPref.ConfigValue)
                    {
                        // A stored "false" selects the ChangeVLMToPDF audit key and anything else
                        // selects ChangePDFoVLM; the label argument is "Editor" when
                        // CheckVlmLicenseOfUser returns true, otherwise "Viewer".
                        if (userPreferenceFromDB.ConfigValue == false.ToString().ToLower())
                        {
                            _serviceHelper.AuditTrailService.Audit(new TrsHistory(userPref.UserKey, 7, "AuditTrail.User.SaveUserPreference.ChangeVLMToPDF", new string[] { strLabelKeyforVlm }));
                            userPref.Id = DIContainerAccess.Instance.ResolveFunc<IUserManagementService, long>(e => e.SaveUserPreference(userPref));
                        }
                        else
                        {
                            _serviceHelper.AuditTrailService.Audit(new TrsHistory(userPref.UserKey, 7, "AuditTrail.User.SaveUserPreference.ChangePDFoVLM", new string[] { strLabelKeyforVlm }));
                            userPref.Id = DIContainerAccess.Instance.ResolveFunc<IUserManagementService, long>(e => e.SaveUserPreference(userPref));
                        }
                    }
                }
                else if (userPref.ConfigName == CONFIG_FileTabsShow)
                {
                    // An empty default marks that no row existed, which picks the one-value
                    // ShowFileTabTo message instead of the from/to form. The save runs whether or
                    // not the value changed.
                    var userPreferenceFromDB = SetDefaultUserPrefByConfigName(userPref.ConfigName, userPref.UserKey, "");
                    if (userPref.ConfigValue != userPreferenceFromDB.ConfigValue)
                    {
                        if (string.IsNullOrEmpty(userPreferenceFromDB.ConfigValue))
                        {
                            _serviceHelper.AuditTrailService.Audit(new TrsHistory(userPref.UserKey, 7, "AuditTrail.User.SaveUserPreference.ShowFileTabTo", new string[] { userPref.ConfigValue }));
                        }
                        else
                        {
                            _serviceHelper.AuditTrailService.Audit(new TrsHistory(userPref.UserKey, 7, "AuditTrail.User.SaveUserPreference.ShowFileTabFromTo", new string[] { userPreferenceFromDB.ConfigValue, userPref.ConfigValue }));
                        }
                    }
                    userPref.Id = DIContainerAccess.Instance.ResolveFunc<IUserManagementService, long>(e => e.SaveUserPreference(userPref));
                }
                else if (userPref.ConfigName == CONFIG_SHOW_ICH_COLUMN)
                {
                    var isLogAudit = false;
                    var userPreferenceFromDB = SetDefaultUserPrefByConfigName(userPref.ConfigName, userPref.UserKey, "");
                    if (string.IsNullOrEmpty(userPreferenceFromDB.ConfigValue) && userPref.ConfigValue == "true")
                    {
                        var oldSetting = _dossierListBusiness.GetDossierListSetting();
                        var oldHidden = oldSetting.Hidden != null ?
                            oldSetting.Hidden.Where(x => x.Contains("ichMetadata")).ToList() :
                            new List<string>();
                        // The rewrite happens only when more than four ICH columns would still be
                        // visible. With 10 public fields on ICHColumn and 3 hidden entries
                        // containing "ichMetadata", 10 - 3 = 7 > 4 and the list is rebuilt; with 6
                        // hidden, 10 - 6 = 4 and the setting stays as it is.
                        if (typeof(ICHColumn).GetFields().Select(x => x.GetValue(null).ToString()).ToList().Count - oldHidden.Count > 4)// Ex Product, Manufacture...
                        {
                            var newHidden = new List<string>();
                            var defaultHidden = oldSetting.Hidden != null ?
                                oldSetting.Hidden.Where(x => !x.Contains("ichMetadata")).ToList() :
                                new List<string>();

                            // The new hidden list keeps every entry without "ichMetadata" and
                            // drops those that contain it. It then appends each ICHColumn field
                            // value except the four whose field names are substance, product,
                            // manufacturer and indication, so those four stay visible.
                            var ICHHeaders = typeof(ICHColumn).GetFields().Where(x => !new List<string>() { "substance", "product", "manufacturer", "indication" }.Contains(x.Name.ToLower())).Select(x => x.GetValue(null).ToString()).ToList(); // Exclude Product, Manufacture...
                            newHidden.AddRange(defaultHidden);
                            newHidden.AddRange(ICHHeaders);
                            oldSetting.Hidden = newHidden;
                            _dossierListBusiness.SaveDossierListSetting(oldSetting);
                        }
                        // The audit is logged on this first enable (stored value missing or empty,
                        // incoming "true") even when the column count check skipped the rewrite.
                        isLogAudit = true;
                    }

                    // A change from an existing non-empty stored value is audited too; going from
                    // no stored value to anything other than "true" is not.
                    if (!string.IsNullOrEmpty(userPreferenceFromDB.ConfigValue) && !userPreferenceFromDB.ConfigValue.Equals(userPref.ConfigValue))
                    {
                        isLogAudit = true;
                    }

                    if (isLogAudit)
                    {
                        // An empty stored value is reported as "false" in the audit entry.
                        _serviceHelper.AuditTrailService.Audit(new TrsHistory(userPref.UserKey, 7, "AuditTrail.User.SaveUserPreference.ShowIchColumnFromTo", new string[] { string.IsNullOrEmpty(userPreferenceFromDB.ConfigValue) ? "false" : userPreferenceFromDB.ConfigValue, userPref.ConfigValue }));
                    }

                    userPref.Id = DIContainerAccess.Instance.ResolveFunc<IUserManagementService, long>(e => e.SaveUserPreference(userPref));
                }
                else if (userPref.ConfigName == VIEWER_SHOW_MESSAGE)
                {
                    // With no stored row, the incoming value is compared with the default "false",
                    // so an incoming "false" for a new user writes no audit entry but is still
                    // saved.
                    var userPreferenceFromDB = SetDefaultUserPrefByConfigName(userPref.ConfigName, userPref.UserKey, "false");
                    if (userPref.ConfigValue != userPreferenceFromDB.ConfigValue)
                    {
                        _serviceHelper.AuditTrailService.Audit(new TrsHistory(userPref.UserKey, 7, "AuditTrail.User.SaveUserPreference.ChangeShowValidationMessage", new string[] { userPreferenceFromDB.ConfigValue, userPref.ConfigValue }));
                    }
                    userPref.Id = DIContainerAccess.Instance.ResolveFunc<IUserManagementService, long>(e => e.SaveUserPreference(userPref));
                }
                else if (userPref.ConfigName == CONFIG_TruncateWindown || userPref.ConfigName == CONFIG_TruncateWindownCharacter)
                {
                    // Both truncate settings share one branch and one audit key, but their
                    // defaults differ: "true" for the show flag and "10" for the character count.
                    // A new user sending "10" for the count is therefore saved without an audit
                    // entry.
                    var userPreferenceFromDB = SetDefaultUserPrefByConfigName(userPref.ConfigName, userPref.UserKey, userPref.ConfigName == CONFIG_TruncateWindown ? "true" : "10");
                    if (userPreferenceFromDB.ConfigValue != userPref.ConfigValue)
                    {
                        _serviceHelper.AuditTrailService.Audit(new TrsHistory(userPref.UserKey, 7, "AuditTrail.User.SaveUserPreference.ChangeTruncate", new string[] { userPreferenceFromDB.ConfigValue, userPref.ConfigValue }));
                    }

                    userPref.Id = DIContainerAccess.Instance.ResolveFunc<IUserManagementService, long>(e => e.SaveUserPreference(userPref));
                }
                else if (userPref.ConfigName == VIEWER_LOAD_DATA_SIMULTANEOUSLY)
                {
                    // Same pattern as the message setting: compare with the stored value or
                    // "false", audit on difference, always save.
                    var userPreferenceFromDB = SetDefaultUserPrefByConfigName(userPref.ConfigName, userPref.UserKey, "false");
                    if (userPref.ConfigValue != userPreferenceFromDB.ConfigValue)
                    {
                        _serviceHelper.AuditTrailService.Audit(new TrsHistory(userPref.UserKey, 7, "AuditTrail.User.SaveUserPreference.ChangeLoadDataSimultaneously",
                            new string[] { userPreferenceFromDB.ConfigValue, userPref.ConfigValue }));
                    }

                    userPref.Id = DIContainerAccess.Instance.ResolveFunc<IUserManagementService, long>(e => e.SaveUserPreference(userPref));
                }
            }

            return userPrefs;
        }

        /// <summary>
        /// Reads the stored preference through the service; when none is returned it builds a new
        /// UserPreference holding the given default. Nothing is written, so the default object
        /// exists only for the caller to compare against.
        /// </summary>
        private UserPreference SetDefaultUserPrefByConfigName(string configName, long userKey, string defaultValue)
        {
            var userPreference = DIContainerAccess.Instance.ResolveFunc<IUserManagementService, UserPreference>(e => e.GetUserPreference(userKey, configName));
            if (userPreference == null)
            {
                userPreference = new UserPreference() { UserKey = userKey, ConfigName = configName, ConfigValue = defaultValue };
            }
            return userPreference;
        }

        /// <summary>
        /// Returns the passed object, changed in place only for the PDF setting. A missing config
        /// name, a null preference or a stored "false" returns it untouched, so this can turn
        /// "true" off but never turn "false" on.
        /// </summary>
        public UserPreference GetConfigValueForUserPreference(UserPreference userPreference, string configName)
        {
            if (string.IsNullOrEmpty(configName))
            {
                return userPreference;
            }

            if (userPreference == null || userPreference.ConfigValue == "false")// If config value is already false => ignore
            {
                return userPreference;
            }

            if (configName.Equals(CONFIG_PDF))
            {
                bool isEnablePDFViewer;
                // Reads EnablePDFViewer from the viewer application settings; a missing
                // configuration, a missing key or an unparsable value leaves the result false. For
                // example, "True" parses to true and is stored as "true", because ToString gives
                // "True" and it is lowercased.
                if (!bool.TryParse(ViewerAppSettings.Configuration?.AppSettings.Settings?["EnablePDFViewer"]?.Value, out isEnablePDFViewer))
                {
                    isEnablePDFViewer = false;
                }
                userPreference.ConfigValue = isEnablePDFViewer.ToString().ToLower();
            }

            return userPreference;
        }

        public List<TrsVwrGroup> GetGroupOfUser(long userKey)
        {
            // Delegates to the user management service resolved from the DI container, with no
            // filtering.
            return DIContainerAccess.Instance.ResolveFunc<IUserManagementService, List<TrsVwrGroup>>(e => e.GetGroupofUser(userKey));
        }
    }
}
