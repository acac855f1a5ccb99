/*
 * Copies existing eCTD leaves into a target folder, or next to a target leaf, of a submission
 * tree, and answers the checks a paste UI makes beforehand. The checks (IsPasteButtonEnabled,
 * IsShowConfirmationOfSortOrderByAlphabetical, IsShowUploadFileDialog) and both paste paths
 * (CopyLeaves, PasteLeavesForDifferentApp) resolve nodes through GetEctdNode. They then take the
 * target folder as the node itself, or as its parent when the node is a leaf. LifeCycleRequired
 * decides which paste options apply, and CopyLeaves repeats that branching to choose sort order
 * and operation. Each pasted leaf becomes a new reference leaf: it is written with InsertDb, gets
 * the source's language code, is recorded in the audit trail and is then added to the target
 * folder, while the _parentFolderTitle field is rebuilt for each leaf.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Models;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Base.Model;
using VELTATIA.TRS.eCTD.Main.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Represent the business class for application explorer
    /// </summary>
    public partial class ApplicationExplorer : IDisposable
    {
        /// <summary>
        /// Builds node lookup table for faster access
        /// </summary>
        private void BuildNodeLookup(EctdTreeNode node, ExtendedAccessMemberModel[] folderMember, 
            ExtendedAccessMemberModel[] leafMember, Dictionary<string, string> folderLookup, 
            Dictionary<string, string> leafLookup)
        {
            // A null node ends the recursion, so a null root simply leaves both lookups untouched.
            if (node == null) return;

            // Member keys are strings, so the node ID is turned into a string and compared with an
            // exact, case-sensitive Equals.
            string nodeIdStr = node.ID.ToString();
            // Makes sure a node recorded as a leaf is not also tested and recorded as a folder.
            bool addedAsLeaf = false;

            // Check if leaf
            if (node.IsLeaf)
            {
                // The leaf lookup stores Title, while the folder lookup below stores FullTitle; a
                // leaf node whose Tag is not an ILeafObject falls through to the folder test.
                var leaf = node.Tag as ILeafObject;
                // Any scans the whole member array for every node, so the cost grows with tree
                // size times member count; a null member array just skips this kind.
                if (leaf != null && leafMember != null && leafMember.Any(m => m.Key.Equals(nodeIdStr)))
                {
                    // The indexer overwrites instead of throwing, so an ID met twice keeps the
                    // last title.
                    leafLookup[nodeIdStr] = leaf.Title;
                    addedAsLeaf = true;
                }
            }

            // Reached by folder nodes and by leaf nodes that were not matched as leaf members.
            if (!addedAsLeaf)
            {
                var folder = node.Tag as IFolderObject;
                if (folder != null && folderMember != null && folderMember.Any(m => m.Key.Equals(nodeIdStr)))
                {
                    folderLookup[nodeIdStr] = folder.FullTitle;
                }
            }

            // Recursively process children
            if (node.Nodes != null)
            {
                foreach (var childNode in node.Nodes)
                {
                    // Depth-first walk: every descendant is visited, and each tree level adds one
                    // level of call stack.
                    BuildNodeLookup(childNode, folderMember, leafMember, folderLookup, leafLookup);
                }
            }
        }

        /// <summary>
        /// Performs intersection of dictionary arrays using optimized HashSet operations
        /// </summary>
        private HashSet<long> IntersectDictionaries(Dictionary<long, List<long>> sourceDict)
        {
            // A null or empty dictionary gives an empty set, not "all values".
            if (sourceDict == null || sourceDict.Count == 0)
                return new HashSet<long>();

            // Convert all lists to HashSets and sort by size (smallest first)
            var hashSets = sourceDict.Values
                .Where(v => v != null)
                .Select(v => new HashSet<long>(v))
                .OrderBy(s => s.Count)
                .ToList();

            // Reached when every list in the dictionary is null; the keys themselves play no part
            // in the result.
            if (hashSets.Count == 0)
                return new HashSet<long>();

            // Intersect with each set, starting from smallest
            HashSet<long> result = hashSets[0];
            for (int i = 1; i < hashSets.Count; i++)
            {
                // Example: lists [1,2,3], [2,3] and [3,4] sort by size to [2,3], [3,4], [1,2,3];
                // the result goes {2,3} to {3} to {3}. IntersectWith changes result in place,
                // which is harmless because every set is a fresh copy of its list.
                result.IntersectWith(hashSets[i]);
                // Once the intersection is empty, no later set can add to it.
                if (result.Count == 0)
                    break; // Early exit if no common elements
            }

            return result;
        }

        /// <summary>
        /// Only drops references to delegates, helpers and the logic instance; none of them has
        /// Dispose called on it here.
        /// </summary>
        public void Dispose()
        {
            this.EctdDragDrop = null;
            this.GetELNERENFunc = null;
            this.GetApplicationFunc = null;
            this.GetEctdApplication = null;
            this.GetGrantedSubmission = null;
            this.GetApplicationFactory = null;
            this.CreateEctdTreeNode = null;
            this.TrsApplication = null;
            this.ServiceHelper = null;
            this.GetAuditTrailService = null;           
            this.GetFrameworkCommon = null;    
            this.listProcess = null;
            applicationExplorerLogic = null;
        }

        /// <summary>
        /// Determines whether folder has changed
        /// </summary>
        /// <param name="targetApplication">The target application</param>
        /// <param name="targetSubmission">The target submission</param>
        /// <param name="targetleafId">The target leaf identifier</param>
        /// <returns></returns>
        public bool IsFolderStatusChanged(IEctdApplication targetApplication, ISubmission targetSubmission, long targetleafId)
        {
            // The resolved node is used without a null check, so it must exist.
            EctdTreeNode targetNode = GetEctdNode(targetApplication.ID, targetSubmission.ID, targetleafId, false);

            // The explicit cast throws if the chosen Tag is not an IFolderObject.
            IFolderObject targetFolder = (IFolderObject)(targetNode.IsLeaf ? targetNode.ParentNode.Tag : targetNode.Tag);

            // The check is delegated to the region-specific logic chosen for the target
            // submission.
            return LogicRegionalInstance(targetSubmission).IsFolderStatusChanged(targetFolder, targetSubmission);
        }

        /// <summary>
        /// Uses the same branching as CopyLeaves when showOptions is set. A leaf target with
        /// lifecycle enabled gets its options from the upload dialog instead, so this returns
        /// false. Otherwise it asks when the target is a leaf, the folder already has leaves, or
        /// more than one leaf is copied. Example: one leaf pasted into an empty folder returns
        /// false, and CopyLeaves then inserts it before the target.
        /// </summary>
        public bool IsShowConfirmationOfSortOrderByAlphabetical(IEctdApplication targetApplication, ISubmission targetSubmission, long targetleafId, List<EctdNodeDataObject> copiedLeaves)
        {
            EctdTreeNode targetNode = GetEctdNode(targetApplication.ID, targetSubmission.ID, targetleafId, false);

            bool isLeaf = targetNode.IsLeaf;
            // Both flags start true; LifeCycleRequired can only narrow them.
            bool enableSPL = true;
            bool enableLifeCycle = true;
            LifeCycleRequired(targetNode, targetSubmission, ref enableSPL, ref enableLifeCycle);

            if (isLeaf && enableLifeCycle)
            {
                return false;
            }
            else if (isLeaf || targetNode.FolderObject.Leaves.Count > 0 || copiedLeaves.Count > 1)
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// The form is shown only under the condition that makes CopyLeaves read UploadFileOption.
        /// The three flags are returned either way, so the caller knows which options to offer.
        /// </summary>
        public object IsShowUploadFileDialog(IEctdApplication targetApplication, ISubmission targetSubmission, long targetleafId)
        {
            EctdTreeNode targetNode = GetEctdNode(targetApplication.ID, targetSubmission.ID, targetleafId, false);

            bool isLeaf = targetNode.IsLeaf;
            bool enableSPL = true;
            bool enableLifeCycle = true;
            LifeCycleRequired(targetNode, targetSubmission, ref enableSPL, ref enableLifeCycle);

            if (isLeaf && enableLifeCycle)
            {
                return new { isShowForm = true, options = new { isLeaf, enableSPL, enableLifeCycle } };
            }
            else
            {
                return new { isShowForm = false, options = new { isLeaf, enableSPL, enableLifeCycle } };
            }

        }


        /// <summary>
        /// No real asynchronous work is done; the bool is wrapped with Task.FromResult. Pasting is
        /// refused when the node is not found, the folder is missing or not Active, the folder
        /// cannot hold leaves, or the submission lacks the privilege for the folder's module.
        /// </summary>
        public async Task<bool> IsPasteButtonEnabled(long applicationKey, long submissionId, long targetleafId)
        {
            bool result = true;

            EctdTreeNode targetNode = GetEctdNode(applicationKey, submissionId, targetleafId, false);
            if (targetNode == null)
            {
                return await Task.FromResult(false);
            }
            // Same folder choice as elsewhere: a leaf target stands for its parent folder.
            IFolderObject folder = (IFolderObject)(targetNode.IsLeaf ? targetNode.ParentNode.Tag : targetNode.Tag);

            if (folder == null || folder.FolderNodeStatus != FolderStatus.Active
                || !folder.CanHaveLeaf)
            {
                result = false;
            }
            else
            {
                // Maps the folder's module to the privilege it needs; modules not listed in the
                // switch keep Create.
                AccessPrivileges access = AccessPrivileges.Create;
                switch (folder.Module)
                {
                    case Modules.Application: access = AccessPrivileges.Create; break;
                    case Modules.Amendment: access = AccessPrivileges.AmendVariation; break;
                    case Modules.Withdrawal: access = AccessPrivileges.Withdrawal; break;
                    case Modules.Renewal: access = AccessPrivileges.Renewal; break;
                    case Modules.Unforeseen: access = AccessPrivileges.Unforeseen; break;
                }

                if (!folder.Submission.Privileges.GetPrivilege(access))
                {
                    result = false;
                }
            }
            return await Task.FromResult(result);
        }
        /// <summary>
        /// Pastes within the current application context by adding one reference leaf per copied
        /// leaf to the target folder. It returns false, before writing anything, when the regional
        /// logic reports the folder status changed; otherwise it returns true. The source leaves
        /// are resolved up front, and the paste options come from copiedLeavesObj only when
        /// showOptions is set.
        /// </summary>
        public async Task<bool> CopyLeaves(IEctdApplication targetApplication, ISubmission targetSubmission, CopyInfoObject copiedLeavesObj, long targetleafId, bool showOptions)
        {

            EctdTreeNode targetNode = GetEctdNode(targetApplication.ID, targetSubmission.ID, targetleafId, false);
            string languageCode = null;
            List<EctdTreeNode> copiedEctdLeaves = new List<EctdTreeNode>();
            List<EctdNodeDataObject> leaves = copiedLeavesObj?.CopiedLeaves;            
            leaves.ForEach(leaf =>
            {
                copiedEctdLeaves.Add(GetEctdNode(leaf.ApplicationKey, leaf.SubmissionKey, leaf.LeafId, false));
            });

            // isLeafVisible is never changed here, so every new leaf gets EnableIchNamingCheck =
            // false.
            bool isInheritTitle = false;
            bool isLeafVisible = false;
            bool isLeaf = targetNode.IsLeaf;
            IFolderObject targetFolder = (IFolderObject)(isLeaf ? targetNode.ParentNode.Tag : targetNode.Tag);
            ApplicationExplorerLogic regionalLogic = LogicRegionalInstance(targetSubmission);
            // This check comes before any InsertDb, so a refusal leaves the database and the tree
            // unchanged.
            if (regionalLogic.IsFolderStatusChanged(targetFolder, targetSubmission))
            {
                return await Task.FromResult(false);
            }

            // These defaults apply without options: insert after, alphabetical order, and a plain
            // Copy.
            bool isInsertBefore = false;
            InsertCriteria selectedInsertCriteria = InsertCriteria.Alphabetically;
            Operation selectedOption = Operation.Copy;
            if (showOptions)
            {
                bool enableSPL = true;
                bool enableLifeCycle = true;
                LifeCycleRequired(targetNode, targetSubmission, ref enableSPL, ref enableLifeCycle);

                // Only in this branch can selectedOption become something other than Copy, and
                // here the target is always a leaf. If UploadFileOption is null, the defaults
                // stay.
                if (isLeaf && enableLifeCycle) // show SPL, Sort order, Life cycle
                {

                    if (copiedLeavesObj.UploadFileOption != null)
                    {
                        isInsertBefore = copiedLeavesObj.UploadFileOption.IsInsertBefore;
                        selectedInsertCriteria = copiedLeavesObj.UploadFileOption.InsertCriteria;
                        selectedOption = copiedLeavesObj.UploadFileOption.SelectedOperation;
                        isInheritTitle = copiedLeavesObj.UploadFileOption.InheritTitle;
                    }
                }
                else if (isLeaf || targetNode.FolderObject.Leaves.Count > 0 || leaves.Count > 1)
                {
                    if (copiedLeavesObj.IsSortOrderAlphabetical)
                    {
                        selectedInsertCriteria = InsertCriteria.Alphabetically;
                    }
                    else
                    {
                        selectedInsertCriteria = InsertCriteria.BeforeTarget;
                    }
                }
                else
                {
                    // One leaf pasted into an empty folder needs no prompt and goes before the
                    // target.
                    selectedInsertCriteria = InsertCriteria.BeforeTarget;
                }
            }

            double sortOrder;
            double sortOrderInterval;
           
             // Gives the starting sort order and the step that the non-alphabetical placement
             // below adds per leaf.
             GetSortOrderValues(targetSubmission, targetNode, isInsertBefore, 1, out sortOrder, out sortOrderInterval);

            foreach (EctdTreeNode copiedLeaf in copiedEctdLeaves)
            {
                ILeafObject copiedLeafObj = copiedLeaf.LeafObject;

                {
                    // A reference leaf whose referenced leaf is missing is skipped without an
                    // insert or an audit entry; the rest still paste.
                    if (copiedLeafObj.LeafType == LeafType.Reference && copiedLeafObj.ReferenceLeaf == null)
                    {
                        continue;
                    }

                    // The new leaf is created from the target leaf when pasting onto a leaf,
                    // otherwise from the target folder.
                    ILeafObject newLeaf = isLeaf
                        ? targetNode.LeafObject.CreateLeafObject()
                        : targetNode.FolderObject.CreateLeafObject();

                    // Pasted leaves are always references to the source content, not copies of the
                    // file.
                    newLeaf.LeafType = LeafType.Reference;
                    newLeaf.Name = newLeaf.Description = copiedLeafObj.Name;
                    newLeaf.DmsRenditionKey = copiedLeafObj.DmsRenditionKey;
                    newLeaf.EnableIchNamingCheck = isLeafVisible;
                    newLeaf.FileLocator = copiedLeafObj.FileLocator; //To store region extensions data exist between copying leaf.

                    // Copy starts a fresh lifecycle (origin 0). Any other operation, possible only
                    // for a leaf target, ties the new leaf to the target leaf's lifecycle origin
                    // and records the target's LeafIdPath as the modified file, optionally taking
                    // the target's name.
                    if (selectedOption == Operation.Copy)
                    {
                        newLeaf.LifeCycleOrigin = 0;
                    }
                    else
                    {
                        newLeaf.LifeCycleOrigin = targetNode.LeafObject.LifeCycleOrigin;
                        newLeaf.ModifiedFile = targetNode.LeafObject.LeafIdPath;
                        if (isInheritTitle)
                        {
                            newLeaf.Name = targetNode.LeafObject.Name;
                        }
                    }
                    newLeaf.ParentFolder = targetFolder.GetCurrentFolder(targetSubmission);
                    newLeaf.Operation = selectedOption;
                    // In non-alphabetical mode the pre-increment gives each leaf the next slot:
                    // start 10 with step 0.5 yields 10.5, 11.0, 11.5 for three leaves. In
                    // alphabetical mode each leaf's order is worked out from its own name.
                    newLeaf.SortOrder = selectedInsertCriteria != InsertCriteria.Alphabetically ?  (sortOrder += sortOrderInterval) : GetSortOrderValueByAlphabetical(targetNode, copiedLeafObj.Name, targetSubmission);
                    var hRef = string.Empty;
                    // When the source is itself a reference, the new leaf points at the leaf it
                    // references, so references never chain.
                    if (copiedLeafObj.LeafType == LeafType.Reference)
                    {
                        newLeaf.ReferenceLeafNodeKey = copiedLeafObj.ReferenceLeaf.ID;
                        hRef = copiedLeafObj.ReferenceLeaf.DmsRendition.Version.Document.Dms;                        
                    }
                    else
                    {
                        newLeaf.ReferenceLeafNodeKey = copiedLeafObj.ID;
                        hRef = copiedLeafObj.DmsRendition.Version.Document.Dms;
                    }

                    RegionType regionTypeNewLeaf = RegionType.Regional;
                    // The Regional value set above is always replaced by the type worked out for
                    // the new leaf.
                    regionTypeNewLeaf = GetLeafRegionType(newLeaf);

                    // With the null-conditional call, HRef becomes null when no leaf object
                    // instance is returned for the region type.
                    newLeaf.HRef = LeafObjectInstance(targetSubmission, regionTypeNewLeaf, false)?.GetNewHrefForReferenceLeafs(copiedLeafObj, newLeaf);

                    string fileName = VELTATIA.TRS.Common.Win.IO.Path.GetFileName(newLeaf.HRef);

                    // The checksum is carried over because the new leaf points at the same
                    // content.
                    newLeaf.Checksum = copiedLeafObj.Checksum;

                    // Persisted before the language code is set and before the audit entries,
                    // which record newLeaf.ID and LeafID.
                    newLeaf.InsertDb();

                    languageCode = regionalLogic.GetLanguageCode(copiedLeafObj);
                    if (languageCode != null)
                    {
                        // SetLanguageCode returns the leaf object that is used from here on,
                        // including the one inserted into the folder.
                        newLeaf = regionalLogic.SetLanguageCode(newLeaf, languageCode);
                    }

                    // A paste without options is audited as one reactivation entry; with options
                    // it gets a Copied entry and a Created entry.
                    if (!showOptions)
                    {
                        using (var logTimerAux = LogTimerFactory.DMSTimer(Log, $"AuditTrailService.AuditAsync - AuditTrail.LifeCycle.Reactivate.3 (CopyLeaves - Not show) - newLeaf.Name: {newLeaf.Name}"))
                        {
                            AuditTrailService.AuditAsync(new TrsHistory(newLeaf.ID, 4, "AuditTrail.LifeCycle.Reactivate.3", new string[] { newLeaf.Name, newLeaf.LeafID, fileName }));
                        }
                    }
                    else
                    {
                        // A source folder title containing "$" goes through the regional
                        // FormatMetadata and GetParentFolderTitle to build the path; other titles
                        // are used as they are.
                        if (copiedLeafObj.ParentFolder.Title.IndexOf("$") >= 0)
                        {
                            // The instance field is reset for each leaf, so no title carries over
                            // from the previous leaf or call.
                            _parentFolderTitle = new StringBuilder();

                            string parentTitle = regionalLogic.FormatMetadata(copiedLeafObj.ParentFolder);

                            _parentFolderTitle.Insert(0, "/" + parentTitle);

                            _parentFolderTitle = regionalLogic.GetParentFolderTitle(copiedLeafObj.ParentFolder, _parentFolderTitle);

                            // Drops the leading "/" added by the Insert calls, e.g. "/m1/admin"
                            // becomes "m1/admin".
                            string parentFolderTitle = _parentFolderTitle.ToString().Substring(1, (_parentFolderTitle.Length - 1));

                            parentFolderTitle = copiedLeafObj.Submission.Name + "/" + parentFolderTitle;

                            using (var logTimerAux = LogTimerFactory.DMSTimer(Log, $"AuditTrailService.AuditAsync - AuditTrail.Leaf.Copied.5 (CopyLeaves - Parent Title has $) - newLeaf.Name: {newLeaf.Name}"))
                            {
                                AuditTrailService.AuditAsync(new TrsHistory(newLeaf.ID, 4,
                                    "AuditTrail.Leaf.Copied.5",
                                    new string[]
                                    {
                                     copiedLeafObj.LeafID,
                                     parentFolderTitle,
                                     newLeaf.Name,
                                     newLeaf.LeafID,
                                     fileName
                                    }));
                            }

                            using (var logTimerAux = LogTimerFactory.DMSTimer(Log, $"AuditTrailService.AuditAsync - AuditTrail.Leaf.Created.3 (CopyLeaves - Parent Title has $) - newLeaf.Name: {newLeaf.Name}"))
                            {
                                AuditTrailService.AuditAsync(new TrsHistory(newLeaf.ID, 4,
                                   "AuditTrail.Leaf.Created.3",
                                   new string[]
                                   {
                                      newLeaf.Name,
                                      newLeaf.LeafID,
                                      fileName
                                   }));
                            }
                        }
                        else
                        {
                            // Plain titles are recorded as "<submission name>/<folder title>".
                            string parentFolderTitle = copiedLeafObj.Submission.Name + "/" + copiedLeafObj.ParentFolder.Title;

                            using (var logTimerAux = LogTimerFactory.DMSTimer(Log, $"AuditTrailService.AuditAsync - AuditTrail.Leaf.Copied.5 (CopyLeaves - Parent Title not has $) - newLeaf.Name: {newLeaf.Name}"))
                            {
                                AuditTrailService.AuditAsync(new TrsHistory(newLeaf.ID, 4,
                                    "AuditTrail.Leaf.Copied.5",
                                    new string[]
                                        {
                                         copiedLeafObj.LeafID,
                                         parentFolderTitle,
                                         newLeaf.Name,
                                         newLeaf.LeafID,
                                         fileName
                                        }));
                            }

                            using (var logTimerAux = LogTimerFactory.DMSTimer(Log, $"AuditTrailService.AuditAsync - AuditTrail.Leaf.Created.3 (CopyLeaves - Parent Title not has $) - newLeaf.Name: {newLeaf.Name}"))
                            {
                                AuditTrailService.AuditAsync(new TrsHistory(newLeaf.ID, 4,
                                   "AuditTrail.Leaf.Created.3",
                                   new string[]
                                   {
                                      newLeaf.Name,
                                      newLeaf.LeafID,
                                      fileName
                                   }));
                            }
                        }
                    }

                    // Added to the in-memory folder only after the database insert and the audit
                    // entries.
                    targetFolder.InsertLeaf(newLeaf);
                }
            }

            return await Task.FromResult(true);
        }

        /// <summary>
        /// Builds a relative link that climbs two levels and then enters the source's application
        /// and submission folders before the source HRef. The whole string is lowercased and
        /// backslashes become forward slashes, e.g. application "App1", submission "0001" and href
        /// "m1\doc.pdf" give "../../app1/0001/m1/doc.pdf".
        /// </summary>
        private string CalculateHref(ILeafObject copiedLeaf)
        {
           
            return VELTATIA.TRS.Common.Win.IO.Path.Combine(VELTATIA.TRS.Common.Win.IO.Path.Combine(VELTATIA.TRS.Common.Win.IO.Path.Combine(VELTATIA.TRS.Common.Win.IO.Path.Combine("..", ".."), copiedLeaf.Submission.Application.Name), copiedLeaf.Submission.Name), copiedLeaf.HRef).ToLower().Replace('\\', '/');
        }
        /// <summary>
        /// Pastes leaves from another application. Unlike CopyLeaves, it has no folder-status
        /// check, no paste options and no return value. Each leaf is appended after the folder's
        /// current highest sort order and linked through CalculateHref; every leaf gets a Copied
        /// and a Created audit entry.
        /// </summary>
        public void PasteLeavesForDifferentApp(IEctdApplication targetApplication, ISubmission targetSubmission, List<EctdNodeDataObject> copiedLeaves, long targetleafId)
        {
            EctdTreeNode targetNode = GetEctdNode(targetApplication.ID, targetSubmission.ID, targetleafId, false);
            List<EctdTreeNode> copiedEctdLeaves = new List<EctdTreeNode>();
            List<Language> supportedLanguages = new List<Language>();

            copiedLeaves.ForEach( leaf=> {
                copiedEctdLeaves.Add(GetEctdNode(leaf.ApplicationKey ,leaf.SubmissionKey, leaf.LeafId, false));
            });
           

            bool isLeaf = targetNode.IsLeaf;
            IFolderObject targetFolder = (IFolderObject)(isLeaf ? targetNode.ParentNode.Tag : targetNode.Tag);
            ApplicationExplorerLogic regionalLogic = LogicRegionalInstance(targetSubmission);

            // The language code is copied only when the target region configuration supports at
            // least one language.
            supportedLanguages = GetEctdFrameworkCommon().GetSupportLanguageCode(targetSubmission.RegionConfiguration);

            string languageCode = null;

            foreach (EctdTreeNode copiedLeaf in copiedEctdLeaves)
            {
                var copiedLeafObj = copiedLeaf.LeafObject;
                var newLeaf = isLeaf
                    ? targetNode.LeafObject.CreateLeafObject()
                    : targetNode.FolderObject.CreateLeafObject();
                newLeaf.Name = newLeaf.Description = copiedLeafObj.Name;
                newLeaf.DmsRenditionKey = copiedLeafObj.DmsRenditionKey;
                newLeaf.LeafType = LeafType.Reference;
                if (copiedLeafObj.LeafType == LeafType.Reference)
                {
                    newLeaf.ReferenceLeafNodeKey = copiedLeafObj.ReferenceLeaf.ID;
                }
                else
                {
                    newLeaf.ReferenceLeafNodeKey = copiedLeafObj.ID;
                }

                newLeaf.ParentFolder = targetFolder.GetCurrentFolder(targetSubmission);
                // Recomputed for every leaf after the previous one was inserted into targetFolder,
                // so successive pasted leaves go to the end of the folder in the order they were
                // copied.
                newLeaf.SortOrder = ((targetFolder.GetLeafNodes() as LeafObjectCollection).MaxSortOrder) + 1;
                newLeaf.HRef = CalculateHref(copiedLeafObj);

                // Written to the database before the language code, the folder insert and the
                // audit entries that use newLeaf.ID.
                newLeaf.InsertDb();

                if (supportedLanguages != null && supportedLanguages.Count > 0)
                {
                    languageCode = regionalLogic.GetLanguageCode(copiedLeafObj);
                    if (languageCode != null)
                    {
                        newLeaf = regionalLogic.SetLanguageCode(newLeaf, languageCode);
                    }
                }

                targetFolder.InsertLeaf(newLeaf);
                // The tree node is refreshed after each leaf, so the next iteration sees the
                // folder as updated.
                targetNode.Refresh(targetNode.FolderObject?.Submission);

                var fileName = string.Empty;

                // For a reference source the file name comes from the referenced leaf's file
                // object, matching how the reference key is chosen above.
                if (copiedLeafObj.LeafType == LeafType.Reference)
                {
                    fileName = copiedLeafObj.ReferenceLeaf.FileObject.Name;
                }
                else
                {
                    fileName = copiedLeafObj.FileObject.Name;
                }

                if (copiedLeafObj.ParentFolder.Title.IndexOf("$") >= 0)
                {
                    _parentFolderTitle = new StringBuilder();
                    string parentTitle = regionalLogic.FormatMetadata(copiedLeafObj.ParentFolder);
                    _parentFolderTitle.Insert(0, "/" + parentTitle);
                    _parentFolderTitle = regionalLogic.GetParentFolderTitle(copiedLeafObj.ParentFolder, _parentFolderTitle);
                    _parentFolderTitle.Insert(0, "/" + copiedLeafObj.Submission.Application.Name + "/" + copiedLeafObj.Submission.Name);
                    // Removes the leading "/" left by the Insert calls.
                    string parentFolderTitle = _parentFolderTitle.ToString().Substring(1, (_parentFolderTitle.Length - 1));
                    parentFolderTitle = copiedLeafObj.Submission.Application.Name + "/" + copiedLeafObj.Submission?.ToString() + "/" + parentFolderTitle;
                    ServiceHelper.Invoke().AuditTrailService.AuditAsync(new TrsHistory(newLeaf.ID, 4,
                        "AuditTrail.Leaf.Copied.5",
                        new string[]
                        {
                          copiedLeafObj.LeafID,
                          parentFolderTitle,
                          newLeaf.Name,
                          newLeaf.LeafID,
                          fileName
                        }
                    ));
                    ServiceHelper.Invoke().AuditTrailService.AuditAsync(new TrsHistory(newLeaf.ID, 4, "AuditTrail.Leaf.Created.3", new string[] { newLeaf.Name, newLeaf.LeafID, fileName }));
                }
                else
                {
                    string parentFolderTitle = copiedLeafObj.Submission.Application.Name + "/" + copiedLeafObj.Submission?.ToString() + "/" + copiedLeafObj.ParentFolder.Title;
                    ServiceHelper.Invoke().AuditTrailService.AuditAsync(new TrsHistory(newLeaf.ID, 4,
                        "AuditTrail.Leaf.Copied.5",
                        new string[]
                        {
                          copiedLeafObj.LeafID,
                          copiedLeafObj.ParentFolder.Title,
                          newLeaf.Name,
                          newLeaf.LeafID,
                          fileName
                        }
                    ));
                    ServiceHelper.Invoke().AuditTrailService.AuditAsync(new TrsHistory(newLeaf.ID, 4, "AuditTrail.Leaf.Created.3", new string[] { newLeaf.Name, newLeaf.LeafID, fileName }));

                }
            }
        }

        /// <summary>
        /// Sets the paste option flags for a target. enableSPL follows CanHaveLabel of the target's
        /// folder, and enableLifeCycle can only be cleared, never set. Folder targets always lose
        /// lifecycle.
        /// </summary>
        private void LifeCycleRequired(EctdTreeNode targetNode, ISubmission submission, ref bool enableSPL, ref bool enableLifeCycle)
        {
            if (targetNode.IsLeaf)
            {
                var targetLeaf = targetNode.LeafObject;
                var targetLeafFolder = targetLeaf.ParentFolder;

                if (targetLeafFolder != null)
                {
                    enableSPL = targetLeafFolder.CanHaveLabel;
                }

                // The parent node's Tag, cast with as, supplies the lifecycle folder used to test
                // for a delete in the target leaf's lifecycle.
                var SourceLifeCycleFolderNode = targetNode.ParentNode.Tag as ILifeCycleFolder;

                //Check whether target is the source node.
                var sourceSubmissionKey = targetLeaf.ParentFolder.NodeGroup.OwnerSubmission.ID;
                // The owner submission of the leaf's node group is compared with the target
                // submission; when they match, the leaf belongs to this submission and lifecycle
                // is turned off.
                var targetSubmissionKey = submission.ID;

                bool isLifeCycleEnabled;
                // A missing, null or unparsable AllowLifeCycleForm setting counts as false;
                // bool.TryParse accepts "true" in any letter case.
                if (!bool.TryParse(submission.RegionConfiguration.AppSettings.Settings["AllowLifeCycleForm"]?.Value, out isLifeCycleEnabled))
                {
                    isLifeCycleEnabled = false;
                }
                    // Because && binds tighter than ||, AllowLifeCycleForm affects only the
                    // admin-target-node test. Every other condition disables lifecycle whatever
                    // the setting says, such as a submission that is the application's only one,
                    // or a Schema or ControlFile leaf.
                    if (targetLeaf.Operation == Operation.Delete ||
                    SourceLifeCycleFolderNode.HasDeleteInLifeCycle(targetLeaf) ||
                    submission.Application.Submissions.Count == 1 ||
                    sourceSubmissionKey == targetSubmissionKey ||
                    targetLeaf.LeafType == LeafType.Schema ||
                    targetLeaf.LeafType == LeafType.ControlFile ||
                    (LogicRegionalInstance(submission).IsAdminTargetNode(targetLeaf, targetLeafFolder)) && !isLifeCycleEnabled)
                {
                    enableLifeCycle = false;
                }
            }
            else
            {
                var targetFolder = targetNode.FolderObject;
                if (targetFolder != null)
                {
                    enableSPL = targetFolder.CanHaveLabel;
                }

                // Pasting onto a folder never offers lifecycle operations, so CopyLeaves keeps the
                // Copy operation there.
                enableLifeCycle = false;
            }
        }

    }
}
