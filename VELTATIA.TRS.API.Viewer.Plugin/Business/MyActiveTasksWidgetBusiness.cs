/*
 * Builds the current user's list of active tasks for a dashboard widget. GetMyActiveTasks reads
 * the record limit from the widget settings, with a default of 10, and loads the user's tasks
 * through a lazily resolved dossier data access. It reads the due-soon and escalation thresholds
 * from auto-assignment configuration, each defaulting to 3. Each task is mapped to a model with
 * the user's roles and a deadline indicator, and tasks with no roles are dropped. The rest are
 * sorted by due date, with undated tasks last, then by task id descending, and cut to the limit.
 * Dispose only clears the cached data access reference.
 */
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Plugin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    public class MyActiveTasksWidgetBusiness : ViewerBaseBusiness, IDisposable
    {
        private const int DueSoonDays = 3;
        private const int EscalateXDays = 3;
        private const string WidgetName = "my-active-tasks";
        private IDossierDBAccess _dossierDBAccess;

        [Dependency]
        public Func<Dashboard> GetDashboardFunc { get; set; }

        /// <summary>
        /// Resolved on first use with the constructor argument list { false }, then reused until
        /// Dispose clears it.
        /// </summary>
        private IDossierDBAccess DossierDBAccess
        {
            get
            {
                if (_dossierDBAccess == null)
                {
                    _dossierDBAccess = DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object> { false });
                }
                return _dossierDBAccess;
            }
        }

        /// <summary>
        /// Each call creates a new AutoAssignmentRuleBusiness and reloads the configs. The entry
        /// name is matched case-insensitively, and a missing entry or a non-integer value yields 3.
        /// </summary>
        private int GetDueSoonXDays()
        {
            AutoAssignmentRuleBusiness autoAssignmentBusiness = new AutoAssignmentRuleBusiness();
            List<ConfigEntity> taskConfigs = autoAssignmentBusiness.GetConfigsBelongAutoAssignmentByPrefixs();
            ConfigEntity dueSoonConfig = taskConfigs?.FirstOrDefault(c =>
                string.Equals(c.ConfigEntry, "VELTATIA.TaskManagement.AutoReminder", StringComparison.OrdinalIgnoreCase));
            if (dueSoonConfig != null && int.TryParse(dueSoonConfig.ConfigValue, out int days))
            {
                return days;
            }
            return 3;
        }

        /// <summary>
        /// Same lookup as GetDueSoonXDays but for the escalation entry, also defaulting to 3.
        /// </summary>
        private int GetEscalateXDays()
        {
            AutoAssignmentRuleBusiness autoAssignmentBusiness = new AutoAssignmentRuleBusiness();
            List<ConfigEntity> taskConfigs = autoAssignmentBusiness.GetConfigsBelongAutoAssignmentByPrefixs();
            ConfigEntity escalateConfig = taskConfigs?.FirstOrDefault(c =>
                string.Equals(c.ConfigEntry, "VELTATIA.TaskManagement.AutoEscalateDueDate", StringComparison.OrdinalIgnoreCase));
            if (escalateConfig != null && int.TryParse(escalateConfig.ConfigValue, out int days))
            {
                return days;
            }
            return 3;
        }

        public async Task<List<MyActiveTaskWidgetModel>> GetMyActiveTasks()
        {
            // With no user or a non-positive ID, the method returns early and never touches the
            // dashboard or the database.
            if (CurrentUser == null || CurrentUser.ID <= 0)
            {
                return new List<MyActiveTaskWidgetModel>();
            }

            int maxRecords = 10;
            // The dashboard from the injected factory is disposed once settings are read. A
            // missing setting, one of another type, or Records of 0 or less keeps the limit at 10.
            using (Dashboard dashboard = GetDashboardFunc())
            {
                WidgetSettingModel[] widgetSettings = await dashboard.LoadWidgetSettings();
                if (widgetSettings != null)
                {
                    if (widgetSettings.FirstOrDefault(s => s.Name == WidgetName) is MultiRecordsWidgetSettingModel settings)
                    {
                        if (settings.Records > 0)
                        {
                            maxRecords = settings.Records;
                        }
                    }
                }
            }

            List<MyActiveTaskItem> tasks = DossierDBAccess.GetMyActiveTasksByUser(CurrentUser.ID);
            if (tasks == null)
            {
                tasks = new List<MyActiveTaskItem>();
            }

            // now is captured once so every task's indicator is measured against the same instant.
            DateTime now = DateTime.Now;
            int dueSoonXDays = GetDueSoonXDays();
            int escalateXDays = GetEscalateXDays();

            return tasks
                .Select(item => MapToWidgetModel(item, now, CurrentUser.ID, dueSoonXDays, escalateXDays))
                .Where(item => item.Roles.Any()) // Only keep widget items that produce displayable roles.
                .OrderBy(item => item.DueDate ?? DateTime.MaxValue)
                .ThenByDescending(item => item.TaskId)
                .Take(maxRecords)
                .ToList();
        }

        private static MyActiveTaskWidgetModel MapToWidgetModel(MyActiveTaskItem item, DateTime now, long currentUserId, int dueSoonXDays, int escalateXDays)
        {
            List<string> roles = BuildRoles(item, currentUserId);
            (string indicatorType, string indicatorColor, string indicatorTooltip) = BuildIndicator(item, now, dueSoonXDays, escalateXDays);

            return new MyActiveTaskWidgetModel
            {
                TaskId = item.TaskId,
                Status = item.Status,
                DisplayId = BuildDisplayId(item.TaskId, item.Status),
                DossierKey = item.DossierKey,
                DossierName = item.DossierName,
                DossierType = item.DossierType,
                ArchiveType = item.ArchiveType,
                ArchivePath = item.ArchivePath,
                SubmissionNumber = item.SubmissionNumber,
                DueDate = item.DueDate,
                Roles = roles,
                IndicatorType = indicatorType,
                IndicatorColor = indicatorColor,
                IndicatorTooltip = indicatorTooltip
            };
        }

        /// <summary>
        /// Leader, Escalation Manager and Delegator need the matching user id, while Module
        /// Reviewer depends only on the item's flag. Roles are added in a fixed order.
        /// </summary>
        private static List<string> BuildRoles(MyActiveTaskItem item, long currentUserId)
        {
            List<string> roles = new List<string>();

            if (item.LeaderId.HasValue && item.LeaderId.Value == currentUserId)
            {
                roles.Add("Leader");
            }

            if (item.IsModuleReviewer)
            {
                roles.Add("Module Reviewer");
            }

            if (item.EscalatorId.HasValue && item.EscalatorId.Value == currentUserId)
            {
                roles.Add("Escalation Manager");
            }

            if (item.DelegatorId.HasValue && item.DelegatorId.Value == currentUserId)
            {
                roles.Add("Delegator");
            }

            return roles;
        }

        /// <summary>
        /// A null DueDate formats as an empty string, so it gets no indicator. Checks run in the
        /// order escalated, overdue, due soon. For example, with both thresholds at 3, a task due 4
        /// days ago is escalated, one due 2 days ago is overdue, one due in 2 days is due soon, and
        /// one due in 5 days gets nothing.
        /// </summary>
        private static (string indicatorType, string indicatorColor, string indicatorTooltip) BuildIndicator(MyActiveTaskItem item, DateTime now, int dueSoonXDays, int escalateXDays)
        {
            if (string.IsNullOrEmpty(item.DueDate.ToString()))
            {
                return (string.Empty, string.Empty, string.Empty);
            }

            if (IsEscalated(item.DueDate!.Value, now, escalateXDays))
            {
                return ("escalated", "#9c27b0", "Task is escalated");
            }

            if (IsOverdue(item.DueDate.Value, now))
            {
                return ("overdue", "#f44336", "Task is overdue");
            }

            if (IsDueSoon(item.DueDate.Value, now, dueSoonXDays))
            {
                return ("due-soon", "#ff9800", "Task is due soon");
            }

            return (string.Empty, string.Empty, string.Empty);
        }

        private static bool IsEscalated(DateTime dueDate, DateTime now, int escalateXDays)
        {
            // The comparison is strict, so a task exactly escalateXDays past due is only overdue.
            return (now - dueDate).TotalDays > escalateXDays;
        }

        private static bool IsOverdue(DateTime dueDate, DateTime now)
        {
            return dueDate < now;
        }

        private static bool IsDueSoon(DateTime dueDate, DateTime now, int dueSoonXDays)
        {
            // Past due dates are left to IsOverdue. A due date equal to now is not overdue, and
            // its zero range makes it due soon.
            if (dueDate < now)
            {
                return false;
            }

            TimeSpan range = dueDate - now;
            return range.TotalDays >= 0 && range.TotalDays <= dueSoonXDays;
        }

        /// <summary>
        /// A task id of 0 or less shows "--", and a blank status shows the id alone. Otherwise, for
        /// example, id 42 with status "Open" gives "42 - Open".
        /// </summary>
        private static string BuildDisplayId(long taskId, string status)
        {
            if (taskId <= 0)
            {
                return "--";
            }

            if (string.IsNullOrWhiteSpace(status))
            {
                return taskId.ToString();
            }

            return $"{taskId} - {status}";
        }

        public void Dispose()
        {
            _dossierDBAccess = null;
        }
    }
}
