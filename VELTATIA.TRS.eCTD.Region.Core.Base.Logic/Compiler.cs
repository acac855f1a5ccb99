/*
 * Builds a submission's regional XML document and stores it in the document management system.
 * CompileRegional drives each run: unless an existing regional file may be skipped, it copies DTD
 * and stylesheet files, creates the document and fills it through CreateRegionalXml. It then
 * prunes and tidies the result, lets PostCompile adjust it, saves it as a DMS rendition through a
 * temporary file and can also write an HTML view. CreateRegionalXml imports the admin block and
 * the regional template content, both produced by GetTemplateHolderNode from a node group's
 * template and metadata. It then processes the leaves while a checksum task runs alongside.
 * Settings, the handle, the file service and the XML factories come from the base compiler;
 * RegionalXmlDocument and listIdManuallyRegional hold the result of the last run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;

using Unity;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.eCTD.Core.Base.Compile;
using VELTATIA.TRS.Common.Data.Domain;
using System.Collections.Generic;
using System.ComponentModel;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using log4net;
using LogManager = log4net.LogManager;
using DomainLabel = VELTATIA.TRS.WCF.DMS.Domain.Label;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
using INodeGroup = VELTATIA.TRS.Common.Core.Interface.INodeGroup;
using IVolume = VELTATIA.TRS.eCTD.Core.Interface.Dms.IVolume;
using ConfigurationSettings = VELTATIA.TRS.eCTD.Core.Base.Compile.ConfigurationSettings;
using ITemplate = VELTATIA.TRS.Common.Core.Interface.ITemplate;


namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    /// <summary>
    /// Compiler
    /// </summary>
    public class Compiler : BaseCompiler, ICompiler
    {
        #region Log4Net
        /// <summary>
        /// Logger keyed to the declaring type found through reflection, so entries carry this
        /// class's name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        /// <summary>
        /// Unity-injected factory that wraps a DMS file with the configuration settings into an
        /// IFile; CompileRegional uses it for the uploaded rendition.
        /// </summary>
        [Dependency]
        public Func<IConfigurationSettings, DmsFile, IFile> CreateDmsFileWith2Param { get; set; }
        /// <summary>
        /// Resolved only on the first read of Value, which happens only when the regional path is
        /// on the file system.
        /// </summary>
        [Dependency]
        public Lazy<IVolume> CreateVolume { get; set; }

        /// <summary>
        /// CompileRegional replaces this with the base compiler's list of manually validated leaf
        /// ids, so afterwards both names refer to the same list instance.
        /// </summary>
        public IList<string> listIdManuallyRegional = new List<string>();

        //NSW0010919 : keep tracking template of Node group
        public List<IEctdTemplate> ichNodeGroupTemplate = new List<IEctdTemplate>();

        
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public Compiler() : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="application"></param>
        /// <param name="submission"></param>
        public Compiler(IApplicationBase application, ISubmission submission)
            : base(application, submission)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="application"></param>
        /// <param name="submission"></param>
        /// <param name="xmlSubmission"></param>
        public Compiler(IApplicationBase application, ISubmission submission, IXmlSubmission xmlSubmission)
            : base(application, submission, xmlSubmission)
        {
        }
        #endregion

        #region ILicensedFunctionality

        /// <summary>
        /// IsEnabled
        /// </summary>
        public bool IsEnabled { get { return false; } }

        /// <summary>
        /// IsLicensed
        /// </summary>
        public bool IsLicensed { get { return false; } }

        #endregion

        #region Allowed

        /// <summary>
        /// Allow only when Enabled and Licensed.
        /// </summary>
        public bool IsAllowed { get { return IsEnabled && IsLicensed; } }
        #endregion

        #region Jobqueue
        public VelvovoJobqueue Jobqueue { get; set; }

        public virtual bool ProcessJobQueueRecord(VelvovoJobqueue jobqueue)
        {
            throw new NotImplementedException();
        }
        #endregion



        #region RegionalXmlDocument
        public override IRegionalXmlDocument RegionalXmlDocument { get; set; }
        #endregion

        #region RegionalTemplate
        /// <summary>
        /// Template of the handle's regional node group; CreateRegionalXml expands it to get the
        /// nodes imported into the regional document.
        /// </summary>
        protected virtual IEctdTemplate RegionalTemplate
        {
            get { return Handle.RegionalNodeGroup.Template; }
        }
        #endregion



        #region ProcessRegionalLeaves
        /// <summary>
        /// Process New Leaves.
        /// </summary>
        /// <param name="regional"></param>
        protected virtual void ProcessRegionalLeaves(IRegionalXmlDocument regional)
        {
            // process the leaves
            base.ProcessLeaves(regional, this.RegionalFolder.Handle.Leaves as LeafObjectCollection);
        }
        #endregion

        #region GetAdminNodes
        /// <summary>
        /// GetAdminNodeList
        /// </summary>
        /// <returns></returns>
        protected virtual XmlNodeList GetAdminNodes()
        {
            // Only reached after ExistsAdminNode in CreateRegionalXml, so on that path the
            // exception below is not thrown.
            var nodeGroup = Handle.Admin;
            if (nodeGroup == null) { throw new Exception("Can't find the node group which it's template name is 'admin'."); }
            // Admin content always gets the default namespace added, unless its template category
            // is NODEGROUP.
            return GetTemplateHolderNode(nodeGroup, true);
        }
        #endregion

        #region GetTemplateHolderNode
        /// <summary>
        /// GetTemplateHolderNode
        /// </summary>
        /// <param name="nodeGroup"></param>
        /// <param name="addDefaultNamespace"></param>
        /// <returns></returns>
        protected override XmlNodeList GetTemplateHolderNode(INodeGroup nodeGroup, bool addDefaultNamespace)
        {
            // This overload always passes true for isRegional, whatever the caller wants.
            return GetTemplateHolderNode(nodeGroup,true, addDefaultNamespace);
        }

        protected override XmlNodeList GetTemplateHolderNode(INodeGroup nodeGroup, bool isRegional, bool addDefaultNamespace)
        {
            // One setting picks the strategy: either attribute values are trimmed after parsing,
            // or the separator markers are stripped from the raw text before it.
            var trimMedatataValues = Settings.TrimMetadataValues;
            var templateXml = nodeGroup.Template.TemplateXml;
            // The template text goes through ReplaceMetadata twice, first with true and then with
            // false, and the second result is the text that gets parsed.
            templateXml = nodeGroup.ReplaceMetadata(templateXml, true, trimMedatataValues);
            var xmlHash = nodeGroup.ReplaceMetadata(templateXml, false, trimMedatataValues);
            if (!trimMedatataValues)
            {
                // The marker is dropped where it touches a quote, with or without a [NULL] next to
                // it, and any that remain become single spaces; for example
                // "&&DFDSSEP&&a&&DFDSSEP&&b&&DFDSSEP&&" ends up as "a b".
                xmlHash = xmlHash.Replace("&&DFDSSEP&&\"", "\"");
                xmlHash = xmlHash.Replace("&&DFDSSEP&&[NULL]\"", "\"");
                xmlHash = xmlHash.Replace("\"&&DFDSSEP&&", "\"");
                xmlHash = xmlHash.Replace("\"[NULL]&&DFDSSEP&&", "\"");
                xmlHash = xmlHash.Replace("&&DFDSSEP&&", " ");
            }
            xmlHash = xmlHash.Replace("[Empty]", string.Empty);
            // A null replacement makes String.Replace delete each [NULL] placeholder, the same as
            // the [Empty] replacement above.
            xmlHash = xmlHash.Replace("[NULL]", null);
            var entityDoc = new XmlDocument();
            

            XmlNodeList htmlEntityContent;
            XmlNode body;
            try
            {
                if (addDefaultNamespace)
                {
                    // NODEGROUP templates are loaded as they are; every other category is given
                    // the default namespace first.
                    if (((ITemplate)nodeGroup.Template).Category != "NODEGROUP")
                        xmlHash = AddDefaultNamespace(xmlHash);
                }
                entityDoc.LoadXml(xmlHash);
                if (trimMedatataValues) TrimAttributes(entityDoc);
            }
            catch (XmlException e)
            {
                // A parse failure is logged as a compile error that carries the full expanded XML
                // text and is then rethrown, so the caller's compile stops.
                var messages = Settings.Logger.HandleMessageException("GetTemplateHolderNode", e);
                Settings.Logger.CompileError(this, e, "Error.Compile.Metadata.Invalid.2", xmlHash, messages);
                throw;
            }
            // The template must contain a body element; the children of the first one are
            // returned, and their owner document is this temporary one, so callers must import
            // them.
            htmlEntityContent = entityDoc.GetElementsByTagName("body");
            body = htmlEntityContent[0]; 
            return body.ChildNodes;
        }
        #endregion

        #region 判断是否存在Admin节点
        /// <summary>
        /// Used as a guard before GetAdminNodes so that a submission without an admin node group
        /// simply gets no admin block.
        /// </summary>
        protected virtual bool ExistsAdminNode()
        {
            return Handle.Admin != null;
        }
        #endregion

        #region RemoveEmptyFolder
        /// <summary>
        /// Remove Empty Folder
        /// </summary>
        /// <param name="element"></param>
        protected virtual void RemoveEmptyFolder(IXmlElement element)
        {
            // In CompileRegional only the last child of the document element is passed here, so
            // empty folders elsewhere are left alone.
            element.RemoveEmptyFolder();
        }
        #endregion



        #region Compile to regional
        public virtual void CompileRegional()
        {
            Log.Info("Begin CompileRegional");

            var settings = CompileSettings;
            var submissionPath = settings.SubmissionPath;
            var region = settings.ServerRegion.FilePath;
            // The regional file path is the submission path combined with the server region's file
            // path for the target document type.
            var regionalPath = submissionPath.Combine(region, true, settings.TargetDocumentType);
            Exception ex = null;

            IFile f = null;
            // Open is tried only when the file exists; otherwise f stays null and ex stays null.
            if (GetFileService().Exist(settings, regionalPath))
            {
                f = GetFileService().Open(settings, regionalPath, out ex);
            }
            if (ex != null)
            {
                // if the file is not there yet then we don't want to throw the exception anyway
                Log.Warn(ex);
            }

            // When a regional file already exists and skipping is set, nothing is rebuilt,
            // RegionalXmlDocument keeps its previous value and no end message is logged.
            if (f != null && settings.SkipCompileRegional)
            {

            }
            else
            {
                //copy dtd and style sheet files.
                if (!IsCompileSection && !IsPreCompilation) { CopyUtilityFiles(); }

                // The document is built fresh from the XML submission and the regional schema on
                // each run that is not skipped.
                var regional = CreateXmlService.CreateRegionalXmlDocument(this.XmlSubmission, Schemas.Regional);
                //创建regional.xml
                CreateRegionalXml(regional);

                var oldValue = f?.Checksum;
                var lastNode = regional?.DocumentElement?.LastChild;
                if (lastNode != null)
                {
                    // Empty folders are pruned before the manually validated ids are collected and
                    // before the unused attributes and elements are removed.
                    RemoveEmptyFolder(lastNode);
                }
                // Walks the document element; the base class's list filled this way is then
                // exposed as listIdManuallyRegional.
                GetIdLeafManuallyValidated(regional.Handle.DocumentElement);
                listIdManuallyRegional= listManuallyBaseCompiler;

                RemoveUnusedAttributes(regional.Handle.DocumentElement);

                //替换XML的模板
                ReplaceTemplateMappings(regional.Handle);

                //REG0001987.remove tracking
                regional.RemoveUnusedElements();

                regional.CleanUp();

                // The main element is added only after clean-up, so PostCompile and anything
                // stored or saved see the final structure.
                regional.AddXmlMainElement(Schemas.Regional);

                //Region could do something here
                PostCompile(regional);

                //store the regional xml
                RegionalXmlDocument = regional;

                //REG0003103-Technical fail,csv,xml,tif in Eu 
                if (!IsCompileSection)
                {
                    //save regional
                    using (var tmpFile = new TempFile())
                    {
                        var dmsFileUtils = new DmsFileUtils();
                        // The document is written to a temporary file, then reopened as a
                        // read-only stream for upload; the HTML step reads the same temporary
                        // file, so it must stay alive until then.
                        regional.Handle.Save(tmpFile.GetTempFileName());
                        
                        using (var fileStream = new FileStream(tmpFile.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {

                            var folder = settings.TargetSubmissionDirectory.Handle;
                            DmsFile file = null;
                            using (LogTimerFactory.DMSTimer(Log, "CompileRegional"))
                            {
                                //save regional.xml
                                using (var metaRepository = ServiceHelper.GetDmsMetaRepository())
                                {
                                    // Creates a rendition in the target submission folder, named
                                    // by the region file path, with the target document type and
                                    // version; a null result leaves file null and regional.DmsFile
                                    // unset.
                                    var reg = metaRepository.FolderCreateRenditionWithStream(folder, fileStream, region, settings.TargetDocumentType, Settings.TargetVersion);

                                    file = reg == null ? null : metaRepository.RenditionGetFile(reg);

                                    if (regionalPath.IsFileSystem)
                                    {
                                        // File-system targets also get the regional file
                                        // registered on its volume, addressed by its path without
                                        // the volume part.
                                        var regionalVolume = CreateVolume.Value.Open(settings, regionalPath);
                                        regionalVolume.HasFile(regionalPath.FullNameWithoutVolume, true);
                                    }
                                }
                            }
                            if (file != null)
                            {
                                regional.DmsFile = CreateDmsFileWith2Param(_configurationSettings, file);
                            }

                            //output html if needed
                            if(settings.IsCompileHtmlFile && !settings.Job.Options.DeleteExtraFiles)
                            {
                                // The HTML name comes from replacing every ".xml" in the region
                                // file path, for example "eu-regional.xml" becomes
                                // "eu-regional.html".
                                var regionalOutputName = region.Replace(".xml", ".html");
                                var regionalOutputCode = settings.RegionalName;
                                var regionalOutputVersion = settings.RegionalDtdVersion;
                                // The checksum is null when the upload produced no DMS file.
                                var regionalOutputChecksum = regional.DmsFile?.Checksum;
                                CompileRegionalHtmlToOutput(settings.ServerRegion.SchemaConfigurationPath, tmpFile.GetTempText(), folder, regionalOutputName, settings.TargetDocumentType, Settings.TargetVersion, regionalOutputCode, regionalOutputVersion, regionalOutputChecksum);
                            }
                            fileStream.Close();
                        }
                        tmpFile.Dispose();
                    }
                }

                Log.Info("End CompileRegional");
            }
        }
        #endregion



        #region PostCompile
        /// <summary>
        /// PostCompile
        /// </summary>
        /// <param name="regionalXml"></param>
        public virtual void PostCompile(IRegionalXmlDocument regionalXml)
        {
        }
        #endregion

        #region Copy UtilityFiles
        /// <summary>
        /// Copy Utility Files
        /// </summary>
        protected virtual void CopyUtilityFiles()
        {
            // this will create the regional xml underneath the submission directory if they set the option. This should cover the FDA requirements

            // this needs to be here as this event will be overridden
            var schema = this.Schemas.Regional;
            IDirectory directory = null;
            if (schema.StyleSheetToRegional || schema.DtdToRegional)
            {
                // When the schema wants either kind of file beside the regional XML, both kinds go
                // under a subfolder named by the server region's folder path; otherwise both go
                // under the working submission root.
                directory = CompileSettings.DmsWorkingSubmissionDirectory.CreateSubDirectory(CompileSettings.ServerRegion.FolderPath);
            }
            else
            {
                directory = CompileSettings.DmsWorkingSubmissionDirectory;
            }

            CopyRegionalDtdFiles(schema, directory);
            CopyRegionalStyleSheetFiles(schema, directory);
        }
        #endregion

        #region CopyRegionalDtdFiles
        protected virtual void CopyRegionalDtdFiles(ISchema schema, IDirectory directory)
        {
            directory = directory.CreateSubDirectory(@"util\dtd");
            CopyFiles(directory, schema.DtdFiles);
        }
        #endregion

        #region CopyRegionalStyleSheetFiles
        protected virtual void CopyRegionalStyleSheetFiles(ISchema schema, IDirectory directory)
        {
            directory = directory.CreateSubDirectory(@"util\style");
            CopyFiles(directory, schema.StyleSheetFiles);
        }
        #endregion

        private void CopyFiles(IDirectory directory, VELTATIA.TRS.Common.Win.IO.FileInfo[] files)
        {
            // A null directory makes this a no-op; each file is copied with the target document
            // type and version.
            if (directory == null) return;
            foreach (var fileInfo in files)
            {
                directory.CopyFrom(fileInfo, Settings.TargetDocumentType, Settings.TargetVersion);
            }
        }

        #region ProcessRegionalTemplateHolder

        /// <summary>
        /// Applies template-holder processing for the regional node group to the given elements;
        /// CreateRegionalXml passes only the document element.
        /// </summary>
        protected virtual void ProcessRegionalTemplateHolder(IXmlDocument document, XmlElement[] xmlElements)
        {
            //对政治区域的regionNodeGroup 的templateContentXml进行处理！！！！
            ProcessTemplateHolder(document, xmlElements, Handle.RegionalNodeGroup);
        }
        #endregion

        public virtual void Compile()
        {
            throw new NotImplementedException();
        }

        #region Create Regional Xml
        public virtual void CreateRegionalXml(IRegionalXmlDocument regional)
        {
            var document = regional.Handle;
            // Admin nodes are imported only when the document lacks an admin node and the handle
            // has an admin node group, so a document that already has one is not given a second
            // block.
            if (!regional.HasAdminNode)
            {
                if (ExistsAdminNode())
                {
                    // The node list is copied to an array first, and each node is imported deep
                    // into the regional document before being appended.
                    foreach (XmlNode node in GetAdminNodes().Cast<XmlNode>().ToArray())
                    {
                        var importNode = document.ImportNode(node, true);
                        importNode = document.DocumentElement.AppendChild(importNode);
                    }
                }
            }

            //set schemaversion
            regional.SchemaVersion = Schemas.Regional.DtdVersion;

            // Regional template content is always expanded with the default namespace and handed
            // to the document's own ImportRegionalNode rather than appended directly.
            var xmlNodes = GetTemplateNode(RegionalTemplate, true);

            foreach (XmlNode xmlNode in xmlNodes.Cast<XmlNode>().ToArray())
            {
                var newNode = document.ImportNode(xmlNode, true);
                regional.ImportRegionalNode(newNode);
            }

            //对政治区域的regionNodeGroup 的templateContentXml进行处理！！！！
            ProcessRegionalTemplateHolder(regional, new[] { document.DocumentElement });
            // The token lets the failure path cancel the checksum task that runs while the leaves
            // are processed.
            var tokenSource = new CancellationTokenSource();
            var token = tokenSource.Token;
            try
            {
                // The checksum task starts before leaf processing so the two run at the same time;
                // Wait then blocks until it finishes.
                var checkSumTask = UpdateCheckSumForTheListOfLeaves(token);
                ProcessRegionalLeaves(regional);
                _notFinishListLeavesNeedUpdateCheckSumYet = false; //can stop listening signal now
                checkSumTask.Wait();
            }
            catch (Exception ex)
            {
                // On any failure the checksum task is cancelled, the error is logged and the
                // exception is rethrown to CompileRegional.
                tokenSource.Cancel();
                Log.Error("Error in ProcessLeaves", ex);
                throw;
            }
            finally
            {
                tokenSource.Dispose();
                // Clearing the flag here as well covers the failure path, where the line in the
                // try block was never reached.
                _notFinishListLeavesNeedUpdateCheckSumYet = false; //can stop listening signal now
            }

            //Node Extension
            if (CompileSettings.Job.Options.NodeExtension)
            {
                // Sort order is adjusted only when the job enables node extension, and this
                // happens after all leaves are in place.
                AdjustSortOrder(regional.DocumentElement, true);
            }

            //strip out nodes till new xml work
            CleanupNonCompiledLeaves(regional.DocumentElement);

            //clear up right now. Leave the nodegroup created by globalization tool or during compile time
            var nodeGroups = document.SelectNodes("//*[@nodetype='templateholder']").Cast<XmlNode>().ToArray();
            // The template-holder nodes are copied to an array first so that removing them does
            // not disturb the node list being iterated.
            foreach (XmlNode node in nodeGroups)
            {
                node.ParentNode.RemoveChild(node);
            }
        }
        #endregion

        #region CreateIndexXml
        public virtual void CreateIndexXml(IXmlDocument index)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ClearElneren
        public virtual void ClearElneren()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region CompileCustomized
        public virtual void CompileRegionalCustomized(IList leafIds, string tmpPath)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region:GetAllDocumentsFromIndexFile
        public virtual void ExtractAllPdfsFromIndexFile(string region, string regionVersion, IFilePath indexRO22Path, 
                                                        IEctdTemplate regionalTemplate, IEctdTemplate ichTemplate, IDirectory submissionDirectory)
        {
            throw new NotImplementedException();
        }
        #endregion

        public override void Dispose()
        {
            // Drops the references to base-class state, such as settings, leaves and the XML
            // submission, so a disposed compiler no longer holds them.
            _configurationSettings = null;
            _copied = null;
            _copiedLeaf = null;
            _ectdSubmission = null;
            _leaves = null;
            _previous = null;
            _xmlSubmission = null;
        }

        #region GenerateLeafElement

        public virtual ILeafElement GenerateLeafElement(ILeaf leaf, IIndexXmlDocument index)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
