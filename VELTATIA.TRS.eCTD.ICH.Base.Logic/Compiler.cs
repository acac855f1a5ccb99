/*
 * Builds the ICH index.xml of an eCTD submission from its templates, leaves and metadata, then
 * stores it, an optional HTML rendering and a checksum text file through the DMS repository.
 * CompileIndex drives the work: it copies the DTD and style sheet files, creates an index document
 * from the index schema, and lets CreateIndexXml add the administrative m1 leaf, expand template
 * holders into metadata-filled XML and place the leaves before the result is saved. Cumulative
 * submissions take separate paths in several overrides, gathering leaves and template holders
 * across earlier sequences and building cross-sequence hrefs. Section compiles skip the file
 * copies, the folder marking and every DMS save. Values that are built once (hash name, template
 * filter, style sheet text) are kept in instance fields and reused by later calls on the same
 * instance.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Base.Compile;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Compile;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.ICH.Base.Interface;
using VELTATIA.TRS.eCTD.ICH.Base.Interface.Xml;
using VELTATIA.TRS.eCTD.ICH.Base.Logic.Xml;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using log4net;
using LogManager = log4net.LogManager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using Unity;
using Unity;
using FileInfo = VELTATIA.TRS.Common.Win.IO.FileInfo;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;
using Path = VELTATIA.TRS.Common.Win.IO.Path;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
using INodeGroup = VELTATIA.TRS.Common.Core.Interface.INodeGroup;
using IVolume = VELTATIA.TRS.eCTD.Core.Interface.Dms.IVolume;
using ConfigurationSettings = VELTATIA.TRS.eCTD.Core.Base.Compile.ConfigurationSettings;
using IProduct = VELTATIA.TRS.Common.ICH.Base.Interface.IProduct;
using DmsRendition = VELTATIA.TRS.WCF.DMS.Domain.DmsRendition;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    /// <summary>
    /// ICH compiler built on BaseCompiler; several of its overrides branch on
    /// CompileSettings.IsCumulativeSubmission and fall back to the base behaviour for
    /// non-cumulative compiles.
    /// </summary>
    public class Compiler : BaseCompiler, ICompiler
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Backing field for ExcipientService, filled on the first read that finds a factory.
        /// </summary>
        private IExcipient _excipientService;

        /// <summary>
        /// Creates the service through the injected GetExcipientService factory at most once; while
        /// no factory is set it returns null, and a later read tries again.
        /// </summary>
        protected IExcipient ExcipientService
        {
            get
            {
                if (_excipientService == null && GetExcipientService != null)
                {
                    _excipientService = GetExcipientService();
                }
                return _excipientService;
            }
        }

        /// <summary>
        /// These factories and lazies are set by Unity property injection, so they stay null on an
        /// instance the container did not build up, and every method that calls them needs a
        /// container-built compiler.
        /// </summary>
        [Dependency] public Func<IXmlSubmission, IIchIndexXmlDocument> CreateIchIndexXmlDocument { get; set; }
        [Dependency] public Func<IXmlDocument, XmlElement, IXmlElement> CreateXmlElementInstance { get; set; }
        [Dependency] public Func<IXmlSubmission, XmlDocument, ISchema, IIchIndexXmlDocument> CreateIndexXmlDocument3ParamsWithSchema { get; set; }
        [Dependency] public Func<ISubstance> SubstanceService { get; set; }
        [Dependency] public Func<IProduct> ProductService { get; set; }
        [Dependency] public Func<VELTATIA.TRS.Common.Core.Interface.IEctdTemplate> CreateEctdTemplate { get; set; }
        [Dependency] public Func<IExcipient> GetExcipientService { get; set; }
        [Dependency] public Func<IConfigurationSettings, DmsFile, VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile> CreateDmsFileWith2Param { get; set; }
        [Dependency] public Lazy<IVolume> CreateVolume { get; set; }
        [Dependency] public Lazy<PathHelper> PathHelperObject { get; set; }
        [Dependency] public Func<IApplicationBase, ISubmission, IXmlSubmission, Compiler> SubmissionBaseWith3Params { get; set; }
        [Dependency] public Func<IApplicationBase, ISubmission, Compiler> SubmissionBaseWith2Params { get; set; }
        [Dependency] public Func<IXmlElement, ILeafElement> CreateLeafElementFromXmlElement { get; set; }
        [Dependency] public Func<IConfigurationSettings, IIndexXmlDocument, DocumentType, IDocuments> CreateDocuments { get; set; }
        /// <summary>
        /// Default helpers for metadata variable names, template node IDs and attribute names; they
        /// are virtual so a derived compiler can supply its own.
        /// </summary>
        protected virtual IMetadataVariable MetadataVariable { get; } = new MetadataVariable();
        protected virtual ITemplateNodeId TemplateNodeId { get; } = new TemplateNodeId();
        protected virtual IAttributeNames AttributeNames { get; } = new AttributeNames();

        /// <summary>
        /// Union of substance, product and excipient template node IDs; built by
        /// PrepareICHTemplateFilter on the first GetTemplateHolderNode call and reused afterwards.
        /// </summary>
        private ArrayList _ichTemplateNodeIds = null;
        /// <summary>
        /// Text of the first .xsl style sheet seen by CopyIndexStyleSheetFiles; CompileIndex passes
        /// it to CompileIchHtmlToOutput, so the copy has to run before the HTML step.
        /// </summary>
        private string _stringIchXsl = string.Empty;
        /// <summary>
        /// IDs of manually validated leaves, assigned near the end of CreateIndexXml from the base
        /// compiler's list.
        /// </summary>
        public IList<string> listIdManuallyIch = new List<string>();
        /// <summary>
        /// Cached hash algorithm name; empty means it has not been read yet.
        /// </summary>
        private string _hashName = "";

        public Compiler()
        {
        }

        public Compiler(IApplicationBase application, ISubmission submission, IXmlSubmission xmlSubmission) :
            base(application, submission, xmlSubmission)
        {
        }

        public IIchIndexXmlDocument IndexXmlDocument { get; protected set; }
        public override IRegionalXmlDocument RegionalXmlDocument { get; set; }
        public override IElnerenXmlDocument ElnerenXmlDocument { get; set; }
        /// <summary>
        /// Defines what hash algorithm to use when compiling index.
        /// </summary>
        public override string HashName
        {
            // Reads the submission's algorithm name once and caches it; if reading throws, "md5"
            // is cached instead. An empty name is not cached, so the submission is asked again on
            // the next get.
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(_hashName))
                    {
                        _hashName = this.Submission.HashAlgorithmName;
                    }
                }
                catch (Exception)
                {
                    _hashName = "md5";
                }

                return _hashName;
            }
        }
        /// <summary>
        /// Main entry point for the index. Both documents are stored before anything else because
        /// CreateRegionalLeafElement, reached through CreateIndexXml, reads the regional document's
        /// DMS file checksum. Any exception is logged and rethrown unchanged.
        /// </summary>
        public virtual void CompileIndex(IRegionalXmlDocument regionalXmlDocument, IElnerenXmlDocument elnerenXmlDocument)
        {
            try
            {
                Log.Info("Begin CompileIndex");
                RegionalXmlDocument = regionalXmlDocument;
                ElnerenXmlDocument = elnerenXmlDocument;

                // 1. Process index template and create an initial folder structure
                if (!IsCompileSection)
                {
                    // DTDs and style sheets are copied into the working submission directory; the
                    // style sheet copy also captures the XSL text used later for index.html.
                    // Section compiles skip both copies.
                    CopyIndexDtdFiles();
                    CopyIndexStyleSheetFiles();
                }

                VELTATIA.TRS.eCTD.Core.Interface.Compile.IConfigurationSettings settings = CompileSettings;
                DocumentType documentType = settings.TargetDocumentType;
                // The index starts from the index schema's template XML, wrapped in an ICH index
                // document bound to that same schema.
                XmlDocument sourceDocument = base.CreateXmlService.InitializeXmlTemplate(base.Schemas.Index);
                IIchIndexXmlDocument index = CreateIndexXmlDocument3ParamsWithSchema(XmlSubmission, sourceDocument, base.Schemas.Index);
                CreateIndexXml(index);

                if (!IsCompileSection)
                {
                    Handle.SetFolderCompiled();
                }
                index.RemoveEmptyFolder();

                // 2. Replace _ichTemplateToyyy xml containing substance, product and excipient metadata
                ReplaceTemplateMappings(index.Handle);

                // 3. Add all dtd reference doctypes for all schemas if it was not added yet
                index.AddXmlMainElement(Schemas.Index);

                // 4. Clean up duplicate nodes
                index.MergeDuplicateNodes();

                // IndexXmlDocument is assigned only after all building steps succeed; an exception
                // earlier leaves the previous value in place.
                IndexXmlDocument = index;
                IndexXmlDocument.Regional = regionalXmlDocument;

                // 5. Save index.xml file
                DmsRendition rendition = null;
                // Target folder and version are read once and shared by index.xml, index.html and
                // the checksum file, so all three land in the same DMS folder and version.
                DmsFolder targetFolder = settings.TargetSubmissionDirectory.Handle;
                NextVersion targetVersion = settings.TargetVersion;
                if (!IsCompileSection)
                {
                    using (IDmsMetaRepository service = base
                        .ServiceHelper
                        .GetDmsMetaRepository())
                    {
                        using (LogTimerFactory
                            .DMSTimer(Log, "CompileIndex"))
                        using (TempFile tempFile = new TempFile())
                        {
                            // The document is first written to a temporary file and then streamed,
                            // read-only with shared read access, into a new rendition named
                            // index.xml. The temporary file lives until the end of the using
                            // block, which the HTML step relies on through GetTempText.
                            index.Handle.Save(tempFile
                                .GetTempFileName());

                            using (FileStream stream = new FileStream(tempFile.FullName, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.Read))
                            {
                                rendition = service
                                    .FolderCreateRenditionWithStream(targetFolder, stream, "index.xml", documentType, targetVersion);

                                var fileLocation = settings.SubmissionPath.Combine(
                                    "index.xml",
                                    true,
                                    settings.TargetDocumentType);
                                // Only when the combined index.xml path is a file-system location
                                // is the volume opened and HasFile called for the new file.
                                if (fileLocation.IsFileSystem)
                                {
                                    var volume = CreateVolume.Value.Open(settings, fileLocation);
                                    volume.HasFile(fileLocation.FullNameWithoutVolume, statusOfFile: true);
                                }
                            }

                            // HTML output is produced only when it is requested and extra files
                            // are not being deleted; replacing ".xml" in the file name gives
                            // "index.html".
                            if (settings.IsCompileHtmlFile && 
                                !settings.Job.Options.DeleteExtraFiles)
                            {
                                string indexHtmlFileName = "index.xml".Replace(".xml", ".html");
                                CompileIchHtmlToOutput(_stringIchXsl, tempFile.GetTempText(), targetFolder, indexHtmlFileName, documentType, targetVersion);
                            }
                        }

                        // If the upload returned no rendition, the DMS file wrapper is created
                        // around a null file and the checksum step below is skipped.
                        DmsFile file = rendition == null ? null : service.RenditionGetFile(rendition);
                        index.DmsFile = this.CreateDmsFileWith2Param(base._configurationSettings, file);
                    }
                }
                // Runs only after a saved rendition, so section compiles never write a checksum
                // file. A fresh repository is opened because the one used for saving has already
                // been disposed.
                if (rendition != null)
                {
                    using (IDmsMetaRepository service = base
                        .ServiceHelper
                        .GetDmsMetaRepository())
                    {
                        string checksum = service.RenditionGetChecksum(rendition);

                        // An empty checksum is logged but still written, which produces an empty
                        // checksum file.
                        if (string.IsNullOrEmpty(checksum))
                        {
                            Log.Fatal("Failed to get checksum of index.xml file.");
                        }

                        using (MemoryStream stream = new MemoryStream())
                        {
                            using (StreamWriter writer = new StreamWriter(stream))
                            {
                                writer.Write(checksum);
                                writer.Flush();
                                // Flushing before rewinding is needed; without it the StreamWriter
                                // buffer has not reached the MemoryStream and an empty stream
                                // would be uploaded.
                                stream.Position = 0;

                                // The checksum file is named from the index's base name plus
                                // "-md5.txt" and goes into the same target folder and version as
                                // index.xml.
                                string fileName = Path.GetFileNameWithoutExtension("index.xml") + "-md5.txt";
                                service.FolderCreateRenditionWithStream(targetFolder, stream, fileName, documentType, targetVersion);

                                Log.Info("End CompileIndex");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("CompileIndex threw exception: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Fills the index in a fixed order: administrative leaf, schema version, template import,
        /// template holder expansion, leaf placement, optional sort, then cleanup. The
        /// templateholder elements are removed only at the very end, after leaves and attributes
        /// have been handled.
        /// </summary>
        public virtual void CreateIndexXml(IIchIndexXmlDocument index)
        {
            CreateAdministrativeNode(index);

            index.SchemaVersion = Schemas.Index.DtdVersion;
            XmlDocument xmlDocument = index.Handle;

            // Nodes from the submission's ICH node group template are imported first, and template
            // holders are then expanded against the document element.
            XmlNodeList nodes = GetTemplateNode(Handle.IchNodeGroup.Template);

            index.ImportNodes(nodes);

            ProcessIndexTemplateHolder(index, new[] { xmlDocument.DocumentElement });

            ProcessIndexLeaves(index);

            // Sort adjustment runs only with node extensions, and the AdjustSortOrder override
            // makes it a no-op for cumulative submissions.
            if (CompileSettings.Job.Options.NodeExtension)
            {
                AdjustSortOrder(index.DocumentElement);
            }

            // 3. Cleanup non-compiled leaves
            CleanupNonCompiledLeaves(index.DocumentElement);
            // Collects manually validated leaf IDs from the finished document, then assigns the
            // base compiler's list to listIdManuallyIch.
            GetIdLeafManuallyValidated(xmlDocument.DocumentElement);
            listIdManuallyIch = listManuallyBaseCompiler;
            RemoveUnusedAttributes(xmlDocument.DocumentElement);

            // Every element marked nodetype='templateholder', anywhere in the document, is removed
            // once its content has been expanded.
            foreach (XmlNode templateHolderNode in xmlDocument.SelectNodes("//*[@nodetype='templateholder']"))
            {
                templateHolderNode.ParentNode.RemoveChild(templateHolderNode);
            }

        }

        /// <summary>
        /// For cumulative compiles, the template holders of every submission returned by
        /// GetPreviousSubmissions are expanded in array order, and only the last entry gets
        /// includeAdmin = true; an empty array expands nothing. Non-cumulative compiles use this
        /// submission's node group with the three-argument overload.
        /// </summary>
        protected virtual void ProcessIndexTemplateHolder(IXmlDocument document, XmlElement[] xmlElements)
        {
            if (CompileSettings.IsCumulativeSubmission)
            {
                ISubmissionBase[] submissions = GetPreviousSubmissions(document);
                ISubmissionBase previousSubmission = submissions.Length == 0 ? null : submissions[submissions.Length - 1];
                foreach (ISubmissionBase submission in submissions)
                {
                    ProcessTemplateHolder(document, xmlElements, submission.Handle.IchNodeGroup, submission == previousSubmission);
                }
            }
            else
            {
                ProcessTemplateHolder(document, xmlElements, Handle.IchNodeGroup);
            }
        }

        /// <summary>
        /// Places the regional leaf under the top-level m1 folder, matching by leaf ID. Only direct
        /// children of the root are searched; when none matches, a new m1 element is created, which
        /// stays detached until it is appended below.
        /// </summary>
        public virtual void CreateAdministrativeNode(IIchIndexXmlDocument index)
        {

            string m1Name = "m1-administrative-information-and-prescribing-information";

            XmlDocument xmlDocument = index.Handle;
            ILeafElement adminLeafElement = this.CreateRegionalLeafElement(index);
            IXmlElement documentElement = index.DocumentElement;
            VELTATIA.TRS.eCTD.Core.Interface.Xml.IFolder admfolder = null;
            foreach (IXmlElement xmlElement in documentElement.ChildElements)
            {
                if (xmlElement.Name == m1Name)
                {
                    admfolder = GetXmlFolder.Open(xmlElement);
                    break;
                }
            }

            if (admfolder == null)
            {
                XmlElement element = xmlDocument.CreateElement(m1Name);

                admfolder = GetXmlFolder.Open(CreateXmlElementInstance(index, element));
            }

            // A leaf with the same ID is replaced in place, leaving the folder where it is.
            // Otherwise the leaf is appended and the folder element is appended to the root, which
            // is what attaches a newly created folder.
            ILeafElement leaf = admfolder.SelectLeaf(adminLeafElement.Id);
            if (leaf == null)
            {
                admfolder.AppendLeaf(adminLeafElement);
                documentElement.AppendChild(admfolder.XmlElement);
            }
            else
            {
                admfolder.ReplaceLeaf(adminLeafElement, leaf);
            }
        }

        /// <summary>
        /// Creates util\dtd under the DMS working submission directory and copies every DTD of the
        /// index schema into it with the target document type and version.
        /// </summary>
        protected virtual void CopyIndexDtdFiles()
        {
            IDirectory dtdFolder = (CompileSettings)
                .DmsWorkingSubmissionDirectory
                .CreateSubDirectory("util\\dtd");

            foreach (FileInfo dtd in Schemas.Index.DtdFiles)
            {
                dtdFolder.CopyFrom(
                    dtd, Settings.TargetDocumentType, Settings.TargetVersion);
            }
        }

        /// <summary>
        /// Same for util\style. _stringIchXsl is reset first and then keeps the text of the first
        /// file whose extension is exactly ".xsl"; later .xsl files are copied but their text is
        /// ignored, and with no .xsl file it stays empty.
        /// </summary>
        protected virtual void CopyIndexStyleSheetFiles()
        {
            IDirectory styleFolder = (CompileSettings)
                .DmsWorkingSubmissionDirectory
                .CreateSubDirectory("util\\style");
            _stringIchXsl = string.Empty;
            foreach (FileInfo styleSheet in Schemas.Index.StyleSheetFiles)
            {
                if (string.IsNullOrEmpty(_stringIchXsl) && styleSheet.Extension == ".xsl")
                {
                    _stringIchXsl = styleSheet.Text;
                }
                styleFolder.CopyFrom(styleSheet, Settings.TargetDocumentType, Settings.TargetVersion);
            }
        }

        /// <summary>
        /// Distribute all linked leaves across to their destinated location
        /// </summary>
        protected virtual void ProcessIndexLeaves(IIchIndexXmlDocument index)
        {
            // Cancellation source for the background checksum task; it is cancelled only when leaf
            // processing throws and is disposed on every exit.
            var cancelTokenSource = new System.Threading.CancellationTokenSource();
            try
            {
                // Checksum updating starts before the leaves are processed and runs alongside
                // them.
                Task updateCheckSumWork = UpdateCheckSumForTheListOfLeaves(cancelTokenSource.Token);
                bool isCumulativeSubmission = CompileSettings.IsCumulativeSubmission;
                if (isCumulativeSubmission)
                {
                    // For cumulative compiles, leaves merged across sequences by GetLeaves are
                    // filtered: when SkipDraftVersion is set, leaves whose DMS file is a draft are
                    // dropped with a warning naming the section and leaf title.
                    ILeaf[] filteredLeaves = GetLeaves();
                    List<ILeaf> leavesFilteredAgain = new ();
                    foreach (var leaf in filteredLeaves)
                    {
                        DmsFile dmsFile = null;

                        // Reading the DMS file may throw; the leaf is then treated as having no
                        // file and is kept.
                        try
                        {
                            dmsFile = leaf.File?.DmsFile?.Handle;
                        }
                        catch
                        {
                            dmsFile = null; // Sometimes when file is deleted in source folder, Cmd only will cause exception for first time run so we need to guard against it  
                        }

                        if (dmsFile != null &&
                            dmsFile.IsDraft &&
                            Settings.Job.Options.SkipDraftVersion)
                        {
                            Settings.Logger.CompileWarning(
                                leaf.Handle, 
                                "Warning.Compiled.SkipDraftVersion.1",
                                GetSectionFullPathWithLeafTitle(leaf.Handle));
                        }
                        else
                        {
                            leavesFilteredAgain.Add(leaf);
                        }
                    }
                    // Local copies are prepared only for the kept leaves, and before processing
                    // starts.
                    InitializeLocalCopies(leavesFilteredAgain);

                    ProcessLeaves(index, leavesFilteredAgain, CompileSettings.IsCumulativeSubmission);

                    // Dispose the file
                    foreach (var leaf in leavesFilteredAgain)
                    {
                        try
                        {
                            // After processing, DMS files are disposed for leaves that are neither
                            // placeholders nor deletions; an exception for one leaf is swallowed
                            // so the remaining leaves are still disposed.
                            if (leaf != null &&
                                !leaf.Handle.IsPlaceholder &&
                                leaf.Handle.LeafType != VELTATIA.TRS.Common.Data.Interface.Enums.LeafType.Deleted)
                            {
                                leaf.File?.DmsFile?.Dispose();
                            }
                        }
                        catch (Exception) // If any of leaves are removed, an exception will be thrown. 
                        { }
                    }
                }
                else
                {
                    // For non-cumulative compiles, the leaves of this submission's ICH folder go
                    // to the two-argument overload; the `as` cast yields null when the list is not
                    // a LeafObjectCollection.
                    var leafCollection = IchFolder.Handle.Leaves as LeafObjectCollection;
                    ProcessLeaves(index, leafCollection);
                }

                // Clears the shared flag and then blocks until the checksum task finishes; the
                // finally block clears it again so it is false after any exit.
                _notFinishListLeavesNeedUpdateCheckSumYet = false;
                updateCheckSumWork?.Wait();
            }
            catch(Exception ex)
            {
                // On failure the checksum task is signalled to cancel, and the exception is logged
                // and rethrown; the task is not waited on in this path.
                cancelTokenSource?.Cancel();
                Log.Error("Error in ICH ProcessLeaves", ex);
                throw;
            }
            finally
            {
                cancelTokenSource?.Dispose();
                _notFinishListLeavesNeedUpdateCheckSumYet = false;
            }

        }

        /// <summary>
        /// Passes each non-placeholder leaf, in enumeration order, to ProcessLeaf and skips
        /// placeholders. Every item must be an ILeaf or the foreach cast throws.
        /// </summary>
        protected void ProcessLeaves(IXmlDocument xmlDocument, System.Collections.IEnumerable leaves, bool IsCumulativeSubmission)
        {
            foreach (ILeaf leaf in leaves)
            {
                if (leaf.Handle.IsPlaceholder) ;
                else
                   ProcessLeaf(xmlDocument, leaf);
            }
        }

        /// <summary>
        /// Replays the leaf operations of every submission up to the source sequence into one
        /// collection, giving the cumulative leaf set. Operations are applied in the order
        /// Application.Submissions yields them, and each submission must be a BaseCompiler or the
        /// foreach cast throws.
        /// </summary>
        protected virtual ILeaf[] GetLeaves()
        {
            LeafCollection collection = LeafCollectionObject();
            var submissions = Application.Submissions;
            foreach (BaseCompiler submission in submissions)
            {
                // Later sequences are ignored: with source sequence 0001, a submission 0002 gives
                // 2 > 1 and is skipped, while 0000 and 0001 are replayed.
                if (submission.Sequence.ToInt32() > Settings.SourceSequence.ToInt32())
                {
                    continue;
                }
                // Submissions without an ICH folder contribute no leaves.
                IFolder nodeGroupFolder = submission.IchFolder;
                if (nodeGroupFolder == null)
                {
                    continue;
                }

                ArrayList leaves = nodeGroupFolder.Handle.Leaves;
                // In a section compile, only leaves whose ID appears among SectionCompiledLeaves
                // are kept, for every replayed submission.
                if (IsCompileSection)
                {
                    var leafSectionCompiled = SectionCompiledLeaves.Cast<ILeaf>().Select(leaf => leaf.Handle?.ID).ToList();

                    ArrayList newLeaves = new ArrayList();

                    foreach (var leaf in leaves.Cast<ILeafObject>())
                    {
                        if (leafSectionCompiled.Contains(leaf.ID))
                        {
                            newLeaves.Add(leaf);
                        }
                    }

                    leaves = newLeaves;
                }
                foreach (ILeafObject leafData in leaves)
                {
                    // Placeholders never enter the collection.
                    if (leafData.IsPlaceholder)
                        continue;

                    ILeaf leaf = CreateAgentsLeafWith2Params(nodeGroupFolder.Submission, leafData);

                    // The leaf's operation decides how it changes the collection; any operation
                    // other than these four is ignored.
                    switch (leaf.Operation)
                    {
                        case Common.Data.Interface.Enums.Operation.New:
                            collection.New(leaf);
                            break;
                        case Common.Data.Interface.Enums.Operation.Append:
                            collection.Append(leaf);
                            break;
                        case Common.Data.Interface.Enums.Operation.Replace:
                            collection.Replace(leaf);
                            break;
                        case Common.Data.Interface.Enums.Operation.Delete:
                            collection.Delete(leaf);
                            break;
                    }
                }
            }

            // Result of the replay, taken from the collection as an array.
            ILeaf[] leaves1 = collection.ToArray(true);
            return leaves1;
        }

        /// <summary>
        /// For 3.2.A.1 and 3.2.A.2 node groups, replaces the last segment of the leafpath with the
        /// folder name, e.g. leafpath="a/b/old" with folder "site-x" becomes "a/b/site-x".
        /// Regex.Replace writes that value, built from the first match, into every leafpath
        /// attribute in the XML. A null group, blank XML or a group outside those sections leaves
        /// the XML unchanged.
        /// </summary>
        protected virtual void ReplaceAppendixMetadataFolderName(INodeGroup nodeGroup, ref string xml)
        {
            if (nodeGroup == null || StringHelper.IsNullOrEmpty(xml, true)) return;
            string folderName = string.Empty;
            if (GetAppendixMetadataFolderName(nodeGroup, ref folderName) == false) return;

            // Get LeafPath into the template's xml.
            string strRegex = "leafpath=\"(?<LeafPath>[^\"]*)\"";
            Regex regex = new Regex(strRegex);
            Match m = regex.Match(xml);
            if (m.Success)
            {
                string leafPath = m.Groups["LeafPath"].ToString();
                string[] folders = leafPath.Split('/');
                if (folders != null && folders.Length != 0)
                {
                    folders[folders.Length - 1] = folderName;
                }

                // Replace leafPath into template's xml.
                leafPath = string.Join("/", folders);
                xml = regex.Replace(xml, string.Format("leafpath=\"{0}\"", leafPath));
            }

        }

        /// <summary>
        /// Returns true only when the node group's parent template node is 3.2.A.1 or 3.2.A.2, and
        /// fills folderName by priority: appendix folder metadata (advanced templates only), then
        /// product folder metadata, then manufacturer.
        /// </summary>
        protected virtual bool GetAppendixMetadataFolderName(INodeGroup nodeGroup, ref string folderName)
        {
            if (nodeGroup == null) return false;

            var parentTemplateNodeId = nodeGroup.ParentTemplateNodeID;

            // 3.2.A.1 (Excipients) or 3.2.A.2 (Adjuvants)
            if (parentTemplateNodeId == TemplateNodeId.IchM32A2 ||
                parentTemplateNodeId == TemplateNodeId.IchM32A1)
            {
                VELTATIA.TRS.Common.Core.Interface.IEctdTemplate ectdTemplate = nodeGroup.Template;
#region Get folder name
                if (ectdTemplate.IsAdvancedTemplate)
                {
                    // Folder name is the appendix metadata folder name if template is advanced template.
                    folderName = (nodeGroup.Properties as MetaDataCollection)
                        .GetMetaDataValue(
                            this.MetadataVariable.Appendix32AMetadataFolderName);
                }

                if (StringHelper.IsNullOrEmpty(folderName, true))
                {
                    // Otherwise folder name is the product metadata folder name.
                    folderName = (nodeGroup.Properties as MetaDataCollection)
                        .GetMetaDataValue(
                            this.MetadataVariable.ProductMetadataFolderName);

                    if (!StringHelper.IsNullOrEmpty(folderName, true)) return true;

                    // Otherwise folder name is the manufacturer.
                    folderName = (nodeGroup.Properties as MetaDataCollection)
                        .GetMetaDataValue(
                            this.MetadataVariable.Manufacturer);

                    if (!StringHelper.IsNullOrEmpty(folderName, true)) return true;

                }
#endregion
                // True is returned for these sections even when all three lookups are blank.
                return true;
            }


            return false;
        }

        /// <summary>
        /// Merges template node IDs from the substance, product and excipient services into one
        /// list without duplicates, substance IDs first. GetTemplateHolderNode uses it to pick the
        /// templates that go through RemoveUnusedICHAttributes.
        /// </summary>
        protected virtual ArrayList PrepareICHTemplateFilter()
        {
            var substanceTemplates = SubstanceService().TemplateNodeIds;
            ArrayList newIchTemplateNodeIds = new ArrayList(substanceTemplates);

            var productTemplates = ProductService().TemplateNodeIds;
            foreach (string nodeId in productTemplates)
            {
                if (!newIchTemplateNodeIds.Contains(nodeId))
                {
                    newIchTemplateNodeIds.Add(nodeId);
                }
            }

            var excipientTemplates = ExcipientService.TemplateNodeIds;
            foreach (string nodeId in excipientTemplates)
            {
                if (!newIchTemplateNodeIds.Contains(nodeId))
                {
                    newIchTemplateNodeIds.Add(nodeId);
                }
            }

            return newIchTemplateNodeIds;
        }

        /// <summary>
        /// Removes ICH attributes from a template's root element when the node group's
        /// RecursiveProperties hold no matching metadata. Only the hashtable keys are used; the
        /// first match per kind wins and later duplicates are ignored. With null properties every
        /// listed attribute is removed.
        /// </summary>
        protected virtual void RemoveUnusedICHAttributes(XmlElement element, INodeGroup nodeGroup)
        {
            var props = nodeGroup.RecursiveProperties;
            Hashtable hashtable = new Hashtable();

            if (props != null)
            {
                foreach (var rp in props)
                {
                    // Names match either the metadata variable name or the attribute name, except
                    // dosage strength, which matches only its metadata variable name.
                    if (rp.Name.Equals(MetadataVariable.DosageForm) ||
                        rp.Name.Equals(AttributeNames.DosageForm))
                    {
                        if (!hashtable.Contains("DosageForm"))
                        {
                            hashtable.Add("DosageForm", rp.Value);
                        }
                    }
                    else
                        if (rp.Name.Equals(MetadataVariable.DosageStrength))
                    {
                        if (!hashtable.Contains("DosageStrength"))
                        {
                            hashtable.Add("DosageStrength", rp.Value);
                        }
                    }
                    else
                            if (rp.Name.Equals(MetadataVariable.Product) ||
                        rp.Name.Equals(AttributeNames.ProductName))
                    {
                        if (!hashtable.Contains("Product"))
                        {
                            hashtable.Add("Product", rp.Value);
                        }
                    }
                    else
                                if (rp.Name.Equals(MetadataVariable.Manufacturer) ||
                        rp.Name.Equals(AttributeNames.Manufacturer))
                    {
                        if (!hashtable.Contains("Manufacturer"))
                        {
                            hashtable.Add("Manufacturer", rp.Value);
                        }
                    }
                    else
                                    if (rp.Name.Equals(MetadataVariable.Substance) ||
                        rp.Name.Equals(AttributeNames.Substance))
                    {
                        if (!hashtable.Contains("Substance"))
                        {
                            hashtable.Add("Substance", rp.Value);
                        }
                    }
                    else
                                        if (rp.Name.Equals(MetadataVariable.Excipient) ||
                        rp.Name.Equals(AttributeNames.Excipient))
                    {
                        if (!hashtable.Contains("Excipient"))
                        {
                            hashtable.Add("Excipient", rp.Value);
                        }
                    }
                }
            }


            if (!hashtable.Contains("Product"))
            {
                element.RemoveAttribute(AttributeNames.ProductName);
            }

            if (!hashtable.Contains("Substance"))
            {
                element.RemoveAttribute(AttributeNames.Substance);
            }

            if (!hashtable.Contains("Manufacturer"))
            {
                element.RemoveAttribute(AttributeNames.Manufacturer);
            }

            // The dosage form attribute survives when either form or strength is present, because
            // it can carry the combined form and strength value; the temporary strength attribute
            // survives only with a strength.
            if (!hashtable.Contains("DosageForm") && !hashtable.Contains("DosageStrength"))
            {
                element.RemoveAttribute(AttributeNames.DosageForm);
            }

            if (!hashtable.Contains("DosageStrength"))
            {
                element.RemoveAttribute("dosagestrengthtemp");
            }

            if (!hashtable.Contains("Excipient"))
            {
                element.RemoveAttribute(AttributeNames.Excipient);
            }
        }

        /// <summary>
        /// ASMF node groups in an ICH index are expanded only when the job includes their part: AP,
        /// and also OP (which IsASMFNodeGroup reports as not RP), needs IncludeAPPart, and RP needs
        /// IncludeRPPart. Other groups and other document types always go to the base.
        /// </summary>
        protected override void ProcessTemplateHolder(IXmlDocument document, XmlElement[] xmlElements, INodeGroup nodeGroup, bool includeAdmin)
        {
            bool IsRP = false;
            // If compiling 32s/35s then it must also be a RP
            bool IsRPNode = document is IchIndexXmlDocument && IsASMFNodeGroup(nodeGroup, ref IsRP);
            if (IsRPNode)
            {
                if (!IsRP && !_configurationSettings.Job.Options.IncludeAPPart) return;
                if (IsRP && !_configurationSettings.Job.Options.IncludeRPPart) return;
            }
            base.ProcessTemplateHolder(document, xmlElements, nodeGroup, includeAdmin);
        }

        /// <summary>
        /// This method determines if the node group represents an RP or AP.
        /// For ASMF Advanced Templates in Module 3.2.S and 3.5.S:
        ///     The inheriting template between ASMF and Manufacturer templates will represent the RP.
        ///     The non-inheriting template, either Manufacturer or ASMF, will represent the AP.
        /// For Simple Templates below Module 3.2.S - eg. 3.2.P: 
        ///     Current submission represents RP as defined by these XPath queries to determine whether the Template is for RP or AP:
        ///     e.g. [AdvancedMetaTags[MetaTag[@name='shortname' and text()='AP']]] or [AdvancedMetaTags[MetaTag[@name='shortname' and text()='RP']]]
        ///     The above applies for both types of Advanced templates and Simple (Regular) templates.
        /// </summary>
        /// <param name="nodeGroup"></param>
        /// <returns></returns>
        public override bool IsASMFNodeGroup(INodeGroup nodeGroup, ref bool isRP)
        {
            // Returns whether the group belongs to an ASMF part and sets isRP; isRP is left
            // untouched whenever false is returned.
            if (nodeGroup == null) return false;

            VELTATIA.TRS.Common.Core.Interface.IEctdTemplate ectdTemplate = CreateEctdTemplate();

            // For 2.3.S and 3.2.S, the template header's shortname decides directly: RP gives isRP
            // true, AP or OP give false, and any other value means not ASMF.
            if (nodeGroup.ParentTemplateNodeID == TemplateNodeId.IchM23S ||
                nodeGroup.ParentTemplateNodeID == TemplateNodeId.IchM32S)
            {
                switch (ectdTemplate.ReadHeaderTemplateInfo(nodeGroup.Template.XmlDocument, "shortname"))
                {
                    case "AP":
                        isRP = false;
                        return true;
                    case "RP":
                        isRP = true;
                        return true;
                    case "OP":
                        isRP = false;
                        return true;
                    default:
                        return false;
                }

            }

            // For 3.2.A.1 and 3.2.A.2, the part comes from a 2.3.S or 3.2.S node group in the same
            // submission whose substance, manufacturer and folder name match; the appendix folder
            // name is compared with that group's substance folder name. The first matching group
            // with a recognised shortname decides, and an error is logged and treated as not ASMF.
            if (nodeGroup.ParentTemplateNodeID == TemplateNodeId.IchM32A1 ||
                nodeGroup.ParentTemplateNodeID == TemplateNodeId.IchM32A2)
            {
                try
                {
                    CollectionBase manufacturerNodeGroup = nodeGroup.OwnerSubmission.IchNodeGroup.FindChildrenByTemplateNodeID(new string[] { TemplateNodeId.IchM23S, TemplateNodeId.IchM32S });
                    if (manufacturerNodeGroup != null && manufacturerNodeGroup.Count > 0)
                    {
                        var substance = nodeGroup.Properties.Cast<IMetaData>().FirstOrDefault(x => x.Name == MetadataVariable.Substance)?.Value;
                        var manu = nodeGroup.Properties.Cast<IMetaData>().FirstOrDefault(x => x.Name == MetadataVariable.Manufacturer)?.Value;
                        var metadataFoldername = nodeGroup.Properties.Cast<IMetaData>().FirstOrDefault(x => x.Name == MetadataVariable.Appendix32AMetadataFolderName)?.Value;

                        Log.Info($"3.2.A metadata - Substance: {substance}; Manu: {manu}; metadata folder: {metadataFoldername}");

                        foreach (INodeGroup findNodeGroup in manufacturerNodeGroup)
                        {
                            var tempSubst = findNodeGroup.Properties.Cast<IMetaData>().FirstOrDefault(x => x.Name == MetadataVariable.Substance)?.Value;
                            var tempManu = findNodeGroup.Properties.Cast<IMetaData>().FirstOrDefault(x => x.Name == MetadataVariable.Manufacturer)?.Value;
                            var tempmetadataFoldername = findNodeGroup.Properties.Cast<IMetaData>().FirstOrDefault(x => x.Name == MetadataVariable.SubstanceMetadataFolderName)?.Value;

                            Log.Info($"{findNodeGroup.Template.Name} metadata - Substance: {tempSubst}; Manu: {tempManu}; metadata folder: {tempmetadataFoldername}");

                            if (substance == tempSubst && manu == tempManu && metadataFoldername == tempmetadataFoldername)
                            {
                                switch (ectdTemplate.ReadHeaderTemplateInfo(findNodeGroup.Template.XmlDocument, "shortname"))
                                {
                                    case "AP":
                                        isRP = false;
                                        return true;
                                    case "RP":
                                        isRP = true;
                                        return true;
                                    case "OP":
                                        isRP = false;
                                        return true;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error("There is error when getting ASMF for section 3.2.A.1 and 3.2.A.2", e);
                }
            }

            return false;
        }

        /// <summary>
        /// Non-regional variant; forwards to the three-argument overload.
        /// </summary>
        protected override XmlNodeList GetTemplateHolderNode(INodeGroup nodeGroup, bool addDefaultNamespace)
        {
            return GetTemplateHolderNode(nodeGroup, false, addDefaultNamespace);
        }

        /// <summary>
        /// Turns a node group template into XML nodes: metadata placeholders are substituted in two
        /// ReplaceMetadata passes, dosage values are joined, empty markers are dropped and the
        /// appendix folder name is applied. The text is then parsed, and the children of the first
        /// body element are returned.
        /// </summary>
        protected override XmlNodeList GetTemplateHolderNode(INodeGroup nodeGroup, bool isRegional, bool addDefaultNamespace)
        {
            bool trimMetadataValues = base.Settings.TrimMetadataValues;

            string templateXml = string.Empty;
            // The product placeholder inside the product-name attribute is hidden as %{...} so the
            // first pass leaves it alone; it is turned back into ${...} before the second pass.
            string xml = nodeGroup.Template.TemplateXml;
            // replace "leafname" attribute to avoid being replaced with value of Product metadata
            xml = xml.Replace($"{AttributeNames.ProductName}=\"${{{MetadataVariable.Product}}}\"", $"{AttributeNames.ProductName}=\"%{{{MetadataVariable.Product}}}\"");

            // Add temp dosageform and dosage strength attribute so that the latter are not replaced by actual DosageForm / DosageStrength values
            xml = xml.Replace(AttributeNames.DosageForm + "=\"${", $"dosageformtemp=\"${{{MetadataVariable.DosageFormTemp}}}\" dosagestrengthtemp=\"${{{MetadataVariable.DosageStrengthTemp}}}\" {AttributeNames.DosageForm}=\"${{");


            // Before this point every dosage form attribute whose value begins with "${" has had
            // dosageformtemp and dosagestrengthtemp attributes placed before it. The combined
            // "${form} ${strength}" value is then rewritten to use the temp variables here, joined
            // by a space when trimming and by the &&DFDSSEP&& marker otherwise.
            if (base.Settings.AllowAmpersandInDosageAttributes)
            {
                xml = xml.Replace($"{AttributeNames.DosageForm}=\"${{{MetadataVariable.DosageForm}}} ${{{MetadataVariable.DosageStrength}}}\"", $"{AttributeNames.DosageForm}=\"${{{MetadataVariable.DosageFormTemp}}}" + $"{(trimMetadataValues ? " " : "&&DFDSSEP&&")}" + $"${{{MetadataVariable.DosageStrengthTemp}}}\"");
                xml = nodeGroup.ReplaceMetadata(xml, true, trimMetadataValues);
                xml = xml.Replace($"%{{{MetadataVariable.Product}}}", $"${{{MetadataVariable.Product}}}");
                templateXml = nodeGroup.ReplaceMetadata(xml, false, trimMetadataValues);
            }
            else
            {
                // replace DosageForm and DosageStrength with replaceable variables
                xml = xml.Replace($"{AttributeNames.DosageForm}=\"${{{MetadataVariable.DosageForm}}} ${{{MetadataVariable.DosageStrength}}}\"", $"{AttributeNames.DosageForm}=\"%{{{MetadataVariable.DosageForm}}}" + $"{(trimMetadataValues ? " " : "&&DFDSSEP&&")}" + $"%{{{MetadataVariable.DosageStrength}}}\"");
                // Without the ampersand option, form and strength are hidden as %{...} through the
                // first pass and substituted only in the second.
                xml = nodeGroup.ReplaceMetadata(xml, true, trimMetadataValues);

                // replace replaceable variables with actual values
                xml = xml.Replace($"%{{{MetadataVariable.Product}}}", $"${{{MetadataVariable.Product}}}");
                xml = xml.Replace($"%{{{MetadataVariable.DosageForm}}}", $"${{{MetadataVariable.DosageForm}}}");
                xml = xml.Replace($"%{{{MetadataVariable.DosageStrength}}}", $"${{{MetadataVariable.DosageStrength}}}");
                templateXml = nodeGroup.ReplaceMetadata(xml, false, trimMetadataValues);
                
            }
            // Marker cleanup when not trimming: a marker next to a quote or to [NULL] means one
            // side was empty, so it is dropped; any remaining marker becomes a space.
            // "Tablet&&DFDSSEP&&10 mg" becomes "Tablet 10 mg", and "Tablet&&DFDSSEP&&" becomes
            // "Tablet". The edge cases must be replaced before the general marker-to-space step.
            if (!trimMetadataValues)
            {
                templateXml = templateXml.Replace("&&DFDSSEP&&\"", "\"");
                templateXml = templateXml.Replace("&&DFDSSEP&&[NULL]\"", "\"");
                templateXml = templateXml.Replace("\"&&DFDSSEP&&", "\"");
                templateXml = templateXml.Replace("\"[NULL]&&DFDSSEP&&", "\"");
                templateXml = templateXml.Replace("&&DFDSSEP&&", " ");
            }

            // [Empty] and [NULL] tokens are removed; String.Replace with a null replacement
            // deletes every occurrence.
            templateXml = templateXml.Replace("[Empty]", string.Empty);
            templateXml = templateXml.Replace("[NULL]", null);

            // Replace ASMF folder_name.
            ReplaceAppendixMetadataFolderName(nodeGroup, ref templateXml);

            XmlDocument xmlDocument = new XmlDocument();
            try
            {
                // A default namespace is added only when requested and the template category is
                // not NODEGROUP; AddDefaultNamespace itself changes only cumulative compiles.
                if (addDefaultNamespace)
                {
                    if (nodeGroup.Template.Category != "NODEGROUP") templateXml = AddDefaultNamespace(templateXml);
                }
                xmlDocument.LoadXml(templateXml);
                if (trimMetadataValues) TrimAttributes(xmlDocument);
            }
            catch (XmlException ex)
            {
                // XML left invalid by substitution is logged as a compile error together with the
                // failing text, then rethrown.
                string nodeId = base.Settings.Logger.HandleMessageException("GetTemplateHolderNode", ex);
                base.Settings.Logger.CompileError(this, ex, "Error.Compile.Metadata.Invalid.2", templateXml, nodeId);
                throw;
            }

            XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("body");
            XmlNode bodyNode = xmlNodeList[0];

            // The filter is built on first use and cached for this instance.
            if (_ichTemplateNodeIds == null)
            {
                _ichTemplateNodeIds = PrepareICHTemplateFilter();
            }

            // Attribute cleanup applies only to templates whose parent node ID is in the filter,
            // and only when the body's first child is an element.
            if (_ichTemplateNodeIds.Contains(nodeGroup.Template.ParentTemplateNodeID))
            {
                //Delete unused attributes
                if (bodyNode.FirstChild is XmlElement elementNode)
                {
                    RemoveUnusedICHAttributes(elementNode, nodeGroup);
                }
            }

            return bodyNode.ChildNodes;
        }

        /// <summary>
        /// Cumulative hrefs point into the leaf's own sequence folder. For submission "0001" and
        /// href "m1/a.pdf", the non-regional result is "../0001/" plus the resolved href and the
        /// regional one is "../../../0001/" plus it. An href already starting with "../0001" is
        /// used as resolved (non-regional) or prefixed with "../../" (regional). A blank href gives
        /// an empty string.
        /// </summary>
        public override string GetHRef(bool isRegional, ILeaf leaf)
        {
            if (!CompileSettings.IsCumulativeSubmission)
            {
                return base.GetHRef(isRegional, leaf);
            }

            string href = leaf.HRef;
            if (StringHelper.IsNullOrEmpty(href, true)) return String.Empty;

            string relativePath = isRegional ? "../../../{0}/{1}" : "../{0}/{1}";
            if (href.StartsWith($@"../{leaf.Submission.Name}")) relativePath = isRegional ? @"../../{1}" : @"{1}";
            return string.Format(relativePath, leaf.Submission.Name, PathHelperObject.Value.ResolveRelativePaths(href));
        }

        /// <summary>
        /// Uses the three-parameter factory when an XML submission is supplied and the
        /// two-parameter factory otherwise.
        /// </summary>
        public override ISubmissionBase Create(IApplicationBase application, ISubmission submission, IXmlSubmission xmlSubmission)
        {
            if (xmlSubmission != null)
                return SubmissionBaseWith3Params(application, submission, xmlSubmission);
            return SubmissionBaseWith2Params(application, submission);
        }

        /// <summary>
        /// For cumulative compiles with node extensions, walks up through NodeExtension folders to
        /// the first non-extension ancestor, and returns that ancestor when the leaf's folder is
        /// special; otherwise returns the leaf's own folder. A null leaf gives null.
        /// </summary>
        protected override IFolder GetLeafParentFolder(ILeaf leaf)
        {
            if (!CompileSettings.IsCumulativeSubmission ||
                !CompileSettings.NodeExtension)
            {
                return base.GetLeafParentFolder(leaf);
            }

            if (leaf == null) return null;
            IFolder folder = leaf.Folder;
            IFolder parent = folder;
            while (parent is NodeExtension)
            {
                parent = parent.ParentFolder;
            }

            // When the chain ends without a non-extension ancestor, parent is null and the leaf's
            // own folder is kept.
            if (parent != null && IsSpecialFolder(leaf.Folder)) folder = parent;

            return folder;
        }

        /// <summary>
        /// Non-cumulative compiles always allow extensions; cumulative compiles refuse them for a
        /// null group or a special folder.
        /// </summary>
        protected override bool IsNodeExtensionAllowed(INodeGroup nodeGroup)
        {
            if (!CompileSettings.IsCumulativeSubmission) return true;

            if (nodeGroup == null) return false;
            return !IsSpecialFolder(nodeGroup);
        }

        /// <summary>
        /// Adding universal to ectdxpress-template
        /// </summary>
        public override string AddDefaultNamespace(string xml)
        {
            // For cumulative compiles only, and only the exact tag without attributes gets the
            // namespace; a root tag that already has attributes is left unchanged.
            if (CompileSettings.IsCumulativeSubmission)
                return xml.Replace(@"<ectdxpress-template>", @"<ectdxpress-template xmlns=""universal"">");

            return xml;
        }

        protected override void AdjustSortOrder(IXmlElement parent, bool isRegional = false)
        {
            // Sorting is skipped entirely for cumulative submissions.
            if (CompileSettings.IsCumulativeSubmission) return;
            base.AdjustSortOrder(parent);
        }

        /// <summary>
        /// A folder is special when it is a node extension and its title matches a
        /// SpecialFolderDefinitions title; the check moves to each parent while they remain node
        /// extensions. With no definitions, or an empty list, the result is false.
        /// </summary>
        protected virtual bool IsSpecialFolder(IFolder folder)
        {
            if (folder.NodeGroup.IsNodeExtension &&
                CompileSettings.SpecialFolderDefinitions != null &&
                CompileSettings.SpecialFolderDefinitions.Count() > 0)
            {
                if (CompileSettings.SpecialFolderDefinitions.Any(x => x.Title == folder.Title))
                {
                    return true;
                }

                return IsSpecialFolder(folder.ParentFolder);
            }
            return false;
        }

        /// <summary>
        /// Requires a definition for the group's parent template node ID and a Title metadata value
        /// matching some definition's title; the two checks may match different definitions.
        /// </summary>
        protected virtual bool IsSpecialFolder(INodeGroup nodeGroup)
        {
            if (nodeGroup.IsNodeExtension &&
                CompileSettings.SpecialFolderDefinitions != null &&
                CompileSettings.SpecialFolderDefinitions.Count() > 0)
            {
                if (CompileSettings.SpecialFolderDefinitions.Any(x => x.ParentTemplateNodeId == nodeGroup.ParentTemplateNodeID))
                {
                    string title = (nodeGroup.Properties as MetaDataCollection)
                                    .GetMetaDataValue("Title");

                    if (title != null)
                    {
                        if (CompileSettings.SpecialFolderDefinitions.Any(x => x.Title == title))
                        {
                            return true;
                        }
                        // When the title matches no definition, the parent group is checked; a
                        // null title ends the search with false.
                        return IsSpecialFolder(nodeGroup.ParentGroup);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// For cumulative compiles the regional leaf is built by hand; non-cumulative compiles use
        /// the base implementation.
        /// </summary>
        protected override ILeafElement CreateRegionalLeafElement(IIndexXmlDocument index)
        {
            if (CompileSettings.IsCumulativeSubmission)
            {

                XmlDocument xmlDocument = index.Handle;
                IServerRegionDtd region = CompileSettings.ServerRegion;
                IAttributeNames attributeNames = base.CreateAttributeNames();

                // The title is the region file name without extension unless the regional schema
                // provides a non-blank title.
                string title = region.FileNameWithoutExtension;
                string regionTitle = base.Schemas.Regional.Title;
                if (!StringHelper.IsNullOrEmpty(regionTitle, true)) title = regionTitle;
                XmlText textNode = xmlDocument.CreateTextNode(title);
                XmlElement titleElement = xmlDocument.CreateElement("title");
                titleElement.AppendChild(textNode);

                XmlElement leafElement1 = xmlDocument.CreateElement("leaf");

                var leafElement = this.CreateLeafElementInstance(index.GetXmlElement(leafElement1));

                leafElement1.AppendChild(titleElement);
                string filePath = region.FilePath;
                // The href gets the current sequence folder unless it is already there: sequence
                // 0002 and "m1/regional.xml" give "../0002/m1/regional.xml".
                string prefix = string.Format("../{0}/", this.Sequence);
                if (!filePath.StartsWith(prefix)) filePath = prefix + filePath;

                // The first submission gets operation New. Later ones get Replace with a
                // modified-file pointing into the previous sequence's index.xml, anchored by its
                // LeafID metadata or by a fallback made from a fixed prefix, the region name and
                // the previous ID, e.g. "../0001/index.xml#" plus that ID.
                ISubmissionBase previous = Previous;
                if (previous == null) leafElement.Operation = Common.Data.Interface.Enums.Operation.New;
                else
                {
                    string previousLeafId = ((MetaDataCollection)previous.Handle.RegionalNodeGroup.Properties)
                        .GetMetaDataValue("LeafID");
                    if (StringHelper.IsNullOrEmpty(previousLeafId, true))
                        previousLeafId = $"velvovo{region.Name}{previous.ID}";
                    leafElement.Operation = Common.Data.Interface.Enums.Operation.Replace;
                    leafElement.ModifiedFile = $"../{previous.Sequence}/index.xml#{previousLeafId}";
                }
                leafElement1.SetAttribute("href",
                    index
                        .Schema.XLinkNamespace,
                    filePath);
                leafElement1.SetAttribute(attributeNames.Type,
                    index
                        .Schema.XLinkNamespace, "simple");

                // The checksum type is the lowercased HashName; the checksum is copied only when
                // the regional document and its DMS file exist, otherwise it stays unset.
                leafElement.ChecksumType = HashName.ToLower();
                IRegionalXmlDocument regionalXmlDocument = RegionalXmlDocument;
                if (regionalXmlDocument != null)
                {
                    var regionalDmsFile = regionalXmlDocument.DmsFile;
                    if (regionalDmsFile != null) leafElement.Checksum = regionalDmsFile.Checksum;
                }

                // The leaf's own ID uses the same rule with this submission's ID, so it matches
                // the anchor the next sequence computes for its modified-file.
                string leafId = ((MetaDataCollection)Handle.RegionalNodeGroup.Properties)
                    .GetMetaDataValue("LeafID");
                if (StringHelper.IsNullOrEmpty(leafId, true)) leafId = $"velvovo{region.Name}{ID}";
                leafElement1.SetAttribute("ID", leafId);

                return leafElement;
            }
            else
            {
                return base.CreateRegionalLeafElement(index);
            }
        }

        #region Cloned from BaseCompiler.Submission
        /// <summary>
        /// Builds a standalone leaf element in a fresh empty index document, filling title,
        /// operation, modified-file, href, type, checksum and customized properties from the leaf.
        /// </summary>
        public virtual ILeafElement GenerateLeafElement(ILeaf leaf, IRegionalXmlDocument regional)
        {
            IIndexXmlDocument xmlDocument = base.CreateXmlService.CreateEmptyIndexXmlDocument(this.XmlSubmission, base.Schemas.Index);
            XmlDocument xmlDocument2 = xmlDocument.Handle;
            XmlElement xmlElement = xmlDocument2.CreateElement("leaf");
            IXmlElement xmlElement2 = xmlDocument.GetXmlElement(xmlElement);

            var leafElement = CreateLeafElementFromXmlElement(xmlElement2);
            xmlDocument.AppendTitleElement(xmlElement, leaf.Title);
            leafElement.Operation = leaf.Operation;
            SetModifiedFileAttribute(leafElement, leaf);
            SetHRef(xmlElement, xmlDocument, leaf);
            xmlDocument.SetTypeAttribute(xmlElement);
            leafElement.ChecksumType = HashName.ToLower();
            leafElement.Checksum = leaf.Checksum;
            SetCustomizedLeafProperties(leaf, leafElement);

            xmlDocument.Regional = regional;

            // Side effect: XmlSubmission.Documents is replaced with documents built from this
            // temporary document using the source document type.
            this.XmlSubmission.Documents = CreateDocuments(Settings, xmlDocument, base.Settings.SourceDocumentType);
            return leafElement;
        }
        #endregion
    }
}
