/*
 * Builds the submission list for one dossier and the detail view of a single task.
 * GetSubmissionList fetches the task rows through IDossierService and cuts them down to what the
 * current user may see. It then groups them into one row per submission number and drops sequences
 * the dossier's access data marks as inaccessible. Last, it picks each row's display due date and
 * priority and tags every task with a due-state CSS class. Due-soon and escalation thresholds are
 * read from configuration on each call. GetTaskDetail resolves stored user names to display names
 * and converts dates to the user's time zone.
 */
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;
using VELTATIA.TRS.API.Viewer.Plugin.Models.SubmissionList;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    public class SubmissionListBusiness : ViewerBaseBusiness
    {
        /// <summary>
        /// Fallback number of days for the due-soon window, used when the auto-reminder config is
        /// missing or not an integer.
        /// </summary>
        private const int DueSoonXDays = 3;
        /// <summary>
        /// Fallback number of days past due before a task counts as escalated, used when the
        /// auto-escalate config is missing or not an integer.
        /// </summary>
        private const int EscalateXDays = 3;
        private readonly ApiLoginService _apiLoginService;
        private readonly ApiUserService _apiUserService;
        /// <summary>
        /// Not set by the constructor; GetUserManagementService fills it on first use and reuses it
        /// after that.
        /// </summary>
        private IUserManagementService _userManagementService;
        private readonly DossierManager _dossierManager;

        public SubmissionListBusiness(
            ApiLoginService apiLoginService,
            ApiUserService apiUserService,
            DossierManager dossierManager)
        {
            _apiLoginService = apiLoginService;
            _apiUserService = apiUserService;
            _dossierManager = dossierManager;
        }

        private IUserPrivilegesBusiness UserPrivilegesBusiness
        {
            get
            {
                // Resolves the ACL data access with a single constructor argument of false, then
                // passes that instance into the privileges business resolution below; each
                // property read resolves both again.
                var aclEntryDbAccess = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface.IAclEntryDBAccess>(new List<object> { false });
                return DIContainerAccess.Instance.Resolve<IUserPrivilegesBusiness>(new List<object> { aclEntryDbAccess });
            }
        }

        private IUserManagementService GetUserManagementService()
        {
            // Resolves the service only on the first call and caches it in the field, so later
            // calls return the same instance.
            return _userManagementService ?? (_userManagementService = DIContainerAccess.Instance.Resolve<IUserManagementService>(null));
        }

        /// <summary>
        /// Looks up the auto-reminder entry case-insensitively among the auto-assignment configs.
        /// For example, a value of "5" yields 5, while a missing entry, a null config list or a
        /// value such as "abc" yields the default of 3.
        /// </summary>
        private int GetDueSoonXDays()
        {
            var autoAssignmentBusiness = new AutoAssignmentRuleBusiness();
            var configs = autoAssignmentBusiness.GetConfigsBelongAutoAssignmentByPrefixs();
            var autoReminderConfig = configs?.FirstOrDefault(c =>
                string.Equals(c.ConfigEntry, "VELTATIA.TaskManagement.AutoReminder", StringComparison.OrdinalIgnoreCase));

            if (autoReminderConfig != null && int.TryParse(autoReminderConfig.ConfigValue, out var days))
            {
                return days;
            }

            return DueSoonXDays;
        }

        /// <summary>
        /// Same lookup as GetDueSoonXDays but for the auto-escalate due-date entry, falling back to
        /// EscalateXDays.
        /// </summary>
        private int GetEscalateXDays()
        {
            var autoAssignmentBusiness = new AutoAssignmentRuleBusiness();
            var configs = autoAssignmentBusiness.GetConfigsBelongAutoAssignmentByPrefixs();
            var autoEscalateDueDateConfig = configs?.FirstOrDefault(c =>
                string.Equals(c.ConfigEntry, "VELTATIA.TaskManagement.AutoEscalateDueDate", StringComparison.OrdinalIgnoreCase));

            if (autoEscalateDueDateConfig != null && int.TryParse(autoEscalateDueDateConfig.ConfigValue, out var days))
            {
                return days;
            }

            return EscalateXDays;
        }

        public List<SubmissionListItemModel> GetSubmissionList(long dossierKey)
        {
            // Non-positive keys return an empty list without touching the dossier service or
            // configuration.
            if (dossierKey <= 0)
            {
                return new List<SubmissionListItemModel>();
            }

            // Captured once, so every task in this call is classified against the same instant;
            // due dates are compared against it after conversion to the user's zone.
            var now = DateTime.Now;
            var dueSoonXDays = GetDueSoonXDays();
            var escalateXDays = GetEscalateXDays();

            var dossierService = DIContainerAccess.Instance.Resolve<IDossierService>(null);
            var taskRows = dossierService.GetSubmissionListTasksByDossierKey(dossierKey) ?? new List<SubmissionListTaskItem>();
            // Visibility filtering happens before grouping, so a submission whose tasks are all
            // filtered out disappears entirely. Rows with no task survive the filter and become
            // placeholder rows.
            taskRows = FilterTaskRowsByCurrentUser(taskRows);
            var dossier = dossierService.GetDossier(dossierKey);

            var rows = BuildRowsFromTaskData(taskRows, dossier);
            var dossierAcess = _dossierManager.GetDBEctdApplication(dossierKey, null, false, string.Empty);
            if (dossierAcess != null)
            {
                // Rows are matched to submissions by SequenceId, which is the grouped submission
                // number after ToDash. A sequence missing from the access data is kept, and only a
                // found submission with CanAccess false removes the row.
                rows = rows
                    .Where(row =>
                    {
                        if (dossierAcess.Submissions.TryGetValue(row.SequenceId, out var submission))
                        {
                            return submission.CanAccess;
                        }

                        return true;
                    })
                    .ToList();
            }

            foreach (var row in rows)
            {
                // The display due date prefers the earliest due date among New or Active tasks.
                // For example, active tasks due on the 5th and 8th give the 5th. With no dated
                // active task, it takes the latest dated Closed task, say the 4th out of the 2nd
                // and 4th. Otherwise it stays null.
                var activeTasks = row.Tasks
                    .Where(t => IsActiveStatus(t.Status) && t.DueDate.HasValue)
                    .ToList();

                if (activeTasks.Any())
                {
                    row.DisplayDueDate = activeTasks.Min(t => t.DueDate);
                }
                else
                {
                    row.DisplayDueDate = row.Tasks
                        .Where(t => IsClosedStatus(t.Status) && t.DueDate.HasValue)
                        .OrderByDescending(t => t.DueDate)
                        .Select(t => t.DueDate)
                        .FirstOrDefault();
                }

                // Takes the priority of the first New or Active task, then that of the first task
                // of any status. The "--" fallback applies only when the row has no tasks at all.
                row.PriorityDisplay =
                    row.Tasks.FirstOrDefault(t => IsActiveStatus(t.Status))?.Priority
                    ?? row.Tasks.FirstOrDefault()?.Priority
                    ?? "--";

                foreach (var task in row.Tasks)
                {
                    // The placeholder task keeps its "--" id; every other task gets its number and
                    // status, for example "42 Active".
                    task.DisplayId = string.Equals(task.DisplayId, "--", StringComparison.Ordinal)
                        ? task.DisplayId
                        : task.DisplayId = $"{task.TaskNumber} {task.Status}";

                    ApplyTaskStatusCss(task, now, dueSoonXDays, escalateXDays);
                }
            }

            return rows
                .Select(row =>
                {
                    // Tasks are listed newest due date first. Undated tasks sort as
                    // DateTime.MinValue, so they come last.
                    row.Tasks = row.Tasks?
                        .OrderByDescending(t => t.DueDate ?? DateTime.MinValue)
                        .ToList();
                    return row;
                })
                .ToList();
        }

        private List<SubmissionListTaskItem> FilterTaskRowsByCurrentUser(List<SubmissionListTaskItem> taskRows)
        {
            // No filtering when there is nothing to filter or no logged-in user; a null list
            // becomes an empty one.
            if (taskRows == null || taskRows.Count == 0 || CurrentUser == null)
            {
                return taskRows ?? new List<SubmissionListTaskItem>();
            }

            var currentUserId = CurrentUser.ID;
            var configKeyName = "VELTATIA.TaskManagement.Notification.NewSequenceGroup";
            // Members of the group configured under this key see every task row unfiltered.
            if (IsCurrentUserInTaskManagementViewAllGroup(currentUserId, configKeyName))
            {
                return taskRows;
            }

            var escalteToUserId = 0;
            var autoAssignmentBusiness = new AutoAssignmentRuleBusiness();
            // When this config holds a user id, that user passes the check below for every row,
            // not only for rows they escalated.
            var escalteToUserConfig = autoAssignmentBusiness.GetConfigsByKeyName("VELTATIA.TaskManagement.AutoEscalteToUser");
            if (escalteToUserConfig != null && !string.IsNullOrWhiteSpace(escalteToUserConfig.ConfigValue))
            {
                escalteToUserId = Convert.ToInt32(escalteToUserConfig.ConfigValue);
            }

            return taskRows
                .Where(row =>
                {
                    // A row is kept if it carries no real task (TaskId <= 0), or if the user is
                    // its leader, creator or escalator, or appears in its reviewer ids.
                    if (row.TaskId <= 0) return true;
                    if (row.Leader.HasValue && row.Leader.Value == currentUserId) return true;
                    if (row.Creator.HasValue && row.Creator.Value == currentUserId) return true;
                    if ((row.Escalator.HasValue && row.Escalator.Value == currentUserId) || escalteToUserId == currentUserId) return true;

                    var reviewerIds = ParseReviewerIds(row.ModuleReviewerIdsRaw);
                    return reviewerIds.Contains(currentUserId);
                })
                .ToList();
        }

        /// <summary>
        /// Returns false when the user id is non-positive or the key is blank. It also returns
        /// false when the config value is missing, non-numeric or non-positive, or when any lookup
        /// throws, so a failure leaves the caller on the filtered path.
        /// </summary>
        private bool IsCurrentUserInTaskManagementViewAllGroup(long currentUserId, string configKeyName)
        {
            if (currentUserId <= 0 || string.IsNullOrWhiteSpace(configKeyName))
            {
                return false;
            }

            try
            {
                var autoAssignmentBusiness = new AutoAssignmentRuleBusiness();
                var config = autoAssignmentBusiness.GetConfigsByKeyName(configKeyName);
                if (config == null || string.IsNullOrWhiteSpace(config.ConfigValue))
                {
                    return false;
                }

                if (!long.TryParse(config.ConfigValue, out var groupId) || groupId <= 0)
                {
                    return false;
                }

                // The service call runs through the container's ResolveFunc helper; a null result
                // becomes an empty list, and null users are skipped when matching ids.
                var groupUsers = DIContainerAccess.Instance.ResolveFunc<IUserManagementService, List<TrsVwrUser>>(
                    x => x.GetUserofGroup(groupId)) ?? new List<TrsVwrUser>();

                return groupUsers.Any(x => x != null && x.ID == currentUserId);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Each call loads the user's time zone once and reuses it for every due date in the batch.
        /// </summary>
        private System.Collections.Generic.List<SubmissionListItemModel> BuildRowsFromTaskData(
            List<SubmissionListTaskItem> taskRows,
            VELTATIA.TRS.Viewer.Entity.DossierView.Dossier dossier)
        {
            if (taskRows == null || taskRows.Count == 0)
            {
                return new List<SubmissionListItemModel>();
            }

            var currentUser = _apiLoginService.User;
            var timeZoneid = _apiUserService.GetCurrentTimeZoneUser(currentUser);

            // Groups by submission number; a null number and an empty one land in the same group,
            // and its SequenceId becomes "--".
            return taskRows
                .GroupBy(x => x.SubmissionNumber ?? string.Empty)
                .Select(g =>
                {
                // Only real tasks (TaskId > 0) become task models. Due dates are shifted from
                // server-local time into the user's zone, and a missing leader id shows as "--".
                var tasks = g
                .Where(t => t.TaskId > 0)
                .Select(t =>
                {
                    var model = new SubmissionTaskModel
                    {
                        TaskNumber = t.TaskId,
                        Status = ToDash(t.Status),
                        DueDate = t.DueDate.HasValue
                    ? DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(t.DueDate.Value, timeZoneid)
                    : t.DueDate,
                        Priority = ToDash(GetPriorityDisplay(t.Priority)),
                        Leader = ToDash(t.Leader.HasValue ? t.LeaderName : t.Leader?.ToString()),
                        ModuleReviewers = ParseModuleReviewers(t.ModuleReviewersRaw, "")
                    };
                    return model;
                })
                .ToList();

                    // A submission with no real task still gets one placeholder task. That gives
                    // the later due-date, priority and display-id steps something to work on and
                    // lets the page show the submission.
                    if (!tasks.Any())
                    {
                        tasks.Add(new SubmissionTaskModel
                        {
                            TaskNumber = 0,
                            Status = "--",
                            DueDate = null,
                            Priority = "--",
                            Leader = "--",
                            ModuleReviewers = new List<string> { "--" },
                            DisplayId = "--",
                            IndicatorType = "new",
                            IndicatorColor = string.Empty,
                            IndicatorTooltip = string.Empty
                        });
                    }

                    // Row-level fields come from the group's first task row, apart from
                    // Validation, which takes the first non-blank status, and IsDelete, which is
                    // set if any row in the group is flagged.
                    var model = new SubmissionListItemModel
                    {
                        DossierKey = g.First().DossierKey,
                        DossierName = ToDash(dossier?.Name),
                        DossierType = g.First().DossierType,
                        ArchivePath = ToDash(dossier?.RelativePath),
                        ArchivedRepository = dossier?.Repository,
                        SequenceId = ToDash(g.Key),
                        Region = ToDash(dossier?.Region),
                        Type = ToDash(dossier?.DossierType),
                        Validation = ToDash(g.Select(x => x.ValidationStatus).FirstOrDefault(x => !string.IsNullOrWhiteSpace(x))),
                        ValidationKey = g.Select(x => x.ValidationKey).FirstOrDefault(),
                        IsDelete = g.Any(x=>x.IsDelete),
                        ReviewStatus = g.FirstOrDefault().WorkflowStatus > 0? g.FirstOrDefault().WorkflowStatus.ToString() : WorkflowStatusEnum.None.ToString(),
                        Leader = ToDash(g.First().Leader.HasValue ? g.First().LeaderName : g.First().Leader?.ToString()),
                        ModuleReviewers = tasks
                    .SelectMany(x => x.ModuleReviewers ?? new List<string>())
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .DefaultIfEmpty("--")
                    .ToList(),
                        Tasks = tasks
                    };

                    return model;
                })
                .ToList();
        }

        /// <summary>
        /// Maps numeric priority to a label: 1 or below (including 0 and negatives) is High, 2 is
        /// Normal, 3 and above is Low, and null is "--".
        /// </summary>
        private static string GetPriorityDisplay(int? priority)
        {
            if (!priority.HasValue)
            {
                return "--";
            }

            if (priority.Value <= 1)
            {
                return "High";
            }

            if (priority.Value == 2)
            {
                return "Normal";
            }

            return "Low";
        }

        private static string ToDash(string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            return "--";
        }

        /// <summary>
        /// Splits on semicolons, trims, and removes blanks and case-insensitive duplicates, keeping
        /// the first spelling. For example, "Ann; ann ;Bob" gives ["Ann", "Bob"]. If nothing
        /// survives, the result is the fallback name passed through ToDash.
        /// </summary>
        private static List<string> ParseModuleReviewers(string moduleReviewersRaw, string fallbackLeaderName)
        {
            if (!string.IsNullOrWhiteSpace(moduleReviewersRaw))
            {
                var parsed = moduleReviewersRaw
                    .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.Trim())
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();

                if (parsed.Any())
                {
                    return parsed;
                }
            }

            return new List<string> { ToDash(fallbackLeaderName) };
        }

        /// <summary>
        /// Splits on commas and keeps only entries that parse to positive longs. For example, "12,
        /// x,7,,0" gives {12, 7}, and blank input gives an empty set.
        /// </summary>
        private static HashSet<long> ParseReviewerIds(string moduleReviewerIdsRaw)
        {
            if (string.IsNullOrWhiteSpace(moduleReviewerIdsRaw))
            {
                return new HashSet<long>();
            }

            return moduleReviewerIdsRaw
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x =>
                {
                    long.TryParse(x.Trim(), out var id);
                    return id;
                })
                .Where(x => x > 0)
                .ToHashSet();
        }

        private static bool IsActiveStatus(string status)
        {
            return string.Equals(status, "New", StringComparison.OrdinalIgnoreCase) || string.Equals(status, "Active", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsClosedStatus(string status)
        {
            return string.Equals(status, "Closed", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the task is more than escalatedXDays past due and not Closed. With X = 3, a
        /// task due 4 days ago is escalated, while one due exactly 3.0 days ago is not and falls
        /// through to overdue. Any non-Closed status qualifies, not only New or Active.
        /// </summary>
        private static bool IsEscalated(SubmissionTaskModel task, DateTime now, int escalatedXDays)
        {
            if (!task.DueDate.HasValue || IsClosedStatus(task.Status))
            {
                return false;
            }

            return (now - task.DueDate.Value).TotalDays > escalatedXDays;
        }

        /// <summary>
        /// Any dated, non-Closed task whose due date has passed counts as overdue, however
        /// recently.
        /// </summary>
        private static bool IsOverdue(SubmissionTaskModel task, DateTime now)
        {
            if (task.DueDate.HasValue && task.DueDate.Value < now)
            {
                return !IsClosedStatus(task.Status);
            }

            return false;
        }

        /// <summary>
        /// True for non-Closed tasks due between now and dueSoonXDays ahead, both ends included.
        /// With X = 3, a task due in 2.5 days is due soon and one due in 3.1 days is not.
        /// </summary>
        private static bool IsDueSoon(SubmissionTaskModel task, DateTime now, int dueSoonXDays)
        {
            if (!task.DueDate.HasValue || IsClosedStatus(task.Status))
            {
                return false;
            }

            var remainingDays = task.DueDate.Value - now;
            return remainingDays.TotalDays >= 0 && remainingDays.TotalDays <= dueSoonXDays;
        }

        /// <summary>
        /// Checks run from most to least severe, so an escalated task is never tagged overdue. When
        /// no check matches, TaskIconDisplay is left as it was, which covers Closed tasks, undated
        /// tasks and the placeholder.
        /// </summary>
        private static void ApplyTaskStatusCss(SubmissionTaskModel task, DateTime now, int dueSoonXDays, int escalatedXDays)
        {
            if (IsEscalated(task, now, escalatedXDays))
            {
                task.TaskIconDisplay = "task-escalated";
                return;
            }

            if (IsOverdue(task, now))
            {
                task.TaskIconDisplay = "task-overdue";
                return;
            }

            if (IsDueSoon(task, now, dueSoonXDays))
            {
                task.TaskIconDisplay = "task-duesoon";
            }
        }

        public TaskDetail GetTaskDetail(long taskId)
        {

            var currentUser = _apiLoginService.User;
            var timeZoneid = _apiUserService.GetCurrentTimeZoneUser(currentUser);
            var currentUsersFormat = _apiUserService.GetUserDateTimeFormat(currentUser, null);

            var dossierService = DIContainerAccess.Instance.Resolve<IDossierService>(null);
            // When the service finds no detail for the id, an empty TaskDetail is returned and no
            // name lookups or date conversions happen.
            var result = dossierService.GetSubmissionTaskDetailByTaskId(taskId);
            if (result == null)
            {
                return new TaskDetail();
            }

            var taskCreatorDisplayName = ResolveUserDisplayName(result.TaskCreator);
            var updatedByDisplayName = ResolveUserDisplayName(result.UpdatedBy);

            // Creator and updater are shown as display names, and creation and update times are
            // shifted from server-local time to the user's time zone.
            return new TaskDetail
            {
                DossierName = result.DossierName,
                SubmissionNumber = result.SubmissionNumber,
                TaskCreator = taskCreatorDisplayName,
                UpdatedBy = updatedByDisplayName,
                CreatedDate = (DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(result.CreatedDate, timeZoneid)),
                LastUpdated = (DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(result.LastUpdated, timeZoneid)),
                RelatedTasks = result.RelatedTasks,
                RFILinks = result.RFILinks,
            };
        }

        /// <summary>
        /// Loads the full user list on every call and matches the login name case-insensitively. On
        /// blank input, no match or any exception it returns the name it was given, so a display
        /// failure never breaks the detail call.
        /// </summary>
        private string ResolveUserDisplayName(string userName)
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                return userName;
            }

            try
            {
                var users = GetUserManagementService().GetAllUser(false) ?? new List<TrsVwrUser>();
                var user = users.FirstOrDefault(item => string.Equals(item?.Name, userName, StringComparison.OrdinalIgnoreCase));
                if (user == null)
                {
                    return userName;
                }

                return GetUserDisplayName(user) ?? userName;
            }
            catch
            {
                return userName;
            }
        }

        /// <summary>
        /// Joins the trimmed first name, middle initial and last name, skipping blank parts; for
        /// example "Ann", "", "Lee" gives "Ann Lee". If all three are blank, it returns the trimmed
        /// login name, which may be null.
        /// </summary>
        private static string GetUserDisplayName(TrsVwrUser user)
        {
            var firstName = user?.FirstName?.Trim() ?? string.Empty;
            var middleInitial = user?.MiddleInitial?.Trim() ?? string.Empty;
            var lastName = user?.LastName?.Trim() ?? string.Empty;

            var composedName = string.Join(" ", new[] { firstName, middleInitial, lastName }
                .Where(value => !string.IsNullOrWhiteSpace(value)));

            if (!string.IsNullOrWhiteSpace(composedName))
            {
                return composedName.Trim();
            }

            return user?.Name?.Trim();
        }
    }
}
