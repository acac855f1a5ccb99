/*
 * Finishes a merged volume PDF and writes it out. PostMergeProcedure builds the bookmark outline
 * from each node's source PDF, collapses it if the options ask for it, and then walks every page
 * of _pdfDoc to apply link destinations. ProducePostScript and Save then turn _pdfDoc into
 * PostScript, job-ticket and DMS output. Save closes and releases _pdfDoc at its end, so any work
 * on the document must run before it. The remaining members add volume data to the process XML,
 * decide which node types are excluded as special sheets, and advance the shared static
 * PageCounter state when the module or volume changes.
 */
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Exceptions;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using log4net;
using log4net.Config;
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Xml;
using Unity;
using Enums = VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
using IAnnotation = VELTATIA.TRS.Common.PDF.Interface.IAnnotation;
using IBookmark = VELTATIA.TRS.Common.PDF.Interface.IBookmark;
using IDocument = VELTATIA.TRS.Common.PDF.Interface.IDocument;
using IAction = VELTATIA.TRS.Common.PDF.Interface.IAction;
using Path = System.IO.Path;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    public partial class VolumizedPublisher : Publisher, IDisposable
    {
        /// <summary>
        /// Builds the outline first, so that named destinations and bookmarks from each node's file
        /// exist in _pdfDoc before links are rewritten page by page.
        /// </summary>
        private void PostMergeProcedure()
        {
            string message = "Starting post merging procedure";
            this._logWriter.Write(message, MessageSeverity.Debug, message);
            IBookmark Bookmark = this._pdfDoc.Bookmark;
            // The outline root is passed by ref, so CreateAutoReturnBookmarks may replace the
            // parent that every later bookmark is added under.
            this.CreateAutoReturnBookmarks(ref Bookmark);
            // With AddRootBookmark, a child named after the volume that points to page 0 becomes
            // the parent for every bookmark added afterwards.
            if (this._targetPub.PubOptions.AddRootBookmark)
            {
                IBookmark newChild = Bookmark.AddNewChild(this._targetVol.Name);
                newChild.Action = this._pdfDoc.CreateActionByPage("GoTo", 0, this._linkFitType, 0, 0, this._paperWidth, this._paperHeight, this._linkZoom, "", 0);
                Bookmark = newChild;
            }
            // Keeps the parent chosen so far, so each node's bookmarks start under it again after
            // CreatePubStructBookmarks has moved Bookmark deeper into the structure.
            IBookmark bookmark = Bookmark;
            // Maps node ID to the bookmark made for that node and is shared with
            // CreatePubStructBookmarks by ref. A duplicate ID makes Add throw, and the catch below
            // logs that as a warning.
            Hashtable hashtable = new Hashtable();
            // Page index used only in tabs-only mode: the first node's bookmark targets page 0,
            // the second page 1, and so on, one page per listed node.
            int num = 0;
            foreach (object obj in this._volumeNodeList)
            {
                IPageCounter item = this._counterMap[(long)obj];
                IPubNode pubNode = item.PubNode;
                if (this._tabsOnly)
                {
                    IBookmark newChild2 = Bookmark.AddNewChild(pubNode.Name);
                    newChild2.Action = this._pdfDoc.CreateActionByPage("GoTo", num, this._linkFitType, 0, 0, this._paperWidth, this._paperHeight, this._linkZoom, "", 0);
                    num++;
                }
                else if ((pubNode is ISlipNode || pubNode is ITabNode || pubNode is ICoverNode || pubNode is IPlaceholderNode) && !(pubNode is INodeCoverPageNode))
                {
                    string message2 = "Doing post processing for node {0}";
                    this._logWriter.Write(string.Format(message2, pubNode.Name), MessageSeverity.Debug, null);
                    // Structure bookmarks are built only when the node has a parent other than the
                    // publication root. The returned bookmark becomes the parent for this node's
                    // own bookmarks.
                    if (this._targetPub.PubOptions.UsePubStructForBookmarks && pubNode.ParentNode != null && pubNode.ParentNode != this._targetPub.RootNode)
                    {
                        Bookmark = this.CreatePubStructBookmarks(this._pdfDoc, pubNode.ParentNode as IOutlineNode, Bookmark, ref hashtable);
                    }
                    IDocument document = null;
                    try
                    {
                        // The source document is opened per counter and always released in the
                        // finally block, even when reading it fails.
                        document = this.OpenPdfDocumentForCounter(item);
                        message2 = "Processing named destinations";
                        this._logWriter.Write(message2, MessageSeverity.Debug, null);
                        this.AddNamedDestinationsToOutput(item, ref document);
                        message2 = "Processing Bookmarks";
                        this._logWriter.Write(message2, MessageSeverity.Debug, null);
                        // CreateDocumentBookmarks may return null. Only a non-null bookmark is
                        // recorded for the node.
                        IBookmark bookmark2 = this.CreateDocumentBookmarks(this._pdfDoc, document, item, Bookmark);
                        if (bookmark2 != null)
                        {
                            hashtable.Add(pubNode.ID, bookmark2);
                        }
                    }
                    catch (Exception ex)
                    {
                        message2 = string.Format("There was a problem retrieving named destinations and bookmarks for node {0}. This node's named destinations will not be added to the final volume output.", pubNode.Name);
                        this._logWriter.Write(message2, ex, MessageSeverity.Warning, message2, "Error Retrieving Named Destinations");
                    }
                    finally
                    {
                        this.CloseAndReleasePdfDocument(ref document);
                    }
                    // Restores the parent chosen before the loop, so structure bookmarks from one
                    // node do not nest the next node's bookmarks.
                    Bookmark = bookmark;
                }
            }
            // A zero or negative level leaves the outline as built. A positive value is passed as
            // the level to collapse to.
            int collapseBookmarksOnOutput = this._targetPub.PubOptions.CollapseBookmarksOnOutput;
            if (collapseBookmarksOnOutput > 0)
            {
                this.CollapseBookmarksToLevel(this._pdfDoc.Bookmark, collapseBookmarksOnOutput);
            }
            // Records whether the cross-reference font was added, so the finally block releases
            // stamp fonts only in that case.
            bool flag = false;
            if (!this._doNotUseFontCache && this._targetPub != null && !StringHelper.IsNullOrEmpty(this._targetPub.XrefFontFamily, true))
            {
                this.AddFontToPDFDoc(ref this._pdfDoc, this._targetPub.XrefFontFamily, string.Format("PDF volume {0}", this._targetVol.Name));
                flag = true;
            }
            try
            {
                // Pages are zero-based. The inner finally releases each page even when
                // ApplyLinkDestinations throws.
                int pageCount = this._pdfDoc.PageCount;
                for (int i = 0; i < pageCount; i++)
                {
                    message = "Applying link destinations on volume page #{0}";
                    message = string.Format(message, i);
                    this._logWriter.Write(message, MessageSeverity.Debug, null);
                    IPage page = this._pdfDoc.GetPage(i);
                    try
                    {
                        this.ApplyLinkDestinations(page, i);
                    }
                    finally
                    {
                        this.ReleasePdfPage(ref page);
                    }
                }
            }
            catch (COMException ex2)
            {
                IPublishAgentUtilities publishAgentUtilities = GetPublishAgentUtilities.Invoke();
                if (publishAgentUtilities.ProcessCOMException(ex2, this.Log, this._tLog, PdfErrorMessageType.Save, null, this._targetVol.Name))
                {
                    this._logWriter.Write(ex2, MessageSeverity.Debug, string.Empty);
                }
                else
                {
                    throw new PubException();
                }
            }
            finally
            {
                if (flag)
                {
                    this._pdfDoc.ReleaseFontsForStamp();
                }
            }
            // These lines only log; the document is not saved in this method.
            this._logWriter.Write(string.Format("Publisher: Saving temporary PDF: {0}", this._tmpVolPath), MessageSeverity.Debug, string.Empty);
            this._logWriter.Write("Publisher: Saving temporary PDF completed.", MessageSeverity.Debug, string.Empty);
        }

        /// <summary>
        /// Runs only when the PDFOnly option is present and equals "false" ignoring case; a missing
        /// value or any other value skips output. Every exception is logged as an error and
        /// swallowed, so a failure here never stops the job.
        /// </summary>
        public void ProducePostScript()
        {
            try
            {
                if (this._job.PubOptions["PDFOnly"] != null && string.Compare(this._job.PubOptions["PDFOnly"], "false", true) == 0)
                {
                    IPublishAgentUtilities publishAgentUtilities = GetPublishAgentUtilities.Invoke();
                    // The temp path first ends in .tmp; the job-ticket branches below may change
                    // its extension.
                    this._tmpPsPath = publishAgentUtilities.GetPublisherTempFilePath(".tmp", null);
                    string text = string.Format("Generating Postscript for the volume {0}.", this._targetVol.Name);
                    this._logWriter.Write(text, MessageSeverity.Debug, text);
                    this._logWriter.Write(string.Format("Publisher: Base post script temporary path is \"{0}\"", this._tmpPsPath), MessageSeverity.Verbose, string.Empty);
                    // Base PostScript is written when there is no ticket or the ticket is not
                    // PDF-based.
                    if (this._jobTicket == null || !this._jobTicket.PdfBase)
                    {
                        this._pdfDoc.ProducePostScript(this._tmpPsPath, this._paperWidth, this._paperHeight, "Level 2");
                        this._logWriter.Write("Publisher: Base post script generated successfully.", MessageSeverity.Debug, string.Empty);
                    }
                    if (this._jobTicket != null)
                    {
                        this._jobTicket.Attributes["Description"] = "Publisher Publication";
                        this._jobTicket.Attributes["ID"] = Convert.ToString(this._job.ID);
                        // For a PDF-based ticket the path is switched twice, for example from
                        // x.tmp to x.jdf for the ticket and then to x.pdf for the saved document.
                        // _tmpPsPath therefore ends up pointing at the PDF.
                        if (this._jobTicket.PdfBase)
                        {
                            this._jobTicket.Attributes["File"] = this._targetVol.Name + "-jdf.pdf";
                            this.Log.Info("Publisher: Applying pdf-based job ticket");
                            this._tmpPsPath = Path.ChangeExtension(this._tmpPsPath, ".jdf");
                            this._jobTicket.GenerateJobTicket(this._tmpPsPath);
                            this._tmpPsPath = Path.ChangeExtension(this._tmpPsPath, ".pdf");
                            this._pdfDoc.SaveEx(this._tmpPsPath);
                        }
                        else if (this._jobTicket.Processor == "XPIF 1.0")
                        {
                            this._jobTicket.Attributes["File"] = this._targetVol.Name + ".job";
                            text = "Publisher: Applying xml-based job ticket.";
                            this._logWriter.Write(text, MessageSeverity.Debug, string.Empty);
                            int num;
                            int num2;
                            bool flag;
                            string publisherTempFilePath = publishAgentUtilities.GetPublisherTempFilePath(".tmp", null);
                            this.GetOutputOptions(out num, out num2, out flag);
                            this._pdfDoc.SaveExLinearize(publisherTempFilePath, num, num2, flag);
                            try
                            {
                                this._jobTicket.GenerateJobTicket(publisherTempFilePath, this._tmpPsPath);
                            }
                            catch (Exception ex3)
                            {
                                text = "Combined xpf and pdf job could not be created, creating xpf instead.";
                                this._logWriter.Write(text, ex3, MessageSeverity.Warning, string.Empty);
                                this._jobTicket.GenerateJobTicket(this._tmpPsPath);
                            }
                        }
                        else
                        {
                            // Any other processor gets a ticket built from the PostScript file.
                            this._jobTicket.Attributes["File"] = this._targetVol.Name + ".ps";
                            text = "Publisher: Applying postscript-based job ticket.";
                            this._logWriter.Write(text, MessageSeverity.Debug, string.Empty);
                            this._jobTicket.GenerateJobTicket(this._tmpPsPath);
                        }
                    }
                    else
                    {
                        text = "No job ticket is specified for the job.";
                        this._logWriter.Write(text, MessageSeverity.Debug, text);
                    }
                }
                else
                {
                    this._logWriter.Write("Postscript option is not checked.", MessageSeverity.Debug, string.Empty);
                }
            }
            catch (Exception ex4)
            {
                this._logWriter.Write(ex4, MessageSeverity.Error, "Postscript could not be generated. Please check the log for details.");
            }
        }

        private void Save()
        {
            try
            {
                // The volume's output location is preferred over the publication's. If both are
                // null, the message is logged with its placeholder unformatted.
                string text = "Saving output files to {0}. This may take several minutes with large files.";
                if (this._targetVol.OutputLocation != null)
                {
                    text = string.Format(text, this._targetVol.OutputLocation);
                }
                else if (this._targetPub.OutPutLocation != null)
                {
                    text = string.Format(text, this._targetPub.OutPutLocation);
                }
                this._logWriter.Write(text, MessageSeverity.Debug, text);
                // The temporary volume output is written before any DMS lookup, so every branch
                // below saves from it.
                SaveTempVolumeOutput();
                DmsFolder dmsFolder = this.OutputFolder;
                string sanitizedVolNameForSaving = this.GetSanitizedVolNameForSaving(dmsFolder);
                ArrayList outputFolderStructure = this.GetOutputFolderStructure(dmsFolder, this._targetVol);
                DmsFile dmsFile = this.GetOutputFile(dmsFolder, outputFolderStructure, sanitizedVolNameForSaving);
                // With no existing output file and no integration, Aggregate creates each folder
                // name as a child of the previous result. For example, the structure [A, B] turns
                // the output folder F into F/A/B, which becomes dmsFolder.
                if (!this.IsMidasIntegration(dmsFile) && dmsFile == null)
                {
                    using (LogTimerFactory.DMSTimer(this.Log, "Save"))
                    {
                        using (IDmsMetaRepository dmsMetaRepository = GetServiceHelper.Invoke().GetDmsMetaRepository())
                        {
                            dmsFolder = outputFolderStructure.Cast<object>().Aggregate(dmsFolder, (DmsFolder current, object folder) => dmsMetaRepository.FolderCreateFolderWithNativeType(current, folder.ToString(), null));
                        }
                    }
                }
                // Target order: an integration file, then an existing output file, then a new file
                // in the folder. If none of these is available the save fails. The file from the
                // folder branch is passed on to SavePostScript.
                if (dmsFile != null && this.IsMidasIntegration(dmsFile))
                {
                    this.SaveForMidasIntegration(dmsFile);
                }
                else if (dmsFile != null)
                {
                    this.SaveVolumeToOutputFile(dmsFile);
                }
                else if (dmsFolder != null)
                {
                    dmsFile = this.SaveVolumeToOutputFolder(dmsFolder, sanitizedVolNameForSaving);
                }
                else
                {
                    text = "Failed to retrieve output location object. User mapping might not be specified.";
                    this._logWriter.Write(text, MessageSeverity.Error, text);
                    throw new PubException();
                }
                this.SavePostScript(dmsFolder, dmsFile, sanitizedVolNameForSaving);
                // _pdfDoc is released only after both the volume and the PostScript are saved;
                // nothing may use it after Save.
                this.CloseAndReleasePdfDocument(ref this._pdfDoc);
            }
            catch (Exception ex2)
            {
                string text2 = "Failed to save output";
                this._logWriter.Write(ex2, MessageSeverity.Error, text2);
                throw new PubException();
            }
        }

        /// <summary>
        /// Rewrites one link annotation so it targets the merged output. num receives the target
        /// page in the target's source document by ref from GetDestPageCounterByAction and stays -1
        /// when no page is known.
        /// </summary>
        protected virtual void ReconcileLinks(IPage pdfPage, IPageCounter sourceCounter, IAnnotation annot, int pageNumber)
        {
            string text = null;
            IPageCounter pageCounterByAction = null;
            int num = -1;
            int num2 = 0;
            string text2 = string.Empty;
            IAction action = annot.Action;
            IPubNode pubNode = sourceCounter.PubNode;
            // A missing action is only warned about here; the lookup below still runs with it.
            if (action == null)
            {
                text = "Link in (Node: {0} pg: {1}) has no destination.";
                text = string.Format(text, pubNode.Name, pageNumber + 1);
                this._logWriter.Write(text, MessageSeverity.Warning, text);
            }
            try
            {
                pageCounterByAction = this.GetDestPageCounterByAction(sourceCounter, annot.Action, ref num);
            }
            catch (Exception ex)
            {
                if (action != null && action.Location != null)
                {
                    text = "There was an error retrieving node information for file {0}.  Please check the log for details.";
                    text = string.Format(text, action.Location);
                }
                else
                {
                    text = "There was an error retrieving destination information for a link from node {0}.  An appropriate destination action was not given. Please check the log for details. ";
                    string.Format(text, sourceCounter.PubNode.Name);
                }
                this._logWriter.Write(ex, MessageSeverity.Verbose, string.Empty);
                return;
            }
            // A null counter means the target lies outside the publication. The link is left as it
            // was and a warning is logged.
            if (pageCounterByAction == null)
            {
                text = this.CreatePDFLinkError(action, pubNode, pageNumber);
                this._logWriter.Write(text, MessageSeverity.Warning, text);
                return;
            }
            // A non-numeric destination such as "intro" is renamed for the target node. A numeric
            // or missing one uses num mapped to a publication page by ConvertDest2PubPage. With
            // neither, the link is only reported.
            if (action.Destination != null && !VolumizedPublisher.StringIsNumeric(action.Destination, NumberStyles.Integer))
            {
                text2 = this.GetNewNamedDestinationName(pageCounterByAction.PubNode, action.Destination);
            }
            else if (num > -1)
            {
                num2 = this.ConvertDest2PubPage(pageCounterByAction, num);
            }
            else
            {
                text = "Link target to (File: {0} pg: {1}) from (Node: {2} pg: {3})  is not found within the publication.";
                text = string.Format(text, new object[] { action.Location, action.Destination, pubNode.Name, pageNumber + 1 });
                this._logWriter.Write(text, MessageSeverity.Warning, text);
                return;
            }
            try
            {
                // Within the same volume a GoTo action is built. Across volumes a GoToR action
                // opens the other volume's file, named after that volume plus ".pdf", with the
                // original OpenInWindow setting. In both cases a page action is used whenever num
                // is not negative, and the named destination in text2 otherwise.
                if (sourceCounter.PubNode.Volume.ID == pageCounterByAction.PubNode.Volume.ID)
                {
                    if (num > -1)
                    {
                        annot.Action = this._pdfDoc.CreateActionByPage("GoTo", num2, this._linkFitType, 0, 0, this._paperWidth, this._paperHeight, this._linkZoom, string.Empty, 0);
                    }
                    else
                    {
                        annot.Action = this._pdfDoc.CreateActionByName("GoTo", text2, string.Empty, 0);
                    }
                }
                else if (num > -1)
                {
                    annot.Action = this._pdfDoc.CreateActionByPage("GoToR", num2, this._linkFitType, 0, 0, this._paperWidth, this._paperHeight, this._linkZoom, pageCounterByAction.PubNode.Volume.Name + ".pdf", action.OpenInWindow);
                }
                else
                {
                    annot.Action = this._pdfDoc.CreateActionByName("GoToR", text2, pageCounterByAction.PubNode.Volume.Name + ".pdf", action.OpenInWindow);
                }
                // The link color is applied only after the new action has been set without error.
                this.SetLinkTextColor(pdfPage, annot);
            }
            catch (Exception ex2)
            {
                text = string.Format("Link in (Node: {0} pg: {1}) target not found within the publication", pubNode.Name, pageNumber + 1);
                this._logWriter.Write(text, ex2, MessageSeverity.Warning, text);
            }
        }

        /// <summary>
        /// The document must already contain a publication element, because the volumes list is
        /// appended under the first one found. publishedThisJob is true only for the volume that is
        /// the same object as _targetVol.
        /// </summary>
        protected override void AddAdditionalProcessXML(XmlDocument doc)
        {
            XmlElement xmlElement = doc.SelectSingleNode("//publication") as XmlElement;
            XmlElement xmlElement2 = (XmlElement)xmlElement.AppendChild(doc.CreateElement("volumes"));
            foreach (IVolume vol in this._targetPub.Volumes)
            {
                XmlElement xmlElement3 = (XmlElement)xmlElement2.AppendChild(doc.CreateElement("volume"));
                xmlElement3.SetAttribute("id", vol.ID.ToString());
                xmlElement3.SetAttribute("name", vol.Name);
                xmlElement3.SetAttribute("isLocked", vol.IsLocked.ToString());
                xmlElement3.SetAttribute("isGrouped", vol.IsGrouped.ToString());
                xmlElement3.SetAttribute("publishedThisJob", (vol == this._targetVol).ToString());
                xmlElement3.SetAttribute("outputLocation", vol.OutputLocation);
                // Rendition attributes are written only when the volume has that rendition, so
                // consumers must treat them as optional.
                if (vol.OutputDmsRendition != null)
                {
                    xmlElement3.SetAttribute("outputDms", vol.OutputDmsRendition.Dms);
                    xmlElement3.SetAttribute("outputVolume", vol.OutputDmsRendition.Volume);
                    xmlElement3.SetAttribute("outputInitialID", vol.OutputDmsRendition.InitialID);
                    xmlElement3.SetAttribute("outputVersionID", vol.OutputDmsRendition.VersionID);
                    xmlElement3.SetAttribute("outputVersionLabel", vol.OutputDmsRendition.VersionLabel);
                    xmlElement3.SetAttribute("outputContentType", vol.OutputDmsRendition.ContentType);
                }
                if (vol.PrinterOutputDmsRendition != null)
                {
                    xmlElement3.SetAttribute("printerOutputDms", vol.PrinterOutputDmsRendition.Dms);
                    xmlElement3.SetAttribute("printerOutputVolume", vol.PrinterOutputDmsRendition.Volume);
                    xmlElement3.SetAttribute("printerOutputInitialID", vol.PrinterOutputDmsRendition.InitialID);
                    xmlElement3.SetAttribute("printerOutputVersionID", vol.PrinterOutputDmsRendition.VersionID);
                    xmlElement3.SetAttribute("printerOutputVersionLabel", vol.PrinterOutputDmsRendition.VersionLabel);
                    xmlElement3.SetAttribute("printerOutputContentType", vol.PrinterOutputDmsRendition.ContentType);
                }
            }
        }

        /// <summary>
        /// Nodes without a volume get no volume attributes. publishedThisJob compares the node's
        /// volume to _targetVol by reference.
        /// </summary>
        protected override void AddAdditionalNodeXML(IPubNode node, XmlElement xmlNode)
        {
            if (node.Volume != null)
            {
                xmlNode.SetAttribute("volumeID", node.Volume.ID.ToString());
                xmlNode.SetAttribute("volumeName", node.Volume.Name);
                xmlNode.SetAttribute("publishedThisJob", (node.Volume == this._targetVol).ToString());
            }
        }

        /// <summary>
        /// Maps the _ssExclude setting to the node types it excludes. For example,
        /// EXCLUDE_SPECIAL_SHEETS excludes Insert, Placeholder and Tab but not SubSection, and
        /// EXCLUDE_NONE excludes nothing. An unknown setting is logged and throws.
        /// </summary>
        protected bool SheetTypeIsExcludedForNode(NodeType type)
        {
            switch (this._ssExclude)
            {
                case ExcludeSpecialSheets.EXCLUDE_INSERTS_AND_PLACEHOLDER:
                    return type == NodeType.Insert || type == NodeType.Placeholder;

                case ExcludeSpecialSheets.EXCLUDE_TABS:
                    return type == NodeType.Tab;

                case ExcludeSpecialSheets.EXCLUDE_SUBSECTIONS:
                    return type == NodeType.SubSection;

                case ExcludeSpecialSheets.EXCLUDE_SPECIAL_SHEETS:
                    return type == NodeType.Insert || type == NodeType.Placeholder || type == NodeType.Tab;

                case ExcludeSpecialSheets.EXCLUDE_TABS_AND_SUBSECTIONS:
                    return type == NodeType.SubSection || type == NodeType.Tab;

                case ExcludeSpecialSheets.EXCLUDE_IPS:
                    return type == NodeType.Insert || type == NodeType.Placeholder || type == NodeType.SubSection;

                case ExcludeSpecialSheets.EXCLUDE_SPECALSHEETS_TAB_SUBSECTIONS:
                    return type == NodeType.SubSection || type == NodeType.Tab || type == NodeType.Insert || type == NodeType.Placeholder;

                case ExcludeSpecialSheets.EXCLUDE_NONE:
                    return false;

                default:
                    this.Log.Debug("Unknown Exclude sheets type!!!");
                    throw new Exception("Unknown Exclude sheets type!!!");
            }
        }

        /// <summary>
        /// Advances the shared static PageCounter state for a node and returns the volume ID that
        /// the caller passes in for the next node. For a node in the same module but a new volume,
        /// the volume and the module volume are both incremented. For a node in a new module and a
        /// new volume, the module is incremented and the module volume reset, the volume is
        /// incremented, and the module volume is not incremented.
        /// </summary>
        private long UpdatePageCountersForNode(IPubNode node, long volumeId)
        {
            bool flag = false;
            // A module change increments the module and resets its volume count, and the flag
            // stops a second increment of the module volume below.
            if (node.ModuleNum != PageCounterSingleton.StaticModuleNumber)
            {
                PageCounter.IncrementModule();
                PageCounter.ResetModuleVolume();
                flag = true;
            }
            // A volume change resets the PDF, volume and link page counts and saves the volume
            // page count before incrementing the volume, and the returned ID reflects the new
            // volume.
            if (node.Volume.ID != volumeId)
            {
                PageCounter.ResetPdfPageNum();
                PageCounter.ResetVolPageNum();
                PageCounter.ResetLinkPageCount();
                PageCounter.SaveVolumePageCount();
                volumeId = node.Volume.ID;
                PageCounter.IncrementVolume();
                if (!flag)
                {
                    PageCounter.IncrementModuleVolume();
                }
            }
            return volumeId;
        }
    }
}
