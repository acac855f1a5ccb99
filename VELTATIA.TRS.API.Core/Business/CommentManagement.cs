/*
 * Manages the comment type and comment status entries of the custom-status store: listing them,
 * adding, renaming and deleting them, and checking whether one is a system entry or in use. Public
 * methods return an anonymous object with success and a localized message, except IsTypeSystem and
 * IsStatusSystem, which return a bool. Every call invokes the injected factories afresh; the
 * object from CustomStatusService() serves both as a blank record to fill and insert and as the
 * gateway for lookups. Each successful write is followed by an audit entry carrying the logged-in
 * user's ID. The in-use checks scan the comment list returned for the current user. All work is
 * synchronous and results are wrapped with Task.FromResult.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using log4net;
using log4net.Config;
using Microsoft.Extensions.Localization;
using Unity;

namespace VELTATIA.TRS.API.Core.Business
{
    public class CommentManagement
    {
        /// <summary>
        /// Must equal CommentBusiness.CommentType so both classes read the same entries.
        /// </summary>
        public const string CommentType = "Comment Type";
        public const string CommentStatus = "Comment Status";

        /// <summary>
        /// SaveType and SaveStatus fill in the object this factory returns and insert it as a new
        /// entry.
        /// </summary>
        [Dependency]
        public Func<ICustomStatus> CustomStatusService { get; set; }
        [Dependency]
        public Func<IComment> CommentService { get; set; }
        
        [Dependency]
        public Func<IServiceHelper> ServiceHelper { get; set; }
        /// <summary>
        /// Gets the type list.
        /// </summary>
        /// <returns>The type list.</returns>
        public async Task<CustomStatusCollection> GetTypeList()
        {
            // Yields null if the collection returned is not a CustomStatusCollection.
            return await Task.FromResult(CustomStatusService().GetCustomStatusCollection(CommentType) as CustomStatusCollection);
        }

        /// <summary>
        /// Gets the status list.
        /// </summary>
        /// <returns>The status list.</returns>
        public async Task<CustomStatusCollection> GetStatusList()
        {
            return await Task.FromResult(CustomStatusService().GetCustomStatusCollection(CommentStatus) as CustomStatusCollection);
        }

        /// <summary>
        /// Gets the comment list.
        /// </summary>
        /// <returns>The comment list.</returns>
        public async Task<List<TrsCommentModel>> GetCommentList()
        {
            // Loads the comments for the current login user; the as cast gives null for any other
            // collection type, which makes the loop throw.
            CommentCollection col = CommentService().GetCommentList(ServiceHelper().LoginService.User, true, false) as CommentCollection;
            List<TrsCommentModel> commentList = new List<TrsCommentModel>();
            TrsCommentModel commentData = null;
            foreach(object obj in col)
            {
                // Each element goes through an as cast, so an element that is not an IComment
                // reaches the constructor as null.
                commentData = new TrsCommentModel(obj as IComment);
                if(commentData != null)
                {
                    commentList.Add(commentData);
                }
            }
            return await Task.FromResult(commentList);
        }

        //Checks if the comment contain restricted character
        private bool IsValid(string title)
        {
            // Only the apostrophe is rejected: "Don't" fails while "Note: x" passes. A null title
            // makes Regex.Match throw ArgumentNullException.
            Regex colonRegex = new Regex(@"[']");
            bool isValidTitle = !(colonRegex.Match(title).Success);
            return isValidTitle;
        }

        /// <summary>
        /// Saves the type.
        /// </summary>
        /// <returns><c>true</c>, if type was saved, <c>false</c> otherwise.</returns>
        /// <param name="typeName">Type name.</param>
        public async Task<object> SaveType(string typeName, IStringLocalizer localizer)
        {
            // IsValid runs first, so a null name throws rather than returning a message. A
            // whitespace-only name gets the same InvalidCharacter message. The name is stored
            // untrimmed, so " Bug " keeps its spaces.
            if (!IsValid(typeName) || String.IsNullOrEmpty(typeName.Trim()))
            {
                return await Task.FromResult(new { success = false, message = localizer["CommentManagement.InvalidCharacter"].Value });
            }

            ICustomStatus status = CustomStatusService();
            status.Name = typeName;
            status.StatusType = CommentType;
            // With "Bug" already stored as a type, saving "Bug" returns EntryExisted and nothing
            // is inserted or audited.
            if (status.StatusExists(status.Name, status.StatusType))
            {
                return await Task.FromResult(new { success = false, message = localizer["CommentManagement.EntryExisted"].Value });
            }

            // Entries added here are non-system, which is what IsTypeSystem later reports as
            // false.
            status.IsSystem = false;
            // The audit follows the insert, so if InsertDb throws, the exception propagates and no
            // audit entry is written.
            status.InsertDb();

            // audit
            ServiceHelper().AuditTrailService.Audit(new TrsHistory(ServiceHelper().LoginService.User.ID, 7, "AuditTrail.Comment.TypeAdded.1", status.Name));
            return await Task.FromResult(new { success = true, message = localizer["CommentManagement.SaveType.Success"].Value });
        }


        /// <summary>
        /// Saves the status.
        /// </summary>
        /// <returns><c>true</c>, if status was saved, <c>false</c> otherwise.</returns>
        /// <param name="statusName">Status name.</param>
        public async Task<object> SaveStatus(string statusName, IStringLocalizer localizer)
        {
            // Same validation, duplicate check, insert and audit order as SaveType, keyed by
            // CommentStatus.
            if (!IsValid(statusName) || String.IsNullOrEmpty(statusName.Trim()))
            {
                return await Task.FromResult(new { success = false, message = localizer["CommentManagement.InvalidCharacter"].Value });
            }

            ICustomStatus status = CustomStatusService();
            status.Name = statusName;
            status.StatusType = CommentStatus;
            // Duplicate check by name within the status entries only; a type with the same name
            // does not block it.
            if (status.StatusExists(status.Name, status.StatusType))
            {
                return await Task.FromResult(new { success = false, message = localizer["CommentManagement.EntryExisted"].Value });
            }

            // Marks the status as user-added, which IsStatusSystem reads.
            status.IsSystem = false;
            status.InsertDb();

            // audit
            ServiceHelper().AuditTrailService.Audit(new TrsHistory(ServiceHelper().LoginService.User.ID, 7, "AuditTrail.Comment.StatusAdded.1", status.Name));
            return await Task.FromResult(new { success = true, message = localizer["CommentManagement.SaveStatus.Success"].Value });
        }


        /// <summary>
        /// Deletes the type.
        /// </summary>
        /// <returns><c>true</c>, if type was deleted, <c>false</c> otherwise.</returns>
        /// <param name="typeName">Type name.</param>
        public async Task<object> DeleteType(string typeName, IStringLocalizer localizer)
        {
            // This object only carries the name for comparison; the delete acts on the matching
            // element of the list.
            ICustomStatus status = CustomStatusService();
            status.Name = typeName;
            CustomStatusCollection list = CustomStatusService().GetCustomStatusCollection(CommentType) as CustomStatusCollection;
            foreach (ICustomStatus c in list)
            {
                // Exact, case-sensitive match; the first match is deleted and the method returns,
                // so any later entry with the same name stays.
                if (c.Name == status.Name)
                {
                    // Neither usage nor the system flag is checked here; IsTypeUsed and
                    // IsTypeSystem are separate calls.
                    c.DeleteDb();
                    // audit
                    ServiceHelper().AuditTrailService.Audit(new TrsHistory(ServiceHelper().LoginService.User.ID, 7, "AuditTrail.Comment.TypeDeleted.1", status.Name));
                    return await Task.FromResult(new { success = true, message = localizer["CommentManagement.DeleteType.Success"].Value });
                }
            }
            // Reached when no type has that exact name, including on an empty list.
            return await Task.FromResult(new { success = false, message = localizer["CommentManagement.TypeNotFound"].Value });
        }

        /// <summary>
        /// Determines if the type selected is being used.
        /// </summary>
        /// <returns><c>true</c>, if type used was yed, <c>false</c> otherwise.</returns>
        /// <param name="typeName">Type name.</param>
        public async Task<object> IsTypeUsed(string typeName, IStringLocalizer localizer)
        {
            // success is true only when the type exists and a comment uses it; an unknown or
            // unused type gives success false with no message.
            CustomStatusCollection list = CustomStatusService().GetCustomStatusCollection(CommentType) as CustomStatusCollection;
            foreach (ICustomStatus c in list)
            {
                // The short-circuit means the comment list is loaded only for the entry whose name
                // matches.
                if (c.Name == typeName && CommentTypeUsed(typeName))
                {
                    return await Task.FromResult(new { success = true, message = string.Format(localizer["CommentManagement.TypeUsed"].Value, typeName)});
                }
            }
            return await Task.FromResult(new { success = false });
        }

        /// <summary>
        /// Function accepts selected type and returns True if the type selected is system type
        /// </summary>
        /// <param name="typeName">Type Name</param>
        /// <returns>True if it is a system type, else false</returns>
        public async Task<bool> IsTypeSystem(string typeName)
        {
            // A name with no matching type, where GetCustomStatus returns null, counts as not
            // system.
            ICustomStatus status = CustomStatusService().GetCustomStatus(typeName, CommentType);
            if(status != null && status.IsSystem)
            {
                return await Task.FromResult(true);
            }
            return await Task.FromResult(false);
        }

        /// <summary>
        /// Function accepts selected type and returns True if the status selected is system status
        /// </summary>
        /// <param name="statusName">Status Name</param>
        /// <returns>True if it is a system status, else false</returns>
        public async Task<bool> IsStatusSystem(string statusName)
        {
            // Same lookup as IsTypeSystem, keyed by CommentStatus.
            ICustomStatus status = CustomStatusService().GetCustomStatus(statusName, CommentStatus);
            if (status != null && status.IsSystem)
            {
                return await Task.FromResult(true);
            }
            return await Task.FromResult(false);
        }

        /// <summary>
        /// Determines if the status selected is being used.
        /// </summary>
        /// <returns><c>true</c>, if status used was yed, <c>false</c> otherwise.</returns>
        /// <param name="statusName">Status name.</param>
        public async Task<object> IsStatusUsed(string statusName,IStringLocalizer localizer)
        {
            CustomStatusCollection list = CustomStatusService().GetCustomStatusCollection(CommentStatus) as CustomStatusCollection;
            foreach (ICustomStatus c in list)
            {
                // Short-circuit keeps CommentStatusUsed, which loads every comment, from running
                // for non-matching entries.
                if (c.Name == statusName && CommentStatusUsed(statusName))
                {
                    return await Task.FromResult(new { success = true, message = string.Format(localizer["CommentManagement.StatusUsed"].Value, statusName)});
                }
            }
            return await Task.FromResult(new { success = false });
        }

        /// <summary>
        /// Updates the type.
        /// </summary>
        /// <returns><c>true</c>, if type was updated, <c>false</c> otherwise.</returns>
        /// <param name="oldTypeName">Old type name.</param>
        /// <param name="newTypeName">New type name.</param>
        public async Task<object> UpdateType(string oldTypeName, string newTypeName , IStringLocalizer localizer)
        {
            // Only the new name is checked for an apostrophe; the old name is only checked for
            // being blank, and a null in either throws.
            if (!IsValid(newTypeName) || String.IsNullOrEmpty(oldTypeName.Trim()) || String.IsNullOrEmpty(newTypeName.Trim()))
            {
                return await Task.FromResult(new { success = false, message = localizer["CommentManagement.InvalidCharacter"].Value });
            }
            // sec is used only to call StatusExists; the name set on it is not what is checked,
            // since d.Name is passed in.
            ICustomStatus sec = CustomStatusService();
            sec.Name = newTypeName;
            CustomStatusCollection list = CustomStatusService().GetCustomStatusCollection(CommentType) as CustomStatusCollection;
            foreach (ICustomStatus d in list)
            {
                if (d.Name == oldTypeName)
                {
                    // The name is changed in memory before the duplicate check; when EntryExisted
                    // is returned, UpdateDb is skipped, so the rename is not saved.
                    d.Name = newTypeName;
                    if (sec.StatusExists(d.Name, CommentType))
                    {
                        return await Task.FromResult(new { success = false, message = localizer["CommentManagement.EntryExisted"].Value });
                    }
                    else
                    {
                        // Saves the new name; the audit records the old name and the new one.
                        d.UpdateDb();
                        // audit
                        ServiceHelper().AuditTrailService.Audit(new TrsHistory(ServiceHelper().LoginService.User.ID, 7, "AuditTrail.Comment.TypeModified.2", oldTypeName, d.Name));
                        return await Task.FromResult(new { success = true, message = localizer["CommentManagement.ModifyType.Success"].Value });
                    }
                }
            }
            // Reached when no type has exactly the old name.
            return await Task.FromResult(new { success = false, message = localizer["CommentManagement.TypeNotFound"].Value });
        }

        /// <summary>
        /// Updates the status.
        /// </summary>
        /// <returns><c>true</c>, if status was updated, <c>false</c> otherwise.</returns>
        /// <param name="oldStatusName">Old status name.</param>
        /// <param name="newStatusName">New status name.</param>
        public async Task<object> UpdateStatus(string oldStatusName, string newStatusName, IStringLocalizer localizer)
        {
            // Same validation rules as UpdateType, applied to status names.
            if (!IsValid(newStatusName) || String.IsNullOrEmpty(oldStatusName.Trim()) || String.IsNullOrEmpty(newStatusName.Trim()))
            {
                return await Task.FromResult(new { success = false, message = localizer["CommentManagement.InvalidCharacter"].Value });
            }
            ICustomStatus sec = CustomStatusService();
            sec.Name = newStatusName;
            CustomStatusCollection list = CustomStatusService().GetCustomStatusCollection(CommentStatus) as CustomStatusCollection;
            foreach (ICustomStatus d in list)
            {
                if (d.Name == oldStatusName)
                {
                    // Changed before the check, as in UpdateType; it is saved only on the UpdateDb
                    // path.
                    d.Name = newStatusName;
                    if (sec.StatusExists(d.Name, CommentStatus))
                    {
                        return await Task.FromResult(new { success = false, message = localizer["CommentManagement.EntryExisted"].Value });
                    }
                    // Persists the rename, then audits old and new names.
                    d.UpdateDb();
                    // audit
                    ServiceHelper().AuditTrailService.Audit(new TrsHistory(ServiceHelper().LoginService.User.ID, 7, "AuditTrail.Comment.StatusModified.2", oldStatusName, d.Name));
                    return await Task.FromResult(new { success = true, message = localizer["CommentManagement.ModifyStatus.Success"].Value });
                }
            }
            // No status has exactly the old name.
            return await Task.FromResult(new { success = false, message = localizer["CommentManagement.StatusNotFound"].Value });
        }


        /// <summary>
        /// Determines if the comment type has been used.
        /// </summary>
        /// <returns><c>true</c>, if type used was yed, <c>false</c> otherwise.</returns>
        /// <param name="type">Type.</param>
        private bool CommentTypeUsed(string type)
        {
            // Called only from IsTypeUsed after the name matched a listed entry; the match is by
            // ID, and the first comment using it returns true.
            ICustomStatus status = CustomStatusService().GetCustomStatus(type, CommentType);
            CommentCollection col = CommentService().GetCommentList(ServiceHelper().LoginService.User, true, false) as CommentCollection;
            foreach(IComment comment in col)
            {
                if (comment.Type == status.ID)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Determines if the comment status is used.
        /// </summary>
        /// <returns><c>true</c>, if status used was yed, <c>false</c> otherwise.</returns>
        /// <param name="status">Status.</param>
        private bool CommentStatusUsed(string status)
        {
            // Same scan as CommentTypeUsed, comparing each comment's Status with the status ID.
            ICustomStatus cStatus = CustomStatusService().GetCustomStatus(status, CommentStatus);
            CommentCollection col = CommentService().GetCommentList(ServiceHelper().LoginService.User, true, false) as CommentCollection;
            foreach (IComment comment in col)
            {
                if (comment.Status == cStatus.ID)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes the status.
        /// </summary>
        /// <returns><c>true</c>, if status was deleted, <c>false</c> otherwise.</returns>
        /// <param name="statusName">Status name.</param>
        public async Task<object> DeleteStatus(string statusName, IStringLocalizer localizer)
        {
            // Mirrors DeleteType for statuses: first exact name match is deleted and audited, with
            // no usage or system check.
            ICustomStatus status = CustomStatusService();
            status.Name = statusName;
            CustomStatusCollection list = CustomStatusService().GetCustomStatusCollection(CommentStatus) as CustomStatusCollection;
            foreach (ICustomStatus c in list)
            {
                if (c.Name == status.Name)
                {
                    // Removes only this entry; comments that still refer to its ID are not touched
                    // here.
                    c.DeleteDb();
                    // audit
                    ServiceHelper().AuditTrailService.Audit(new TrsHistory(ServiceHelper().LoginService.User.ID, 7, "AuditTrail.Comment.StatusDeleted.1", status.Name));
                    return await Task.FromResult(new { success = true, message = localizer["CommentManagement.DeleteStatus.Success"].Value });
                }
            }
            // No status has that exact name.
            return await Task.FromResult(new { success = false, message = localizer["CommentManagement.StatusNotFound"].Value });
        }
    }
}
