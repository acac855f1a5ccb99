/*
 * Turns a viewer request for a document into a concrete DMS file. It checks the user's rights when
 * the document is reached through PDF navigation, renders ELNEREN study XML as paged HTML through
 * a rewritten XSL stylesheet, and prepares single-leaf downloads in the session folder.
 * RetrieveFileInfo is the main path: it loads the dossier and works out the sequence. It may
 * switch to a linked dossier, loads the eCTD application and embeds the DMS object id, then
 * GetDmsFile and the private RetrieveFileInfo overload write url, driver, object id and source
 * path back into the FileCopyInfo. TransformElnerenContent relies on that FileCopyInfo state and
 * on a copy already placed in the session folder, and caches parsed nodes, leaf ids and index XML
 * per dossier key, sequence and leaf id. Failures reach callers as exceptions whose message is a
 * code such as NotMapping or FileNotFound, then '|', then a path or localized text.
 */
using log4net;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Common;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Download;
using VELTATIA.TRS.API.Viewer.Plugin.Models.FileHandling;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.WCF.DMS.Domain;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Unity;
using DmsFile = VELTATIA.TRS.Viewer.DmsUtility.DmsFile;
using DmsFolder = VELTATIA.TRS.Viewer.DmsUtility.DmsFolder;
using StringHelper = VELTATIA.TRS.Viewer.Utilities.StringHelper;
using Util = VELTATIA.TRS.Viewer.Utilities.Util;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// Implements the DocView operations
    /// </summary>
    public class DocViewManager:ViewerBaseBusiness
    {
        private static ILog _log = LogManager.GetLogger(typeof(DocViewManager));
        /// <summary>
        /// Viewer configuration key read in CanOpenInprogressLeaf with a default of true; when the
        /// setting is false the output-location lookup is skipped and a non-ELNEREN leaf is treated
        /// as present.
        /// </summary>
        private const string OPEN_FILE_FROM_OUTPUT_LOCATION = "OpenFileFromOutputLocation";
        /// <summary>
        /// Resolved once in the constructor and used by most dossier and eCTD application lookups
        /// below, so every method here expects it to be set.
        /// </summary>
        private DossierManager _dossierManager = null;

        /// <summary>
        /// Set by Unity property injection only when the instance is built or built up through the
        /// container.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Set by Unity property injection; TransformElnerenContent and XmlFileParse call it to get
        /// the DocViewManager cache region, so an instance built with plain new leaves it null and
        /// those methods fail.
        /// </summary>
        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }
        /// <summary>
        /// Resolves a new audit trail business object on every read, over a DB access object
        /// resolved with the constructor argument false; nothing is kept between reads.
        /// </summary>
        protected VELTATIA.TRS.Viewer.AuditTrail.Interface.IAuditTrailBusiness AuditTrailBusiness
        {
            get
            {
                var auditTrailDBAccess = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.AuditTrail.DataAccess.Interface.IAuditTrailDBAccess>(new List<object> { false });
                return DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.AuditTrail.Interface.IAuditTrailBusiness>(new List<object> { auditTrailDBAccess });
            }
        }
        /// <summary>
        /// Driver name compared case-insensitively with DmsDriverName of a leaf reference source
        /// and with DmsFile.Driver to pick the vault-specific path handling.
        /// </summary>
        private const string TORTENEX_VAULT = "TortenexVault";
        /// <summary>
        /// Initializes a new instance of the <see cref="DocViewManager"/> class.
        /// </summary>
        public DocViewManager()
        {
            // The dossier manager comes from the shared container, so all instances use whatever
            // registration the container holds for DossierManager.
            _dossierManager = DIContainerAccess.Instance.Resolve<DossierManager>();
        }

        /// <summary>
        /// Backing field for GrantedBusiness; null until the first read.
        /// </summary>
        private VELTATIA.TRS.Viewer.UserManagement.Interface.IGrantedObjectBusiness _grantedBusiness;

        private VELTATIA.TRS.Viewer.UserManagement.Interface.IGrantedObjectBusiness GrantedBusiness
        {
            get
            {
                // Lazy creation: the first read resolves the ACL DB access with argument false and
                // the granted-object business over it, and later reads on the same instance reuse
                // that object.
                if (_grantedBusiness == null)
                {
                    var aclEntryDBAccess = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface.IAclEntryDBAccess>(new List<object> { false });
                    _grantedBusiness = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.UserManagement.Interface.IGrantedObjectBusiness>(new List<object> { aclEntryDBAccess });
                }
                return _grantedBusiness;
            }
        }
        /// <summary>
        /// The flag is passed straight to the resolved DB access as its single constructor
        /// argument, so true and false give two separately resolved objects.
        /// </summary>
        protected VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface.IDossierDBAccess GetDossierDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
            {
                return DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface.IDossierDBAccess>(new List<object> { true }); ;
            }

            return DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface.IDossierDBAccess>(new List<object> { false }); ;
        }

        protected VELTATIA.TRS.Viewer.Dossier.Interface.IDossierManagerBusiness GetDossierManagerBusiness(bool isTransaction = false)
        {
            // Builds the dossier business from a DB access chosen by isTransaction plus the
            // current user, resolving a new pair on each call.
            return DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.Dossier.Interface.IDossierManagerBusiness>(new List<object> { GetDossierDBAccess(isTransaction), CurrentUser });
        }

        /// <summary>
        /// Name of the valid-values file that ProccessCopyValidValue places next to the local
        /// stylesheet copy, and of the bundled fallback under the ELNEREN config folder.
        /// </summary>
        protected const string VALID_VALUE_FILE_NAME = "valid-values.xml";
        protected const string VALID_VALUE_FILE_NAME_WITHOUT_EXTENSION = "valid-values";
        /// <summary>
        /// Element name searched at any depth in the index XML by XmlFileParse to match leaf ids.
        /// </summary>
        protected const string LEAF = "leaf";
        /// <summary>
        /// Attribute read from each matched leaf in XmlFileParse to build the link paths returned
        /// to the pager.
        /// </summary>
        protected const string XLINK_HREF = "xlink:href";
        /// <summary>
        /// Page size used by TransformElnerenContent: at most this many doc-content nodes and
        /// matching link objects are returned per page.
        /// </summary>
        protected const int MAX_PROCESSING_ELNEREN_NODES = 50;
        protected string STYLE_SHEET_FILE_NAME = "ich-elneren-stylesheet-2-2a.xsl";
        protected string STYLE_SHEET_FILE_NAME_WITHOUT_EXTENSION = "ich-elneren-stylesheet-2-2a";

        /// <summary>
        /// Cache URL with its leading part trimmed, as returned by the cache configuration;
        /// GetDossierInforByDocumentPath cuts everything up to and including it from a document
        /// path.
        /// </summary>
        private string VdPath
        {
            get
            {
                return CacheConfiguration.Instance.GetCacheUrlTrimStart();
            }
        }

        /// <summary>
        /// Returns true unless the request is a PDF navigation into a known dossier, in which case
        /// HasPrivilege decides. The open source comes from fileInfo.OpenSource, or from the
        /// openSource query parameter of the URL when that is empty.
        /// </summary>
        public bool HasPdfNavigationPrivilege(FileCopyInfo fileInfo, Dictionary<string, string> stringLocalizer)
        {
            bool result = true;
            string openSource = fileInfo.OpenSource;
            if (string.IsNullOrEmpty(openSource))
            {
                // Only the part after the first '?' is parsed; for
                // "a/b.pdf?openSource=PdfNavigation&x=1" the query is
                // "openSource=PdfNavigation&x=1" and the lookup yields "PdfNavigation".
                var queryArray = fileInfo.Url.Split('?');
                if (queryArray.Length >= 2)
                {
                    var query = queryArray[1];
                    NameValueCollection queryParameters = System.Web.HttpUtility.ParseQueryString(query);
                    openSource = queryParameters.Get("openSource");
                }
            }

            // GetEnumValue falls back to OutlineTree, so an unrecognised value skips the check
            // instead of throwing; a DossierKey of zero or less also skips it.
            if (!string.IsNullOrEmpty(openSource) && VELTATIA.TRS.Viewer.Utilities.Util.GetEnumValue<OpenSource>(openSource, OpenSource.OutlineTree) == OpenSource.PdfNavigation
                  && fileInfo.DossierKey > 0)
            {
                result = HasPrivilege(fileInfo.Url, fileInfo.DossierKey, stringLocalizer);
            }
            return result;
        }
        /// <summary>
        /// Retrieve file information.
        /// </summary>
        /// <param name="fileInfo">File info</param>
        /// <param name="stringLocalizer">String localizer</param>
        /// <returns>True or false if success or not</returns>
        public bool RetrieveFileInfo(FileCopyInfo fileInfo, Dictionary<string, string> stringLocalizer)
        {
            // Returns false for a null request, an unknown dossier or a missing eCTD application,
            // and also when no DMS file is found. Returns true early when an archived EAEU leaf
            // already has a cached copy. Throws on a denied PDF navigation and on lookup failures.
            // Before returning true it fills Url, ObjectId, DriverType, SourceFilePath,
            // SequenceNumber, DossierKey and leaf flags on fileInfo.
            bool operationResult = false;
            VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplication appEntity = null;

            if (fileInfo == null)
            {
                return operationResult;
            }

            // Recorded on the request so later steps know whether the cache location is a DMS
            // location or a plain folder.
            fileInfo.IsDMSCachePath = VELTATIA.TRS.Viewer.Configuration.CacheConfiguration.Instance.IsDMSCachePath();

            // Validate document openSource is PDF Navigation and user allow to navigate
            string openSource = fileInfo.OpenSource;
            // Enum.Parse throws on a non-empty string that is not an OpenSource name, so an
            // unknown open source fails here and not later.
            if (!string.IsNullOrEmpty(openSource) && (OpenSource)Enum.Parse(typeof(OpenSource), openSource) == OpenSource.PdfNavigation)
            {
                if (!HasPdfNavigationPrivilege(fileInfo, stringLocalizer))
                {
                    // A denied navigation ends the call with the localized text as the exception
                    // message, before any dossier lookup.
                    throw new Exception(stringLocalizer["Dossier.NoPermissionDocumentException"]);
                }
            }

            //  Get extension from URL
            string extension = !string.IsNullOrEmpty(fileInfo.Url) ? Path.GetExtension(fileInfo.Url.Split('?')[0]).Trim('.') : string.Empty;
            // The extension comes from the URL path without its query; for "x/report.PDF?v=2" it
            // is "PDF". When there is no extension the value already on fileInfo is kept.
            if (!string.IsNullOrEmpty(extension))
            {
                fileInfo.extension = extension;
            }

            // Get Dossier

            VELTATIA.TRS.Viewer.Entity.DossierView.Dossier currentDossier = _dossierManager.GetDossierEntityByKey(fileInfo.DossierKey);

            // An unknown dossier key ends the call with false and leaves fileInfo as changed so
            // far.
            if (currentDossier == null)
            {
                return operationResult;
            }

            // get Application
            string[] sequenceNumbers = string.IsNullOrEmpty(fileInfo.SequenceNumber) ? null : new string[] { fileInfo.SequenceNumber };

            // Sequence and application lookup applies only to eCTD-style dossiers; Non-eCTD
            // dossiers go straight to the file lookup.
            if (currentDossier.DossierType != "Non-eCTD")
            {
                VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplication dbApplication;
                if (sequenceNumbers == null)
                {
                    // Takes the digits before a module folder, so "…/AppA/0003/m1/x.pdf" gives
                    // "0003"; with no match the sequence stays empty and the application is read
                    // without a sequence filter.
                    var regex = new Regex(@"(?<Sequence>\d+)/m[1-5]/");
                    var match = regex.Match(fileInfo.Url);
                    string sequence = match != null && match.Success ? match.Groups["Sequence"].Value.TrimStart('/') : string.Empty;
                    if (!string.IsNullOrEmpty(sequence))
                    {
                        sequenceNumbers = new string[] { sequence };
                    }
                    // Written back even when empty, so the later submission check and leaf lookups
                    // see the same value.
                    fileInfo.SequenceNumber = sequence;
                }

                // The application read here is used only to settle the dossier type; the full
                // application used for the leaf is loaded further down.
                dbApplication = _dossierManager.GetDBEctdApplication(fileInfo.DossierKey, sequenceNumbers, false);
                if (dbApplication == null)
                {
                    return operationResult;
                }

                //Get correct DossierType from DossierDB, if not use from Content
                if (!string.IsNullOrEmpty(fileInfo.SequenceNumber) && dbApplication.Submissions != null && dbApplication.Submissions.Count > 0
                    && dbApplication.Submissions.ContainsKey(fileInfo.SequenceNumber)
                    )
                {
                    // A submission's own dossier type wins over the application's; the dossier
                    // entity is changed in memory only when the chosen value is non-empty.
                    string dtype = dbApplication.Submissions[fileInfo.SequenceNumber].DossierType != null ? dbApplication.Submissions[fileInfo.SequenceNumber].DossierType : dbApplication.DossierType;
                    if (!string.IsNullOrEmpty(dtype))
                    {
                        currentDossier.DossierType = dtype;
                    }
                }
            }

            //Check if Tortenex non-hierarchy
            if (VELTATIA.TRS.Viewer.DmsUtility.TortenexUtil.IsTortenexNonHierarchy(currentDossier))
            {
                // Non-hierarchy vault dossiers need different path handling later in
                // EmbedObjectId, TransformElnerenContent and image resolution.
                fileInfo.IsNonHeirarchy = true;
            }

            // Resolve the dossier of a document reached through PDF navigation from another application
            if (!string.IsNullOrEmpty(openSource) && (OpenSource)Enum.Parse(typeof(OpenSource), openSource) == OpenSource.PdfNavigation
                && currentDossier != null && !string.IsNullOrEmpty(fileInfo.Url) && currentDossier.DossierType != "Non-eCTD")
            {
                // Runs again for PDF navigation so a link into another application of the same
                // store opens under that application's dossier; the second argument selects eCTD4
                // parsing.
                ParseDossierInformation sequenceInformation = StringHelper.ParseSequenceInformation(fileInfo.Url.Replace("/", "\\"), currentDossier.DossierType == "eCTD4");
                if (sequenceInformation != null && sequenceInformation.Success)
                {
                    string sequence = sequenceInformation.Sequence;
                    string windowsUrl = fileInfo.Url.Replace("/", "\\");
                    // Keeps the URL up to and including the sequence folder; for
                    // "\\srv\repo\OtherApp\0002\m1\x.pdf" with sequence "0002" this gives
                    // "\\srv\repo\OtherApp\0002\".
                    string sequencePath = windowsUrl.Substring(0, windowsUrl.IndexOf("\\" + sequence + "\\")) + "\\" + sequence + "\\";
                    // eCTD4 accepts any number of sequence digits, other types exactly four;
                    // RepoName is greedy, so AppName becomes the folder just before the sequence,
                    // "OtherApp" in the example above.
                    Match pathMatch = currentDossier.DossierType == "eCTD4"
                        ? Regex.Match(sequencePath, @"(?<RepoName>[\S]+)\\(?<AppName>[\S]+)\\(?<Sequence>\d+)\\")
                        : Regex.Match(sequencePath, @"(?<RepoName>[\S]+)\\(?<AppName>[\S]+)\\(?<Sequence>[0-9]{4})\\");
                    string appName = currentDossier.Name;
                    if (pathMatch != null && pathMatch.Success)
                    {
                        appName = pathMatch.Groups["AppName"]?.Value;
                        // Case-insensitive compare; a link inside the same application keeps the
                        // current dossier untouched.
                        if (string.Compare(appName, currentDossier.Name, true) != 0)
                        {
                            // Archived dossiers are looked up by repository and in-progress ones
                            // by connection; when no linked dossier exists the current dossier and
                            // key are kept.
                            VELTATIA.TRS.Viewer.Entity.DossierView.Dossier linkedDossier = currentDossier.Stage == DossierStage.Archived
                                ? _dossierManager.GetDossierEntiyByName(currentDossier.Repository, appName)
                                : _dossierManager.GetDossierEntiyByName(currentDossier.Connection, appName);
                            if (linkedDossier != null)
                            {
                                currentDossier = linkedDossier;
                                fileInfo.DossierKey = currentDossier.DossierKey;
                                // The sequence from the path replaces the request's sequence only
                                // when the regex captured one.
                                fileInfo.SequenceNumber = !string.IsNullOrEmpty(pathMatch.Groups["Sequence"]?.Value) ? pathMatch.Groups["Sequence"]?.Value : fileInfo.SequenceNumber;
                            }
                        }
                    }
                }
            }

            // Process for EAEU Documents
            if (currentDossier.Region == "EAEU" && currentDossier.Stage == DossierStage.Archived)
            {
                // Archived EAEU dossiers may already have a cached rendition; its path comes from
                // GetCacheFilePath applied to the URL without query.
                fileInfo.IsEAEU = true;
                string url = fileInfo.Url.Contains("?") ? fileInfo.Url.Split('?')[0] : fileInfo.Url;
                string cachedEAEUPath = GetCacheFilePath(url);
                bool cachedEaEuFileExist = false;
                if (CacheConfiguration.Instance.IsDMSCachePath())
                {
                    // The cache location has its own credential; any error during the lookup is
                    // swallowed and treated as no cached file.
                    DmsCredential linkCredential = CreateDmsCacheLocationCredential();
                    try
                    {
                        cachedEaEuFileExist = VELTATIA.TRS.Viewer.DmsUtility.DmsAccessUtil.GetFile(cachedEAEUPath, linkCredential) != null;
                    }
                    catch { }
                }
                else
                {
                    cachedEaEuFileExist = System.IO.File.Exists(cachedEAEUPath);
                }
                if (cachedEaEuFileExist)
                {
                    // With a cached copy the call ends here with true: Url, ObjectId and the DMS
                    // fields are left as they were, and IsEAEU tells the caller to use the cached
                    // file.
                    return true;
                }
            }

            #region Process for eCTD

            // For eCTD-style dossiers the full application is loaded so a leaf can be matched to
            // the URL or leaf id; Correspondence requests skip this and appEntity stays null.
            if (currentDossier.DossierType != "Non-eCTD")
            {
                // In case open the source leaf from openSource is not Correspondence, will get entire EctDApplication with process mode = Submission
                if (string.IsNullOrEmpty(openSource) || (OpenSource)Enum.Parse(typeof(OpenSource), openSource) != OpenSource.Correspondence)
                {
                    // With neither a leaf id nor a URL there is nothing to locate, so appEntity
                    // stays null.
                    if (!string.IsNullOrEmpty(fileInfo.LeafId) || !string.IsNullOrEmpty(fileInfo.Url))
                    {
                        if (currentDossier.Stage == DossierStage.Archived)
                        {
                            // Archived dossiers are always read from the store in single-leaf
                            // mode, by leaf id when one is given and otherwise by the URL as file
                            // path.
                            appEntity = _dossierManager.GetFullEctdDossier(fileInfo.DossierKey, EctdProcessMode.Submission, currentDossier.DossierType, "",
                              sequenceNumbers, string.IsNullOrEmpty(fileInfo.LeafId) ? fileInfo.Url : fileInfo.LeafId, fileInfo.ModuleNumber,
                              string.IsNullOrEmpty(fileInfo.LeafId) ? ReadModeType.SingleLeafByFilePath : ReadModeType.SingleLeafByLeafId, false);
                        }
                        else
                        {
                            // In-progress dossiers try the cached full application first and read
                            // from the store in the same single-leaf mode only on a cache miss.
                            appEntity = _dossierManager.GetFullDossierFromCache(fileInfo.DossierKey, currentDossier.DossierType, fileInfo.ModuleNumber);
                            if (appEntity == null)
                            {
                                appEntity = _dossierManager.GetFullEctdDossier(fileInfo.DossierKey, EctdProcessMode.Submission, currentDossier.DossierType, "",
                              sequenceNumbers, string.IsNullOrEmpty(fileInfo.LeafId) ? fileInfo.Url : fileInfo.LeafId, fileInfo.ModuleNumber,
                              string.IsNullOrEmpty(fileInfo.LeafId) ? ReadModeType.SingleLeafByFilePath : ReadModeType.SingleLeafByLeafId, false);

                            }
                        }
                    }
                }

                //Get object Id from leaf path when source leaf nevigation open source is (Outline Tree and not PdfNavigation) or (Dossier section and not Correspondence)

                if (!string.IsNullOrEmpty(openSource) && appEntity != null && string.IsNullOrEmpty(fileInfo.ObjectId))
                {
                    // Only runs when an open source is known, the application loaded and no object
                    // id came with the request, so a caller-provided object id is never replaced
                    // here.
                    EmbedObjectIdDocument(fileInfo, appEntity, stringLocalizer);
                }
            }

            #endregion

            #region Retrive the file information

            try
            {
                // Object id from the request, possibly just set by EmbedObjectIdDocument; the URL
                // query may still supply one below.
                string initObjectId = fileInfo.ObjectId ?? string.Empty;
                //Process for electronic document has Query has object Id
                string originalPath = string.IsNullOrEmpty(fileInfo.Url) ? fileInfo.OriginalPath : fileInfo.Url;
                // Strips any query: "a/b.pdf?x=1" gives filePath "a/b.pdf". The Url is used when
                // present, otherwise OriginalPath.
                var index = originalPath.IndexOf("?");
                var filePath = originalPath.Substring(0, (index > 0) ? index : originalPath.Length);
                if (!string.IsNullOrEmpty(originalPath) && originalPath.Contains("?"))
                {
                    var keyValues = originalPath.Split('?')[1]?.Split('&');
                    var urlOpenSource = keyValues.FirstOrDefault(e => e.StartsWith("openSource="));
                    if (!string.IsNullOrEmpty(urlOpenSource))
                    {
                        // An openSource parameter in the URL replaces the value from the request;
                        // "openSource=ViewVersions" yields "ViewVersions".
                        openSource = urlOpenSource.Substring("openSource".Length + 1);
                    }

                    if (string.IsNullOrEmpty(initObjectId) && !string.IsNullOrEmpty(openSource))
                    {
                        var objectIdQuery = keyValues.FirstOrDefault(e => e.StartsWith("r_object_id="));
                        // GetObjectId returns empty for PDF navigation, so those requests always
                        // look the file up by path.
                        initObjectId = GetObjectId(openSource, objectIdQuery);
                    }
                }


                // GetDmsFile throws NotMapping or FileNotFound when the file cannot be reached, so
                // the null check below rarely decides the result.
                DmsFile dmsFile = GetDmsFile(originalPath, openSource, appEntity, initObjectId);
                if (dmsFile == null)
                {
                    return false;
                }
                // Writes url, open source, driver, object id, initial id and source path onto
                // fileInfo using the object id the DMS file reports, not the one passed in.
                RetrieveFileInfo(fileInfo, dmsFile, dmsFile.DmsFileObjectId, openSource, originalPath);
                // For source eCTD leaf, check this is source ELNEREN leaf or PDF, if source leaf is PDF or NTC, show document in Viewer
                Leaf elnerenLeaf = string.IsNullOrEmpty(fileInfo.LeafId) ? GetLeafByxHref(appEntity, fileInfo.SequenceNumber, filePath) : GetLeaf(appEntity, fileInfo.SequenceNumber, fileInfo.LeafId);

                // Matching is by leaf id when known, else by path substring within the request's
                // sequence; only an ELNEREN leaf sets the flags that send the document to
                // TransformElnerenContent.
                if (elnerenLeaf is ELNEREN)
                {
                    fileInfo.LeafId = elnerenLeaf.LeafId;
                    fileInfo.IsElnerenLeaf = true;
                }
                operationResult = true;
            }
            catch (Exception ex)
            {
                // Logged with the URL and rethrown unchanged, so the coded exceptions from
                // GetDmsFile and OpenLeafForInprogressDossier reach the caller.
                _log.Error("Failed to retrieve the file information with path: " + fileInfo.Url, ex);
                operationResult = false;
                throw;
            }

            #endregion
            return operationResult;
        }

        /// <summary>
        /// Gets ObjectId from Leaf object and Embed ObjectId to fileInfo
        /// </summary>
        /// <param name="fileInfo">File info</param>
        /// <param name="app">Ectd Application</param>
        private void EmbedObjectIdDocument(FileCopyInfo fileInfo, EctdApplication app, Dictionary<string, string> stringLocalizer)
        {
            //Dossier In-Progress
            if (app.Stage == DossierStage.Current)
            {
                // In-progress dossiers resolve the leaf to a viewable path and may throw
                // NotMapping or OpenELNEREN.NotCompiled; any other stage falls through with
                // fileInfo unchanged.
                OpenLeafForInprogressDossier(app, fileInfo, stringLocalizer);
            }
            else if (app.Stage == DossierStage.Archived)
            {
                // Archived dossiers look up the DMS object id by checksum; failures there are
                // logged and not thrown.
                OpenLeafForArchiveDossier(app, fileInfo);
            }
        }

        /// <summary>
        /// Only changes fileInfo for repositories flagged NonHierarchyStructure; other archived
        /// dossiers keep their URL and object id. Any exception, including a null repository, is
        /// logged and swallowed.
        /// </summary>
        private void OpenLeafForArchiveDossier(EctdApplication app, FileCopyInfo fileInfo)
        {
            string leafId = fileInfo.LeafId != null ? fileInfo.LeafId : string.Empty;
            string sequenceNumber = fileInfo.SequenceNumber != null ? fileInfo.SequenceNumber : string.Empty;
            string objectId = string.Empty;
            // Parsed outside the try, so an empty or unknown OpenSource throws to the caller; both
            // callers only reach this with a non-empty open source.
            var openSource = (OpenSource)Enum.Parse(typeof(OpenSource), fileInfo.OpenSource);
            try
            {
                if (app.Repository.NonHierarchyStructure.HasValue && app.Repository.NonHierarchyStructure.Value)
                {

                    if (string.IsNullOrEmpty(sequenceNumber) && string.IsNullOrEmpty(fileInfo.LeafId) && !string.IsNullOrEmpty(fileInfo.Url))
                    {
                        if (app.Submissions != null && app.Submissions.Count > 0)
                        {
                            // When only a URL is known, the first submission key is used as the
                            // sequence to search.
                            sequenceNumber = app.Submissions.Keys.FirstOrDefault();
                        }
                    }

                    Leaf selectedLeaf = string.IsNullOrEmpty(leafId) ? GetLeafByxHref(app, sequenceNumber, fileInfo.Url) : GetLeaf(app, sequenceNumber, leafId);
                    if (selectedLeaf != null)
                    {
                        objectId = GetDmsObjectIdForArchiveLeaf(app, selectedLeaf);
                        // A failed checksum lookup leaves any existing object id in place.
                        fileInfo.ObjectId = (!string.IsNullOrEmpty(objectId) ? objectId : fileInfo.ObjectId);
                    }

                    if (openSource != OpenSource.Correspondence)
                    {
                        // For version views the URL is rebuilt from the matched leaf's folder, a
                        // file name made by NameContentType2Extension from the extension and the
                        // URL's file name, and the original query string.
                        if (openSource == OpenSource.ViewVersions && selectedLeaf != null && fileInfo.Url.IndexOf('?') != -1)
                        {

                            var leafUrl = HttpUtility.UrlDecode(fileInfo.Url.Split('?')[0]);
                            var urlQuery = HttpUtility.UrlDecode(fileInfo.Url.Split('?')[1]);
                            var fileNameInUrl = Path.GetFileName(leafUrl);
                            leafUrl = leafUrl.TrimEnd(fileNameInUrl.ToCharArray());
                            var fileName = Path.GetFileName(selectedLeaf.FullPath);
                            var leafPathStartWithSubmission = selectedLeaf.FullPath.TrimEnd(fileName.ToCharArray());
                            fileInfo.Url = $"{leafPathStartWithSubmission}{VELTATIA.TRS.Viewer.DmsUtility.TortenexUtil.NameContentType2Extension(fileInfo.extension, fileNameInUrl)}?{urlQuery}";
                        }
                    }
                    else
                    {
                        // Correspondence URLs become the full path without extension, with ':'
                        // replaced by '-', the same replacement EmbedObjectId applies for the
                        // vault driver.
                        fileInfo.Url = VELTATIA.TRS.Viewer.DmsUtility.TortenexUtil.GetFullPathWithoutExtension(fileInfo.Url, fileInfo.extension).Replace(":", "-");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; fileInfo keeps whatever was set before the failure.
                _log.Error($"Failed to open document '{fileInfo?.FileName}' for archive document from leafId: {leafId}", ex);
            }
        }

        /// <summary>
        /// Resolves an in-progress leaf to the path that is opened. A compiled leaf has a
        /// Destination and is read from its output path; an uncompiled one is read from its source
        /// through ReBuildFileVdPathForLeafInprogress. Localized notices go into
        /// NotificationMessage, and unreachable volumes throw "NotMapping|path".
        /// </summary>
        private void OpenLeafForInprogressDossier(EctdApplication app, FileCopyInfo fileInfo, Dictionary<string, string> stringLocalizer)
        {
            string leafId = fileInfo.LeafId;
            string sequenceNumber = fileInfo.SequenceNumber;
            string objectId = string.Empty;
            // Placeholder only; it is replaced once a leaf is found, and nothing on fileInfo
            // changes when the sequence or leaf is not found.
            var fileUncPath = HttpUtility.UrlEncode(fileInfo.FileUncPath);
            Leaf leaf = null;
            if (!string.IsNullOrEmpty(sequenceNumber) && app.Submissions.ContainsKey(sequenceNumber))
            {
                if (!string.IsNullOrEmpty(leafId))
                {
                    // The leaf is found by id when one is given, otherwise by its UNC path equal
                    // to the request URL.
                    leaf = app.Submissions[sequenceNumber]?.AllNodeContent?.GetLeafContent(leafId);
                }
                else
                {
                    leaf = app.Submissions[sequenceNumber]?.AllNodeContent?.GetLeafContentByLeafUncPath(fileInfo.Url);
                }

                if (leaf != null)
                {
                    fileUncPath = leaf.FileVdPath;

                    bool isCompiled = (!string.IsNullOrEmpty(leaf.Destination));
                    string fullPath = leaf.ReferenceSource?.FullPath;

                    // A compiled leaf opens from its output UNC path, an uncompiled one starts
                    // from its virtual path.
                    if (isCompiled)
                    {
                        fileUncPath = leaf.FileUncPath;
                    }

                    if (!isCompiled)
                    {
                        if (leaf is ELNEREN)
                        {
                            // An uncompiled ELNEREN leaf cannot be shown from source, so the
                            // notice is set and the exception message carries code and text as
                            // "code|text".
                            fileInfo.NotificationMessage = stringLocalizer["OutlineTree.OpenELNEREN.NotCompiled"];
                            throw new Exception("OpenELNEREN.NotCompiled" + "|" + fileInfo.NotificationMessage);
                        }

                        // Source files need a volume the user can reach; fullPath is null when the
                        // leaf has no reference source.
                        if (!CanAccessVolume(fullPath))
                        {
                            throw new Exception("NotMapping" + "|" + fullPath);
                        }

                        fileInfo.NotificationMessage = stringLocalizer["OutlineTree.OpenDocument.OpenSourceFileNotCompiledWithUserMappingNotification"];

                        // Rebuilds the virtual path from the reference source after refreshing the
                        // vault object id.
                        fileUncPath = ReBuildFileVdPathForLeafInprogress(app, leaf);
                    }
                    else
                    {
                        // A compiled output on an unreachable volume falls back to the source file
                        // when that volume is reachable, with a notice; when both are unreachable
                        // this throws.
                        if (!CanAccessVolume(fileUncPath))
                        {
                            if (!CanAccessVolume(fullPath))
                            {
                                throw new Exception("NotMapping" + "|" + fileUncPath);
                            }

                            fileInfo.NotificationMessage = stringLocalizer["OutlineTree.OpenDocument.OpenSourceFileCompiledWithNoUserMappingNotification"];

                            fileUncPath = ReBuildFileVdPathForLeafInprogress(app, leaf);
                        }

                    }

                    // Even a reachable output may not exist yet; then the source is used instead,
                    // and its volume must be reachable.
                    if (!CanOpenInprogressLeaf(leaf, fileUncPath))
                    {
                        fileInfo.NotificationMessage = stringLocalizer["OutlineTree.OpenDocument.OpenSourceFileNotExistNotification"];
                        fileUncPath = ReBuildFileVdPathForLeafInprogress(app, leaf);

                        if (!CanAccessVolume(fullPath))
                        {
                            throw new Exception("NotMapping" + "|" + fullPath);
                        }
                    }

                    // The chosen path becomes the URL the viewer opens, replacing the one in the
                    // request.
                    fileInfo.Url = fileUncPath;
                    string extension = Path.GetExtension(fileInfo.Url).Trim('.').ToString();
                    // The leaf's ContentType is copied only when the final path ends in .pdf,
                    // compared without regard to case.
                    if (leaf.EctdAttributes.ContainsKey("ContentType") && !string.IsNullOrEmpty(extension) && extension.Equals("pdf", StringComparison.CurrentCultureIgnoreCase))
                    { 
                        fileInfo.ContentType = leaf.EctdAttributes["ContentType"];
                    }
                    // Records which submission the leaf came from on the request.
                    fileInfo.SubmissionKey = leaf.Submission.EctdSubmissionKey;
                }
            }
        }

        /// <summary>
        /// Returns true for ELNEREN leaves and when the OpenFileFromOutputLocation setting is
        /// false; otherwise true only if the DMS returns a file at vdSourcePath. Any error counts
        /// as not found and is logged.
        /// </summary>
        public bool CanOpenInprogressLeaf(Leaf leaf, string vdSourcePath)
        {
            bool isExist = true;
            try
            {
                if (!(leaf is ELNEREN))
                {
                    DmsCredential dmsCredentials = CreateDmsCredential();
                    isExist = ViewerAppSettings.GetViewerConfigValue<bool>(OPEN_FILE_FROM_OUTPUT_LOCATION, true);
                    if (isExist)
                    {
                        isExist = VELTATIA.TRS.Viewer.DmsUtility.DmsAccessUtil.GetFile(vdSourcePath, dmsCredentials) != null;
                    }
                }
            }
            catch (Exception ex)
            {
                isExist = false;
                _log.Error("Error at CheckLeafExistenceInOutputLocation.", ex);
            }

            return isExist;
        }

        /// <summary>
        /// For vault leaves with no dms-object-id, finds the current DMS file by initial id and
        /// latest version label and stores its object id and full path on the leaf. Later calls on
        /// the same leaf skip the lookup.
        /// </summary>
        private void UpdateLeafInprogressInfor(EctdApplication app, Leaf leaf)
        {
            if (leaf.ReferenceSource != null && TORTENEX_VAULT.Equals(leaf.ReferenceSource.DmsDriverName, StringComparison.CurrentCultureIgnoreCase))
            {
                if (!leaf.EctdAttributes.ContainsKey("dms-object-id") || string.IsNullOrEmpty(leaf.EctdAttributes["dms-object-id"]))
                {
                    string initialId = leaf.EctdAttributes["initial-id"] != null ? leaf.EctdAttributes["initial-id"] : string.Empty;
                    string versionLabel = leaf.EctdAttributes["latest-version-label"] != null ? leaf.EctdAttributes["latest-version-label"] : string.Empty;
                    DmsFile dmsFile = VELTATIA.TRS.Viewer.DmsUtility.DmsAccessUtil.VolumeGetDmsFile(leaf.ReferenceSource.FullPath, initialId, versionLabel, CreateDmsCredential());
                    if (dmsFile != null)
                    {
                        // Mutates the leaf in place, so the cached application seen by later
                        // requests carries the object id and new path.
                        leaf.EctdAttributes.Add("dms-object-id", dmsFile.DmsFileObjectId);
                        leaf.ReferenceSource.FullPath = dmsFile.FullPath;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the virtual path of the leaf's reference source after UpdateLeafInprogressInfor;
        /// on any error it logs and returns the leaf's existing FileVdPath.
        /// </summary>
        public string ReBuildFileVdPathForLeafInprogress(EctdApplication app, Leaf leaf)
        {
            var vdSourcePath = leaf.FileVdPath;

            try
            {
                UpdateLeafInprogressInfor(app, leaf);

                vdSourcePath = PathUtil.GetVDPath(leaf.ReferenceSource?.FullPath);

            }
            catch (Exception ex)
            {
                _log.Error("Error at ReBuildFileVdPathForLeafInprogress.", ex);
            }
            return vdSourcePath;
        }

        /// <summary>
        /// Finds the DMS object id of an archived leaf by its checksum and returns empty when none
        /// matches. For non-hierarchy repositories or vault leaves the search paths are combined
        /// from the submission, e.g. SubmissionPath "\\srv\App", reference path "m1\x.pdf" and
        /// sequence "0003" give "\\srv\App\m1\x.pdf" and "\\srv\App\0003".
        /// </summary>
        private string GetDmsObjectIdForArchiveLeaf(EctdApplication app, Leaf leaf)
        {
            string leafUncPath = leaf.FullPath;
            string submissonPath = leaf.Submission.SubmissionPath;
            if ((app.Repository != null &&
                (app.Repository.NonHierarchyStructure.HasValue && app.Repository.NonHierarchyStructure.Value)) ||
                (leaf.ReferenceSource != null && TORTENEX_VAULT.Equals(leaf.ReferenceSource.DmsDriverName, StringComparison.CurrentCultureIgnoreCase)))
            {
                leafUncPath = Path.Combine(leaf.Submission.SubmissionPath, leaf.ReferenceSource?.FullPath);
                submissonPath = Path.Combine(submissonPath, leaf.Submission.SequenceNumber);
            }
            DmsFile selected = VELTATIA.TRS.Viewer.DmsUtility.DmsAccessUtil.GetDmsFileByCheckSum(leafUncPath, submissonPath, leaf.LeafName, leaf.Checksum, DmsCredential);
            if (selected == null) return string.Empty;
            return selected.DmsFileObjectId;
        }

        /// <summary>
        /// Get Leaf Content based on sequence number and leaf id
        /// </summary>
        /// <param name="application">The dossier application.</param>
        /// <param name="sequenceNumber">Sequence Number</param>
        /// <param name="leafId">Leaf Id</param>
        /// <returns>Leaf object</returns>
        private Leaf GetLeaf(EctdApplication application, string sequenceNumber, string leafId)
        {
            // Any failure, such as a sequence not in Submissions or a null application, is logged
            // and returns null.
            try
            {
                // find in the sequence
                Leaf selected = application.Submissions[sequenceNumber]?.AllNodeContent?.GetLeafContent(leafId);
                // find in any other sequences
                if (selected == null)
                {
                    // When the leaf is not in the given sequence, every submission is searched in
                    // dictionary enumeration order and the first match wins.
                    foreach (var submission in application.Submissions)
                    {
                        selected = submission.Value.AllNodeContent.GetLeafContent(leafId);
                        if (selected != null)
                        {
                            break;
                        }
                    }
                }
                return selected;
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to GetLeaf with sequence: '{sequenceNumber}' and leafId: '{leafId}'", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the first leaf in the given sequence whose FileUncPath contains xHref,
        /// case-insensitively and with '/' turned into '\'. Returns null for an empty or unknown
        /// sequence or on any error.
        /// </summary>
        private Leaf GetLeafByxHref(EctdApplication application, string sequenceNumber, string xHref)
        {
            try
            {
                // find in the sequence
                if (string.IsNullOrEmpty(sequenceNumber) || !application.Submissions.ContainsKey(sequenceNumber))
                {
                    return null;
                }
                IContent selContent = null;
                foreach (var folderNode in application.Submissions[sequenceNumber]?.AllNodeContent.Values)
                {
                    // Substring match: xHref "m1/x.pdf" matches "\\srv\App\0003\m1\x.pdf", and it
                    // also matches any other leaf whose path contains that text, so folder order
                    // decides.
                    selContent = folderNode.FirstOrDefault(content => content is Leaf && !((content as Leaf).FileUncPath.IndexOf(xHref.ToLower().Replace("/", "\\"), StringComparison.InvariantCultureIgnoreCase) < 0));
                    if (selContent != null)
                    {
                        break;
                    }
                }

                return selContent as Leaf;
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to GetLeaf with sequence: '{sequenceNumber}' and xHref: '{xHref}'", ex);
                return null;
            }
        }


        /// <summary>
        /// Retrieves File information
        /// </summary>
        /// <param name="fileInfo">file info</param>
        /// <param name="dmsFile">DMS File object</param>
        /// <param name="objectId">Object Id</param>
        /// <param name="openSource">Open source</param>
        /// <param name="originalPath">Original path</param>
        private void RetrieveFileInfo(FileCopyInfo fileInfo, DmsFile dmsFile, string objectId, string openSource, string originalPath)
        {
            // Stays empty unless the open-source switch below sets it.
            string url = string.Empty;
            try
            {
                // For the five drivers listed here the incoming path is kept as is and only
                // EmbedObjectId adjusts it; other drivers get the object id folded into the path.
                if (dmsFile.Driver.Equals("File System", StringComparison.InvariantCultureIgnoreCase) ||
                    dmsFile.Driver.Equals("SharePoint2013", StringComparison.InvariantCultureIgnoreCase) ||
                    dmsFile.Driver.Equals(TORTENEX_VAULT, StringComparison.InvariantCultureIgnoreCase) ||
                    dmsFile.Driver.Equals("AmazonS3", StringComparison.InvariantCultureIgnoreCase) ||
                    dmsFile.Driver.Equals("Cara", StringComparison.InvariantCultureIgnoreCase))
                {
                    EmbedObjectId(fileInfo, originalPath, objectId, dmsFile, openSource);
                    return;
                }

                // Enum.Parse throws on an empty open source; the catch below logs it and fileInfo
                // is left unchanged.
                switch ((OpenSource)Enum.Parse(typeof(OpenSource), openSource))
                {
                    case OpenSource.OutlineTree:
                    case OpenSource.PdfNavigation:
                    case OpenSource.ViewVersions:
                    case OpenSource.ReviewTemplate:
                        // These four sources address a specific version, so the path gets the
                        // object id in brackets, e.g. "\\srv\a\b.pdf" with id "x1" becomes
                        // "\\srv\a\b[x1].pdf".
                        url = GetVdPath(originalPath, objectId);
                        break;
                    default:
                        url = originalPath;
                        break;
                }

                EmbedObjectId(fileInfo, url, objectId, dmsFile, openSource);

            }
            catch (Exception ex)
            {
                // Failures are only logged, so RetrieveFileInfo still reports success with
                // fileInfo partly filled.
                _log.Error($"Failed to GetFilePath with path: '{originalPath}' and ObjectId: '{objectId}'", ex);
            }
        }

        /// <summary>
        /// Transform ELNEREN Content
        /// </summary>
        /// <param name="fileInfo">File info</param>
        /// <param name="isXmlContent">Flag to check the file is XML</param>
        /// <returns>Stream</returns>
        public object TransformElnerenContent(FileCopyInfo fileInfo, out bool isXmlContent)
        {
            #region Pagination
            // Filled by ElnerenPagination through ref arguments; outside the ectd:study branch
            // they stay 0 and the link list slice is empty.
            int currentPage = fileInfo.Page;
            int startPage = 0;
            int endPage = 0;
            int startIndex = 0;
            int endIndex = 0;
            int totalPages = 0;
            List<int> pages = new List<int>();
            #endregion
            isXmlContent = false;
            // The session folder is where the cached copy, its stylesheet and images live;
            // DestinationCachedPath is relative to it.
            string transFormSessionFolder = DIContainerAccess.Instance.ResolveFunc<IServiceHelper, string>(x => x.LoginService.CommonSessionFolder);
            string destinationFilePath = Path.Combine(transFormSessionFolder, fileInfo.DestinationCachedPath);

            // Maps a cache URL to a local path under the cache location; other URLs pass through
            // unchanged.
            fileInfo.Url = ResolvedUrl(fileInfo.Url);

            // Returns null when the cached copy has not been written yet.
            if (!File.Exists(destinationFilePath))
            {
                return null;
            }

            // application can be null for an unknown key; the style-path mapping below reads its
            // Stage without a null check.
            Dossier application = _dossierManager.GetDossierEntityByKey(fileInfo.DossierKey);

            //Load ELNEREN XML
            string url = "";
            List<string> leafIds = new List<string>();
            string sequenceNumber = fileInfo.SequenceNumber;
            string fileName = string.Empty;
            string destinationPath = destinationFilePath;
            XDocument doc;
            // Each cache key is scoped by dossier key, sequence and leaf id, so different pages of
            // one leaf share cached nodes, leaf ids, XML URL and link objects.
            string cacheKey = $"DocViewManager_ElnerenPerformance_XmlDoc_{fileInfo.DossierKey}_{sequenceNumber}_{fileInfo.LeafId}";

            // Same cache region that XmlFileParse uses.
            ICacheManager cacheManager = GetCacheFactory().GetCacheManager("DocViewManager", typeof(DocViewManager).FullName);
            // load xml from local path
            doc = XDocument.Load(destinationFilePath); ;
            if (doc == null)
            {
                return null;
            }
            // Reads href from each processing instruction, e.g. <?xml-stylesheet
            // href="../util/style/s.xsl"?> gives "../util/style/s.xsl". A processing instruction
            // without a double-quoted href yields an empty string, which still counts.
            var xmlFilePaths = doc.Nodes().Where(node => node.NodeType == System.Xml.XmlNodeType.ProcessingInstruction).Select(n => Regex.Match(((XProcessingInstruction)n).Data, @"href=""(?<url>.*?)""").Groups["url"].Value);

            if (xmlFilePaths == null || xmlFilePaths.Count() == 0)
            {
                // Retried with single quotes only when the double-quote pass found no processing
                // instruction at all.
                xmlFilePaths = doc.Nodes().Where(node => node.NodeType == System.Xml.XmlNodeType.ProcessingInstruction).Select(n => Regex.Match(((XProcessingInstruction)n).Data, @"href='(?<url>.*?)'").Groups["url"].Value);
            }

            // Only ectd:study documents whose DTD system id points at the ELNEREN DTD are
            // paginated and have their links collected; other XML is transformed whole.
            if (doc.DocumentType != null && string.Equals(doc.DocumentType.Name, "ectd:study") && !string.IsNullOrEmpty(doc.DocumentType.SystemId) && doc.DocumentType.SystemId.Contains("/util/dtd/ich-elneren"))
            {
                //First get Source Style Sheet file
                xmlFilePaths = xmlFilePaths.Select(item =>
                {
                    // Stylesheet references under util/style/ are made absolute against the folder
                    // of the in-progress UNC file or the cached copy, or for other stages the
                    // source file's folder.
                    if (item.Contains("util/style/"))
                    {
                        string dtdFolder = string.Empty;
                        if (application.Stage == DossierStage.Current)
                        {
                            dtdFolder = Path.GetDirectoryName(!string.IsNullOrEmpty(fileInfo.FileUncPath) ? fileInfo.FileUncPath : destinationFilePath);
                        }
                        else
                        {
                            dtdFolder = Path.GetDirectoryName(fileInfo.SourceFilePath);
                        }
                        item = dtdFolder + "\\" + item;
                    }
                    return item;
                }).ToList();

                //Change DTD System Id
                string dtdXmlFolder = string.Empty;
                if (application != null && application.Stage == DossierStage.Current)
                {
                    dtdXmlFolder = Path.GetDirectoryName(!string.IsNullOrEmpty(fileInfo.FileUncPath) ? fileInfo.FileUncPath : destinationFilePath);
                }
                else
                {
                    dtdXmlFolder = Path.GetDirectoryName(fileInfo.SourceFilePath);
                }

                // The DTD system id is made absolute so the DTD can be found when the document is
                // read again for the transform.
                doc.DocumentType.SystemId = Path.Combine(dtdXmlFolder, doc.DocumentType.SystemId);

                // check pagination
                List<XElement> allDocContent = new List<XElement>();
                cacheKey = $"DocViewManager_ElnerenPerformance_DocContents_{fileInfo.DossierKey}_{sequenceNumber}_{fileInfo.LeafId}";
                allDocContent = cacheManager.GetData(cacheKey) as List<XElement>;
                if (allDocContent == null || allDocContent.Count == 0)
                {
                    // All doc-content nodes are cached on first load; later page requests read the
                    // cached list instead of querying the reloaded document.
                    allDocContent = doc.Descendants("doc-content").ToList();
                    cacheManager.AddOrUpdate(cacheKey, allDocContent);
                }
                List<XElement> studyDocsNodes = doc.Descendants("study-document").ToList();

                // Page size 50 and a window of at most 10 page numbers; currentPage is clamped
                // into range and written back for the response.
                ElnerenPagination(allDocContent.Count, ref currentPage, MAX_PROCESSING_ELNEREN_NODES, 10, ref startPage, ref endPage, ref startIndex, ref endIndex, ref pages, ref totalPages);

                // Take uses endIndex - startIndex, which is below 50 only on the last page.
                IEnumerable<XElement> paginationDocContents = allDocContent.Skip(startIndex).Take(endIndex - startIndex);

                if (studyDocsNodes != null && studyDocsNodes.Count() > 0)
                {
                    // All doc-content nodes are removed from the document and only the current
                    // page's nodes are added back under the first study-document, so the transform
                    // renders one page.
                    XElement root = studyDocsNodes[0];
                    //Remove from DOC
                    doc.Descendants("doc-content").Remove();

                    foreach (XElement element in paginationDocContents)
                    {
                        root.Add(element);
                    }
                }

                cacheKey = $"DocViewManager_ElnerenPerformance_LeafIds_{fileInfo.DossierKey}_{sequenceNumber}_{fileInfo.LeafId}";
                leafIds = cacheManager.GetData(cacheKey) as List<string>;
                if (leafIds == null || leafIds.Count == 0)
                {

                    leafIds = new List<string>();
                    // Leaf ids come from the part after '#' in each xlink:href, e.g.
                    // "../0003/index.xml#abc" gives "abc".
                    foreach (var xlink in allDocContent.Attributes("{http://www.w3.org/1999/xlink}href").ToList())
                    {
                        string id = xlink.Value;
                        if (!string.IsNullOrEmpty(id.Split('#')[1]))
                        {
                            leafIds.Add(id.Split('#')[1]);
                        }
                        //get actual XML file url
                        if (string.IsNullOrEmpty(url))
                        {
                            // Only the first href fixes the index XML URL: its part before '#' is
                            // combined with the DTD folder and relative segments resolved.
                            id = Path.Combine(dtdXmlFolder, xlink.Value);
                            url = Path.ResolveRelativePaths(id.Split('#')[0]).Replace("/", "\\");
                        }
                    }

                    // Both the ids and the index URL are cached together; a cache hit on the ids
                    // reads the URL from its own key.
                    cacheManager.AddOrUpdate(cacheKey, leafIds);
                    cacheKey = $"DocViewManager_ElnerenPerformance_XmlFileUrl_{fileInfo.DossierKey}_{sequenceNumber}_{fileInfo.LeafId}";
                    cacheManager.AddOrUpdate(cacheKey, url);
                }
                else
                {
                    cacheKey = $"DocViewManager_ElnerenPerformance_XmlFileUrl_{fileInfo.DossierKey}_{sequenceNumber}_{fileInfo.LeafId}";
                    url = cacheManager.GetData(cacheKey) as string;
                }
            }

            string responseContents = string.Empty;
            List<object> xmlObjects = null;
            object paginationResult = null;
            // Without a stylesheet reference the raw XML is returned and flagged as XML content.
            if (xmlFilePaths.Count() > 0)
            {
                bool isURL = false;
                string item = xmlFilePaths.First();
                // Non-hierarchy stores have no sequence folder, so "…\0003\m1\s.xsl" becomes
                // "…\m1\s.xsl".
                if (fileInfo.IsNonHeirarchy)
                {
                    var regex = new Regex(@"(?<Sequence>[0-9]{1,4})\\(?<Module>m[1-5])\\");
                    var match = regex.Match(item);
                    if (match != null && match.Success)
                    {
                        string module = match.Groups["Module"].Value;
                        item = item.Replace(match.Value ?? "", module + "\\");
                    }
                }
                // A reference starting with http is treated as remote and loaded directly by the
                // XSLT loader; any other reference is a path.
                if (item.StartsWith("http"))
                {
                    isURL = true;
                }
                else
                {
                    var dtdFolder = Path.GetDirectoryName(fileInfo.SourceFilePath);
                    item = Path.ResolveRelativePaths(item).Replace("/", "\\");
                }
                // For a document that is not an ELNEREN leaf, a relative stylesheet path is taken
                // from the folder of the source file, or for non-hierarchy stores from the folder
                // of the DMS object found by ObjectId.
                if (!isURL && !fileInfo.IsElnerenLeaf)
                {
                    //Change when in electronic.
                    var archivelinkFolder = Path.GetDirectoryName(fileInfo.SourceFilePath);

                    if (fileInfo.IsNonHeirarchy)
                    {
                        archivelinkFolder = Path.GetDirectoryName(VELTATIA.TRS.Viewer.DmsUtility.DmsAccessUtil.GetDmsObjectFromID(fileInfo.SourceFilePath, fileInfo.ObjectId, DmsCredential).FullPath);
                    }

                    item = Path.Combine(archivelinkFolder, item);
                    item = Path.ResolveRelativePaths(item).Replace("/", "\\");
                }

                try
                {
                    // Transform XML
                    ProcessImageSource(doc, fileInfo);
                    // Images are rewritten in doc just before this; the transform output is
                    // written into xDoc through its writer and read back as a string.
                    XDocument xDoc = new XDocument();
                    using (var writer = xDoc.CreateWriter())
                    {
                        XmlReaderSettings xrs = new XmlReaderSettings();
                        xrs.DtdProcessing = DtdProcessing.Parse;
                        xrs.ConformanceLevel = ConformanceLevel.Auto;
                        System.Xml.Xsl.XslCompiledTransform cTransform = new System.Xml.Xsl.XslCompiledTransform();
                        // Imports and document() read only the local copy folder of the stylesheet (see
                        // XslConverter); a remote stylesheet is refused and the document is shown as XML.
                        var resolver = new FolderXmlResolver(Path.Combine(Path.GetDirectoryName(destinationFilePath), Path.GetFileNameWithoutExtension(destinationFilePath)));
                        if (isURL)
                        {
                            // XsltSettings(true, false) allows the document() function and
                            // disables embedded script.
                            cTransform.Load(item, new XsltSettings(true, false), resolver);
                        }
                        else
                        {
                            // XslConverter returns null on failure; Load then throws and the catch
                            // returns the untransformed XML.
                            XmlDocument customElneren = XslConverter(item, fileInfo);
                            cTransform.Load(customElneren, new XsltSettings(true, false), resolver);
                        }
                        cTransform.Transform(doc.CreateReader(), null, writer, resolver);
                    } // writer.Close() happens now

                    responseContents = xDoc.ToString();

                    // Absolute http links in src and href attributes are rewritten to https; other
                    // links stay as they are.
                    responseContents = responseContents.Replace("src=\"http://", "src=\"https://");
                    responseContents = responseContents.Replace("href=\"http://", "href=\"https://");


                    // url is empty for documents that are not ectd:study, so the index lookup gets
                    // an empty path.
                    string xmlFirstFile = url.Split('#')[0];
                    cacheKey = $"DocViewManager_ElnerenPerformance_XmlObject_{fileInfo.DossierKey}_{sequenceNumber}_{fileInfo.LeafId}";
                    // The full list of link objects is cached once per leaf and sliced with the
                    // same indexes as the doc-content nodes, so the links match the rendered page.
                    xmlObjects = cacheManager.GetData(cacheKey) as List<object>;
                    if (xmlObjects == null)
                    {
                        xmlObjects = XmlFileParse(xmlFirstFile, leafIds, sequenceNumber, fileInfo, application.Stage);
                        cacheManager.AddOrUpdate(cacheKey, xmlObjects);
                    }

                    if (xmlObjects != null)
                    {
                        xmlObjects = xmlObjects.Skip(startIndex).Take(endIndex - startIndex).ToList();
                    }

                    // Page data for the pager: the clamped current page, the window bounds, the
                    // page numbers in the window and the total.
                    paginationResult = new { CurrentPage = currentPage, StartPage = startPage, EndPage = endPage, Pages = pages, TotalPages = totalPages };
                }
                catch (Exception ex)
                {
                    // Any failure while loading or running the stylesheet falls back to returning
                    // the modified XML as is.
                    _log.Error(ex);
                    // Return doc without transform
                    isXmlContent = true;
                    responseContents = doc.ToString();
                }
            }
            else
            {
                isXmlContent = true;
                responseContents = doc.ToString();
            }
            // The caller receives an anonymous object; StrConents holds HTML or XML depending on
            // isXmlContent, and XmlObjects and PaginationInfo are null when no transform ran.
            return new { StrConents = responseContents, XmlObjects = xmlObjects, PaginationInfo = paginationResult };
        }

        /// <summary>
        /// Processing Image Source
        /// </summary>
        /// <param name="xmlDoc"></param>

        private void ProcessImageSource(XDocument xmlDoc, FileCopyInfo fileInfo)
        {

            // Namespaces are registered on the document before any XPath lookups below.
            Util.InitializeNamespace(xmlDoc);

            // Media type rules come from xml-media-types.xml under the template base path; when it
            // is missing or has no root, images are left untouched.
            var elnerenMediaTypesFilePath = Path.Combine(TemplatePath.BasePath, @"Configuration\xml-media-types.xml");
            if (!File.Exists(elnerenMediaTypesFilePath))
            {
                return;
            }
            XDocument elnerenMediaTypes = XDocument.Load(elnerenMediaTypesFilePath);

            if (elnerenMediaTypes?.Root == null)
            {
                return;
            }

            var elnerenMediaTypeElements = elnerenMediaTypes.Root.Elements("MediaType");
            if (elnerenMediaTypeElements == null)
            {
                return;
            }

            // Rules are tried in file order and only the first rule whose sourcepath selects any
            // node is applied.
            foreach (XElement elnerenMediaTypeElement in elnerenMediaTypeElements)
            {
                string sourcepath = Util.GetAttributeValueInXmlNode(elnerenMediaTypeElement, "sourcepath");
                if (!string.IsNullOrEmpty(sourcepath))
                {
                    string attributeName = Util.GetAttributeValueInXmlNode(elnerenMediaTypeElement, "attribute");
                    // The rule's sourcepath is used as a descendant XPath, so "/figure/img"
                    // becomes "//figure/img".
                    var imageSourceElements = Util.GetXmlNodes(xmlDoc.Root, "//" + sourcepath.TrimStart('/'));

                    if (imageSourceElements != null && imageSourceElements.Count() > 0)
                    {
                        UpdateImageSource(imageSourceElements, attributeName, fileInfo);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Updates image sources of the document
        /// </summary>
        /// <param name="imageSourceElements">Image source elements</param>
        /// <param name="attributeName">Attribute name</param>
        private void UpdateImageSource(IEnumerable<XElement> imageSourceElements, string attributeName, FileCopyInfo fileInfo)
        {
            // Relative image paths resolve against the source file's folder, or for non-hierarchy
            // stores against the folder of the DMS object found by ObjectId.
            var directoryName = Path.GetDirectoryName(fileInfo.SourceFilePath);
            if (fileInfo.IsNonHeirarchy)
            {
                directoryName = Path.GetDirectoryName(VELTATIA.TRS.Viewer.DmsUtility.DmsAccessUtil.GetDmsObjectFromID(fileInfo.SourceFilePath, fileInfo.ObjectId, DmsCredential).FullPath);
            }
            foreach (XElement imageSourceElement in imageSourceElements)
            {
                // The image reference is the element text unless the rule names an attribute.
                string sourceAttrValue = imageSourceElement.Value;
                if (!string.IsNullOrEmpty(attributeName))
                {
                    sourceAttrValue = Util.GetAttributeValueInXmlNode(imageSourceElement, attributeName);
                }
                // Absolute http links and inline data URIs are left as they are.
                if (!string.IsNullOrEmpty(sourceAttrValue) && !sourceAttrValue.StartsWith("http") && !sourceAttrValue.StartsWith("data:image"))
                {
                    // The reference is lowercased before combining, so "Fig1.PNG" is fetched as
                    // "fig1.png".
                    var filePath = Path.Combine(directoryName, sourceAttrValue.ToLower());
                    filePath = Path.ResolveRelativePaths(filePath).Replace("/", "\\");
                    string transFormSessionFolder = DIContainerAccess.Instance.ResolveFunc<IServiceHelper, string>(x => x.LoginService.CommonSessionFolder);
                    string newFilePath = Path.Combine(transFormSessionFolder, fileInfo.DestinationCachedPath);
                    // Images go into a folder named after the cached file without extension, e.g.
                    // "abc\doc.xml" gives folder "abc\doc"; XslConverter puts the stylesheet there
                    // too.
                    newFilePath = Path.Combine(Path.GetDirectoryName(newFilePath), Path.GetFileNameWithoutExtension(newFilePath));
                    var newImageFilePath = Path.Combine(newFilePath, Path.GetFileName(filePath));
                    if (DownloadImageToLocal(newImageFilePath, filePath, fileInfo))
                    {
                        if (!string.IsNullOrEmpty(attributeName))
                        {
                            // The reference becomes a script call naming that folder and file,
                            // e.g. "getImageStream('doc\fig1.png')"; it is changed only when the
                            // download call did not fail.
                            imageSourceElement.SetAttributeValue(attributeName, $"getImageStream('{Path.GetFileNameWithoutExtension(newFilePath)}\\{Path.GetFileName(filePath)}')");
                        }
                        else
                        {
                            imageSourceElement.SetValue($"getImageStream('{Path.GetFileNameWithoutExtension(newFilePath)}\\{Path.GetFileName(filePath)}')");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Downloads Image To Local
        /// </summary>
        /// <param name="localFilePath">Local file path</param>
        /// <param name="url">URL</param>
        private bool DownloadImageToLocal(string localFilePath, string url, FileCopyInfo fileInfo)
        {
            // Returns true when the file already exists or when the save call completes, without
            // checking the result; false only when an exception is thrown.
            try
            {
                if (File.Exists(localFilePath))
                {
                    return true;
                }
                string serverPath = Path.GetDirectoryName(localFilePath);
                if (!Directory.Exists(serverPath))
                {
                    Directory.CreateDirectory(serverPath);
                }

                VELTATIA.TRS.Viewer.DmsUtility.DmsAccessUtil.SaveDmsFileToLocal(localFilePath, url, string.Empty, DmsCredential);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Copy XSL Converter from Server to Client
        /// </summary>
        /// <param name="xlsPath">Local style sheet path</param>
        /// <param name="url">Source style sheet path</param>
        /// <param name="isElnerenLeaf">Flag to check the leaf is ELNEREN</param>
        private void ProcessCopyXLS(string xlsPath, string url, bool isElnerenLeaf)
        {
            // An existing local stylesheet is reused. Otherwise it is downloaded from url; when
            // the download leaves no file and the leaf is ELNEREN, the bundled stylesheet is
            // copied. Any exception copies the bundled one with overwrite.
            if (File.Exists(xlsPath))
            {
                return;
            }
            try
            {
                VELTATIA.TRS.Viewer.DmsUtility.DmsAccessUtil.SaveDmsFileToLocal(xlsPath, url, string.Empty, DmsCredential);

                if (!File.Exists(xlsPath) & isElnerenLeaf)
                {
                    File.Copy(VELTATIA.TRS.Viewer.Configuration.TemplatePath.EctdConfigsPath + @"\ELNEREN\ich-elneren-stylesheet-2-2a.xsl.xsl", xlsPath);
                }
            }
            catch (Exception)
            {
                File.Copy(VELTATIA.TRS.Viewer.Configuration.TemplatePath.EctdConfigsPath + @"\ELNEREN\ich-elneren-stylesheet-2-2a.xsl.xsl", xlsPath, true);
            }
        }

        /// <summary>
        /// Places valid-values.xml next to the local stylesheet. An existing file is reused;
        /// otherwise it is downloaded, with the bundled copy used when nothing arrives.
        /// </summary>
        private void ProccessCopyValidValue(string xlsPath, string validValue)
        {
            var digestValuePath = Path.GetDirectoryName(xlsPath) + "\\" + VALID_VALUE_FILE_NAME;
            if (File.Exists(digestValuePath))
            {
                return;
            }
            try
            {
                VELTATIA.TRS.Viewer.DmsUtility.DmsAccessUtil.SaveDmsFileToLocal(digestValuePath, validValue, string.Empty, DmsCredential);
                if (!File.Exists(digestValuePath))
                {
                    File.Copy(VELTATIA.TRS.Viewer.Configuration.TemplatePath.EctdConfigsPath + @"\ELNEREN\" + VALID_VALUE_FILE_NAME, digestValuePath);
                }
                // Parsing the file makes a download that is not well-formed XML throw, and the
                // catch then overwrites it with the bundled copy.
                XDocument xml = XDocument.Load(digestValuePath);
            }
            catch (Exception)
            {
                File.Copy(VELTATIA.TRS.Viewer.Configuration.TemplatePath.EctdConfigsPath + @"\ELNEREN\" + VALID_VALUE_FILE_NAME, digestValuePath, true);
            }
        }
        /// <summary>
        /// Converts the XLS file with system custom file
        /// </summary>
        /// <param name="url">File URL</param>
        /// <param name="fileInfo">File info</param>
        /// <returns>XML document</returns>
        private XmlDocument XslConverter(string url, FileCopyInfo fileInfo)
        {
            try
            {
                // Builds the same per-document folder that UpdateImageSource uses and places the
                // stylesheet copy in it under its original file name.
                string transFormSessionFolder = DIContainerAccess.Instance.ResolveFunc<IServiceHelper, string>(x => x.LoginService.CommonSessionFolder);
                string localFilePath = Path.Combine(transFormSessionFolder, fileInfo.DestinationCachedPath);
                var newFilePath = Path.Combine(Path.GetDirectoryName(localFilePath), Path.GetFileNameWithoutExtension(localFilePath));
                //Need to copy image source
                if (!Directory.Exists(newFilePath))
                {
                    Directory.CreateDirectory(newFilePath);
                }
                string xlsPath = Path.Combine(newFilePath, Path.GetFileName(url));
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, DTDs and external entities referenced by the stylesheet are
                // not fetched while it is loaded.
                xmlDoc.XmlResolver = null;
                // Copy valid-values to the same image folder
                string validValue = Path.GetDirectoryName(url) + "\\" + VALID_VALUE_FILE_NAME;
                // The stylesheet is copied first, and valid-values only for ELNEREN leaves, into
                // the same folder.
                ProcessCopyXLS(xlsPath, url, fileInfo.IsElnerenLeaf);
                if (fileInfo.IsElnerenLeaf)
                {
                    ProccessCopyValidValue(xlsPath, validValue);
                }

                xmlDoc.Load(System.IO.Path.GetFullPath(xlsPath));
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                nsmgr.AddNamespace("xsl", "http://www.w3.org/1999/XSL/Transform");
                // Only the first template matching doc-content is rewritten; a stylesheet without
                // one is returned unchanged.
                XmlNodeList templateNodes = xmlDoc.SelectNodes("//xsl:template[@match=\"doc-content\"]", nsmgr);
                if (templateNodes != null && templateNodes.Count > 0)
                {
                    XmlNode rootNode = templateNodes.Item(0);
                    // Children are walked backwards because some are removed during the loop.
                    for (int i = rootNode.ChildNodes.Count - 1; i >= 0; i--)
                    {
                        XmlNode node = rootNode.ChildNodes[i];
                        // Variable declarations are dropped from the template, so the cells
                        // rewritten below no longer depend on them.
                        if (node.LocalName.Contains("variable"))
                        {
                            rootNode.RemoveChild(node);
                        }
                        else if (node.LocalName.Contains("tr"))
                        {
                            // In a row, a cell whose first child has name="a" is emptied and given
                            // placeholder text "{{doc-ref}}". A cell whose first child selects
                            // $doc-title gets "{{doc-title}}" in place of that child.
                            XmlNodeList thNodes = node.ChildNodes;
                            if (thNodes != null && thNodes.Count > 0)
                            {
                                for (int j = thNodes.Count - 1; j >= 0; j--)
                                {
                                    XmlNode thNode = thNodes[j];
                                    if (thNode.ChildNodes != null && thNode.ChildNodes.Count > 0 && thNode.FirstChild.Attributes != null && thNode.FirstChild.Attributes.Count > 0)
                                    {
                                        XmlNode attr = thNode.FirstChild.Attributes.GetNamedItem("name");
                                        if (attr != null && !string.IsNullOrEmpty(attr.Value) && attr.Value.Equals("a"))
                                        {
                                            thNode.FirstChild.RemoveAll();
                                            XmlAttribute newAttr = xmlDoc.CreateAttribute("name");
                                            newAttr.Value = "a";
                                            thNode.FirstChild.Attributes.Append(newAttr);
                                            thNode.FirstChild.InnerText = "{{doc-ref}}";
                                        }
                                        XmlNode select = thNode.FirstChild.Attributes.GetNamedItem("select");
                                        if (select != null && !string.IsNullOrEmpty(select.Value) && select.Value.Equals("$doc-title"))
                                        {
                                            var docRef = thNode.FirstChild;
                                            thNode.RemoveChild(docRef);
                                            thNode.InnerText = "{{doc-title}}";
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The rewritten stylesheet is returned in memory; the local file itself is not
                // changed.
                return xmlDoc;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                // null makes the caller's Load throw, which leads to the raw XML fallback.
                return null;
            }
        }

        /// <summary>
        /// XML file parse
        /// </summary>
        /// <param name="url">XML file path</param>
        /// <param name="leafIds">Leaf ids</param>
        /// <returns>List of objects</returns>
        private List<object> XmlFileParse(string url, List<string> leafIds, string sequenceNumber, FileCopyInfo fileInfo, DossierStage dossierStage)
        {
            // Returns one link object per leaf id, pairing it with the title and href found in the
            // index XML at url. Returns null when the index cannot be read, when no sequence can
            // be found or on any exception.
            try
            {
                XDocument xDoc;
                // The parsed index is cached per dossier, request sequence and leaf, so later
                // pages skip the DMS read.
                string cacheKey = $"DocViewManager_ElnerenPerformance_XmlDocumentIndex_{fileInfo.DossierKey}_{fileInfo.SequenceNumber}_{fileInfo.LeafId}";
                ICacheManager cacheManager = GetCacheFactory().GetCacheManager("DocViewManager", typeof(DocViewManager).FullName);
                xDoc = cacheManager.GetData(cacheKey) as XDocument;
                if (xDoc == null)
                {
                    DmsCredential linkCredential = DmsCredential;
                    string indexObjectId = "";
                    // For non-hierarchy stores the index is read by its DMS object id, found from
                    // the sequence in the path, e.g. "…\0003\index.xml" gives sequence "0003".
                    if (fileInfo.IsNonHeirarchy)
                    {
                        var regex = new Regex(@"(?<Sequence>[0-9]{1,4})\\index.xml");
                        var match = regex.Match(url);
                        if (match != null && match.Success)
                        {
                            string sequence = match.Groups["Sequence"].Value;
                            var app = _dossierManager.GetDBEctdApplication(fileInfo.DossierKey, new string[] { sequence }, false);
                            if (app != null && app.Submissions.ContainsKey(sequence))
                            {
                                var submission = app.Submissions[sequence];
                                if (submission != null && !string.IsNullOrEmpty(submission.IndexObjectId))
                                {
                                    indexObjectId = submission.IndexObjectId;
                                }
                            }
                        }
                    }
                    xDoc = VELTATIA.TRS.Viewer.DmsUtility.DmsAccessUtil.GetDmsFileContentInXml(url, linkCredential, indexObjectId);
                    if (xDoc == null)
                    {
                        return null;
                    }
                    cacheManager.AddOrUpdate(cacheKey, xDoc);
                }

                List<object> cSet = new List<object>();
                string cacheUrl = CacheConfiguration.Instance.GetCacheUrl();
                string cacheLocation = CacheConfiguration.Instance.GetCacheLocation();
                // Leaf elements are matched by local name "leaf" at any depth, without a
                // namespace.
                var leafs = xDoc.Root.Descendants(LEAF);
                if (leafs == null)
                {
                    return null;
                }

                // An empty id list returns an empty list, not null.
                if (leafIds.Count > 0)
                {
                    foreach (var leafId in leafIds)
                    {
                        string documentTitle = string.Empty;
                        string fileUrl = "";
                        string finalPath = "";
                        string directory = Path.GetDirectoryName(url);
                        string module = string.Empty;
                        // When the sequence is missing or absent from the URL it is taken from a
                        // four-digit folder before index.xml, e.g. "\AppA\0003\index.xml" gives
                        // "0003"; without one the method returns null.
                        if (string.IsNullOrEmpty(sequenceNumber) || !url.Contains(sequenceNumber))
                        {
                            var regex = new Regex(@"\\(?<AppName>[\S]+)\\(?<Sequence>[0-9]{4})\\index.xml");
                            var match = regex.Match(url);
                            string sequence = match != null && match.Success ? match.Groups["Sequence"].Value.TrimStart('/') : string.Empty;
                            if (!string.IsNullOrEmpty(sequence) || sequence == "")
                            {
                                sequenceNumber = sequence;
                            }
                            if (string.IsNullOrEmpty(sequenceNumber))
                            {
                                return null;
                            }
                        }

                        directory = Path.GetDirectoryName(url) + "\\";
                        // A leaf matches when any attribute with local name ID equals the id; ids
                        // with no match still yield an entry with empty title and paths.
                        var leaf = leafs.FirstOrDefault(n => n.Attributes().Any(lc => lc.Name.LocalName == "ID" && lc.Value == leafId));
                        if (leaf != null)
                        {
                            var title = leaf.Element("title");
                            if (title != null)
                            {
                                documentTitle = title.Value;
                            }

                            fileUrl = Util.GetAttributeValueInXmlNode(leaf, XLINK_HREF);

                        }
                        if (!string.IsNullOrEmpty(fileUrl))
                        {
                            if (!string.IsNullOrEmpty(sequenceNumber))
                            {
                                // The href is appended to the index folder, e.g. folder
                                // "\\srv\AppA\0003\" and href "m1/x.pdf" give
                                // "\\srv\AppA\0003\m1/x.pdf", normalised below.
                                finalPath = directory + fileUrl;
                            }
                            else
                            {
                                string seqWithoutAppName = string.Empty;
                                var seqTemp = fileUrl.Trim('/').Split('/').ToList();
                                if (seqTemp != null && seqTemp.Count > 1)
                                {
                                    seqWithoutAppName = seqTemp[seqTemp.Count - 1];
                                }
                                finalPath = Path.Combine(directory, seqWithoutAppName);
                            }

                        }
                        // Each entry carries its leaf id and the PdfNavigation open source, and
                        // FilePath uses forward slashes.
                        cSet.Add(new
                        {
                            DocumentTitle = documentTitle,
                            FilePath = Path.ResolveRelativePaths(finalPath).Replace("\\", "/"),
                            FileUrl = directory,
                            XlinkHref = fileUrl,
                            LeafId = leafId,
                            OpenSource = OpenSource.PdfNavigation.ToString(),
                            Sequence = sequenceNumber,
                        });
                    }
                }

                return cSet;
            }
            catch (Exception ex)
            {
                // Any exception yields null, which TransformElnerenContent caches as a miss and
                // returns as no links.
                return null;

            }
        }


        /// <summary>
        /// ELNEREN Pagination
        /// </summary>
        /// <param name="totalItems">Total Items</param>
        /// <param name="currentPage">Current Page</param>
        /// <param name="pageSize">Page Size</param>
        /// <param name="maxPages">Max number of pages</param>
        /// <param name="startPage">Start Page</param>
        /// <param name="endPage">End Page</param>
        /// <param name="startIndex">Start Index</param>
        /// <param name="endIndex">End Index</param>
        /// <param name="pages">Pages</param>
        /// <param name="totalPages">Total Pages</param>
        public void ElnerenPagination(int totalItems, ref int currentPage, int pageSize, int maxPages, ref int startPage, ref int endPage, ref int startIndex, ref int endIndex, ref List<int> pages, ref int totalPages)
        {
            // calculate total pages
            totalPages = (int)Math.Ceiling((decimal)totalItems / (decimal)pageSize);
            // ensure current page isn't out of range
            if (currentPage < 1)
            {
                // A current page below 1 becomes 1 and one past the last becomes the last page.
                currentPage = 1;
            }
            else if (currentPage > totalPages)
            {
                currentPage = totalPages;
            }

            // Example: 523 items, page size 50 and 10 pages give 11 total pages, more than 10, so
            // a window is computed. With 0 items totalPages is 0, currentPage becomes 0,
            // startIndex -50, endIndex 0 and pages is empty.
            if (totalPages <= maxPages)
            {
                // total pages less than max so show all pages
                startPage = 1;
                endPage = totalPages;
            }
            else
            {
                // total pages more than max so calculate start and end pages
                var maxPagesBeforeCurrentPage = (int)Math.Floor((decimal)maxPages / (decimal)2);
                // With 10 pages the window holds 5 pages before the current page and 4 after.
                var maxPagesAfterCurrentPage = (int)Math.Ceiling((decimal)maxPages / (decimal)2) - 1;
                if (currentPage <= maxPagesBeforeCurrentPage)
                {
                    // current page near the start
                    startPage = 1;
                    endPage = maxPages;
                }
                else if (currentPage + maxPagesAfterCurrentPage >= totalPages)
                {
                    // current page near the end
                    startPage = totalPages - maxPages + 1;
                    // Example: page 7 of 11 satisfies 7 + 4 >= 11, so the window is pages 2 to 11;
                    // page 3 would give 1 to 10 and page 6 of 20 gives 1 to 10 through the middle
                    // case.
                    endPage = totalPages;
                }
                else
                {
                    // current page somewhere in the middle
                    startPage = currentPage - maxPagesBeforeCurrentPage;
                    endPage = currentPage + maxPagesAfterCurrentPage;
                }
            }

            // calculate start and end item indexes
            startIndex = (currentPage - 1) * pageSize;
            // Page 7 of 523 items gives startIndex 300 and endIndex 350; page 11 gives 500 and
            // 523.
            endIndex = Math.Min(startIndex + pageSize, totalItems);

            // create an array of pages to ng-repeat in the pager control
            pages = Enumerable.Range(startPage, endPage + 1 - startPage).ToList();

        }

        /// <summary>
        /// Resolved URL
        /// </summary>
        /// <param name="path">URL</param>
        /// <returns>Resolved URL</returns>
        public string ResolvedUrl(string path)
        {
            // Maps a cache URL to a file under the cache location, dropping the query. Example
            // with cache URL part P and location L: "…/P/FileSys/x/a.pdf?v=1" becomes
            // "L\FileSys\x\a.pdf". URLs not from the cache, not containing P, or an empty location
            // pass through unchanged.
            if (VELTATIA.TRS.Viewer.Configuration.CacheConfiguration.Instance.IsFromCacheUrl(path))
            {
                string originalFile = path;
                string vdPath = VELTATIA.TRS.Viewer.Configuration.CacheConfiguration.Instance.GetCacheUrlTrimStart();
                string cacheLocation = VELTATIA.TRS.Viewer.Configuration.CacheConfiguration.Instance.GetCacheLocation();

                if (!originalFile.ToLower().Contains(vdPath.ToLower()) || cacheLocation.Length == 0)
                {
                    path = originalFile;
                }
                else
                {
                    string url = originalFile;
                    var index = url.IndexOf('?');
                    if (index > 0)
                    {
                        url = url.Substring(0, (url.IndexOf('?')));
                    }
                    // The +1 also skips the separator after the cache URL part.
                    string resolvedUrl = url.Substring((url.ToLower().IndexOf(vdPath.ToLower()) + vdPath.Length + 1));
                    resolvedUrl = Path.Combine(cacheLocation, resolvedUrl);
                    resolvedUrl = resolvedUrl.Replace("/", "\\");
                    path = resolvedUrl;
                }
            }
            return path;
        }

        /// <summary>
        /// Get VD Path
        /// </summary>
        /// <param name="url">Path</param>
        /// <param name="objectId">Object Id</param>
        /// <returns>Path</returns>
        private string GetVdPath(string url, string objectId)
        {
            // Adds the URL-encoded object id in brackets before the extension and drops any query:
            // "\\srv\a\b.pdf?x=1" with id "x1" gives "\\srv\a\b[x1].pdf". Returns empty on any
            // error.
            try
            {
                string modifiedurl = url.Contains('?') ? url.Split('?')[0] : url;
                var modifiedurlFileName = Path.GetFileNameWithoutExtension(modifiedurl);
                var extension = Path.GetExtension(modifiedurl);
                var directory = Path.GetDirectoryName(modifiedurl);
                string filePath = "{0}\\{1}[{2}]{3}";
                return string.Format(filePath, directory, modifiedurlFileName, HttpUtility.UrlEncode(objectId), extension);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to GetVdPath", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Embed object Id to the file info (version and if need to change the url)
        /// </summary>
        /// <param name="fileInfo">file info</param>
        /// <param name="url">url</param>
        /// <param name="objectId">object id</param>
        /// <param name="dmsFile">DMS file</param>
        /// <param name="openSource">open source</param>
        private void EmbedObjectId(FileCopyInfo fileInfo, string url, string objectId, DmsFile dmsFile, string openSource)
        {
            // Writes the final url, open source, driver, object id, initial id and source path
            // onto fileInfo. Nothing changes when url is empty.
            if (!string.IsNullOrEmpty(url))
            {
                url = url.Contains("?") ? url.Split('?')[0] : url;
                string dmsDriver = dmsFile.Driver;

                //For SharePoint2013, need to encode objectId
                if (dmsDriver.Equals("SharePoint2013", StringComparison.InvariantCultureIgnoreCase))
                {
                    // For this driver the object id is URL-encoded before it is stored.
                    objectId = HttpUtility.UrlEncode(objectId);
                }

                // For tortenex vault, need to transform url
                if (dmsDriver.Equals(TORTENEX_VAULT, StringComparison.InvariantCultureIgnoreCase) && url.Contains(":"))
                {
                    // Vault paths with ':' have each one replaced by '-'.
                    url = url.Replace(':', '-');
                }

                // For Tortenex
                if (openSource == OpenSource.Correspondence.ToString() && fileInfo.IsNonHeirarchy)
                {
                        // Correspondence documents in non-hierarchy stores get an extension chosen
                        // by FullPathContentType2Extension from the request's extension.
                        url = VELTATIA.TRS.Viewer.DmsUtility.TortenexUtil.FullPathContentType2Extension(fileInfo.extension, url);
                }

                if (dmsDriver.Equals("Cara", StringComparison.InvariantCultureIgnoreCase) && Path.GetExtension(url) == "")
                {
                    // For this driver a URL without extension gets the file's ContentType appended
                    // after a dot.
                    url += "."+dmsFile.ContentType;
                }

                fileInfo.Url = url;
                fileInfo.OpenSource = openSource;
                fileInfo.DriverType = dmsDriver;
                fileInfo.ObjectId = objectId;
                fileInfo.DmsInitialID = dmsFile.InitialID;
                fileInfo.SourceFilePath = dmsFile.FullPath;
            }
        }

        /// <summary>
        /// Gets document Path
        /// </summary>
        /// <param name="docUrl">Document URL</param>
        /// <param name="openSource">Open source</param>
        /// <param name="currentApp">Current eCTD application</param>
        /// <param name="objectId">Object Id</param>
        /// <returns>DmsFile object</returns>
        public DmsFile GetDmsFile(string docUrl, string openSource, EctdApplication currentApp, string objectId = "")
        {
            // Looks up the DMS file for a URL: by object id when one is given, otherwise by full
            // path. A file that is missing or has no readable content throws "NotMapping|path"; an
            // error whose message contains FileNotFound throws "FileNotFound|path".
            DmsFile result = null;
            string sourceFile = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(docUrl)) return result;

                string queryStringPart = docUrl.Split('?')[0];

                // Cache URLs are turned into store paths with version suffixes removed; for PDF
                // navigation an empty result falls back to the URL with backslashes.
                sourceFile = GetSourceFilePath(queryStringPart);

                // Enum.Parse throws for an empty or unknown open source; that is caught below and
                // ends as NotMapping.
                var source = (OpenSource)Enum.Parse(typeof(OpenSource), openSource);
                if (string.IsNullOrEmpty(sourceFile) && source == OpenSource.PdfNavigation)
                {
                    sourceFile = queryStringPart.Replace("/", "\\");
                }

                if (source == OpenSource.PdfNavigation)
                {
                    result = GetDmsFileForPdfNavigation(sourceFile, currentApp, objectId);
                }
                else if (string.IsNullOrEmpty(objectId))
                {
                    result = VELTATIA.TRS.Viewer.DmsUtility.DmsAccessUtil.GetFileFromFullPath(sourceFile, DmsCredential);
                }
                else
                {
                    IDmsObject selected = VELTATIA.TRS.Viewer.DmsUtility.DmsAccessUtil.GetDmsObjectFromID(sourceFile, objectId, DmsCredential);
                    if (selected != null && selected is DmsFile)
                    {
                        result = selected as DmsFile;
                    }
                }
            }
            catch (Exception ex)
            {
                // Other errors are logged and swallowed, leaving result null so the check below
                // throws NotMapping.
                _log.Error("Failed to get DMS file", ex);
                if (ex.Message.IndexOf("FileNotFound") >= 0)
                {
                    throw new Exception(string.Format("FileNotFound|" + sourceFile));
                }
            }

            // A file that exists but reports no content access is also reported as NotMapping.
            if (result == null || !result.CanAccessContent)
            {
                throw new Exception(string.Format("NotMapping|" + sourceFile));
            }

            return result;
        }

        /// <summary>
        /// Gets DMS file for PDF Navigation
        /// </summary>
        /// <param name="documentPath">Document source path</param>
        /// <param name="currentApp">Current eCTD application</param>
        /// <param name="objectId">Object Id</param>
        /// <returns>DmsFile object</returns>
        private DmsFile GetDmsFileForPdfNavigation(string documentPath, EctdApplication currentApp, string objectId = "")
        {
            // Returns the file at the path when no object id is given, else the object with that
            // id only if it is a file; a folder or missing object gives null.
            DmsFile result = null;

            if (string.IsNullOrEmpty(objectId))
            {
                return VELTATIA.TRS.Viewer.DmsUtility.DmsAccessUtil.GetFileFromFullPath(documentPath, DmsCredential); ;
            }

            dynamic selected = VELTATIA.TRS.Viewer.DmsUtility.DmsAccessUtil.GetDmsObjectFromID(documentPath, objectId, DmsCredential);
            if (selected != null && selected is DmsFile)
            {
                return selected as DmsFile;
            }

            return result;
        }

        /// <summary>
        /// Asks the eCTD dossier service for the submissions the current user may access; errors
        /// are logged and rethrown.
        /// </summary>
        private IEnumerable<Submission> GetGrantedAccessSubmissions(long dossierId)
        {
            try
            {
                return DIContainerAccess.Instance.ResolveFunc<IEctdDossierService, List<Submission>>(e => e.GetGrantedAccessSubmissions(dossierId, CurrentUser));
            }

            catch (Exception ex)
            {
                _log.Error("Failed to GetGrantedAccessSubmissions", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Gets VD Path
        /// </summary>
        /// <param name="docUrl">Document URL</param>
        /// <returns>VD Path</returns>
        public string GetSourceFilePath(string docUrl)
        {
            // Turns a document URL into a store path. Non-cache URLs go through
            // PathUtil.GetUncPath; for cache URLs the part after the cache URL is kept without
            // query and a trailing "[ver-x.y]" is removed from the file name, then GetUncPath of
            // this class runs. Returns empty on error.
            try
            {
                if (!VELTATIA.TRS.Viewer.Configuration.CacheConfiguration.Instance.IsFromCacheUrl(docUrl))
                {
                    return PathUtil.GetUncPath(docUrl);
                }

                var cacheUrl = VELTATIA.TRS.Viewer.Configuration.CacheConfiguration.Instance.GetCacheUrlTrimStart();

                var vdPathPosition = docUrl.ToLower().IndexOf(cacheUrl.ToLower());
                if (vdPathPosition < 0)
                {
                    // A cache URL that does not contain the cache part only has its slashes
                    // changed.
                    return docUrl.Replace("/", "\\");
                }

                vdPathPosition = vdPathPosition + cacheUrl.Length + 1;
                var resolvedUrl = docUrl.Substring((vdPathPosition));
                resolvedUrl = (resolvedUrl.Contains('?')) ? resolvedUrl.Split('?')[0] : resolvedUrl;

                var fileName = Path.GetFileNameWithoutExtension(resolvedUrl);
                // Matches a version tag such as "[ver-1.2]" at the end of the file name;
                // "report[ver-1.2]" becomes "report".
                string pattern = "(\\[ver-((0|[1-9][0-9]*)(\\.\\d+)+)\\])$";

                Match match = Regex.Match(fileName, pattern);
                string versionNumber = string.Empty;
                // Index > 0 is used as the test, so a tag at position 0 of the name is not
                // removed.
                if (match.Index > 0)
                {
                    versionNumber = match.Value;
                    resolvedUrl = resolvedUrl.Replace(versionNumber, "");
                }
                return GetUncPath(resolvedUrl);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to GetSourceFilePath", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets VD Path without "\" at the first
        /// </summary>
        /// <param name="vdPath">Document URL</param>
        /// <returns>VD Path</returns>
        public string GetUncPath(string vdPath)
        {


            // Maps a "FileSys\" prefix to a UNC start and drops any query:
            // "FileSys/srv/share/x.pdf?v=1" gives "\\srv\share\x.pdf"; other paths only get their
            // slashes changed.
            var fileSysVolumeFolder = @"FileSys\";

            var uncStart = @"\\";

            string newVdPath = vdPath.Replace("/", "\\");

            if (newVdPath.ToLower().StartsWith(fileSysVolumeFolder.ToLower()))
            {
                newVdPath = uncStart + newVdPath.Substring(fileSysVolumeFolder.Length);
            }

            var index = newVdPath.IndexOf('?');

            if (index > 0)
                newVdPath = newVdPath.Substring(0, index);

            return newVdPath;
        }

        /// <summary>
        /// Returns whether the DMS reports the volume of the path as reachable with the user's
        /// credential; errors are logged and count as not reachable.
        /// </summary>
        private bool CanAccessVolume(string docURl)
        {
            bool result = false;
            try
            {
                result = VELTATIA.TRS.Viewer.DmsUtility.DmsAccessUtil.CanAccessVolume(DmsCredential, docURl);
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to check volume accessible from docURl: {docURl}.", ex);
            }

            return result;
        }

        /// <summary>
        /// Gets Object Id
        /// </summary>
        /// <param name="openSource">Open source</param>
        /// <param name="objectIdQuery">Object Id query</param>
        /// <returns>Object Id</returns>
        private string GetObjectId(string openSource, string objectIdQuery)
        {
            // Reads the object id from "r_object_id=…", decoding it twice and turning '/' into
            // '\', e.g. "r_object_id=a%2Fb" gives "a\b". PDF navigation always gets empty. Errors,
            // such as an unparsable open source, also give empty.
            string objectId = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(objectIdQuery))
                {
                    if ((OpenSource)Enum.Parse(typeof(OpenSource), openSource) == OpenSource.PdfNavigation)
                    {
                        objectId = string.Empty;
                    }
                    else
                    {
                        objectId = Uri.UnescapeDataString(HttpUtility.UrlDecode(objectIdQuery.Substring(("r_object_id").Length + 1))).Replace('/', '\\');
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to get ObjectId base on the source where the document is opened. Open source: {openSource}", ex);
            }
            return objectId;
        }

        /// <summary>
        /// Check privilege
        /// </summary>
        /// <param name="documentPath">Document path</param>
        /// <param name="dossierKey">Dossier key</param>
        /// <param name="stringLocalizer">String localizer</param>
        /// <returns>True or Flase</returns>
        public bool HasPrivilege(string documentPath, long dossierKey, Dictionary<string, string> stringLocalizer)
        {
            // Dispatches on dossier type: the eCTD checks return true or throw, Non-eCTD returns
            // true or false, and any other type or an unknown dossier returns false.
            bool result = false;
            Dossier currentDossier = _dossierManager.GetDossierEntityByKey(dossierKey);

            if (currentDossier != null)
            {
                switch (currentDossier.DossierType)
                {
                    case "eCTD":
                    case "eCTD4":
                    case "EAEU":
                        result = HasEctdDossierPrivilege(documentPath, currentDossier, stringLocalizer);
                        break;
                    case "Non-eCTD":
                        result = HasNonEctdDossierPrivilege(documentPath, currentDossier);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Check privilege for non-eCTD Dossier 
        /// </summary>
        /// <param name="documentPath">Document Path</param>        
        /// <param name="currentDossier">Current Dossier</param>
        /// <returns></returns>
        private bool HasNonEctdDossierPrivilege(string documentPath, Dossier currentDossier)
        {
            // Allows the document when it belongs to this dossier, or to another dossier in the
            // same repository on which the current user has a granted right. Any error, such as no
            // dossier found for the path, is logged and denies.
            bool result = false;
            try
            {
                // The path is decoded and cut at '?' before it is mapped to a store path and to
                // its owning dossier.
                documentPath = HttpUtility.UrlDecode(documentPath.Split('?')[0]);
                documentPath = GetSourceFilePath(documentPath);
                Dossier dossier = DIContainerAccess.Instance.ResolveFunc<IDossierService, Dossier>(e => e.GetDossierByDocumentPath(documentPath));
                var searchDossier = _dossierManager.GetDossierEntiyByName(currentDossier.Repository, dossier.Name);
                if (searchDossier != null)
                {
                    if (currentDossier.DossierKey == searchDossier.DossierKey)
                    {
                        return true;
                    }

                    if (CurrentUser != null)
                    {
                        // Rights are checked against the user's granted dossier repositories with
                        // the found dossier as the object.
                        var grantedListDossierRepositories = GrantedBusiness.GetUserGrantedAccess(CurrentUser.ID, (long)VELTATIA.TRS.Viewer.Entity.ObjectType.DossierRepository);
                        if (GrantedBusiness.HasAccessRight(grantedListDossierRepositories, CurrentUser.ID, searchDossier, VELTATIA.TRS.Viewer.Entity.ObjectType.NonEctdDossier))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to check privilege of non-eCTD Dossier by document path: {documentPath}", ex);
            }

            return result;
        }

        /// <summary>
        /// Check privilege for eCTD Dossier 
        /// </summary>
        /// <param name="documentPath">Document Path</param>
        /// <param name="currentDossier">Current Dossier</param>
        /// <param name="stringLocalizer">String Localizer</param>
        /// <returns>True or False</returns>
        private bool HasEctdDossierPrivilege(string documentPath, Dossier currentDossier, Dictionary<string, string> stringLocalizer)
        {
            // Returns true or throws: the result is never set to false. It finds dossier, sequence
            // and module from the path and throws a localized exception when the user lacks the
            // submission or module.
            bool result = true;
            if (currentDossier != null && !currentDossier.DossierType.Equals("Non-eCTD"))
            {
                // An empty location path means the file sits in the virtual cache, so the parts
                // are found after the dossier name in the path.
                string locationPath = GetLocationPathByDossier(currentDossier);
                string dossierName = string.Empty, sequenceNumber = string.Empty, module = string.Empty;
                if (string.IsNullOrEmpty(locationPath))
                {
                    // If file is stored in VD path of DMSCache, can't get location path, so we will get dossier name from document path, and the next part is sequence number , then module
                    GetDossierInforByDocumentPathForVirtual(currentDossier.Name, documentPath, out dossierName, out sequenceNumber, out module);
                }
                else
                {
                    GetDossierInforByDocumentPath(locationPath, documentPath, out dossierName, out sequenceNumber, out module);
                }

                Dossier docDossier = null;
                if (!string.IsNullOrEmpty(dossierName) && !dossierName.Equals(currentDossier.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    // A document in a differently named dossier is checked against that dossier
                    // when it can be found; otherwise the current dossier is used.
                    docDossier = GetDossierByNameAndLocationKey(dossierName, currentDossier.Repository != null ? currentDossier.Repository.Key : 0, currentDossier.Connection != null ? currentDossier.Connection.Key : 0);
                }
                if (docDossier == null)
                {
                    docDossier = currentDossier;
                }
                // Only four-digit sequences are checked; summary-level paths without one pass.
                if (docDossier != null && !string.IsNullOrEmpty(sequenceNumber) && Util.RegularExpressionMatch("^[0-9]{4}$", sequenceNumber)
                    && !CheckSubmissionPrivilegeBySequenceNumber(docDossier.DossierKey, sequenceNumber))
                {
                    throw new Exception(stringLocalizer["Dossier.NoSubmissionPrivilege"]);
                }

                // Check module privilege base on the user settings
                if (result && docDossier != null && !string.IsNullOrEmpty(sequenceNumber) && !string.IsNullOrEmpty(module) && Util.RegularExpressionMatch("^m[1-5]$", module)
                     && !CheckSubmissionPrivilegeByModule(docDossier.DossierKey, currentDossier.Region, sequenceNumber, module))
                {
                    throw new Exception(stringLocalizer["Dossier.NoModulePrivilege"]);
                }
            }

            return result;
        }

        /// <summary>
        /// Searches archived dossiers by repository only when repositoryKey &gt; 0 and
        /// connectionKey &lt;= 0; every other combination searches in-progress dossiers by
        /// connection.
        /// </summary>
        private Dossier GetDossierByNameAndLocationKey(string dossierName, long repositoryKey, long connectionKey)
        {
            Dossier document = null;
            DossierStage stage = repositoryKey > 0 && connectionKey <= 0 ? DossierStage.Archived : DossierStage.Current;
            switch (stage)
            {
                case DossierStage.Current:
                    document = DIContainerAccess.Instance.ResolveFunc<IDossierService, Dossier>(e => e.GetInProgressDossierByNameConnectionkey(dossierName, connectionKey));
                    break;
                case DossierStage.Archived:
                    document = DIContainerAccess.Instance.ResolveFunc<IDossierService, Dossier>(e => e.GetArchivedDossierByNameRepositoryKey(dossierName, repositoryKey));
                    break;
            }

            return document;
        }
        /// <summary>
        /// Get Dossier information : dossier name, sequence number, module, 
        /// Dossier file path structure [Dossier folder]\[sequence number]\[module]
        /// </summary>                
        /// <param name="documentPath">Document Path</param>
        /// <param name="dossierName">Dossier Name</param>
        /// <param name="sequenceNumber">Sequence Number</param>
        /// <param name="module">Module</param>
        private void GetDossierInforByDocumentPathForVirtual(string currentDossierName, string documentPath, out string dossierName, out string sequenceNumber, out string module)
        {
            // Splits the path after the dossier folder, e.g. dossier "AppA" and
            // "\\srv\cache\AppA\0003\m1\x.pdf" give name "AppA", sequence "0003" and module "m1".
            // When the dossier folder is not found, IndexOf gives -1, so the whole path is split.
            string documentPathUnc = PathUtil.GetUncPath(documentPath);

            dossierName = string.Empty;
            sequenceNumber = string.Empty;
            module = string.Empty;

            // Get folder part of path
            int pathStartIndex = documentPathUnc.ToLower().IndexOf(@"\" + currentDossierName.ToLower() + @"\") + 1;
            string pathWithoutDossierPath = pathStartIndex <= documentPathUnc.Length ? documentPathUnc.Substring(pathStartIndex) : string.Empty;

            // Split path 
            string documentPathWithoutDossierFolder = !string.IsNullOrEmpty(pathWithoutDossierPath) ? PathUtil.GetUncPath(pathWithoutDossierPath) : string.Empty;

            if (!string.IsNullOrEmpty(documentPathWithoutDossierFolder))
            {
                // The split pattern also trims spaces around each backslash.
                string[] arr = Regex.Split(documentPathWithoutDossierFolder, @"\s*\\\s*");
                if (arr.Length > 1)
                {
                    dossierName = arr[0];
                    sequenceNumber = arr[1];
                    module = arr[2];
                }
            }
        }


        /// <summary>
        /// Get Dossier information : dossier name, sequence number, module, 
        /// Dossier file path structure [Dossier folder]\[sequence number]\[module]
        /// </summary>
        /// <param name="dossierPath">Dossier Path</param>
        /// <param name="documentPath">Document Path</param>
        /// <param name="dossierName">Dossier Name</param>
        /// <param name="sequenceNumber">Sequence Number</param>
        /// <param name="module">Module</param>
        private void GetDossierInforByDocumentPath(string dossierPath, string documentPath, out string dossierName, out string sequenceNumber, out string module)
        {
            // Splits the path after dossierPath, e.g. dossierPath "\\srv\arch\" and
            // "\\srv\arch\AppA\0003\m1\x.pdf" give "AppA", "0003" and "m1". A cache URL is first
            // cut after VdPath; a path not under dossierPath leaves all three empty.
            dossierName = string.Empty;
            sequenceNumber = string.Empty;
            module = string.Empty;

            // Transforming url
            string documentPathUnc = PathUtil.GetUncPath(documentPath);

            var vdPathPosition = documentPath.ToLower().IndexOf(this.VdPath.ToLower());
            if (vdPathPosition >= 0)
            {
                vdPathPosition = vdPathPosition + this.VdPath.Length + 1;
                string pathWithoutVdPath = vdPathPosition <= documentPath.Length ? documentPath.Substring(vdPathPosition) : string.Empty;
                documentPathUnc = !string.IsNullOrEmpty(pathWithoutVdPath) ? PathUtil.GetUncPath(pathWithoutVdPath) : string.Empty;
            }

            // Dossier information
            if (!string.IsNullOrEmpty(documentPathUnc) && documentPathUnc.ToLower().StartsWith(dossierPath.ToLower()))
            {
                documentPathUnc = documentPathUnc.Remove(0, dossierPath.Length);
                string[] arr = Regex.Split(documentPathUnc, @"\s*\\\s*");
                if (arr.Length > 1)
                {
                    dossierName = arr[0];
                    sequenceNumber = arr[1];
                    module = arr[2];
                }
            }
        }

        /// <summary>
        /// Returns the parent of the archive location or relative path with a trailing backslash,
        /// e.g. "\\srv\arch\AppA" gives "\\srv\arch\"; empty when there is no path or no backslash
        /// after position 0.
        /// </summary>
        private string GetLocationPathByDossier(Dossier dossier)
        {
            string locationPath = string.Empty;
            string result = string.Empty;
            if (dossier.Stage == DossierStage.Archived)
            {
                locationPath = dossier.ArchiveLocation;
            }
            else
            {
                locationPath = dossier.RelativePath;
            }

            if (!string.IsNullOrEmpty(locationPath))
            {
                int lastSlashPosition = locationPath.LastIndexOf('\\');

                if (lastSlashPosition > 0)
                {
                    result = locationPath.Substring(0, lastSlashPosition + 1);
                }
            }

            return result;
        }

        /// <summary>
        /// Check the submission privilege which for DE task
        /// </summary>
        /// <param name="dossierKey">Dossier key</param>
        /// <param name="sequenceNumber">Sequence number</param>
        /// <returns>True or False</returns>
        private bool CheckSubmissionPrivilegeBySequenceNumber(long dossierKey, string sequenceNumber)
        {
            // True when the user's granted submissions include the sequence, compared without
            // regard to case.
            IEnumerable<Submission> submissions = DIContainerAccess.Instance.ResolveFunc<IEctdDossierService, List<Submission>>(e => e.GetGrantedAccessSubmissions(dossierKey, CurrentUser));

            return submissions.FirstOrDefault(s => s.SequenceNumber.Equals(sequenceNumber, StringComparison.InvariantCultureIgnoreCase)) != null;
        }

        /// <summary>
        /// Check the module privilege for e-Viewer user
        /// </summary>
        /// <param name="dossierKey">Dossier key</param>
        /// <param name="region">Current Dossier region</param>
        /// <param name="sequenceNumber">Sequence number</param>
        /// <param name="module">Module</param>
        /// <returns>True or False</returns>
        private bool CheckSubmissionPrivilegeByModule(long dossierKey, string region, string sequenceNumber, string module)
        {
            // Reads the module flag of the submission's ModulePrivilege; the module is
            // upper-cased, so "m3" reads M3. An unknown module or a missing application or
            // submission gives false.
            var result = false;
            //Only check for Submission with Sequence number
            //Summary level which not having the sequence number which user has permission to access all submissions
            var app = _dossierManager.GetDBEctdApplication(dossierKey, new string[] { sequenceNumber }, false);
            if (app == null || app.Submissions == null || app.Submissions.Count == 0 || !app.Submissions.ContainsKey(sequenceNumber))
            {
                return false;
            }
            switch (module.ToUpper())
            {
                case "M1":
                        result = app.Submissions[sequenceNumber].ModulePrivilege.M1;                    
                    break;
                case "M2":
                    result = app.Submissions[sequenceNumber].ModulePrivilege.M2;
                    break;                
                case "M3":
                    result = app.Submissions[sequenceNumber].ModulePrivilege.M3;
                    break;
                case "M4":
                    result = app.Submissions[sequenceNumber].ModulePrivilege.M4;
                    break;
                case "M5":
                    result = app.Submissions[sequenceNumber].ModulePrivilege.M5;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Download document
        /// </summary>
        /// <param name="path">Document path</param>
        public void LogDownloadDocument(string path)
        {
            // Writes a download audit entry for the current user with the local time; Parameters
            // holds the path followed by a fixed marker.
            var auditTrailEntity = new AuditTrailEntity()
            {
                ActionType = VELTATIA.TRS.Viewer.Entity.ActionType.DownloadDocument,
                AuditDateTime = DateTime.Now,
                Description = "document-download",
                ObjectType = VELTATIA.TRS.Viewer.Entity.ObjectType.DocumentDownload,
                UserName = CurrentUser.Name,
                Parameters = path + "[_Spt_]",
            };
            //Audit Download Document
            this.AuditTrailBusiness.Add(auditTrailEntity);
        }

        /// <summary>
        /// Gets DMS File for download purpose
        /// </summary>
        /// <param name="request">Request data which contains input from user</param>
        /// <returns>Database information</returns>
        public string PrepareFileStreamSingleDownload(OutlineTreeDownloadRequest request, Dictionary<string, string> stringLocalizer)
        {
            // Prepares one leaf for download and returns the stream id of the file in the session
            // folder, or empty when the leaf or file is missing. A download is audited only when a
            // stream id comes back. Errors are logged and rethrown.
            string objectId = string.Empty;
            try
            {
                DmsCredential dmsCredential = DmsCredential;
                Dossier dossier = _dossierManager.GetDossierEntityByKey(request.DossierKey);
                string[] sequenceNumber = { request.SequenceNumber };
                // A dossier type from the request wins over the stored one.
                string dossierType = !string.IsNullOrEmpty(request.DossierType) ? request.DossierType : dossier.DossierType;
                //Get EcTD information
                var app = _dossierManager.GetFullEctdDossier(request.DossierKey, EctdProcessMode.Submission, dossierType, "", sequenceNumber, request.LeafId, null, ReadModeType.SingleLeafByLeafId, false);
                Leaf selectedLeaf = GetLeaf(app, request.SequenceNumber, request.LeafId);
                if (selectedLeaf == null)
                {
                    return string.Empty;
                }
                FileCopyInfo fileInfo = new FileCopyInfo();
                fileInfo.Url = selectedLeaf.FileUncPath;
                // The request is set up as an outline-tree open so EmbedObjectIdDocument treats it
                // like opening the leaf from the tree.
                fileInfo.OpenSource = OpenSource.OutlineTree.ToString();
                fileInfo.LeafId = request.LeafId;
                fileInfo.SequenceNumber = request.SequenceNumber;
                bool cachedEaEuFileExist = false;
                // Archived EAEU leaves are served from the cached copy when it exists; lookup
                // errors count as not cached.
                if (dossier.Region == "EAEU" && dossier.Stage == DossierStage.Archived)
                {
                    string url = selectedLeaf.FileUncPath;
                    string cachedEAEUPath = GetCacheFilePath(url);
                    if (CacheConfiguration.Instance.IsDMSCachePath())
                    {
                        DmsCredential cacheCredential = CreateDmsCacheLocationCredential();
                        try
                        {
                            cachedEaEuFileExist = VELTATIA.TRS.Viewer.DmsUtility.DmsAccessUtil.GetFile(cachedEAEUPath, cacheCredential) != null;
                        }
                        catch { }
                        // Only the cached copy is read with the cache location's credential; the original leaf keeps the user's.
                        if (cachedEaEuFileExist) dmsCredential = cacheCredential;
                    }
                    else
                    {
                        cachedEaEuFileExist = System.IO.File.Exists(cachedEAEUPath);
                    }
                    if (cachedEaEuFileExist)
                    {
                        // With a cached copy the download reads that file, while the audit below
                        // still names the original leaf path.
                        fileInfo.Url = cachedEAEUPath;
                    }
                }

                if (dossier.DossierType != "Non-eCTD")
                {
                    if (VELTATIA.TRS.Viewer.DmsUtility.TortenexUtil.IsTortenexNonHierarchy(dossier))
                    {
                        fileInfo.IsNonHeirarchy = true;
                    }
                    if (app != null && string.IsNullOrEmpty(fileInfo.ObjectId))
                    {
                        EmbedObjectIdDocument(fileInfo, app, stringLocalizer);
                    }
                }

                // Get document path to use for the DMS file
                string docUrl = PathUtil.GetUncPath(fileInfo.Url);

                // The DMS object id from EmbedObjectIdDocument, if any, and the request version
                // select what is downloaded.
                objectId = ProcessPrepareFileStreamForDownload(docUrl, fileInfo.ObjectId, fileInfo.Version, dmsCredential);
                if (!string.IsNullOrEmpty(objectId))
                {
                    var auditPath = cachedEaEuFileExist ? PathUtil.GetUncPath(selectedLeaf.FileUncPath) : docUrl;
                    LogDownloadDocument(auditPath);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get DMS file", ex);
                throw ex;
            }

            return objectId;
        }

        /// <summary>
        /// Makes sure the file is in the session folder under its stream id and returns that id, or
        /// empty when no file appears. Throws ArgumentNullException for an empty path; every error
        /// is logged and rethrown.
        /// </summary>
        public string ProcessPrepareFileStreamForDownload(string path, string objectId, string version, DmsCredential dmsCredential)
        {
            string streamId = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    throw new ArgumentNullException("path", "Path cannot be null or empty.");
                }

                string driverName = VELTATIA.TRS.Viewer.DmsUtility.DmsAccessUtil.GetDmsDriver(path, dmsCredential);
                // The stream id depends on path and version, so each version has its own local
                // file.
                streamId = new PathHelper().GetStreamId(path, version);

                string destinationDirectory = DIContainerAccess.Instance.ResolveFunc<IServiceHelper, string>(x => x.LoginService.CommonSessionFolder);
                string destinationFilePath = Path.Combine(destinationDirectory, streamId);

                bool fileExist = File.Exists(destinationFilePath);

                //if cache version is supported,check in cache location
                if (fileExist && !string.IsNullOrEmpty(driverName) && !VELTATIA.TRS.Viewer.DmsUtility.DmsAccessUtil.CanSupportVersion(driverName, dmsCredential))
                {
                    fileExist = false;
                }

                if (!fileExist)
                {
                    // It could happen when dossier mapped to physical volume, but the server mapped to TP volume.
                    if (System.IO.File.Exists(path))
                    {
                        // A path readable as a local file is copied directly, overwriting;
                        // otherwise the DMS download is used.
                        System.IO.File.Copy(path, destinationFilePath, true);
                    }
                    else
                    {
                        VELTATIA.TRS.Viewer.DmsUtility.DmsAccessUtil.DownloadDmsFileToCacheLocation(path, destinationFilePath, version, objectId, dmsCredential);
                    }
                }
                // Checked again after copy or download, so a download that produced no file
                // returns empty.
                fileExist = File.Exists(destinationFilePath);
                if (!fileExist)
                {
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Error when downloading document ", ex);
                throw ex;
            }

            return streamId;
        }

    }
}
