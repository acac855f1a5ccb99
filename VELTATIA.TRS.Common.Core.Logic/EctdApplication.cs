/*
 * Holds one stored application record in DataModel, together with its submissions, and answers
 * questions about them. The record and the submission list come from injected repository and
 * service factories. Submissions is filled by Open, which filters the list and links each
 * submission back here, or else on its first read. Many lookups scan it, so they may hit the store
 * the first time they run. Rights come from access-entry DataSets checked at the application
 * level, then the region, then the library, and a user's groups are merged in. Extended access
 * keeps per-submission node-key bitmaps and caches the rows it reads in _extendedAccess until a
 * save clears that cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Xml;
using log4net;
using Newtonsoft.Json;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// ID, Name and Description all read and write DataModel directly. Replacing DataModel through
    /// Open, Data2Object or UpdateWith therefore changes all three at once.
    /// </summary>
    public class EctdApplication : IdObject, IEctdApplication
    {
        /// <summary>
        /// Shared by all instances. Only SaveExtendedAccessPrivileges writes to it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(EctdApplication));

        /// <summary>
        /// The Unity container builds through this parameterless constructor and then sets the
        /// [Dependency] factory properties. The name/description constructor chains here, so it
        /// gets no factories unless the container fills them.
        /// </summary>
        [InjectionConstructor]
        public EctdApplication()
        {
        }

        /// <summary>
        /// Maps to the record's ApplicationKey. InsertDb sets it from the key the store returns.
        /// </summary>
        public override long ID
        {
            get { return DataModel.ApplicationKey; }
            set { DataModel.ApplicationKey = value; }
        }

        /// <summary>
        /// The delegate is invoked on every use, so each call gets whatever repository the
        /// container supplies at that moment.
        /// </summary>
        [Dependency, JsonIgnore]
        public Func<IDBApplicationRepository> GetDBApplicationRepository { get; set; }

        /// <summary>
        /// Null means nothing is loaded. IsOpen tests this field, and the Submissions getter loads
        /// it on first read.
        /// </summary>
        private CollectionBase _submissions;
        // Detached submissions are left out when an application is opened.
        private bool _filterDetach;

        /// <summary>
        /// Only sets fields on the fresh DataModel. Nothing is stored until Create or InsertDb
        /// runs.
        /// </summary>
        public EctdApplication(string name, string description)
            : this()
        {
            Name = name;
            Description = description;
        }

        /// <summary>
        /// Each call yields a new instance, so applications returned by the list and lookup methods
        /// are separate objects from this one.
        /// </summary>
        [Dependency, JsonIgnore]
        public Func<IEctdApplication> CreateApplicationService { get; set; }

        /// <summary>
        /// Gives a submission object that serves as the entry point for submission-level store
        /// calls such as GetSubmissions, Exists and HasPrivilege. The Submissions getter loads
        /// nothing while this is unset.
        /// </summary>
        [Dependency, JsonIgnore]
        public Func<ISubmission> CreateSubmissionService { get; set; }

        [Dependency, JsonIgnore]
        public Func<IDBLeafNodeRepository> GetDBLeafNodeRepository { get; set; }

        protected IEctdApplication CreateApplication()
        {
            return CreateApplicationService();
        }

        protected ISubmission CreateSubmission()
        {
            return CreateSubmissionService();
        }

        /// <summary>
        /// A depth-first, pre-order walk: the folder itself, then each sub-folder's whole subtree
        /// in order. A null SubFolders ends that branch. Because it is lazy, GetFolderObject stops
        /// walking at the first match.
        /// </summary>
        private static IEnumerable<IFolderObject> Flatten(IFolderObject folder)
        {
            yield return folder;
            if (folder.SubFolders == null)
                yield break;
            foreach (IFolderObject sub in folder.SubFolders)
            {
                foreach (IFolderObject inner in Flatten(sub))
                    yield return inner;
            }
        }

        public virtual DataTable AllLeafs { get; set; }
        public virtual Hashtable Leafs { get; protected set; }
        public virtual IPrivileges Privileges { get; set; }
        /// <summary>
        /// Every submission Open read for the application, before its filters. Only the kept ones
        /// go to Submissions.
        /// </summary>
        public virtual CollectionBase AllSubmissions { get; set; }
        public virtual CollectionBase ListSubmissionForImportELNEREN { get; set; }
        public virtual DataTable ProcessList { get; set; }
        /// <summary>
        /// Turns true once Open has run or Submissions has been set or has loaded a non-null
        /// collection. Simply reading Submissions can therefore make it true.
        /// </summary>
        public virtual bool IsOpen()
        {
            return _submissions != null;
        }
        /// <summary>
        /// A linear scan of Submissions, which may load them first. The first submission with that
        /// sequence wins, and none gives null.
        /// </summary>
        public virtual ISubmission GetSubmission(int sequence)
        {
            foreach (ISubmission submission in Submissions)
            {
                if (submission.SequenceNumber == sequence)
                    return submission;
            }
            return null;
        }
        /// <summary>
        /// Like GetSubmission, but matches the stored submission key instead of the sequence
        /// number.
        /// </summary>
        public virtual ISubmission GetSubmissionBySubmissionKey(long submissionKey)
        {
            foreach (ISubmission submission in Submissions)
            {
                if (submission.ID == submissionKey)
                    return submission;
            }
            return null;
        }
        [Dependency, JsonIgnore]
        public Func<ILifeCycleFolder> CreateLifeCycleFolderService { get; set; }

        /// <summary>A life cycle folder whose first version is the folder.</summary>
        protected virtual ILifeCycleFolder CreateLifeCycleFolder(IFolderObject folder)
        {
            // The cast assumes FolderVersions is a FolderObjectCollection; any other type throws
            // InvalidCastException. The node group and its key are copied from this first version
            // only, and later versions are just appended.
            ILifeCycleFolder lifeCycleFolder = CreateLifeCycleFolderService();
            ((FolderObjectCollection)lifeCycleFolder.FolderVersions).Add(folder);
            lifeCycleFolder.NodeGroup = folder.NodeGroup;
            lifeCycleFolder.NodeGroupKey = folder.NodeGroupKey;
            return lifeCycleFolder;
        }

        /// <summary>
        /// Spans every opened sequence, with no upper bound.
        /// </summary>
        public virtual ILifeCycleFolder GetRootLifeCycle()
        {
            return GetRootLifeCycle(null);
        }
        public virtual ILifeCycleFolder GetRootLifeCycle(ISubmission submission)
        {
            // The root folders of the sequences (up to the given one) as the versions of one folder tree.
            ILifeCycleFolder root = null;
            // Sequences are taken in ascending order, so earlier roots become earlier versions.
            // Because the list is sorted, break ends the loop at the first later sequence.
            // Example: with sequences 0, 1 and 2 and submission 1, the roots of 0 and 1 are
            // merged. A sequence without a root folder is skipped, and null is returned when none
            // has one.
            foreach (ISubmission sequence in Submissions.Cast<ISubmission>().OrderBy(s => s.SequenceNumber))
            {
                if (submission != null && sequence.SequenceNumber > submission.SequenceNumber)
                    break;
                IFolderObject folder = sequence.RootNodeGroup?.RootFolder;
                if (folder == null)
                    continue;
                if (root == null)
                    root = CreateLifeCycleFolder(folder);
                else
                    ((FolderObjectCollection)root.FolderVersions).Add(folder);
                // Each version is built into the same root, so its leaves and sub-folders merge
                // into the tree built from the earlier sequences.
                BuildLifeCycleFolder(root, folder);
            }
            return root;
        }
        public virtual void BuildLifeCycleFolder(ILifeCycleFolder lifeCycleFolder, IFolderObject parent)
        {
            // The leaves of the version go into the life cycles of the folder, the sub-folders into the life cycle
            // sub-folder they are a version of (a new one when there is none yet), and so on down.
            ArrayList leaves = new ArrayList(parent.Leaves);
            // The leaves are copied and the folder cleared so the loop runs over the original
            // list. The Contains check then puts each leaf back once, whether or not
            // lifeCycleFolder.InsertLeaf already restored it.
            parent.ClearLeafNodes();
            foreach (ILeafObject leaf in leaves)
            {
                lifeCycleFolder.InsertLeaf(leaf);
                if (!parent.Leaves.Contains(leaf))
                    parent.InsertLeaf(leaf);
            }
            foreach (IFolderObject sub in parent.SubFolders)
            {
                // The first existing life cycle sub-folder whose CanAdded accepts this version
                // takes it. If none does, a new life cycle starts with the version as its first.
                // The Contains check keeps a version from being listed twice, and the recursion
                // follows each sub-folder into its matched life cycle.
                ILifeCycleFolder subLifeCycle = lifeCycleFolder.SubFolders.Cast<ILifeCycleFolder>().FirstOrDefault(lc => lc.CanAdded(sub));
                if (subLifeCycle == null)
                {
                    subLifeCycle = CreateLifeCycleFolder(sub);
                    lifeCycleFolder.SubFolders.Add(subLifeCycle);
                }
                else if (!subLifeCycle.FolderVersions.Cast<IFolderObject>().Contains(sub))
                {
                    ((FolderObjectCollection)subLifeCycle.FolderVersions).Add(sub);
                }
                BuildLifeCycleFolder(subLifeCycle, sub);
            }
        }
        /// <summary>
        /// Inserts DataModel, takes the new key as ID and returns this instance for chaining.
        /// </summary>
        public virtual IEctdApplication Create()
        {
            InsertDb();
            return this;
        }
        /// <summary>
        /// No submission filter is applied, and deleted submissions are left out.
        /// </summary>
        public virtual IEctdApplication Open(long appid, bool openedFromPrimaryApplication = false)
        {
            return Open(appid, null, openedFromPrimaryApplication);
        }
        public virtual IEctdApplication Open(long appid, long[] submissionList, bool openedFromPrimaryApplication = false, bool isIncludeDeleted = false)
        {
            // An unknown key returns null and leaves this instance unchanged.
            Data.Domain.EctdApplication model = GetDBApplicationRepository().Find(appid);
            if (model == null)
                return null;
            DataModel = model;
            CollectionBase submissions = GetSubmissionsbyKey(appid);
            // Keeps every row that was read, including deleted and detached submissions and those
            // outside submissionList.
            AllSubmissions = submissions;
            SubmissionCollection opened = new SubmissionCollection();
            // Filters run in this order: outside submissionList (when one is given), deleted
            // unless isIncludeDeleted, and detached after SetFilterDetach(true). Example: with
            // submissionList {5}, where 5 is deleted and isIncludeDeleted is false, nothing is
            // opened.
            foreach (ISubmission submission in submissions)
            {
                if (submissionList != null && !submissionList.Contains(submission.ID))
                    continue;
                if (!isIncludeDeleted && submission.IsDeleted != 0)
                    continue;
                if (_filterDetach && submission.IsDetached != 0)
                    continue;
                // Only the submissions that are kept get the back-link.
                submission.Application = this;
                opened.Add(submission);
            }
            // Replaces any list loaded before.
            _submissions = opened;
            return this;
        }
        /// <summary>Submissions open as rows and their folder trees load on use, so every open here is the optimized one.</summary>
        public virtual IEctdApplication Open(long appid, bool openedFromPrimaryApplication, bool useOptimized)
        {
            return Open(appid, null, openedFromPrimaryApplication);
        }
        /// <summary>Open reads the submissions without a privilege check, so bypassCheckPrivileges changes nothing here.</summary>
        public virtual IEctdApplication Open(long appid, long[] submissionList, bool openedFromPrimaryApplication, bool isIncludeDeleted, bool bypassCheckPrivileges)
        {
            return Open(appid, submissionList, openedFromPrimaryApplication, isIncludeDeleted);
        }
        /// <summary>
        /// Reloads this instance with app's record and submissions. It returns this instance, not
        /// app.
        /// </summary>
        public virtual IEctdApplication Open(IEctdApplication app)
        {
            return app == null ? null : Open(app.ID);
        }
        /// <summary>
        /// Each row of the first table becomes a new application through Data2Object. A null or
        /// table-less result gives an empty collection. None of these applications is opened.
        /// </summary>
        public virtual CollectionBase GetApplications()
        {
            EctdApplicationCollection applications = new EctdApplicationCollection();
            DataSet ds = GetDBApplicationRepository().GetAllApplications();
            if (ds == null || ds.Tables.Count == 0)
                return applications;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                IEctdApplication app = CreateApplication();
                app.Data2Object(row);
                applications.Add(app);
            }
            return applications;
        }
        /// <summary>
        /// Unlike Open, this builds a separate instance and reads no submissions; they load when
        /// its Submissions is first read.
        /// </summary>
        public virtual IEctdApplication GetApplication(long appid)
        {
            Data.Domain.EctdApplication model = GetDBApplicationRepository().Find(appid);
            if (model == null)
                return null;
            IEctdApplication app = CreateApplication();
            app.DataModel = model;
            return app;
        }
        /// <summary>
        /// A case-insensitive match over the full list from GetApplications, so every call reads
        /// all applications. The first match wins.
        /// </summary>
        public virtual IEctdApplication GetApplication(string applicationName)
        {
            foreach (IEctdApplication app in GetApplications())
            {
                if (string.Equals(app.Name, applicationName, StringComparison.OrdinalIgnoreCase))
                    return app;
            }
            return null;
        }
        public virtual List<IEctdApplication> GetApplication(List<string> array)
        {
            List<IEctdApplication> applications = new List<IEctdApplication>();
            // A null result from the repository counts as no applications.
            foreach (Data.Domain.EctdApplication model in GetDBApplicationRepository().GetEctdApplicationObjectList(array) ?? new List<Data.Domain.EctdApplication>())
            {
                IEctdApplication app = CreateApplication();
                app.DataModel = model;
                applications.Add(app);
            }
            return applications;
        }
        /// <summary>
        /// Passes the named application's submissions to the caller's predicate, or an empty
        /// collection when the name is unknown. The answer is whatever the predicate returns.
        /// </summary>
        public virtual bool IsNewSequenceValid(string appName, Func<CollectionBase, bool> predicate)
        {
            return predicate((CollectionBase)GetSubmisisons(appName));
        }
        public virtual bool Exists(string applicationName)
        {
            return GetDBApplicationRepository().IsApplicationExist(applicationName);
        }
        /// <summary>
        /// Resolves the name by a full scan, then reads the record and submissions again by key,
        /// into this instance.
        /// </summary>
        public virtual IEctdApplication Open(string applicationName)
        {
            IEctdApplication app = GetApplication(applicationName);
            return app == null ? null : Open(app.ID);
        }
        public virtual IEnumerable<ISubmission> GetSubmisisons(string applicationName)
        {
            // The submissions point back at their application (those of Submissions do), as the combined privileges read it.
            IEctdApplication app = GetApplication(applicationName);
            // An unknown name gives an empty collection, never null.
            return app == null ? new SubmissionCollection() : (SubmissionCollection)app.Submissions;
        }
        /// <summary>
        /// Each call asks a fresh submission object and caches nothing, unlike Submissions.
        /// </summary>
        public virtual CollectionBase GetSubmissionsbyKey(long applicationKey)
        {
            return CreateSubmission().GetSubmissions(applicationKey);
        }
        public virtual IFolderObject GetFolderObject(ISubmission sub, long folderNodeKey)
        {
            // A null submission, root node group or root folder gives an empty walk and a null
            // result. The first folder in pre-order with the key wins.
            foreach (IFolderObject folder in sub?.RootNodeGroup?.RootFolder == null ? new IFolderObject[0] : Flatten(sub.RootNodeGroup.RootFolder))
            {
                if (folder.ID == folderNodeKey)
                    return folder;
            }
            return null;
        }
        public virtual IFolderObject GetFolderObject(IEctdApplication application, long folderNodeKey)
        {
            // Submissions are searched in list order, and the first one holding the folder key
            // wins.
            foreach (ISubmission sub in application.Submissions)
            {
                IFolderObject folder = GetFolderObject(sub, folderNodeKey);
                if (folder != null)
                    return folder;
            }
            return null;
        }
        [Dependency, JsonIgnore]
        public Func<IDBAclEntryRepository> GetDBAclEntryRepository { get; set; }

        [Dependency, JsonIgnore]
        public Func<ILoginService> GetLoginService { get; set; }

        /// <summary>
        /// Supplies the map from region name to DTD versions that the tree queries expand.
        /// </summary>
        [Dependency, JsonIgnore]
        public Func<IObjectGenerator> ObjectGeneratorService { get; set; }

        /// <summary>The privileges of access entry rows taken together (any object of the type when no key); null when there are none.</summary>
        private static IPrivileges GetGrantedPrivilege(DataSet dsPriv, VELTATIA.TRS.DB.Interface.Tables.ObjectType objectType, long? objectKey, long userKey)
        {
            // No data set, or no table, means no entries, so the result is null.
            if (dsPriv == null || dsPriv.Tables.Count == 0)
                return null;
            // Builds a DataTable.Select filter. With a key it matches entries on that object.
            // Without one it matches any entry of the type for the user, which the library level
            // uses. Example: Application, key 42, user 7 gives "objecttype = {type} and objectkey
            // = 42 and userkey = 7".
            string filter = objectKey.HasValue
                ? string.Format("objecttype = {0} and objectkey = {1} and userkey = {2}", (int)objectType, objectKey.Value, userKey)
                : string.Format("objecttype = {0} and userkey = {1}", (int)objectType, userKey);
            return new GrantedObject().GetGrantedPrivilege(dsPriv.Tables[0].Select(filter));
        }

        /// <summary>
        /// Passes no regional object, so the region level is never consulted.
        /// </summary>
        public virtual IPrivileges GetPrivileges(IUser user)
        {
            return GetPrivileges(user, null);
        }
        public virtual IPrivileges GetPrivileges(IUser user, IRegionalObject regionalObject)
        {
            // The user's rights on this application, with those of its groups; none granted is the empty set.
            DataSet dsPriv = GetDBAclEntryRepository().GetApplicationPriv(user.ID, true, ID);
            // Falls back to an AccessPrivileges set with flags 0 instead of null, so callers such
            // as HasPrivilege can call GetPrivilege directly.
            return GetCombinedApplicationUserPrivilege(regionalObject, dsPriv, ID, user)
                ?? new VELTATIA.TRS.Common.Security.Base.Privileges(typeof(AccessPrivileges), 0);
        }
        public virtual IPrivileges GetCombinedApplicationUserPrivilege(IRegionalObject regional, DataSet dsPriv, long appid, ISecurityObject user)
        {
            // The user's own rights, merged with those of each of its groups; null when nothing is granted to any.
            IPrivileges privileges = GetApplicationUserPrivilege(regional, dsPriv, appid, user.ID);
            // Anything other than an IUser, such as a group, gets only its own entries. Group
            // membership is walked only for users.
            if (!(user is IUser))
                return privileges;
            VELTATIA.TRS.Common.Security.Base.Privileges combiner = new VELTATIA.TRS.Common.Security.Base.Privileges();
            // A null GetRelations(true) result counts as no groups.
            foreach (ISecurityObject group in user.GetRelations(true) ?? new ArrayList())
            {
                IPrivileges groupPrivileges = GetApplicationUserPrivilege(regional, dsPriv, appid, group.ID);
                if (groupPrivileges == null)
                    continue;
                // The first granted set is taken as it is, and each later one is merged in with
                // CombinePrivilege. Example: if the user has nothing and groups A and B both
                // grant, the result is CombinePrivilege(A, B). Groups without entries are skipped.
                privileges = privileges == null ? groupPrivileges : combiner.CombinePrivilege(typeof(AccessPrivileges), privileges, groupPrivileges);
            }
            return privileges;
        }
        public virtual IPrivileges IsNonePrivilegeUser(DataSet dsPriv, ISecurityObject user)
        {
            return IsNonePrivilege(dsPriv, user.ID);
        }
        /// <summary>
        /// Both object key and user key are secu, so this matches the user-type entry the object
        /// holds on itself.
        /// </summary>
        public virtual IPrivileges IsNonePrivilege(DataSet dsPriv, long secu)
        {
            // The entry on the security object itself (Disabled refuses it everything); null when it has none.
            return GetGrantedPrivilege(dsPriv, VELTATIA.TRS.DB.Interface.Tables.ObjectType.User, secu, secu);
        }
        public virtual DataSet GetEctdApplicationTree(bool bAllColumn)
        {
            return GetDBApplicationRepository().GetEctdApplicationTree(bAllColumn);
        }
        public virtual DataSet GetEctdApplicationTree(bool bAllColumn, bool includeDeletedApp)
        {
            // Without deleted applications this is the plain tree. With them, the regional query
            // gets every known region and version and true as its third argument.
            if (!includeDeletedApp)
                return GetEctdApplicationTree(bAllColumn);
            // Every region and version the program knows, as "REGION;version".
            List<string> regions = new List<string>();
            // A null map counts as empty. Example: {US: [2.01, 3.3]} adds "US;2.01" and "US;3.3".
            foreach (KeyValuePair<string, IList<string>> region in ObjectGeneratorService().GetRegionDtdInfos() ?? new Dictionary<string, IList<string>>())
                regions.AddRange(region.Value.Select(version => region.Key + ";" + version));
            return GetDBApplicationRepository().GetEctdApplicationTreeByRegional(bAllColumn, regions, true);
        }
        /// <summary>
        /// Region names match case-insensitively. Names missing from the map add nothing, so if
        /// none match, an empty list goes to the store.
        /// </summary>
        public virtual DataSet GetEctdApplicationTree(bool bAllColumn, params string[] regionNames)
        {
            // The store matches "REGION;version" entries: every version of each named region (none for a region without DTDs).
            List<string> regions = (ObjectGeneratorService().GetRegionDtdInfos() ?? new Dictionary<string, IList<string>>())
                .Where(region => regionNames.Contains(region.Key, StringComparer.OrdinalIgnoreCase))
                .SelectMany(region => region.Value.Select(version => region.Key + ";" + version)).ToList();
            return GetDBApplicationRepository().GetEctdApplicationTreeByRegional(bAllColumn, regions);
        }
        /// <summary>
        /// Deleted applications are never included.
        /// </summary>
        public virtual DataSet GetGrantedApplicationDataSet(ISecurityObject user, bool combined, bool bAllColumn, IRegionalObject regionalObjectService = null)
        {
            return GetGrantedAndDeletedApplicationDataSet(user, combined, bAllColumn, regionalObjectService, false);
        }
        public virtual DataSet GetGrantedAndDeletedApplicationDataSet(ISecurityObject user, bool combined, bool bAllColumn, IRegionalObject regionalObjectService = null, bool includeDeletedApp = false)
        {
            // The application rows the user is granted, each with its rights in the "priv" column. A user
            // refused everything (Disabled on the user) gets none.
            DataSet tree = GetEctdApplicationTree(bAllColumn, includeDeletedApp);
            // Clone copies the schema only, so granted starts empty with the tree's columns. That
            // empty set is returned when the tree has no table.
            DataSet granted = tree.Clone();
            if (tree.Tables.Count == 0)
                return granted;
            DataTable table = granted.Tables[0];
            if (!table.Columns.Contains("priv"))
                table.Columns.Add("priv", typeof(long));
            else
            {
                // The tree reads it as a constant column; here it carries each application's rights.
                table.Columns["priv"].ReadOnly = false;
                // Changing DataType works here only because the cloned table has no rows yet.
                table.Columns["priv"].DataType = typeof(long);
            }
            // Entries on applications are kept for the eCTD product (1), as granting them stores them.
            DataSet dsPriv = GetDBAclEntryRepository().GetPrivilegeDataSet(user.ID, user is IUser, combined, 1,
                new[] { (int)VELTATIA.TRS.DB.Interface.Tables.ObjectType.User, (int)VELTATIA.TRS.DB.Interface.Tables.ObjectType.Application, (int)VELTATIA.TRS.DB.Interface.Tables.ObjectType.Region, (int)VELTATIA.TRS.DB.Interface.Tables.ObjectType.Library });
            // The entry query above reads user, application, region and library entries for the
            // product key 1 in one set, and every later check filters it in memory. Disabled on
            // the user's own entry returns the empty, columned table before any row is checked.
            IPrivileges none = IsNonePrivilegeUser(dsPriv, user);
            if (none != null && none.GetPrivilegeFlag(typeof(AccessPrivileges)) == (long)AccessPrivileges.Disabled)
                return granted;
            foreach (DataRow row in tree.Tables[0].Rows)
            {
                // A null application key becomes 0.
                long appKey = row["applicationkey"] == DBNull.Value ? 0 : Convert.ToInt64(row["applicationkey"]);
                // The region column is optional. A row without it, or without a region service,
                // skips the region level.
                string region = tree.Tables[0].Columns.Contains("region") && row["region"] != DBNull.Value ? row["region"].ToString() : null;
                IRegionalObject regional = region == null ? null : regionalObjectService?.GetRegionalByName(region);
                // combined picks the group-merged rights; otherwise only the object's own entries
                // count.
                IPrivileges privileges = combined ? GetCombinedApplicationUserPrivilege(regional, dsPriv, appKey, user) : GetApplicationUserPrivilege(regional, dsPriv, appKey, user.ID);
                long flags = privileges?.GetPrivilegeFlag(typeof(AccessPrivileges)) ?? 0;
                // A row is skipped when no level grants it or when its flags equal Disabled
                // exactly. All other flags are kept.
                if (privileges == null || flags == (long)AccessPrivileges.Disabled)
                    continue;
                // ImportRow copies the row into granted's table, then the new last row gets the
                // flags. For example, a row granted flags 5 shows priv 5.
                table.ImportRow(row);
                table.Rows[table.Rows.Count - 1]["priv"] = flags;
            }
            return granted;
        }
        public virtual IPrivileges GetApplicationUserPrivilege(IRegionalObject regional, DataSet dsPriv, long appID, long secu)
        {
            // Rights set on the application win; else those on its region; else those on the whole library.
            IPrivileges privileges = GetGrantedPrivilege(dsPriv, VELTATIA.TRS.DB.Interface.Tables.ObjectType.Application, appID, secu);
            // The region level is used only when a regional object is supplied.
            if (privileges == null && regional != null)
                privileges = GetGrantedPrivilege(dsPriv, VELTATIA.TRS.DB.Interface.Tables.ObjectType.Region, regional.ID, secu);
            // The library level is matched without an object key.
            return privileges ?? GetGrantedPrivilege(dsPriv, VELTATIA.TRS.DB.Interface.Tables.ObjectType.Library, null, secu);
        }
        /// <summary>
        /// A null status from the store reads as 0.
        /// </summary>
        public virtual int GetLeafNodeStatus(long leafNodeKey)
        {
            return (int)(GetDBLeafNodeRepository().GetLeafNodeStatus(leafNodeKey) ?? 0);
        }
        public virtual bool IsSequenceExist(string applicationName, int sequence)
        {
            return CreateSubmission().Exists(applicationName, sequence);
        }
        /// <summary>
        /// The new and old sequence numbers go straight to the submission layer.
        /// </summary>
        public virtual bool IsSequenceExist(string applicationName, int newSequenceNumber, int oldSequenceNumber)
        {
            return CreateSubmission().Exists(applicationName, newSequenceNumber, oldSequenceNumber);
        }
        public virtual bool HasPrivilege(long applicationKey, long submissionKey, AccessPrivileges privCode)
        {
            // A sequence is checked by the sequence; the application alone by the logged-in user's rights on it.
            if (submissionKey > 0)
                return CreateSubmission().HasPrivilege(applicationKey, submissionKey, privCode);
            // A missing login service or no logged-in user means no right.
            IUser user = GetLoginService?.Invoke()?.User;
            if (user == null)
                return false;
            // Reuses this instance when the key is its own ID; otherwise the record is read into a
            // new instance without submissions. An unknown key means no right. This class's
            // GetPrivileges never returns null, so no grant gives the zero-flag set.
            IEctdApplication application = applicationKey == ID ? this : GetApplication(applicationKey);
            return application != null && application.GetPrivileges(user).GetPrivilege(privCode);
        }
        public virtual bool Exists(string application, int sequence)
        {
            return IsSequenceExist(application, sequence);
        }
        /// <summary>
        /// IDs are joined with commas in Submissions order, for example "12,15,20". No submissions
        /// gives an empty string.
        /// </summary>
        public virtual string GetStringSubbmissionID()
        {
            return string.Join(",", Submissions.Cast<ISubmission>().Select(s => s.ID.ToString()));
        }
        /// <summary>
        /// Affects only later Open calls; submissions already open stay as they are.
        /// </summary>
        public virtual void SetFilterDetach(bool isFilterDetach)
        {
            _filterDetach = isFilterDetach;
        }
        public virtual IEctdApplication LoadSimpleAppIncludeDeletedApp(long appID, bool isIncludeDeleted)
        {
            DataSet ds = isIncludeDeleted ? GetDBApplicationRepository().GetSimpleApplicationIncludeDeletedAppByKey(appID) : GetDBApplicationRepository().GetSimpleApplicationByKey(appID);
            // No row gives null and leaves DataModel unchanged. _submissions is not touched, so
            // any loaded submissions stay.
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return null;
            Data2Object(ds.Tables[0].Rows[0]);
            return this;
        }
        /// <summary>
        /// Holds nothing to release.
        /// </summary>
        public override void Dispose()
        {
        }
        public virtual void UpdateWith(IEctdApplication sibling)
        {
            // Takes over the sibling's stored state; applying the same sibling again changes nothing.
            if (sibling == null || ReferenceEquals(sibling, this))
                return;
            // Only the record is taken over; the loaded submissions stay as they are.
            DataModel = sibling.DataModel;
        }
        public virtual int InternalGetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// Sets both fields and writes the record at once, with no separate save step.
        /// </summary>
        public virtual void UpdateApplicationInfo(string name, string description)
        {
            Name = name;
            Description = description;
            UpdateDb();
        }
        /// <summary>Read on first use; the JSON answer leaves them out (each points back at its application).</summary>
        [JsonIgnore]
        public virtual System.Collections.CollectionBase Submissions
        {
            get
            {
                // Loads only when nothing is loaded yet and the submission factory is set.
                if (_submissions == null && CreateSubmissionService != null)
                {
                    // The submissions read on first use point back at their application, as those Open loads do;
                    // an application no container built (the empty one of a name not found) reads none.
                    _submissions = GetSubmissionsbyKey(ID);
                    // A null result stays null, so the next read tries again.
                    foreach (ISubmission submission in _submissions?.Cast<ISubmission>() ?? Enumerable.Empty<ISubmission>())
                        submission.Application = this;
                }
                return _submissions;
            }
            // The setter neither back-links nor filters, and null makes the next read load again.
            set { _submissions = value; }
        }
        public virtual ILeafObject GetModifiedLeaf(ILeafObject leaf, bool isPreserveLeafID = true)
        {
            // The leaf of an earlier sequence whose id the leaf names as the one it modifies; else the one its
            // modified-file path names.
            if (leaf == null)
                return null;
            // With no modified-file id, only the path is used.
            if (string.IsNullOrEmpty(leaf.ModifiedFileID))
                return GetModifiedLeafByHref(leaf);
            // A leaf with no submission is compared against int.MaxValue, so every sequence counts
            // as earlier.
            int sequence = leaf.Submission?.SequenceNumber ?? int.MaxValue;
            // The nearest earlier sequence is tried first. Example: a leaf in sequence 3 searches
            // 2, then 1, then 0.
            foreach (ISubmission submission in Submissions.Cast<ISubmission>().Where(s => s.SequenceNumber < sequence).OrderByDescending(s => s.SequenceNumber))
            {
                // isPreserveLeafID picks the first of SelectLeavesPreserveLeafID; otherwise
                // SelectLeaf is used.
                ILeafObject found = isPreserveLeafID ? submission.SelectLeavesPreserveLeafID(leaf.ModifiedFileID).FirstOrDefault() : submission.SelectLeaf(leaf.ModifiedFileID);
                if (found != null)
                    return found;
            }
            // When no earlier sequence holds the id, the path is tried.
            return GetModifiedLeafByHref(leaf);
        }
        public virtual ILeafObject GetModifiedLeafByHref(ILeafObject leaf)
        {
            // The leaf that the modified-file path names: "../0000/m2/file.pdf" is the leaf with href
            // "m2/file.pdf" in sequence 0000.
            string modified = leaf?.ModifiedFile;
            if (string.IsNullOrEmpty(modified))
                return null;
            // The anchor after "#" is dropped and the rest is split on "/". A submission's Name
            // may appear anywhere among the segments, and what follows it is joined into the href.
            // Sequences are tried in list order and are not limited to earlier ones.
            string[] parts = modified.Split('#')[0].Split('/');
            foreach (ISubmission submission in Submissions)
            {
                int at = Array.IndexOf(parts, submission.Name);
                if (at < 0)
                    continue;
                ILeafObject found = submission.GetLeafFromHRef(string.Join("/", parts.Skip(at + 1)));
                if (found != null)
                    return found;
            }
            return null;
        }
        /// <summary>
        /// Resolves through the reference leaf, not Submissions, so no submissions load.
        /// </summary>
        public virtual ILeafObject GetLeaf(long leafNodeKey, ILeafObject refLeaf)
        {
            return refLeaf.GetLeafObject(leafNodeKey);
        }
        public virtual ILeafObject GetLeaf(long leafNodeKey)
        {
            // Scans each submission's Leaves collection, skipping items that are not ILeafObject;
            // the first ID match wins. A null Submissions counts as empty.
            foreach (ISubmission submission in Submissions ?? new SubmissionCollection())
            {
                foreach (object item in submission.Leaves)
                {
                    if (item is ILeafObject leaf && leaf.ID == leafNodeKey)
                        return leaf;
                }
            }
            return null;
        }
        public virtual IList<ILeafObject> GetLeaves(Dictionary<long, string> leaves)
        {
            // Keys without a found leaf are dropped, and the string values are not read. Each key
            // rescans every submission.
            return leaves.Keys.Select(key => GetLeaf(key)).Where(leaf => leaf != null).ToList();
        }
        public virtual IList<ILeafObject> GetLeaves(Dictionary<long, string> leaves, ILeafObject refLeaf)
        {
            // Like GetLeaves, but resolves every key through the reference leaf.
            return leaves.Keys.Select(key => refLeaf.GetLeafObject(key)).Where(leaf => leaf != null).ToList();
        }
        public virtual string Name
        {
            get { return DataModel.ApplicationName; }
            set { DataModel.ApplicationName = value; }
        }
        public virtual string Description
        {
            get { return DataModel.Description; }
            set { DataModel.Description = value; }
        }
        /// <summary>
        /// Starts as an empty record, so ID, Name and Description work before any load.
        /// </summary>
        public virtual Data.Domain.EctdApplication DataModel { get; set; } = new Data.Domain.EctdApplication();
        public virtual void InsertDb()
        {
            // A null key from AddNew becomes 0.
            ID = GetDBApplicationRepository().AddNew(DataModel).GetValueOrDefault();
        }
        public virtual void UpdateDb()
        {
            GetDBApplicationRepository().Update(DataModel);
        }
        /// <summary>
        /// Deletes by ID only; the in-memory record and submissions are left as they are.
        /// </summary>
        public virtual void DeleteDb()
        {
            GetDBApplicationRepository().Delete(ID);
        }
        public virtual Data.Domain.EctdApplication Data2Object(DataRow row)
        {
            // Replaces the whole record with the row converted by column.
            DataModel = ObjectExtension.ConvertToModel<Data.Domain.EctdApplication>(row);
            return DataModel;
        }
            #region Granted submissions and applications by region
        [Dependency, JsonIgnore]
        public Func<IGrantedSubmission> CreateGrantedSubmission { get; set; }

        [Dependency, JsonIgnore]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// The submission of this application with the sequence number, when the logged-in user is
        /// granted it (combined: with the privileges of the user's groups); null otherwise.
        /// </summary>
        public virtual ISubmission GetGrantedSubmission(int sequenceNumber, bool combined)
        {
            // The login user becomes null when it is not an ISecurityObject.
            var user = GetServiceHelper().LoginService.User as ISecurityObject;
            foreach (IGrantedSubmission granted in CreateGrantedSubmission().GetGrantedSubmissions(this, user, combined))
            {
                if (granted.Submission != null && granted.Submission.SequenceNumber == sequenceNumber)
                    return granted.Submission;
            }
            return null;
        }

        /// <summary>
        /// The applications granted to the logged-in user, with the privileges of the user's groups.
        /// </summary>
        public virtual DataSet GetGrantedApplicationDataSet()
        {
            // Passes no regional service, so the region level of rights is never consulted.
            return GetGrantedApplicationDataSet(GetServiceHelper().LoginService.User as ISecurityObject, true, true);
        }

        /// <summary>
        /// The granted applications that have a submission in one of the regions. regions is a
        /// comma-separated list of region types ("us,eu"); with includedVersion each entry is
        /// "type;version" ("us;2.01"). The rows keep the columns of the granted data set.
        /// </summary>
        public virtual DataSet GetGrantedApplicationDataSetByRegion(ISecurityObject user, bool combined, bool bAllColumn, string regions, IRegionalObject regionalObjectService = null, bool includedVersion = false)
        {
            DataSet granted = GetGrantedApplicationDataSet(user, combined, bAllColumn, regionalObjectService);
            // Null or empty regions returns the full granted set unfiltered.
            if (granted == null || granted.Tables.Count == 0 || string.IsNullOrEmpty(regions))
                return granted;

            // Entries are split on commas, empty ones dropped and the rest trimmed: " us, ,eu"
            // gives [us, eu].
            var regionList = regions.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(r => r.Trim()).ToList();
            var applicationKeys = new HashSet<long>();
            if (includedVersion)
            {
                // Versioned entries go straight to the regional tree query.
                DataSet tree = GetDBApplicationRepository().GetEctdApplicationTreeByRegional(false, regionList);
                foreach (DataRow row in tree.Tables[0].Rows)
                    applicationKeys.Add(Convert.ToInt64(row["applicationkey"]));
            }
            else
            {
                // Each region type is queried on its own, and the key set collects the union.
                foreach (string region in regionList)
                {
                    foreach (DataRow row in GetDBApplicationRepository().GetApplicationByRegional(region).Rows)
                        applicationKeys.Add(Convert.ToInt64(row["applicationkey"]));
                }
            }

            DataTable table = granted.Tables[0];
            // Select() returns a snapshot array, so rows can be removed from the table during the
            // loop. Rows whose key is in no listed region are removed.
            foreach (DataRow row in table.Select())
            {
                if (!applicationKeys.Contains(Convert.ToInt64(row["applicationkey"])))
                    table.Rows.Remove(row);
            }
            return granted;
        }
        #endregion
            #region Extended access
        // Extended access is kept in the ACL bitmap table, one row per security object, submission (ObjectKey) and node
        // kind (ObjectType.FolderNode or LeafNode); BitmapData holds the node keys, eight bytes each: a denied (hidden)
        // node as its key, an allowed one (shown again although a group hides it) as its key negated.
        private DataTable _extendedAccess;

        [Dependency, JsonIgnore]
        public Func<IDBAclBitmapServiceFactory> GetDBAclBitmapServiceFactory { get; set; }

        public virtual DataTable LockSectionList { get; set; }

        private static long[] ReadNodeKeys(object bitmapData)
        {
            // Any value that is not a byte array, such as DBNull, gives no keys. Trailing bytes
            // short of eight are ignored.
            byte[] bytes = bitmapData as byte[] ?? new byte[0];
            return Enumerable.Range(0, bytes.Length / 8).Select(i => BitConverter.ToInt64(bytes, i * 8)).ToArray();
        }

        /// <summary>
        /// The inverse of ReadNodeKeys in the same BitConverter byte order, so reading the written
        /// bytes returns the same keys in order.
        /// </summary>
        private static byte[] WriteNodeKeys(IEnumerable<long> keys)
        {
            return keys.SelectMany(BitConverter.GetBytes).ToArray();
        }

        public virtual (List<long>, List<long>) GetExtendedAccess(long securityKey, bool isCombined, int numberOfGroups, DataTable aclEntries = null)
        {
            // Given rows replace the cache. Otherwise the cached rows are used, read from the
            // store only once. The cache holds whichever rows were set last, whatever securityKey
            // is asked for, until a save clears it.
            if (aclEntries != null)
                _extendedAccess = aclEntries;
            else if (_extendedAccess == null)
                _extendedAccess = ReadExtendedAccess(securityKey);
            // Returns the hidden folder keys first, then the hidden leaf keys.
            return (HiddenNodes(_extendedAccess, (int)DB.Interface.Tables.ObjectType.FolderNode, securityKey, isCombined, numberOfGroups),
                HiddenNodes(_extendedAccess, (int)DB.Interface.Tables.ObjectType.LeafNode, securityKey, isCombined, numberOfGroups));
        }

        /// <summary>The nodes the security object denies, and with isCombined those every group denies, less the ones it allows.</summary>
        private static List<long> HiddenNodes(DataTable entries, int objectType, long securityKey, bool isCombined, int numberOfGroups)
        {
            var denied = new HashSet<long>();
            var allowed = new HashSet<long>();
            var groupDenials = new Dictionary<long, HashSet<long>>();
            foreach (DataRow row in entries.Rows)
            {
                if (Convert.ToInt32(row["ObjectType"]) != objectType)
                    continue;
                long principal = Convert.ToInt64(row["UserKey"]);
                foreach (long entry in ReadNodeKeys(row["BitmapData"]))
                {
                    // The sign marks denied or allowed; the node key is its absolute value.
                    long key = Math.Abs(entry);
                    if (principal == securityKey)
                        (entry > 0 ? denied : allowed).Add(key);
                    else if (entry > 0)
                    {
                        // Rows of other principals count only denials, per node and by distinct
                        // principal; their allowances are ignored.
                        if (!groupDenials.ContainsKey(key))
                            groupDenials[key] = new HashSet<long>();
                        groupDenials[key].Add(principal);
                    }
                }
            }
            // With isCombined, a node is hidden when at least numberOfGroups distinct other
            // principals deny it. Example: with numberOfGroups 2, if A and B deny 10 and only A
            // denies 11, then 10 is hidden and 11 is not.
            if (isCombined && numberOfGroups > 0)
                denied.UnionWith(groupDenials.Where(g => g.Value.Count >= numberOfGroups).Select(g => g.Key));
            // The object's own allowances override both its own denials and group denials.
            denied.ExceptWith(allowed);
            return denied.ToList();
        }

        /// <summary>The security object's own extended access rows for the opened submissions.</summary>
        private DataTable ReadExtendedAccess(long securityKey)
        {
            // Both node kinds are fetched in one call per submission, as a comma-separated list of
            // their type numbers.
            string objectTypes = $"{(int)DB.Interface.Tables.ObjectType.FolderNode},{(int)DB.Interface.Tables.ObjectType.LeafNode}";
            var service = GetDBAclBitmapServiceFactory().CreateChannel();
            try
            {
                DataTable result = null;
                // One call per submission, with the rows merged into the first table returned. No
                // submissions gives an empty table, which HiddenNodes reads as no entries.
                foreach (ISubmission submission in Submissions ?? new SubmissionCollection())
                {
                    DataTable rows = service.GetAclBitmapByUserAndSubmission(securityKey.ToString(), submission.ID, objectTypes);
                    if (result == null)
                        result = rows;
                    else if (rows != null)
                        result.Merge(rows);
                }
                return result ?? new DataTable();
            }
            finally
            {
                (service as IDisposable)?.Dispose();
            }
        }

        public virtual bool SaveExtendedAccessPrivileges(ISecurityObject security, IEctdApplication ectdApp, ISubmission submission, string[] allowAddedNode, string[] denyAddedNode, string[] allowAddedFolder, string[] denyAddedFolder, Dictionary<string, string> addedParentNodeIdDictionary, Dictionary<string, string> nodeParentIdDictionary)
        {
            // A null security object or submission returns false without touching the store.
            if (security == null || submission == null)
                return false;
            var service = GetDBAclBitmapServiceFactory().CreateChannel();
            try
            {
                SaveExtendedAccess(service, security.ID, submission.ID, (int)DB.Interface.Tables.ObjectType.LeafNode, allowAddedNode, denyAddedNode);
                SaveExtendedAccess(service, security.ID, submission.ID, (int)DB.Interface.Tables.ObjectType.FolderNode, allowAddedFolder, denyAddedFolder);
                // Both caches are cleared so the next GetExtendedAccess rereads. ectdApp's cache
                // is cleared only when it is this concrete class.
                _extendedAccess = null;
                if (ectdApp is EctdApplication opened)
                    opened._extendedAccess = null;
                if (Log.IsInfoEnabled)
                    Log.Info($"Extended access of {security.ID} on submission {submission.ID} saved: leaves {string.Join(", ", addedParentNodeIdDictionary?.Values ?? Enumerable.Empty<string>())}; folders {string.Join(", ", nodeParentIdDictionary?.Values ?? Enumerable.Empty<string>())}");
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is logged and gives false. If the folder save fails, the leaf save
                // has already been written.
                Log.Error("SaveExtendedAccessPrivileges threw exception", ex);
                return false;
            }
            finally
            {
                (service as IDisposable)?.Dispose();
            }
        }

        /// <summary>Merges the added keys into the stored row of one node kind and writes it back.</summary>
        private static void SaveExtendedAccess(IDBAclBitmapService service, long securityKey, long submissionKey, int objectType, string[] allowAdded, string[] denyAdded)
        {
            var denied = new HashSet<long>();
            var allowed = new HashSet<long>();
            DataTable stored = service.GetAclBitmapByUserAndSubmission(securityKey.ToString(), submissionKey, objectType.ToString());
            // Stored positive keys go to denied and negative keys to allowed.
            foreach (DataRow row in stored?.Rows.Cast<DataRow>() ?? new DataRow[0])
            {
                foreach (long entry in ReadNodeKeys(row["BitmapData"]))
                    (entry > 0 ? denied : allowed).Add(Math.Abs(entry));
            }
            // long.Parse throws on a non-numeric key, and the caller catches it.
            var allowKeys = (allowAdded ?? new string[0]).Select(long.Parse).ToList();
            var denyKeys = (denyAdded ?? new string[0]).Select(long.Parse).ToList();
            // A newly allowed key leaves denied, and a newly denied key leaves allowed. Example:
            // stored deny {10} with allowAdded {10} gives denied {} and allowed {10}. A key in
            // both lists ends in both sets, and HiddenNodes then shows it.
            denied.ExceptWith(allowKeys);
            denied.UnionWith(denyKeys);
            allowed.ExceptWith(denyKeys);
            allowed.UnionWith(allowKeys);

            // The old rows are deleted and at most one row is written back, with the denied keys
            // first and then the negated allowed keys. When both sets are empty, no row remains.
            service.DeleteByUserAndSubmission(securityKey, submissionKey, objectType);
            if (denied.Count + allowed.Count > 0)
                service.AddNew(new VelvovoAclBitmap { UserKey = securityKey, ObjectKey = submissionKey, ObjectType = objectType, BitmapData = WriteNodeKeys(denied.Concat(allowed.Select(k => -k))) });
        }
        #endregion
    }
}
