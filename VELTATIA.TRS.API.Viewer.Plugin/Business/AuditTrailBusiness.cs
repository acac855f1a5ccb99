/*
 * Builds the audit trail views for the API: which users the caller may pick, whether the caller
 * holds the export privilege, and a page of audit records. GetUserNameList asks
 * CheckIfUserHasExportPermission first and lists every user only when it passes.
 * GetAuditTrailRecordByPaging copies the caller's paging condition and turns the action and object
 * type filter text into id lists with GetActionTypeId and GetObjectTypeId. It then moves the date
 * range into the local zone, queries the audit service, and maps the rows back to the user's zone.
 * Last it formats localized descriptions and, when asked, filters and pages them through
 * FilterByDescription. Each method finishes synchronously and wraps its result in a completed
 * task.
 */
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.API.Viewer.Plugin.Models.AuditTrailReport;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.AuditTrail.Service.Contract;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.Report;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// This class is used to call service to get audit trail results
    /// </summary>
    public class AuditTrailBusiness : ViewerBaseBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Both services are resolved once from the container in the constructor; the paging query
        /// uses them to find the signed-in API user and that user's time zone.
        /// </summary>
        private readonly VELTATIA.TRS.API.Core.Services.ApiLoginService _apiLoginService;
        private readonly VELTATIA.TRS.API.Core.Services.ApiUserService _apiUserService;

        public AuditTrailBusiness()
        {
            _apiUserService = DIContainerAccess.Instance.Resolve<ApiUserService>();
            _apiLoginService = DIContainerAccess.Instance.Resolve<ApiLoginService>();
        }

        /// <summary>
        /// Returns the users offered as audit trail choices. With the export privilege, it lists
        /// all users from the user management service, ordered by full name. Without it, the list
        /// holds a single entry built from CurrentUser.
        /// </summary>
        public async Task<List<AuditTrailUser>> GetUserNameList()
        {
            bool userHasExportPermission = await CheckIfUserHasExportPermission();
            List<AuditTrailUser> auditTrailUsers = new List<AuditTrailUser>();
            if (userHasExportPermission)
            {
                //list search all user if login user has export permission
                auditTrailUsers = DIContainerAccess.Instance.ResolveFunc<IUserManagementService, List<VELTATIA.TRS.Viewer.UserManagement.Entity.TrsVwrUser>>(e => e.GetAllUser(false))
                    .OrderBy(user => user.FullName)
                    .Select(s => new AuditTrailUser
                    {
                        ID = s.ID,
                        Name = s.FullName
                    }).ToList();
            }
            else
            {
                //list have current user only
                auditTrailUsers.Add(new AuditTrailUser
                {
                    ID = CurrentUser.ID,
                    Name = CurrentUser.Name
                });
            }
            // Nothing here awaits real work; the list is wrapped in an already completed task.
            return await Task.FromResult(auditTrailUsers);
        }

        /// <summary>
        /// Reads the viewer admin privileges stored for CurrentUser under the Viewer application
        /// and loads them into a Privileges set keyed by ViewerAdminPrivileges. It returns whether
        /// ActionT4ExporterAs is granted, and GetUserNameList relies on this to decide how many
        /// users to list.
        /// </summary>
        public async Task<bool> CheckIfUserHasExportPermission()
        {
            //check user have permission export for admin module
            return await Task.FromResult(DIContainerAccess.Instance.ResolveFunc<IUserManagementService, Common.Security.Base.Privileges>(e =>
                PrivilegeHelper.LoadPrivileges(typeof(VELTATIA.TRS.Viewer.UserManagement.Entity.ViewerAdminPrivileges), e.GetUserViewerAdminPrivileges(CurrentUser.ID, (long)Application.Viewer, true)))
                .GetPrivilege(VELTATIA.TRS.Viewer.UserManagement.Entity.ViewerAdminPrivileges.ActionT4ExporterAs));
        }

        private const string SORT_COLUMN_NAME = "SortColumnName";
        /// <summary>
        /// Sentinel ids placed in the id lists built by GetActionTypeId and GetObjectTypeId. -1
        /// stands for an is-not-empty filter. -2 stands for an is-empty filter and also for a
        /// filter that matched nothing, so the query gets -2 rather than an empty list.
        /// </summary>
        private const int FILTERTYPE_NOTISEMPTY = -1;
        private const int FILTERTYPE_ISEMPTY = -2;
        private const string DATE_TIME_FORMAT = "MM/dd/yyyy HH:mm:ss";
        private const string USER_NAME_COLUMN = "UserName";
        private const string AUDIT_DATETIME_COLUMN = "DateTime";
        private const string DATE_TIME_COLUMN = "DateTime";
        private const int OBJECT_TYPE_COLUMN_INDEX = 3;
        private const int ACTION_TYPE_COLUMN_INDEX = 2;
        /// <summary>
        /// Runs one paged audit trail query without changing the caller's condition: the type
        /// filters are rewritten into ids on a copy. The original keeps the text that the later
        /// description filter and paging read. Returns null when the service returns null.
        /// stringLocalizer turns each row's Description key into a format string for that row's
        /// parameters.
        /// </summary>
        public async Task<AuditTrailReport> GetAuditTrailRecordByPaging(AuditTrailReportPagingCondition condition, Microsoft.Extensions.Localization.IStringLocalizer stringLocalizer = null)
        {
            var user = _apiLoginService.User;
            // The zone of the signed-in API user; dates go from it to the local zone for the query
            // and back for display.
            var timeZoneid = _apiUserService.GetCurrentTimeZoneUser(user);

            var convertCondition = new AuditTrailReportPagingCondition();
            // A description filter is matched below, after the query, so the query then reads every
            // row and the filtered rows are paged there.
            convertCondition.PageSize = !string.IsNullOrEmpty(condition.FilterObjectList.FirstOrDefault(x => x.ColumnName == "Description")?.Value) ? 0 : condition.PageSize;
            convertCondition.PageIndex = condition.PageIndex;
            convertCondition.SortColumn = condition.SortColumn;
            convertCondition.SortType = condition.SortType;
            // Leading commas are dropped from the comma-joined selections, e.g. ",3,5" becomes
            // "3,5"; commas further in stay.
            convertCondition.UserName = condition.UserName.TrimStart(',');
            convertCondition.ActionType = condition.ActionType.TrimStart(',');
            convertCondition.ObjectType = condition.ObjectType.TrimStart(',');
            // The user's date text is parsed, read as a time in the user's zone, converted to the
            // local zone and formatted as "yyyy-MM-dd HH:mm:ss" for the service. DateTime.Parse
            // throws FormatException on text it cannot read.
            convertCondition.FromDate = DateTimeHelper.ConvertDateTimeFromUserZoneToLocalZone(DateTime.Parse(condition.FromDate), timeZoneid).ToString("yyyy-MM-dd HH:mm:ss");
            convertCondition.ToDate = DateTimeHelper.ConvertDateTimeFromUserZoneToLocalZone(DateTime.Parse(condition.ToDate), timeZoneid).ToString("yyyy-MM-dd HH:mm:ss");
            // New FilterObject instances are made so the id rewrites below change only the copy,
            // not the caller's filters.
            condition.FilterObjectList.ForEach(item =>
            {
                convertCondition.FilterObjectList.Add(new FilterObject() { ColumnName = item.ColumnName, DataType = item.DataType, Type = item.Type, Value = item.Value });
            });

            // Position 2 of the filter list is taken as the action type filter; its text and
            // filter type become a comma-separated list of action ids, e.g. StartWith "log"
            // matches "Login" and "Logout" and gives "0,1".
            var actionType = convertCondition.FilterObjectList[2];
            if (actionType != null)
            {
                convertCondition.FilterObjectList[2].Value = GetActionTypeId(actionType.Value, actionType.Type);
            }

            // Position 3 is taken as the object type filter and rewritten the same way, into
            // ObjectType enum values.
            var objectType = convertCondition.FilterObjectList[3];
            if (objectType != null)
            {
                convertCondition.FilterObjectList[3].Value = GetObjectTypeId(objectType.Value, objectType.Type);
            }

            // The service receives the copy with converted dates and id filters; with a
            // description filter set, its PageSize is 0.
            var listResult = DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, VELTATIA.TRS.Viewer.AuditTrail.Entity.AuditTrailReport>(e => e.GetAuditTrailRecordByPaging(convertCondition));

            VELTATIA.TRS.Viewer.AuditTrail.Entity.AuditTrailReport results = null;
            // A null service result skips all the shaping below, and the method then returns null.
            if (listResult != null)
            {
                // Each row is copied into a new entity so AuditDateTime can be shown in the user's
                // zone; a null time stays null and the other fields pass through unchanged.
                results = new VELTATIA.TRS.Viewer.AuditTrail.Entity.AuditTrailReport
                {
                    AuditTrailList = listResult.AuditTrailList
                        .Select(i => new AuditTrailEntity
                        {
                            Id = i.Id,
                            UserName = i.UserName,
                            AuditDateTime = i.AuditDateTime != null ? DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(i.AuditDateTime.Value, timeZoneid) : i.AuditDateTime,
                            ActionType = i.ActionType,
                            ObjectType = i.ObjectType,
                            Description = i.Description,
                            Parameters = i.Parameters
                        }).ToList(),
                    TotalRecord = listResult.TotalRecord
                };

                foreach (var item in results.AuditTrailList)
                {
                    // ", " inside the parameter text is first swapped for a full-width comma so
                    // that a comma split below breaks only at bare commas. For example, "a, b,c"
                    // becomes "a，b,c" and splits into "a，b" and "c".
                    if (item.Parameters != null && item.Parameters.Contains(", "))
                    {
                        item.Parameters = item.Parameters.Replace(", ", "，");
                    }
                    // "[_Spt_]" is the preferred separator; a plain comma is the fallback only
                    // when it is absent. A null Parameters is treated as empty.
                    var parameters = (item.Parameters ?? "").Split("[_Spt_]");
                    if (item.Parameters != null && !item.Parameters.Contains("[_Spt_]"))
                    {
                        parameters = item.Parameters.Split(",");
                    }
                    // Split always returns at least one element, so this branch runs for every
                    // row; a row with null Parameters formats with one empty argument.
                    if(parameters.Length > 0)
                    {
                        // The row's Description is the localizer key, and the localized text is
                        // the format string, with the split parameters as its {0}, {1} ...
                        // arguments.
                        item.Description = string.Format(stringLocalizer[item.Description], parameters);
                        // Full-width commas are turned back into ", ", restoring the text swapped
                        // above; this also changes any full-width comma that came from the
                        // localized string itself.
                        if (item.Description.Contains("，"))
                        {
                            item.Description = item.Description.Replace("，", ", ");
                        }
                    }
                }
                // The description filter is read from the caller's original list, which still
                // holds its text; only the first Description entry counts.
                var filterValue = (from FilterObject x in condition.FilterObjectList
                                   where x.ColumnName == "Description"
                                   select x.Value.ToString()).FirstOrDefault();
                var filterType = (from FilterObject x in condition.FilterObjectList
                                  where x.ColumnName == "Description"
                                  select x.Type).FirstOrDefault();

                // Description text is not filtered by the service, so matching runs here, over all
                // the rows the service returned.
                if (filterValue != null && filterValue != "")
                {
                    results = FilterByDescription(filterValue, filterType, results);
                    // The filtered list is paged with a 1-based index, e.g. PageSize 20 and
                    // PageIndex 2 skip 20 and take 20; TotalRecord now counts only filtered rows.
                    results.AuditTrailList = results.AuditTrailList.Skip(condition.PageSize * (condition.PageIndex - 1)).Take(condition.PageSize).ToList();
                }
            }
            
            // Descriptions are known only after the formatting above, so this sort orders just the
            // rows already in results, i.e. the current page. Any sort type other than "asc",
            // compared case-insensitively, sorts descending.
            if (condition.SortColumn.ToLower() == "description" && results != null && results.AuditTrailList != null)
            {
                if (condition.SortType.ToLower() == "asc")
                {
                    results.AuditTrailList = results.AuditTrailList.OrderBy(x => x.Description).ToList();
                }
                else
                {
                    results.AuditTrailList = results.AuditTrailList.OrderByDescending(x => x.Description).ToList();
                }
            }
            // Like the other methods, the result is already computed and is wrapped in a completed
            // task.
            return await Task.FromResult(results);
        }

        /// <summary>
        /// Matches rows by their formatted Description, case-insensitively through ToLower on both
        /// sides: e.g. Contains "ADD" keeps "Added user". IsSelected keeps every row, and the empty
        /// and not-empty tests use string.IsNullOrEmpty. TotalRecord is set to the number of rows
        /// kept.
        /// </summary>
        private VELTATIA.TRS.Viewer.AuditTrail.Entity.AuditTrailReport FilterByDescription(string description, FilterType filterType, VELTATIA.TRS.Viewer.AuditTrail.Entity.AuditTrailReport listResult)
        {
            VELTATIA.TRS.Viewer.AuditTrail.Entity.AuditTrailReport listSearch = new VELTATIA.TRS.Viewer.AuditTrail.Entity.AuditTrailReport();
            switch (filterType)
            {
                case FilterType.IsSelected:
                    listSearch.AuditTrailList = listResult.AuditTrailList;
                    break;
                case FilterType.Contains:
                    listSearch.AuditTrailList = listResult.AuditTrailList.Where(x => x.Description.ToLower().Contains(description.ToLower())).ToList();
                    break;
                case FilterType.IsNotLike:
                    listSearch.AuditTrailList = listResult.AuditTrailList.Where(x => !x.Description.ToLower().Contains(description.ToLower())).ToList();
                    break;
                case FilterType.StartWith:
                    listSearch.AuditTrailList = listResult.AuditTrailList.Where(x => x.Description.ToLower().StartsWith(description.ToLower())).ToList();
                    break;
                case FilterType.EndWith:
                    listSearch.AuditTrailList = listResult.AuditTrailList.Where(x => x.Description.ToLower().EndsWith(description.ToLower())).ToList();
                    break;
                case FilterType.IsEqual:
                    listSearch.AuditTrailList = listResult.AuditTrailList.Where(x => x.Description.ToLower().Equals(description.ToLower())).ToList();
                    break;
                case FilterType.IsNotEqual:
                    listSearch.AuditTrailList = listResult.AuditTrailList.Where(x => !x.Description.ToLower().Equals(description.ToLower())).ToList();
                    break;
                case FilterType.IsEmptyForText:
                    listSearch.AuditTrailList = listResult.AuditTrailList.Where(x => String.IsNullOrEmpty(x.Description)).ToList();
                    break;
                case FilterType.IsNotEmptyForText:
                    listSearch.AuditTrailList = listResult.AuditTrailList.Where(x => !String.IsNullOrEmpty(x.Description)).ToList();
                    break;
            }
            listSearch.TotalRecord = listSearch.AuditTrailList.Count();
            return listSearch;
        }

        /// <summary>
        /// this method used to get fileterType Id as string type convert
        /// </summary>
        public string GetObjectTypeId(string value, VELTATIA.TRS.Viewer.Entity.FilterType filterType)
        {
            List<int> listNumber = new List<int>();

            foreach (VELTATIA.TRS.Viewer.Entity.ObjectType myCode in Enum.GetValues(typeof(VELTATIA.TRS.Viewer.Entity.ObjectType)))
            {
                switch (filterType)
                {
                    case FilterType.Contains:
                        if (myCode.ToString().ToLower().Contains(value.ToLower()))
                        {
                            // The id sent to the query is the enum member's integer value, not its
                            // position in the enumeration.
                            listNumber.Add((int)myCode);
                        }
                        break;
                    case FilterType.IsNotLike:
                        if (!myCode.ToString().ToLower().Contains(value.ToLower()))
                        {
                            listNumber.Add((int)myCode);
                        }
                        break;
                    case FilterType.EndWith:
                        if (myCode.ToString().EndsWith(value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            listNumber.Add((int)myCode);
                        }
                        break;
                    case FilterType.StartWith:
                        if (myCode.ToString().StartsWith(value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            listNumber.Add((int)myCode);
                        }
                        break;

                    case FilterType.IsEqual:
                        if (myCode.ToString().Equals(value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            listNumber.Add((int)myCode);
                        }
                        break;
                    case FilterType.IsNotEqual:
                        if (!myCode.ToString().Equals(value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            listNumber.Add((int)myCode);
                        }
                        break;
                    case FilterType.IsNotEmptyForText:
                        listNumber.Add(FILTERTYPE_NOTISEMPTY);
                        break;
                    case FilterType.IsEmptyForText:
                        listNumber.Add(FILTERTYPE_ISEMPTY);
                        break;
                    default: break;
                }

            }
            // An empty list becomes the is-empty sentinel, so the joined string always holds at
            // least one id.
            if (listNumber.Count == 0)
            {
                listNumber.Add(FILTERTYPE_ISEMPTY);
            }
            // Ids are joined with commas, e.g. hits 2 and 5 give "2,5".
            return String.Join(",", listNumber.Select(e => e.ToString()).ToArray());
        }

        /// <summary>
        /// this method used to get fileterType Id as string type convert
        /// </summary>
        public string GetActionTypeId(string value, VELTATIA.TRS.Viewer.Entity.FilterType filterType)
        {
            List<int> listNumber = new List<int>();

            List<string> listActionType = new List<string>() { "Login", "Logout", "Open", "Unknown", "Add", "Modify", "Delete", "Enable", "Disable", "Freeze", "Unfreeze", "Download", "Export", "Send Email", "Scan for Source", "Favorite or Unfavorite", "Sent to Agency" };
            // count tracks the position of myCode and is advanced after every entry, whether it
            // matched or not.
            int count = 0;
            foreach (string myCode in listActionType)
            {
                switch (filterType)
                {
                    case FilterType.Contains:
                        if (myCode.ToLower().Contains(value.ToLower()))
                        {
                            listNumber.Add(count);
                        }
                        break;
                    case FilterType.IsNotLike:
                        if (!myCode.ToLower().Contains(value.ToLower()))
                        {
                            listNumber.Add(count);
                        }
                        break;
                    case FilterType.EndWith:
                        if (myCode.EndsWith(value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            listNumber.Add(count);
                        }
                        break;
                    case FilterType.StartWith:
                        if (myCode.StartsWith(value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            listNumber.Add(count);
                        }
                        break;

                    case FilterType.IsEqual:
                        if (myCode.Equals(value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            listNumber.Add(count);
                        }
                        break;
                    case FilterType.IsNotEqual:
                        if (!myCode.Equals(value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            listNumber.Add(count);
                        }
                        break;
                    case FilterType.IsNotEmptyForText:
                        listNumber.Add(FILTERTYPE_NOTISEMPTY);
                        break;
                    case FilterType.IsEmptyForText:
                        listNumber.Add(FILTERTYPE_ISEMPTY);
                        break;
                    default: break;
                }
                count++;
            }
            // As in GetObjectTypeId, no hits or an unhandled filter type such as IsSelected yields
            // "-2".
            if (listNumber.Count == 0)
            {
                listNumber.Add(FILTERTYPE_ISEMPTY);
            }
            return String.Join(",", listNumber.Select(e => e.ToString()).ToArray());
        }
    }
}
