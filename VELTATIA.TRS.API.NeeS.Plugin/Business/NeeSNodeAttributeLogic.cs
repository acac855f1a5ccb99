/*
 * Serves a publication's node attribute pad. It loads a publication, finds one node by ID and
 * builds a display model from the node's type-specific settings, its bound DMS document, the DMS
 * file attributes and its volume. It also writes edited models back onto the node, its document,
 * cover page, table content or volume, saving each through UpdateDb. Collaborators come in as
 * Unity factory delegates, and most are resolved once into cached fields. Reads go through
 * CreateNodeAttribute, PopulateDocumentNodeAttributes and LoadDmsAttributes, which log in to the
 * DMS and, when AllowDmsFileCaching is on, reuse per-user, per-publication dictionaries of fetched
 * files and attributes. Saves go from the public SaveNodeAttribute through a JSON round trip into
 * a concrete model type, then through type-specific overloads and SaveVolumeObject.
 */
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Pub.Framework.Logic;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Common.Win.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Logic;
using VELTATIA.TRS.Pub.Main.Logic;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// Builds on PublicationBrowserLogic, whose GetPublicationLogicService,
    /// PublicationBrowserService, ServiceHelper, PluginConfig and PubProduct members are used by
    /// every public entry point to load the publication and find the selected node.
    /// </summary>
    public class NeeSNodeAttributeLogic : PublicationBrowserLogic
    {
        /// <summary>
        /// Logger named after the declaring type. It is used for both debug traces of config read
        /// failures and error reports from DMS and save paths.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// These backing fields stay null until the matching property first resolves its injected
        /// factory. After that, the same instance is returned for the lifetime of this logic
        /// object.
        /// </summary>
        private NodeAttributePadLogic _nodeAttributePadLogic;
        private IDmsHelperUtilities _dmsHelperUtilities;
        private IAttributeMapping _attMapping;
        private ICacheFactory _cacheFactory;
        private IUserService _userService;
        private IDBNodeRepository _dbNodeRepository;

        /// <summary>
        /// Unity sets this factory delegate. It is not called directly but through
        /// NodeAttributePadLogicService, so one pad logic instance is created per object.
        /// </summary>
        [Dependency]
        public Func<NodeAttributePadLogic> NodeAttributePadLogic { get; set; }

        /// <summary>
        /// Invokes the factory on first access only and caches the result. If the factory was never
        /// injected, the property returns null on every access and calls on it will throw.
        /// </summary>
        public NodeAttributePadLogic NodeAttributePadLogicService
        {
            get
            {
                if (this._nodeAttributePadLogic == null && NodeAttributePadLogic != null)
                {
                    this._nodeAttributePadLogic = NodeAttributePadLogic();
                }
                return _nodeAttributePadLogic;
            }
        }

        /// <summary>
        /// This factory is invoked on every use in GenerateOutputLocation rather than cached, so
        /// each call resolves a config service afresh.
        /// </summary>
        [Dependency]
        public Func<IConfig> GetConfigService { get; set; }

        /// <summary>
        /// Get active instance of DmsHelperUtilities instead of every time resolve it
        /// </summary>
        [Dependency]
        public Func<IDmsHelperUtilities> GetDmsHelperUtilities { get; set; }

        /// <summary>
        /// Property to cache value
        /// </summary>
        public IDmsHelperUtilities DmsHelperUtilities
        {
            get
            {
                // Same lazy pattern as the other services: the factory runs once, and later reads
                // reuse the cached helper. A missing factory leaves the result null and retries on
                // the next access.
                if (_dmsHelperUtilities == null && GetDmsHelperUtilities != null)
                {
                    this._dmsHelperUtilities = GetDmsHelperUtilities();
                }
                return _dmsHelperUtilities;
            }
        }

        /// <summary>
        /// Get active instance of DmsRendition instead of every time resolve it
        /// </summary>
        [Dependency]
        public Func<IDmsRendition> GetDmsRenditionService { get; set; }

        /// <summary>
        /// Get active instance of AttributeMapping instead of every time resolve it
        /// </summary>
        [Dependency]
        public Func<IAttributeMapping> CreateAttributeMapping { get; set; }

        /// <summary>
        /// Property to cache value
        /// </summary>
        public IAttributeMapping GetAttributeMapping
        {
            get
            {
                if (this._attMapping == null && CreateAttributeMapping != null)
                {
                    this._attMapping = CreateAttributeMapping();
                }
                return _attMapping;
            }
        }
        /// <summary>
        /// Get active instance of TemplateLogic instead
        /// of every time resolve it
        /// </summary>
        [Dependency]
        public Func<TemplateLogic> GetTemplateLogic { get; set; }

        /// <summary>
        /// Cache manager factory used by PopulateDocumentNodeAttributes and LoadDmsAttributes to
        /// get a cache scoped to the user name and this class's full type name.
        /// </summary>
        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }

        /// <summary>
        /// Resolved once and reused. Both DMS caching paths go through it even when caching is off,
        /// so a null factory would fail those reads.
        /// </summary>
        public ICacheFactory CacheFactory
        {
            get
            {
                if (this._cacheFactory == null && GetCacheFactory != null)
                {
                    this._cacheFactory = GetCacheFactory();
                }

                return this._cacheFactory;
            }
        }

        /// <summary>
        /// Supplies the user service that ConvertDateTimeAttributeToUserTimeZone uses to look up
        /// the current user's time zone.
        /// </summary>
        [Dependency]
        public Func<IUserService> GetUserService { get; set; }

        /// <summary>
        /// Property to cache value
        /// </summary>
        public IUserService UserService
        {
            get
            {
                if (_userService == null && GetUserService != null)
                {
                    this._userService = GetUserService();
                }
                return _userService;
            }
        }

        /// <summary>
        /// Repository used only by SaveReplacedNodes to write batched text replacements in one
        /// call.
        /// </summary>
        [Dependency]
        public Func<IDBNodeRepository> GetDBNodeRepository { get; set; }

        /// <summary>
        /// Resolved lazily like the other services. It is protected, so subclasses share the same
        /// cached instance.
        /// </summary>
        protected IDBNodeRepository DBNodeRepository
        {
            get
            {
                if (_dbNodeRepository == null && GetDBNodeRepository != null)
                {
                    this._dbNodeRepository = GetDBNodeRepository();
                }
                return _dbNodeRepository;
            }
        }

        /// <summary>
        /// Tri-state holder: null means the preference has not been read yet. After the first read
        /// it keeps the decided value for this instance.
        /// </summary>
        private bool? _allowDmsFileCaching = null;

        /// <summary>
        /// Reads the per-user preference once per instance. The property key is the fixed prefix
        /// plus the login user's name. Only the text "true", compared case-insensitively, turns
        /// caching on. Because the field is set to false before the lookup, a lookup that throws
        /// still leaves later calls returning false.
        /// </summary>
        public bool AllowDmsFileCaching
        {
            get
            {
                if (_allowDmsFileCaching.HasValue)
                {
                    // We have already determined the value, simply return it
                    return _allowDmsFileCaching.Value;
                }

                // By default we don't want to cache DMS files by each node attribute pad query
                // but we want to allow per user to override it in Manager's preference
                _allowDmsFileCaching = false;

                // Check the VELTATIA preference
                object propertyValue = ServiceHelper.PropertyService.GetProperty("NodeAttribute.AllowDmsFileCaching." + ServiceHelper.LoginService.User.Name);

                if (propertyValue != null)
                {
                    // There was user preference in Manager to set the value, use it
                    _allowDmsFileCaching = propertyValue.ToString().ToLower() == "true";
                    // Example: a stored value of "True" becomes "true" after ToLower, so caching
                    // is enabled and this instance keeps returning true.
                    return _allowDmsFileCaching.Value;
                }
                else
                {
                    // No user preference set, use the default option

                    return _allowDmsFileCaching.Value;
                }
            }
        }

        /// <summary>
        /// Maps the UpdateDocBindType plugin setting to "LATEST" or "CURRENT". Only a
        /// case-insensitive "latest" gives "LATEST". Missing, blank, unrecognised or unreadable
        /// settings give "CURRENT". The local starts empty on each call, so the setting is read
        /// again every time.
        /// </summary>
        public string UpdateDocumentBindVersionType()
        {
            string UpdateDocumentBindVersion = string.Empty;

            if (UpdateDocumentBindVersion == string.Empty)
            {
                try
                {
                    // Example: "Latest" lowercases to "latest" and returns "LATEST". "newest"
                    // falls to the final else and returns "CURRENT".
                    string value = PluginConfig.GetConfigValue("UpdateDocBindType");
                    // Default to CURRENT if reading setting was failed
                    if (StringHelper.IsNullOrEmpty(value, true))
                    {
                        UpdateDocumentBindVersion = "CURRENT";
                    }
                    else if (value.ToLower() == "current")
                    {
                        UpdateDocumentBindVersion = "CURRENT";
                    }
                    else if (value.ToLower() == "latest")
                    {
                        UpdateDocumentBindVersion = "LATEST";
                    }
                    else
                    {
                        UpdateDocumentBindVersion = "CURRENT";
                    }
                }
                catch (Exception e)
                {
                    // A config read failure is logged only at debug level and resolves to the
                    // default rather than propagating.
                    Log.Debug("UpdateDocumentBindVersionType", e);
                    UpdateDocumentBindVersion = "CURRENT";
                }
            }

            return UpdateDocumentBindVersion;
        }

        /// <summary>
        /// Returns the DisableUpdateDocBindMessage setting parsed as a boolean. It is true only
        /// when the setting parses to true. Blank text, "false", or text that Convert.ToBoolean
        /// rejects with a FormatException (caught below) all give false.
        /// </summary>
        private bool UpdateDocumentBindVersionDisableMessagePrompt()
        {
            NullableBool updateDocumentBindVersionDisableMessagePrompt = NullableBool.NULL;

            if (updateDocumentBindVersionDisableMessagePrompt == NullableBool.NULL)
            {
                try
                {
                    // Get value from setting file
                    string value = PluginConfig.GetConfigValue("DisableUpdateDocBindMessage");
                    // Default to TRUE if reading setting was failed
                    if (StringHelper.IsNullOrEmpty(value, true) || !Convert.ToBoolean(value))
                    {
                        // Reached for blank or false settings. This TRUE flag maps to a false
                        // return value at the end.
                        updateDocumentBindVersionDisableMessagePrompt = NullableBool.TRUE;
                    }
                    else
                    {
                        // Reached only when the setting parses to true. This FALSE flag is the one
                        // case where the method returns true.
                        updateDocumentBindVersionDisableMessagePrompt = NullableBool.FALSE;
                    }
                }
                catch (Exception e)
                {
                    Log.Debug("UpdateDocumentBindVersionDisableMessagePrompt", e);
                    updateDocumentBindVersionDisableMessagePrompt = NullableBool.TRUE;
                }
            }

            // Inverts the stored flag. Example: setting "True" leads to NullableBool.FALSE, so the
            // comparison yields true.
            return updateDocumentBindVersionDisableMessagePrompt == NullableBool.FALSE;
        }

        /// <summary>
        /// Passes the HTTP context accessor to PublicationBrowserLogic. All other dependencies
        /// arrive later through the Unity property factories.
        /// </summary>
        public NeeSNodeAttributeLogic(Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor)
          : base(httpContextAccessor)
        {
        }

        /// <summary>
        /// Returns the bookmarks of the selected node's document, re-read with refreshFromDBorDoc
        /// set. Nodes without a document, or with no bookmark collection, give an empty list. Any
        /// exception is logged and thrown again to the caller.
        /// </summary>
        public async Task<IList<BookmarkNodeModel>> ShowBookMarks(long pubId, long selectedNodeId, CancellationToken cancellationToken)
        {
            List<BookmarkNodeModel> ListBookMark = new List<BookmarkNodeModel>();
            try
            {
                IPublication pub = await GetPublicationLogicService.GetPublication(pubId, true);
                // FilterPubNodes searches the root's child nodes for the one requested ID.
                // SingleOrDefault gives null when nothing matches and throws
                // InvalidOperationException if more than one node comes back.
                IPubNode node = PublicationBrowserService.FilterPubNodes(pub.RootNode.ChildNodes, new long[] { selectedNodeId }, cancellationToken).SingleOrDefault();
                if (node.GetDocument() != null)
                {
                    // The explicit cast lets a null result pass through to the check below. A
                    // collection of another runtime type would raise InvalidCastException, which
                    // the catch logs and throws again.
                    var nodeBookmarks = (PubBookmarkCollection)node.GetBookmarksFromPubClient(refreshFromDBorDoc: true);
                    if (nodeBookmarks == null)
                    {
                        return await Task.FromResult(ListBookMark);
                    }
                    else
                    {
                        return await RefreshBookmarkTree(nodeBookmarks);
                    }
                }
                else
                {
                    return await Task.FromResult(ListBookMark);
                }
            }
            catch (Exception ex)
            {
                Log.Error("ShowBookMarks", ex);
                // Logged here, then thrown again so the caller still sees the failure.
                throw ex;
            }
        }

        /// <summary>
        /// Gets node attribute.
        /// </summary>
        /// <param name="pubId">The publication id.</param>
        /// <param name="selectedNodeId">The selected node id.</param>
        /// <returns><see cref="PublicationNodeModel"/>.</returns>
        public async Task<PublicationNodeModel> GetNodeAttribute(long pubId, long selectedNodeId, bool isEnablePageCount, CancellationToken cancellationToken)
        {
            // Loads the publication with the same true flag used by every entry point in this
            // class, then checks cancellation between steps. A cancelled request returns null
            // instead of a partial model.
            IPublication pub = await GetPublicationLogicService.GetPublication(pubId, true);
            if (cancellationToken.IsCancellationRequested)
                return null;
            IPubNode node = PublicationBrowserService.FilterPubNodes(pub.RootNode.ChildNodes, new long[] { selectedNodeId }, cancellationToken).SingleOrDefault();
            if (cancellationToken.IsCancellationRequested)
                return null;
            // The type-specific attribute model is built by CreateNodeAttribute. That call may
            // contact the DMS for document and outline nodes, so it is the slowest step here.
            PublicationNodeModel response = new PublicationNodeModel(node, null)
            {
                NodeAttribute = CreateNodeAttribute(node, isEnablePageCount)
            };

            // The volume's stored output location is replaced with GenerateOutputLocation's result
            // only when it is non-empty. If the volume has no output rendition, that result is
            // null, so the model then shows no location.
            if (response.VolumeObject != null && !string.IsNullOrEmpty(response.VolumeObject.OutputLocation))
            {
                response.VolumeObject.OutputLocation = GenerateOutputLocation(node.Volume);
            }

            return await Task.FromResult(response);
        }

        /// <summary>
        /// Get all versions under source node
        /// </summary>
        /// <param name="pubId"></param>
        /// <param name="selectedNodeId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IList<string>> GetDmsFileVersions(long pubId, long selectedNodeId, CancellationToken cancellationToken)
        {
            IPublication pub = await GetPublicationLogicService.GetPublication(pubId, true);
            IPubNode node = PublicationBrowserService.FilterPubNodes(pub.RootNode.ChildNodes, new long[] { selectedNodeId }, cancellationToken).SingleOrDefault();
            // Lists the DMS versions of the node's bound file through the helper utilities. A node
            // ID with no match passes null to the helper.
            return await Task.FromResult(DmsHelperUtilities.GetDmsFileVersions(node));
        }

        /// <summary>
        /// Saves node attribute.
        /// </summary>
        /// <param name="pubId">The publication id.</param>
        /// <param name="selectedNode">The selected node.</param>
        /// <returns><see cref="PublicationNodeModel"/>.</returns>
        public async Task<PublicationNodeModel> SaveNodeAttribute(long pubId, PublicationNodeModel selectedNode, CancellationToken cancellationToken)
        {
            // Saving reloads the publication and locates the node by the model's ID, so the stored
            // node, not the incoming model, decides which type-specific save runs.
            IPublication pub = await GetPublicationLogicService.GetPublication(pubId, true);

            IPubNode node = PublicationBrowserService.FilterPubNodes(pub.RootNode.ChildNodes, new long[] { selectedNode.ID }, cancellationToken).SingleOrDefault(); ;
            try
            {
                // Serializing the incoming attribute and deserializing it into a concrete type
                // chosen from the stored node's NodeType lets the overloads below receive the
                // model class that matches the node, whatever object was posted.
                string json = JsonConvert.SerializeObject(selectedNode.NodeAttribute);
                Type nodeAttributeTypeInfo = typeof(NodeAttributeOutlineModel);
                // Outline nodes and any type not listed keep the outline model chosen above. Tab
                // and placeholder nodes get their own models but have no type-specific overload in
                // the save step.
                switch (node.NodeType)
                {
                    case NodeType.Document:
                        nodeAttributeTypeInfo = typeof(NodeAttributeDocumentModel);
                        break;
                    case NodeType.Table:
                        nodeAttributeTypeInfo = typeof(NodeAttributeTableModel);
                        break;
                    case NodeType.CoverPage:
                        nodeAttributeTypeInfo = typeof(NodeAttributeCoverPageModel);
                        break;
                    case NodeType.NodeCoverPage:
                        nodeAttributeTypeInfo = typeof(NodeAttributeNodeCoverPageModel);
                        break;
                    case NodeType.Slip:
                        nodeAttributeTypeInfo = typeof(NodeAttributeSlipSheetModel);
                        break;
                    case NodeType.Tab:
                        nodeAttributeTypeInfo = typeof(NodeAttributeTabModel);
                        break;
                    case NodeType.Placeholder:
                        nodeAttributeTypeInfo = typeof(NodeAttributePlaceholderModel);
                        break;
                }
                // A null result, for example from JSON text "null", skips the attribute save but
                // still lets the volume save below run.
                AbstractNodeAttributeModel nodeAttributeTypeObject = JsonConvert.DeserializeObject(json, nodeAttributeTypeInfo) as AbstractNodeAttributeModel;

                if (nodeAttributeTypeObject != null)
                {
                    // A false result from the attribute save ends the request with null before any
                    // volume changes are applied.
                    if (!SaveNodeAttribute(node, nodeAttributeTypeObject))
                    {
                        return null;
                    }
                }

                // The volume save's own true or false result is not checked. A refused lock change
                // or duplicate name still returns a refreshed model.
                if (selectedNode.VolumeObject != null)
                {
                    SaveVolumeObject(node, selectedNode);
                }
            }
            catch (Exception)
            {
                // Exceptions reaching this point, such as a null node when no ID matched, produce
                // a null response and nothing is logged here.
                return null;
            }

            // The response is rebuilt from the node after the writes, so it reflects what was
            // applied in memory rather than echoing the request.
            return await Task.FromResult(new PublicationNodeModel(node));
        }

        /// <summary>
        /// Copies the fields shared by all node types, dispatches to the overload for the node's
        /// type, then saves the node. The shared fields are assigned before the try, so they stay
        /// changed in memory even when a later step fails and false is returned.
        /// </summary>
        private bool SaveNodeAttribute(IPubNode node, AbstractNodeAttributeModel nodeAttributeModel)
        {
            node.Name = nodeAttributeModel.Name;
            node.NodeNumber = nodeAttributeModel.NodeNumber;
            node.ShortTitle = nodeAttributeModel.ShortName;
            node.OutputMapping = nodeAttributeModel.OutputMapping;
            node.IsScaleDown = nodeAttributeModel.ScalingType;
            node.OmitFromTable = nodeAttributeModel.OmitFromTable;

            // Any exception from the overloads, including DMS failures thrown again by
            // SaveCommonDocumentNodeAttribute, is swallowed here and reported as false.
            try
            {

                // Each case uses `as` to give the argument the static type that selects the
                // matching overload at compile time. The overloads' own return values are not
                // used, so a false from them does not stop node.UpdateDb.
                switch (node.NodeType)
                {
                    case NodeType.Outline:
                        SaveNodeAttribute(node, nodeAttributeModel as NodeAttributeOutlineModel);
                        break;
                    case NodeType.Document:
                        SaveNodeAttribute(node, nodeAttributeModel as NodeAttributeDocumentModel);
                        break;
                    case NodeType.Table:
                        SaveNodeAttribute(node, nodeAttributeModel as NodeAttributeTableModel);
                        break;
                    case NodeType.CoverPage:
                        SaveNodeAttribute(node, nodeAttributeModel as NodeAttributeCoverPageModel);
                        break;
                    case NodeType.NodeCoverPage:
                        SaveNodeAttribute(node, nodeAttributeModel as NodeAttributeNodeCoverPageModel);
                        break;
                    case NodeType.Slip:
                        SaveNodeAttribute(node, nodeAttributeModel as NodeAttributeSlipSheetModel);
                        break;
                }
                // Saves the node row after the type-specific work, which also covers changes like
                // the slip sheet colour that their overload does not save itself.
                node.UpdateDb();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// For outlines that carry an attachment, applies bookmark options and the nested document
        /// settings. For merged sections, it then pushes settings onto each merged document node.
        /// Merged sub-documents are skipped if the attachment save returned false.
        /// </summary>
        private bool SaveNodeAttribute(IPubNode node, NodeAttributeOutlineModel nodeAttributeModel)
        {
            IOutlineNode outlineNode = node as IOutlineNode;
            bool saveCommonDocument = true;
            // HasAttachment is read through IOutlineNode, so this overload expects the node to
            // implement that interface.
            if (outlineNode.HasAttachment)
            {
                outlineNode.BookmarkOptions = nodeAttributeModel.BookmarkOptions;
                saveCommonDocument = SaveCommonDocumentNodeAttribute(outlineNode, nodeAttributeModel.NodeAttributeDocument);

            }

            // Merged-section handling runs even when the outline has no attachment, because
            // saveCommonDocument starts as true.
            if (saveCommonDocument && node.IsMergedSection())
            {
                foreach (IDocumentNode subNode in outlineNode.GetMergedDocumentNodes())
                {
                    DocumentNode docNode = (DocumentNode)subNode;
                    // The variable is overwritten on each iteration, so the method returns the
                    // result of the last merged sub-document only.
                    saveCommonDocument = SaveMergedSubDocument(docNode, nodeAttributeModel);
                }
            }
            return saveCommonDocument;
        }

        /// <summary>
        /// Stores the bookmark options as a long on the data model, then applies page range, master
        /// page, bind version and output settings through the shared document save.
        /// </summary>
        private bool SaveNodeAttribute(IPubNode node, NodeAttributeDocumentModel nodeAttributeModel)
        {
            IDocumentNode documentNode = node as IDocumentNode;
            // The enum is cast to long because the data model holds the raw numeric value.
            documentNode.DataModel.BookMarkOptions = (long)nodeAttributeModel.BookmarkOptions;

            return SaveCommonDocumentNodeAttribute(documentNode, nodeAttributeModel);
        }

        /// <summary>
        /// Replaces the table's bookmark levels, go-to level and match rules with the posted
        /// values. It then sets bookmark options on both the data model and the node, and saves the
        /// table content. The node row is saved by the caller.
        /// </summary>
        private bool SaveNodeAttribute(IPubNode node, NodeAttributeTableModel nodeAttributeModel)
        {
            ITableNode tableNode = node as ITableNode;

            tableNode.TableContent.BookmarkLevels = nodeAttributeModel.TableContentObject.BookmarkLevels;
            tableNode.TableContent.GoToLevel = nodeAttributeModel.TableContentObject.GoToLevel;

            // A fresh collection is built, so rules missing from the request are dropped rather
            // than merged with existing ones.
            TableMatchRules rules = new TableMatchRules();
            foreach (var rule in nodeAttributeModel.TableContentObject.Rules)
            {
                rules.Add(new TableMatchRule(rule.RuleType, rule.MatchAction, rule.MatchString, rule.IgnoreCase, rule.IsSimpleRule));
            }
            tableNode.TableContent.MatchRules = rules;

            // Bookmark options are written in two places: the data model as a long and the node
            // property as the enum.
            tableNode.DataModel.BookMarkOptions = (long)nodeAttributeModel.BookmarkOptions;
            tableNode.BookmarkOptions = nodeAttributeModel.BookmarkOptions;
            // Only the table content is saved here. The node's own UpdateDb happens after the
            // dispatch in the caller.
            tableNode.TableContent.UpdateDb();
            return true;
        }

        /// <summary>
        /// Applies cover page settings to the volume's cover page. Nothing happens unless the
        /// publication has a cover page. Returns true in every path that does not throw.
        /// </summary>
        private bool SaveNodeAttribute(IPubNode node, NodeAttributeCoverPageModel nodeAttributeModel)
        {
            ICoverNode coverNode = node as ICoverNode;
            // A publication without a cover page leaves the request ignored and still reports
            // success.
            if (coverNode.Publication.CoverPage != null)
            {
                // A volume lacking its own cover page first gets a saved copy of the
                // publication's, so the settings below never write to the shared publication cover
                // page.
                if (coverNode.Volume.CoverPage == null)
                {
                    this.CreateCoverPageForVolume(coverNode.Volume);
                }
                ICoverPage coverPage = coverNode.Volume.CoverPage;
                // Master page resolution: Custom with no page clears it, PubDefault and VolDefault
                // copy the publication or volume master page, and anything else is looked up by
                // ID. Custom with a page set also takes the lookup branch.
                if (nodeAttributeModel.MasterPageType == MasterPageType.Custom && nodeAttributeModel.MasterPage == null)
                {
                    coverPage.MasterPage = null;
                }
                else if (nodeAttributeModel.MasterPageType == MasterPageType.PubDefault)
                {
                    coverPage.MasterPage = coverNode.Publication.MasterPage;
                }
                else if (nodeAttributeModel.MasterPageType == MasterPageType.VolDefault)
                {
                    coverPage.MasterPage = coverNode.Volume.MasterPage;
                }
                else
                {
                    // Linear search of all master pages by ID. If no ID matches, the cover page
                    // keeps its previous master page while the type below still changes.
                    foreach (IMasterPage mp in this.GetTemplateLogic.Invoke().GetMasterPageService.Invoke().GetMasterPageList())
                    {
                        if (mp.ID == nodeAttributeModel.MasterPage.ID)
                        {
                            coverPage.MasterPage = mp;
                            break;
                        }
                    }
                }
                // The type is stored even if the lookup above found nothing.
                coverPage.MasterPageType = nodeAttributeModel.MasterPageType;
                coverPage.CountAsPage = nodeAttributeModel.CountAsPage;
                coverPage.UpdateDb();
            }
            return true;
        }

        /// <summary>
        /// Node-level cover page save. It uses the node's own cover page and skips silently when
        /// there is none. Unlike the volume cover page, it never creates one and does not store
        /// MasterPageType.
        /// </summary>
        private bool SaveNodeAttribute(IPubNode node, NodeAttributeNodeCoverPageModel nodeAttributeModel)
        {
            INodeCoverPageNode nodeCover = node as INodeCoverPageNode;
           if(nodeCover.CoverPage != null)
            {
                ICoverPage coverPage = nodeCover.CoverPage;
                if (nodeAttributeModel.MasterPageType == MasterPageType.Custom && nodeAttributeModel.MasterPage == null)
                {
                    coverPage.MasterPage = null;
                }
                else if (nodeAttributeModel.MasterPageType == MasterPageType.PubDefault)
                {
                    // PubDefault here means the master page of the publication's default node
                    // cover page, not the publication's master page.
                    coverPage.MasterPage = nodeCover.Publication.DefaultNodeCoverPage.MasterPage;
                }
                else if (nodeAttributeModel.MasterPageType == MasterPageType.VolDefault)
                {
                    coverPage.MasterPage = nodeCover.Volume.MasterPage;
                }
                else
                {
                    foreach (IMasterPage mp in this.GetTemplateLogic.Invoke().GetMasterPageService.Invoke().GetMasterPageList())
                    {
                        if (mp.ID == nodeAttributeModel.MasterPage.ID)
                        {
                            coverPage.MasterPage = mp;
                            break;
                        }
                    }
                }
                // CountAsPage is taken from the model's PrefixCountAsPage field.
                coverPage.CountAsPage = nodeAttributeModel.PrefixCountAsPage;
                coverPage.UpdateDb();
            }
            return true;
        }

        /// <summary>
        /// Sets the slip sheet colour on the node and mirrors it as a long on the data model.
        /// Neither is saved here; saving relies on the caller's node.UpdateDb.
        /// </summary>
        private bool SaveNodeAttribute(IPubNode node, NodeAttributeSlipSheetModel nodeAttributeModel)
        {
            ISlipNode slipNode = node as ISlipNode;

            slipNode.SlipSheetColor = nodeAttributeModel.SheetColor;
            // Reads back from the node property so the stored number matches whatever value the
            // property setter kept.
            slipNode.DataModel.SheetColor = (long)slipNode.SlipSheetColor;
            return true;
        }

        /// <summary>
        /// Shared save for a node's bound document: page range, master page, bind version with its
        /// PDF rendition, bookmark type and output PDF version. Returns false only when the
        /// requested version is not in the DMS repository. DMS exceptions are logged and thrown
        /// again.
        /// </summary>
        private bool SaveCommonDocumentNodeAttribute(IPubNode node, NodeAttributeDocumentModel nodeAttributeDocumentModel)
        {

            IDocument document = node.Document;
            // Example: IsAllPages false with FromPage 3 and ToPage 7 saves the range 3 to 7 at
            // once. IsAllPages true on a split document resets it to the full page count.
            // IsAllPages true on an unsplit document changes nothing.
            if (!nodeAttributeDocumentModel.IsAllPages)
            {
                Split(document, nodeAttributeDocumentModel);
            }
            else if (document.IsSplit && nodeAttributeDocumentModel.IsAllPages)
            {
                Combine(document);
            }
            // Same master page rules as elsewhere, except that VolDefault only copies the volume
            // master page outside Hybrid output. In Hybrid output it falls to the ID lookup below.
            if (nodeAttributeDocumentModel.DocumentObject.MasterPage == null && nodeAttributeDocumentModel.DocumentObject.MasterPageType == MasterPageType.Custom)
            {
                document.MasterPage = null;
            }
            else if (nodeAttributeDocumentModel.DocumentObject.MasterPageType == MasterPageType.PubDefault)
            {
                document.MasterPage = node.Publication.MasterPage;
            }
            else if (nodeAttributeDocumentModel.DocumentObject.MasterPageType == MasterPageType.VolDefault &&
                node.Publication.PubOptions.OutputType != OutputType.Hybrid)
            {
                document.MasterPage = node.Volume.MasterPage;
            }
            else
            {
                // The null-conditional ID comparison means a missing master page simply matches
                // nothing and leaves the document's master page unchanged.
                foreach (IMasterPage mp in this.GetTemplateLogic.Invoke().GetMasterPageService.Invoke().GetMasterPageList())
                {
                    if (mp.ID == nodeAttributeDocumentModel.DocumentObject.MasterPage?.ID)
                    {
                        document.MasterPage = mp;
                        break;
                    }
                }
            }
            document.MasterPageType = nodeAttributeDocumentModel.DocumentObject.MasterPageType;
            // DMS work happens only when the requested version differs from the bound one, so
            // saves that keep the version avoid a DMS login.
            if (document.BindVersion != nodeAttributeDocumentModel.Version)
            {
                try
                {
                    IDmsHelperUtilities dmsHelperUtilities = this.DmsHelperUtilities;
                    IServiceHelper serviceHelper = GetServiceHelper();
                    string bindVersion = document.BindVersion;
                    string dms = document.DmsDocument.Dms;
                    // Resolves the driver endpoint for the document's DMS name and the DMS volume
                    // before logging in. Both feed LoginProcedure and the repository lookup.
                    string driverServiceEndpoint = serviceHelper.DmsManager.GetDriverServiceEndpoint(dms);
                    var dmsVolume = serviceHelper.DmsManager.GetVolume(driverServiceEndpoint, document.DmsDocument.Volume);

                    using (LogTimerFactory.DMSTimer(Log, "GetPdfRendition"))
                    {
                        using (IDmsManager dmsManager = serviceHelper.DmsManager)
                        {
                            // A failed login skips the version change without an error, and the
                            // save continues with the old rendition.
                            if (dmsManager.LoginProcedure(dmsVolume))
                            {
                                using (LogTimerFactory.DMSTimer(Log, "SaveCommonDocNode"))
                                {
                                    using (IDmsMetaRepository repository = serviceHelper.GetDmsMetaRepository())
                                    {
                                        // Looks up the file object for the document's initial ID
                                        // at the requested version label. A non-file result
                                        // becomes null through `as` and is treated as a missing
                                        // version.
                                        DmsFile dmsFile = repository.VolumeGetDmsObjectFromLabel(dmsVolume, document.DmsDocument.InitialID, nodeAttributeDocumentModel.Version) as DmsFile;
                                        if (dmsFile == null)
                                        {
                                            // version is not available in repository
                                            return false;
                                        }

                                        if (dmsFile != null)
                                        {
                                            DmsContent content = null;
                                            // Keeps the rendition's current content type when the
                                            // new version has it. Otherwise it falls back to the
                                            // file's own content type.
                                            if (dmsHelperUtilities.HasContentType(dmsFile, document.DmsRendition.ContentType))
                                            {
                                                content = new DmsContent(dmsFile, document.DmsRendition.ContentType);
                                            }
                                            else
                                            {
                                                content = new DmsContent(dmsFile, dmsFile.ContentType);
                                            }

                                            var renditions = GetDmsRenditionService();
                                            // An empty requested version rebinds using the current
                                            // bind version.
                                            if (nodeAttributeDocumentModel.Version == string.Empty)
                                            {
                                                document.DmsRendition = renditions.GetByDmsContent(content, document.BindVersion);
                                            }
                                            else
                                            {
                                                document.DmsRendition = renditions.GetByDmsContent(content, nodeAttributeDocumentModel.Version);
                                            }

                                            var file = document.DmsRendition.Version.Document;

                                            IDmsRendition pdfRendition = null;
                                            // A PDF rendition is taken from the new rendition
                                            // itself or, failing that, added from the file's PDF
                                            // content type. If neither exists, no page count work
                                            // happens.
                                            if (document.DmsRendition.IsPdf)
                                            {
                                                pdfRendition = document.DmsRendition;
                                            }

                                            if (pdfRendition == null && dmsHelperUtilities.HasPdfContentType(dmsFile))
                                            {
                                                pdfRendition = document.DmsRendition.Version.AddRendition(dmsHelperUtilities.GetPdfContentType(dmsFile));
                                            }

                                            if (pdfRendition != null)
                                            {

                                                // The page count is computed and saved only when
                                                // missing or zero, so an existing count on the
                                                // rendition is kept.
                                                if (pdfRendition.PageCount == null || pdfRendition.PageCount == 0)
                                                {
                                                    pdfRendition.PageCount = NodeAttributePadLogicService.PubDragDrop.GetPageCount(new DmsContent(dmsFile, pdfRendition.ContentType));
                                                    pdfRendition.UpdateDb();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("SaveCommonDocNode threw exception: ", ex);
                    }
                    // Thrown again after logging. The calling SaveNodeAttribute overload turns it
                    // into false.
                    throw;
                }
            }


            // Saves the linked PDF rendition whether or not the version changed.
            if (document.DmsRendition.PdfDmsRendition != null)
            {
                document.DmsRendition.PdfDmsRendition.UpdateDb();
            }

            document.BookmarkType = nodeAttributeDocumentModel.BookmarkType;
            // Any value equal to an OutputPDFVersion enum name, for example "NONE", is stored as
            // empty. Any other text is stored as given.
            document.OutputPDFVersion = Enum.GetNames(typeof(OutputPDFVersion)).Contains(nodeAttributeDocumentModel.PdfVersionForHybird) ? string.Empty : nodeAttributeDocumentModel.PdfVersionForHybird;
            document.DmsRendition.UpdateDb();
            document.UpdateDb();

            return true;
        }


        /// <summary>
        /// Gives a volume its own copy of the publication cover page. The clone is inserted before
        /// the volume is updated, so the volume row is written after its new cover page exists.
        /// </summary>
        private void CreateCoverPageForVolume(IVolume vol)
        {
            vol.CoverPage = vol.Publication.CoverPage.Clone() as ICoverPage;
            vol.CoverPage.InsertDb();
            vol.UpdateDb();
        }

        /// <summary>
        /// Resets the document to its full range, 1 to PdfPageCount, clears the split flag and
        /// saves at once.
        /// </summary>
        private void Combine(IDocument document)
        {
            document.StartPage = 1;
            document.EndPage = document.PdfPageCount;
            document.IsSplit = false;
            document.UpdateDb();
        }

        /// <summary>
        /// Stores the requested range and marks the document split, saving immediately. No range
        /// check is made here.
        /// </summary>
        private void Split(IDocument document, NodeAttributeDocumentModel nodeAttributeDocumentModel)
        {
            document.StartPage = nodeAttributeDocumentModel.FromPage;
            document.EndPage = nodeAttributeDocumentModel.ToPage;
            document.IsSplit = true;
            document.UpdateDb();
        }

        /// <summary>
        /// Applies an outline's settings to one merged sub-document: bookmark options, scaling,
        /// master page, bookmark type and output PDF version. Page range and bind version are not
        /// copied. Always returns true when it does not throw.
        /// </summary>
        private bool SaveMergedSubDocument(DocumentNode node, NodeAttributeOutlineModel nodeAttributeModel)
        {
            node.BookmarkOptions = nodeAttributeModel.BookmarkOptions;
            node.IsScaleDown = nodeAttributeModel.ScalingType;

            IDocument document = node.Document;
            // Same master page rules as the shared document save, including the Hybrid exception
            // for VolDefault. Here the lookup dereferences MasterPage.ID directly rather than
            // through a null-conditional.
            if (nodeAttributeModel.NodeAttributeDocument.DocumentObject.MasterPage == null && nodeAttributeModel.NodeAttributeDocument.DocumentObject.MasterPageType == MasterPageType.Custom)
            {
                document.MasterPage = null;
            }
            else if (nodeAttributeModel.NodeAttributeDocument.DocumentObject.MasterPageType == MasterPageType.PubDefault)
            {
                document.MasterPage = node.Publication.MasterPage;
            }
            else if (nodeAttributeModel.NodeAttributeDocument.DocumentObject.MasterPageType == MasterPageType.VolDefault &&
                node.Publication.PubOptions.OutputType != OutputType.Hybrid)
            {
                document.MasterPage = node.Volume.MasterPage;
            }
            else
            {
                foreach (IMasterPage mp in this.GetTemplateLogic.Invoke().GetMasterPageService.Invoke().GetMasterPageList())
                {
                    if (mp.ID == nodeAttributeModel.NodeAttributeDocument.DocumentObject.MasterPage.ID)
                    {
                        document.MasterPage = mp;
                        break;
                    }
                }
            }

            document.BookmarkType = nodeAttributeModel.NodeAttributeDocument.BookmarkType;
            // Copied as given, without the enum-name blanking used in
            // SaveCommonDocumentNodeAttribute.
            document.OutputPDFVersion = nodeAttributeModel.NodeAttributeDocument.PdfVersionForHybird;
            document.UpdateDb();

            // Changes are saved on the document only. The sub-node's bookmark options and scaling
            // are set in memory here.
            return true;
        }

        /// <summary>
        /// Writes the posted volume settings: lock or group status, trimmed name, master page,
        /// output location and output PDF version. Returns false for a locked-in-DB conflict, a
        /// name clash or any exception, which is logged.
        /// </summary>
        private bool SaveVolumeObject(IPubNode node, PublicationNodeModel publicationNode)
        {
            try
            {
                IVolume volume = node.Volume;

                // Users are not allowed to modify the value when the node is in grouped state
                if (!node.Volume.IsLockedOrGrouped && node.Volume.IsLockedOrGroupedFromDB)
                {
                    // When the database holds a lock or group that the in-memory volume lacks, a
                    // locked volume rejects the save, and a grouped one forces the posted status
                    // to Grouped.
                    if (node.Volume.IsLocked)
                    {
                        return false;
                    }
                    else
                    {
                        publicationNode.VolumeObject.Status = VolumeObjectModel.VolumeStatus.Grouped;
                    }
                }
                // Locked and Grouped are exclusive: each status sets one flag and clears the
                // other, and any other status clears both.
                if (publicationNode.VolumeObject.Status == VolumeObjectModel.VolumeStatus.Locked)
                {
                    volume.IsGrouped = false;
                    volume.IsLocked = true;
                }
                else if (publicationNode.VolumeObject.Status == VolumeObjectModel.VolumeStatus.Grouped)
                {
                    volume.IsGrouped = true;
                    volume.IsLocked = false;
                }
                else
                {
                    volume.IsGrouped = false;
                    volume.IsLocked = false;
                }
                // If VolumeCollection.Contains reports the trimmed name for this volume, the save
                // stops here. The lock and group flags set above stay changed in memory, but
                // nothing is written.
                if ((volume.Publication.Volumes as VolumeCollection).Contains(publicationNode.VolumeObject.Name.Trim(), volume))
                {
                    return false;
                }
                volume.Name = publicationNode.VolumeObject.Name.Trim();
                // Master page rules for volumes: Custom with no page clears it, PubDefault copies
                // the publication master page, and every other type, VolDefault included, is
                // looked up by ID.
                if (publicationNode.VolumeObject.MasterPageType == MasterPageType.Custom && publicationNode.VolumeObject.MasterPage == null)
                {
                    volume.MasterPage = null;
                }
                else if (publicationNode.VolumeObject.MasterPageType == MasterPageType.PubDefault)
                {
                    volume.MasterPage = node.Publication.MasterPage;
                }
                else
                {
                    foreach (IMasterPage mp in GetTemplateLogic.Invoke().GetMasterPageService.Invoke().GetMasterPageList())
                    {
                        if (mp.ID == publicationNode.VolumeObject.MasterPage.ID)
                        {
                            volume.MasterPage = mp;
                            break;
                        }
                    }
                }

                volume.MasterPageType = publicationNode.VolumeObject.MasterPageType;
                volume.OutputLocation = publicationNode.VolumeObject.OutputLocation;
                // The "NONE" enum name is stored as empty text. Any other posted value is kept
                // verbatim.
                volume.OutputPDFVersion = publicationNode.VolumeObject.OutputPdfVersion == Enum.GetName(typeof(OutputPDFVersion), OutputPDFVersion.NONE) ? String.Empty : publicationNode.VolumeObject.OutputPdfVersion;
                volume.UpdateDb();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("SaveVolumeObject threw exception: ", ex);
            }
            // Reached only after the catch has logged an exception.
            return false;
        }

        /// <summary>
        /// Returns the text to show as a volume's output location. That is null when the volume has
        /// no output rendition, and the stored location unless the integration conditions below all
        /// hold.
        /// </summary>
        private string GenerateOutputLocation(IVolume volume)
        {
            var renditions = volume.OutputDmsRendition;
            var midasIntegration = false;
            // Reads the Preferences/FirstDocIntegration setting. Conversion failures are logged at
            // debug level and leave the flag false.
            var veltatiaConfig = this.GetConfigService().GetConfig("Preferences", "FirstDocIntegration");
            try
            {
                midasIntegration = Convert.ToBoolean(veltatiaConfig.StringValue);
            }
            catch (Exception e)
            {
                // Possible FormatException, InvalidCastException or NullReferenceException
                Log.Debug("LoadVolume::midasIntegration", e);
            }
            if (renditions != null)
            {
                using (IDmsMetaRepository dmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
                {
                    // Takes the parent of the parent of the output rendition's DMS file, which is
                    // compared against the volume's output location below.
                    DmsObject dmsFilegrandParentObject = dmsMetaRepository.ObjectGetParent(dmsMetaRepository.ObjectGetParent(volume.OutputDmsRendition.Version.RetrieveDmsFile()));

                    // The rendition's reference path is returned only when integration is on, the
                    // rendition's DMS name equals the fixed name checked here, its file is found,
                    // and the file's grandparent path equals the stored output location exactly.
                    if (midasIntegration && renditions.Dms == "Documentum" && volume.OutputDmsRendition.Version.RetrieveDmsFile() != null && dmsFilegrandParentObject.FullPath == volume.OutputLocation)
                    {
                        return volume.OutputDmsRendition.ReferencePath;
                    }
                    else
                    {
                        return volume.OutputLocation;
                    }
                }
            }
            else
            {
                // No output rendition means no location, even if OutputLocation holds text.
                return null;
            }
        }

        /// <summary>
        /// Picks the attribute model class for the node type. Document nodes, and outlines with an
        /// attachment, also get DMS-backed document data. Node types not listed return null.
        /// </summary>
        private AbstractNodeAttributeModel CreateNodeAttribute(IPubNode node, bool isEnablePageCount)
        {
            AbstractNodeAttributeModel nodeAttributeModel = null;
            switch (node.NodeType)
            {
                case NodeType.Outline:
                    nodeAttributeModel = new NodeAttributeOutlineModel(node as IOutlineNode);
                    // The outline model's nested document model is filled only when there is an
                    // attachment. It is replaced with the populated instance returned by
                    // PopulateDocumentNodeAttributes.
                    if ((nodeAttributeModel as NodeAttributeOutlineModel).HasAttachment)
                    {
                        (nodeAttributeModel as NodeAttributeOutlineModel).NodeAttributeDocument = PopulateDocumentNodeAttributes(node, (nodeAttributeModel as NodeAttributeOutlineModel).NodeAttributeDocument, isEnablePageCount);
                    }
                    break;
                case NodeType.Document:
                    nodeAttributeModel = PopulateDocumentNodeAttributes(node, new NodeAttributeDocumentModel(node as IDocumentNode), isEnablePageCount);
                    break;
                case NodeType.Table:
                    nodeAttributeModel = new NodeAttributeTableModel(node as ITableNode);
                    break;
                case NodeType.CoverPage:
                    nodeAttributeModel = new NodeAttributeCoverPageModel(node as ICoverNode);
                    break;
                case NodeType.NodeCoverPage:
                    nodeAttributeModel = new NodeAttributeNodeCoverPageModel(node as INodeCoverPageNode);
                    break;
                case NodeType.Slip:
                    nodeAttributeModel = new NodeAttributeSlipSheetModel(node as ISlipNode);
                    break;
                case NodeType.Tab:
                    nodeAttributeModel = new NodeAttributeTabModel(node as ITabNode);
                    break;
                case NodeType.Placeholder:
                    nodeAttributeModel = new NodeAttributePlaceholderModel(node as IPlaceholderNode);

                    break;
            }

            // Null for unlisted node types, which GetNodeAttribute places into the response as is.
            return nodeAttributeModel;
        }

        /// <summary>
        /// Fills a document model for display. It fetches the bound DMS file (from the user cache
        /// when allowed), sets version, source, update flags and file attributes, normalises the
        /// page range, chooses a page count and picks the PDF version option according to the
        /// output type.
        /// </summary>
        private NodeAttributeDocumentModel PopulateDocumentNodeAttributes(IPubNode node, NodeAttributeDocumentModel nodeAttributeDocument, bool isEnablePageCount)
        {
            nodeAttributeDocument.UpdateDocumentBindVersionType = UpdateDocumentBindVersionType();

            // Convert.ToBoolean returns false for a null setting. Text that is not a boolean
            // throws here and is not caught in this method.
            var AllowOutputPDFVersionOption = PluginConfig.GetConfigValue("AllowOutputPDFVersionOption");
            nodeAttributeDocument.AllowOutputPDFVersionOption = Convert.ToBoolean(AllowOutputPDFVersionOption);

            IDocument doc = node.Document;
            string dms = doc.DmsDocument.Dms;
            string driverServiceEndpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(dms);
            DmsFile dmsFile = null;
            bool fileFoundFromCache = false;
            // Cache entries are keyed by the document's initial DMS ID and bind version, so
            // rebinding to another version misses the cache.
            string cacheKey = string.Format("{0}_{1}", doc.DmsDocument.InitialID, doc.BindVersion);

            // If DMS file caching is enabled, get it from cache instead of DMS connectivity
            // Improves performance especially on publications that have a high amount of nodes
            string userName = GetServiceHelper().LoginService.User.Name;
            // The cache manager is obtained even when caching is off, so CacheFactory must be
            // available on every call.
            ICacheManager cacheManager = CacheFactory.GetCacheManager(userName, typeof(NeeSNodeAttributeLogic).FullName);
            Dictionary<string, DmsFile> files = null;
            // One dictionary per user and publication is stored permanently in the cache and
            // shared across requests. Reads and writes take a lock on that dictionary instance.
            if (AllowDmsFileCaching)
            {
                string cacheId = string.Format("IDmsFile_{0}_{1}", userName, node.Publication.ID);
                files = cacheManager.GetData(cacheId) as Dictionary<string, DmsFile>;
                // A new dictionary is registered before anything is added, so later writes in this
                // call update the cached instance directly.
                if (files == null)
                {
                    files = new Dictionary<string, DmsFile>();
	                cacheManager.AddOrUpdatePermanently(cacheId, files);
                }
                else
                {
                    // Only a non-null cached file counts as a hit. A stored null entry makes the
                    // method ask the DMS again.
                    lock (files)
                    {
                        fileFoundFromCache = files.TryGetValue(cacheKey, out dmsFile) && dmsFile != null;
                    }
                }
            }

            DmsVolume dmsVolume = null;
            bool dmsManagerLoginProcedure = false;
            // On a cache hit there is no DMS login, so the later page count computation is skipped
            // and a zero PdfPageCount shows as 0.
            if (!fileFoundFromCache)
            {
                dmsVolume = ServiceHelper.DmsManager.GetVolume(driverServiceEndpoint, doc.DmsDocument.Volume);
                if (dmsVolume != null)
                {
                    using (LogTimerFactory.DMSTimer(Log, "GetPdfRendition"))
                    {
                        using (IDmsManager dmsManager = ServiceHelper.DmsManager)
                        {
                            // Login success is remembered in dmsManagerLoginProcedure, which is
                            // later required before a missing page count is computed.
                            if (dmsManager.LoginProcedure(dmsVolume))
                            {
                                dmsManagerLoginProcedure = true;
                                try
                                {
                                    using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
                                    {
                                        dmsFile = repository.VolumeGetDmsObjectFromLabel(dmsVolume, doc.DmsDocument.InitialID, doc.BindVersion) as DmsFile;
                                        // The fetched result is cached even when null. The hit
                                        // check above ignores null entries.
                                        if (AllowDmsFileCaching)
                                        {
                                            lock (files)
                                            {
                                                files[cacheKey] = dmsFile;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failed fetch is logged and leaves dmsFile null, so the
                                    // DMS-dependent fields below stay unset while page data is
                                    // still filled.
                                    dmsFile = null;
                                    if (Log.IsErrorEnabled)
                                    {
                                        Log.Error("Get dmsFile threw exception: ", ex);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The version always reflects the document's current binding, whether or not the DMS
            // file was found.
            nodeAttributeDocument.Version = doc.BindVersion;

            if (dmsFile != null)
            {
                if (nodeAttributeDocument.DocumentObject != null)
                {
                    nodeAttributeDocument.DocumentObject.DmsFile = new DmsFileObjectModel(dmsFile);
                }

                nodeAttributeDocument.DmsFileVersions = dmsFile.Versions;
                nodeAttributeDocument.Source = dmsFile.FullPath;

                // Determine if the "Disabled Prompt Massage" option is checked."
                // If that option is checked, the prompt message will not be displayed.
                nodeAttributeDocument.AllowDocumentBindVersionDisableMessagePrompt = UpdateDocumentBindVersionDisableMessagePrompt();

                // These three flags come from the pad logic's comparisons between the node, its
                // document and the fetched DMS file. The bind version check also receives the
                // configured CURRENT or LATEST mode.
                nodeAttributeDocument.AllowUpdatePageCountandTimeStamp = NodeAttributePadLogicService.CheckPageCountandTimeStamp(selectedNode: node, dms: dmsFile, document: doc);
                nodeAttributeDocument.AllowUpdateDocumentMetaData = NodeAttributePadLogicService.CheckMetaData(selectedNode: node, dmsFile: dmsFile);
                nodeAttributeDocument.AllowUpdateDocumentBindingVersion = NodeAttributePadLogicService.CheckBindVersion(selectedNode: node, dmsFile: dmsFile, UpdateDocumentBindVersionType());

                LoadDmsAttributes(node, dmsFile, ref nodeAttributeDocument);
                nodeAttributeDocument.ShowDraftWarning = dmsFile.IsDraft;
            }

            // Out-of-range values are clamped for display. Example: with PdfPageCount 10,
            // StartPage 0 shows FromPage 1 and EndPage 15 shows ToPage 10. With PdfPageCount 0,
            // any StartPage of 1 or more also shows as 1.
            if (doc.StartPage < 1 || doc.StartPage > doc.PdfPageCount)
            {
                nodeAttributeDocument.FromPage = 1;
            }
            else
            {
                nodeAttributeDocument.FromPage = doc.StartPage;
            }
            // The end page falls back to the full count, including when PdfPageCount is 0, which
            // then yields ToPage 0.
            if (doc.EndPage < 1 || doc.EndPage > doc.PdfPageCount)
            {
                nodeAttributeDocument.ToPage = doc.PdfPageCount;
            }
            else
            {
                nodeAttributeDocument.ToPage = doc.EndPage;
            }
            nodeAttributeDocument.PageTotal = doc.PdfPageCount;
            // A stored positive page count is used as is. Otherwise a count is computed from the
            // document only when this call logged in to the DMS and page counting was requested.
            if (doc.PdfPageCount > 0)
            {
                nodeAttributeDocument.PageCount = doc.PdfPageCount;
            }
            else
            {
                // The non-short-circuit & gives the same result as && here, because both operands
                // are plain bools.
                if (dmsManagerLoginProcedure & isEnablePageCount)
                {
                    nodeAttributeDocument.PageCount = NodeAttributePadLogicService.PubDragDrop.GetPageCount(doc);
                }
                else
                {
                    nodeAttributeDocument.PageCount = 0;
                }
            }

            // Outside Hybrid output the option is hidden and the second entry of PdfVersions is
            // shown. In Hybrid output without a PDF rendition, the first entry is shown and the
            // option stays hidden.
            if (node.Publication.PubOptions.OutputType != OutputType.Hybrid)
            {
                nodeAttributeDocument.IsPdfVersionForHybird = false;
                nodeAttributeDocument.PdfVersionForHybird = nodeAttributeDocument.PdfVersions[1];
            }
            else if (doc.DmsRendition.PdfDmsRendition == null)
            {
                nodeAttributeDocument.IsPdfVersionForHybird = false;
                nodeAttributeDocument.PdfVersionForHybird = nodeAttributeDocument.PdfVersions[0];
            }
            else
            {
                // In Hybrid output with a PDF rendition, the option follows the
                // AllowOutputPDFVersionOption setting. An empty stored version shows the first
                // list entry.
                nodeAttributeDocument.IsPdfVersionForHybird = nodeAttributeDocument.AllowOutputPDFVersionOption;
                if (string.IsNullOrEmpty(doc.OutputPDFVersion))
                {
                    nodeAttributeDocument.PdfVersionForHybird = nodeAttributeDocument.PdfVersions[0];
                }
                else
                {
                    nodeAttributeDocument.PdfVersionForHybird = doc.OutputPDFVersion;
                }
            }

            return nodeAttributeDocument;
        }

        /// <summary>
        /// Loads the DMS file's attributes into the document model as label and value pairs. Mapped
        /// labels replace raw attribute names where a mapping applies. Errors anywhere are logged
        /// and leave whatever entries were already added.
        /// </summary>
        private void LoadDmsAttributes(IPubNode docNode, DmsFile dmsFile, ref NodeAttributeDocumentModel nodeAttributeDocument)
        {
            using (LogTimerFactory.DMSTimer(Log, "Node Attribute Pad: Load Dms Attributes"))
            {
                try
                {
                    IList<DmsAttributeInfo> dmsAttributes = null;

                    // Node Attribute Pad caching optimization
                    IDocument doc = docNode.Document;
                    // Uses the same initial ID and bind version key as the file cache, but in a
                    // separate per-user, per-publication dictionary.
                    string cacheKey = string.Format("{0}_{1}", doc.DmsDocument.InitialID, doc.BindVersion);

                    // If DMS file caching is enabled, get it from cache instead of DMS connectivity
                    // Improves performance especially on publications that have a high amount of nodes
                    string userName = GetServiceHelper().LoginService.User.Name;
                    ICacheManager cacheManager = CacheFactory.GetCacheManager(userName, typeof(NeeSNodeAttributeLogic).FullName);
                    Dictionary<string, IList<DmsAttributeInfo>> attributes = null;
                    bool attributesFoundFromCache = false;
                    // When caching is allowed, a new dictionary is registered permanently in the
                    // cache before any entry is added, so the additions below land in the cached
                    // instance.
                    if (AllowDmsFileCaching)
                    {
                        string cacheId = string.Format("IDmsAttribute_{0}_{1}", userName, docNode.Publication.ID);
                        attributes = cacheManager.GetData(cacheId) as Dictionary<string, IList<DmsAttributeInfo>>;
                        if (attributes == null)
                        {
                            attributes = new Dictionary<string, IList<DmsAttributeInfo>>();
	                        cacheManager.AddOrUpdatePermanently(cacheId, attributes);
                        }
                        else
                        {
                            // Only a non-null cached list counts as a hit.
                            attributesFoundFromCache = attributes.TryGetValue(cacheKey, out dmsAttributes) && dmsAttributes != null;
                        }
                    }

                    DmsVolume dmsVolume = dmsFile.Volume;
                    string dmsVolumeName = dmsVolume.Name;
                    string docType = dmsFile.NativeType;

                    // The product key and the QAGENT mapping list are read on every call. Mappings
                    // are later filtered by this key.
                    long productKey = PubProduct.ID;
                    var mapping = GetAttributeMapping.GetAttributeMappingList(TrsProducts.QAGENT) as AttributeMappingCollection;

                    // On a miss the attributes are read from the repository and cached. Add throws
                    // if the key already exists, and that exception is caught and logged by the
                    // inner catch.
                    if (!attributesFoundFromCache)
                    {
                        try
                        {
                            using (LogTimerFactory.DMSTimer(Log, "LoadDmsAttributes"))
                            {
                                using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
                                {
                                    dmsAttributes = repository.FileGetAttributes(dmsFile).Cast<DmsAttributeInfo>().ToList();
                                    if (AllowDmsFileCaching)
                                    {
                                        attributes.Add(cacheKey, dmsAttributes);
                                    }

                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error("LoadDmsAttributes", ex);
                        }
                    }


                    // Each attribute yields exactly one file property: the first matching
                    // mapping's label, or else the raw attribute name.
                    foreach (var dmsAttr in dmsAttributes)
                    {
                        // convert DMS Date Time type to VELTATIA UserTimeZone
                        string attrValue = string.Empty;
                        // Date values are converted in place first. A null result, for example
                        // when Values is null, leaves attrValue empty.
                        if (this.ConvertDateTimeAttributeToUserTimeZone(dmsAttr.Values) != null)
                        {
                            // Convert in case it's array type, it would return the array value as a string
                            var val = new DmsAttributeInfoHelper().Join(dmsAttr.Values.ToArray());
                            if (val != null)
                            {
                                attrValue = Convert.ToString(val);
                            }
                        }

                        bool nameMapped = false;
                        // Mappings are tried in list order, and the first one that passes every
                        // check supplies the label.
                        foreach (AttributeMapping m in mapping)
                        {
                            // A mapping applies only when its label is shown and non-empty, its
                            // DMS attribute name matches, it is single-valued, it belongs to this
                            // product key and it is not a document-import mapping.
                            if ((m.DataModel.ShowLabel ?? 0) != 0 &&
                                !StringHelper.IsNullOrEmpty(m.DataModel.Label, true) &&
                                m.DataModel.DmsAttr == dmsAttr.AttributeType.Name &&
                                m.DataModel.DmsAttrType == (long)DmsAttributeType.Single &&
                                m.DataModel.ProductKey == productKey &&
                                m.DataModel.MapType != (long)MapAttributeType.DocImport
                                )
                            {
                                // The doc type could be a whole URL path and needs to go through further logic checks and restrictions.
                                if (StringHelper.Equals(m.DataModel.Volume, dmsVolumeName, true, true, true) || StringHelper.Equals(m.DataModel.Volume, "[All]", true, true, true))
                                {
                                    // A mapping with a document type that differs from the file's
                                    // native type needs a further check. A blank mapping type or a
                                    // case-insensitive match skips it.
                                    if (!StringHelper.IsNullOrEmpty(m.DataModel.DocType, true) && !StringHelper.Equals(m.DataModel.DocType, docType, true, true, true))
                                    {
                                        using (LogTimerFactory.DMSTimer(Log, "LoadDmsAttributes"))
                                        {
                                            using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
                                            {
                                                // The continue moves on to the next mapping, not the
                                                // next attribute. It happens unless Inherit is set
                                                // and the DMS reports the file's type as a subtype
                                                // of the mapping's type.
                                                if (!Convert.ToBoolean(m.DataModel.Inherit) || !repository.VolumeIsSubType(dmsVolume, docType, m.DataModel.DocType))
                                                {
                                                    // 1 - Inherit field is checked (true) and Doctypes DO NOT match
                                                    // or
                                                    // 2 - Inherit field is NOT checked (false) and Doctypes DO NOT match
                                                    continue;
                                                }
                                            }
                                        }
                                    }

                                    nodeAttributeDocument.AddItemToFileProps(m.DataModel.Label, attrValue);
                                    nameMapped = true;
                                    break;
                                }

                            }
                        }

                        // An attribute with no matching mapping is still shown, under its DMS
                        // attribute type name.
                        if (!nameMapped)
                        {
                            nodeAttributeDocument.AddItemToFileProps(dmsAttr.AttributeType.Name, attrValue);
                        }
                    }

                    // Properties are sorted by key, so labels and raw names appear in a single
                    // alphabetical order.
                    nodeAttributeDocument.DmsFileAttributes = nodeAttributeDocument.DmsFileAttributes.OrderBy(o => o.Key).ToList();
                }
                catch (Exception ex)
                {
                    Log.Error("LoadDmsAttributes", ex);
                }
            }
        }


        /// <summary>
        /// Converts date-time values in the list to the current user's time zone, in place, and
        /// returns the same list. Any exception is logged and the list is returned with the values
        /// converted so far. A null list returns null via the caught exception.
        /// </summary>
        private IList<object> ConvertDateTimeAttributeToUserTimeZone(IList<object> values)
        {
            try
            {
                // Only values that parse as a DateTime and whose converted Kind is not Unspecified
                // are changed. For example, a plain date string without zone information parses to
                // Unspecified and is left as is.
                if (values.Count > 0)
                {
                    for (int i = 0; i < values.Count; i++)
                    {
                        object val = values[i];
                        // Check if it's DMS DateTime Type then proceed
                        if (val != null && DateTime.TryParse(val.ToString(), out DateTime dateInValue) &&
                            Convert.ToDateTime(val).Kind != DateTimeKind.Unspecified)
                        {
                            // The user's time zone is looked up again for each converted value,
                            // not once per list.
                            string m_userTimeZone = this.UserService.GetCurrentTimeZoneUser(ServiceHelper?.LoginService?.User);
                            values[i] = DateTimeHelper.ConvertDateTimeToUserTimeZone(Convert.ToDateTime(values[i]), m_userTimeZone);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("ConvertDateTimeAttributeToUserTimeZone", ex);

            }
            // Returns the same list instance, so callers can use either the argument or the
            // result.
            return values;
        }

        /// <summary>
        /// Turns the bookmark collection into a flat list of models in collection order, without
        /// nesting.
        /// </summary>
        private async Task<IList<BookmarkNodeModel>> RefreshBookmarkTree(PubBookmarkCollection bookmarks)
        {
            List<BookmarkNodeModel> ListBookMark = new List<BookmarkNodeModel>();

            foreach (IPubBookmark nodeBookmark in bookmarks)
            {
                ListBookMark.Add(new BookmarkNodeModel(nodeBookmark));
            }

            return await Task.FromResult(ListBookMark);
        }


        /// <summary>
        /// Loads the node and hands page count refresh to the pad logic, returning its result
        /// unchanged.
        /// </summary>
        public async Task<bool> UpdatePageCount(long pubId, long selectedNodeId, CancellationToken cancellationToken)
        {
            IPublication pub = await GetPublicationLogicService.GetPublication(pubId, true);
            IPubNode node = PublicationBrowserService.FilterPubNodes(pub.RootNode.ChildNodes, new long[] { selectedNodeId }, cancellationToken).SingleOrDefault();
            return NodeAttributePadLogicService.UpdatePageCount(pub, node);
        }

        /// <summary>
        /// Delegates a bind version update to the pad logic, passing the configured CURRENT or
        /// LATEST mode read at call time.
        /// </summary>
        public async Task<bool> UpdateDocVersion(long pubId, long selectedNodeId, bool isDmsFileContentType, CancellationToken cancellationToken)
        {
            IPublication pub = await GetPublicationLogicService.GetPublication(pubId, true);
            IPubNode node = PublicationBrowserService.FilterPubNodes(pub.RootNode.ChildNodes, new long[] { selectedNodeId }, cancellationToken).SingleOrDefault();
            return NodeAttributePadLogicService.UpdateDocVersion(pub, node, isDmsFileContentType, UpdateDocumentBindVersionType());
        }

        /// <summary>
        /// Delegates metadata refresh and returns the pad logic's success flag and message as
        /// given.
        /// </summary>
        public async Task<(bool isUpdated, string message)> UpdateMetaData(long pubId, long selectedNodeId, CancellationToken cancellationToken)
        {
            IPublication pub = await GetPublicationLogicService.GetPublication(pubId, true);
            IPubNode node = PublicationBrowserService.FilterPubNodes(pub.RootNode.ChildNodes, new long[] { selectedNodeId }, cancellationToken).SingleOrDefault();
            return NodeAttributePadLogicService.UpdateMetaData(pub, node);
        }
        /// <summary>
        /// Replaces text in one chosen field of a single node and saves it. Returns false on any
        /// exception, such as a null field or an empty search string, which string.Replace rejects
        /// with ArgumentException.
        /// </summary>
        public async Task<bool> SaveReplacedNode(long pubId, long selectedNodeId, ReplaceNodeAttributeModel replaceModel, CancellationToken cancellationToken)
        {
            IPublication pub = await GetPublicationLogicService.GetPublication(pubId, true);
            IPubNode node = PublicationBrowserService.FilterPubNodes(pub.RootNode.ChildNodes, new long[] { selectedNodeId }, cancellationToken).SingleOrDefault();

            try
            {
                // An unrecognised option changes nothing and still returns true.
                switch (replaceModel.ReplaceOption)
                {
                    case ReplaceOptions.Name:
                        // string.Replace swaps every occurrence with an ordinal, case-sensitive
                        // match. Example: Name "Part 2.3 and 2.3" with find "2.3" and value "2.4"
                        // becomes "Part 2.4 and 2.4".
                        node.Name = node.Name.Replace(replaceModel.findWhatString, replaceModel.Value);
                        node.UpdateDb();
                        break;
                    case ReplaceOptions.NodeNumber:
                        node.NodeNumber = node.NodeNumber.Replace(replaceModel.findWhatString, replaceModel.Value);
                        node.UpdateDb();
                        break;
                    case ReplaceOptions.ShortName:
                        node.ShortTitle = node.ShortTitle.Replace(replaceModel.findWhatString, replaceModel.Value);
                        node.UpdateDb();
                        break;
                    case ReplaceOptions.OutputMapping:
                        node.OutputMapping = node.OutputMapping.Replace(replaceModel.findWhatString, replaceModel.Value);
                        node.UpdateDb();
                        break;
                }
                // Each case saves its own change through node.UpdateDb before this success result.
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("SaveReplacedNode throws exception", ex);
                return false;
            }
        }

        /// <summary>
        /// Applies a batch of text replacements to nodes in memory, collects the new text per node
        /// key and writes them in one repository call. Returns false if any step throws, which is
        /// logged. Changes applied in memory before the failure stay on the nodes.
        /// </summary>
        public async Task<bool> SaveReplacedNodes(long pubId, List<ReplaceNodeAttributeModel> request, CancellationToken cancellationToken)
        {
            IPublication pub = await GetPublicationLogicService.GetPublication(pubId, true);
            IPubNode node = null;

            ///This holds the NodeKey to NodeName text mapping
            IDictionary<long, string> _changedNodeName = new Dictionary<long, string>();

            try
            {
                // Declared outside the loop, so after the loop it holds the last request's option.
                // That single option name goes to ReplaceNodes for every collected entry.
                string replaceOption = string.Empty;

                // Each request is looked up separately by NodeKey. A key with no match gives a
                // null node, and the resulting exception ends the whole batch with false.
                foreach (var replaceModel in request)
                {
                    node = PublicationBrowserService.FilterPubNodes(pub.RootNode.ChildNodes, new long[] { replaceModel.NodeKey }, cancellationToken).SingleOrDefault();

                    string nodeText = string.Empty;
                    switch (replaceModel.ReplaceOption)
                    {
                        case ReplaceOptions.Name:
                            replaceOption = ReplaceOptions.Name.ToString();
                            // The new text is computed for the repository call and also assigned
                            // to the node in memory. The node is not saved here.
                            nodeText = node.Name.Replace(replaceModel.findWhatString, replaceModel.Value);
                            node.Name = node.Name.Replace(replaceModel.findWhatString, replaceModel.Value);
                            break;
                        case ReplaceOptions.NodeNumber:
                            replaceOption = ReplaceOptions.NodeNumber.ToString();
                            nodeText = node.NodeNumber.Replace(replaceModel.findWhatString, replaceModel.Value);
                            node.NodeNumber = node.NodeNumber.Replace(replaceModel.findWhatString, replaceModel.Value);
                            break;
                        case ReplaceOptions.ShortName:
                            // ShortName maps to the name "ShortTitle", while the other options
                            // pass their enum names.
                            replaceOption = "ShortTitle";
                            nodeText = node.ShortTitle.Replace(replaceModel.findWhatString, replaceModel.Value);
                            node.ShortTitle = node.ShortTitle.Replace(replaceModel.findWhatString, replaceModel.Value);
                            break;
                        case ReplaceOptions.OutputMapping:
                            replaceOption = ReplaceOptions.OutputMapping.ToString();
                            nodeText = node.OutputMapping.Replace(replaceModel.findWhatString, replaceModel.Value);
                            node.OutputMapping = node.OutputMapping.Replace(replaceModel.findWhatString, replaceModel.Value);
                            break;
                    }
               
                    // Only the first request for a node key is recorded. A later request for the
                    // same node changes the in-memory node, but its text is not sent.
                    if(!_changedNodeName.ContainsKey(replaceModel.NodeKey) )
                    {
                        _changedNodeName.Add(replaceModel.NodeKey, nodeText);
                    }                    
                }
                if (_changedNodeName.Count() > 0)
                {
                    // All collected texts are written in one call, and only when at least one
                    // request was processed.
                    DBNodeRepository.ReplaceNodes(_changedNodeName, replaceOption);                    
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("SaveReplacedNodes throws exception", ex);
                return false;
            }
        }
    }
}
