/*
 * Gathers the publication nodes that a generated table lists, and uploads the table's Word and PDF
 * output into the document management system. GetTableDocumentData picks a collector from the
 * referenced table's type. Each collector fills an ArrayList with nodes that pass
 * IsValidTableContent and reports failure when nothing qualifies. UploadPDFTable reads the Word
 * document version from TableContent, which UploadWordTable sets, so the Word upload comes first
 * when both run. Throughout, a null log writer routes messages to the table generator's status log
 * instead of the writer.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Office.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using VELTATIA.TRS.Common.Data.Interface;
using Unity;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Nodes
{
    public class TableNode : Common.Core.Logic.TableNode
    {
        /// <summary>
        /// A log4net logger named after the declaring type, used for the DMS timing scopes and the
        /// configuration-read error; other messages go through the inherited Logger.
        /// </summary>
        private readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private ITableGenerator _tableGenerator;

        /// <summary>
        /// Invoked on every property update, so each update asks the factory for its own
        /// IFileProperties.
        /// </summary>
        [Dependency]
        public Func<IFileProperties> GetFilePropertiesService { get; set; }

        [Dependency]
        public Func<ITableGenerator> GetTableGenerator { get; set; }

        private ITableGenerator TableGenerator
        {
            get
            {
                // Calls the factory only until it returns a generator, then caches that result;
                // every error path that has no log writer depends on this being non-null.
                if (_tableGenerator == null && GetTableGenerator != null)
                    _tableGenerator = GetTableGenerator();
                return _tableGenerator;
            }
        }

        /// <summary>
        /// Invoked each time a helper is needed, so every call gets the helper the factory returns
        /// at that moment.
        /// </summary>
        [Dependency]
        public Func<PubDmsHelper> CreatePubDmsHelper { get; set; }

        /// <summary>
        /// Called once per GetTableDocumentData(logger, display) call to build the collection that
        /// is returned.
        /// </summary>
        [Dependency]
        public Func<TableEntryCollection> CreateTableEntryCollection { get; set; }

        #region Public methods

        /// <summary>
        /// Always collects without keeping omitted nodes and ignores the collector's bool result.
        /// If collection fails, the entry collection is initialized with whatever allNodes holds:
        /// an empty list, or null for an unknown table type.
        /// </summary>
        public override CollectionBase GetTableDocumentData(ILogWriter logger, bool display)
        {
            ArrayList allNodes;
            GetTableDocumentData(logger, out allNodes, false);
            var tableEntryCollection = CreateTableEntryCollection();
            tableEntryCollection.InitializeTableEntryCollectionWithBool(this, allNodes, display);
            return tableEntryCollection;
        }

        public override bool GetTableDocumentData(ILogWriter logger, out ArrayList allNodes, bool keepOmittedNodes)
        {
            // Dispatches on the TableType of the referenced table, not on this node's own
            // TableType property. Both Overall and PublicationSection can end in the
            // full-publication walk. Any other type sets allNodes to null and returns false.
            switch (TableContent.Table.TableType)
            {
                case TableType.Document:
                    return GetDocumentTableData(logger, out allNodes);
                case TableType.Module:
                    return GetModuleTableData(logger, out allNodes, keepOmittedNodes);
                case TableType.Section:
                    return GetSectionTableData(logger, out allNodes, keepOmittedNodes);
                case TableType.Overall:
                    // Uses the module-TOC collector only when all four hold: this node is Overall,
                    // its content is Plain, the publication options ask for a Nees overall TOC,
                    // and the output type is Leveraged. Otherwise the Overall case falls back to
                    // the ordinary publication walk.
                    if (TableType == TableType.Overall && ContentType == TableContentType.Plain && Publication.PubOptions.NeesOverallTOC && Publication.OutputType == OutputType.Leveraged)
                    {
                        return GetNeesOverallTableData(logger, out allNodes, keepOmittedNodes);
                    }
                    return GetOverallTableData(logger, out allNodes, keepOmittedNodes);
                case TableType.PublicationSection:
                    return GetOverallTableData(logger, out allNodes, keepOmittedNodes);
                case TableType.VolumePart:
                    return GetVolumeTableData(logger, out allNodes, keepOmittedNodes);
                default:
                    allNodes = null;
                    return false;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Yields at most one node, the referenced document, after ruling out three cases in order:
        /// a missing reference, a placeholder with no document attached, and any other non-document
        /// node. keepOmittedNodes is not passed in, so the document is listed without the
        /// IsValidTableContent check.
        /// </summary>
        private bool GetDocumentTableData(ILogWriter logger, out ArrayList allNodes)
        {
            string msg;
            IPubNode referenceNode = TableContent.ReferenceObject as IPubNode;
            allNodes = new ArrayList();
            if (referenceNode == null)
            {
                msg = "The node with key {0} that this table refers to cannot be found. ";
                msg += "If the document\twas deleted out of the publication this may be an orphaned ";
                msg += "table node.  Please re-add the document and recreate this table if this ";
                msg += "table is desired.";
                // The stored ReferenceObjectKey is reported because there is no node whose name
                // could be shown.
                msg = string.Format(msg, ReferenceObjectKey);

                // With no log writer the message goes to the table generator's status log;
                // otherwise it goes to the writer. The same choice repeats in every error path
                // below.
                if (logger == null)
                    TableGenerator.UpdateStatusAndLog(msg, MessageSeverity.Error, true);
                else
                    logger.Write(msg, MessageSeverity.Error, msg);

                return false;
            }
            if (referenceNode is IPlaceholderNode)
            {
                msg = "This table refers to placeholder node {0}, and therefore cannot have any ";
                msg += "content.  Please attach a document to this placeholder node in order to ";
                msg += "generate this table";
                msg = string.Format(msg, referenceNode.Name);

                if (logger == null)
                    TableGenerator.UpdateStatusAndLog(msg, MessageSeverity.Error, true);
                else
                    logger.Write(msg, MessageSeverity.Error, msg);

                return false;
            }
            if (!(referenceNode is IDocumentNode))
            {
                msg = "There was an error creating this document table.  Please re-create the table.";

                if (logger == null)
                    TableGenerator.UpdateStatusAndLog(msg, MessageSeverity.Error, true);
                else
                    logger.Write(msg, MessageSeverity.Error, msg);

                return false;
            }

            var myDocument = referenceNode as IDocumentNode;

            allNodes.Add(myDocument);
            return true;
        }

        /// <summary>
        /// Walks forward from this table node through NextNode and stops at the first node that is
        /// null or in another volume. So only the unbroken run of same-volume nodes after the table
        /// counts: for a table in volume A followed by nodes in A, A, B, A, only the first two are
        /// considered. Each of those is kept only if IsValidTableContent accepts it.
        /// </summary>
        private bool GetVolumeTableData(ILogWriter logger, out ArrayList allNodes, bool keepOmittedNodes)
        {
            var myChild = (IPubNode)this;

            allNodes = new ArrayList();

            while (true)
            {
                myChild = myChild.NextNode;
                if (myChild == null)
                {
                    break;
                }
                // A node with no volume ends the run just as a node in a different volume does.
                if (myChild.Volume == null || myChild.Volume.ID != Volume.ID)
                {
                    break;
                }
                if (IsValidTableContent(myChild, keepOmittedNodes))
                    allNodes.Add(myChild);
            }

            // An empty result, whether from no following nodes or from all of them being filtered
            // out, is an error.
            if (allNodes.Count == 0)
            {
                string msg = "No nodes were found that could be added to this table.  Please make sure ";
                msg += "the volume this table refers to contains some nodes and try again.  This ";
                msg += "can also happen if all the nodes in a volume are omitted from tables.";

                if (logger == null)
                    TableGenerator.UpdateStatusAndLog(msg, MessageSeverity.Error, true);
                else
                    logger.Write(msg, MessageSeverity.Error, msg);

                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks up the module range configured for the referenced outline node's module number.
        /// That range names the modules to include, or every module when UseAll is set. For each
        /// listed module found under the reference node, the module node and then its flattened
        /// descendants are added in module order if they pass the filter.
        /// </summary>
        private bool GetModuleTableData(ILogWriter logger, out ArrayList allNodes, bool keepOmittedNodes)
        {
            allNodes = new ArrayList();
            string msg;
            var referenceNode = TableContent.ReferenceObject as IOutlineNode;
            if (referenceNode == null)
            {
                msg = "The node with key {0} that this table refers to cannot be found. ";
                msg += "If the module was deleted out of the publication this may be an orphaned ";
                msg += "table node.  Please re-add the module and recreate this table if this ";
                msg += "table is desired.";
                msg = string.Format(msg, ReferenceObjectKey);
                if (logger == null)
                    TableGenerator.UpdateStatusAndLog(msg, MessageSeverity.Error, true);
                else
                    logger.Write(msg, MessageSeverity.Error, msg);

                return false;
            }
            IModuleRange moduleRange = null;
            var range = Publication.PubOptions.ModuleRanges as ModuleRangeCollection;
            // If there is no range collection or no range for this module number, modules stays
            // null and the method ends with the no-nodes error.
            if (range != null)
                moduleRange = range.GetModuleRange(referenceNode.ModuleNum);
            ModuleCollection modules = null;
            if (moduleRange != null)
            {
                modules = moduleRange.UseModules as ModuleCollection;
                // UseAll replaces the range's own list with a newly created set of all modules.
                if (moduleRange.UseAll)
                    modules = GetModuleService().CreateModules() as ModuleCollection;
            }
            if (modules != null)
            {
                foreach (IModule module in modules)
                {
                    IOutlineNode outlinedMod = referenceNode.GetModule(module.Number);
                    // Modules in the range that the reference node does not contain are skipped
                    // without a message.
                    if (outlinedMod == null)
                        continue;
                    if (IsValidTableContent(outlinedMod, keepOmittedNodes))
                        allNodes.Add(outlinedMod);
                    // Descendants are scanned even when the module node itself was filtered out,
                    // so its children can appear in the table without it.
                    var ar = outlinedMod.GetFlatNodes();
                    foreach (var obj in ar)
                    {
                        if (IsValidTableContent((IPubNode)obj, keepOmittedNodes))
                            allNodes.Add(obj);
                    }
                }
            }

            if (allNodes.Count == 0)
            {
                msg = "No nodes were found that could be added to this table.  Please make sure ";
                msg += "you have chosen a valid module range for this table, and that these modules ";
                msg += "contain children. This can also happen if all of the nodes in the module ";
                msg += "range for this table are omitted from tables.";

                if (logger == null)
                    TableGenerator.UpdateStatusAndLog(msg, MessageSeverity.Error, true);
                else
                    logger.Write(msg, MessageSeverity.Error, msg);

                return false;
            }
            return true;
        }

        /// <summary>
        /// Lists the referenced section and then its flattened descendants, each checked by
        /// IsValidTableContent. As in the module case, a section that is filtered out still
        /// contributes its accepted descendants.
        /// </summary>
        private bool GetSectionTableData(ILogWriter logger, out ArrayList allNodes, bool keepOmittedNodes)
        {
            var referenceNode = TableContent.ReferenceObject as IOutlineNode;
            allNodes = new ArrayList();

            string msg;
            if (referenceNode == null)
            {

                msg = "The node with key {0} that this table refers to cannot be found. ";
                msg += "If the section was deleted out of the publication this may be an orphaned ";
                msg += "table node.  Please re-add the section and recreate this table if this ";
                msg += "table is desired.";
                msg = string.Format(msg, ReferenceObjectKey);

                if (logger == null)
                    TableGenerator.UpdateStatusAndLog(msg, MessageSeverity.Error, true);
                else
                    logger.Write(msg, MessageSeverity.Error, msg);

                return false;
            }
            if (IsValidTableContent(referenceNode, keepOmittedNodes))
                allNodes.Add(referenceNode);
            var ar = referenceNode.GetFlatNodes();

            foreach (var obj in ar)
            {
                if (IsValidTableContent((IPubNode)obj, keepOmittedNodes))
                    allNodes.Add(obj);
            }

            if (allNodes.Count == 0)
            {
                msg = "No nodes were found that could be added to this table.  Please make sure ";
                msg += "all applicable nodes for this section are not omitted.";

                if (logger == null)
                    TableGenerator.UpdateStatusAndLog(msg, MessageSeverity.Error, true);
                else
                    logger.Write(msg, MessageSeverity.Error, msg);

                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts at the root's first child and follows NextNode until it returns null, so the
        /// result spans the whole publication across volumes, unlike the volume collector. If the
        /// root's children are not a PubNodeCollection, child stays null, the loop is skipped, and
        /// the no-nodes error follows.
        /// </summary>
        private bool GetOverallTableData(ILogWriter logger, out ArrayList allNodes, bool keepOmittedNodes)
        {
            IPubNode child = null;
            var childNodes = Publication.RootNode.ChildNodes as PubNodeCollection;
            if (childNodes != null)
            {
                child = childNodes[0];
            }

            allNodes = new ArrayList();

            while (child != null)
            {
                if (IsValidTableContent(child, keepOmittedNodes))
                {
                    allNodes.Add(child);
                }
                child = child.NextNode;
                
            }

            if (allNodes.Count == 0)
            {
                var msg = "No nodes were found that could be added to this table.  Please make sure ";
                msg += "all applicable nodes for this publication are not omitted and that this publication";
                msg += "contains nodes.";
                if (logger == null)
                {
                    TableGenerator.UpdateStatusAndLog(msg, MessageSeverity.Error, true);
                }
                else
                {
                    logger.Write(msg, MessageSeverity.Error, msg);
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// Lists the publication's plain Module-type table nodes instead of content nodes, so the
        /// overall table is built from the module tables. Each one is still checked by
        /// IsValidTableContent.
        /// </summary>
        private bool GetNeesOverallTableData(ILogWriter logger, out ArrayList allNodes, bool keepOmittedNodes)
        {
            allNodes = new ArrayList();

            var myChildTables = Publication.GetTableNodesWithTypes(TableType.Module, TableContentType.Plain);
            foreach (ITableNode child in myChildTables)
            {
                if (IsValidTableContent(child, keepOmittedNodes))
                    allNodes.Add(child);
            }

            if (allNodes.Count == 0)
            {
                string msg = "No nodes were found that could be added to this Nees table.  Please make sure ";
                msg += "all module TOC nodes for this publication are not omitted and that this publication";
                msg += "contains module TOC nodes.";

                if (logger == null)
                    TableGenerator.UpdateStatusAndLog(msg, MessageSeverity.Error, true);
                else
                    logger.Write(msg, MessageSeverity.Error, msg);

                return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Stores the generated PDF in the DMS. When a Word file is given, the PDF is checked in as
        /// a rendition of it, and a rendition record is added to the Word document version held in
        /// TableContent. Without a Word file, the PDF is copied into the output folder as a file of
        /// its own and a rendition is built from that. Returns false after reporting any error.
        /// </summary>
        public override bool UploadPDFTable(string pdfFilePath, DmsFolder outputFolder, DmsFile wordFile, int pages, ILogWriter logWriter)
        {
            // A null log writer marks an admin session, where progress messages also go to the
            // table generator's status log; with a writer, only warnings and errors are written.
            bool useAdminSession = logWriter == null;

            if (useAdminSession)
            {
                TableGenerator.UpdateStatusAndLog("Uploading PDF Table to " + Publication.TableLocation,
                    MessageSeverity.Information, true);
            }

            try
            {
                using (LogTimerFactory.DMSTimer(Log, "UploadPDFTable"))
                {
                    using (IDmsMetaRepository wrap = ServiceHelper.GetDmsMetaRepository())
                    {
                        //set the content type of the rendition to match that of the volume  
                        DmsVolume targetDmsVolume = this.ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(outputFolder.FullPath);
                        // The first content type the target volume maps to the pdf extension is
                        // the default. The custom configuration value or the DMS's reply below may
                        // replace it.
                        string ct = wrap.VolumeDosExt2ContentType(targetDmsVolume, "pdf")[0];
                        if (wordFile != null)
                        {
                            using (var stream = new FileStream(pdfFilePath, FileMode.Open, FileAccess.Read))  //open the new PDF
                            {
                                string customTableContentType = string.Empty;
                                try
                                {
                                    // A failed configuration read is only logged, and the volume's
                                    // content type stays in use.
                                    customTableContentType = wrap.GetConfigValue(targetDmsVolume.DmsRepositoryName, "TableCustomRendition");
                                }
                                catch (Exception ex)
                                {
                                    Log.Error($"UploadPDFTable failed to get the TableCustomRendition configuration value: ", ex);
                                }
                                if (!string.IsNullOrEmpty(customTableContentType))
                                {
                                    ct = customTableContentType;
                                }
                                var dmsRendition = wrap.FileCreateRenditionWithStream(wordFile, stream, NextVersion.None, new ContentType(ct)); //check the pdf into the DMS as a rendition of the word file
                                // Prefers the content type the DMS actually assigned, so the
                                // rendition record built below carries the stored type.
                                if (dmsRendition?.ContentType?.Value != null)
                                {
                                    ct = dmsRendition.ContentType.Value;
                                }
                            }

                            //append pdf table to the volume properties
                            string msg;
                            // A failure to set DMS properties only produces a warning. The upload
                            // still goes on and can return true.
                            try
                            {
                                Logger.Info("Setting file properties for pdf table.");
                                IFileProperties filePropertiesService = GetFilePropertiesService();
                                filePropertiesService.SetDmsProperties(Publication.PubOptions.TableDMSProperties, wordFile, Volume);
                            }
                            catch (Exception logEx)
                            {
                                Logger.Warn("Setting file properties for pdf table failed.", logEx);

                                if (useAdminSession)
                                {
                                    msg = "Setting file properties for PDF table failed (skipped): " + logEx.Message;
                                    TableGenerator.UpdateStatusAndLog(msg, MessageSeverity.Warning, true);
                                }
                                else
                                {
                                    msg = "Warning: DMS properties could not be applied to the PDF table output. Make sure the DMS supports all properties as DMS attributes.";
                                    logWriter.Write(logEx, MessageSeverity.Warning, msg);
                                }
                            }

                            IDmsRendition pdfDoc = GetDmsRendition();
                            // Ties the rendition record to the Word document version that
                            // UploadWordTable set in TableContent, recording the page count and
                            // the final content type.
                            pdfDoc.InitializeDmsRendition(ct, TableContent.WordDocument.Version.ID, false, pages);
                            TableContent.WordDocument.Version.AddRendition(pdfDoc);
                            TableContent.PdfDocument = pdfDoc;
                            TableContent.PdfDocument.PageCount = pages;
                        }
                        else
                        {
                            Logger.Info("PDF table does not exist in docbase.  Creating new file.");

                            //add pdf table as a table node to the volume
                            var pdfFile = CopyFiles(pdfFilePath, outputFolder);

                            //append pdf table to the volume properties
                            string msg;
                            try
                            {
                                Logger.Info("Setting file properties for pdf table.");
                                IFileProperties filePropertiesService = GetFilePropertiesService();
                                filePropertiesService.SetDmsProperties(Publication.PubOptions.TableDMSProperties, pdfFile, Volume);
                            }
                            catch (Exception logEx)
                            {
                                Logger.Warn("Setting file properties for pdf table failed.", logEx);

                                if (useAdminSession)
                                {
                                    msg = "Setting file properties for PDF table failed (skipped): " + logEx.Message;
                                    TableGenerator.UpdateStatusAndLog(msg, MessageSeverity.Warning, true);
                                }
                                else
                                {
                                    msg = "Warning: DMS properties could not be applied to the PDF table output. Make sure the DMS supports all properties as DMS attributes.";
                                    logWriter.Write(logEx, MessageSeverity.Warning, msg);
                                }
                            }

                            // Builds the rendition through CreateDmsRendition, which delegates to
                            // the helper, from the newly copied file and the page count.
                            IDmsRendition pdfRendition = CreateDmsRendition(pdfFile, pages);

                            TableContent.PdfDocument = pdfRendition;
                            TableContent.PdfDocument.PageCount = pages;

                        }

                        if (useAdminSession)
                        {
                            TableGenerator.UpdateStatusAndLog("PDF Table uploaded", MessageSeverity.Information, true);
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException uaex)
            {
                // UnauthorizedAccessException is caught before the general handler so that a
                // permission problem gets its own message naming the table location.
                string msg = "Cannot save the table to output location {0}.  Table generation failed.  Exception Message: {1}";
                msg = string.Format(msg, Publication.TableLocation, uaex.Message);
                Logger.Error("Couldn't retrieve table output location " + Publication.TableLocation + ".", uaex);
                if (useAdminSession)
                    TableGenerator.UpdateStatusAndLog(msg, MessageSeverity.Error, true);
                else
                    logWriter.Write(msg, MessageSeverity.Error, msg);

                return false;
            }
            catch (Exception ex)
            {
                // An admin session gets the exception text in its status message; a log writer
                // receives the exception itself with a generic message at Warning severity.
                if (useAdminSession)
                {
                    string msg = "Word Table uploading failed to location " + Publication.TableLocation +
                                 ". Please check the log for more details.  Exception Message: " + ex.Message;
                    TableGenerator.UpdateStatusAndLog(msg, MessageSeverity.Error, true);
                }
                else
                {
                    string msg = "There was an error while uploading the Word table.";
                    logWriter.Write(ex, MessageSeverity.Warning, msg);
                }

                Logger.Error("There was an error uploading into location " + Publication.TableLocation + ". Exiting.", ex);
                wordFile = CreatePubDmsHelper().GetCurrentOrLatest(wordFile);
                return false;
            }
            Logger.Info("PDF table uploaded");
            return true;
        }

        /// <summary>
        /// Places the Word table in the DMS and returns the stored file through the ref parameter.
        /// A missing file is copied into the folder. An existing one is checked out, checked in
        /// from the local path as a minor version, and re-read as the current or latest version.
        /// After that, the table's DMS properties are applied, where a failure only warns, and
        /// TableContent.WordDocument is set from the stored file.
        /// </summary>
        public override bool UploadWordTable(string wordFilePath, DmsFolder dmsFolder, ref DmsFile wordFile, ILogWriter logWriter)
        {
            var useAdminSession = logWriter == null;

            if (useAdminSession)
            {
                TableGenerator.UpdateStatusAndLog("Uploading Word Table to " + Publication.TableLocation, MessageSeverity.Information,
                    true);
            }

            try
            {
                try
                {
                    if (wordFile == null)
                    {
                        Logger.Info("Word table does not exist in docbase.  Creating new file.");
                        wordFile = CopyFiles(wordFilePath, dmsFolder);
                    }
                    else
                    {
                        using (LogTimerFactory.DMSTimer(Log, "UploadWordTable"))
                        {
                            using (IDmsMetaRepository wrap = ServiceHelper.GetDmsMetaRepository())
                            {
                                DmsVolume targetDmsVolume = this.ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(wordFile.FullPath);
                                Logger.Info("Word table exists in docbase.  Versioning or replacing depending on DMS");
                                wrap.FileCheckOut(wordFile);
                                wrap.FileCheckInWithPath(wordFile, wordFilePath, GetContentType(wordFilePath, targetDmsVolume), NextVersion.Minor);
                                wordFile = CreatePubDmsHelper().GetCurrentOrLatest(wordFile);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while copying or versioning is reported as a login or
                    // user-mapping problem and returns false here. Such failures never reach the
                    // outer UnauthorizedAccessException handler.
                    string msg = "Publisher was not able to log in to the server for output location " + Publication.TableLocation +
                                 ". Word Table uploading failed.  Please check your user mappings and try again.  Exception Message: " +
                                 ex.Message;

                    if (useAdminSession)
                    {
                        TableGenerator.UpdateStatusAndLog(msg, MessageSeverity.Error, true);
                    }
                    else
                    {
                        logWriter.Write(ex, MessageSeverity.Error, msg);
                    }

                    Logger.Error("Couldn't retrieve table output location " + Publication.TableLocation + ".", ex);
                    return false;
                }

                Logger.Info("New word table placed into docbase");
                // A null file after upload is turned into an exception so that the outer general
                // handler reports it and returns false.
                if (wordFile == null)
                {
                    Logger.Info("There was an issue retreving the word file after uploading.  Exiting");
                    throw new Exception("Dms File was null, error uploading or retrieving uploaded file.");
                }
                //now set the file properties

                try
                {
                    using (LogTimerFactory.DMSTimer(Log, "UploadWordTable"))
                    {
                        using (ServiceHelper.GetDmsMetaRepository())
                        {
                            Logger.Info("Setting file properties for word table.");
                            IFileProperties filePropertiesService = GetFilePropertiesService();
                            filePropertiesService.SetDmsProperties(Publication.PubOptions.TableDMSProperties, wordFile, Volume);
                        }
                    }
                }
                catch (Exception logEx)
                {
                    // Property failures do not stop the upload: TableContent is still updated and
                    // the method returns true.
                    Logger.Warn("Setting file properties for word table failed.", logEx);

                    if (useAdminSession)
                    {
                        String msg = "Setting file properties for Word table failed (skipped): " + logEx.Message;
                        TableGenerator.UpdateStatusAndLog(msg, MessageSeverity.Warning, true);
                    }
                    else
                    {
                        string msg = "Warning: DMS properties could not be applied to the Word table output. Make sure the DMS supports all properties as DMS attributes.";
                        logWriter.Write(logEx, MessageSeverity.Warning, msg);
                    }
                }

                Logger.Info("Setting new word table location back to table node");
                if (useAdminSession)
                {
                    TableGenerator.UpdateStatusAndLog("Word Table uploaded", MessageSeverity.Information,
                        true);
                }
                // Reached only after a successful upload, so a failed upload leaves the previous
                // WordDocument untouched.
                TableContent.WordDocument = CreateDmsObject(wordFile);

            }
            catch (UnauthorizedAccessException uaex)
            {
                string msg = "Cannot save the table to output location {0}.  Table generation failed.  Exception Message: {1}";
                msg = string.Format(msg, Publication.TableLocation, uaex.Message);
                Logger.Error("Couldn't retrieve table output location " + Publication.TableLocation + ".", uaex);
                if (useAdminSession)
                    TableGenerator.UpdateStatusAndLog(msg, MessageSeverity.Error, true);
                else
                    logWriter.Write(msg, MessageSeverity.Error, msg);

                return false;
            }
            catch (Exception ex)
            {
                if (useAdminSession)
                {
                    string msg = "Word Table uploading failed to location " + Publication.TableLocation +
                                 ". Please check the log for more details.  Exception Message: " + ex.Message;
                    TableGenerator.UpdateStatusAndLog(msg, MessageSeverity.Error, true);
                }
                else
                {
                    string msg = "There was an error while uploading the Word table.";
                    logWriter.Write(ex, MessageSeverity.Warning, msg);
                }

                Logger.Error("There was an error uploading into location " + Publication.TableLocation + ". Exiting.", ex);
                return false;
            }
            Logger.Info("Uploading Word table succeeded.");
            return true;
        }

        /// <summary>
        /// Delegates to a PubDmsHelper from the injected factory with the stored file and page
        /// count. UploadPDFTable uses this when no Word file exists to attach the PDF to.
        /// </summary>
        public override IDmsRendition CreateDmsRendition(DmsFile inFile, int pages)
        {
            return CreatePubDmsHelper().GetDatabaseDmsRenditionFromDms(inFile, pages);
        }
    }

}
