/*
 * Manages the user-defined lists of comment types and comment statuses, which live in one custom
 * status store and are told apart by a category string. It also lists the logged-in user's
 * comments. Each add or rename passes the name through IsValid and a blank check, then asks
 * StatusExists for a duplicate before writing. Every successful write is followed by an
 * audit-trail record for the logged-in user. Results come back as anonymous objects carrying a
 * success or result flag and a localized message, wrapped in already-completed tasks because the
 * work itself runs synchronously.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Resources;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class CommentManagement
    {
        /// <summary>
        /// Category keys passed to the custom status service; they separate comment types from
        /// comment statuses within the same custom status store.
        /// </summary>
        public const string CommentType = "Comment Type";
        public const string CommentStatus = "Comment Status";
        private IStringLocalizer _ectdLocalizer = null;

        /// <summary>
        /// Created on first access from the injected factory for the plugin resource type and
        /// cached in _ectdLocalizer, so LocalizerFactory must be injected before any method that
        /// builds a message runs.
        /// </summary>
        public IStringLocalizer EctdLocalizer
        {
            get
            {
                if (_ectdLocalizer == null)
                {
                    _ectdLocalizer = LocalizerFactory().Create(typeof(EctdPluginResource));
                }
                return (_ectdLocalizer);
            }
        }

        /// <summary>
        /// Unity fills these factory delegates by property injection; each member invokes the
        /// delegate at the point of use rather than holding a service instance.
        /// </summary>
        [Dependency]
        public Func<ICustomStatus> CustomStatusService { get; set; }
        [Dependency]
        public Func<IComment> CommentService { get; set; }
        [Dependency]
        public Func<IServiceHelper> ServiceHelper { get; set; }
        [Dependency]
        public Func<Microsoft.Extensions.Localization.IStringLocalizerFactory> LocalizerFactory { get; set; }

        /// <summary>
        /// Returns the whole comment type list from the custom status service; the as cast yields
        /// null if the service returns a different collection type.
        /// </summary>
        public async Task<CustomStatusCollection> GetTypeList()
        {
            return await Task.FromResult(CustomStatusService().GetCustomStatusCollection(CommentType) as CustomStatusCollection);
        }

        public async Task<CustomStatusCollection> GetStatusList()
        {
            return await Task.FromResult(CustomStatusService().GetCustomStatusCollection(CommentStatus) as CustomStatusCollection);
        }

        /// <summary>
        /// Builds a CommentModel for each comment the comment service returns for the logged-in
        /// user; the two boolean flags are passed through unchanged.
        /// </summary>
        public async Task<List<CommentModel>> GetCommentList()
        {
            var comments = CommentService().GetCommentList(ServiceHelper().LoginService.User, true, false) as CommentCollection;
            var commentModelList = new List<CommentModel>();
            CommentModel commentModel = null;
            foreach (object comment in comments)
            {
                commentModel = new CommentModel(comment as IComment);
                if (commentModel != null)
                {
                    commentModelList.Add(commentModel);
                }
            }
            return await Task.FromResult(commentModelList);
        }

        /// <summary>
        /// Returns false when the name contains a single quote, e.g. "Author's note"; any other
        /// character passes. A null title makes Regex.Match throw ArgumentNullException, so callers
        /// must pass non-null strings.
        /// </summary>
        private bool IsValid(string title)
        {
            //test invalid characters (specifically single quote for now)
            var r = new Regex(@"[']");
            var m = r.Match(title);
            return !m.Success;
        }

        public async Task<object> SaveType(string typeName)
        {
            // The quote check runs before Trim. Whitespace-only input such as "   " is rejected
            // with the same invalid-character message, and a passing name is stored untrimmed.
            if (!IsValid(typeName) || string.IsNullOrEmpty(typeName.Trim()))
            {
                return await Task.FromResult(new
                {
                    success = 0,
                    message = EctdLocalizer["CommentManagement.InvalidCharacter"],
                });
            }
            // The service instance doubles as the new record. Name and StatusType are set on it
            // and checked for a duplicate, then it is inserted with IsSystem false so user entries
            // stay distinguishable from system ones.
            var customStatus = CustomStatusService();
            customStatus.Name = typeName;
            customStatus.StatusType = CommentType;
            // A duplicate name within the comment type category stops the insert before any
            // database write or audit.
            var b = customStatus.StatusExists(customStatus.Name, customStatus.StatusType);
            if (b)
            {
                return await Task.FromResult(new
                {
                    success = 0,
                    message = EctdLocalizer["CommentManagement.EntryExisted"].Value,
                });
            }
            customStatus.IsSystem = false;
            customStatus.InsertDb();
            // The audit entry is written only after InsertDb returns, with the new name as its
            // single parameter.
            ServiceHelper().AuditTrailService.Audit(new TrsHistory(ServiceHelper().LoginService.User.ID, 7, "AuditTrail.Comment.TypeAdded.1", customStatus.Name));
            return await Task.FromResult(new
            {
                success = 1,
                message = EctdLocalizer["CommentManagement.SaveType.Success"].Value,
            });
        }

        /// <summary>
        /// Same flow as SaveType but under the comment status category, with status-specific audit
        /// and success keys.
        /// </summary>
        public async Task<object> SaveStatus(string statusName)
        {
            if (!IsValid(statusName) || string.IsNullOrEmpty(statusName.Trim()))
            {
                return await Task.FromResult(new
                {
                    success = 0,
                    message = EctdLocalizer["CommentManagement.InvalidCharacter"],
                });
            }
            var customStatus = CustomStatusService();
            customStatus.Name = statusName;
            customStatus.StatusType = CommentStatus;
            var b = customStatus.StatusExists(customStatus.Name, customStatus.StatusType);
            if (b)
            {
                return await Task.FromResult(new
                {
                    success = 0,
                    message = EctdLocalizer["CommentManagement.EntryExisted"].Value,
                });
            }
            customStatus.IsSystem = false;
            customStatus.InsertDb();
            ServiceHelper().AuditTrailService.Audit(new TrsHistory(ServiceHelper().LoginService.User.ID, 7, "AuditTrail.Comment.StatusAdded.1", customStatus.Name));
            return await Task.FromResult(new
            {
                success = 1,
                message = EctdLocalizer["CommentManagement.SaveStatus.Success"].Value,
            });
        }

        /// <summary>
        /// Deletes the first type in the list whose name matches exactly (case-sensitive string
        /// equality) and returns at once. No system or usage check happens here; those are offered
        /// separately by IsTypeSystem and IsTypeUsed. An unmatched name returns success 0 with the
        /// not-found message.
        /// </summary>
        public async Task<object> DeleteType(string typeName)
        {
            var customStatus = CustomStatusService();
            customStatus.Name = typeName;
            var commentTypes = CustomStatusService().GetCustomStatusCollection(CommentType) as CustomStatusCollection;
            foreach (ICustomStatus type in commentTypes)
            {
                if (type.Name == customStatus.Name)
                {
                    type.DeleteDb();
                    ServiceHelper().AuditTrailService.Audit(new TrsHistory(ServiceHelper().LoginService.User.ID, 7, "AuditTrail.Comment.TypeDeleted.1", customStatus.Name));
                    return await Task.FromResult(new
                    {
                        success = 1,
                        message = EctdLocalizer["CommentManagement.DeleteType.Success"].Value
                    });
                }
            }
            return await Task.FromResult(new
            {
                success = 0,
                message = EctdLocalizer["CommentManagement.TypeNotFound"].Value
            });
        }

        /// <summary>
        /// Reports result 1 with a formatted message only when the name is in the type list and at
        /// least one comment references that type's ID. An unknown name or an unused type both give
        /// result 0 with no message.
        /// </summary>
        public async Task<object> IsTypeUsed(string typeName)
        {
            var commentTypes = CustomStatusService().GetCustomStatusCollection(CommentType) as CustomStatusCollection;
            foreach (ICustomStatus type in commentTypes)
            {
                if (type.Name == typeName)
                {
                    // CommentTypeUsed is reached only after the name was found in the list, so its
                    // lookup by name has a record to read the ID from.
                    if (CommentTypeUsed(typeName))
                    {
                        return await Task.FromResult(new
                        {
                            result = 1,
                            message = string.Format(EctdLocalizer["CommentManagement.TypeUsed"].Value, typeName)
                        });
                    }
                }
            }
            return await Task.FromResult(new
            {
                result = 0
            });
        }

        /// <summary>
        /// Looks up the single type by name and category; a missing record counts as not system.
        /// </summary>
        public async Task<bool> IsTypeSystem(string typeName)
        {
            var commentType = CustomStatusService().GetCustomStatus(typeName, CommentType);
            if (commentType != null && commentType.IsSystem)
            {
                return await Task.FromResult(true);
            }
            return await Task.FromResult(false);
        }

        public async Task<bool> IsStatusSystem(string statusName)
        {
            var commentStatus = CustomStatusService().GetCustomStatus(statusName, CommentStatus);
            if (commentStatus != null && commentStatus.IsSystem)
            {
                return await Task.FromResult(true);
            }
            return await Task.FromResult(false);
        }

        /// <summary>
        /// Mirrors IsTypeUsed for the status category, comparing against each comment's Status ID.
        /// </summary>
        public async Task<object> IsStatusUsed(string statusName)
        {
            var commentStatuses = CustomStatusService().GetCustomStatusCollection(CommentStatus) as CustomStatusCollection;
            foreach (ICustomStatus status in commentStatuses)
            {
                if (status.Name == statusName)
                {
                    if (CommentStatusUsed(statusName))
                    {
                        return await Task.FromResult(new
                        {
                            result = 1,
                            message = string.Format(EctdLocalizer["CommentManagement.StatusUsed"].Value, statusName)
                        });
                    }
                }
            }
            return await Task.FromResult(new
            {
                result = 0
            });
        }

        /// <summary>
        /// Only the new name is quote-checked; the old name just has to be non-blank, so an
        /// existing entry containing a quote can still be renamed. A null for either name throws
        /// before any lookup.
        /// </summary>
        public async Task<object> UpdateType(string oldTypeName, string newTypeName)
        {
            if (!IsValid(newTypeName) || string.IsNullOrEmpty(oldTypeName.Trim()) || string.IsNullOrEmpty(newTypeName.Trim()))
            {
                return await Task.FromResult(new
                {
                    success = 0,
                    message = EctdLocalizer["CommentManagement.InvalidCharacter"],
                });
            }
            var customStatus = CustomStatusService();
            customStatus.Name = newTypeName;
            var commentTypes = CustomStatusService().GetCustomStatusCollection(CommentType) as CustomStatusCollection;
            foreach (ICustomStatus type in commentTypes)
            {
                if (type.Name == oldTypeName)
                {
                    // The name is changed on the loaded object before the duplicate check, but
                    // UpdateDb runs only if no entry with the new name exists. A clash, such as
                    // renaming "Minor" to an existing "Major", leaves the stored record untouched.
                    type.Name = newTypeName;
                    var b = customStatus.StatusExists(type.Name, CommentType);
                    if (b)
                    {
                        return await Task.FromResult(new
                        {
                            success = 0,
                            message = EctdLocalizer["CommentManagement.EntryExisted"].Value,
                        });
                    }
                    type.UpdateDb();
                    // The audit records both the old and the new name, in that order.
                    ServiceHelper().AuditTrailService.Audit(new TrsHistory(ServiceHelper().LoginService.User.ID, 7, "AuditTrail.Comment.TypeModified.2", oldTypeName, type.Name));
                    return await Task.FromResult(new
                    {
                        success = 1,
                        message = EctdLocalizer["CommentManagement.ModifyType.Success"].Value
                    });
                }
            }
            return await Task.FromResult(new
            {
                success = 0,
                message = EctdLocalizer["CommentManagement.TypeNotFound"].Value
            });
        }

        /// <summary>
        /// Status counterpart of UpdateType, with the same order of rename, duplicate check, update
        /// and audit.
        /// </summary>
        public async Task<object> UpdateStatus(string oldStatusName, string newStatusName)
        {
            if (!IsValid(newStatusName) || string.IsNullOrEmpty(oldStatusName.Trim()) || string.IsNullOrEmpty(newStatusName.Trim()))
            {
                return await Task.FromResult(new
                {
                    success = 0,
                    message = EctdLocalizer["CommentManagement.InvalidCharacter"],
                });
            }
            var customStatus = CustomStatusService();
            customStatus.Name = newStatusName;
            var commentStatus = CustomStatusService().GetCustomStatusCollection(CommentStatus) as CustomStatusCollection;
            foreach (ICustomStatus status in commentStatus)
            {
                if (status.Name == oldStatusName)
                {
                    status.Name = newStatusName;
                    var b = customStatus.StatusExists(status.Name, CommentStatus);
                    if (b)
                    {
                        return await Task.FromResult(new
                        {
                            success = 0,
                            message = EctdLocalizer["CommentManagement.EntryExisted"].Value,
                        });
                    }
                    status.UpdateDb();
                    ServiceHelper().AuditTrailService.Audit(new TrsHistory(ServiceHelper().LoginService.User.ID, 7, "AuditTrail.Comment.StatusModified.2", oldStatusName, status.Name));
                    return await Task.FromResult(new
                    {
                        success = 1,
                        message = EctdLocalizer["CommentManagement.ModifyStatus.Success"].Value
                    });
                }
            }
            return await Task.FromResult(new
            {
                success = 0,
                message = EctdLocalizer["CommentManagement.StatusNotFound"].Value
            });
        }

        /// <summary>
        /// Scans every comment returned for the logged-in user and stops at the first whose Type
        /// equals the type record's ID; an empty comment list gives false.
        /// </summary>
        private bool CommentTypeUsed(string type)
        {
            var c = CustomStatusService().GetCustomStatus(type, CommentType);
            var comments = CommentService().GetCommentList(ServiceHelper().LoginService.User, true, false) as CommentCollection;
            foreach (IComment comment in comments)
            {
                if(comment.Type == c.ID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same scan as CommentTypeUsed, matched on each comment's Status field against the status
        /// record's ID.
        /// </summary>
        private bool CommentStatusUsed(string status)
        {
            var s = CustomStatusService().GetCustomStatus(status, CommentStatus);
            var comments = CommentService().GetCommentList(ServiceHelper().LoginService.User, true, false) as CommentCollection;
            foreach (IComment comment in comments)
            {
                if (comment.Status == s.ID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Status counterpart of DeleteType: the first exact name match in the status list is
        /// deleted and audited, otherwise the status-not-found message is returned.
        /// </summary>
        public async Task<object> DeleteStatus(string statusName)
        {
            var customStatus = CustomStatusService();
            customStatus.Name = statusName;
            var commentStatus = CustomStatusService().GetCustomStatusCollection(CommentStatus) as CustomStatusCollection;
            foreach (ICustomStatus status in commentStatus)
            {
                if (status.Name == customStatus.Name)
                {
                    status.DeleteDb();
                    ServiceHelper().AuditTrailService.Audit(new TrsHistory(ServiceHelper().LoginService.User.ID, 7, "AuditTrail.Comment.StatusDeleted.1", customStatus.Name));
                    return await Task.FromResult(new
                    {
                        success = 1,
                        message = EctdLocalizer["CommentManagement.DeleteStatus.Success"].Value
                    });
                }
            }
            return await Task.FromResult(new
            {
                success = 0,
                message = EctdLocalizer["CommentManagement.StatusNotFound"].Value
            });
        }
    }
}
