/*
 * Builds an in-memory publication object graph from a DataSet that holds the publication row, DMS
 * documents, versions, renditions, templates, volumes, tables, metadata and outline nodes. Open
 * creates the publication from the first ipub_publication row. It then gets a second factory bound
 * to that publication and DataSet and calls its Create methods in a fixed order. DMS documents
 * load first because later steps find their files by rendition key in _drnds, and volumes and
 * tables load before nodes, which look them up. Recoverable failures become text in a shared
 * message table that GetFormattedMessages groups later; other failures reach Open, which returns
 * null.
 */
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Interface;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Unity;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Implements IPublicationFactory in two roles. The instance Unity builds through the
    /// parameterless constructor runs Open. The instance made with a publication and a DataSet does
    /// the per-table loading, because every Create method reads _ds and _publication, and only that
    /// constructor sets them.
    /// </summary>
    public class PublicationFactory : IPublicationFactory
    {
        /// <summary>
        /// One log4net logger per instance, named after PublicationFactory; every Debug and Error
        /// call in this class goes through the StaticLogger property that returns it.
        /// </summary>
        protected ILog _staticLogger = LogManager.GetLogger(typeof(PublicationFactory)); 
        /// <summary>
        /// The publication that loaded objects are attached to. Create methods set back-references
        /// to it, and CreateNodes, CreateMetaDataEntries and CreateTableContent read or add to its
        /// collections. It is null on an instance made with the parameterless constructor.
        /// </summary>
        protected IPublication _publication;
        /// <summary>
        /// Source DataSet whose tables are read by fixed names such as ipub_node and
        /// velvovo_dmsrendition. DataSet.Tables returns null for an unknown name, so a missing
        /// table makes the following Rows or Select access throw.
        /// </summary>
        protected DataSet _ds;

            /// <summary>
            /// DMS documents keyed by their ID and filled by CreateDmsDocuments; it keeps a
            /// repeated document key from being built twice.
            /// </summary>
            protected Hashtable _ddocs = new Hashtable();
            /// <summary>
            /// DMS versions keyed by version key, so a version row reached through more than one
            /// document is built once and the same object is shared.
            /// </summary>
            protected Hashtable _dvers = new Hashtable();
            /// <summary>
            /// DMS renditions keyed by rendition key, filled while versions load. Templates, cover
            /// pages, documents and table contents resolve their file here; the Hashtable indexer
            /// gives null for an absent key, and those methods turn that into a null result.
            /// </summary>
            protected Hashtable _drnds = new Hashtable();
            /// <summary>
            /// Used as a set: keys are the volume keys of nodes built by CreateNodes, and every
            /// value is null. Open reads it through HtVolumes afterwards to drop volumes that no
            /// node refers to.
            /// </summary>
            protected Hashtable _htVolumes = new Hashtable();

        /// <summary>
        /// Unity property injection: the container sets each Func below, and each call to one asks
        /// the container for an object of that interface, with a lifetime that depends on its
        /// registration.
        /// </summary>
        [Dependency]
        public Func<IDmsRendition> GetDmsRenditionService { get; set; }

        [Dependency]
        public Func<IDmsDocument> GetDmsDocumentService { get; set; }

        [Dependency]
        public Func<IDmsVersion> GetDmsVersionService { get; set; }

        [Dependency]
        public Func<IPublication> GetPublicationService { get; set; }
            
        [Dependency]
        public Func<IVolume> GetVolumeService { get; set; }

        [Dependency]
        public Func<IDocument> GetDocumentService { get; set; }

        [Dependency]
        public Func<ITableContent> GetTableContentService { get; set; }

        [Dependency]
        public Func<IMasterPage> GetMasterPageService { get; set; }

        [Dependency]
        public Func<ICoverPage> GetCoverPageService { get; set; }

        [Dependency]
        public Func<IProduct> GetProductService { get; set; }

        [Dependency]
        public Func<ICategory> GetCategoryService { get; set; }

        [Dependency]
        public Func<IPublicationType> GetPublicationTypeService { get; set; }

        [Dependency]
        public Func<ITab> GetTabService { get; set; }

        [Dependency]
        public Func<ITable> GetTableService { get; set; }

        [Dependency]
        public Func<ITableTemplate> GetTableTemplateService { get; set; }

        [Dependency]
        public Func<ITabTemplate> GetTabTemplateService { get; set; }

        [Dependency]
        public Func<IMetaDataEntry> GetMetaDataEntryService { get; set; }

        [Dependency]
        public Func<IPublicationMetaData> GetPublicationMetaDataService { get; set; }

        [Dependency]
        public Func<IOutlineNode> GetOutlineNodeService { get; set; }

        [Dependency]
        public Func<ICoverNode> GetCoverNodeService { get; set; }

        [Dependency]
        public Func<ITabNode> GetTabNodeService { get; set; }

        [Dependency]
        public Func<ITableNode> GetTableNodeService { get; set; }

        [Dependency]
        public Func<ISlipNode> GetSlipNodeService { get; set; }

        [Dependency]
        public Func<INodeCoverPageNode> GetNodeCoverPageNodeService { get; set; }

        [Dependency]
        public Func<IPlaceholderNode> GetPlaceholderNodeService { get; set; }

        [Dependency]
        public Func<IDocumentNode> GetDocumentNodeService { get; set; }

        /// <summary>
        /// Used by Open to obtain the factory that does the actual loading, bound to the new
        /// publication and the DataSet.
        /// </summary>
        [Dependency]
        public Func<IPublication, DataSet, IPublicationFactory> GetPublicationFactory { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        
        private IServiceHelper _serviceHelper;
        /// <summary>
        /// Resolved on first access and cached; it stays null if GetServiceHelper was never set,
        /// and Open then throws when it reaches the login-user or audit-trail lines.
        /// </summary>
        private IServiceHelper ServiceHelper { get { if (_serviceHelper == null && GetServiceHelper != null) _serviceHelper = GetServiceHelper(); return _serviceHelper; } }

        [Dependency]
        public Func<IPublicationFactorySingleton> GetPublicationFactorySingleton { get; set; }

        private IPublicationFactorySingleton _publicationFactorySingleton;
        /// <summary>
        /// Lazily resolved holder of Messages, a Hashtable of user-facing text mapped to a
        /// MessageSeverity. Open resets it, Create methods add to it and GetFormattedMessages reads
        /// it. The outer instance and the factory it creates each resolve their own reference, so
        /// their messages meet only if both resolve the same object.
        /// </summary>
        private IPublicationFactorySingleton PublicationFactorySingleton { get { if (_publicationFactorySingleton == null && GetPublicationFactorySingleton != null) _publicationFactorySingleton = GetPublicationFactorySingleton(); return _publicationFactorySingleton; } }
        public ILog StaticLogger { get { return _staticLogger; } }

        /// <summary>
        /// Lets Open, running on the outer instance, read the volume keys gathered by the inner
        /// factory's CreateNodes.
        /// </summary>
        public Hashtable HtVolumes { get { return _htVolumes; } }

        /// <summary>
        /// Constructor for the loading instance: it binds the publication that objects are attached
        /// to and the DataSet that is read, and every Create method uses both.
        /// </summary>
        public PublicationFactory(IPublication publication, DataSet ds)
        {
            _publication = publication;
            _ds = ds;
        }

        /// <summary>
        /// Marks the parameterless constructor as the one Unity calls. An instance made this way
        /// has no publication or DataSet, so it is fit only for Open and GetFormattedMessages.
        /// </summary>
        [InjectionConstructor]
        public PublicationFactory() { }

        /// <summary>
        /// Loads a whole publication from ds and returns it. It returns null when ds has no
        /// ipub_publication row or when any step throws. The optional user defaults to the
        /// logged-in user and decides the privileges set on the result. Messages gathered during
        /// the load stay in the shared table for GetFormattedMessages.
        /// </summary>
        public virtual IPublication Open(DataSet ds, IUser user = null)
        {
            var logMessage = string.Empty;
            IPublication publication = null;
            IPublicationFactory f = null;
            try
            {
                // Starts an empty message table for this load, so messages from a previous Open do
                // not carry over and the ContainsKey checks elsewhere remove duplicates only
                // within one load.
                PublicationFactorySingleton.Messages = new Hashtable();

                // create all of the basic publication objects
                
                // ipub_publication
                if (ds.Tables["ipub_publication"].Rows.Count > 0)
                {
                    
                    // Only the first row is used; any further ipub_publication rows are ignored.
                    DataRow r = ds.Tables["ipub_publication"].Rows[0];

                    logMessage = string.Format("Creating new publication from row with publication ID {0} and publication name {1}", r["PublicationKey"], r["PublicationName"]);
                    StaticLogger.Debug(logMessage);

                    publication = GetPublicationService();
                    publication.DataModel = publication.Data2Object(r);

                    // Create all DMS Documents
                    StaticLogger.Debug("Publication object created.  Creating new publication factory instance");
                    // All further loading goes through f, which reads this same ds and keeps the
                    // Hashtables that link renditions, volumes and nodes; this instance only
                    // orders the steps.
                    f = GetPublicationFactory(publication, ds);

                    StaticLogger.Debug("Publication factory created.  Loading all DMS Documents used in this publication.");
                    // Must run before the master, cover and tab pages below, because they find
                    // their files by rendition key in the table this call fills and get null
                    // otherwise.
                    f.CreateDmsDocuments();

                    StaticLogger.Debug("Dms Objects used in publication have been loaded.");

                    // Check and see if the publication has a master page, if so, create a 
                    // master page object for it
                    if(r["MasterPageKey"] != DBNull.Value)
                    {
                        
                        // A master page that fails to load leaves publication.MasterPage null with
                        // a warning message, and the load goes on. Volumes, documents and covers
                        // that inherit from the publication then get null too.
                        long masterPageKey = Convert.ToInt64(r["MasterPageKey"]);
                        StaticLogger.Debug("This publication contains a master page.  Loading master page with key " + masterPageKey + ".");
                        publication.MasterPage = f.CreateMasterPage(masterPageKey);
                        if (publication.MasterPage != null)
                        {
                            // The null check above also covers Document, because CreateMasterPage
                            // never returns a page whose Document is null.
                            StaticLogger.Debug("Publication master page "+publication.MasterPage.Name+" loaded. Reference Path: "+publication.MasterPage.Document.ReferencePath+".");
                        }
                    }

                    // Check and see if the publication has a cover page, if so, create a 
                    // cover page object for it
                    if (r["CoverPageKey"] != DBNull.Value)
                    {
                        long coverPageKey = Convert.ToInt64(r["CoverPageKey"]);

                        StaticLogger.Debug("This publication contains a cover page.  Loading cover page with key " + coverPageKey + ".");
                        // Loaded before the volumes because CreateVolumes reuses this object for
                        // any volume whose CoverPageKey matches its ID instead of building a
                        // second one.
                        publication.CoverPage = f.CreateCoverPage(coverPageKey);
                        if (publication.CoverPage != null)
                        {
                            StaticLogger.Debug("Publication cover page " + publication.CoverPage.Name + " loaded. Reference Path: " + publication.CoverPage.Document.ReferencePath + ".");
                        }
                    }

                    if (r["NodeCoverPageKey"] != DBNull.Value)
                    {
                        long nodeCoverPageKey = Convert.ToInt64(r["NodeCoverPageKey"]);

                        StaticLogger.Debug("This publication contains a default node cover page.  Loading cover page with key " + nodeCoverPageKey + ".");
                        // Read from ipub_defaultnodecoverpage, a table separate from both the
                        // publication cover page and the per-node covers in ipub_nodecoverpage.
                        publication.DefaultNodeCoverPage = f.CreateDefaultNodeCoverPage(nodeCoverPageKey);
                        if (publication.DefaultNodeCoverPage != null)
                        {
                            StaticLogger.Debug("Publication default node cover page " + publication.DefaultNodeCoverPage.Name + " loaded. Reference Path: " + publication.DefaultNodeCoverPage.Document.ReferencePath + ".");
                        }
                    }

                    // Create Volumes
                    StaticLogger.Debug("Loading Volumes...");
                    // Needs MasterPage and CoverPage set above, because volumes that inherit from
                    // the publication copy those references. A failure here is rethrown and ends
                    // the whole open with null.
                    publication.Volumes = f.CreateVolumes();
                    StaticLogger.Debug("Volumes loaded.");


                    // Check and see if the publication has a pub type, if so, create a 
                    // pub type object for it
                    if((!string.IsNullOrEmpty(r["PublicationTypeKey"].ToString()))
                        || (r["PublicationTypeKey"] != DBNull.Value))
                    {
                        // Reached for any non-null key, because a DBNull key fails both tests of
                        // the condition above (DBNull.ToString() is empty). CreatePubType has no
                        // catch of its own, so a missing explorer row throws straight to the outer
                        // catch and Open returns null.
                        long publicationTypeKey = Convert.ToInt64(r["PublicationTypeKey"]);

                        StaticLogger.Debug("Publication is not a template, so loading it's publication type with id " + publicationTypeKey + ".");

                        publication.PublicationType = f.CreatePubType(publicationTypeKey);

                        StaticLogger.Debug("Publication type " + publication.PublicationType.Name + " loaded.");
                    }
                    else
                    {
                        StaticLogger.Debug("Publication is a template, so no publication type will be loaded.");
                    }

                    // Check and see if the publication has a tab, if so, create a 
                    // tab object for it
                    if (r["TabKey"] != DBNull.Value)
                    {
                        long tabKey = Convert.ToInt64(r["TabKey"]);

                        StaticLogger.Debug("Publication has tab template information, loading tab template with id " + tabKey + ".");
                        // CreateTab also loads the tab template and an optional master page; a
                        // failure inside gives null and a warning, not an exception.
                        publication.Tab = f.CreateTab(tabKey);
                        if (publication.Tab != null)
                        {
                            StaticLogger.Debug("Publication tab template " + publication.Tab.Name + " loaded. ");
                        }
                    }

                }

                // Check to see if the publication has any Table Information
                if(ds.Tables["ipub_toc"] != null 
                        && ds.Tables["ipub_toc"].Rows.Count > 0)
                {
                    StaticLogger.Debug("Publication has table information.  Loading tables.");
                    if(publication != null && f != null)
                    {
                        // Tables are built before nodes because CreateTableContent attaches each
                        // table node's content to its table by looking it up in
                        // publication.Tables. The guard skips this step when no publication row
                        // was found.
                        publication.Tables = f.CreateTables();
                    }
                    StaticLogger.Debug("Table information loaded.");
                }

                // Check to see if the publication has any MetaDataEntries
                // information
                if(ds.Tables["ipub_metadataentries"] != null
                        && ds.Tables["ipub_metadataentries"].Rows.Count > 0)
                {
                    StaticLogger.Debug("Publication has metadata information.  Loading metadatas.");
                    if(f != null)
                    {
                        // Adds entries directly to f's publication, which is this same publication
                        // object, so nothing is assigned here.
                        f.CreateMetaDataEntries();
                    }
                    StaticLogger.Debug("Metadata information loaded.");
                }

                // A user passed in wins; otherwise the current login user from the service helper
                // is used, both for the privileges and as the audit-trail user.
                user = user ?? ServiceHelper.LoginService.User;

                logMessage = "Loading publication privileges for user " + user.Name + ".";
                StaticLogger.Debug(logMessage);             
                // Publication is null here only when ipub_publication had no rows; the user lookup
                // above still runs first.
                if (publication == null)
                {                                  
                    return null;
                }
                publication.Privileges = publication.GetPrivileges(user);

                // Sets the user on the audit-trail service as well, so that service holds the same
                // user that the privileges were computed for.
                ServiceHelper.AuditTrailService.User = user;


                StaticLogger.Debug("Publication loaded.  Loading all publication nodes.");
                // All of the publication nodes need to be loaded
                if(f != null)
                {
                    // Runs last among the loaders, because node documents need renditions, volumes
                    // and master pages, and table nodes need publication.Tables. It also fills
                    // f.HtVolumes with the key of every volume that has at least one node.
                    f.CreateNodes();
                }
                StaticLogger.Debug("Publication nodes loaded.  Cleaning up unused volumes, if necessary.");

                // Check to see if any volumes aren't used anymore.
                // This can happen if all of the table nodes in a volume were removed.
                
                ArrayList vols = new ArrayList();
                // Example: volumes 1, 2 and 3 are loaded and nodes sit only in volumes 1 and 3.
                // Volume 2 is missing from HtVolumes, so it is collected here and removed below.
                foreach(IVolume vol in publication.Volumes)
                {
                    if(f != null && !f.HtVolumes.ContainsKey(vol.ID) )
                    {
                        vols.Add(vol);
                    }
                }

                // Removal happens in a separate loop so publication.Volumes is not changed while
                // it is being enumerated. The cast relies on Volumes being the VolumeCollection
                // built by CreateVolumes.
                foreach(IVolume vol in vols)
                {
                    ((VolumeCollection)publication.Volumes).Remove(vol);
                }
                StaticLogger.Debug("Unused volumes, if any, were removed.  Publication has been loaded. Exiting.");
                return publication;
            }
            catch (Exception e)
            {

                // Any exception from the steps above lands here, including the wrapped ones from
                // the Create methods. For example, a volume failure yields this text followed by
                // "Exception Message:Error loading volumes.", and the caller gets null.
                logMessage = "An exception occurred while trying to open this publication. Publication could not be loaded.";
                StaticLogger.Error(logMessage, e);

                logMessage += " Please check the client log for more details.";

                logMessage += string.Format(" Exception Message:{0}", e.Message);
                PublicationFactorySingleton.Messages.Add(logMessage, MessageSeverity.Error);

                return null;
            }
            
        }

        /// <summary>
        /// Builds one IDmsDocument per distinct DmsDocumentKey in velvovo_dmsdocument, together
        /// with its versions and their renditions, and registers all three in the Hashtables. Any
        /// failure is wrapped with a generic message and rethrown, which makes Open return null.
        /// </summary>
        public void CreateDmsDocuments()
        {
            var logMessage = string.Empty;
            try
            {

                // There needs to be an entry in the DmsDocument table -> VelvovoDmsdocument
                foreach (DataRow r in _ds.Tables["velvovo_dmsdocument"].Rows)
                {
                    long docKey = Convert.ToInt64(r["DmsDocumentKey"]);

                    // A document key seen twice in velvovo_dmsdocument is built only once. The first
                    // row wins.
                    if (!_ddocs.ContainsKey(docKey))
                    {
                        logMessage = string.Format("Loading DmsDocument with key {0}", docKey);
                        StaticLogger.Debug(logMessage);

                        IDmsDocument dms = GetDmsDocumentService();

                        dms.DataModel = dms.Data2Object(r);

                        // ID is copied from the data model before CreateDmsVersions, which filters
                        // version rows on doc.ID, and before the Hashtable insert, which keys on
                        // it.
                        dms.ID = dms.DataModel.DmsDocumentKey;

                        // The DmsDocument has one or more versions for it.  Create all of the version instances
                        // and attach them to the dms document object
                        dms.DmsVersions = CreateDmsVersions(dms);

                        _ddocs.Add(dms.ID, dms);
                        logMessage = string.Format("DmsDocument {0} loaded.", dms.ReferencePath);
                        StaticLogger.Debug(logMessage);
                    }
                }
            }
            catch (Exception e)
            {
                logMessage = "An exception occurred while loading dms documents.";
                Exception ex = new Exception(logMessage, e);
                throw ex;
            }

        }

        /// <summary>
        /// Returns the versions of doc from the velvovo_dmsversion rows whose DmsDocumentKey equals
        /// doc.ID. A version already in _dvers is reused rather than rebuilt, so its Document and
        /// renditions stay those of the document that first loaded it.
        /// </summary>
        protected DmsVersionCollection CreateDmsVersions(IDmsDocument doc)
        {
            var logMessage = string.Empty;

            try
            {
                DmsVersionCollection list = new DmsVersionCollection();

                // The filter is built as text; for example, doc.ID 57 gives "DmsDocumentKey=57".
                // No matching rows gives an empty collection.
                DataRow[] rows = _ds.Tables["velvovo_dmsversion"].Select(string.Format("{0}={1}", "DmsDocumentKey", doc.ID));

                // Each one of the dms version rows has an object iterated on it
                foreach (DataRow r in rows)
                {
                    long objverID = Convert.ToInt64(r["DmsVersionKey"]);

                    logMessage = string.Format("Loading DmsVersion with key {0}", objverID);
                    StaticLogger.Debug(logMessage);

                    IDmsVersion objVer;

                    if (!_dvers.ContainsKey(objverID))
                    {
                        objVer = GetDmsVersionService();
                        objVer.DataModel = objVer.Data2Object(r);
                        // The back-reference is set before CreateDmsRenditions, which hands this
                        // version to each new rendition.
                        objVer.Document = doc;

                        // Create Dms Renditions 
                        objVer.DmsRenditions = CreateDmsRenditions(objVer);
                        _dvers.Add(objVer.ID, objVer);
                        list.Add(objVer);
                    }
                    else
                    {
                        // A reused version is added to this document's list as the existing
                        // object, and its Document is not changed.
                        objVer = _dvers[objverID] as IDmsVersion;
                        list.Add(objVer);
                    }

                    logMessage = "DmsVersion for document with ID {0}, path {1} and version {2} loaded.";
                    // The log reads objVer.Document, which for a reused version is the document
                    // that first built it.
                    logMessage = string.Format(logMessage, objVer.VersionId, objVer.Document.ReferencePath, objVer.VersionLabel);
                    StaticLogger.Debug(logMessage);
                }

                return list;

            }
            catch (Exception e)
            {
                logMessage = "An exception occurred while loading dms versions.";
                Exception ex = new Exception(logMessage, e);
                throw ex;
            }
        }

        /// <summary>
        /// Same pattern one level down: it builds renditions from the velvovo_dmsrendition rows
        /// whose DmsVersionKey equals ver.ID and reuses any already in _drnds. Each rendition
        /// registered here can then be found by key by templates, cover pages, documents and table
        /// contents.
        /// </summary>
        protected DmsRenditionCollection CreateDmsRenditions(IDmsVersion ver)
        {
            var logMessage = string.Empty;
            try
            {
                var list = new DmsRenditionCollection();

                var rows = _ds.Tables["velvovo_dmsrendition"].Select(string.Format("{0}={1}", "DmsVersionKey", ver.ID));
                foreach (var r in rows)
                {
                    var dmsRenditionKey = Convert.ToInt64(r["DmsRenditionKey"]);

                    logMessage = string.Format("Loading DmsRendition with key {0}.", dmsRenditionKey);
                    StaticLogger.Debug(logMessage);

                    IDmsRendition dmsr;

                    if (!_drnds.ContainsKey(dmsRenditionKey))
                    {
                        dmsr = GetDmsRenditionService();

                        dmsr.DataModel = dmsr.Data2Object(r);

                        dmsr.Version = ver;
                        // This is the only place that fills _drnds, so a rendition not reachable
                        // through some document and version row can never be found by the key
                        // lookups elsewhere.
                        _drnds.Add(dmsr.ID, dmsr);
                        list.Add(dmsr);
                    }
                    else
                    {
                        dmsr = _drnds[dmsRenditionKey] as IDmsRendition;
                        list.Add(dmsr);
                    }
                    logMessage = "DmsRendition for document with ID {0}, path {1}, version {2}, and rendition {3} loaded.";
                    logMessage = string.Format(logMessage, new object[] { dmsr.VersionID, dmsr.ReferencePath, dmsr.VersionLabel, dmsr.ContentType });
                    StaticLogger.Debug(logMessage);
                }
                return list;

            }
            catch (Exception e)
            {
                logMessage = "An exception occurred while loading dms renditions.";
                Exception ex = new Exception(logMessage, e);
                throw ex;
            }
        }

        /// <summary>
        /// Builds a master page from the ipub_template row whose TemplateKey equals masterPageKey
        /// and gives it its file from _drnds. It returns null without a message if the rendition is
        /// not loaded, and null with a warning if the row is missing or anything throws. Each call
        /// makes a new object, whether it comes from the publication, a volume, a cover page, a
        /// tab, a table or a document.
        /// </summary>
        public IMasterPage CreateMasterPage(long masterPageKey)
        {
            var logMessage = string.Empty;
            try
            {
                logMessage = string.Format("Creating new master page object with key {0}", masterPageKey);
                StaticLogger.Debug(logMessage);

                IMasterPage mp = GetMasterPageService();

                logMessage = "Master Page object created.  Retrieving master page row.";
                StaticLogger.Debug(logMessage);

                // Select returns an empty array when no row matches; indexing that array throws
                // IndexOutOfRangeException, which the catch turns into the warning.
                DataRow dr = _ds.Tables["ipub_template"].Select(string.Format("{0}={1}", "TemplateKey", masterPageKey))[0];

                logMessage = "Master Page row retrieved.  Populating master page data.";
                StaticLogger.Debug(logMessage);

                mp.Data2Object(dr);

                logMessage = "Master Page data populated.  Setting document for master page.";
                StaticLogger.Debug(logMessage);

                // Hashtable lookup by the row's DmsRenditionKey; an absent key gives null, and the
                // as cast also gives null for an object of another type.
                mp.Document = _drnds[Convert.ToInt64(dr["DmsRenditionKey"])] as IDmsRendition;
                if (mp.Document == null) return null;

                logMessage = "Master Page document set.  Returning master page.";
                StaticLogger.Debug(logMessage);

                return mp;
            }
            catch (Exception e)
            {
                logMessage = string.Format("An error occurred while loading master page with key {0}.", masterPageKey);
                StaticLogger.Error(logMessage, e);

                logMessage += " Publisher has recovered from this error.  The publication's master page information has been lost, "
                    +"so you will have to reselect the master page you would like to use.  More information on this error is present"
                    +" in the client log file.";

                // The message text is the Hashtable key, so this check keeps a second failure with
                // the same master-page key, and therefore identical text, from throwing on Add.
                // The user sees the message once.
                if(!PublicationFactorySingleton.Messages.ContainsKey(logMessage))PublicationFactorySingleton.Messages.Add(logMessage, MessageSeverity.Warning);
                return null;
            }
        }

        /// <summary>
        /// Builds a cover page from the ipub_coverpage row matching coverPageKey, takes its file
        /// from _drnds and, if the row names one, loads its own master page through
        /// CreateMasterPage. It is used for the publication cover and for volume-specific covers,
        /// and it handles failures the same way CreateMasterPage does.
        /// </summary>
        public ICoverPage CreateCoverPage(long coverPageKey)
        {
            var logMessage = string.Empty;
            try
            {
                logMessage = string.Format("Creating new cover page object with key {0}", coverPageKey);
                StaticLogger.Debug(logMessage);

                ICoverPage cp = GetCoverPageService();

                logMessage = "Cover Page object created.  Retrieving cover page row.";
                StaticLogger.Debug(logMessage);

                DataRow dr = _ds.Tables["ipub_coverpage"].Select(string.Format("{0}={1}", "CoverPageKey", coverPageKey))[0];

                logMessage = "Cover Page row retrieved.  Populating cover page data.";
                StaticLogger.Debug(logMessage);

                cp.Data2Object(dr);

                logMessage = "Cover Page data populated.  Setting document for cover page.";
                StaticLogger.Debug(logMessage);

                cp.Document = _drnds[Convert.ToInt64(dr["DmsRenditionKey"])] as IDmsRendition;
                if (cp.Document == null)
                {
                    return null;
                }
                
                logMessage = "Cover Page document set";
                StaticLogger.Debug(logMessage);

                if (dr["MasterPageKey"] != DBNull.Value)
                {
                    logMessage = "Cover page contains master page information.  Loading cover page's master page";
                    StaticLogger.Debug(logMessage);

                    // A failing master page only leaves cp.MasterPage null, because
                    // CreateMasterPage catches its own errors; the cover page itself is still
                    // returned.
                    cp.MasterPage = CreateMasterPage(Convert.ToInt64(dr["MasterPageKey"]));

                    logMessage = "Cover page's master page loaded.";
                    StaticLogger.Debug(logMessage);
                }
                
                logMessage = "Returning cover page";
                StaticLogger.Debug(logMessage);

                return cp;
            }
            catch (Exception e)
            {
                logMessage = string.Format("An error occurred while loading cover page with key {0}.", coverPageKey);
                StaticLogger.Error(logMessage, e);

                logMessage += " Publisher has recovered from this error.  The publication/volume's cover page information has been lost, "
                    + "so you will have to reselect the cover page you would like to use.  More information on this error is present"
                    + " in the client log file.";

                if(!PublicationFactorySingleton.Messages.ContainsKey(logMessage))PublicationFactorySingleton.Messages.Add(logMessage, MessageSeverity.Warning);
                return null;
            }
        }

        /// <summary>
        /// Same steps as CreateCoverPage but reads ipub_defaultnodecoverpage to give the
        /// publication's default cover for nodes. Its warning text differs from that of
        /// CreateCoverPage, so both messages can appear for the same key.
        /// </summary>
        public ICoverPage CreateDefaultNodeCoverPage(long nodeCoverPageKey)
        {
            var logMessage = string.Empty;
            try
            {
                logMessage = string.Format("Creating default node cover page object with key {0}", nodeCoverPageKey);
                StaticLogger.Debug(logMessage);

                ICoverPage cp = GetCoverPageService();

                logMessage = "Node Cover Page object created.  Retrieving cover page row.";
                StaticLogger.Debug(logMessage);

                DataRow dr = _ds.Tables["ipub_defaultnodecoverpage"].Select(string.Format("{0}={1}", "CoverPageKey", nodeCoverPageKey))[0];

                logMessage = "Node Cover Page row retrieved.  Populating cover page data.";
                StaticLogger.Debug(logMessage);

                cp.Data2Object(dr);

                logMessage = "Node Cover Page data populated.  Setting document for node cover page.";
                StaticLogger.Debug(logMessage);

                cp.Document = _drnds[Convert.ToInt64(dr["DmsRenditionKey"])] as IDmsRendition;
                if (cp.Document == null)
                {
                    return null;
                }
                
                logMessage = "Cover Page document set";
                StaticLogger.Debug(logMessage);

                if (dr["MasterPageKey"] != DBNull.Value)
                {
                    logMessage = "Node Cover Page contains master page information.  Loading node cover page's master page";
                    StaticLogger.Debug(logMessage);

                    cp.MasterPage = CreateMasterPage(Convert.ToInt64(dr["MasterPageKey"]));

                    logMessage = "Node cover page's master page loaded.";
                    StaticLogger.Debug(logMessage);
                }
                
                logMessage = "Returning default node cover page";
                StaticLogger.Debug(logMessage);

                return cp;
            }
            catch (Exception e)
            {
                logMessage = string.Format("An error occurred while loading node cover page with key {0}.", nodeCoverPageKey);
                StaticLogger.Error(logMessage, e);

                logMessage += " Publisher has recovered from this error.  The publication's default node cover page information has been lost, "
                    + "so you will have to reselect the cover page you would like to use.  More information on this error is present"
                    + " in the client log file.";

                if(!PublicationFactorySingleton.Messages.ContainsKey(logMessage))PublicationFactorySingleton.Messages.Add(logMessage, MessageSeverity.Warning);
                return null;
            }
        }

        /// <summary>
        /// Builds each ipub_volume row into a volume linked to _publication and resolves its cover
        /// page, master page, output location and any earlier output file. Unlike the page loaders
        /// it does not absorb errors: anything that throws is logged, wrapped as "Error loading
        /// volumes." and rethrown, so one bad volume ends the whole open. The result is returned as
        /// the SortedList the publication stores, and later code casts it back to VolumeCollection.
        /// </summary>
        public SortedList CreateVolumes()
        {
            var logMessage = string.Empty;
            try
            {
                VolumeCollection volumes = new VolumeCollection();

                // All of the volume rows in the dataset
                foreach (DataRow r in _ds.Tables["ipub_volume"].Rows)
                {
                    logMessage = "Creating new volume object";
                    StaticLogger.Debug(logMessage);

                    // Create a new Volume object
                    IVolume vol = GetVolumeService();

                    logMessage = "Object created - loading data from row into object for volume with id {0} and name {1}";
                    logMessage = string.Format(logMessage, r["VolumeKey"], r["VolumeName"]);
                    StaticLogger.Debug(logMessage);

                    vol.DataModel = vol.Data2Object(r);

                    logMessage = "Row data loaded";
                    StaticLogger.Debug(logMessage);

                    // Assign this volume to the publication reference for it
                    vol.Publication = _publication;

                    // Does this volume have it's own cover page?
                    if (r["CoverPageKey"] != DBNull.Value)
                    {
                        long coverPageKey = Convert.ToInt64(r["CoverPageKey"]);

                        logMessage = "Volume contains cover page information. Loading cover page with id {0}";
                        logMessage = string.Format(logMessage, coverPageKey);
                        StaticLogger.Debug(logMessage);

                        // Reuses the publication's cover object when the keys match; for example,
                        // a publication cover ID of 12 and a volume CoverPageKey of 12 share one
                        // object. Any other key loads a separate cover page, which may come back
                        // null with a warning.
                        if(_publication.CoverPage != null
                                && coverPageKey == _publication.CoverPage.ID)
                        {
                            logMessage = "This cover page is inherited from the publication";
                            StaticLogger.Debug(logMessage);

                            vol.CoverPage = _publication.CoverPage;
                        }
                        else
                        {
                            logMessage = "This cover page is volume specific. Attempting to load from database.";
                            StaticLogger.Debug(logMessage);

                            vol.CoverPage = CreateCoverPage(coverPageKey);
                        }

                        if (vol.CoverPage != null)
                        {
                            logMessage = "Cover Page information retrieved";
                            StaticLogger.Debug(logMessage);
                        }
                    }

                    // MasterPageType comes from the row through Data2Object. Publication copies
                    // the publication's master page, which may be null. Override loads the
                    // volume's own page only if MasterPageKey is set. Any other value sets nothing
                    // here.
                    switch (vol.MasterPageType)
                    {
                        case MasterPageType.Publication:
                            logMessage = "This volume's master page is inherited from the publicaton";
                            StaticLogger.Debug(logMessage);

                            vol.MasterPage = _publication.MasterPage;
                            break;
                        case MasterPageType.Override:
                            if (r["MasterPageKey"] != DBNull.Value)
                            {
                                logMessage = "This volume has it's own master page. Attempting to load master page.";
                                StaticLogger.Debug(logMessage);

                                vol.MasterPage = CreateMasterPage(Convert.ToInt64(r["MasterPageKey"]));
                            }
                            break;
                    }
                    if(vol.MasterPage != null)
                    {                        
                        logMessage = "Master page loaded";
                        StaticLogger.Debug(logMessage);
                    }

                    if(r["OutputLocation"] != DBNull.Value)
                    {
                        logMessage = "This volume contains output location information. Attempting to load.";
                        StaticLogger.Debug(logMessage);

                        vol.OutputLocation = r["OutputLocation"].ToString();

                        logMessage = "Volume output location information loaded";
                        StaticLogger.Debug(logMessage);
                    }
                
                    if(r["OutputObjectKey"] != DBNull.Value)
                    {
                        long outRendID = Convert.ToInt64(r["OutputObjectKey"]);

                        logMessage = "This volume has been outputted to a file already.  The output file's id is {0}. Attempting to load";
                        logMessage = string.Format(logMessage, outRendID);
                        StaticLogger.Debug(logMessage);

                        // CreateDmsRendition builds a standalone rendition from the row, not the
                        // shared object in _drnds and without a Version link. If no row matches,
                        // its wrapped exception reaches the catch below and stops the loading of
                        // all volumes.
                        vol.OutputDmsRendition = CreateDmsRendition(Convert.ToInt64(r["OutputObjectKey"]));

                        logMessage = "Output file information loaded";
                        StaticLogger.Debug(logMessage);
                    }

                    logMessage = "Adding volume to collection";
                    StaticLogger.Debug(logMessage);

                    volumes.Add(vol);

                    logMessage = "Volume added.";
                    StaticLogger.Debug(logMessage);
                }
                return volumes;
            }
            catch (Exception e)
            {
                logMessage = "Error loading volumes.";
                StaticLogger.Error(logMessage, e);
                Exception ex = new Exception(logMessage, e);
                throw ex;
            }
        }

        /// <summary>
        /// Builds a new rendition from the velvovo_dmsrendition row with the given key, without
        /// reading or adding to _drnds. A missing row makes the indexing throw, and that exception
        /// is rethrown wrapped with a generic message.
        /// </summary>
        protected IDmsRendition CreateDmsRendition(long key)
        {
            var logMessage = string.Empty;

            try
            {
                logMessage = string.Format("Loading DmsRendition with key {0}.", key);
                StaticLogger.Debug(logMessage);

                IDmsRendition dmsr = GetDmsRenditionService();

                DataRow r = _ds.Tables["velvovo_dmsrendition"].Select(string.Format("{0}={1}", "DmsRenditionKey", key))[0];

                dmsr.Data2Object(r);

                return dmsr;

            }
            catch (Exception e)
            {
                logMessage = "An exception occurred while loading dms renditions.";
                Exception ex = new Exception(logMessage, e);
                throw ex;
            }
        }

        /// <summary>
        /// Builds the publication type and the two levels above it from ipub_explorer, where each
        /// row points to its parent through ParentObjectKey. For example, a type row 30 whose
        /// parent is 20, and a row 20 whose parent is 10, give the type from 30, the product from
        /// 20 and the category from 10. There is no catch, so a missing row throws
        /// IndexOutOfRangeException to the caller.
        /// </summary>
        public IPublicationType CreatePubType(long publicationTypeKey)
        {
            ICategory category = GetCategoryService();
            IProduct product = GetProductService();
            IPublicationType publicationType = GetPublicationTypeService();
            publicationType.Product = product;
            product.Category = category;


            DataRow dr = _ds.Tables["ipub_explorer"].Select(string.Format("{0}={1}", "PubExplorerKey", publicationTypeKey))[0];
            publicationType.Data2Object(dr);
            

            // dr is reused: the current row's ParentObjectKey selects the row one level up before
            // dr is replaced, and the next step repeats this.
            dr = _ds.Tables["ipub_explorer"].Select(string.Format("{0}={1}", "PubExplorerKey", dr["ParentObjectKey"]))[0];
            product.Data2Object(dr);

            dr = _ds.Tables["ipub_explorer"].Select(string.Format("{0}={1}", "PubExplorerKey", dr["ParentObjectKey"]))[0];
            category.Data2Object(dr);

            return publicationType;
        }

        /// <summary>
        /// Builds the tab from its ipub_tab row, with its tab template and optional master page. A
        /// failed template load does not stop it: CreateTabTemplate returns null with its own
        /// warning and the tab is still returned. Only an error in the tab's own steps returns null
        /// with a tab warning.
        /// </summary>
        public ITab CreateTab(long tabKey)
        {
            var logMessage = string.Empty;
            try
            {
                logMessage = string.Format("Creating new tab object with key {0}", tabKey);
                StaticLogger.Debug(logMessage);

                ITab tab = GetTabService();

                logMessage = "Tab object created.  Retrieving tab row.";
                StaticLogger.Debug(logMessage);

                DataRow dr = _ds.Tables["ipub_tab"].Select(string.Format("{0}={1}", "TabKey", tabKey))[0];

                logMessage = "Tab row retrieved.  Populating tab data.";
                StaticLogger.Debug(logMessage);

                tab.Data2Object(dr);

                logMessage = "Tab data populated.  Setting tab template for Tab.";
                StaticLogger.Debug(logMessage);

                // TabTemplateKey is converted without a DBNull check; Convert.ToInt64 throws
                // InvalidCastException on DBNull, and the catch below handles it.
                tab.TabTemplate = CreateTabTemplate(Convert.ToInt64(dr["TabTemplateKey"]));

                logMessage = "Tab's tab template set.";
                StaticLogger.Debug(logMessage);

                if (dr["MasterPageKey"] != DBNull.Value)
                {
                    logMessage = "Tab contains master page information.  Loading tab's master page";
                    StaticLogger.Debug(logMessage);

                    tab.MasterPage = CreateMasterPage(Convert.ToInt64(dr["MasterPageKey"]));

                    if (tab.MasterPage != null)
                    {
                        logMessage = "Tab's master page loaded";
                        StaticLogger.Debug(logMessage);
                    }
                }

                logMessage = "Returning tab.";
                StaticLogger.Debug(logMessage);

                return tab;
            }
            catch (Exception e)
            {
                logMessage = string.Format("An error occurred while loading tab with key {0}.", tabKey);
                StaticLogger.Error(logMessage, e);

                logMessage += " Publisher has recovered from this error.  The publication's tab information has been lost, " +
                    "so you will have to reselect the tab you would like to use.  More information on this error is present in the client log file.";

                if(!PublicationFactorySingleton.Messages.ContainsKey(logMessage))PublicationFactorySingleton.Messages.Add(logMessage, MessageSeverity.Warning);
                return null;
            }
        }

        /// <summary>
        /// Builds a table template from ipub_template by TemplateKey, the same table that master
        /// pages and tab templates come from, and attaches its file from _drnds. It returns null
        /// without a message when the rendition is not loaded, and null with a warning when the row
        /// is missing or something throws.
        /// </summary>
        protected ITableTemplate CreateTableTemplate(long tableTemplateKey)
        {
            var logMessage = string.Empty;
            try
            {
                logMessage = string.Format("Creating new table template object with key {0}", tableTemplateKey);
                StaticLogger.Debug(logMessage);

                ITableTemplate mp = GetTableTemplateService();

                logMessage = "Table Template object created.  Retrieving table template row.";
                StaticLogger.Debug(logMessage);

                DataRow dr = _ds.Tables["ipub_template"].Select(string.Format("{0}={1}", "TemplateKey", tableTemplateKey))[0];

                logMessage = "Table Template row retrieved.  Populating table template data.";
                StaticLogger.Debug(logMessage);

                mp.Data2Object(dr);

                logMessage = "Table Template data populated.  Setting document for table template.";
                StaticLogger.Debug(logMessage);

                mp.Document = _drnds[Convert.ToInt64(dr["DmsRenditionKey"])] as IDmsRendition;
                if (mp.Document == null) return null;
                logMessage = "Table Template document set.  Returning table template.";
                StaticLogger.Debug(logMessage);

                return mp;
            }
            catch (Exception e)
            {
                logMessage = string.Format("An error occurred while loading table template with key {0}.", tableTemplateKey);
                StaticLogger.Error(logMessage, e);

                logMessage += " Publisher has recovered from this error.  The publication's table template information has been lost, "
                    + "so you will have to reselect the table template you would like to use.  " +
                        "More information on this error is present in the client log file.";

                if(!PublicationFactorySingleton.Messages.ContainsKey(logMessage))PublicationFactorySingleton.Messages.Add(logMessage, MessageSeverity.Warning);

                return null;
            }
        }

        /// <summary>
        /// Same lookup as CreateTableTemplate, for a tab template: the template row by key, then
        /// its rendition from _drnds.
        /// </summary>
        protected ITabTemplate CreateTabTemplate(long tabTemplateKey)
        {
            var logMessage = string.Empty;
            try
            {
                logMessage = string.Format("Creating new tab template object with key {0}", tabTemplateKey);
                StaticLogger.Debug(logMessage);

                ITabTemplate tt = GetTabTemplateService();

                logMessage = "Tab Template object created.  Retrieving tab template row.";
                StaticLogger.Debug(logMessage);

                DataRow dr = _ds.Tables["ipub_template"].Select(string.Format("{0}={1}", "TemplateKey", tabTemplateKey))[0];

                logMessage = "Tab Template row retrieved.  Populating Tab Template data.";
                StaticLogger.Debug(logMessage);

                tt.Data2Object(dr);

                logMessage = "Tab Template data populated.  Setting document for tab template.";
                StaticLogger.Debug(logMessage);

                long renditionKey = Convert.ToInt64(dr["DmsRenditionKey"]);

                tt.Document = _drnds[renditionKey] as IDmsRendition;

                // A tab template whose file is not loaded comes back null with no warning, and
                // CreateTab then stores null as its TabTemplate.
                if (tt.Document == null) return null;

                logMessage = "Tab Template document set.  Returning tab template.";
                StaticLogger.Debug(logMessage);

                return tt;
            }
            catch (Exception e)
            {
                logMessage = string.Format("An error occurred while loading tab template with key {0}.", tabTemplateKey);
                StaticLogger.Error(logMessage, e);

                logMessage += " Publisher has recovered from this error.  The publication's tab template information has been lost, "
                    + "so you will have to reselect the tab template you would like to use.  " +
                        "More information on this error is present in the client log file.";

                if(!PublicationFactorySingleton.Messages.ContainsKey(logMessage))PublicationFactorySingleton.Messages.Add(logMessage, MessageSeverity.Warning);

                return null;
            }
        }

        /// <summary>
        /// Builds one table per ipub_toc row and keeps only the tables CreateTable returns. A table
        /// that fails is left out and reported by its own warning, so the collection can be shorter
        /// than the row count.
        /// </summary>
        public CollectionBase CreateTables()
        {
            TableCollection tables = new TableCollection();
            ITable table;
            foreach (DataRow r in _ds.Tables["ipub_toc"].Rows)
            {
                table = CreateTable(r);
                if (table != null)
                {
                    tables.Add(table);
                }
            }
            return tables;
        }

        /// <summary>
        /// Loads one table from an ipub_toc row: its data, a match-rule check, the table template,
        /// an optional master page and the publication link. tocKey is read before the try, so a
        /// bad TocKey throws out of CreateTables to Open instead of becoming a warning.
        /// </summary>
        protected ITable CreateTable(DataRow row)
        {
            var logMessage = string.Empty;
            long tocKey = Convert.ToInt64(row["TocKey"]);

            try
            {
                logMessage = string.Format("Creating new table object with key {0}", tocKey);
                StaticLogger.Debug(logMessage);

                ITable table = GetTableService();

                logMessage = "New table object created. Loading data from table row";
                StaticLogger.Debug(logMessage);

                table.Data2Object(row);

                // Invalid match-rule XML does not stop the load. It only queues an error-severity
                // message naming the table type and content type, and the table is kept with its
                // rules text as stored.
                CorruptedTableMatchRuleException ex =new TableMatchRules().ValidateRulesXML(table.MatchRulesString);
                if (ex != null)
                {

                    logMessage =
                       "Publisher has recovered from an error loading the table match rules for the {0} table of {1}. {2}";
                    logMessage = string.Format(logMessage, table.TableType.ToString(),
                        table.TableContentType.ToString(), ex.Message);
                    if (!PublicationFactorySingleton.Messages.ContainsKey(logMessage))
                    {
                        PublicationFactorySingleton.Messages.Add(logMessage, MessageSeverity.Error);
                    }
                }
                logMessage = "Table information loaded, loading table template";
                StaticLogger.Debug(logMessage);

                // A failed template leaves TableTemplate null with its own warning, and the table
                // is still returned.
                table.TableTemplate = CreateTableTemplate(Convert.ToInt64(row["TocTemplateKey"]));

                logMessage = "Table template loaded.";
                StaticLogger.Debug(logMessage);

                if (row["MasterPageKey"] != DBNull.Value)
                {
                    logMessage = "This table contains master page information.  Loading table master page.";
                    StaticLogger.Debug(logMessage);

                    table.MasterPage = CreateMasterPage(Convert.ToInt64(row["MasterPageKey"]));

                    if (table.MasterPage != null)
                    {
                        logMessage = "Table master page information loaded.";
                        StaticLogger.Debug(logMessage);
                    }
                }

                // Set last, after every step that can fail, so each table this method returns
                // refers to this factory's publication.
                table.Publication = _publication;

                logMessage = "Table completely loaded. Returning table object.";
                StaticLogger.Debug(logMessage);

                return table;
            }
            catch (Exception e)
            {

                // The message includes the table type, the content type and the key, so two
                // different failing tables each get their own entry in the message table.
                logMessage = string.Format("An error occurred while loading {0} table of {1} with key {2}.", (TableType)row["Type"],
                        (TableContentType)row["TableContentType"], tocKey);
                        
                StaticLogger.Error(logMessage, e);

                logMessage += " Publisher has recovered from this error.  The publication's table information for this table type is lost, " +
                    "so you will have to reset its table information.  More information on this error is present in the client log file.";

                if(!PublicationFactorySingleton.Messages.ContainsKey(logMessage))PublicationFactorySingleton.Messages.Add(logMessage, MessageSeverity.Warning);

                return null;
            }

        }

        /// <summary>
        /// Loads the top-level metadata entries and, through the recursive overload, all their
        /// descendants. Each entry at any depth is also added to the publication's flat ICH or
        /// REGIONAL list according to its category, and an entry of any other category goes into
        /// neither list. There is no catch here, so errors go straight to Open's handler.
        /// </summary>
        public void CreateMetaDataEntries()
        {
            //------------------------------------------------------------------
            // Only select top level metadata entries
            // To do so we need a filter to select only rows where the parentEntryKEy = 0
            // and then a sort by order to make sure that the entries are organized.
            //------------------------------------------------------------------

            var rows = _ds.Tables["ipub_metadataentries"].Select(
                string.Format("{0}=0", "ParentEntryKey"),
                string.Format("{0} asc, {1} asc, {2} asc", "Category", "MetaDataEntryName", "SortOrder"));

            // Top rows are sorted by Category, then name, then SortOrder, so entries of one
            // category stay together. Each top-level entry is added to its flat list before its
            // children, which puts those lists in depth-first, parent-first order.
            foreach (DataRow r in rows)
            {
                IMetaDataEntry mdEnt = GetMetaDataEntryService();
                mdEnt.DataModel = mdEnt.Data2Object(r);

                // Assign the publication reference
                mdEnt.Publication = _publication;

                // Create all of the metadata collection that is associated with this
                // metadata entry
                mdEnt.MetaDataCollection = CreateMetaDataCollection(mdEnt);

                // Add this metadata to the proper section in the publication object
                if (mdEnt.Category == PublicationMetadataCategory.ICH)
                {
                    _publication.IchMetaDataEntries.Add(mdEnt);
                }
                else if (mdEnt.Category == PublicationMetadataCategory.REGIONAL)
                {
                    _publication.RegionalMetaDataEntries.Add(mdEnt);
                }

                // call it for all of its children
                CreateMetaDataEntries(mdEnt);
            }

        }

        /// <summary>
        /// Recursive step: loads the children of parentEntry, meaning the rows whose ParentEntryKey
        /// equals its ID, sorted by name and then SortOrder. It links each child both ways and
        /// recurses into it before moving to the next sibling.
        /// </summary>
        protected void CreateMetaDataEntries(IMetaDataEntry parentEntry)
        {
            string filter = string.Format("{0}={1}", "ParentEntryKey", parentEntry.ID.ToString());
            var rows = _ds.Tables["ipub_metadataentries"].Select(filter, string.Format("{0} asc, {1} asc", "MetaDataEntryName", "SortOrder"));

            // No child rows ends the recursion for this branch.
            if (rows.Length > 0)
            {
                foreach (var r in rows)
                {
                    IMetaDataEntry mdEnt = GetMetaDataEntryService();
                    mdEnt.DataModel = mdEnt.Data2Object(r);

                    // Assign the publication and parent entry references
                    mdEnt.Publication = _publication;
                    mdEnt.ParentEntry = parentEntry;

                    // Create all of the metadata collection that is associated with this
                    // metadata entry
                    mdEnt.MetaDataCollection = CreateMetaDataCollection(mdEnt);

                    // Finally add this to its parent entry's child entry colleciton
                    parentEntry.ChildEntries.Add(mdEnt);


                    // Add this metadata to the proper section in the publication object
                    if (mdEnt.Category == PublicationMetadataCategory.ICH)
                    {
                        _publication.IchMetaDataEntries.Add(mdEnt);
                    }
                    else if (mdEnt.Category == PublicationMetadataCategory.REGIONAL)
                    {
                        _publication.RegionalMetaDataEntries.Add(mdEnt);
                    }

                    CreateMetaDataEntries(mdEnt);
                }
            }



        }

        /// <summary>
        /// Collects the metadata values of one entry from the ipub_metadata rows whose
        /// metadataentrykey equals its ID, in sortorder. An entry with no rows gets an empty list,
        /// never null.
        /// </summary>
        protected IList<IPublicationMetaData> CreateMetaDataCollection(IMetaDataEntry mdEntry)
        {
            IList<IPublicationMetaData> list = new List<IPublicationMetaData>();

            var rows = _ds.Tables["ipub_metadata"].Select(string.Format("metadataentrykey={0}",
                mdEntry.ID), "sortorder asc");

            foreach (var r in rows)
            {
                IPublicationMetaData mdc = GetPublicationMetaDataService();

                mdc.DataModel = mdc.Data2Object(r);

                // Set the meta entry reference for this metadata collection
                // object to the metadata entry passed in
                mdc.MetaDataEntry = mdEntry;

                list.Add(mdc);
            }
            return list;
        }

        /// <summary>
        /// Must run after DMS documents, volumes and tables are loaded, because node objects look
        /// all three up. The recursive overload does all the work, and any failure in it passes
        /// through this method unchanged.
        /// </summary>
        public void CreateNodes()
        {
            // Create the root node
            IPubNode rootNode = GetOutlineNodeService();
            // -1 is the value that top-level rows carry in ParentNodeKey, so the root's ID and the
            // filter below agree.
            rootNode.ID = -1;
            rootNode.Publication = _publication;

            // There is no reference to a root node in the database, but 
            // it still needs to be loaded with all of the publication nodes,
            // so we need to bootstrap the process and assign the root node
            // object to the publication.
            _publication.RootNode = rootNode;

            // Now create all of the toplevel nodes; the original call of
            // CreateNodes([datarowarray], [rootnode]) will recursively create
            // all of the other children.
            
            DataRow[] rows = _ds.Tables["ipub_node"].Select(string.Format("{0}=-1", "ParentNodeKey"), "SortOrder");
            CreateNodes(rows, rootNode);  

        }

        /// <summary>
        /// Depth-first build. For each row in order, it creates the node class given by Type, loads
        /// the referenced object, links the node under parentNode and records its volume key. It
        /// then recurses on the rows whose ParentNodeKey is this row's NodeKey, so each subtree is
        /// complete before the next sibling starts.
        /// </summary>
        protected void CreateNodes(DataRow[] rows, IPubNode parentNode)
        {

            IPubNode node=null;
            string logMessage;

            try
            {
                // Create all of the child nodes for each top level node
                foreach (DataRow r in rows)
                {
                    // Type is stored as an integer and converted to NodeType to choose the node
                    // class below.
                    NodeType type = (NodeType)Enum.ToObject(typeof(NodeType), Convert.ToInt32(r["Type"]));

                    // A ReferenceObjectKey of -1 means no referenced object for Outline, CoverPage
                    // and Placeholder nodes; Document and Table nodes always look theirs up.
                    long objectKey = Convert.ToInt64(r["ReferenceObjectKey"]);
                    long volumeKey = Convert.ToInt64(r["VolumeKey"]);

                    logMessage = "Creating node {0} with id {1} of type {2} in volume with key {3}";
                    logMessage = string.Format(logMessage, new object[] { r["NodeTitle"].ToString(),
                    r["NodeKey"].ToString(), type.ToString(), volumeKey });
                    StaticLogger.Debug(logMessage);


                    switch (type)
                    {
                        case NodeType.Outline:


                            // The node needs to have a Node object, assigned, and if is doesn't have -1 as it's id, then 
                            // it needs to have one of Outline, Document, or Placeholder Nodes, which are the same
                            node = GetOutlineNodeService();

                            if (objectKey != -1)
                            {
                                IOutlineNode outlineNode = node as IOutlineNode;
                                // Set the reference object to this reference object
                                outlineNode.Document = CreateDocumentObject(objectKey, volumeKey);

                            }
                            break;

                        case NodeType.CoverPage:
                            // The node needs to have a Node object, assigned, and if is doesn't have -1 as it's id, then 
                            // it needs to have one of NodeCoverPage Nodes, which can be one of the same as the publication's default.
                            node = GetNodeCoverPageNodeService();

                            if (objectKey != -1)
                            {
                                INodeCoverPageNode ncpnContext = node as INodeCoverPageNode;
                                // Per-node covers come from ipub_nodecoverpage. Unlike the page
                                // loaders, CreateNodeCoverObject rethrows on error, which stops
                                // the whole node build.
                                ncpnContext.CoverPage = CreateNodeCoverObject(objectKey, volumeKey);
                            }
                            break;

                        case NodeType.Document:

                            // The node needs to have a Node object, assigned, and if is doesn't have -1 as it's id, then 
                            // it needs to have one of Document Nodes
                            node = GetDocumentNodeService();

                            // Document nodes can't have an id of -1
                            IDocumentNode documentNode = node as IDocumentNode;
                            // There is no -1 check here, so a Document node always loads its
                            // document. A missing ipub_document row throws and stops the node
                            // build, while a missing rendition only leaves Document null.
                            documentNode.Document = CreateDocumentObject(objectKey, volumeKey);
                            break;                        
                        case NodeType.Cover:
                            node = GetCoverNodeService();
                            
                            // Cover nodes don't have reference objects associated with them.
                            break;

                        case NodeType.Slip:
                            node = GetSlipNodeService();
                          
                            // Slip Nodes don't have reference objects associated with them.
                            break;

                        case NodeType.Tab:
                            node = GetTabNodeService();
      
                            // Tab nodes don't have references to any objects
                            break;

                        case NodeType.Table:

                            // A Table node's content comes back null when the content row, its
                            // table or a generated file is missing; the block below handles that
                            // case instead of throwing.
                            node = GetTableNodeService();
                            (node as ITableNode).TableContent = CreateTableContent(objectKey);

                            // The table content is corrupted and has a null reference to a DB object.  Deleting node.
                            if ((node as ITableNode).TableContent==null)
                            {
                                logMessage = "There was an error creating table node {0}.  The table content and/or table object were corrupted causing an orphaned table node.  Publisher was able to recover from this error, but the table node had to be removed.  The table type will have to be re-created for this publication, and this table node will have to be re-added to the publication.  Any tables that were generated for this node will have to be re-generated as well.  Please check the log file for more information.";
                                node.Publication = _publication;
                                // The node is filled from the row and attached to parentNode only
                                // around the GetNodePath(true) call that fills in the message,
                                // then detached again, so it never stays in the tree.
                                node.Data2Object(r);
                                (parentNode.ChildNodes as PubNodeCollection).Add(node);
                                logMessage = string.Format(logMessage, node.GetNodePath(true));
                                (parentNode.ChildNodes as PubNodeCollection).Remove(node);
                                if (!PublicationFactorySingleton.Messages.ContainsKey(logMessage))
                                {
                                    PublicationFactorySingleton.Messages.Add(logMessage, MessageSeverity.Error);
                                }
                                // After reporting, DeleteDb is called on the node, and continue
                                // skips the shared tail, so the node gets no volume registration
                                // and its child rows are never visited.
                                node.DeleteDb();
                                continue;
                            }
                            break;

                        case NodeType.Placeholder:
                            // The node needs to have a Node object, assigned, and if is doesn't have -1 as it's id, then 
                            // it needs to have one of Outline, Document, or Placeholder Nodes, which are the same
                            node = GetPlaceholderNodeService();

                            if (objectKey != -1)
                            {
                                IPlaceholderNode placeholderNode = node as IPlaceholderNode;
                                placeholderNode.Document = CreateDocumentObject(objectKey, volumeKey);

                            }
                            break;

                    }

                    // Shared tail for every case: link the publication, load the row into
                    // DataModel and add the node under parentNode before recursing, so its
                    // children find their parent already in place.
                    node.Publication = _publication;
                    node.DataModel = node.Data2Object(r);
                    (parentNode.ChildNodes as PubNodeCollection).Add(node);

                    // Ensure that the node's volume is added to the volumes list if not done so already
                    if (!_htVolumes.ContainsKey(volumeKey))
                    {
                        // Only the first node seen in a volume adds its key; the ContainsKey check
                        // keeps Hashtable.Add from throwing for later nodes of the same volume.
                        _htVolumes.Add(volumeKey, null);
                    }

                    // Create all child nodes of this node

                    logMessage = "Node {0} with key {1} created.";
                    logMessage = string.Format(logMessage, r["NodeTitle"], r["NodeKey"]);
                    StaticLogger.Debug(logMessage);
                    // Children are selected by this row's NodeKey and sorted by SortOrder; the
                    // recursion ends at rows that have no children.
                    DataRow[] childrows = _ds.Tables["ipub_node"].Select
                        (string.Format("{0}={1}", "ParentNodeKey", r["NodeKey"]), "SortOrder");
                    CreateNodes(childrows, node);
                }


            }
            catch (Exception e)
            {
                logMessage = "An exception occurred while creating the publication nodes.";
                StaticLogger.Error(logMessage, e);

                // Keeps the message from stacking: a nested call has already wrapped its error
                // with this same text, so the outer levels rethrow that exception unchanged. For
                // example, a failure three levels deep is wrapped once, not three times.
                if (e.Message == logMessage) throw;

                Exception ex = new Exception(logMessage, e);
                throw ex;
            }



        }

        /// <summary>
        /// Builds the document for an Outline, Document or Placeholder node from its ipub_document
        /// row, attaches its rendition from _drnds and resolves its master page by MasterPageType.
        /// It returns null when the rendition is unknown, which leaves the node without a document;
        /// a missing row or any other error is logged, wrapped and rethrown.
        /// </summary>
        protected IDocument CreateDocumentObject(long documentKey, long volumeKey)
        {
            var logMessage = string.Empty;

            try
            {
                logMessage = "Loading document object with key {0} in volume with key {1}";
                logMessage = string.Format(logMessage, documentKey, volumeKey);
                StaticLogger.Debug(logMessage);

                IDocument doc = GetDocumentService();

                DataRow r = _ds.Tables["ipub_document"].Select(string.Format("{0}={1}", "DocumentKey", documentKey))[0];

                doc.Data2Object(r);
                long renditionKey = Convert.ToInt64(r["DmsRenditionKey"]);

                logMessage = "Document object created.  Setting DmsRendition object with key {0} to document object.";
                logMessage = string.Format(logMessage, renditionKey);

                doc.DmsRendition = _drnds[renditionKey] as IDmsRendition;
                if (doc.DmsRendition == null) return null;

                // Publication copies the publication's master page. Volume copies the master page
                // of the volume named by the node's VolumeKey, so CreateVolumes must have run.
                // Override loads the page named in the document row, or leaves none. Any other
                // value sets nothing.
                switch (doc.MasterPageType)
                {
                    case MasterPageType.Publication:

                        logMessage = "Document inherits masterpage from publication. Setting to publication master page.";
                        StaticLogger.Debug(logMessage);

                        doc.MasterPage = _publication.MasterPage;
                        break;
                    case MasterPageType.Volume:

                        logMessage = "Document inherits masterpage from volume. Setting to volume master page.";
                        StaticLogger.Debug(logMessage);

                        IVolume volume = (_publication.Volumes as VolumeCollection).GetVolume(volumeKey);
                        doc.MasterPage = volume.MasterPage;
                        break;
                    case MasterPageType.Override:
                        logMessage = "Document master page is set to override.";
                        StaticLogger.Debug(logMessage);

                        if (r["MasterPageKey"] != DBNull.Value)
                        {
                            long mpKey = Convert.ToInt64(r["MasterPageKey"]);

                            logMessage = "Override master page with id {0} specified. Loading master page.";
                            logMessage = string.Format(logMessage, mpKey);
                            StaticLogger.Debug(logMessage);

                            // A new master page object is built for each overriding document, even
                            // when several documents name the same key.
                            doc.MasterPage = CreateMasterPage(Convert.ToInt64(r["MasterPageKey"]));

                            if (doc.MasterPage != null)
                            {
                                logMessage = "Document master page override {0} loaded.";
                                logMessage = string.Format(logMessage, doc.MasterPage.Name);
                                StaticLogger.Debug(logMessage);
                            }
                        }
                        else
                        {
                            logMessage = "No master page specified for the override.  Not using a master page.";
                            StaticLogger.Debug(logMessage);
                        }
                        break;

                }

                logMessage = "Document object loaded. Returning object.";
                StaticLogger.Debug(logMessage);

                return doc;

            }
            catch (Exception e)
            {
                logMessage = "An error occurred while creating a document object.";
                StaticLogger.Error(logMessage, e);

                Exception ex = new Exception(logMessage, e);
                throw ex;

            }
        }

        /// <summary>
        /// Counterpart of CreateDocumentObject for CoverPage nodes. It reads ipub_nodecoverpage by
        /// CoverPageKey, sets the cover's file from _drnds and resolves its master page by the same
        /// three MasterPageType cases. It returns null for an unknown rendition, and any exception
        /// is wrapped and rethrown.
        /// </summary>
        protected ICoverPage CreateNodeCoverObject(long coverKey, long volumeKey)
        {
            var logMessage = string.Empty;

            try
            {
                logMessage = "Loading cover object with key {0} in volume with key {1}";
                logMessage = string.Format(logMessage, coverKey, volumeKey);
                StaticLogger.Debug(logMessage);

                ICoverPage cover = GetCoverPageService();

                DataRow r = _ds.Tables["ipub_nodecoverpage"].Select(string.Format("{0}={1}", "CoverPageKey", coverKey))[0];

                cover.Data2Object(r);
                long renditionKey = Convert.ToInt64(r["DmsRenditionKey"]);

                logMessage = "Cover object created.  Setting DmsRendition object with key {0} to cover object.";
                logMessage = string.Format(logMessage, renditionKey);

                cover.Document = _drnds[renditionKey] as IDmsRendition;
                if (cover.Document == null) return null;

                switch (cover.MasterPageType)
                {
                    case MasterPageType.Publication:

                        logMessage = "Cover inherits masterpage from publication. Setting to publication master page.";
                        StaticLogger.Debug(logMessage);

                        cover.MasterPage = _publication.MasterPage;
                        break;
                    case MasterPageType.Volume:

                        logMessage = "Cover inherits masterpage from volume. Setting to volume master page.";
                        StaticLogger.Debug(logMessage);

                        IVolume volume = (_publication.Volumes as VolumeCollection).GetVolume(volumeKey);
                        cover.MasterPage = volume.MasterPage;
                        break;
                    case MasterPageType.Override:
                        logMessage = "Cover master page is set to override.";
                        StaticLogger.Debug(logMessage);

                        if (r["MasterPageKey"] != DBNull.Value)
                        {
                            long mpKey = Convert.ToInt64(r["MasterPageKey"]);

                            logMessage = "Override master page with id {0} specified. Loading master page.";
                            logMessage = string.Format(logMessage, mpKey);
                            StaticLogger.Debug(logMessage);

                            cover.MasterPage = CreateMasterPage(Convert.ToInt64(r["MasterPageKey"]));

                            if (cover.MasterPage != null)
                            {
                                logMessage = "Cover master page override {0} loaded.";
                                logMessage = string.Format(logMessage, cover.MasterPage.Name);
                                StaticLogger.Debug(logMessage);
                            }
                        }
                        else
                        {
                            logMessage = "No master page specified for the override.  Not using a master page.";
                            StaticLogger.Debug(logMessage);
                        }
                        break;

                }

                logMessage = "Cover object loaded. Returning object.";
                StaticLogger.Debug(logMessage);

                return cover;

            }
            catch (Exception e)
            {
                logMessage = "An error occurred while creating a cover object.";
                StaticLogger.Error(logMessage, e);

                Exception ex = new Exception(logMessage, e);
                throw ex;

            }
        }

        /// <summary>
        /// Builds the content behind a Table node from ipub_toccontent and links it to its table in
        /// publication.Tables and to any generated PDF and Word files. It returns null when the
        /// content row, the table or a generated file is missing, which sends CreateNodes down its
        /// node-removal path; only unexpected exceptions are wrapped and rethrown.
        /// </summary>
        protected ITableContent CreateTableContent(long tableContentKey)
        {
            var logMessage = string.Empty;

            try
            {
                logMessage = string.Format("Loading data row for table content object with key {0}.", tableContentKey);
                StaticLogger.Debug(logMessage);

                // Checked first so that a missing row gives null and the node is treated as
                // broken, rather than an index exception that would stop the whole node build.
                if (_ds.Tables["ipub_toccontent"].Select(string.Format("{0}={1}", "TOCContentKey", tableContentKey)).Length == 0)
                {
                    logMessage = "Table content with key {0} not found in DB! Table Node is corrupt. Deleting node.";
                    logMessage = string.Format(logMessage, tableContentKey.ToString());
                    StaticLogger.Error(logMessage);
                    return null;
                }

                DataRow r = _ds.Tables["ipub_toccontent"].Select(string.Format("{0}={1}", "TOCContentKey", tableContentKey))[0];

                logMessage = "Datarow loaded. Creating table content object.";
                StaticLogger.Debug(logMessage);

                ITableContent content = GetTableContentService();

                logMessage = "Table content object created. Loading information from data row.";
                StaticLogger.Debug(logMessage);

                content.Data2Object(r);

                long contextTableKey = Convert.ToInt64(r["TOCKey"]);

                logMessage = "Information loaded from datarow.  Setting table object with id {0} back to content";
                logMessage = string.Format(logMessage, contextTableKey);
                StaticLogger.Debug(logMessage);

                // Depends on CreateTables having run. A table that was dropped there because of an
                // error is not found here, so its table nodes also take the removal path in
                // CreateNodes.
                content.Table = (_publication.Tables as TableCollection).GetTable(contextTableKey);

                if (content.Table == null)
                {
                    logMessage = "Table object with key {0} not found in DB! Table Node is corrupt. Deleting Node.";
                    logMessage = string.Format(logMessage, contextTableKey.ToString());
                    StaticLogger.Error(logMessage);
                    return null;
                }
                logMessage = "Table object set back to content.";
                StaticLogger.Debug(logMessage);

                // A key of 0 or less, or DBNull, means no PDF was generated and the step is
                // skipped; a positive key whose rendition is not loaded makes the whole content
                // null.
                if (r["TOCPdfObjectKey"] != DBNull.Value && Convert.ToInt64(r["TOCPdfObjectKey"]) > 0)
                {
                    long pdfKey = Convert.ToInt64(r["TOCPdfObjectKey"]);
                    logMessage = "This table content object has a PDF table generated.  Loading pdf object key with id {0}.";
                    logMessage = string.Format(logMessage, pdfKey);

                    content.PdfDocument = _drnds[pdfKey] as IDmsRendition;
                    if (content.PdfDocument == null) return null;

                    logMessage = "PDF table loaded to content object.";
                    StaticLogger.Debug(logMessage);

                }

                if (r["TOCWordObjectKey"] != DBNull.Value && Convert.ToInt64(r["TOCWordObjectKey"]) > 0)
                {
                    long wordKey = Convert.ToInt64(r["TOCWordObjectKey"]);
                    logMessage = "This table content object has a word table generated.  Loading word object key with id {0}.";
                    logMessage = string.Format(logMessage, wordKey);

                    content.WordDocument = _drnds[wordKey] as IDmsRendition;
                    if (content.WordDocument == null) return null;

                    logMessage = "Word table loaded to content object.";
                    StaticLogger.Debug(logMessage);
                }

                logMessage = "Table content properly loaded. Returning object.";
                StaticLogger.Debug(logMessage);

                return content;

            }
            catch (Exception e)
            {
                logMessage = "An error occurred while loading the table content object with id {0}.";
                logMessage = string.Format(logMessage, tableContentKey);

                Exception ex = new Exception(logMessage, e);
                throw ex;
            }
        }

        /// <summary>
        /// Splits the shared message table into error and warning lists and returns the errors
        /// followed by the warnings. Each list starts with a title, with a blank entry after the
        /// title and after every message. Messages of any other severity appear in none of the
        /// three lists.
        /// </summary>
        public ArrayList GetFormattedMessages(out ArrayList errors, out ArrayList warnings)
        {
            var messages = new ArrayList();

            errors = new ArrayList();
            warnings = new ArrayList();

            // Hashtable keys come in no fixed order, so messages within a group do not follow the
            // order in which they were added.
            foreach (var message in PublicationFactorySingleton.Messages.Keys)
            {
                if ((MessageSeverity)PublicationFactorySingleton.Messages[message] == MessageSeverity.Error)
                {
                    errors.Add(message.ToString());
                    errors.Add("");
                }
                else if ((MessageSeverity)PublicationFactorySingleton.Messages[message] == MessageSeverity.Warning)
                {
                    warnings.Add(message.ToString());
                    warnings.Add("");
                }
            }

            // Example: one error E and warnings W1 and W2 give errors "Errors:", "", E, "" and
            // warnings "Warnings:", "", W1, "", W2, "", with W1 and W2 in enumeration order. The
            // messages list joins the two. With no messages, all three lists are empty.
            if (errors.Count > 0)
            {
                errors.Insert(0, "Errors:");
                errors.Insert(1, "");
            }

            if (warnings.Count > 0)
            {
                warnings.Insert(0, "Warnings:");
                warnings.Insert(1, "");
            }

            messages.AddRange(errors);
            messages.AddRange(warnings);
            return messages;

        }
    }
}
