/*
 * Forwards each auto-assignment call to an IAutoAssignRuleBusiness resolved for that call. Reads
 * resolve it over GetConfigDBAccess(false), and writes over GetConfigDBAccess(true). The business
 * does all the work, and the service only picks the data access mode and passes the current user.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Administration.Interface;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Plugin;

namespace VELTATIA.TRS.Viewer.Administration.Service.Impl
{
    /// <summary>
    /// Task auto-assignment: the rules and the task management settings, through the auto-assign
    /// rule business on the settings data access.
    /// </summary>
    public partial class AdministrationService
    {
        /// <summary>
        /// The container receives the config data access and CurrentUser as constructor arguments,
        /// in that order; isTransaction reaches only GetConfigDBAccess.
        /// </summary>
        private IAutoAssignRuleBusiness GetAutoAssignRuleBusiness(bool isTransaction = false)
        {
            return DIContainerAccess.Instance.Resolve<IAutoAssignRuleBusiness>(new List<object>() { this.GetConfigDBAccess(isTransaction), CurrentUser });
        }

        public List<AutoAssignRule> GetAutoAssignRulesLists() => GetAutoAssignRuleBusiness().GetAutoAssignRulesLists();

        public AutoAssignRule GetAutoAssignRuleByRuleId(long ruleId) => GetAutoAssignRuleBusiness().GetAutoAssignRuleByRuleId(ruleId);

        /// <summary>
        /// The names differ from the business: saving a rule calls AddAutoAssignRules.
        /// </summary>
        public bool SaveAutoAssignRule(AutoAssignRule item) => GetAutoAssignRuleBusiness(true).AddAutoAssignRules(item);

        public bool UpdateAutoAssignRules(AutoAssignRule item) => GetAutoAssignRuleBusiness(true).UpdateAutoAssignRules(item);

        public bool DeleteAutoAssignRules(AutoAssignRule item) => GetAutoAssignRuleBusiness(true).DeleteAutoAssignRules(item);

        public List<ConfigEntity> GetConfigsBelongAutoAssignmentByPrefixs(string prefix) => GetAutoAssignRuleBusiness().GetConfigsBelongAutoAssignmentByPrefixs(prefix);

        public bool SaveTaskManagementStatusConfig(ConfigEntity config) => GetAutoAssignRuleBusiness(true).SaveTaskManagementStatusConfig(config);

        public bool SaveAlertSettingConfig(List<ConfigEntity> configs) => GetAutoAssignRuleBusiness(true).SaveAlertSettingConfig(configs);

        public bool SaveStatusConfig(ConfigEntity item) => GetAutoAssignRuleBusiness(true).SaveStatusConfig(item);

        public bool UpdateStatusConfig(ConfigEntity item) => GetAutoAssignRuleBusiness(true).UpdateStatusConfig(item);

        public bool DeleteConfigStatus(ConfigEntity item) => GetAutoAssignRuleBusiness(true).DeleteConfigStatus(item);

        public ConfigEntity GetConfigEntityById(int configKeyId) => GetAutoAssignRuleBusiness().GetConfigEntityById(configKeyId);

        public string GetUserNameByUserKey(long userKey) => GetAutoAssignRuleBusiness().GetUserNameByUserKey(userKey);
    }
}
