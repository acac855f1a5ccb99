/*
 * Fetches each publication node's PDF rendition from the DMS into a temp file, then merges
 * document, cover, table, tab and slipsheet nodes into the volume being published, and rewrites
 * link annotations into PDF actions. RetreiveDocumentForCounter stores a temp path, DMS content
 * and page count on an IPageCounter. The merge methods each open that counter's document, work
 * page by page, apply master pages, pass the page range to MergeNodeToOutput, then close the
 * document and delete _tempMemoryReleasePath. Shared fields such as _targetVol, _counterMap,
 * _jobTicket, _pdfDoc and the paper sizes link these steps. Nodes outside _targetVol are skipped,
 * while a missing rendition inside it fails the job.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    public partial class VolumizedPublisher : Publisher, IDisposable
    {
        /// <summary>
        /// Returns true when the node was fetched or deliberately skipped, and false when the DMS
        /// could not deliver the file. It throws PubException when a node that belongs to the
        /// target volume has no usable rendition, which stops the whole job.
        /// </summary>
        private bool RetreiveDocumentForCounter(IPageCounter counter)
        {
            string _msg;
            IPubNode _node = counter.PubNode;
            // A null result means no rendition could be reached for this node. Such nodes are
            // reported below and never downloaded.
            IDmsRendition _dmsFile = GetNodesDmsObject(_node);
            if (_dmsFile == null)
            {
                IPubNode _parentNode = _node.ParentNode;
                // TOC (table) nodes and other nodes get different wording. The parent's name is
                // added only when a parent exists and its name is neither null nor empty.
                if (_node is ITableNode)
                {
                    if (_parentNode != null && _parentNode.Name != null && _parentNode.Name != String.Empty)
                    {
                        _msg = "TOC \"{0}\" with parent \"{1}\" has not been converted or is inaccessible. Make sure Publisher's Administrator user has user mappings to this location.";
                        _msg = String.Format(_msg, _node.Name, _parentNode.Name);
                    }
                    else
                    {
                        _msg = "TOC \"{0}\" has not been converted or is inaccessible. Make sure Publisher's Administrator user has user mappings to this location.";
                        _msg = String.Format(_msg, _node.Name);
                    }
                }
                else
                {
                    if (_parentNode != null && _parentNode.Name != null && _parentNode.Name != String.Empty)
                    {
                        _msg = "Node \"{0}\" with parent \"{1}\" is inaccessible. Make sure Publisher's Administrator user has user mappings to this location.";
                        _msg = String.Format(_msg, _node.Name, _parentNode.Name);
                    }
                    else
                    {
                        _msg = "Node \"{0}\" is inaccessible. Make sure Publisher's Administrator user has user mappings to this location.";
                        _msg = String.Format(_msg, _node.Name);
                    }
                }

                // The node's Volume is compared with _targetVol. A node inside the volume being
                // published is required, so its absence is fatal. A node in another volume only
                // produces an error entry.
                if (_node.Volume == _targetVol)
                {
                    _msg += " Since this node is in the volume, the job has failed. Exiting.";
                    _logWriter.Write(_msg, MessageSeverity.Error, _msg);
                    _msg = "One of the publication nodes did not have a pdf rendition. Cannot publish.";
                    throw new Exceptions.PubException(_msg);
                }
                _msg += " Since this node is not in the volume, Publisher will skip this node.";
                _logWriter.Write(_msg, MessageSeverity.Error, _msg);
                // The skip still counts as success, so the caller carries on. The counter is left
                // without a temp path or DMS content.
                return true;
            }

            _msg = "Publisher: Downloading a source file from Dms: {0}, Volume: {1}, FileID {2} This may take several minutes with large files.";
            _msg = String.Format(_msg, _dmsFile.Dms, _dmsFile.Volume, _dmsFile.InitialID);
            _logWriter.Write(_msg, MessageSeverity.Info, string.Empty);
            // Resolves the file under the job's user mappings. A null result here is a retrieval
            // failure rather than a skip, so the method returns false instead of applying the
            // volume rule.
            DmsFile dmsFile = GetPubDmsHelper.Invoke().GetUserMappingDmsFile(_job, _dmsFile);

            if (dmsFile == null)
            {
                _msg = "Unable to retrieve the content for node '" + _node.Name +
                       "' at this time. The document may not be accessible because it's file server is down or the file has been moved or deleted." +
                       "Also, make sure you have appropriate user mappings for this file's location.";
                _logWriter.Write(_msg, MessageSeverity.Error, _msg);
                return false;
            }
            // An empty extension means no PDF content type was found for this rendition, and the
            // else branch below handles it with the volume rule.
            string dmsFileExt = GetPubDmsHelper.Invoke().GetPDFContentType(_dmsFile, dmsFile);

            if (dmsFileExt.Length > 0)
            {
                IPublishAgentUtilities putils = GetPublishAgentUtilities.Invoke();
                // Each call gets its own new temp path, so every counter ends up with a separate
                // file even when the source is shared.
                var tempPath = putils.GetPublisherTempFilePath(".pdf");

                //See if the Counter Dictionary already has this file 
                IPageCounter pc = _counterMap.GetWithGivenFile(_dmsFile, dmsFileExt);
                // When another counter already holds the same DMS file with the same extension and
                // has a temp file, that file is copied instead of downloaded again. For example,
                // two nodes that point at one document cause only one DMS download. A counter
                // without a temp path does not count as a match.
                if ((pc == null) || (StringHelper.IsNullOrEmpty(pc.TempFilePath, true)))
                {
                    // The timer scope covers only the download, so the logged duration is the DMS
                    // transfer time.
                    using (VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DMSTimer(Log, "RetreiveDocumentForCounter"))
                    {
                        using (VELTATIA.TRS.WCF.DMS.Repository.Interface.IDmsMetaRepository dmsmdata = GetServiceHelper.Invoke().GetDmsMetaRepository())
                        {
                            try
                            {
                                // Writes the rendition content straight to tempPath. On failure
                                // the catch below returns false before the counter gets a temp
                                // path.
                                dmsmdata.FileGetFileWithContentType(dmsFile, dmsFileExt, tempPath);
                            }
                            catch (Exception ex)
                            {
                                // The exception goes to the server log, and the job log gets a
                                // user-facing message naming the file with the rendition's
                                // extension swapped in.
                                if (Log.IsErrorEnabled)
                                    Log.Error("RetreiveDocumentForCounter threw exception: ", ex);
                                _logWriter.Write(_msg, MessageSeverity.Error,
                                    String.Format("Exception occurred, the content couldn't be retrieved. (Could not open the file '{0}'). Please check server log for details.", System.IO.Path.ChangeExtension(_dmsFile.FullName, dmsFileExt)));
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    // The overwrite flag is true, so the copy succeeds even if something already
                    // exists at the new temp path.
                    System.IO.File.Copy(pc.TempFilePath, tempPath, true);
                }

                // Both the download and copy paths reach here. This gives the counter its temp
                // file and content before the page count is read from that file.
                counter.SetTempFilePath(tempPath);
                counter.SetDmsContent(new DmsContent(dmsFile, dmsFileExt));

                // The page count is worked out only when the node does not yet know it (zero),
                // which avoids opening the PDF again for counted nodes.
                if (counter.PubNode.PageCount == 0)
                {
                    int pageCount = 0;

                    try
                    {
                        if (counter.PubNode.GetDocument() != null &&
                            !StringHelper.IsNullOrEmpty(counter.TempFilePath, true))
                        {
                            pageCount = counter.PubNode.GetDocument().PdfPageCount;

                            VELTATIA.TRS.Common.PDF.Interface.IDocument dpdfDoc = CreatePdfDocument.Invoke();
                            bool err;
                            // Opens the temp file with the PDF library. When err comes back true,
                            // the page count becomes 0 rather than throwing.
                            dpdfDoc.Open(counter.TempFilePath, out err);

                            pageCount = err ? 0 : dpdfDoc.PageCount;

                            dpdfDoc.Close();
                            // The wrapper may be a COM object. Releasing it here frees the
                            // underlying reference at once instead of waiting for finalization.
                            if (System.Runtime.InteropServices.Marshal.IsComObject(dpdfDoc)) System.Runtime.InteropServices.Marshal.ReleaseComObject(dpdfDoc);
                            dpdfDoc = null;

                            var dmsRendition = counter.PubNode.PDFDmsRendition;

                            // The counted pages are saved on the node's PDF rendition through
                            // UpdateDb, but only when a rendition is present.
                            if (dmsRendition != null)
                            {
                                dmsRendition.PageCount = pageCount;
                                dmsRendition.UpdateDb();
                            }

                            // The extension and page count are stored on the counter only when the
                            // node has a document and the counter has a temp path.
                            counter.FileExtension = dmsFileExt;
                            (counter as Objects.PageCounter).SetDocPageCount(pageCount);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Page-count failures are only logged. The method still returns true, and
                        // the counter keeps its temp file and content.
                        if (Log.IsErrorEnabled)
                            Log.Error("RetreiveDocumentForCounter() get PageCount from file has error:", ex);
                    }
                }
            }
            else
            {
                // No PDF content type was found. The same in-volume rule as above applies, but a
                // skipped node is logged as a warning and the method falls through to return true.
                IPubNode _parentNode = _node.ParentNode;
                if (_parentNode != null && _parentNode.Name != null && _parentNode.Name != String.Empty)
                {
                    _msg =
                        "Either no pdf rendition exists or document cannot be found/accessed for node \"{0}\" with parent \"{1}\". Make sure Publisher's Administrator user has user mappings to this location. ";
                    _msg = String.Format(_msg, _node.Name, _parentNode.Name);
                }
                else
                {
                    _msg =
                        "Either no pdf rendition exists or document cannot be found/accessed for node \"{0}\".  Make sure Publisher's Administrator user has user mappings to this location. ";
                    _msg = String.Format(_msg, _node.Name);
                }

                // A node in the target volume is required here as well, so the job is aborted with
                // PubException.
                if (_node.Volume == _targetVol)
                {
                    _msg += "Since this node is in the volume, the job has failed. Exiting.";
                    _logWriter.Write(_msg, MessageSeverity.Error, _msg);
                    _msg = "One of the publication nodes in this volume did not have a pdf rendition. Cannot publish.";
                    throw new Exceptions.PubException(_msg);
                }
                _msg += "Since this node is not in the volume, Publisher will skip this node.";
                _logWriter.Write(_msg, MessageSeverity.Warning, _msg);
            }

            return true;
        }
        
        /// <summary>
        /// Merges a regular document node. Every page in the selected range gets link resolution
        /// and scaling, master pages are applied in chunks, and the range is then written to the
        /// output.
        /// </summary>
        private void MergeDocumentNode(IPageCounter counter, VELTATIA.TRS.Common.PDF.Interface.IText pdfText)
        {
            IPubNode node = counter.PubNode;
            VELTATIA.TRS.Common.PDF.Interface.IDocument pdfDoc = OpenPdfDocumentForCounter(counter);

            // The range starts as the whole document, 1 to PageCount, and RetrieveStartAndEndPages
            // may narrow both ends through the ref parameters.
            int pageStart = 1;
            int pageEnd = pdfDoc.PageCount;

            RetrieveStartAndEndPages(node, pdfDoc, ref pageStart, ref pageEnd);

            var node_hyperLinkCollection =
                CreateLM_HyperLinkCollection.Invoke().VLMPubNodeLinkFactory(node) as LM_HyperLinkCollection;

            // Page numbers in the loop are 1-based, but GetPage is zero-based, hence ii - 1.
            for (int ii = pageStart; ii <= pageEnd; ii++)
            {
                string msg = String.Format("Processing Document \"{0}\" page #{1}", node.Name, ii);

                _logWriter.Write(msg, MessageSeverity.Info, string.Empty);

                VELTATIA.TRS.Common.PDF.Interface.IPage pdfPage = pdfDoc.GetPage(ii - 1);

                try
                {
                    // Acrobat links are resolved on every page. Link manager hyperlinks are
                    // resolved only when the node's collection exists and is non-empty. Scaling
                    // runs last, after link positions have been handled.
                    ResolveAcrobatLinksForPage(pdfPage, counter, node, ii);

                    if (node_hyperLinkCollection != null && (node_hyperLinkCollection.Count > 0))
                    {
                        ResolveLinkManagerHyperlinks(node_hyperLinkCollection, pdfPage, ii, counter);
                    }

                    ScaleToPublicationPageSize(pdfPage, ii, node);
                }

                finally
                {
                    // The page is released even when link resolution or scaling throws, and the
                    // exception still propagates to the caller.
                    ReleasePdfPage(ref pdfPage);
                }
            }

            int curStart = pageStart;
            // Master pages are applied in chunks so that memory can be released between calls.
            // With _iterationsBeforeMemoryRelease 50, pageStart 1 and pageEnd 120, the chunks are
            // 1–51, 52–102 and 103–120. A range whose length minus one is 50 or less is done in a
            // single call.
            int curEnd = (pageEnd - curStart > _iterationsBeforeMemoryRelease) ? curStart + _iterationsBeforeMemoryRelease : pageEnd;

            while (true)
            {
                // pdfDoc is passed by ref, so ApplyMasterPage can hand back a different document
                // object, and later calls use whatever it returns.
                ApplyMasterPage(ref node, ref pdfDoc, counter, curStart, curEnd);

                // The loop stops only once a chunk ends exactly on pageEnd, and the ternary below
                // always clamps the last chunk to that value.
                if (curEnd == pageEnd)
                    break;

                curStart = curEnd + 1;

                curEnd = (pageEnd - curStart > _iterationsBeforeMemoryRelease)
                    ? curStart + _iterationsBeforeMemoryRelease
                    : pageEnd;
            }

            _tempPath = string.Empty;

            // Writes the processed pages pageStart..pageEnd of this node to the output.
            MergeNodeToOutput(counter, pdfDoc, pageStart, pageEnd);
            

            try
            {
                // Cleanup runs after the node has been merged, so a failure while closing or
                // deleting is only debug-logged and does not fail the job.
                CloseAndReleasePdfDocument(ref pdfDoc);

                if (File.Exists(_tempMemoryReleasePath))
                {
                    File.Delete(_tempMemoryReleasePath);
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Ignorable exception on closing a node document.", ex);
            }
        }

        /// <summary>
        /// Merges a cover or node-cover. Only the first page of the counter's document is used, and
        /// it is scaled, stamped and recorded in the job ticket as a cover.
        /// </summary>
        private void MergeCoverNode(IPageCounter counter, VELTATIA.TRS.Common.PDF.Interface.IText pdfText)
        {
            IPubNode node = counter.PubNode;

            string nodeType = "Cover";

            // The label is used only in log and error messages, to tell a plain cover from a node
            // cover.
            if (node.NodeType == NodeType.NodeCover)
            {
                nodeType = "NodeCover";
            }

            string msg = String.Format("Processing {0} Node \"{1}\"", nodeType, node.Name);

            _logWriter.Write(msg, MessageSeverity.Info, string.Empty);

            VELTATIA.TRS.Common.PDF.Interface.IDocument pdfDoc = OpenPdfDocumentForCounter(counter);
            VELTATIA.TRS.Common.PDF.Interface.IPage pdfPage = null;
            
            try
            {
                // Only page index 0 is handled, which matches the 1..1 range merged below.
                pdfPage = pdfDoc.GetPage(0);

                ScaleToPublicationPageSize(pdfPage, 0, node);

                StampVariables(pdfPage, pdfText, counter, 1, true, true, 0, null);
                // Text form annotations are removed after the variables are stamped.
                RemoveAllTextFormAnnotations(pdfPage);

                if (_jobTicket != null)
                {
                    // The cover's ticket position is PdfPageNum plus LinkPageCounter. For example,
                    // 10 and 2 record the cover at position 12. Nothing is recorded when there is
                    // no job ticket.
                    _jobTicket.InsertCover((counter.PdfPageNum + counter.LinkPageCounter), _paperWidthinMM, _paperHeightinMM,
                        RetrieveCoverPaperWeightConfig());
                }
            }

            catch (Exception ex)
            {
                msg = String.Format("{0} page could not be inserted. Exception Message: {1}. \n Stack Trace: {2}", nodeType, ex.Message,
                    ex.StackTrace);

                _logWriter.Write(msg, MessageSeverity.Error,
                    String.Format("{0} page could not be inserted. Please check the log for details.", nodeType));

                // Any failure while preparing the cover is logged with its stack trace and
                // replaced by a PubException with no message, so the details exist only in the
                // log.
                throw new Exceptions.PubException();
            }
            finally
            {
                ReleasePdfPage(ref pdfPage);
            }

            int pageStart = 1;
            int pageEnd = pageStart;

            // This runs outside the try, so failures while applying the master page or merging are
            // not turned into the cover error message.
            ApplyMasterPage(ref node, ref pdfDoc, counter, pageStart, pageEnd);
            MergeNodeToOutput(counter, pdfDoc, pageStart, pageEnd);
            CloseAndReleasePdfDocument(ref pdfDoc);

            try
            {
                // Deleting the temp file is best-effort, and errors are only debug-logged.
                if (File.Exists(_tempMemoryReleasePath))
                {
                    File.Delete(_tempMemoryReleasePath);
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Ignorable exception on deleting a temp file.", ex);
            }
        }

        /// <summary>
        /// Merges a table node. Table targets are reconciled over the whole document first, then
        /// each page in range is scaled, and master pages are applied in one call.
        /// </summary>
        private void MergeTableNode(IPageCounter counter)
        {
            IPubNode node = counter.PubNode;

            VELTATIA.TRS.Common.PDF.Interface.IDocument pdfDoc = OpenPdfDocumentForCounter(counter);

            int pageStart = 1;
            int pageEnd = pdfDoc.PageCount;

            // The same 1..PageCount default range as for documents, possibly narrowed by
            // RetrieveStartAndEndPages.
            RetrieveStartAndEndPages(node, pdfDoc, ref pageStart, ref pageEnd);

            _logWriter.Write(String.Format("Stamping table \"{0}\"", node.Name), MessageSeverity.Info, string.Empty);

            // Reconciliation runs before the page loop and can replace pdfDoc through ref. Scaling
            // therefore works on the reconciled document.
            ReconcileTableTargets(counter, node, ref pdfDoc); 

            _logWriter.Write("Table Stamping Complete", MessageSeverity.Info, String.Empty);

            for (int ii = pageStart; ii <= pageEnd; ii++)
            {
                string msg = String.Format("Processing Table Node \"{0}\" page #{1}", node.Name, ii);

                _logWriter.Write(msg, MessageSeverity.Info, string.Empty);

                VELTATIA.TRS.Common.PDF.Interface.IPage pdfPage = pdfDoc.GetPage(ii - 1);

                try
                {
                    ScaleToPublicationPageSize(pdfPage, ii, node);
                }

                finally
                {
                    ReleasePdfPage(ref pdfPage);
                }
            }

            // Unlike MergeDocumentNode, the whole table range goes to ApplyMasterPage in one call
            // without memory-release chunks.
            ApplyMasterPage(ref node, ref pdfDoc, counter, pageStart, pageEnd);
            MergeNodeToOutput(counter, pdfDoc, pageStart, pageEnd);
            CloseAndReleasePdfDocument(ref pdfDoc);

            try
            {
                if (File.Exists(_tempMemoryReleasePath))
                {
                    File.Delete(_tempMemoryReleasePath);
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Ignorable exception on deleting a temp file.", ex);
            }
        }

        /// <summary>
        /// Builds a new tab page from the publication's tab template rather than from the node's
        /// file. tabProc and tabPosition belong to the caller and carry the rotating tab slot from
        /// one tab node to the next.
        /// </summary>
        private void MergeTabNode(IPageCounter counter, VELTATIA.TRS.Common.PDF.Interface.IText pdfText, ref ITabProcessor tabProc, ref int tabPosition)
        {
            string msg;
            IPubNode node = counter.PubNode;

            _logWriter.Write(string.Format("Processing Tab {0}.", node.Name), MessageSeverity.Info,
                string.Empty);
          
            // A publication without a tab processor cannot place tabs, so the job fails at once.
            if (tabProc == null)
            {
                msg = "Tab template is not found for the publication.  Please set a tab template and republish.";
                _logWriter.Write(msg, MessageSeverity.Error, msg);
                throw new Exceptions.PubException();
            }
            
            VELTATIA.TRS.Common.PDF.Interface.IPage pdfPage = null;
            
            try
            {
              
                ITabTemplate tempTemplate = _targetPub.Tab.TabTemplate;
                // The processor is set to the caller's slot before stamping. Later, tabPosition
                // moves on modulo PositionCount, so with 5 positions slot 4 wraps to 0. A
                // PositionCount of zero makes that modulo throw, and the catch turns it into a
                // PubException.
                tabProc.CurrentPosition = tabPosition;

                int sheetWidth;
                int sheetHeight;

                // The new page's sheet height is passed to StampTabText so that the text can be
                // placed for that sheet.
                pdfPage = CreateNewTabPage(tempTemplate, out sheetWidth, out sheetHeight);
                StampTabText(ref pdfPage, tabProc, node, pdfText, sheetHeight, counter);
                ApplyTabMasterPage(ref pdfPage, counter, pdfText);
            
                if (_jobTicket != null)
                {
                    // In tabs-only mode the ticket position is a running counter read before it is
                    // incremented: a value of 3 records position 3 and leaves 4. Otherwise the
                    // position is PdfPageNum plus LinkPageCounter.
                    _jobTicket.InsertTab(_tabsOnly ? _tabsOnlyCounter++ : (counter.PdfPageNum + counter.LinkPageCounter),
                        _paperWidthinMM, _paperHeightinMM,
                        tabProc.PositionCount, RetrieveTabPaperWeightConfig());
                }
                
                // Update tab position after pages are stamped on the tab pdf doc.
                tabPosition = (tabPosition + 1) % tabProc.PositionCount;

                ReleasePdfPage(ref pdfPage);
            }

            catch (Exception ex)
            {
                msg = "Tab could not be stamped, please check the style of the shapes in the tab template. ";

                // An exception message containing "CMap" (ordinal match) gets extra font-mapping
                // guidance added to the logged text.
                if (ex.Message.IndexOf("CMap", StringComparison.Ordinal) > -1)
                {
                    msg += "This is most likely because font mappings are missing from the PDFCom common files folder or the Adobe common files folders.  Please make sure that the PDFCom Resource registry entry is present in the windows registry and that the folder that the entry points to contains all necessary font mappings.  If this doesn't work then please make sure that the Adobe Common folder has all the necessary fond mappings.  The most commonly used folder for Adobe Common fonts is 'C:\\Program Files\\Common Files\\Adobe\\Fonts\\Reqrd\\CMaps'.";
                }

                _logWriter.Write(msg, ex, MessageSeverity.Error, msg);

                // As with covers, the thrown PubException has no message, and the details are only
                // in the log.
                throw new Exceptions.PubException();
            }
            finally
            {
                if (pdfPage == null)
                {
                    Log.Debug("Can't be null");
                } else
                    ReleasePdfPage(ref pdfPage);
            }
        }

        /// <summary>
        /// Adds a blank slipsheet page at the end of the shared output document _pdfDoc, sized to
        /// the publication paper, and records its colour and position in the job ticket when one
        /// exists.
        /// </summary>
        private void MergeSlipNode(IPageCounter counter)
        {
            IPubNode node = counter.PubNode;

            _logWriter.Write(string.Format("Processing Slipsheet {0}.", node.Name), MessageSeverity.Info,
                string.Empty);

            VELTATIA.TRS.Common.PDF.Interface.IPage pdfPage = null;
            try
            {
                // The page is inserted at index PageCount, which appends it after every page
                // already in _pdfDoc.
                pdfPage = _pdfDoc.CreateNewPage(_paperWidth, _paperHeight, _pdfDoc.PageCount);
                if (_jobTicket != null)
                {
                    // The node is cast to ISlipNode to read SlipSheetColor, which goes to the
                    // ticket as a string. The ticket position is PdfPageNum plus LinkPageCounter,
                    // as for covers.
                    _jobTicket.InsertSlipSheet(Convert.ToString((node as ISlipNode).SlipSheetColor),
                        (counter.PdfPageNum + counter.LinkPageCounter), _paperWidthinMM, _paperHeightinMM,
                        RetrieveSlipSheetPaperWeightConfig());
                }

                ReleasePdfPage(ref pdfPage);
            }

            catch (Exception ex)
            {
                string msg = string.Format("Slipsheet could not be inserted. Exception Message: {0}. \n Stack Trace: {1}",
                    ex.Message, ex.StackTrace);

                _logWriter.Write(msg, MessageSeverity.Error, "Slipsheet could not be inserted. Please check the log for details.");

                throw new Exceptions.PubException();
            }
            finally
            {

                if (pdfPage == null)
                {
                    Log.Debug("Can't be null");
                }
                else
                {
                    // The finally block closes the page directly instead of calling
                    // ReleasePdfPage.
                    pdfPage.Close();
                    pdfPage = null;
                }
            }
        }

        /// <summary>
        /// Keeps only one link per rectangle. The first annotation with a given rectangle is
        /// remembered in linkRectangles and returns false. Later ones with the same rectangle go
        /// into linksToRemove and return true.
        /// </summary>
        private bool CheckLinkRectanges(VELTATIA.TRS.Common.PDF.Interface.IAnnotation pdfAnnot, ref ArrayList linksToRemove, ref ArrayList linkRectangles)
        {
            //Set up rectangles for hyperlinks so only one is created.
            pdfAnnot.GetRect(out  var left, out  var bot, out  var right, out  var top);
            // Corners are turned into origin plus size. For example, left 10, bottom 20, right 110
            // and top 40 give Rectangle(10, 20, 100, 20).
            Rectangle curRect = new Rectangle(left, bot, right - left, top - bot);

            // Rectangle is a value type, so Contains matches equal X, Y, Width and Height rather
            // than the same instance.
            var toBeRemoved = linkRectangles.OfType<Rectangle>().Contains(curRect);

            if (toBeRemoved)
            {
                linksToRemove.Add(pdfAnnot);
                return true;
            }

            linkRectangles.Add(curRect);
            
            return false;
        }

        /// <summary>
        /// Turns a link marked as type None into a placeholder with a none action. curPage is
        /// zero-based, so the warning shows curPage + 1.
        /// </summary>
        private void ApplyNoneLinkDestination(VELTATIA.TRS.Common.PDF.Interface.IDocument pdfDoc, VELTATIA.TRS.Common.PDF.Interface.IAnnotation pdfAnnot, IPageCounter counter, int curPage)
        {
            var msg = "A 'None' type link at page #{0} for node \"{1}\" was found. It will be created as a placeholder.";
            msg = string.Format(msg, curPage + 1, counter.PubNode.Name);
            _logWriter.Write(msg, MessageSeverity.Warning, msg);
            pdfAnnot.Action = pdfDoc.CreateNoneAction();
            pdfAnnot.RemoveHashKey("None");
        }

        /// <summary>
        /// Builds a GoToR action for a link into an external file. The destination rectangle
        /// defaults to the whole paper at 0,0, and each hash value that is present overrides one
        /// part of it.
        /// </summary>
        private void ApplyExternalLinkDestination(VELTATIA.TRS.Common.PDF.Interface.IDocument pdfDoc, VELTATIA.TRS.Common.PDF.Interface.IAnnotation pdfAnnot)
        {
            var destRcX = 0;
            var destRcY = 0;
            var destRcWidth = _paperWidth;
            var destRcHeight = _paperHeight;
            int OpenInWindow = 0;

            if (pdfAnnot.HashKeyExist("DestRectangleY"))
            {
                // Each hash key is removed once it has been read, so the annotation does not keep
                // these helper values after its action is built.
                destRcY = Convert.ToInt32(pdfAnnot.GetHashValue("DestRectangleY"));
                pdfAnnot.RemoveHashKey("DestRectangleY");
            }

            if (pdfAnnot.HashKeyExist("DestRectangleX"))
            {
                destRcX = Convert.ToInt32(pdfAnnot.GetHashValue("DestRectangleX"));
                pdfAnnot.RemoveHashKey("DestRectangleX");
            }

            if (pdfAnnot.HashKeyExist("DestRectangleHeight"))
            {
                destRcHeight = Convert.ToInt32(pdfAnnot.GetHashValue("DestRectangleHeight"));
                pdfAnnot.RemoveHashKey("DestRectangleHeight");
            }

            if (pdfAnnot.HashKeyExist("DestRectangleWidth"))
            {
                destRcWidth = Convert.ToInt32(pdfAnnot.GetHashValue("DestRectangleWidth"));
                pdfAnnot.RemoveHashKey("DestRectangleWidth");
            }

            if (pdfAnnot.HashKeyExist("OpenInWindow"))
            {
                OpenInWindow = Convert.ToInt32(pdfAnnot.GetHashValue("OpenInWindow"));
                pdfAnnot.RemoveHashKey("OpenInWindow");
            }

            // The target page and ExternalLocation come from the annotation's hash, while the fit
            // type and zoom always use the publication defaults here.
            pdfAnnot.Action = pdfDoc.CreateActionByPage("GoToR",
                Convert.ToInt32(pdfAnnot.GetHashValue("Page")),
                _linkFitType,
                destRcX, destRcY,
                destRcWidth, destRcHeight,
                _linkZoom, pdfAnnot.GetHashValue("ExternalLocation"), OpenInWindow);
            pdfAnnot.RemoveHashKey("ExternalLocation");
            pdfAnnot.RemoveHashKey("Page");
        }

        private void ApplyWebLinkDestination(VELTATIA.TRS.Common.PDF.Interface.IDocument pdfDoc, VELTATIA.TRS.Common.PDF.Interface.IAnnotation pdfAnnot)
        {
            // The WebLink value becomes a URI action, and the key is then removed.
            pdfAnnot.Action = pdfDoc.CreateActionByWebUri(pdfAnnot.GetHashValue("WebLink"));
            pdfAnnot.RemoveHashKey("WebLink");
        }

        /// <summary>
        /// Turns an internal publication link, identified by the NodeID hash value, into a GoTo or
        /// GoToR action. It returns true only when the link was added to linksToRemove. The finally
        /// block strips the helper keys on every path, including the early return and exceptions.
        /// </summary>
        private bool CreatePubLinkDestination(VELTATIA.TRS.Common.PDF.Interface.IDocument pdfDoc, VELTATIA.TRS.Common.PDF.Interface.IPage pdfPage, VELTATIA.TRS.Common.PDF.Interface.IAnnotation pdfAnnot, IPageCounter counter, int curPage, ref ArrayList linksToRemove, ref ArrayList previousCRRectangles, ref int superScriptIndex)
        {
            try
            {
                var destNodeId = Convert.ToInt64(pdfAnnot.GetHashValue("NodeID"));

                IPubNode destNode = this.FindNodeByKey(destNodeId);

                var nodeCounter = _counterMap[destNodeId];

                //Remove internal structure links in output pdf
                if (destNode is IOutlineNode && !(destNode as IOutlineNode).HasAttachment && new ConfigRetrievalHelper().GetBooleanConfig("Publish.RemoveStructureLinks"))
                {
                    // Links to outline (structure) nodes that have no attachment are dropped when
                    // the Publish.RemoveStructureLinks config is true. The finally block still
                    // clears their hash keys.
                    linksToRemove.Add(pdfAnnot);
                    return true;
                }

                // A target in the volume being published uses GoTo with no file name. A target in
                // another volume uses GoToR to that volume's sanitized name plus ".pdf".
                bool isLinkInVolume = (_targetVol.ID == destNode.Volume.ID) ? true : false;

                var actionType = isLinkInVolume ? "GoTo" : "GoToR";
                var fileName = isLinkInVolume ? string.Empty : (GetSanitizedVolumeNameForPageCounter(nodeCounter) + ".pdf");

                int OpenInWindow = 0;
                // An OpenInWindow value stored on the annotation is passed to either action
                // builder. It defaults to 0 when absent.
                if (pdfAnnot.HashKeyExist("OpenInWindow"))
                {
                    OpenInWindow = Convert.ToInt32(pdfAnnot.GetHashValue("OpenInWindow"));
                    pdfAnnot.RemoveHashKey("OpenInWindow");
                }

                // A Page key means a page-and-rectangle destination. Without one, the link goes to
                // a named destination taken from destName.
                if (pdfAnnot.HashKeyExist("Page"))
                {
                    var destRcY = 0;
                    var destRcX = 0;
                    // The destination rectangle defaults to the full paper at origin 0,0, with any
                    // stored DestRectangle values overriding each part.
                    var destRcHeight = _paperHeight;
                    var destRcWidth = _paperWidth;

                    if (pdfAnnot.HashKeyExist("DestRectangleY"))
                    {
                        destRcY = Convert.ToInt32(pdfAnnot.GetHashValue("DestRectangleY"));
                        pdfAnnot.RemoveHashKey("DestRectangleY");
                    }

                    if (pdfAnnot.HashKeyExist("DestRectangleX"))
                    {
                        destRcX = Convert.ToInt32(pdfAnnot.GetHashValue("DestRectangleX"));
                        pdfAnnot.RemoveHashKey("DestRectangleX");
                    }

                    if (pdfAnnot.HashKeyExist("DestRectangleHeight"))
                    {
                        destRcHeight = Convert.ToInt32(pdfAnnot.GetHashValue("DestRectangleHeight"));
                        pdfAnnot.RemoveHashKey("DestRectangleHeight");
                    }

                    if (pdfAnnot.HashKeyExist("DestRectangleWidth"))
                    {
                        destRcWidth = Convert.ToInt32(pdfAnnot.GetHashValue("DestRectangleWidth"));
                        pdfAnnot.RemoveHashKey("DestRectangleWidth");
                    }

                    var magnification = _linkFitType;
                    var zoom = _linkZoom;

                    // Magnification is chosen in order. A Magnification stored on the annotation
                    // wins, and Zoom is read only in that case. Otherwise, when the publication
                    // option is "Default", the existing action's values are kept. In every other
                    // case the job's _linkFitType and _linkZoom are used.
                    if (pdfAnnot.HashKeyExist("Magnification"))
                    {
                        magnification = pdfAnnot.GetHashValue("Magnification");
                        pdfAnnot.RemoveHashKey("Magnification");

                        if (pdfAnnot.HashKeyExist("Zoom"))
                        {
                            zoom = Convert.ToInt32(pdfAnnot.GetHashValue("Zoom"));
                            pdfAnnot.RemoveHashKey("Zoom");
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(_pubOptions.PdfLinkMagnification))
                        {
                            var magOption = _pubOptions.PdfLinkMagnification;

                            if (magOption == "Default")
                            {
                                // A null existing action makes the string null, so the default fit
                                // type stays.
                                if (!string.IsNullOrEmpty(pdfAnnot.Action?.Magnification.ToString()))
                                {
                                    magnification = pdfAnnot.Action?.Magnification.ToString();
                                }

                                if (pdfAnnot.Action?.Zoom != null)
                                {
                                    zoom = pdfAnnot.Action.Zoom;
                                }
                            }
                        }
                    }

                    Log.Debug(pdfAnnot.GetHashValue("Page"));

                    pdfAnnot.Action = pdfDoc.CreateActionByPage(actionType,
                        Convert.ToInt32(pdfAnnot.GetHashValue("Page")),
                        magnification,
                        destRcX, destRcY,
                        destRcWidth, destRcHeight,
                        zoom, fileName, OpenInWindow);
                }
                else
                {
                    pdfAnnot.Action =
                        pdfDoc.CreateActionByName(actionType,
                            pdfAnnot.GetHashValue("destName"),
                            fileName, OpenInWindow);


                }

                // A cross reference is stamped only when the link carries its original destination
                // page and the publication has a cross-reference format.
                if (pdfAnnot.HashKeyExist("origDestPage"))
                {
                    int origDestPage = Convert.ToInt32(pdfAnnot.GetHashValue("origDestPage"));

                    if (!string.IsNullOrEmpty(_targetPub.XrefFormatString))
                    {
                        try
                        {
                            //This function handles both string based cross references and ScriptIndex(superscript) based cross references
                            CreateCrossReference(nodeCounter, counter, origDestPage, pdfAnnot, pdfPage, ref superScriptIndex, ref previousCRRectangles);
                        }
                        catch (Exception ex)
                        {
                            // Cross-reference failures are logged as warnings with the page shown
                            // 1-based. The link action already set above is kept.
                            var sb = new StringBuilder()
                                  .Append("Unable to create cross reference on page ")
                                  .Append(curPage + 1)
                                  .Append(" of node \"")
                                  .Append(counter.PubNode.Name)
                                  .Append("\". ");

                            if (ex.Message.IndexOf("CMap", StringComparison.Ordinal) != -1)
                            {
                                sb.Append(
                                    "This is most likely because font mappings are missing from the PDFCom common files folder or the Adobe common files folders.  Please make sure that the PDFCom Resource registry entry is present in the windows registry and that the folder that the entry points to contains all necessary font mappings.  If this doesn't work then please make sure that the Adobe Common folder has all the necessary fond mappings.  The most commonly used folder for Adobe Common fonts is 'C:\\Program Files\\Common Files\\Adobe\\Fonts\\Reqrd\\CMaps'.");
                            }

                            var msg = sb.ToString();
                            _logWriter.Write(msg, ex, MessageSeverity.Warning, msg);
                        }
                    }
                }
            }

            finally
            {
                // NodeID is always removed, even on the early return or an exception. The other
                // keys are removed only if they are still there.
                pdfAnnot.RemoveHashKey("NodeID");

                if (pdfAnnot.HashKeyExist("Page"))
                {
                    pdfAnnot.RemoveHashKey("Page");
                }

                if (pdfAnnot.HashKeyExist("destName"))
                {
                    pdfAnnot.RemoveHashKey("destName");
                }

                if (pdfAnnot.HashKeyExist("origDestPage"))
                {
                    pdfAnnot.RemoveHashKey("origDestPage");
                }
            }

            // Reaching here means the link was kept, although its cross reference may have failed.
            return false;
        }
    }
}
