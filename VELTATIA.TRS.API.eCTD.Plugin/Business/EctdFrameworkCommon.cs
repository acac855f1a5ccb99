using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Exceptions;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Integration.Core.Model;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Base.Model;
using log4net;
using Unity;
using Configuration = System.Configuration.Configuration;
using ErrorMessage = VELTATIA.TRS.API.Core.Models.ErrorMessage;
using LogManager = log4net.LogManager;
using MetaDataCollection = VELTATIA.TRS.Common.Core.Logic.MetaDataCollection;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// The eCTD framework rules the plugin applies on top of the core framework: what a region's
    /// configuration requires (ELNEREN, node extensions, a current DTD), the node extensions a leaf
    /// needs in another submission, ELNEREN document contents, leaf language and EAEU properties,
    /// and whether nodes may be removed.
    /// </summary>
    public class EctdFrameworkCommon : FrameworkCommon
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Constants

        private const string ElnerenRequiredSetting = "ELNERENRequired";
        private const string NodeExtensionRequiredSetting = "NodeExtensionRequired";
        private const string OutdatedDtdSetting = "OutdatedDTD";
        private const string AdditionalRealmSetting = "AdditionalRealm";
        private const string DeletedLeafTitleSetting = "DeletedLeafTitle";
        private const string ValidFileTypesRequiredSetting = "ValidFileTypesRequired";
        private const string ValidFileTypesSetting = "ValidFileTypes";

        #endregion

        #region Dependencies

        [Dependency]
        public Func<ApplicationExplorer> GetApplicationExplorer { get; set; }

        [Dependency]
        public Func<Elneren> GetElneren { get; set; }

        [Dependency]
        public Lazy<IObjectGenerator> ObjectGeneratorService { get; set; }

        #endregion

        #region Region configuration

        /// <summary>
        /// Whether the region asks for study tagging files (ELNEREN); false without a configuration.
        /// </summary>
        public virtual bool IsELNERENRequired(Configuration regionConfiguration)
        {
            return GetConfigurationBooleanValue(ElnerenRequiredSetting, regionConfiguration);
        }

        /// <summary>
        /// Whether the region's folders take node extensions; false without a configuration.
        /// </summary>
        public virtual bool IsNodeExtensionRequired(Configuration regionConfiguration)
        {
            return GetConfigurationBooleanValue(NodeExtensionRequiredSetting, regionConfiguration);
        }

        /// <summary>
        /// A DTD is valid for editing until its package marks it outdated.
        /// </summary>
        public virtual bool IsValidDTD(Configuration configuration)
        {
            return !GetConfigurationBooleanValue(OutdatedDtdSetting, configuration);
        }

        /// <summary>
        /// The extra realm the region's file tags are looked up in; null when none is configured.
        /// </summary>
        public virtual string GetAdditionalRealmValue(Configuration regionConfiguration)
        {
            return GetConfigurationByKey(regionConfiguration, AdditionalRealmSetting);
        }

        /// <summary>
        /// The title a lifecycle-delete leaf gets in this region: the configured text, with {0} as the
        /// deleted leaf's title. Empty when the region configures none, so the caller keeps its
        /// default.
        /// </summary>
        public virtual string GetDeletedTitle(string title, Configuration regionConfiguration)
        {
            var format = GetConfigurationByKey(regionConfiguration, DeletedLeafTitleSetting);
            if (string.IsNullOrEmpty(format))
            {
                return string.Empty;
            }
            return format.Contains("{0}") ? string.Format(format, title) : format;
        }

        /// <summary>
        /// Whether the region limits the file types a leaf may have.
        /// </summary>
        public virtual bool IsValidFileTypesRequired(Configuration regionConfiguration)
        {
            return GetConfigurationBooleanValue(ValidFileTypesRequiredSetting, regionConfiguration);
        }

        /// <summary>
        /// The file types (extensions, comma separated in the setting) the submission's region allows.
        /// </summary>
        public virtual IEnumerable<string> ValidFileTypesRegional(ISubmission submission)
        {
            return SplitFileTypes(GetConfigurationByKey(submission?.RegionConfiguration, ValidFileTypesSetting));
        }

        /// <summary>
        /// The file types the submission's ICH DTD allows.
        /// </summary>
        public virtual IEnumerable<string> ValidFileTypesICH(ISubmission submission)
        {
            return SplitFileTypes(GetConfigurationByKey(submission?.IchConfiguration, ValidFileTypesSetting));
        }

        private static IEnumerable<string> SplitFileTypes(string setting)
        {
            return string.IsNullOrWhiteSpace(setting)
                ? Array.Empty<string>()
                : setting.Split(',').Select(type => type.Trim().TrimStart('.').ToLowerInvariant()).Where(type => type.Length > 0).ToArray();
        }

        #endregion

        #region Leaf properties

        /// <summary>
        /// Remembers the language last chosen, as a user property under the given key.
        /// </summary>
        public virtual void SaveLanguageProperty(string key, string languageCode)
        {
            GetServiceHelper().PropertyService.SetProperty(key, languageCode);
        }

        /// <summary>
        /// Stores the language code on the leaf through its region's logic, which refuses codes the
        /// region does not list.
        /// </summary>
        public virtual Task SetLanguageCode(ILeafObject leaf, string languageCode)
        {
            using (var explorer = GetApplicationExplorer())
            {
                explorer.LogicRegionalInstance(leaf.Submission)?.SetLanguageCode(leaf, languageCode);
            }
            return Task.CompletedTask;
        }

        public virtual Task SetEAEULeaf(ILeafObject leaf, EAEUPropertyLeaf properties)
        {
            SaveEAEULeafPproperties(leaf, properties);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stores the EAEU document header on the leaf. Fields left empty are taken from the source
        /// leaf (the leaf a lifecycle leaf replaces), and the creation date defaults to today.
        /// </summary>
        public virtual void SaveEAEULeafPproperties(ILeafObject leaf, EAEUPropertyLeaf properties, ILeafObject sourceLeaf = null)
        {
            if (leaf == null || properties == null)
            {
                return;
            }

            using (var explorer = GetApplicationExplorer())
            {
                var regionalLogic = explorer.LogicRegionalInstance(leaf.Submission);
                if (regionalLogic == null)
                {
                    return;
                }

                var source = sourceLeaf != null ? regionalLogic.GetEAEUProperties(sourceLeaf) : null;
                Func<string, string, string> pick = (value, fallback) => string.IsNullOrEmpty(value) ? fallback : value;
                var eaeuProperties = new EAEUProperties
                {
                    DocId = pick(properties.DocId, source?.DocId),
                    DocName = pick(properties.DocName, source?.DocName),
                    RegDocName = pick(properties.RegDocName, source?.RegDocName),
                    RegDocCode = pick(properties.RegDocCode, source?.RegDocCode),
                    FileIndicator = pick(properties.FileIndicator, source?.FileIndicator),
                    CreationDate = pick(properties.CreationDate, pick(source?.CreationDate, DateTime.Now.ToString("yyyy-MM-dd")))
                };
                regionalLogic.SetEAEUProperties(leaf, eaeuProperties);
            }
        }

        /// <summary>
        /// Places a new lifecycle leaf in the target folder in place of the target node's leaf: it
        /// takes the given title and operation, points at the replaced leaf and keeps its lifecycle
        /// origin and href. A sort order of 0 keeps the replaced leaf's place. Returns the inserted
        /// leaf.
        /// </summary>
        public virtual ILeafObject SetLeafProperties(ISubmission submission, string title, ILeafObject newLeaf, IFolderObject targetFolder,
            bool keepSourceFile, Operation operation, double newSortOrder, string prefix, EctdTreeNode targetNode, bool hasDerivedLeaf)
        {
            if (newLeaf == null || targetFolder == null)
            {
                return null;
            }

            var targetLeaf = targetNode?.LeafObject;
            newLeaf.ParentFolder = targetFolder;
            newLeaf.Title = string.IsNullOrEmpty(prefix) ? title : prefix + title;
            newLeaf.Operation = operation;
            if (targetLeaf != null)
            {
                newLeaf.ModifiedFile = targetLeaf.LeafIdPath;
                newLeaf.LifeCycleOrigin = hasDerivedLeaf ? targetLeaf.LifeCycleOrigin : (targetLeaf.LifeCycleOrigin != 0 ? targetLeaf.LifeCycleOrigin : targetLeaf.ID);
                newLeaf.HRef = targetLeaf.HRef;
                newLeaf.xlinkHref = keepSourceFile ? targetLeaf.xlinkHref : targetLeaf.HRef;
                newLeaf.LeafType = targetLeaf.LeafType;
                newLeaf.SortOrder = newSortOrder != 0 ? newSortOrder : targetLeaf.SortOrder;
            }
            else
            {
                newLeaf.SortOrder = newSortOrder;
            }

            newLeaf.InsertDb();
            targetFolder.InsertLeaf(newLeaf);
            return newLeaf;
        }

        #endregion

        #region Node extensions

        /// <summary>
        /// Finds, in the given submission, the folder the leaf's folder corresponds to, creating the
        /// node extensions of the leaf's folder path that the submission does not have yet.
        /// </summary>
        public virtual bool CreateNodeExtensions(ILeafObject leaf, bool isNodeExtensionSubfolder, out IFolderObject targetFolder, ISubmission submission)
        {
            targetFolder = GetValidCurrentFolder(submission, leaf);
            if (targetFolder != null)
            {
                return true;
            }
            if (leaf?.ParentFolder == null)
            {
                return false;
            }
            return CreateNodeExtensions(submission, leaf.ParentFolder, isNodeExtensionSubfolder, out targetFolder);
        }

        /// <summary>
        /// As for a leaf, for the leaf a tree node shows; false for a folder node.
        /// </summary>
        public virtual bool CreateNodeExtensions(ISubmission submission, EctdTreeNode node, bool isNodeExtensionSubfolder, out IFolderObject targetFolder)
        {
            targetFolder = null;
            var leaf = node?.LeafObject;
            return leaf != null && CreateNodeExtensions(leaf, isNodeExtensionSubfolder, out targetFolder, submission);
        }

        /// <summary>
        /// Copies into the target folder the node extensions the same folder has in the latest
        /// earlier submission that has any. True when extensions were copied.
        /// </summary>
        public virtual bool InheritNodeExtensions(ISubmission submission, IFolderObject targetFolder)
        {
            if (submission?.Application == null || targetFolder == null)
            {
                return false;
            }

            var earlierSubmissions = submission.Application.Submissions.Cast<ISubmission>()
                .Where(sub => sub != null && sub.SequenceNumber < submission.SequenceNumber)
                .OrderByDescending(sub => sub.SequenceNumber);
            foreach (var earlierSubmission in earlierSubmissions)
            {
                var previousFolder = FindMatchingFolder(earlierSubmission, targetFolder);
                if (previousFolder != null && previousFolder.SubFolders.Cast<IFolderObject>().Any(sub => sub.FolderType == FolderType.NodeExtension))
                {
                    RecCreateNodeExtensions(previousFolder, targetFolder.NodeGroup);
                    return true;
                }
            }
            return false;
        }

        private bool CreateNodeExtensions(ISubmission submission, IFolderObject sourceFolder, bool isNodeExtensionSubfolder, out IFolderObject targetFolder)
        {
            targetFolder = null;

            // The extensions from the first folder of the template down to the source folder, top
            // first.
            var extensions = new Stack<IFolderObject>();
            var baseFolder = sourceFolder;
            while (baseFolder != null && baseFolder.FolderType == FolderType.NodeExtension)
            {
                extensions.Push(baseFolder);
                baseFolder = baseFolder.ParentFolder;
            }
            if (baseFolder == null || extensions.Count == 0)
            {
                return false;
            }

            var currentFolder = FindMatchingFolder(submission, baseFolder);
            while (currentFolder != null && extensions.Count > 0)
            {
                var metadata = (MetaDataCollection)extensions.Pop().NodeGroup.Properties;
                string title = metadata.GetMetaDataValue(NodeExtensionVariableObject.Title);
                string folderName = metadata.GetMetaDataValue(NodeExtensionVariableObject.FolderName);

                var existing = FindNodeExtension(currentFolder, title, folderName);
                if (existing == null)
                {
                    var nodeGroup = CreateNodeExtension(currentFolder, isNodeExtensionSubfolder, title, folderName, null);
                    existing = nodeGroup?.RootFolder ?? FindNodeExtension(currentFolder, title, folderName);
                }
                currentFolder = existing;
            }

            targetFolder = currentFolder;
            return targetFolder != null;
        }

        /// <summary>
        /// The folder of the submission with the same template node, metadata and full title.
        /// </summary>
        private IFolderObject FindMatchingFolder(ISubmission submission, IFolderObject sourceFolder)
        {
            return submission.FindFolders(sourceFolder.TemplateNodeID)
                .FirstOrDefault(folder => !StringHelper.IsNullOrEmpty(folder.LeafPath)
                    && folder.FolderType != FolderType.Leaf
                    && IsMetadataMatches(sourceFolder, folder)
                    && StringHelper.Equals(sourceFolder.FullTitle, folder.FullTitle, true));
        }

        private IFolderObject FindNodeExtension(IFolderObject parentFolder, string title, string folderName)
        {
            foreach (IFolderObject subFolder in parentFolder.SubFolders)
            {
                var metadata = subFolder.NodeGroup?.Properties as MetaDataCollection;
                if (subFolder.FolderType == FolderType.NodeExtension && metadata != null
                    && StringHelper.Equals(title, metadata.GetMetaDataValue(NodeExtensionVariableObject.Title))
                    && StringHelper.Equals(folderName, metadata.GetMetaDataValue(NodeExtensionVariableObject.FolderName)))
                {
                    return subFolder;
                }
            }
            return null;
        }

        #endregion

        #region Tree nodes

        /// <summary>
        /// The tree node of a leaf, from the explorer's tree of the leaf's submission; null when the
        /// key is not a leaf's.
        /// </summary>
        public virtual EctdTreeNode GetEctdTreeNodeFromProjectExplorer(long leafKey)
        {
            var leaf = ObjectGeneratorService.Value.GetLeafInfo(leafKey);
            if (leaf?.Submission?.Application == null)
            {
                return null;
            }
            using (var explorer = GetApplicationExplorer())
            {
                return explorer.GetEctdNode(leaf.Submission.Application.ID, leaf.Submission.ID, leafKey);
            }
        }

        /// <summary>
        /// The first node above a custom (user defined) folder that is not one itself.
        /// </summary>
        public virtual EctdTreeNode GetParentNode(EctdTreeNode node)
        {
            while (node != null && node.FolderObject != null && node.FolderObject.FolderType == FolderType.UserDefined)
            {
                node = node.ParentNode;
            }
            return node;
        }

        /// <summary>
        /// Whether the node sits in the table of contents: a leaf or folder of a template folder, not
        /// of a custom folder or a lifecycle view.
        /// </summary>
        public virtual bool GetIsNodePlacedInTOC(EctdTreeNode node)
        {
            if (node == null || node.IsLifeCycleFolder)
            {
                return false;
            }
            var folder = node.IsLeaf ? node.LeafObject.ParentFolder : node.FolderObject;
            return folder != null && folder.FolderType != FolderType.UserDefined;
        }

        #endregion

        #region ELNEREN

        /// <summary>
        /// The document content leaf that holds this leaf in a study of its submission, or null; with
        /// delete, the leaf is taken out of that study.
        /// </summary>
        public virtual ILeafObject DocContentInElneren(ILeafObject leaf, bool delete)
        {
            if (leaf?.Submission == null)
            {
                return null;
            }
            using (var elneren = GetElneren())
            {
                var elnerenFrameworkCommon = elneren.GetLogicElneren(leaf.Submission)?.ElnerenFrameworkCommonLogic;
                return elneren.DocContentInElneren(elnerenFrameworkCommon, leaf, delete);
            }
        }

        /// <summary>
        /// True when two of the selected nodes are leaves of the same study.
        /// </summary>
        public virtual bool IsDuplicateElnerenSelected(ArrayList selectedNodes, ISubmission submission)
        {
            using (var elneren = GetElneren())
            {
                var elnerenLogic = elneren.GetLogicElneren(submission);
                if (elnerenLogic == null)
                {
                    return false;
                }
                var studyIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (EctdTreeNode node in selectedNodes.OfType<EctdTreeNode>().Where(node => node.LeafObject != null))
                {
                    var study = elnerenLogic.GetElneren(node.LeafObject);
                    if (study != null && !string.IsNullOrEmpty(study.StudyID) && !studyIds.Add(study.StudyID))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// After a study leaf left the source folder, the document contents it held there stay with
        /// the studies of that folder: contents still placed in the source folder are written back.
        /// </summary>
        public virtual void UpdateSourceFolderElnerenDocContents(IFolderObject sourceFolder, IList elnerenDocContents, ILeafObject leaf)
        {
            if (sourceFolder == null || elnerenDocContents == null)
            {
                return;
            }
            foreach (var docContent in elnerenDocContents.OfType<ILeafObject>().Where(content => content.ID != leaf?.ID))
            {
                if (docContent.ParentFolder != null && docContent.ParentFolder.ID == sourceFolder.ID)
                {
                    docContent.UpdateDb();
                }
            }
        }

        /// <summary>
        /// The document contents of the moved study leaf follow it into the target folder.
        /// </summary>
        public virtual void UpdateTargetFolderElnerenDocContents(IFolderObject targetFolder, ILeafObject leaf)
        {
            if (targetFolder == null || leaf == null)
            {
                return;
            }
            foreach (ILeafObject docContent in leaf.ReferencedLeafs ?? new ArrayList())
            {
                if (docContent.ParentFolder == null || docContent.ParentFolder.ID != targetFolder.ID)
                {
                    docContent.ParentFolder?.RemoveLeaf(docContent);
                    docContent.ParentFolder = targetFolder;
                    docContent.NodeGroupKey = leaf.NodeGroupKey;
                    targetFolder.InsertLeaf(docContent);
                    docContent.UpdateDb();
                }
            }
        }

        #endregion

        #region Lifecycle and removal

        /// <summary>
        /// A leaf that already has a lifecycle leaf may take another only where the configuration
        /// allows lifecycles with multiple leaves; otherwise the error to show, else null.
        /// </summary>
        public virtual OperationErrorMessage IsLifeCycleValidWithMultipleLeafs(ISubmission submission, EctdTreeNode node, Operation operation)
        {
            var leaf = node?.LeafObject;
            if (leaf == null || IsLifecycleAllowedWithMultipleLeafs() || !leaf.HasDependentLeaf())
            {
                return null;
            }
            return new OperationErrorMessage
            {
                RefuseOperation = operation,
                Type = MessageType.Error,
                Message = "Error.LifeCycle.MultipleLeafsNotAllowed.1",
                Params = new List<string> { leaf.Title }
            };
        }

        /// <summary>
        /// Validates the target of a new file or lifecycle leaf: the folder it goes to (the leaf's
        /// folder, or the folder node itself), the node whose children are refreshed, whether the
        /// folder already holds leaves and the folder above it. The folder must be in the submission
        /// and take leaves, and its output path must be a valid metadata folder unless the caller has
        /// confirmed it.
        /// </summary>
        public virtual bool ValidateBeforeUploadFile(ISubmission submission, EctdTreeNode targetNode, bool isLeaf,
            out IFolderObject targetFolder, out EctdTreeNode targetParentNode, out bool hasAttachments, out IFolderObject parentFolder, bool isValidMetadataFolder)
        {
            targetFolder = null;
            targetParentNode = null;
            hasAttachments = false;
            parentFolder = null;
            if (submission == null || targetNode == null)
            {
                return false;
            }

            if (isLeaf)
            {
                var leaf = targetNode.LeafObject;
                targetParentNode = targetNode.ParentNode;
                targetFolder = leaf?.Submission?.ID == submission.ID ? leaf.ParentFolder : GetValidCurrentFolder(submission, leaf);
                if (targetFolder == null && leaf != null)
                {
                    CreateNodeExtensions(leaf, true, out targetFolder, submission);
                }
            }
            else
            {
                targetParentNode = targetNode;
                targetFolder = targetNode.FolderObject;
            }

            if (targetFolder == null || !targetFolder.CanHaveLeaf)
            {
                return false;
            }
            if (!isValidMetadataFolder && !targetFolder.HasMetadataFolderName(submission.RegionType, submission.RegionVersion))
            {
                return false;
            }

            hasAttachments = targetFolder.Leaves.Count > 0;
            parentFolder = targetFolder.ParentFolder;
            return true;
        }

        /// <summary>
        /// A node may be removed when it is a leaf nothing refers to, or a node extension or custom
        /// folder whose leaves may all be removed. With checkConcurrent the leaf is read again, so one
        /// removed meanwhile fails. With throwErrorException a failure throws the message to show.
        /// </summary>
        public virtual bool IsNodeValidToRemove(ISubmission submission, EctdTreeNode node, bool checkConcurrent, bool throwErrorException)
        {
            bool isValid;
            string messageKey = "Error.RemoveNode.NotAllowed.1";
            if (node == null || submission == null)
            {
                isValid = false;
            }
            else if (node.IsLeaf)
            {
                var leaf = node.LeafObject;
                isValid = leaf.Submission?.ID == submission.ID && !leaf.HasDependentLeaf();
                if (isValid && checkConcurrent && ObjectGeneratorService.Value.GetLeafInfo(leaf.ID) == null)
                {
                    isValid = false;
                    messageKey = "Error.RemoveNode.AlreadyRemoved.1";
                }
            }
            else
            {
                var folder = node.FolderObject;
                isValid = folder != null
                    && (folder.FolderType == FolderType.NodeExtension || folder.FolderType == FolderType.UserDefined)
                    && folder.Leaves.Cast<ILeafObject>().All(leaf => !leaf.HasDependentLeaf());
            }

            if (!isValid && throwErrorException)
            {
                throw new ErrorMessageException(new ErrorMessage
                {
                    Message = messageKey,
                    Type = MessageType.Error,
                    Params = new List<string> { node?.Text }
                });
            }
            return isValid;
        }

        /// <summary>
        /// Study document contents may be removed when every node is one and may be removed.
        /// </summary>
        public virtual bool AreDocContentsValidToRemove(ISubmission submission, List<EctdTreeNode> nodes)
        {
            return nodes != null && nodes.Count > 0
                && nodes.All(node => node is EctdStudyTreeNode studyNode && studyNode.ElnerenNodeType == ELNERENNodeType.LeafContent
                    && IsNodeValidToRemove(submission, node, false, false));
        }

        /// <summary>
        /// Removes the node's leaves (the leaf itself, or every leaf of the folder and its
        /// subfolders) from the submission: each leaf's file goes to the configured location, the
        /// leaf leaves its study and is deleted. A file that cannot be moved stops the removal unless
        /// continueIfUnableToMoveFile. An emptied node extension or custom folder is deleted as well.
        /// </summary>
        public virtual RemoveNodeResult RemoveSelectedNode(ISubmission submission, EctdTreeNode rootNode, Func<long, EctdTreeNode> getNode, bool? continueIfUnableToMoveFile)
        {
            var result = new RemoveNodeResult { IsSuccess = false };
            var removed = new List<long>();
            try
            {
                if (!IsNodeValidToRemove(submission, rootNode, true, false))
                {
                    result.ErrorMessage = new ErrorMessage { Message = "Error.RemoveNode.NotAllowed.1", Type = MessageType.Error, Params = new List<string> { rootNode?.Text } };
                    return result;
                }

                var leaves = rootNode.IsLeaf ? new List<ILeafObject> { rootNode.LeafObject } : CollectLeaves(rootNode.FolderObject);
                foreach (var leaf in leaves)
                {
                    // A leaf no longer in the explorer's tree was removed by someone else.
                    if (getNode?.Invoke(leaf.ID) == null)
                    {
                        continue;
                    }
                    if (!MoveFileToConfiguredLocation(leaf, out string errorMessage) && !string.IsNullOrEmpty(errorMessage) && continueIfUnableToMoveFile != true)
                    {
                        result.ErrorMessage = new ErrorMessage { Message = errorMessage, Type = MessageType.Error, Params = new List<string>() };
                        result.RemovedLeafs = removed;
                        return result;
                    }
                    if (DocContentInElneren(leaf, true) != null)
                    {
                        result.IsElnerenUpdated = true;
                    }
                    leaf.ParentFolder?.RemoveLeaf(leaf);
                    leaf.DeleteDb();
                    GetServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, (int)AuditTrailSubjectType.LeafNode, "AuditTrail.Leaf.Deleted.1", new[] { leaf.Title }));
                    removed.Add(leaf.ID);
                }

                var folder = rootNode.FolderObject;
                if (!rootNode.IsLeaf && folder != null)
                {
                    folder.NodeGroup.DeleteDb();
                    GetServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(folder.ID, (int)AuditTrailSubjectType.FolderNode, "AuditTrail.Folder.Removed.1", new[] { folder.FullTitle }));
                }

                result.IsSuccess = true;
                result.RemovedLeafs = removed;
            }
            catch (ErrorMessageException ex)
            {
                result.ErrorMessage = ex.ErrorMessage;
                result.RemovedLeafs = removed;
            }
            return result;
        }

        private static List<ILeafObject> CollectLeaves(IFolderObject folder)
        {
            var leaves = new List<ILeafObject>();
            if (folder == null)
            {
                return leaves;
            }
            leaves.AddRange(folder.Leaves.Cast<ILeafObject>());
            foreach (IFolderObject subFolder in folder.SubFolders)
            {
                leaves.AddRange(CollectLeaves(subFolder));
            }
            return leaves;
        }

        #endregion

        #region Regional metadata

        /// <summary>
        /// Moves a metadata leaf's file to the location configured for compiled output; with
        /// throwOnError a failed move throws its message, otherwise it is logged.
        /// </summary>
        public virtual void MoveMetadataLeaf(ILeafObject leaf, bool throwOnError)
        {
            if (leaf == null || MoveFileToConfiguredLocation(leaf, out string errorMessage) || string.IsNullOrEmpty(errorMessage))
            {
                return;
            }
            if (throwOnError)
            {
                throw new ErrorMessageException(new ErrorMessage { Message = errorMessage, Type = MessageType.Error, Params = new List<string>() });
            }
            Log.Error(errorMessage);
        }

        /// <summary>
        /// Moves the files of a node group's leaves out of the compiled output; false at the first
        /// move that reports an error.
        /// </summary>
        public virtual bool MoveMetadataLeavesFromCompiledOutput(INodeGroup nodeGroup)
        {
            var leaves = (nodeGroup.RootFolder != null ? nodeGroup.RootFolder.Leaves : nodeGroup.Leaves as IEnumerable) ?? new ArrayList();
            foreach (ILeafObject leaf in leaves)
            {
                if (!MoveFileToConfiguredLocation(leaf, out string errorMessage) && !string.IsNullOrEmpty(errorMessage))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
}
