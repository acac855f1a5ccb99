using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.Viewer.Administration.Service.Contract;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using log4net;
using Microsoft.IdentityModel.Tokens;
using VELTATIA.TRS.Common.Utility.Helper;
using System.Collections;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator
{
    /// <summary>
    /// Thin business layer for auto-assignment rules and task-management settings. Each operation
    /// resolves IAdministrationService through DIContainerAccess and passes the call to it. Each
    /// write that succeeds then builds a message from an AuditTrailConfiguration template and
    /// records it through the AuditTrailService, under the ID of the logged-in user.
    /// </summary>
    public class AutoAssignmentRuleBusiness : Admin.Plugin.Business.BaseAdminLogic
    {
        /// <summary>
        /// Written to only by the catch blocks of the two audit helpers, which log audit failures
        /// instead of rethrowing them.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(AutoAssignmentRuleBusiness));
        private readonly UserPrivilegeBusiness _privBusiness;
        private IServiceHelper _serviceHelper;
        public AutoAssignmentRuleBusiness()
        {
        }

        /// <summary>
        /// Each read resolves a new IAclEntryDBAccess, constructed with the argument false, and
        /// then a new IUserPrivilegesBusiness built on that access object. Nothing is cached, so
        /// callers that read this property inside a loop resolve both objects again on every pass.
        /// </summary>
        private IUserPrivilegesBusiness UserPrivilegesBusiness
        {
            get
            {
                var _userPrivilegesAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object>() { false });

                return DIContainerAccess.Instance.Resolve<IUserPrivilegesBusiness>(new List<object>() { _userPrivilegesAccess });

            }
        }

        /// <summary>
        /// Returns the service's rule list as it comes, with no filtering or sorting here.
        /// </summary>
        public List<AutoAssignRule> GetAutoAssignRulesLists()
        {
            return DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<AutoAssignRule>>(e =>
            {
                return e.GetAutoAssignRulesLists();
            });
        }
        /// <summary>
        /// Saves a new rule and audits only when the service returns true. The template gets {0} as
        /// "FieldName Operator Value" and {1} as the rule's Username, so FieldName "Status",
        /// Operator "=", Value "Open" becomes "Status = Open". If the template resolves to an empty
        /// string, the message is empty and no audit entry is written.
        /// </summary>
        public bool SaveAssignmentRule(AutoAssignRule item)
        {
            var result = false;
            var logInfo = string.Empty;
            result = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(e =>
            {
                return e.SaveAutoAssignRule(item);
            });
            if (result)
            {
                logInfo = string.Format(AuditTrailConfiguration.Instance.GetValueByName("autoassignment-task-rule-add"), $"{item.FieldName} {item.Operator} {item.Value}", item.Username);
                if (!string.IsNullOrEmpty(logInfo))
                {
                    GetServiceHelper.Invoke().AuditTrailService.Audit(new TrsHistory(GetServiceHelper.Invoke().LoginService.User.ID, (int)ViewerLogCategory.AuditTrail, "AuditTrail.User.SaveRuleAutoAssignment", new string[] { logInfo }));
                }
            }

            return result;
        }

        /// <summary>
        /// Same shape as the save path but formats the delete template. It records under the same
        /// history key, "AuditTrail.User.SaveRuleAutoAssignment", as saves and updates.
        /// </summary>
        public bool DeleteAutoAssignRules(AutoAssignRule item)
        {
            var result = false;
            var logInfo = string.Empty;
            result = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(e =>
            {
                return e.DeleteAutoAssignRules(item);
            });
            if (result)
            {
                logInfo = string.Format(AuditTrailConfiguration.Instance.GetValueByName("autoassignment-task-rule-delete"), $"{item.FieldName} {item.Operator} {item.Value}", item.Username);
                if (!string.IsNullOrEmpty(logInfo))
                {
                    GetServiceHelper.Invoke().AuditTrailService.Audit(new TrsHistory(GetServiceHelper.Invoke().LoginService.User.ID, (int)ViewerLogCategory.AuditTrail, "AuditTrail.User.SaveRuleAutoAssignment", new string[] { logInfo }));
                }
            }
            return result;
        }

        /// <summary>
        /// Audits a before/after pair, so the stored rule must be read before the update runs. Read
        /// afterwards, it would already hold the new values.
        /// </summary>
        public bool UpdateAutoAssignRules(AutoAssignRule newRule)
        {
            var result = false;
            var logInfo = string.Empty;
            var oldItem = GetAutoAssignRuleByRuleId(newRule.RuleId);
            result = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(e =>
            {
                return e.UpdateAutoAssignRules(newRule);
            });
            if (result)
            {              
                string configName = AuditTrailConfiguration.Instance.GetValueByName("autoassignment-task-rule-modify");
                // The collection expression binds to the params object[] overload: {0}/{1} are the
                // old rule text and user, {2}/{3} the new ones.
                logInfo = string.Format(configName, [
                    $"{oldItem.FieldName} {oldItem.Operator} {oldItem.Value}",
                    oldItem.Username,
                    $"{newRule.FieldName} {newRule.Operator} {newRule.Value}",
                    newRule.Username
                ]);

                if (!string.IsNullOrEmpty(logInfo))
                {
                    GetServiceHelper.Invoke().AuditTrailService.Audit(new TrsHistory(GetServiceHelper.Invoke().LoginService.User.ID,
                        (int)ViewerLogCategory.AuditTrail, "AuditTrail.User.SaveRuleAutoAssignment", new string[] { logInfo }));
                }
            }

            return result;
        }
        /// <summary>
        /// Single-rule lookup. It is also used by UpdateAutoAssignRules and UpdatePriority to
        /// snapshot a rule before it is changed.
        /// </summary>
        public AutoAssignRule GetAutoAssignRuleByRuleId(long RuleId)
        {
            return DIContainerAccess.Instance.ResolveFunc<IAdministrationService, AutoAssignRule>(e =>
            {
                return e.GetAutoAssignRuleByRuleId(RuleId);
            });
        }

        /// <summary>
        /// The prefix "VELTATIA.TaskManagement" also covers the ".Status" and ".Notification" keys.
        /// SaveAlertSettingConfig uses this full set as its before-save snapshot.
        /// </summary>
        public List<ConfigEntity> GetConfigsBelongAutoAssignmentByPrefixs()
        {
            return DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<ConfigEntity>>(e =>
            {
                return e.GetConfigsBelongAutoAssignmentByPrefixs("VELTATIA.TaskManagement");
            });
        }

        /// <summary>
        /// Looks up one config entry by its key name through the service.
        /// </summary>
        public ConfigEntity GetConfigsByKeyName(string Keyname)
        {
            return DIContainerAccess.Instance.ResolveFunc<IAdministrationService, ConfigEntity>(e =>
            {
                return e.GetConfigsByKeyName(Keyname);
            });
        }

        /// <summary>
        /// The old status value is read before the save, for the audit diff. If the entry does not
        /// exist, the null-conditional makes oldData null, which the diff treats as an empty list,
        /// so every new entry is reported as added.
        /// </summary>
        public bool SaveTaskManagementStatusConfig(ConfigEntity config)
        {
            string oldData = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, ConfigEntity>(e =>
            {
                return e.GetConfigsByKeyName("VELTATIA.TaskManagement.Status");
            })?.ConfigValue;

            bool result = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(e =>
            {
                return e.SaveTaskManagementStatusConfig(config);
            });

            if (result)
            {
                string newData = config.ConfigValue;
                // Runs only after a successful save. Errors inside the diff are logged there and
                // do not change the returned result.
                SaveAuditTrailSatusConfig(oldData, newData);
            }
            return result;
        }

        public bool SaveAlertSettingConfig(List<ConfigEntity> configs)
        {
            // Snapshot taken before the save, because reading after it would make old and new
            // values identical.
            var oldConfigs = GetConfigsBelongAutoAssignmentByPrefixs();
            bool result = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(e =>
            {
                return e.SaveAlertSettingConfig(configs);
            });
            // The alert audit runs only after a successful save, comparing the settings read
            // before the save with the submitted values.
            if (result)
            {
                SaveAuditTrailAlertConfig(oldConfigs, configs);
            }
            return result;
        }


        /// <summary>
        /// Diffs two comma-separated status lists by position. Take old "Open, Pending, Closed" and
        /// new "open, Done": n=2, index 0 matches ignoring case, index 1 gives Pending→Done, and
        /// "Closed" beyond n counts as removed. An insertion at the front shifts every later
        /// position, so old "A,B" to new "X,A,B" gives A→X, B→A and adds B.
        /// </summary>
        private void SaveAuditTrailSatusConfig(string oldData, string newData)
        {
            // Null becomes "", whose split yields one empty item. Trimming and the length filter
            // drop blanks, so "a,,b " gives ["a","b"] and null gives an empty array.
            string[] GetList(string h) => (h ?? "").Split(',')
                                    .Select(x => x.Trim())
                                    .Where(x => x.Length > 0)
                                    .ToArray();

            try
            {
                var oldArr = GetList(oldData);
                var newArr = GetList(newData);

                // Only indices present in both lists are compared. The tail of the longer list is
                // reported as added or removed.
                int n = Math.Min(oldArr.Length, newArr.Length);
                var modified = Enumerable.Range(0, n)
                    .Where(i => !string.Equals(oldArr[i], newArr[i], StringComparison.OrdinalIgnoreCase))
                    .Select(i => (From: oldArr[i], To: newArr[i]))
                    .ToList();
                var logInfo = string.Empty;

                // Entries past n in the new list are additions, one template line per entry,
                // joined with newlines.
                List<string> addedItems = newArr.Skip(n).ToList();
                if (addedItems?.Count > 0)
                {
                    var configName = AuditTrailConfiguration.Instance.GetValueByName("autoassignment-task-stauts-add");
                    var newstr = string.Join(Environment.NewLine, addedItems.Select(x => string.Format(configName, x)));
                    // The add, delete and modify groups are appended in that order with no
                    // separator between groups.
                    logInfo += newstr;
                }
                // Entries past n in the old list are removals. At most one of the added and
                // removed lists is non-empty.
                List<string> removeItems = oldArr.Skip(n).ToList();
                if (removeItems?.Count > 0)
                {
                    var configName = AuditTrailConfiguration.Instance.GetValueByName("autoassignment-task-stauts-delete");
                    var newstr = string.Join(Environment.NewLine, removeItems.Select(x => string.Format(configName, x)));
                    logInfo += newstr;
                }
                // The modify template receives {0} as the old value and {1} as the new value at
                // the same position.
                if (modified.Select(x => x.To).ToList()?.Count > 0)
                {
                    var configName = AuditTrailConfiguration.Instance.GetValueByName("autoassignment-task-stauts-modify");
                    var newstr = string.Join(Environment.NewLine, modified.Select(x => string.Format(configName, x.From, x.To)));
                    logInfo += newstr;
                }
                // One audit record holds the whole diff. Identical lists produce an empty message
                // and no record.
                if (!string.IsNullOrEmpty(logInfo))
                {
                    GetServiceHelper.Invoke().AuditTrailService.Audit(new TrsHistory(GetServiceHelper.Invoke().LoginService.User.ID,
                        (int)ViewerLogCategory.AuditTrail, "AuditTrail.User.SaveStatusAutoAssignment", new string[] { logInfo }));
                }
            }
            catch (Exception e)
            {
                _log.Error("SaveHistorySatusConfig Fail: " + e);
            }
        }

        /// <summary>
        /// Compares five known alert keys between the snapshot and the submitted list and appends
        /// one template message per changed key, in a fixed order. String comparison with != is
        /// ordinal and case-sensitive. A key missing from both lists compares null to null and is
        /// not reported.
        /// </summary>
        private void SaveAuditTrailAlertConfig(List<ConfigEntity> oldConfigs, List<ConfigEntity> newConfigs)
        {
            // Returns null when the list is null or has no entry with that key. When keys repeat,
            // the first match wins.
            string? GetVal(List<ConfigEntity> config, string keyname)
                => config?.FirstOrDefault(x => x.ConfigEntry == keyname)?.ConfigValue;

            var logInfo = string.Empty;
            var configName = string.Empty;
            try
            {
                string old_DueDate = GetVal(oldConfigs, "VELTATIA.TaskManagement.DueDate");
                string old_AutoEscalteToUserkey = GetVal(oldConfigs, "VELTATIA.TaskManagement.AutoEscalteToUser");
                string old_AutoEscalateToDueDate = GetVal(oldConfigs, "VELTATIA.TaskManagement.AutoEscalateDueDate");
                string old_AutoReminder = GetVal(oldConfigs, "VELTATIA.TaskManagement.AutoReminder");
                // This value is handled as a numeric user key and shown through
                // GetUserNameByUserKey, the same way as the escalate-to user.
                string old_InGroupForKey = GetVal(oldConfigs, "VELTATIA.TaskManagement.Notification.NewSequenceGroup");

                string new_DueDate = GetVal(newConfigs, "VELTATIA.TaskManagement.DueDate");
                string new_AutoEscalteToUserkey = GetVal(newConfigs, "VELTATIA.TaskManagement.AutoEscalteToUser");
                string new_AutoEscalateToDueDate = GetVal(newConfigs, "VELTATIA.TaskManagement.AutoEscalateDueDate");
                string new_AutoReminder = GetVal(newConfigs, "VELTATIA.TaskManagement.AutoReminder");
                string new_InGroupForKey = GetVal(newConfigs, "VELTATIA.TaskManagement.Notification.NewSequenceGroup");

                if (old_DueDate != new_DueDate)
                {
                    configName = AuditTrailConfiguration.Instance.GetValueByName("autoassignment-task-alert-duedate-modify");
                    logInfo += string.Format(configName, old_DueDate, new_DueDate);
                }
                if (old_AutoEscalteToUserkey != new_AutoEscalteToUserkey)
                {
                    // "_" stands in for a blank side, so clearing the setting logs a change from
                    // the name to "_".
                    var oldUserName = "_";
                    var newUserName = "_";
                    if (!old_AutoEscalteToUserkey.IsNullOrEmpty())
                    {
                        // long.Parse throws on a non-numeric value. The catch below then logs the
                        // error, and no audit record is written for any of the keys.
                        oldUserName = GetUserNameByUserKey(long.Parse(old_AutoEscalteToUserkey));
                    }
                    if (!new_AutoEscalteToUserkey.IsNullOrEmpty())
                    {
                        newUserName = GetUserNameByUserKey(long.Parse(new_AutoEscalteToUserkey));
                    }
                    configName = AuditTrailConfiguration.Instance.GetValueByName("autoassignment-task-alert-escalateto-modify");
                    logInfo += string.Format(configName, oldUserName, newUserName);
                }
                if (old_AutoEscalateToDueDate != new_AutoEscalateToDueDate)
                {
                    configName = AuditTrailConfiguration.Instance.GetValueByName("autoassignment-task-alert-afterduedate-modify");
                    logInfo += string.Format(configName, old_AutoEscalateToDueDate, new_AutoEscalateToDueDate);
                }
                if (old_AutoReminder != new_AutoReminder)
                {
                    configName = AuditTrailConfiguration.Instance.GetValueByName("autoassignment-task-alert-autoreminder-modify");
                    logInfo += string.Format(configName, old_AutoReminder, new_AutoReminder);
                }
                if (old_InGroupForKey != new_InGroupForKey)
                {
                    var oldUserName = "_";
                    var newUserName = "_";
                    if (!old_InGroupForKey.IsNullOrEmpty())
                    {
                        oldUserName = GetUserNameByUserKey(long.Parse(old_InGroupForKey));
                    }
                    if (!new_InGroupForKey.IsNullOrEmpty())
                    {
                        newUserName = GetUserNameByUserKey(long.Parse(new_InGroupForKey));
                    }
                    configName = AuditTrailConfiguration.Instance.GetValueByName("autoassignment-task-alert-togroup-modify");
                    logInfo += string.Format(configName, oldUserName, newUserName);
                }

                // All changed keys go into one record. Their messages are concatenated directly,
                // without separators.
                if (!string.IsNullOrEmpty(logInfo))
                {
                    GetServiceHelper.Invoke().AuditTrailService.Audit(new TrsHistory(GetServiceHelper.Invoke().LoginService.User.ID,
                        (int)ViewerLogCategory.AuditTrail, "AuditTrail.User.SaveAlertAutoAssignment", new string[] { logInfo }));
                }

            }
            catch (Exception e)
            {
                _log.Error("SaveAuditTrailAlertConfig Fail: " + e);
            }
        }


        /// <summary>
        /// Same query as GetListStatusTaskByPrefixs: entries under the ".Status" prefix.
        /// </summary>
        public List<ConfigEntity> GetConfigsStatus()
        {
            return DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<ConfigEntity>>(e =>
            {
                return e.GetConfigsBelongAutoAssignmentByPrefixs("VELTATIA.TaskManagement.Status");
            });
        }
        /// <summary>
        /// Audits with the status-add template, with a null ConfigValue rendered as "".
        /// </summary>
        public bool SaveStatusConfig(ConfigEntity item)
        {
            var result = false;
            var logInfo = string.Empty;
            result = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(e =>
            {
                return e.SaveStatusConfig(item);
            });
            if (result)
            {
                logInfo = string.Format(AuditTrailConfiguration.Instance.GetValueByName("autoassignment-task-stauts-add"), $"{item.ConfigValue ?? ""}");
                if (!string.IsNullOrEmpty(logInfo))
                {
                    GetServiceHelper.Invoke().AuditTrailService.Audit(new TrsHistory(GetServiceHelper.Invoke().LoginService.User.ID, (int)ViewerLogCategory.AuditTrail, "AuditTrail.User.SaveStatusAutoAssignment", new string[] { logInfo }));
                }
            }
            return result;
        }

        /// <summary>
        /// The stored entry is fetched by ConfigKey before the update, so the audit can show the
        /// old value next to the new one.
        /// </summary>
        public bool UpdateStatusConfig(ConfigEntity item)
        {
            var result = false;
            var logInfo = string.Empty;
            var oldItem = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, ConfigEntity>(e =>
            {
                return e.GetConfigEntityById(item.ConfigKey);
            });
            result = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(e =>
            {
                return e.UpdateStatusConfig(item);
            });
            if (result)
            {
                logInfo = string.Format(AuditTrailConfiguration.Instance.GetValueByName("autoassignment-task-stauts-modify"), $"{oldItem.ConfigValue ?? ""}", $"{item.ConfigValue ?? ""}");
                if (!string.IsNullOrEmpty(logInfo))
                {
                    GetServiceHelper.Invoke().AuditTrailService.Audit(new TrsHistory(GetServiceHelper.Invoke().LoginService.User.ID, (int)ViewerLogCategory.AuditTrail, "AuditTrail.User.SaveStatusAutoAssignment", new string[] { logInfo }));
                }
            }
            return result;
        }
        /// <summary>
        /// Audits with the status-delete template, using the ConfigValue of the submitted item and
        /// not of the stored entry.
        /// </summary>
        public bool DeleteConfigStatus(ConfigEntity item)
        {
            var result = false;
            var logInfo = string.Empty;
            result = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(e =>
            {
                return e.DeleteConfigStatus(item);
            });
            if (result)
            {
                logInfo = string.Format(AuditTrailConfiguration.Instance.GetValueByName("autoassignment-task-stauts-delete"), $"{item.ConfigValue ?? ""}");
                if (!string.IsNullOrEmpty(logInfo))
                {
                    GetServiceHelper.Invoke().AuditTrailService.Audit(new TrsHistory(GetServiceHelper.Invoke().LoginService.User.ID, (int)ViewerLogCategory.AuditTrail, "AuditTrail.User.SaveStatusAutoAssignment", new string[] { logInfo }));
                }
            }
            return result;
        }

        /// <summary>
        /// Updates each rule separately, taking a snapshot before each update and writing one audit
        /// record per success. The result is true if any update succeeded. If three rules are sent
        /// and the second fails, it returns true with two records. An empty list returns false.
        /// </summary>
        public bool UpdatePriority(List<AutoAssignRule>items)
        {
            var result = false;
            var logInfo = string.Empty;
            foreach (var item in items) 
            {
                var oldItem = GetAutoAssignRuleByRuleId(item.RuleId);
                var flag = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(e =>
                {
                    return e.UpdateAutoAssignRules(item);
                });
                if (flag)
                {
                    string configName = AuditTrailConfiguration.Instance.GetValueByName("autoassignment-task-rule-modify-priority");
                    // Template arguments: {0} rule text, {1} username, {2} old priority, {3} new
                    // priority.
                    logInfo = string.Format(configName, [
                        $"{oldItem.FieldName} {oldItem.Operator} {oldItem.Value}",
                        oldItem.Username,
                        oldItem.Priority,
                        item.Priority
                    ]);

                    if (!string.IsNullOrEmpty(logInfo))
                    {
                        GetServiceHelper.Invoke().AuditTrailService.Audit(new TrsHistory(GetServiceHelper.Invoke().LoginService.User.ID,
                            (int)ViewerLogCategory.AuditTrail, "AuditTrail.User.SaveRuleAutoAssignment", new string[] { logInfo }));
                    }
                }
                // The bitwise OR keeps any earlier success, and every item is still attempted
                // whatever the earlier results were.
                result |= flag;
            }
            return result;
        }

        /// <summary>
        /// Resolves a display name for a numeric user key. The alert audit uses it to show user
        /// names instead of raw keys.
        /// </summary>
        public string GetUserNameByUserKey(long userKey)
        {
            return DIContainerAccess.Instance.ResolveFunc<IAdministrationService, string>(e =>
            {
                return e.GetUserNameByUserKey(userKey);
            });
        }
    
        /// <summary>
        /// Entries stored under the "VELTATIA.TaskManagement.Status" prefix.
        /// </summary>
        public List<ConfigEntity> GetListStatusTaskByPrefixs()
        {
            return DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<ConfigEntity>>(e =>
            {
                return e.GetConfigsBelongAutoAssignmentByPrefixs("VELTATIA.TaskManagement.Status");
            });
        }

        /// <summary>
        /// Builds the users eligible for task assignment. Users from GetUsers(false) are narrowed
        /// to TrsUser instances and filtered, then each is converted with Data2Model. The work runs
        /// synchronously, and the result is wrapped in a completed task.
        /// </summary>
        public Task<ArrayList> GetUsersTaskAssignmentPermission()
        {
            var userLister = CreateTrsUser();
            UserAndGroupModel model = new UserAndGroupModel();
            // An empty or null map disables the grant filter below, so every user passes that part
            // of the check.
            IDictionary<long, string> GrantedItems = CreateGarvanexLicenseService().GetAllGrantedSecurityObject(0L, false);
            // Because of &&, the privilege check runs only for users that pass the grant filter.
            // Each such check reads UserPrivilegesBusiness and so resolves new service instances.
            // A user is kept only with the Administration admin privilege
            // AcceptDocumentsForTaskManagement.
            return  Task.FromResult(new ArrayList(userLister.GetUsers(false).OfType<TrsUser>()
                .Where(user => (GrantedItems == null || GrantedItems.Count == 0 || GrantedItems.ContainsKey(user.ID)) && UserPrivilegesBusiness.HasAdminPrivilege(user.ID, (int)ViewerPrivilegeCategories.Administration, true, ViewerAdminPrivileges.AcceptDocumentsForTaskManagement))
                .Select(user => model.Data2Model(user)).ToList()));
        }
    }
}
