/*
 * Backs the folder grid of a submission tree: it saves a leaf's title and href, reorders leaves
 * and normal folders, deletes leaves along with their ELNEREN content, and answers privilege and
 * change checks for the UI. Ordering is built on a SortedList keyed by each node's sort order, so
 * two nodes with the same order make Add throw; CheckSortOrder, UpdateSortOrder and
 * PopulateNodeExtensions catch that and rewrite orders before retrying. Collaborators are
 * Unity-injected factory delegates that are invoked on demand, and LockSectionBusiness is cached
 * after its first use. SortLeavesinFolder, PopulateList and PopulateNodeExtensions each recompute
 * hideNodeKey for the logged-in user before filtering nodes out of the lists they build.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    using VELTATIA.TRS.API.Core.Models;
    using VELTATIA.TRS.API.eCTD.Plugin.Models;
    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.Common.Core.Logic;
    using VELTATIA.TRS.Common.Data.Interface.Enums;
    using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
    using VELTATIA.TRS.Common.ELNEREN.Base.Logic.Helper;
    using VELTATIA.TRS.eCTD.Core.Base;
    using log4net;
    using System;
    using System.Configuration;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using global::Unity;
    using VELTATIA.TRS.Common.AuditTrail.Base;
    using VELTATIA.TRS.Common.Data.Interface;
    using VELTATIA.TRS.Common.Package.Interface;
    using VELTATIA.TRS.Common.Security.Interface;
    using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
    using VELTATIA.TRS.Common.Utility.Helper;
    using VELTATIA.TRS.eCTD.ICH.Base.Logic;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices.ComTypes;
    using VELTATIA.TRS.Common.ICH.Base.Logic;
    using VELTATIA.TRS.eCTD.Core.Interface;
    using VELTATIA.TRS.Common.ELNEREN.Base.Logic;
    using VELTATIA.TRS.Common.Core.Logic.Helper;
    using System.Data;
    using VELTATIA.TRS.WCF.DB.Objects;
    using Microsoft.Extensions.DependencyInjection;
    using VELTATIA.TRS.Common.Data.Domain;
    using GARVANEX.License.Interface;
    using System.Linq.Expressions;
    using System.IO;
    using VELTATIA.TRS.API.eCTD.Plugin.Helper;
    using VELTATIA.TRS.Common.Region.Core.Package.Logic;
    using VELTATIA.TRS.Common.Region.Core.Package.Interface;
    using VELTATIA.TRS.Common.Region.Core.Base.Interface;
    using VELTATIA.TRS.Common.ICH.Package.Logic;
    using VELTATIA.TRS.Common.ICH.Base.Interface;
    using VELTATIA.TRS.Common.ICH.Package.Interface;
    using System.Data.Common;
    using System.Text.Json.Nodes;
    using VELTATIA.TRS.Common.FirstDoc.Services;
    using LogManager = log4net.LogManager;
    using ClientIchDtd = VELTATIA.TRS.eCTD.ICH.Base.Logic.ClientIchDtd;

    public class FolderView: BaseLogic
    {
        #region Private Members


        /// <summary>
        /// Single logger for the class, used by the catch blocks that record sort-order collisions
        /// before renumbering.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Properties

        /// <summary>
        /// Each factory below is filled in by Unity through the Dependency attribute and is called
        /// at the point of use. A method that calls one after Dispose has nulled it throws
        /// NullReferenceException.
        /// </summary>
        [Dependency]
        public Func<LeafPropertiesLogic> LeafPropertiesLogic { get; set; }

        [Dependency]
        public Func<EctdDragDrop> CreateEctdDragDrop { get; set; }

        [Dependency]
        public Func<EctdFrameworkCommon> GetFrameworkCommon { get; set; }

        [Dependency]
        public Func<LinkFactory> GetLinkFactory { get; set; }

        [Dependency]
        public Func<ElnerenUtility> GetElnerenUtility { get; set; }
        /// <summary>
        /// Submission lookup by ID, used only by CheckDeletePermission.
        /// </summary>
        [Dependency]
        public Func<ISubmission> Submisstion { get; set; }

        [Dependency]
        public Func<LockSectionBusiness> GetLockSectionBusiness { get; set; }
        /// <summary>
        /// Backing field for the lazily resolved LockSectionBusiness below.
        /// </summary>
        LockSectionBusiness _lockSectionBusiness;
        /// <summary>
        /// Resolves the lock business on first read and reuses it afterwards. It stays null when no
        /// factory was injected, so callers such as PopulateList then throw on GetLockSection.
        /// </summary>
        protected LockSectionBusiness LockSectionBusiness
        {
            get
            {
                if (_lockSectionBusiness == null && GetLockSectionBusiness != null)
                {
                    _lockSectionBusiness = GetLockSectionBusiness();
                }
                return _lockSectionBusiness;
            }
        }
        /// <summary>
        /// Hidden-node IDs for the current user: Item1 is compared against folder IDs and Item2
        /// against leaf IDs, both as strings. Every listing or sorting call overwrites it, so its
        /// value belongs to whichever call ran last on this instance.
        /// </summary>
        public (List<long>, List<long>)? hideNodeKey { get; set; }

        [Dependency]
        public Func<ApplicationExplorer> ApplicationExplorer { get; set; }

        [Dependency]
        public Func<ITrsApplication> GetTrsApplication { get; set; }


        #endregion

        /// <summary>
        /// Uses the submission's ELNEREN version, or the first non-outdated ELNEREN DTD when none is set.
        /// Returns null when no matching package or logic is found.
        /// </summary>
        private IElneren CreateElneren(ILeafObject leaf)
        {
            // An empty ELNEREN version on the submission falls back to the first DTD entry not
            // flagged as outdated; if none exists the version is null and the package lookup
            // receives null.
            string elnerenVersion = leaf.Submission.ElnerenVersion;
            if (string.IsNullOrEmpty(elnerenVersion))
            {
                elnerenVersion = GetTrsApplication()
                                .ElnerenDtdInfos
                                .FirstOrDefault(t => t.IsOutDateDtd == false)?.ElnerenDTDVersion;
            }
            // The direct cast needs the found package to implement the ELNEREN IClientMefPackage
            // type; a null lookup result stays null and the method returns null through the
            // null-conditional chain.
            var pkg = (VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage)GetTrsApplication().FindElnerenMefPackage(elnerenVersion);
            return pkg?.EctdElnerenDtd?.ElnerenLogic();
        }

        #region Save Properties
        /// <summary>
        /// Applies a title and href edit to a leaf, audits each change, moves the linked files to
        /// match the new href, writes the leaf, and then updates the ELNEREN title, the version
        /// rendition and any leaves that reference this one. The returned ApiResult holds the leaf
        /// ID plus the IDs of updated reference leaves, along with any warning or information
        /// messages.
        /// </summary>
        public Task<ApiResult> Save(ILeafObject leaf, string newTitle, string newHyperlink)
        {
            ApiResult result = new ApiResult();
            
            // The old title and the old href are captured before any change, because the later
            // audit and file moves need the previous values.
            string oldTitle = leaf.Name;
            if (oldTitle != newTitle)
            {
                // "N/A" is written to the audit entry when the leaf has no DMS document attached.
                string dmsName = "N/A";
                if (leaf.FileObject != null)
                {
                    dmsName = leaf.FileObject.Name;
                }
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, 4, "AuditTrail.Leaf.Modified.6", "Leaf Title", "Title: " + oldTitle, "Title: " + newTitle, newTitle, leaf.LeafID, dmsName));

                leaf.Name = newTitle;
            }

            // An href change is accepted only when both old and new values contain a "/". If
            // either lacks one, the href is left as it was and no message is added.
            string oldHyperlink = leaf.HRef;
            if (oldHyperlink != newHyperlink)
            {
                // Both hrefs are cut at their last "/" so that only the directory parts are
                // compared; the file names may differ freely.
                var previousIndex = oldHyperlink.LastIndexOf("/");
                var updateIndex = newHyperlink.LastIndexOf("/");
                if (previousIndex != -1 && updateIndex != -1)
                {
                    var previousOne = oldHyperlink.Substring(0, previousIndex);
                    var updateOne = newHyperlink.Substring(0, updateIndex);
                    // Moving to another directory is allowed only while the leaf's Operation is
                    // None. For example, "m1/a.pdf" to "m1/b.pdf" is accepted, but "m1/a.pdf" to
                    // "m2/a.pdf" on a leaf with any other operation produces the warning and the
                    // href stays the same.
                    if (previousOne != updateOne && leaf.Operation != Operation.None)
                    {
                        result.Messages.Add(new ErrorMessage()
                        {
                            Message = "FolderView.Error",
                            Type = MessageType.Warning
                        });
                        // Only the local value is reset here; leaf.HRef is never assigned on this
                        // branch, so the later comparison with oldHyperlink finds no change and
                        // reference leaves are left alone.
                        newHyperlink = oldHyperlink;
                    }
                    else
                    {
                        // Audited before the assignment so the entry records both the previous and
                        // the new href.
                        ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, 4, "AuditTrail.Leaf.Modified.3", "XLink:Href", "Href: " + oldHyperlink, "Href: " + newHyperlink));

                        leaf.HRef = newHyperlink;
                    }
                }                
            }

            //after modified title or hyperlink, content may be changed and dms rendition key need to update
            long lastDmsRenditionKey = leaf.DmsRenditionKey;

            // The file moves receive the old href so they can find where the files are now; the
            // leaf already holds the new href, which marks the destination. The rendition key read
            // just above is kept so the version check further down can compare against it.
            if (leaf.FileObject != null)
            {
                EctdDragDrop drag = CreateEctdDragDrop();
                drag.MoveFileToHref(leaf, oldHyperlink);
                drag.MoveCompiledFileToHref(leaf, oldHyperlink);
            }

            // Persists the title and href even when neither changed, because the file moves may
            // have altered the leaf.
            leaf.UpdateDb();
            
            result.Result.Add(leaf.ID);

            // For the three folder leaf types the matching ELNEREN title is synced to the leaf
            // name. This happens only when the KeepStudyLeafTitleSame setting reads true; a
            // missing setting converts to false.
            if (leaf.LeafType == LeafType.LeafFolder || leaf.LeafType == LeafType.LeafFolderModule || leaf.LeafType == LeafType.LeafFolderModuleAdhoc)
            {
                IElneren leafElneren = this.CreateElneren(leaf).GetElneren(leaf);
                // CreateElneren returns null when no package matches, and GetElneren is then
                // called on that null result.
                if(leaf.Name != leafElneren.Title && Convert.ToBoolean(ConfigurationManager.AppSettings.Get("KeepStudyLeafTitleSame")))
                {
                    leafElneren.Title = leaf.Name;
                    leafElneren.StudyLeaf.UpdateDb();
                }
                
            }

            if (leaf.FileObject != null)
            {
                // The rendition key captured before the moves is passed in so the change in DMS
                // rendition can be detected. A non-empty return value means the versioned document
                // is incomplete and is shown as information.
                string warnInfo = LeafPropertiesLogic().UpdateVlmForRenditionChange(leaf, lastDmsRenditionKey);
                //if version document is not completed, show the warning message.
                if (!string.IsNullOrEmpty(warnInfo))
                {
                    result.Messages.Add(new ErrorMessage()
                    {
                        Message = warnInfo,
                        Type = MessageType.Information
                    });
                }
            }

            // Compares against the stored href, so a rejected or unchanged href does not cascade
            // to reference leaves.
            if (oldHyperlink != leaf.HRef)
            {
                IEnumerable<object> result2 = this.UpdateHrefOfReferenceLeafs(leaf);
                result.Result.AddRange(result2);
            }
            
            // All work above runs synchronously; the Task is already completed when it is
            // returned.
            return Task.FromResult(result);

        }
        #endregion

        #region left trs sider Panel

        #region Sort Node

        /// <summary>
        /// Swaps the sort order of the node with the node at the given index.
        /// </summary>
        /// <param name="node">selected node</param>
        /// <param name="newIndex">selected node index</param>
        /// <param name="folder">parent node</param>
        /// <returns></returns>
        public Task<bool> SortLeavesinFolder(object node, int newIndex, IFolderObject folder)
        {
            // Sort candidates are the leaves of the folder together with its normal child folders,
            // with hidden nodes skipped. newIndex counts positions in this filtered, sort-order
            // ordered list, not raw child positions.
            var folders = folder.FindFolders(folder.TemplateNodeID, true).ToList().Where(x => x.FolderType == FolderType.NormalFolder);
            var leafs = folder.GetLeafNodes();
            SortedList sortedList = new SortedList();

            IUser loginUser = ServiceHelper.LoginService.User;
            var serialNumber = ApplicationExplorer().GetNumberOfGroupAssignedToUser();
            // Recomputes the hidden-node sets for the logged-in user; when the submission or
            // application is null, hideNodeKey becomes null and nothing is hidden.
            hideNodeKey = folder.Submission?.Application?.GetExtendedAccess(loginUser.ID, true, serialNumber);
            foreach (ILeafObject leaf in leafs)
            {
                // A hidden leaf is left out of the list entirely, so it neither takes an index nor
                // has its order swapped.
                if (hideNodeKey?.Item2 is not null && hideNodeKey.Value.Item2.Any(k => k.ToString() == leaf.ID.ToString()))
                    continue;
                // SortedList.Add throws ArgumentException when two visible nodes share a sort
                // order, and this method does not catch it.
                sortedList.Add(leaf.SortOrder, leaf);
            }

            foreach (var item in folders)
            {
                if (hideNodeKey?.Item1 is not null && hideNodeKey.Value.Item1.Any(k => k.ToString() == item.ID.ToString()))
                    continue;
                // A folder with a null sort order passes a null key, which SortedList rejects.
                sortedList.Add(item.NodeGroup.DataModel.SortOrder, item);
            }


            double newSortOrder = 0;
            double oldSortOrder = 0;

            IFolderObject sourceFolder = null;
            ILeafObject sourceLeaf = null;

            ILeafObject leaf1 = null;
            IFolderObject folder1 = null;

            leaf1 = node as ILeafObject;
            folder1 = node as IFolderObject;

            // The node at newIndex is the swap partner. For example, if the moved node has order 2
            // and the node at index 0 has order 1, the moved node gets 1 and the partner gets 2.
            if (sortedList.GetByIndex(newIndex) is IFolderObject)
            {
                sourceFolder = sortedList.GetByIndex(newIndex) as IFolderObject;
                newSortOrder = (sourceFolder.NodeGroup.DataModel.SortOrder ?? 0);
            }
            else
            {
                sourceLeaf = sortedList.GetByIndex(newIndex) as ILeafObject;
                newSortOrder = sourceLeaf.SortOrder;
            }

            // The moved node takes the partner's order first; its own old order is kept so it can
            // be given to the partner next. A null folder order counts as 0.
            if (folder1 is not null)
            {
                oldSortOrder = folder1.NodeGroup.DataModel.SortOrder ?? 0;
                folder1.NodeGroup.DataModel.SortOrder = newSortOrder;
                folder1.NodeGroup.UpdateDb();
            }
            else
            {
                oldSortOrder = leaf1.SortOrder;
                leaf1.SortOrder = newSortOrder;
                leaf1.UpdateDb();
            }

            // Completes the swap by writing the moved node's former order onto the partner node.
            if (sourceFolder is not null)
            {
                sourceFolder.NodeGroup.DataModel.SortOrder = oldSortOrder;
                sourceFolder.NodeGroup.UpdateDb();
            }
            else
            {
                sourceLeaf.SortOrder = oldSortOrder;
                sourceLeaf.UpdateDb();
            }
            string dmsName = "N/A";
            // Only leaf moves are audited; swapping a folder writes no history entry.
            if (leaf1 != null)
            {
                if (leaf1.FileObject != null)
                {
                    dmsName = leaf1.FileObject.Name;
                }
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(leaf1.ID, 4, "AuditTrail.Leaf.OrderChanged.3", leaf1.Name, leaf1.LeafID, dmsName));
            }

            return Task.FromResult(true);
        }
        #endregion

        #region delete

        /// <summary>
        /// Check user has priv to delete
        /// </summary>
        /// <param name="submissionId"></param>
        /// <param name="module"></param>
        /// <returns></returns>
        public Task<bool> CheckDeletePermission(long submissionId, string module)
        {

            Modules targetModule;
            // The submission is loaded before the module string is checked, so the lookup runs
            // even when the module is rejected.
            var submission = Submisstion().GetSubmission(submissionId);

            // Enum.TryParse is case-sensitive in this overload and also accepts numeric strings.
            // An unknown name denies permission.
            if (!Enum.TryParse(module, out targetModule))
            {
                return Task.FromResult(false);
            }

            // Modules not listed in the switch keep this default and are checked against
            // ModifyBackboneHints.
            AccessPrivileges privileges = AccessPrivileges.ModifyBackboneHints;

            switch (targetModule)
            {
                case Modules.Regional:
                    privileges = AccessPrivileges.ModifyBackboneHints;
                    break;
                case Modules.Navigation:
                    privileges = AccessPrivileges.ModifyLeafTitleAndHash;
                    break;
                case Modules.Operation:
                    privileges = AccessPrivileges.ModifyLeafProterties;
                    break;
                case Modules.WorkFlow:
                    privileges = AccessPrivileges.ModifyWorkFlows;
                    break;
                case Modules.Publish:
                    privileges = AccessPrivileges.ModifyPublish;
                    break;
            }

            // Permission to delete is granted only when the submission grants the privilege that
            // matches the module.
            if (!submission.Privileges.GetPrivilege(privileges))
            {
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// True when any leaf that references this leaf has dependents of its own, according to the
        /// stored reference lookup for this leaf's ID.
        /// </summary>
        public bool ReferenceHasDependentLeafs(ILeafObject leaf)
        {
            var refLeafs = leaf.GetReferencedLeafs(leaf.ID);
            foreach (var r in refLeafs)
            {
                if (((ILeafObject)r).HasDependentLeaf())
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Dependents are looked up only through an ILifeCycleFolder parent. A null leaf, a leaf
        /// with no parent, or any other folder type gives false.
        /// </summary>
        public bool HasDependentLeafs(ILeafObject leaf)
        {
            if (leaf != null && leaf.ParentFolder != null)
            {
                if (leaf.ParentFolder is ILifeCycleFolder lifeCycleFolder)
                {
                    var dependenceLeafNodes = lifeCycleFolder.GetDependentLeafs(leaf);
                    return dependenceLeafNodes.Count > 0;
                }
                else
                    return false;
            }
            else
                return false;
        }
        /// <summary>
        /// Checks in this order: the leaf exists, its status is Pending, and neither it nor its
        /// referencing leaves have dependents. The first failing check sets warnInfo and returns
        /// false; on success warnInfo is empty.
        /// </summary>
        private bool ValidateDeleteStatus(ILeafObject leaf, out string warnInfo)
        {
            warnInfo = string.Empty;
            if (leaf == null)
            {
                warnInfo = string.Format("Not a valid leaf, cannot delete. \r\n");
                return false;
            }

            // LeafNodeStatus should be Pending only
            if (leaf.LeafNodeStatus != LeafStatus.Pending)
            {
                warnInfo = string.Format("'{0}' cannot be deleted, because its current status is '{1}'. \r\n",
                    leaf.Name, leaf.LeafNodeStatus.ToString());
                return false;
            }

            // Dependents of the leaf itself are checked first; the reference lookup runs only when
            // the leaf has none.
            if (HasDependentLeafs(leaf) || (ReferenceHasDependentLeafs(leaf)))
            {
                warnInfo = string.Format("'{0}' cannot be locked, because it has dependent leafs. \r\n",
                    leaf.Name);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns only the warning text from the private check. An empty string means the leaf may
        /// be deleted.
        /// </summary>
        public Task<string> ValidateDeleteStatus(ILeafObject leaf)
        {
            string requestData = string.Empty;
            ValidateDeleteStatus(leaf, out requestData);
            return Task.FromResult(requestData);
        }

        /// <summary>
        /// check Move File To Configured Location
        /// </summary>
        /// <param name="leaf">ILeafObject</param>
        /// <returns></returns>
        public Task<string> CheckMoveFileToConfiguredLocation(ILeafObject leaf)
        {
            string messageText = string.Empty;
            // The ICH framework logic is resolved from the submission's ICH version, with a
            // fallback to the first non-outdated DTD when no version is set.
            bool moveFileStatus = ICHFrameworkCommonLogic(leaf.Submission?.IchVersion).MoveFileToConfiguredLocation(leaf, out messageText);
            string confirmMessage = null;
            // A confirmation text is built only when the move failed and came with a reason. A
            // successful move, or a failure without a message, returns null.
            if (!moveFileStatus && messageText.Length > 0)
            {
                confirmMessage = string.Format("Unable to move the file to configured location. " +
                                               "\n{0} \nDo you want to continue?", messageText);
            }

            return Task.FromResult(confirmMessage);
        }

        /// <summary>
        /// Delete leaf
        /// </summary>
        /// <param name="leaf">ILeafObject</param>
        /// <returns></returns>
        public Task<bool> DeleteLeaf(ILeafObject leaf)
        {

            // Referencing leaves go first, then the leaf leaves its folder and ELNEREN content, then
            // its file and row. The audit and link cleanup after DeleteDb read from the in-memory
            // object.
            DeleteReferencedLeaves(leaf);
            leaf.ParentFolder.RemoveLeaf(leaf);
            GetFrameworkCommon().DocContentInElneren(leaf, true);

            CreateEctdDragDrop().DeleteFile(leaf);

            leaf.DeleteDb();
            // Only image leaves are audited here. The parent folder name is still read from the
            // in-memory object after RemoveLeaf and DeleteDb have run.
            if (leaf.LeafType == LeafType.LeafImage)
            {
                string dmsName = "N/A";
                if (leaf.FileObject != null)
                {
                    dmsName = leaf.FileObject.Name;
                    // DMS names longer than 64 characters go through FormatTitle with a limit of
                    // 64 before they are written to the audit entry.
                    if (dmsName.Length > 64)
                        dmsName = new DmsDocumentHelper().FormatTitle(dmsName, 64, true);
                }

                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, 4, "AuditTrail.Leaf.Removed.4", leaf.ParentFolder.Name, leaf.Name, leaf.LeafID, dmsName));
            }
            // Hyperlinks and bookmarks tied to the leaf are removed last, after the row itself is
            // gone.
            GetLinkFactory().DeleteHyperLinks(leaf);
            GetLinkFactory().DeleteBookmarks(leaf);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Delete study leaf
        /// </summary>
        /// <param name="leaf"></param>
        /// <returns></returns>
        public Task<bool> DeleteStudyLeaf(ILeafObject leaf)
        {
            IDmsDocument fileObject = leaf.FileObject;

            // Only LeafFolder leaves own an ELNEREN. For other types nothing is deleted and true is
            // still returned.
            if (leaf.LeafType == LeafType.LeafFolder)
            {
                // The ELNEREN logic comes from the submission's version, and GetElneren then finds
                // the ELNEREN attached to this leaf; a null result skips every deletion.
                IElneren elneren = this.CreateElneren(leaf);
                elneren = elneren.GetElneren(leaf);
                if (elneren != null)
                {
                    // remove all dependent study details and report details leaf too
                    EctdDragDrop dragDrop = CreateEctdDragDrop();
                    // Document contents are removed using the drag-drop move callbacks, so their
                    // files can be relocated while the contents are taken out.
                    GetElnerenUtility().RemoveDocContentsFromElneren(
                        elneren, null, dragDrop.MoveFileToHref, dragDrop.MoveCompiledFileToHref);
                    dragDrop = null;
                    // The ELNEREN node group is deleted only after its contents have been removed.
                    elneren.NodeGroup.DeleteDb();
                    // The audit entry records the study ID of the ELNEREN that was just deleted.
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, 4, "AuditTrail.Leaf.ElnerenDeleted.1", elneren.StudyID));
                }
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Delete the referenced leaves. Delete the content from ELNEREN module and DMS model also.
        /// </summary>
        /// <param name="leaf"></param>
        private void DeleteReferencedLeaves(ILeafObject leaf)
        {
            //search referenced leaves
            var referencedLeaves = (LeafObjectCollection)leaf.ReferencedLeafs;
            // The stored lookup decides what is deleted from the database. Only leaves also
            // present in the in-memory ReferencedLeafs are detached from their folder and ELNEREN.
            var refLeafs = (LeafObjectCollection)leaf.GetReferencedLeafs(leaf.ID);
            // Each stored reference is deleted from the database whether or not it was matched in
            // memory. The nested loop compares every stored reference against every in-memory
            // reference by ID.
            foreach (ILeafObject leafObject in refLeafs)
            {
                // The in-memory match is needed because RemoveLeaf and DocContentInElneren act on
                // the instance the folder actually holds.
                foreach (ILeafObject refLeaf in referencedLeaves)
                {
                    // search in list
                    if (refLeaf.ID == leafObject.ID)
                    {
                        refLeaf.ParentFolder.RemoveLeaf(refLeaf);

                        GetFrameworkCommon().DocContentInElneren(refLeaf, true);
                    }
                }
                // delete from db
                leafObject.DeleteDb();
            }
        }

        /// <summary>
        /// Same fallback as CreateElneren, applied to the ICH DTD. Returns null when the package is
        /// missing or its DTD is not a ClientIchDtd.
        /// </summary>
        protected VELTATIA.TRS.eCTD.Core.Base.FrameworkCommon ICHFrameworkCommonLogic(string ichDtdVersion)
        {
            // An empty version falls back to the first ICH DTD not flagged as outdated.
            if (string.IsNullOrEmpty(ichDtdVersion))
            {
                ichDtdVersion = GetTrsApplication()
                                .IchDtdInfos
                                .FirstOrDefault(t => t.IsOutDateDtd == false)?.IchDTDVersion;
            }

            var pkg = GetTrsApplication().FindIchMefPackage(ichDtdVersion);
            // A package of another type becomes null through the as-cast instead of throwing.
            var ichPkg = pkg as VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
            return (ichPkg?.EctdIchDtd as ClientIchDtd)?.ICHFrameworkCommonLogic;
        }

        #endregion

        #region Populate Grid Data
        /// <summary>
        /// Updates the sort orders of the nodes in local DB. This is required when a sequence is created.
        /// </summary>
        /// <param name="folderObject">Folder whose sort orders is to be updated.</param>
        public Task<ApiResult> UpdateSortOrder(IFolderObject folderObject)
        {
            // Makes the folder's leaf and normal-folder orders unique. Leaves are renumbered by
            // CheckSortOrder, and a folder whose order collides gets the current maximum plus one.
            // Success in the result is true only when some order was written, and Messages carries
            // the stabilize prompt or is null.
            SortedList sortedList = new SortedList();
            LeafObjectCollection leafs = (LeafObjectCollection)folderObject.GetLeafNodes();
            bool isSortOrderUpdated = false;
            // Runs first so the leaf orders are already unique when they are added to the
            // SortedList below.
            string confirmMessage = CheckSortOrder(leafs, out isSortOrderUpdated);
            // These keys come from the values CheckSortOrder left on the leaves, whether they are
            // original, bumped or renumbered.
            foreach (ILeafObject leaf in leafs)
            {
                sortedList.Add(leaf.SortOrder, leaf);
            }
            // Only NormalFolder children take part; other folder types found here are skipped.
            IFolderObject[] folders = folderObject.FindFolders(folderObject.TemplateNodeID, true);
            IFolderObject folder = null;
            for (int iCnt = 0; iCnt < folders.Length; iCnt++)
            {
                if (folders[iCnt].FolderType == FolderType.NormalFolder)
                {
                    folder = folders[iCnt];
                    // SortedList.Add throws on a sort order that is already present, and on a null
                    // order (a null key); both cases land in the catch block.
                    try
                    {
                        sortedList.Add(folder.NodeGroup.DataModel.SortOrder, folders[iCnt]);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e.Message);
                        // For example, if the highest order in the list is 7, the folder gets 8
                        // and is saved before being added again.
                        double maxSortOrder = GetLastSortOrderInFolder(sortedList);
                        folder.NodeGroup.DataModel.SortOrder = ++maxSortOrder;
                        folder.NodeGroup.UpdateDb();
                        sortedList.Add(folder.NodeGroup.DataModel.SortOrder, folders[iCnt]);
                        isSortOrderUpdated = true;
                    }
                }
            }
            ApiResult apiresult = new ApiResult() { Success = isSortOrderUpdated };
            // Messages is set to null rather than to an empty list when there is no prompt.
            apiresult.Messages = confirmMessage==null?null: new List<ErrorMessage>() { new ErrorMessage() { Message = confirmMessage } };
            return Task.FromResult(apiresult);
        }

        /// <summary>
        /// Builds a sort-order map of all leaves and every folder FindFolders returns, with no type
        /// filter and no hidden-node filter. A duplicate or null order throws, since nothing here
        /// catches it.
        /// </summary>
        private SortedList GetSortedNodes(IFolderObject folderObject)
        {
            SortedList sortedList = new SortedList();
            LeafObjectCollection leafs = (LeafObjectCollection)folderObject.GetLeafNodes();
            IFolderObject[] folders = folderObject.FindFolders(folderObject.TemplateNodeID, true);
            foreach (ILeafObject leaf in leafs)
            {
                sortedList.Add(leaf.SortOrder, leaf);
            }

            foreach (var folder in folders)
            {
                sortedList.Add(folder.NodeGroup.DataModel.SortOrder, folder);
            }

            return sortedList;
        }

        /// <summary>
        /// Drag-drop is refused only when the folder's module is one of the five listed and the
        /// submission lacks that module's modify privilege. Any other module value returns true.
        /// </summary>
        public Task<bool> VerifyDragDrop(IFolderObject folderObject)
        {

            IPrivileges submissionPrivileges = folderObject.Submission.Privileges;
            Modules selectedModule = folderObject.Module;

            if (selectedModule == Modules.Regional && !submissionPrivileges.GetPrivilege(AccessPrivileges.ModifyBackboneHints))
            {
                return Task.FromResult(false);
            }
            else if (selectedModule == Modules.Navigation && !submissionPrivileges.GetPrivilege(AccessPrivileges.ModifyLeafTitleAndHash))
            {
                return Task.FromResult(false);
            }
            else if (selectedModule == Modules.Operation && !submissionPrivileges.GetPrivilege(AccessPrivileges.ModifyLeafProterties))
            {
                return Task.FromResult(false);
            }
            else if (selectedModule == Modules.WorkFlow && !submissionPrivileges.GetPrivilege(AccessPrivileges.ModifyWorkFlows))
            {
                return Task.FromResult(false);
            }
            else if (selectedModule == Modules.Publish && !submissionPrivileges.GetPrivilege(AccessPrivileges.ModifyPublish))
            {
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// On a collision the order is raised by one millionth of itself and saved. For example, 3
        /// becomes 3.000003. The order is bumped only once, so if the new value collides as well
        /// the caller's Add throws.
        /// </summary>
        private double GetNewSortOrder(ILeafObject leaf, SortedList newList)
        {
            double sortOrder = leaf.SortOrder;
            if (newList.ContainsKey(sortOrder))
            {
                // An order of 0 is unchanged by this step, because 0 / 1000000 is still 0, so a
                // second leaf at 0 collides again.
                sortOrder += sortOrder / 1000000;
                leaf.SortOrder = sortOrder;
                leaf.UpdateDb();

            }
            return sortOrder;
        }

        /// <summary>
        /// Tries to make leaf orders unique by small bumps. If any Add still fails, every leaf is
        /// renumbered 1, 2, 3… in collection order and isUpdated is set. The return value is the
        /// "FolderView.Sort" prompt key, or null when nothing was renumbered or the message is
        /// switched off.
        /// </summary>
        private string CheckSortOrder(LeafObjectCollection leafs, out bool isUpdated)
        {
            isUpdated = false;
            string confirmMessage = null;
            SortedList newSortedList = new SortedList();
            try
            {
                // Only the keys matter; null values fill the list because it is used just to
                // detect collisions.
                foreach (ILeafObject leaf in leafs)
                {
                    newSortedList.Add(GetNewSortOrder(leaf, newSortedList), null);
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                // to solve the bug on one click seq and pending submission issue
                double maxSortOrder = 0;
                // Renumbering begins again from the first leaf, so bumps already saved in the try
                // block are overwritten.
                foreach (ILeafObject leaf in leafs)
                {
                    leaf.SortOrder = ++maxSortOrder;
                    leaf.UpdateDb();
                }

                isUpdated = true;
                // The prompt is skipped only when Folder.ShowStabilizeSortOrderMessage is present
                // and reads false. When the key is absent the prompt is returned.
                if (ConfigurationManager.AppSettings["Folder.ShowStabilizeSortOrderMessage"] != null && !Convert.ToBoolean(ConfigurationManager.AppSettings.Get("Folder.ShowStabilizeSortOrderMessage")))
                    return confirmMessage;
                confirmMessage = "FolderView.Sort";
            }
            return confirmMessage;
        }

        /// <summary>
        /// Scans the list values for the highest leaf or folder sort order. Values of any other
        /// type are ignored.
        /// </summary>
        private double GetLastSortOrderInFolder(SortedList sortedList)
        {
            // Starts from 1, so the result is never below 1 even for an empty list or orders that
            // are all smaller.
            double maxSortOrder = 1;
            ILeafObject leaf = null;
            IFolderObject folder = null;
            for (int i = 0; i <= (sortedList.Values.Count - 1); i++)
            {
                object item = sortedList.GetByIndex(i);
                if (item is ILeafObject)
                {
                    leaf = item as ILeafObject;
                    if (leaf.SortOrder > maxSortOrder)
                    {
                        maxSortOrder = leaf.SortOrder;
                    }

                }
                if (item is IFolderObject)
                {
                    folder = item as IFolderObject;
                    if (folder.NodeGroup.DataModel.SortOrder > maxSortOrder)
                    {
                        maxSortOrder = folder.NodeGroup.DataModel.SortOrder ?? 0;
                    }
                }
            }
            return maxSortOrder;
        }

        /// <summary>
        /// Copies the href of the leaf to all leaves that reference it.
        /// </summary>
        /// <param name="leaf"></param>
        private IEnumerable<object> UpdateHrefOfReferenceLeafs(ILeafObject leaf)
        {
            List<object> lsReferenceLeafId = new List<object>();
            // Reference leaves themselves do not cascade. For any other leaf, every leaf that
            // references it by ID gets the same href and is saved, and their IDs are returned for
            // the caller's result.
            if (leaf.LeafType != LeafType.ReferenceLeaf)
            {
                var referenceLeafs = (LeafObjectCollection)(leaf.GetReferencedLeafs(leaf.ID));
                foreach (ILeafObject referenceLeaf in referenceLeafs)
                {
                    referenceLeaf.HRef = leaf.HRef;
                    referenceLeaf.UpdateDb();
                    lsReferenceLeafId.Add(referenceLeaf.ID);
                }
            }
            return lsReferenceLeafId;
        }
        /// <summary>
        /// Flattens GetSortedNodes into a list in ascending sort order, so positions in the list
        /// match display order.
        /// </summary>
        private IList<object> SortedNodeToList(IFolderObject folderObject)
        {
            IList<object> returnValue = new List<object>();
            SortedList allNodes = GetSortedNodes(folderObject);
            
            for (int i = 0; i < allNodes.Count; i++)
            {
                returnValue.Add(allNodes.GetByIndex(i));
            }
            return returnValue;
        }
        /// <summary>
        /// Finds a node's position by matching the same kind (leaf or folder) and ID. When no match
        /// exists, the list count is returned.
        /// </summary>
        private int GetIndexOfSelectedNode(IList<object> sortedNodes, object node)
        {
            ILeafObject targetLeaf = node as ILeafObject;
            IFolderObject targetFolder = node as IFolderObject;

            int index = 0;
            foreach (object child in sortedNodes)
            {
                ILeafObject list_leaf = child as ILeafObject;
                IFolderObject list_folder = child as IFolderObject;

                if ((targetLeaf != null && list_leaf != null) &&
                    targetLeaf.ID == list_leaf.ID)
                {
                    break;
                }
                if ((targetFolder != null && list_folder != null) &&
                    targetFolder.ID == list_folder.ID)
                {
                    break;
                }

                index++;
            }

            return index;
        }
        /// <summary>
        /// Moves the selected nodes before or after the hovered node by giving each one an order
        /// between its new neighbours. itemHoverId together with nodeIsLeaf picks the hovered node.
        /// The result is false when the hovered node is not found, and true otherwise.
        /// </summary>
        public Task<bool> ChangeSortOrderByDragDrop(IFolderObject folderObject, long itemHoverId, long[] selectedItemKeys, bool isInsertAfter, bool nodeIsLeaf)
        {

            IList<object> sortedNodesList = SortedNodeToList(folderObject);

            List<object> lsSelectedNodes = new List<object>();


            int index = 0;
            object itemHover = null;
            // Selected nodes are gathered in display order, not in the order of selectedItemKeys.
            foreach (object node in sortedNodesList)
            {
                var folder = node as IFolderObject;
                var leaf = node as ILeafObject;

                if (folder != null)
                {

                    if (selectedItemKeys.Contains(folder.ID))
                    {
                        lsSelectedNodes.Add(node);
                    }
                    // nodeIsLeaf tells apart a leaf and a folder that share the same ID.
                    if (folder.ID == itemHoverId && !nodeIsLeaf)
                    {
                        itemHover = node;
                    }
                }
                else if (leaf != null)
                {
                    if (selectedItemKeys.Contains(leaf.ID))
                    {
                        lsSelectedNodes.Add(node);
                    }
                    if (leaf.ID == itemHoverId && nodeIsLeaf)
                    {
                        itemHover = node;
                    }
                }
            }

            if (itemHover != null)
            {
                int indexOfItemHovered = 0;
                int inserPosition = 0;
                bool isContinueDrop = true;
                bool isTheLastNodeList = false;
                bool isTheFirstNode = false;
                // Each selected node is taken out of the working list and put back at its target
                // position, so later selections see the list as already rearranged.
                foreach (object node in lsSelectedNodes)
                {
                    ILeafObject selectedLeaf = node as ILeafObject;
                    IFolderObject selectedFolder = node as IFolderObject;

                    int indexOfSelectedNode = GetIndexOfSelectedNode(sortedNodesList, node);
                    // Removing the node first means the hovered index and the neighbours are
                    // computed without it.
                    sortedNodesList.RemoveAt(indexOfSelectedNode);

                    // The hovered node is looked up again after each removal because its index
                    // shifts.
                    index = GetIndexOfSelectedNode(sortedNodesList, itemHover);

                    ILeafObject targetLeaf = null;
                    IFolderObject targetFolder = null;

                    ILeafObject sourceLeaf = null;
                    IFolderObject sourceFolder = null;

                    double beforSortOrder = 0;
                    double afterSortOrder = 0;

                    // Insert-before: the node takes the hovered node's index, falling between the
                    // previous node and the hovered one. For example, with A=1, B=2, C=3, dropping
                    // C before B gives C the order (1 + 2) / 2 = 1.5.
                    if (!isInsertAfter)
                    {
                        if (isContinueDrop)
                        {
                            indexOfItemHovered = index;
                            isContinueDrop = false;
                        }
                        else
                        {
                            indexOfItemHovered = index;
                        }
                        // At index 0 there is no previous node, so only the target order is used
                        // below.
                        if (indexOfItemHovered == 0)
                        {
                            targetLeaf = sortedNodesList.ElementAt(0) as ILeafObject;
                            targetFolder = sortedNodesList.ElementAt(0) as IFolderObject;
                            isTheFirstNode = true;
                        }
                        else
                        {
                            sourceFolder = sortedNodesList.ElementAt(indexOfItemHovered - 1) as IFolderObject;
                            sourceLeaf = sortedNodesList.ElementAt(indexOfItemHovered - 1) as ILeafObject;
                            targetFolder = sortedNodesList.ElementAt(indexOfItemHovered) as IFolderObject;
                            targetLeaf = sortedNodesList.ElementAt(indexOfItemHovered) as ILeafObject;
                        }
                    }
                    else
                    {
                        // Insert-after: the first selected node goes right after the hovered node,
                        // and each further one goes inserPosition places later so the group keeps
                        // its order. With B=2, C=3, D=4, dropping A after C gives (3 + 4) / 2 =
                        // 3.5.
                        if (isContinueDrop)
                        {
                            indexOfItemHovered = index + 1;
                            inserPosition = 1;
                            isContinueDrop = false;
                        }
                        else
                        {
                            indexOfItemHovered = index + inserPosition;
                        }
                        // Past the end there is no next node, so only the previous node's order is
                        // used below.
                        if (indexOfItemHovered >= sortedNodesList.Count)
                        {
                            indexOfItemHovered = sortedNodesList.Count;
                            sourceLeaf = sortedNodesList.ElementAt(indexOfItemHovered - 1) as ILeafObject;
                            sourceFolder = sortedNodesList.ElementAt(indexOfItemHovered - 1) as IFolderObject;
                            isTheLastNodeList = true;
                        }
                        else
                        {
                            sourceFolder = sortedNodesList.ElementAt(indexOfItemHovered - 1) as IFolderObject;
                            sourceLeaf = sortedNodesList.ElementAt(indexOfItemHovered - 1) as ILeafObject;
                            targetFolder = sortedNodesList.ElementAt(indexOfItemHovered) as IFolderObject;
                            targetLeaf = sortedNodesList.ElementAt(indexOfItemHovered) as ILeafObject;
                        }
                    }

                    // When a neighbour is a folder with a null order, 0 is used in its place.
                    double newSortOrder = 0;
                    if (sourceFolder != null)
                    {
                        beforSortOrder = sourceFolder.NodeGroup.DataModel.SortOrder ?? 0;
                    }
                    if (targetFolder != null)
                    {
                        afterSortOrder = targetFolder.NodeGroup.DataModel.SortOrder ?? 0;
                    }
                    if (sourceLeaf != null)
                    {
                        beforSortOrder = sourceLeaf.SortOrder;
                    }
                    if (targetLeaf != null)
                    {
                        afterSortOrder = targetLeaf.SortOrder;
                    }

                    // At the end, the new order is one past the last node, e.g. 4 + 1 = 5. At the
                    // start it is half of the first node, e.g. 1 / 2 = 0.5.
                    if (isTheLastNodeList)
                    {
                        newSortOrder = beforSortOrder + 1;
                        isTheLastNodeList = false;
                    }
                    else if (isTheFirstNode)
                    {
                        isTheFirstNode = false;
                        newSortOrder = afterSortOrder / 2;
                    }
                    else
                    {
                        // Between two neighbours the order is their midpoint, so nothing else has
                        // to be renumbered; repeated drops into the same gap halve it each time.
                        newSortOrder = (beforSortOrder + afterSortOrder) / 2;

                    }

                    if (selectedFolder is not null)
                    {
                        selectedFolder.NodeGroup.DataModel.SortOrder = newSortOrder;
                        selectedFolder.NodeGroup.UpdateDb();
                    }
                    else
                    {
                        selectedLeaf.SortOrder = newSortOrder;
                        selectedLeaf.UpdateDb();
                    }
                    // Reinserted at its computed place so the next selected node's neighbours come
                    // from the updated list.
                    sortedNodesList.Insert(indexOfItemHovered, node);
                    string dmsName = string.Empty;
                    if (selectedLeaf != null)
                    {
                        if (selectedLeaf.FileObject != null)
                        {
                            dmsName = selectedLeaf.FileObject.Name;
                        }
                        ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(selectedLeaf.ID, 4, "AuditTrail.Leaf.OrderChanged.3", selectedLeaf.Name, selectedLeaf.LeafID, dmsName));
                    }
                    // Advances the offset so the next selected node lands after the one just
                    // placed.
                    inserPosition++;
                }

                return Task.FromResult(true);
            }
            // Nothing is reordered when the hovered node was not among the folder's nodes.
            return Task.FromResult(false);
        }


        #region Node Status

        /// <summary>
        /// Check node's privilege
        /// </summary>
        /// <param name="sub"></param>
        /// <param name="moduleName"></param>
        /// <returns></returns>
        public Task<FolderViewPriv> CheckNodePriv(ISubmission sub, string moduleName)
        {
            // An unparsable module name yields a FolderViewPriv with its default values.
            Modules module;
            if (Enum.TryParse(moduleName, out module))
            {
                bool enableStatus = false;
                bool enableFinalize = false;
                bool hasModifyPriv = false;
                // Without privileges, all four flags end up false, including title rename, which
                // is checked against the same null.
                if (sub.Privileges != null)
                {
                    switch (module)
                    {
                        //node status
                        case Modules.Regional:
                            enableStatus = sub.Privileges.GetPrivilege(AccessPrivileges.RegionalNodeStatus);
                            break;
                        case Modules.Navigation:
                            enableStatus = sub.Privileges.GetPrivilege(AccessPrivileges.NavigationNodeStatus);
                            break;
                        case Modules.Operation:
                            enableStatus = sub.Privileges.GetPrivilege(AccessPrivileges.OperationNodeStatus);
                            break;
                        case Modules.WorkFlow:
                            enableStatus = sub.Privileges.GetPrivilege(AccessPrivileges.WorkflowNodeStatus);
                            break;
                        case Modules.Publish:
                            enableStatus = sub.Privileges.GetPrivilege(AccessPrivileges.PublishNodeStatus);
                            break;
                        default:
                            enableStatus = false;
                            break;
                    }

                    // Finalize rights use their own per-module privilege, separate from
                    // node-status rights.
                    switch (module)
                    {
                        //node finalize
                        case Modules.Regional:
                            enableFinalize = sub.Privileges.GetPrivilege(AccessPrivileges.RegionalFinalized);
                            break;
                        case Modules.Navigation:
                            enableFinalize = sub.Privileges.GetPrivilege(AccessPrivileges.NavigationFinalized);
                            break;
                        case Modules.Operation:
                            enableFinalize = sub.Privileges.GetPrivilege(AccessPrivileges.OperationFinalized);
                            break;
                        case Modules.WorkFlow:
                            enableFinalize = sub.Privileges.GetPrivilege(AccessPrivileges.WorkflowFinalized);
                            break;
                        case Modules.Publish:
                            enableFinalize = sub.Privileges.GetPrivilege(AccessPrivileges.PublishFinalized);
                            break;
                        default:
                            enableFinalize = false;
                            break;
                    }

                    switch (module)
                    {
                        //Modified X.link
                        case Modules.Regional:
                            hasModifyPriv = sub.Privileges.GetPrivilege(AccessPrivileges.ModifyBackboneHints);
                            break;
                        case Modules.Navigation:
                            hasModifyPriv = sub.Privileges.GetPrivilege(AccessPrivileges.ModifyLeafTitleAndHash);
                            break;
                        case Modules.Operation:
                            hasModifyPriv = sub.Privileges.GetPrivilege(AccessPrivileges.ModifyLeafProterties);
                            break;
                        case Modules.WorkFlow:
                            hasModifyPriv = sub.Privileges.GetPrivilege(AccessPrivileges.ModifyWorkFlows);
                            break;
                        case Modules.Publish:
                            hasModifyPriv = sub.Privileges.GetPrivilege(AccessPrivileges.ModifyPublish);
                            break;
                        default:
                            hasModifyPriv = false;
                            break;
                    }
                }
                else
                {
                    enableStatus = enableFinalize = hasModifyPriv = false;
                }
                // Title rename needs a title privilege and also the module's modify privilege; see
                // IsAutoRenameTitleEnable.
                bool enableTitleRename = sub.Privileges != null && IsAutoRenameTitleEnable(module, sub.Privileges);
                FolderViewPriv priv = new FolderViewPriv
                {
                    EnableNodeStatus = enableStatus,
                    EnableNodeFinalize = enableFinalize,
                    HasModifiedPrivileges = hasModifyPriv,
                    EnableTitleRename = enableTitleRename
                };

                return Task.FromResult(priv);
            }
            else
            {
                return Task.FromResult(new FolderViewPriv());
            }
        }
        /// <summary>
        /// Check if node status or X.link has been changed
        /// </summary>
        /// <param name="node"></param>
        /// <param name="status"></param>
        /// <param name="xlinkHref"></param> 
        /// <returns></returns>
        public Task<bool> NodePropertiesChanged(object node, string status, string xlinkHref, string title,string bindVersion)
        {
            // Folder status is reloaded by ID and compared with the client's status, ignoring
            // case. If the folder status is unchanged, the method falls through and returns false.
            if (node is IFolderObject)
            {
                if (((IFolderObject)node).GetFolderObject(((IFolderObject)node).ID).FolderNodeStatus.ToString().ToLower() != status.ToLower())
                {
                    return Task.FromResult(true);
                }
            }
            if (node is ILeafObject)
            {
                ILeafObject leaf = node as ILeafObject;
                // The leaf is reloaded so that status, href and title are compared with the stored
                // values rather than the caller's copy.
                ILeafObject refreshLeaf = leaf.GetLeafObject(leaf.ID);
                // Status is compared ignoring case, while href and title are compared exactly.
                // BindVersion is read from the passed-in object, not the reloaded one, and
                // compared with bindVersion as a string.
                if (refreshLeaf.LeafNodeStatus.ToString().ToLower() != status.ToLower() ||
                    refreshLeaf.HRef != xlinkHref ||
                    refreshLeaf.Name != title || 
                    leaf.BindVersion != bindVersion)
                {
                    return Task.FromResult(true);
                }
            }
            return Task.FromResult(false);
        }

        /// <summary>
        /// Either ModifyReadOnlyTitle or ModifyReadWriteTitle is enough to start with. That result
        /// is then combined with AND against the module's modify privilege.
        /// </summary>
        private bool IsAutoRenameTitleEnable(Modules module, IPrivileges priv)
        {
            bool isEnabled = priv.GetPrivilege(AccessPrivileges.ModifyReadOnlyTitle) | priv.GetPrivilege(AccessPrivileges.ModifyReadWriteTitle);
            // A module not listed here keeps just the title-privilege result.
            switch (module)
            {
                case Modules.Regional:
                    isEnabled &= priv.GetPrivilege(AccessPrivileges.ModifyBackboneHints);
                    break;
                case Modules.Navigation:
                    isEnabled &= priv.GetPrivilege(AccessPrivileges.ModifyLeafTitleAndHash);
                    break;
                case Modules.Operation:
                    isEnabled &= priv.GetPrivilege(AccessPrivileges.ModifyLeafProterties);
                    break;
                case Modules.WorkFlow:
                    isEnabled &= priv.GetPrivilege(AccessPrivileges.ModifyWorkFlows);
                    break;
                case Modules.Publish:
                    isEnabled &= priv.GetPrivilege(AccessPrivileges.ModifyPublish);
                    break;
            }
            return isEnabled;
        }
        #endregion
        /// <summary>
        /// A null leaf gives null. A deleted leaf with an empty name shows the NullValueNameText
        /// setting, or the leaf's default deleted title when that setting is absent.
        /// </summary>
        public string GetDisplayNameText(ILeafObject leaf)
        {
            if (leaf is null) return null;
            var displayName = leaf.Name;
            if (StringHelper.IsNullOrEmpty(displayName) && leaf.Operation == Operation.Delete)
                displayName = ConfigurationManager.AppSettings["NullValueNameText"] ?? leaf.DefaultDeletedLeafTitle;
            return displayName;
        }
        /// <summary>
        /// Builds the grid rows for a folder: visible leaves owned by this submission's sequence,
        /// then its normal child folders, returned in ascending sort order. CheckSortOrder runs
        /// first, so leaf orders may be rewritten and saved as part of listing.
        /// </summary>
        public Task<List<FolderViewGridModel>> PopulateList(IFolderObject folderObject, ISubmission submission)
        {
            SortedList sortedList = new SortedList();
            LeafObjectCollection leafs = (LeafObjectCollection)folderObject.GetLeafNodes();
            bool isSortOrderUpdated = false;
            IUser loginUser = ServiceHelper.LoginService.User;
            var serialNumber = ApplicationExplorer().GetNumberOfGroupAssignedToUser();
            // A null submission or application leaves hideNodeKey null, so no leaf is hidden; the
            // sequence check below still reads submission.
            hideNodeKey = submission?.Application?.GetExtendedAccess(loginUser.ID, true, serialNumber);
            // The lock state of the folder itself is applied to every leaf row.
            LockSection lockSection = LockSectionBusiness.GetLockSection(folderObject.ID, folderObject);
            // Ensures leaf orders are unique before they become SortedList keys below; the prompt
            // it returns is discarded.
            CheckSortOrder(leafs, out isSortOrderUpdated);
            foreach (ILeafObject leaf in leafs)
            {
                // Leaves whose parent folder belongs to another submission sequence are left out
                // of the grid.
                if (leaf.ParentFolder.NodeGroup.OwnerSubmission.SequenceNumber == submission.SequenceNumber)
                {
                    if (hideNodeKey?.Item2 is not null && hideNodeKey.Value.Item2.Any(k => k.ToString() == leaf.ID.ToString()))
                        continue;
                    FolderViewGridModel model = new FolderViewGridModel();
                    model.Title = GetDisplayNameText(leaf);
                    if (leaf.FileObject != null)
                    {
                        model.Dms = leaf.FileObject.Dms;
                        model.FullPath = leaf.FileObject.ReferencePath;
                    }
                    else if (leaf.LeafType == LeafType.ReferenceLeaf && leaf.ReferenceLeaf != null && leaf.ReferenceLeaf.FileObject != null)
                    {
                        // For reference leaves the Dms column shows the target document's Name,
                        // whereas directly attached documents show their Dms value.
                        var referenceLeaf = leaf.ReferenceLeaf;

                        if (referenceLeaf.FileObject != null)
                        {
                            model.Dms = referenceLeaf.FileObject.Name;
                            model.FullPath = referenceLeaf.FileObject.ReferencePath;
                        }
                        else
                        {
                            model.Dms = "";
                            model.FullPath = "";
                        }
                    }
                    else if (leaf.LeafType == LeafType.LeafFolder)
                    {
                        model.Dms = "";
                        model.FullPath = "";
                    }
                    else if (leaf.LeafType == LeafType.LeafNavigationBackgroundImage)
                    {
                        model.Dms = "";
                        model.FullPath = "";
                    }
                    else if (leaf.LeafType == LeafType.LeafResource)
                    {
                        model.Dms = "";
                        model.FullPath = "";
                    }
                    else if (leaf.Operation == Operation.Delete)
                    {
                        model.Dms = "";
                        model.FullPath = "";
                    }
                    else
                    {
                        model.Dms = "";
                        model.FullPath = "";
                    }
                    // Tag carries the live leaf so that SortByColumn can write new orders back to
                    // it.
                    model.Tag = leaf;
                    model.IsLeaf = true;
                    model.Id = leaf.ID;
                    model.LeafNodeStatus = leaf.LeafNodeStatus.ToString();
                    model.Operation = leaf.Operation.ToString();
                    model.Name = leaf.Name;
                    model.XlinkHref = leaf.xlinkHref;
                    model.BindVersion = leaf.BindVersion.ToString();
                    model.LeafType = leaf.LeafType.ToString();
                    model.Parent = new FolderViewGridModel();
                    model.Parent.Id = leaf.ParentFolder.ID;
                    if (lockSection != null)
                    {
                        model.IsSectionLocked = lockSection.IsLocked;
                        model.IsSectionOwner = lockSection.IsOwner;
                    }
                    else
                    {
                        model.IsSectionLocked = false;
                        model.IsSectionOwner = false;
                    }
                    // Leaf rows and folder rows share one list keyed by sort order, which
                    // interleaves them in display order.
                    sortedList.Add(leaf.SortOrder, model);
                }
            }
            // Adds the folder rows to the same list; the list of rows it returns is not used here.
            PopulateNodeExtensions(folderObject, sortedList);

            // Walks the list by index because GetByIndex yields values in ascending key order.
            List<FolderViewGridModel> gridData = new List<FolderViewGridModel>();
            int i = 0;
            foreach (var f in sortedList)
            {
                gridData.Add(sortedList.GetByIndex(i) as FolderViewGridModel);
                i++;
            }
            return Task.FromResult(gridData);
        }

        /// <summary>
        /// Adds a grid row for each visible normal child folder into sortedNodes, or into a new
        /// list when none is given, and returns all rows in key order. A folder whose order
        /// collides is given a new order and saved.
        /// </summary>
        public Task<List<FolderViewGridModel>> PopulateNodeExtensions(IFolderObject folderObject, SortedList sortedNodes = null)
        {
            if (sortedNodes == null)
            {
                sortedNodes = new SortedList();
            }
            IUser loginUser = ServiceHelper.LoginService.User;
            var serialNumber = ApplicationExplorer().GetNumberOfGroupAssignedToUser();
            hideNodeKey = folderObject.Submission?.Application.GetExtendedAccess(loginUser.ID, true, serialNumber);
            LockSection lockSection = null;
            // Root and sentinel folders carry their own lock. Other folders use the lock of their
            // nearest normal parent folder.
            if (folderObject.FolderType == FolderType.RootFolder || folderObject.FolderType == FolderType.Sentinel)
            {
                lockSection = LockSectionBusiness.GetLockSection(folderObject.ID, folderObject);
            }
            else
            {
                long parentFolderId = LockSectionBusiness.GetParentNormalFolderID(folderObject.ParentFolder);
                lockSection = LockSectionBusiness.GetLockSection(parentFolderId, folderObject);
            }
            IFolderObject[] folders = folderObject.FindFolders(folderObject.TemplateNodeID, true);
            IFolderObject folder = null;
            for (int i = 0; i < folders.Length; i++)
            {
                // Only NormalFolder children become rows; hidden folders are skipped through
                // hideNodeKey.Item1.
                if (folders[i].FolderType == FolderType.NormalFolder)
                {
                    folder = folders[i];
                    if (hideNodeKey?.Item1 is not null && hideNodeKey.Value.Item1.Any(k => k.ToString() == folder.ID.ToString()))
                        continue;
                    FolderViewGridModel model = new FolderViewGridModel();
                    model.Title = folder.FullTitle;
                    model.Dms = string.Empty;
                    model.FullPath = folder.LeafPath;
                    model.Tag = folder;
                    model.FolderType = 8;
                    model.Id = folder.ID;
                    model.FolderNodeStatus = folder.FolderNodeStatus.ToString();
                    model.FolderPath = folder.LeafPath;
                    model.FullTitle = folder.FullTitle;
                    model.Parent = new FolderViewGridModel();
                    model.Parent.Id = folder.ParentFolder.ID;
                    if (lockSection != null)
                    {
                        model.IsSectionLocked = lockSection.IsLocked;
                        model.IsSectionOwner = lockSection.IsOwner;
                    }
                    else
                    {
                        model.IsSectionLocked = false;
                        model.IsSectionOwner = false;
                    }
                    // A duplicate or null order throws on Add; the folder is then moved past the
                    // highest order and saved.
                    try
                    {
                        sortedNodes.Add(folder.NodeGroup.DataModel.SortOrder, model);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e.Message);
                        // sortedNodes holds grid models here, which GetLastSortOrderInFolder
                        // skips, so the helper's floor of 1 is the value it returns for them.
                        double maxSortOrder = GetLastSortOrderInFolder(sortedNodes);
                        folder.NodeGroup.DataModel.SortOrder = ++maxSortOrder;
                        folder.NodeGroup.UpdateDb();
                        sortedNodes.Add(folder.NodeGroup.DataModel.SortOrder, model);
                    }
                }
            }

            // Rows come out in ascending key order because they are read by index.
            List<FolderViewGridModel> gridData = new List<FolderViewGridModel>();
            int index = 0;
            foreach (var f in sortedNodes)
            {
                gridData.Add(sortedNodes.GetByIndex(index) as FolderViewGridModel);
                index++;
            }
            return Task.FromResult(gridData);
        }

        /// <summary>
        /// Writes a new stored order for the folder's rows sorted by title (0), Dms (1) or full
        /// path (2), ascending or descending. Any other column, or a failed privilege check,
        /// returns false without changing anything.
        /// </summary>
        public async Task<bool> SortByColumn(IFolderObject folderObject, ISubmission submission, int columnIndex, bool isAsc)
        {
            // Only submissions that may be edited and folders in Pending status can be resorted.
            if (!await this.IsPrivileged(folderObject, submission))
            {
                return await Task.FromResult(false);
            }

            // PopulateList may itself renumber and save leaf orders before the column sort runs.
            var gridData = await PopulateList(folderObject, submission);
            var sortedData = new List<FolderViewGridModel>();
            // The LINQ sorts are stable, so rows with equal keys keep their previous relative
            // order.
            switch (columnIndex)
            {
                case 0:
                    if (isAsc)
                    {
                        sortedData = gridData.OrderBy(node => node.Title).ToList();
                    }
                    else
                    {
                        sortedData = gridData.OrderByDescending(node => node.Title).ToList();
                    }
                    break;
                case 1:
                    if (isAsc)
                    {
                        sortedData = gridData.OrderBy(node => node.Dms).ToList();
                    }
                    else
                    {
                        sortedData = gridData.OrderByDescending(node => node.Dms).ToList();
                    }
                    break;
                case 2:
                    if (isAsc)
                    {
                        sortedData = gridData.OrderBy(node => node.FullPath).ToList();
                    }
                    else
                    {
                        sortedData = gridData.OrderByDescending(node => node.FullPath).ToList();
                    }
                    break;
                default:
                    return await Task.FromResult(false);
            }
            // Orders are rewritten as 1, 2, 3… in the sorted sequence. For example, three rows
            // sorted by title get 1, 2 and 3, and each is saved through its Tag.
            double sortOrder = 1;
            IFolderObject sourceFolder = null;
            foreach (FolderViewGridModel folderViewGridModel in sortedData)
            {
                ILeafObject leaf = folderViewGridModel.Tag as ILeafObject;
                sourceFolder = folderViewGridModel.Tag as IFolderObject;
                if (sourceFolder is not null)
                {
                    sourceFolder.NodeGroup.DataModel.SortOrder = sortOrder;
                    sourceFolder.NodeGroup.UpdateDb();
                }
                else
                {
                    leaf.SortOrder = sortOrder;
                    leaf.UpdateDb();
                }
                sortOrder++;
            }

            return await Task.FromResult(true);
        }



        /// <summary>
        /// True only when the submission grants modify rights and the folder's current version for
        /// that submission has Pending status.
        /// </summary>
        public Task<bool> IsPrivileged(IFolderObject folderObject, ISubmission selectedSub)
        {
            ISubmission submissionData = selectedSub;
            bool canCreate = submissionData.Privileges.GetPrivilege(AccessPrivileges.CreateSubmission);
            bool canEdit = submissionData.Privileges.GetPrivilege(AccessPrivileges.ModifySubmission);

            // Create without modify denies the action. When modify is granted, or both rights are
            // missing, the folder status decides.
            if (canCreate == true && canEdit == false)
            {
                return Task.FromResult(false);
            }
            else
            {
                if (folderObject != null)
                {
                    // A null folder or an unresolved current folder denies the action.
                    IFolderObject currentFolder = folderObject.GetCurrentFolder(submissionData);
                    if (currentFolder != null)
                    {
                        return Task.FromResult(currentFolder.FolderNodeStatus == FolderStatus.Pending);
                    }
                }

                return Task.FromResult(false);
            }

        }
        #endregion
        #endregion

        /// <summary>
        /// Releases the factory delegates after the base cleanup, so any later call that invokes
        /// one of them throws NullReferenceException. GetLockSectionBusiness, ApplicationExplorer
        /// and the cached lock business are not cleared here.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.LeafPropertiesLogic = null;
            this.CreateEctdDragDrop = null;
            this.GetFrameworkCommon = null;
            this.GetLinkFactory = null;
            this.GetElnerenUtility = null;
            this.Submisstion = null;
            this.GetTrsApplication = null;
        }
    }
}
