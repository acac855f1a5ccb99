/*
 * Gives a submission its server-side, database-backed behaviour: it loads submissions through the
 * submission repository, builds each submission's node-group tree on creation, answers leaf
 * lookups, and works out and locks down user and group privileges. Creation runs Create, then
 * InsertDb(templates), then CreateRegionalMetadata, in that order, because each node group needs
 * the keys written by the step before it. Injected factories (templates, grants, user groups) are
 * called on demand, so each step gets the instance the container supplies. UpdateWith and Dispose
 * handle state that several callers share: a cached hash of the last sibling merged in, and a flag
 * that makes disposal run only once.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using System;
using System.Collections;
using System.Linq;
using System.Data;
using System.IO;
using Unity;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class ServerSubmission : Submission
    { // NOSONAR cs:S2436
        /// <summary>
        /// Logger used by Create to record a failed insert before the exception is rethrown.
        /// </summary>
        private readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(Submission));

        /// <summary>
        /// Unity fills these factory properties through property injection after construction; each
        /// call asks the container for an instance, and Dispose sets two of them to null.
        /// </summary>
        [Dependency]
        public Func<IGrantedObject> GrantedObject { get; set; }

        /// <summary>
        /// Hides the base member of the same name with the 'new' modifier, so code typed as the
        /// base class does not see this property.
        /// </summary>
        [Dependency]
        public new Func<IGrantedSubmission> GrantedSubmission { get; set; }

        [Dependency]
        public Func<IEctdTemplate> GetEctdTemplate { get; set; }

        [Dependency]
        public Func<UserGroup> CreateUserGroup { get; set; }

        /// <summary>
        /// Looks up the node group by its "ICH" key on every read and throws instead of returning
        /// null, so callers may assume the ICH branch exists.
        /// </summary>
        public override INodeGroup IchNodeGroup { get { var node = GetNodeGroup("ICH"); if (node == null) throw new Exception(string.Format("Submission '{0}' does not have ICH node.", ID)); return node; } }
#pragma warning disable IDE0060 // Remove unused parameter
        /// <summary>
        /// Starts as null; Dispose clears and nulls it only when something has assigned a
        /// collection.
        /// </summary>
        public override CollectionBase Folders { get; set; } = null;
#pragma warning restore IDE0060 // Remove unused parameter

        /// <summary>
        /// Get all Folder Objects
        /// </summary>
        public override CollectionBase NodeExtensions
        {
            // Builds a fresh FolderObjectCollection on each read from the extensions found under
            // the root folder, so changes to the returned collection do not touch the tree;
            // RootNodeGroup must be set first.
            get
            {
                var root = RootNodeGroup.RootFolder;
                var extensions = FindNodeExtensions(root);
                var folders = new FolderObjectCollection();
                folders.AddRange(extensions);
                return folders;
            }
        }
        public override IEctdTemplate RegionalTemplate { get; set; }
        public override IEctdTemplate IchTemplate { get; set; }
        public override ITemplateNodeId IchTemplateNodeId { get; set; }
        public override IMetadataVariable IchMetadataVariable { get; set; }

        /// <summary>
        /// Hash of the last sibling merged by UpdateWith; a sibling with the same hash is skipped,
        /// and the field starts at 0.
        /// </summary>
        int _hashCodeOfLastUpdated = 0;
        /// <summary>
        /// Set at the end of Dispose so a second call returns at once.
        /// </summary>
        bool _hasDisposed = false;

        #region Construction / Initialization / Destruction
        [InjectionConstructor]
        public ServerSubmission() { } // NOSONAR cs:S1186

        /// <summary>
        /// Copies the creation settings only when both the info and its Application are present;
        /// otherwise every property keeps its default.
        /// </summary>
        public ServerSubmission(ICreateSubmissionInfo createSubmissionInfo)
        {
            if (createSubmissionInfo?.Application != null)
            {
                ApplicationKey = createSubmissionInfo.Application.ID;
                // The 'as' cast leaves Application null when the supplied application is not an
                // IEctdApplication, while ApplicationKey still takes its ID.
                Application = createSubmissionInfo.Application as IEctdApplication;
                SequenceNumber = createSubmissionInfo.SequenceNumber;
                DefaultCopyFolder = createSubmissionInfo.DefaultCopyFolder;
                Status = createSubmissionInfo.Status;
                SubmissionDate = createSubmissionInfo.SubmissionDate;
                RegionalTemplate = createSubmissionInfo.RegionalTemplate;
                IchTemplate = createSubmissionInfo.ICHTemplate;
                IsDetached = createSubmissionInfo.IsDetached;
            }
        }

        /// <summary>
        /// Writes the submission and its two top-level node groups using the templates given to the
        /// constructor.
        /// </summary>
        public override void Create()
        {
            try
            {
                InsertDb(IchTemplate, RegionalTemplate);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }
        #endregion Construction / Initialization / Destruction

        #region Submissions
        /// <summary>
        /// Get the submissions data set related to given Application.
        /// </summary>
        /// <returns>DataSet</returns>
        public override DataSet GetDataSetSubmissions(IEctdApplication app)
        {
            return GetDBSubmissionRepository().GetSubmissionByApllicationkey(app.ID);
        }

        /// <summary>
        /// Create <see cref="Submission"/> collection for the given application.
        /// </summary>
        /// <param name="appID"></param>
        /// <returns><see cref="SubmissionCollection"/></returns>
        public override CollectionBase GetSubmissions(long appID)
        {
            // Loads the application once and shares that instance across every submission built
            // from the rows.
            var dataSet = GetDBSubmissionRepository().GetSubmissionByApllicationkey(appID);
            var collection = new SubmissionCollection();
            var app = CreateEctdApplication().GetApplication(appID);
            // Only the first table of the data set is read; an empty table yields an empty
            // collection.
            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                var submission = CreateSubmission();
                submission.Application = app;
                submission.DataModel = submission.Data2Object(row);
                collection.Add(submission);
            }
            return collection;
        }

        /// <summary>
        /// Returns null when the repository has no row for the key.
        /// </summary>
        public override ISubmission GetSubmission(long submissionid)
        {
            var datamodel = GetDBSubmissionRepository().Find(submissionid);
            if (datamodel == null) return null;
            var submission = CreateSubmission();
            submission.DataModel = datamodel;
            submission.Application = CreateEctdApplication().GetApplication(datamodel.ApplicationKey);
            // Name is the sequence number padded to four digits, e.g. 7 becomes "0007".
            submission.Name = submission.SequenceNumber.ToString("0000");
            return submission;
        }
        /// <summary>
        /// Builds submissions for every row without setting Application or Name, unlike the
        /// per-application and single-key loaders.
        /// </summary>
        public override CollectionBase GetSubmissions()
        {
            var dataSet = GetDBSubmissionRepository().GetSubmissions();
            var collection = new SubmissionCollection();
            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                var submission = CreateSubmission();
                submission.DataModel = submission.Data2Object(row);
                collection.Add(submission);
            }
            return collection;
        }

        /// <summary>
        /// Finds the leaf objects that have the specified rendition
        /// </summary>
        /// <param name="rendition"></param>
        /// <returns></returns>
        public override ILeafObject[] FindLeaves(IDmsRendition rendition)
        {
            return RootNodeGroup.FindLeaves(rendition);
        }

        /// <summary>
        /// Finds the leaf objects that have at least one of the renditions
        /// </summary>
        /// <param name="renditions"></param>
        /// <returns></returns>
        public override ILeafObject[] FindLeaves(IDmsRendition[] renditions)
        {
            // Results are concatenated in the order of the renditions, so a leaf matching two
            // renditions appears twice; an empty array gives an empty result.
            var list = new ArrayList();
            foreach (var rendition in renditions)
                list.AddRange(FindLeaves(rendition));
            // ArrayList.ToArray with an element type needs every item to be a LeafObject.
            return (LeafObject[])list.ToArray(typeof(LeafObject));
        }

        public override ILeafObject FindFirstLeaf(IDmsRendition rendition)
        {
            return RootNodeGroup.FindFirstLeaf(rendition);
        }

        /// <summary>
        /// Renditions are tried in array order, so an earlier rendition wins; null comes back when
        /// none matches.
        /// </summary>
        public override ILeafObject FindFirstLeaf(IDmsRendition[] renditions)
        {
            foreach (IDmsRendition dmsRendition in renditions)
            {
                var leaf = FindFirstLeaf(dmsRendition);
                if (leaf != null) return leaf;
            }
            return null;
        }

        /// <summary>
        /// Create Related sequence node with metadata name attached.
        /// </summary>
        /// <param name="templateNodeId"></param>
        /// <param name="rsn"></param>
        /// <param name="metadataKey"></param>
        public override void CreateRelatedSequenceNumber(string templateNodeId, string rsn, string metadataKey)
        {
            // Builds a child of the regional group whose template is the first template of the
            // same type and version registered under the given template node ID.
            var nodeGroup = CreateNodeGroup();
            nodeGroup.OwnerSubmission = this;
            nodeGroup.ParentGroup = RegionalNodeGroup;
            nodeGroup.DataModel.ParentTemplateNodeId = templateNodeId;
            var currentTemplate = RegionalNodeGroup.Template;
            var ectdTemplate = GetEctdTemplate();
            nodeGroup.Template = ectdTemplate.GetEctdTemplates(currentTemplate.Type, currentTemplate.Version, nodeGroup.DataModel.ParentTemplateNodeId).FirstOrDefault();
            // Placed after the last existing child, e.g. a last child order of 3 gives 4.
            nodeGroup.DataModel.SortOrder = RegionalNodeGroup.LastChildSortOrder + 1;
            // The related sequence number is stored as metadata with order 1, named by
            // metadataKey; it is attached only when Properties is a MetaDataCollection.
            if (nodeGroup.Properties is MetaDataCollection metadatas)
            {
                var md = CreateMetaData();
                md.SetProperties(nodeGroup, metadataKey, rsn, 1);
                metadatas.Add(md);
                nodeGroup.Properties = metadatas;
            }
            // Inserted before being added to the in-memory children, so the collection only holds
            // groups that already have database keys.
            nodeGroup.InsertDb();
            if (RegionalNodeGroup.NodeGroups is NodeGroupCollection NodeGroups)
            {
                NodeGroups.Add(nodeGroup);
                RegionalNodeGroup.NodeGroups = NodeGroups;
            }
            // Refreshes the regional group's relations after the new child is in its collection.
            nodeGroup.ParentGroup.RefreshRelation();
        }

        #endregion Submissions

        #region Others
        /// <summary>
        /// Mark folders as Compiled if all non-elneren leaves are Final.
        /// </summary>
        public override void SetFolderCompiled()
        {
            RootNodeGroup.SetFolderCompiled();
        }

        /// <summary>
        /// Sets all leaves to final, ignoring elneren leaves. Sets all folders to finalized or compiled based on current folder status.
        /// </summary>
        public override void SetAllLeavesFinal()
        {
            // One delegate instance is used everywhere so that each -= removes exactly the handler
            // that was added.
            EventHandler handler = OnChildNodeUpdated;
            var serviceHelper = GetServiceHelper();
            foreach (ILeafObject leaf in Leaves)
            {
                try
                {
                    // Subscribed just for this leaf's update and removed in finally, so a failing
                    // UpdateDb or audit call does not leave the handler attached.
                    leaf.Updated += handler;
                    leaf.LeafNodeStatus = LeafStatus.Final;
                    leaf.UpdateDb();
                    var href = "N/A";
                    // The audit reference defaults to "N/A" and otherwise is the rendition
                    // document's file name without extension.
                    if (leaf.DmsRendition != null) href = Path.GetFileNameWithoutExtension(leaf.DmsRendition.Version.Document.ReferencePath);
                    serviceHelper.AuditTrailService.Audit(new TrsHistory(leaf.ID, 4, "AuditTrail.Leaf.Finalized.3", new[] { leaf.Name, leaf.LeafID, href }));
                }
                finally
                {
                    leaf.Updated -= handler;
                }
            }
            try
            {
                // Folders are finalized only after every leaf has been saved, and the handler
                // stays attached only for that call.
                RootNodeGroup.ChildNodeUpdated += handler; // so that we can save change history of folders modified outside edit mode.
                RootNodeGroup.SetFolderFinalized();
            }
            finally
            {
                RootNodeGroup.ChildNodeUpdated -= handler;
            }
        }

        /// <summary>
        /// Combines privileges granted to a user and the groups holding it, but only direct grants
        /// when the object is itself a group; a null result becomes an empty privilege set loaded
        /// with key 0.
        /// </summary>
        IPrivileges GetPrivileges(ISecurityObject user, long appid, long subid, IRegionalObject regionalObject)
        {
            var granted = GrantedSubmission();
            var includeGroupsInclusiveUser = true;
            if (user is IGroup) includeGroupsInclusiveUser = false;
            var grantedDataSet = granted.GetAllPrivilgeDataSet(user, includeGroupsInclusiveUser, appid, subid);
            var privileges = granted.GetCombinedSubmissionPrivilege(regionalObject, grantedDataSet, appid, subid, user);
            if (privileges == null)
            {
                privileges = Privileges.LoadPrivileges(typeof(AccessPrivileges), 0);
            }

            return privileges;
        }

        /// <summary>
        /// The combined path takes the regional-object route; otherwise the false flag is passed
        /// on, so only grants made directly to the object are read.
        /// </summary>
        protected override IPrivileges GetPrivileges(ISecurityObject secuObj, bool combined)
        {
            if (combined)
            {
                return GetPrivileges(secuObj);
            }
            long app_id = Application.ID;
            long sub_id = ID;
            var grntUser = GrantedSubmission();
            var grantedDataSet = grntUser.GetAllPrivilgeDataSet(secuObj, combined, app_id, sub_id);
            // Only the first table of the grant data set is read.
            var privileges = GrantedObject().GetGrantedPrivilege(grantedDataSet.Tables[0].Rows);
            if (privileges == null)
            {
                privileges = Privileges.LoadPrivileges(typeof(AccessPrivileges), 0);
            }

            return privileges;
        }

        /// <summary>
        /// Resolves the regional object from the application ID on each call; the overload below
        /// skips that lookup when the caller already has it.
        /// </summary>
        public override IPrivileges GetPrivileges(ISecurityObject user)
        {
            var regionalObject = CreateRegionalObject().GetRegionalByApplicationID(Application.ID);
            return GetPrivileges(user, Application.ID, ID, regionalObject);
        }

        public override IPrivileges GetPrivileges(ISecurityObject user, IRegionalObject regionalObject)
        {
            return GetPrivileges(user, Application.ID, ID, regionalObject);
        }
        #endregion Others

        #region Leaf Objects
        /// <summary>
        /// Walks back through Previous only when includePrevious is true. Each iteration checks
        /// the submission at the cursor, which queries with that submission's
        /// DataModel.SubmissionKey.
        /// </summary>
        public override bool ContainsLeaf(string href, bool includePrevious)
        {
            // The walk ends when Previous is null or is not a Submission, since the 'as' cast then
            // gives null.
            for (ISubmission cursor = this; cursor != null; cursor = cursor.Previous as Submission)
            {
                if (((Submission)cursor).ContainsLeaf(href, false))
                    return true;
                // Without includePrevious only this submission is checked.
                if (!includePrevious) break;
            }
            return false;
        }

        protected override bool ContainsLeaf(string href)
        {
            // Looks only at this submission's own rows, keyed by DataModel.SubmissionKey.
            return GetDBLeafNodeRepository().ContainsLeaf(DataModel.SubmissionKey, href);
        }

        public override string GetLeafIdFromHRef(string href)
        {
            // Both href helpers return null when no leaf matches.
            var leafObj = GetLeafFromHRef(href);
            return leafObj == null ? null : leafObj.LeafID;
        }
        public override string GetLeafIdPathFromHRef(string href)
        {
            var leafObj = GetLeafFromHRef(href);
            return leafObj == null ? null : leafObj.LeafIdPath;
        }
        public override ILeafObject GetLeafFromHRefFolderNodeTemplateId(string href, string folderNodeTemplateId)
        {
            // The repository returns long.MaxValue to mean no match, which becomes null here.
            long leaf_Key = GetDBLeafNodeRepository().GetLeafFromHRefAndFolderNodeTemplateId(DataModel.SubmissionKey, href, folderNodeTemplateId);
            if (leaf_Key == long.MaxValue) return null;
            return ObjectGeneratorService().GetLeafInfo(leaf_Key);
        }
        public override string GetLeafIdPathFromHRefAndFolderNodeTemplateId(string href, string folderNodeTemplateId)
        {
            var leafObj = GetLeafFromHRefFolderNodeTemplateId(href, folderNodeTemplateId);
            return leafObj == null ? null : leafObj.LeafIdPath;
        }

        #endregion Leaf Objects

        #region Copy Submission Operations
        public override bool Exists(string application, int sequence)
        {
            return GetDBSubmissionRepository().IsSequenceExist(application, sequence);
        }

        /// <summary>
        /// create copy of leaf object links.
        /// </summary>
        /// <param name="targetSubmission"> Submission of target</param>
        /// <param name="copyLinkInfos">Mapping information beetween old leaf keys and new leaf keys.</param>
        /// <param name="logger">logger object</param>
        public override void CopyLinksTo(ISubmission targetSubmission, ICopyLinkInfos copyLinkInfos, ITrsLogger logger)
        {
            // Links are copied leaf by leaf onto the target leaf found through the key map.
            var targetLeaves = targetSubmission.Leaves;
            foreach (ILeafObject leaf in Leaves)
            {
                // Elneren leaves never have their links copied.
                if (leaf.IsElneren)
                    continue;
                var leafKey = copyLinkInfos.GetTargetLeafKey(leaf);
                // long.MaxValue means the map has no target for this leaf, so it is skipped.
                if (leafKey == long.MaxValue)
                {
                    continue;
                }

                // Target leaves that are not a LeafObjectCollection, or a mapped key with no
                // matching leaf, copy nothing.
                if (targetLeaves is LeafObjectCollection leafObjectCollection)
                {
                    var newLeaf = leafObjectCollection.GetLeaf(leafKey);
                    if (newLeaf == null)
                        continue;
                    leaf.CopyLinksTo(newLeaf, copyLinkInfos, logger);
                }
            }
        }
        #endregion copy operations

        #region SubmissionInformations
        public override ILeaf SelectSingleLeaf(long renditionKey)
        {
            var leafKey = GetDBSubmissionRepository().SelectSingleLeaf(ID, renditionKey);
            // Both a null key and a key of 0 count as no leaf.
            return leafKey != null && (long)leafKey != 0 ? ObjectGeneratorService().GetLeafInfo(leafKey.Value) : null;
        }

        /// <summary>
        /// Takes away write access from every user except the logged-in one and from every group,
        /// by granting the read-only set from SetReadPrivileges; an audit entry is written per
        /// change and true is returned.
        /// </summary>
        public override bool Lock()
        {
            var granted = GrantedSubmission();
            var trsUser = CreateTrsUser();
            var privilege = SetReadPrivileges();
            var serviceHelper = GetServiceHelper();
            foreach (var secObj in trsUser.GetUsers(false))
            {
                var userObj = secObj as IUser;
                // The current login user keeps its privileges so it can still work on the
                // submission.
                if (userObj.ID == serviceHelper.LoginService.User.ID) continue;
                // Non-combined lookup, so only a user's own grants decide whether it is
                // downgraded.
                var secObjPrivilege = GetPrivileges(secObj, false);
                if (secObjPrivilege == null)
                    continue;
                // Only objects holding Delete or Update are rewritten; read-only holders get no
                // new grant or audit entry.
                var isSameUsrPrivWithRead = secObjPrivilege.GetPrivilege(AccessPrivileges.Delete) || secObjPrivilege.GetPrivilege(AccessPrivileges.Update);
                if (!isSameUsrPrivWithRead)
                    continue;
                var grantedObj = granted.CreateGrantedSubmission(this, privilege);
                grantedObj.Privileges = privilege; // only for audit trail and history. not saved.
                grantedObj.Grant(secObj);
                serviceHelper.AuditTrailService.Audit(new TrsHistory(secObj.ID, 7, $"AuditTrail.{(secObj is IUser?"User":"Group")}.SubmissionPrivilegesModified.4", new[] { "READ", secObj.Name, Name, Application.Name }));
            }
            // This second pass sets every group still holding Update or Delete to read-only.
            foreach (ISecurityObject secObj in CreateUserGroup().GetUserGroups())
            {
                var priv = GetPrivileges(secObj, false);
                if (priv == null)
                    continue;
                var samePrivWithRead = priv.GetPrivilege(AccessPrivileges.Delete) || priv.GetPrivilege(AccessPrivileges.Update);
                if (!samePrivWithRead)
                    continue;
                var grantedObj = granted.CreateGrantedSubmission(this, privilege);
                grantedObj.Privileges = privilege; // only for audit trail and history. not saved.
                grantedObj.Grant(secObj);
                serviceHelper.AuditTrailService.Audit(new TrsHistory(secObj.ID, 7, $"AuditTrail.{(secObj is IUser ? "User" : "Group")}.SubmissionPrivilegesModified.4", new[] { "READ", secObj.Name, Name, Application.Name }));
            }
            return true;
        }

        protected override IPrivileges SetReadPrivileges()
        {
            // Read stays on; writing, transfer, encoding, comment and certificate rights are
            // switched off.
            var privilege = new Privileges(typeof(AccessPrivileges));
            privilege.SetPrivilege(AccessPrivileges.Read, true);
            privilege.SetPrivilege(AccessPrivileges.Update, false);
            privilege.SetPrivilege(AccessPrivileges.Delete, false);
            privilege.SetPrivilege(AccessPrivileges.AddToTransPer, false);
            privilege.SetPrivilege(AccessPrivileges.Encoded, false);
            // Walks every module enum value from Applications to Reports inclusive and turns off
            // the per-module approval, membership, dashboard, granular audit and approval-request
            // rights.
            for (var i = Modules.Applications; i <= Modules.Reports; ++i)
            {
                privilege.SetPrivilege(Privileges.GetModulePrivEnum(i, AccessPrivileges.Approve), false);
                privilege.SetPrivilege(Privileges.GetModulePrivEnum(i, AccessPrivileges.GrantMember), false);
                privilege.SetPrivilege(Privileges.GetModulePrivEnum(i, AccessPrivileges.ViewDashboard), false);
                privilege.SetPrivilege(Privileges.GetModulePrivEnum(i, AccessPrivileges.RecordGranularAuditTrail), false);
                privilege.SetPrivilege(Privileges.GetModulePrivEnum(i, AccessPrivileges.ReqApproval), false);
            }
            privilege.SetPrivilege(AccessPrivileges.ReqComment, false);
            privilege.SetPrivilege(AccessPrivileges.DesCert, false);

            return privilege;
        }
        /// <summary>
        /// Gives the creation date's text, not SubmissionDate.
        /// </summary>
        public override string GetSubmissionDate()
        {
            return CreationDate.ToString();
        }

        /// <summary>
        /// An existing metadata value is saved only when it differs; a null md means a new record
        /// is inserted with the given name and order, then added to the group's Properties when
        /// they are a MetaDataCollection.
        /// </summary>
        public override void SaveMetadata(IMetaData md, INodeGroup ng, string dataName, string newValue, long order)
        {
            if (md != null)
            {
                if (!md.Value.Equals(newValue))
                { // only if something actually changed
                    md.Value = newValue;
                    md.UpdateDb();
                }
            }
            else
            {
                var newMetadata = CreateMetaData();
                newMetadata.SetProperties(ng, dataName, newValue, order);
                newMetadata.InsertDb();
                if (ng.Properties is MetaDataCollection mds)
                {
                    mds.Add(newMetadata);
                    ng.Properties = mds;
                }
            }
        }

        /// <summary>
        /// Builds metadata in memory only; nothing is written to the database here.
        /// </summary>
        private IMetaData CreateNewMetaData(INodeGroup ng, string dataName, string newValue, long order)
        {
            var newMetadata = CreateMetaData();
            newMetadata.NodeGroup = ng;
            newMetadata.Name = dataName;
            newMetadata.Value = newValue;
            newMetadata.Order = order;
            return newMetadata;
        }

        public override void UpdateSubmissionInfo(int sequenceNumber, string defaultCopyFolder)
        {
            var oldSeqNo = SequenceNumber;
            var oldDefCopyFolder = DefaultCopyFolder;
            var isSequenceNoChanged = oldSeqNo != sequenceNumber;
            // A null stored folder counts as empty, and the stored value is lowercased before the
            // compare, e.g. stored "Copy" with new "copy" counts as unchanged.
            var isDefaultCopyFolderChanged = (oldDefCopyFolder ?? string.Empty).ToLower() != defaultCopyFolder;
            if (isSequenceNoChanged || isDefaultCopyFolderChanged)
            {
                // The sequence number is assigned whenever either value changed, and one UpdateDb
                // call writes both.
                SequenceNumber = sequenceNumber;
                if (isDefaultCopyFolderChanged)
                    DefaultCopyFolder = defaultCopyFolder;
                UpdateDb();
            }
        }

        public override void InsertDb(IEctdTemplate ichTemplate, IEctdTemplate regionalTemplate)
        {
            // The submission row is inserted first so that ID holds the key the node groups
            // reference.
            InsertDb();
            //INSERT REGIONAL NODEGROUP
            var regionalNodeGroup = CreateNodeGroup();
            regionalNodeGroup.OwnerSubmission = this;
            regionalNodeGroup.DataModel.SubmissionKey = ID;
            // ParentKey -1 and an empty parent template node ID mark a top-level group; the
            // regional group sorts first (1) and the ICH group second (2).
            regionalNodeGroup.DataModel.ParentKey = -1;
            regionalNodeGroup.DataModel.ParentTemplateNodeId = string.Empty;
            regionalNodeGroup.Template = regionalTemplate;
            regionalNodeGroup.DataModel.TemplateKey = regionalTemplate.ID;
            regionalNodeGroup.DataModel.SortOrder = 1;
            regionalNodeGroup.InsertDb();
            // Runs after the regional insert, because the metadata group takes the regional
            // group's new NodeGroupKey as its parent.
            CreateRegionalMetadata(regionalNodeGroup);

            //INSERT ICH NODEGROUP
            var ichNodeGroup = CreateNodeGroup();
            ichNodeGroup.OwnerSubmission = this;
            ichNodeGroup.DataModel.SubmissionKey = ID;
            ichNodeGroup.DataModel.ParentKey = -1;
            ichNodeGroup.DataModel.ParentTemplateNodeId = string.Empty;
            ichNodeGroup.Template = ichTemplate;
            ichNodeGroup.DataModel.TemplateKey = ichTemplate.ID;
            ichNodeGroup.DataModel.SortOrder = 2;
            ichNodeGroup.InsertDb();


            // A root is created in memory when none exists; both groups join its children only
            // when those children are a NodeGroupCollection.
            if (RootNodeGroup == null)
            {
                RootNodeGroup = CreateNodeGroup();
            }
            if (RootNodeGroup.NodeGroups is NodeGroupCollection nodeGroups)
            {
                nodeGroups.Add(regionalNodeGroup);
                nodeGroups.Add(ichNodeGroup);
                RootNodeGroup.NodeGroups = nodeGroups;
            }

        }

        protected override void CreateRegionalMetadata(INodeGroup regionalNodeGroup)
        {
            var metadataNodeGroup = CreateNodeGroup();
            metadataNodeGroup.OwnerSubmission = this;
            metadataNodeGroup.ParentGroup = regionalNodeGroup;
            metadataNodeGroup.DataModel.ParentTemplateNodeId = string.Empty;
            metadataNodeGroup.DataModel.ParentKey = regionalNodeGroup.DataModel.NodeGroupKey;
            var currentTemplate = regionalNodeGroup.Template;
            var ectdTemplate = GetEctdTemplate();
            // Picks the first template of the regional type and version with an empty parent ID
            // whose Category is "METADATA"; without one, TemplateKey is left as it was.
            metadataNodeGroup.Template = ectdTemplate.GetEctdTemplates(currentTemplate.Type, currentTemplate.Version, string.Empty).FirstOrDefault(t => t.Category == "METADATA");
            if (metadataNodeGroup.Template != null) metadataNodeGroup.DataModel.TemplateKey = metadataNodeGroup.Template.DataModel.TemplateKey;
            double value = 0;
            // With no children the sort order is 1; otherwise value starts at 0, drops to any
            // smaller child order and is halved, e.g. children at 1 and 2 give 0.
            if (regionalNodeGroup.NodeGroups.Count == 0)
            {
                value = 1;
            }
            else
            {
                foreach (INodeGroup ng in regionalNodeGroup.NodeGroups)
                {
                    if (value > ng.DataModel.SortOrder)
                    {
                        value = (double)ng.DataModel.SortOrder;
                    }
                }
                value /= 2;
            }
            metadataNodeGroup.DataModel.SortOrder = value;
            metadataNodeGroup.InsertDb();
            if (regionalNodeGroup.NodeGroups is NodeGroupCollection nodeGroups)
            {
                nodeGroups.Add(metadataNodeGroup);
                regionalNodeGroup.NodeGroups = nodeGroups;
            }
        }

        /// <summary>
        /// Counts the list the repository returns for the application.
        /// </summary>
        public override int GetNumOfSubmission(long appid)
        {
            return GetDBSubmissionRepository().GetSubmissionsbyApplicationkeyToList(appid).Count();
        }
        #endregion

        #region IUpdatable<Submission> Members
        public override void UpdateWith(ISubmission sibling)
        {
            // Anything that is not a Submission is ignored.
            var submission = sibling as Submission;
            if (submission == null) return;
            var hash = submission.InternalGetHashCode();
            // Skips the merge when the sibling's hash matches the last one merged, so repeated
            // updates from the same source do no work.
            if (hash == _hashCodeOfLastUpdated) return;
            _hashCodeOfLastUpdated = hash;
            // The node tree is merged before the scalar fields are copied over.
            UpdateRootNodeGroup(submission);
            SequenceNumber = submission.SequenceNumber;
            Description = submission.Description;
            Destination = submission.Destination;
            DefaultCopyFolder = submission.DefaultCopyFolder;
            CreationDate = submission.CreationDate;
            Status = submission.Status;
            ProductName = submission.ProductName;
            ProductType = submission.ProductType;
            SubmissionDate = submission.SubmissionDate;
            SubmissionType = submission.SubmissionType;
            CompanyName = submission.CompanyName;
            LocatorID = submission.LocatorID;
        }

        public override int InternalGetHashCode()
        {
            // Uses the base class hash, which UpdateWith compares to decide whether to merge.
            return base.GetHashCode();
        }// NOSONAR cs:S3249

        void UpdateRootNodeGroup(ISubmission newSubmission)
        {
            if (RootNodeGroup != null)
            {
                // Nothing is merged when this submission has no root group.
                RootNodeGroup.UpdateWith(newSubmission.RootNodeGroup);
            }
        }

        public override void Dispose()
        { // NOSONAR cs:S907
            // Clears cached privileges, the application, templates, the node tree and the injected
            // factories, disposing the root group first.
            if (_hasDisposed) return;
            _privileges = null;
            application = null;
            fdAttributes = null;
            if (Folders != null)
            {
                // The folder collection is emptied before the reference is dropped, so other
                // holders of it also see it empty.
                Folders.Clear();
                Folders = null;
            }
            if (RootNodeGroup != null)
            {
                RootNodeGroup.Dispose();
                RootNodeGroup = null;
            }
            RegionalTemplate = null;
            IchTemplate = null;
            IchTemplateNodeId = null;
            IchVersion = null;
            IchConfiguration = null;
            IchMetadataVariable = null;
            GrantedObject = null;
            GrantedSubmission = null;
            _hasDisposed = true;
        }
        #endregion

        /// <summary>
        /// Returns false for every input.
        /// </summary>
        public override bool HasPrivilege(long applicationKey, long submissionKey, AccessPrivileges privCode)
        {
            return false;
        }
    }
}
