using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Logic.Objects;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Pub.Framework.Interface
{
    /// <summary>
    /// Provides publication browser logic functionality.
    /// </summary>
    public interface IPublicationBrowserLogic
    {
        /// <summary>
        /// Gets the nodes with new version or new rendition indicator.
        /// </summary>
        IList<long> NodesWithNewVersionOrRenditionIndicator { get; }

        /// <summary>
        /// Logic service.
        /// </summary>
        IServiceHelper ServiceHelper { get; }

        /// <summary>
        /// Controller service.
        /// </summary>
        IPublicationController PublicationController { get; }

        /// <summary>
        /// Publication Factory service.
        /// </summary>
        IPublicationFactory PublicationFactoryService { get; }

        /// <summary>
        /// DMS Rendition service.
        /// </summary>
        IDmsRendition DmsRenditionService { get; }

        /// <summary>
        /// Pub Node Help service.
        /// </summary>
        IPubNodeHelper PubNodeHelperService { get; }

        /// <summary>
        /// Config service.
        /// </summary>
        IConfig ConfigService { get; }

        /// <summary>
        /// Attribute Mapping Utilities service.
        /// </summary>
        IAttributeMappingUtilities AttributeMappingUtilitiesService { get; }

        /// <summary>
        /// GetDocumentNode service.
        /// </summary>
        Func<IDocumentNode> GetDocumentNodeService { get; set; }

        /// <summary>
        /// GetOutlineNode service.
        /// </summary>
        Func<IOutlineNode> GetOutlineNodeService { get; set; }

        /// <summary>
        /// GetVolume service.
        /// </summary>
        Func<IVolume> GetVolumeService { get; set; }

        /// <summary>
        /// GetDocument service.
        /// </summary>
        Func<IDocument> GetDocumentService { get; set; }

        /// <summary>
        /// GetPlaceholderNode service.
        /// </summary>
        Func<IPlaceholderNode> GetPlaceholderNodeService { get; set; }

        /// <summary>
        /// Creates system utilities.
        /// </summary>
        Func<IFileSystemUtilities> CreateFileSystemUtilities { get; set; }

        /// <summary>
        /// Creates DMS helper utilities.
        /// </summary>
        Func<IDmsHelperUtilities> CreateDmsHelperUtilities { get; set; }

        /// <summary>
        /// Gets the preference settings.
        /// </summary>
        Func<IPreferenceSettings> GetPreferenceSettingsService { get; set; }

        /// <summary>
        /// Creates Leaf object.
        /// </summary>
        Func<ILeafObject> GetLeafObjectService { get; set; }

        /// <summary>
        /// Gets the publication factory singleton.
        /// </summary>
        Func<IPublicationFactorySingleton> GetPublicationFactorySingleton { get; set; }

        /// <summary>
        /// Gets the publication object.
        /// </summary>
        Func<IPublication> GetPublicationService { get; set; }

        /// <summary>
        /// Gets the publication object.
        /// </summary>
        IPublication PublicationService { get; }

        /// <summary>
        /// Method to get the ArrayList of nodes that are inside all the volumes included in the
        /// selected Volume.  The selected Volume is either a normal volume, or a Range Volume.
        /// It will be a normal volume if all the children (regardless of nesting levels)
        /// are the same version and Phase.  Otherwise, it's a Range volume.
        /// </summary>
        /// <param name="pubDataObject">The selected IPubDataObject.</param>
        /// <returns>ArrayList of nodes inside the volume.</returns>
        ArrayList GetSourceNodes(IPubDataObject pubDataObject);

        /// <summary>
        /// Creates error message based on the PDFs that could not be added.
        /// </summary>
        /// <param name="pdfsNotAdded">PDFsNotAdded ArrayList.</param>
        /// <returns>Error message.</returns>
        string CreateInvalidPDFErrorMessage(ArrayList pdfsNotAdded);

        /// <summary>
        /// Checks for disallowed content type.
        /// </summary>
        /// <param name="conType">Content Type.</param>
        /// <returns>True or false.</returns>
        bool IsContentTypeDisAllowed(string conType);

        /// <summary>
        /// Method to check if Attribute Mapping feature available and enabled.
        /// </summary>
        /// <returns>True if enabled.</returns>
        bool IsAttributMappingEnabled();

        /// <summary>
        /// Method to promote the selected nodes.
        /// </summary>
        /// <param name="selectedSorted">Sorted List of selected nodes.</param>
        void PromoteNodes(IList<IPubNode> selectedSorted, IPublication publication);

        /// <summary>
        /// Method to demote selected nodes.
        /// </summary>
        /// <param name="selectedSorted">SortedList of selected nodes.</param>
        void DemoteNodes(IList<IPubNode> selectedSorted, IPublication publication);

        /// <summary>
        /// Method to move up the selected nodes.
        /// </summary>
        /// <param name="selectedSorted">SortedList of selected nodes.</param>
        void MoveUpNodes(IList<IPubNode> selectedSorted, IPublication publication);

        /// <summary>
        /// Method to move down the selected nodes.
        /// </summary>
        /// <param name="selectedSorted">SortedList of selected nodes.</param>
        void MoveDownNodes(IList<IPubNode> selectedSorted, IPublication publication);

        /// <summary>
        /// Method to delete the selected nodes.
        /// </summary>
        /// <param name="nodes">The SortedList of selected nodes.</param>
        /// <returns>True if succeeded; false otherwise.</returns>
        bool DeletePubNodes(IList<IPubNode> nodes);

        /// <summary>
        /// Method to add placeholder node and returns the created node.
        /// </summary>
        /// <param name="targetNode">Target node.</param>
        /// <param name="addAsChild">Add as child.</param>
        /// <param name="titleNode">Node title.</param>
        /// <returns>Created IPlaceholderNode instance.</returns>
        IPlaceholderNode AddPlaceholder(IPubNode targetNode, bool addAsChild, string titleNode = "New Node");

        /// <summary>
        /// Create a new UUDocument instance based on the given content.
        /// If volume is null, computes volume names based on the pubnode.
        /// </summary>
        /// <param name="sourceContent">Source content.</param>
        /// <param name="volume">A volume.</param>
        /// <param name="publication">The publication</param>
        /// <returns>Created IDocument instance.</returns>
        IDocument CreateDocumentObject(DmsContent sourceContent, IVolume volume, IPublication publication);

        /// <summary>
        /// Method to attach file and create masterdocument props.
        /// </summary>
        /// <param name="sourceContent">Source content..</param>
        /// <param name="targetTreeNode">Target node.</param>
        /// <param name="keyPressState">Tree ctrl key state.</param>
        /// <returns>The message.</returns>
        string AttachFile(DmsContent sourceContent, IPubNode targetTreeNode, int keyPressState = -1);

        /// <summary>
        /// Method to add an outline. The Document Node only exists if an object is dragged/dropped
        /// and added this way; otherwise, this method is used to simply add outlines (Outline Wizard).
        /// </summary>
        /// <param name="folderName">The name of the folder</param>
        /// <param name="targetNode">node that will be the parent of the new node</param>
        /// <param name="addAsChild">Indicates whether or not to add node as child</param>
        /// <returns>The created Document Node.</returns>
        IOutlineNode AddOutline(string folderName, IPubNode targetNode, bool addAsChild);

        /// <summary>
        /// Method to insert node cover node.
        /// </summary>
        /// <param name="targetNode">node that will be the parent of the new node</param>
        /// <returns>NodeCoverPageNode object, return null if connot find node cover page.</returns>
        INodeCoverPageNode InsertNodeCoverNode(IPubNode targetNode);

        /// <summary>
        /// Method to insert multiple node cover node.
        /// </summary>
        /// <param name="selectedNode">The target node that will be the parent of the new node</param>
        /// <param name="inputModel">The model that contains the newly created node cover information</param>
        object InsertMultipleNodeCoverNode(IPubNode selectedNode, MultipleNodeCoverModel inputModel);

        /// <summary>
        /// Sort IPublicationNodes Collection.
        /// </summary>
        /// <param name="nodesToSort">The publication nodes to sort.</param>
        /// <param name="levelAscending">True to sort the list by levels ascending; false to sort descending.</param>
        /// <param name="sortAscending">True to sort the resulting lists ascending; false to sort resulting lists descending.</param>
        IList<IPubNode> SortPublicationNodes(IList<IPubNode> nodesToSort, bool levelAscending, bool sortAscending);

        /// <summary>
        /// Method to filter the nodes.
        /// </summary>
        /// <param name="nodes">Sorted list of nodes.</param>
        /// <param name="ids">Ids to filter.</param>
        /// <returns>IList nodes.</returns>
        IList<IPubNode> FilterPubNodes(SortedList nodes, long[] ids, CancellationToken cancellationToken);

        /// <summary>
        /// Method to find pub node.
        /// </summary>
        /// <param name="nodes">Sorted list of pub nodes.</param>
        /// <param name="dms">DMS</param>
        /// <param name="volume">volume</param>
        /// <param name="initialId">id version</param>
        /// <param name="version">version</param>
        /// <param name="contentType">content type.</param>
        /// <param name="cancellationToken">Cancellation token to cancel the operation</param>
        /// <returns>found node.</returns>
        IPubNode FindPubNode(SortedList nodes, string dms, string volume, string initialId, string version,
            string contentType, CancellationToken cancellationToken);

        /// <summary>
        /// Method to check if same node
        /// </summary>
        /// <param name="sourceNode">source node.</param>
        /// <param name="dms">DMS.</param>
        /// <param name="volume">volume</param>
        /// <param name="initialId">id</param>
        /// <param name="version">version</param>
        /// <param name="contentType">content type</param>
        /// <returns>true if matched; otherwise, false.</returns>
        bool CheckSameNode(IPubNode sourceNode, string dms, string volume, string initialId, string version, string contentType);

        /// <summary>
        /// Check the missing version.
        /// </summary>
        /// <param name="pub">publication for check the missing version.</param>
        /// <returns>node id(s) separated by commas.</returns>
        IList<string> CheckMissingVersions(IPublication pub);

        /// <summary>
        /// Method to submit a document node for pdf rendition.
        /// </summary>
        /// <param name="pubNode">The document node</param>
        /// <param name="skipIfRenditionExists">Flag to skip if pdf rendition already exists.</param>
        /// <param name="allDocuments">True to retrieve all documents; false otherwise.</param>
        /// <param name="cluster">The cluster to queue on.</param>
        void SubmitForPdfRendition(IPubNode pubNode, bool skipIfRenditionExists, bool allDocuments, string cluster);

        /// <summary>
        /// Method to get the document icon.
        /// </summary>
        /// <param name="driverName">The driver name.</param>
        /// <returns>The icon.</returns>
        System.Drawing.Image GetDocumentIcon(string driverName);

        /// <summary>
        /// Method to add documents to node.
        /// </summary>
        /// <param name="sourceContent">Dms content.</param>
        /// <param name="targetNode">Target node.</param>
        /// <param name="addAsChild">Flag adding as child node.</param>
        /// <param name="keyPressState"> represent keyboard input state</param>
        /// <returns>Created node.</returns>
        IDocumentNode AddDocuments(DmsContent sourceContent, IPubNode targetNode, bool addAsChild, int keyPressState = -1);

        /// <summary>
        /// Gets dos extension to content type mapping for a particular volume.
        /// </summary>
        /// <param name="volume"> dms volume</param>
        /// <returns>list of content types for dos extensions</returns>
        IList<string> GetVolumeDosExt2ContentType(DmsVolume volume);

        /// <summary>
        /// Method to add compound to flat node view level
        /// </summary>
        /// <param name="alContents">Collection of contents get from dms to add to flat view</param>
        /// <param name="parentNode">Parent node to add new nodes to</param>
        /// <returns>True if added new documents to flat node view;else false.</returns>
        bool AddFlatNodeCompound(ArrayList alContents, IPubNode parentNode, bool addAsChild, int keyPressState = -1);

        /// <summary>
        /// Method to add an outline.
        /// </summary>
        /// <param name="folderName">The name of the folder</param>
        /// <param name="targetNode">node that will be the parent of the new node</param>
        /// <param name="addAsChild">Indicates whether or not to add node as child</param>
        /// <param name="dmsObject">The dms object used for attribute mapping when enabled</param>
        /// <returns>The created Document Node.</returns>
        IOutlineNode AddOutline(string folderName, IPubNode targetNode, bool addAsChild, DmsObject dmsObject, int keyPressState = -1);

        /// <summary>
        /// Moves a tree node to a new parent.
        /// </summary>
        /// <param name="sourceTreeNode">The selected child node to move.</param>
        /// <param name="targetNode">The selected target node for source tree node to be a child of.</param>
        void MoveTreeNode(IPubNode sourceTreeNode, IPubNode targetNode);

        /// <summary>
        /// Move selected tree nodes to a new parent.
        /// </summary>
        /// <param name="alSourceTreeNodes">Collection of nodes to be moved.</param>
        /// <param name="targetNode">Target node to attach to.</param>
        /// <param name="publication">Publication to add trail.</param>
        /// <returns>Successful or not</returns>
        bool MoveTreeNodes(IList<IPubNode> alSourceTreeNodes, IPubNode targetNode, IPublication publication);

        /// <summary>
        /// Method to trail a node move.
        /// </summary>
        /// <param name="sourceNode">Source node.</param>
        /// <param name="objectKey">Object key.</param>
        /// <param name="sourceParenText">Source parent text.</param>
        /// <param name="targetNodeText">Target node text.</param>
        void TrailNodeMoved(IPubNode sourceNode, long objectKey, string sourceParenText, string targetNodeText);

        /// <summary>
        /// Method to trail the node order change.
        /// </summary>
        /// <param name="sourceNode">The source node.</param>
        void TrailOrderChanged(IPubNode sourceNode);

        /// <summary>
        /// Move a node or multiple nodes to the volume below.
        /// </summary>
        /// <param name="publication">The current publication.</param>
        /// <param name="selectedNodes">The selected nodes.</param>
        /// <param name="viewMode">The current view mode.</param>
        /// <returns>Returns true if the move was done.</returns>
        bool MoveToNextVol(IPublication publication, IList<IPubNode> selectedNodes, ViewMode viewMode);

        /// <summary>
        /// Move a node or multiple nodes to the volume above.
        /// </summary>
        /// <param name="publication">The current publication.</param>
        /// <param name="selectedNodes">The selected nodes.</param>
        /// <param name="viewMode">The current view mode</param>
        /// <returns>Returns true if the move was done.</returns>
        bool MoveToPrevVol(IPublication publication, IList<IPubNode> selectedNodes, ViewMode viewMode);

        /// <summary>
        /// Method to merge volumes.
        /// </summary>
        /// <returns>The success or not.</returns>
        bool MergeVolumes(IPublication publication, IPubNode selectedNode);

        /// <summary>
        /// Method to merge two or more nodes of the same volume.
        /// </summary>
        /// <returns>The success or failure.</returns>
        bool MergeNodes(IPubNode publicationNode);

        /// <summary>
        /// Method to cancel merge.
        /// </summary>
        /// <param name="selectedPublicationNode">Selected node.</param>
        /// <returns>True if succeeded; false otherwise.</returns>
        bool CancelMerge(IPubNode selectedPublicationNode);

        /// <summary>
        /// Method to create tab view from the given node.
        /// </summary>
        /// <param name="node">The tab node.</param>
        /// <param name="errorMessage">Whole success or reason why error occurred</param>
        /// <returns>The result of creating the tab view.</returns>
        string CreateTabView(IPubNode node, ref string errorMessage);

        /// <summary>
        /// Method to get tab positions.
        /// </summary>
        /// <param name="node">The tab node.</param>
        /// <returns>All tab positions.</returns>
        Hashtable GetTabPositions(IPubNode node);

        /// <summary>
        /// Gets selected sharepoint items and converts them to a list of dms objects
        /// </summary>
        /// <param name="txtUrl">url of sharepoint site.</param>
        /// <param name="driverName">name of sharepoint driver.</param>
        /// <returns>List of dms objects</returns>
        object GetDmsInfFromSharePoint(string txtUrl, string driverName);
    }
}
