/*
 * Gathers leaf-level operations for a submission tree. It can scan leaves for a newer document
 * version or a PDF rendition, find study nodes, move a leaf between folders, create reference
 * leaves that inherit a lifecycle, resolve template node ids and DMS file info for a path, and
 * build extended access lists. Tree nodes come from GetRootCache or GetEctdNode, and
 * GetAllLeafNodes flattens them into a leaf list. MoveLeaf works in a fixed order: change the
 * leaf's values, move its files, persist it, swap folder membership, then update dependent hrefs,
 * the lifecycle cache and the audit trail. Both inherit methods build the new leaf the same way:
 * create it, set its href, insert it, audit it, then add it to its folders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.eCTD.Framework.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using System.Data;
using System.Runtime.CompilerServices;
using VELTATIA.TRS.Common.Core.Interface.Models;
using VELTATIA.TRS.Common.Core.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.eCTD.ICH.Base.Logic;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.Core.Logic.Vlm;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public partial class ApplicationExplorer : IDisposable
    {
        /// <summary>
        /// Returns the leaves that report a newer version or an available PDF rendition, for only
        /// the checks that were requested. The whole cached submission tree is scanned when
        /// selectedFolderKey is -1, otherwise only the subtree of that folder. The work runs
        /// synchronously and the result is wrapped in a completed task.
        /// </summary>
        public async Task<IList<LeafNode>> GetNewVersionAndPDFRenditionCandidates(bool checkVersion, bool checkPdfRendition, long applicationKey, long submissionKey, long selectedFolderKey)
        {
            // Stays empty when both checks are off or when no root node can be found.
            IList<LeafNode> candidateModels = new List<LeafNode>();

            var util = GetStatusUtility();
            var logicLeaf = GetLeafObjectFunc();

            // With both checks off no leaf could qualify, so the method returns before any tree
            // lookup.
            if (!checkVersion && !checkPdfRendition)
            {
                return candidateModels;
            }

            // This node is only a placeholder. Both branches below replace it, so the null check
            // tests the result of the lookup.
            var rootNode = CreateEctdTreeNode();
            // A key of -1 selects the cached root of the whole submission instead of a single
            // folder.
            if (selectedFolderKey == -1)
            {
                rootNode = GetRootCache(applicationKey, submissionKey);
            }
            else
            {
                rootNode = GetEctdNode(applicationKey, submissionKey, selectedFolderKey);
            }

            if (rootNode == null)
            {
                return candidateModels;
            }

            var nodes = new List<EctdTreeNode>();
            // Collects every leaf below the chosen root, descending through folder nodes only.
            GetAllLeafNodes(nodes, rootNode);

            foreach (var node in nodes)
            {
                try
                {
                    var leaf = node.LeafObject;
                    // The flags are read only when the utility reports success for this leaf.
                    if (util.UpdateLatestVersionAndPdfRendition(leaf, checkVersion, checkPdfRendition))
                    {
                        // A leaf qualifies only for a check that was requested. With checkVersion
                        // true and checkPdfRendition false, a leaf that has only a new PDF
                        // rendition is not added.
                        if ((checkVersion && leaf.IsNewVersionAvailable) || (checkPdfRendition && leaf.IsPdfRenditionAvailable))
                        {
                            var node1 = new LeafNode();
                            node1.Id = leaf.ID;
                            node1.ParentId = leaf.ParentFolder.ID;
                            node1.IsNewVersionAvailable = leaf.IsNewVersionAvailable;
                            node1.IsPdfRenditionAvailable = leaf.IsPdfRenditionAvailable;

                            candidateModels.Add(node1);
                           
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception for one leaf is logged and drops only that leaf, so the scan
                    // goes on with the rest.
                    Log.Error("Check for new version and rendition failed", ex);
                }
            }

            return await Task.FromResult(candidateModels);
        }

        /// <summary>
        /// Walks depth-first and appends to the caller's list in tree order. The root itself is
        /// never added. The walk recurses only into children whose Tag is an IFolderObject, so any
        /// other non-leaf node is skipped together with its whole subtree.
        /// </summary>
        public void GetAllLeafNodes(List<EctdTreeNode> leafNodes, EctdTreeNode rootNode)
        {
            foreach (EctdTreeNode n in rootNode.Nodes)
            {
                if (n.IsLeaf)
                {
                    leafNodes.Add(n);
                }
                else if (n.Tag is IFolderObject)
                {
                    GetAllLeafNodes(leafNodes, n);
                }
            }
        }

        /// <summary>
        /// Finds the node with the given leaf id in the cached tree of the submission. When the
        /// cache returns no root, no node is returned.
        /// </summary>
        public EctdTreeNode GetEctdStudyNode(long applicationId, long selectedSubmissionId, long leafId)
        {
            var rootNode = GetRootCache(applicationId, selectedSubmissionId);
            if (rootNode == null)
            {
                return null;
            }
            return GetEctdStudyNode(rootNode.Nodes, leafId);
        }

        /// <summary>
        /// Checks direct children first, then recurses. On the way back up, a found study node gets
        /// its direct parent as ParentNode, and any other found node gets the study node it was
        /// found under, so a study leaf can reach its enclosing study node.
        /// </summary>
        private EctdTreeNode GetEctdStudyNode(IList<EctdTreeNode> children, long id)
        {
            // A direct match is returned here only when it is a study node. Otherwise the search
            // goes one level down into every child.
            EctdTreeNode node = children.FirstOrDefault(element => element.ID == id);

            if (node != null && node is EctdStudyTreeNode)
            {
                return node;
            }

            foreach (var childNode in children)
            {
                // The first child subtree that yields a node wins, so earlier siblings take
                // precedence over later ones.
                node = GetEctdStudyNode(childNode.Nodes, id);
                if (node != null)
                {
                    // The Contains test limits the study-node case to the call whose child is the
                    // direct parent of the match. Calls further up pass the node through without
                    // changing ParentNode.
                    if ((node is EctdStudyTreeNode && childNode.Nodes.Contains(node)) || (childNode is EctdStudyTreeNode && !(node is EctdStudyTreeNode))) {
                        node.ParentNode = childNode;
                    }
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// Moves a leaf to another folder. It returns false when the leaf, its source folder or the
        /// target folder cannot be resolved, and also when any step throws, because the outer catch
        /// logs the error and reports failure.
        /// </summary>
        public async Task<bool> MoveLeaf(ISubmission submission, MoveLeafRequestModel model)
        {
            try
            {
                var leaf = submission.Leaves.Cast<ILeafObject>().FirstOrDefault(x => x.ID == model.SourceLeafKey);

                var sourceFolder = leaf?.ParentFolder;
                var targetFolder = submission.Application.GetFolderObject(submission, model.TargetFolderKey);

                if (leaf == null || sourceFolder == null || targetFolder == null)
                {
                    return false;
                }

                // The old rendition key and href are captured before anything changes. oldHref
                // tells the file moves where the files currently are, and oldRenKey is compared
                // after the move to decide whether the VLM must be updated.
                var oldRenKey = leaf.DmsRenditionKey;
                var oldHref = leaf.HRef;

                // The requested sort order is applied in both branches below.
                leaf.SortOrder = model.SortOrder;

                // An ELNEREN leaf takes its folder, node group and href from the study tagging file of
                // the target. A plain leaf takes its href, title and lifecycle values from the
                // request.
                if (model.IsElnerenLeaf)
                {
                    // The document contents and the updated ELNEREN entry are read while the leaf
                    // still belongs to the source folder. The captured contents are passed to the
                    // source folder update further down.
                    var logicElneren = LogicElnerenInstance(submission);
                    
                    var elnerenDocContents = logicElneren.ElnerenFrameworkCommonLogic.GetElnerenDocContents(leaf);
                    var targetElneren = logicElneren.GetUpdatedElneren(leaf, targetFolder);

                    leaf.ParentFolder = targetFolder;
                    leaf.NodeGroupKey = targetElneren.ID;
                    // With an empty argument the href is rebuilt from the leaf's new folder and
                    // node group, and then copied into HRef.
                    leaf.PrepareHref(string.Empty);
                    leaf.HRef = leaf.xlinkHref;

                    // Appending to another leaf is considered only when the client named a target
                    // leaf.
                    if (model.TargetElnerenLeafKey != null)
                    {
                        var targetLeaf = submission.Application.GetLeaf(model.TargetElnerenLeafKey.Value);
                        var tagetLeafElneren = logicElneren.GetElneren(targetLeaf);

                        // The moved leaf becomes an append of the target only when all of these
                        // hold: the target has ELNEREN data with the same study id (compared with
                        // trimming), the moved leaf has no dependent leaves, and the target does
                        // not already modify the moved leaf. The last check keeps the two leaves
                        // from pointing at each other.
                        if (tagetLeafElneren != null && targetElneren.StudyID.Equals(tagetLeafElneren.StudyID, tryTrim: true) && !leaf.HasDependentLeaf() && !targetLeaf.ModifiedFileID.Equals(leaf.LeafID, tryTrim: true))
                        {
                            leaf.Operation = Operation.Append;
                            leaf.ModifiedFile = targetLeaf.LeafIdPath;
                            leaf.LifeCycleOrigin = targetLeaf.LifeCycleOrigin;
                            logicElneren.UpdateElnerenCategories(targetElneren, tagetLeafElneren);
                        }
                    }

                    // The source folder is updated with the contents captured before the move, and
                    // the target folder is updated with the moved leaf.
                    FrameworkCommonLogic.UpdateSourceFolderElnerenDocContents(sourceFolder, elnerenDocContents, leaf);
                    FrameworkCommonLogic.UpdateTargetFolderElnerenDocContents(targetFolder, leaf);
                }
                else
                {
                    // A plain leaf takes its values from the request. ModifiedFileID is cleared,
                    // which leaves the request's ModifiedFile as the only lifecycle reference set
                    // here.
                    leaf.HRef = model.XlinkHref;
                    leaf.Name = model.Title;

                    leaf.ParentFolder = targetFolder;
                    leaf.IgnoreUnderscores = model.IgnoreUnderscore;
                    leaf.EnableIchNamingCheck = model.EnableNamingCheck;
                    leaf.LeafType = model.LeafType;
                    leaf.ModifiedFile = model.ModifiedFile;
                    leaf.ModifiedFileID = null;
                    leaf.LifeCycleOrigin = model.LifecycleOrigin;
                    leaf.Operation = model.Operation;
                    try
                    {
                        // For Study and Others folders the href is derived from the ELNEREN document
                        // content. It replaces the client href only when non-empty, and any error
                        // keeps the client value.
                        if (targetFolder.Module == Modules.Study || targetFolder.Module == Modules.Others)
                        {
                            //Correct document content HREF for ELNEREN when having leaf and target folder with modules Study or Others. Its not necessary files.
                            var newLeafHreffromstfdoc = GetELNERENFunc().GetLogicElneren(submission).GetXlinkHrefForStudyLeaf(leaf, targetFolder);
                            // Backslashes become forward slashes, so a path such as "a\b.pdf" is
                            // stored as "a/b.pdf".
                            newLeafHreffromstfdoc = newLeafHreffromstfdoc.Replace("\\", "/");

                            if (!newLeafHreffromstfdoc.IsNullOrEmpty(true))
                            {
                                leaf.HRef = newLeafHreffromstfdoc;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Correct document content HREF for ELNEREN failed. Keep as original href from client.", ex);
                    }
                }
                // The leaf leaves the source folder and joins the target folder only after the
                // files are moved and the database is updated.

                EctdDragDrop.Value.MoveFileToHref(leaf, oldHref);
                // The native file and the compiled file are both moved from oldHref to the leaf's
                // new href before UpdateDb stores that href.
                EctdDragDrop.Value.MoveCompiledFileToHref(leaf, oldHref);

                // The leaf is persisted before the in-memory folder collections change. Removing
                // before inserting keeps the leaf from sitting in both folders at once.
                leaf.UpdateDb();
                sourceFolder.RemoveLeaf(leaf);
                targetFolder.InsertLeaf(leaf);

                try
                {
                    // Failures from here to the catch are only logged, so the move still counts as
                    // successful. This covers the href updates of leaves that reference this one
                    // and the VLM update.
                    leaf.UpdateHrefOfReferenceLeafs();

                    // A key of 0 means there was no rendition before the move. With an old key of
                    // 12 and a new key of 15 the VLM is updated; with an old key of 0 it is
                    // skipped.
                    if (oldRenKey != 0 && oldRenKey != leaf.DmsRenditionKey)
                    {
                        using (var logicLeafProperties = this.LeafPropertiesLogic())
                        {
                            logicLeafProperties.UpdateVlmForRenditionChange(leaf, oldRenKey);
                        }
                    }
                }
                catch(Exception ex)
                {
                    Log.Error(ex);
                }
                // The lifecycle cache of the leaf's submission is refreshed only for replace or
                // append leaves that carry a submission key.
                if ((leaf.DataModel.Operation == "replace" || leaf.DataModel.Operation == "append"))
                {
                    if (leaf.DataModel.SubmissionKey.HasValue)
                    {
                        var _submissionKey = leaf.DataModel.SubmissionKey.GetValueOrDefault();
                        RefreshLifeCycleApplicationExplorerCache(submission.Application, _submissionKey);
                    }
                }

                var sourceFolderName = FrameworkCommonLogic.GetFolderNameForAuditTrail(sourceFolder);
                var targetFolderName = FrameworkCommonLogic.GetFolderNameForAuditTrail(targetFolder);
                // The audit call is not awaited. The entry records the user, both folder names,
                // the leaf name, the leaf id and the file name of the new href.
                this.AuditTrailService.AuditAsync(new TrsHistory(
                    ServiceHelper().LoginService.User.Name,
                    leaf.ID,
                    ModuleUniqueKey.MoveLeafAct,
                    "AuditTrail.Leaf.Moved.5",
                    sourceFolderName, targetFolderName, leaf.Name, leaf.LeafID, Path.GetFileName(leaf.xlinkHref)));
      
                return await Task.FromResult(true);

            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// The element name defaults to the folder's own ElementName. When the region package for
        /// the submission's region and version supplies copy element name logic, that logic chooses
        /// the name instead.
        /// </summary>
        public string GetFolderElementNameToCopy(IFolderObject folder)
        {
            ISubmission sub = folder.Submission;
            string elementName = folder.ElementName;
            // The lookup result is cast through object so that it can be treated as the package
            // interface aliased at the top.
            var logicCopyElementName = ((IClientMefPackage)(object)TrsApplication.Value.FindRegionMefPackage(sub.Region, sub.Version)).CopyElementNameCommandLogic;
            if (logicCopyElementName != null)
            {
                elementName = logicCopyElementName.GetSelectedElementName(folder);
            }
            return elementName;
        }
        public string GetCopyFolder(ILeafObject leaf, ISubmission selectedSubmission)
        {
            // Delegates to the explorer logic for the submission's region and region version.
            return GetApplicationExplorerLogic(selectedSubmission.Region, selectedSubmission.RegionVersion).GetCopyFolder(leaf);
        }
        public DmsFolder CopyFolder(string fullPath, ISubmission selectedSubmission)
        {
            // Delegates to the same region-specific logic to copy the folder at the given full
            // path.
            return GetApplicationExplorerLogic(selectedSubmission.Region, selectedSubmission.RegionVersion).CopyFolder(fullPath);
        }
        /// <summary>
        /// For each model, creates one leaf in the selected submission that copies the main leaf's
        /// operation and points ModifiedFile at the referenced leaf's path. The parent node of each
        /// referenced leaf is collected in alRefreshNodes, once per model, so the list can hold
        /// duplicates.
        /// </summary>
        public virtual void InheritLifeCycle(ILeafObject mainLeaf, List<InheritLifeCycleModel> inheritLifeCycleList, ISubmission selectedSubmission, out List<EctdTreeNode> alRefreshNodes)
        {
            alRefreshNodes = new List<EctdTreeNode>();
            var logic = this.LogicRegionalInstance(selectedSubmission);
            // The language code is looked up again from the main leaf in every iteration.
            string fileLanguageCode = null;
            foreach (InheritLifeCycleModel model in inheritLifeCycleList)
            {
                EctdTreeNode nodeLeaf = GetEctdNode(model.ApplicationId, model.SubmissionId, model.Id, false);
                // refFolder is resolved in the selected submission from the id of the tree
                // parent's folder. The new leaf is placed in the folder that GetCurrentFolder
                // returns for that submission.
                IFolderObject refFolder = this.GetEctdApplication().GetFolderObject(selectedSubmission, nodeLeaf.ParentNode.FolderObject.ID);
                IFolderObject currentFolder = refFolder.GetCurrentFolder(selectedSubmission);

                ILeafObject refLeaf = nodeLeaf.LeafObject;
                ILeafObject newLeaf = mainLeaf.CreateLeafObject();
                newLeaf.Name = newLeaf.Description = mainLeaf.Name;
                newLeaf.LifeCycleOrigin = model.LifeCycleOrigin;

                // Unless the operation is a delete, the new leaf becomes a Reference leaf keyed to
                // the main leaf. A delete leaf keeps its default type and gets no reference key.
                if (mainLeaf.Operation != Operation.Delete)
                {
                    newLeaf.ReferenceLeafNodeKey = mainLeaf.ID;
                    newLeaf.LeafType = LeafType.Reference;
                }
                newLeaf.Operation = mainLeaf.Operation;
                newLeaf.ModifiedFile = model.LeafIdPath;
                newLeaf.ParentFolder = currentFolder;

                // Places the leaf after the last one in the folder. For example, a maximum sort
                // order of 4 gives 5. When the leaf collection is not a LeafObjectCollection the
                // expression is null and the sort order falls back to 1.
                newLeaf.SortOrder = (currentFolder.GetLeafNodes() as LeafObjectCollection)?.MaxSortOrder + 1 ?? 1;

                // A reference leaf gets an href derived from the main leaf, and any other leaf
                // gets one built from its name. A delete leaf gets no href in either case.
                if (newLeaf.ReferenceLeaf != null)
                {
                    if (newLeaf.Operation != Operation.Delete)
                    {
                        newLeaf.HRef = newLeaf.GetNewHrefForReferenceLeafs(mainLeaf, newLeaf);
                    }
                }
                else
                {

                    if (newLeaf.Operation != Operation.Delete)
                    {
                        newLeaf.PrepareHref(newLeaf.Name);
                        newLeaf.HRef = newLeaf.xlinkHref;
                    }
                }
                
                // The leaf is inserted before the language code is applied and before the audit
                // entries, which use its ID and LeafID.
                newLeaf.InsertDb();

                fileLanguageCode = logic.GetLanguageCode(mainLeaf);
                if (fileLanguageCode != null)
                {
                    // SetLanguageCode returns the leaf that is used from here on.
                    newLeaf = logic.SetLanguageCode(newLeaf, fileLanguageCode);
                }

                var name = newLeaf.Name;
                // When the main leaf has a DMS rendition, the audit entries name its document
                // instead of the leaf.
                if (mainLeaf.DmsRendition != null)
                {
                    name = mainLeaf.DmsRendition.Version.Document.Name;
                }

                AuditTrailService.AuditAsync(
             new TrsHistory(
                 newLeaf.ID,
                 ModuleUniqueKey.GeneratedElnerenAct,
                 "AuditTrail.Leaf.Created.3",
                 newLeaf.Name,
                 newLeaf.LeafID,
                 name));

                // Adds a lifecycle audit entry after the created entry. A delete writes "Delete"
                // in place of the document name, and any operation not listed gets only the
                // created entry.
                switch (newLeaf.Operation)
                {
                    case Operation.Append:
                        AuditTrailService.AuditAsync(
                 new TrsHistory(
                     newLeaf.ID,
                     ModuleUniqueKey.GeneratedElnerenAct,
                     "AuditTrail.LifeCycle.Append.3",
                     newLeaf.Name,
                     newLeaf.LeafID,
                     name));
                        break;
                    case Operation.Replace:
                        AuditTrailService.AuditAsync(
                 new TrsHistory(
                     newLeaf.ID,
                     ModuleUniqueKey.GeneratedElnerenAct,
                     "AuditTrail.LifeCycle.Replace.3",
                     newLeaf.Name,
                     newLeaf.LeafID,
                     name));
                        break;
                    case Operation.Delete:
                        AuditTrailService.AuditAsync(
                 new TrsHistory(
                     newLeaf.ID,
                     ModuleUniqueKey.GeneratedElnerenAct,
                     "AuditTrail.Leaf.Created.3",
                     newLeaf.Name,
                     newLeaf.LeafID,
                     "Delete"));
                        AuditTrailService.AuditAsync(
                 new TrsHistory(
                     newLeaf.ID,
                     ModuleUniqueKey.GeneratedElnerenAct,
                     "AuditTrail.LifeCycle.Delete.3",
                     newLeaf.Name,
                     newLeaf.LeafID,
                     "Delete"));
                        break;
                }

                // The new leaf is added to the collections of both the current folder and the
                // referenced folder.
                currentFolder.InsertLeaf(newLeaf);
                refFolder.InsertLeaf(newLeaf);
                alRefreshNodes.Add(nodeLeaf.ParentNode);

                // When _reactivate is set, CopyLeaf is also run for the referenced node in the
                // selected submission.
                if (_reactivate) 
                {
                    CopyLeaf(nodeLeaf, selectedSubmission);
                }
            }
        }

        /// <summary>
        /// Does the same work as one iteration of InheritLifeCycle for a single referenced leaf. It
        /// does not apply the language code or the _reactivate copy, and it appends to the caller's
        /// existing list instead of creating a new one.
        /// </summary>
        public virtual void InheritLifeCycleSingleLeaf(ILeafObject mainLeaf, InheritLifeCycleModel selRefLeaf, ISubmission selectedSubmission, ref List<EctdTreeNode> alRefreshNodes)
        {
            EctdTreeNode nodeLeaf = GetEctdNode(selRefLeaf.ApplicationId, selRefLeaf.SubmissionId, selRefLeaf.Id, false);
            ILeafObject refLeaf = nodeLeaf.LeafObject;
            IFolderObject refFolder = this.GetEctdApplication().GetFolderObject(selectedSubmission, nodeLeaf.ParentNode.FolderObject.ID);
            IFolderObject currentFolder = refFolder.GetCurrentFolder(selectedSubmission);

            ILeafObject newLeaf = mainLeaf.CreateLeafObject();
            newLeaf.Name = newLeaf.Description = mainLeaf.Name;
            newLeaf.LifeCycleOrigin = selRefLeaf.LifeCycleOrigin;

            if (mainLeaf.Operation != Operation.Delete)
            {
                newLeaf.ReferenceLeafNodeKey = mainLeaf.ID;
                newLeaf.LeafType = LeafType.Reference;
            }
            newLeaf.Operation = mainLeaf.Operation;
            newLeaf.ModifiedFile = selRefLeaf.LeafIdPath;
            newLeaf.ParentFolder = currentFolder;

            // Same placement as in InheritLifeCycle: the maximum sort order plus one, or 1 when
            // the collection type does not match.
            newLeaf.SortOrder = (currentFolder.GetLeafNodes() as LeafObjectCollection)?.MaxSortOrder + 1 ?? 1;

            if (newLeaf.ReferenceLeaf != null)
            {
                if (newLeaf.Operation != Operation.Delete)
                {
                    newLeaf.HRef = newLeaf.GetNewHrefForReferenceLeafs(mainLeaf, newLeaf);
                }
            }
            else
            {

                if (newLeaf.Operation != Operation.Delete)
                {
                    newLeaf.PrepareHref(newLeaf.Name);
                    newLeaf.HRef = newLeaf.xlinkHref;
                }
            }
            
            // The leaf is inserted before auditing so that its ID and LeafID exist for the
            // entries.
            newLeaf.InsertDb();
            var name = newLeaf.Name;
            if (mainLeaf.DmsRendition != null)
            {
                name = mainLeaf.DmsRendition.Version.Document.Name;
            }

            AuditTrailService.AuditAsync(
         new TrsHistory(
             newLeaf.ID,
             ModuleUniqueKey.GeneratedElnerenAct,
             "AuditTrail.Leaf.Created.3",
             newLeaf.Name,
             newLeaf.LeafID,
             name));

            // The audit entries follow the same pattern as InheritLifeCycle: delete leaves log
            // "Delete" instead of a document name.
            switch (newLeaf.Operation)
            {
                case Operation.Append:
                    AuditTrailService.AuditAsync(
             new TrsHistory(
                 newLeaf.ID,
                 ModuleUniqueKey.GeneratedElnerenAct,
                 "AuditTrail.LifeCycle.Append.3",
                 newLeaf.Name,
                 newLeaf.LeafID,
                 name));
                    break;
                case Operation.Replace:
                    AuditTrailService.AuditAsync(
             new TrsHistory(
                 newLeaf.ID,
                 ModuleUniqueKey.GeneratedElnerenAct,
                 "AuditTrail.LifeCycle.Replace.3",
                 newLeaf.Name,
                 newLeaf.LeafID,
                 name));
                    break;
                case Operation.Delete:
                    AuditTrailService.AuditAsync(
             new TrsHistory(
                 newLeaf.ID,
                 ModuleUniqueKey.GeneratedElnerenAct,
                 "AuditTrail.Leaf.Created.3",
                 newLeaf.Name,
                 newLeaf.LeafID,
                 "Delete"));
                    AuditTrailService.AuditAsync(
             new TrsHistory(
                 newLeaf.ID,
                 ModuleUniqueKey.GeneratedElnerenAct,
                 "AuditTrail.LifeCycle.Delete.3",
                 newLeaf.Name,
                 newLeaf.LeafID,
                 "Delete"));
                    break;
            }

            currentFolder.InsertLeaf(newLeaf);
            refFolder.InsertLeaf(newLeaf);
            alRefreshNodes.Add(nodeLeaf.ParentNode);
        }

        /// <summary>
        /// Returns the folder's own template node id when it has one. A folder id of only spaces
        /// counts as empty. Otherwise the method walks up the node groups and returns the first
        /// non-blank ParentTemplateNodeId. It returns null for a null folder, and a blank folder id
        /// is returned as it is when no group has a value.
        /// </summary>
        public virtual string GetTemplateNodeIdForLifeCycle(IFolderObject folder)
        {
            if (folder == null)
                return null;

            string tnId = folder.TemplateNodeID;
            if (StringHelper.IsNullOrEmpty(tnId, tryTrim: true))
            {
                INodeGroup ng = folder.NodeGroup;
                // For example, if the folder's group has a blank value and that group's parent has
                // "T1", the loop stops at the parent and "T1" is returned.
                while (ng != null && StringHelper.IsNullOrEmpty(ng.DataModel.ParentTemplateNodeId, tryTrim: true))
                {
                    ng = ng.ParentGroup;
                }
                if (ng != null)
                {
                    tnId = ng.DataModel.ParentTemplateNodeId;
                }
            }
            return tnId;
        }

        /// <summary>
        /// Gets the Dms Volume object and FileId info from SharePoint with a given path from relative and driver name
        /// </summary>
        /// <param name="txtUrl" type="string">The path of the relative or authoring folder</param>
        /// <param name="driverName" type="string">The Dms driver name</param>
        /// <returns>A tuple with the volume name, folder name and file id, or null if the path cannot be split.</returns>
        public async Task<object> GetDmsInfFromSharePoint(string txtUrl, string driverName)
        {
            // A plain object is returned when the driver name matches neither case or when an
            // exception is caught. Null is returned only when the path cannot be split.
            object resultTuple = new object();

            try
            {
                using (IDmsMetaRepository repo = this.ServiceHelper().GetDmsMetaRepository())
                {
                    string path = GetFullPath(txtUrl, driverName);
                    string volumeName;
                    string folderName;
                    string fileName;

                    // The repository splits the full path into volume, folder and file parts. A
                    // path it cannot split ends the call.
                    if (!repo.SplitFullName(path, out volumeName, out folderName, out fileName))
                    {
                        return null;
                    }

                    // Driver names are compared exactly and case-sensitively.
                    if (driverName.Equals("SharePoint2013"))
                    {
                        var dmsDriverEndPoint = this.ServiceHelper().DmsManager.GetDriverServiceEndpoint(volumeName);
                        DmsVolume volume = repo.GetVolume(dmsDriverEndPoint, folderName);
                        // The extension is passed without its dot, so "report.pdf" gives "pdf".
                        string extension = Path.GetExtension(txtUrl).TrimStart('.');
                        DmsFile result = repo.VolumeGetDmsFileFromPath(volume, path, extension);
                        // This branch returns four elements, including the content type. The
                        // TortenexVault branch returns three, so callers must handle both shapes.
                        resultTuple = (volumeName, folderName, result.NativeObjectID, result.ContentType);
                    }
                    else if (driverName.Equals("TortenexVault"))
                    { 
                        var dmsDriverEndPoint = this.ServiceHelper().DmsManager.GetDriverServiceEndpoint(volumeName);
                        // TortenexVault URLs are split at "#doc_info/". The part before it names the
                        // volume, and the first path segment after it is the version file id, for
                        // example "a#doc_info/123/x" gives "DO123".
                        var strSplit = txtUrl.Split("#doc_info/", StringSplitOptions.RemoveEmptyEntries);
                        // folderName is replaced by the volume name that the repository looks up
                        // for the part before the marker.
                        folderName = repo.GetVolumeName(strSplit[0], dmsDriverEndPoint);
                        var versionFileId = strSplit[1].Split('/')[0];

                         resultTuple = (volumeName, folderName, $"DO{versionFileId}");

                    }

                    return await Task.FromResult(resultTuple);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return await Task.FromResult(resultTuple);
        }

        /// <summary>
        /// Builds a comma list of the user's group ids followed by the security key: groups 3 and 7
        /// with key 42 give "3,7,42", and no groups give "42". ACL entries are then filtered to the
        /// Private and Managed permission values, and every folder and leaf key returned is marked
        /// Explicit.
        /// </summary>
        public ExtendedAccessPrivilegesModel GetExtendedAccessPrivilege(long submissionKey, long securityKey, bool isCombined)
        {
            var groups = GetGroupIDsBelongToUser(securityKey);
            var aclEntries = GetDBAclBitmapRepository().GetAclBitmapByUserAndSubmission((groups.Count > 0 ? $"{string.Join(",", groups)},{securityKey}" : $"{securityKey}"), submissionKey, $"{(int)ExtendedPermissionEnum.Private},{(int)ExtendedPermissionEnum.Managed}");

            (var folders, var leaves) = GetEctdApplication().GetExtendedAccess(securityKey, isCombined, groups.Count, aclEntries);
            
            return new ExtendedAccessPrivilegesModel()
            {
                LeafMember = leaves.Select(m => new ExtendedAccessMemberModel { Key = m.ToString(), Value = ExtendedAccessValueEnum.Explicit }).ToArray(),
                FolderMember = folders.Select(m => new ExtendedAccessMemberModel { Key = m.ToString(), Value = ExtendedAccessValueEnum.Explicit }).ToArray()
            };
        }

    }
}
