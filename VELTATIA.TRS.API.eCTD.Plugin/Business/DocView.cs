/*
 * Resolves eCTD leaves of an application to documents held in a DMS and returns their metadata,
 * their XML content, or the leaf and file behind a link or bookmark target. Collaborators arrive
 * as injected Func and Lazy properties and are created on first use. GetDocument and
 * GetXmlDocument first pass through GetLeafObject, which follows link leaves to the leaf they
 * reference. They then retrieve the file through an IDocViewDocument taken from the injected
 * instance or from a region or ELNEREN package. GetDocumentLeafInfo refines version and content
 * type, finds a compiled path, searches submissions with FindLeafObject, checks extended access
 * through a per-user cache and loads the DmsFile with RetrieveFile. Dispose releases the service
 * helper and config service and clears most injected references, so the instance serves no calls
 * afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Enums;
using VELTATIA.TRS.Common.Core.Interface.Models;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using log4net;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Enums;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using Unity;
using System.Configuration;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using System.IO;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    using CoreDmsRendition = VELTATIA.TRS.Common.Core.Logic.DmsRendition;
    using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
    public class DocView: IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Group and keys read through ConfigService.GetConfig in FindLeafObject. Each switch
        /// counts as on only when its string value, lowered, equals "true". A missing entry or any
        /// other text leaves it off.
        /// </summary>
        private const string ConfigVlmIntegration = "VLM Integration";
        private const string ConfigVlmCurrentSubmissionOnly = "Find Files In Current Submission Only";
        private const string ConfigVlmIgnoreVersionBinding = "Ignore Version Binding for Destination Document";

        /// <summary>
        /// RetrieveFile passes DefaultVersionLabel as the first argument and VersionLabel as the
        /// second to GetConfig. It does this to obtain a fallback version label when the requested
        /// label finds no DMS object.
        /// </summary>
        private const string VersionLabelConfig = "VersionLabel";
        private const string DefaultVersionLabelConfig = "DefaultVersionLabel";

        #region extended access helpers

        /// <summary>
        /// Name of the cache manager requested together with the current user name in
        /// IsGrantedExtendedAccess. Its entries are privilege models keyed by the submission key as
        /// a string.
        /// </summary>
        private static readonly string VLMExtendedAccessCacheManager = "VLMExtendedAccessCacheManager";

        /// <summary>
        /// Static, so it is read from appSettings once, when the type is initialised. A missing or
        /// unparsable value gives true. When false, IsGrantedExtendedAccess grants every leaf
        /// without looking anything up.
        /// </summary>
        public static readonly bool VLMExtendedAccessEnabled = GetBooleanConfiguration("VLM.ExtendedAccess.Enabled", true);
        /// <summary>
        /// Parsed with TimeSpan.TryParse. For example "00:10:00" gives ten minutes, and a missing
        /// or bad value gives 30 minutes. It is the lifetime passed to AddOrUpdate for cached
        /// privilege models.
        /// </summary>
        public static readonly TimeSpan VLMExtendedAccessCacheDuration = GetTimeSpanConfiguration("VLM.ExtendedAccess.CacheDuration", TimeSpan.FromMinutes(30));
        #endregion
        
        #region injected fields, lazies and funcs

        /// <summary>
        /// Backing fields for the properties below, filled on first access from their factory.
        /// Dispose clears _trsApplication but disposes, and does not clear, _serviceHelper and
        /// _configService.
        /// </summary>
        private ITrsApplication _trsApplication;
        private IServiceHelper _serviceHelper;
        private ICacheFactory _cacheFactory;
        private IConfig _configService;
        private IObjectGenerator _objectGenerator;

        [Dependency]
        public Func<ITrsApplication> GetTrsApplication { get; set; }
        /// <summary>
        /// Calls the factory only while the field is null. A factory that returns null is therefore
        /// asked again on the next access, and a missing factory makes the property return null.
        /// </summary>
        public ITrsApplication TrsApplication
        {
            get
            {
                if (_trsApplication == null && GetTrsApplication != null)
                {
                    _trsApplication = GetTrsApplication();
                }
                return _trsApplication;
            }
        }
        /// <summary>
        /// Invoked anew on each call in IsGrantedExtendedAccess and never cached. This is unlike
        /// GetApplicationExplorer, whose Lazy value is created once.
        /// </summary>
        [Dependency]
        public Func<ApplicationExplorer> ApplicationExplorerFunc { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Same create-once pattern as TrsApplication. GetContentType and GetFileWithContentType
        /// call GetServiceHelper directly instead of going through this property.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        [Dependency]
        public Func<ICacheFactory> CacheFactoryFunc { get; set; }

        /// <summary>
        /// Cache factory used only for the per-user extended access cache. Dispose does not clear
        /// it.
        /// </summary>
        protected ICacheFactory CacheFactory
        {
            get
            {
                if (_cacheFactory == null && CacheFactoryFunc != null)
                {
                    _cacheFactory = CacheFactoryFunc();
                }
                return _cacheFactory;
            }
        }

        [Dependency]
        public Func<IConfig> GetConfigService { get; set; }
        /// <summary>
        /// Configuration source for the VLM switches and the default version label. Dispose
        /// disposes the cached instance.
        /// </summary>
        protected IConfig ConfigService
        {
            get
            {
                if (_configService == null && GetConfigService != null)
                {
                    _configService = GetConfigService();
                }
                return _configService;
            }
        }

        /// <summary>
        /// Used for leaf lookups by key: link targets, destination and source leaves in bookmark
        /// resolution.
        /// </summary>
        [Dependency] public Lazy<IObjectGenerator> ObjectGenerator { get; set; }

        /// <summary>
        /// Each Lazy resolves its value on the first .Value access and keeps it. Dispose sets
        /// several of these properties to null, and a later .Value access on them throws
        /// NullReferenceException.
        /// </summary>
        [Dependency]
        public Lazy<Application> GetApplication { get; set; }

        [Dependency]
        public Lazy<IDocViewDocument> GetDocViewDocument { get; set; }

        /// <summary>
        /// One FileBusiness per Lazy. GetXmlDocument calls Dispose on it after building XML on the
        /// FileBusiness path.
        /// </summary>
        [Dependency] public Lazy<FileBusiness> GetFileBusiness { get; set; }

        [Dependency]
        public Lazy<IDmsDocument> GetDmsDocument { get; set; }

        [Dependency]
        public Lazy<IDmsRendition> GetDmsRendition { get; set; }

        [Dependency]
        public Lazy<ApplicationExplorer> GetApplicationExplorer { get; set; }

        /// <summary>
        /// Maps a submission key to its application so FindLeafObject can reject a leaf from
        /// another application.
        /// </summary>
        [Dependency]
        public Lazy<IDBApplicationRepository> GetDBApplicationRepository { get; set; }

        [Dependency] public Lazy<VELTATIA.TRS.Validation.Core.Interface.Utility.IReportHelper> ReportHelper { get; set; }

        [Dependency]
        public Func<IObjectGenerator> CreateObjectGenerator { get; set; }

        public IObjectGenerator ObjectGeneratorInstance
        {
            get
            {
                if (_objectGenerator == null && CreateObjectGenerator != null)
                {
                    _objectGenerator = CreateObjectGenerator();
                }
                return _objectGenerator;
            }
        }

        #endregion

        /// <summary>
        /// Loads the application and takes the leaf by key. It returns null when either is missing.
        /// Link and Sublink leaves are replaced by the leaf they reference, so callers always
        /// receive a leaf that carries the file data.
        /// </summary>
        private async Task<ILeafObject> GetLeafObject(long applicationKey, long leafKey)
        {
            var application = await GetApplication.Value.GetApplication(applicationKey);
            ILeafObject leafObject = application?.GetLeaf(leafKey);
            if (leafObject == null)
            {
                return null;
            }

            // The referenced leaf comes from ReferenceLeaf first. Only when that is null is it
            // loaded by ReferenceLeafNodeKey.
            if (leafObject.LeafType == LeafType.Link || leafObject.LeafType == LeafType.Sublink)
            {
                ILeafObject orginal = leafObject.ReferenceLeaf;//get referenced leaf info(orginal leaf)
                if (orginal == null)
                {
                    orginal = ObjectGenerator.Value.GetLeafInfo(leafObject.ReferenceLeafNodeKey);
                    if (orginal == null)
                    {
                        // A link whose target can be found by neither route is an error rather
                        // than an empty result, so the caller sees the exception instead of a
                        // blank document.
                        throw new Exception("Orphan Leaf! Referenced Leaf was deleted.");
                    }
                }
                leafObject = orginal;
            }
            return await Task.FromResult(leafObject);
        }
        
        /// <summary>
        /// Fills a DocumentInfo for the leaf's bound rendition. Missing leaf, deleted child,
        /// missing file object or missing rendition content type each return the new DocumentInfo
        /// untouched, before any DMS call.
        /// </summary>
        public async Task<DocumentInfo> GetDocument(long applicationKey,long leafKey)
        {
            var result = new DocumentInfo();
            var leaf = await GetLeafObject(applicationKey, leafKey);
            if (leaf == null)
            {
                return result;
            }

            if (leaf.FileObject == null || leaf.Operation == Operation.DELETE_CHILD)
            {
                return await Task.FromResult(result);
            }

            // Passed by reference to GetDocument, which may set it. Its value is not read
            // afterwards in this method.
            string tempFullFilename = "";
            if (string.IsNullOrEmpty(leaf.DmsRendition?.ContentType))
            {
                return await Task.FromResult(result);
            }
            var document = GetDocViewDocument.Value;
            // Retrieval fills document.DmsFile and document.Messages. The messages are copied
            // before the result is examined, so they accompany every outcome below.
            var retrievalRet = document.GetDocument(leaf, ref tempFullFilename);
            result.Messages.AddRange(document.Messages);
            if (document.DmsFile != null)
            {
                // The initial ID falls back to NativeObjectID when InitialID is empty.
                result.InitialID = !string.IsNullOrEmpty(document.DmsFile.InitialID) ? document.DmsFile.InitialID : document.DmsFile.NativeObjectID;
                result.Volume = document.DmsFile.Volume.Name;
                result.Version = document.DmsFile.VersionLabel;
                // For a leaf bound to "CURRENT", the literal binding replaces the concrete label
                // the DMS returned.
                if (leaf.BindVersion == "CURRENT")
                {
                    result.Version = leaf.BindVersion;
                }
                ;
                result.ContentType = document.DmsFile.ContentType;
                // The DMS name reported is the driver name that DmsManager derives from the file's
                // repository name.
                result.Dms = ServiceHelper.DmsManager.GetDriverName(document.DmsFile.DmsRepositoryName);
                result.FullPath = document.DmsFile.FullPath;
            }
            // Set to false first so each early return below reports failure. Any retrieval result
            // other than NotFound, UnKnown and ContentTypeMissing reaches the final true.
            result.IsSuccessed = false;

            //checkings for unexpected issues.
            if (retrievalRet == GetDocumentResult.NotFound)
            {
                result.Messages.Add("This is most likely a permissions issue. Please check that you have access to these file(s) and/or folder(s), as well as the appropriate DMS Credential and try again.");
                return await Task.FromResult(result);
            }
            if (retrievalRet == GetDocumentResult.UnKnown)
            {
                return await Task.FromResult(result);
            }
            if (retrievalRet == GetDocumentResult.ContentTypeMissing)
            {
                // For example, content type "pdf" and binding "CURRENT" give: The file does not
                // have 'pdf' rendition for version 'CURRENT'.
                result.Messages.Add(string.Format("The file does not have '{0}' rendition for version '{1}'", leaf.DmsRendition.ContentType, leaf.BindVersion));
                return await Task.FromResult(result);
            }

            result.IsSuccessed = true;

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Returns the leaf's XML text, whether reverse analysis succeeded, and the retrieval
        /// messages. Each early failure returns an empty string, false and a new empty list.
        /// </summary>
        public async Task<Tuple<string,bool,IList<string>>> GetXmlDocument(long applicationKey, long leafKey)
        {
            var leaf = await GetLeafObject(applicationKey, leafKey);
            if (leaf == null)
            {
                return Tuple.Create(string.Empty, false,new List<string>() as IList<string>);
            }

            if (leaf.FileObject == null || leaf.Operation == Operation.DELETE_CHILD)
            {
                return Tuple.Create(string.Empty, false, new List<string>() as IList<string>);
            }

            // The session folder is created if absent, because the document processing below works
            // with this folder.
            string sessionFolder = ServiceHelper.LoginService.SessionFolder;
            if (!Directory.Exists(sessionFolder))
            {
                Directory.CreateDirectory(sessionFolder);
            }
            // A temporary file name is made before the content type check. It is passed by
            // reference through ProcessForXmlLeaves and GetDocument, either of which may redirect
            // it, and then handed to the XML builders.
            string tempFullFilename = new TempFile().GetTempFileName(null);
            if (string.IsNullOrEmpty(leaf.DmsRendition?.ContentType))
            {
                return Tuple.Create(string.Empty, false, new List<string>() as IList<string>);
            }
            IDocViewDocument document = null;
            // A file name containing "define" in any case is read through the ELNEREN package. Its
            // version is taken from the submission, or else from the first ELNEREN DTD that is not out
            // of date.
            if (leaf.FileObject != null && leaf.FileObject.Name.IndexOf("define", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                string elnerenVersion = leaf.Submission.ElnerenVersion;
                if (string.IsNullOrEmpty(elnerenVersion))
                {
                    elnerenVersion = TrsApplication.ElnerenDtdInfos.FirstOrDefault(s => !s.IsOutDateDtd)?.ElnerenDTDVersion;
                }
                // The package is looked up by the chosen ELNEREN version. A version with no
                // package, or a package without a DocViewDocument, leads to the empty result
                // below.
                document = ((VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage)TrsApplication.FindElnerenMefPackage(elnerenVersion))?.DocViewDocument;                
            }
            else
            {
                // Other files use the document implementation of the package registered for the
                // submission's region and version.
                document = ((IClientMefPackage)TrsApplication.FindRegionMefPackage(leaf.Submission.Region, leaf.Submission.Version))?.DocViewDocument;                
            }
            if (document == null)
            {
                return Tuple.Create(string.Empty, false, new List<string>() as IList<string>);
            }
            // ProcessForXmlLeaves runs before GetDocument, so retrieval sees whatever it has set
            // up in the session folder and in tempFullFilename.
            document.ProcessForXmlLeaves(leaf, sessionFolder, ref tempFullFilename);
            document.GetDocument(leaf, ref tempFullFilename);
            IList<string> messages = document.Messages;
            var fileBusiness = GetFileBusiness.Value;
            bool reverseAnalysisSucceeded = false;
            // The region package is looked up a second time as IClientMefPackage. If it supplies
            // an XMLNode factory, that builder gets the first attempt, and a non-empty result is
            // returned at once without using FileBusiness.
            var regionMef = TrsApplication.FindRegionMefPackage(leaf.Submission.Region, leaf.Submission.Version) as IClientMefPackage;
            if (regionMef.XMLNode != null)
            {
                // The using block disposes the builder whether or not its XML is returned.
                using (var xmlNode = regionMef.XMLNode())
                {
                    var finalXml = xmlNode.BuildXml(document.DmsFile, leaf.ParentFolder.SectionNumber, out reverseAnalysisSucceeded, tempFullFilename);
                    if (!string.IsNullOrEmpty(finalXml))
                    {
                        return Tuple.Create(finalXml, reverseAnalysisSucceeded, messages);
                    }
                }
            }

            string xmlStr = string.Empty;
            // SPL content is recognised by leaf type or by an href containing "m1/us/spl" in any
            // case; for example "M1/US/SPL/label.xml" matches after ToLower. The SPL path passes
            // BuildSPlXml as a callback so images referenced in the XML are fetched and rewritten.
            if (leaf.LeafType == LeafType.SPL_Doc || leaf.HRef.ToLower().IndexOf("m1/us/spl") >= 0)
            {
                //merge images into xml to send them back along with xml
                xmlStr = fileBusiness.BuildXml(document.DmsFile, out reverseAnalysisSucceeded, tempFullFilename, (xDocument) => BuildSPlXml(leaf, xDocument, sessionFolder)); //for spl
            }
            else
            {
                xmlStr = fileBusiness.BuildXml(document.DmsFile, out reverseAnalysisSucceeded, tempFullFilename); //for other
            }

            // FileBusiness is disposed only on this path. An early return from the region builder
            // leaves it undisposed.
            fileBusiness.Dispose();

            return await Task.FromResult(Tuple.Create(xmlStr, reverseAnalysisSucceeded, messages));
        }

        /// <summary>
        /// Resolves the target of a link or bookmark. The result is the application ID, a LeafNode
        /// model for the leaf found, and a DocumentInfo for the DMS file. Version and content type
        /// start from info and may be replaced by the destination leaf's own rendition.
        /// </summary>
        public async
         Task<Tuple<long?, LeafNode, DocumentInfo>> GetDocumentLeafInfo(OpenLinkBookmarkInfo info)
        {
            string versionLabel = info.Version;
            string contentType = info.ContentType;
            var app = await GetApplication.Value.GetApplication(info.ApplicationId);
            ILeafObject destLeaf = null;
            string compiledPath = null;
            if (info.DestinationLeafId > 0)
            {
                destLeaf = ObjectGenerator.Value.GetLeafInfo(info.DestinationLeafId);
                try
                {
                    // A destination leaf without a usable rendition is loaded a second time by the
                    // same key and its rendition copied over. Any failure here, including a null
                    // destLeaf, is only logged.
                    if (destLeaf.DmsRendition == null || string.IsNullOrEmpty(destLeaf.DmsRendition.ContentType))
                    {
                        ILeafObject dest1 = ObjectGenerator.Value.GetLeafInfo(info.DestinationLeafId);
                        destLeaf.DmsRendition = dest1.DmsRendition;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Update rendition failed", ex);
                }
                // Overwrites versionLabel and contentType only when the leaf is not compiled and
                // its rendition points at the same DMS, volume and initial ID as info.
                GetUpdatedRenditionFromLeaf(destLeaf, info.Dms, info.Volume, info.InitialId, ref versionLabel, ref contentType);
                // A compiled destination takes its path from DocViewDocument.
                if (destLeaf != null && destLeaf.IsCompiled)
                {
                    compiledPath = GetDocViewDocument.Value.GetCompiledPath(destLeaf);
                }
            }
            // Reached when there is no destination leaf, when it is not compiled, or when
            // GetCompiledPath gave null. The DMS object's location is then matched against
            // submission output folders.
            if (compiledPath == null)
            {
                compiledPath = GetCompiledPathFromOutputLocation(info.Dms, info.Volume, info.InitialId, destLeaf, app);
            }

            // A non-null compiledPath switches FindLeafObject into path matching. Otherwise it
            // matches renditions and version labels.
            var root = FindLeafObject(info.Dms, info.Volume, info.InitialId, versionLabel, contentType, destLeaf, compiledPath, info.SourceLeafId, app, info.SubmissionId);

            var docInfo = new DocumentInfo();
            if (root != null)
            {
                // Only a stored leaf (ID > 0) is checked. A missing submission passes key 0, which
                // IsGrantedExtendedAccess treats as granted. On denial the method returns
                // application ID 0, no leaf node, and messages holding the leaf title and its
                // folder title.
                if (root != null && root.ID > 0 && !IsGrantedExtendedAccess(root.Submission?.ID ?? 0, root.ID))
                {
                    docInfo.IsSuccessed = false;
                    docInfo.AccessGranted = false;
                    // The folder title falls back to the parent folder of the same leaf key in the
                    // application's leaf table, and then to an empty string.
                    var folderName = !string.IsNullOrEmpty(root.ParentFolder?.Title) ? root.ParentFolder?.Title : (app.Leafs.Contains(root.ID) ? (app.Leafs[root.ID] as ILeafObject)?.ParentFolder?.Title : "");
                    docInfo.Messages = new List<string> { root.Title ?? "", folderName };
                    return await Task.FromResult(Tuple.Create<long?, LeafNode, DocumentInfo>(0, null, docInfo));
                }
            }
            // Called even when no leaf was found. The file is then looked up by DMS, volume,
            // initial ID and label alone, and compiled output is consulted only for a compiled
            // root.
            var file = RetrieveFile(info.Dms, info.Volume, info.InitialId, versionLabel, contentType, root, false);

            //create leafnode model.
            LeafNode leafNode = null;
            long? applicationId = null;
            if (file != null)
            {
                // The requested content type replaces the file's own only when the file comes from
                // the requested DMS driver and lists that type among its renditions.
                if (ServiceHelper.DmsManager.GetDriverName(file.DmsRepositoryName) == info.Dms)
                {
                    if (file.ContentTypes != null && file.ContentTypes.Contains(contentType))
                    {
                        file.ContentType = contentType;
                    }
                }
                docInfo.InitialID = !string.IsNullOrEmpty(file.InitialID) ? file.InitialID : file.NativeObjectID;
                docInfo.ContentType = file.ContentType;
                docInfo.Version = file.VersionLabel;
                docInfo.Volume = file.Volume.Name;
                docInfo.Dms = ServiceHelper.DmsManager.GetDriverName(file.DmsRepositoryName);
                docInfo.FullPath = file.FullPath;
                docInfo.IsSuccessed = true;
                // The leaf node describes the found leaf, else the destination leaf. The using
                // block disposes that leaf once the model has been built.
                if (root != null || destLeaf != null)
                {
                    using (var leaf = root ?? destLeaf)
                    {
                        leafNode = GetApplicationExplorer.Value.Convert2LeafNodeModel(leaf);
                        leafNode.Id = leaf.ID;
                        leafNode.Title = leaf.Title;
                        // For example, sequence number 7 is shown as "0007". A leaf without a
                        // submission gets a null sequence and submission key 0.
                        leafNode.Sequence = leaf.Submission?.SequenceNumber.ToString("0000");
                        leafNode.SubmissionKey = leaf.Submission?.ID ?? 0;
                        leafNode.GroupSubmissionImage = GetApplicationExplorer.Value.GetGroupSubmissionImage(leaf.Submission);
                        applicationId = leaf.Submission?.ApplicationKey;
                    }
                }
            }

            // must be returned ApplicationId for fetching difference report.
            return await Task.FromResult(Tuple.Create(applicationId, leafNode, docInfo));
        }
        
        /// <summary>
        /// Copies the bound version label and content type from a non-compiled leaf whose rendition
        /// document has the same DMS (exact match), volume and initial ID. Empty values on the leaf
        /// never overwrite the caller's values.
        /// </summary>
        private void GetUpdatedRenditionFromLeaf(ILeafObject destLeaf, string dms, string volume, string chronicleId, ref string versionLabel, ref string contentType)
        {
            if (destLeaf != null && !destLeaf.IsCompiled)
            {
                var rendition = destLeaf.DmsRendition;
                if (rendition != null)
                {
                    var versionObj = rendition.Version;
                    if (versionObj != null)
                    {
                        var doc = versionObj.DmsDocument;
                        if (doc != null && dms.Equals(doc.Dms) && StringHelper.Equals(volume, doc.Volume, true, false, false) && StringHelper.Equals(chronicleId, doc.InitialID, true, false, false))
                        {
                            if (!string.IsNullOrEmpty(versionObj.VersionLabel))
                            {
                                versionLabel = versionObj.VersionLabel;
                            }
                            if (!string.IsNullOrEmpty(rendition.ContentType))
                            {
                                contentType = rendition.ContentType;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the DMS object's lowered full path if it lies under some submission's output
        /// folder, else null. It runs when there is no destination leaf or a compiled one, and
        /// needs an application, a known driver name and a volume.
        /// </summary>
        private string GetCompiledPathFromOutputLocation(string dms, string volume, string chronicleId, ILeafObject destLeaf, IEctdApplication currentApp)
        {
            if ((destLeaf != null && !destLeaf.IsCompiled) || currentApp == null)
            {
                return null;
            }

            var drivername = ServiceHelper.DmsManager.GetDriverNameList().FirstOrDefault(i => i == dms.ToString());
            if (drivername == null)
            {
                return null;
            }

            var mgr = ServiceHelper.DmsManager;
            var endpoint = mgr.GetDriverServiceEndpoint(dms);
            var vol = mgr.GetVolume(endpoint, volume);
            if (vol == null)
            {
                return null;
            }

            string directory = null;
            if (dms == "File System")
            {
                directory = new PathHelper().GetDirectoryName(volume + chronicleId);
                if (!directory.EndsWith("\\"))
                {
                    directory += "\\";
                }
            }

            string fullPath = string.Empty;
            using (LogTimerFactory.DMSTimer(Log, "VolumeGetDmsObjectFromID"))
            {
                using (var vault = ServiceHelper.GetDmsMetaRepository())
                {
                    // A negative login result means the volume cannot be read, so no path is
                    // offered.
                    if (vault.VolumeTryLogin(vault.LoggedOnUser, vol, null) < 0)
                    {
                        return null;
                    }
                    var fileObj = vault.VolumeGetDmsObjectFromID(vol, chronicleId) as DmsFile;
                    if (fileObj == null)
                    {
                           return null;
                    }
                    // Lowering the path here makes the prefix test below compare lowered text on
                    // both sides.
                    fullPath = fileObj.FullPath.ToLower();
                }
            }
            if (fullPath == string.Empty)
            {
                return null;
            }

            // Submissions are tried in collection order, and the first containing folder wins. For
            // example, destination "D:\Out\0001\index.xml" becomes "D:\Out\0001", and
            // "d:\out\0001\m1\a.pdf" then matches.
            foreach (ISubmission submission in currentApp.Submissions)
            {
                string elnerenDir = submission.Destination;
                if (!StringHelper.IsNullOrEmpty(elnerenDir, true))
                {
                    elnerenDir = elnerenDir.Trim();
                    var index = elnerenDir.ToLower().LastIndexOf("\\index.xml");
                    if (index != -1)
                    {
                        elnerenDir = elnerenDir.Remove(index, "\\index.xml".Length);
                    }
                    else
                    {
                        // A destination without index.xml is taken as a base folder, extended with
                        // the application name and then the submission name, e.g. "D:\Out" becomes
                        // "D:\Out\AppName\SubName".
                        elnerenDir = Path.Combine(elnerenDir, currentApp.Name);
                        elnerenDir = Path.Combine(elnerenDir, submission.Name);
                    }
                    if (fullPath.StartsWith(elnerenDir.ToLower()))
                    {
                        return fullPath;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the leaf that points at a DMS document. A non-compiled destination leaf is checked
        /// first and returned if all five identifying values match. Otherwise submissions are
        /// searched: in compiled mode by output path, returning the first hit; else by renditions
        /// of the document, preferring a leaf bound to the requested version label.
        /// </summary>
        private ILeafObject FindLeafObject(string dms, string volume, string chronicleId, string versionLabel, string contentType, ILeafObject leafToFind, string compiledPath, long sourceLeafId, IEctdApplication currentApp, long selectedSubmissionId)
        {
            if (currentApp == null)
            {
                return null;
            }

            if (leafToFind != null && compiledPath == null)
            {
                //1. give leaf info and menu version.  (version dropdown selected (S9))
                if (leafToFind.DataModel.SubmissionKey == null)
                {
                    return null;
                }
                // A leaf from a submission of another application is rejected outright rather than
                // searched for elsewhere.
                if (GetDBApplicationRepository.Value.GetApplicationBySubmissionKey(leafToFind.DataModel.SubmissionKey.Value).ApplicationKey != currentApp.ID)
                {//as leaf info includes submissionkey.
                    return null;
                }
                var rend = leafToFind.DmsRendition;
                if (rend != null)
                {
                    var version = rend.Version;
                    if (version != null)
                    {
                        var doc = version.DmsDocument;
                        if (doc != null)
                        {
                            if (StringHelper.Equals(doc.Dms, dms, true)
                                && StringHelper.Equals(doc.Volume, volume, true)
                                && StringHelper.Equals(doc.InitialID, chronicleId, true)
                                && StringHelper.Equals(version.VersionLabel, versionLabel, true)
                                && StringHelper.Equals(rend.ContentType, contentType, true))
                            {
                                return leafToFind;
                            }
                        }
                    }
                }
            }

            // Stays empty in compiled mode, where FindLeafObjects matches by path and ignores
            // renditions.
            var rends = new CoreDmsRendition[] { };
            if (compiledPath == null)
            {
                //2. give session doc info and menu version. (S11 in earlier flow => not compiled mode)
                //find the fit versions
                var dmsDocument = GetDmsDocument.Value.GetDmsDocumentByContent(dms, volume, chronicleId);
                if (dmsDocument == null)
                {
                    return null;
                }

                // Collects, for every version of the DMS document, the rendition with the
                // requested content type. A document with no such rendition yields null before any
                // submission is searched.
                ArrayList vers = new ArrayList();
                foreach (IDmsVersion version in dmsDocument.DmsVersions)
                {
                    var rend = GetDmsRendition.Value.GetByVersionWithContentType(version.ID, contentType);
                    if (rend != null)
                    {
                        vers.Add(rend);
                    }
                }
                if (vers.Count == 0)
                {
                    return null;
                }
                rends = vers.ToArray(typeof(CoreDmsRendition)) as CoreDmsRendition[];
            }

            ArrayList foundLeafArray = new ArrayList();

            // The submission selected by the caller, or null if the ID is not in this application.
            var targetSubmission = currentApp.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == selectedSubmissionId);

            // In current-submission-only mode only the selected submission is searched. A null
            // selection yields nothing found.
            if (ConfigService.GetConfig(ConfigVlmIntegration, ConfigVlmCurrentSubmissionOnly)?.StringValue?.ToLower() == "true")
            {
                ILeafObject[] foundLeaves = FindLeafObjects(targetSubmission, rends, compiledPath, leafToFind);
                if (foundLeaves.Length != 0)
                {
                    if (compiledPath != null)
                    {
                        return foundLeaves[0];
                    }

                    foundLeafArray.AddRange(foundLeaves);
                }
            }
            else
            {
                //lookup submissions from selected submissin
                ISubmission computedTarget = null;

                // workaround for pe-847 - override compiled stuff
                if (leafToFind != null)
                {
                    // The start submission is the destination leaf's submission, else the source
                    // leaf's, else the selected one.
                    computedTarget = leafToFind.Submission;
                }
                if (computedTarget == null && sourceLeafId > 0)
                {
                    var sourceLeaf = ObjectGenerator.Value.GetLeafInfo(sourceLeafId);
                    if (sourceLeaf != null)
                    {
                        computedTarget = sourceLeaf.Submission;
                    }
                }

                if (computedTarget == null)
                {
                    computedTarget = targetSubmission;
                }

                var submissionCol = currentApp.Submissions as SubmissionCollection;
                // The start submission is fetched again from the collection so that IndexOf finds
                // this very instance.
                computedTarget = computedTarget == null ? null : submissionCol.GetSubmission(computedTarget.ID);
                if (computedTarget == null)
                {
                    return null;
                }

                var targetIndex = submissionCol.IndexOf(computedTarget);

                //find direction up
                for (var i = targetIndex; i >= 0; --i)
                {
                    // The search walks from the start index down to 0, then from start+1 upward.
                    // For example, with five submissions and start index 2, the order is 2, 1, 0,
                    // 3, 4.
                    var submission = submissionCol[i] as ISubmission;
                    var foundLeaves = FindLeafObjects(submission, rends, compiledPath, leafToFind);
                    if (foundLeaves.Length != 0)
                    {
                        if (compiledPath != null)
                        {
                            return foundLeaves[0];
                        }

                        foundLeafArray.AddRange(foundLeaves);
                    }
                }
                //find direction down
                for (var i = targetIndex + 1; i < submissionCol.Count; ++i)
                {
                    var submission = submissionCol[i] as ISubmission;
                    var foundLeaves = FindLeafObjects(submission, rends, compiledPath, leafToFind);
                    if (foundLeaves.Length != 0)
                    {
                        if (compiledPath != null)
                        {
                            return foundLeaves[0];
                        }
                        foundLeafArray.AddRange(foundLeaves);
                    }
                }
            }

            if (foundLeafArray.Count == 0)
            {
                return null;
            }

            foreach (ILeafObject founnd in foundLeafArray)
            {
                // The first found leaf in search order whose bound label equals the requested one
                // wins.
                if (StringHelper.Equals(founnd.DmsRendition.Version.VersionLabel, versionLabel, true))
                {
                    return founnd;
                }
            }
            // With version binding ignored, the first leaf found is returned. It comes from the
            // start submission or the nearest one searched after it.
            if (ConfigService.GetConfig(ConfigVlmIntegration, ConfigVlmIgnoreVersionBinding)?.StringValue?.ToLower() == "true")
            {
                return foundLeafArray[0] as ILeafObject;
            }
            return null;
        }

        /// <summary>
        /// Searches one submission. A null submission gives an empty array. The query root is the
        /// given leaf, or else a fresh leaf object from the submission's region package.
        /// </summary>
        private ILeafObject[] FindLeafObjects(ISubmission sourceSub, IDmsRendition[] rends, string compiledPath, ILeafObject leafToFind)
        {
            if (sourceSub == null)
            {
                return new ILeafObject[] { };
            }

            var root = leafToFind ?? GetLeafObjectDocument(sourceSub.Region, sourceSub.Version);//should not be null. submission should be found by Region/version.

            if (compiledPath != null)
            {
                // In compiled mode, a submission without a compiled output location cannot contain
                // the path.
                var outputLocation = GetDocViewDocument.Value.GetSubmissionCompiledPath(sourceSub);
                if (string.IsNullOrWhiteSpace(outputLocation))
                {
                    return new ILeafObject[] { };
                }

                // Only stored leaves, referenced or not, whose file name equals that of the
                // compiled path are candidates.
                var qlt = root.GetLeafObjects(sourceSub.ID,
                    new[]
                    {
                        LeafStatus.STORED,
                        LeafStatus.STORED_UNREFERENCED
                    }, Path.GetFileName(compiledPath));

                foreach (ILeafObject q in qlt)
                {
                    // The candidate's href is joined to the output location and canonicalised. A
                    // match also needs a rendition key above zero, and only that one leaf is
                    // returned.
                    var path = new PathHelper().Canonicalize(Path.Combine(outputLocation, q.HRef), false);
                    if (q.DmsRenditionKey>0 && StringHelper.Equals(compiledPath, path, true))
                    {
                        return new[] { q };
                    }
                }
            }
            else if (rends.Length != 0)
            {
                // Otherwise the submission is asked directly for leaves bound to any of the given
                // renditions. With no renditions the result is empty.
                return sourceSub.FindLeavesDirectly(rends);
            }
            return new ILeafObject[] { };
        }

        /// <summary>
        /// Creates a new leaf object through the region package's LeafObject factory. It is null
        /// when the application, the package or the factory is missing.
        /// </summary>
        private ILeafObject GetLeafObjectDocument(string region, string version)
        {
            var package = TrsApplication?.FindRegionMefPackage(region,version) as IClientMefPackage;
            return package?.LeafObject?.CreateLeafObject();
        }
        /// <summary>
        /// Loads a DmsFile by initial ID and version label. It ensures the session folder, then
        /// tries compiled output for a compiled leaf unless ignoreCompiled is set, then looks the
        /// file up by label. Exceptions are logged and rethrown.
        /// </summary>
        private DmsFile RetrieveFile(string dms, string volume, string chronicleId, string versionLabel, string contentType, ILeafObject leaf, bool ignoreCompiled)
        {
            string sessionFolder = ServiceHelper.LoginService.SessionFolder;
            if (!Directory.Exists(sessionFolder))
            {
                Directory.CreateDirectory(sessionFolder);
            }

            try
            {
                string endpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(dms);
                DmsVolume dmsVolume = ServiceHelper.DmsManager.GetVolume(endpoint, volume);

                var directory = Path.GetDirectoryName(volume + chronicleId);
                if (!string.IsNullOrEmpty(directory) && !directory.EndsWith("\\"))
                {
                    directory += "\\";
                }
                // An empty label is replaced by the leaf's bound label, or by an empty string when
                // there is no leaf.
                if ( StringHelper.IsNullOrEmpty(versionLabel,true))
                {
                    if (leaf != null)
                        versionLabel = leaf.DmsRendition.Version.VersionLabel;
                    else
                        versionLabel = string.Empty;
                }


                DmsFile dmsFile = null;
                if (!ignoreCompiled && leaf != null && leaf.IsCompiled)
                {
                    dmsFile = GetCompiledOutputDmsFile(leaf);
                }
                // A null from the compiled lookup falls through to the label lookup.
                if (dmsFile != null)
                {
                    return dmsFile;
                }

                DmsFile file = null;
                using (LogTimerFactory.DMSTimer(Log, "RetrieveFile"))
                {
                    using (var vault = ServiceHelper.GetDmsMetaRepository())
                    {
                        // A label that finds nothing is retried once with the configured default
                        // label, if one is set.
                        var dmsObject = vault.VolumeGetDmsObjectFromLabel(dmsVolume, chronicleId, versionLabel);
                        if (dmsObject == null)
                        {
                            //try default
                            var deafultVersion = ConfigService.GetConfig(DefaultVersionLabelConfig, VersionLabelConfig);
                            if (!string.IsNullOrEmpty(deafultVersion?.StringValue))
                            {
                                dmsObject = vault.VolumeGetDmsObjectFromLabel(dmsVolume, chronicleId, deafultVersion.StringValue);
                            }
                        }
                        // Any object that is not a DmsFile, such as a folder, gives null.
                        file = dmsObject as DmsFile;
                    }
                }
                return file;
            }
            catch (Exception e)
            {
                Log.Error("RetrieveFile threw exception: ", e);
                throw;
            }
        }

        /// <summary>
        /// Finds the DMS file behind a compiled leaf's output path. The path is split into driver,
        /// volume and remaining path, the volume is logged into, and the file is fetched with the
        /// first content type mapped to its extension. Any exception is logged and gives null.
        /// </summary>
        private DmsFile GetCompiledOutputDmsFile(ILeafObject leaf)
        {
            try
            {
                var docViewDocument = GetDocViewDocument.Value;
                var fullPath = docViewDocument.GetCompiledPath(leaf);//<DMS>\<volume>\<directory>\<fileName>

                if (!string.IsNullOrWhiteSpace(fullPath))
                {
                    var drivermgr = ServiceHelper.DmsManager;
                    var drivername = drivermgr.GetDrivernameFromFullpath(fullPath);
                    if (drivername != null)
                    {
                        DmsVolume volume = null;
                        string directory;
                        using (var vault = ServiceHelper.GetDmsMetaRepository())
                        {
                            // The third output holds the path below the volume, including the file
                            // name, which is why the extension is taken from it below.
                            if (vault.SplitFullName(fullPath, out var driverName, out var volumeName, out directory))
                            {
                                string endpoint = drivermgr.GetDriverServiceEndpoint(driverName);
                                volume = vault.GetVolume(endpoint, volumeName);
                            }
                        }

                        if (volume != null)
                        {
                            using (LogTimerFactory.DMSTimer(Log, "GetCompiledOutputDmsFile - VolumeGetDmsFileFromPath"))
                            {
                                using (var vault = ServiceHelper.GetDmsMetaRepository())
                                {
                                    if (vault.VolumeTryLogin(vault.LoggedOnUser, volume, null) < 0)
                                    {
                                        return null;
                                    }
                                    // For example, a path ending in "cover.pdf" gives extension
                                    // "pdf". An extension that maps to no content type makes
                                    // ctypes[0] throw, which the catch below turns into null.
                                    var ext = Path.GetExtension(directory).TrimStart('.');
                                    var ctypes = vault.VolumeDosExt2ContentType(volume, ext);
                                    var contentType = ctypes[0];
                                    var file = vault.VolumeGetDmsFileFromPath(volume, directory, contentType);
                                    if (file != null)
                                    {
                                        return file;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            return null;
        }

        /// <summary>
        /// Callback for FileBusiness.BuildXml on SPL leaves. For each image leaf in the same parent
        /// folder whose file name appears among the XML's image references, it downloads the bound
        /// rendition into the session "spl" folder and rewrites the reference. Errors are logged,
        /// and the document is returned as updated so far.
        /// </summary>
        public XDocument BuildSPlXml(ILeafObject leaf, XDocument xmlDoc, string sessionFolder)
        {
                try
                {
                    //full path, do not use href only
                    var rsHRef = leaf.ParentFolder;
                    var leafHref = leaf.HRef.ToLower();
                    IDictionary<string, string> updatedImages = new Dictionary<string, string>();
                    IList<string> images = new List<string>();

                    images = GetFileBusiness.Value.GetAllImagesInXMl(xmlDoc); // session/uploads/sid/images/xxx.jpg
                        // store temp images in the folder to be accessible from the client side
                        var imagePath = Path.Combine(sessionFolder, "spl");
                        if (!Directory.Exists(imagePath))
                        {
                            Directory.CreateDirectory(imagePath);
                        }
                        // One GUID-named target path is made before the loop and passed by
                        // reference to GetFileWithContentType, which may replace it. Each later
                        // image starts from the path left by the previous one.
                        var filePath = Path.Combine(imagePath, Guid.NewGuid().ToString());

                        foreach (ILeafObject leafObj in rsHRef.Leaves)
                        {
                            var leafQHRef = leafObj.HRef.ToLower();
                            // For Spl ,it could not check out before
                            // Should Not check the images defined in the SPL.xml
                            // Need to compare file name and href in the spl.xml
                            if (leafObj.DmsRendition.ContentType.Contains("jpeg") || leafObj.DmsRendition.ContentType.Contains("jpg") || leafObj.DmsRendition.ContentType.Contains("png"))
                            {
                                var contentTypeExtension = GetContentType(leafObj);

                                // The rendition name uses forward slashes and gets the DMS
                                // extension appended when missing. For example, "vol\dir\logo"
                                // with extension "png" becomes "vol/dir/logo.png", and its last
                                // segment "logo.png" matches an XML image "LOGO.PNG" ignoring
                                // case.
                                var rendition = leafObj.DmsRendition?.FullName.Replace(Path.DirectorySeparatorChar,Path.AltDirectorySeparatorChar)
                                                ?? string.Empty;
                                if (contentTypeExtension != null && !rendition.EndsWith(contentTypeExtension))
                                {
                                    rendition = rendition + "." + contentTypeExtension;
                                }
                                var paths = rendition.Split('/');
                                var imageFileName = string.Empty;
                                if (paths.Count() > 0 && images.FirstOrDefault(file => file.Equals(paths[paths.Count() - 1], StringComparison.OrdinalIgnoreCase)) != null)
                                {
                                    imageFileName = paths[paths.Count() - 1];
                                }

                                if (paths.Count() > 0 && !string.IsNullOrEmpty(imageFileName))
                                {
                                    // The file is fetched even when the name already has a
                                    // mapping. Only the first mapping per name is kept, and the
                                    // XML is updated with the whole map after each match.
                                    GetFileWithContentType(leafObj, ref filePath);
                                    if (!updatedImages.ContainsKey(imageFileName))
                                    {
                                        //First Time, Add the happened images- this contains the full path with version binding
                                        updatedImages.Add(imageFileName, filePath);
                                    }

                                    GetFileBusiness.Value.UpdateImagesInXML(ref xmlDoc, updatedImages);
                                }
                            }
                        }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }

            return xmlDoc;
        }

        /// <summary>
        /// Returns a file extension, not a content type. It starts from the lowered content type
        /// and replaces it with the vault's extension mapping when the volume login succeeds. A
        /// failed login returns the lowered content type unchanged, and a missing volume or any
        /// exception returns null.
        /// </summary>
        protected string GetContentType(ILeafObject leaf)
        {
            if (leaf != null && leaf.DmsRendition != null && leaf.DmsRendition.ContentType != null)
            {
                try
                {
                    var extension = leaf.DmsRendition.ContentType.ToLower();
                    var serviceEndpoint = GetServiceHelper.Invoke().DmsManager.GetDriverServiceEndpoint(leaf.FileObject.Dms);
                    var volObj = GetServiceHelper.Invoke().DmsManager.GetVolume(serviceEndpoint, leaf.DmsRendition.Volume);
                    if (volObj == null)
                    {
                        return null;
                    }
                    var loggedIn = GetServiceHelper.Invoke().DmsManager.LoginProcedure(volObj, null);
                    if (loggedIn)
                    {
                        using (LogTimerFactory.DMSTimer(Log, "GetContentType"))
                        {
                            using (var vault = GetServiceHelper.Invoke().GetDmsMetaRepository())
                            {
                                extension = vault.VolumeContentType2DosExt(volObj, leaf.DmsRendition.ContentType.ToLower());
                            }
                        }
                    }
                    return extension;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetContentType threw exception: ", e);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves the leaf's DmsFile through DocViewDocument, which may also change sTarget. It
        /// then downloads the rendition with the leaf's content type to sTarget. Failures are
        /// logged and swallowed, so callers cannot tell whether the file was written.
        /// </summary>
        protected void GetFileWithContentType(ILeafObject leaf, ref string sTarget)
        {
            try
            {
                using (var vault = GetServiceHelper.Invoke().GetDmsMetaRepository())
                {
                    var document = GetDocViewDocument.Value;
                    // no conversion here, so no Messages or Status logic should be affected by using document
                    document.GetDocument(leaf, ref sTarget);
                    vault.FileGetFileWithContentType(document.DmsFile, leaf.DmsRendition.ContentType, sTarget);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        #region extended access helpers

        /// <summary>
        /// Answers from the user's extended access privileges for the submission. A disabled
        /// feature, a non-positive key or an unknown user grants access. A leaf absent from the
        /// model is granted, and a listed leaf is granted only when its value is NotAvailable.
        /// </summary>
        private bool IsGrantedExtendedAccess(long submissionKey, long leafNodeKey)
        {
            if (!VLMExtendedAccessEnabled)
            {
                return true;
            }

            if (submissionKey <= 0 || leafNodeKey <= 0)
            {
                return true;
            }

            ExtendedAccessPrivilegesModel model = null;
            var leafNodeKeyAsString = leafNodeKey.ToString();
            var submissionKeyAsString = submissionKey.ToString();
            ICacheManager manager = null;
            string userName = ServiceHelper.LoginService?.User?.Name;
            if (!string.IsNullOrEmpty(userName))
            {
                // Caching needs a user name. Without one, the privileges are fetched on every
                // call.
                manager = CacheFactory.GetCacheManager(userName, VLMExtendedAccessCacheManager);
                if (manager != null && manager.Contains(submissionKeyAsString))
                {
                    model = manager.GetData(submissionKeyAsString) as ExtendedAccessPrivilegesModel;
                }
            }

            if (model == null)
            {
                var userKey = ServiceHelper.LoginService?.User?.ID ?? 0;
                if (userKey <= 0)
                {
                    return true;
                }

                // The model fetched on a cache miss is stored for VLMExtendedAccessCacheDuration.
                // A null model is not cached and leads to granting.
                model = ApplicationExplorerFunc.Invoke().GetExtendedAccessPrivilege(submissionKey, userKey, true);

                if (manager != null && model != null)
                {
                    manager.AddOrUpdate(submissionKeyAsString, model, VLMExtendedAccessCacheDuration);
                }
            }

            if (model != null)
            {
                var m = model.LeafMember.FirstOrDefault(x => x.Key == leafNodeKeyAsString);
                if (m == null)
                {
                    return true;
                }

                return m.Value == ExtendedAccessValueEnum.NotAvailable;
            }

            return true;
        }

        /// <summary>
        /// Reads an appSettings value as a TimeSpan. For example, "01:00:00" gives one hour, while
        /// a missing, empty or unparsable value gives the default.
        /// </summary>
        public static TimeSpan GetTimeSpanConfiguration(string key, TimeSpan defaultValue)
        {
            var value = ConfigurationManager.AppSettings[key];
            if (!string.IsNullOrEmpty(value) && TimeSpan.TryParse(value, out var result))
            {
                return result;
            }
            return defaultValue;
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any case. Anything else, including a missing
        /// key, gives the default, and a null default becomes false.
        /// </summary>
        public static bool GetBooleanConfiguration(string key, bool? defaultValue)
        {
            var defaultVal = defaultValue ?? default(bool);
            var value = ConfigurationManager.AppSettings[key];
            if (bool.TryParse(value, out var result))
            {
                return result;
            }
            return defaultVal;
        }

        #endregion extended access helpers

        /// <summary>
        /// Disposes the cached service helper and config service and clears most factories and Lazy
        /// properties. Afterwards TrsApplication yields null and the cleared Lazy properties are
        /// null, so further calls fail. GetFileBusiness, CacheFactoryFunc, ApplicationExplorerFunc
        /// and the repository Lazy are left as they are.
        /// </summary>
        public void Dispose()
        {
            _serviceHelper?.Dispose();
            GetServiceHelper = null;
            _trsApplication = null;
            GetTrsApplication = null;
            ObjectGenerator = null;
            GetApplication = null;
            GetDocViewDocument = null;
            _configService?.Dispose();
            GetConfigService = null;
            GetDmsDocument = null;
            GetDmsRendition = null;
            GetApplicationExplorer = null;
        }
    }
}
