/*
 * Reads workflow transition rules from a transitionRules.xml file and turns them into lists of
 * allowed target statuses for each level and status. The file is looked up next to the assembly,
 * or next to the shared static AppPath when it is set. GetTransitionRulesSetting parses each rule
 * element and, when asked, its trigger transitions. GetStatusRulesSetting calls it without
 * triggers, pairs every WorkflowType with every WorkflowStatusEnum, and keeps only Automatic
 * rules.
 */
using VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionWorkflow;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    public class ViewerTransitionRulesSetting
    {
        private static ILog _log = LogManager.GetLogger(typeof(ViewerTransitionRulesSetting));
        /// <summary>
        /// Static, so one value applies to every instance; when set it is treated as a file path,
        /// and the rules file is read from that path's directory.
        /// </summary>
        public static string AppPath = null;

        public List<TransitionStatusRule> GetStatusRulesSetting()
        {
            // Only level, statuses and type are used here, so trigger transitions are not parsed.
            var rules = GetTransitionRulesSetting(isGetTransitions: false);
            var statusRules = new List<TransitionStatusRule>();
            foreach (WorkflowType level in System.Enum.GetValues(typeof(WorkflowType)))
            {
                foreach (WorkflowStatusEnum status in System.Enum.GetValues(typeof(WorkflowStatusEnum)))
                {
                    var statusRule = new TransitionStatusRule();
                    statusRule.Level = level;
                    statusRule.Status = status;
                    statusRule.AvailableStatuses = rules
                        .Where(x => x.Type == WorkflowUpdateType.Automatic)
                        .Where(x => x.Level == level && x.FromStatus == status)
                        .Select(x => x.ToStatus)
                        .ToList();
                    // The current status is always one of the choices: an Automatic rule from
                    // status A to B yields [B], then A is added, and the pair is sorted by enum
                    // value.
                    if (!statusRule.AvailableStatuses.Any(value => value == status))
                        statusRule.AvailableStatuses.Add(status);

                    statusRule.AvailableStatuses = statusRule.AvailableStatuses.OrderBy(x => x).ToList();
                    statusRules.Add(statusRule);
                }
            }
            return statusRules;
        }

        public List<TransitionRule> GetTransitionRulesSetting(bool isGetTransitions = true)
        {
            var transitionRules = new List<TransitionRule>();
            // A missing file, a missing transitionRules or transitions element, or an attribute
            // that does not parse throws here; the error is logged and any rules added before it
            // are still returned.
            try
            {
                XDocument loaded = XDocument.Load(TypeToAppConfigFile());
                XElement rules = loaded.Root.Descendants("transitionRules").FirstOrDefault();
                rules.Descendants("rule").ToList().ForEach(rule =>
                {
                    var transition = new TransitionRule();
                    transition.Level = (WorkflowType)Enum.Parse(typeof(WorkflowType), (string)rule.Attribute("level"));
                    transition.FromStatus = (WorkflowStatusEnum)Enum.Parse(typeof(WorkflowStatusEnum), (string)rule.Attribute("fromStatus"));
                    transition.ToStatus = (WorkflowStatusEnum)Enum.Parse(typeof(WorkflowStatusEnum), (string)rule.Attribute("toStatus"));
                    transition.Type = (WorkflowUpdateType)Enum.Parse(typeof(WorkflowUpdateType), (string)rule.Attribute("type"));
                    if (isGetTransitions)
                    {
                        var triggerTransitions = new List<TriggerTransition>();
                        var transitions = rule.Descendants("transitions").FirstOrDefault();
                        foreach (var item in transitions.Elements())
                        {
                            var trigger = new TriggerTransition();
                            trigger.Level = (WorkflowType)Enum.Parse(typeof(WorkflowType), (string)item.Attribute("level"));
                            trigger.Status = (WorkflowStatusEnum)Enum.Parse(typeof(WorkflowStatusEnum), item.Value.ToString());
                            // True whenever the attribute is present, whatever its value.
                            trigger.RequiredAllChild = item.Attribute("requiredAllChild") != null;
                            triggerTransitions.Add(trigger);
                        }
                        // Triggers are ordered by the numeric value of their level, highest first.
                        transition.TriggerTransitions = triggerTransitions.OrderByDescending(x => x.Level).ToList();
                    }

                    transitionRules.Add(transition);
                });
            }
            catch (Exception ex)
            {
                _log.Error("Cannot get transition rules.", ex);
            }
            return transitionRules;
        }

        public string TypeToAppConfigFile()
        {
            // Without AppPath, the file is taken from the directory of the assembly that defines
            // this type.
            if (AppPath == null)
                return Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "transitionRules.xml");
            return Path.Combine(Path.GetDirectoryName(AppPath), "transitionRules.xml");
        }
    }
}
