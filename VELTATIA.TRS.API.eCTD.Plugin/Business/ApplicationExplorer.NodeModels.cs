/*
 * Turns the explorer's leaf, folder and error-message objects into flat client models, and adds
 * helpers for icon keys, sort-order placement, region lookup and drop-target checks. Leaf
 * conversion gathers submission, DMS rendition and status data, asks the image helpers for icon
 * keys, and looks in the shared process list for errors on that leaf. Sort-order helpers build a
 * CustomLeafSort over the leaves of the target's folder, and may load and keep the shared Root
 * cache. Region-specific work goes to an ApplicationExplorerLogic found through the MEF package
 * for the submission's region and version. A folder is a valid drop target only when that logic
 * allows drag and drop and the folder passes the lock, leaf and module-privilege checks.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.FirstDoc.Services;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.eCTD.Main.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Caching;
using System.Threading.Tasks;
using LifeCycleFolder = VELTATIA.TRS.Common.Core.Logic.LifeCycleFolder;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    using CoreLeafObject = VELTATIA.TRS.Common.Core.Logic.LeafObject;
    using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
    public partial class ApplicationExplorer : IDisposable
    {
        /// <summary>
        /// Flattens the folder's map from lifecycle origin ID to leaf collection into one relation
        /// per leaf. A null folder gives an empty list, not null. Every value in the map is read as
        /// a LeafObjectCollection.
        /// </summary>
        private IList<LifeCycleRelation> GetLifeCycleRelations(LifeCycleFolder folderObject)
        {
            var retVal = new List<LifeCycleRelation>();
            if (folderObject == null)
            {
                return retVal;
            }

            foreach (long originID in folderObject.LifeCycleRelations.Keys)
            {
                foreach (ILeafObject leave in (folderObject.LifeCycleRelations[originID] as LeafObjectCollection))
                {
                    var newLeaveRelation = new LifeCycleRelation();
                    newLeaveRelation.LifeCycleOrigin = originID;
                    newLeaveRelation.ID = leave.ID; 
                    newLeaveRelation.Operation = leave.Operation.ToString();
                    // A leaf with no submission gets sequence 0, so when the list is sorted below
                    // it comes before every real sequence.
                    newLeaveRelation.SetSequenceNumber(leave.Submission?.SequenceNumber ?? 0);

                    retVal.Add(newLeaveRelation);
                }
            }
            // Only open option 2 sorts by sequence number. OrderBy is stable, so relations with
            // the same sequence keep their origin-then-leaf order. Every other option keeps that
            // insertion order.
            if (OpenOption == 2)
            {
                return retVal.OrderBy(leave => leave.GetSequenceNumber()).ToList();
            }
            return retVal;
        }
        /// <summary>
        /// Builds the client model for one leaf. Any exception is logged and the partly filled node
        /// is still returned, so callers always get a non-null model, though later fields may be
        /// left at their defaults.
        /// </summary>
        public LeafNode Convert2LeafNodeModel(ILeafObject leafObject)
        {
            LeafNode retVal = new LeafNode();
            try
            {
                retVal.Name = leafObject.Name;
                retVal.FolderNodeKey = leafObject.FolderNodeKey;
                // The submission that owns the parent folder's node group comes before the leaf's
                // own submission. Sequence is zero-padded to four digits, so sequence 7 becomes
                // "0007". With no submission at all, the key and number are 0 and Sequence is
                // null.
                if (leafObject.ParentFolder?.NodeGroup?.OwnerSubmission != null)
                {
                    retVal.SubmissionKey = leafObject.ParentFolder.NodeGroup.OwnerSubmission.ID;
                    retVal.Sequence = leafObject.ParentFolder.NodeGroup.OwnerSubmission.SequenceNumber.ToString("0000");
                    retVal.SequenceNumber = leafObject.ParentFolder.NodeGroup.OwnerSubmission.SequenceNumber;
                }
                else
                {
                    retVal.SubmissionKey = leafObject.Submission?.ID ?? 0;
                    retVal.Sequence = leafObject.Submission?.SequenceNumber.ToString("0000");
                    retVal.SequenceNumber = leafObject.Submission?.SequenceNumber ?? 0;
                }
                retVal.SortOrder = leafObject.SortOrder;
                retVal.DmsRenditionKey = leafObject.DmsRenditionKey;
                retVal.CheckSum = leafObject.Checksum;
                retVal.Module = leafObject.Module.ToString();
                retVal.LeafID = leafObject.LeafID;
                retVal.Operation = leafObject.Operation.ToString();
                retVal.ModifiedFile = leafObject.ModifiedFile;
                retVal.ModifiedFileID = leafObject.ModifiedFileID;
                retVal.XlinkHref = leafObject.xlinkHref;
                retVal.LifecycleOrigin = leafObject.LifeCycleOrigin;
                retVal.ReferenceLeafNodeKey = leafObject.ReferenceLeafNodeKey;
                retVal.ReferenceSubmissionKey = leafObject.ReferenceLeaf?.Submission?.ID ?? 0;
                retVal.NodeGroupKey = leafObject.NodeGroupKey;
                retVal.LeafType = leafObject.LeafType.ToString();
                retVal.Filetag = leafObject.FileTag;
                retVal.SiteId = leafObject.SiteId;
                retVal.FileLocator = leafObject.FileLocator.ToString();
                retVal.LeafNodeStatus = leafObject.LeafNodeStatus.ToString();
                retVal.FileTypeImage = GetFileTypeImage(leafObject);
                retVal.LinkFileImage = GetLinkFileImage(leafObject);
                retVal.CommentsImage = GetCommentsImage(leafObject);
                retVal.OperationImage = GetOperationImage(leafObject);
                retVal.FileStatusImage = GetFileStatusImage(leafObject);
                retVal.CompiledPdfVersion = leafObject.CompiledPdfVersion;
                retVal.IsCompiled = leafObject.IsCompiled;
                // Property is set only when the leaf has a property key and is flagged as replaced
                // by ALC, so the JSON written is always {"CompiledByAlc":true}. The cast assumes
                // the leaf is the core LeafObject type.
                if (leafObject != null && !leafObject.PropertyKey.IsNull && (leafObject as CoreLeafObject).ReplacedByALC)
                {
                    var render = new { CompiledByAlc = leafObject.ReplacedByALC };
                    retVal.Property = JsonConvert.SerializeObject(render);
                }
                if (!string.IsNullOrEmpty(retVal.CommentsImage))
                {
                    retVal.HasComments = true;
                }
                // A referenced leaf shows the DMS data of the leaf it points to. Bind and latest
                // version still come from the leaf itself.
                ILeafObject dmsInfoLeaf = leafObject;
                if (dmsInfoLeaf.LeafType == LeafType.referenced)
                {
                    dmsInfoLeaf = dmsInfoLeaf.ReferenceLeaf;
                }
                var dmsRendition = dmsInfoLeaf?.DmsRendition;
                if (dmsRendition != null)
                {
                    retVal.FullName = dmsRendition.FullName;
                    retVal.Dms = dmsRendition.Dms;
                    retVal.Volume = dmsRendition.Volume;
                    retVal.ContentType = dmsRendition.ContentType;
                    retVal.VersionLabel = dmsRendition.VersionLabel;
                    retVal.InitialId = dmsRendition.InitialID;
                    retVal.VersionId = dmsRendition.VersionID;
                    retVal.BindVersion = leafObject.BindVersion;
                    retVal.LatestVersion = leafObject.LatestVersion;
                    retVal.ReferencePath = dmsRendition.ReferencePath;
                    // This writes the explorer-wide SubmissionKey, not a field on the model, so
                    // each conversion that finds a rendition overwrites the shared value with this
                    // leaf's submission.
                    SubmissionKey = leafObject.Submission.ID;
                    retVal.DraftDocument = dmsRendition.Status == DraftVersionLabel;
                }
                else
                {
                    // With no rendition, the content type comes from the href extension without
                    // its dot: "report.pdf" gives "pdf". An href with no extension gives an empty
                    // string.
                    retVal.ContentType = Path.GetExtension(leafObject.xlinkHref)?.TrimStart('.');
                }
                retVal.IsErrorLeaf = false;
                retVal.ErrorLeaf = string.Empty;
                // The error flag is looked up only when the connecting report is switched on. A
                // leaf marked as manually validated is never flagged.
                if (configShowConnectingReport)
                {
                    var checkManualEntry = false;
                    CoreLeafObject leafMO = leafObject as CoreLeafObject;
                    if (leafObject != null && !leafObject.PropertyKey.IsNull)
                    {
                        if (leafMO != null)
                        {
                            checkManualEntry = leafMO.ManuallyValidated;
                        }
                    }
                    
                    if (!checkManualEntry &&  listProcess.Count > 0)
                    {
                        string leafId = applicationExplorerLogic?.GetIdForLeaf(leafObject);
                        if (!string.IsNullOrEmpty(leafId))
                        {
                            // Takes the first process entry for this leaf ID whose error type is
                            // anything other than Warning. Warnings alone never mark the leaf as
                            // an error leaf.
                            var oProcess = listProcess.Where(p => p.LeafID == leafId && p.ErrorType.Value != (int)ErrorType.Warning)?.FirstOrDefault();
                            if (oProcess != null)
                            {
                                retVal.IsErrorLeaf = true;
                                retVal.ErrorLeaf = ServiceHelper().ResourceService.GetString("Error.Leaf.Title");
                                retVal.ErrorLeafId = leafId;
                            }
                        }
                    }
                }
                // Section lock and ownership are always reset to false here and are not read from
                // the leaf.
                retVal.IsSectionLocked = false;
                retVal.IsSectionOwner = false;
            }
            catch (Exception ex)
            {
                Log.Error("Convert2LeafNodeModel throws exception", ex);
            }
            return retVal;
        }
        /// <summary>
        /// Copies folder fields into a FolderNode for placeholder display. SubmissionKey is filled
        /// only when the folder has a node group, and that group is assumed to have an owner
        /// submission. Otherwise the key stays at its default.
        /// </summary>
        public FolderNode Convert2FolderNodePlaceholderModel(IFolderObject folderObject)
        {
            var retVal = new FolderNode();

            retVal.NodeGroupKey = folderObject.NodeGroupKey;
            
            if (folderObject.NodeGroup != null)
            {
                retVal.SubmissionKey = folderObject.NodeGroup.OwnerSubmission.ID;
            }

            retVal.TemplateNodeID = folderObject.TemplateNodeID;
            retVal.Title = folderObject.Title;
            retVal.FolderNodeStatus = folderObject.FolderNodeStatus.ToString();
            retVal.IsPrimaryNodeFolder = folderObject.IsPrimaryFolderNode;
            retVal.AutoRename = folderObject.AutoRename;
            retVal.AutoTitle = folderObject.AutoTitle;
            retVal.ExtendedTitle = folderObject.ExtendedTitle;
            retVal.FullTitle = folderObject.FullTitle;
            retVal.FolderPath = folderObject.LeafPath;
            retVal.Name = folderObject.Name;
            retVal.OriginalTitle = folderObject.OriginalTitle;
            retVal.SectionNumber = folderObject.SectionNumber;
            retVal.FolderType = folderObject.FolderType;
            retVal.FolderPath = folderObject.LeafPath;
            retVal.Id = folderObject.ID;

            return retVal;
        }

        /// <summary>
        /// Maps an operation error message to its model, with the enum fields turned into their
        /// names. A null message gives null.
        /// </summary>
        public OperationErrorMessageModel ToModel(OperationErrorMessage message)
        {
            if (message != null)
            {
                return new OperationErrorMessageModel() { AcceptOperation = message.AcceptOperation.ToString(), RefuseOperation = message.RefuseOperation.ToString(), Message = message.Message, Type = message.Type.ToString() };
            }
            return null;
        }
        /// <summary>
        /// Works out the icon key for a leaf's file type, starting from "Document". Errors are
        /// logged and whatever key was reached so far is returned.
        /// </summary>
        public string GetFileTypeImage(ILeafObject leaf)
        {

            var fileTypeImage = "Document";
            try
            {
                // The checks run in priority order. ELNEREN types win over Delete, Delete wins over
                // placeholders, and only then is the rendition content type used.
                if (leaf.LeafType == LeafType.stfs || leaf.LeafType == LeafType.STFSFolderNode)
                    fileTypeImage = "ELNEREN";
                else if (leaf.Operation == Operation.Delete)
                    fileTypeImage = "Delete";
                else if (leaf.LeafType == LeafType.PlaceHolderLeaf || leaf.LeafType == LeafType.PlaceHolderLeafAdvancedSearch)
                    fileTypeImage = "PlaceholderLeaf";
                else if (leaf.LeafType == LeafType.PlaceHolderELNEREN)
                    fileTypeImage = "PlaceholderELNEREN";
                else if (leaf.DmsRendition != null)
                    fileTypeImage = leaf.DmsRendition.ContentType;
                else
                {
                    // Leaves with no rendition of their own use the referenced leaf's rendition
                    // content type. They get "Missing" when there is no referenced leaf or that
                    // leaf has no rendition.
                    if (leaf.ReferenceLeaf != null && leaf.ReferenceLeaf.Operation != Operation.Delete && leaf.ReferenceLeaf.DmsRendition != null)
                    {
                        fileTypeImage = leaf.ReferenceLeaf.DmsRendition.ContentType;
                    }
                    if (leaf.ReferenceLeaf == null || leaf.ReferenceLeaf.DmsRendition == null)
                        fileTypeImage = "Missing";
                    else if (leaf.ReferenceLeaf.DmsRendition != null)
                        fileTypeImage = leaf.ReferenceLeaf.DmsRendition.ContentType;
                    else if (leaf.ReferenceLeaf.ReferenceLeaf != null && leaf.ReferenceLeaf.ReferenceLeaf.DmsRendition != null)
                        fileTypeImage = leaf.ReferenceLeaf.ReferenceLeaf.DmsRendition.ContentType;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            // Only the part before the first colon is kept, so a value like "A:B" gives "A".
            // Values without a colon pass through unchanged.
            if (!string.IsNullOrEmpty(fileTypeImage) && fileTypeImage.Contains(":"))
            {
                fileTypeImage = fileTypeImage.Split(':')[0];
            }
            return fileTypeImage;
        }
        /// <summary>
        /// Gives "Reference" for referenced and advanced-search placeholder leaves. Other leaves
        /// get "Link" only when the file they show is located by reference, and an empty string
        /// otherwise.
        /// </summary>
        public string GetLinkFileImage(ILeafObject leaf)
        {
            var linkFileImage = string.Empty;
            if (leaf.LeafType == LeafType.referenced || leaf.LeafType == LeafType.PlaceHolderLeafAdvancedSearch)
            {
                linkFileImage = "Reference";
            }
            else if (leaf.FileObject != null)
            {
                // A placeholder leaf that has a file object never shows the link icon.
                if (leaf.LeafType == LeafType.PlaceHolderLeaf) return string.Empty;
                if (leaf.FileLocator == FileLocator.Referenced)
                    linkFileImage = "Link";
            }
            else if (leaf.ReferenceLeaf != null)
            {
                // A leaf with no file of its own is judged by its referenced leaf. If that leaf is
                // itself a reference, one more hop is taken, but no further.
                var linkedLeaf = leaf.ReferenceLeaf;
                if (linkedLeaf.LeafType == LeafType.referenced || linkedLeaf.LeafType == LeafType.PlaceHolderLeafAdvancedSearch)
                {
                    linkedLeaf = linkedLeaf.ReferenceLeaf;
                }

                if (linkedLeaf != null && linkedLeaf.FileObject != null && linkedLeaf.FileLocator == FileLocator.Referenced)
                    linkFileImage = "Link";
            }

            return linkFileImage;
        }

        /// <summary>
        /// Foreign-referenced leaves take their comments flag from the leaf they point to, and get
        /// no icon if that target is missing. A non-empty result is what sets HasComments on the
        /// leaf model.
        /// </summary>
        private string GetCommentsImage(ILeafObject leaf)
        {
            var commentsImage = string.Empty;
            if (leaf.LeafType == LeafType.ForeignReferenced)
            {
                if (leaf.ReferenceLeaf != null && leaf.ReferenceLeaf.HasComments)
                {
                    commentsImage = "Comments";
                }
            }
            else if (leaf.HasComments)
            {
                commentsImage = "Comments";
            }

            return commentsImage;
        }

        /// <summary>
        /// Foreign-referenced leaves show the status of their target when there is one. Only
        /// Locked, Compiled and Finalized get an icon key; every other status gives an empty
        /// string.
        /// </summary>
        private string GetFileStatusImage(ILeafObject leaf)
        {
            var fileStatusImage = string.Empty;
            var checkLeaf = leaf;
            if (leaf.LeafType == LeafType.ForeignReferenced && leaf.ReferenceLeaf != null)
            {
                checkLeaf = leaf.ReferenceLeaf;
            }
            switch (checkLeaf.LeafNodeStatus)
            {
                case LeafStatus.Locked:
                    fileStatusImage = "Locked";
                    break;
                case LeafStatus.Compiled:
                    fileStatusImage = "Compiled";
                    break;
                case LeafStatus.Finalized:
                    fileStatusImage = "Finalized";
                    break;
                default:
                    break;
            }
            return fileStatusImage;
        }

        /// <summary>
        /// Same mapping as the leaf status helper, except that folders also get an "Unlocked" key.
        /// </summary>
        private string GetFolderStatusImage(IFolderObject folder)
        {
            var fileStatusImage = string.Empty;

            switch (folder.FolderNodeStatus)
            {
                case FolderStatus.Unlocked:
                    fileStatusImage = "Unlocked";
                    break;
                case FolderStatus.Locked:
                    fileStatusImage = "Locked";
                    break;
                case FolderStatus.Compiled:
                    fileStatusImage = "Compiled";
                    break;
                case FolderStatus.Finalized:
                    fileStatusImage = "Finalized";
                    break;
                default:
                    break;
            }
            return fileStatusImage;
        }

        /// <summary>
        /// Starts from "New", so a foreign-referenced leaf without a target, or an operation
        /// outside the four listed, still shows the New icon.
        /// </summary>
        private string GetOperationImage(ILeafObject leaf)
        {
            var operationImage = "New"; //default

            if (leaf.LeafType == LeafType.ForeignReferenced)
                leaf = leaf.ReferenceLeaf;

            
            if (leaf != null)
            {
                switch (leaf.Operation)
                {
                    case Operation.New:
                        operationImage = "New";
                        break;
                    case Operation.Append:
                        operationImage = "Append";
                        break;
                    case Operation.Replace:
                        operationImage = "Replace";
                        break;
                    case Operation.Delete:
                        operationImage = "Delete";
                        break;
                    default:
                        break;
                }
            }
            return operationImage;
        }

        /// <summary>
        /// Gives an empty key for a null submission or one outside a group. Group members are split
        /// into "Primary" and "NonPrimary" by IsPrimarySubmission.
        /// </summary>
        public string GetGroupSubmissionImage(ISubmission submission)
        {
            var groupSubmissionImage = string.Empty;

            if (submission != null && submission.IsBelongToGroupSubmission)
            {
                if (submission.IsPrimarySubmission())
                {
                    groupSubmissionImage = "Primary";
                }
                else
                {
                    groupSubmissionImage = "NonPrimary";
                }
            }

            return groupSubmissionImage;
        }

        /// <summary>
        /// Finds the sort-order neighbours around the target and the step that spaces the selected
        /// nodes evenly between them. For example, prev 10, next 20 and 3 selected nodes give a
        /// step of (20-10)/4 = 2.5, so offsets of 12.5, 15 and 17.5 all stay below next.
        /// </summary>
        private void GetSortOrderValues(ISubmission selectedSubmission, EctdTreeNode targetNode, bool insertBefore, int selNodesCount, out double prevSortOrder, out double sortOrderIncrement)
        {
            prevSortOrder = 0;
            sortOrderIncrement = 0;
            double nextSortOrder;

            CustomLeafSort sort = new CustomLeafSort(GetSortOrderleafCollection(targetNode, selectedSubmission));
            // The sorter's node collection comes from the target folder, or from the parent's
            // folder when the target is a leaf. If neither has a folder object, the sorter keeps
            // only the leaf collection it was built with.
            if (targetNode.FolderObject != null)
            {
                sort.NodeCollection = targetNode.FolderObject.GetSortedChildren(true, selectedSubmission);
            }
            else if (targetNode.ParentNode is not null && targetNode.ParentNode.FolderObject is not null)
            {
                sort.NodeCollection = targetNode.ParentNode.FolderObject.GetSortedChildren(true, selectedSubmission);
            }
            sort.GetSortOrderValues(targetNode, selectedSubmission.SequenceNumber, insertBefore, out prevSortOrder, out nextSortOrder);
            sortOrderIncrement = (nextSortOrder - prevSortOrder) / (selNodesCount + 1);
        }

        /// <summary>
        /// Returns the sort order at which a leaf with this title would fall alphabetically.
        /// Sibling folders are added to the sorter only when the target itself is a folder.
        /// </summary>
        private double GetSortOrderValueByAlphabetical(EctdTreeNode targetNode, string leafTitle, ISubmission selectedSubmission)
        {
            CustomLeafSort sort = new CustomLeafSort(GetSortOrderleafCollection(targetNode, selectedSubmission));
            if(targetNode.FolderObject != null)
            {
                sort.NodeCollection = targetNode.FolderObject.GetSortedChildren(true, selectedSubmission);
            }            
            return sort.GetSortOrderValueByAlphabetical(leafTitle);
        }

        /// <summary>
        /// Finds the leaves that sort positions are worked out against. For a leaf target these are
        /// the parent's leaves in the selected submission; for a folder target they are the
        /// folder's own leaves.
        /// </summary>
        private LeafObjectCollection GetSortOrderleafCollection(EctdTreeNode targetNode, ISubmission selectedSubmission)
        {
            LeafObjectCollection objectCollection;
            if (targetNode.IsLeaf)
            {
                ILifeCycleFolder lifeCycleFolder = (targetNode.ParentNode.Tag as ILifeCycleFolder);
                // When the parent node has no folder object, its lifecycle folder is found again
                // by template ID in the root cache. Root is loaded from the leaf's application and
                // submission on first need and then kept on the explorer for later calls.
                if (targetNode.ParentNode.FolderObject == null)
                {
                    string templateNodeID = (targetNode.ParentNode.Tag as ILifeCycleFolder).TemplateNodeID;
                    if (Root == null)
                    {
                        Root = GetRootCache(targetNode.LeafObject.Submission.Application.ID, targetNode.LeafObject.Submission.ID);
                    }
                    lifeCycleFolder = GetLCFolderbyTemplate(templateNodeID, Root);
                }

                if (lifeCycleFolder != null)
                {
                    objectCollection = lifeCycleFolder.GetCurrentFolder(selectedSubmission).GetLeafNodes() as LeafObjectCollection;
                }
                else
                {
                    // Used when no lifecycle folder can be found; the leaf's own parent folder
                    // supplies the collection instead.
                    objectCollection = targetNode.LeafObject.ParentFolder.GetLeafNodes() as LeafObjectCollection;
                }
            }
            else
            {
                objectCollection = targetNode.FolderObject.GetLeafNodes() as LeafObjectCollection;
            }

            return objectCollection;
        }

        private RegionType GetLeafRegionType(ILeafObject leaf)
        {
            // ELNEREN takes precedence over module. Any non-Generic module counts as ICH, and Generic
            // counts as Regional.
            RegionType type = RegionType.Regional;
            if (leaf.IsElneren)
            {
                type = RegionType.ELNEREN;
            }
            else if(leaf.Module != Modules.Generic)
            {
                type = RegionType.ICH;
            }
            return type;
        }

        /// <summary>
        /// Returns the leaf object for the region type from that region's logic for the submission.
        /// With newInstance set, the logic's factory delegate makes a fresh leaf, and ELNEREN makes
        /// a study leaf. Otherwise the logic's shared LeafObjectLogic instance is returned. The
        /// result is null when no logic is found or the type is not listed.
        /// </summary>
        private ILeafObject LeafObjectInstance(ISubmission selectedSubmission, RegionType type, bool newInstance = false)
        {
            ILeafObject retVal = null;
            switch (type)
            {
                case RegionType.Regional:
                    retVal = newInstance ? LogicRegionalInstance(selectedSubmission)?.GetLeafObject.Invoke() : LogicRegionalInstance(selectedSubmission)?.LeafObjectLogic;
                    break;
                case RegionType.ICH:
                    retVal = newInstance ? LogicIchInstance(selectedSubmission)?.GetLeafObject.Invoke() : LogicIchInstance(selectedSubmission)?.LeafObjectLogic;
                    break;
                case RegionType.ELNEREN:
                    retVal = newInstance ? LogicElnerenInstance(selectedSubmission)?.CreateStudyLeaf.Invoke() : LogicElnerenInstance(selectedSubmission)?.LeafObjectLogic;
                    break;
                default:
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Loads the application and disposes its logic before the submission and folder are looked
        /// up. The result is null when the region does not allow drag and drop into the submission
        /// or the folder fails validation. The folder lookup runs on the thread pool so the caller
        /// is not blocked.
        /// </summary>
        public async Task<IFolderObject> GetTargetFolderObjectByFolderKey(long applicationKey, long submissionKey, long folderNodeKey)
        {
            IEctdApplication ectdApp = null;
            using (var applicationLogic = GetApplicationFunc())
            {
                ectdApp = await applicationLogic.GetApplication(applicationKey);
            }
            var submission = ectdApp.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == submissionKey);
            var regionLogic = GetRegionalLogic(submission);
            IFolderObject folderObject = null;
            if (!regionLogic.IsAllowDragAndDrop(submission))
            {
                return null;
            }
            folderObject = await Task.Run(() => ectdApp.GetFolderObject(submission, folderNodeKey));
            if (ValidateTargetFolder(submission, folderObject))
            {
                return folderObject;
            }
            return null;
        }

        /// <summary>
        /// Finds the regional explorer logic for the submission's region and version through its
        /// MEF package. A null submission gives null; a missing package is logged with the region
        /// and version and also gives null.
        /// </summary>
        private ApplicationExplorerLogic GetRegionalLogic(ISubmission submission)
        {
            if (submission == null)
            {
                return null;
            }

            var regionMef = this.TrsApplication.Value.FindRegionMefPackage(submission.Region, submission.Version) as IClientMefPackage;

            if (regionMef != null)
            {
                return ((regionMef.EctdRegionDtd as ClientRegionDtd))?.RegionalApplicationExplorerLogic();
            }
            else
            {
                Log.Error($"Target Regional MEF Package not found. [{submission.Region}-{submission.Version}]");
            }

            return null;
        }

        /// <summary>
        /// A drop target must exist, accept leaves, and be Unlocked. The submission must also grant
        /// the content privilege for the folder's module. Only Generic and M2 to M5 are mapped, so
        /// a folder in any other module is always rejected.
        /// </summary>
        private bool ValidateTargetFolder(ISubmission submission, IFolderObject targetFolder)
        {
            if (targetFolder == null)
            {
                return false;
            }

            if (!targetFolder.CanHaveLeaf)
            {
                return false;
            }

            if (targetFolder.FolderNodeStatus != FolderStatus.Unlocked)
            {
                return false;
            }

            var privilege = submission.Privileges;
            if (privilege == null)
            {
                return false;
            }

            var module = targetFolder.Module;
            var isValid = false;

            if (module == Modules.Generic)
            {
                isValid = privilege.GetPrivilege(AccessPrivileges.GenericContent);
            }
            else if (module == Modules.M2)
            {
                isValid = privilege.GetPrivilege(AccessPrivileges.M2Content);
            }
            else if (module == Modules.M3)
            {
                isValid = privilege.GetPrivilege(AccessPrivileges.M3Content);
            }
            else if (module == Modules.M4)
            {
                isValid = privilege.GetPrivilege(AccessPrivileges.M4Content);
            }
            else if (module == Modules.M5)
            {
                isValid = privilege.GetPrivilege(AccessPrivileges.M5Content);
            }

            return isValid;
        }
        /// <summary>
        /// Same lookup as GetRegionalLogic, but from a bare region and version. The error logged
        /// for a missing package does not name them.
        /// </summary>
        private ApplicationExplorerLogic GetApplicationExplorerLogic(string region, string version)
        {
            var regionMef = this.TrsApplication.Value.FindRegionMefPackage(region, version) as IClientMefPackage;

            if (regionMef != null)
            {
                return ((regionMef.EctdRegionDtd as ClientRegionDtd))?.RegionalApplicationExplorerLogic();
            }
            else
            {
                Log.Error($"Target Regional MEF Package not found!");
            }

            return null;
        }


        /// <summary>
        /// Hands rendition creation to the regional explorer logic for the given region and
        /// version. That logic must exist, because its result is used without a null check.
        /// </summary>
        public IDmsRendition CreateDmsRendition(DmsContent sourceContent, string bindVersion, string contentType, string region, string version)
        {
            var applicationExpLogic = GetApplicationExplorerLogic(region, version);
            return applicationExpLogic.CreateDmsRendition(sourceContent, bindVersion, contentType);
        }

        /// <summary>
        /// Hands the file copy to the regional explorer logic in the same way, and returns the
        /// DmsFile that logic gives back.
        /// </summary>
        public DmsFile CopyFilesToDestination(DmsFolder destinationLocation, DmsContent srcContent, string fileName, string fileContentType, string region, string version)
        {
            var applicationExpLogic = GetApplicationExplorerLogic(region, version);
            return applicationExpLogic.CopyFilesToDestination(destinationLocation, srcContent, fileName, fileContentType);
        }
    }
}
