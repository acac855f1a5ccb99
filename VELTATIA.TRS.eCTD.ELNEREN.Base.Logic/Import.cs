/*
 * Imports ELNEREN study documents from the submission XML into the database. Stfs scans the leaf
 * elements of the regional and index documents once, turns each ELNEREN leaf into an import object
 * through CreateRegional and CreateImportElnerenLeaf, and caches the list; Leaves hands the same
 * list to the base import. ProcessElneren then handles each import object that has a folder. It
 * creates an ELNEREN through the lazily obtained ElnerenService, stores a leaf object for it,
 * attaches that leaf to the folder, and adds its categories and doc contents. Errors are logged
 * per ELNEREN, per category and per doc content, and the loop moves on.
 */
using System;
using System.Collections.Generic;

using Unity;

using log4net;
using LogManager = log4net.LogManager;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Base.Agents;
using VELTATIA.TRS.eCTD.Core.Base.Import;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface.Import;

using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Import.ILeaf;
using IElneren = VELTATIA.TRS.eCTD.ELNEREN.Base.Interface.Import.IElneren;
using INodeGroup = VELTATIA.TRS.Common.Core.Interface.INodeGroup;
using IImport = VELTATIA.TRS.eCTD.ELNEREN.Base.Interface.IImport;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic
{
    public class Import : BaseImport, IImport
    {
        /// <summary>
        /// Cached result of GetElnerenService, filled on first use of ElnerenService.
        /// </summary>
        private VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElneren _elnerenService;

        /// <summary>
        /// Cache for Stfs: null until the first read, then the list built at that read, even when
        /// it is empty.
        /// </summary>
        protected IEnumerable<IElneren> _elnerenLeafs;

        #region Properties

        /// <summary>
        /// Factory for an empty leaf object of the given leaf type; CreateElnerenLeafObject calls
        /// it with LeafType.Elneren.
        /// </summary>
        [Dependency]
        public Func<LeafType, ILeafObject> CreateLeafObjectWithParam { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElneren> GetElnerenService { get; set; }

        /// <summary>
        /// Gets the ELNEREN service.
        /// </summary>
        /// <value>The ELNEREN service.</value>
        protected VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElneren ElnerenService
        {
            // The factory result is kept once obtained. If the factory is not injected the
            // property returns null, and while it stays null each read checks the factory again.
            get
            {
                if (this._elnerenService == null)
                {
                    if (this.GetElnerenService != null)
                    {
                        this._elnerenService = this.GetElnerenService();
                    }
                }

                return this._elnerenService;
            }
        }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Builds the import ELNEREN object for one leaf element within a regional wrapper.
        /// </summary>
        [Dependency]
        public Func<IRegional, ILeafElement, IElneren> CreateImportElnerenLeaf { get; set; }

        /// <summary>
        /// Lazy: the category object is created on the first read of Value, in
        /// GetElnerenCategoryTemplate.
        /// </summary>
        [Dependency]
        public System.Lazy<VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElnerenCategory> ElnerenCategory { get; set; }

        /// <summary>
        /// Builds the regional wrapper over a node group; GetElnerenLeafFromLeafElement passes the
        /// ICH node group of Handle.
        /// </summary>
        [Dependency]
        public Func<ISubmissionBase, INodeGroup, IRegional> CreateRegional { get; set; }

        #endregion

        #region Constructors

        public Import(IImportApplication application, IXmlSubmission xmlSubmission)
            : base(application, xmlSubmission)
        {
            // Do nothing
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reading Stfs here builds the import list, and logs its errors, if it was not built
        /// before. For each ELNEREN the order matters: the service ELNEREN must exist before the
        /// leaf object, because its ID becomes the NodeGroupKey of the leaf. The leaf must exist
        /// before the doc contents, which are validated against it.
        /// </summary>
        public override void ProcessElneren()
        {
            Log.Debug(@"Begin ELNEREN Import");
            foreach (IElneren elneren in this.Stfs)
            {
                // The href is logged as empty when the import object has no leaf element.
                Log.DebugFormat(@"ELNEREN href: {0}", (((ILeaf)elneren).LeafElement == null) ? String.Empty : ((VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf)((ILeaf)elneren).LeafElement).HRef);
                try
                {
                    IFolder folder = elneren.Folder;
                    // An ELNEREN without a folder is skipped without a log entry.
                    if (folder == null) continue;

                    // Creates the ELNEREN in the folder with the version read from the XML, then
                    // copies the title and study ID onto it.
                    VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElneren elnerenService = this.CreateElneren(folder.Handle, elneren.Version);
                    elnerenService.Title = elneren.InnerTitle;
                    elnerenService.StudyID = elneren.StudyId;

                    ILeafObject leafObject = this.CreateElnerenLeafObject(elneren, folder.Handle, elnerenService.ID);
                    elnerenService.StudyLeaf = leafObject;

                    // Two audit entries are written for the same leaf: one for the creation and
                    // one for the import.
                    this.Settings.Logger.Log(leafObject, @"AuditTrail.Leaf.ElnerenCreated.1", elnerenService.StudyID);
                    this.Settings.Logger.Log(leafObject, @"AuditTrail.Leaf.ElnerenImported.1", elnerenService.StudyID);

                    // The leaf was already stored by CreateElnerenLeafObject; this only attaches it to
                    // the folder tree.
                    folder.Handle.InsertLeaf(leafObject);

                    // The category template is looked up once per ELNEREN and shared by all its
                    // categories.
                    VELTATIA.TRS.Common.Core.Interface.IEctdTemplate template = this.GetElnerenCategoryTemplate();

                    foreach (IElnerenCategory elnerenCategory in elneren.Categories)
                    {
                        Log.DebugFormat(@"ELNEREN category: {0}", elnerenCategory.Name);
                        try
                        {
                            // A failing category is logged under its name, and the next category
                            // is still added.
                            elnerenService.AddCategory(elnerenCategory.Name, elnerenCategory.InfoType, elnerenCategory.Value, template);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex.Message, ex);

                            string messageFormat = @"Error.Import.Elneren.Category.Failed.1";
                            this.Settings.Logger.ImportError(this.Handle, ex, messageFormat, elnerenCategory.Name);
                        }
                    }

                    foreach (IDocContentElement docContent in elneren.DocContents)
                    {
                        Log.DebugFormat(@"DocContent.Title: {0}", docContent.Title);
                        try
                        {
                            // Doc contents that fail Validate against the new leaf are left out
                            // without a log entry.
                            if (docContent.Validate(leafObject))
                            {
                                Log.Debug(@"adding doc-content to ELNEREN");
                                elnerenService.AddDocContent(docContent.ReferenceKey, docContent.Title, docContent.FileTag, docContent.SiteIdentifier);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex.Message, ex);

                            string messageFormat = @"Error.Import.Elneren.DocContent.Failed.1";
                            this.Settings.Logger.ImportError(this.Handle, ex, messageFormat, docContent.Title);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure outside the category and doc-content loops ends the work on this
                    // ELNEREN only. The error names the leaf element ID and the text from
                    // HandleMessageException.
                    Log.Error(ex.Message, ex);

                    string messageFormat = @"Error.Import.Elneren.Failed.2";
                    string ElnerenID = Settings.Logger.HandleMessageException(@"ProcessElneren", ex);

                    object[] messageParameters = new object[] { ((VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf)(elneren).LeafElement).Id, ElnerenID }; ;
                    this.Settings.Logger.ImportError(this.Handle, ex, messageFormat, messageParameters);
                }
            }
            Log.Debug(@"End ELNEREN Import");
        }

        #endregion

        #region Properties

        public override IEnumerable<ILeaf> Leaves
        {
            get { return this.Stfs; }
        }

        /// <summary>
        /// Lists ELNEREN leaf elements of the regional document first, then those of the index
        /// document.
        /// </summary>
        public virtual IEnumerable<IElneren> Stfs
        {
            get
            {
                if (_elnerenLeafs == null)
                {
                    List<IElneren> items = new List<IElneren>();

                    List<IXmlDocument> documents = new List<IXmlDocument>() { this.XmlSubmission.Documents.Regional, this.XmlSubmission.Documents.Index };
                    foreach (IXmlDocument leafDocument in documents)
                    {
                        ILeafElement[] leafElements = leafDocument.LeafElements;
                        foreach (ILeafElement leafElement in leafElements)
                        {
                            if (leafElement.IsElneren)
                            {
                                try
                                {
                                    bool isCurrent = false;
                                    try
                                    {
                                        // Ensure we're processing the correct version
                                        // During import, not all ELNEREN versions are present
                                        isCurrent = leafElement.IsCurrent;
                                    }
                                    catch (Exception)
                                    {
                                        // In a cumulative import a failure of IsCurrent goes to
                                        // the outer catch, which logs it and skips the leaf;
                                        // otherwise the failure is ignored and the leaf is kept.
                                        if (this.ImportSettings.IsCumulativeSubmission) throw;
                                    }

                                    // Non-cumulative imports keep every ELNEREN leaf; cumulative
                                    // imports keep only the current ones.
                                    if (!this.ImportSettings.IsCumulativeSubmission || isCurrent)
                                    {
                                        IElneren item = this.GetElnerenLeafFromLeafElement(leafElement as ILeafElement);
                                        items.Add(item);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failing leaf element is logged with its href and left out;
                                    // the other elements are still read.
                                    Log.Error(@"Error.Import.Elneren.Failed.2", ex);

                                    string messageFormat = @"Error.Import.Elneren.Failed.2";
                                    string leafHRef = Settings.Logger.HandleMessageException(@"Stfs", ex);

                                    object[] messageParameters = new object[] { ((VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf)leafElement).HRef, leafHRef };
                                    this.Settings.Logger.ImportError(this.Handle, messageFormat, messageParameters);
                                }
                            }
                        }
                    }

                    // The list is cached even when empty, so later reads neither rescan nor report
                    // the same errors again.
                    _elnerenLeafs = items;
                }

                return _elnerenLeafs;
            }
        }

        #endregion

        #region Support Methods

        /// <summary>
        /// Delegates creation of the ELNEREN in the folder to ElnerenService.
        /// </summary>
        protected virtual VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElneren CreateElneren(IFolderObject folder, string version)
        {
            VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElneren elneren = this.ElnerenService.CreateElneren(folder, version);
            return elneren;
        }

        /// <summary>
        /// Finds the ELNEREN template below the template node of the ELNEREN category.
        /// </summary>
        protected virtual VELTATIA.TRS.Common.Core.Interface.IEctdTemplate GetElnerenCategoryTemplate()
        {
            VELTATIA.TRS.Common.Core.Interface.IEctdTemplate template = this.ElnerenService.GetElnerenTemplateByParentTemplateNode(this.ElnerenCategory.Value.TemplateNodeId);
            return template;
        }

        /// <summary>
        /// Creates a new regional wrapper on every call.
        /// </summary>
        protected virtual IElneren GetElnerenLeafFromLeafElement(ILeafElement leafElement)
        {
            IRegional regional = this.CreateRegional(this as ISubmissionBase, this.Handle.IchNodeGroup);
            return this.CreateImportElnerenLeaf(regional, leafElement);
        }

        /// <summary>
        /// Creates a leaf of type Elneren from the import data, linked by NodeGroupKey to the
        /// ELNEREN with the given ID. The leaf is stored with InsertDb before it is returned.
        /// </summary>
        protected virtual ILeafObject CreateElnerenLeafObject(VELTATIA.TRS.eCTD.Core.Interface.Import.IElneren importElnerenLeaf, IFolderObject parentFolder, long elnerenId)
        {
            ILeafObject leafObject = this.CreateLeafObjectWithParam(LeafType.Elneren);
            leafObject.Name = importElnerenLeaf.LeafElement.Title;
            leafObject.Description = importElnerenLeaf.InnerTitle;
            leafObject.Operation = importElnerenLeaf.LeafElement.Operation;
            // ModifiedFile starts empty and is filled only for operations other than New.
            leafObject.ModifiedFile = string.Empty;
            leafObject.HRef = importElnerenLeaf.LeafElement.HRefToSubmission;
            leafObject.ParentFolder = parentFolder;
            leafObject.SortOrder = importElnerenLeaf.LeafElement.SortOrder;
            leafObject.NodeGroupKey = elnerenId;
            leafObject.LeafID = importElnerenLeaf.LeafElement.Id;
            leafObject.Checksum = importElnerenLeaf.LeafElement.Checksum;

            // calculate lifecycle origin
            if (leafObject.Operation == Operation.New)
                leafObject.LifeCycleOrigin = 0;
            else
            {
                // For other operations the modified file and submission are resolved against the
                // application. The origin is copied from ModifiedLeaf when one is set, and
                // otherwise keeps its default. Example: replacing a leaf whose origin is 12 gives
                // the new leaf origin 12.
                leafObject.ModifiedFile = importElnerenLeaf.LeafElement.GetModifiedFileIdPath(this.Application);
                leafObject.ModifiedSubmission = importElnerenLeaf.LeafElement.GetModifiedSubmission(this.Application);

                if (leafObject.ModifiedLeaf != null)
                    leafObject.LifeCycleOrigin = leafObject.ModifiedLeaf.LifeCycleOrigin;
            }
            leafObject.InsertDb();
            return leafObject;
        }

        #endregion


        /// <summary>
        /// Logger named after the declaring type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
