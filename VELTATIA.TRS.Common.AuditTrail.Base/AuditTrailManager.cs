/*
 * Writes audit history records and reads them back for several kinds of subject, such as
 * applications, submissions, users and remote files. A write takes an IHistory, reads it as
 * TrsHistory, fills in the acting user's name and the current time, and copies up to six arguments
 * into a subject-specific entity. The subject type picks the entity, which goes to the matching
 * lazily built repository. Reads work the same way: the subject type picks a repository that
 * returns a DataSet, and the list methods turn its rows back into TrsHistory objects or anonymous
 * key and count records. The User property and the cached service helper are per-instance state
 * shared by every write, including the background writes started by AuditAsync.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

using Unity;

using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.AuditTrail.Base
{
    /// <summary>
    /// Central audit entry point. Unity fills every dependency through properties, so the instance
    /// can be used only after the container has injected them, and it stops working once Dispose
    /// has cleared them.
    /// </summary>
    public class AuditTrailManager : IAuditTrailManager, IDisposable
    {
        #region Repository Dependencies
        #region get repository object

        /// <summary>
        /// Each repository is wrapped in Lazy, so it is built only when .Value is first read. An
        /// Audit or View call for one subject type builds only the repository it uses.
        /// </summary>
        [Dependency]
        public Lazy<IDBApplicationHistoryRepository> GetDBApplicationHistoryRepository { get; set; }

        [Dependency]
        public Lazy<IDBCommentHistoryRepository> GetDBCommentHistoryRepository { get; set; }

        [Dependency]
        public Lazy<IDBFolderNodeHistoryRepository> GetDBFolderNodeHistoryRepository { get; set; }

        [Dependency]
        public Lazy<IDBJobQueueHistoryRepository> GetDBJobQueueHistoryRepository { get; set; }

        [Dependency]
        public Lazy<IDBLeafNodeHistoryRepository> GetDBLeafNodeHistoryRepository { get; set; }

        [Dependency]
        public Lazy<IDBMissingDataHistoryRepository> GetDBMissingDataHistoryRepository { get; set; }

        [Dependency]
        public Lazy<IDBPublicationHistoryRepository> GetDBPublicationHistoryRepository { get; set; }

        [Dependency]
        public Lazy<IDBSubmissionHistoryRepository> GetDBSubmissionHistoryRepository { get; set; }

        [Dependency]
        public Lazy<IDBNodeHistoryRepository> GetDBNodeHistoryRepository { get; set; }

        [Dependency]
        public Lazy<IDBUserHistoryRepository> GetDBUserHistoryRepository { get; set; }

        [Dependency]
        public Lazy<IDBRemoteFileManagerHistoryRepository> GetRemoteFileManagerHistoryRepository { get; set; }

        /// <summary>
        /// Factory rather than an instance. It is called through the ServiceHelper property, which
        /// calls it at most once per instance as long as it returns a non-null helper.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        #endregion

        /// <summary>
        /// Backing field for the cached helper. It is null until the factory first yields a value,
        /// and it is not reset by Dispose.
        /// </summary>
        IServiceHelper _serviceHelper = null;
        protected IServiceHelper ServiceHelper
        {
            get
            {
                // The factory is called only while nothing is cached. If it returns null, the next
                // read of ServiceHelper calls it again instead of caching the null.
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }

                return _serviceHelper;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Unity builds the instance with this empty constructor and then sets the [Dependency]
        /// properties, so no repository is available inside the constructor.
        /// </summary>
        [InjectionConstructor]
        public AuditTrailManager() { }


        #endregion
        /// <summary>
        /// Acting user for this instance. When it is null, Audit and AuditAsync fill it from the
        /// login service. Once set, every later write from this instance records this user's Name
        /// in place of the UserName carried by the history object.
        /// </summary>
        public IUser User { get; set; }

        #region operational methods
        /// <summary>
        /// Process logs write themselves. Unlike the IHistory overload, no user name or date is
        /// added here.
        /// </summary>
        public void Audit(IProcessLog validationLog)
        {
            // The work is delegated entirely to the log object, so this class does not choose the
            // store.
            validationLog.InsertDb();
        }

        public void Audit(IHistory historyData)
        {
            // Enum.ToObject accepts any integer, including values with no named SubjectType
            // member. Those fall through to the default case, and nothing is written.
            var subjectType = (SubjectType)Enum.ToObject(typeof(SubjectType), historyData.SubjectType);
            // Every case reads SubjectId, ActionCode, UserName, ChangeReason, ResourceId and
            // Arguments from this TrsHistory view of the argument.
            var history = historyData as TrsHistory;

            // This runs only when no user is set yet. If the login service also yields no user,
            // User stays null and each entity below takes history.UserName instead.
            if (User == null) User = ServiceHelper?.LoginService?.User;

            // Each case builds the same fields. ActionDate is the local time of this call, not the
            // time the history was created. Arguments map by position into Param0 to Param5, and
            // any position not supplied becomes string.Empty. For example, Arguments {"A","B"}
            // gives Param0 "A", Param1 "B" and empty strings for Param2 to Param5. A seventh or
            // later argument is not stored.
            switch (subjectType)
            {
                // The SubjectId is stored as ApplicationKey in the application history entity.
                case SubjectType.INT_APPLICATION:
                    var dba = new EctdApplicationhistory()
                    {
                        ApplicationKey = history.SubjectId,
                        ActionCode = history.ActionCode,
                        UserName = User != null ? User.Name : history.UserName,
                        ActionDate = DateTime.Now,
                        ReasonForChange = history.ChangeReason,
                        StringResourceId = history.ResourceId,
                        Param0 = history.Arguments.Any() ? history.Arguments.FirstOrDefault() : string.Empty,
                        Param1 = history.Arguments.Count() > 1 ? history.Arguments.ElementAtOrDefault(1) : string.Empty,
                        Param2 = history.Arguments.Count() > 2 ? history.Arguments.ElementAtOrDefault(2) : string.Empty,
                        Param3 = history.Arguments.Count() > 3 ? history.Arguments.ElementAtOrDefault(3) : string.Empty,
                        Param4 = history.Arguments.Count() > 4 ? history.Arguments.ElementAtOrDefault(4) : string.Empty,
                        Param5 = history.Arguments.Count() > 5 ? history.Arguments.ElementAtOrDefault(5) : string.Empty
                    };

                    // AddNew receives the built entity. Reading .Value here is the first point at
                    // which the application history repository is built.
                    GetDBApplicationHistoryRepository.Value.AddNew(dba);
                    break;

                // The SubjectId becomes CommentKey.
                case SubjectType.INT_COMMENT:
                    var dbc = new EctdCommenthistory()
                    {
                        CommentKey = history.SubjectId,
                        ActionCode = history.ActionCode,
                        UserName = User != null ? User.Name : history.UserName,
                        ActionDate = DateTime.Now,
                        ReasonForChange = history.ChangeReason,
                        StringResourceId = history.ResourceId,
                        Param0 = history.Arguments.Any() ? history.Arguments.FirstOrDefault() : string.Empty,
                        Param1 = history.Arguments.Count() > 1 ? history.Arguments.ElementAtOrDefault(1) : string.Empty,
                        Param2 = history.Arguments.Count() > 2 ? history.Arguments.ElementAtOrDefault(2) : string.Empty,
                        Param3 = history.Arguments.Count() > 3 ? history.Arguments.ElementAtOrDefault(3) : string.Empty,
                        Param4 = history.Arguments.Count() > 4 ? history.Arguments.ElementAtOrDefault(4) : string.Empty,
                        Param5 = history.Arguments.Count() > 5 ? history.Arguments.ElementAtOrDefault(5) : string.Empty
                    };

                    GetDBCommentHistoryRepository.Value.AddNew(dbc);
                    break;

                // The SubjectId becomes FolderNodeKey.
                case SubjectType.INT_FOLDER:
                    var dbfo = new EctdFoldernodehistory()
                    {
                        FolderNodeKey = history.SubjectId,
                        ActionCode = history.ActionCode,
                        UserName = User != null ? User.Name : history.UserName,
                        ActionDate = DateTime.Now,
                        ReasonForChange = history.ChangeReason,
                        StringResourceId = history.ResourceId,
                        Param0 = history.Arguments.Any() ? history.Arguments.FirstOrDefault() : string.Empty,
                        Param1 = history.Arguments.Count() > 1 ? history.Arguments.ElementAtOrDefault(1) : string.Empty,
                        Param2 = history.Arguments.Count() > 2 ? history.Arguments.ElementAtOrDefault(2) : string.Empty,
                        Param3 = history.Arguments.Count() > 3 ? history.Arguments.ElementAtOrDefault(3) : string.Empty,
                        Param4 = history.Arguments.Count() > 4 ? history.Arguments.ElementAtOrDefault(4) : string.Empty,
                        Param5 = history.Arguments.Count() > 5 ? history.Arguments.ElementAtOrDefault(5) : string.Empty
                    };

                    GetDBFolderNodeHistoryRepository.Value.AddNew(dbfo);
                    break;

                // The job queue entity uses different property casing (Actioncode, Username and so
                // on), but the values are mapped exactly as in the other cases.
                case SubjectType.INT_JOBQUEUE:
                    var dbjo = new VelvovoJobqueuehistory()
                    {
                        Jobkey = history.SubjectId,
                        Actioncode = history.ActionCode,
                        Username = User != null ? User.Name : history.UserName,
                        Actiondate = DateTime.Now,
                        Reasonforchange = history.ChangeReason,
                        Stringresourceid = history.ResourceId,
                        Param0 = history.Arguments.Any() ? history.Arguments.FirstOrDefault() : string.Empty,
                        Param1 = history.Arguments.Count() > 1 ? history.Arguments.ElementAtOrDefault(1) : string.Empty,
                        Param2 = history.Arguments.Count() > 2 ? history.Arguments.ElementAtOrDefault(2) : string.Empty,
                        Param3 = history.Arguments.Count() > 3 ? history.Arguments.ElementAtOrDefault(3) : string.Empty,
                        Param4 = history.Arguments.Count() > 4 ? history.Arguments.ElementAtOrDefault(4) : string.Empty,
                        Param5 = history.Arguments.Count() > 5 ? history.Arguments.ElementAtOrDefault(5) : string.Empty
                    };

                    GetDBJobQueueHistoryRepository.Value.AddNew(dbjo);
                    break;

                // The SubjectId becomes LeafNodeKey.
                case SubjectType.INT_LEAFNODE:
                    var dbln = new EctdLeafnodehistory()
                    {
                        LeafNodeKey = history.SubjectId,
                        ActionCode = history.ActionCode,
                        UserName = User != null ? User.Name : history.UserName,
                        ActionDate = DateTime.Now,
                        ReasonForChange = history.ChangeReason,
                        StringResourceId = history.ResourceId,
                        Param0 = history.Arguments.Any() ? history.Arguments.FirstOrDefault() : string.Empty,
                        Param1 = history.Arguments.Count() > 1 ? history.Arguments.ElementAtOrDefault(1) : string.Empty,
                        Param2 = history.Arguments.Count() > 2 ? history.Arguments.ElementAtOrDefault(2) : string.Empty,
                        Param3 = history.Arguments.Count() > 3 ? history.Arguments.ElementAtOrDefault(3) : string.Empty,
                        Param4 = history.Arguments.Count() > 4 ? history.Arguments.ElementAtOrDefault(4) : string.Empty,
                        Param5 = history.Arguments.Count() > 5 ? history.Arguments.ElementAtOrDefault(5) : string.Empty
                    };

                    GetDBLeafNodeHistoryRepository.Value.AddNew(dbln);
                    break;

                // The missing data entity uses the same lower-case property names as the job queue
                // entity, with SubjectId stored as Missingdatakey.
                case SubjectType.INT_MISSINGDATA:
                    var dbmd = new VelvovoMissingdatahistory()
                    {
                        Missingdatakey = history.SubjectId,
                        Actioncode = history.ActionCode,
                        Username = User != null ? User.Name : history.UserName,
                        Actiondate = DateTime.Now,
                        Reasonforchange = history.ChangeReason,
                        Stringresourceid = history.ResourceId,
                        Param0 = history.Arguments.Any() ? history.Arguments.FirstOrDefault() : string.Empty,
                        Param1 = history.Arguments.Count() > 1 ? history.Arguments.ElementAtOrDefault(1) : string.Empty,
                        Param2 = history.Arguments.Count() > 2 ? history.Arguments.ElementAtOrDefault(2) : string.Empty,
                        Param3 = history.Arguments.Count() > 3 ? history.Arguments.ElementAtOrDefault(3) : string.Empty,
                        Param4 = history.Arguments.Count() > 4 ? history.Arguments.ElementAtOrDefault(4) : string.Empty,
                        Param5 = history.Arguments.Count() > 5 ? history.Arguments.ElementAtOrDefault(5) : string.Empty
                    };

                    GetDBMissingDataHistoryRepository.Value.AddNew(dbmd);
                    break;

                // The SubjectId becomes PublicationKey.
                case SubjectType.INT_PUBLICATION:
                    var dbp = new IpubPublicationhistory()
                    {
                        PublicationKey = history.SubjectId,
                        ActionCode = history.ActionCode,
                        UserName = User != null ? User.Name : history.UserName,
                        ActionDate = DateTime.Now,
                        ReasonForChange = history.ChangeReason,
                        StringResourceId = history.ResourceId,
                        Param0 = history.Arguments.Any() ? history.Arguments.FirstOrDefault() : string.Empty,
                        Param1 = history.Arguments.Count() > 1 ? history.Arguments.ElementAtOrDefault(1) : string.Empty,
                        Param2 = history.Arguments.Count() > 2 ? history.Arguments.ElementAtOrDefault(2) : string.Empty,
                        Param3 = history.Arguments.Count() > 3 ? history.Arguments.ElementAtOrDefault(3) : string.Empty,
                        Param4 = history.Arguments.Count() > 4 ? history.Arguments.ElementAtOrDefault(4) : string.Empty,
                        Param5 = history.Arguments.Count() > 5 ? history.Arguments.ElementAtOrDefault(5) : string.Empty
                    };

                    GetDBPublicationHistoryRepository.Value.AddNew(dbp);
                    break;
                // Template entries share the submission branch. Their SubjectId is stored as a
                // SubmissionKey in submission history, so they are recorded alongside submission
                // actions.
                case SubjectType.INT_TEMPLATE:
                case SubjectType.INT_SUBMISSION:
                    var dbs = new EctdSubmissionhistory()
                    {
                        SubmissionKey = history.SubjectId,
                        ActionCode = history.ActionCode,
                        UserName = User != null ? User.Name : history.UserName,
                        ActionDate = DateTime.Now,
                        ReasonForChange = history.ChangeReason,
                        StringResourceId = history.ResourceId,
                        Param0 = history.Arguments.Any() ? history.Arguments.FirstOrDefault() : string.Empty,
                        Param1 = history.Arguments.Count() > 1 ? history.Arguments.ElementAtOrDefault(1) : string.Empty,
                        Param2 = history.Arguments.Count() > 2 ? history.Arguments.ElementAtOrDefault(2) : string.Empty,
                        Param3 = history.Arguments.Count() > 3 ? history.Arguments.ElementAtOrDefault(3) : string.Empty,
                        Param4 = history.Arguments.Count() > 4 ? history.Arguments.ElementAtOrDefault(4) : string.Empty,
                        Param5 = history.Arguments.Count() > 5 ? history.Arguments.ElementAtOrDefault(5) : string.Empty
                    };

                    GetDBSubmissionHistoryRepository.Value.AddNew(dbs);
                    break;
                // Tree node entries go to node history, with SubjectId stored as TreeNodeKey.
                case SubjectType.INT_TREENODE:
                    var dbn = new IpubNodehistory()
                    {
                        TreeNodeKey = history.SubjectId,
                        ActionCode = history.ActionCode,
                        UserName = User != null ? User.Name : history.UserName,
                        ActionDate = DateTime.Now,
                        ReasonForChange = history.ChangeReason,
                        StringResourceId = history.ResourceId,
                        Param0 = history.Arguments.Any() ? history.Arguments.FirstOrDefault() : string.Empty,
                        Param1 = history.Arguments.Count() > 1 ? history.Arguments.ElementAtOrDefault(1) : string.Empty,
                        Param2 = history.Arguments.Count() > 2 ? history.Arguments.ElementAtOrDefault(2) : string.Empty,
                        Param3 = history.Arguments.Count() > 3 ? history.Arguments.ElementAtOrDefault(3) : string.Empty,
                        Param4 = history.Arguments.Count() > 4 ? history.Arguments.ElementAtOrDefault(4) : string.Empty,
                        Param5 = history.Arguments.Count() > 5 ? history.Arguments.ElementAtOrDefault(5) : string.Empty
                    };

                    GetDBNodeHistoryRepository.Value.AddNew(dbn);
                    break;
                // Ordinary user entries store SubjectId as UserKey. The branch below builds an
                // identical entity inline for two more subject types.
                case SubjectType.INT_USER:
                    var dbu = new VelvovoUserhistory()
                    {
                        UserKey = history.SubjectId,
                        ActionCode = history.ActionCode,
                        UserName = User != null ? User.Name : history.UserName,
                        ActionDate = DateTime.Now,
                        ReasonForChange = history.ChangeReason,
                        StringResourceId = history.ResourceId,
                        Param0 = history.Arguments.Any() ? history.Arguments.FirstOrDefault() : string.Empty,
                        Param1 = history.Arguments.Count() > 1 ? history.Arguments.ElementAtOrDefault(1) : string.Empty,
                        Param2 = history.Arguments.Count() > 2 ? history.Arguments.ElementAtOrDefault(2) : string.Empty,
                        Param3 = history.Arguments.Count() > 3 ? history.Arguments.ElementAtOrDefault(3) : string.Empty,
                        Param4 = history.Arguments.Count() > 4 ? history.Arguments.ElementAtOrDefault(4) : string.Empty,
                        Param5 = history.Arguments.Count() > 5 ? history.Arguments.ElementAtOrDefault(5) : string.Empty
                    };

                    GetDBUserHistoryRepository.Value.AddNew(dbu);
                    
                    break;
                // Business user entries go to the same user history store as ordinary users. They
                // cannot be told apart by store. Settings changes are keyed by the user who made
                // them and kept in that user's history too, where the ISM audit trail report reads
                // the administration actions.
                case SubjectType.INT_BUSINESSUSER:
                case SubjectType.ConfigureSetting:
                    GetDBUserHistoryRepository.Value.AddNew(new VelvovoUserhistory()
                    {
                        UserKey = history.SubjectId,
                        ActionCode = history.ActionCode,
                        UserName = User != null ? User.Name : history.UserName,
                        ActionDate = DateTime.Now,
                        ReasonForChange = history.ChangeReason,
                        StringResourceId = history.ResourceId,
                        Param0 = history.Arguments.Any() ? history.Arguments.FirstOrDefault() : string.Empty,
                        Param1 = history.Arguments.Count() > 1 ? history.Arguments.ElementAtOrDefault(1) : string.Empty,
                        Param2 = history.Arguments.Count() > 2 ? history.Arguments.ElementAtOrDefault(2) : string.Empty,
                        Param3 = history.Arguments.Count() > 3 ? history.Arguments.ElementAtOrDefault(3) : string.Empty,
                        Param4 = history.Arguments.Count() > 4 ? history.Arguments.ElementAtOrDefault(4) : string.Empty,
                        Param5 = history.Arguments.Count() > 5 ? history.Arguments.ElementAtOrDefault(5) : string.Empty
                    });

                    break;
                    
                // The remote file entity has no subject key field, so history.SubjectId is not
                // stored for these entries. Only the action, user, date, reason, resource and
                // arguments are kept.
                case SubjectType.INT_REMOTE_FILE:
                    var dbfm = new VelvovoRemoteFileManagerHistory()
                    {
                        ActionCode = history.ActionCode,
                        UserName = User != null ? User.Name : history.UserName,
                        ActionDate = DateTime.Now,
                        ReasonForChange = history.ChangeReason,
                        StringResourceId = history.ResourceId,
                        Param0 = history.Arguments.Any() ? history.Arguments.FirstOrDefault() : string.Empty,
                        Param1 = history.Arguments.Count() > 1 ? history.Arguments.ElementAtOrDefault(1) : string.Empty,
                        Param2 = history.Arguments.Count() > 2 ? history.Arguments.ElementAtOrDefault(2) : string.Empty,
                        Param3 = history.Arguments.Count() > 3 ? history.Arguments.ElementAtOrDefault(3) : string.Empty,
                        Param4 = history.Arguments.Count() > 4 ? history.Arguments.ElementAtOrDefault(4) : string.Empty,
                        Param5 = history.Arguments.Count() > 5 ? history.Arguments.ElementAtOrDefault(5) : string.Empty
                    };

                    GetRemoteFileManagerHistoryRepository.Value.AddNew(dbfm);

                    break;

                // Subject types with no case here are dropped without any error.
                default:
                    break;
            }
        }

        public void AuditAsync(IHistory historyData)
        {

            // The write is fire-and-forget. The caller is not told when it finishes, and any
            // exception from Audit stays inside the discarded task. ConfigureAwait here has no
            // effect because nothing awaits the task. The signed-in user is read here, while the
            // caller's request is still there to name them.
            if (User == null) User = ServiceHelper?.LoginService?.User;
            // Audit runs on a thread pool thread and reads User, which was set just above. Because
            // User is filled only while it is null, every queued write from this instance carries
            // the first user found.
            Task.Run(() => { Audit(historyData); }).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the stored history for one subject as a DataSet, or null. The subject type picks
        /// a repository: some are queried through the generic IDBAccess Query1DataSet by key, and
        /// others through their own history methods.
        /// </summary>
        public DataSet View(long subjectId, int subjectType)
        {
            DataSet ds = null;
            // As in Audit, any integer is accepted here. Values with no case below lead to the
            // null result.
            var subjType = (SubjectType)Enum.ToObject(typeof(SubjectType), subjectType);
            switch (subjType)
            {
                case SubjectType.INT_APPLICATION:
                    // The application repository is read through IDBAccess, and its Query1DataSet
                    // is called with the subject key.
                    ds = (GetDBApplicationHistoryRepository.Value as IDBAccess).Query1DataSet(subjectId);
                    break;
                case SubjectType.INT_COMMENT:
                    ds = GetDBCommentHistoryRepository.Value.GetHistory(subjectId);
                    break;
                case SubjectType.INT_FOLDER:
                    ds = GetDBFolderNodeHistoryRepository.Value.GetHistory(subjectId);
                    break;
                case SubjectType.INT_JOBQUEUE:
                    ds = (GetDBJobQueueHistoryRepository.Value as IDBAccess).Query1DataSet(subjectId);
                    break;
                case SubjectType.INT_LEAFNODE:
                    // Leaf nodes use a dedicated leaf history query rather than the generic key
                    // query.
                    ds = GetDBLeafNodeHistoryRepository.Value.GetLeafNodesHistory(subjectId);
                    break;
                case SubjectType.INT_MISSINGDATA:
                    ds = (GetDBMissingDataHistoryRepository.Value as IDBAccess).Query1DataSet(subjectId);
                    break;
                case SubjectType.INT_PUBLICATION:
                    ds = (GetDBPublicationHistoryRepository.Value as IDBAccess).Query1DataSet(subjectId);
                    break;
                case SubjectType.INT_SUBMISSION:
                    // Submissions use their own history query. Unlike in Audit, INT_TEMPLATE has
                    // no case here, so template entries cannot be read back through View.
                    ds = GetDBSubmissionHistoryRepository.Value.GetSubmissionHistory(subjectId);
                    break;
                case SubjectType.INT_TREENODE:
                    ds = (GetDBNodeHistoryRepository.Value as IDBAccess).Query1DataSet(subjectId);
                    break;
                case SubjectType.INT_USER:
                // Settings changes are read from user history, which matches where Audit writes
                // them.
                case SubjectType.ConfigureSetting:
                    ds = GetDBUserHistoryRepository.Value.GetUserHistory(subjectId);
                    break;                
                // Subjects with no case here, including INT_TEMPLATE, INT_BUSINESSUSER and
                // INT_REMOTE_FILE, return null.
                default:
                    ds = null;
                    break;
            }

            return ds;
        }

        /// <summary>
        /// Converts View's first table into TrsHistory objects, one per row, in table order. The
        /// table must carry SubjectKey, SubjectType, StringResourceId, Param0 to Param5, UserName
        /// and ActionDate columns.
        /// </summary>
        public IEnumerable<IHistory> GetHistoryList(long subjectId, int subjectType)
        {
            var ds = View(subjectId, subjectType);
            List<IHistory> histList = new List<IHistory>();
            // Only Tables[0] is read. Any further tables in the DataSet are ignored.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                long SubjectId = Convert.ToInt64(dr["SubjectKey"]);
                int SubjectType = Convert.ToInt32(dr["SubjectType"]);
                string ResourceId = Convert.ToString(dr["StringResourceId"]);
                // The parameters start as null rather than string.Empty, so a database NULL reads
                // back as null. Audit itself writes string.Empty for arguments that were not
                // supplied.
                string Param0 = null;
                string Param1 = null;
                string Param2 = null;
                string Param3 = null;
                string Param4 = null;
                string Param5 = null;

                // Each parameter column is copied only when it is not DBNull. A row with only
                // Param0 set yields {"x", null, null, null, null, null}.
                if (dr["Param0"] != DBNull.Value) Param0 = Convert.ToString(dr["Param0"]);
                if (dr["Param1"] != DBNull.Value) Param1 = Convert.ToString(dr["Param1"]);
                if (dr["Param2"] != DBNull.Value) Param2 = Convert.ToString(dr["Param2"]);
                if (dr["Param3"] != DBNull.Value) Param3 = Convert.ToString(dr["Param3"]);
                if (dr["Param4"] != DBNull.Value) Param4 = Convert.ToString(dr["Param4"]);
                if (dr["Param5"] != DBNull.Value) Param5 = Convert.ToString(dr["Param5"]);


                // The argument array always has six entries, whatever the original argument count
                // was.
                var hist = new TrsHistory(SubjectId, SubjectType, ResourceId, new[] { Param0, Param1, Param2, Param3, Param4, Param5 });
                // Convert.ToString turns a DBNull user name into an empty string.
                hist.UserName = Convert.ToString(dr["UserName"]);
                hist.LogDate = Convert.ToDateTime(dr["ActionDate"]);
                histList.Add(hist);
            }
            return histList;
        }
        /// <summary>
        /// Reads archived submission history filtered by submission keys and resource ids, and
        /// returns one TrsHistory per row of the first table.
        /// </summary>
        public IEnumerable<IHistory> GetArchiveHistoryList(long[] submissionKeys, string[] resourceIds)
        {
            var ds = GetDBSubmissionHistoryRepository.Value.GetArchivedHistoryBySubmissionKeysAndResourceIds(submissionKeys, resourceIds);
            List<IHistory> histList = new List<IHistory>();
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // Archived rows keep no subject here: SubjectId and SubjectType stay 0 for every
                // returned entry.
                long SubjectId = 0;
                int SubjectType = 0;
                string ResourceId = Convert.ToString(dr["StringResourceId"]);
                string Param0 = null;
                string Param1 = null;
                string Param2 = null;
                string Param3 = null;
                string Param4 = null;
                string Param5 = null;

                // Of the parameter columns, only Param0 is read from archived rows. Param1 to
                // Param5 are always null in the result.
                if (dr["Param0"] != DBNull.Value) { Param0 = Convert.ToString(dr["Param0"]); }


                // UserName and LogDate are set through an object initializer after construction,
                // the same way GetHistoryList sets them.
                var hist = new TrsHistory(SubjectId, SubjectType, ResourceId, new[] { Param0, Param1, Param2, Param3, Param4, Param5 }) { UserName = Convert.ToString(dr["UserName"]), LogDate = Convert.ToDateTime(dr["ActionDate"]) };
                histList.Add(hist);
            }
            return histList;
        }

        /// <summary>
        /// Database query to find all the actions on given resourceIds and group by SubmissionKeys and    Application Keys
        /// </summary>
        /// <param name="resourceIds">Resource Ids</param>

        /// <param name="includeDeleted">Is Deleted included</param>
        /// <returns>Returns list of Actions with journey count</returns>
        public List<object> GetAchiveInformationForAllApplication(string[] resourceIds, bool includeDeleted = false)
        {
            // The repository groups actions on the given resource ids. includeDeleted is passed
            // through unchanged to decide whether deleted rows count.
            var ds = GetDBSubmissionHistoryRepository.Value.GetAchiveInformationForAllApplication(resourceIds, includeDeleted);
            List<object> histList = new List<object>();

            // Case insensetive data table 
            DataTable stringasd = ds.Tables[0];
            // Setting CaseSensitive to false makes string comparisons within this DataTable ignore
            // case.
            stringasd.CaseSensitive = false;

            foreach (DataRow dr in stringasd.Rows)
            {
                //Getting total number of activities performed on each submission key.
                var totalHistories = dr["allSubs"];
                int allSubsHistories;
                // allSubs may come back as a scalar or as an object array, so the string form is
                // parsed first. For example, 7 parses as 7. An object[] {12} prints as a type
                // name, fails to parse, and falls to its first element, 12. DBNull prints as an
                // empty string and is not an array, so it gives 0.
                if (!int.TryParse(totalHistories.ToString(), out allSubsHistories))
                {
                    object[] rowArray = totalHistories as object[];
                    if(rowArray!= null && rowArray.Length>0 && !(rowArray[0] is DBNull))
                    {
                        allSubsHistories = Convert.ToInt32(rowArray[0]);
                    }
                    else
                    {
                        allSubsHistories = 0;
                    }
                    
                }
                // Field<object> returns null for DBNull, which the null checks below turn into a
                // key of 0.
                object ApKey = dr.Field<object>("ApplicationKey");
                object SubKey = dr.Field<object>("SubmissionKey");
                long appKey, subKey;
                // TryParse leaves the out value at 0 when the input is null or not a number. A row
                // with no ApplicationKey therefore reports ApplicationKey 0 rather than being
                // skipped.
                long.TryParse(ApKey!=null?ApKey.ToString():null, out appKey);
                long.TryParse(SubKey != null ? SubKey.ToString() : null, out subKey);
                // Each entry is an anonymous object, so callers can read ApplicationKey,
                // SubmissionKey and Journeycount only through reflection or dynamic access.
                histList.Add(new { ApplicationKey = appKey, SubmissionKey = subKey, Journeycount = allSubsHistories });
            }
            return histList;
        }

        #endregion

        #region dispose
        /// <summary>
        /// Clears the injected properties and the user. After this, any call that reads one of the
        /// cleared repository properties fails with a NullReferenceException, and ServiceHelper
        /// stops calling the factory but still returns a helper it has already cached.
        /// </summary>
        public virtual void Dispose()
        {
            GetDBApplicationHistoryRepository = null;
            GetDBCommentHistoryRepository = null;
            GetDBFolderNodeHistoryRepository = null;
            GetDBJobQueueHistoryRepository = null;
            GetDBLeafNodeHistoryRepository = null;
            GetDBMissingDataHistoryRepository = null;
            GetDBPublicationHistoryRepository = null;
            GetDBSubmissionHistoryRepository = null;
            GetDBNodeHistoryRepository = null;
            GetDBUserHistoryRepository = null;
            User = null;
            GetServiceHelper = null;
        }
        #endregion // dispose

        #region history retrieval

        /// <summary>
        /// Builds a map from leaf node key to creation and modification dates for one application.
        /// Only the dates are meaningful: SubjectType is 0, ResourceId is empty and all six
        /// arguments are null.
        /// </summary>
        public Dictionary<long, IHistory> GetHistoryLeafListByAppId(long applicationId)
        {
            var ds = GetDBLeafNodeHistoryRepository.Value.GetHistoryLeafListByAppId(applicationId);
            Dictionary<long, IHistory> histList = new Dictionary<long, IHistory>();
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                long SubjectId = Convert.ToInt64(dr["LeafNodeKey"]);
                var hist = new TrsHistory(SubjectId, 0, "", new string[6]);
                // A DBNull date column leaves the corresponding date unset on the history object
                // instead of throwing.
                if (dr["Createddate"] != DBNull.Value) hist.CreateDate = Convert.ToDateTime(dr["Createddate"]);
                if (dr["ModifiedDate"] != DBNull.Value) hist.ModifyDate = Convert.ToDateTime(dr["ModifiedDate"]);

                // When a leaf node key appears on more than one row, the later row replaces the
                // earlier one. Rows for key 5 dated d1 and then d2 leave only the d2 entry, so row
                // order decides which dates are returned.
                if (!histList.ContainsKey(hist.SubjectId))
                {
                    histList.Add(hist.SubjectId, hist);
                }
                else
                {
                    histList[hist.SubjectId] = hist;
                }
            }
            return histList;
        }


        #endregion // history retrieval
    }
}
