/*
 * Exposes auto-assign rule operations and task management config operations, mostly by forwarding
 * to BaseConfig helpers. It adds update-or-insert logic for the task status and alert settings.
 * The save methods look up the existing entry first to choose between update and add, and report
 * failure only as false from a caught exception.
 */
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Administration.Logic;
using VELTATIA.TRS.Viewer.Administration.Interface;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Viewer.Common.DataAccess;

namespace VELTATIA.TRS.Viewer.Administration.Logic
{
    public class AutoAssignRuleBusiness : BaseConfig, IAutoAssignRuleBusiness
    {
        public AutoAssignRuleBusiness(IConfigDBAccess dbAccess, TrsVwrUser user) : base(dbAccess, user)
        {
        }

        public bool AddAutoAssignRules(AutoAssignRule item)
        {
            return AddAutoAssignRule(item);
        }

        public bool DeleteAutoAssignRules(AutoAssignRule item)
        {
           return DeleteAutoAssignRule(item);
        }

        public bool UpdateAutoAssignRules(AutoAssignRule item)
        {
            return UpdateAutoAssignRule(item);
        }

        public AutoAssignRule GetAutoAssignRuleByRuleId(long RuleId)
        {
            return GetAutoAssignRulesByRuleId(RuleId);
        }

        public List<AutoAssignRule> GetAutoAssignRulesLists()
        {
            return GetAutoAssignRulesList();
        }

        public List<ConfigEntity> GetConfigsBelongAutoAssignmentByPrefixs(string prefix)
        {
            return GetConfigsByPrefix(prefix);
        }

        /// <summary>
        /// Existence is checked on the fixed status entry regardless of config.ConfigEntry. The
        /// passed entity is what gets updated or added, and UpdateConfig's result is ignored.
        /// </summary>
        public bool SaveTaskManagementStatusConfig(ConfigEntity config)
        {
            try
            {
                ConfigEntity itemUpdate = GetConfigByConfigEntry("VELTATIA.TaskManagement.Status");
                if (itemUpdate != null)
                {
                    UpdateConfig(config);
                    return true;
                }

                AddConfig(config);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Loads every stored entry under the task management prefix once. For each of five fixed
        /// entries it takes the matching input item, updating it if stored and adding it otherwise.
        /// Example: if DueDate is stored but AutoReminder is not, DueDate is updated and
        /// AutoReminder is added. An exception stops the remaining steps and returns false, and
        /// steps that already ran are not undone here.
        /// </summary>
        public bool SaveAlertSettingConfig(List<ConfigEntity> configs)
        {
            bool result = true;
            try
            {
                #region Due date and escalation
                List<ConfigEntity> config = GetConfigsByPrefix("VELTATIA.TaskManagement").ToList();

                ConfigEntity configDueDate = configs?.FirstOrDefault(i => i.ConfigEntry == "VELTATIA.TaskManagement.DueDate");
                if (config?.FirstOrDefault(i => i.ConfigEntry == "VELTATIA.TaskManagement.DueDate") != null)
                    UpdateConfig(configDueDate);
                else
                    AddConfig(configDueDate);

                ConfigEntity configAutoEscalateDueDate = configs?.FirstOrDefault(i => i.ConfigEntry == "VELTATIA.TaskManagement.AutoEscalateDueDate");
                if (config?.FirstOrDefault(i => i.ConfigEntry == "VELTATIA.TaskManagement.AutoEscalateDueDate") != null)
                    UpdateConfig(configAutoEscalateDueDate);
                else
                    AddConfig(configAutoEscalateDueDate);

                ConfigEntity configAutoReminder = configs?.FirstOrDefault(i => i.ConfigEntry == "VELTATIA.TaskManagement.AutoReminder");
                if (config?.FirstOrDefault(i => i.ConfigEntry == "VELTATIA.TaskManagement.AutoReminder") != null)
                    UpdateConfig(configAutoReminder);
                else
                    AddConfig(configAutoReminder);

                ConfigEntity configEscalteToUser = configs?.FirstOrDefault(i => i.ConfigEntry == "VELTATIA.TaskManagement.AutoEscalteToUser");
                if (config?.FirstOrDefault(i => i.ConfigEntry == "VELTATIA.TaskManagement.AutoEscalteToUser") != null)
                    UpdateConfig(configEscalteToUser);
                else
                    AddConfig(configEscalteToUser);

                ConfigEntity configNewSequenceGroup = configs?.FirstOrDefault(i => i.ConfigEntry == "VELTATIA.TaskManagement.Notification.NewSequenceGroup");
                if (config?.FirstOrDefault(i => i.ConfigEntry == "VELTATIA.TaskManagement.Notification.NewSequenceGroup") != null)
                    UpdateConfig(configNewSequenceGroup);
                else
                    AddConfig(configNewSequenceGroup);
                #endregion
            }
            catch (Exception)
            {
                return false;
            }
            return result;
        }

        public ConfigEntity GetConfigsByKeyName(string Keyname)
        {
            return GetConfigByConfigEntry(Keyname);
        }

        public bool DeleteConfigStatus(ConfigEntity item)
        {
            return DeleteConfigStatusItem(item);
        }

        /// <summary>
        /// Always adds the item, without checking for an existing entry.
        /// </summary>
        public bool SaveStatusConfig(ConfigEntity item)
        {
            try
            {
                AddConfig(item);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Updates only when an entry with the item's ConfigKey already exists, and returns false
        /// otherwise.
        /// </summary>
        public bool UpdateStatusConfig(ConfigEntity item)
        {
            try
            {
                ConfigEntity itemUpdate = GetConfigByConfigKey(item.ConfigKey);
                if (itemUpdate != null)
                {
                    return UpdateStatusConfigEntry(item);
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public ConfigEntity GetConfigEntityById(int configKeyId)
        {
            return GetConfigByConfigKey(configKeyId);
        }

        public string GetUserNameByUserKey(long userKey)
        {
            return GetUserNameByUserId(userKey);
        }
    }
}
