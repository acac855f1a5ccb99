/*
 * Reads a small rule set through a fresh ViewerTransitionRulesSetting, either as transition rules
 * or as per-status rule lists. WithRulesFile writes the rules into a temporary folder and sets the
 * static AppPath before each read. It clears AppPath afterwards and removes the folder, even when
 * the read throws. The last test leaves the rules aside and checks privilege masks through
 * PrivilegeHelper.
 */
using System.IO;
using System.Linq;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using Xunit;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The review workflow's transition rules as the viewer plugin reads them from
    /// transitionRules.xml beside its AppPath: the rules with their triggers, and the statuses a
    /// node of each level may move to (automatic rules only, its own status always; the enums' alias
    /// names repeat their values, so a level and status pair is listed once per alias).
    /// </summary>
    public class ViewerTransitionRulesTests
    {
        /// <summary>
        /// One automatic rule with two triggers and one manual rule, both leaving NotStarted on a
        /// Document, so the status test can show that only the automatic rule adds a reachable
        /// status.
        /// </summary>
        private const string Rules = @"<configuration><transitionRules>
  <rule level=""Document"" fromStatus=""NotStarted"" toStatus=""InReview"" type=""Automatic"">
    <transitions>
      <transition level=""Section"">InReview</transition>
      <transition level=""Sequence"" requiredAllChild=""false"">Completed</transition>
    </transitions>
  </rule>
  <rule level=""Document"" fromStatus=""NotStarted"" toStatus=""OnHold"" type=""Manually""><transitions /></rule>
</transitionRules></configuration>";

        private static T WithRulesFile<T>(string content, System.Func<ViewerTransitionRulesSetting, T> read)
        {
            // GetRandomFileName gives each call its own folder under the temp path.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vtr-" + Path.GetRandomFileName())).FullName;
            try
            {
                // A null content writes no file, which is how the missing-file case is made.
                if (content != null) File.WriteAllText(Path.Combine(dir, "transitionRules.xml"), content);
                // No Backend.dll is ever written; the path only places the folder the setting
                // looks in.
                ViewerTransitionRulesSetting.AppPath = Path.Combine(dir, "Backend.dll");
                return read(new ViewerTransitionRulesSetting());
            }
            finally
            {
                // AppPath is static, so it is cleared to keep a later reader from looking into the
                // folder deleted on the next line.
                ViewerTransitionRulesSetting.AppPath = null;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Rules_are_read_with_their_triggers_highest_level_first()
        {
            var rules = WithRulesFile(Rules, s => s.GetTransitionRulesSetting());

            Assert.Equal(2, rules.Count);
            var automatic = rules[0];
            Assert.Equal(WorkflowUpdateType.Automatic, automatic.Type);
            Assert.Equal(new[] { WorkflowType.Section, WorkflowType.Sequence }, automatic.TriggerTransitions.Select(t => t.Level));
            Assert.False(automatic.TriggerTransitions[0].RequiredAllChild);
            Assert.True(automatic.TriggerTransitions[1].RequiredAllChild);
            Assert.Equal(WorkflowUpdateType.Manually, rules[1].Type);
        }

        [Fact]
        public void Available_statuses_come_from_automatic_rules_and_keep_the_own_status()
        {
            var statusRules = WithRulesFile(Rules, s => s.GetStatusRulesSetting());

            var fromNotStarted = statusRules.First(r => r.Level == WorkflowType.Document && r.Status == WorkflowStatusEnum.NotStarted);
            // The node's own status comes first, then InReview from the automatic rule; OnHold is
            // absent because its rule is manual.
            Assert.Equal(new[] { WorkflowStatusEnum.NotStarted, WorkflowStatusEnum.InReview }, fromNotStarted.AvailableStatuses);
            var fromOnHold = statusRules.First(r => r.Level == WorkflowType.Document && r.Status == WorkflowStatusEnum.OnHold);
            // From OnHold no automatic rule leads anywhere, so only the own status is listed.
            Assert.Equal(new[] { WorkflowStatusEnum.OnHold }, fromOnHold.AvailableStatuses);
        }

        [Fact]
        public void A_missing_rules_file_gives_no_rules()
        {
            // A missing file gives an empty list rather than an exception.
            Assert.Empty(WithRulesFile(null, s => s.GetTransitionRulesSetting()));
        }

        [Fact]
        public void Viewer_admin_privilege_keeps_only_defined_bits_and_module_privilege_opens_granted_modules()
        {
            // Bit 62 is no defined privilege, so purifying the mask drops it and keeps ViewerVLM.
            Assert.Equal((long)ViewerAdminPrivileges.ViewerVLM, PrivilegeHelper.PurifyVELVOVOAdminPrivilege((long)ViewerAdminPrivileges.ViewerVLM | (1L << 62)));
            Assert.True(PrivilegeHelper.LoadPrivileges(typeof(ViewerAdminPrivileges), (long)ViewerAdminPrivileges.ViewerVLM).GetPrivilege(ViewerAdminPrivileges.ViewerVLM));
            // Only the modules set true are named, in the order M1 then M3, and a null privilege
            // gives an empty list.
            Assert.Equal(new[] { "M1", "M3" }, PrivilegeHelper.GetAccessModulePrivilege(new ModulePrivilege { M1 = true, M3 = true }));
            Assert.Empty(PrivilegeHelper.GetAccessModulePrivilege(null));
        }
    }
}
