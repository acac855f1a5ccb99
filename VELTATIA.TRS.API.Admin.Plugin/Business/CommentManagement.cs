using Microsoft.Extensions.Localization;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using System.Text.RegularExpressions;
using Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    /// <summary>
    /// Administration logic for the two comment lookup lists, "Comment Type" and "Comment Status".
    /// Both are stored through the custom status service and told apart only by their StatusType
    /// string. Every change that succeeds writes one audit trail entry for the logged-in user.
    /// </summary>
    public class CommentManagement
    {
        /// <summary>
        /// These strings are the StatusType keys stored with each entry and used to query them
        /// back. Changing either value would hide every entry already saved under the old key.
        /// </summary>
        public const string CommentType = "Comment Type";
        public const string CommentStatus = "Comment Status";

        /// <summary>
        /// The dependency injection of custom status service.
        /// </summary>
        [Dependency]
        public Func<ICustomStatus> CustomStatusService { get; set; }

        /// <summary>
        /// The dependency injection of comment service.
        /// </summary>
        [Dependency]
        public Func<IComment> CommentService { get; set; }

        /// <summary>
        /// The dependency injection of service helper.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> ServiceHelper { get; set; }

        /// <summary>
        /// This method is for getting a list of custom status of comment type.
        /// </summary>
        /// <returns>It returns a list of StatusManagementModel.</returns>
        public async Task<List<StatusManagementModel>> GetTypeList()
        {
            // The delegate only forwards to GetAllowActionStatusManagement. Each row triggers a
            // usage lookup by ID, so the cost of building the list grows with its size.
            Func<ICustomStatus, string, int> getAllowAction = delegate (ICustomStatus statusManagementItem, string statusType)
            {
                return GetAllowActionStatusManagement(statusManagementItem, statusType);
            };

            // The work is synchronous and only wrapped in a completed task. Rows are sorted by
            // name after the allow-action value is worked out, so the order does not depend on how
            // the store returns them.
            return await Task.FromResult(
                (CustomStatusService().GetCustomStatusCollection(CommentManagement.CommentType) as CustomStatusCollection)
                .OfType<ICustomStatus>()
                .Select(a => new StatusManagementModel(a.DataModel.StatusName,
                                                        a.DataModel.CustomStatusKey,
                                                        a.DataModel.StatusName,
                                                        getAllowAction(a, CommentType)))
                .OrderBy(x => x.StatusName)
                .ToList()
            );
        }

        /// <summary>
        /// This method is for getting a list of custom status of comment status.
        /// </summary>
        /// <returns>It returns a list of StatusManagementModel.</returns>
        public async Task<List<StatusManagementModel>> GetStatusList()
        {
            Func<ICustomStatus, string, int> getAllowAction = delegate (ICustomStatus statusManagementItem, string statusType)
            {
                return GetAllowActionStatusManagement(statusManagementItem, statusType);
            };

            return await Task.FromResult(
                (CustomStatusService().GetCustomStatusCollection(CommentManagement.CommentStatus) as CustomStatusCollection)
                .OfType<ICustomStatus>()
                .Select(a => new StatusManagementModel(a.DataModel.StatusName,
                                                        a.DataModel.CustomStatusKey,
                                                        a.DataModel.StatusName,
                                                        getAllowAction(a, CommentStatus)))
                .OrderBy(x => x.StatusName)
                .ToList()
            );
        }

        /// <summary>
        /// This method is for getting a list of comment.
        /// </summary>
        /// <returns>It returns a list of TrsCommentModel.</returns>
        public async Task<List<TrsCommentModel>> GetCommentList()
        {
            // The two flags are passed to the comment service as they stand. Each item is wrapped
            // in a TrsCommentModel built from the IComment cast.
            CommentCollection dataList = CommentService().GetCommentList(ServiceHelper().LoginService.User, true, false) as CommentCollection;
            List<TrsCommentModel> dataModelList = new List<TrsCommentModel>();
            TrsCommentModel dataModel = null;
            foreach (object trsCommentCtl in dataList)
            {
                dataModel = new TrsCommentModel(trsCommentCtl as IComment);
                if (dataModel != null)
                {
                    dataModelList.Add(dataModel);
                }
            }
            return await Task.FromResult(dataModelList);
        }

        /// <summary>
        /// This method is for checking for invalid characters.
        /// </summary>
        /// <param name="title">It is the input to check.</param>
        /// <returns>It returns a boolean.</returns>
        private bool IsValid(string title)
        {
            // Only the apostrophe is rejected. Every other character, including quotes and
            // semicolons, passes this check.
            Regex regex = new Regex(@"[']");
            return !regex.Match(title).Success;
        }

        /// <summary>
        /// This method is for saving a comment type to database.
        /// </summary>
        /// <param name="typeName">It is the name of the type to be saved.</param>
        /// <returns>It returns a StatusManagementModel, 1 and a message if successful save; 0 and a message otherwise.</returns>
        public async Task<object> SaveType(string typeName, IStringLocalizer localizer)
        {
            // The apostrophe check runs on the raw text and the empty check on the trimmed text. A
            // name of only spaces is therefore refused, and it gets the same invalid-character
            // message as an apostrophe.
            if (!IsValid(typeName) || string.IsNullOrEmpty(typeName.Trim()))
            {
                return await Task.FromResult(new { Code = 0, Message = localizer["CommentManagement.InvalidCharacter"].Value });
            }

            // The factory returns a new instance that becomes the row to insert. Name and
            // StatusType must be set before StatusExists and InsertDb, which both read them.
            ICustomStatus customStatus = CustomStatusService();
            customStatus.Name = typeName;
            customStatus.StatusType = CommentType;

            if (customStatus.StatusExists(customStatus.Name, customStatus.StatusType))
            {
                return await Task.FromResult(new { Code = 0, Message = localizer["CommentManagement.EntryExisted"].Value });
            }

            // Entries created through this service are never system entries. This is what later
            // lets them be renamed and deleted.
            customStatus.IsSystem = false;

            customStatus.InsertDb();

            StatusManagementModel statusManagementModel = new StatusManagementModel();
            // ID is read after InsertDb, so the model carries the key assigned by the insert.
            // Action and AllowAction start at 0 for a newly added entry.
            statusManagementModel.Id = customStatus.ID;
            statusManagementModel.IsSystem = Convert.ToInt32(customStatus.IsSystem);
            statusManagementModel.StatusName = customStatus.Name;
            statusManagementModel.Action = 0;
            statusManagementModel.AllowAction = 0;
            statusManagementModel.StatusType = customStatus.StatusType;
            // The audit entry uses key "...TypeAdded.1" with the single argument being the new
            // name. The ".1" matches the one argument passed.
            ServiceHelper().AuditTrailService.Audit(new TrsHistory(ServiceHelper().LoginService.User.ID, (int)AuditTrailType.System, "AuditTrail.Comment.TypeAdded.1", new string[] { customStatus.Name }));
            return await Task.FromResult(new { Model = statusManagementModel, Code = 1, Message = localizer["CommentManagement.SaveType.Success"].Value });
        }

        /// <summary>
        /// This method is for saving a comment status to database.
        /// </summary>
        /// <param name="statusName">It is the name of the status to be saved.</param>
        /// <returns>It returns a StatusManagementModel, 1 and a message if successful save; 0 and a message otherwise.</returns>
        public async Task<object> SaveStatus(string statusName, IStringLocalizer localizer)
        {
            if (!IsValid(statusName) || string.IsNullOrEmpty(statusName.Trim()))
            {
                return await Task.FromResult(new { Code = 0, Message = localizer["CommentManagement.InvalidCharacter"].Value });
            }

            // Same order as SaveType: build the row, reject a duplicate within "Comment Status",
            // then insert, read the ID and audit.
            ICustomStatus customStatus = CustomStatusService();
            customStatus.Name = statusName;
            customStatus.StatusType = CommentStatus;

            if (customStatus.StatusExists(customStatus.Name, customStatus.StatusType))
            {
                return await Task.FromResult(new { Code = 0, Message = localizer["CommentManagement.EntryExisted"].Value });
            }

            customStatus.IsSystem = false;

            customStatus.InsertDb();

            StatusManagementModel statusManagementModel = new StatusManagementModel();
            statusManagementModel.Id = customStatus.ID;
            statusManagementModel.IsSystem = Convert.ToInt32(customStatus.IsSystem);
            statusManagementModel.StatusName = customStatus.Name;
            statusManagementModel.Action = 0;
            statusManagementModel.AllowAction = 0;
            statusManagementModel.StatusType = customStatus.StatusType;
            ServiceHelper().AuditTrailService.Audit(new TrsHistory(ServiceHelper().LoginService.User.ID, (int)AuditTrailType.System, "AuditTrail.Comment.StatusAdded.1", new string[] { customStatus.Name }));
            return await Task.FromResult(new { Model = statusManagementModel, Code = 1, Message = localizer["CommentManagement.SaveStatus.Success"].Value });
        }

        /// <summary>
        /// This method is for deleting a comment type from database.
        /// </summary>
        /// <param name="typeName">It is the name of the type to be removed.</param>
        /// <returns>It returns a StatusManagementModel, 1 and a message if successful remove; 0 and a message if the type is not found.</returns>
        public async Task<object> DeleteType(string typeName, IStringLocalizer localizer)
        {
            // This instance only holds the requested name for the comparison below. It is never
            // written to the database.
            ICustomStatus customStatus = CustomStatusService();
            customStatus.Name = typeName;
            CustomStatusCollection customStatusList = CustomStatusService().GetCustomStatusCollection(CommentType) as CustomStatusCollection;
            foreach (ICustomStatus item in customStatusList)
            {
                // Matching uses exact, case-sensitive string equality. Only the first entry with
                // that name is deleted, and the method returns right after.
                if (item.Name == customStatus.Name)
                {
                    // The model is filled from the in-memory item after DeleteDb. It reports the
                    // ID and name of the entry that was just removed.
                    item.DeleteDb();
                    StatusManagementModel statusManagementModel = new StatusManagementModel();
                    statusManagementModel.Id = item.ID;
                    statusManagementModel.IsSystem = Convert.ToInt32(item.IsSystem);
                    statusManagementModel.StatusName = item.Name;
                    statusManagementModel.Action = 0;
                    statusManagementModel.AllowAction = 0;
                    statusManagementModel.StatusType = item.StatusType;
                    ServiceHelper().AuditTrailService.Audit(new TrsHistory(ServiceHelper().LoginService.User.ID, (int)AuditTrailType.System, "AuditTrail.Comment.TypeDeleted.1", new string[] { customStatus.Name }));

                    return await Task.FromResult(new { Model = statusManagementModel, Code = 1, Message = localizer["CommentManagement.DeleteType.Success"].Value });
                }
            }

            // Code 0 here means no entry of this type had the given name, so nothing was deleted
            // or audited.
            return await Task.FromResult(new { Code = 0, Message = localizer["CommentManagement.TypeNotFound"].Value });
        }

        /// <summary>
        /// This method is for checking if a comment type is used.
        /// </summary>
        /// <param name="typeName">It is the name of the type to be checked.</param>
        /// <returns>It returns an object of code and message.</returns>
        public async Task<object> IsTypeUsed(string typeName, IStringLocalizer localizer)
        {
            CustomStatusCollection customStatusList = CustomStatusService().GetCustomStatusCollection(CommentType) as CustomStatusCollection;
            foreach (ICustomStatus item in customStatusList)
            {
                // The name is first confirmed to exist in the type list. A second lookup by name
                // and type then supplies the ID for the usage check.
                if (item.Name == typeName)
                {
                    ICustomStatus customStatus = CustomStatusService().GetCustomStatus(typeName, CommentType);
                    if (CommentTypeUsed(customStatus.ID))
                    {
                        // Code 1 means "in use", and the message gets the name as {0}. A name that
                        // is missing or unused falls through to Code 0 with no message.
                        return await Task.FromResult(new { Code = 1, Message = string.Format(localizer["CommentManagement.TypeUsed"].Value, typeName) });
                    }
                }
            }

            return await Task.FromResult(new { Code = 0 });
        }

        /// <summary>
        /// This method is for checking whether the comment type is a system one.
        /// </summary>
        /// <param name="typeName">It is the name of the type to be checked.</param>
        /// <returns>It returns a boolean.</returns>
        public async Task<bool> IsTypeSystem(string typeName)
        {
            ICustomStatus customStatus = CustomStatusService().GetCustomStatus(typeName, CommentType);
            // A name that is not found counts as not system.
            if (customStatus != null && customStatus.IsSystem == true)
            {
                return await Task.FromResult(true);
            }

            return await Task.FromResult(false);
        }

        /// <summary>
        /// This method is for checking whether the comment status is a system one.
        /// </summary>
        /// <param name="statusName">It is the name of the status to be checked.</param>
        /// <returns>It returns a boolean.</returns>
        public async Task<bool> IsStatusSystem(string statusName)
        {
            ICustomStatus customStatus = CustomStatusService().GetCustomStatus(statusName, CommentStatus);
            if (customStatus != null && customStatus.IsSystem == true)
            {
                return await Task.FromResult(true);
            }

            return await Task.FromResult(false);
        }

        /// <summary>
        /// This method is for checking if a comment status is used.
        /// </summary>
        /// <param name="statusName">It is the name of the status to be checked.</param>
        /// <returns>It returns an object of code and message.</returns>
        public async Task<object> IsStatusUsed(string statusName, IStringLocalizer localizer)
        {
            CustomStatusCollection customStatusList = CustomStatusService().GetCustomStatusCollection(CommentStatus) as CustomStatusCollection;
            foreach (ICustomStatus item in customStatusList)
            {
                if (item.Name == statusName)
                {
                    // Same two-step lookup as IsTypeUsed, scoped to "Comment Status".
                    ICustomStatus customStatus = CustomStatusService().GetCustomStatus(statusName, CommentStatus);
                    if (CommentStatusUsed(customStatus.ID))
                    {
                        return await Task.FromResult(new { Code = 1, Message = string.Format(localizer["CommentManagement.StatusUsed"].Value, statusName) });
                    }
                }
            }

            return await Task.FromResult(new { Code = 0 });
        }

        /// <summary>
        /// This method is for updating a comment type.
        /// </summary>
        /// <param name="oldTypeName">It is the name of the type to be updated.</param>
        /// <param name="newTypeName">It is the new name of the type.</param>
        /// <returns>It returns a code and a message.</returns>
        public async Task<object> UpdateType(string oldTypeName, string newTypeName, IStringLocalizer localizer)
        {
            // The apostrophe check applies only to the new name, because the old name only has to
            // match an existing entry. Both names must be non-blank after trimming.
            if (!IsValid(newTypeName) || string.IsNullOrEmpty(oldTypeName.Trim()) || string.IsNullOrEmpty(newTypeName.Trim()))
            {
                return await Task.FromResult(new { Code = 0, Message = localizer["CommentManagement.InvalidCharacter"].Value });
            }

            // This instance is used only to call StatusExists. Its Name is never saved.
            ICustomStatus customStatus = CustomStatusService();
            customStatus.Name = newTypeName;
            CustomStatusCollection customStatusCollection = CustomStatusService().GetCustomStatusCollection(CommentType) as CustomStatusCollection;
            foreach (ICustomStatus item in customStatusCollection)
            {
                if (item.Name == oldTypeName)
                {
                    // The new name is put on the item before the duplicate check, and the check
                    // looks for that name within the type. Renaming to the current name therefore
                    // finds the entry itself and returns EntryExisted. On that path UpdateDb is
                    // not called, so nothing is saved.
                    item.Name = newTypeName;

                    if (customStatus.StatusExists(item.Name, CommentType))
                    {
                        return await Task.FromResult(new { Code = 0, Message = localizer["CommentManagement.EntryExisted"].Value });
                    }

                    item.UpdateDb();
                    // The audit key ".2" takes two arguments: the old name, then the saved new
                    // name.
                    ServiceHelper().AuditTrailService.Audit(new TrsHistory(ServiceHelper().LoginService.User.ID, (int)AuditTrailType.System, "AuditTrail.Comment.TypeModified.2", new string[] { oldTypeName, item.Name }));

                    return await Task.FromResult(new { Code = 1, Message = localizer["CommentManagement.ModifyType.Success"].Value });
                }
            }
            // This is reached when no type has the old name. The code returned here is 1.
            return await Task.FromResult(new { Code = 1, Message = localizer["CommentManagement.TypeNotFound"].Value });
        }

        /// <summary>
        /// This method is for updating a comment status.
        /// </summary>
        /// <param name="oldStatusName">It is the name of the status to be updated.</param>
        /// <param name="newStatusName">It is the new name of the status.</param>
        /// <returns>It returns a code and a message.</returns>
        public async Task<object> UpdateStatus(string oldStatusName, string newStatusName, IStringLocalizer localizer)
        {
            // Same rules as UpdateType, applied to the "Comment Status" list.
            if (!IsValid(newStatusName) || string.IsNullOrEmpty(oldStatusName.Trim()) || string.IsNullOrEmpty(newStatusName.Trim()))
            {
                return await Task.FromResult(new { Code = 0, Message = localizer["CommentManagement.InvalidCharacter"].Value });
            }

            ICustomStatus customStatus = CustomStatusService();
            customStatus.Name = newStatusName;
            CustomStatusCollection customStatusCollection = CustomStatusService().GetCustomStatusCollection(CommentStatus) as CustomStatusCollection;
            foreach (ICustomStatus item in customStatusCollection)
            {
                if (item.Name == oldStatusName)
                {
                    // As in UpdateType, the name is changed in memory first. A duplicate,
                    // including the same name, returns before UpdateDb.
                    item.Name = newStatusName;

                    if (customStatus.StatusExists(item.Name, CommentStatus))
                    {
                        return await Task.FromResult(new { Code = 0, Message = localizer["CommentManagement.EntryExisted"].Value });
                    }

                    item.UpdateDb();
                    ServiceHelper().AuditTrailService.Audit(new TrsHistory(ServiceHelper().LoginService.User.ID, (int)AuditTrailType.System, "AuditTrail.Comment.StatusModified.2", new string[] { oldStatusName, item.Name }));

                    return await Task.FromResult(new { Code = 1, Message = localizer["CommentManagement.ModifyStatus.Success"].Value });
                }
            }
            return await Task.FromResult(new { Code = 1, Message = localizer["CommentManagement.StatusNotFound"].Value });
        }

        /// <summary>
        /// This method is for checking if a comment type is used.
        /// </summary>
        /// <param name="ID">It is the ID of the comment type to be checked.</param>
        /// <returns>It returns a boolean.</returns>
        private bool CommentTypeUsed(long ID)
        {
            // Types and statuses share one usage check by ID. Only the caller's list decides which
            // kind is meant.
            return CustomStatusService().IsCustomStatusUsed(ID);
        }

        /// <summary>
        /// This method is for checking if a comment status is used.
        /// </summary>
        /// <param name="ID">It is the ID of the comment status to be checked.</param>
        /// <returns>It returns a boolean.</returns>
        private bool CommentStatusUsed(long ID)
        {
            return CustomStatusService().IsCustomStatusUsed(ID);
        }

        /// <summary>
        /// This method is for deleting a comment status from database.
        /// </summary>
        /// <param name="statusName">It is the name of the status to be removed.</param>
        /// <returns>It returns a StatusManagementModel, 1 and a message if successful remove; 0 and a message if the status is not found.</returns>
        public async Task<object> DeleteStatus(string statusName, IStringLocalizer localizer)
        {
            ICustomStatus customStatus = CustomStatusService();
            customStatus.Name = statusName;
            CustomStatusCollection customStatusList = CustomStatusService().GetCustomStatusCollection(CommentStatus) as CustomStatusCollection;
            foreach (ICustomStatus item in customStatusList)
            {
                // Matching is exact and case-sensitive, and only the first match is deleted before
                // returning.
                if (item.Name == customStatus.Name)
                {
                    item.DeleteDb();
                    StatusManagementModel statusManagementModel = new StatusManagementModel();
                    statusManagementModel.Id = item.ID;
                    statusManagementModel.IsSystem = Convert.ToInt32(item.IsSystem);
                    statusManagementModel.StatusName = item.Name;
                    statusManagementModel.Action = 0;
                    statusManagementModel.AllowAction = 0;
                    statusManagementModel.StatusType = item.StatusType;
                    ServiceHelper().AuditTrailService.Audit(new TrsHistory(ServiceHelper().LoginService.User.ID, (int)AuditTrailType.System, "AuditTrail.Comment.StatusDeleted.1", new string[] { customStatus.Name }));

                    return await Task.FromResult(new { Model = statusManagementModel, Code = 1, Message = localizer["CommentManagement.DeleteStatus.Success"].Value });
                }
            }

            return await Task.FromResult(new { Code = 0, Message = localizer["CommentManagement.StatusNotFound"].Value });
        }

        /// <summary>
        /// This method is for getting the allow action of status management.
        /// </summary>
        /// <param name="statusManagementItem">It is the status management from db.</param>
        /// <param name="statusType">It is the type of status, comment type or comment status.</param>
        /// <returns>It returns an int.</returns>
        private int GetAllowActionStatusManagement(ICustomStatus statusManagementItem, string statusType)
        {
            // The checks run in a fixed order. System entries are Disabled even if they are in
            // use, and usage is only looked up for non-system entries.
            if (statusManagementItem.IsSystem)
            {
                return (int)StatusManagementModel.StatusManagementActions.Disabled;
            }
            else if (statusType == CommentStatus && CommentStatusUsed(statusManagementItem.ID))
            {
                // An entry that is in use gets Deletion rather than General. The statusType string
                // decides which usage helper is called.
                return (int)StatusManagementModel.StatusManagementActions.Deletion;
            }
            else if (statusType == CommentType && CommentTypeUsed(statusManagementItem.ID))
            {
                return (int)StatusManagementModel.StatusManagementActions.Deletion;
            }

            // Reached for non-system entries that are not in use, and for a statusType that
            // matches neither constant.
            return (int)StatusManagementModel.StatusManagementActions.General;
        }
    }
}
