/*
 * Supplies the comment status and comment type lists as name/ID pairs, read from a custom-status
 * service. Unity fills the [Dependency] factory delegates; VELVOVOGroup, CustomStatusService and
 * IComment call their factory once and cache the result in a private field, while the two private
 * properties call their factory on every read. GetCommentStatus leaves out the "[Closed]" status
 * for new or reply comments. Both list methods do their work synchronously and hand back an
 * already completed task.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Data.Interface;
using Unity;
using System;
using System.Reflection;
using System.Collections;
using VELTATIA.TRS.API.Core.Attributes;
using Microsoft.Extensions.Localization;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Core.Business
{
    /// <summary>
    /// Handles all comment related actions for API requests
    /// </summary>
    public class CommentBusiness
    {
        /// <summary>
        /// Key given to GetCustomStatusCollection to select the type entries; CommentManagement
        /// declares the same string, so the two must stay equal.
        /// </summary>
        public const string CommentType = "Comment Type";
        public const string CommentStatus = "Comment Status";
        /// <summary>
        /// Stays null until a read of VELVOVOGroup finds GetUserGroup injected.
        /// </summary>
        private UserGroup _isigroup = null;
        private ICustomStatus _customStatusService = null;
        [Dependency]
        public Func<TrsUser> CreateTrsUser { get; set; }
        [Dependency]
        public Func<UserGroup> GetUserGroup { get; set; }
        public UserGroup VELVOVOGroup
        {
            get
            {
                // With no factory injected this returns null and retries on the next read; once
                // set, the same instance is returned each time.
                if (_isigroup == null && this.GetUserGroup != null)
                {
                   _isigroup = this.GetUserGroup();
                }
                return _isigroup;
            }
        }

        [Dependency]
        public Func<ICustomStatus> GetCustomStatusService { get; set; }

        /// <summary>
        /// Returns null when GetCustomStatusService is not injected; the list methods below call it
        /// without a null check, so they would throw NullReferenceException.
        /// </summary>
        public ICustomStatus CustomStatusService
        {
            get
            {
                if (_customStatusService == null && this.GetCustomStatusService != null)
                {
                    _customStatusService = this.GetCustomStatusService();
                }
                return _customStatusService;
            }
        }

        [Dependency]
        public Func<UserGroup> CreateUserGroup { get; set; }
        /// <summary>
        /// Unlike VELVOVOGroup, this calls the CreateUserGroup factory again on every read, so nothing
        /// is cached.
        /// </summary>
        private UserGroup velvoVoGroup
        {
            get { return CreateUserGroup(); }
        }
        /// <summary>
        /// Invokes CreateTrsUser on each read, so an uninjected factory throws
        /// NullReferenceException here.
        /// </summary>
        private TrsUser velvoVoUser
        {
            get { return CreateTrsUser(); }
        }
        [Dependency]
        public Func<IComment> GetICommentService { get; set; }

        private IComment _icomment = null;
        protected IComment IComment
        {
            get
            {
                if (_icomment == null && this.GetICommentService != null)
                {
                    _icomment = this.GetICommentService();
                }
                return _icomment;
            }
        }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// GetCommentStatus
        /// </summary>
        public async Task<ArrayList> GetCommentStatus(string processType)
        {
            // Returned empty when processType does not name a ProcessType value.
            ArrayList statusList = new ArrayList();
            TRSProcessTypeAttribute.ProcessType tempType;
            // Enum.TryParse is case-sensitive and also accepts numeric strings, so "NewComment"
            // parses but "newcomment" does not.
            if (Enum.TryParse(processType, out tempType))
            {
                foreach (CustomStatus item in CustomStatusService.GetCustomStatusCollection(CommentBusiness.CommentStatus) as CustomStatusCollection)
                {
                    // An item is dropped only when the process type is NewComment or ReplyComment
                    // and its name is exactly "[Closed]"; for any other process type "[Closed]" is
                    // kept.
                    if ((tempType != TRSProcessTypeAttribute.ProcessType.NewComment
                        && tempType != TRSProcessTypeAttribute.ProcessType.ReplyComment) || item.Name != "[Closed]")
                    {
                        // Key is the display name, value is the status ID.
                        statusList.Add(new DictionaryEntry(item.Name, item.ID));
                    }
                }
                return await Task.FromResult(statusList); ;
            }
            return await Task.FromResult(statusList); ;
        }

        /// <summary>
        /// Gets the comment types.
        /// </summary>
        /// <returns>The comment types.</returns>
        public async Task<ArrayList> GetCommentTypes()
        {
            // The as cast yields null if the service returns another collection type, and the
            // foreach would then throw.
            CustomStatusCollection list = this.CustomStatusService.GetCustomStatusCollection(CommentType) as CustomStatusCollection;
            ArrayList arrList = new ArrayList();
            foreach (CustomStatus item in list)
            {
                arrList.Add(new DictionaryEntry(item.Name, item.ID));
            }
            return await Task.FromResult(arrList);
        }
    }
}
