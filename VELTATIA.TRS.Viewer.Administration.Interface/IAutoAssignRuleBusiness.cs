/*
 * Declares the task auto-assignment operations: adding, updating, deleting and listing
 * AutoAssignRule items and finding one by rule id, plus ConfigEntity settings found by prefix, key
 * name or id. Status configs are saved, updated and deleted one at a time, alert settings are
 * saved as a list, and a user key resolves to a user name.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.Viewer.Administration.Interface
{
    public interface IAutoAssignRuleBusiness
    {
        bool AddAutoAssignRules(AutoAssignRule item);
        bool DeleteAutoAssignRules(AutoAssignRule item);
        bool UpdateAutoAssignRules(AutoAssignRule item);
        AutoAssignRule GetAutoAssignRuleByRuleId(long RuleId);
        List<AutoAssignRule> GetAutoAssignRulesLists();
        List<ConfigEntity> GetConfigsBelongAutoAssignmentByPrefixs(string prefix);
        bool SaveTaskManagementStatusConfig(ConfigEntity config);
        bool SaveAlertSettingConfig(List<ConfigEntity> configs);
        ConfigEntity GetConfigsByKeyName(string Keyname);
        bool DeleteConfigStatus(ConfigEntity item);
        bool SaveStatusConfig(ConfigEntity item);
        bool UpdateStatusConfig(ConfigEntity item);
        ConfigEntity GetConfigEntityById(int configKeyId);
        string GetUserNameByUserKey(long userKey);
    }
}
