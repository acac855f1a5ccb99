/*
 * Implements the editing operations of a publication tree: adding, moving, promoting, demoting,
 * deleting and merging nodes and volumes, attaching DMS files, inserting cover pages, queueing PDF
 * rendition jobs and rendering a tab preview PDF. Collaborators arrive as Unity-injected factory
 * delegates. A set of properties call each service factory once and cache the result, while node,
 * document and helper factories are called at every use. Most edits follow one order: change the
 * in-memory node collections, save the node with InsertDb or UpdateDb, then queue an audit-trail
 * entry. Edits that affect volumes end by compressing the publication's volume collection.
 */
namespace VELTATIA.TRS.Pub.Framework.Logic
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Configuration;

    using VELTATIA.TRS.Common.AuditTrail.Base;
    using VELTATIA.TRS.Common.AuditTrail.Interface;
    using VELTATIA.TRS.Common.Configuration.Interface;
    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.Common.Core.Logic;
    using VELTATIA.TRS.Common.Core.Logic.Vlm;
    using VELTATIA.TRS.Common.Data.Domain;
    using VELTATIA.TRS.Common.Data.Interface.Enums;
    using VELTATIA.TRS.Common.Data.Logic;
    using VELTATIA.TRS.Common.Logging.Timer;
    using VELTATIA.TRS.Common.PDF.Interface;
    using IDocument = VELTATIA.TRS.Common.Core.Interface.IDocument;
    using VELTATIA.TRS.Common.Region.Core.Base.Interface;
    using VELTATIA.TRS.Common.Utility.Helper;
    using VELTATIA.TRS.Common.Data.Interface;
    using VELTATIA.TRS.Job.Interface;
    using VELTATIA.TRS.Job.Interface.Enums;
    using VELTATIA.TRS.Job.Logic;
    using VELTATIA.TRS.Job.Logic.Clustering;
    using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
    using VELTATIA.TRS.WCF.DMS.Domain;
    using VELTATIA.TRS.WCF.DMS.Repository.Interface;
    using VELTATIA.TRS.WCF.DMS.ServiceObjects;

    using Unity;
    using global::Unity;
    
    using Enums = VELTATIA.TRS.Common.Data.Interface.Enums;
    using IDmsHelperUtilities = VELTATIA.TRS.Pub.Framework.Interface.IDmsHelperUtilities;
    using IFileSystemUtilities = VELTATIA.TRS.Pub.Framework.Interface.IFileSystemUtilities;
    using IPublicationBrowserLogic = VELTATIA.TRS.Pub.Framework.Interface.IPublicationBrowserLogic;
    using StringParser = VELTATIA.TRS.Pub.Region.Core.Base.Logic.Utilities.StringParser;
    using TabProcessor = VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tabs.TabProcessor;
    using TrsHistory = VELTATIA.TRS.Common.AuditTrail.Base.TrsHistory;
    using ViewMode = VELTATIA.TRS.Pub.Framework.Interface.Enums.ViewMode;

    /// <summary>
    /// Keeps no publication of its own; every operation receives the nodes or publication it acts
    /// on. The only state kept between calls is the lazily resolved services, the icon cache and
    /// the indicator list.
    /// </summary>
    public class PublicationBrowserLogic : IPublicationBrowserLogic
    {
        /// <summary>
        /// App-settings key whose value names the version label that CheckMissingVersions falls
        /// back to when a document's own bound label no longer resolves.
        /// </summary>
        private const string UpdateDocumentBindVersionKey = "UpdateDocumentBindVersion";

        /// <summary>
        /// Fallback label used by CheckMissingVersions when the app setting above is absent.
        /// </summary>
        private const string CurrentVersion = "CURRENT";

        /// <summary>
        /// Backing list for NodesWithNewVersionOrRenditionIndicator. This class only hands it out
        /// or replaces it; it never reads or fills it itself.
        /// </summary>
        private IList<long> _nodesWithNewVersionOrRenditionIndicator = new List<long>();

        /// <summary>
        /// Cache slots for the lazily resolved services below. Each stays null until its property
        /// is first read while a factory is injected.
        /// </summary>
        private IServiceHelper _serviceHelper;

        private IPublicationController _publicationController;

        private IPublicationFactory _publicationFactoryService;

        private IPublication _publicationService;

        private IDmsRendition _dmsRenditionService;

        private IConfig _configService;

        private IPubNodeHelper _pubNodeHelperService;

        private IAttributeMappingUtilities _attributeMappingUtilitiesService;

        private VlmLinkFactory _linkFactoryService;

        /// <summary>
        /// Per-driver icon cache filled by GetDocumentIcon. Entries are never removed, so an icon
        /// lives as long as this instance.
        /// </summary>
        private IDictionary<string, Image> _documentIcons = new Dictionary<string, Image>();

        private PubDragDrop _pubDragDrop;

        private IPreferenceSettings _preferenceSettings;

        private IMasterPage _masterPage;

        /// <summary>
        /// Logger shared by all instances, named after this class through reflection.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(
    MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Unity sets each [Dependency] delegate when the object is built up. Delegates that back a
        /// caching property below are called once. The others, such as the node, document, job and
        /// helper factories, are called at each use, so each call site gets whatever the container
        /// returns at that moment.
        /// </summary>
        [Dependency]
        public Func<ClusterManager> GetClusterManager { get; set; }

        [Dependency]
        public Func<IOutlineNode> CreateOutlineNode { get; set; }

        [Dependency]
        public Func<IDocumentNode> CreateDocumentNode { get; set; }

        [Dependency]
        public Func<IDmsRendition, ITabProcessor> CreateTabProcessor { get; set; }

        [Dependency]
        public Func<IPageCounter> CreatePageCounter { get; set; }

        [Dependency]
        public Func<IText> CreatePdfText { get; set; }

        [Dependency]
        public Func<IPublishHelper> CreatePublishHelper { get; set; }

        [Dependency]
        public Func<IPubVariableEvaluator> GetPubVariableEvaluator { get; set; }

        [Dependency]
        public Func<IMultiLineHelper> CreateMultiLineHelper { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Common.PDF.Interface.IDocument> CreatePdfDocument { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// The first read calls GetServiceHelper and caches the result, and later reads reuse it.
        /// With no factory injected it returns null; the null check runs on every read, so a
        /// factory set later is still picked up.
        /// </summary>
        public IServiceHelper ServiceHelper
        {
            get
            {
                if (this._serviceHelper == null && this.GetServiceHelper != null)
                {
                    this._serviceHelper = this.GetServiceHelper();
                }

                return this._serviceHelper;
            }
        }

        [Dependency]
        public Func<IPublicationController> GetPublicationController { get; set; }

        /// <summary>
        /// Same cache-once pattern as ServiceHelper; returns null while no factory is injected.
        /// </summary>
        public IPublicationController PublicationController
        {
            get
            {
                if (this._publicationController == null && this.GetPublicationController != null)
                    this._publicationController = this.GetPublicationController();

                return this._publicationController;
            }
        }

        [Dependency]
        public Func<IPublicationFactory> GetPublicationFactoryService { get; set; }

        /// <summary>
        /// Same cache-once pattern as ServiceHelper.
        /// </summary>
        public IPublicationFactory PublicationFactoryService
        {
            get
            {
                if (this._publicationFactoryService == null && this.GetPublicationFactoryService != null)
                {
                    this._publicationFactoryService = this.GetPublicationFactoryService();
                }

                return this._publicationFactoryService;
            }
        }

        [Dependency]
        public Func<IPublication> GetPublicationService { get; set; }

        /// <summary>
        /// Same cache-once pattern; GetSourceNodes uses it to reopen a publication by ID.
        /// </summary>
        public IPublication PublicationService
        {
            get
            {
                if (this._publicationService == null && this.GetPublicationService != null)
                {
                    this._publicationService = this.GetPublicationService();
                }

                return this._publicationService;
            }
        }

        [Dependency]
        public Func<IDmsRendition> GetDmsRenditionService { get; set; }

        /// <summary>
        /// Cached rendition service used by CreateDocumentObject and CheckMissingVersions.
        /// CreateCoverObject asks CreateDmsRendition for an instance at each call instead.
        /// </summary>
        public IDmsRendition DmsRenditionService
        {
            get
            {
                if (this._dmsRenditionService == null && this.GetDmsRenditionService != null)
                {
                    this._dmsRenditionService = this.GetDmsRenditionService();
                }

                return this._dmsRenditionService;
            }
        }

        [Dependency]
        public Func<IConfig> GetConfigService { get; set; }

        /// <summary>
        /// Cached config service, read by IsContentTypeDisAllowed and IsAttributMappingEnabled.
        /// </summary>
        public IConfig ConfigService
        {
            get
            {
                if (this._configService == null && this.GetConfigService != null)
                {
                    this._configService = this.GetConfigService();
                }

                return this._configService;
            }
        }

        [Dependency]
        public Func<IPubNodeHelper> GetPubNodeHelperService { get; set; }

        /// <summary>
        /// Cached helper whose SetVolAndSortOrder places every new or moved node and reports its
        /// volume.
        /// </summary>
        public IPubNodeHelper PubNodeHelperService
        {
            get
            {
                if (this._pubNodeHelperService == null && this.GetPubNodeHelperService != null)
                {
                    this._pubNodeHelperService = this.GetPubNodeHelperService();
                }

                return this._pubNodeHelperService;
            }
        }

        [Dependency]
        public Func<IAttributeMappingUtilities> GetAttributeMappingUtilitiesService { get; set; }

        /// <summary>
        /// Cached service that copies DMS attributes onto nodes when attribute mapping applies.
        /// </summary>
        public IAttributeMappingUtilities AttributeMappingUtilitiesService
        {
            get
            {
                if (this._attributeMappingUtilitiesService == null
                    && this.GetAttributeMappingUtilitiesService != null)
                {
                    this._attributeMappingUtilitiesService = this.GetAttributeMappingUtilitiesService();
                }

                return this._attributeMappingUtilitiesService;
            }
        }

        [Dependency]
        public Func<IDocumentNode> GetDocumentNodeService { get; set; }

        [Dependency]
        public Func<IOutlineNode> GetOutlineNodeService { get; set; }

        [Dependency]
        public Func<IPlaceholderNode> GetPlaceholderNodeService { get; set; }

        [Dependency]
        public Func<IVolume> GetVolumeService { get; set; }

        [Dependency]
        public Func<IDocument> GetDocumentService { get; set; }

        [Dependency]
        public Func<IFileSystemUtilities> CreateFileSystemUtilities { get; set; }

        [Dependency]
        public Func<IDmsHelperUtilities> CreateDmsHelperUtilities { get; set; }

        [Dependency]
        public Func<IPreferenceSettings> GetPreferenceSettingsService { get; set; }

        [Dependency]
        public Func<ILeafObject> GetLeafObjectService { get; set; }

        [Dependency]
        public Func<IPublicationFactorySingleton> GetPublicationFactorySingleton { get; set; }

        [Dependency]
        public Func<VlmLinkFactory> GetLinkFactoryService { get; set; }

        /// <summary>
        /// Named like a method but is a cached property. DeleteNodeDb uses it to remove a node's
        /// hyperlinks and bookmarks.
        /// </summary>
        public VlmLinkFactory GetLinkFactory
        {
            get
            {
                if (this._linkFactoryService == null && this.GetLinkFactoryService != null)
                {
                    this._linkFactoryService = this.GetLinkFactoryService();
                }

                return this._linkFactoryService;
            }
        }

        [Dependency]
        public Func<PubDragDrop> GetPubDragDrop { get; set; }

        /// <summary>
        /// Cached drag-and-drop helper, used here only to count pages of PDF renditions.
        /// </summary>
        public PubDragDrop PubDragDrop
        {
            get
            {
                if (this._pubDragDrop == null && this.GetPubDragDrop != null)
                    this._pubDragDrop = this.GetPubDragDrop();

                return this._pubDragDrop;
            }
        }

        [Dependency]
        public Func<INodeCoverPageNode> CreateNodeCoverPageNode { get; set; }

        [Dependency]
        public Func<ICoverPage> CreateCoverPage { get; set; }

        [Dependency]
        public Func<IJob> CreateJobQueue { get; set; }

        [Dependency]
        public Func<IPreferenceSettings> GetPreferenceSettings { get; set; }

        /// <summary>
        /// Same cache-once pattern as ServiceHelper.
        /// </summary>
        public IPreferenceSettings PreferenceSettings
        {
            get
            {
                if (this._preferenceSettings == null && this.GetPreferenceSettings != null)
                {
                    this._preferenceSettings = this.GetPreferenceSettings();
                }

                return this._preferenceSettings;
            }
        }

        [Dependency]
        public Func<IDmsRendition> CreateDmsRendition { get; set; }

        [Dependency]
        public Func<IPubVariableEvaluator> CreatePubVariableEvaluator { get; set; }

        [Dependency]
        public Func<IMasterPage> GetMasterPageService { get; set; }

        /// <summary>
        /// Protected cached accessor; GetMasterPageId uses it to list master pages.
        /// </summary>
        protected IMasterPage MasterPageService
        {
            get
            {
                if (this._masterPage == null && this.GetMasterPageService != null)
                {
                    this._masterPage = this.GetMasterPageService();
                }

                return this._masterPage;
            }
        }

        /// <summary>
        /// Lets callers read the list or swap it whole; the setter accepts any value, null
        /// included.
        /// </summary>
        public IList<long> NodesWithNewVersionOrRenditionIndicator
        {
            get
            {
                return this._nodesWithNewVersionOrRenditionIndicator;
            }

            set
            {
                this._nodesWithNewVersionOrRenditionIndicator = value;
            }
        }

        /// <summary>
        /// Deletes a node's subtree from the database depth first: children go before their parent,
        /// and then the node's hyperlinks and bookmarks are removed. Any exception stops the walk
        /// at that point and yields false. In-memory collections are not touched here.
        /// </summary>
        private bool DeleteNodeDb(IPubNode node)
        {
            try
            {
                // Leaf nodes can have a null child collection, so it is checked before recursing.
                if (node.ChildNodes != null)
                {
                    foreach (IPubNode child in node.ChildNodes)
                    {
                        this.DeleteNodeDb(child);
                    }
                }

                // The node row is deleted only after all its children, and the links and bookmarks
                // tied to it are removed after that.
                node.DeleteDb();
                this.GetLinkFactory.DeleteHyperLinks(node);
                this.GetLinkFactory.DeleteBookmarks(node);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Detaches each node from its sibling collection and deletes it from the database. Nodes
        /// whose volume the database reports as locked or grouped are skipped silently. Any
        /// exception ends the whole loop and returns false, leaving earlier nodes deleted and later
        /// ones untouched.
        /// </summary>
        public bool DeletePubNodes(IList<IPubNode> nodes)
        {
            try
            {
                foreach (IPubNode node in nodes)
                {
                    if (node.Volume.IsLockedOrGroupedFromDB)
                        continue;

                    // Table nodes that belong to the node are detached from their own sibling
                    // collections and deleted first.
                    ArrayList tables = node.GetTableNodes();
                    if (tables != null)
                    {
                        foreach (object obj in tables)
                        {
                            var table = obj as TableNode;
                            (table.Siblings as PubNodeCollection).Remove(table);
                            this.DeleteNodeDb(table);
                        }
                    }

                    (node.Siblings as PubNodeCollection).Remove(node);
                    // After detaching, the node and all its descendants are deleted from the
                    // database.
                    this.DeleteNodeDb(node);
                    // A data-library table is also dropped from its volume's table-node list, so
                    // the volume no longer refers to it.
                    if (node is TableNode && (node as TableNode).TableContent.Table.TableType == TableType.DataLibrary && node.Volume.TableNodes != null)
                    {
                        node.Volume.TableNodes.Remove(node);
                    }

                    // Deleting a cover node clears the volume's cover reference as well.
                    if (node is CoverNode)
                    {
                        node.Volume.CoverNode = null;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reopens the publication by ID and maps each selected key to its node, converting keys
        /// with Convert.ToInt64. Keys that no longer match a node are skipped, so the result can be
        /// shorter than the selection.
        /// </summary>
        public ArrayList GetSourceNodes(IPubDataObject pubDataObject)
        {
            var pub = this.PublicationService.Open(pubDataObject.PubID, null);
            var nodes = new ArrayList();
            foreach (var id in pubDataObject.AlSelNodesKey)
            {
                var node = pub.RootNode.GetNodeByID(Convert.ToInt64(id));
                if (node == null)
                {
                    continue;
                }

                nodes.Add(node);
            }

            return nodes;
        }

        /// <summary>
        /// Builds the user message that lists rejected files, one per line, between a fixed header
        /// and a fixed footer. An item that is not a string adds an empty line, because the as-cast
        /// yields null and concatenation treats null as empty.
        /// </summary>
        public string CreateInvalidPDFErrorMessage(ArrayList pdfsNotAdded)
        {
            var sb = "The following file(s) cannot be added to the publication: \n\n";

            foreach (var item in pdfsNotAdded)
            {
                sb += (item as string) + "\n";
            }

            sb += "\nThe PDF content types of these files are not allowed in Publisher with the current configuration.  Only files with the type 'PDF' are allowed.  If you would like to add these files, please contact your local administrator to enable this function.\n\n";

            return sb;
        }

        /// <summary>
        /// Returns true when a content type names a PDF variant that is rejected under the current
        /// configuration. The 'Allow All PDF Types' flag comes from ConfigRetrievalHelper when it
        /// holds that key, and otherwise from the 'Preferences' config through ConfigService. While
        /// the flag is true nothing is rejected.
        /// </summary>
        public bool IsContentTypeDisAllowed(string conType)
        {
            // Null is treated as empty text, which never contains 'pdf', so it is not rejected.
            if (conType == null)
                conType = string.Empty;

            var allowAllPdf = false;
            var configRetrieval = new ConfigRetrievalHelper();
            if (configRetrieval.HasConfig("Allow All PDF Types"))
            {
                allowAllPdf = configRetrieval.GetBooleanConfig("Allow All PDF Types", false);
            }
            else
            {
                var cnfg = this.ConfigService.GetConfig("Preferences", "Allow All PDF Types");
                // Only the value 'true', in any letter case, enables the flag; any other value
                // keeps it false.
                if (cnfg.StringValue != null)
                    allowAllPdf = cnfg.StringValue.ToLower() == "true";
            }

            // The tests run on the lower-cased value. 'application/pdf', 'pdfq', 'fopdf' and
            // anything starting with 'pdf:', 'pdfq:' or 'fopdf:' pass. For example, 'mypdf'
            // contains pdf, is longer than 3 characters and matches no exemption, so it is
            // rejected; plain 'pdf' passes because its length is 3.
            var conTypeLower = conType.ToLower();
            return !allowAllPdf &&
                   conTypeLower.IndexOf("pdf") != -1 &&
                   conType.Length > 3 &&
                   !conTypeLower.Equals("application/pdf") &&
                   !conTypeLower.Equals("pdfq") && !conTypeLower.StartsWith("pdfq:") &&
                   !conTypeLower.Equals("fopdf") && !conTypeLower.StartsWith("fopdf:") &&
                   !conTypeLower.StartsWith("pdf:");
        }

        /// <summary>
        /// Reads the per-user key 'AllowAddFiles.&lt;user name&gt;' from the 'AttributeMapping'
        /// config. A missing config, or one with ID 0, means disabled. A value Boolean.Parse cannot
        /// read is logged and also means disabled.
        /// </summary>
        public bool IsAttributMappingEnabled()
        {
            var loginHelper =
                this.ServiceHelper;
            var allowAddFilesKey = string.Concat("AllowAddFiles.", loginHelper.LoginService.User.Name);
            IConfig config = this.ConfigService.GetConfig("AttributeMapping", allowAddFilesKey);
            if (config != null && config.ID != 0L)
            {
                try
                {
                    return Boolean.Parse(config.StringValue);
                }
                catch (Exception ex)
                {
                    Log.Error("IsAttributMappingEnabled throw error: ", ex);
                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Moves each selected node up one level, out of its parent and into the parent's sibling
        /// list. selectedSorted must be in tree order, and the shallowest node marks where the
        /// nodes go. Each node is first detached and given a destination volume. All detached nodes
        /// are then inserted together into the sibling list of that anchor's parent, placed by
        /// InsertRange relative to that parent, and volumes are compressed.
        /// </summary>
        public void PromoteNodes(IList<IPubNode> selectedSorted, IPublication publication)
        {
            var nodeSortOrder = new ArrayList();
            var removedItem = new ArrayList();

            var minLevel = -1;
            IPubNode insertBeforeNode = null;

            foreach (IPubNode removeNode in selectedSorted)
            {
                IPubNode pubTreeNode = removeNode;

                // minLevel starts at -1, so the first node always becomes the anchor; a later node
                // replaces it only when it is strictly shallower. Example: levels 3, 2, 2 pick the
                // second node.
                if (pubTreeNode.Level < minLevel || minLevel == -1)
                {
                    insertBeforeNode = pubTreeNode;
                    minLevel = pubTreeNode.Level;
                }

                // The parent is captured before the node is detached, because it is needed to pick
                // the volume and to name the old location in the audit entry.
                IPubNode removedItemParent = pubTreeNode.ParentNode;
                var numOfSibling = removedItemParent.Siblings;
                var parentName = string.Empty;

                if (pubTreeNode.ParentNode != null)
                    parentName = pubTreeNode.ParentNode.Name;

                // Destination volume: the volume of the parent's last child if it is neither
                // locked nor grouped; otherwise the volume of the parent's next sibling under the
                // same test; otherwise a new volume appended to the publication.
                IVolume destVolume;
                if (
                    !(removedItemParent.LastChildNode.Volume.IsLocked
                      || removedItemParent.LastChildNode.Volume.IsGrouped))
                {
                    destVolume = removedItemParent.LastChildNode.Volume;
                }
                else if (removedItemParent.NextSibling != null
                         && !(removedItemParent.NextSibling.Volume.IsLocked
                              || removedItemParent.NextSibling.Volume.IsGrouped))
                {
                    destVolume = removedItemParent.NextSibling.Volume;
                }
                else
                {
                    // The new volume takes the publication's master page and a sort order one
                    // above the current last volume, for example 4 when the last is 3. It is
                    // created and saved before the publication itself is updated.
                    destVolume = this.GetVolumeService();
                    destVolume.Publication = publication;
                    destVolume.MasterPage = publication.MasterPage;
                    destVolume.SortOrder = ((VolumeCollection)publication.Volumes).GetLast().SortOrder + 1;
                    ((VolumeCollection)publication.Volumes).Add(destVolume);
                    destVolume.CreateVolumeTable();
                    destVolume.InsertDb();
                    publication.UpdateDb();
                }

                // The whole subtree is moved to the chosen volume before the node leaves its
                // parent's children.
                pubTreeNode.SetDescendantVolume(destVolume);
                ((PubNodeCollection)removedItemParent.ChildNodes).Remove(pubTreeNode);
                removedItem.Add(pubTreeNode);

                // oldParentName holds the grandparent's name, the level the node is promoted into,
                // and it fills the second location slot of the audit entry.
                var oldParentName = string.Empty;
                if (removedItemParent.ParentNode != null)
                {
                    oldParentName = removedItemParent.ParentNode.Name;
                }

                // Document nodes use a separate audit template whose arguments carry the document
                // ID and rendition name instead of the node type and user.
                if (pubTreeNode.NodeType != NodeType.Document)
                {
                    this.ServiceHelper.AuditTrailService.AuditAsync(
                        new TrsHistory(Convert.ToInt64(pubTreeNode.ID), 10, "AuditTrail.Node.Moved.5",
                                       new string[]
                                           {
                                               pubTreeNode.Name,
                                               pubTreeNode.NodeType.ToString(), parentName, oldParentName,
                                               this.ServiceHelper.LoginService.User.Name
                                           }));
                }
                else
                {
                    var documentNode = pubTreeNode as IDocumentNode;
                    oldParentName = oldParentName ?? string.Empty;
                    this.ServiceHelper.AuditTrailService.AuditAsync(
                        new TrsHistory(Convert.ToInt64(pubTreeNode.ID), 10, "AuditTrail.Node.Moved.6",
                                       new string[]
                                           {
                                               parentName, oldParentName, documentNode.Name,
                                               documentNode.ID.ToString(),
                                               documentNode.Document.DmsRendition.Name
                                           }));
                }

                nodeSortOrder.Add(pubTreeNode.ID);
            }

            // ToArray with an element type gives a typed IPubNode array, so InsertRange receives
            // the promoted nodes in the order they were processed.
            var itemsToInsert = removedItem.ToArray(typeof(IPubNode)) as IPubNode[];
            IPubNode parentNodeOfInsertBefore = insertBeforeNode.ParentNode;
            ((PubNodeCollection)parentNodeOfInsertBefore.Siblings).InsertRange(
                itemsToInsert, parentNodeOfInsertBefore);
            ((VolumeCollection)publication.Volumes).Compress();
        }

        /// <summary>
        /// Moves each selected node down one level, making it the last child of the nearest earlier
        /// sibling that is an outline. The sort order becomes 1 under an empty outline, or one past
        /// its last child, for example 5 when the last child has 4. Each node is saved and audited
        /// in its own iteration, and volumes are compressed once at the end.
        /// </summary>
        public void DemoteNodes(IList<IPubNode> selectedSorted, IPublication publication)
        {
            foreach (IPubNode node in selectedSorted)
            {
                IPubNode pubTreeNode = node;
                var parentName = string.Empty;

                if (pubTreeNode.ParentNode != null)
                    parentName = pubTreeNode.ParentNode.Name;

                // Walks back through earlier siblings until an outline is found. An outline must
                // precede each selected node; with none, higherLevelItem ends null and the lookup
                // below throws a NullReferenceException.
                IPubNode higherLevelItem = pubTreeNode.PreviousSibling;
                while (higherLevelItem != null)
                {
                    if (higherLevelItem.NodeType == NodeType.Outline)
                    {
                        break;
                    }
                    higherLevelItem = higherLevelItem.PreviousSibling;
                }

                double sortOrder;
                if (higherLevelItem.ChildNodes.Count == 0)
                {
                    sortOrder = 1;
                }
                else
                {
                    sortOrder = ((PubNodeCollection)higherLevelItem.ChildNodes).GetLast().SortOrder + 1;
                }

                ((PubNodeCollection)pubTreeNode.Siblings).Remove(pubTreeNode);
                pubTreeNode.SortOrder = sortOrder;
                ((PubNodeCollection)higherLevelItem.ChildNodes).Add(pubTreeNode);

                // Finds the node that follows the moved subtree: its next sibling, or failing that
                // the next sibling of the nearest ancestor that has one.
                IPubNode IDDescendant = pubTreeNode;
                IPubNode successiveNode = IDDescendant.NextSibling;
                while (successiveNode == null && IDDescendant.ParentNode != null)
                {
                    IDDescendant = IDDescendant.ParentNode;
                    successiveNode = IDDescendant.NextSibling;
                }

                // If the node now sits between two nodes that share one volume different from its
                // own, the subtree joins that volume. Example: previous node and successor in
                // volume 7 and the node in volume 9, so the subtree moves to 7.
                if (pubTreeNode.PreviousNode != null
                    && successiveNode != null
                    && (pubTreeNode.PreviousNode.Volume.ID != pubTreeNode.Volume.ID)
                    && (successiveNode.Volume.ID != pubTreeNode.Volume.ID)
                    && (pubTreeNode.PreviousNode.Volume.ID == successiveNode.Volume.ID))
                {
                    pubTreeNode.SetDescendantVolume(pubTreeNode.PreviousNode.Volume);
                }

                // Saved only after both the parent change and any volume change have been applied.
                pubTreeNode.UpdateDb();
                if (pubTreeNode.NodeType != NodeType.Document)
                {
                    this.ServiceHelper.AuditTrailService.AuditAsync(
                        new TrsHistory(Convert.ToInt64(pubTreeNode.ID), 10, "AuditTrail.Node.Moved.5",
                                       new string[]
                                           {
                                               pubTreeNode.Name,
                                               pubTreeNode.NodeType.ToString(), parentName,
                                               higherLevelItem.Name,
                                               this.ServiceHelper.LoginService.User.Name
                                           }));
                }
                else
                {
                    var documentNode = pubTreeNode as IDocumentNode;

                    this.ServiceHelper.AuditTrailService.AuditAsync(
                        new TrsHistory(Convert.ToInt64(pubTreeNode.ID), 10, "AuditTrail.Node.Moved.6",
                                       new string[]
                                           {
                                               parentName, higherLevelItem.Name, documentNode.Name,
                                               documentNode.ID.ToString(),
                                               documentNode.Document.DmsRendition.Name
                                           }));
                }
            }

            ((VolumeCollection)publication.Volumes).Compress();
        }

        /// <summary>
        /// Moves each selected node one place up among its siblings. Its new sort order is halfway
        /// between its previous sibling and the sibling before that, or between the previous
        /// sibling and 0 when the previous sibling is first. Example: siblings 1, 2, 3; moving the
        /// third gives (1 + 2) / 2 = 1.5, and moving the second gives (0 + 1) / 2 = 0.5. Each node
        /// must have a previous sibling.
        /// </summary>
        public void MoveUpNodes(IList<IPubNode> selectedSorted, IPublication publication)
        {
            foreach (IPubNode pubTreeNode in selectedSorted)
            {
                var swapOne = 0.0;
                var swapTwo = 0.0;
                IPubNode swappingNode = pubTreeNode;

                swapOne = swappingNode.PreviousSibling.SortOrder;

                if (swappingNode.PreviousSibling.PreviousSibling != null)
                {
                    swapTwo = swappingNode.PreviousSibling.PreviousSibling.SortOrder;
                }

                // The node takes the volume of the sibling it jumps over.
                if (swappingNode.PreviousSibling != null)
                {
                    swappingNode.SetDescendantVolume(swappingNode.PreviousSibling.Volume);
                }

                ((PubNodeCollection)swappingNode.Siblings).Remove(swappingNode);
                swappingNode.SortOrder = (swapTwo + swapOne) / 2;
                ((PubNodeCollection)swappingNode.Siblings).Add(swappingNode);
                // NodeAction is set before UpdateDb so the save sees it.
                swappingNode.NodeAction = NodeAction.Reorder;
                swappingNode.UpdateDb();

                if (swappingNode.NodeType != NodeType.Document)
                {
                    this.ServiceHelper.AuditTrailService.AuditAsync(
                        new TrsHistory(Convert.ToInt64(swappingNode.ID), 10, "AuditTrail.Node.OrderChanged.2",
                                       new string[] { swappingNode.Name, this.ServiceHelper.LoginService.User.Name }));
                }
                else
                {
                    var documentNode = swappingNode as DocumentNode;

                    this.ServiceHelper.AuditTrailService.AuditAsync(
                        new TrsHistory(Convert.ToInt64(documentNode.ID), 10, "AuditTrail.Node.OrderChanged.4",
                                       new string[]
                                           {
                                               documentNode.Name, documentNode.ID.ToString(),
                                               documentNode.Document.DmsRendition.Name
                                           }));
                }
            }

            ((VolumeCollection)publication.Volumes).Compress();
        }

        /// <summary>
        /// Mirror of MoveUpNodes. The new sort order is halfway between the next sibling and the
        /// one after it, or between the next sibling and that value plus 2 when nothing follows,
        /// which puts the node past the last sibling. Example: siblings 1, 2, 3; moving the second
        /// gives (3 + 5) / 2 = 4.
        /// </summary>
        public void MoveDownNodes(IList<IPubNode> selectedSorted, IPublication publication)
        {
            foreach (IPubNode pubTreeNode in selectedSorted)
            {
                var swapOne = 0.0;
                var swapTwo = 0.0;

                IPubNode swappingNode = pubTreeNode;
                swapOne = swappingNode.NextSibling.SortOrder;

                if (swappingNode.NextSibling.NextSibling != null)
                {
                    swapTwo = swappingNode.NextSibling.NextSibling.SortOrder;
                }
                else
                {
                    swapTwo = swapOne + 2;
                }

                // The node takes the volume of the LastChildNode of the sibling it passes.
                if (swappingNode.NextSibling != null)
                {
                    swappingNode.SetDescendantVolume(swappingNode.NextSibling.LastChildNode.Volume);
                }

                ((PubNodeCollection)swappingNode.Siblings).Remove(swappingNode);
                swappingNode.SortOrder = (swapOne + swapTwo) / 2;
                ((PubNodeCollection)swappingNode.Siblings).Add(swappingNode);
                swappingNode.NodeAction = NodeAction.Reorder;
                swappingNode.UpdateDb();

                if (swappingNode.NodeType != NodeType.Document)
                {
                    this.ServiceHelper.AuditTrailService.AuditAsync(
                        new TrsHistory(Convert.ToInt64(swappingNode.ID), 10, "AuditTrail.Node.OrderChanged.2",
                                       new string[] { swappingNode.Name, this.ServiceHelper.LoginService.User.Name }));
                }
                else
                {
                    var documentNode = swappingNode as DocumentNode;

                    this.ServiceHelper.AuditTrailService.AuditAsync(
                        new TrsHistory(Convert.ToInt64(documentNode.ID), 10, "AuditTrail.Node.OrderChanged.4",
                                       new string[]
                                           {
                                               documentNode.Name, documentNode.ID.ToString(),
                                               documentNode.Document.DmsRendition.Name
                                           }));
                }
            }

            ((VolumeCollection)publication.Volumes).Compress();
        }

        /// <summary>
        /// Creates a placeholder named titleNode, as a child of targetNode or as its sibling.
        /// SetVolAndSortOrder assigns the volume and sort order before the node joins the
        /// collection, and InsertDb runs last, once the node has a place in the tree.
        /// </summary>
        public IPlaceholderNode AddPlaceholder(IPubNode targetNode, bool addAsChild, string titleNode = "New Node")
        {
            IPlaceholderNode newNode = this.GetPlaceholderNodeService();
            newNode.Name = titleNode;
            IVolume volume;
            newNode = this.PubNodeHelperService.SetVolAndSortOrder(addAsChild, targetNode, newNode, out volume) as IPlaceholderNode;

            if (addAsChild)
            {
                ((PubNodeCollection)targetNode.ChildNodes).Add(newNode);
            }
            else
            {
                ((PubNodeCollection)targetNode.Siblings).Add(newNode);
            }

            this.UpdateStatusAndLog("Creating Placeholder Node " + newNode.Name, MessageSeverity.Info);
            newNode.InsertDb();

            return newNode;
        }


        /// <summary>
        /// Attaches a DMS file to an existing node and returns the bound version label, or an empty
        /// string when the target is neither an outline nor a placeholder. An outline keeps its
        /// identity and gains the document; a placeholder is replaced by the document node
        /// TransformToDocument returns. Either path queues a PDF rendition job when the
        /// publication's options ask for one on add.
        /// </summary>
        public string AttachFile(DmsContent sourceContent, IPubNode targetTreeNode, int keyPressState = -1)
        {
            IDocumentNode outDocumentNode = null;
            string bindVersion = string.Empty;

            if (targetTreeNode is IOutlineNode)
            {
                var outlineNode = targetTreeNode as IOutlineNode;
                outlineNode.AttachDocument(this.CreateDocumentObject(sourceContent, outlineNode.Volume, outlineNode.Publication));
                bindVersion = outlineNode.Document.BindVersion;

                if (outlineNode.Publication.PubOptions.CreatePdfRenditionWhenFileIsAdded)
                    this.SubmitForPdfRendition(outlineNode, true, false);
            }
            else if (targetTreeNode is IPlaceholderNode)
            {
                var placeholderNode = targetTreeNode as IPlaceholderNode;
                outDocumentNode =
                    placeholderNode.TransformToDocument(this.CreateDocumentObject(sourceContent, placeholderNode.Volume, placeholderNode.Publication));
                bindVersion = outDocumentNode.Document.BindVersion;
                if (outDocumentNode.Publication.PubOptions.CreatePdfRenditionWhenFileIsAdded)
                    this.SubmitForPdfRendition(outDocumentNode, true, false);
            }

            // Attribute mapping runs only when keyPressState is exactly 0 and a placeholder was
            // transformed; the outline path and the default -1 skip it.
            if (keyPressState == 0 && outDocumentNode != null)
            {
                this.AttributeMappingUtilitiesService.SetNodeAttributes(outDocumentNode, sourceContent);
                outDocumentNode.UpdateDb();
            }

            return bindVersion;
        }

        /// <summary>
        /// Creates an outline folder node with no attribute mapping; the overload taking a
        /// DmsObject adds mapping.
        /// </summary>
        public IOutlineNode AddOutline(string folderName, IPubNode targetNode, bool addAsChild)
        {
            IOutlineNode newNode = this.GetOutlineNodeService();
            newNode.Name = folderName;
            IVolume volume;
            newNode = this.PubNodeHelperService.SetVolAndSortOrder(addAsChild, targetNode, newNode, out volume) as IOutlineNode;

            if (addAsChild)
                ((PubNodeCollection)targetNode.ChildNodes).Add(newNode);
            else
                ((PubNodeCollection)targetNode.Siblings).Add(newNode);

            this.UpdateStatusAndLog("Creating Outline Node " + newNode.Name, MessageSeverity.Info);
            newNode.InsertDb();
            return newNode;
        }

        /// <summary>
        /// Builds and saves the document record behind a new node from DMS content. The rendition
        /// itself serves as the PDF rendition when it is a PDF; otherwise a PDF rendition is added
        /// to the version when the file has a PDF content type. Page counts are filled only when
        /// the per-user property 'DragAndDrop.EnablePageCountCalculation' is 'true' in any letter
        /// case.
        /// </summary>
        public IDocument CreateDocumentObject(DmsContent sourceContent, IVolume volume, IPublication publication)
        {
            IDmsRendition docDmsRendition = this.DmsRenditionService.GetByDmsContent(sourceContent);
            IDmsDocument dmsDocument = docDmsRendition.Version.Document;

            this.UpdateStatusAndLog("Determining Page Count for " + dmsDocument.ReferencePath, MessageSeverity.Info);
            IDocument newNodeDocument = this.GetDocumentService();
            newNodeDocument.DmsRendition = docDmsRendition;

            IDmsRendition pdfDmsRendition = null;
            if (docDmsRendition.IsPdf)
                pdfDmsRendition = docDmsRendition;

            DmsFile docFile = sourceContent.DmsFile;

            IDmsHelperUtilities dmsHelper = this.CreateDmsHelperUtilities();
            if (pdfDmsRendition == null && dmsHelper.HasPdfContentType(docFile))
            {
                pdfDmsRendition =
                    docDmsRendition.Version.AddRendition(dmsHelper.GetPdfContentType(docFile));
            }

            var enablePageCountCalculation = false;
            object enablePageCountCalculationValue = this.ServiceHelper.PropertyService.GetProperty("DragAndDrop.EnablePageCountCalculation." + this.ServiceHelper.LoginService.User.Name);

            if (enablePageCountCalculationValue != null)
                enablePageCountCalculation = string.Equals(enablePageCountCalculationValue.ToString(), "true", StringComparison.OrdinalIgnoreCase);

            if (enablePageCountCalculation)
            {
                // Counting runs only for a PDF rendition whose page count is missing or 0, and the
                // result is saved at once.
                if (pdfDmsRendition != null
                    && (!pdfDmsRendition.PageCount.HasValue || pdfDmsRendition.PageCount.Value == 0))
                {
                    pdfDmsRendition.PageCount = this.PubDragDrop.GetPageCount(new DmsContent(docFile, pdfDmsRendition.ContentType));
                    pdfDmsRendition.UpdateDb();
                }

                this.UpdateStatusAndLog("DragAndDrop.EnablePageCountCalculation = TRUE", MessageSeverity.Info);
            }
            else
            {
                this.UpdateStatusAndLog("DragAndDrop.EnablePageCountCalculation = FALSE", MessageSeverity.Info);
            }

            // Non-global publications take the volume's master page and leave the master page type
            // as it is; global ones use the publication's master page and set the type to Global.
            if (publication.OutputType != OutputType.Global)
                newNodeDocument.MasterPage = volume.MasterPage;
            else
            {
                newNodeDocument.MasterPageType = MasterPageType.Global;
                newNodeDocument.MasterPage = publication.MasterPage;
            }

            this.UpdateStatusAndLog("Creating Document Node for" + dmsDocument.ReferencePath, MessageSeverity.Info);
            newNodeDocument.InsertDb();
            return newNodeDocument;
        }

        /// <summary>
        /// Insertion sort by level, then by sort order within a level, with each direction chosen
        /// separately. A node goes before the first entry it beats, and ties go after existing
        /// entries, so input order is kept. Example with levelAscending true and sortAscending
        /// false: (level 2, order 1), (1, 3), (2, 5) sort to (1, 3), (2, 5), (2, 1). Cost grows
        /// with the square of the count.
        /// </summary>
        public IList<IPubNode> SortPublicationNodes(IList<IPubNode> nodesToSort, bool levelAscending, bool sortAscending)
        {
            IList<IPubNode> sortedList = new List<IPubNode>();

            foreach (IPubNode node in nodesToSort)
            {
                var isAdded = false;
                var j = 0;
                foreach (object obj in sortedList)
                {
                    var sortedNode = obj as IPubNode;

                    if ((levelAscending && node.Level < sortedNode.Level)
                        || (!levelAscending && node.Level > sortedNode.Level))
                    {
                        sortedList.Insert(j, node);
                        isAdded = true;
                        break;
                    }

                    if (node.Level == sortedNode.Level)
                    {
                        if ((sortAscending && node.SortOrder < sortedNode.SortOrder)
                            || (!sortAscending && node.SortOrder > sortedNode.SortOrder))
                        {
                            sortedList.Insert(j, node);
                            isAdded = true;
                            break;
                        }
                    }

                    j++;
                }

                if (!isAdded)
                {
                    sortedList.Add(node);
                }
            }

            return sortedList;
        }

        /// <summary>
        /// Filter Publication Node List By SelectedDocument List
        /// </summary>
        public IList<IPubNode> FilterPubNodes(SortedList nodes, long[] ids, CancellationToken cancellationToken)
        {
            // Collects nodes whose ID is in ids, checking each node and then its children depth
            // first, so a parent comes before its descendants. A cancellation seen at any level
            // returns an empty list from that level.
            List<IPubNode> retList = new List<IPubNode>();
            foreach (IPubNode node in nodes)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return new List<IPubNode>();
                }
                // ids.Contains is a LINQ scan over the array, linear for every node visited.
                if (ids.Contains(node.ID))
                {
                    retList.Add(node);
                }

                // Recursion covers the whole subtree, and matches from children are appended after
                // their parent.
                if (node.ChildNodes != null)
                {
                    retList.AddRange(this.FilterPubNodes(node.ChildNodes, ids, cancellationToken));
                }
            }

            return retList;
        }

        /// <summary>
        /// Find Node In PublicationNodeList By Dms,InitId,Version,Volume
        /// </summary>
        public IPubNode FindPubNode(
                            SortedList nodes,
                            string dms,
                            string volume,
                            string initialId,
                            string version,
                            string contentType,
                            CancellationToken cancellationToken)
        {
            List<IPubNode> pubNodeDocumentList = new List<IPubNode>();
            // Pre-order depth-first search that returns the first node whose rendition matches all
            // five fields. Returns null when nothing matches or cancellation is seen.
            foreach (IPubNode pubNode in nodes)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                if (this.CheckSameNode(pubNode, dms, volume, initialId, version, contentType))
                {
                    return pubNode;
                }

                if (pubNode.ChildNodes != null)
                {
                    IPubNode childPubNode = this.FindPubNode(pubNode.ChildNodes, dms, volume, initialId, version, contentType, cancellationToken);
                    if (childPubNode != null) return childPubNode;
                }
            }

            return null;
        }

        public bool CheckSameNode(
                            IPubNode sourceNode,
                            string dms,
                            string volume,
                            string initialId,
                            string version,
                            string contentType
                            )
        {
            // True only when the node has a rendition whose DMS, volume, initial ID, version label
            // and content type all equal the arguments. String == compares ordinally and with
            // case, so 'PDF' and 'pdf' differ.
            if (sourceNode == null)
            {
                return false;
            }

            IDmsRendition pubRendition = sourceNode.DmsRendition;
            if (pubRendition == null)
            {
                return false;
            }
            else if (pubRendition.Dms == dms
                && pubRendition.Volume == volume
                && pubRendition.InitialID == initialId
                && pubRendition.VersionLabel == version
                && pubRendition.ContentType == contentType)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Update message to status and log by severity
        /// </summary>
        private void UpdateStatusAndLog(string msg, MessageSeverity severity)
        {
            // Only writes to the log; severities outside these four cases are dropped.
            switch (severity)
            {
                case MessageSeverity.Debug:

                    Log.Debug(msg);
                    break;

                case MessageSeverity.Info:

                    Log.Info(msg);
                    break;

                case MessageSeverity.Warn:

                    Log.Warn(msg);
                    break;

                case MessageSeverity.Error:

                    Log.Error(msg);
                    break;
            }
        }

        /// <summary>
        /// Copies the publication's default node cover page into a new, saved cover page and wraps
        /// it in a node-cover node for targetNode with an empty label. Returns null when the
        /// publication has no default.
        /// </summary>
        public INodeCoverPageNode InsertNodeCoverNode(IPubNode targetNode)
        {
            INodeCoverPageNode insertedNodeCover = null;

            if (targetNode.Publication.DefaultNodeCoverPage != null)
            {
                var newCoverPage = this.CreateCoverPage();
                newCoverPage.Document = targetNode.Publication.DefaultNodeCoverPage.Document;

                // Both branches copy the default's master page. When it is null the type is set to
                // Implicit rather than copied.
                if (targetNode.Publication.DefaultNodeCoverPage.MasterPage != null)
                {
                    newCoverPage.MasterPage = targetNode.Publication.DefaultNodeCoverPage.MasterPage;
                    newCoverPage.MasterPageType =
                        targetNode.Publication.DefaultNodeCoverPage.MasterPageType;
                }
                else
                {
                    newCoverPage.MasterPage = targetNode.Publication.DefaultNodeCoverPage.MasterPage;
                    newCoverPage.MasterPageType = MasterPageType.Implicit;
                }

                newCoverPage.CountAsPage = targetNode.Publication.DefaultNodeCoverPage.CountAsPage;

                newCoverPage.InsertDb();
                insertedNodeCover = this.CreateNodeCoverPageNode().CreateNode(targetNode, newCoverPage, string.Empty);
            }

            return insertedNodeCover;
        }

        /// <summary>
        /// Returns the master page object, not an ID: the first in the service's list whose ID
        /// matches, or null. The list is scanned linearly.
        /// </summary>
        public IMasterPage GetMasterPageId(long masterPageID)
        {
            MasterPageCollection collectionMaster = this.MasterPageService.GetMasterPageList() as MasterPageCollection;
            IMasterPage master = collectionMaster.OfType<IMasterPage>().Where(x => x.ID.Equals(masterPageID)).FirstOrDefault();
            return master;
        }

        /// <summary>
        /// Turns a full path into a DMS file. Separators are normalized, the DMS volume is found
        /// from the path, and login to that volume must succeed, or null is returned. The content
        /// type is the extension without its dot, and the part of the path after the volume name is
        /// looked up in the repository. Any exception is logged and rethrown.
        /// </summary>
        public DmsFile ReadFile(string fileName)
        {
            DmsFile file = null;
            try
            {
                IServiceHelper svcHelper = this.GetServiceHelper();

                fileName = fileName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                DmsVolume volume = svcHelper.DmsManager.GetDmsVolumeFromFullPath(fileName);

                if (volume == null)
                {
                    return null;
                }
                if (svcHelper.DmsManager.LoginProcedure(volume))
                {
                    // Example: volume 'VolA' and path 'Root\VolA\Dir\f.docx' give content type
                    // 'docx' and relative path '\Dir\f.docx'.
                    string contentType = Path.GetExtension(fileName).Replace(".", "");
                    string volName = volume.Name.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                    string fullFileName = fileName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                    var startVolumeName = fullFileName.IndexOf(volName);
                    string relativePath = fileName.Substring(startVolumeName + volume.Name.Length);

                    using (IDmsMetaRepository repo = svcHelper.GetDmsMetaRepository())
                    {
                        file = repo.VolumeGetDmsFileFromPath(volume, relativePath, contentType);
                    }
                }
            }
            catch (Exception x)
            {
                Log.Error("ReadFile throw exception", x);
                throw x;
            }

            return file;
        }

        /// <summary>
        /// Insert node cover files
        /// </summary>
        public object InsertMultipleNodeCoverNode(IPubNode selectedNode, Objects.MultipleNodeCoverModel inputModel)
        {
            // Inserts cover pages before nodes in one of four modes, checked in order: a single
            // insert before the selected node; before every document under a selected outline;
            // before documents at chosen relative depths under it; or before nodes at chosen
            // absolute levels across the whole publication. The returned BoolResponse stays
            // unsuccessful when the file cannot be read or a mode's node-type check fails.
            DmsContent docContent = null;
            var file = this.ReadFile(inputModel.Content);
            var response = new BoolResponse();
            response.Success = false;

            if (file != null)
            {
                docContent = new DmsContent(file, file.ContentType);
            }

            // A null master page lets CreateCoverObject pick one from the master page type
            // instead.
            IMasterPage master = this.GetMasterPageId(inputModel.MasterPageId);
            MasterPageType typeMaster = inputModel.MasterPageType;

            // Without readable content nothing is inserted, and the response carries no message.
            if (docContent == null || docContent.DmsFile == null)
            {
                return response;
            }

            // The whole-publication mode starts from the first child of the root; index 0 is read
            // before any mode is chosen.
            IPubNode insertNode = ((PubNodeCollection)(selectedNode.Publication.RootNode.ChildNodes))[0];
            bool isInsertBeforeOutlines = inputModel.InsertBeforeOutlines;
            bool isInsertBeforeDocuments = inputModel.InsertBeforeDocuments;
            bool isInsertBeforeCovers = inputModel.InsertBeforeCovers;
            bool countAsPage = inputModel.CountAsPage;

            bool isSingleInsert = inputModel.SingleInsert;
            bool isInsertBeforeChildDocuments = inputModel.InsertBeforeChildDocuments;

            IStringParser strParser = new StringParser();
            // Both level lists hold strings, which are later compared with Level.ToString().
            ArrayList aLevels = strParser.ParseLevelString(inputModel.Levels.Trim(' '));
            ArrayList aChildLevels = strParser.ParseLevelString(inputModel.ChildLevels.Trim(' '));

            if (isSingleInsert)
            {
                // Tab and table nodes cannot take a single cover; the message key is returned for
                // the caller to resolve.
                if (selectedNode.NodeType == NodeType.TableView || selectedNode.NodeType == NodeType.TabView || selectedNode.NodeType == NodeType.Tab || selectedNode.NodeType == NodeType.Table)
                {
                    response.Message = "NeeSPlugin.SingleSelectInvalid";
                    return response;
                }

                var newCoverPage = this.CreateCoverObject(docContent, master, typeMaster, selectedNode.Volume, countAsPage);
                // The label template is evaluated against the node that receives the cover, so its
                // variables resolve per node.
                string label = this.CreatePubVariableEvaluator().EvaluateVariables(inputModel.Label, selectedNode, 0);
                INodeCoverPageNode selectedNodeCover =
                     this.CreateNodeCoverPageNode().CreateNode(selectedNode, newCoverPage, label);
            }
            else if (isInsertBeforeChildDocuments)
            {
                if (selectedNode.NodeType != NodeType.Outline)
                {
                    response.Message = "NeeSPlugin.InsertBeforeChildInvalid";
                    return response;
                }

                // Walks the flattened tree from the node after the outline; the first node at the
                // outline's level or shallower ends its subtree.
                var selectedNodeLevel = selectedNode.Level;
                IPubNode startNode = selectedNode.NextNode;

                while (startNode != null)
                {
                    if (startNode.Level <= selectedNodeLevel)
                    {
                        break;
                    }

                    // Nodes in volumes that the database reports as locked or grouped get no
                    // cover.
                    if (startNode.Volume.IsLockedOrGroupedFromDB)
                    {
                        startNode = startNode.NextNode;
                        continue;
                    }

                    if (startNode.GetDocument() != null)
                    {
                        var newCoverPage = this.CreateCoverObject(docContent, master, typeMaster,
                                                                  startNode.Volume, countAsPage);
                        string label = this.CreatePubVariableEvaluator().EvaluateVariables(inputModel.Label, startNode, 0);
                        INodeCoverPageNode selectedNodeCover =
                            this.CreateNodeCoverPageNode().CreateNode(startNode, newCoverPage, label);
                    }

                    startNode = startNode.NextNode;
                }
            }
            else if(aChildLevels.Count > 0 && inputModel.ChildLevels.Length > 0)
            {
                if (selectedNode.NodeType != NodeType.Outline)
                {
                    response.Message = "NeeSPlugin.InsertBeforeChildInvalid";
                    return response;
                }

                // Same subtree walk as above, further restricted to documents at the requested
                // relative depths.
                var selectedNodeLevel = selectedNode.Level;
                IPubNode startNode = selectedNode.NextNode;

                while (startNode != null)
                {
                    if (startNode.Level <= selectedNodeLevel)
                    {
                        break;
                    }

                    if (startNode.Volume.IsLockedOrGroupedFromDB)
                    {
                        startNode = startNode.NextNode;
                        continue;
                    }

                    if (startNode.GetDocument() == null)
                    {
                        startNode = startNode.NextNode;
                        continue;
                    }

                    // Depth is relative to the selected outline. An outline at level 1 and a node
                    // at level 3 give '2', so a ChildLevels entry of 2 selects grandchildren.
                    if (aChildLevels.Contains((startNode.Level - selectedNode.Level).ToString()))
                    {
                        var newCoverPage = this.CreateCoverObject(docContent, master, typeMaster,
                                                                  startNode.Volume, countAsPage);
                        string label = this.CreatePubVariableEvaluator().EvaluateVariables(inputModel.Label, startNode, 0);
                        INodeCoverPageNode selectedNodeCover =
                            this.CreateNodeCoverPageNode().CreateNode(startNode, newCoverPage, label);
                    }

                    startNode = startNode.NextNode;
                }
            }
            else
            {
                // Reached only when no other mode applies; this mode uses the absolute Levels
                // list.
                if (insertNode == null)
                {
                    return response;
                }

                while (insertNode != null)
                {
                    if (aLevels.Contains(insertNode.Level.ToString()))
                    {
                        // Each kind needs its own flag: outlines need InsertBeforeOutlines,
                        // documents and placeholders need InsertBeforeDocuments, and range nodes
                        // need InsertBeforeCovers. Other types pass this test.
                        if ((insertNode.NodeType == NodeType.Outline && !isInsertBeforeOutlines)
                            || ((insertNode.NodeType == NodeType.Document || insertNode.NodeType == NodeType.Placeholder) && !isInsertBeforeDocuments)
                            || (insertNode.NodeType == NodeType.Range && !isInsertBeforeCovers))
                        {
                            insertNode = insertNode.NextNode;
                            continue;
                        }

                        // Tab and table nodes are always skipped in this mode.
                        if (insertNode.NodeType == NodeType.TableView || insertNode.NodeType == NodeType.TabView || insertNode.NodeType == NodeType.Tab || insertNode.NodeType == NodeType.Table)
                        {
                            insertNode = insertNode.NextNode;
                            continue;
                        }

                        if (insertNode.Volume.IsLockedOrGroupedFromDB)
                        {
                            insertNode = insertNode.NextNode;
                            continue;
                        }

                        var newCoverPage = this.CreateCoverObject(docContent, master, typeMaster, insertNode.Volume, countAsPage);
                        string label = this.CreatePubVariableEvaluator().EvaluateVariables(inputModel.Label, insertNode, 0);
                        INodeCoverPageNode selectedNodeCover = this.CreateNodeCoverPageNode().CreateNode(insertNode, newCoverPage, label);
                    }

                    insertNode = insertNode.NextNode;
                }
            }

            // Success is reported even when no node qualified.
            response.Success = true;
            return response;
        }

        /// <summary>
        /// Builds and saves a cover page from DMS content, ensuring a PDF rendition and page count
        /// as CreateDocumentObject does, but always, and with PDF detected by a case-insensitive
        /// 'pdf' in the content type.
        /// </summary>
        private ICoverPage CreateCoverObject(DmsContent sourceContent, IMasterPage master, MasterPageType type, IVolume volume, bool countAsPage)
        {
            IDmsRendition docDmsRendition = this.CreateDmsRendition().GetByDmsContent(sourceContent);

            ICoverPage newNodeDocument = this.CreateCoverPage();
            newNodeDocument.Document = docDmsRendition;

            IDmsDocument dmsDocument = docDmsRendition.Version.Document;

            IDmsRendition pdfDmsRendition = null;
            if (docDmsRendition.ContentType.IndexOf("pdf", StringComparison.OrdinalIgnoreCase) != -1)
                pdfDmsRendition = docDmsRendition;

            DmsFile docFile = sourceContent.DmsFile;

            if (pdfDmsRendition == null && this.CreateDmsHelperUtilities().HasPdfContentType(docFile))
                pdfDmsRendition =
                        docDmsRendition.Version.AddRendition(new TabProcessor().GetPDFContentType(docFile));

            // Only a stored page count of 0 triggers a recount. A lifted comparison of a null
            // count with 0 is false, so a null count is left as it is.
            if (pdfDmsRendition != null && pdfDmsRendition.PageCount == 0)
            {
                pdfDmsRendition.PageCount = this.GetPubDragDrop().GetPageCount(new DmsContent(docFile, pdfDmsRendition.ContentType));
                pdfDmsRendition.UpdateDb();
            }

            // With no explicit master page, the type picks the source: Global uses the
            // publication's, Local uses the volume's, and Implicit or any other value leaves it
            // null. An explicit master page is used with the type as passed.
            if (master == null)
            {
                switch (type)
                {
                    case MasterPageType.Global:

                        newNodeDocument.MasterPage = volume.Publication.MasterPage;
                        newNodeDocument.MasterPageType = MasterPageType.Global;
                        break;
                    case MasterPageType.Local:

                        newNodeDocument.MasterPage = volume.MasterPage;
                        newNodeDocument.MasterPageType = MasterPageType.Local;
                        break;
                    case MasterPageType.Implicit:
                    default:

                        newNodeDocument.MasterPage = null;
                        newNodeDocument.MasterPageType = MasterPageType.Implicit;
                        break;
                }
            }
            else
            {
                newNodeDocument.MasterPage = master;
                newNodeDocument.MasterPageType = type;
            }

            newNodeDocument.CountAsPage = countAsPage;
            newNodeDocument.InsertDb();
            return newNodeDocument;
        }

        /// <summary>
        /// Walks every node of the publication. For each document whose bound version label no
        /// longer resolves in its DMS volume, it rebinds the document to the version carrying the
        /// fallback label and saves renditions, document and node. Returns user-facing messages:
        /// one per unreachable volume, plus a summary that lists updated node names or says none
        /// changed. A null publication or a top-level exception yields a message instead of an
        /// exception.
        /// </summary>
        public IList<string> CheckMissingVersions(IPublication pub)
        {
            var returnData = new List<string>();
            var updatedFiles = new List<string>();

            try
            {
                if (pub == null)
                {
                    returnData.Add("Publication cannot be found. Update cancelled");
                    return returnData;
                }

                // The app setting overrides the fallback label; without it the 'CURRENT' label is
                // tried.
                var updateBindVersion = ConfigurationManager.AppSettings[UpdateDocumentBindVersionKey];
                if (updateBindVersion == null)
                    updateBindVersion = CurrentVersion;

                var curNode = pub.RootNode;
                // NextNode walks the flattened tree from the root. Every branch below advances
                // curNode, which is what lets the loop end.
                while (curNode != null)
                {
                    var curDoc = curNode.GetDocument();

                    try
                    {
                        if (curDoc != null)
                        {
                            DmsFile dmsTemp = null;
                            // The DMS name is mapped to its driver endpoint before the volume can
                            // be looked up.
                            string driverName =
                                this.ServiceHelper.DmsManager.GetDriverServiceEndpoint(
                                    curDoc.DmsDocument.Dms);

                            DmsVolume dmsVolume = this.ServiceHelper.DmsManager.GetVolume(driverName, curDoc.DmsDocument.Volume);
                            // An unreachable volume is reported but does not stop the walk.
                            if (dmsVolume == null)
                            {
                                var message = "Volume '" + curDoc.DmsDocument.Volume + "' in DMS '" +
                                              curDoc.DmsDocument.Dms +
                                              "' was unaccessible. Please check your user mappings and make sure that the server is running. Unable to retrieve the '" +
                                              curDoc.DmsDocument.FullName + "' information.";

                                returnData.Add(message);

                            }

                            if (dmsVolume != null)
                            {
                             
                                using (LogTimerFactory.DMSTimer(Log, "CheckMissingVersions"))
                                {
                                    using (IDmsMetaRepository repo = this.ServiceHelper.GetDmsMetaRepository())
                                    {
                                        // First lookup uses the document's own bind version label;
                                        // if an object still carries it, the node is left alone.
                                        dmsTemp = repo.VolumeGetDmsObjectFromLabel(dmsVolume, curDoc.DmsDocument.InitialID, curDoc.BindVersion) as
                                                 DmsFile;
                                    }
                                }

                                if (dmsTemp == null)
                                {
                                    using (LogTimerFactory.DMSTimer(Log, "CheckMissingVersions"))
                                    {
                                        using (IDmsMetaRepository repo = this.ServiceHelper.GetDmsMetaRepository())
                                        {
                                            // Second lookup uses the fallback label. If that also
                                            // fails, or the file found lacks the rendition's
                                            // content type, the node is skipped.
                                            dmsTemp = repo.VolumeGetDmsObjectFromLabel(dmsVolume, curDoc.DmsDocument.InitialID, updateBindVersion) as
                                                      DmsFile;
                                        }
                                    }

                                    if (dmsTemp == null)
                                    {
                                        curNode = curNode.NextNode;
                                        continue;
                                    }

                                    DmsContent content;
                                    if (this.CreateDmsHelperUtilities().HasContentType(dmsTemp, curDoc.DmsRendition.ContentType))
                                        content = new DmsContent(dmsTemp, curDoc.DmsRendition.ContentType);
                                    else
                                    {
                                        curNode = curNode.NextNode;
                                        continue;
                                    }

                                    // The rendition is resolved again against the found file and
                                    // its version label, then a PDF rendition and page count are
                                    // ensured as when a document is added.
                                    curDoc.DmsRendition = this.DmsRenditionService.GetByDmsContent(content, dmsTemp.VersionLabel);

                                    IDmsDocument dmsDocument = curDoc.DmsRendition.Version.Document;

                                    IDmsRendition pdfDmsRendition = null;
                                    if (curDoc.DmsRendition.IsPdf)
                                    {
                                        pdfDmsRendition = curDoc.DmsRendition;
                                    }

                                    if (pdfDmsRendition == null && this.CreateDmsHelperUtilities().HasPdfContentType(dmsTemp))
                                    {
                                        pdfDmsRendition =
                                            curDoc.DmsRendition.Version.AddRendition(
                                                this.CreateDmsHelperUtilities().GetPdfContentType(dmsTemp));
                                    }

                                    if (pdfDmsRendition != null &&
                                        (pdfDmsRendition.PageCount == null || pdfDmsRendition.PageCount == 0))
                                    {
                                        pdfDmsRendition.PageCount = this.PubDragDrop.GetPageCount(new DmsContent(dmsTemp, pdfDmsRendition.ContentType));
                                        pdfDmsRendition.UpdateDb();
                                    }

                                    if (curDoc.DmsRendition.PdfDmsRendition != null)
                                    {
                                        curDoc.DmsRendition.PdfDmsRendition.UpdateDb();
                                    }

                                    // The main rendition is saved separately only when it is a
                                    // different object from the PDF rendition just saved.
                                    if (curDoc.DmsRendition != curDoc.DmsRendition.PdfDmsRendition)
                                    {
                                        curDoc.DmsRendition.UpdateDb();
                                    }

                                    curDoc.UpdateDb();
                                    curNode.UpdateDb();
                                    updatedFiles.Add(curNode.Name);
                                }
                            }
                        }

                        curNode = curNode.NextNode;
                    }
                    catch (Exception ex)
                    {
                        // A failure on one node is logged, and the walk moves on to the next node.
                        Log.Error(ex);
                        curNode = curNode.NextNode;
                    }
                }

                if (updatedFiles.Count > 0)
                {
                    // Example: nodes 'A' and 'B' updated with label CURRENT give this header line
                    // followed by '\r\nA\r\nB'.
                    var updatedFilesList = "The following nodes have been updated with the " + updateBindVersion + " version label:";
                    foreach (var nodeName in updatedFiles)
                    {
                        updatedFilesList = updatedFilesList + "\r\n" + nodeName;
                    }

                    returnData.Add(updatedFilesList);
                }
                else
                {
                    returnData.Add("No file was updated.");
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) Log.Error("CheckMissingVersions threw exception: ", ex);
                returnData.Add("CheckMissingVersions threw exception: " + ex.Message);
            }

            return returnData;
        }

        public Image GetDocumentIcon(string driverName)
        {
            // Icons are cached per driver name; a driver's first request fills the cache from its
            // repository.
            if (this._documentIcons.ContainsKey(driverName))
            {
                return this._documentIcons[driverName];
            }

            using (var repo = this.ServiceHelper.GetDmsMetaRepository())
            {
                var driverEndpoint =
                    this.ServiceHelper.DmsManager.GetDriverServiceEndpoint(driverName);
                // A repository with no icon yields null through the ?. operator, and that null is
                // cached too, so the repository is not asked again for this driver.
                this._documentIcons[driverName] = repo.Icons(driverEndpoint)?.ToBitmap();
                return this._documentIcons[driverName];
            }
        }

        /// <summary>
        /// Looks up a cluster by name for the logged-in service and records its name and ID under a
        /// 'Clustering' subkey of the job options. An unknown name throws.
        /// </summary>
        public void AddCluster(IJobOptions jobOptions, string clusterName)
        {
            var user = this.GetServiceHelper().LoginService.Service;
            ClusterManager cm = this.GetClusterManager().GetClusterManager(user);
            var cluster = cm.GetCluster(clusterName);
            if (cluster == null)
            {
                throw new Exception("Invalid cluster name");
            }

            var clusterProp = jobOptions.Property?.CreateSubKey("Clustering");

            clusterProp.SetValue(cluster.Name, cluster.Id);
        }

        /// <summary>
        /// Queues a render job for one node when CanCreateRendition allows it. The options are
        /// built from an XML template and tagged with the render job type and, optionally, a
        /// cluster. The job then gets publication and volume keys and names, the user's product and
        /// priority 2, and is saved, audited and logged. When the node does not qualify nothing
        /// happens.
        /// </summary>
        public void SubmitForPdfRendition(IPubNode pubNode, bool skipIfRenditionExists, bool allDocuments, string cluster = "")
        {
            if (this.CanCreateRendition(pubNode))
            {
                const string JobXML =
                    "<VELVOVOPublisher version=\"3.0\"><JobOptions><Option name='SkipLatest' value='{0}' /><Option name='DmsRendition' value='{1}' /><Option name='All' value='{2}' /><Option name='NodeId' value='{3}' /><Option name='VELVOVORender' value='{4}' /><Option name='TicketPath' value='{5}' /></JobOptions></VELVOVOPublisher>";

                // The six {n} placeholders are filled positionally from the arguments that follow;
                // booleans format as 'True' or 'False'.
                string options = string.Format(JobXML, skipIfRenditionExists, allDocuments, false, pubNode.ID, false, string.Empty);

                var pubJobOptions = new PubJobOptions(options);
                pubJobOptions.Property.SetValue("Job Type", JobQueueType.RenderJob.ToString("f"));

                if (!string.IsNullOrEmpty(cluster))
                {
                    this.AddCluster(pubJobOptions, cluster);
                }

                var job = this.CreateJobQueue();
                job.JobType = JobQueueType.RenderJob;
                job.DataModel.ItemKey = pubNode.Publication.ID;
                job.DataModel.SubItemKey = pubNode.Volume.ID;
                job.DataModel.ProductKey = (int)this.ServiceHelper.LoginService.User.ProductId;

                // The node ID is set on the options again through SetNodeID before the options are
                // attached to the job.
                pubJobOptions.SetNodeID(pubNode.ID);
                job.PubOptions = pubJobOptions;

                job.DataModel.ItemName = pubNode.Publication.Name;
                job.DataModel.SubItemName = pubNode.Volume.Name;
                job.DataModel.Priority = 2;
                job.InsertDb();

                this.ServiceHelper.AuditTrailService.AuditAsync(
                new TrsHistory(pubNode.Publication.ID, 8, "AuditTrail.Publication.Rendering.1",
                               new[] { pubNode.Publication.Name }));
                Log.InfoFormat("PDF Rendition job for node '" + pubNode.GetNodePath(true) + "' of Publication '" + pubNode.Publication.Name + "' has been sent to the server");
            }
        }

        /// <summary>
        /// A document qualifies when its bound version's primary rendition content type lacks the
        /// substring 'pdf' in any letter case; an outline qualifies when it has an attachment.
        /// Anything else is logged and refused.
        /// </summary>
        private bool CanCreateRendition(IPubNode pubNode)
        {
            if (pubNode.NodeType == NodeType.Document)
            {
                if ((pubNode as DocumentNode).Document.BindDmsVersion.PrimaryDmsRendition.ContentType.ToString().ToLower().IndexOf("pdf") < 0)
                    return true;
            }

            if (pubNode.NodeType == NodeType.Outline)
            {
                if ((pubNode as OutlineNode).HasAttachment)
                    return true;
            }

            Log.InfoFormat("Cannot create PDF Rendition for node '" + pubNode.GetNodePath(true) + "' of Publication '" + pubNode.Publication.Name + "'");
            return false;
        }

        /// <summary>
        /// Add a new document to publication.
        /// </summary>
        public IDocumentNode AddDocuments(DmsContent sourceContent, IPubNode targetNode, bool addAsChild, int keyPressState = -1)
        {
            // The node is named after the file unless the content carries a preferred title.
            string name = sourceContent.DmsFile.Name;

            if (sourceContent.PreferredTitle != null)
                name = sourceContent.PreferredTitle;

            IDocumentNode newNode = this.GetDocumentNodeService();
            newNode.Name = name;
            newNode.IsScaleDown = ScalingType.NoScaling;
            IVolume volume;
            // SetVolAndSortOrder places the node and reports the target volume, which the document
            // record then uses for its master page.
            IPubNode insertedNode = this.PubNodeHelperService.SetVolAndSortOrder(addAsChild, targetNode, newNode, out volume);
            IDocument newNodeDocument = this.CreateDocumentObject(sourceContent, volume, targetNode.Publication);
            newNode.Document = newNodeDocument;

            // With mapping enabled, attributes are copied unless keyPressState is 1; with it
            // disabled, only when keyPressState is 0. So 0 forces mapping, 1 suppresses it and the
            // default -1 follows the setting. The config can be read twice in this condition.
            if ((this.IsAttributMappingEnabled() && keyPressState != 1) || (!this.IsAttributMappingEnabled() && keyPressState == 0))
            {
                this.AttributeMappingUtilitiesService.SetNodeAttributes(newNode, sourceContent);
            }

            if (addAsChild)
                ((PubNodeCollection)targetNode.ChildNodes).Add(newNode);
            else
                ((PubNodeCollection)targetNode.Siblings).Add(newNode);

            // Saved only after joining the collection; the rendition job is then queued for the
            // placed node.
            newNode.InsertDb();

            if (insertedNode.Publication.PubOptions.CreatePdfRenditionWhenFileIsAdded)
                this.SubmitForPdfRendition(insertedNode, true, false);

            return newNode;
        }

        /// <summary>
        /// Forwards to the repository's extension-to-content-type lookup for the volume, with a
        /// fixed second argument.
        /// </summary>
        public IList<string> GetVolumeDosExt2ContentType(DmsVolume volume)
        {
            using (IDmsMetaRepository repo = this.ServiceHelper.GetDmsMetaRepository())
            {
                return repo.VolumeDosExt2ContentType(volume, "ixp3");
            }
        }

        /// <summary>
        /// Adds each content item at the same position relative to parentNode. Files with content
        /// become documents, compounds become outlines without attribute mapping, and anything else
        /// is skipped. Always returns true; failures surface as exceptions.
        /// </summary>
        public bool AddFlatNodeCompound(ArrayList alContents, IPubNode parentNode, bool addAsChild, int keyPressState)
        {
            foreach (DmsContent content in alContents)
            {
                if (content.DmsFile != null && content.DmsFile.HasContent)
                {
                    this.AddDocuments(content, parentNode, addAsChild, keyPressState);
                }
                else if (content.DmsFile is DmsCompound)
                {
                    this.AddOutline(content.DmsFile.Name, parentNode, addAsChild);
                }
            }

            return true;
        }

        /// <summary>
        /// Same as the three-argument AddOutline, but applies attribute mapping from dmsObject
        /// under the keyPressState rule AddDocuments uses, and only when dmsObject is not null.
        /// Mapping runs after the node joins the tree and before InsertDb.
        /// </summary>
        public IOutlineNode AddOutline(string folderName, IPubNode targetNode, bool addAsChild, DmsObject dmsObject, int keyPressState = -1)
        {
            IOutlineNode newNode = this.GetOutlineNodeService();
            newNode.Name = folderName;
            IVolume volume;
            newNode = this.PubNodeHelperService.SetVolAndSortOrder(addAsChild, targetNode, newNode, out volume) as IOutlineNode;

            if (addAsChild)
                ((PubNodeCollection)targetNode.ChildNodes).Add(newNode);
            else
                ((PubNodeCollection)targetNode.Siblings).Add(newNode);

            if ((IsAttributMappingEnabled() && keyPressState != 1 && dmsObject != null) || (!IsAttributMappingEnabled() && keyPressState == 0 && dmsObject != null))
            {
                this.AttributeMappingUtilitiesService.SetNodeAttributes(newNode, dmsObject);
            }

            this.UpdateStatusAndLog("Creating Outline Node " + newNode.Name, MessageSeverity.Info);
            newNode.InsertDb();
            return newNode;
        }

        /// <summary>
        /// Moves several nodes to targetNode one at a time, then compresses volumes once. Into an
        /// outline, nodes go deepest level first with ascending sort order; beside any other node,
        /// shallowest first with descending sort order. Only a failure in sorting or compressing
        /// returns false, because MoveTreeNode logs and swallows its own errors.
        /// </summary>
        public bool MoveTreeNodes(IList<IPubNode> alSourceTreeNodes, IPubNode targetNode, IPublication publication)
        {
            try
            {
                IList<IPubNode> sortedList = null;

                if (targetNode.NodeType == NodeType.Outline)
                {
                    sortedList = this.SortPublicationNodes(alSourceTreeNodes, false, true);
                }
                else
                {
                    sortedList = this.SortPublicationNodes(alSourceTreeNodes, true, false);
                }

                foreach (IPubNode selectedNode in sortedList)
                {
                    this.MoveTreeNode(selectedNode, targetNode);
                }

                ((VolumeCollection)publication.Volumes).Compress();
            }
            catch (Exception ex)
            {
                Log.Error("MoveTreeNodes thrown " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Moves one node into targetNode when that is an outline, otherwise beside it, and updates
        /// volume, database and audit trail. An outline is never moved onto itself or into its own
        /// descendant; such a request returns quietly. Exceptions are logged and swallowed.
        /// </summary>
        public void MoveTreeNode(IPubNode sourceTreeNode, IPubNode targetNode)
        {
            try
            {
                if (sourceTreeNode != null && targetNode != null)
                {
                    if (sourceTreeNode.NodeType == NodeType.Outline && (sourceTreeNode.ID == targetNode.ID || targetNode.HasParent(sourceTreeNode)))
                    {
                        return;
                    }
                }

                IPubNode removedTreeNode = sourceTreeNode;

                ((PubNodeCollection)removedTreeNode.Siblings).Remove(removedTreeNode);
                // The old parent's name and ID for the audit entry are read after detaching, from
                // the node's ParentNode link.
                var oldParentText = string.Empty;

                if (sourceTreeNode?.ParentNode != null)
                    oldParentText = sourceTreeNode?.ParentNode.Name;

                long oldParentId = 0L;
                if (removedTreeNode?.ParentNode != null)
                {
                    oldParentId = removedTreeNode.ParentNode.ID;
                }

                long targetNodeId = targetNode.ID;
                long targetParentNodeId = 0L;

                if (targetNode?.ParentNode != null)
                {
                    targetParentNodeId = targetNode.ParentNode.ID;
                }

                // Outline targets receive the node as a child; any other node type receives it as
                // a sibling.
                var isInsertAsChild = targetNode.NodeType == NodeType.Outline;

                IVolume destVolume;
                long oldVolumeId = removedTreeNode.Volume.ID;
                IPubNode sourceParent = this.PubNodeHelperService.SetVolAndSortOrder(isInsertAsChild, targetNode, removedTreeNode, out destVolume);
                if (isInsertAsChild)
                    ((PubNodeCollection)targetNode.ChildNodes).Add(removedTreeNode);
                else
                    ((PubNodeCollection)targetNode.Siblings).Add(removedTreeNode);

                removedTreeNode.NodeAction = NodeAction.Move;
                // Descendants are reassigned only when the volume actually changes.
                if (oldVolumeId != destVolume.ID)
                {
                    removedTreeNode.SetDescendantVolume(destVolume);
                }

                removedTreeNode.UpdateDb();

                // Staying under the same parent is audited as a reorder, anything else as a move.
                // For a sibling drop, the new parent name is the target's parent, or the target
                // itself when it has no parent.
                if (targetNode.NodeType == NodeType.Outline)
                {
                    if (oldParentId == targetNodeId)
                    {
                        this.TrailOrderChanged(removedTreeNode);
                    }
                    else
                    {
                        this.TrailNodeMoved(removedTreeNode, Convert.ToInt64(sourceTreeNode.ID), oldParentText, targetNode.Name);
                    }
                }
                else
                {
                    if (oldParentId == targetParentNodeId)
                    {
                        this.TrailOrderChanged(removedTreeNode);
                    }
                    else
                    {
                        var newParentName = string.Empty;
                        newParentName = targetNode.ParentNode != null ? targetNode.ParentNode.Name : targetNode.Name;

                        this.TrailNodeMoved(removedTreeNode, Convert.ToInt64(sourceTreeNode.ID), oldParentText, newParentName);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("MoveTreeNode thrown " + ex.Message);
            }
        }

        /// <summary>
        /// Audits a reorder. Documents use the template that also records the document ID and
        /// rendition name.
        /// </summary>
        public void TrailOrderChanged(IPubNode sourceNode)
        {
            if (sourceNode.NodeType != NodeType.Document)
            {
                this.ServiceHelper.AuditTrailService.AuditAsync(
                    new TrsHistory(Convert.ToInt64(sourceNode.ID), 10, "AuditTrail.Node.OrderChanged.2", new[] { sourceNode.Name }));
            }
            else
            {
                var documentNode = sourceNode as IDocumentNode;

                this.ServiceHelper.AuditTrailService.AuditAsync(
                    new TrsHistory(Convert.ToInt64(documentNode.ID), 10, "AuditTrail.Node.OrderChanged.4", new[] { documentNode.Name, documentNode.ID.ToString(), documentNode.Document.DmsRendition.Name }));
            }
        }

        /// <summary>
        /// Audits a move under objectKey. Argument order differs: the node template takes name,
        /// type, from and to, and the document template takes from, to, name, ID and rendition.
        /// </summary>
        public void TrailNodeMoved(IPubNode sourceNode, long objectKey, string sourceParenText, string targetNodeText)
        {
            if (sourceNode.NodeType != NodeType.Document)
            {
                this.ServiceHelper.AuditTrailService.AuditAsync(
                    new TrsHistory(objectKey, 10, "AuditTrail.Node.Moved.5",
                                   new string[]
                                       {
                                            sourceNode.Name,
                                            sourceNode.NodeType.ToString(), sourceParenText, targetNodeText
                                       }));
            }
            else
            {
                var documentNode = sourceNode as IDocumentNode;
                this.ServiceHelper.AuditTrailService.AuditAsync(
                    new TrsHistory(objectKey, 10, "AuditTrail.Node.Moved.6",
                                   new string[]
                                       {
                                            sourceParenText, targetNodeText, documentNode.Name, sourceNode.ID.ToString(),
                                            documentNode.Document.DmsRendition.Name
                                       }));
            }
        }

        /// <summary>
        /// Moves selected nodes into the volume of the node that follows them. In ByDocument view a
        /// node carries every following node of its volume along, so the whole run up to the
        /// volume's end changes volume. Example: A and B in volume 1 and C in volume 2; selecting A
        /// moves A and B to volume 2. Any exception is logged and returns false.
        /// </summary>
        public bool MoveToNextVol(IPublication publication, IList<IPubNode> selectedNodes, ViewMode viewMode)
        {
            try
            {
                IList<IPubNode> selectedSortedList = this.SortPublicationNodes(selectedNodes, true, false);
                if (viewMode == ViewMode.ByDocument)
                {
                    foreach (IPubNode node in selectedSortedList)
                    {
                        var relatedNodes = new ArrayList();
                        relatedNodes.Add(node);

                        IPubNode nextNode = node.NextNode;
                        // If the walk reaches the publication's last node while still in the same
                        // volume, the loop stops, and that node's volume, the current one, is
                        // assigned back.
                        while (nextNode.Volume.ID == node.Volume.ID)
                        {
                            if (nextNode.NextNode == null)
                            {
                                break;
                            }

                            relatedNodes.Add(nextNode);
                            nextNode = nextNode.NextNode;
                        }

                        foreach (IPubNode relatedNode in relatedNodes)
                        {
                            relatedNode.Volume = nextNode.Volume;
                            relatedNode.UpdateDb();
                        }
                    }
                }
                else
                {
                    // Other views move only each selected node, into its next node's volume.
                    foreach (IPubNode node in selectedSortedList)
                    {
                        IPubNode nextNode = node.NextNode;
                        node.Volume = nextNode.Volume;
                        node.UpdateDb();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Mirror of MoveToNextVol towards the preceding node's volume. The sort is reversed:
        /// deepest level first, then lower sort order first within a level.
        /// </summary>
        public bool MoveToPrevVol(IPublication publication, IList<IPubNode> selectedNodes, ViewMode viewMode)
        {
            try
            {
                IList<IPubNode> selectedSortedList = this.SortPublicationNodes(selectedNodes, false, true);

                if (viewMode == ViewMode.ByDocument)
                {
                    foreach (IPubNode node in selectedSortedList)
                    {
                        var relatedNodes = new ArrayList();
                        relatedNodes.Add(node);

                        IPubNode prevNode = node.PreviousNode;
                        while (prevNode.Volume.ID == node.Volume.ID)
                        {
                            if (prevNode.PreviousNode == null)
                            {
                                break;
                            }

                            relatedNodes.Add(prevNode);
                            prevNode = prevNode.PreviousNode;
                        }

                        foreach (IPubNode relatedNode in relatedNodes)
                        {
                            relatedNode.Volume = prevNode.Volume;
                            relatedNode.UpdateDb();
                        }
                    }
                }
                else
                {
                    foreach (IPubNode node in selectedSortedList)
                    {
                        IPubNode prevNode = node.PreviousNode;
                        node.Volume = prevNode.Volume;
                        node.UpdateDb();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Merges the selected node's volume into the one before it. The volume's table is deleted,
        /// its nodes from its start node onward are reassigned while they still belong to it, and
        /// the volume is deleted and removed. The remaining volumes are re-added keyed by sort
        /// order and saved, and the merge is audited, with fewer arguments for template
        /// publications. Any exception is logged and returns false.
        /// </summary>
        public bool MergeVolumes(IPublication publication, IPubNode selectedNode)
        {
            try
            {
                var predVol = ((VolumeCollection)publication.Volumes).GetPrevious(selectedNode.Volume) as Volume;

                var curVol = selectedNode.Volume as Volume;
                curVol.DeleteVolumeTable();

                var pubNode = selectedNode.Volume.StartNode as PubNode;
                while (pubNode != null && pubNode.Volume.ID == curVol.ID)
                {
                    pubNode.Volume = predVol;
                    pubNode.UpdateDb();
                    pubNode = pubNode.NextNode as PubNode;
                }

                ((VolumeCollection)publication.Volumes).Compress();

                curVol.DeleteDb();
                ((VolumeCollection)publication.Volumes).Remove(curVol);

                // The collection is rebuilt from a dictionary keyed by sort order; two volumes
                // with the same sort order would make ToDictionary throw into the catch.
                var volumes = publication.Volumes?.Values.Cast<IVolume>()
                    .ToDictionary(x => x.SortOrder, x => x);
                var volumeList = (VolumeCollection)publication.Volumes;
                volumeList.Clear();
                foreach (var volume in volumes)
                {
                    volume.Value.SortOrder = volume.Key;
                    volumeList.Add(volume.Key, volume.Value);
                    volume.Value.UpdateDb();
                }

                // Template publications have no publication type chain, so their audit entry
                // carries only volume and publication names.
                if (curVol.Publication.IsTemplate)
                {
                    //Audit Trail
                    this.ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(publication.ID, 8, "AuditTrail.Volume.Merged.6", new[] { curVol.Name, predVol.Name, curVol.Publication.Name }));
                }
                else
                {
                    //Audit Trail
                    this.ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(publication.ID, 8, "AuditTrail.Volume.Merged.6", new[] { curVol.Name, predVol.Name, curVol.Publication.Name, curVol.Publication.PublicationType.Name, curVol.Publication.PublicationType.Product.Name, curVol.Publication.PublicationType.Product.Category.Name }));
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Merges the document children of publicationNode that have a PDF rendition into one
        /// logical document under a new outline. The first document's record becomes the outline's
        /// document and its node is deleted. The others move under the outline, are omitted from
        /// the table and copy the first one's scaling, bookmark, PDF version and master page
        /// settings. Every merged document's MergeTarget is set to the first document's ID.
        /// </summary>
        public bool MergeNodes(IPubNode publicationNode)
        {
            double sortOrder = 0;
            IPubNode newOutNode = this.CreateOutlineNode();
            newOutNode.Name = "Merged Document";

            if (publicationNode.ChildNodes.Count == 0)
            {
                sortOrder = 1;
            }
            else
            {
                // The new outline goes before all existing children at half the first child's sort
                // order, for example 0.5 when the first is 1.
                sortOrder = ((PubNodeCollection)publicationNode.ChildNodes).GetFirst().SortOrder / 2;
            }

            newOutNode.Volume = publicationNode.Volume;
            newOutNode.SortOrder = sortOrder;
            ((PubNodeCollection)publicationNode.ChildNodes).Add(newOutNode);
            newOutNode.InsertDb();

            var docNodesToMerge = new List<DocumentNode>();

            // The new outline is itself in ChildNodes, but the Document type test skips it.
            foreach (PubNode childNode in publicationNode.ChildNodes)
            {
                if (childNode.NodeType == NodeType.Document)
                {
                    // Only document children that have a PDF rendition are merged. With none, the
                    // empty outline created above is removed and the method returns false.
                    if (childNode.Document.DmsRendition.PdfDmsRendition != null)
                    {
                        docNodesToMerge.Add(childNode as DocumentNode);
                    }
                }
            }

            var mergeTargetDocumentID = -1L;
            if (docNodesToMerge.Count > 0)
            {
                mergeTargetDocumentID = docNodesToMerge[0].Document.ID;
            }
            else
            {
                ((PubNodeCollection)publicationNode.ChildNodes).Remove(newOutNode);
                newOutNode.DeleteDb();
                return false;
            }

            for (int i = 0; i < docNodesToMerge.Count; i++)
            {
                ((PubNodeCollection)(docNodesToMerge[i]).Siblings).Remove(docNodesToMerge[i]);

                if (i == 0)
                {
                    newOutNode.Document = docNodesToMerge[0].Document;
                    newOutNode.Name = docNodesToMerge[0].Name;
                    newOutNode.Document.MergeTarget = mergeTargetDocumentID;
                    newOutNode.IsScaleDown = docNodesToMerge[0].IsScaleDown;
                    ((IOutlineNode)newOutNode).BookmarkOptions = docNodesToMerge[0].BookmarkOptions;
                    newOutNode.Document.UpdateDb();
                }
                else
                {
                    ((PubNodeCollection)newOutNode.ChildNodes).Add(docNodesToMerge[i]);
                    docNodesToMerge[i].OmitFromTable = true;
                    docNodesToMerge[i].IsScaleDown = docNodesToMerge[0].IsScaleDown;
                    docNodesToMerge[i].BookmarkOptions = docNodesToMerge[0].BookmarkOptions;
                    docNodesToMerge[i].Document.MergeTarget = mergeTargetDocumentID;
                    docNodesToMerge[i].Document.BookmarkType = docNodesToMerge[0].Document.BookmarkType;
                    docNodesToMerge[i].Document.OutputPDFVersion = docNodesToMerge[0].Document.OutputPDFVersion;
                    docNodesToMerge[i].Document.MasterPage = docNodesToMerge[0].Document.MasterPage;
                    docNodesToMerge[i].Document.MasterPageType = docNodesToMerge[0].Document.MasterPageType;
                    docNodesToMerge[i].UpdateDb();
                    docNodesToMerge[i].Document.UpdateDb();
                }
            }

            // The first document node is deleted after the loop has detached it; its document
            // record lives on as the outline's document.
            docNodesToMerge[0].DeleteDb();
            newOutNode.UpdateDb();
            publicationNode.LogLogicalMergeAuditTrail();
            return true;
        }

        /// <summary>
        /// Undoes MergeNodes for a merged-section outline. The outline is removed and replaced by a
        /// document node that carries its document and properties, and the merged sub-documents
        /// move back beside it. Returns false unless the node is a merged-section outline with a
        /// parent.
        /// </summary>
        public bool CancelMerge(IPubNode selectedPublicationNode)
        {
            if (selectedPublicationNode != null && selectedPublicationNode.NodeType == NodeType.Outline && selectedPublicationNode.IsMergedSection())
            {
                IPubNode mergeTargetPubNode = selectedPublicationNode.ParentNode;

                if (mergeTargetPubNode == null)
                {
                    return false;
                }

                // Following siblings are collected before the outline is removed, while their
                // sibling links still start from it.
                int nodeCounter = selectedPublicationNode.ChildNodes.Count;
                var secondLevelNodes = new List<IPubNode>();

                IPubNode tNode = selectedPublicationNode.NextSibling;
                while (tNode != null)
                {
                    secondLevelNodes.Add(tNode);
                    tNode = tNode.NextSibling;
                }

                var newSort = selectedPublicationNode.SortOrder;

                ((PubNodeCollection)selectedPublicationNode.Siblings).Remove(selectedPublicationNode);
                selectedPublicationNode.DeleteDb();

                IPubNode rngNode = this.CreateDocumentNode();
                rngNode.Name = selectedPublicationNode.Name;
                rngNode.Volume = selectedPublicationNode.Volume;
                rngNode.IsScaleDown = selectedPublicationNode.IsScaleDown;
                ((IDocumentNode)rngNode).BookmarkOptions = ((IOutlineNode)selectedPublicationNode).BookmarkOptions;
                rngNode.NodeNumber = selectedPublicationNode.NodeNumber;
                rngNode.OutputMapping = selectedPublicationNode.OutputMapping;
                rngNode.ShortTitle = selectedPublicationNode.ShortTitle;
                rngNode.SortOrder = newSort;
                rngNode.Document = selectedPublicationNode.Document;
                rngNode.Document.MergeTarget = -1;
                rngNode.Document.UpdateDb();
                ((PubNodeCollection)mergeTargetPubNode.ChildNodes).Add(rngNode);
                rngNode.InsertDb();

                // Restored sub-documents take consecutive sort orders after the outline's, and
                // following siblings are then shifted by a growing offset. Example: outline at 3
                // with 2 children and siblings at 4 and 5 give document 3, sub-documents 4 and 5,
                // and siblings 4 + 2 = 6 and 5 + 3 = 8.
                foreach (IPubNode mergedPubNode in selectedPublicationNode.ChildNodes)
                {
                    if (mergedPubNode.IsMergedSubDocument())
                    {
                        newSort = newSort + 1;
                        mergedPubNode.SortOrder = newSort;
                        mergedPubNode.Document.MergeTarget = -1;
                        mergedPubNode.Document.UpdateDb();
                        ((PubNodeCollection)mergeTargetPubNode.ChildNodes).Add(mergedPubNode);
                        mergedPubNode.UpdateDb();
                    }
                }

                foreach (IPubNode mergedPubNode in secondLevelNodes)
                {
                    mergedPubNode.SortOrder = mergedPubNode.SortOrder + nodeCounter;
                    mergedPubNode.UpdateDb();
                    nodeCounter = nodeCounter + 1;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Resolves a URL into DMS, volume and object identifiers for two recognized driver names
        /// and returns them as an anonymous object. Returns null when the repository cannot split
        /// the path, a bare object for any other driver name, and the same bare object after a
        /// logged exception.
        /// </summary>
        public object GetDmsInfFromSharePoint(string txtUrl, string driverName)
        {
            var result = new object();
            try
            {
                using (IDmsMetaRepository repo = this.ServiceHelper.GetDmsMetaRepository())
                {
                    string fullPath = this.GetFullPath(txtUrl, driverName);
                    string dmsName;
                    string volumeName;
                    string relativePath;
                    if (!repo.SplitFullName(fullPath, out dmsName, out volumeName, out relativePath))
                        return null;


                    // First driver kind: the file is read from the volume by full path, and the
                    // content type comes from the URL's extension.
                    if (driverName.Equals("SharePoint2013"))
                    {
                        string driverEndpoint = this.ServiceHelper.DmsManager.GetDriverServiceEndpoint(dmsName);
                        DmsVolume spVolume = repo.GetVolume(driverEndpoint, volumeName);

                        string contentType = Path.GetExtension(txtUrl).TrimStart('.');
                        DmsFile file = repo.VolumeGetDmsFileFromPath(spVolume, fullPath, contentType);

                        result = new
                        {
                            dms = dmsName,
                            volume = volumeName,
                            objId = file.NativeObjectID,
                            contentType = file.ContentType
                        };
                    }
                    else if (driverName.Equals("TortenexVault"))
                    {
                        string driverEndpoint = this.ServiceHelper.DmsManager.GetDriverServiceEndpoint(dmsName);
                        string[] splitString = txtUrl.Split(new[] { "#doc_info/" }, StringSplitOptions.RemoveEmptyEntries);
                        volumeName = repo.GetVolumeName(splitString[0], driverEndpoint);

                        string[] documentVersionRenditionDetails = splitString[1].Split('/');

                        result = new
                        {
                            dms = dmsName,
                            volume = volumeName,
                            objId = "DO" + documentVersionRenditionDetails[0] + "@" + documentVersionRenditionDetails[1] + "." + documentVersionRenditionDetails[2]
                        };
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return result;
        }

        private string GetFullPath(string url, string driverName)
        {
            if (!string.IsNullOrEmpty(url))
            {
                if (url.IndexOf(":") >= 0)
                    url = url.Split(':')[1].Trim('/');
            }

            return string.Format("{0}{1}{2}", driverName, Path.AltDirectorySeparatorChar, url)
                .Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Renders a one-page PDF preview of a node's tab label into a temporary file in the
        /// session folder and returns its path. Returns null with a message when tab positions or
        /// the tab template are missing or when no temp path is obtained. Drawing errors are
        /// reported through errorMessage while the path is still returned.
        /// </summary>
        public string CreateTabView(IPubNode node, ref string errorMessage)
        {
            Hashtable tabs = this.GetTabPositions(node);

            if (tabs == null || tabs.Count == 0)
            {
                errorMessage = "Tab information is corrupt.";
                return null;
            }

            if (node.Publication.Tab == null)
            {
                errorMessage = "No Tab Template is specified.";
                return null;
            }

            string name = string.Empty;
            string temp = string.Empty;

            ITabProcessor tabProcessor =
                this.CreateTabProcessor(
                node.Publication.Tab.TabTemplate.Document);
            // A template whose document cannot be opened returns null without a message.
            if (tabProcessor.Document == null)
                return null;

            VELTATIA.TRS.Common.PDF.Interface.IDocument outDoc = this.CreatePdfDocument();

            if (tabProcessor != null)
            {
                try
                {
                    outDoc.CreateNew();
                    if (!string.IsNullOrEmpty(this.GetServiceHelper().LoginService.SessionFolder))
                    {
                        temp = this.CreatePageCounter()
                            .GetPublisherTempFilePath(
                                ".pdf",
                                this.GetServiceHelper().LoginService.SessionFolder + "\\",
                                null);
                    }

                    // An empty session folder leaves temp empty, and the method stops here.
                    if (temp == string.Empty)
                    {
                        errorMessage = "Error creating temporary file or retrieving session folder.";
                        return null;
                    }

                    IPage page = null; // page to generate tab view

                    try
                    {
                        ITabTemplate tempTab = node.Publication.Tab.TabTemplate;

                        int pageWidth = 0;
                        int pageHeight = 0;

                        // Page size from the template: centimetres are first divided by 2.54, then
                        // scaled by 10000 and by 72, with 5000 added to the width before integer
                        // conversion. Example: 2.54 cm by 2.54 cm gives width (10000 + 5000) * 72
                        // = 1080000 and height 10000 * 72 = 720000.
                        if (string.Compare(tempTab.Unit, "cm", true) == 0)
                        {
                            pageWidth = System.Convert.ToInt32(tempTab.Width / 2.54 * 10000 + 5000) * 72;
                            pageHeight = System.Convert.ToInt32(tempTab.Height / 2.54 * 10000) * 72;
                        }
                        else
                        {
                            pageWidth = System.Convert.ToInt32(tempTab.Width * 10000 + 5000) * 72;
                            pageHeight = System.Convert.ToInt32(tempTab.Height * 10000) * 72;
                        }

                        page = outDoc.CreateNewPage(pageWidth, pageHeight, outDoc.PageCount);

                        IText text = this.CreatePdfText();
                        // The node's position within its volume picks the tab slot, wrapping by
                        // the template's position count: position 5 with 4 positions gives slot 1.
                        // A node absent from the table reads null, which Convert.ToInt32 turns
                        // into 0.
                        tabProcessor.CurrentPosition = System.Convert.ToInt32(tabs[node.ID]) % tabProcessor.PositionCount;

                        string format = string.Empty;
                        var tempName = node.Name;
                        try
                        {
                            // The publication's tab format is used, swapped for the
                            // node-number-plus-title format when it equals the plain title format
                            // and the tab uses node numbers. With no tab format, one of those two
                            // is picked by UseNodeNumber.
                            if (node.Publication.PubOptions != null && node.Publication.PubOptions.TabFormat.Trim() != string.Empty)
                            {
                                if (node.Publication.PubOptions.TabFormat == this.CreatePublishHelper().FormatNodeTitle &&
                                    node.Publication.Tab.UseNodeNumber)
                                {
                                    format = this.CreatePublishHelper().FormatNodeNumberNodeTitle;
                                }
                                else
                                {
                                    format = node.Publication.PubOptions.TabFormat;
                                }
                            }
                            else
                            {
                                if (node.Publication.Tab.UseNodeNumber)
                                {
                                    format = this.CreatePublishHelper().FormatNodeNumberNodeTitle;
                                }
                                else
                                {
                                    format = this.CreatePublishHelper().FormatNodeTitle;
                                }
                            }

                            text.Text = this.GetPubVariableEvaluator().EvaluateVariables(format, node, 0);
                        }
                        catch
                        {
                            // If evaluation fails, the plain node name is shown and a warning is
                            // returned.
                            text.Text = tempName;
                            errorMessage = "Evaluating variables failed.  Node title will be used for preview.";
                        }

                        text.FontFamily = tabProcessor.FontName; // Fonts name
                        // Font size is scaled by 10000, like the page dimensions.
                        text.FontSize = System.Convert.ToInt32(tabProcessor.FontSize * 10000);
                        text.Alignment = tabProcessor.Alignment;

                        IMultiLineHelper helper = this.CreateMultiLineHelper();
                        // More than one wrapped line only adds a warning; all lines are still
                        // drawn.
                        IList lines = helper.GetMultilineLabel(text, tabProcessor.ShapeRect.Width);
                        if (lines.Count > 1)
                        {
                            errorMessage = "Warning: Tab title exceeds tab shape's boundary. Tab text will be wrapped. Any more than two lines will not fit within the printable ClientRegion of a tab.";
                        }

                        int width = 0;
                        // The baseline uses the template width scaled as for the page but without
                        // the added 5000, plus 360000, minus the shape's Y.
                        int baseLine = System.Convert.ToInt32(node.Publication.Tab.TabTemplate.Width * 10000) * 72 + 360000 -
                                       tabProcessor.ShapeRect.Y;

                        int i = 0;
                        // n counts down while i counts up: face-out tabs draw lines from last to
                        // first, others from first to last. Each line's first coordinate is
                        // baseLine + Height*i - 3*Height*i, so it falls by 2*Height per line; with
                        // Height 100 the second line sits 200 below the first.
                        for (int n = lines.Count - 1; n >= 0; n--)
                        {
                            text.Text = (node.Publication.Tab.IsFaceOut ? lines[n] : lines[i]) as string;
                            int height2 = text.Height * i * 3;
                            // Alignment 0 uses the full shape width, 1 the midpoint of shape width
                            // and text width, and 2 the text width. Any other value keeps the
                            // previous line's width, starting at 0.
                            switch (tabProcessor.Alignment)
                            {
                                case 0:
                                    width = tabProcessor.ShapeRect.Width;
                                    break;
                                case 1:
                                    width = (tabProcessor.ShapeRect.Width + text.Width) / 2;
                                    break;
                                case 2:
                                    width = text.Width;
                                    break;
                            }

                            // Face-out tabs are drawn at angle 90 and shifted back by the text
                            // width; others are drawn at -90. The angle is reset to 0 after each
                            // stamp.
                            if (node.Publication.Tab.IsFaceOut)
                            {
                                text.Angle = 90;
                                page.StampText(baseLine + text.Height * i - height2, pageHeight - tabProcessor.ShapeRect.Left - tabProcessor.ShapeRect.Width + width - text.Width, 0, 0, text);
                                text.Angle = 0;
                            }
                            else
                            {
                                text.Angle = -90;
                                page.StampText(baseLine + text.Height * i - height2, pageHeight - tabProcessor.ShapeRect.Left - tabProcessor.ShapeRect.Width + width, 0, 0, text);
                                text.Angle = 0;
                            }

                            page.Renew();
                            i++;
                        }

                        // Saved before the page is closed in the finally block below.
                        outDoc.SaveExLinearize(temp, 1, 4, true);
                    }
                    finally
                    {
                        if (page != null)
                        {
                            page.Close();
                            page = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    errorMessage = "Error displaying tab. The following exception occurred: " + ex.Message;
                }
                finally
                {
                    // Cleanup runs whether drawing succeeded or not: the document is closed,
                    // released if it is a COM object, and the tab processor is cleaned up.
                    outDoc.Close();

                    if (outDoc != null)
                    {
                        if (Marshal.IsComObject(outDoc)) Marshal.ReleaseComObject(outDoc);
                    }

                    outDoc = null;
                    tabProcessor.CleanUp();
                }
            }
            else
            {
                errorMessage = "Tab template not found or corrupt. Tab view failed.";
                return null;
            }

            return temp;
        }

        /// <summary>
        /// Numbers tab nodes in flattened publication order, restarting at 0 for each volume. The
        /// reset comes after a node is checked, so a tab that ends a volume keeps its number and
        /// the next volume starts again at 0. Example: tabs T1 and T2 in volume 1 and T3 in volume
        /// 2 get 0, 1 and 0.
        /// </summary>
        public Hashtable GetTabPositions(IPubNode node)
        {
            Hashtable tabs = new Hashtable();

            var flatNodes = (node.Publication.RootNode as IOutlineNode).GetFlatNodes();

            int pos = 0;

            foreach (IPubNode flatNode in flatNodes)
            {
                if (flatNode.NodeType == NodeType.Tab)
                {
                    tabs.Add(flatNode.ID, pos);

                    pos++;
                }

                if (flatNode.ID == flatNode.Volume.EndNode.ID)
                {
                    pos = 0;
                }
            }

            return tabs;
        }
    }
}
