/*
 * Copies a publication's outline into an eCTD submission. For each document or placeholder node it
 * finds a matching submission folder, or creates node-extension folders for it, then builds a leaf
 * that points at a DMS rendition, inserts it and writes an audit entry. Nodes that cannot be
 * placed are stored as missing data. Initialize must run first. UpdateSubPubMapping must run
 * before any node is marked missing. UpdateICHMetadataFromPublication supplies the ICH package
 * that folder lookups outside module 1 need. When link copying is on, virtual links and bookmarks
 * on each PDF rendition are copied into groups scoped to the submission, and the leaf relations
 * collected along the way are written once all nodes are done.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Enums;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Core.Logic.Vlm;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using IClientMefPackage = VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using Unity;
using Unity;
using log4net;
using LogManager = log4net.LogManager;
using IGrantedEctdApplication = VELTATIA.TRS.Common.Core.Interface.IGrantedEctdApplication;
#endregion Using Directives

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
	public class NewEctdFromPublicationLogic : VELTATIA.TRS.eCTD.Region.Core.Base.Interface.INewEctdFromPublicationLogic
	{
		#region Fields

		/// <summary>
		/// One logger for the class, named after the declaring type.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Set by UpdateSubPubMapping; InsertMissingData reads its key, so it must be set before
		/// any node can be recorded as missing.
		/// </summary>
		private ISubPubMapping _subPubMapping = null;
		/// <summary>
		/// Working value of GetRootNodeName; it keeps the result of the previous call, which is
		/// returned again when a node has no parent.
		/// </summary>
		private string _rootNodeName = string.Empty;
		/// <summary>
		/// Shared builder that GetFilePath prepends into, so each caller resets it before a new
		/// path is built.
		/// </summary>
		private StringBuilder nodePath = null;
		/// <summary>
		/// Module number seen on the last GetTargetFolder call; _moduleFolders is rebuilt only when
		/// a call brings a different number.
		/// </summary>
		protected int _moduleNumber;
        private IServiceHelper _serviceHelper;
		/// <summary>
		/// Maps a publication node ID to the ID of the first leaf created for it; only filled while
		/// link copying is on, and used to re-target leaf relations at the end.
		/// </summary>
		private Hashtable _pubLeafHash = new Hashtable();
		/// <summary>
		/// -1 until the submission-level link group has been inserted; after that it holds that
		/// group's ID for the rest of this object's life.
		/// </summary>
		private long _linkGroupId = -1;
		/// <summary>
		/// Same rule as _linkGroupId, for the submission-level bookmark group.
		/// </summary>
		private long _bookmarkGroupId = -1;

		/// <summary>
		/// Source hyperlink keys already handled in this run, so a link row returned again for
		/// another document is not copied twice.
		/// </summary>
		private ArrayList _processedLinks = new ArrayList();
		/// <summary>
		/// Source keys of root bookmarks already handled; child bookmarks reached by recursion are
		/// not tracked here.
		/// </summary>
		private ArrayList _processedBookmarks = new ArrayList();
		/// <summary>
		/// Pending leaf relations whose TargetLeafKey still holds a publication-side key until
		/// UpdateNodeFromPublication remaps and inserts them.
		/// </summary>
		private ArrayList _leafRelations = new ArrayList();
		/// <summary>
		/// Product key written onto every collected leaf relation; Initialize replaces the default
		/// with the ID of the product found by name.
		/// </summary>
		private long _ectdProductKey = 1;

		/// <summary>
		/// Set by UpdateICHMetadataFromPublication; GetParentFolder dereferences it for every
		/// module other than module 1.
		/// </summary>
		private IClientMefPackage _clientIchMefPackage = null;
		/// <summary>
		/// With RenditionType.PDF, CreateLeafObject swaps a non-PDF rendition for its PDF rendition
		/// or drops the leaf.
		/// </summary>
		private RenditionType renditionType = RenditionType.OriginalOrPDF;
		private ISubmission _submission = null;
		/// <summary>
		/// When false, MigrateVirtualLinksAndBookmarks returns at once, so no links, bookmarks or
		/// leaf relations are copied and _pubLeafHash stays empty.
		/// </summary>
		private bool _copyExistingVirtualLinks = false;
		/// <summary>
		/// Becomes true on the first InsertMissingData call and is never reset here.
		/// </summary>
		private bool _missing = false;
        /// <summary>
        /// Backing fields for the lazily resolved link and bookmark helpers below. Each helper is
        /// created once and reused, so a row loaded into one with Db2Object stays in it until the
        /// next row is loaded.
        /// </summary>
        private VlmLinkGroup _vcmLinkGroup;
        private VlmLink _vcmLink;
        private VlmLinkRelationShip _vcmLinkRelationShip;
        private VlmLinkAuditTrail _vcmLinkAuditTrail;
        private VlmLinkAttribute _vcmLinkAttribute;
        private VlmBookmark _vcmBookmark;
        private VlmBookmarkRelationShip _vcmBookmarkRelationShip;
        private VlmLeafRelation _vcmLeafRelation;
        private VlmBookmarkGroup _vcmBookmarkGroup;
        private VlmBookmarkAttribute _vcmBookmarkAttribute;
        private ILeafObject _leafObject;
        private FrameworkCommon _frameworkCommonLogic;
		/// <summary>
		/// Replaced in UpdateNodeFromPublication by every folder of the current submission; folder
		/// lookups search this collection.
		/// </summary>
		private FolderObjectCollection _folderCollection = new FolderObjectCollection();
		/// <summary>
		/// Folders of the current module, taken from _folderCollection by GetModuleFolders.
		/// </summary>
		protected FolderObjectCollection _moduleFolders = null;

		/// <summary>
		/// Keyed by a module folder. Holds the folders that _submission.FindFolders returns for
		/// that folder's template node, so each template is searched only once.
		/// </summary>
		private Dictionary<IFolderObject, IFolderObject[]> _targetFoldersCache = new Dictionary<IFolderObject, IFolderObject[]>();
		/// <summary>
		/// Maps a publication parent node to its resolved folder. Lookups and
		/// GetNodeExtensionParent both fill it, so siblings and deeper nodes reuse a folder that is
		/// already found or created. Only non-null results are stored.
		/// </summary>
		private Dictionary<IPubNode, IFolderObject> _parentFoldersCache = new Dictionary<IPubNode, IFolderObject>();

		#endregion

        /// <summary>
        /// True once at least one publication node has been written as missing data during this
        /// object's life.
        /// </summary>
        public bool Missing => _missing;

        #region Dependency Properties

        /// <summary>
        /// Factory injected by the container; ServiceHelper calls it once and keeps the result.
        /// </summary>
        [Dependency] public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Resolves the service helper on first access; it stays null while no factory has been
        /// injected.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null &&
                    GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }

                return _serviceHelper;
            }
        }

        [Dependency] public Func<ISubmissionService> SubmissionService { get; set; }

        [Dependency] public Func<INodeGroup> CreateNodeGroup { get; set; }

        [Dependency] public Func<IMissingData> CreateMissingData { get; set; }

        [Dependency] public Func<NodeExtensionVariable> GetNodeExtensionVariable { get; set; }

        [Dependency] public Func<IEctdApplication, IPrivileges, IGrantedEctdApplication> CreateGrantedEctdApplication { get; set; }

        [Dependency] public Func<IProducts> GetProductsService { get; set; }

        [Dependency] public Func<VELTATIA.TRS.Common.Core.Logic.CustomStatus> GetCustomStatusService { get; set; }

        [Dependency] public Func<VELTATIA.TRS.eCTD.Region.Core.Base.Interface.IClientRegion> GetClientRegion { get; set; }

        [Dependency] public Func<IApplicationControllerService> GetApplicationControllerService { get; set; }

        [Dependency] public Func<VlmLinkGroup> GetVcmLinkGroup { get; set; }

        /// <summary>
        /// Same lazy pattern as ServiceHelper. The cached instance is shared by every method here;
        /// code that needs an object of its own calls the factory again instead of using this
        /// property.
        /// </summary>
        protected VlmLinkGroup VcmLinkGroup
        {
            get
            {
                if (_vcmLinkGroup == null &&
                    GetVcmLinkGroup != null)
                {
                    _vcmLinkGroup = GetVcmLinkGroup();
                }

                return _vcmLinkGroup;
            }
        }

        [Dependency] public Func<VlmLink> GetVcmLink { get; set; }

        /// <summary>
        /// MigrateVirtualLinksAndBookmarks loads each row into this shared object. It reads ID
        /// before InsertDb as the source key and after InsertDb as the copy's key.
        /// </summary>
        protected VlmLink VcmLink
        {
            get
            {
                if (_vcmLink == null &&
                    GetVcmLink != null)
                {
                    _vcmLink = GetVcmLink();
                }

                return _vcmLink;
            }
        }

        [Dependency] public Func<VlmLinkRelationShip> GetVcmLinkRelationShip { get; set; }

        protected VlmLinkRelationShip VcmLinkRelationShip
        {
            get
            {
                if (_vcmLinkRelationShip == null &&
                    GetVcmLinkRelationShip != null)
                {
                    _vcmLinkRelationShip = GetVcmLinkRelationShip();
                }

                return _vcmLinkRelationShip;
            }
        }

        [Dependency] public Func<VlmLinkAuditTrail> GetVcmLinkAuditTrail { get; set; }

        protected VlmLinkAuditTrail VcmLinkAuditTrail
        {
            get
            {
                if (_vcmLinkAuditTrail == null &&
                    GetVcmLinkAuditTrail != null)
                {
                    _vcmLinkAuditTrail = GetVcmLinkAuditTrail();
                }

                return _vcmLinkAuditTrail;
            }
        }


        [Dependency] public Func<VlmLinkAttribute> GetVcmLinkAttribute { get; set; }

        protected VlmLinkAttribute VcmLinkAttribute
        {
            get
            {
                if (_vcmLinkAttribute == null &&
                    GetVcmLinkAttribute != null)
                {
                    _vcmLinkAttribute = GetVcmLinkAttribute();
                }

                return _vcmLinkAttribute;
            }
        }

        [Dependency] public Func<VlmBookmark> GetVcmBookmark { get; set; }

        protected VlmBookmark VcmBookmark
        {
            get
            {
                if (_vcmBookmark == null &&
                    GetVcmBookmark != null)
                {
                    _vcmBookmark = GetVcmBookmark();
                }

                return _vcmBookmark;
            }
        }

        [Dependency] public Func<VlmBookmarkRelationShip> GetVcmBookmarkRelationShip { get; set; }

        protected VlmBookmarkRelationShip VcmBookmarkRelationShip
        {
            get
            {
                if (_vcmBookmarkRelationShip == null &&
                    GetVcmBookmarkRelationShip != null)
                {
                    _vcmBookmarkRelationShip = GetVcmBookmarkRelationShip();
                }

                return _vcmBookmarkRelationShip;
            }
        }

        [Dependency] public Func<VlmLeafRelation> GetVcmLeafRelation { get; set; }

        protected VlmLeafRelation VcmLeafRelation
        {
            get
            {
                if (_vcmLeafRelation == null &&
                    GetVcmLeafRelation != null)
                {
                    _vcmLeafRelation = GetVcmLeafRelation();
                }

                return _vcmLeafRelation;
            }
        }

        [Dependency] public Func<VlmBookmarkGroup> GetVcmBookmarkGroup { get; set; }

        protected VlmBookmarkGroup VcmBookmarkGroup
        {
            get
            {
                if (_vcmBookmarkGroup == null &&
                    GetVcmBookmarkGroup != null)
                {
                    _vcmBookmarkGroup = GetVcmBookmarkGroup();
                }

                return _vcmBookmarkGroup;
            }
        }

        [Dependency] public Func<VlmBookmarkAttribute> GetVcmBookmarkAttribute { get; set; }

        protected VlmBookmarkAttribute VcmBookmarkAttribute
        {
            get
            {
                if (_vcmBookmarkAttribute == null &&
                    GetVcmBookmarkAttribute != null)
                {
                    _vcmBookmarkAttribute = GetVcmBookmarkAttribute();
                }

                return _vcmBookmarkAttribute;
            }
        }

        [Dependency] public Func<ILeafObject> GetLeafObject { get; set; }

        protected ILeafObject LeafObject
        {
            get
            {
                if (_leafObject == null &&
                    GetLeafObject != null)
                {
                    _leafObject = GetLeafObject();
                }

                return _leafObject;
            }
        }

        [Dependency] public Func<IEctdApplication> CreateEctdApplication { get; set; }

        [Dependency] public Func<IEctdTemplate> GetEctdTemplate { get; set; }

        [Dependency] public Func<ISubPubMapping> GetSubPubMapping { get; set; }

        [Dependency] public Func<IFolderObject> GetFolderObject { get; set; }

        [Dependency] public Func<IProducts> GetProducts { get; set; }

        [Dependency] public Func<IOutlineNode> GetOutlineNode { get; set; }

        [Dependency] public Func<FrameworkCommon> GetFrameworkCommonLogic { get; set; }

        protected FrameworkCommon FrameworkCommonLogic
        {
            get
            {
                if (_frameworkCommonLogic == null &&
                    GetFrameworkCommonLogic != null)
                {
                    _frameworkCommonLogic = GetFrameworkCommonLogic();
                }

                return _frameworkCommonLogic;
            }
        }

        /// <summary>
        /// Builds one metadata entry from a node group, a property name, a value and an order
        /// number; CreateNodeExtensionFolderObject uses it for each property of a new group.
        /// </summary>
        [Dependency] public Func<INodeGroup, string, string, long, IMetaData> CreateMetaData4Param { get; set; }

        /// <summary>
        /// Lazily resolved application object, used to find the MEF packages for ICH and region
        /// versions.
        /// </summary>
        [Dependency] public Lazy<ITrsApplication> TrsApplication { get; set; }

        [Dependency] public Func<IMissingData> GetMissingDataObject { get; set; }
        #endregion

        #region constructor
        /// <summary>
        /// The container builds the object with this empty constructor. All collaborators arrive
        /// through the dependency properties, so none of them can be used before injection has
        /// finished.
        /// </summary>
        [InjectionConstructor]
        public NewEctdFromPublicationLogic()
		{
		}
		#endregion

		#region public methods

		/// <summary>
		/// Stores the settings that every later step reads. It must run before
		/// UpdateNodeFromPublication, which reads _submission at once. The product key comes from a
		/// lookup by product name.
		/// </summary>
		public void Initialize(ISubmission submission, bool copyExistingVirtualLinks, RenditionType renditionType)
		{
			_submission = submission;
			_copyExistingVirtualLinks = copyExistingVirtualLinks;
			this.renditionType = renditionType;

            _ectdProductKey = GetProducts().GetProductByName("eCTDXPress").ID;
		}

		public virtual void UpdateSubPubMapping(ISubmission submission, IPublication publication)
		{
			// Parent key of the mapping row comes from the logged-in user's product ID, converted
			// to int.
			IUser currentUser = ServiceHelper.LoginService.User;
			ISubPubMapping subPubMapping = GetSubPubMapping();

			subPubMapping.DataModel.PublicationKey = publication.ID;
			subPubMapping.DataModel.SubmissionKey = submission.ID;
			subPubMapping.DataModel.ParentKey = Convert.ToInt32(currentUser.ProductId);

			// The row is inserted before it is kept, so the key that InsertMissingData reads from
			// DataModel is the stored one.
			subPubMapping.InsertDb();
			_subPubMapping = subPubMapping;
		}

		/// <summary>
		/// Does nothing here; it is virtual so a derived class can add region-specific metadata
		/// updates.
		/// </summary>
		public virtual void UpdateRegionalMetadataFromPublication(ISubmission submission, IPublication publication)
		{
		}

		public virtual void UpdateICHMetadataFromPublication(IPublication publication, ISubmission submission)
		{
			// The package found for the submission's ICH template version is kept in
			// _clientIchMefPackage. GetParentFolder reuses it for modules 2 and up, so this call
			// must come before UpdateNodeFromPublication when such nodes exist.
			_clientIchMefPackage = TrsApplication.Value.FindIchMefPackage(submission.IchTemplate.Version) as IClientMefPackage;
            _clientIchMefPackage.EctdIchDtd.Creation().UpdateICHMetadataFromPublication(publication, submission);
		}

		/* This is the copy from publication considering virtual links*/
		public virtual void UpdateNodeFromPublication(IPublication publication)
		{
			// Reloads every folder of the submission; GetParentFolder and GetTargetFolder search
			// this collection.
			_folderCollection = GetFolderObject().GetFolderObjects(_submission.ID) as FolderObjectCollection;
			IOutlineNode outlineNode = publication.RootNode as IOutlineNode;
			// Nodes are handled in the order of this flat list. When one document node is reached,
			// all of its document and placeholder siblings are placed at once.
			ArrayList flatNodes = outlineNode.GetFlatNodes();
			// IDs of nodes already placed or recorded as missing, so a sibling handled in its
			// parent's batch is skipped when the loop reaches it.
			ArrayList processedPubNodes = new ArrayList();
			string tempFolderName = string.Empty;
			IFolderObject tempFolderObject = null;

			foreach (IPubNode currentNode in flatNodes)
			{
				using (LogTimerFactory.DMSTimer(Log, "UpdateNodeFromPublication - '" + currentNode.Name + "'"))
				{
					if (currentNode == null) continue;
					// Table nodes never become leaves. They are recorded as missing only when they
					// carry a PDF or Word document; otherwise they are skipped without a record.
					if (currentNode.NodeType == NodeType.Table)
					{
						if (((TableNode)currentNode).TableContent.PdfDocument != null ||
							((TableNode)currentNode).TableContent.WordDocument != null)
						{
							InsertMissingData(currentNode);
						}
						continue;
					}
					// CSR table nodes follow the same rule, keyed on the outline node's document.
					if (currentNode.NodeType == NodeType.Table4CSR)
					{
						if (((IOutlineNode)currentNode).Document != null)
						{
							InsertMissingData(currentNode);
						}
						continue;
					}
					// Only document and placeholder nodes go on; folders and other node types
					// produce nothing.
					if (((currentNode.NodeType != NodeType.Document) &&
						(currentNode.NodeType != NodeType.PlaceHolder)))
						continue;
					if (processedPubNodes.Contains(currentNode.ID))
						continue;
					IPubNode parentNode = currentNode.ParentNode;
					if (parentNode == null)
						continue;
					if (parentNode.Name == null)
						continue;
					int moduleNum = 0;
                    moduleNum = currentNode.ModuleNum;
					// A node without a positive module number cannot be matched to any module's
					// folders, so it goes straight to missing data.
					if (moduleNum <= 0)
					{
						InsertMissingData(currentNode);
						processedPubNodes.Add(currentNode.ID);
						continue;
					}
					using (LogTimerFactory.DMSTimer(Log, "UpdateNodeFromPublication - GetParentFolder '" + currentNode.Name + "'"))
					{
						// Cached lookup of the folder that matches the node's parent, by module-1
						// matching or through the ICH package.
						tempFolderObject = GetParentFolder(currentNode, moduleNum);
					}
					Log.Debug("UpdateNodeFromPublication - GetParentFolder : PubNode: '" + currentNode.Name + "' = " + (tempFolderObject != null ? tempFolderObject.Name : "") + "'");
					// With no matching folder, node-extension folders are built for the unmatched
					// ancestors, starting from the parent, under the nearest ancestor that does
					// match.
					if (tempFolderObject == null)
					{
						using (LogTimerFactory.DMSTimer(Log, "UpdateNodeFromPublication - GetNodeExtensionParent '" + currentNode.ParentNode.Name + "'"))
						{
							tempFolderObject = GetNodeExtensionParent(currentNode.ParentNode, moduleNum);
						}
					}
					if (tempFolderObject != null)
					{
						using (LogTimerFactory.DMSTimer(Log, "UpdateNodeFromPublication - GetParentFolder<>null '" + tempFolderObject.Name + "'"))
						{
							// The whole sibling group under the parent is placed in the same
							// folder in this one pass.
							PubNodeCollection childNodes = parentNode.ChildNodes as PubNodeCollection;
							foreach (IPubNode childNode in childNodes)
							{
								if ((childNode.NodeType != NodeType.Document) && (childNode.NodeType != NodeType.PlaceHolder))
									continue;
								// Null means the node has no document, no usable file name or no
								// usable rendition; such nodes are recorded as missing.
								ILeafObject newLeafObject = CreateLeafObject(childNode, tempFolderObject);
								if (newLeafObject != null)
								{
									// The leaf is inserted first so its new ID exists for the link
									// migration and the audit entry, and before it is attached to
									// the folder.
									newLeafObject.InsertDb();

									if (childNode.NodeType == NodeType.Document)
									{
										// Only document leaves have a rendition to read links
										// from; placeholder leaves get a null rendition.
										MigrateVirtualLinksAndBookmarks(newLeafObject.ID, newLeafObject.DmsRendition, childNode.ID, childNode.Publication.ID);
									}

									tempFolderObject.InsertLeaf(newLeafObject);

									if (childNode.NodeType == NodeType.PlaceHolder)
									{
										// Placeholder leaves have no file, so a fixed marker takes
										// the file name's place in the audit text.
										ServiceHelper.AuditTrailService.Audit(new TrsHistory(newLeafObject.ID, (long)HistoryObject.Leaf, "AuditTrail.Leaf.Created.3", new[]
										{
											(newLeafObject.Name),
											newLeafObject.LeafID,
											"<placeholder>"
										}));
									}
									else
									{
										ServiceHelper.AuditTrailService.Audit(new TrsHistory(newLeafObject.ID, (long)HistoryObject.Leaf, "AuditTrail.Leaf.Created.3", new[]
										{
											(newLeafObject.Name),
											newLeafObject.LeafID,
											newLeafObject.FileObject.Name
										}));
									}
								}
								else
								{
									InsertMissingData(childNode);
								}
								// Recorded whether or not a leaf was made, so the sibling is not
								// tried again when the outer loop reaches it.
								processedPubNodes.Add(childNode.ID);
							}
						}
					}
					else
					{
						// Only the current node is marked missing. Its siblings are each retried
						// when the loop reaches them, because failed parent lookups are not
						// cached.
						InsertMissingData(currentNode);
						processedPubNodes.Add(currentNode.ID);
						continue;
					}
				}
			}

			// Each collected relation's TargetLeafKey holds a publication node key; it is mapped
			// to the leaf created for that node. For example, if publication node 4711 became leaf
			// 902, the target 4711 is stored as 902. Targets with no leaf here are stored as 0.
			foreach (VlmLeafRelation leafRelation in _leafRelations)
			{
				if (_pubLeafHash.Contains(leafRelation.TargetLeafKey))
				{
					leafRelation.TargetLeafKey = (long)_pubLeafHash[leafRelation.TargetLeafKey];
				}
				else
				{
					leafRelation.TargetLeafKey = 0;
				}
				leafRelation.InsertDb();
			}
		}

		public virtual IFolderObject GetTargetFolder(string title, string shortTitle, IPubNode pubNode, int moduleNum, CollectionBase folders)
		{
            // _moduleFolders is rebuilt only when the module changes. It starts null with
            // _moduleNumber at 0, so the first call with a positive module number always builds
            // it.
            if (moduleNum != _moduleNumber)
            {
                _moduleFolders = new FolderObjectCollection();

                using (LogTimerFactory.DMSTimer(Log, string.Format("UpdateNodeFromPublication- GetModuleFolders (Module '{0}')", moduleNum)))
                {
                    _moduleFolders = GetModuleFolders(folders);
                }

            }

            _moduleNumber = moduleNum;
            // The first folder to match wins, in the order of the module folders and then of each
            // FindFolders result.
            foreach (IFolderObject folderObject in _moduleFolders)
			{
				IFolderObject[] targetFolders = null;

				if (_targetFoldersCache.ContainsKey(folderObject))
				{
					targetFolders = _targetFoldersCache[folderObject];
				}
				else
				{
					targetFolders = _submission.FindFolders(folderObject.TemplateNodeID);
					_targetFoldersCache.Add(folderObject, targetFolders);
				}

				foreach (IFolderObject folder in targetFolders)
				{
					// Folders without a title are skipped entirely, even for the element-name test
					// below.
					if (folder.Title.IsNullOrEmpty(true))
						continue;

					// The numbering prefix is cut and the rest lowercased, for example "1.2 Cover
					// Letter" gives "cover letter".
					string targetTitle = (GetTargetFolderTitle(folder)).ToLower();

                    // A title match also needs the folder's ancestors to match the publication
                    // node's ancestors, checked by IsValidFolder.
                    if (folder.CanHaveLeaf &&
                        targetTitle.Equals(title, true, true, true) &&
                        IsValidFolder(folder, pubNode.ParentNode))
                    {
                        return folder;
                    }

                    // An element-name match against the short title, ignoring case, is accepted
                    // without any ancestor check.
                    if (folder.CanHaveLeaf &&
                        string.Compare(folder.ElementName, shortTitle, true) == 0)
                    {
                        return folder;
                    }
                }
			}

			return null;
		}

		/// <summary>
		/// Walks both parent chains upward in step. At each level it compares the prefix-free title
		/// of the folder's parent with the name of the node's parent. It succeeds when the names
		/// have matched so far and either chain has no further parent, and fails on the first
		/// mismatch or on a null argument.
		/// </summary>
		public virtual bool IsValidFolder(IFolderObject folder, IPubNode node)
		{
			bool parentFolderExists = false;
            if (folder == null || node == null)
            {
                return false;
            }
            string parentFolderName = GetParentFolderName(folder);
            string parentPubNodeName = GetParentPubNodeName(node);
            IFolderObject parentFolder = folder.ParentFolder;
            IPubNode parentPubNode = node.ParentNode;
            if (parentFolderName.Equals(parentPubNodeName, true, true, true))
            {
                if(folder.ParentFolder != null && node.ParentNode != null)
                {
                    parentFolderExists = IsValidFolder(parentFolder, parentPubNode);
                }
                else
                {
                    return true;
                }
            }
            return parentFolderExists;
		}

		/// <summary>
		/// Returns an empty string when the node has no parent or the parent's name is blank.
		/// </summary>
		public string GetParentPubNodeName(IPubNode pubNode)
		{
			string parentPubNodeName = string.Empty;

			IPubNode parentNode = pubNode.ParentNode;
            if (parentNode != null &&
				!parentNode.Name.IsNullOrEmpty(true))
			{
				parentPubNodeName = parentNode.Name;
			}

			return parentPubNodeName;
		}

		/// <summary>
		/// Uses the same prefix-free title as the target match, so both sides of IsValidFolder
		/// compare alike; with no parent folder it returns an empty string.
		/// </summary>
		public string GetParentFolderName(IFolderObject folder)
		{
			string parentFolderName = string.Empty;

			IFolderObject parentFolderObject = folder.ParentFolder;
			if (parentFolderObject != null)
			{
				parentFolderName = GetTargetFolderTitle(parentFolderObject);
			}

			return parentFolderName;
		}

		/// <summary>
		/// True only when the lookup returns an application whose name equals appName exactly, with
		/// the ordinal, case-sensitive == comparison.
		/// </summary>
		public bool ApplicationExists(string appName)
		{
			IEctdApplication ectdApp = CreateEctdApplication();
			IEctdApplication ectdApplication = ectdApp.GetApplication(appName);
			if (ectdApplication == null)
			{
				return false;
			}
			else if (ectdApplication.Name == appName)
			{
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// True when no existing submission of the application already uses seqNumber; the opposite
		/// of SubmissionExists for the same inputs.
		/// </summary>
		public bool SequenceNumberIsValid(IEctdApplication app, int seqNumber)
		{
			List<EctdSubmission> ectdSubmissions = SubmissionService().GetSubmissions(app.ID);
			if (ectdSubmissions.Count == 0)
				return true;
			foreach (EctdSubmission subm in ectdSubmissions)
			{
				if (subm.SequenceNumber == seqNumber)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Linear scan of the application's submissions for an equal sequence number.
		/// </summary>
		public bool SubmissionExists(IEctdApplication app, int seqNumber)
		{
			List<EctdSubmission> ectdSubmissions = SubmissionService().GetSubmissions(app.ID);
			if (ectdSubmissions.Count == 0)
				return false;
			foreach (EctdSubmission subm in ectdSubmissions)
			{
				if (subm.SequenceNumber == seqNumber)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Takes the last submission in the order the service returns them, not the highest number,
		/// and adds one. For example, numbers 0, 1, 2 give 3, and an application with no
		/// submissions gives 0.
		/// </summary>
		public int IncrementSequence(IEctdApplication app)
		{
			List<EctdSubmission> ectdSubmissions = SubmissionService().GetSubmissions(app.ID);
			int sequenceNumber = (int)(ectdSubmissions.LastOrDefault()?.SequenceNumber + 1 ?? 0);
			return sequenceNumber;
		}

		/// <summary>
		/// Returns null when no package is registered for the region and version pair.
		/// </summary>
		public VELTATIA.TRS.eCTD.Region.Core.Base.Interface.IClientRegion GetRegion(string region, string version)
		{
			VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage package = FindRegionMefPackage(region, version);
			return package != null ? package.EctdRegionDtd : null;
		}

		public bool EnableSelectRegion(string region, string version)
		{
			// Passes the same region and version on to the region package's own check.
			return GetRegion(region, version).EnableSelectRegion(region, version);
		}

		public bool EnableSelectICH(string ichVersion)
		{
			IClientMefPackage package = FindIchMefPackage(ichVersion);
			// Hands the decision to the ICH package's own check for the version.
			return package.EctdIchDtd.EnableSelectICH(ichVersion);
		}

		public VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage FindRegionMefPackage(string region, string version)
		{
			// The as cast gives null when the package found is not a client region package.
			return TrsApplication.Value.FindRegionMefPackage(region, version) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
		}

		public IClientMefPackage FindIchMefPackage(string version)
		{
			return TrsApplication.Value.FindIchMefPackage(version) as IClientMefPackage;
		}

		#endregion public methods

		#region private methods

		/// <summary>
		/// Copies the virtual links and bookmarks of one publication document's PDF rendition into
		/// groups scoped to the submission. Only items that belong to the publication's source
		/// group are copied. Leaf relations are collected for UpdateNodeFromPublication to finish.
		/// </summary>
		private void MigrateVirtualLinksAndBookmarks(long leafId, IDmsRendition dmsRend, long pubNodeId, long publicationId)
		{
			if (!_copyExistingVirtualLinks)
			{
				return;
			}

			// The mapping is stored before the PDF check, so a node without a PDF can still be the
			// target of relations from other documents. The first leaf stored for a node is the
			// one kept.
			if (!_pubLeafHash.Contains(pubNodeId))
			{
				_pubLeafHash.Add(pubNodeId, leafId);
			}

			// Links and bookmarks are read only from the PDF rendition of the leaf's version;
			// without one, nothing is copied.
			IDmsRendition pdfRend = dmsRend.Version.PdfDmsRendition;
			if (pdfRend == null)
			{
				return;
			}

			// The submission-level link group is created once per object. If that insert fails,
			// the method returns before both the links and the bookmarks.
			if (_linkGroupId == -1)
			{
				if (!VcmLinkGroup.InsertLinkGroupInfo(@"EXCTDXP\SubmissionKey\" + _submission.ID.ToString()))
				{
					return;
				}

				_linkGroupId = VcmLinkGroup.ID;
			}

			// Key of the source group for this publication; both links and bookmarks are filtered
			// by it.
			string chKey = @"IPUB\PublicationKey\" + publicationId.ToString();
			long linkGroupId = VcmLinkGroup.GetLinkGroupKey(chKey);

			// Element 0 is a success flag and element 1 holds the rows; the rows are read only
			// when the flag is true.
			object[] objs = VcmLink.GetAllLinkInfo(pdfRend.ID, chKey, string.Empty, 0, 0, 0);
			if (Convert.ToBoolean(objs[0]))
			{
				DataRowCollection rows = objs[1] as DataRowCollection;

				foreach (DataRow row in rows)
				{
					try
					{
						if (_processedLinks.Contains(Convert.ToInt64(row["HYPERLINK_KEY"])))
						{
							continue;
						}

						// Marked before copying, so a row that throws below is not retried for a
						// later document either.
						_processedLinks.Add(Convert.ToInt64(row["HYPERLINK_KEY"]));

						VcmLink.Db2Object(row);
						long linkId = VcmLink.ID;
						// Only links that belong to the publication's source group are copied;
						// other links on the document are left behind.
						bool linkCopied = VcmLinkRelationShip.IsExistLinkRelationShip(linkId, linkGroupId, true);
						if (linkCopied)
						{
							// After InsertDb, VcmLink.ID is the copy's key. The audit text refers
							// to the source key in linkId, and the attribute row from the same
							// data row is re-pointed at the copy.
							VcmLink.InsertDb();
							VcmLinkAuditTrail.Log(VcmLink, VcmActionCode.CreatedWithSourceApp, 
								"eCTDXPress", VcmLinkAuditTrail.GetDescriptionForCopy(VcmLink, linkId));

							VlmLinkAttribute vlmLinkAttr = GetVcmLinkAttribute();
							vlmLinkAttr.Db2Object(row);
							vlmLinkAttr.HyperLinkKey = VcmLink.ID;
							vlmLinkAttr.InsertDb();
							VcmLinkRelationShip.InsertLinkRelationShipInfo(VcmLink.ID, _linkGroupId);
						}

						// The target is looked up with the source link key and the publication
						// node. The key returned is still publication-side;
						// UpdateNodeFromPublication remaps it later.
						long targetLeafKey = VcmLeafRelation.GetTargetLeafNodeKey("VELVOVOPublisher", (int)RelationType.VirtualLink, linkId, pubNodeId);
						if (linkCopied && targetLeafKey != 0)
						{
							VlmLeafRelation leafRelation = GetVcmLeafRelation();
							leafRelation.ProductKey = _ectdProductKey;
							leafRelation.Type = (long)RelationType.VirtualLink;
							leafRelation.LinkKey = VcmLink.ID;
							leafRelation.SourceLeafKey = leafId;
							leafRelation.TargetLeafKey = targetLeafKey;

							_leafRelations.Add(leafRelation);
						}
					}
					catch (Exception ex)
					{
						// A failure on one row is logged and the loop moves on to the next link.
						if (Log.IsErrorEnabled) Log.Error("Migrate virtual link threw exception: ", ex);
					}
				}
			}

			// Migrate bookmarks
			if (_bookmarkGroupId == -1)
			{
				// The bookmark group is created once per object. If the insert fails, the method
				// returns and no bookmarks are copied.
				VlmBookmarkGroup vlmBookmarkGroup = this.VcmBookmarkGroup;
				if (!vlmBookmarkGroup.InsertBookmarkGroupInfo(@"EXCTDXP\SubmissionKey\" + _submission.ID.ToString()))
				{
					return;
				}

				_bookmarkGroupId = vlmBookmarkGroup.ID;
			}

			chKey = @"IPUB\PublicationKey\" + publicationId.ToString();
			long bmGroupKey = VcmBookmarkGroup.GetBookmarkGroupKey(chKey);
			// Only root bookmarks come back here; their children are copied by
			// MigrateBookmarkRecursively.
			DataRowCollection rowsB = VcmBookmark.GetRootBookmarks(pdfRend.ID, chKey, true) as DataRowCollection;
			if (rowsB != null)
			{
				foreach (DataRow row in rowsB)
				{
					try
					{
						if (_processedBookmarks.Contains(Convert.ToInt64(row["BOOKMARK_KEY"])))
						{
							continue;
						}

						_processedBookmarks.Add(Convert.ToInt64(row["BOOKMARK_KEY"]));

						// The recursion uses objects from the factory, so this shared object still
						// holds this root's key when the leaf relation below reads it.
						VlmBookmark vlmBookmark = VcmBookmark;
						vlmBookmark.Db2Object(row);
						long bookmarkKey = vlmBookmark.ID;
						bool insertLeaRel = false;

						// A root bookmark outside the source group is not copied, but its children
						// are still visited.
						if (VcmBookmarkRelationShip.IsExistBookmarkRelationShip(bookmarkKey, bmGroupKey, true))
						{
							insertLeaRel = true;
							vlmBookmark.InsertDb();
							VcmLinkAuditTrail.Log(vlmBookmark, VcmActionCode.CreatedWithSourceApp, 
								"eCTDXPress", VcmLinkAuditTrail.GetDescriptionForCopy(vlmBookmark, bookmarkKey));
							VlmBookmarkAttribute vlmBookmarkAttribute = GetVcmBookmarkAttribute();
							vlmBookmarkAttribute.Db2Object(row);
							vlmBookmarkAttribute.BookmarkKey = vlmBookmark.ID;
							vlmBookmarkAttribute.InsertDb();

							VcmBookmarkRelationShip.InsertBookmarkRelationShipInfo(vlmBookmark.ID, _bookmarkGroupId);
						}

						// The recursion receives the source key, used to find the children, and
						// the current ID, used as their new parent.
						MigrateBookmarkRecursively(pdfRend.ID, bookmarkKey, vlmBookmark.ID, chKey, bmGroupKey, leafId, pubNodeId);

						if (insertLeaRel)
						{
							long targetLeafKey = VcmLeafRelation.GetTargetLeafNodeKey
								("VELVOVOPublisher", (int)RelationType.VirtualBookmark, bookmarkKey, pubNodeId);
							if (targetLeafKey != 0)
							{
								VlmLeafRelation leafRelation = GetVcmLeafRelation();
								leafRelation.ProductKey = _ectdProductKey;
								leafRelation.Type = (long)RelationType.VirtualBookmark;
								leafRelation.LinkKey = vlmBookmark.ID;
								leafRelation.SourceLeafKey = leafId;
								leafRelation.TargetLeafKey = targetLeafKey;

								_leafRelations.Add(leafRelation);
							}
						}
					}
					catch (Exception ex)
					{
						if (Log.IsErrorEnabled) Log.Error("Migrate virtual bookmark threw exception: ", ex);
					}
				}
			}
		}

		/// <summary>
		/// Copies the child bookmarks under orgParentKey depth-first. Each child that belongs to
		/// the source group is inserted under newParentKey, given its attribute row, added to the
		/// submission bookmark group and, when a target leaf exists, queued as a leaf relation.
		/// Then its own children are copied under its new key.
		/// </summary>
		private void MigrateBookmarkRecursively(long documentKey, long orgParentKey, long newParentKey, string orgBookmarkGroup, long orgBookmarkGroupId, long leafId, long pubNodeId)
		{
			DataRowCollection rows = VcmBookmark.GetChildBookmarks(documentKey, orgParentKey, orgBookmarkGroup, true) as DataRowCollection;
			if (rows == null)
			{
				return;
			}

			foreach (DataRow row in rows)
			{
				try
				{
					// A fresh object per row keeps deeper recursion from overwriting this row's
					// data before the leaf relation reads the ID.
					VlmBookmark vlmBookmark = GetVcmBookmark();
					vlmBookmark.Db2Object(row);
					long bookmarkKey = vlmBookmark.ID;
					bool insertLeaRel = false;

					if (VcmBookmarkRelationShip.IsExistBookmarkRelationShip(bookmarkKey, orgBookmarkGroupId, true))
					{
						insertLeaRel = true;

						vlmBookmark.ParentKey = newParentKey;
						vlmBookmark.InsertDb();
						VcmLinkAuditTrail.Log(vlmBookmark, VcmActionCode.CreatedWithSourceApp, 
							"eCTDXPress", VcmLinkAuditTrail.GetDescriptionForCopy(vlmBookmark, bookmarkKey));
						VlmBookmarkAttribute vlmBookmarkAttribute = GetVcmBookmarkAttribute();
						vlmBookmarkAttribute.Db2Object(row);
						vlmBookmarkAttribute.BookmarkKey = vlmBookmark.ID;
						vlmBookmarkAttribute.InsertDb();

						VlmBookmarkRelationShip vlmBmcRelationShip = GetVcmBookmarkRelationShip();
						vlmBmcRelationShip.InsertBookmarkRelationShipInfo(vlmBookmark.ID, _bookmarkGroupId);
					}

					// A child outside the source group is not inserted, so its ID stays the source
					// key, and its children receive that key as their parent.
					MigrateBookmarkRecursively(documentKey, bookmarkKey, vlmBookmark.ID, orgBookmarkGroup, orgBookmarkGroupId, leafId, pubNodeId);

					if (insertLeaRel)
					{
						long targetLeafKey = VcmLeafRelation.GetTargetLeafNodeKey
							("VELVOVOPublisher", (int)RelationType.VirtualBookmark, bookmarkKey, pubNodeId);
						if (targetLeafKey != 0)
						{
							VlmLeafRelation leafRelation = GetVcmLeafRelation();
							leafRelation.ProductKey = _ectdProductKey;
							leafRelation.Type = (long)RelationType.VirtualBookmark;
							leafRelation.LinkKey = vlmBookmark.ID;
							leafRelation.SourceLeafKey = leafId;
							leafRelation.TargetLeafKey = targetLeafKey;

							_leafRelations.Add(leafRelation);
						}
					}
				}
				catch (Exception ex)
				{
					// If a row throws before the recursive call, that bookmark's whole subtree is
					// skipped; the loop goes on with its siblings.
					if (Log.IsErrorEnabled) Log.Error("MigrateBookmarkRecursively threw exception: ", ex);
				}
			}
		}

		/// <summary>
		/// Builds an uninserted leaf for a document or placeholder node under targetFolder. It
		/// returns null when a document node has no document, no usable file name or no rendition,
		/// and in PDF mode when no PDF rendition exists; UpdateNodeFromPublication then records the
		/// node as missing.
		/// </summary>
		private ILeafObject CreateLeafObject(IPubNode node, IFolderObject targetFolder)
		{
			string tempLeafObjectName = string.Empty;
			IDocument document = null;
			if (node.NodeType != NodeType.PlaceHolder)
			{
				document = node.GetDocument();
				if (document == null)
				{
					return null;
				}

				tempLeafObjectName = GetValidFileName(document);
				if (tempLeafObjectName.IsNullOrEmpty(true))
				{
					return null;
				}

				if (IsFileExists(targetFolder, document))
				{
					nodePath = new StringBuilder();
					string tmpSubPath = GetFilePath(node).ToString();
				}
			}

			// The leaf name is the node name with characters that XML does not allow removed.
			string tempLeafName = new FileObject().RemoveInvalidXMLCharacters(node.Name, 512);

			ILeafObject leaf = GetLeafObject();
			leaf.Name = tempLeafName;
			leaf.Operation = Operation.NONE;
			leaf.LifeCycleOrigin = 0;
			leaf.ModifiedFile = "";
			leaf.SortOrder = node.SortOrder;
			leaf.ParentFolder = targetFolder;
			// Links the leaf to the submission set in Initialize.
			leaf.Submission.ID = this._submission.ID;
			leaf.FileLocator = FileLocator.NONE;
			leaf.LeafNodeStatus = LeafStatus.Normal;
			leaf.ReferenceLeafNodeKey = 0;
			leaf.NodeGroupKey = 0;

			if (node.NodeType == NodeType.PlaceHolder)
			{
				leaf.LeafType = LeafType.Placeholder;
				leaf.DmsRendition = null;
				// A placeholder's file name is the file-name part of the node's short title.
				tempLeafObjectName = System.IO.Path.GetFileName(node.ShortTitle);
				leaf.HRef = PrepareHref(leaf, tempLeafObjectName);
			}
			else
			{
				leaf.LeafType = LeafType.DmsLeaf;

				IDmsRendition rendition = document.DmsRendition;
				// The href is still computed, but returning null discards the leaf.
				if (rendition == null)
				{
					leaf.HRef = PrepareHref(targetFolder, tempLeafObjectName);
					return null;
				}

				// In PDF mode a non-PDF rendition is replaced by its PDF rendition and the
				// extension is swapped. For example, "report.docx" becomes "report.pdf"; a name
				// with no dot gives just "pdf", because LastIndexOf returns -1 and the substring
				// is empty.
				if (renditionType == RenditionType.PDF)
				{
					if (!rendition.IsPdf)
					{
						rendition = rendition.PdfDmsRendition;
						if (rendition == null)
						{
							leaf.HRef = PrepareHref(targetFolder, tempLeafObjectName);
							return null;
						}
						tempLeafObjectName = tempLeafObjectName.Substring(0, tempLeafObjectName.LastIndexOf('.') + 1);
						tempLeafObjectName += "pdf";
					}
				}

				leaf.DmsRendition = rendition;
				leaf.HRef = PrepareHref(leaf, tempLeafObjectName);
			}

			return leaf;
		}

		/// <summary>
		/// Sets leaf.HRef and returns the same value. For a placeholder it joins the folder's leaf
		/// path and the file name, lowercased with forward slashes, so "M1\eu" and "Cover.PDF" give
		/// "m1/eu/cover.pdf". For a DMS leaf the leaf builds its own xlinkHref. A non-blank
		/// product-specific href then overrides either one.
		/// </summary>
		private string PrepareHref(ILeafObject leaf, string fileName)
		{
			string href = string.Empty;
			if (leaf.LeafType == LeafType.Placeholder)
			{
				href = System.IO.Path.Combine(leaf.ParentFolder.LeafPath, fileName);
				leaf.HRef = href.ToLower().Replace('\\', '/');
			}
			else
			{
				leaf.PrepareHref(fileName, false);
				href = leaf.xlinkHref;
				leaf.HRef = leaf.xlinkHref;
			}

			string tempHref = FrameworkCommonLogic.ResetHrefForProducts(leaf);
			if (!tempHref.IsNullOrEmpty(true))
			{
				leaf.HRef = tempHref;
				href = tempHref;
			}

			return href;
		}

		/// <summary>
		/// Builds the same lowercased, slash-separated path from a folder alone; it is only used
		/// for leaves that are about to be discarded.
		/// </summary>
		private string PrepareHref(IFolderObject targetFolder, string fileName)
		{
			string leafObjectPath = targetFolder.LeafPath;

			string hrefPath = System.IO.Path.Combine(leafObjectPath, fileName);
			hrefPath = (hrefPath.ToLower()).Replace('\\', '/');

			return hrefPath;
		}

		/// <summary>
		/// True when a leaf under the folder, read with GetLeafNodes(true), points at a DMS
		/// document with the same initial ID and volume; false when the publication document has no
		/// DMS document.
		/// </summary>
		private bool IsFileExists(IFolderObject folder, IDocument pubDoc)
		{
			IDmsDocument dmsDocument = pubDoc.DmsDocument;
			if (dmsDocument == null)
			{
				return false;
			}

			string initialId = dmsDocument.InitialID;
			string volume = dmsDocument.Volume;

			LeafObjectCollection leaves = folder.GetLeafNodes(true) as LeafObjectCollection;

			foreach (LeafObject leaf in leaves)
			{
				IDmsDocument document = leaf.FileObject;
				if (document == null)
				{
					continue;
				}

				if (initialId.Equals(document.InitialID, true, true, true))
				{
					if (volume.Equals(document.Volume, true, true, true))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Walks up from pubNode until some ancestor's parent resolves to a folder, collecting the
		/// nodes passed, outermost first. For P under G under H, when H resolves to folder F, it
		/// makes or reuses an extension folder for G under F and then one for P under it, and
		/// returns P's. Null comes back when nothing resolves, F refuses node extensions, or any
		/// step fails.
		/// </summary>
		private IFolderObject GetNodeExtensionParent(IPubNode pubNode, int moduleNum)
		{
			IFolderObject parent = null;
			IPubNode parentNode = pubNode.ParentNode;
			ArrayList pubNodes = new ArrayList();
			while (parent == null && parentNode != null)
			{
				parent = GetParentFolder(pubNode, moduleNum);

				pubNodes.Insert(0, pubNode);
				pubNode = parentNode;
				parentNode = pubNode.ParentNode;
			}
			
			if (parent == null || !parent.CanHaveNodeExtension)
			{
				return null;
			}

			IFolderObject tempParent = parent;
			foreach (PubNode node in pubNodes)
			{
				tempParent = this.CreateNodeExtensionFolderObject(tempParent, node.Name, node.ShortTitle, node.DataModel.SortOrder);
				if (tempParent == null)
				{
					return null;
				}
				// Caching each new folder lets later siblings and descendants find it through
				// GetParentFolder without creating it again.
				if (! _parentFoldersCache.ContainsKey(node)) _parentFoldersCache.Add(node, tempParent);
			}

			return tempParent;
		}

		/// <summary>
		/// Finds or creates the node-extension folder for one publication node under parent. When
		/// the parent's leaf path already ends in "/" plus the folder name, no new path level is
		/// added: the folder name is cleared and the parent's path is reused.
		/// </summary>
		private IFolderObject CreateNodeExtensionFolderObject(IFolderObject parent, string nodeTitle, string sFolderName, double? sortOrder)
		{
			string folderName = string.Empty;
			bool createSubFolder = true;

			if (parent.LeafPath.EndsWith(@"/" + sFolderName))
			{
				createSubFolder = false;
				sFolderName = string.Empty;
			}

			// An existing extension subfolder is reused when its sub-folder flag, title and folder
			// name all match.
			foreach (IFolderObject subFolder in parent.SubFolders)
			{
				if (subFolder.FolderType == FolderType.NodeExtension)
				{
					bool isSubFolder = 
						StringHelper.Equals(((MetaDataCollection)subFolder.NodeGroup.Properties).GetMetaDataValue(@"IsSubFolder"), "true", true, true, true);

					if (isSubFolder == createSubFolder &&
						((MetaDataCollection)subFolder.NodeGroup.Properties).GetMetaDataValue(@"Title").Equals(nodeTitle) &&
						StringHelper.Equals(((MetaDataCollection)subFolder.NodeGroup.Properties).GetMetaDataValue(@"FolderName"), sFolderName, true, true, true))
					{
						return subFolder;
					}
				}
			}

			INodeGroup nodeGroup = this.CreateNodeGroup();
			nodeGroup.OwnerSubmission = parent.NodeGroup.OwnerSubmission;
			nodeGroup.ParentGroup = parent.NodeGroup;
			nodeGroup.ParentTemplateNodeID = parent.TemplateNodeID;

			// Without an explicit sort order, the new group goes after the parent's extension
			// groups and leaves. For example, groups at 2 and 5 and a leaf at 3 give 6.
			double sortOrderMax = 0;
			if (nodeGroup.ParentGroup.NodeGroups != null)
			{
				foreach (INodeGroup subNode in nodeGroup.ParentGroup.NodeGroups)
				{
					if (subNode.ParentTemplateNodeID != parent.TemplateNodeID || !subNode.IsNodeExtension)
						continue;
					if (subNode.SortOrder > sortOrderMax)
						sortOrderMax = subNode.SortOrder;
				}
			}
			foreach (ILeafObject subLeaf in parent.Leaves)
			{
				if (subLeaf.SortOrder > sortOrderMax)
					sortOrderMax = subLeaf.SortOrder;
			}

            if (sortOrder.HasValue)
                nodeGroup.SortOrder = sortOrder.Value;
            else
                nodeGroup.SortOrder = sortOrderMax + 1;
			nodeGroup.Template = GetEctdTemplate().GetNodeExtensionTemplate();
			// Without a node-extension template no group can be made, so null is returned before
			// anything is inserted.
			if (nodeGroup.Template == null)
			{
				return null;
			}
			((MetaDataCollection)nodeGroup.Properties).Add(CreateMetaData4Param(nodeGroup, @"Title", nodeTitle, 1));
			sFolderName = (new DmsDocumentHelper()).FormatTitle(sFolderName, sFolderName.Length, false);
			((MetaDataCollection)nodeGroup.Properties).Add(CreateMetaData4Param(nodeGroup, @"FolderName", sFolderName, 2));
			if (createSubFolder)
			{
				((MetaDataCollection)nodeGroup.Properties).Add(CreateMetaData4Param(nodeGroup, @"LeafPath", Path.Combine(parent.LeafPath, sFolderName), 3));
				((MetaDataCollection)nodeGroup.Properties).Add(CreateMetaData4Param(nodeGroup, @"IsSubFolder", @"true", 4));
			}
			else
			{
				((MetaDataCollection)nodeGroup.Properties).Add(CreateMetaData4Param(nodeGroup, @"LeafPath", parent.LeafPath, 3));
			}
			// Level is the parent group's level plus one, so a parent at "2" gives 3; a parent
			// with no level value gives 0.
			int num = 0;
			string str = ((MetaDataCollection)parent.NodeGroup.Properties).GetMetaDataValue(this.GetNodeExtensionVariable().Level);
			if (!str.IsNullOrEmpty(true))
			{
				num = Convert.ToInt32(str) + 1;
			}
			((MetaDataCollection)nodeGroup.Properties).Add(CreateMetaData4Param(nodeGroup, this.GetNodeExtensionVariable().Level, num.ToString(), 5L));

			nodeGroup.InsertDb();

			// The audit text is the quoted title alone, or the quoted title and folder name joined
			// by a slash.
			string val = sFolderName == string.Empty ? string.Format("'{0}'", nodeTitle) : string.Format("'{0}'/'{1}'", nodeTitle, sFolderName);
			ServiceHelper.AuditTrailService.Audit(new TrsHistory(parent.ID, (long)HistoryObject.Folder, "AuditTrail.Folder.NodeExtensionCreated.2", new[]
			{
				val,
				parent.FullTitle
			}));

			((NodeGroupCollection)nodeGroup.ParentGroup.NodeGroups).Add(nodeGroup);
			// The new group is added to the parent group's collection before the relation refresh
			// and the reload below.
			nodeGroup.ParentGroup.RefreshRelation();

			// The folder object is loaded back from the inserted group. If the parent already
			// holds a folder with that ID, that instance is returned; otherwise the loaded one is
			// marked as a node extension and tied to the new group.
			IFolderObject folderObject = GetFolderObject().GetFolderObjectFromNodeGroup(nodeGroup.ID, string.Empty);
			if (folderObject == null)
			{
				return null;
			}
			bool alreadyInserted = false;
			foreach (IFolderObject tempSubFolder in parent.SubFolders)
			{
				if (folderObject.ID == tempSubFolder.ID)
				{
					folderObject = tempSubFolder;
					alreadyInserted = true;
					break;
				}
			}

			if (!alreadyInserted)
			{
				folderObject.FolderType = FolderType.NodeExtension;
				folderObject.NodeGroup = nodeGroup;
			}

			return folderObject;
		}

		/// <summary>
		/// Resolves the folder that matches pubNode's parent. Null comes back for a missing parent,
		/// a parent with ID -1, or no match. Cached results come first; module 1 is matched here,
		/// other modules through the ICH package's creation logic. Only found folders are cached,
		/// so a miss is looked up again next time.
		/// </summary>
		private IFolderObject GetParentFolder(IPubNode pubNode, int moduleNum)
		{
			IFolderObject parentFolder = null;

			IPubNode parentNode = pubNode.ParentNode;
			if (parentNode == null || parentNode.ID == -1)
			{
				return parentFolder;
			}

			string title = parentNode.Name;

			if (_parentFoldersCache.ContainsKey(parentNode)) return _parentFoldersCache[parentNode];
            
			if (moduleNum == (int)Modules.Module1)
			{
				parentFolder = GetTargetFolder(title, parentNode.ShortTitle, pubNode, moduleNum, _folderCollection);
			}
			else
			{
				parentFolder = _clientIchMefPackage.EctdIchDtd.Creation().GetTargetFolder(_submission, title, parentNode.ShortTitle, pubNode, moduleNum, _folderCollection);
			}
			
			if(parentFolder != null) _parentFoldersCache.Add(parentNode, parentFolder);

			return parentFolder;
		}

		/// <summary>
		/// Keeps only module-1 folders from the collection; derived classes can override it to
		/// select differently.
		/// </summary>
		public virtual FolderObjectCollection GetModuleFolders(CollectionBase folders)
		{
			FolderObjectCollection moduleFolders = new FolderObjectCollection();
			foreach (IFolderObject folderObject in folders)
			{
				if (folderObject.Module == Modules.Module1)
				{
					moduleFolders.Add(folderObject);
				}
			}
			return moduleFolders;
		}

		/// <summary>
		/// Drops everything up to and including the first space and trims the rest, so "2.3 Quality
		/// Overall Summary" gives "Quality Overall Summary"; a title with no space is returned
		/// whole.
		/// </summary>
		protected virtual string GetTargetFolderTitle(IFolderObject targetFolder)
		{
			string targetTitle = targetFolder.Title;
			try
			{
				targetTitle = targetFolder.Title.Substring(targetFolder.Title.IndexOf(" ") + 1);
			}
			catch
			{
				targetTitle = targetFolder.Title;
			}

			return targetTitle.Trim();
		}

		/// <summary>
		/// Maps the root ancestor's name to a module: four fixed names give modules 2 to 5, any
		/// other non-blank name gives module 1, and a blank root name gives 0.
		/// </summary>
		private int GetModuleNumber(IPubNode node)
		{
			string rootName = GetRootNodeName(node);
			if (rootName.IsNullOrEmpty(true))
			{
				return 0;
			}

			int moduleNum = (int)Modules.Module1;
			if (rootName.Equals(@"Common Technical Document Summaries", true, true, true))
			{
				moduleNum = (int)Modules.Module2;
			}
			else if (rootName.Equals(@"Quality", true, true, true))
			{
				moduleNum = (int)Modules.Module3;
			}
			else if (rootName.Equals(@"Nonclinical Study Reports", true, true, true))
			{
				moduleNum = (int)Modules.Module4;
			}
			else if (rootName.Equals(@"Clinical Study Reports", true, true, true))
			{
				moduleNum = (int)Modules.Module5;
			}
			return moduleNum;
		}

		/// <summary>
		/// Recurses upward and returns the name of the highest ancestor reached before a missing or
		/// blank-named parent. If the node itself has no parent, it returns whatever a previous
		/// call left in _rootNodeName.
		/// </summary>
		private string GetRootNodeName(IPubNode node)
		{
			IPubNode parentNode = node.ParentNode;
			if (parentNode != null)
			{
				if (parentNode.Name.IsNullOrEmpty(true))
				{
					return _rootNodeName;
				}
				_rootNodeName = parentNode.Name;
				_rootNodeName = GetRootNodeName(parentNode);
			}

			return _rootNodeName;
		}

		/// <summary>
		/// Writes one missing-data row for the node, under the current publication-to-submission
		/// mapping, and audits it. The node name is the ancestor path; the file name joins the
		/// resolved document file name, or the node name when there is no document, with the node
		/// name in parentheses.
		/// </summary>
		private void InsertMissingData(IPubNode pubNode)
		{
            IDocument document = pubNode.GetDocument();
            nodePath = new StringBuilder();
			nodePath = GetFilePath(pubNode);
			IMissingData missingData = CreateMissingData();
			missingData.SubPubMappingKey = _subPubMapping.DataModel.SubPubMappingKey;
			missingData.MissingDataKey = pubNode.ReferenceObjectKey;
			missingData.NodeName = nodePath.ToString();
			// With a blank root name the path starts "//", for example "/" + "" + "/Sub"; one
			// slash is cut off, leaving "/Sub".
			if (missingData.NodeName.StartsWith("//"))
			{
				missingData.NodeName = missingData.NodeName.Substring(1);
			}

			string name = string.Empty;
			if (document == null)
			{
				name = pubNode.Name;
			}
			else
			{
				name = GetValidFileName(document);
			}

			string filename = string.Format("{0} ( {1} )", name, pubNode.Name);
			missingData.FileName = filename;
			missingData.InsertDb();
			// Sets the flag that the Missing property reports.
			this._missing = true;

			ServiceHelper.AuditTrailService.Audit(new TrsHistory(missingData.ID, (long)HistoryObject.MissingData, "AuditTrail.Leaf.Missing.4", new[]
			{
				nodePath.ToString(),
				_submission.Application.Name,
				_submission.Name,
				pubNode.Publication.Name
			}));
		}

		/// <summary>
		/// Prepends "/" plus each ancestor's name into the shared nodePath, outermost last, so a
		/// node under B under A yields "/A/B". The caller must reset nodePath first.
		/// </summary>
		private StringBuilder GetFilePath(IPubNode node)
		{
			IPubNode parentNode = node.ParentNode;
			if (parentNode != null)
			{
				nodePath.Insert(0, @"/" + parentNode.Name);
				GetFilePath(parentNode);
			}

			return nodePath;
		}

		/// <summary>
		/// Derives a lowercase leaf file name from the DMS document. It falls back to the reference
		/// path's file name when the volume is unknown, login fails or there is no rendition.
		/// Otherwise it strips a trailing extension that matches any rendition content type, then
		/// appends the extension mapped from the current rendition's content type if that is
		/// missing. Any exception is logged and rethrown.
		/// </summary>
		private string GetValidFileName(IDocument document)
		{
			try
			{
				string str = string.Empty;
				IDmsDocument dmsDocument = document.DmsDocument;
				string hostname = ServiceHelper.DmsManager.GetDriverServiceEndpoint(dmsDocument.Dms.ToString());
				DmsVolume volume = ServiceHelper.DmsManager.GetVolume(hostname, dmsDocument.Volume);
				if (volume == null)
				{
					str = GetFileNameFromReferencePath(document);
					return str;
				}
				if (!volume.IsLoggedOn)
				{
					bool isLoggedOn = ServiceHelper.DmsManager.LoginProcedure(volume, null);
					if (!isLoggedOn)
					{
						str = GetFileNameFromReferencePath(document);
						return str;
					}
				}
				if (document.DmsRendition == null)
				{
					str = GetFileNameFromReferencePath(document);
					return str;
				}
				using (LogTimerFactory.DMSTimer(Log, "getValidFileName"))
				{
					using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
					{
						string extTemplate = repository.VolumeContentType2DosExt(volume, document.DmsRendition.ContentType);
						str = dmsDocument.Name.ToLower();
						extTemplate = extTemplate.ToLower();
						foreach (IDmsVersion dmsVersion in document.DmsDocument.DmsVersions)
						{
							IDmsRendition[] dmsRenditions = dmsVersion.DmsRenditions.Cast<IDmsRendition>().ToArray();

							for (int i = 0; i < dmsRenditions.Length; i++)
							{
								IDmsRendition dmsRendition = dmsRenditions[i];
								// For example, "summary.pdf" with a rendition of content type
								// "pdf" is cut back to "summary" before the mapped extension is
								// added; the break stops at the first match within each version.
								if (str.EndsWith("." + dmsRendition.ContentType.ToLower()))
								{
									str = str.Substring(0, str.LastIndexOf('.'));
									break;
								}
							}
						}
						if (!str.EndsWith("." + extTemplate))
						{
							str = str + "." + extTemplate;
						}
						// The assembled name is passed through FormatTitle before it is returned.
						str = (new DmsDocumentHelper()).FormatTitle(str, 64, true);
						return str;
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("getValidFileName threw exception: ", ex);
				throw;
			}
		}

		/// <summary>
		/// Takes just the file-name part of the DMS document's reference path.
		/// </summary>
		private string GetFileNameFromReferencePath(IDocument document)
		{
			return Path.GetFileName(document.DmsDocument.ReferencePath);
		}
		#endregion private methods
	}
}
