/*
 * Manages access to submissions. It writes and removes ACL entries for a user on the current
 * Submission and computes each submission's effective privileges from ACL data sets. A submission
 * entry for the user or group wins, otherwise the application-level privilege applies, and a
 * user's group privileges are merged with the user's own. Helpers are injected as factories and
 * created on first use, and Dispose drops them and disposes the cached repository and privileges.
 */
namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    using System;
    using System.Data;
    using System.Collections;
    using System.Collections.Generic;
    using Unity;

    using Common.Core.Logic;
    using WCF.DB.Interface;
    using Security.Interface;
    using DB.Interface.Tables;
    using Data.Interface.Enums;

    using Data.Interface;
    using Data.Domain;
    using WCF.DB.Repository.Interface;
    using TRS.Common.Security.Base;
    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.Common.Region.Core.Base.Interface;

    public partial class ServerGrantedSubmission : IGrantedSubmission, IGrantedObject, IDisposable
    {
        /// <summary>
        /// This is created from GetDBAclEntryRepository on first use and disposed in Dispose.
        /// </summary>
        private IDBAclEntryRepository _dbAclEntryRepository;
        private IPrivileges _privileges;

        [global::Unity.Dependency]
        public Func<IDBAclEntryRepository> GetDBAclEntryRepository { get; set; }

        protected IDBAclEntryRepository DBAclEntryRepository
        {
            get
            {
                // If the factory is missing, for example after Dispose, this returns null.
                if (_dbAclEntryRepository == null && GetDBAclEntryRepository != null)
                {
                    _dbAclEntryRepository = GetDBAclEntryRepository();
                }
                return _dbAclEntryRepository;
            }
        }

        [global::Unity.Dependency]
        public Func<IGrantedSubmission> CreateServerGrantedSubmission { get; set; }

        [global::Unity.Dependency]
        public Func<IRegionalObject> CreateServerRegionalObject { get; set; }

        [global::Unity.Dependency]
        public Func<IGrantedObject> GrantedObject { get; set; }

        public IPrivileges Privileges
        {
            get
            {
                // A default Privileges object is created lazily when none was assigned through the
                // setter or the constructor.
                if (_privileges == null)
                {
                    _privileges = new Privileges();
                }
                return _privileges;
            }
            set { _privileges = value; }
        }

        [global::Unity.Dependency]
        public Func<IEctdApplication> CreateEctdApplication { get; set; }

        public ISubmission Submission { get; set; }

        public ObjectType TargetObjectType { get; set; }

        public long ProductID { get; set; }

        /// <summary>
        /// Assigning something that is not an ISubmission sets Submission to null.
        /// </summary>
        public IIdObject Object { get => Submission; set => Submission = value as ISubmission; }
        
        [global::Unity.InjectionConstructor]
        public ServerGrantedSubmission()
        {
        }


        public ServerGrantedSubmission(ISubmission submission, IPrivileges priv)
        {
            Submission = submission;
            Privileges = priv;
        }


        /// <summary>
        /// This builds a new instance from the container factory, not from this one. It returns
        /// null when the factory was not injected.
        /// </summary>
        public IGrantedSubmission CreateGrantedSubmission(ISubmission submission, IPrivileges priv)
        {
            if (CreateServerGrantedSubmission != null)
            {
                IGrantedSubmission sub = CreateServerGrantedSubmission();
                sub.Privileges = priv;
                sub.Submission = submission;
                return sub;
            }
            return null;
        }

        public void Grant(ISecurityObject user)
        {
            // The entry records the current Submission.ID, the user and the privilege flag built
            // from this object's Privileges. Submission must be set before calling.
            VelvovoAclentry entry = new VelvovoAclentry()
            {
                ProductKey = 1,
                ObjectType = Convert.ToInt32(ObjectType.Submission),
                ObjectKey = Submission.ID,
                UserKey = user.ID,
                Privilege = Privileges.GetPrivilegeFlag(typeof(AccessPrivileges))
            };
            DBAclEntryRepository.AddNew(entry);
        }

        public void Revoke(ISecurityObject user)
        {
            // Only the object type, the submission key and the user identify the entry to delete;
            // no privilege is given.
            VelvovoAclentry entry = new VelvovoAclentry()
            {
                ObjectType = Convert.ToInt32(ObjectType.Submission),
                ObjectKey = Submission.ID,
                UserKey = user.ID
            };
            DBAclEntryRepository.DeleteDbObject(entry);
        }

        public override string ToString()
        {
            if (Submission != null)
                return Submission.ToString();
            return string.Empty;
        }

        public IPrivileges GetCombinedSubmissionPrivilege(IRegionalObject regional, DataSet dsPriv, ISubmission sub, ISecurityObject user)
        {
            // Requires sub.Application to be non-null.
            return GetCombinedSubmissionPrivilege(regional, dsPriv, sub.Application.ID, sub.ID, user);
        }
        /// <summary>
        /// Starts from the user's own submission privilege. For an IUser, each group's privilege is
        /// folded in with CombinePrivilege, and a null on either side is replaced by privileges
        /// loaded from flag 0. If there are no groups, or the caller is not an IUser, the user's
        /// own result is returned and may be null.
        /// </summary>
        public IPrivileges GetCombinedSubmissionPrivilege(IRegionalObject regional, DataSet dsPriv, long appID, long subID, ISecurityObject user)
        {
            var pp = GetSubmissionPrivilege(regional, dsPriv, appID, subID, user.ID);
            if (user is IUser)
            {
                var groups = user.GetRelations(true);
                var result = pp;
                foreach (IGroup gp in groups)
                {
                    var gpriv = GetSubmissionPrivilege(regional, dsPriv, appID, subID, gp.ID);
                    result = Privileges.CombinePrivilege(typeof(AccessPrivileges), result ?? Privileges.LoadPrivileges(typeof(AccessPrivileges), (long)default), gpriv ?? Privileges.LoadPrivileges(typeof(AccessPrivileges), (long)default));
                }
                return result;
            }
            return pp;
        }
        private IPrivileges GetSubmissionPrivilege(IRegionalObject regional, DataSet dsPriv, long appID, long subID, long secu)
        {
            // This filters the first table of dsPriv to rows for this submission and security key;
            // for subID 42 and secu 7 the filter is "objecttype=<Submission value> and
            // objectkey=42 and userkey = 7".
            var pp = GrantedObject().GetGrantedPrivilege(dsPriv.Tables[0].Select(string.Format(
                    "objecttype={0} and objectkey={1} and userkey = {2}",
                    Convert.ToInt32(ObjectType.Submission),
                    subID,
                    secu)));
            // A privilege found on the submission takes precedence over the application-level
            // privilege.
            if (pp != null)
                return pp;
            // If regional is not a RegionalObject, the cast passes null.
            return (CreateEctdApplication().GetApplicationUserPrivilege(regional as RegionalObject, dsPriv, appID, secu));
        }
        /// <summary>
        /// This fetches every submission privilege row for the whole application once, so that each
        /// per-submission lookup runs against this one data set rather than the database.
        /// </summary>
        private DataSet GetAllPrivilgeDataSet(ISecurityObject secu, bool combined, IEctdApplication app)
        {
            return DBAclEntryRepository.GetSubmissionPriv(secu.ID, combined, app.ID);
        }


        public DataSet GetAllPrivilgeDataSet(ISecurityObject secu, bool combined, long appid, long subid)
        {
            return DBAclEntryRepository.GetAllPrivilgeDataSet(secu.ID, combined, appid, subid);
        }

        public DataSet GetAllPrivilgeDataSetWithoutApplication(ISecurityObject secu, bool combined)
        {
            return DBAclEntryRepository.GetAllPrivilgeDataSetWithoutApplication(secu.ID, combined);
        }

        public CollectionBase GetGrantedSubmissions(IEctdApplication app, ISecurityObject user, bool combined)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Whether the caller is an IUser is passed as the combined flag for the privilege query. A
        /// submission with no privilege gets privileges loaded from flag 0. This needs Submission
        /// set, because it supplies GetSubmissions.
        /// </summary>
        public CollectionBase GetSubmissionsWithCombinedPrivilge(ISecurityObject user, IEctdApplication app)
        {
            var isUser = true;
            if (!(user is IUser))
                isUser = false;
            SortedList sl = new SortedList();
            var re = CreateServerRegionalObject().GetRegionalByApplicationID(app.ID);
            var subs = Submission.GetSubmissions(app) as SubmissionCollection;
            var all = GetAllPrivilgeDataSet(user, isUser, app);
            foreach (ISubmission sub in subs)
            {
                var subpriv = GetCombinedSubmissionPrivilege(re, all, sub, user);
                if (subpriv == null)
                {
                    subpriv = Privileges.LoadPrivileges(typeof(AccessPrivileges), default);
                }
                sub.Privileges = subpriv;
                // The SortedList orders the results by SequenceNumber. Submissions that share a
                // sequence number overwrite one another, so only the last of them is returned.
                sl[sub.SequenceNumber] = sub;
            }
            var result = new SubmissionCollection();
            foreach (ISubmission s in sl.Values)
            {
                result.Add(s);
            }
            return result;
        }

        /// <summary>
        /// Uses app.AllSubmissions instead of Submission.GetSubmissions, so Submission need not be
        /// set. sortOnID chooses ID or SequenceNumber as the sort key, and a duplicate key keeps
        /// only the last submission.
        /// </summary>
        public CollectionBase GetSubmissionsWithCombinedPrivilge(ISecurityObject user, IEctdApplication app, bool sortOnID)
        {
            var isUser = true;
            if (!(user is IUser))
                isUser = false;
            SortedList sl = new SortedList();
            var re = CreateServerRegionalObject().GetRegionalByApplicationID(app.ID);
            var subs = app.AllSubmissions;
            var all = GetAllPrivilgeDataSet(user, isUser, app);
            foreach (ISubmission sub in subs)
            {
                var subpriv = GetCombinedSubmissionPrivilege(re, all, sub, user);
                if (subpriv == null)
                {
                    subpriv = Privileges.LoadPrivileges(typeof(AccessPrivileges), default);
                }
                sub.Privileges = subpriv;
                if (sortOnID)
                    sl[sub.ID] = sub;
                else
                    sl[sub.SequenceNumber] = sub;
            }
            var result = new SubmissionCollection();
            foreach (ISubmission s in sl.Values)
            {
                result.Add(s);
            }
            return result;
        }
        /// <summary>
        /// The caller supplies the regional object and the submission list, so no regional lookup
        /// or submission query is made here. Sorting and duplicate handling match the other
        /// overloads.
        /// </summary>
        public CollectionBase GetSubmissionsWithCombinedPrivilge(IRegionalObject regionalObject, ISecurityObject user, IEctdApplication app, bool sortOnID, CollectionBase allSubs)
        {
            var isUser = true;
            if (!(user is IUser))
            {
                isUser = false;
            }
            SortedList sl = new SortedList();
            var all = GetAllPrivilgeDataSet(user, isUser, app);
            foreach (ISubmission sub in allSubs)
            {
                var subpriv = GetCombinedSubmissionPrivilege(regionalObject, all, sub, user);
                if (subpriv == null)
                {
                    subpriv = Privileges.LoadPrivileges(typeof(AccessPrivileges), default);
                }
                sub.Privileges = subpriv;
                if (sortOnID)
                    sl[sub.ID] = sub;
                else
                    sl[sub.SequenceNumber] = sub;
            }
            var result = new SubmissionCollection();
            foreach (ISubmission s in sl.Values)
            {
                result.Add(s);
            }
            return result;
        }

        /// <summary>
        /// Clearing the factories makes later lazy lookups return null. The cached repository and
        /// privileges are cast to IDisposable and disposed only when they were created.
        /// </summary>
        public virtual void Dispose()
        {
            GetDBAclEntryRepository = null;
            CreateServerGrantedSubmission = null;
            CreateServerRegionalObject = null;
            GrantedObject = null;
            CreateEctdApplication = null;
            ((System.IDisposable)_dbAclEntryRepository)?.Dispose();
            ((System.IDisposable)_privileges)?.Dispose();
        }
    }
}
