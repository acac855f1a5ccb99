/*
 * Serves the web client's publication tree. Each public method opens a publication through the
 * lazily created PublicationLogic and resolves the client's node IDs to node objects. It then
 * either hands them to the lazily created browser service or calls node methods directly, and
 * returns a model, a flag or an ID. Tree reads become PublicationNodeModel objects through
 * ToModel, which recurses only when a volume list is given. DMS files and folders come in through
 * OpenVolume, ReadObject and ReadContent, which log in to the volume and throw when the volume or
 * object is missing. Both services are kept until Dispose, so all calls on one instance share one
 * browser service and its new-version indicator set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Http;
using Unity;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Enums;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Logic.Objects;
using VELTATIA.TRS.WCF.DMS.Domain;
using FrameworkBrowserLogic = VELTATIA.TRS.Pub.Framework.Logic.PublicationBrowserLogic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// The publication browser of the web client: each call opens the user's publication through
    /// PublicationLogic (cached per user), finds the nodes by their IDs and hands them to the
    /// framework's browser logic, which changes the tree and writes it to the database.
    /// </summary>
    public class PublicationBrowserLogic : BaseNeeSLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created from the injected factory on the first read of GetPublicationLogicService and
        /// reused after that; it is disposed and reset to null in Dispose.
        /// </summary>
        private PublicationLogic _publicationLogic;
        /// <summary>
        /// Created once on the first read of PublicationBrowserService; Dispose drops the reference
        /// without disposing it.
        /// </summary>
        private IPublicationBrowserLogic _publicationBrowserService;

        #region Services

        /// <summary>
        /// Unity injects this factory. The methods read GetPublicationLogicService instead, so the
        /// factory runs once per instance rather than once per call.
        /// </summary>
        [Dependency]
        public Func<PublicationLogic> PublicationLogic { get; set; }

        /// <summary>
        /// Creates the PublicationLogic on the first read and returns that same instance
        /// afterwards; returns null while no factory has been injected.
        /// </summary>
        public PublicationLogic GetPublicationLogicService
        {
            get
            {
                if (_publicationLogic == null && PublicationLogic != null)
                {
                    _publicationLogic = PublicationLogic();
                }
                return _publicationLogic;
            }
        }

        [Dependency]
        public Func<IPublicationBrowserLogic> GetPublicationBrowserService { get; set; }

        /// <summary>
        /// Same lazy pattern: the first read calls the factory, later reads return the stored
        /// service, and the result is null when no factory was injected.
        /// </summary>
        public IPublicationBrowserLogic PublicationBrowserService
        {
            get
            {
                if (_publicationBrowserService == null && GetPublicationBrowserService != null)
                {
                    _publicationBrowserService = GetPublicationBrowserService();
                }
                return _publicationBrowserService;
            }
        }

        /// <summary>
        /// These three factories are called again by NewNode on every use and are not stored. Each
        /// call gives a fresh node object that serves only as a handle for publication-wide
        /// operations.
        /// </summary>
        [Dependency]
        public Func<ISlipNode> GetSlipNodeService { get; set; }

        [Dependency]
        public Func<ITabNode> GetTabNodeService { get; set; }

        [Dependency]
        public Func<INodeCoverPageNode> GetNodeCoverPageNodeService { get; set; }

        #endregion

        /// <summary>
        /// Only the HTTP context accessor goes to BaseNeeSLogic; the services arrive afterwards
        /// through Unity property injection.
        /// </summary>
        public PublicationBrowserLogic(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
        }

        #region Tree

        /// <summary>
        /// The whole tree from the root, each node with its volume and icons.
        /// </summary>
        public async Task<PublicationNodeModel> GetPublicationNodes(long pubId, ViewMode viewMode, bool useCache, CancellationToken cancellationToken)
        {
            // The useCache flag is passed unchanged to PublicationLogic.GetPublication.
            var publication = await OpenPublication(pubId, useCache);
            // Each volume is wrapped once here so ToModel can match nodes to a model by volume ID
            // instead of building one per node. A publication with no volume collection gives an
            // empty list, which is still non-null.
            var volumes = publication.Volumes == null ? new List<VolumeObjectModel>() : publication.Volumes.Values.OfType<IVolume>().Select(v => new VolumeObjectModel(v)).ToList();
            // Because the volume list is non-null, ToModel recurses and returns the whole tree
            // below the root.
            return ToModel(publication.RootNode, volumes, viewMode, cancellationToken);
        }

        public async Task<PublicationNodeModel> RefreshPublicationNode(long pubId, long selectedNodeId, bool useCache, CancellationToken cancellationToken)
        {
            var publication = await OpenPublication(pubId, useCache);
            // A null volume list makes ToModel return just this node with no children, in the
            // default view mode.
            return ToModel(FindNode(publication, selectedNodeId), null, ViewMode.Default, cancellationToken);
        }

        public async Task<PublicationNodeModel> OpenPublicationNode(long pubId, long selectedNodeId, CancellationToken cancellationToken)
        {
            var node = FindNode(await OpenPublication(pubId), selectedNodeId);
            var model = ToModel(node, null, ViewMode.Default, cancellationToken);
            // The client opens the node's document from its rendition.
            model.NodeAttribute = node.Document?.DmsRendition;
            return model;
        }

        public async Task<VolumeObjectModel> GetVolumeInfo(long pubId, long selectedNodeId, CancellationToken cancellationToken)
        {
            var node = FindNode(await OpenPublication(pubId), selectedNodeId);
            // A node with no volume gives null rather than a model.
            return node.Volume == null ? null : new VolumeObjectModel(node.Volume);
        }

        /// <summary>
        /// A template opens as any publication, in the given view.
        /// </summary>
        public async Task<PublicationNodeModel> OpenPubTemplate(long pubId, ViewMode viewMode, CancellationToken cancellationToken)
        {
            // Passes false for useCache, so a template is always opened with cache use off.
            return await GetPublicationNodes(pubId, viewMode, false, cancellationToken);
        }

        #endregion

        #region Structure

        public async Task<bool> PromoteNodes(long pubId, IList<long> nodeIds, CancellationToken cancellationToken)
        {
            var publication = await OpenPublication(pubId);
            // SortedNodes turns the IDs into node objects through FilterPubNodes and sorts them
            // ascending before the framework promotes them. This path does not go through
            // FindNode.
            PublicationBrowserService.PromoteNodes(SortedNodes(publication, nodeIds, true, cancellationToken), publication);
            // True comes back whenever no exception was thrown; the framework call's outcome is
            // not inspected.
            return true;
        }

        public async Task<bool> DemoteNodes(long pubId, IList<long> nodeIds, CancellationToken cancellationToken)
        {
            var publication = await OpenPublication(pubId);
            // Same shape as PromoteNodes: ascending order, and true unless an exception is thrown.
            PublicationBrowserService.DemoteNodes(SortedNodes(publication, nodeIds, true, cancellationToken), publication);
            return true;
        }

        public async Task<bool> MoveUpNodes(long pubId, IList<long> nodeIds, CancellationToken cancellationToken)
        {
            var publication = await OpenPublication(pubId);
            // Ascending order, so the topmost selected node moves first.
            PublicationBrowserService.MoveUpNodes(SortedNodes(publication, nodeIds, true, cancellationToken), publication);
            return true;
        }

        public async Task<bool> MoveDownNodes(long pubId, IList<long> nodeIds, CancellationToken cancellationToken)
        {
            var publication = await OpenPublication(pubId);
            // Moving down starts at the last node, so a run of nodes keeps its order.
            PublicationBrowserService.MoveDownNodes(SortedNodes(publication, nodeIds, false, cancellationToken), publication);
            return true;
        }

        public async Task<bool> MoveTreeNodes(string securityKey, long pubId, long targetNodeId, IList<long> nodeIds, CancellationToken cancellationToken)
        {
            // A non-empty security key opens through the key overload of GetPublication; an empty
            // or null one falls back to the ID-only path.
            var publication = await OpenPublication(securityKey, pubId);
            // Unlike promote and demote, this returns the framework's own result. The target goes
            // through FindNode, so an unknown target ID throws KeyNotFoundException.
            return PublicationBrowserService.MoveTreeNodes(Nodes(publication, nodeIds, cancellationToken), FindNode(publication, targetNodeId), publication);
        }

        public async Task<bool> DeleteNodes(long pubId, ViewMode viewMode, IList<PublicationNodeModel> nodes, CancellationToken cancellationToken)
        {
            var publication = await OpenPublication(pubId);
            // Only the ID of each model is read; the rest of each PublicationNodeModel is ignored.
            return PublicationBrowserService.DeletePubNodes(Nodes(publication, nodes.Select(n => n.ID), cancellationToken));
        }

        /// <summary>
        /// Marks the publication deleted and drops it from the user's cache.
        /// </summary>
        public async Task<bool> DeletePublication(long pubId)
        {
            var publication = await OpenPublication(pubId);
            // The ID is passed to DeletePubication on the publication just opened, and its result
            // is kept so it can be returned after the close.
            var deleted = publication.DeletePubication(pubId);
            // The close runs even when the delete reports false.
            await GetPublicationLogicService.ClosePublication(pubId);
            return deleted;
        }

        /// <summary>
        /// A new outline under the given node (or its sibling); with no node, under the root.
        /// </summary>
        public async Task<PublicationNodeModel> AddOutlineNode(long pubId, ViewMode viewMode, PublicationNodeModel selectedNode, CancellationToken cancellationToken, bool isSibling = false, string titleNode = "New Node")
        {
            var publication = await OpenPublication(pubId);
            // A null selection targets the root; otherwise FindNode throws for an ID that is not
            // in the tree.
            var target = selectedNode == null ? publication.RootNode : FindNode(publication, selectedNode.ID);
            // The third argument is true for "add as child": a child unless isSibling, and always
            // a child when the root is selected. Example: isSibling true on an ordinary node gives
            // false, a sibling; isSibling true with the root selected still gives true.
            var outline = PublicationBrowserService.AddOutline(titleNode, target, !isSibling || target.IsRootNode);
            // Passing null volumes returns the new outline alone, without children.
            return ToModel(outline, null, viewMode, cancellationToken);
        }

        public async Task<PublicationNodeModel> AddPlaceholderNode(long pubId, ViewMode viewMode, PublicationNodeModel selectedNode, CancellationToken cancellationToken, bool isSibling = false, string titleNode = "New Node")
        {
            var publication = await OpenPublication(pubId);
            var target = selectedNode == null ? publication.RootNode : FindNode(publication, selectedNode.ID);
            // Same child-or-sibling rule as AddOutlineNode, but AddPlaceholder takes the title as
            // its last argument.
            var placeholder = PublicationBrowserService.AddPlaceholder(target, !isSibling || target.IsRootNode, titleNode);
            return ToModel(placeholder, null, viewMode, cancellationToken);
        }

        /// <summary>
        /// One document node for each DMS file of the request, in the request's order.
        /// </summary>
        public async Task<IList<PublicationNodeModel>> AddDocumentNode(long pubId, ViewMode viewMode, PublicationNodeModel selectedNode, IList<DmsListViewItemModel> dmsFiles, CancellationToken cancellationToken, bool isSibling = false)
        {
            var publication = await OpenPublication(pubId);
            var target = selectedNode == null ? publication.RootNode : FindNode(publication, selectedNode.ID);
            var added = new List<PublicationNodeModel>();
            // A null file list adds nothing and returns an empty list.
            foreach (var file in dmsFiles ?? new List<DmsListViewItemModel>())
            {
                // Every file is added against the same target. A null content type makes
                // ReadContent use the DMS file's own type.
                var node = PublicationBrowserService.AddDocuments(ReadContent(file.Driver, file.Volume, file.NativeObjectID, null), target, !isSibling || target.IsRootNode);
                added.Add(ToModel(node, null, viewMode, cancellationToken));
            }
            return added;
        }

        public async Task<IDocumentNode> AddDocuments(string securityKey, long pubId, long selectedNodeId, FileInforModel fileInfor, int keyPressState, CancellationToken cancellationToken, bool isSibling = false)
        {
            var publication = await OpenPublication(securityKey, pubId);
            var target = FindNode(publication, selectedNodeId);
            // The key-press state goes straight through to the framework's AddDocuments.
            return PublicationBrowserService.AddDocuments(ReadContent(fileInfor), target, !isSibling || target.IsRootNode, keyPressState);
        }

        public async Task<bool> AddFlatNodeCompound(string securityKey, long pubId, long selectedNodeId, bool isSibling, IList<FileInforModel> fileInfor, CancellationToken cancellationToken)
        {
            var publication = await OpenPublication(securityKey, pubId);
            var target = FindNode(publication, selectedNodeId);
            // ToList reads every file's content before any node is added. A missing object, or one
            // that is not a file, therefore throws before the tree changes.
            var contents = new ArrayList(fileInfor.Select(ReadContent).ToList());
            // The key-press state is taken from the first file only; an empty list gives -1.
            return PublicationBrowserService.AddFlatNodeCompound(contents, target, !isSibling || target.IsRootNode, fileInfor.FirstOrDefault()?.KeyPressState ?? -1);
        }

        /// <summary>
        /// An outline named after the given title (else the file) with the file attached.
        /// </summary>
        public async Task<IOutlineNode> AddOutline(string securityKey, long pubId, long selectedNodeId, bool isSibling, string nodeTitle, FileInforModel fileInfor, CancellationToken cancellationToken)
        {
            var publication = await OpenPublication(securityKey, pubId);
            var target = FindNode(publication, selectedNodeId);
            var content = ReadContent(fileInfor);
            // Example: a null or empty nodeTitle takes the DMS file's name, while "Summary" stays
            // "Summary".
            var title = string.IsNullOrEmpty(nodeTitle) ? content.DmsFile.Name : nodeTitle;
            return PublicationBrowserService.AddOutline(title, target, !isSibling || target.IsRootNode, content.DmsFile, fileInfor.KeyPressState);
        }

        /// <summary>
        /// An outline for a DMS folder; its ID.
        /// </summary>
        public async Task<long> AddOutlineFolder(string securityKey, long pubId, long selectedNodeId, bool isSibling, FolderInforModel folderInfor, CancellationToken cancellationToken)
        {
            var publication = await OpenPublication(securityKey, pubId);
            var target = FindNode(publication, selectedNodeId);
            // The folder is looked up by its native ID when one is given. Otherwise it is found by
            // the path relative to the volume, which OpenVolume derives from FullPath.
            var folder = ReadObject(folderInfor.Driver, folderInfor.Volume, folderInfor.NativeObjectID, folderInfor.FullPath);
            // The request's Name wins and the DMS folder's name is used only when Name is null; an
            // empty string is kept. Only the new outline's ID is returned.
            return PublicationBrowserService.AddOutline(folderInfor.Name ?? folder.Name, target, !isSibling || target.IsRootNode, folder, folderInfor.KeyPressState).ID;
        }

        /// <summary>
        /// The folders and files directly inside a DMS folder.
        /// </summary>
        public async Task<IList<FolderInforModel>> Getchildrenfolder(FolderInforModel folderInfor, CancellationToken cancellationToken)
        {
            // OpenVolume throws UnauthorizedAccessException when the volume cannot be found or
            // logged in to, so the lookup below always works on a logged-in volume.
            var volume = OpenVolume(folderInfor.Driver, folderInfor.Volume, folderInfor.FullPath, out var relativePath);
            using (var repository = ServiceHelper.GetDmsMetaRepository())
            {
                // The object is resolved by native ID or, when there is none, by relative path. A
                // result that is not a folder yields an empty list.
                var folder = repository.VolumeGetDmsObjectFromID(volume, folderInfor.NativeObjectID ?? relativePath) as DmsFolder;
                var children = folder == null ? new List<DmsObject>() : repository.FolderGetChildren(folder) ?? new List<DmsObject>();
                // Task.FromResult only fits the work to the async signature. ToList builds the
                // list inside the using block, before the repository is disposed.
                return await Task.FromResult(children.Select(c => new FolderInforModel
                {
                    Type = c is DmsFolder ? "Folder" : "File",
                    NativeObjectID = c.NativeObjectID,
                    Name = c.Name,
                    Driver = folderInfor.Driver,
                    Volume = folderInfor.Volume,
                    ContentType = (c as DmsFile)?.ContentType
                }).ToList());
            }
        }

        public async Task<bool> CheckUserFileSystemCredentials(FolderInforModel folderInfor)
        {
            // A missing volume or failed login reaches the caller as the
            // UnauthorizedAccessException thrown by OpenVolume.
            var volume = OpenVolume(folderInfor.Driver, folderInfor.Volume, folderInfor.FullPath, out _);
            return await Task.FromResult(volume != null);
        }

        public async Task<string> AttachFile(string securityKey, long pubId, long selectedNodeId, FileInforModel fileInfor, CancellationToken cancellationToken)
        {
            var publication = await OpenPublication(securityKey, pubId);
            // Returns the framework's string result for attaching the file to the node, with the
            // request's key-press state.
            return PublicationBrowserService.AttachFile(ReadContent(fileInfor), FindNode(publication, selectedNodeId), fileInfor.KeyPressState);
        }

        /// <summary>
        /// Attaches the first DMS file of the request to the selected outline or placeholder; the
        /// message names the version bound.
        /// </summary>
        public async Task<ApiResult> AttachDocument(long pubId, PublicationNodeModel selectedNode, IList<DmsListViewItemModel> dmsFiles, CancellationToken cancellationToken)
        {
            var result = new ApiResult();
            var title = NeeSLocalizer["NeeSPlugin.ProductName"].Value;
            // Only the first file is attached; any further files in the list are ignored.
            var file = dmsFiles?.FirstOrDefault();
            // With no file, the publication is not opened and node stays null, so the check below
            // reports the error. selectedNode is read only when a file exists.
            var node = file == null ? null : FindNode(await OpenPublication(pubId), selectedNode.ID);
            // Both the no-file case and a node of any other type return here with Success left at
            // its default.
            if (!(node is IOutlineNode || node is IPlaceholderNode))
            {
                result.Messages.Add(new ErrorMessage().Create(title, "A document is attached to one outline or placeholder node, from one DMS file.", MessageType.Error));
                return result;
            }
            // This call passes no key-press state, unlike AttachFile, and the content type comes
            // from the DMS file itself.
            var bindVersion = PublicationBrowserService.AttachFile(ReadContent(file.Driver, file.Volume, file.NativeObjectID, null), node);
            result.Success = true;
            // The bound version returned by the framework goes into the message, for example
            // "report.docx attached (version 3).".
            result.Messages.Add(new ErrorMessage().Create(title, $"{file.Name} attached (version {bindVersion}).", MessageType.Success));
            return result;
        }

        /// <summary>
        /// Detaches the document of an outline, which keeps its place in the tree.
        /// </summary>
        public async Task<bool> DeAttachedDocument(long pubId, long selectedNodeId, CancellationToken cancellationToken)
        {
            var outline = FindNode(await OpenPublication(pubId), selectedNodeId) as IOutlineNode;
            // An unknown ID throws in FindNode. A node that is not an outline, or has no
            // attachment, returns false without any change.
            if (outline == null || !outline.HasAttachment)
            {
                return false;
            }
            // Detaching changes the node object; UpdateDb follows so the change is written as
            // well, as OmitFromTable does after each change.
            outline.DetachDocument();
            outline.UpdateDb(false);
            return true;
        }

        /// <summary>
        /// Turns a placeholder back into the document it was made from.
        /// </summary>
        public async Task<bool> ReAttachDocument(long pubId, long selectedNodeId, CancellationToken cancellationToken)
        {
            var placeholder = FindNode(await OpenPublication(pubId), selectedNodeId) as IPlaceholderNode;
            // A node that is not a placeholder gives false; otherwise the result is whether
            // Reattach returned an object.
            return placeholder?.Reattach() != null;
        }

        public async Task<long> TransformToPlaceholder(string securityKey, long pubId, long selectedNodeId, CancellationToken cancellationToken)
        {
            // Any other node type throws InvalidOperationException instead of returning a value.
            var document = FindNode(await OpenPublication(securityKey, pubId), selectedNodeId) as IDocumentNode ?? throw new InvalidOperationException("Only a document node becomes a placeholder.");
            // Returns the ID of the placeholder node that TransformToPlaceholder produces.
            return document.TransformToPlaceholder().ID;
        }

        #endregion

        #region Tabs, slip sheets and node covers

        public async Task<bool> InsertIndividualTabNode(long pubId, ViewMode viewMode, PublicationNodeModel selectedNode, CancellationToken cancellationToken, string titleNode)
        {
            // selectedNode must be non-null; its ID is resolved with FindNode.
            var node = FindNode(await OpenPublication(pubId), selectedNode.ID);
            // NewNode gives a fresh tab node bound to the selected node's publication, and
            // CreateTabNode places the tab at the selected node. Success means a non-null result.
            return NewNode(GetTabNodeService, node).CreateTabNode(node, titleNode) != null;
        }

        public async Task<bool> InsertIndividualSlipNode(long pubId, ViewMode viewMode, PublicationNodeModel selectedNode, CancellationToken cancellationToken, string titleNode)
        {
            var node = FindNode(await OpenPublication(pubId), selectedNode.ID);
            // Same as the tab insert, with a null third argument passed to CreateSlipNode.
            return NewNode(GetSlipNodeService, node).CreateSlipNode(node, titleNode, null) != null;
        }

        public async Task<bool> InsertMultipleSlipNode(long pubId, int level, string color, string title)
        {
            var publication = await OpenPublication(pubId);
            // The root only provides the publication to the handle. CreateSlipNodes works across
            // the whole publication at the given level, with the given title and colour.
            return NewNode(GetSlipNodeService, publication.RootNode).CreateSlipNodes(publication, level, title, color);
        }

        public async Task<bool> DeleteMultiSlipNode(long pubId, int level)
        {
            var publication = await OpenPublication(pubId);
            // Returns true once DeleteSlipNodes returns; no result from it is checked.
            NewNode(GetSlipNodeService, publication.RootNode).DeleteSlipNodes(publication, level);
            return true;
        }

        public async Task<bool> InsertMultipleTabs(long pubId, int level, string label)
        {
            var publication = await OpenPublication(pubId);
            // Creates tabs at one level across the whole publication; returns true unless an
            // exception is thrown.
            NewNode(GetTabNodeService, publication.RootNode).CreateTabNodes(publication, level, label);
            return true;
        }

        public async Task<bool> InsertTabsForDocuments(long pubId, ViewMode viewMode, PublicationNodeModel selectedNode, string levels, bool isIncludeAllChildLevels, CancellationToken cancellationToken)
        {
            // Only an outline can take tabs for its documents; any other node type throws
            // InvalidOperationException.
            var section = FindNode(await OpenPublication(pubId), selectedNode.ID) as IOutlineNode ?? throw new InvalidOperationException("Tabs for documents need an outline node.");
            // Levels turns, for example, "1, 2" into an ArrayList holding the ints 1 and 2.
            // isIncludeAllChildLevels is passed through unchanged.
            NewNode(GetTabNodeService, section).CreateTabNodes(section, Levels(levels), isIncludeAllChildLevels);
            return true;
        }

        /// <summary>
        /// Deletes the tabs of each level of the comma separated list.
        /// </summary>
        public async Task<bool> DeleteMultipleTabs(long pubId, string levels, CancellationToken cancellationToken)
        {
            var publication = await OpenPublication(pubId);
            var tabNode = NewNode(GetTabNodeService, publication.RootNode);
            // The foreach casts each ArrayList element to int, which holds because Levels stores
            // ints. Example: "2,3" deletes level 2, then level 3. A null or empty string deletes
            // nothing and still returns true.
            foreach (int level in Levels(levels))
            {
                tabNode.DeleteTabNodes(publication, level);
            }
            return true;
        }

        public async Task<bool> InsertNodeCoverNode(long pubId, ViewMode viewMode, PublicationNodeModel selectedNode, CancellationToken cancellationToken)
        {
            var node = FindNode(await OpenPublication(pubId), selectedNode.ID);
            // Inserts a cover for the one selected node; success is a non-null result from the
            // framework.
            return PublicationBrowserService.InsertNodeCoverNode(node) != null;
        }

        public async Task<object> InsertMultipleNodeCoverNode(MultipleNodeCoverModel model, CancellationToken cancellationToken)
        {
            var publication = await OpenPublication(model.PubId);
            // A NodeId of 0 targets the root; any other ID goes through FindNode and throws if
            // absent. The framework's result is returned as an untyped object.
            return PublicationBrowserService.InsertMultipleNodeCoverNode(model.NodeId == 0 ? publication.RootNode : FindNode(publication, model.NodeId), model);
        }

        public async Task<bool> DeleteMultiNodeCoverNode(long pubId, string levels, CancellationToken cancellationToken)
        {
            var publication = await OpenPublication(pubId);
            // All levels from the comma-separated list are passed in a single call, unlike
            // DeleteMultipleTabs, which loops over them.
            NewNode(GetNodeCoverPageNodeService, publication.RootNode).DeleteDocuments(publication, Levels(levels));
            return true;
        }

        #endregion

        #region Volumes

        public async Task<bool> MoveToNextVol(long pubId, ViewMode viewMode, IList<long> nodeIds, CancellationToken cancellationToken)
        {
            var publication = await OpenPublication(pubId);
            // The view mode is passed to the framework together with the resolved nodes.
            return PublicationBrowserService.MoveToNextVol(publication, Nodes(publication, nodeIds, cancellationToken), viewMode);
        }

        public async Task<bool> MoveToPrevVol(long pubId, ViewMode viewMode, IList<long> nodeIds, CancellationToken cancellationToken)
        {
            var publication = await OpenPublication(pubId);
            return PublicationBrowserService.MoveToPrevVol(publication, Nodes(publication, nodeIds, cancellationToken), viewMode);
        }

        public async Task<bool> MergeVolumes(long pubId, long selectedNodeId, CancellationToken cancellationToken)
        {
            var publication = await OpenPublication(pubId);
            // The selected node goes through FindNode; the merge result comes from the framework.
            return PublicationBrowserService.MergeVolumes(publication, FindNode(publication, selectedNodeId));
        }

        /// <summary>
        /// Closes the gaps in the volume numbering.
        /// </summary>
        public async Task<bool> CompressVolume(string securityKey, long pubId)
        {
            var publication = await OpenPublication(securityKey, pubId);
            (publication.Volumes as VolumeCollection)?.Compress();
            return true;
        }

        #endregion

        #region Documents

        public async Task<IList<string>> CheckMissingVersions(long pubId)
        {
            // Returns the framework's list of messages for the opened publication.
            return PublicationBrowserService.CheckMissingVersions(await OpenPublication(pubId));
        }

        public async Task<bool> IsContentTypeDisAllowed(string contentType)
        {
            // The check is synchronous; Task.FromResult only wraps the result.
            return await Task.FromResult(PublicationBrowserService.IsContentTypeDisAllowed(contentType));
        }

        public async Task<IList<string>> GetVolumeDosExt2ContentType(FileInforModel fileInfor)
        {
            // No full path is given, so the volume is opened by driver and volume name. A failed
            // login throws.
            return await Task.FromResult(PublicationBrowserService.GetVolumeDosExt2ContentType(OpenVolume(fileInfor.Driver, fileInfor.Volume, null, out _)));
        }

        /// <summary>
        /// Queues a PDF rendition for each given node (with its documents below when allDocuments).
        /// </summary>
        public async Task<bool> QueuePdfRendition(long pubId, IList<PublicationNodeModel> nodes, bool skipIfPdfRenditionExists, bool allDocuments, string cluster, CancellationToken cancellationToken)
        {
            var publication = await OpenPublication(pubId);
            // Each node is submitted separately, with the same flags and cluster for all of them.
            foreach (var node in Nodes(publication, nodes.Select(n => n.ID), cancellationToken))
            {
                PublicationBrowserService.SubmitForPdfRendition(node, skipIfPdfRenditionExists, allDocuments, cluster);
            }
            return true;
        }

        /// <summary>
        /// Sets the omit-from-table flag of each node to the opposite of the first one's.
        /// </summary>
        public async Task<bool> OmitFromTable(long pubId, ViewMode viewMode, IList<long> nodeIds, CancellationToken cancellationToken)
        {
            var nodes = Nodes(await OpenPublication(pubId), nodeIds, cancellationToken);
            // Example: if the first node is not omitted, every node becomes omitted; if it is,
            // every node is included. An empty list gives false and writes nothing.
            var omit = nodes.Count > 0 && !nodes[0].OmitFromTable;
            foreach (var node in nodes)
            {
                node.OmitFromTable = omit;
                // Each node is written to the database on its own.
                node.UpdateDb(false);
            }
            return nodes.Count > 0;
        }

        /// <summary>
        /// Checks each document of the publication for a newer DMS version; the nodes found get the
        /// new-version indicator on the next tree load.
        /// </summary>
        public async Task<IList<long>> CheckNewVersionForAllDocuments(string connectionId, long pubId, CancellationToken cancellationToken)
        {
            var publication = await OpenPublication(pubId);
            var browser = PublicationBrowserService;
            // The set belongs to the browser service shared by this instance's calls. Clearing it
            // first drops earlier results, so ToModel marks only what this run finds.
            browser.NodesWithNewVersionOrRenditionIndicator.Clear();
            // AllNodes visits every descendant of the root but not the root itself. Only nodes
            // whose document has a rendition are checked.
            foreach (var node in AllNodes(publication.RootNode).Where(n => n.Document?.DmsRendition != null))
            {
                // Cancellation ends the scan without throwing and returns the nodes found so far.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                if (node.Document.CheckNewerVersionAvailable())
                {
                    browser.NodesWithNewVersionOrRenditionIndicator.Add(node.ID);
                }
            }
            return browser.NodesWithNewVersionOrRenditionIndicator;
        }

        /// <summary>
        /// The ID of the node that holds the given rendition; the given key when none does.
        /// </summary>
        public async Task<long> GetDocumentLeafNodeKey(long pubId, string dms, string volume, string initialId, string version, string contentType, long leafNodeKey, CancellationToken cancellationToken)
        {
            var publication = await OpenPublication(pubId);
            // The search starts at the root's children, using the given DMS identity. When nothing
            // matches, the caller's leafNodeKey comes back unchanged.
            return PublicationBrowserService.FindPubNode(publication.RootNode.ChildNodes, dms, volume, initialId, version, contentType, cancellationToken)?.ID ?? leafNodeKey;
        }

        /// <summary>
        /// A node may take an external link when it holds a document (writable: not in a locked or
        /// grouped volume); a multiple selection takes outlines too.
        /// </summary>
        public async Task<bool> IsValidForExternalLinkSelection(long pubId, long selectedNodeId, bool writable, bool multiSelect, TypeFilter typeFilter, CancellationToken cancellationToken)
        {
            var node = FindNode(await OpenPublication(pubId), selectedNodeId);
            // A read-only request skips this check, and so does a node with no volume.
            if (writable && node.Volume != null && node.Volume.IsLockedOrGroupedFromDB)
            {
                return false;
            }
            // Example: an outline without a document passes only when multiSelect is true; any
            // node with a document passes.
            return node.Document != null || (multiSelect && node is IOutlineNode);
        }

        public async Task<object> GetDmsInfFromSharePoint(string txtUrl, string driverName)
        {
            return await Task.FromResult(PublicationBrowserService.GetDmsInfFromSharePoint(txtUrl, driverName));
        }

        /// <summary>
        /// Checks the edited local copy back in as the same version of the DMS file it came from.
        /// </summary>
        public async Task<bool> UploadFileStreamToWordDocument(DmsInfo dmsInfo, CancellationToken cancellationToken)
        {
            // The DMS file is found by its initial ID; an empty or null content type falls back to
            // the file's own type.
            var content = ReadContent(dmsInfo.Dms, dmsInfo.Volume, dmsInfo.InitialId, dmsInfo.ContentType);
            using (var repository = ServiceHelper.GetDmsMetaRepository())
            {
                // The local path is used; FilePath is the fallback only when LocalFilePath is
                // null. The repository is disposed after the check-in.
                repository.FileCheckInWithPath(content.DmsFile, dmsInfo.LocalFilePath ?? dmsInfo.FilePath, content.ContentType, NextVersion.Same);
            }
            return await Task.FromResult(true);
        }

        /// <summary>
        /// The DMS file and the target node the IXP3 insert worker needs.
        /// </summary>
        public async Task<PubNodeInforModel> GetPubNodeInformation(string securityKey, long pubId, long selectedNodeId, FileInforModel fileInfor, bool addAsChild, CancellationToken cancellationToken)
        {
            var node = FindNode(await OpenPublication(securityKey, pubId), selectedNodeId);
            // IsNodeChild follows the same rule as the add methods: a child when asked, and always
            // a child when the root is the target.
            return new PubNodeInforModel { DmsFile = ReadContent(fileInfor).DmsFile, PubNode = node, IsNodeChild = addAsChild || node.IsRootNode };
        }

        #endregion

        #region Helpers

        private async Task<IPublication> OpenPublication(long pubId, bool useCache = true)
        {
            // A null publication becomes KeyNotFoundException, so callers never get null from this
            // helper.
            return await GetPublicationLogicService.GetPublication(pubId, useCache) ?? throw new KeyNotFoundException($"Publication {pubId} cannot be opened.");
        }

        private async Task<IPublication> OpenPublication(string securityKey, long pubId)
        {
            // A null or empty key falls back to the ID-only overload with cache use on. Otherwise
            // the key overload is called with true, and a null result throws the same
            // KeyNotFoundException.
            return string.IsNullOrEmpty(securityKey)
                ? await OpenPublication(pubId)
                : await GetPublicationLogicService.GetPublication(securityKey, pubId, true) ?? throw new KeyNotFoundException($"Publication {pubId} cannot be opened.");
        }

        private static IPubNode FindNode(IPublication publication, long nodeId)
        {
            // The root is matched first, so its own ID resolves to it. Any other ID is searched
            // below the root, and an ID that is not found throws KeyNotFoundException naming the
            // node and the publication.
            return publication.RootNode.ID == nodeId ? publication.RootNode : publication.RootNode.GetNodeByID(nodeId) ?? throw new KeyNotFoundException($"Node {nodeId} is not in publication {publication.ID}.");
        }

        private IList<IPubNode> Nodes(IPublication publication, IEnumerable<long> nodeIds, CancellationToken cancellationToken)
        {
            // The IDs are copied to an array and matched against the tree starting at the root's
            // children, so the root itself is never a candidate.
            return PublicationBrowserService.FilterPubNodes(publication.RootNode.ChildNodes, nodeIds.ToArray(), cancellationToken);
        }

        private IList<IPubNode> SortedNodes(IPublication publication, IEnumerable<long> nodeIds, bool ascending, CancellationToken cancellationToken)
        {
            // The second argument is always true here; only the direction changes. Promote, demote
            // and move up sort ascending, and move down sorts descending.
            return PublicationBrowserService.SortPublicationNodes(Nodes(publication, nodeIds, cancellationToken), true, ascending);
        }

        private static IEnumerable<IPubNode> AllNodes(IPubNode node)
        {
            // Walks depth-first, yielding each node before its descendants. A node with null
            // children ends its branch, and the node passed in is not included.
            return node.ChildNodes == null ? Enumerable.Empty<IPubNode>() : node.ChildNodes.Values.OfType<IPubNode>().SelectMany(c => new[] { c }.Concat(AllNodes(c)));
        }

        /// <summary>
        /// A node object of the publication of the given node, to call its publication-wide
        /// operations on.
        /// </summary>
        private static T NewNode<T>(Func<T> create, IPubNode of) where T : IPubNode
        {
            // The factory's object has no publication of its own. Setting it from the given node
            // is what makes the publication-wide calls act on this tree.
            var node = create();
            node.Publication = of.Publication;
            return node;
        }

        private static ArrayList Levels(string levels)
        {
            // Example: " 1, ,3" splits to "1" and "3", with empty entries dropped and spaces
            // trimmed, giving [1, 3]. Null gives an empty list, and a non-number throws
            // FormatException from int.Parse.
            return new ArrayList((levels ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(int.Parse).ToList());
        }

        private PublicationNodeModel ToModel(IPubNode node, List<VolumeObjectModel> volumes, ViewMode viewMode, CancellationToken cancellationToken)
        {
            // The node's volume model is matched by ID; null volumes, or no match, leave it null.
            var volume = volumes?.FirstOrDefault(v => v.ID == node.Volume?.ID);
            var model = new PublicationNodeModel(node, volume, viewMode);
            // The root has no volume, which the icons read; it keeps none.
            if (!node.IsRootNode)
                model.Icons = model.GenerateIcons(PublicationBrowserService as FrameworkBrowserLogic, node, viewMode);
            // The flag comes from the set that CheckNewVersionForAllDocuments fills, so it stays
            // false until such a check has run on this instance.
            model.ShowIndicatorForNewVersion = PublicationBrowserService.NodesWithNewVersionOrRenditionIndicator.Contains(node.ID);
            // Children are built only when a volume list is given. Calls that pass null therefore
            // return a single node. Cancellation stops any further descent but keeps the models
            // already built.
            if (volumes != null && node.ChildNodes != null && !cancellationToken.IsCancellationRequested)
            {
                model.Nodes = node.ChildNodes.Values.OfType<IPubNode>().Select(c => ToModel(c, volumes, viewMode, cancellationToken)).ToList();
            }
            return model;
        }

        private DmsContent ReadContent(FileInforModel fileInfor)
        {
            // This path reads ObjectID, while the DMS list-view callers pass NativeObjectID.
            return ReadContent(fileInfor.Driver, fileInfor.Volume, fileInfor.ObjectID, fileInfor.ContentType);
        }

        private DmsContent ReadContent(string driver, string volume, string objectId, string contentType)
        {
            // A folder, or any other object that is not a DmsFile, throws FileNotFoundException.
            var dmsFile = ReadObject(driver, volume, objectId, null) as DmsFile ?? throw new FileNotFoundException($"The DMS object {objectId} is not a file.");
            // Example: a null or empty contentType takes the file's own type, while
            // "application/pdf" overrides it.
            return new DmsContent(dmsFile, string.IsNullOrEmpty(contentType) ? dmsFile.ContentType : contentType);
        }

        private DmsObject ReadObject(string driver, string volume, string objectId, string fullPath)
        {
            var dmsVolume = OpenVolume(driver, volume, fullPath, out var relativePath);
            // The repository lives only for this lookup and is disposed before the object is
            // returned.
            using (var repository = ServiceHelper.GetDmsMetaRepository())
            {
                // A null objectId falls back to the relative path from OpenVolume, which stays
                // null when no full path was given.
                return repository.VolumeGetDmsObjectFromID(dmsVolume, objectId ?? relativePath) ?? throw new FileNotFoundException($"The DMS object {objectId ?? fullPath} is not found.");
            }
        }

        /// <summary>
        /// The DMS volume, by driver and name or by a full path in it, logged in.
        /// </summary>
        private DmsVolume OpenVolume(string driver, string volume, string fullPath, out string relativePath)
        {
            var dmsManager = ServiceHelper.DmsManager;
            relativePath = null;
            // Without a full path, the volume is found by the driver's endpoint and the volume
            // name. With one, alternate separators are changed to the primary separator first, and
            // the path gives both the volume and the relative path.
            var dmsVolume = string.IsNullOrEmpty(fullPath)
                ? dmsManager.GetVolume(dmsManager.GetDriverServiceEndpoint(driver), volume)
                : dmsManager.GetDmsVolumeFromFullPath(fullPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar), out relativePath);
            // A missing volume and a failed login both throw, so callers get either a logged-in
            // volume or an exception.
            if (dmsVolume == null || !dmsManager.LoginProcedure(dmsVolume, fullPath))
            {
                throw new UnauthorizedAccessException($"The DMS volume {volume ?? fullPath} cannot be opened.");
            }
            return dmsVolume;
        }

        #endregion

        public override void Dispose()
        {
            // Only PublicationLogic is disposed. The browser service reference is just dropped,
            // and a later property read would create new instances from the factories.
            base.Dispose();
            _publicationLogic?.Dispose();
            _publicationLogic = null;
            _publicationBrowserService = null;
        }
    }
}
