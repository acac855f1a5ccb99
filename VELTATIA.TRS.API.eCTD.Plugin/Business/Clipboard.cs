using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.eCTD.ICH.Base.Logic;
using System.Configuration;
using IClientMefPackage = VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
using LogManager = log4net.LogManager;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Decides whether the current selection in the submission tree allows copy, cut or paste, and
    /// orders leaves by folder and position. A single failing node disables the whole action.
    /// </summary>
    public class Clipboard
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Lazy<ITrsApplication> TrsApplication { get; set; }

        [Dependency]
        public Func<ApplicationExplorer> ApplicationExplorer { get; set; }

        [Dependency]
        public Lazy<IObjectGenerator> ObjectGeneratorService { get; set; }

        [Dependency]
        public Func<EctdFrameworkCommon> GetFrameworkCommon { get; set; }

        [Dependency]
        public Func<Application> GetApplication { get; set; }

        //Copy And Paste not enabled for Created Leaves - Start
        public async Task<bool> IsEnabledCopy(long applicationKey, long submissionNumber, List<EctdNodeDataObject> selectedEctdNodeObjects)
        {
            bool copyEnabled = false;
            // The application is loaded on every call. A missing application or submission list
            // leaves copy disabled.
            IEctdApplication ectdApp = await this.GetApplication().GetApplication(applicationKey);
            if (ectdApp != null && ectdApp.Submissions != null)
            {
                // No submission with this sequence number gives null, which AreNodesValidToCopy
                // rejects.
                ISubmission submission = ectdApp.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub != null && sub.SequenceNumber == submissionNumber);
                List<EctdTreeNode> selectedNodes = selectedEctdNodeObjects.Select(x => x.LeafId).ToList().Select(this.GetFrameworkCommon().GetEctdTreeNodeFromProjectExplorer).ToList();
                copyEnabled = AreNodesValidToCopy(submission, selectedNodes, this.GetFrameworkCommon().IsCopyPasteAllowedM1toM5);
            }
            return copyEnabled;
        }

        public bool AreNodesValidToCopy(ISubmission submission, List<EctdTreeNode> selectedNodes, Func<string, bool> IsCopyPasteAllowedM1toM5)
        {
            if (submission == null)
            {
                return false;
            }

            // Template type and version joined by a space form the key that decides whether M1 and
            // M2–M5 leaves may be mixed.
            string regionModuleVersion = submission.RegionalNodeGroup.Template.Type + " " + submission.RegionalNodeGroup.Template.Version;
            bool isfaCopyPasteAllowed = IsCopyPasteAllowedM1toM5(regionModuleVersion);
            string copiedModule = string.Empty;

            if (selectedNodes == null || selectedNodes.Count <= 0)
            {
                return false;
            }

            foreach (EctdTreeNode node in selectedNodes)
            {
                // Study nodes are never copyable, nor are nodes whose Tag is not a leaf.
                if (node == null || node is EctdStudyTreeNode)
                {
                    return false;
                }

                ILeafObject leaf = node.Tag as ILeafObject;
                if (leaf == null)
                {
                    return false;
                }

                // Copy needs the EditLeaf right on the submission that owns the leaf.
                if (!leaf.Submission.Privileges.GetPrivilege(AccessPrivileges.EditLeaf))
                {
                    return false;
                }

                // Code for determining To show and hide the Cut and Past options base on the clipboard object(Copy, Cut).
                // A reference leaf with category 1572 cannot be cut or paste
                if (leaf.LeafType == LeafType.Reference)
                {
                    if (leaf.ReferenceLeaf == null || leaf.ReferenceLeaf.FileObject == null)
                    {
                        return false;
                    }
                }

                // A delete-marker leaf or stylesheet cannot be cut or paste
                if (leaf.LeafType == LeafType.DeleteMarker || leaf.LeafType == LeafType.StyleSheet ||
                    leaf.LeafType == LeafType.Style)
                {
                    return false;
                }

                // A created leaf or leaf with category 1575 cannot be cut or paste
                if (leaf.FileObject != null && (leaf.LeafType == LeafType.File))
                {
                    return false;
                }

                //For eCTD application check for null file object
                if ((leaf.FileObject == null) || leaf.LeafType == LeafType.XmlEntity)
                {
                    return false;
                }

                // Leaves from another submission can be copied only when the region setting
                // EnableCopyFilesAcrossSubmissions parses as true.
                if (!IsEnableCopyFilesAcrossSubmissions(submission.RegionConfiguration) && leaf.Submission.ID != submission.ID)
                {
                    return false;
                }

                //Copy And Paste not enabled for Created Leaves - End
                if (!isfaCopyPasteAllowed)
                {
                    Modules selectedModule = Modules.None;

                    // copiedModule holds the previous leaf's module, so each leaf is compared only
                    // with the one just before it. An M1 leaf next to an M2–M5 leaf fails the
                    // selection.
                    if (!StringHelper.IsNullOrEmpty(copiedModule, true))
                    {
                        selectedModule = (Modules)Enum.Parse(typeof(Modules), copiedModule, true);

                        if (leaf.Module == Modules.Module2 || leaf.Module == Modules.Module3
                            || leaf.Module == Modules.Module4 || leaf.Module == Modules.Module5)
                        {
                            if (selectedModule == Modules.Module1)
                            {
                                return false;
                            }
                        }

                        // for M1
                        if (leaf.Module == Modules.Module1)
                        {
                            if (selectedModule == Modules.Module2 || selectedModule == Modules.Module3
                            || selectedModule == Modules.Module4 || selectedModule == Modules.Module5)
                            {
                                return false;
                            }
                        }
                    }

                    // Enum.Parse above reads this ToString value back, ignoring case.
                    copiedModule = leaf.Module.ToString();
                }
            }

            return true;
        }

        public async Task<bool> IsEnabledCut(long applicationKey, long submissionNumber, List<EctdNodeDataObject> selectedEctdNodeObjects, bool isTOCMode = false)
        {
            bool cutEnabled = false;

            IEctdApplication ectdApp = await this.GetApplication().GetApplication(applicationKey);
            if (ectdApp != null && ectdApp.Submissions != null)
            {
                ISubmission submission = ectdApp.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub != null && sub.SequenceNumber == submissionNumber);
                // Leaf IDs that resolve to no tree node are dropped, so a selection made only of
                // such IDs leaves cut disabled.
                List<EctdTreeNode> selectedNodes = selectedEctdNodeObjects.Select(x => x.LeafId).ToList().Select(this.GetFrameworkCommon().GetEctdTreeNodeFromProjectExplorer).Where(x => x != null).ToList();
                if (submission != null && selectedNodes != null && selectedNodes.Any())
                {
                    // In TOC mode the only rule is that every selected node is placed in the TOC.
                    // All leaf, privilege and lock checks are skipped.
                    if (isTOCMode)
                    {
                        cutEnabled = true;
                        foreach (EctdTreeNode node in selectedNodes)
                        {
                            if (this.GetFrameworkCommon().GetIsNodePlacedInTOC(node) == false)
                            {
                                cutEnabled = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        cutEnabled = AreNodesValidToCut(submission, selectedNodes, this.GetFrameworkCommon().IsCopyPasteAllowedM1toM5);
                    }
                }
            }
            return cutEnabled;
        }

        public bool AreNodesValidToCut(ISubmission submission, List<EctdTreeNode> selectedNodes, Func<string, bool> IsCopyPasteAllowedM1toM5)
        {
            if (submission == null)
            {
                return false;
            }

            if (selectedNodes == null || selectedNodes.Count <= 0)
            {
                return false;
            }

            ILeafObject firstLeafObject = null;
            foreach (EctdTreeNode node in selectedNodes)
            {
                //GA enhancment
                if (!node.IsLeaf)
                {
                    return false;
                }

                if (node is EctdStudyTreeNode)
                {
                    return false;
                }

                // Only leaves of the submission being edited can be cut.
                if (node.LeafObject.Submission.SequenceNumber != submission.SequenceNumber)
                {
                    return false;
                }

                if (firstLeafObject == null)
                {
                    firstLeafObject = node.LeafObject;
                }

                // Every selected leaf must have the same LeafType as the first one.
                if (node.LeafObject.LeafType != firstLeafObject.LeafType)
                {
                    return false;
                }

                // Modules outside 1–5 fall back to the M1 edit right.
                AccessPrivileges priviledge = AccessPrivileges.EditM1;
                switch (node.LeafObject.Module)
                {
                    case Modules.Module1:
                        priviledge = AccessPrivileges.EditM1;
                        break;
                    case Modules.Module2:
                        priviledge = AccessPrivileges.EditM2;
                        break;
                    case Modules.Module3:
                        priviledge = AccessPrivileges.EditM3;
                        break;
                    case Modules.Module4:
                        priviledge = AccessPrivileges.EditM4;
                        break;
                    case Modules.Module5:
                        priviledge = AccessPrivileges.EditM5;
                        break;
                }

                // Cut needs the module-specific edit right on the leaf's own submission. Copy
                // needs only EditLeaf.
                if (!node.LeafObject.Submission.Privileges.GetPrivilege(priviledge))
                {
                    return false;
                }

                FolderStatus folderStatus;
                LeafStatus leafStatus;

                if (!node.IsLeaf)
                {
                    folderStatus = node.FolderObject.FolderNodeStatus;
                }
                else
                {
                    leafStatus = node.LeafObject.LeafNodeStatus;
                }

                // A leaf or folder with status 1110, 1521, 1522, 1526, 1524 can not be cut or paste
                //can't cut or paste if not unlocked
                if (!node.IsUnlocked)
                {
                    return false;
                }

                // A node with DependentLeaf(s) cannot be cut or paste
                if (node.HasDependentLeafs)
                {
                    return false;
                }

                // A leaf with deleted-last operation (category 1349) cannot be cut or paste
                if (node.LeafObject.Operation == Operation.Delete)
                {
                    return false;
                }
                // Code for determining To show and hide the Cut and Past options base on the clipboard object(Copy, Cut). Ends here.
            }

            // check for duplicate ELNEREN sources
            ArrayList sortedLeaves = new ArrayList();
            foreach (EctdTreeNode node in selectedNodes)
            {
                sortedLeaves.Add(node);
            }

            // The selection fails if the framework finds duplicate study (ELNEREN) sources in it.
            if (this.GetFrameworkCommon().IsDuplicateElnerenSelected(sortedLeaves, submission))
            {
                return false;
            }

            return true;
        }

        public bool IsEnableCopyFilesAcrossSubmissions(Configuration configuration)
        {
            var copyFilesAcrossSubmissions = false;
            // A missing configuration, a missing key or a non-boolean text such as "yes" all give
            // false. Boolean.TryParse ignores case, so "True" and "true" both enable the setting.
            if (!Boolean.TryParse(configuration?.AppSettings.Settings["EnableCopyFilesAcrossSubmissions"]?.Value, out copyFilesAcrossSubmissions))
            {
                copyFilesAcrossSubmissions = false;
            }
            return copyFilesAcrossSubmissions;
        }

        public async Task<bool> IsEnabledPaste(long applicationKey, long submissionNumber, EctdNodeDataObject targetEctdNodeObject, List<EctdNodeDataObject> copiedEctdNodeObjects)
        {
            bool pasteEnabled = false;
            IEctdApplication ectdApp = await this.GetApplication().GetApplication(applicationKey);
            if (ectdApp != null && ectdApp.Submissions != null)
            {
                ISubmission submission = ectdApp.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub != null && sub.SequenceNumber == submissionNumber);
                // If any copied item comes from another application or submission, paste is
                // enabled with no target checks.
                if (copiedEctdNodeObjects.Any(x => x.ApplicationKey != applicationKey || x.SubmissionKey != submissionNumber))
                {
                    //paste over application is not possible, so no additional check is possible.
                    pasteEnabled = true;
                }
                else
                {
                    EctdTreeNode targetNode = this.GetFrameworkCommon().GetEctdTreeNodeFromProjectExplorer(targetEctdNodeObject.LeafId);
                    ArrayList selectedNodes = new ArrayList();
                    foreach (EctdNodeDataObject copiedObj in copiedEctdNodeObjects)
                    {
                        selectedNodes.Add(this.GetFrameworkCommon().GetEctdTreeNodeFromProjectExplorer(copiedObj.LeafId));
                    }

                    pasteEnabled = IsTargetFolderValidForCopiedLeaves(submission, targetNode, selectedNodes, this.GetFrameworkCommon().IsCopyPasteAllowedM1toM5);
                }
            }

            return pasteEnabled;
        }

        public bool IsTargetFolderValidForCopiedLeaves(ISubmission submission, EctdTreeNode targetNode, ArrayList selectedNodes, Func<string, bool> IsCopyPasteAllowedM1toM5)
        {
            ILifeCycleFolder targetLfCFolder = null;
            IFolderObject targetFolder = null;
            if (targetNode == null)
            {
                return false;
            }

            // A leaf target is resolved to its parent folder, so pasting onto a leaf pastes beside
            // it.
            if (targetNode.IsLeaf)
            {
                targetLfCFolder = targetNode.ParentNode.Tag as ILifeCycleFolder;
            }
            else
            {
                targetLfCFolder = targetNode.Tag as ILifeCycleFolder;
            }

            if (targetLfCFolder == null)
            {
                return false;
            }

            targetFolder = targetLfCFolder.GetCurrentFolder(submission);
            if (targetFolder == null)
            {
                return false;
            }

            // Files/leaves cannot be created in folder without status 0
            if (!targetFolder.CanHaveLeaf || targetFolder.FolderNodeStatus != FolderStatus.DoesNotExist)
            {
                return false;
            }

            // A target leaf from another sequence is allowed only if it belongs to an earlier
            // sequence. It must also have no node in the current sequence with the same lifecycle
            // origin.
            if (targetNode.IsLeaf && targetNode.LeafObject.Submission.SequenceNumber != submission.SequenceNumber)
            {
                if (targetNode.LeafObject.Submission.SequenceNumber > submission.SequenceNumber)
                {
                    return false;
                }
                else
                {
                    if (targetLfCFolder.HasSequence(submission.SequenceNumber, targetNode.LeafObject.LifeCycleOrigin))
                    {
                        // new node with the same life cycle
                        return false;
                    }
                }
            }

            //Checking wheather module privileges are inconsistent - Starts
            AccessPrivileges priviledge = AccessPrivileges.EditM1;
            // The module comes from the target leaf if there is one, otherwise from the target
            // folder.
            Modules nodeModule = targetNode.LeafObject != null ? targetNode.LeafObject.Module : targetNode.FolderObject.Module;
            switch (nodeModule)
            {
                case Modules.Module1:
                    priviledge = AccessPrivileges.EditM1;
                    break;
                case Modules.Module2:
                    priviledge = AccessPrivileges.EditM2;
                    break;
                case Modules.Module3:
                    priviledge = AccessPrivileges.EditM3;
                    break;
                case Modules.Module4:
                    priviledge = AccessPrivileges.EditM4;
                    break;
                case Modules.Module5:
                    priviledge = AccessPrivileges.EditM5;
                    break;
            }

            // The edit right is checked on the target folder's submission.
            if (!targetFolder.Submission.Privileges.GetPrivilege(priviledge))
            {
                return false;
            }

            // Paste Action is disable when both mod1 and mod2-6 objects are there in Clipboard
            string regionModuleVersion = submission.RegionalNodeGroup.Template.Type + " " + submission.RegionalNodeGroup.Template.Version;
            bool isfaCopyPasteAllowed = IsCopyPasteAllowedM1toM5(regionModuleVersion);

            foreach (object obj in selectedNodes)
            {
                ILeafObject leaf = null;
                // Clipboard entries may be tree nodes or boxed long lifecycle leaf IDs. Entries of
                // any other type, or IDs that resolve to no leaf, are skipped.
                if (obj is EctdTreeNode)
                {
                    leaf = ((EctdTreeNode)obj).LeafObject;
                }
                else if (obj is long)
                {
                    // nodes from Clipboard may not have been loaded into client's workflow
                    // therefore, Tag is null
                    long lifecycleLeafId = (long)obj;
                    leaf = this.ObjectGeneratorService.Value.GetLeafInfo(lifecycleLeafId);
                }

                if (leaf != null)
                {
                    // A reference leaf whose ReferenceLeaf is null fails the whole paste.
                    if (leaf.LeafType == LeafType.Reference && leaf.ReferenceLeaf == null)
                    {
                        // Pasting a reference-leaf if the link is broken is not allowed
                        return false;
                    }

                    // With mixing disallowed, an M1 leaf may go only under M1, and a leaf from
                    // another module never under M1.
                    if (!isfaCopyPasteAllowed)
                    {
                        // drop a module objects to different module is not allowed
                        if (leaf.Module == Modules.Module1 && nodeModule != Modules.Module1)
                        {
                            return false;
                        }

                        if (leaf.Module != Modules.Module1 && nodeModule == Modules.Module1)
                        {
                            return false;
                        }
                    }

                }
            }
            return true;
        }


        /// <summary>
        /// Groups leaves by parent folder ID in ascending order, then orders each group by
        /// SortOrder. For example, leaves in folders 20, 10, 20 give the folder-10 group first,
        /// then one pass over folder 20, since processedFolder stops the repeated ID from adding
        /// that group twice.
        /// </summary>
        public ArrayList GetSortedLeaves(List<EctdTreeNode> ectdTreeNodes)
        {
            ArrayList sortedLeaves = new ArrayList();
            Hashtable hashedFolders = new Hashtable();

            //sort leaves by its parent.
            foreach (EctdTreeNode child in ectdTreeNodes)
            {
                if (child != null && child.LeafObject != null)
                {
                    // Only nodes with a LeafObject are kept. Hashtable.Add throws if the same node
                    // appears twice in the input.
                    hashedFolders.Add(child, child.LeafObject.ParentFolder.ID);
                }
            }
            //sort folder list
            ArrayList valueList = new ArrayList(hashedFolders.Values);

            ArrayList processedFolder = new ArrayList();
            valueList.Sort();
            foreach (long folderId in valueList)
            {
                ArrayList sortedLeaf = new ArrayList();
                if (!processedFolder.Contains(folderId))
                {
                    // Hashtable enumeration order is not defined, so leaves with equal SortOrder
                    // in one folder come out in hash order, not input order.
                    foreach (DictionaryEntry folder in hashedFolders)
                    {
                        Int64 strId = Convert.ToInt64(folder.Value.ToString());
                        if (folderId == strId)
                        {
                            sortedLeaf.Add(folder.Key);
                        }
                    }
                    processedFolder.Add(folderId);
                    sortedLeaves.AddRange(SortedLeaves(sortedLeaf));
                }
            }
            return sortedLeaves;
        }

        private ArrayList SortedLeaves(ArrayList nodes)
        {
            ArrayList sortedLeaves = new ArrayList();
            ArrayList valueList = new ArrayList();

            foreach (EctdTreeNode node in nodes)
            {
                valueList.Add(node.LeafObject.SortOrder);
            }
            valueList.Sort();
            ArrayList processedItems = new ArrayList();
            // Each sorted value takes the first node with that SortOrder whose leaf ID is not yet
            // taken. For example, orders 3.0, 1.0, 3.0 give the second node, then the first, then
            // the third. SortOrder values must be boxed doubles for this cast.
            foreach (double val in valueList)
            {
                foreach (EctdTreeNode node in nodes)
                {
                    // Two nodes sharing one leaf ID yield only one entry, so the result can be
                    // shorter than the input.
                    if (node.LeafObject.SortOrder == val && !processedItems.Contains(node.LeafObject.ID))
                    {
                        sortedLeaves.Add(node);
                        processedItems.Add(node.LeafObject.ID);
                        break;
                    }
                }
            }
            return sortedLeaves;
        }

        public FrameworkCommon GetICHFrameworkCommonLogic(ISubmission selectedSubmission)
        {
            // When the submission has no ICH version, the first DTD not marked outdated is used.
            // Null is returned if the package or its DTD is not the client type.
            var IchVersion = selectedSubmission?.IchVersion;
            if (string.IsNullOrEmpty(IchVersion))
            {
                IchVersion = this.TrsApplication.Value.IchDtdInfos.Where(t => !t.IsOutDateDtd).FirstOrDefault()?.IchDTDVersion;
            }
            var ichMefPackage = this.TrsApplication.Value.FindIchMefPackage(IchVersion) as IClientMefPackage;
            if (ichMefPackage?.EctdIchDtd is ClientIchDtd IchDtd)
            {
                return IchDtd.ICHFrameworkCommonLogic;
            }
            return null;
        }
    }
}
