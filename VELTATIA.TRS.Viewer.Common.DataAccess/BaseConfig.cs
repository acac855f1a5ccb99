using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;

namespace VELTATIA.TRS.Viewer.Common.DataAccess
{
    /// <summary>
    /// Base of the administration businesses that keep their settings as configuration rows. Each
    /// helper reads or writes through the configuration data access given at construction; a
    /// failed write is logged and reported as false.
    /// </summary>
    public abstract class BaseConfig
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        protected IConfigDBAccess _dbAccess;

        protected BaseConfig(IConfigDBAccess dbAccess, TrsVwrUser user)
        {
            _dbAccess = dbAccess;
            CurrentUser = user;
        }

        /// <summary>
        /// Workflow auto-assign rules are settings rows too: entry "VELTATIA.AutoAssignRule." plus
        /// the rule name, the rule as JSON for value; the row's key is the rule id.
        /// </summary>
        protected const string AUTO_ASSIGN_RULE_PREFIX = "VELTATIA.AutoAssignRule.";

        protected TrsVwrUser CurrentUser { get; set; }

        protected ConfigEntity GetConfigByConfigEntry(string configEntry)
        {
            return _dbAccess.GetConfigByConfigEntry(configEntry);
        }

        protected ConfigEntity GetConfigByConfigKey(int configKey)
        {
            return _dbAccess.GetConfigByConfigKey(configKey);
        }

        protected List<ConfigEntity> GetConfigsByPrefix(string prefix)
        {
            return _dbAccess.GetConfigsByPrefix(prefix);
        }

        protected List<VELVOVOConfig> GetListVELVOVOConfig(string configName)
        {
            return _dbAccess.GetVELVOVOConfigs(configName);
        }

        protected bool AddConfig(ConfigEntity config)
        {
            return Write(() => _dbAccess.AddConfig(config), "add", config);
        }

        /// <summary>Replaces the value of the row with the config's entry name.</summary>
        protected bool UpdateConfig(ConfigEntity config)
        {
            return Write(() => _dbAccess.UpdateConfigByEntry(config), "update", config);
        }

        /// <summary>Replaces entry name and value of the row with the config's key.</summary>
        protected bool UpdateConfigEntry(ConfigEntity config)
        {
            return Write(() => _dbAccess.UpdateConfigByKey(config), "update", config);
        }

        protected bool UpdateStatusConfigEntry(ConfigEntity config)
        {
            return UpdateConfigEntry(config);
        }

        protected bool DeleteConfig(ConfigEntity config)
        {
            return Write(() => _dbAccess.DeleteConfig(config.ConfigKey), "delete", config);
        }

        protected bool DeleteConfigStatusItem(ConfigEntity config)
        {
            return DeleteConfig(config);
        }

        /// <summary>The rules in the order they are tried: by priority, then by name.</summary>
        protected List<AutoAssignRule> GetAutoAssignRulesList()
        {
            return GetConfigsByPrefix(AUTO_ASSIGN_RULE_PREFIX).Select(ToAutoAssignRule).Where(r => r != null)
                .OrderBy(r => r.Priority).ThenBy(r => r.RuleName, StringComparer.OrdinalIgnoreCase).ToList();
        }

        protected AutoAssignRule GetAutoAssignRulesByRuleId(long ruleId)
        {
            var config = ruleId > 0 && ruleId <= int.MaxValue ? GetConfigByConfigKey((int)ruleId) : null;
            return IsAutoAssignRule(config) ? ToAutoAssignRule(config) : null;
        }

        /// <summary>A rule needs a name no other rule has.</summary>
        protected bool AddAutoAssignRule(AutoAssignRule rule)
        {
            if (string.IsNullOrWhiteSpace(rule?.RuleName) || GetConfigByConfigEntry(AUTO_ASSIGN_RULE_PREFIX + rule.RuleName.Trim()) != null)
            {
                return false;
            }
            rule.RuleName = rule.RuleName.Trim();
            rule.CreatedDate = rule.ModifiedDate = DateTime.Now;
            rule.UpdatedBy = CurrentUser?.Name;
            return AddConfig(ToConfig(rule, 0));
        }

        /// <summary>The rule with the rule id is replaced; it may be renamed to a name no other rule has.</summary>
        protected bool UpdateAutoAssignRule(AutoAssignRule rule)
        {
            var stored = rule == null ? null : GetAutoAssignRulesByRuleId(rule.RuleId);
            if (stored == null || string.IsNullOrWhiteSpace(rule.RuleName))
            {
                return false;
            }
            var sameName = GetConfigByConfigEntry(AUTO_ASSIGN_RULE_PREFIX + rule.RuleName.Trim());
            if (sameName != null && sameName.ConfigKey != rule.RuleId)
            {
                return false;
            }
            rule.RuleName = rule.RuleName.Trim();
            rule.CreatedDate = stored.CreatedDate;
            rule.ModifiedDate = DateTime.Now;
            rule.UpdatedBy = CurrentUser?.Name;
            return UpdateConfigEntry(ToConfig(rule, (int)rule.RuleId));
        }

        protected bool DeleteAutoAssignRule(AutoAssignRule rule)
        {
            return rule != null && GetAutoAssignRulesByRuleId(rule.RuleId) != null && DeleteConfig(new ConfigEntity { ConfigKey = (int)rule.RuleId });
        }

        /// <summary>The name of the user (or group) an auto-assign rule assigns to; empty when unknown.</summary>
        protected string GetUserNameByUserId(long userKey)
        {
            return DIContainerAccess.Instance.ResolveFunc<IUserManagementService, IUserGroup>(e => e.GetUserGroup(userKey))?.Name ?? string.Empty;
        }

        private static bool IsAutoAssignRule(ConfigEntity config)
        {
            return config?.ConfigEntry != null && config.ConfigEntry.StartsWith(AUTO_ASSIGN_RULE_PREFIX, StringComparison.Ordinal);
        }

        private static ConfigEntity ToConfig(AutoAssignRule rule, int configKey)
        {
            return new ConfigEntity
            {
                ConfigKey = configKey,
                ConfigEntry = AUTO_ASSIGN_RULE_PREFIX + rule.RuleName,
                ConfigValue = JsonConvert.SerializeObject(rule),
                ConfigType = ConfigType.GARVANEX_Task_Management
            };
        }

        private static AutoAssignRule ToAutoAssignRule(ConfigEntity config)
        {
            try
            {
                var rule = JsonConvert.DeserializeObject<AutoAssignRule>(config.ConfigValue ?? string.Empty);
                if (rule != null)
                {
                    rule.RuleId = config.ConfigKey;
                    rule.RuleName = config.ConfigEntry.Substring(AUTO_ASSIGN_RULE_PREFIX.Length);
                }
                return rule;
            }
            catch (JsonException ex)
            {
                Log.Error($"The auto-assign rule '{config.ConfigEntry}' cannot be read", ex);
                return null;
            }
        }

        private static bool Write(Func<bool> write, string action, ConfigEntity config)
        {
            try
            {
                return write();
            }
            catch (Exception ex)
            {
                Log.Error($"Cannot {action} the setting '{config?.ConfigEntry}'", ex);
                return false;
            }
        }
    }
}
