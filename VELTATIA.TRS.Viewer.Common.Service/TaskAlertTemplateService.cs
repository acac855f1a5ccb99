using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Viewer.Configuration;

namespace VELTATIA.TRS.Viewer.Common.Service
{
    /// <summary>
    /// Renders task alert messages. A template is the viewer setting "TaskAlertTemplate.&lt;name&gt;"
    /// or, when not set, the built-in text of that name; "{Property}" placeholders take the value
    /// of the context property of that name (empty when null), and an unknown placeholder stays
    /// as written.
    /// </summary>
    public sealed class TaskAlertTemplateService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly Lazy<TaskAlertTemplateService> _instance = new Lazy<TaskAlertTemplateService>(() => new TaskAlertTemplateService());
        private static readonly Regex Placeholder = new Regex(@"\{(\w+)\}", RegexOptions.Compiled);

        private static readonly Dictionary<string, string> BuiltIn = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["noti-close"] = "Task {TaskId} \"{TaskTitle}\" of dossier {DossierName}, sequence {SequenceId}, is {TaskStatus}. Module {ModuleName}: {ModuleStatus} (due {ModuleDueDate}). Task due {DueDate}. Updated by {UpdatedBy}.",
            ["noti-new-submission-dossier"] = "{NewSubmissionCount} new submission(s) in dossier {DossierName}:\n{SequenceList}\n{DossierUrl}"
        };

        private TaskAlertTemplateService()
        {
        }

        public static TaskAlertTemplateService Instance => _instance.Value;

        public string Render(string templateName, TaskAlertTemplateContext context)
        {
            var template = ViewerAppSettings.GetViewerConfigValue("TaskAlertTemplate." + templateName, string.Empty);
            if (string.IsNullOrEmpty(template) && !BuiltIn.TryGetValue(templateName, out template))
            {
                Log.WarnFormat("No task alert template '{0}'", templateName);
                return string.Empty;
            }
            return Placeholder.Replace(template, match =>
            {
                var property = typeof(TaskAlertTemplateContext).GetProperty(match.Groups[1].Value);
                return property == null ? match.Value : (property.GetValue(context) as string ?? string.Empty);
            });
        }
    }
}
