/*
 * Compiles an eCTD submission: it builds the XML documents from templates and node groups, places
 * a leaf element for each leaf, copies leaf files into the DMS working submission folder and fills
 * in checksums. ProcessTemplateHolder expands node groups into the template holders of a document.
 * ProcessLeaves chooses and orders the leaves, and ProcessLeaf positions each leaf element. Copy
 * writes each rendition once per target path, then queues a checksum job on
 * _leavesToUpdateCheckSum, which UpdateCheckSumForTheListOfLeaves drains in the background until
 * _notFinishListLeavesNeedUpdateCheckSumYet is cleared and the queue is empty. ProcessLeaf writes
 * sort, compile and lifecycle attributes that AdjustSortOrder and CleanupNonCompiledLeaves read,
 * and RemoveUnusedAttributes strips them, so it must run after both. _copied and _copiedLeaf
 * record the target paths and leaf IDs already written, and nearly all services are resolved
 * lazily through the injected BaseCompilerService.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Compile;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using Unity;
using System.Reflection;
using System.Collections;
using System.Text.RegularExpressions;
using System.Configuration;
using System.Collections.Concurrent;
using System.Threading;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Utility.Helper;
using LeafObject = VELTATIA.TRS.Common.Core.Logic.LeafObject;
using LeafObjectCollection = VELTATIA.TRS.Common.Core.Logic.LeafObjectCollection;
using static VELTATIA.TRS.eCTD.Core.Base.Model.EntityContainer;

using System.Xml.Xsl;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.eCTD.Core.Base.Agents;
using VELTATIA.TRS.eCTD.Core.Base.Dms;
using VELTATIA.TRS.eCTD.Core.Base.Xml;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Utilities;
using Microsoft.Win32;
using XmlElement = System.Xml.XmlElement;
using XmlDocument = System.Xml.XmlDocument;
using Directory = VELTATIA.TRS.eCTD.Core.Base.Dms.Directory;
using File = VELTATIA.TRS.eCTD.Core.Base.Dms.File;
using FileNotFoundException = VELTATIA.TRS.eCTD.Core.Base.Dms.FileNotFoundException;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;
using IAttributeMapping = VELTATIA.TRS.Common.Core.Interface.IAttributeMapping;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.Compile.IConfigurationSettings;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
using IServerRegion = VELTATIA.TRS.Common.Region.Core.Base.Interface.IServerRegion;
using INodeGroup = VELTATIA.TRS.Common.Core.Interface.INodeGroup;
using ITemplate = VELTATIA.TRS.eCTD.Core.Interface.Agents.ITemplate;
using Path = System.IO.Path;
using DmsRendition = VELTATIA.TRS.WCF.DMS.Domain.DmsRendition;
using DmsVersion = VELTATIA.TRS.WCF.DMS.Domain.DmsVersion;

namespace VELTATIA.TRS.eCTD.Core.Base.Compile
{
    public class BaseCompiler : SubmissionBase, IBaseCompiler
    {
        /// <summary>
        /// Set from the UseLocalChecksum app setting in both constructors. When true, Copy hashes
        /// the source's local copy with HashName and passes that value to the queued checksum job.
        /// </summary>
        internal bool _useLocalChecksum;
        private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// GetTemplateHolderNode removes this marker where it touches an attribute quote and turns
        /// every other occurrence into one space. It does so only when metadata values are not
        /// trimmed.
        /// </summary>
        protected const string DosageFormSeparator = "&&DFDSSEP&&";
        private const string ManuallyValidatedProperty = "ManuallyValidated";
        /// <summary>
        /// Format for the cache key that ClearCachedIndexfile checks. {0} is the path's
        /// FullNameWithoutVolume, so a path "apps/0001/index.xml" gives "HasFileCacheKey:
        /// apps/0001/index.xml".
        /// </summary>
        private const string HasFileCacheKey = "HasFileCacheKey: {0}";
        private XmlDocument _rO22Xml;
        private XmlNamespaceManager _rO22NameSpaceManager;
        /// <summary>
        /// IDs of leaves that Copy decided to compile. An ID is added before the file is written,
        /// so it stays here even if writing later fails. IsCompiled and IsAnyCompiled search the
        /// list linearly, and nothing prevents the same ID from being added twice.
        /// </summary>
        public ArrayList arrCompiled = new ArrayList();
        /// <summary>
        /// Leaf handle IDs as strings, added by Copy only in customized compilation. When a target
        /// file opens and the leaf is also compiling, the same ID is added twice.
        /// </summary>
        public ArrayList customizedCompilationLeaves = new ArrayList();
        /// <summary>
        /// Maps a target file's full name to the IFilePath of the first source written there; later
        /// sources never overwrite it. CopiedContains uses it to stop Copy from writing the same
        /// target twice, and CopiedValidate uses it to tell duplicate hrefs apart.
        /// </summary>
        protected Hashtable _copied = new Hashtable();
        /// <summary>
        /// Leaf IDs already written. For a reference leaf the referenced leaf's LeafID is stored
        /// instead. CopiedValidate returns without a warning for any leaf whose ID is listed here.
        /// </summary>
        protected ArrayList _copiedLeaf = new ArrayList();

        /// <summary>
        /// queue of leaves that need to be updated CheckSum
        /// </summary>
        public ConcurrentQueue<Tuple<ILeafElement, bool, IFile, DmsRendition, string>> _leavesToUpdateCheckSum =
            new ConcurrentQueue<Tuple<ILeafElement, bool, IFile, DmsRendition, string>>();

        /// <summary>
        /// this value is switched line before UpdateCheckSumForTheListOfLeaves task finish
        /// </summary>
        public bool _notFinishListLeavesNeedUpdateCheckSumYet = true;

        /// <summary>
        /// Filled once by the Leaves getter and cleared only by Dispose, so leaves added to the
        /// submission later are not picked up.
        /// </summary>
        protected ILeaf[] _leaves = null;
        /// <summary>
        /// Built on first use by GetAttributeMappingCollection and then reused for every
        /// ImportAttributes call.
        /// </summary>
        private AttributeMappingCollection _attributeMappingCollection = null;
        private bool _isCustomizedCompilation = false;
        private bool _isPreCompilation = false;
        /// <summary>
        /// Filled by GetIdLeafManuallyValidated with the ID attribute of each element whose
        /// manuallyValidated attribute it reads as true. Nothing in this class clears it.
        /// </summary>
        public IList<string> listManuallyBaseCompiler = new List<string>();
        private bool _isCompileSection = false;
        /// <summary>
        /// When IsCompileSection is set, ProcessLeaves and UpdateChecksum keep only leaves whose
        /// handle ID matches an entry here. Entries are cast to ILeaf, so every item must implement
        /// it.
        /// </summary>
        private IList _sectionCompiledLeaves = new ArrayList();
        /// <summary>
        /// Read by ProcessLeaves in pre-compilation. Entries are cast to ILeafObject there, not to
        /// ILeaf.
        /// </summary>
        private IList _preCompilationLeaves = new ArrayList();
        /// <summary>
        /// Map from leaf ID to status, taken once on first use by LeavesStatus. Later status
        /// changes, such as those made by SetLeafCompiled, do not appear in it.
        /// </summary>
        private Hashtable _leavesStatus = null;

        /// <summary>
        /// Set by the three-argument constructor from the XML submission's regional document.
        /// CreateRegionalLeafElement takes the regional checksum from its DMS file when both are
        /// present.
        /// </summary>
        public virtual IRegionalXmlDocument RegionalXmlDocument { get; set; }
        /// <summary>
        /// Copy reads this document without a null check whenever it handles an ELNEREN leaf, so it
        /// must be assigned before any such leaf is copied.
        /// </summary>
        public virtual IElnerenXmlDocument ElnerenXmlDocument { get; set; }

        /// <summary>
        /// When true, Copy and IsCompiling take existing files from the origin destination or from
        /// the index-R0-2 binaries instead of the current target folder, and Copy records the
        /// handled leaf IDs in customizedCompilationLeaves.
        /// </summary>
        public virtual bool IsCustomizedCompilation
        {
            get { return _isCustomizedCompilation; }
            set { _isCustomizedCompilation = value; }
        }

        /// <summary>
        /// When true, and IsCompileSection is false, ProcessLeaves uses PreCompilationLeaves and
        /// ignores the collection passed to it.
        /// </summary>
        public virtual bool IsPreCompilation
        {
            get { return _isPreCompilation; }
            set { _isPreCompilation = value; }
        }

        public XmlDocument RO22Xml
        {
            get { return _rO22Xml; }
            set { _rO22Xml = value; }
        }

        public XmlNamespaceManager RO22NameSpaceManager
        {
            get { return _rO22NameSpaceManager; }
            set { _rO22NameSpaceManager = value; }
        }

        /// <summary>
        /// Built on first read from the submission's leaf collection, skipping placeholders, and
        /// then cached. The final cast to Leaf[] needs every object returned by CreateLeaf2Param to
        /// be a Leaf; otherwise ToArray throws InvalidCastException.
        /// </summary>
        public virtual ILeaf[] Leaves
        {
            get
            {
                if (_leaves == null)
                {
                    LeafObjectCollection leaves = _ectdSubmission.Leaves as LeafObjectCollection;
                    ArrayList arrayList = new ArrayList(leaves.Count);
                    foreach (ILeafObject leafObject in (ArrayList) leaves)
                    {
                        if (leafObject.IsPlaceholder)
                            continue;
                        arrayList.Add(CreateLeaf2Param(this, leafObject));
                    }
                    _leaves = (Leaf[]) arrayList.ToArray(typeof (Leaf));
                }
                return _leaves;
            }
        }

        /// <summary>
        /// Snapshot of leaf ID to status from Leaves, taken on first read. IsFinalized answers from
        /// this snapshot, so statuses changed during compilation are not seen.
        /// </summary>
        protected virtual Hashtable LeavesStatus
        {
            get
            {
                if (_leavesStatus == null)
                {
                    _leavesStatus = new Hashtable();
                    foreach (ILeaf ILeaf in Leaves)
                    {
                        if (ILeaf.Handle.IsPlaceholder)
                        {
                            continue;
                        }
                        _leavesStatus[ILeaf.Id] = ILeaf.Status;
                    }
                }
                return _leavesStatus;
            }
        }

        public virtual bool IsCompileSection
        {
            get { return _isCompileSection; }
            set { _isCompileSection = value; }
        }

        public virtual IList SectionCompiledLeaves
        {
            get { return _sectionCompiledLeaves; }
            set { _sectionCompiledLeaves = value; }
        }

        public virtual IList PreCompilationLeaves
        {
            get { return _preCompilationLeaves; }
            set { _preCompilationLeaves = value; }
        }

        private IDocumentProcessor _documentProcessor = null;

        /// <summary>
        /// Created on first use from Settings.Context and reused afterwards. Copy runs it on each
        /// leaf of this submission before reading that leaf's local copy.
        /// </summary>
        public IDocumentProcessor DocumentProcessor
        {
            get
            {
                if (_documentProcessor == null) _documentProcessor = CreateDocumentProcessorWithContext(Settings.Context);
                return _documentProcessor;
            }
        }

        /// <summary>
        /// Null when Settings is not a ConfigurationSettings. Most callers dereference it directly,
        /// so they need that concrete type.
        /// </summary>
        public virtual ConfigurationSettings CompileSettings
        {
            get { return Settings as ConfigurationSettings; }
        }

        /// <summary>
        /// The submission's hash algorithm name, or "md5" when that name is null or reading it
        /// throws. Copy uses it for local checksums, UpdateCheckSum gives it to the delegate
        /// helper, and CreateRegionalLeafElement lower-cases it for ChecksumType.
        /// </summary>
        public virtual string HashName
        {
            get
            {
                try
                {
                    return _ectdSubmission.HashAlgorithmName ?? "md5";
                }
                catch
                {
                    return "md5";
                }
            }
        }

        /// <summary>
        /// Wraps the regional root folder through GetFolder.CreateInstance, making a new wrapper on
        /// every read. Throws when the regional node group has no root folder.
        /// </summary>
        public virtual IFolder RegionalFolder
        {
            get
            {
                IFolderObject rootFolder = Handle.RegionalNodeGroup.RootFolder;
                if (rootFolder == null) throw new Exception("Regional folder not found");
                return GetFolder.CreateInstance(rootFolder, this);
            }
        }

        public virtual IFolder IchFolder
        {
            get
            {
                IFolderObject rootFolder = Handle.IchNodeGroup.RootFolder;
                if (rootFolder == null) throw new Exception("ICH folder not found");
                return GetFolder.CreateInstance(rootFolder, this);
            }
        }

        /// <summary>
        /// Filled by Unity property injection. Almost every factory property below reads its Value,
        /// so they throw until injection has happened. Dispose disposes the value only if it was
        /// created, then sets the property to null.
        /// </summary>
        [Dependency]
        public Lazy<BaseCompilerDependency> BaseCompilerService { get; set; }

        public Func<IAttributeMapping> CreateAttributeMapping
        {
            get { return BaseCompilerService.Value.CreateAttributeMapping; }
        }

        public Func<IContext, IDocumentProcessor> CreateDocumentProcessorWithContext
        {
            get { return BaseCompilerService.Value.CreateDocumentProcessorWithContext; }
        }

        public Func<ITemplate, ISchema> CreateTemplateSchemaWithTemplate
        {
            get { return BaseCompilerService.Value.CreateTemplateSchemaWithTemplate; }
        }

        private IFile _dmsFile;

        /// <summary>
        /// The DMS file service is fetched once and cached. The returned delegate reads the field
        /// each time it is called, so every caller shares one service object. When the dependency
        /// has no GetDmsFile factory, the delegate returns null.
        /// </summary>
        public Func<IFile> GetFileService
        {
            get
            {
                if (_dmsFile == null && BaseCompilerService.Value.GetDmsFile != null)
                {
                    _dmsFile = BaseCompilerService.Value.GetDmsFile();
                }
                return () => _dmsFile;
            }
        }

        public Func<IDirectoryPath, ILeaf, DmsRendition, IFile, DelegateHelper> CreateDelegateHelperWith4Params
        {
            get { return BaseCompilerService.Value.CreateDelegateHelperWith4Params; }
        }

        public Func<IDirectoryPath, ILeaf, IFile, DelegateHelper> CreateDelegateHelper3ParamsWithoutRendition
        {
            get { return BaseCompilerService.Value.CreateDelegateHelper3ParamsWithoutRendition; }
        }

        public Func<IDirectoryPath, ILeaf, DelegateHelper> CreateDelegateHelperWith2ParamsAppPathLeaf
        {
            get { return BaseCompilerService.Value.CreateDelegateHelperWith2ParamsAppPathLeaf; }
        }

        public Func<VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings, DmsFile, ContentType, IFile> CreateFileWith3Params
        {
            get { return BaseCompilerService.Value.CreateFileWith3Params; }
        }

        public Func<FileRow, VELTATIA.TRS.eCTD.Core.Interface.Model.IFile> CreateModelFile
        {
            get { return BaseCompilerService.Value.CreateModelFile; }
        }

        public Func<IXmlSubmission, XmlDocument, ISchema, IXmlDocument> CreateXmlDocument3ParamsXmlSubmissionXmlDocumentSchema
        {
            get { return BaseCompilerService.Value.CreateXmlDocument3ParamsXmlSubmissionXmlDocumentSchema; }
        }

        public Func<AttributeMappingCollection> CreateAttributeMappingCollection
        {
            get { return BaseCompilerService.Value.CreateAttributeMappingCollection; }
        }

        public Func<IAttributeNames> CreateAttributeNames
        {
            get { return BaseCompilerService.Value.CreateAttributeNames; }
        }

        public Func<ITemplateMapping> CreateTemplateMapping
        {
            get { return BaseCompilerService.Value.CreateTemplateMapping; }
        }

        /// <summary>
        /// Created on first read and cached. Stays null when the dependency offers no
        /// GetServiceHelper factory, and callers such as Copy and ImportAttributes do not check for
        /// that.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && BaseCompilerService.Value.GetServiceHelper != null)
                {
                    _serviceHelper = BaseCompilerService.Value.GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        private IServiceHelper _serviceHelper;

        /// <summary>
        /// Caches the first folder object produced by the inherited CreateFolder factory.
        /// RegionalFolder and IchFolder use it only to call CreateInstance.
        /// </summary>
        protected IFolder GetFolder
        {
            get
            {
                if (_folder == null && CreateFolder != null)
                {
                    _folder = CreateFolder();
                }
                return _folder;
            }
        }

        private IFolder _folder;

        /// <summary>
        /// Cached XML folder helper. ProcessLeaf calls Open on it for each leaf's parent element.
        /// </summary>
        protected VELTATIA.TRS.eCTD.Core.Interface.Xml.IFolder GetXmlFolder
        {
            get
            {
                if (_xmlFolder == null && BaseCompilerService.Value.CreateXmlFolder != null)
                {
                    _xmlFolder = BaseCompilerService.Value.CreateXmlFolder();
                }
                return _xmlFolder;
            }
        }

        private VELTATIA.TRS.eCTD.Core.Interface.Xml.IFolder _xmlFolder;

        /// <summary>
        /// Cached compile service. CreateLeafElement uses it to get file rows and build leaf
        /// elements, and UpdateCheckSum uses it to write checksums.
        /// </summary>
        protected CompileService GetCompileService
        {
            get
            {
                if (_compileService == null && BaseCompilerService.Value.CreateCompileService != null)
                {
                    _compileService = BaseCompilerService.Value.CreateCompileService();
                }
                return _compileService;
            }
        }

        private CompileService _compileService;

        [Dependency]
        public Lazy<MetaDataDependency> MetaDataService { get; set; }

        public IXmlMetadataRepository GetXmlMetadataRepository()
        {
            return MetaDataService.Value.GetXmlMetadataRepository.Value;
        }

        public Func<IMetaData> CreateMetaData
        {
            get { return BaseCompilerService.Value.CreateMetaData; }
        }

        public new IXmlServices CreateXmlService
        {
            get { return BaseCompilerService.Value.CreateXmlService.Value; }
        }

        public Func<IXmlElement, ILeafElement> CreateLeafElementInstance
        {
            get { return BaseCompilerService.Value.CreateLeafElementInstance; }
        }

        /// <summary>
        /// The delegate resolves the lazy driver only when it is called, not when the property is
        /// read.
        /// </summary>
        public new Func<IDriver> CreateDriver
        {
            get { return () => BaseCompilerService.Value.DriverService.Value; }
        }

        /// <summary>
        /// Hides the base member so that ProcessLeaves and FindOrGenerateFileFromIndexR022 wrap
        /// leaf objects with CreateLeaf2Param.
        /// </summary>
        public new Func<ISubmissionBase, ILeafObject, ILeaf> CreateAgentsLeafWith2Params
        {
            get { return CreateLeaf2Param; }
        }

        public Func<LeafCollection> LeafCollectionObject
        {
            get { return BaseCompilerService.Value.LeafCollectionObject; }
        }

        public IDriver DriverService => BaseCompilerService.Value.DriverService.Value;

        [Dependency]
        public Lazy<ICacheFactory> CacheFactory { get; set; }

        /// <summary>
        /// Fetched from the factory on every read, named after the full type name of DirectoryPath.
        /// ClearCachedIndexfile uses it to drop cached false entries.
        /// </summary>
        protected ICacheManager CacheManager
        {
            get
            {
                return CacheFactory.Value.GetCacheManager(typeof (DirectoryPath).FullName);
            }
        }

        public bool UseLocalChecksum { get { return _useLocalChecksum; } set{ _useLocalChecksum = value;} }

        [Dependency]
        public Func<IDBDmsRenditionRepository> GetDBDmsRenditionRepository { get; set; }
        /// <summary>
        /// Created on first read when a factory was injected, and null otherwise.
        /// UpdateDocumentStatus uses it to store rendition status changes.
        /// </summary>
        protected IDBDmsRenditionRepository DBDmsRenditionRepository
        {
            get
            {
                if (_dbDmsRenditionRepository == null && GetDBDmsRenditionRepository != null)
                {
                    _dbDmsRenditionRepository = GetDBDmsRenditionRepository();
                }
                return _dbDmsRenditionRepository;
            }
        }
        private IDBDmsRenditionRepository _dbDmsRenditionRepository;

        /// <summary>
        /// Assigns no submission and reads no app settings. Members that need _ectdSubmission or
        /// Settings cannot be used until these are set elsewhere.
        /// </summary>
        public BaseCompiler()
        {
        }

        /// <summary>
        /// Convert.ToBoolean(null) returns false, so a missing UseLocalChecksum setting turns local
        /// checksums off; text that is not a boolean throws FormatException here. A missing
        /// FileTypeSupportValidateChecksum gives null, which turns the checksum comparison in Copy
        /// off.
        /// </summary>
        public BaseCompiler(IApplicationBase application, ISubmission submission, IXmlSubmission xmlSubmission)
            : base(application, xmlSubmission)
        {
            _ectdSubmission = submission;
            RegionalXmlDocument = _xmlSubmission?.Documents?.Regional;
            UseLocalChecksum = Convert.ToBoolean(ConfigurationManager.AppSettings["UseLocalChecksum"]);
            FileTypeAllowedValidateChecksum =
                Convert.ToString(ConfigurationManager.AppSettings["FileTypeSupportValidateChecksum"]);
        }

        /// <summary>
        /// Same as the other constructor except that RegionalXmlDocument is not assigned.
        /// </summary>
        public BaseCompiler(IApplicationBase application, ISubmission submission)
            : base(application)
        {
            _ectdSubmission = submission;
            UseLocalChecksum = Convert.ToBoolean(ConfigurationManager.AppSettings["UseLocalChecksum"]);
            FileTypeAllowedValidateChecksum =
                Convert.ToString(ConfigurationManager.AppSettings["FileTypeSupportValidateChecksum"]);
        }

        /// <summary>
        /// Clears the target submission directory only when the job option DeleteBeforeCompile is
        /// set. Failures are reported as compile errors and then rethrown, which stops the
        /// compilation.
        /// </summary>
        protected virtual void Initialize()
        {
            try
            {
                if (!CompileSettings.Job.Options.DeleteBeforeCompile) return;

                ((IFileSystem) CompileSettings.TargetSubmissionDirectory).Initialize(this);
            }
            catch (Exception exception)
            {
                CompileSettings.Logger.CompileError(this, exception, "Error.Compile.Initilize.Failed");
                throw;
            }
        }

        /// <summary>
        /// Removes from the DMS working submission folder every node the XML submission does not
        /// reference. A file is deleted straight away, but a directory only once it is empty.
        /// Reversing the traversal order puts nested entries before the directories that hold them
        /// when the traversal lists parents first, which lets IsEmpty become true. A failure on one
        /// node is logged as a compile error and the loop goes on; a failure outside the loop is
        /// logged and rethrown.
        /// </summary>
        protected virtual void DeleteExtraFiles()
        {
            try
            {
                Log.Info("Begin DeleteExtraFiles");
                if (!Settings.Job.Options.DeleteExtraFiles) return;

                IEnumerable<FileSystem> extraNodes =
                    VELTATIA.TRS.Common.Utility.Helper.Collections.Enumerable.Traverse(GetChildren(Settings.DmsWorkingSubmissionDirectory), GetChildren).Where(IsExtraNodes).
                        Reverse();

                foreach (var extraNode in extraNodes)
                {
                    var col = extraNode as Directory;

                    try
                    {
                        if (col == null || col.IsEmpty)
                        {
                            Log.DebugFormat("Deleting file '{0}'",extraNode.FullName);
                            extraNode.Delete();
                        }
                    }
                    catch (Exception exception)
                    {
                        Settings.Logger.CompileError(this, exception, (col == null) ? "Error.Compile.DeleteFile.Failed.1" : "Error.Compile.DeleteDirectory.Failed.1", new object[]{extraNode.FullName});
                    }
                }
                Log.Info("End DeleteExtraFiles");
            }
            catch (Exception e)
            {
                Log.Error("DeleteExtraFiles threw exception: ", e);
                throw;
            }
        }

        /// <summary>
        /// Every directory counts as extra, so directories are held back only by the empty check in
        /// DeleteExtraFiles. A file counts as extra only when XmlSubmission does not contain it.
        /// </summary>
        private bool IsExtraNodes(IFileSystem node)
        {
            IFile file = node as Dms.File;
            return (file == null) || (XmlSubmission.Contains(file) == false);
        }

        /// <summary>
        /// Only directories have children; any other node yields an empty sequence, which ends the
        /// traversal there.
        /// </summary>
        private IEnumerable<FileSystem> GetChildren(IFileSystem node)
        {
            Directory directory = node as Directory;
            return (directory == null)
                       ? System.Linq.Enumerable.Empty<FileSystem>()
                       : directory.GetFileSystems().Cast<FileSystem>();
        }

        /// <summary>
        /// Removes, depth first, each element whose internalNeedToBeCompiled attribute parses as
        /// false. ProcessLeaf writes that attribute with bool.ToString(), so "False" is removed and
        /// "True" is kept. A value that does not parse keeps the element.
        /// </summary>
        public virtual void CleanupNonCompiledLeaves(IXmlElement parent)
        {
            // The children are copied first because RemoveChild would otherwise change the
            // collection being enumerated.
            var children = new List<IXmlElement>(parent.ChildElements);
            foreach (IXmlElement child in children)
            {
                if (child.ChildElements.Any<IXmlElement>())
                {
                    CleanupNonCompiledLeaves(child);
                }
                if (child.HasAttribute("internalNeedToBeCompiled"))
                {
                    bool flag = true;
                    string attribute = child.GetAttribute("internalNeedToBeCompiled");
                    if (bool.TryParse(attribute, out flag))
                    {
                        if (!flag)
                        {
                            lock (parent)
                            {
                                parent.RemoveChild(child);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each mapping whose TemplateNodeId occurs as an element name, opening and closing
        /// tags with that name are renamed to ElementName in the serialized text. The document is
        /// then reloaded from that text, replacing its content. Without mappings the document is
        /// left unchanged.
        /// </summary>
        public virtual void ReplaceTemplateMappings(XmlDocument xmlDocument)
        {
            XmlNodeList xmlNodeList = xmlDocument.SelectNodes("//*");
            // Collects each distinct element name in the document once. The capacity of half the
            // element count is only an initial size.
            ArrayList arrayList = new ArrayList((xmlNodeList.Count/2));
            foreach (XmlElement xmlElement in xmlNodeList)
            {
                if (!arrayList.Contains(xmlElement.Name)) arrayList.Add(xmlElement.Name);
            }
            string outerXml = xmlDocument.OuterXml;
            ITemplateMapping[] templateMappings = CreateTemplateMapping().GetTemplateMappings();
            // Without mappings the method returns before LoadXml, so the document keeps its
            // current nodes.
            if (templateMappings == null)
            {
                return;
            }
            foreach (ITemplateMapping templateMapping in templateMappings)
            {
                if (arrayList.Contains(templateMapping.TemplateNodeId))
                {
                    // For TemplateNodeId "abc" and ElementName "m1", "<abc " becomes "<m1 " and
                    // "</abc>" becomes "</m1>". The close group needs whitespace, "/" or ">" after
                    // the name, so "<abcd>" is left alone. Since "<" in text content is serialized
                    // as "&lt;", only tags match.
                    string pattern = string.Format(@"(?<open></?){0}(?<close>[\s/>])", templateMapping.TemplateNodeId);
                    string replacement = string.Format(@"${{open}}{0}${{close}}", templateMapping.ElementName);
                    outerXml = Regex.Replace(outerXml, pattern, replacement);
                }
            }
            // LoadXml replaces the whole content, so any XmlNode references taken from the
            // document before this call no longer belong to it.
            xmlDocument.LoadXml(outerXml);
        }

        /// <summary>
        /// Loads the template XML, optionally passed through AddDefaultNamespace, and returns the
        /// child nodes of its first body element. A template without a body element makes this
        /// throw NullReferenceException.
        /// </summary>
        public virtual XmlNodeList GetTemplateNode(IEctdTemplate template, bool addDefaultNamespace = false)
        {
            XmlDocument doc = new XmlDocument();
            string templateXml = template.TemplateXml;
            if (addDefaultNamespace)
            {
                templateXml = AddDefaultNamespace(templateXml);
            }
            doc.LoadXml(templateXml);
            XmlNodeList elementsByTagName = doc.GetElementsByTagName("body");
            XmlNode first = elementsByTagName[0];
            return first.ChildNodes;
        }

        /// <summary>
        /// Returns the text unchanged. GetTemplateNode and GetTemplateHolderNode call it so that a
        /// subclass can add a namespace before the XML is parsed.
        /// </summary>
        public virtual string AddDefaultNamespace(string xml)
        {
            return xml;
        }

        /// <summary>
        /// A non-empty schema header is loaded as is. Otherwise a self-closing root element is
        /// built: prefix "ectd", root "ectd", namespace N and xlink namespace X give &lt;ectd:ectd
        /// xmlns:ectd="N" xmlns:xlink="X"  /&gt;. Without a prefix the namespace becomes the
        /// default xmlns.
        /// </summary>
        public virtual XmlDocument XmlTemplate(ISchema schema)
        {
            string header = schema.Header;
            if ((header == null) || (header.Length == 0))
            {
                string rootNodeName = schema.RootNodeName;
                string prefix = schema.Prefix;
                string ns = schema.Namespace;
                if ((prefix != null) && (prefix.Length > 0))
                {
                    header = "<" + prefix + ":" + rootNodeName + " ";
                    header = header + "xmlns:" + prefix + "=\"" + ns + "\" ";
                }
                else
                {
                    header = "<" + rootNodeName + " ";
                    header = header + "xmlns=\"" + ns + "\" ";
                }
                header = header + "xmlns:xlink=\"" + schema.XLinkNamespace + "\" ";
                header += " />";
            }
            XmlDocument document = new XmlDocument();
            document.LoadXml(header);
            return document;
        }

        /// <summary>
        /// Removes, through the whole subtree, the attributes used only while compiling, including
        /// every attribute whose lower-cased name starts with "autotitle". It also removes
        /// internalSortOrder, internalNeedToBeCompiled and internalLifeCycleOrigin, so
        /// AdjustSortOrder and CleanupNonCompiledLeaves must run before it.
        /// </summary>
        protected virtual void RemoveUnusedAttributes(XmlElement element)
        {
            element.RemoveAttribute("title");
            IEnumerable<XmlAttribute> autoTitleAttributes = from XmlAttribute attribute in element.Attributes
                                                            where attribute.Name.ToLower().StartsWith("autotitle")
                                                            select attribute;
            if (autoTitleAttributes.Any())
            {
                // ToList takes a copy because removing attributes while enumerating the live
                // attribute collection would break the enumeration.
                foreach (XmlAttribute attribute in autoTitleAttributes.ToList())
                {
                    element.RemoveAttribute(attribute.Name);
                }
            }
            element.RemoveAttribute("alternatetitle");
            element.RemoveAttribute("templatenodeid");
            element.RemoveAttribute("leafnode");
            element.RemoveAttribute("elneren");
            element.RemoveAttribute("nodeextension");
            element.RemoveAttribute("leafpath");
            element.RemoveAttribute("customfolder");
            element.RemoveAttribute("label");
            element.RemoveAttribute("show");
            element.RemoveAttribute("nodetype");
            element.RemoveAttribute("filename");
            element.RemoveAttribute("isSubFolder");
            element.RemoveAttribute("extendedTitle");
            element.RemoveAttribute("includeEmptyNodes");
            element.RemoveAttribute("dosageformtemp");
            element.RemoveAttribute("dosagestrengthtemp");
            element.RemoveAttribute("fixedTitle");
            element.RemoveAttribute("internalSortOrder");
            element.RemoveAttribute("internalNeedToBeCompiled");
            element.RemoveAttribute("internalLifeCycleOrigin");
            element.RemoveAttribute("isZA32rnodeextension");
            // Children are processed one at a time, because the document is not thread-safe; the
            // array snapshot keeps the loop apart from the live child list.
            Parallel.ForEach((from XmlNode child in element.ChildNodes
                              select child
                             ).ToArray<XmlNode>()
                        , new ParallelOptions { MaxDegreeOfParallelism = 1 }    //maximum number of concurrent tasks 
                        , child =>
                        {
                            if (child is XmlElement)
                                RemoveUnusedAttributes((XmlElement)child);
                        });
        }

        /// <summary>
        /// Sorts each level after its children have been sorted. A child with internalSortOrder
        /// "seq-order" is keyed by the integer seq and then the numeric order. SortedList keeps the
        /// seq keys ascending, and each list is ordered by number. Example: A "2-1", B "1-5", C
        /// "1-2" gives [C,B,A], reversed to [A,B,C]. Prepending A, then B, then C leaves C,B,A at
        /// the front, in ascending order. Children without the attribute end up after the sorted
        /// ones.
        /// </summary>
        protected virtual void AdjustSortOrder(IXmlElement parent, bool isRegional = false)
        {
            if (parent == null) return;

            var queue = new SortedList<int, List<KeyValuePair<double, Xml.XmlElement>>>();
            int count = 0;
            foreach (IXmlElement child in parent.ChildElements)
            {
                AdjustSortOrder(child, isRegional);

                if (child.HasAttribute("internalSortOrder"))
                {
                    string value = child.GetAttribute("internalSortOrder");
                    var parts=value.Split(new[] { '-' });
                    int key; double number;
                    if (!string.IsNullOrEmpty(value) && double.TryParse(parts[1],out number)
                        && parts.Length == 2 && int.TryParse(parts[0], out key))
                    {
                        //Do not use Hashtable, it doesn't sort in order
                        List<KeyValuePair<double, Xml.XmlElement>> list = null;
                        if (queue.ContainsKey(key))
                            list = queue[key];
                        else
                            list = new List<KeyValuePair<double, Xml.XmlElement>>();
                        list.Add(new KeyValuePair<double, Xml.XmlElement>(number, child as Xml.XmlElement));
                        queue[key] = list;
                        count++;
                    }
                }
            }
            // With at most one sortable child there is nothing to reorder, and lifecycle grouping
            // is skipped too.
            if (count <= 1) return;

            var nodes = new List<Xml.XmlElement>();
            foreach (int key in queue.Keys)
            {
                var sorted = from pair in queue[key]
                             orderby pair.Key
                             select pair.Value;
                nodes.AddRange(sorted);
            }
            nodes.Reverse();

            //id-compiled both leaves and lifecycle leaves can be moved
            var lcLeavesDic = new Dictionary<long, List<Xml.XmlElement>>();

            // Inside a node-extension element the sorted children are placed after its title
            // child, so the title stays first. The same reverse-then-insert trick still gives
            // ascending order after it.
            IXmlElement refChild = parent.Name == "node-extension"
                                    ? parent.ChildElements.FirstOrDefault(x => x.Name == "title")
                                    : null;

            nodes.ForEach(child =>
            {
                //Moves the specified child node to the front of the list of child nodes
                parent.RemoveChild(child);

                if (refChild == null)
                    parent.PrependChild(child);
                else
                    parent.InsertAfter(child, refChild);
                
                // Lifecycle members are collected only when the children span more than one
                // sequence key.
                if(queue.Count>1)
                {
                    if (child.HasAttribute("internalLifeCycleOrigin"))
                    {
                        string scannedPK = child.GetAttribute("internalLifeCycleOrigin");
                        if (!string.IsNullOrEmpty(scannedPK))
                        {
                            long id;
                            if (long.TryParse(scannedPK, out id))
                            {
                                List<Xml.XmlElement> list;
                                if (lcLeavesDic.ContainsKey(id))
                                    list = lcLeavesDic[id];
                                else
                                {
                                    list = new List<Xml.XmlElement>();
                                    lcLeavesDic[id] = list;
                                }
                                list.Add(child);
                            }
                        }
                    }
                }
            });

            //by id, move the others just after
            foreach (var id in lcLeavesDic.Keys)
            {
                var list = lcLeavesDic[id];
                if (list.Count <= 1)
                    continue;

                var firstLeaf = list[list.Count - 1];
                list.Remove(firstLeaf);
                for (int i = 0; i < list.Count; i++)
                {
                    var otherLeaf = list[i];
                    parent.RemoveChild(otherLeaf);
                    parent.InsertAfter(otherLeaf, firstLeaf);
                }
            }
        }


        /// <summary>
        /// Same as the four-argument overload with includeAdmin set to true.
        /// </summary>
        protected virtual void ProcessTemplateHolder(IXmlDocument document, XmlElement[] xmlElements, INodeGroup nodeGroup)
        {
            ProcessTemplateHolder(document, xmlElements, nodeGroup, true);
        }

        /// <summary>
        /// True only when both the node group and the admin node group exist, the admin template
        /// has a non-empty name, and the group's parent template node ID starts with that name. For
        /// example, admin template "adm" and parent ID "adm-01" give true.
        /// </summary>
        public virtual bool IsAdminNode(INodeGroup nodeGroup)
        {
            if (nodeGroup == null)
                return false;
            IAdminNodeGroup adminNodeGroup = Handle.Admin;
            if (adminNodeGroup == null)
                return false;
            string adminTemplateID = adminNodeGroup.Template.Name;
            if (StringHelper.IsNullOrEmpty(adminTemplateID, true))
                return false;
            string parentTemplateId = nodeGroup.ParentTemplateNodeID;
            return (!StringHelper.IsNullOrEmpty(parentTemplateId, true)
                    && parentTemplateId.StartsWith(adminTemplateID));
        }

        /// <summary>
        /// Expands a node group and its child groups into the given target elements. For each
        /// target, the matching template holders are found. Each holder gets a freshly rendered
        /// copy of the group's template, appended inside it for node extensions or inserted before
        /// it otherwise. When the document already has an equal node, the new one is removed and
        /// the existing node is used. Exceptions are logged and rethrown.
        /// </summary>
        protected virtual void ProcessTemplateHolder(IXmlDocument document, XmlElement[] xmlElements, INodeGroup nodeGroup, bool includeAdmin)
        {
            bool isReqional = false;
            try
            {
                isReqional = document is RegionalXmlDocument && IsAdminNode(nodeGroup);

                ArrayList duplicatedElements = new ArrayList();


                bool nodeExtension = nodeGroup.IsNodeExtension;
                // Both operands of & are evaluated. Returning here also skips every child group of
                // this node group.
                if (!Settings.NodeExtension & nodeExtension) return;

                if (!IsNodeExtensionAllowed(nodeGroup)) return;

                // Only groups with a parent template node ID, or node extensions, insert content.
                // A group without either still passes its targets on to its child groups.
                if (!StringHelper.IsNullOrEmpty(nodeGroup.DataModel.ParentTemplateNodeId, true) | nodeExtension)
                {
                    foreach (XmlElement xmlElement in xmlElements)
                    {
                        XmlElement[] array = SelectNodes(xmlElement, nodeGroup);
                        // A node extension with no matching descendant falls back to the target
                        // element itself when that element's templatenodeid matches, compared with
                        // the three true flags of StringHelper.Equals.
                        if (array.Length == 0 & nodeExtension)
                        {
                            if (StringHelper.Equals(xmlElement.GetAttribute("templatenodeid"),
                                                    nodeGroup.DataModel.ParentTemplateNodeId, true, true, true))
                                array = new[] { xmlElement };
                        }

                        foreach (var dd in array)
                        {
                            var parent = new Xml.XmlElement(document, dd);
                            // The template is rendered again for each holder, so no two holders
                            // share the same imported nodes.
                            XmlNodeList templateHolderNode = GetTemplateHolderNode(nodeGroup, document is RegionalXmlDocument, true);

                            foreach (XmlElement child in templateHolderNode.Cast<XmlElement>().ToArray())
                            {
                                // The node is imported deeply into the target's own document so it
                                // can be appended or inserted there.
                                XmlNode node = xmlElement.OwnerDocument.ImportNode(child, true);
                                var element = new Xml.XmlElement(document, (XmlElement) node);

                                if (nodeExtension)
                                {
                                    // add sorting factor for node-extensions
                                    // there might be several nodes with same templateid
                                    // the correct sorting factor for those nodes is the corresponding submission number
                                    // sorting factor value starts with the sequence number of the current submission followerd 
                                    // by the '-' and the end with the value of the node-extension sort order
                                    // we want to add this attribute here so that it will be copied in all following sequences 
                                    string title = ((XmlElement) node).GetAttribute("title");
                                    // The template's title attribute is copied into a title child
                                    // element. AdjustSortOrder keeps that title first inside
                                    // node-extension elements.
                                    XmlElement element1 = xmlElement.OwnerDocument.CreateElement("title");
                                    XmlText newChild = xmlElement.OwnerDocument.CreateTextNode(title);

                                    element1.AppendChild(newChild);
                                    node.AppendChild(element1);
                                    
                                    ((XmlElement)node).RemoveAttribute("param");
                                    ((XmlElement) node).SetAttribute("internalSortOrder",
                                                                     string.Format("{0}-{1}",
                                                                                   nodeGroup.OwnerSubmission.
                                                                                       SequenceNumber.ToString(),
                                                                                   nodeGroup.DataModel.SortOrder.ToString
                                                                                       ()));

                                    ((XmlElement)node).RemoveAttribute("blocktitle");

                                    // The extension is appended inside the holder, not beside it.
                                    // Its sort key, "3-7" for sequence 3 and sort order 7, is what
                                    // AdjustSortOrder orders by later.
                                    node = dd.AppendChild(node);
                                    // (1).remove node element marked as duplicated and (2).for regional submission administrative section node won't be removed
                                    if (node != null)
                                    {
                                        lock (duplicatedElements)
                                        {
							                XmlNode duplicatedNode = isReqional ? null : document.FindDuplicatedXmlNode(node, true);
                                            if (duplicatedNode != null)
                                            {
                                                dd.RemoveChild(node);
                                                duplicatedElements.Add(duplicatedNode);
                                            }
                                            else
                                                duplicatedElements.Add(node);
                                        }
                                    }
                                }
                                else
                                {
                                    // Other template content becomes a sibling placed before the
                                    // holder, so the holder must have a parent element.
                                    IXmlElement element1 = InsertBefore(element, parent);
                                    if (element1 != null)
                                    {
                                        lock (duplicatedElements)
                                        {
						                    XmlNode duplicatedNode = isReqional ? null : document.FindDuplicatedXmlNode(element1.Handle, false);
                                            if (duplicatedNode != null)
                                            {
                                                // When a duplicate is found, the new element is
                                                // removed and the existing node becomes the target
                                                // for child groups.
                                                parent.ParentElement.RemoveChild(element1);
                                                duplicatedElements.Add(duplicatedNode);
                                            }
                                            else
                                                duplicatedElements.Add(element1.Handle);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (nodeGroup.NodeGroups != null)
                {
                    // Child groups are applied to the nodes created or reused here. When none were
                    // produced, they receive the same targets as this group.
                    if (duplicatedElements.Count > 0)
                        xmlElements =
                            (XmlElement[])
                            duplicatedElements.ToArray(typeof (XmlElement));

                    foreach (INodeGroup childNodeGroup in nodeGroup.NodeGroups)
                    {
                        ProcessTemplateHolder(document, xmlElements, childNodeGroup, includeAdmin);
                    }
                }
            }
            catch (Exception exception)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("ProcessTemplateHolder threw exception: ", exception);
                throw;
            }
        }

        protected virtual IXmlElement InsertBefore(IXmlElement newElement, IXmlElement refElement)
        {
            return refElement.ParentElement.InsertBefore(newElement, refElement);
        }

        protected virtual XmlNodeList GetTemplateHolderNode(INodeGroup nodeGroup, bool addDefaultNamespace)
        {
            return GetTemplateHolderNode(nodeGroup, false, addDefaultNamespace);
        }
        /// <summary>
        /// Renders a node group's template with its metadata by calling ReplaceMetadata twice, with
        /// the flag first true and then false. It cleans up placeholders and parses the result, and
        /// it returns the children of the first body element. Invalid XML is reported as a compile
        /// error that includes the text, then rethrown. The isRegional argument is not read.
        /// </summary>
        protected virtual XmlNodeList GetTemplateHolderNode(INodeGroup nodeGroup, bool isRegional, bool addDefaultNamespace)
        {
            var trimValues = Settings.TrimMetadataValues;
            string templateXml = nodeGroup.Template.TemplateXml;
            templateXml = nodeGroup.ReplaceMetadata(templateXml, true, trimValues);
            string metadataXml = nodeGroup.ReplaceMetadata(templateXml, false, trimValues);
            
            if (!trimValues)
            {
                // Untrimmed multi-value text: "Tablet" + DosageFormSeparator + "Capsule" becomes
                // "Tablet Capsule". A separator next to a quote is dropped, together with any
                // "[NULL]" that sits beside it.
                metadataXml=metadataXml.Replace(DosageFormSeparator + "\"", "\"");
                metadataXml=metadataXml.Replace(DosageFormSeparator + "[NULL]\"", "\"");
                metadataXml=metadataXml.Replace("\"" + DosageFormSeparator, "\"");
                metadataXml=metadataXml.Replace("\"[NULL]" + DosageFormSeparator, "\"");
                metadataXml= metadataXml.Replace(DosageFormSeparator, " ");
            }
            
            // "[Empty]" and then "[NULL]" are deleted, because string.Replace with a null or empty
            // replacement removes every match.
            metadataXml = metadataXml.Replace("[Empty]", string.Empty);

            //for new seq regional submission study tagging - remove value when NULL
            metadataXml = metadataXml.Replace("[NULL]", null);

            XmlDocument xmlDocument = new XmlDocument();
            try
            {
                if (addDefaultNamespace)
                {
                    // Templates of category NODEGROUP are parsed without AddDefaultNamespace.
                    if (nodeGroup.Template.Category != "NODEGROUP")
                        metadataXml = AddDefaultNamespace(metadataXml);
                }
                xmlDocument.LoadXml(metadataXml);
                // Trimming runs after parsing, so it changes attribute values only and leaves text
                // nodes as they are.
                if (trimValues) TrimAttributes(xmlDocument);
            }
            catch (XmlException xmlException)
            {
                string errDesc = Settings.Logger.HandleMessageException("GetTemplateHolderNode", xmlException);
                Settings.Logger.CompileError(this, xmlException, "Error.Compile.Metadata.Invalid.2", new object[] { metadataXml, errDesc });
                throw;
            }

            XmlNodeList elementsByTagName = xmlDocument.GetElementsByTagName("body");
            XmlNode first = elementsByTagName[0];
            return first.ChildNodes;
        }

        /// <summary>
        /// Allows every node extension; a subclass can return false to skip a group and its
        /// children.
        /// </summary>
        protected virtual bool IsNodeExtensionAllowed(INodeGroup nodeGroup)
        {
            return true;
        }

        /// <summary>
        /// A node extension whose parent group is also an extension targets the given element
        /// itself, without searching. Every other group searches the element's descendants with
        /// GetTemplateHolderXPath.
        /// </summary>
        public virtual XmlElement[] SelectNodes(XmlElement element, INodeGroup nodeGroup)
        {
            if (nodeGroup.IsNodeExtension)
            {
                INodeGroup parent = nodeGroup.ParentGroup;
                if (parent.IsNodeExtension)
                {
                    return new[] { element };
                }
            }

            var arrayList = new ArrayList();
            string templateHolderXPath = GetTemplateHolderXPath(nodeGroup);
            foreach (XmlElement xmlElement in element.SelectNodes(templateHolderXPath))
                arrayList.Add(xmlElement);
            return (XmlElement[]) arrayList.ToArray(typeof (XmlElement));
        }

        protected virtual string GetTemplateHolderXPath(INodeGroup nodeGroup)
        {
            if (nodeGroup.IsNodeExtension)
                return string.Format(".//*[@templatenodeid='{0}']", nodeGroup.DataModel.ParentTemplateNodeId);
            else
                return string.Format(".//*[@nodetype='templateholder' and @templatenodeid='{0}']",
                    nodeGroup.DataModel.ParentTemplateNodeId);

        }

        /// <summary>
        /// Builds the leaf element for the regional file, titled with the regional schema title
        /// when one is set and with the region's file name otherwise. Its xlink href is the
        /// region's FilePath, its xlink type is "simple" and its operation is Create. The checksum
        /// type is the lower-cased HashName, and the checksum comes from the regional document's
        /// DMS file when present. The leaf element is created but not appended; the caller places
        /// it.
        /// </summary>
        protected virtual ILeafElement CreateRegionalLeafElement(IIndexXmlDocument index)
        {
            XmlDocument doc = index.Handle;
            IServerRegion serverRegion = CompileSettings.ServerRegion;
            IAttributeNames attributeNames = CreateAttributeNames();
            string label = serverRegion.FileNameWithoutExtension;
            string xmlDocRegTitle = this.Schemas.Regional.Title;
            if (!StringHelper.IsNullOrEmpty(xmlDocRegTitle, true)) label = xmlDocRegTitle; //Use tagged path name when file naming
            XmlText newChild = doc.CreateTextNode(label);
            XmlElement element2 = doc.CreateElement("title");
            element2.AppendChild(newChild);
            XmlElement element3 = doc.CreateElement("leaf");
            ILeafElement element = CreateLeafElementInstance(index.GetXmlElement(element3));
            element3.AppendChild(element2);
            string href = serverRegion.FilePath;
            element.Operation = Operation.Create;
            element3.SetAttribute("href", index.Schema.XLinkNamespace, href);
            element3.SetAttribute(attributeNames.Type, index.Schema.XLinkNamespace, "simple");
            element.ChecksumType = HashName.ToLower();
            IRegionalXmlDocument regionalXmlDocument = RegionalXmlDocument;
            if (regionalXmlDocument != null)
            {
                IFile dmsFile = regionalXmlDocument.DmsFile;
                if (dmsFile != null)
                    element.Checksum = dmsFile.Checksum;
            }
            string strLeafID = (Handle.RegionalNodeGroup.Properties as MetaDataCollection).GetMetaDataValue("LeafID");
            // Without a LeafID metadata value the ID is "velvovo" followed by the region name and the
            // submission ID; region "eu" with ID 42 gives "isieu42".
            if (StringHelper.IsNullOrEmpty(strLeafID, true))
                strLeafID = string.Format("velvovo{0}{1}", serverRegion.Name, ID);
            element3.SetAttribute("ID", strLeafID);
            return element;
        }

        /// <summary>
        /// Background consumer for checksum jobs. It polls the queue and sleeps for
        /// DelayInUpdateCheckSum milliseconds (100 when unset) whenever the queue is empty. A value
        /// that is not an integer makes Int32.Parse throw inside the task, which leaves the task
        /// faulted. Cancelling stops the loop at once, even if jobs remain.
        /// </summary>
        public Task UpdateCheckSumForTheListOfLeaves(CancellationToken token)
        {
            return Task.Factory.StartNew(() =>
            {
                using (LogTimerFactory.JobProcessTimer(Log, "UpdateCheckSum All Leaves"))
                {
                    int totalLeaves = 0;
                    int delay = ConfigurationManager.AppSettings["DelayInUpdateCheckSum"] != null
                        ? Int32.Parse(ConfigurationManager.AppSettings["DelayInUpdateCheckSum"].ToString())
                        : 100;
                    bool hasMoreWorkingInProgress;
                    do
                    {
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }
                        Tuple<ILeafElement, bool, IFile, DmsRendition, string> leafActions;
                        if (!_leavesToUpdateCheckSum.TryDequeue(out leafActions))
                        {
                            Thread.Sleep(delay);
                        }
                        else
                        {
                            UpdateCheckSum(leafActions.Item1, leafActions.Item2, leafActions.Item3, leafActions.Item4,
                                leafActions.Item5);
                            totalLeaves += 1;
                        }
                        // The loop ends only when the producer has cleared
                        // _notFinishListLeavesNeedUpdateCheckSumYet and the queue is empty. If the
                        // flag is never cleared, the task keeps polling.
                        hasMoreWorkingInProgress = _notFinishListLeavesNeedUpdateCheckSumYet ||
                                                   _leavesToUpdateCheckSum.Any();

                    } while (hasMoreWorkingInProgress);

                    Log.Debug("END OF THREAD: total updated leaves: " + totalLeaves.ToString());
                }
            }, token);
        }

        /// <summary>
        /// Starts a background task that prepares local copies for enabled, non-placeholder,
        /// non-ELNEREN leaves and returns without waiting. A failure is logged and the next leaf is
        /// tried.
        /// </summary>
        public void InitializeLocalCopies(IEnumerable<ILeaf> agentLeafs)
        {
            Task.Run(() =>
            {
                // The task sets the login user before it touches the DMS.
                BaseCompilerService.Value.GetServiceHelper().LoginService.User = Settings.User;
                foreach (ILeaf agentLeaf in agentLeafs)
                {
                    try
                    {
                        if (!agentLeaf.Enabled)
                        {
                            continue;
                        }
                        if (agentLeaf != null &&
                            !agentLeaf.Handle.IsPlaceholder &&
                            (agentLeaf.Handle.LeafType & LeafType.ELNEREN) != LeafType.ELNEREN)
                        {
                            // ELNEREN leaves get no local copy; Copy takes their checksum and
                            // version from ElnerenXmlDocument.
                            agentLeaf.File?.DmsFile?.InitializeLocalCopy();
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error("Error when initialize the Local Copy: " + agentLeaf.HRef, e);
                    }
                }
            });
        }

        /// <summary>
        /// Chooses the leaves to process. In section compilation these are the passed leaves whose
        /// ID is in SectionCompiledLeaves, kept in the passed order. In pre-compilation they are
        /// PreCompilationLeaves, and otherwise all passed leaves. Each leaf's status is refreshed
        /// from the DMS unless skipped, and draft versions are dropped when the job says so. The
        /// rest are reordered by SortForReactiveLeafs and handed to ProcessAgentLeaves.
        /// </summary>
        protected void ProcessLeaves(IXmlDocument xmlDocument, LeafObjectCollection leaves)
        {
            var agentLeafs = new List<ILeaf>();

            if (IsCompileSection)
            {
                // List<long?>.Contains is linear, so this filter costs one scan of the section
                // list per leaf.
                var sectionLeafs =
                    (from ILeaf leaf in SectionCompiledLeaves
                     select leaf.Handle?.ID).ToList<long?>();

                foreach (ILeafObject leaf in leaves)
                {
                    if (sectionLeafs.Contains(leaf.ID))
                    {
                        agentLeafs.Add(CreateAgentsLeafWith2Params(this, leaf));
                    }
                }
            }
            else
            {
                if (IsPreCompilation)
                {
                    agentLeafs =
                        (from ILeafObject leaf in PreCompilationLeaves
                            select CreateAgentsLeafWith2Params(this, leaf)).ToList();
                }
                else
                {
                    agentLeafs =
                        (from ILeafObject leaf in leaves
                            select CreateAgentsLeafWith2Params(this, leaf)).ToList();
                }
            }

            var temp = new List<ILeaf>();
            foreach (ILeaf leaf in agentLeafs)
            {
                DmsFile draftFile = null;
                try
                {
                    draftFile = leaf.File?.DmsFile?.Handle;
                    if (!Settings.IsSkipUpdateStatus)
                    {
                        UpdateDocumentStatus(leaf, leaf.File?.DmsFile);
                    }
                }
                catch
                {
                    // When reading the file or updating the status throws, the leaf counts as
                    // having no draft file and is kept.
                    draftFile = null;
                }
                if (draftFile != null && draftFile.IsDraft && Settings.Job.Options.SkipDraftVersion)
                {
                    // Document version is DRAFT, skipping.
                    Settings.Logger.CompileWarning(leaf.Handle, "Warning.Compiled.SkipDraftVersion.1",
                        new object[] { GetSectionFullPathWithLeafTitle(leaf.Handle) });
                    continue;
                }
                temp.Add(leaf);
            }

            // Need to sort the leaves list for reactivated leaves.
            agentLeafs = this.SortForReactiveLeafs(temp);

            ProcessAgentLeaves(xmlDocument, agentLeafs);
        }

        /// <summary>
        /// Puts a 'delete' leaf before the preceding 'create' leaf when the delete leaf belongs to the
        /// lifecycle of the create leaf within the same submission.
        /// </summary>
        /// <param name="agentLeafs"></param>
        /// <returns></returns>
        private List<ILeaf> SortForReactiveLeafs(List<ILeaf> agentLeafs)
        {
            List<ILeaf> agentLeaves = new List<ILeaf>();
            for (int i = 0; i < agentLeafs.Count; i++)
            {
                ILeaf agentLeaf = agentLeafs.ElementAt<ILeaf>(i);
                // Example: [C1, D1] where D1 is Delete, D1's LifeCycleOrigin equals C1's
                // ReferenceLeafNodeKey and both share a submission, gives [D1, C1]. Only
                // neighbouring pairs are checked, and i++ keeps D1 from being examined again.
                if (agentLeaf.Operation == Operation.Create && (i + 1) < agentLeafs.Count)
                {
                    ILeaf agentLeaf2 = agentLeafs.ElementAt<ILeaf>(i + 1);
                    if (agentLeaf2.Operation == Operation.Delete
                        && agentLeaf2.Handle.LifeCycleOrigin == agentLeaf.Handle.ReferenceLeafNodeKey
                        && agentLeaf.Submission.ID == agentLeaf2.Submission.ID)
                    {
                        agentLeaves.Add(agentLeaf2);
                        agentLeaves.Add(agentLeaf);
                        i++;
                        continue;
                    }
                }
                agentLeaves.Add(agentLeaf);
            }

            return agentLeaves;
        }

        protected virtual void ProcessAgentLeaves(IXmlDocument xmlDocument,IEnumerable<ILeaf> agentLeafs)
        {            
            // The local copies are prepared in a task that is not awaited, so ProcessLeaf may run
            // before a leaf's copy is ready.
            InitializeLocalCopies(agentLeafs);

            foreach (ILeaf leaf in agentLeafs)
            {
                if (leaf != null)
                {
                    if (leaf.Handle.IsPlaceholder)
                        continue;
                    ProcessLeaf(xmlDocument, leaf);
                }
            }
            
            // After all leaves are processed, the DMS file of each non-ELNEREN leaf is disposed, and
            // failures here are ignored.
            foreach (ILeaf leaf in agentLeafs)
            {
                try
                {
                    if (leaf != null &&
                        !leaf.Handle.IsPlaceholder &&
                        (leaf.Handle.LeafType & LeafType.ELNEREN) != LeafType.ELNEREN)
                    {
                        leaf.File?.DmsFile?.Dispose();
                    }
                }
                catch (Exception )
                {
                    // Ignored
                }
            }
        }

        /// <summary>
        /// The name of the folder including the leaf title.
        /// for e.g., m3-q-q-a-1(1-a) [aaa]
        /// </summary>
        /// <param name="leafObject"></param>
        /// <returns></returns>
        protected virtual string GetSectionFullPathWithLeafTitle(ILeafObject leafObject)
        {
            var leafTitle = leafObject.Title;
            // Title "aaa" with content type "pdf", parent "m3-q" and grandparent "m3" builds
            // ["aaa.pdf","m3-q","m3"], which is reversed and joined to "m3\m3-q\aaa.pdf". The
            // deleted-leaf title is used only when the title is still empty after this step.
            if (leafObject.DmsRendition != null && !string.IsNullOrEmpty(leafObject.DmsRendition.ContentType))
            {
                leafTitle = string.Format("{0}.{1}", leafTitle, leafObject.DmsRendition.ContentType);
            }
            if (string.IsNullOrEmpty(leafTitle) && leafObject.Operation == Operation.Delete && !string.IsNullOrEmpty(leafObject.DefaultDeletedLeafTitle))
            {
                // display title for 'Delete' of r3 leafs
                leafTitle = leafObject.DefaultDeletedLeafTitle;
            }
            IList<string> list = new List<string>() { leafTitle };
            for (var parent = leafObject.ParentFolder; parent != null; parent = parent.ParentFolder)
            {
                list.Add(parent.FullTitle);
            }

            list = list.Reverse().ToList();
            return string.Join(@"\", list.ToArray<string>());
        }

        /// <summary>
        /// The full path of the leaf folder including the leaf title, for example
        /// aaa\\m3-q-q-a-1(1-a-x) [return]
        /// </summary>
        /// <param name="leafObject"></param>
        /// <returns></returns>
        protected virtual string GetSectionFullPath(ILeafObject leafObject)
        {
            // Same path as GetSectionFullPathWithLeafTitle, but an empty title has no fallback for
            // deleted leaves.
            var leafTitle = leafObject.Title;
            if (leafObject.DmsRendition != null && !string.IsNullOrEmpty(leafObject.DmsRendition.ContentType))
            {
                leafTitle = string.Format("{0}.{1}", leafTitle, leafObject.DmsRendition.ContentType);
            }
            IList<string> titles = new List<string>() { leafTitle };
            for (var folder = leafObject.ParentFolder; folder != null; folder = folder.ParentFolder)
            {
                titles.Add(folder.FullTitle);
            }
            return string.Join(@"\", titles.Reverse().ToArray());
        }

        /// <summary>
        /// Places one leaf element in the document. The parent folder's element is found first;
        /// when it is missing the leaf is skipped silently, and when its compileelement is "0" a
        /// warning is logged and the leaf is skipped. An element already carrying the leaf's ID is
        /// replaced, which handles renames. Otherwise the element is placed according to the
        /// modified leaf and the operation. Any exception is logged and the leaf is skipped,
        /// possibly after the element was already placed.
        /// </summary>
        public virtual void ProcessLeaf(IXmlDocument xmlDocument, ILeaf leaf)
        {
            try
            {
                IXmlElement element = xmlDocument.SelectElement(this.GetLeafParentFolder(leaf), true);
                if (element == null)
                {
                    return;
                }

                if (string.Equals("0", element.Handle?.GetAttribute("compileelement")))
                {
                    this.Settings.Logger.CompileWarning(leaf.Handle,
                        "Warning.Compiled.IgnoreDeleteOutdatedDtd.1",
                        new object[] { this.GetSectionFullPathWithLeafTitle(leaf.Handle) });
                    return;
                }

                ILeafElement leafElement = this.CreateLeafElement(xmlDocument, leaf);
                VELTATIA.TRS.eCTD.Core.Interface.Xml.IFolder xmlFolder = this.GetXmlFolder.Open(element);

                // Rename handling
                ILeafElement leafExistInSubmission = xmlFolder.SelectLeaf(leaf.Id);
                if (leafExistInSubmission != null)
                {
                    xmlFolder.ReplaceLeaf(leafElement, leafExistInSubmission);
                }

                else
                {
                    // The modified target is looked up only when the modified leaf's submission
                    // has the same name as this leaf's submission.
                    if (leaf.Handle.ModifiedLeaf != null && leaf.Handle.ModifiedLeaf.Submission.Name == leaf.Submission.Name)
                    {
                        leafExistInSubmission = xmlFolder.SelectLeaf(leaf.GetModifiedFileId(Application));
                    }

                    if (leafExistInSubmission != null)
                    {
                        // ReplaceOrModify
                        if (leaf.Operation == Operation.Replace)
                        {
                            xmlFolder.ReplaceLeaf(leafElement, leafExistInSubmission);
                        }
                        //else if operation is append
                        else if (leaf.Operation == Operation.Append)
                        {
                            // there might be more than one modifying element here, find the last one
                            string fileId = ((ILeaf)leafExistInSubmission).Id;
                            // Append goes after the run of following siblings that also modify
                            // this file. If E has Id "L1" and is followed by S1
                            // "../0001/index.xml#L1", S2 "...#L1" and S3 "...#L9", the new leaf
                            // goes after S2.
                            ILeafElement tempLeafExistInSubmission = leafExistInSubmission.NextSibling;
                            while (tempLeafExistInSubmission != null)
                            {
                                string modifiedFile = ((ILeaf)tempLeafExistInSubmission).ModifiedFile;
                                if (StringHelper.IsNullOrEmpty(modifiedFile, true))
                                {
                                    break;
                                }
                                if (!modifiedFile.EndsWith(string.Format("#{0}", fileId)))
                                {
                                    break;
                                }
                                leafExistInSubmission = tempLeafExistInSubmission;
                                tempLeafExistInSubmission = tempLeafExistInSubmission.NextSibling;
                            }
                            xmlFolder.InsertLeafAfter(leafElement, leafExistInSubmission.XmlElement);
                        }
                       
                        else if (leaf.Operation == Operation.Delete)
                        {
                            // True when the leaf's submission sequence equals the sequence being
                            // compiled.
                            bool isModificationSequence = new VELTATIA.TRS.Common.Data.Logic.SequenceNumber().Equals(leaf.Submission.Sequence, this.Sequence);
                            xmlFolder.CreateDeleteLeaf(leafElement, leafExistInSubmission, null, isModificationSequence);
                        }
                    }
                    else
                    {
                        // Without a modified target, a new element goes after the folder's last
                        // element, as adjusted by CheckLastElement, or is inserted directly when
                        // the folder has none.
                        IXmlElement xmlElement = this.CheckLastElement(xmlFolder.LastElement);

                        if (leaf.Operation == Operation.Delete)
                        {
                            bool isModificationSequence = new VELTATIA.TRS.Common.Data.Logic.SequenceNumber().Equals(leaf.Submission.Sequence, this.Sequence);
                            xmlFolder.CreateDeleteLeaf(leafElement, null, xmlElement, isModificationSequence);
                        }
                        else
                        {
                            if (xmlElement == null)
                            {
                                xmlFolder.InsertLeaf(leafElement);
                            }
                            else
                            {
                                xmlFolder.InsertLeafAfter(leafElement, xmlElement);
                            }
                        }
                    }

                }
                // Example value "2-15" for sort order 15 in sequence 2. These three attributes
                // feed AdjustSortOrder, CleanupNonCompiledLeaves and lifecycle grouping, and
                // RemoveUnusedAttributes strips them afterwards.
                leafElement.XmlElement.Handle.SetAttribute("internalSortOrder", string.Format("{0}-{1}", leaf.Handle.Submission.SequenceNumber.ToString(), leaf.Handle.SortOrder.ToString()));
                leafElement.XmlElement.Handle.SetAttribute("internalNeedToBeCompiled", leaf.NeedToBeCompiled.ToString());
                leafElement.XmlElement.Handle.SetAttribute("internalLifeCycleOrigin", leaf.Handle.LifeCycleOrigin.ToString());

                var isValidated = false;

                var ictdLeaf = leaf.Handle as LeafObject;
                if (ictdLeaf != null)
                {
                    isValidated = ictdLeaf.ManuallyValidated;
                }

                // Handles that are not LeafObject always get "False". GetIdLeafManuallyValidated
                // reads this attribute and removes it later.
                leafElement.XmlElement.Handle.SetAttribute("manuallyValidated", isValidated.ToString());
            }
            catch (Exception exception)
            {
                Log.Error("ProcessLeaf threw exception at leaf: " + leaf.FullHRef, exception);
            }
        }

        /// <summary>
        /// When node extensions are turned off, climbs out of NodeExtension folders so the leaf
        /// lands in the nearest ordinary folder. A null leaf gives null.
        /// </summary>
        protected virtual IFolder GetLeafParentFolder(ILeaf leaf)
        {
            if (leaf == null)
                return null;
            IFolder folder = leaf.Folder;
            if (!CompileSettings.NodeExtension)
            {
                while (folder != null && folder is NodeExtension)
                {
                    folder = folder.ParentFolder;
                }
            }
            return folder;
        }

        /// <summary>
        /// Returns the last element unchanged; a subclass can override it to pick another anchor
        /// for new leaves.
        /// </summary>
        protected virtual IXmlElement CheckLastElement(IXmlElement lastElement)
        {
            return lastElement;
        }

        /// <summary>
        /// Gets or creates the file row for the leaf's full href, with GetCurrentTime as the time
        /// source. It wraps the row as a model file, or null when there is none, and lets the
        /// compile service build the leaf element.
        /// </summary>
        public virtual ILeafElement CreateLeafElement(IXmlDocument xmlDocument, ILeaf srcLeaf)
        {
            FileRow file = GetCompileService.GetOrCreateFile(srcLeaf.FullHRef, () => GetCurrentTime());
            VELTATIA.TRS.eCTD.Core.Interface.Model.IFile files = (file == null) ? null : CreateModelFile(file);
            return GetCompileService.CreateLeaf(this, srcLeaf, files, xmlDocument);
        }

        /// <summary>
        /// Overridable clock used when a new file row is created.
        /// </summary>
        public virtual DateTime GetCurrentTime()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Trims every attribute value in the subtree and leaves text content untouched. Children
        /// run one at a time, because the document is not thread-safe.
        /// </summary>
        protected virtual void TrimAttributes(XmlNode node)
        {
            XmlAttributeCollection attributes = node.Attributes;
            if (attributes != null)
            {
                Parallel.ForEach((from XmlAttribute attribute in attributes
                                  select attribute
                            ).ToArray<XmlAttribute>()
                        , new ParallelOptions { MaxDegreeOfParallelism = 1 }    //maximum number of concurrent tasks 
                        , attribute =>
                        {
                            string str = attribute.Value;
                            // Only non-null values are trimmed.
                            if (str != null)
                                attribute.Value = str.Trim();
                        });
            }
            Parallel.ForEach((from XmlNode child in node.ChildNodes
                              select child
                            ).ToArray<XmlNode>()
                        , new ParallelOptions { MaxDegreeOfParallelism = 1 }    //maximum number of concurrent tasks 
                        , child =>
                        {
                            TrimAttributes(child);
                        });
        }

        /// <summary>
        /// A blank href gives an empty string. Non-regional hrefs are returned unchanged. For
        /// regional documents with FolderPath "m1/eu", "m1/eu/10/a.pdf" becomes "10/a.pdf" and
        /// "m2/23/b.pdf" becomes "../../m2/23/b.pdf".
        /// </summary>
        public virtual string GetHRef(bool isRegional, ILeaf leaf)
        {
            string href = leaf.HRef;
            if (StringHelper.IsNullOrEmpty(href, true))
                return string.Empty;

            if (isRegional)
            {
                string serverRegionFolderPath = string.Format("{0}/", Settings.ServerRegion.FolderPath);
                if (href.StartsWith(serverRegionFolderPath))
                    href = href.Replace(serverRegionFolderPath, null);
                else if (href.Length > 0)
                    href = string.Format("../../{0}", href);
            }
            return href;
        }

        /// <summary>
        /// Sets ApplicationVersion to "PDF major.minor" for PDF leaves and to null when there is no
        /// file or it is not a PDF. The version comes from the referenced leaf when there is one,
        /// otherwise from the leaf. When that is empty it comes from the configured default under
        /// the "Default" job option, or else from CompiledPDFVersion, so 1 and 7 give "PDF 1.7".
        /// Errors are logged and the element is left as it was.
        /// </summary>
        public virtual void SetApplicationVersion(ILeafElement leafElement, ILeaf leaf)
        {
            if (leafElement == null)
                return;
            try
            {
                IFile dmsFile = leaf?.File?.DmsFile;
                if (dmsFile == null || (!dmsFile.IsPdf))
                {
                    leafElement.ApplicationVersion = null;
                    return;
                }
                string token = (leaf?.Handle?.ReferenceLeaf) == null
                    ? leaf?.Handle?.CompiledPdfVersion
                    : leaf?.Handle?.ReferenceLeaf?.CompiledPdfVersion;
                if (string.IsNullOrEmpty(token))
                {
                    ConfigurationSettings settings = leaf.Settings as ConfigurationSettings;
                    if (settings.JobOptionCompiledPDFVersion == "Default")
                    {
                        var tempConfig = new VELTATIA.TRS.eCTD.Core.Base.ConfigurationSettings(); //read default PDF version from configuration
                        var version = tempConfig.DefaultPDFVersion;
                        token = string.Format("{0}.{1}", version.Major, version.Minor);
                    }
                    else
                    {
                        token = string.Format("{0}.{1}", settings?.CompiledPDFVersion?.Major, settings?.CompiledPDFVersion?.Minor);
                    }
                }
                leafElement.ApplicationVersion = "PDF " + token;
            }
            catch (Exception exception)
            {
                Log.Error("SetApplicationVersion threw exception: ", exception);
            }
        }

        /// <summary>
        /// Sets the ID attribute to the leaf's Id; does nothing when either argument is null.
        /// </summary>
        protected virtual void SetIdentification(ILeafElement leafElement, ILeaf leaf)
        {
            if (leafElement == null || leaf == null)
                return;
            leafElement.XmlElement.SetAttribute("ID", leaf.Id);
        }

        /// <summary>
        /// A path-format value is copied unchanged. Otherwise, with modified submission "0003" and
        /// ID "L7", non-regional leaves get "../0003/index.xml#L7", and regional leaves get
        /// "../../../0003/" + the region FilePath + "#L7". A leaf whose modified leaf is unknown
        /// uses "0000". No value is set when the ID is blank.
        /// </summary>
        public virtual void SetModifiedFileAttribute(ILeafElement leaf, ILeaf leafObject)
        {
            if (leafObject.Handle.IsModifiedFileInPathFormat)
            {
                leaf.ModifiedFile = leafObject.Handle.ModifiedFile;
                return;
            }

            string modifiedFileId = leafObject.Handle.ModifiedFileID;
            if (StringHelper.IsNullOrEmpty(modifiedFileId, true))
                return;
            ILeafObject modifiedLeaf = leafObject.Handle.ModifiedLeaf;
            string modifiedSeqNumber = modifiedLeaf == null ? "0000" : modifiedLeaf.Submission.Name;
            string format = leaf.IsRegional
                                ? string.Format(@"../../../{{0}}/{0}#{{1}}", CompileSettings.ServerRegion.FilePath)
                                : "../{0}/index.xml#{1}";
            string modifiedFile = string.Format(format, modifiedSeqNumber, modifiedFileId);
            leaf.ModifiedFile = modifiedFile;
        }

        public virtual void SetHRef(XmlElement leafElement, IXmlDocument xmlDocument, ILeaf leaf)
        {
            // Delete leaves get no href.
            if (leaf.Operation == Operation.Delete)
                return;
            string href = GetHRef(xmlDocument.IsRegional, leaf);
            leafElement.SetAttribute("href", xmlDocument.Schema.XLinkNamespace, href);
        }

        /// <summary>
        /// Only the Compile status moves to Compiled and is saved, so calling this again writes
        /// nothing.
        /// </summary>
        public virtual void SetLeafCompiled(ILeaf leaf)
        {
            if (leaf.Status == LeafStatus.Compile)
            {
                leaf.Status = LeafStatus.Compiled;
                leaf.Handle.UpdateDb();
            }
        }


        /// <summary>
        /// Uses the given destination or, when null, the job's destination option, and saves the
        /// submission in both cases.
        /// </summary>
        public virtual void UpdateDestination(string destination = null)
        {
            if (destination != null)
            {
                _ectdSubmission.Destination = destination;
            }
            else
            {
                _ectdSubmission.Destination = CompileSettings.Job.Options.Destination;
            }

            _ectdSubmission.UpdateDb();
        }

        /// <summary>
        /// Records the referenced leaf's ID for reference leaves and the leaf's own ID otherwise. A
        /// reference without a target records nothing.
        /// </summary>
        protected virtual void CopiedLeafAdd(ILeaf source)
        {
            if (source == null)
            {
                Log.Debug("Source Dms.FilePath is null");
                return;
            }
            string id = string.Empty;
            if (source.Handle.LeafType == LeafType.Reference)
            {
                var link = source.Handle.ReferenceLeaf;
                if (link == null)
                {
                    return;
                }
                id = link.LeafID;
            }
            else
            {
                id = source.Id;
            }
            bool contains = _copiedLeaf.Contains(id);
            if (!contains)
                _copiedLeaf.Add(id);
        }

        /// <summary>
        /// Writes a leaf's file into the working submission folder and queues a checksum job for
        /// it. Leaves that do not need compiling return at once, with no job queued. The target
        /// path is the working folder combined with the leaf's href. IsCompiling decides whether
        /// the file is written now or an existing target is opened. For every other leaf that gets
        /// past the first check, a checksum job is queued at the end, even when copying failed.
        /// </summary>
        public virtual void Copy(ILeaf leaf, ILeafElement xmlLeafElement)
        {
            if (!leaf.NeedToBeCompiled)
                return;
            IConfigurationSettings settings = CompileSettings;
            DocumentType targetDocumentType = settings.TargetDocumentType;
            NextVersion targetVersion = settings.TargetVersion;
            IDirectory dmsWorkingSubmissionDirectory = settings.DmsWorkingSubmissionDirectory;
            DmsFolder folder = dmsWorkingSubmissionDirectory.Handle;
            ContentType contentType = GetTargetContentType(leaf, dmsWorkingSubmissionDirectory);
            string href = GetHRef(false, leaf);
            // Leaves with a blank href and delete leaves are treated like non-compiling leaves, so
            // an existing target is only opened.
            bool isEmptyOrDeleted = StringHelper.IsNullOrEmpty(href, true) || (leaf.Operation == Operation.Delete);
            IDirectoryPath directoryPath = (DirectoryPath) dmsWorkingSubmissionDirectory.Path;
            IFilePath path = directoryPath.Combine(href, true, targetDocumentType, null);
            bool isCompiling = IsCompiling(leaf, path);
            IFile targetFile = null;

            if (!isCompiling || isEmptyOrDeleted)
            {
                Exception exception = null;
                if (IsCustomizedCompilation)
                {
                    bool isReference = leaf.Handle.LeafType == LeafType.Reference;
                    ILeafObject referenceLeaf = isReference ? leaf.Handle.ReferenceLeaf : null;
                    ILeafObject sourceLeaf = leaf.Handle;
                    if (isReference && referenceLeaf != null)
                    {
                        sourceLeaf = referenceLeaf;
                    }
                    // In customized compilation the existing file is restored first: with binaries
                    // included it is extracted from the origin index, and otherwise it is copied
                    // from the origin destination under application\submission\href.
                    if (!Settings.Job.Options.ExcludePdfBinaries)
                    {
                        FindOrGenerateFileFromIndexR022(sourceLeaf, false);
                    }
                    else
                    {
                        using (IDmsMetaRepository dmsRepository = ServiceHelper.GetDmsMetaRepository())
                        {
                            string originPath = Path.Combine(Settings.Job.Options.OriginalDestination,
                                                    sourceLeaf.Submission.Application.Name,
                                                    sourceLeaf.Submission.Name);
                            IFilePath originFilePath = CompileSettings.CreateDmsDirectoryPath(originPath).Combine(GetHRef(false, leaf), true, Settings.TargetDocumentType, null);
                            IFile originFile = GetFileService().Open(settings, originFilePath, contentType, out exception);
                            if (originFile != null)
                            {
                                using (FileStream stream = new FileStream(originFile.LocalCopy?.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                                {
                                    dmsRepository.FolderCreateRenditionWithStream(folder, stream, href, Settings.TargetDocumentType, Settings.TargetVersion);
                                }
                            }
                        }
                    }
                }
                // The exception from Open is not examined; a missing target just leaves targetFile
                // null.
                targetFile = GetFileService().Open(settings, path, contentType, out exception);
                if (targetFile != null)
                {
                    targetFile.RenewContentType();
                    if (IsCustomizedCompilation)
                        customizedCompilationLeaves.Add(leaf.Handle?.ID.ToString());
                }
            }
            // When a customized leaf is compiling and its target also opened above, its ID is
            // added twice.
            if (isCompiling && IsCustomizedCompilation)
                customizedCompilationLeaves.Add(leaf.Handle?.ID.ToString());

            DmsRendition rendition = null;
            string localChecksum = null;
            // ELNEREN leaves copy nothing here. Checksum and version are taken from the matching leaf
            // in the ELNEREN document, and the ID is set in this branch only when a match exists.
            if ((leaf.Handle.LeafType & LeafType.ELNEREN) == LeafType.ELNEREN)
            {
                ILeafElement elnerenLeafElement = ElnerenXmlDocument.LeafElements.FirstOrDefault(t => ((ILeaf) t).Id == leaf.Handle.LeafID);
                if (elnerenLeafElement != null)
                {
                    localChecksum = ((ILeaf) elnerenLeafElement).Checksum;
                    ((ILeaf) xmlLeafElement).Checksum = localChecksum;
                    SetIdentification(xmlLeafElement, leaf);
                    string version = elnerenLeafElement.XmlElement.Handle.GetAttribute("version");
                    xmlLeafElement.XmlElement.SetAttribute("version", version);
                }
            }
            else
            {
                try
                {
                    if (isCompiling)
                        arrCompiled.Add(leaf.Id);
                    if (leaf.File != null)
                    {
                        if (isCompiling)
                        {
                            IFile sourceFile = leaf.File.DmsFile;
                            IFilePath sourcePath = sourceFile?.FilePath;
                            if (sourceFile != null)
                            {
                                using (LogTimerFactory.DMSTimer(Log, "Copy"))
                                using (IDmsMetaRepository dmsRepository = ServiceHelper.GetDmsMetaRepository())
                                {
                                    // Only the first leaf for a target path writes it. Later
                                    // leaves with the same path are checked by CopiedValidate and
                                    // reuse the existing rendition.
                                    if (!CopiedContains(path))
                                    {
                                        // Only leaves of this submission are written, but the path
                                        // and ID are recorded below for other leaves too, so later
                                        // leaves with the same path are treated as duplicates.
                                        if (leaf.Submission.ID == ID)
                                        {
                                            DocumentProcessor.Execute(leaf);
                                            // File-system targets read straight from the local
                                            // copy. Other targets get the whole file buffered in a
                                            // MemoryStream, rewound to position 0, before the
                                            // repository receives it.
                                            if (path.IsFileSystem)
                                            {
                                                using (FileStream stream = new FileStream(sourceFile.LocalCopy.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                                                {
                                                    stream.Position = 0L;
                                                    rendition = dmsRepository.FolderCreateRenditionWithStream(folder, stream, href, targetDocumentType, targetVersion);
                                                }
                                            }
                                            else
                                            {
                                                using (MemoryStream memoryStream = new MemoryStream())
                                                using (FileStream stream = new FileStream(sourceFile.LocalCopy.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                                                {
                                                    stream.CopyTo(memoryStream);
                                                    memoryStream.Position = 0L;
                                                    rendition = dmsRepository.FolderCreateRenditionWithStream(folder, memoryStream, href, targetDocumentType, targetVersion);
                                                }
                                            }
                                            if (UseLocalChecksum)
                                                localChecksum = sourceFile.LocalCopy.GetChecksum(HashName);
                                            // DMS attributes are imported only outside customized
                                            // compilation and when ImportAttributes is set.
                                            if (rendition != null && !IsCustomizedCompilation)
                                            {
                                                if (Settings.ImportAttributes)
                                                    ImportAttributes(leaf, rendition, sourceFile);
                                            }
                                            DmsFile renditionFile = (rendition == null) ? null : dmsRepository.RenditionGetFile(rendition);
                                            Log.DebugFormat("BaseCompiler.1324: Retrieve file from DMS: {0}", renditionFile != null);
                                            targetFile = (renditionFile == null) ? null : CreateFileWith3Params(Settings, renditionFile, rendition.ContentType);
                                            if (path.IsFileSystem)
                                            {
                                                // The source and target checksums are compared only
                                                // for file-system targets whose source content type
                                                // appears in FileTypeSupportValidateChecksum. A
                                                // mismatch is logged as a compile error and copying
                                                // goes on.
                                                if (FileTypeAllowedValidateChecksumArray?.Contains(sourceFile.ContentType.Value) == true)
                                                {
                                                    string sourceChecksum = sourceFile.LocalCopy.Checksum;
                                                    string targetChecksum = (targetFile as Dms.File).RecalculateChecksum;
                                                    if (!string.Equals(sourceChecksum, targetChecksum))
                                                    {
                                                        CompileSettings.Logger.CompileError(leaf.Handle, string.Format("The checksum for source file and output file does not match. (File Name: {0})", targetFile.FullName));
                                                    }
                                                }
                                            }
                                            // A finalized leaf that is compiled again still gets a
                                            // warning.
                                            if (leaf.IsFinalized)
                                                Settings.Logger.CompileWarning(leaf.Handle, "Warning.Compile.Finalized.1", new object[] { leaf.HRef });
                                        }
                                        CopiedAdd(sourcePath, path);
                                        CopiedLeafAdd(leaf);
                                    }
                                    else
                                    {
                                        CopiedValidate(leaf, sourcePath, path);
                                        // For a duplicate path the rendition already in the folder
                                        // is looked up so the checksum job can use it.
                                        if (rendition == null)
                                            rendition = dmsRepository.FolderSelectSingleCurrentRenditionWithDocumentType(folder, href, targetDocumentType);
                                    }
                                }
                            }
                            // The leaf is marked compiled and audited even when it had no source
                            // file to write.
                            SetLeafCompiled(leaf);
                            CompileSettings.Logger.Log(leaf.Handle, "AuditTrail.Leaf.Compiled.1", new string[] { leaf.Id });
                            xmlLeafElement.DmsFile = targetFile;
                        }
                        else if (settings.Job.Options.SetCompiledForAllLocked)
                        {
                            SetLeafCompiled(leaf);
                        }
                    }
                    else if (leaf.Operation == Operation.Delete)
                    {
                        SetLeafCompiled(leaf);
                        CompileSettings.Logger.Log(leaf.Handle, "AuditTrail.Leaf.Compiled.1", new string[] { leaf.Id });
                    }
                }
                catch (LoginFailedException e)
                {
                    CompileSettings.ExceptionHandler.CompileError(leaf.Handle, e);
                }
                catch (FileNotFoundException e)
                {
                    CompileSettings.ExceptionHandler.CompileError(leaf.Handle, e);
                    string errDesc = CompileSettings.Logger.HandleMessageException("Copy", e);
                    CompileSettings.Logger.CompileError(leaf.Handle, e, "Error.Compile.File.Failed.2", new object[] { leaf.File.Handle.Version.Document.FullName, errDesc });
                }
                catch (Exception e)
                {
                    string pathTitle = leaf.File.Handle?.Version?.Document?.FullName;
                    CompileSettings.Logger.CompileError(leaf.Handle, e, "Error.Compile.File.Failed.2", new object[] { pathTitle, string.Format("The content couldn't be retrieved. (Access to the path '{0}' is denied.", pathTitle) });
                }
                SetIdentification(xmlLeafElement, leaf);
                // A duplicate path leaves targetFile null but supplies a rendition, so the file is
                // opened from that rendition for the checksum job.
                if (targetFile == null && rendition != null)
                {
                    DmsFile dmsFile = null;
                    using (IDmsMetaRepository dmsRepository = ServiceHelper.GetDmsMetaRepository())
                    {
                        dmsFile = dmsRepository.RenditionGetFile(rendition);
                    }
                    Log.DebugFormat("BaseCompiler.1384: Retrieve file from DMS: {0}", dmsFile != null);
                    if (dmsFile != null)
                    {
                        targetFile = GetFileService().Open(Settings, dmsFile, rendition.ContentType, null);
                    }
                }
                SetApplicationVersion(xmlLeafElement, leaf);
            }
            // The checksum job is queued for ELNEREN leaves too, where target and rendition are
            // both null; UpdateCheckSum chooses its delegate helper by which of the two are null.
            _leavesToUpdateCheckSum.Enqueue(new Tuple<ILeafElement, bool, IFile, DmsRendition, string>(xmlLeafElement, isCompiling, targetFile, rendition, localChecksum));
        }

        /// <summary>
        /// Streams the origin index file of the leaf's application and sequence. Each
        /// RegistrationDossierDocDetails element resets DocId, DocName and the registration code.
        /// At a DocCopyBinaryText element, a non-empty code and name that match the leaf's three
        /// properties count as a hit. With justFind the method stops there; otherwise the base64
        /// content is decoded into a temp file and stored as a rendition under
        /// Destination\application\sequence at the leaf's href. Only the first hit is used, and
        /// false is returned when the index is missing or the names are empty.
        /// </summary>
        private bool FindOrGenerateFileFromIndexR022(ILeafObject leafObject, bool justFind = false)
        {
            string appName = leafObject.Submission?.Application?.Name;
            string sequenceNumber = leafObject.Submission?.Name;

            bool hasFile = false;
            if (!string.IsNullOrEmpty(appName) &&
                !string.IsNullOrEmpty(sequenceNumber))
            {
                var indexFile = string.IsNullOrEmpty(Settings.R022IndexName) ? IndexR022XmlDocument.IndexFileName : Settings.R022IndexName;
                string filePath = Path.Combine(appName, sequenceNumber, indexFile);
                var originPath = CompileSettings.CreateDmsDirectoryPath(Settings.Job.Options.OriginalDestination);

                IFilePath indexFileOrigin = originPath.Combine(filePath, true, Settings.TargetDocumentType);

                if (GetFileService().Exist(Settings, indexFileOrigin))
                {
                    Exception exception = null;
                    IFile file = GetFileService().Open(Settings, indexFileOrigin, out exception);
                    string originFile = file?.LocalCopy?.FullName;
                    if (!string.IsNullOrEmpty(originFile))
                    {
                        XmlReaderSettings settings = new XmlReaderSettings();

                        using (XmlReader reader = XmlReader.Create(originFile, settings))
                        {
                            string regDocCode = string.Empty;
                            string docName = string.Empty;
                            string docId = string.Empty;
                            while (reader.Read())
                            {
                                //info about document of registration
                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "hccdo:RegistrationDossierDocDetails")
                                {
                                    regDocCode = string.Empty;
                                    docName = string.Empty;
                                    docId = string.Empty;

                                    continue;
                                }

                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "csdo:DocId")
                                {
                                    // Read moves to the element's text child, so an empty element
                                    // yields the value of the following node instead.
                                    reader.Read();
                                    docId = reader.Value;

                                    continue;
                                }

                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "csdo:DocName")
                                {
                                    reader.Read();
                                    docName = reader.Value;

                                    continue;
                                }

                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "hcsdo:DrugRegistrationDocCode")
                                {
                                    reader.Read();
                                    regDocCode = reader.Value;

                                    continue;
                                }

                                //actually find BASE64 binary
                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "hcsdo:DocCopyBinaryText")
                                {
                                    if (!string.IsNullOrEmpty(regDocCode) && !string.IsNullOrEmpty(docName))
                                    {
                                        string cacheDocId = leafObject.Property.GetValue(IndexR022XmlDocument.DocIdProperty,string.Empty)?.ToString();
                                        string cacheDocName = leafObject.Property.GetValue(IndexR022XmlDocument.DocNameProperty, string.Empty)?.ToString();
                                        string cacheRegDocCode = leafObject.Property.GetValue(IndexR022XmlDocument.RegDocCodeProperty, string.Empty)?.ToString();

                                        if (string.Equals(cacheDocId, docId) &&
                                            string.Equals(cacheDocName, docName) &&
                                            string.Equals(cacheRegDocCode, regDocCode))
                                        {
                                            hasFile = true;

                                            if (justFind)
                                            {
                                                //do not generate file, just returns that HAS file in origin index file
                                                break;
                                            }

                                            using (TempFile tempFile = new TempFile())
                                            using (
                                                FileStream stream = new FileStream(tempFile.GetTempFileName(), FileMode.OpenOrCreate,
                                                    FileAccess.ReadWrite, FileShare.None)
                                                )
                                            {
                                                byte[] bytes= new byte[8192];
                                                int readBytesCount; 
                                                // ReadElementContentAsBase64 returns 0 once the
                                                // element's content is used up, which ends the
                                                // 8192-byte chunk loop.
                                                while ((readBytesCount=reader.ReadElementContentAsBase64(bytes, 0, bytes.Length))>0)
                                                {
                                                    stream.Write(bytes, 0, readBytesCount);
                                                }
                                                stream.Flush();
                                                stream.Position = 0L;

                                                using (IDmsMetaRepository dmsRepository = ServiceHelper.GetDmsMetaRepository())
                                                {
                                                    string path = Path.Combine(Settings.Job.Options.Destination, appName, sequenceNumber);
                                                    var submissionFolder = CompileSettings.CreateDirectory().Create(Settings, CompileSettings.CreateDmsDirectoryPath(path)).Handle;
                                                    var href = ((IBaseCompiler)this).GetHRef(false, CreateAgentsLeafWith2Params(this, leafObject));
                                                    dmsRepository.FolderCreateRenditionWithStream(submissionFolder, stream, href, Settings.TargetDocumentType, Settings.TargetVersion);
                                                }
                                            }

                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The index file is disposed only when it existed.
                    file?.Dispose();
                }
            }

            return hasFile;
        }

        /// <summary>
        /// Original index.xml contain doc pdf in binary
        /// not support: multisequence, LifeCycle, nodeextension
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="sequenceNumber"></param>
        /// <param name="rootPath"></param>
        /// <returns></returns>
        public virtual bool IsValidToCompileCustomized(string appName, string sequenceNumber, string rootPath)
        {
            // Returns false when any argument is empty.
            if (string.IsNullOrEmpty(appName) ||
                string.IsNullOrEmpty(sequenceNumber) ||
                string.IsNullOrEmpty(rootPath))
                return false;

            //Checks index-R0-2.xml instead of index.xml
            var indexFile = string.IsNullOrEmpty(Settings.R022IndexName) ? IndexR022XmlDocument.IndexFileName : Settings.R022IndexName;
            string filePath = System.IO.Path.Combine(appName, sequenceNumber, indexFile);
            var path = CompileSettings.CreateDmsDirectoryPath(rootPath).Combine(filePath, true, Settings.TargetDocumentType);

            // Drops a cached false entry for this path before checking, so a stale negative stored
            // under that key is not reused.
            ClearCachedIndexfile(path);
            
            //index.xml not exists -OK
            if (!GetFileService().Exist(Settings, path))
            {
                // A missing index file, or one without a local copy, counts as valid.
                return true;
            }

            bool hasFile = false;
            Exception exception = null;
            IFile file = GetFileService().Open(Settings, path, out exception);
            string indexFullName = file?.LocalCopy?.FullName;
            if (string.IsNullOrEmpty(indexFullName))
                return true;

            bool docCopyBinaryTextFound = false;

            XmlReaderSettings settings = new XmlReaderSettings();
            using (XmlReader reader = XmlReader.Create(indexFullName, settings))
            {
                while (!docCopyBinaryTextFound && reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element &&
                        reader.Name == IndexR022XmlDocument.DocCopyBinaryTextXmlSelector)
                    {
                        docCopyBinaryTextFound = true;

                        byte[] bytes = new byte[8192];
                        // Only the first DocCopyBinaryText element is checked, and only for
                        // whether its first chunk decodes to any bytes.
                        hasFile = reader.ReadElementContentAsBase64(bytes, 0, bytes.Length) > 0;
                    }
                }
            }
            file.Dispose();

            // Valid when the option and the content agree: excluding with no binary, or including
            // with a binary. An index without any DocCopyBinaryText element is valid only when
            // binaries are excluded.
            return (Settings.Job.Options.ExcludePdfBinaries && !hasFile) ||
                   ((!Settings.Job.Options.ExcludePdfBinaries) && hasFile);
        }


        /// <summary>
        /// Applies only to file-system paths. A cached true is kept and only a cached false is
        /// removed.
        /// </summary>
        private void ClearCachedIndexfile(IFilePath path)
        {
            if (path.IsFileSystem)
            {
                string key = path.FullNameWithoutVolume;
                 string fileCacheKey = string.Format(HasFileCacheKey, key);
                bool? hasFile = CacheManager.GetData(fileCacheKey) as bool?;
                if (hasFile != null && !hasFile.Value)
                {
                    //remove false cache
                    CacheManager.RemoveData(fileCacheKey);
                }
            }
        }

        /// <summary>
        /// Runs in the background consumer. It sets the login user, then builds a delegate helper:
        /// with the leaf only when target and rendition are both null, with the target when only
        /// the rendition is null, and otherwise with both. The compile service uses the helper's
        /// callbacks, the local checksum and the region to write the checksum. The element's DMS
        /// file is disposed afterwards. Errors are logged per leaf so the consumer goes on.
        /// </summary>
        public void UpdateCheckSum(ILeafElement xmlLeafElement, bool isCompiling, IFile target, DmsRendition rendition, string localChecksum)
        {
            try
            {
                using (LogTimerFactory.JobProcessTimer(Log, "UpdateCheckSum: " + rendition?.FilePath))
                {
                    BaseCompilerService.Value.GetServiceHelper().LoginService.User = Settings.User;
                    DelegateHelper delegateHelper = null;
                    if (rendition == null && target == null)
                    {
                        delegateHelper = CreateDelegateHelperWith2ParamsAppPathLeaf(Settings.ApplicationPath, xmlLeafElement);
                    }
                    else if (rendition == null)
                    {
                        delegateHelper = CreateDelegateHelper3ParamsWithoutRendition(Settings.ApplicationPath, xmlLeafElement, target);
                    }
                    else
                    {
                        delegateHelper = CreateDelegateHelperWith4Params(Settings.ApplicationPath, xmlLeafElement, rendition, target);
                    }
                    delegateHelper.HashName = HashName;
                    GetCompileService.UpdateChecksum(xmlLeafElement, isCompiling, localChecksum, delegateHelper.GetChecksum, delegateHelper.GetCachedChecksum, delegateHelper.SetCachedChecksum, Submission.Region);
                    xmlLeafElement.DmsFile?.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.Error("Error when update checksum file: " + rendition?.FilePath, e);
            }
        }

        /// <summary>
        /// Starts with the source file's content type and maps it through the source volume's file
        /// extension to the target volume's type for that extension. A missing volume or an
        /// exception keeps the source type, and a leaf without a file gives null.
        /// </summary>
        protected virtual ContentType GetTargetContentType(ILeaf sourceLeaf,
                                                           IDirectory targetSubmissionDirectory)
        {
            ContentType targetType = null;
            if (sourceLeaf.File != null)
            {
                try
                {
                    targetType = sourceLeaf.File.ContentType;

                    var driver = DriverService.Open(Settings.Context, sourceLeaf.File.Driver);
                    var volume = driver.OpenVolume(Settings, sourceLeaf.File.Handle.Volume);

                    if (volume != null)
                    {
                        volume.Login(sourceLeaf.File.ChronicleId);

                        string extension = volume.GetExtension(targetType);
                        targetType = targetSubmissionDirectory.Volume.GetContentType(extension);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("GetTargetContentType threw exception: ", e);
                }
            }
            return targetType;
        }

        /// <summary>
        /// Decides whether Copy writes the leaf now. Leaves of other submissions never compile.
        /// With incremental compilation, a compiled or finalized status (the target's status for
        /// references) means no. So do disabled leaves and non-reference hrefs into another
        /// sequence. Finalized, or section-compiled, leaves whose file already exists are skipped.
        /// Otherwise non-references compile, and a reference compiles when its target is in this
        /// submission, except in section compilation. An exception is logged and counts as true.
        /// </summary>
        public virtual bool IsCompiling(ILeaf leaf, IFilePath path)
        {
            try
            {
                ILeafObject leafHandle = leaf.Handle;
                long submissionId = leafHandle.Submission.ID;
                if (submissionId != ID)
                    return false;
                bool isReference = leafHandle.LeafType == LeafType.Reference;
                ILeafObject referenceHandle = isReference ? leafHandle.ReferenceLeaf : null;
                LeafStatus leafStatus = (referenceHandle == null)
                                            ? leafHandle.LeafNodeStatus
                                            : referenceHandle.LeafNodeStatus;
                bool isFinalized = leafStatus == LeafStatus.Finalized;
                if ((isFinalized || (leafStatus == LeafStatus.Compiled)) && Settings.IncrementalCompilation)
                {
                    if (referenceHandle != null)
                    {
                        if (referenceHandle.LeafNodeStatus == LeafStatus.Compiled ||
                            referenceHandle.LeafNodeStatus == LeafStatus.Finalized)
                            SetLeafCompiled(leaf);
                    }
                    return false;
                }
                if (!leaf.Enabled)
                {
                    return false;
                }
                // Reference leaves skip this check, so only plain leaves with hrefs into another
                // sequence are excluded.
                if (!isReference && IsCrossHRef(leafHandle))
                {
                    return false;
                }
                if (isFinalized || (IsCompileSection && leafStatus == LeafStatus.Compiled))
                {
                    bool hasExistedingfile = false;
                    if (IsCustomizedCompilation)
                    {
                        if (!Settings.Job.Options.ExcludePdfBinaries)
                        {
                            hasExistedingfile = FindOrGenerateFileFromIndexR022(leafHandle, true);
                        }
                        else
                        {
                            //index-r022 storing pdf path
                            string originPath = Path.Combine(Settings.Job.Options.OriginalDestination,
                                                    leafHandle.Submission.Application.Name,
                                                    leafHandle.Submission.Name);
                            var oPath = CompileSettings.CreateDmsDirectoryPath(originPath).Combine(GetHRef(false, leaf), true, Settings.TargetDocumentType);

                            hasExistedingfile = GetFileService().Exist(Settings, oPath, true);
                        }

                    }
                    else
                    {
                        hasExistedingfile = GetFileService().Exist(Settings, path, true);
                    }

                    if (hasExistedingfile)
                    {
                        //Taking care of the reference link-r01
                        //Set to "Compiled" to be handled by the switch for generating index.xml
                        if (isReference && leafHandle.LeafNodeStatus == LeafStatus.Compile)
                        {
                            leafHandle.LeafNodeStatus = LeafStatus.Compiled;
                            leafHandle.UpdateDb();
                        }

                        return false;
                    }
                }
                if (referenceHandle == null)
                    return true;
                if (submissionId == referenceHandle.Submission.ID)
                {
                    if (IsCompileSection)
                        return false;
                    return true;
                }
                // A reference into another submission is never written here; it is marked compiled
                // when its target is already compiled or finalized.
                if (referenceHandle.LeafNodeStatus == LeafStatus.Compiled ||
                    referenceHandle.LeafNodeStatus == LeafStatus.Finalized)
                {
                    SetLeafCompiled(leaf);
                    CompileSettings.Logger.Log(leaf.Handle, "AuditTrail.Leaf.Compiled.1", new string[] { leaf.Id });
                }
                return false;
            }
            catch (Exception e)
            {
                Log.Error("IsCompiling threw exception: ", e);
            }


            return true;
        }

        /// <summary>
        /// Turns each dictionary entry into a DmsAttributeInfo, where null becomes empty values, an
        /// array is cast to object[] and a single value is wrapped. It then merges the result with
        /// attributes2, and the dictionary entries take precedence.
        /// </summary>
        public virtual DmsAttributeInfo[] AddRange(IDictionary attributes1,
                                                   DmsAttributeInfo[] attributes2)
        {
            ArrayList arrayList = new ArrayList();
            if ((attributes1 != null) && (attributes1.Count > 0))
            {
                using (LogTimerFactory.DMSTimer(Log, "AddRange(IDictionary attributes1, DmsAttributeInfo[] attributes2)"))
                {
                    foreach (DictionaryEntry entry in attributes1)
                    {
                        string key = Convert.ToString(entry.Key);
                        object value = entry.Value;
                        DmsAttributeInfo info = new DmsAttributeInfo();
                        info.Name = key;
                        if (value == null)
                            info.Values = new object[0];
                        else if (value.GetType().IsArray)
                            info.Values = (object[]) value;
                        else
                            info.Values = new[] {value};
                        arrayList.Add(info);
                    }
                }
            }
            return AddRange((DmsAttributeInfo[]) arrayList.ToArray(typeof (DmsAttributeInfo)), attributes2);
        }

        /// <summary>
        /// Merges by attribute name and keeps the first occurrence, so attributes1 wins over
        /// attributes2. Example: [a=1,b=2] with [b=3,c=4] gives a=1, b=2, c=4, in Hashtable order
        /// rather than input order. Both null give an empty array, and when one side is empty the
        /// other array itself is returned.
        /// </summary>
        public virtual DmsAttributeInfo[] AddRange(DmsAttributeInfo[] attributes1,
                                                   DmsAttributeInfo[] attributes2)
        {
            if ((attributes1 == null) && (attributes2 == null))
                return new DmsAttributeInfo[0];
            else if ((attributes1 == null) || (attributes1.Length == 0))
                return attributes2;
            else if ((attributes2 == null) || (attributes2.Length == 0))
                return attributes1;
            using (LogTimerFactory.DMSTimer(Log, "AddRange(DmsAttributeInfo[] attributes1, DmsAttributeInfo[] attributes2)"))
            {
                var hash = new Hashtable();
                foreach (DmsAttributeInfo attribute in attributes1)
                {
                    if (hash.Contains(attribute.Name))
                    {
                        continue;
                    }
                    hash.Add(attribute.Name, attribute);
                }
                foreach (DmsAttributeInfo attribute2 in attributes2)
                {
                    if (hash.Contains(attribute2.Name))
                    {
                        continue;
                    }
                    hash.Add(attribute2.Name, attribute2);
                }
                return (DmsAttributeInfo[]) new ArrayList(hash.Values).ToArray(typeof (DmsAttributeInfo));
            }
        }

        /// <summary>
        /// Reads the mapped DMS attributes for the leaf and the rendition's version, then adds the
        /// job's custom attributes, which override mapped ones with the same name. Each log entry
        /// returned by ObjectImport becomes a warning with the leaf's href and that entry's
        /// arguments. Any exception becomes a compile warning and compilation goes on.
        /// </summary>
        public virtual void ImportAttributes(ILeaf leaf, DmsRendition rendition, IFile source)
        {
            try
            {
                using (IDmsMetaRepository dmsRepository = ServiceHelper.GetDmsMetaRepository())
                {
                    AttributeMappingCollection attributeMappingCollection = GetAttributeMappingCollection();
                    DmsVersion renditionVersion = dmsRepository.RenditionGetVersion(rendition);
                    DmsAttributeInfo[] attributes = null;
                    attributes = attributeMappingCollection.GetDmsAttributes(leaf, source, renditionVersion);
                    attributes = AddRange( Settings.Job.Options.CustomAttributes, attributes);
                    var messages = new VELTATIA.TRS.Common.Logging.LogEntry.LogMessages();
                    foreach (VELTATIA.TRS.Common.Logging.Interface.ILogEntry logEntry in dmsRepository.ObjectImport(renditionVersion, attributes))
                    {
                        VELTATIA.TRS.Common.Logging.Interface.ITrsLogger logger = Settings.Context.LogManager.GetLogger(GetType());
                        VELTATIA.TRS.Common.Logging.Interface.ILogEntry entry1 = new VELTATIA.TRS.Common.Logging.LogEntry.LogEntry(messages.AttributeImportFailed);                        
                        entry1.AddArgument("Xlink:href", leaf.HRef);
                        entry1.AddArguments(logEntry.Arguments.ToArray());
                        logger.Warn(entry1);
                    }
                }
            }
            catch (Exception exception)
            {
                string errDesc = Settings.Logger.HandleMessageException("ImportAttributes", exception);
                Settings.Logger.CompileWarning(leaf.Handle, exception, "Warning.Compile.Attribute.Failed.2", new object[] {leaf.HRef, errDesc});
            }
        }

        /// <summary>
        /// Built once from the mapping list for TrsProducts.None, with each entry wrapped in a new
        /// AttributeMapping, and reused afterwards.
        /// </summary>
        private AttributeMappingCollection GetAttributeMappingCollection()
        {
            if (_attributeMappingCollection == null)
            {
                _attributeMappingCollection = CreateAttributeMappingCollection();
                CollectionBase attributeMappingList = CreateAttributeMapping().GetAttributeMappingList(TrsProducts.None);
                foreach (IAttributeMapping mapping in attributeMappingList)
                {
                    AttributeMapping mapping1 = new AttributeMapping(mapping as Common.Core.Logic.AttributeMapping);
                    _attributeMappingCollection.Add(mapping1);
                }
            }
            return _attributeMappingCollection;
        }

        /// <summary>
        /// Finds "/NNNN/mX/", with X from 1 to 5, in the lower-cased href and compares NNNN with
        /// the current sequence. With current sequence "0005", "../0003/m2/a.pdf" gives true, while
        /// "m2/a.pdf" and "0003/m2/a.pdf" give false, because there is no slash before the digits.
        /// </summary>
        private bool IsCrossHRef(ILeafObject leafObj)
        {
            string href = leafObj.HRef;
            if (StringHelper.IsNullOrEmpty(href, true))
                return false;
            Match match = Regex.Match(href.ToLower(), @"/(?<Sequence>[0-9]{4})/m[1-5]/");
            if (match == null || (match.Success == false))
                return false;
            Group group = match.Groups["Sequence"];
            if (group == null || (group.Success == false))
                return false;
            return (StringHelper.Equals(Sequence.ToString(), group.Value, true, true, true) == false);
        }

        /// <summary>
        /// Keyed by the target's full name; the first source recorded for a target is kept.
        /// </summary>
        protected virtual void CopiedAdd(IFilePath source, IFilePath target)
        {
            if (source == null)
            {
                Log.Debug("Source Dms.FilePath is null");
                return;
            }
            if (target == null)
            {
                Log.Debug("Target Dms.FilePath is null");
                return;
            }
            string fullName = target.FullName;
            bool contains = _copied.Contains(fullName);
            if (!contains)
                _copied.Add(fullName, source);
        }

        /// <summary>
        /// Returns the live table, not a copy.
        /// </summary>
        public virtual Hashtable GetCopied()
        {
            return _copied;
        }

        /// <summary>
        /// Replaces the table, so a caller can give the same table to another compiler and
        /// duplicates are then found across both.
        /// </summary>
        public virtual void SetCopied(Hashtable copied)
        {
            _copied = copied;
        }

        /// <summary>
        /// Warns when another leaf already wrote this target: .2 when the source path is the same
        /// and .4 when it differs. A leaf whose ID, or referenced ID, is in _copiedLeaf gets no
        /// warning. The stored value is cast to FilePath.
        /// </summary>
        protected virtual void CopiedValidate(ILeaf leaf, IFilePath source, IFilePath target)
        {
            if (leaf == null)
                Log.Debug("leaf is null");
            else
            {
                if (CopiedLeafContains(leaf)) {
                    return;
                }
                if (source == null)
                    Log.Debug("Source Dms.FilePath is null");
                else if (target == null)
                    Log.Debug("Target Dms.FilePath is null");
                else
                {
                    string fullName = target.FullName;
                    bool contains = _copied.Contains(fullName);
                    if (!contains)
                        return;
                    FilePath filePath = (FilePath) _copied[fullName];
                    if (source.Equals(filePath))
                        Settings.Logger.CompileWarning(leaf.Handle, "Warning.Compile.HRef.Duplicated.2", new object[] {leaf.Id, fullName});
                    else
                        Settings.Logger.CompileWarning(leaf.Handle, "Warning.Compile.HRef.Duplicated.4",
                                                       new object[] {leaf.Id, fullName, filePath.FullName, source.FullName});
                }
            }
        }

        /// <summary>
        /// Uses the same ID rule as CopiedLeafAdd; a reference without a target, or a null leaf,
        /// gives false.
        /// </summary>
        private bool CopiedLeafContains(ILeaf source)
        {
            if (source == null)
                Log.Debug("Source Dms.FilePath is null");
            else
            {
                string id = string.Empty;

                if (source.Handle.LeafType == LeafType.Reference)
                {
                    var link = source.Handle.ReferenceLeaf;
                    if (link == null)
                    {
                        return false;
                    }
                    id = link.LeafID;
                }
                else
                {
                    id = source.Id;
                }

                return _copiedLeaf.Contains(id);
                }
            return false;
        }

        protected virtual bool CopiedContains(IFilePath filePath)
        {
            if (filePath == null)
            {
                Log.Debug("Dms.FilePath is null");
                return false;
            }
            return _copied.Contains(filePath.FullName);
        }

        public virtual bool IsCompiled(string id)
        {
            return arrCompiled.Contains(id);
        }

        public virtual bool IsAnyCompiled(string[] ids)
        {
            foreach (string id in ids)
            {
                if (IsCompiled(id))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Answers from the LeavesStatus snapshot; an unknown or null ID gives false.
        /// </summary>
        public virtual bool IsFinalized(string id)
        {
            if (id == null)
                return false;
            Hashtable leavesStatus = LeavesStatus;
            bool contains = leavesStatus.Contains(id);
            if (contains)
            {
                LeafStatus status = (LeafStatus) leavesStatus[id];
                return status == LeafStatus.Finalized;
            }
            return false;
        }

        /// <summary>
        /// Runs only when the UpdateChecksum setting is on. In section compilation it keeps only
        /// leaves listed in SectionCompiledLeaves. Placeholders and delete leaves are skipped, and
        /// every other leaf gets its checksum from the documents' checksum table.
        /// </summary>
        public virtual void UpdateChecksum(IDocuments documents)
        {
            if (!CompileSettings.UpdateChecksum)
                return;
            var checksums = documents.Checksums;
            ILeaf[] leaves = Leaves;
            if (IsCompileSection)
            {
                ArrayList arrayList = new ArrayList(SectionCompiledLeaves.Count);
                var sectionLeafs =
                    (from ILeaf leaf in SectionCompiledLeaves
                     select leaf.Handle?.ID).ToList<long?>();

                foreach (Leaf leaf in leaves)
                {
                    if (sectionLeafs.Contains(leaf.Handle.ID))
                    {
                        arrayList.Add(leaf);
                    }
                }
                leaves = (Leaf[])arrayList.ToArray(typeof(Leaf));
            }
            foreach (ILeaf leaf in leaves)
            {
                if (leaf.Handle.IsPlaceholder || leaf.Handle.Operation == Operation.Delete)
                    continue;
                leaf.Checksum = checksums.GetChecksum(leaf);
            }
        }

        /// <summary>
        /// Walks the Previous chain and inserts at the front, so the oldest comes first and this
        /// submission last: 0003, 0002, 0001 becomes [0001, 0002, 0003].
        /// </summary>
        protected virtual ISubmissionBase[] GetPreviousSubmissions(IXmlDocument document)
        {
            ArrayList arrayList = new ArrayList();
            for (ISubmissionBase submissionBase = this;
                 submissionBase != null;
                 submissionBase = submissionBase.Previous)
                arrayList.Insert(0, submissionBase);
            return (ISubmissionBase[]) arrayList.ToArray(typeof (ISubmissionBase));
        }

        public string FileTypeAllowedValidateChecksum
        {
            get { return _fileTypeAllowedValidateChecksum; }
            set { _fileTypeAllowedValidateChecksum = value; }
        }

        internal string _fileTypeAllowedValidateChecksum;

        /// <summary>
        /// Null when the setting is blank. Otherwise it is split on ';' into a new list on each
        /// read, without trimming, so "pdf; docx" gives "pdf" and " docx". Copy checks content
        /// types against it with a case-sensitive Contains.
        /// </summary>
        public List<string> FileTypeAllowedValidateChecksumArray
        {
            get
            {
                if (string.IsNullOrWhiteSpace(FileTypeAllowedValidateChecksum)) return null;
                var list = new List<string>();
                try
                {
                    string[] allowedFileTypes = FileTypeAllowedValidateChecksum.Split(new char[] { ';' });
                    list = allowedFileTypes.ToList();
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
                return list;
            }
        }

        /// <summary>
        /// Copies each mapped leaf property to an attribute whose name has its first letter
        /// lower-cased, so "DocName" becomes "docName". Empty values write nothing. With
        /// ExcludePdfBinaries, the DocName property is replaced by the leaf's href.
        /// </summary>
        protected void SetCustomizedLeafProperties(ILeaf leaf, ILeafElement xmlLeafElement)
        {
            var property = leaf?.Handle?.Property;
            if (property == null || xmlLeafElement == null) return;

            foreach (var kvp in IndexR022XmlDocument.PropertyNameAttrNameDict)
            {
                //Add to value
                var value = property.GetValue(kvp.Key, string.Empty)?.ToString();

                /*Actual filename when operated with ExcludePdfBinaries option */
                bool excludePdfBinariesOption = leaf?.Settings?.Job?.Options?.ExcludePdfBinaries ?? false;
                if (string.Equals(kvp.Key, IndexR022XmlDocument.DocNameProperty) && excludePdfBinariesOption) {
                    value = leaf.HRef;
                }
                if (!string.IsNullOrEmpty(value))
                {
                    string attrName = string.Concat(Char.ToLowerInvariant(kvp.Value[0]), kvp.Value.Substring(1));
                    xmlLeafElement.XmlElement?.Handle?.SetAttribute(attrName, value);
                }
            }
        }


        /// <summary>
        /// Recurses into element children. Where it reads a manuallyValidated attribute that parses
        /// as true, the element's ID is added to listManuallyBaseCompiler, and the attribute is
        /// then removed.
        /// </summary>
        protected virtual void GetIdLeafManuallyValidated(XmlElement element)
        {
            foreach (XmlNode node in element.ChildNodes.Cast<XmlNode>().ToArray())
            {
                if (node as XmlElement != null)
                {
                    if (element.HasAttribute("manuallyValidated"))
                    {
                        bool flag = false;
                        string attribute = element.GetAttribute("manuallyValidated");
                        bool.TryParse(attribute, out flag);
                        if (flag)
                        {
                            string value = element.GetAttribute("ID");
                            listManuallyBaseCompiler.Add(value);
                        }
                        element.RemoveAttribute("manuallyValidated");
                    }
                    this.GetIdLeafManuallyValidated(node as XmlElement);
                }
            }
        }

        /// <summary>
        /// Retrieves the XML based on the region parameter the XSLT <see cref="XmlDocument"/>
        /// associated.
        /// Retrieves the XSL document needed to transform
        /// </summary>
        /// <param name="path"></param> the root path.
        /// <param name="name"></param> the language.
        /// <param name="version"></param> the version (EDQMSPL or FDASPL).
        /// <returns></returns>
        public virtual XmlDocument GetDocumentXsl(string path, string name, string version)
        {
            var result = new XmlDocument();
            try
            {
                string folder = System.IO.Path.GetDirectoryName(path);
                // Looks in "util\style" next to the given path and uses only the first file ending
                // in ".xsl". Its name builds the template key, so "en", "FDASPL" and "spl.xsl"
                // give "en FDASPL, spl.xsl". The template is loaded from the metadata repository,
                // not from disk. A missing folder is logged and an empty document is returned.
                string xslFolder = System.IO.Path.Combine(folder, "util\\style");
                string[] xslts = System.IO.Directory.GetFiles(xslFolder);
                foreach (string xslt in xslts)
                {
                    if (xslt.EndsWith(".xsl"))
                    {
                        var fileName = Path.GetFileName(xslt);
                        string name1 = "{0} {1}, {2}";
                        fileName = string.Format(name1, name, version, fileName);
                        result = GetXmlMetadataRepository().GetTemplateXml(fileName);
                        break;
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                Log.Error("GetDocumentXsl", ex);
                return result;
            }
        }

        /// <summary>
        /// Transforms xml string to html string.
        /// </summary>
        /// <param name="inputXml"></param> the XML string.
        /// <param name="xsltString"></param> the XSL Document string used to transform the result.
        /// <returns> a string representing an HTML document that is the result of the transform. </returns>
        public virtual string TransformXMLToHTML(string inputXml, string xsltString)
        {
            // Any load or transform error is logged and an empty string is returned.
            string htmlResult = string.Empty;
            try
            {
                XslCompiledTransform transform = new XslCompiledTransform();
                XsltSettings settings = new XsltSettings(true, false);
                using (var reader = XmlReader.Create(new StringReader(xsltString)))
                {
                    transform.Load(reader, settings, new XmlUrlResolver());
                }
                StringWriter results = new StringWriter();

                var safeReader = new StringReader(inputXml);
                var readerSettings = new XmlReaderSettings();
                readerSettings.DtdProcessing = DtdProcessing.Parse;
                readerSettings.XmlResolver = null;
                using (var tempReader = XmlReader.Create(safeReader, readerSettings))
                {
                    transform.Transform(tempReader, null, results);
                }
                htmlResult = results.ToString();
                return htmlResult;
            }
            catch (Exception ex)
            {
                Log.Error("TransformXMLToHTML", ex);
                return htmlResult;
            }
        }

        /// <summary>
        /// Outputs the transformation to the <see cref="Context.SubmissionDmsDirectory"/>
        /// </summary>
        /// <param name="path"></param> the db path.
        /// <param name="stringTempFile"></param> the region r0111 in a string.
        /// <param name="submissionFolder"></param> the submission folder to store file in.
        /// <param name="fileName"></param> the filename to store on disk.
        /// <param name="documentType"></param> the document type.
        /// <param name="nextVersion"></param> the next version of the document.
        /// <param name="name"></param> the language.
        /// <param name="version"></param> the version (EDQMSPL or FDASPL).
        public virtual void CompileRegionalHtmlToOutput(string path, string stringTempFile, DmsFolder submissionFolder, string fileName, DocumentType documentType, NextVersion nextVersion, string name, string version, string checksumRegional)
        {
            // Produces HTML only when the XSL text and the input are both non-empty.
            // ReplaceElementInXslDocument and ReplaceStringTempFileValue are applied first, and
            // checksumRegional is passed only to the first of these. Empty output stores nothing.
            // Otherwise the HTML is written to a temp file and uploaded as a rendition named
            // fileName. Errors are logged, not thrown.
            try
            {
                XmlDocument xslDocument = GetDocumentXsl(path, name, version);
                if (xslDocument != null && !string.IsNullOrEmpty(xslDocument.InnerText) && !string.IsNullOrEmpty(stringTempFile))
                {
                    string xslDocumentFinal = ReplaceElementInXslDocument(xslDocument.InnerXml, checksumRegional, path);
                    stringTempFile = ReplaceStringTempFileValue(stringTempFile);
                    string stringOutput = TransformXMLToHTML(stringTempFile, xslDocumentFinal);
                    if (!string.IsNullOrEmpty(stringOutput))
                    {
                        using (TempFile tempFile = new TempFile())
                        {
                            tempFile.GetTempFileName(null);
                            System.IO.File.WriteAllText(tempFile.FullName, stringOutput.ToString());
                            using (FileStream fileStream = new FileStream(tempFile.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                using (LogTimerFactory.DMSTimer(Log, "CompileRegionalHtmlFile"))
                                {
                                    using (IDmsMetaRepository dmsRepository = ServiceHelper.GetDmsMetaRepository())
                                    {
                                        dmsRepository.FolderCreateRenditionWithStream(submissionFolder, fileStream, fileName, documentType, nextVersion);
                                    }
                                }
                                fileStream.Close();
                            }
                            tempFile.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("CompileRegionalHtmlToOutput", ex);
            }
        }

        /// <summary>
        /// Retrieves the element in the XSL 
        /// </summary>
        /// <param name="xslString"></param> document to parse.
        /// <param name="checksumRegional"></param> the value of the checksum in the xml document.
        /// <param name="path"></param> the full path of the xml document.
        /// <returns> transformed xsl complete document </returns>
        public virtual string ReplaceElementInXslDocument(string xslString, string checksumRegional, string path)
        {
            // Returns the XSL unchanged; a subclass can override it to fill values such as the
            // checksum or the path.
            return xslString;
        }

        /// <summary>
        /// Retrieves the element in the string content of region r0111
        /// </summary>
        /// <param name="stringTempFile"></param> document to parse.
        /// <returns> r01111 where applies tokes are replaced </returns>
        public virtual string ReplaceStringTempFileValue(string stringTempFile)
        {
            // Returns the input unchanged; a subclass can override it to replace tokens before the
            // transform.
            return stringTempFile;
        }

        /// <summary>
        /// Outputs the transformation to the <see cref="Context.SubmissionDmsDirectory"/>
        /// </summary>
        /// <param name="xslString"></param> the transformed Xsl Document.
        /// <param name="stringTempFile"></param> the region r0111 in a string.
        /// <param name="submissionFolder"></param> the submission folder to store file in.
        /// <param name="fileName"></param> the filename to store on disk.
        /// <param name="documentType"></param> the document type.
        /// <param name="nextVersion"></param> the next version of the document.
        public virtual void CompileIchHtmlToOutput(string xslString, string stringTempFile, DmsFolder submissionFolder, string fileName, DocumentType documentType, NextVersion nextVersion)
        {
            // Same as CompileRegionalHtmlToOutput but takes the finished XSL text directly and
            // applies no replacement hooks.
            try
            {
                var stringOutput = TransformXMLToHTML(stringTempFile, xslString);
                if (!string.IsNullOrEmpty(stringOutput))
                {
                    using (TempFile tempFile = new TempFile())
                    {
                        tempFile.GetTempFileName(null);
                        System.IO.File.WriteAllText(tempFile.FullName, stringOutput.ToString());
                        using (FileStream fileStream = new FileStream(tempFile.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            using (LogTimerFactory.DMSTimer(Log, "CompileIchHtmlFile"))
                            {
                                using (IDmsMetaRepository dmsRepository = ServiceHelper.GetDmsMetaRepository())
                                {
                                    dmsRepository.FolderCreateRenditionWithStream(submissionFolder, fileStream, fileName, documentType, nextVersion);
                                }
                            }
                            fileStream.Close();
                        }
                        tempFile.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("CompileIchHtmlToOutput", ex);
            }
        }

        /// <summary>
        /// Updates leaf status in the DB being compiled.
        /// </summary>
        /// <param name="leaf"></param> the leaf to update.
        public virtual void UpdateDocumentStatus(ILeaf leaf, IFile source)
        {
            // Compares the leaf rendition's status with the DMS file's status label. When they
            // differ, it stores the new status by rendition key and queues an audit entry with the
            // old and new values, using "None" and "Unknown" for nulls. Errors are logged and
            // compilation goes on.
            try
            {
                if (!(leaf != null && leaf.Handle != null && source != null) || source.Handle == null)
                    return;
                string leafStatus = leaf.Handle?.DmsRendition?.Status;
                string dmsFileStatus = source.Handle?.TrsStatusLabel;
                if (leafStatus != dmsFileStatus)
                {
                    DBDmsRenditionRepository.UpdateStatusByDmsRenditionKey(leaf.Handle.DmsRenditionKey, dmsFileStatus);
                    ServiceHelper.AuditTrailService.AuditAsync(new VELTATIA.TRS.Common.AuditTrail.Base.TrsHistory(leaf.Handle.ID, (int)Common.AuditTrail.Interface.Enums.SubjectType.LeafNode, "AuditTrail.Leaf.Modified.3", new string[] { "Status", leafStatus ?? "None", dmsFileStatus ?? "Unknown" }));
                }
            }
            catch (Exception exception)
            {
                Log.Error("UpdateLeafStatus threw exception: ", exception);
            }
        }

        /// <summary>
        /// Clears the checksum queue and cached collections and disposes the cached DMS file
        /// service. The injected dependency is disposed only if it was ever created, then the base
        /// is disposed.
        /// </summary>
        public override void Dispose()
        {
            _leavesToUpdateCheckSum = null;
            _leaves = null;
            _attributeMappingCollection = null;
            _dmsFile?.Dispose();
            if (BaseCompilerService.IsValueCreated)
                BaseCompilerService.Value.Dispose();
            BaseCompilerService = null;
            base.Dispose();
        }
    }
}
