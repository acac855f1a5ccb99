/*
 * Models one sequence of an eCTD application. Its identity, number, status and folders sit in an
 * EctdSubmission data model, and many properties read and write that model directly. Repositories
 * and services arrive as injected factory delegates and are resolved at the moment of use. Leaves
 * are gathered again on every read of Leaves by walking the root node group's folder tree, and
 * most leaf lookups scan that list in depth-first order. Privilege checks go through the
 * granted-submission service for the user of the login service. InsertDb assigns the ID that the
 * top node groups created afterwards take as their submission key.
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
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Nearly every member is virtual, and several here do nothing or throw, so subclasses can
    /// supply region- or server-specific behaviour by overriding them.
    /// </summary>
    public class Submission : IdObject, ISubmission
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Submission));

        /// <summary>
        /// Unity builds the object through this parameterless constructor and then fills the
        /// [Dependency] properties. An instance made with plain new has all factory delegates null,
        /// and any member that invokes one throws a NullReferenceException.
        /// </summary>
        [InjectionConstructor]
        public Submission()
        {
        }

        /// <summary>
        /// The key lives in the data model, so replacing DataModel (Data2Object, UpdateWith,
        /// GetSubmission) also changes ID.
        /// </summary>
        public override long ID
        {
            get { return DataModel.SubmissionKey; }
            set { DataModel.SubmissionKey = value; }
        }

        /// <summary>
        /// Invoked at each use rather than cached, so the container resolves a repository for each
        /// operation.
        /// </summary>
        [Dependency]
        public Func<IDBSubmissionRepository> GetDBSubmissionRepository { get; set; }

        [Dependency]
        public Func<ISubmission> CreateSubmissionService { get; set; }

        [Dependency]
        public Func<INodeGroup> CreateNodeGroupService { get; set; }

        /// <summary>
        /// Reads only the first table. A null DataSet or one with no tables gives an empty
        /// collection rather than null.
        /// </summary>
        private CollectionBase ToSubmissions(DataSet ds)
        {
            SubmissionCollection submissions = new SubmissionCollection();
            if (ds == null || ds.Tables.Count == 0)
                return submissions;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // Each row gets its own instance from the injected factory and is filled from the
                // row through Data2Object.
                ISubmission submission = CreateSubmission();
                submission.Data2Object(row);
                submissions.Add(submission);
            }
            return submissions;
        }

        [Dependency]
        public Func<IDBLeafNodeRepository> GetDBLeafNodeRepository { get; set; }

        [Dependency]
        public Func<IObjectGenerator> ObjectGeneratorService { get; set; }

        [Dependency]
        public Func<IGrantedSubmission> GrantedSubmission { get; set; }

        /// <summary>All leaves under the root node group, as a leaf collection (the pads take them so).</summary>
        protected virtual ArrayList CollectLeaves()
        {
            LeafObjectCollection leaves = new LeafObjectCollection();
            // With no root node group or no root folder, the result is an empty collection.
            if (RootNodeGroup?.RootFolder != null)
                CollectLeaves(RootNodeGroup.RootFolder, leaves);
            return leaves;
        }

        /// <summary>
        /// Depth-first: a folder's own leaves are added before those of its subfolders, in
        /// subfolder order. For example, a root with leaf A and subfolder S holding leaf B gives
        /// [A, B]. Null Leaves or SubFolders lists are skipped.
        /// </summary>
        private static void CollectLeaves(IFolderObject folder, LeafObjectCollection leaves)
        {
            if (folder.Leaves != null)
                leaves.AddRange(folder.Leaves);
            if (folder.SubFolders == null)
                return;
            foreach (IFolderObject sub in folder.SubFolders)
                CollectLeaves(sub, leaves);
        }

        /// <summary>True when a leaf of this submission has the href; the server submission asks the database.</summary>
        protected virtual bool ContainsLeaf(string href)
        {
            // Rebuilds the leaf list and scans it, so each call walks the whole folder tree.
            return GetLeafFromHRef(href) != null;
        }

        /// <summary>
        /// The href matches case-insensitively and the parent folder's template node id matches
        /// with ordinal ==. The first hit in depth-first order is returned. Leaves without a parent
        /// folder never match.
        /// </summary>
        public virtual ILeafObject GetLeafFromHRefFolderNodeTemplateId(string href, string folderNodeTemplateId)
        {
            foreach (ILeafObject leaf in Leaves)
            {
                if (leaf != null && string.Equals(leaf.xlinkHref, href, StringComparison.OrdinalIgnoreCase)
                    && leaf.ParentFolder != null && leaf.ParentFolder.TemplateNodeID == folderNodeTemplateId)
                    return leaf;
            }
            return null;
        }

        /// <summary>Privileges of the security object on this submission; combined adds those of its groups.</summary>
        protected virtual IPrivileges GetPrivileges(ISecurityObject secuObj, bool combined)
        {
            // The combined path goes through GetPrivileges(user, regionalObject) with no regional
            // object, so group rights are merged by the granted-submission service.
            if (combined)
                return GetPrivileges(secuObj, null);
            // Only the entries of the security object itself on this sequence.
            DataSet grantedDataSet = GrantedSubmission().GetAllPrivilgeDataSet(secuObj, false, ApplicationKey, ID);
            // The filter keeps rows for this submission's object type, key and user. For ID 42 and
            // user 7 the key and user parts read "objectkey = 42 and userkey = 7". A null or
            // table-less DataSet gives no rows.
            DataRow[] rows = grantedDataSet == null || grantedDataSet.Tables.Count == 0 ? new DataRow[0]
                : grantedDataSet.Tables[0].Select(string.Format("objecttype = {0} and objectkey = {1} and userkey = {2}", (int)VELTATIA.TRS.DB.Interface.Tables.ObjectType.Submission, ID, secuObj.ID));
            // When no granted privilege can be built from the rows, the result is an empty set
            // with value 0, not null.
            return new GrantedObject().GetGrantedPrivilege(rows) ?? new VELTATIA.TRS.Common.Security.Base.Privileges(typeof(AccessPrivileges), 0);
        }

        /// <summary>Read-only privileges, for a submission the user may only look at.</summary>
        protected virtual IPrivileges SetReadPrivileges()
        {
            // A fresh set holding the Read flag alone. Lock and SetAllUsersReadAccessForSubmission
            // both use it.
            return new VELTATIA.TRS.Common.Security.Base.Privileges(typeof(AccessPrivileges), (long)AccessPrivileges.Read);
        }

        /// <summary>Creates the metadata node group under the regional node group; done by the server submission.</summary>
        protected virtual void CreateRegionalMetadata(INodeGroup regionalNodeGroup)
        {
            // Always throws in this class. Callers need a subclass that overrides it.
            throw new NotSupportedException("Regional metadata is created by the server submission.");
        }

        public virtual System.Configuration.Configuration RegionConfiguration { get; set; }
        public virtual System.Configuration.Configuration IchConfiguration { get; set; }
        public virtual System.Configuration.Configuration ElnerenConfiguration { get; set; }
        public virtual String PrimarySubmissionCompiledPath { get; set; }
        public virtual Int32 SequenceNumber
        {
            // An unset sequence number in the model reads as 0.
            get { return (int)(DataModel.SequenceNumber ?? 0); }
            set { DataModel.SequenceNumber = value; }
        }
        public virtual Int64 PrimaryApplicationKey { get; set; }
        public virtual Int64 ApplicationKey
        {
            get { return DataModel.ApplicationKey; }
            set { DataModel.ApplicationKey = value; }
        }
        public virtual String ProductName { get; set; }
        public virtual Int64 Status
        {
            // An unset status reads as 0. The four-argument UpdateSubmissionInfo treats 0 as "keep
            // the current status".
            get { return DataModel.Status ?? 0; }
            set { DataModel.Status = value; }
        }
        public virtual DateTime SubmissionDate { get; set; }
        public virtual Int32[] RelatedSequenceNumbers { get; protected set; }
        public virtual Int32[] RelatingSequenceNumbers { get; protected set; }
        public virtual String PrimaryAppTypeDescription { get; set; }
        public virtual String PrimaryApplicationNumber { get; set; }
        public virtual String PrimarySequenceNumber { get; set; }
        public virtual String ProductType { get; set; }
        public virtual String Destination
        {
            get { return DataModel.Destination; }
            set { DataModel.Destination = value; }
        }
        public virtual IEctdApplication Application
        {
            get { return application; }
            set { application = value; }
        }
        public virtual string SubmissionType { get; set; }
        public virtual String CompanyName { get; set; }
        public virtual CollectionBase Folders { get; set; }
        public virtual CollectionBase NodeExtensions { get; protected set; }
        public virtual DateTime CreationDate
        {
            // An unset creation date reads as DateTime.MinValue.
            get { return DataModel.CreationDate ?? DateTime.MinValue; }
            set { DataModel.CreationDate = value; }
        }
        public virtual string LocatorID
        {
            get { return DataModel.LocatorId; }
            set { DataModel.LocatorId = value; }
        }
        public virtual IEctdTemplate RegionalTemplate { get; set; }
        public virtual IEctdTemplate IchTemplate { get; set; }
        public virtual ITemplateNodeId IchTemplateNodeId { get; set; }
        public virtual IMetadataVariable IchMetadataVariable { get; set; }
        public virtual bool IsBelongToGroupSubmission { get; set; }
        /// <summary>The logged-in user's privileges on this submission, read on first use unless set.</summary>
        public virtual IPrivileges Privileges
        {
            // Lazily computed and cached in _privileges. Without a logged-in user it returns null
            // and caches nothing, so the next read tries again. Setting null forces a
            // recomputation on the next read.
            get { return _privileges ?? (CurrentUser == null ? null : _privileges = GetPrivileges(CurrentUser)); }
            set { _privileges = value; }
        }
        /// <summary>The region's name: the same value as RegionType.</summary>
        public virtual String Region { get { return RegionType; } }
        public virtual bool IsNonPrimarySubmission()
        {
            return !IsPrimarySubmission();
        }
        public virtual bool IsPrimarySubmission()
        {
            // A key of 0 (none recorded) or one equal to this ID marks a primary sequence. With ID
            // 10, key 10 or 0 is primary, and key 5 is not.
            return PrimarySubmissionKey == 0 || PrimarySubmissionKey == ID;
        }
        public virtual String Version { get; protected set; }
        public virtual ISubmission Previous { get; protected set; }
        public virtual ISubmission Next { get; protected set; }
        public virtual String DefaultCopyFolder
        {
            get { return DataModel.DefaultCopyFolder; }
            set { DataModel.DefaultCopyFolder = value; }
        }
        public virtual String DefaultOutputFolder
        {
            get { return DataModel.DefaultOutputFolder; }
            set { DataModel.DefaultOutputFolder = value; }
        }
        /// <summary>
        /// The same number returns true without touching the database. Otherwise the repository
        /// gets the new and old numbers, and the in-memory number changes only when it reports
        /// success. The data model itself is saved later by UpdateDb.
        /// </summary>
        public virtual bool EditSequenceNumber(Int32 newSequenceNumber)
        {
            if (newSequenceNumber == SequenceNumber)
                return true;
            if (!GetDBSubmissionRepository().UpdateSequenceNumber(ID, newSequenceNumber, SequenceNumber))
                return false;
            SequenceNumber = newSequenceNumber;
            return true;
        }
        public virtual IProductName[] ProductNames { get; protected set; }
        /// <summary>
        /// For example, substance=true with product, dosageForm and dosageStrength all false gives
        /// false, and substance=false gives true whatever the other flags are.
        /// </summary>
        public virtual bool IsProduct( bool substance, bool dosageForm, bool dosageStrength, bool product, bool manufacturer)
        {
            // Without a substance anything is a product; with one, a product name, dosage form or strength must be given.
            return !substance || product || dosageForm || dosageStrength;
        }
        public virtual ArrayList Leaves
        {
            // Each read walks the whole folder tree again. Keep the result in a local variable
            // when it is needed more than once.
            get { return CollectLeaves(); }
        }
        public virtual ILeaf SelectSingleLeaf(Int64 renditionKey)
        {
            // The repository returns a nullable leaf key for this sequence and rendition. No key
            // gives null, and a key is turned into leaf info by the object generator.
            long? leafKey = GetDBSubmissionRepository().SelectSingleLeaf(ID, renditionKey);
            return leafKey.HasValue ? ObjectGeneratorService().GetLeafInfo(leafKey.Value) : null;
        }
        public virtual INodeGroup RegionalNodeGroup { get; protected set; }
        public virtual INodeGroup RootNodeGroup { get; set; }
        public virtual bool IsLogWarnLevelForPDFCompileFailed { get; protected set; }
        public virtual String RegionType { get; set; }
        public virtual void GetTemplateInfo(String category, out String type, out String version)
        {
            string name;
            GetTemplateInfo(category, out type, out version, out name);
        }
        /// <summary>
        /// The template comes from the top node group whose template category matches (see
        /// GetNodeGroup). No such group or template leaves all three outputs null.
        /// </summary>
        public virtual void GetTemplateInfo(String category, out String type, out String version,out String name)
        {
            IEctdTemplate template = GetNodeGroup(category)?.Template;
            type = template?.Type;
            version = template?.Version;
            name = template?.Name;
        }
        public virtual CollectionBase GetSubmissions(IEctdApplication app)
        {
            // Dereferences app, so a null application throws.
            return GetSubmissions(app.ID);
        }
        public virtual String RegionVersion { get; set; }
        public virtual String IchVersion { get; set; }
        public virtual String ElnerenVersion { get; set; }
        public virtual Int64 PrimarySubmissionKey { get; set; }
        public virtual Int64 GetLeafObjectIdFromLeafId(string leafId)
        {
            // FirstOrDefault over the returned keys gives 0 when no leaf has that id.
            return GetDBLeafNodeRepository().GetLeafKeysBySubmissionAndLeafId(ID, leafId).FirstOrDefault();
        }
        public virtual Int64 GetLeafObjectIdFromLeafIdPreserveLeafID(string leafId)
        {
            return GetDBLeafNodeRepository().GetLeafKeysBySubmissionAndLeafIdPreserveLeafID(ID, leafId).FirstOrDefault();
        }
        public virtual ILeafObject SelectLeaf(String leafId)
        {
            foreach (ILeafObject leaf in Leaves)
            {
                // The leaf id is compared ordinally and case-sensitively, unlike hrefs, which
                // ignore case.
                if (leaf != null && string.Equals(leaf.LeafID, leafId, StringComparison.Ordinal))
                    return leaf;
            }
            return null;
        }
        public virtual IFolderObject[] FindFolders(String templateNodeId)
        {
            return FindFolders(new[] { templateNodeId });
        }
        public virtual INodeGroup IchNodeGroup { get; protected set; }
        public virtual IAdminNodeGroup Admin { get; protected set; }
        public virtual IFolderObject[] FindFolders(String[] templateNodeIds)
        {
            // Without a root node group the result is an empty array, never null.
            return RootNodeGroup == null ? new IFolderObject[0] : RootNodeGroup.FindFolders(templateNodeIds);
        }
        public virtual IFolderObject[] FindNodeExtensions(IFolderObject parent)
        {
            return FindNodeExtensions(parent, false);
        }
        /// <summary>
        /// Recurses into every subfolder whatever its type, and collects those whose type is
        /// NodeExtension; each one comes before its own descendants. Children A (extension, with
        /// extension child B) and C (plain, with extension child D) give [A, B, D], or [A] with
        /// immediateLeafOnly.
        /// </summary>
        public virtual IFolderObject[] FindNodeExtensions(IFolderObject parent, bool immediateLeafOnly)
        {
            List<IFolderObject> found = new List<IFolderObject>();
            if (parent?.SubFolders == null)
                return found.ToArray();
            foreach (IFolderObject folder in parent.SubFolders)
            {
                if (folder.FolderType == FolderType.NodeExtension)
                    found.Add(folder);
                if (!immediateLeafOnly)
                    found.AddRange(FindNodeExtensions(folder, false));
            }
            return found.ToArray();
        }
        public virtual void UpdateVLM(Int64 newDocKey, Int64 oldDocKey, Int32 newSeqNumber, Int32 oldSeqNumber)
        {
            // Both sequence numbers are passed as four-digit zero-padded strings: 7 becomes
            // "0007", and 12345 keeps all five digits.
            GetDBSubmissionRepository().UpdateVLM(newDocKey, oldDocKey, newSeqNumber.ToString("0000"), oldSeqNumber.ToString("0000"));
        }
        public virtual IPrivileges GetPrivileges(ISecurityObject user)
        {
            // The public single-argument form always takes the combined route, so the user's group
            // rights are included.
            return GetPrivileges(user, true);
        }
        public virtual DmsAttributeInfo[] FPAttributes { get; set; }
        public virtual IPrivileges GetPrivileges(ISecurityObject user, IRegionalObject regionalObject)
        {
            // The user's rights on this sequence, with those of its groups; none granted is the empty set.
            IGrantedSubmission granted = GrantedSubmission();
            // The second argument is true for a user and false for a group.
            DataSet grantedDataSet = granted.GetAllPrivilgeDataSet(user, !(user is IGroup), ApplicationKey, ID);
            // A null combined result becomes an empty set with value 0.
            return granted.GetCombinedSubmissionPrivilege(regionalObject, grantedDataSet, ApplicationKey, ID, user)
                ?? new VELTATIA.TRS.Common.Security.Base.Privileges(typeof(AccessPrivileges), 0);
        }
        public virtual CollectionBase GetSubmissions(Int64 appID)
        {
            return ToSubmissions(GetDBSubmissionRepository().GetSubmissionByApllicationkey(appID));
        }
        public virtual DmsAttributeInfo[] FDAttributes
        {
            get { return fdAttributes; }
            set { fdAttributes = value; }
        }
        public virtual String GetSubmissionType()
        {
            return SubmissionType;
        }
        [Dependency]
        public Func<ILoginService> GetLoginService { get; set; }

        [Dependency]
        public Func<IDBApplicationRepository> GetDBApplicationRepository { get; set; }

        /// <summary>The user logged in, or null.</summary>
        protected virtual IUser CurrentUser
        {
            // Null when no login service is injected, or when the service has no user.
            // HasPrivilege then refuses, and the Privileges getter returns null.
            get { return GetLoginService?.Invoke()?.User; }
        }

        public virtual CollectionBase GetReadableSubmissions(IEctdApplication app)
        {
            // The sequences of the application the logged-in user may read.
            SubmissionCollection readable = new SubmissionCollection();
            // Loads the application's sequences from the database and asks the granted-submission
            // service once per sequence. Readable ones also get Application set to app.
            foreach (ISubmission submission in GetSubmissions(app))
            {
                if (HasPrivilege(app.ID, submission.ID, AccessPrivileges.Read))
                {
                    submission.Application = app;
                    readable.Add(submission);
                }
            }
            return readable;
        }
        public virtual ISubmission GetSubmission(Int64 appID, Int32 sequenceNumber)
        {
            // Loads every sequence of the application and returns the first with that number in
            // result order, or null.
            foreach (ISubmission submission in GetSubmissions(appID))
            {
                if (submission.SequenceNumber == sequenceNumber)
                    return submission;
            }
            return null;
        }
        public virtual ISubmission GetSubmission(string appName, Int32 sequenceNumber)
        {
            // Looks the application up by name and uses only the first row. No row gives null.
            DataSet ds = GetDBApplicationRepository().GetSimpleApplicationByName(appName);
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return null;
            return GetSubmission(ObjectExtension.ConvertToModel<Data.Domain.EctdApplication>(ds.Tables[0].Rows[0]).ApplicationKey, sequenceNumber);
        }
        public virtual ISubmission CreateSubmission()
        {
            return CreateSubmissionService();
        }
        public virtual INodeGroup CreateNodeGroup()
        {
            return CreateNodeGroupService();
        }
        [Dependency]
        public Func<ILifeCycleFolder> CreateLifeCycleFolderService { get; set; }

        public virtual ILifeCycleFolder CreateLifeCycleFolderNoParam()
        {
            return CreateLifeCycleFolderService();
        }
        public virtual void SetAllLeavesFinal()
        {
            // Does nothing without a root node group.
            RootNodeGroup?.SetFolderFinalized();
        }
        public virtual bool Exists(string application, Int32 sequence)
        {
            return GetDBSubmissionRepository().IsSequenceExist(application, sequence);
        }
        /// <summary>
        /// Matches "label" anywhere in the type, ignoring case: "Labeling" gives true, "original"
        /// gives false, and an empty or null type gives false.
        /// </summary>
        public virtual bool IsLabel()
        {
            // A labeling sequence (its submission type names labeling) may hold labels in module 1.
            return !string.IsNullOrEmpty(SubmissionType) && SubmissionType.IndexOf("label", StringComparison.OrdinalIgnoreCase) >= 0;
        }
        /// <summary>
        /// The order matters: InsertDb runs first so that ID is set before the node groups copy it
        /// as their submission key. The regional group gets sort order 1 and the ICH group 2.
        /// </summary>
        public virtual void InsertDb(IEctdTemplate ichTemplate, IEctdTemplate regionalTemplate)
        {
            // The sequence, then its two top node groups: the regional one first, the ICH one second.
            InsertDb();
            INodeGroup regionalNodeGroup = InsertTopNodeGroup(regionalTemplate, 1);
            INodeGroup ichNodeGroup = InsertTopNodeGroup(ichTemplate, 2);
            // A missing root group is created in memory only. Nothing here inserts it into the
            // database.
            if (RootNodeGroup == null)
                RootNodeGroup = CreateNodeGroup();
            // An existing NodeGroupCollection is reused and appended to. A collection of any other
            // type is replaced by a new one, and its content is not carried over.
            NodeGroupCollection nodeGroups = RootNodeGroup.NodeGroups as NodeGroupCollection ?? new NodeGroupCollection();
            nodeGroups.Add(regionalNodeGroup);
            nodeGroups.Add(ichNodeGroup);
            RootNodeGroup.NodeGroups = nodeGroups;
            RegionalNodeGroup = regionalNodeGroup;
            IchNodeGroup = ichNodeGroup;
        }

        /// <summary>
        /// Builds and inserts one top-level group owned by this sequence. The parent key -1 and an
        /// empty parent template node id are stored for it. A null template gives template key 0.
        /// </summary>
        private INodeGroup InsertTopNodeGroup(IEctdTemplate template, double sortOrder)
        {
            INodeGroup nodeGroup = CreateNodeGroup();
            nodeGroup.OwnerSubmission = this;
            nodeGroup.DataModel.SubmissionKey = ID;
            nodeGroup.DataModel.ParentKey = -1;
            nodeGroup.DataModel.ParentTemplateNodeId = string.Empty;
            nodeGroup.Template = template;
            nodeGroup.DataModel.TemplateKey = template?.ID ?? 0;
            nodeGroup.DataModel.SortOrder = sortOrder;
            // Inserted immediately, so the group gets its key before it is added to the root's
            // collection.
            nodeGroup.InsertDb();
            return nodeGroup;
        }
        public virtual void UpdateDocumentIdentifier(ISubmission submission)
        {
            // The core sequence keeps no identifier of its own documents: its leaf ids ("<sequence key>-<leaf key>")
            // do not hold the sequence number. Regions whose envelope holds one override.
        }
        public virtual int GetNumOfSubmission(Int64 appid)
        {
            // Counts the sequences stored for the application key in the database.
            return GetDBSubmissionRepository().CountSubmissions(appid);
        }
        public virtual void InheritRegionalMetadata(ISubmission[] inheritingSubmissions)
        {
            // Here RegionalNodeGroup is assigned only by InsertDb(ich, regional). While it is
            // null, nothing is inherited.
            InheritMetadata(RegionalNodeGroup, inheritingSubmissions, s => s.RegionalNodeGroup);
        }
        public virtual void InheritICHMetadata(ISubmission[] inheritingSubmissions)
        {
            // The ICH group is found by template category on both sides rather than through
            // IchNodeGroup.
            InheritMetadata(GetNodeGroup("ICH"), inheritingSubmissions, s => s.GetNodeGroup("ICH"));
        }

        /// <summary>
        /// Takes into the group the metadata values it does not have yet from the same group of the inheriting
        /// sequences, the latest sequence first; values already set are kept.
        /// </summary>
        protected virtual void InheritMetadata(INodeGroup target, ISubmission[] inheritingSubmissions, Func<ISubmission, INodeGroup> source)
        {
            // A missing target group or inheriting array leaves everything unchanged.
            if (target == null || inheritingSubmissions == null)
                return;
            // Null entries are dropped, and the highest sequence number goes first. A value filled
            // from it is then skipped for older sequences. If sequence 5 has x=B and sequence 3
            // has x=A while the target has no x, the target gets B.
            foreach (ISubmission inherited in inheritingSubmissions.Where(s => s != null).OrderByDescending(s => s.SequenceNumber))
            {
                INodeGroup sourceGroup = source(inherited);
                if (sourceGroup?.Properties == null)
                    continue;
                foreach (IMetaData metaData in sourceGroup.Properties)
                {
                    if (string.IsNullOrEmpty(metaData.Value))
                        continue;
                    // Looked up by name, and only when the target's properties are a
                    // MetaDataCollection. When nothing is found, SaveMetadata adds the value
                    // through the node group.
                    IMetaData existing = (target.Properties as MetaDataCollection)?.GetMetaData(metaData.Name);
                    if (existing != null && !string.IsNullOrEmpty(existing.Value))
                        continue;
                    // Keeps the source item's order together with its value.
                    SaveMetadata(existing, target, metaData.Name, metaData.Value, metaData.Order);
                }
            }
        }
        public virtual void CreateSubmissionAdditions(ISubmission[] inheritingSubmissions)
        {
            // The core sequence has no additions (first documents and the like) to carry over; regions that do override.
        }
        public virtual void InheritFirstDocMetadata(ISubmission[] inheritingSubmissions)
        {
            // FirstDoc metadata belongs to the regions kept in FirstDoc; the core sequence has none.
        }
        /// <summary>
        /// When the number differs and the repository refuses it, the method returns before
        /// changing the copy folder or saving. Otherwise it sets the copy folder and saves, even if
        /// the copy folder did not change.
        /// </summary>
        public virtual void UpdateSubmissionInfo(Int32 sequenceNumber, String defaultCopyFolder)
        {
            if (sequenceNumber != SequenceNumber && !EditSequenceNumber(sequenceNumber))
                return;
            DefaultCopyFolder = defaultCopyFolder;
            UpdateDb();
        }
        /// <summary>
        /// Even when the two-argument call returned early on a refused renumbering, the output
        /// folder and status below are still set and saved.
        /// </summary>
        public virtual void UpdateSubmissionInfo(Int32 sequenceNumber, String defaultCopyFolder, String defaultOutputFolder, Int64 status)
        {
            UpdateSubmissionInfo(sequenceNumber, defaultCopyFolder);
            // The two-argument update saves only when the number or the copy folder changed.
            DefaultOutputFolder = defaultOutputFolder;
            // Zero means "keep the current status", so this method cannot set a status of 0.
            if (status != 0)
                Status = status;
            UpdateDb();
        }
        /// <summary>
        /// Returns true for a null or primary selection, when either version is empty or the
        /// primary cannot be loaded, or when both versions are equal ordinally. Primary "3.3"
        /// against selected "3.2" gives false.
        /// </summary>
        public virtual bool ValidateCloneRegionVersion(ISubmission selectedSub)
        {
            // A sequence of a primary application's other application takes clones only in its primary's regional version.
            if (selectedSub == null || selectedSub.IsPrimarySubmission())
                return true;
            // Loads the primary sequence from the repository by the selected sequence's primary
            // key, and gets null when none is stored.
            ISubmission primary = GetSubmission(selectedSub.PrimarySubmissionKey);
            return string.IsNullOrEmpty(primary?.RegionVersion) || string.IsNullOrEmpty(selectedSub.RegionVersion)
                || string.Equals(primary.RegionVersion, selectedSub.RegionVersion, StringComparison.Ordinal);
        }
        public virtual bool HasPrivilege(Int64 applicationKey, Int64 submissionKey, Common.Data.Interface.Enums.AccessPrivileges privCode)
        {
            // Refused without a logged-in user.
            IUser user = CurrentUser;
            // The && short-circuits, so without a user the granted-submission service is not
            // called.
            return user != null && GrantedSubmission().HasPrivilege(user, applicationKey, submissionKey, privCode);
        }
        public virtual ArrayList Messages { get; set; }
        public virtual ILeafObject FindFirstLeaf(IDmsRendition rendition)
        {
            // First leaf in depth-first tree order that carries the rendition, or null.
            return FindLeaves(rendition).FirstOrDefault();
        }
        public virtual ILeafObject FindFirstLeaf(IDmsRendition[] renditions)
        {
            return FindLeaves(renditions).FirstOrDefault();
        }
        public virtual ILeafObject[] FindLeavesDirectly(IDmsRendition[] renditions)
        {
            // Null renditions are skipped. The key set makes each leaf check a hash lookup, and
            // results follow tree order, not the order of renditions. A null array throws in
            // Where.
            HashSet<long> keys = new HashSet<long>(renditions.Where(r => r != null).Select(r => r.ID));
            List<ILeafObject> found = new List<ILeafObject>();
            foreach (ILeafObject leaf in Leaves)
            {
                if (leaf != null && keys.Contains(leaf.DmsRenditionKey))
                    found.Add(leaf);
            }
            return found.ToArray();
        }
        /// <summary>
        /// Searches the root's children first, comparing template categories without case, so "ich"
        /// matches "ICH". The root itself is checked only after no child matched.
        /// </summary>
        public virtual INodeGroup GetNodeGroup(string category)
        {
            // The top node groups of the submission are told apart by the category of their template.
            if (RootNodeGroup == null)
                return null;
            // Null Children is treated as empty.
            foreach (INodeGroup nodeGroup in RootNodeGroup.Children ?? new INodeGroup[0])
            {
                if (nodeGroup.Template != null && string.Equals(nodeGroup.Template.Category, category, StringComparison.OrdinalIgnoreCase))
                    return nodeGroup;
            }
            return RootNodeGroup.Template != null && string.Equals(RootNodeGroup.Template.Category, category, StringComparison.OrdinalIgnoreCase) ? RootNodeGroup : null;
        }
        public virtual IEnumerable<long> GetApplicationKeysbyTemplate(long templateKey, string applicationNumber)
        {
            return GetDBSubmissionRepository().GetApplicationKeysbyTemplateAndApplicationNumber(templateKey, applicationNumber);
        }
        public virtual String[] GetRelatedSequenceNumbers(String templateNodeId)
        {
            return GetRelatedSequenceNumbers(templateNodeId, GetRelatedSeqMetadataKey());
        }
        public virtual String[] GetRelatedSequenceNumbers(String templateNodeId, String metadataKey)
        {
            // The values of the key in the related-sequence groups; empty, never null.
            List<string> related = new List<string>();
            // A null key, for example from GetRelatedSeqMetadataKey when IchMetadataVariable is
            // unset, gives an empty array.
            if (RootNodeGroup == null || string.IsNullOrEmpty(metadataKey))
                return related.ToArray();
            foreach (INodeGroup nodeGroup in RootNodeGroup.GetRelatedSequenceNodeGroups(templateNodeId) ?? new INodeGroup[0])
            {
                // Values are read only from MetaDataCollection properties. Empty values are
                // skipped and duplicates are kept, in group order.
                string value = (nodeGroup.Properties as MetaDataCollection)?.GetMetaDataValue(metadataKey);
                if (!string.IsNullOrEmpty(value))
                    related.Add(value);
            }
            return related.ToArray();
        }
        public virtual string GetRelatedSeqString()
        {
            // The template node of the related-sequence groups.
            return IchTemplateNodeId?.RelatedSequenceNumber ?? string.Empty;
        }
        public virtual string GetRelatedSeqMetadataKey()
        {
            // Null when IchMetadataVariable is not set.
            return IchMetadataVariable?.RelatedSequence;
        }
        public virtual INodeGroup[] GetNodeGroups(String templateNodeId)
        {
            return RootNodeGroup == null ? new INodeGroup[0] : RootNodeGroup.GetNodeGroups(templateNodeId);
        }
        /// <summary>
        /// Most href helpers below go through this scan: the first leaf in depth-first order whose
        /// href matches without case, or null.
        /// </summary>
        public virtual ILeafObject GetLeafFromHRef(String href)
        {
            foreach (ILeafObject leaf in Leaves)
            {
                if (leaf != null && string.Equals(leaf.xlinkHref, href, StringComparison.OrdinalIgnoreCase))
                    return leaf;
            }
            return null;
        }
        /// <summary>
        /// Collects every leaf with that id, compared ordinally, in tree order. No match gives an
        /// empty array.
        /// </summary>
        public virtual ILeafObject[] SelectLeaves(String leafId)
        {
            List<ILeafObject> found = new List<ILeafObject>();
            foreach (ILeafObject leaf in Leaves)
            {
                if (leaf != null && string.Equals(leaf.LeafID, leafId, StringComparison.Ordinal))
                    found.Add(leaf);
            }
            return found.ToArray();
        }
        /// <summary>
        /// Unlike SelectLeaves, this reads keys from the database and loads each leaf through the
        /// object generator. Keys whose leaf cannot be loaded are dropped.
        /// </summary>
        public virtual ILeafObject[] SelectLeavesPreserveLeafID(String leafId)
        {
            return GetDBLeafNodeRepository().GetLeafKeysBySubmissionAndLeafIdPreserveLeafID(ID, leafId)
                .Select(key => ObjectGeneratorService().GetLeafInfo(key)).Where(leaf => leaf != null).ToArray();
        }
        public virtual ILeafObject SelectLeaveByHref(String href)
        {
            return GetLeafFromHRef(href);
        }
        public virtual String GetLeafIdPathFromHRef(String href)
        {
            return GetLeafFromHRef(href)?.LeafIdPath;
        }
        public virtual String GetLeafIdPathFromHRefAndFolderNodeTemplateId(String href, String folderNodeTemplateId)
        {
            return GetLeafFromHRefFolderNodeTemplateId(href, folderNodeTemplateId)?.LeafIdPath;
        }
        public virtual String GetLeafIdFromHRef(String href)
        {
            return GetLeafFromHRef(href)?.LeafID;
        }
        /// <summary>
        /// Recurses through the Previous chain with includePrevious set, stopping at the first hit
        /// or at a null Previous. A leaf present only in Previous.Previous is found after two
        /// steps.
        /// </summary>
        public virtual bool ContainsLeaf(String href, Boolean includePrevious)
        {
            if (ContainsLeaf(href))
                return true;
            return includePrevious && Previous != null && Previous.ContainsLeaf(href, true);
        }
        public virtual void SetFolderCompiled()
        {
            RootNodeGroup?.SetFolderCompiled();
        }
        /// <summary>
        /// RegionalNodeGroup must be set, or this throws. With the last child at sort order 4, the
        /// new group gets 5, after all existing children.
        /// </summary>
        public virtual void CreateRelatedSequenceNumber(String templateNodeId, String rsn, String metadataKey)
        {
            // A new related-sequence group after the regional group's children, holding the number.
            INodeGroup nodeGroup = RegionalNodeGroup.AddNewChildNode(templateNodeId, RegionalNodeGroup.LastChildSortOrder + 1);
            // The number is stored as the group's first metadata item (order 1), before the
            // relations are refreshed.
            nodeGroup.SaveMetadataValue(metadataKey, rsn, 1);
            RegionalNodeGroup.RefreshRelation();
        }
        public virtual ILeafObject[] FindLeaves(IDmsRendition rendition)
        {
            return FindLeaves(new[] { rendition });
        }
        public virtual ILeafObject[] FindLeaves(IDmsRendition[] renditions)
        {
            // The virtual overload through which FindLeaves, FindFirstLeaf and their
            // single-rendition forms reach the tree scan.
            return FindLeavesDirectly(renditions);
        }
        public virtual CollectionBase GetSubmissions()
        {
            // All sequences returned by the repository, across applications, each built through
            // ToSubmissions.
            return ToSubmissions(GetDBSubmissionRepository().GetSubmissions());
        }
        public virtual ISubmission GetSubmission(Int64 submissionid)
        {
            // A missing key returns null. Otherwise a factory-made instance gets the model
            // assigned directly rather than through Data2Object.
            EctdSubmission model = GetDBSubmissionRepository().Find(submissionid);
            if (model == null)
                return null;
            ISubmission submission = CreateSubmission();
            submission.DataModel = model;
            return submission;
        }
        public virtual DataSet GetDataSetSubmissions(IEctdApplication app)
        {
            return GetDBSubmissionRepository().GetSubmissionByApllicationkey(app.ID);
        }
        public virtual void Create()
        {
            // Inserts only the sequence row. InsertDb(ich, regional) also creates the top node
            // groups.
            InsertDb();
        }
        /// <summary>
        /// Target leaves are indexed by ID, and for duplicate IDs the later leaf in tree order
        /// wins. A target key of long.MaxValue, or one missing from the target's leaves, skips that
        /// leaf.
        /// </summary>
        public virtual void CopyLinksTo(ISubmission targetSubmission, ICopyLinkInfos copyLinkInfos, VELTATIA.TRS.Common.Logging.Interface.ITrsLogger logger)
        {
            // Each leaf's links go to its copy in the target; ELNEREN leaves and leaves without a copy are skipped.
            Dictionary<long, ILeafObject> targets = new Dictionary<long, ILeafObject>();
            foreach (ILeafObject leaf in targetSubmission.Leaves)
                targets[leaf.ID] = leaf;
            foreach (ILeafObject leaf in Leaves)
            {
                if (leaf.IsElneren)
                    continue;
                long targetKey = copyLinkInfos.GetTargetLeafKey(leaf);
                ILeafObject target;
                if (targetKey != long.MaxValue && targets.TryGetValue(targetKey, out target))
                    leaf.CopyLinksTo(target, copyLinkInfos, logger);
            }
        }
        /// <summary>
        /// Replaces only the in-memory Privileges of this instance. Nothing is saved, and the
        /// result is true whenever no exception occurs.
        /// </summary>
        public virtual Boolean Lock()
        {
            // From now on the sequence may only be read here; the server submission also takes the other users' rights.
            Privileges = SetReadPrivileges();
            return true;
        }
        /// <summary>
        /// Grants every user the read-only set of SetReadPrivileges on this submission (the eCTD
        /// plugin does so once a sequence is set to a sent or closed status). Each grant is audited.
        /// </summary>
        public virtual void SetAllUsersReadAccessForSubmission()
        {
            // The granted-submission service, the privilege set and the service helper are each
            // resolved once and shared by all users in the loop.
            var granted = GrantedSubmission();
            var privilege = SetReadPrivileges();
            var serviceHelper = GetServiceHelper();
            foreach (IUser user in CreateTrsUser().GetUsers(false))
            {
                // Each user gets a new grant object for this sequence with the read-only set
                // before Grant is called.
                var grantedObj = granted.CreateGrantedSubmission(this, privilege);
                grantedObj.Privileges = privilege; // only for audit trail and history. not saved.
                grantedObj.Grant(user);
                // One audit entry per user, with the literal "READ", the user name, the four-digit
                // sequence name and the application name, which is null when Application is unset.
                serviceHelper.AuditTrailService.Audit(new VELTATIA.TRS.Common.AuditTrail.Base.TrsHistory(user.ID, 7, "AuditTrail.User.SubmissionPrivilegesModified.4", new[] { "READ", user.Name, Name, Application?.Name }));
            }
        }
        public virtual string GetSubmissionDate()
        {
            // An unset date (DateTime.MinValue) gives an empty string. Otherwise the result is a
            // four-digit year, month and day joined by dashes.
            return SubmissionDate == DateTime.MinValue ? string.Empty : SubmissionDate.ToString("yyyy-MM-dd");
        }
        /// <summary>
        /// Without an existing item, the value is added through the node group. Otherwise the
        /// item's value and order are overwritten and saved on their own.
        /// </summary>
        public virtual void SaveMetadata(IMetaData md, INodeGroup ng, String dataName, String newValue, Int64 order)
        {
            if (md == null)
            {
                ng.SaveMetadataValue(dataName, newValue, order);
                return;
            }
            md.Value = newValue;
            md.Order = order;
            md.UpdateDb();
        }
        public virtual ISubmission GetSubmissionFromPrimaryApplicationNodeGroup(INodeGroup adminPrimaryNodeGroup)
        {
            // The primary application's group names its sequence by the "Submission Key" metadata.
            long submissionKey;
            // A missing group or property, or a value that is not a number, gives null without
            // touching the repository.
            string value = adminPrimaryNodeGroup?.SelectSinglePropertyValue("Submission Key");
            return long.TryParse(value, out submissionKey) ? GetSubmission(submissionKey) : null;
        }
        public virtual void CreateRelatedSequenceNumber(String templateNodeId, String rsn)
        {
            CreateRelatedSequenceNumber(templateNodeId, rsn, GetRelatedSeqMetadataKey());
        }
        public virtual bool Exists(string application, Int32 newSeqNum, Int32 oldSeqNum)
        {
            return GetDBSubmissionRepository().IsSequenceExistWithOldSeqNum(application, newSeqNum, oldSeqNum);
        }
        /// <summary>Metadata of a product name group: the name, and its type as the attribute product-name-type.</summary>
        protected const string ProductNameMetadata = "product-name";
        protected const string ProductNameTypeMetadata = "product-name@product-name-type";

        /// <summary>
        /// Names are compared without case among groups of the same template node id, so "Abc"
        /// counts as existing when "ABC" is stored. A null name or missing root gives false.
        /// </summary>
        public virtual bool IsProductNameExists(IProductName newProductName)
        {
            if (newProductName == null || RootNodeGroup == null)
                return false;
            return RootNodeGroup.GetNodeGroups(newProductName.TemplateNodeId).Any(ng =>
                string.Equals((ng.Properties as MetaDataCollection)?.GetMetaDataValue(ProductNameMetadata), newProductName.Name, StringComparison.OrdinalIgnoreCase));
        }
        public virtual void CreateProductNames(IProductName[] productNames)
        {
            // One group under the regional group for each valid name not listed yet.
            foreach (IProductName productName in productNames ?? new IProductName[0])
            {
                // Invalid names and names already present are skipped. A null array is treated as
                // empty.
                if (!productName.IsValid || IsProductNameExists(productName))
                    continue;
                // RegionalNodeGroup must be set. The sort order is passed as null.
                INodeGroup nodeGroup = RegionalNodeGroup.AddNewChildNode(productName.TemplateNodeId, null);
                nodeGroup.SaveMetadataValue(ProductNameMetadata, productName.Name, 1);
                if (!string.IsNullOrEmpty(productName.Type))
                    nodeGroup.SaveMetadataValue(ProductNameTypeMetadata, productName.Type.ToLowerInvariant(), 2);
            }
        }
        public virtual string GetFirstSequenceNumber(long applicationKey, string applicationType, string submissionType, out int submissionCount)
        {
            // The lowest sequence number among the application's sequences of that application (and submission) type.
            IDBSubmissionRepository repository = GetDBSubmissionRepository();
            // Keys of the application's sequences whose "application-type" metadata matches. A
            // null repository result counts as none.
            List<long> keys = (repository.GetSubmissionsbyApplication(applicationKey, "application-type", applicationType) ?? new long[0]).ToList();
            // Narrowed further by "submission-type" only when a submission type is given and keys
            // remain.
            if (!string.IsNullOrEmpty(submissionType) && keys.Count > 0)
                keys = (repository.GetSubmissionKeysWithSubmissionType(keys, "submission-type", submissionType) ?? new long[0]).ToList();
            // The count reports the keys after filtering, which may include sequences with no
            // stored number.
            submissionCount = keys.Count;
            List<long?> numbers = (repository.GetSubmissionsbyApplicationkeyToList(applicationKey) ?? new EctdSubmission[0])
                .Where(s => keys.Contains(s.SubmissionKey)).Select(s => s.SequenceNumber).ToList();
            // Min over nullable numbers ignores nulls. Sequences 3 and 1 give "0001", no matching
            // sequence gives "", and only null numbers give "0000".
            return numbers.Count == 0 ? string.Empty : ((int)(numbers.Min() ?? 0)).ToString("0000");
        }
        public virtual IEnumerable<String> GetApplicationNumbers()
        {
            // The application numbers the sequence's regional metadata lists.
            if (RegionalNodeGroup == null)
                return new string[0];
            // Looks at the regional group and every group below it, matching the name without
            // case. Empty values are dropped, and duplicate values are returned once.
            return AllNodeGroups(RegionalNodeGroup).SelectMany(ng => (ng.Properties ?? new MetaDataCollection()).Cast<IMetaData>())
                .Where(md => string.Equals(md.Name, "application-number", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(md.Value))
                .Select(md => md.Value).Distinct().ToArray();
        }

        /// <summary>
        /// Pre-order and lazy: a group is yielded before the subtrees of its children, and null
        /// Children counts as none.
        /// </summary>
        private static IEnumerable<INodeGroup> AllNodeGroups(INodeGroup nodeGroup)
        {
            yield return nodeGroup;
            foreach (INodeGroup child in nodeGroup.Children ?? new INodeGroup[0])
            {
                foreach (INodeGroup inner in AllNodeGroups(child))
                    yield return inner;
            }
        }
        public virtual DataSet GetReadableSubmissions(System.Threading.CancellationToken token)
        {
            // The rows of every sequence the logged-in user may read.
            DataSet all = GetDBSubmissionRepository().GetSubmissions();
            // Clone copies the schema without rows, so the result has the same tables and columns
            // as the full set.
            DataSet readable = all.Clone();
            if (all.Tables.Count == 0)
                return readable;
            foreach (DataRow row in all.Tables[0].Rows)
            {
                // Checked before each row. A cancelled token throws OperationCanceledException and
                // returns nothing partial.
                token.ThrowIfCancellationRequested();
                EctdSubmission model = ObjectExtension.ConvertToModel<EctdSubmission>(row);
                // ImportRow copies the row's values into the clone's first table, leaving the
                // source set unchanged.
                if (HasPrivilege(model.ApplicationKey, model.SubmissionKey, AccessPrivileges.Read))
                    readable.Tables[0].ImportRow(row);
            }
            return readable;
        }
        /// <summary>
        /// For example, PrimarySubmissionKey 0 or equal to ID gives 0, and any other key gives 1.
        /// </summary>
        public virtual int isValidEditedSubmission()
        {
            // 0: the sequence may be edited; 1: it is an other application's sequence of a primary application,
            // edited through the primary one.
            return IsNonPrimarySubmission() ? 1 : 0;
        }
        public virtual string HashAlgorithmName { get; protected set; }
        public virtual void AttachDetachSubmision(long submissionKey, long isDetached)
        {
            // The repository updates whatever sequence the key names. This instance's IsDetached
            // follows only when the key is its own ID.
            GetDBSubmissionRepository().AttachDetachSubmision(submissionKey, isDetached);
            if (submissionKey == ID)
                IsDetached = isDetached;
        }
        public virtual void RetoreDb(long submissionKey)
        {
            // As with detaching, the local IsDeleted is reset to 0 only when the restored key is
            // this sequence's own.
            GetDBSubmissionRepository().ResoreSubmission(submissionKey);
            if (submissionKey == ID)
                IsDeleted = 0;
        }
        public virtual string SubtanceTemplate()
        {
            // The substance templates the region offers, comma separated, from its "SubstanceTemplate" setting.
            return RegionConfiguration?.AppSettings.Settings["SubstanceTemplate"]?.Value ?? string.Empty;
        }
        public virtual long IsDetached
        {
            get { return DataModel.IsDetached ?? 0; }
            set { DataModel.IsDetached = value; }
        }
        public virtual int IsDeleted
        {
            get { return DataModel.IsDeleted ?? 0; }
            set { DataModel.IsDeleted = value; }
        }
        public virtual DateTime DeletedDate { get; set; }
        public virtual HashSet<long> EditLockCollection { get; set; }
        /// <summary>
        /// The rows of the first table of the repository's result, as an enumerable.
        /// </summary>
        public virtual EnumerableRowCollection<DataRow> GetSubmissionInformation(long submissionKey)
        {
            return GetDBSubmissionRepository().GetSubmissionInformation(submissionKey).AsEnumerable();
        }
        public virtual ISubmission PreviousSubForImportELNEREN { get; protected set; }
        public virtual string GroupName { get; protected set; }
        public virtual string Name
        {
            // Four-digit zero-padded: number 12 gives "0012". The setter parses with int.Parse, so
            // a non-numeric name throws FormatException.
            get { return SequenceNumber.ToString("0000"); }
            set { SequenceNumber = int.Parse(value); }
        }
        public virtual string Description
        {
            get { return DataModel.Description; }
            set { DataModel.Description = value; }
        }
        public override void Dispose()
        {
        }
        /// <summary>
        /// Starts as an empty model, so the model-backed properties can be read before anything is
        /// loaded. Those values are replaced together whenever the model is assigned.
        /// </summary>
        public virtual VELTATIA.TRS.Common.Data.Domain.EctdSubmission DataModel { get; set; } = new VELTATIA.TRS.Common.Data.Domain.EctdSubmission();
        public virtual void InsertDb()
        {
            // A null key from the repository becomes ID 0.
            ID = GetDBSubmissionRepository().AddNew(DataModel).GetValueOrDefault();
        }
        public virtual void UpdateDb()
        {
            GetDBSubmissionRepository().Update(DataModel);
        }
        public virtual void DeleteDb()
        {
            GetDBSubmissionRepository().Delete(ID);
        }
        public virtual VELTATIA.TRS.Common.Data.Domain.EctdSubmission Data2Object(DataRow row)
        {
            // Replaces the whole model, so ID, number, status and folders all take the row's
            // values.
            DataModel = ObjectExtension.ConvertToModel<EctdSubmission>(row);
            return DataModel;
        }
        public virtual void UpdateWith(ISubmission sibling)
        {
            // Takes over the sibling's stored state; applying the same sibling again changes nothing.
            if (sibling == null || ReferenceEquals(sibling, this))
                return;
            // Only model-backed properties follow the sibling. Templates, node groups, versions
            // and the other auto-properties keep this instance's values.
            DataModel = sibling.DataModel;
        }
        public virtual int InternalGetHashCode()
        {
            // The base call is non-virtual, so it gives IdObject's hash even if a subclass
            // overrides GetHashCode.
            return base.GetHashCode();
        }
            #region Factories and state of the region submissions
        /// <summary>
        /// Protected so that subclasses can fill the values behind Application, Privileges and
        /// FDAttributes directly.
        /// </summary>
        protected IEctdApplication application;
        protected IPrivileges _privileges;
        protected DmsAttributeInfo[] fdAttributes;

        [Dependency]
        public Func<IEctdApplication> CreateEctdApplication { get; set; }

        [Dependency]
        public Func<IMetaData> CreateMetaData { get; set; }

        [Dependency]
        public Func<IMetadataVariable> CreateMetaDataVariable { get; set; }

        [Dependency]
        public Func<IFdrdMetadataVariable> CreateFdrdMetadataVariable { get; set; }

        [Dependency]
        public Func<IRegionalObject> CreateRegionalObject { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Common.Security.Base.TrsUser> CreateTrsUser { get; set; }

        [Dependency]
        public Func<IEctdTemplate> CreateEctdTemplateService { get; set; }

        /// <summary>
        /// Template type of the ICH node group, for example "ich"; null when the submission has no ICH group.
        /// </summary>
        public virtual String IchRegion
        {
            get { return GetNodeGroup("ICH")?.Template?.Type; }
        }

        /// <summary>
        /// The template named templateName in the category, for the type and version that name
        /// gives as "type-version" (for example "us-3.3"); null when there is none.
        /// </summary>
        public virtual IEctdTemplate GetTemplate(string name, string category, string templateName)
        {
            // Splits at the last dash: "us-3.3" gives type "us" and version "3.3". With no dash,
            // or a dash only at the start, the whole name is the type and the version is empty. A
            // null or empty name gives null.
            if (string.IsNullOrEmpty(name))
                return null;
            int dash = name.LastIndexOf('-');
            string type = dash > 0 ? name.Substring(0, dash) : name;
            string version = dash > 0 ? name.Substring(dash + 1) : string.Empty;
            return CreateEctdTemplateService().GetEctdTemplate(category, templateName, type, version);
        }

        /// <summary>
        /// Writes to the change history a folder of this submission whose status was saved outside
        /// edit mode (finalizing, compiling); leaves audit their own changes.
        /// </summary>
        protected virtual void OnChildNodeUpdated(object sender, EventArgs e)
        {
            // Senders that are not folders are ignored.
            var folder = sender as IFolderObject;
            if (folder == null)
                return;
            // The entry names the folder's key and title, its status as text and this sequence's
            // four-digit name.
            GetServiceHelper().AuditTrailService.Audit(new VELTATIA.TRS.Common.AuditTrail.Base.TrsHistory(folder.ID, (int)VELTATIA.TRS.Common.AuditTrail.Interface.Enums.SubjectType.FolderNode,
                "AuditTrail.Folder.StatusModified.3", folder.Title, folder.FolderNodeStatus.ToString(), Name));
        }
        #endregion
    }
}
