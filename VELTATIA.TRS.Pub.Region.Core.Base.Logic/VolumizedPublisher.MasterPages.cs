/*
 * Builds tab pages, overlays master pages onto node pages and tab pages, and generates a Word tab
 * document for a volume. CacheMasterPage downloads each master page from the DMS into a local
 * cache folder and stores up to two source layouts as four pages each: the unrotated page, then
 * copies turned 90, 180 and 270 degrees. Pages 0 and 4 of such a file therefore start the first
 * and second layouts. ApplyMasterPage and ApplyTabMasterPage open a cached master file and pick
 * the layout whose portrait or landscape appearance matches the target page. They overlay the
 * rotated copy, then stamp variables and remove form annotations. Tab text comes from the format
 * chosen by RetrieveTabFormatString, and the cache state in _masterPageCacheFolder and
 * _masterPages is shared by CacheMasterPage and ClearMasterPageCache.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.FirstDoc.Services;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

using log4net;
using IDocument = VELTATIA.TRS.Common.PDF.Interface.IDocument;
using File = System.IO.File;
using Path = System.IO.Path;
using Directory = System.IO.Directory;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    public partial class VolumizedPublisher : Publisher, IDisposable
    {
        /// <summary>
        /// Returns a tab processor only when the target publication has a tab with a template, and
        /// null otherwise. A construction failure is written to both the job log and the class
        /// logger and then rethrown, so the caller still receives the exception.
        /// </summary>
        private ITabProcessor CreateTabProcessor()
        {            
            if (_targetPub.Tab != null && _targetPub.Tab.TabTemplate != null)
            {
                try
                {
                    return GetTabProcessor(_job, _targetPub.Tab.TabTemplate.Document, _targetPub.Tab.TabTemplate.Height, _targetPub.Tab.TabTemplate.Width, _logWriter);
                }
                catch (Exception e)
                {
                    _logWriter.Write(e, MessageSeverity.Error, string.Empty);
                    Log.Fatal(e);
                    throw;
                }
            }
            return null;           
        }

        protected void ApplyTabMasterPage(ref IPage newPage, IPageCounter counter, IText pdfText)
        {
            IMasterPage tabMasterPage = _targetPub.Tab.MasterPage;
            // Without a tab master page the tab page is left unchanged, and no file is opened.
            if (tabMasterPage == null) return;
            
            string msg = "Applying Tab Master Page";
            _logWriter.Write(msg, MessageSeverity.Detailed, string.Empty);

            string masterPath = GetMasterPageCacheFile(tabMasterPage);
            // A null path means no cached master file is available. The method returns before any
            // PDF document is created, so there is nothing to release.
            if (masterPath == null)
            {
                return;
            }

            IDocument masterDoc = CreatePdfDocument();
            bool opened;
            // A failed open is only traced at debug level. Execution continues to the page-count
            // check, which decides whether the overlay happens.
            masterDoc.Open(masterPath, out opened);
            if (!opened) Log.Debug(Environment.StackTrace);
            // The code below needs at least indexes 0 through 3, which is one layout and its three
            // rotations in the layout CacheMasterPage writes. With fewer pages only a warning is
            // logged and no overlay is done.
            if (masterDoc.PageCount < 4)
            {
                msg =
                    "Master Page \"{0}\" seems corrupted.  Please make sure your masterpage is properly formatted.";
                msg = string.Format(msg, tabMasterPage.Name);
                _logWriter.Write(msg, MessageSeverity.Warning, msg);
            }
            else
            {
                // GetNextCountedCounter returns its own argument when no later page-counting node
                // exists in the same volume. Equality here therefore marks the tab as the last
                // counted item of its volume, but the overlay still goes ahead after the warning.
                IPageCounter nextCounter = GetNextCountedCounter(counter);
                if (nextCounter == counter)
                {
                    msg = string.Format("There is an orphaned tab at the end of volume {0}.",
                                        counter.PubNode.Volume.Name);
                    _logWriter.Write(msg, MessageSeverity.Warning, msg);
                }

                // Only the crop box and orientation of page 0 are needed at this point, so the
                // page is released at once. The rotated variant is fetched again further down.
                IPage masterPage1 = masterDoc.GetPage(0);
                masterPage1.GetCropBox(out var masterX0, out var masterY0, out var masterX1, out var masterY1);
                int masterPageOrient1 = masterPage1.Orientation;
                // A page counts as shown in landscape when its y0 crop value is at least its x1
                // value. IsPageShownInPortrait then combines that result with the stored
                // orientation.
                bool shownLandscape1 = masterY0 >= masterX1;
                bool shownPortrait1 = IsPageShownInPortrait(shownLandscape1, masterPageOrient1);
                ReleasePdfPage(ref masterPage1);

                // The same landscape and portrait test is applied to the tab page, so the two
                // results can be compared with the master layout.
                newPage.GetCropBox(out var vtx0, out var vty0, out var vtx1, out var vty1);
                int orient90 = newPage.Orientation;
                bool shownLandscape90 = vty0 >= vtx1;
                bool shownPortrait90 = IsPageShownInPortrait(shownLandscape90, orient90);

                bool changeMasterPage = false;
                int annotAngle;
                // With eight or more pages, a second layout starts at index 4. It replaces the
                // first only when the first layout's portrait state differs from the tab page and
                // the second one's matches. For example, a portrait first layout, a landscape
                // second layout and a landscape tab page select the second layout and set
                // changeMasterPage.
                if (masterDoc.PageCount >= 8)
                {
                    masterPage1 = masterDoc.GetPage(4);
                    masterPage1.GetCropBox(out masterX0, out masterY0, out masterX1, out masterY1);
                    int masterPageOrient2 = masterPage1.Orientation;
                    bool shownLandscape2 = masterY0 >= masterX1;
                    bool shownPortrait2 = IsPageShownInPortrait(shownLandscape2, masterPageOrient2);

                    if (shownPortrait1 != shownPortrait90 && shownPortrait2 == shownPortrait90)
                    {
                        masterPageOrient1 = masterPageOrient2;
                        shownLandscape1 = shownLandscape2;
                        shownPortrait1 = shownPortrait2;

                        changeMasterPage = true;
                    }
                    ReleasePdfPage(ref masterPage1);
                }
                try
                {
                    // The helper returns the master variant turned to suit the tab page, along
                    // with the angle used later for stamped annotations. The finally block
                    // releases that page even if Overlay throws.
                    masterPage1 = GetRotatedMasterPageAndAnnotAngle(masterDoc, changeMasterPage, shownLandscape1,
                                                                    shownLandscape90, masterPageOrient1,
                                                                    orient90, out annotAngle, out _);

                    //overlay text slip
                    newPage.Overlay(masterPage1, true);
                }
                finally
                {
                    ReleasePdfPage(ref masterPage1);
                }
                //stamp text variables last so as not to be overlayed.  
                StampVariables(newPage, pdfText, counter, 1, shownLandscape90, shownPortrait1, annotAngle, null);
                // The tab is stamped as page 1 of the counter. After stamping, every text form
                // annotation is removed from the tab page, not only those taken from the master.
                RemoveAllTextFormAnnotations(newPage);
            }
            // The master document is closed here on both the corrupted branch and the applied
            // branch.
            CloseAndReleasePdfDocument(ref masterDoc);
        }

        /// <summary>
        /// Stamps the text for a particular tab.
        /// </summary>
        /// <param name="newPage"></param>
        /// <param name="tabProc"></param>
        /// <param name="node"></param>         
        /// <param name="pageHeight"></param>
        /// <param name="pdfText">PdfText object for text annotations</param>
        /// <param name="counter"></param>

        private void StampTabText(ref IPage newPage, ITabProcessor tabProc, IPubNode node, IText pdfText, int pageHeight, IPageCounter counter)
        {
            // The format is evaluated against this counter and its PDF page number. The result is
            // put into pdfText so the multi-line helper can measure it with the tab font set just
            // below.
            string rawTxt = RetrieveTabFormatString();
            pdfText.Text = PubVariableEvaluator.EvaluateVariables(rawTxt, counter, counter.PdfPageNum, _job, _targetPub, _logWriter);
            pdfText.FontFamily = tabProc.FontName;
            // The font size is stored scaled by 10000, the same fixed-point scale this file uses
            // for page sizes. For example, 12 pt becomes 120000.
            pdfText.FontSize = Convert.ToInt32(tabProc.FontSize * 10000);
            pdfText.Alignment = tabProc.Alignment;

            // Text is split against the width of the tab shape. A count above one only logs a
            // warning, and every line is still stamped.
            IList lines = GetMultiLineHelper().GetMultilineLabel(pdfText, tabProc.ShapeRect.Width);
          
            if (lines.Count > 1)
            {
                string warnMessage = string.Format(
                    "Tab text will be wrapped to {0} lines because of the text length exceeding tab shape's width and/or line breaks. Multiple lines of tab texts may not fit within the printable ClientRegion of a tab. [Tab Node Number: {1}, Tab Title: {2}]",
                    lines.Count, node.NodeNumber.Trim(), node.Name);
                _logWriter.Write(warnMessage, MessageSeverity.Warning, warnMessage);
            }
            
            int width = 0;
            // The template width is scaled by 10000 and 72, and 360000 (5000 × 72) is added before
            // ShapeRect.Y is subtracted. For an inch template 8.5 wide this gives 6,480,000, the
            // same page width CreateNewTabPage computes. For a cm template the width here is not
            // divided by 2.54.
            int x = Convert.ToInt32(node.Publication.Tab.TabTemplate.Width * 10000) * 72 + 360000 - tabProc.ShapeRect.Y;
            int additionalShift = 0;

            // The index i runs from the last line down while additionalShift counts 0, 1, 2 and so
            // on. Face-out tabs take lines[i], so the last line is stamped first; other tabs take
            // lines[additionalShift], so the first line is stamped first. The face-out flag here
            // is read from node.Publication, while the angle choice below reads _targetPub.
            for (int i = lines.Count - 1; i >= 0; i--)
            {
                pdfText.Text = (node.Publication.Tab.IsFaceOut ? lines[i] : lines[additionalShift]) as string;
                // Together with the added Height × additionalShift in the stamp call, each further
                // line moves the x position by twice the text height. With a height of 100, the
                // second line lands at x + 100 − 300 = x − 200 and the third at x − 400.
                int additionalYShift = pdfText.Height * (additionalShift * 3);
                //set the end of text position depending on the alignment, 
                //relative to tab's shape width (right alignment - left end, center alignment - center, left alignment - right end)
                switch (tabProc.Alignment)
                {
                    // Alignment 0 uses the full shape width, 1 the midpoint (shape width + text
                    // width) / 2, and 2 the text width. Any other value keeps the previous width,
                    // which is 0 on the first line. With a shape width of 500000 and a text width
                    // of 200000, these give 500000, 350000 and 200000.
                    case 0:
                        width = tabProc.ShapeRect.Width;
                        break;
                    case 1:
                        width = (tabProc.ShapeRect.Width + pdfText.Width) / 2;
                        break;
                    case 2:
                        width = pdfText.Width;
                        break;
                }
                // Face-out text is stamped at 90 degrees and its second coordinate also subtracts
                // the text width, while other tabs use −90 degrees without that subtraction. With
                // alignment 0, face-out gives pageHeight − Left − textWidth and the other case
                // gives pageHeight − Left. The angle is reset to 0 after each stamp.
                if (_targetPub.Tab.IsFaceOut)
                {
                    pdfText.Angle = 90;
                    newPage.StampText(x + pdfText.Height * additionalShift - additionalYShift, pageHeight - tabProc.ShapeRect.Left - tabProc.ShapeRect.Width + width - pdfText.Width, 0, 0, pdfText);
                    pdfText.Angle = 0;
                }
                else
                {
                    pdfText.Angle = -90;
                    newPage.StampText(x + pdfText.Height * additionalShift - additionalYShift, pageHeight - tabProc.ShapeRect.Left - tabProc.ShapeRect.Width + width, 0, 0, pdfText);
                    pdfText.Angle = 0;
                }
                newPage.Renew();
                additionalShift++;
            }            
        }

        /// <summary>
        /// Creates a new tab page.
        /// </summary>
        /// <param name="tabTemp"></param>
        /// <param name="pageWidth"></param>
        /// <param name="pageHeight"></param>
        /// <returns></returns>
        protected IPage CreateNewTabPage(ITabTemplate tabTemp, out int pageWidth, out int pageHeight)
        {
            // convert to 'inches' then multiply by 72 (72pts = 1 inch) for the actual publication size.
            if (string.Compare(tabTemp.Unit, "cm", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Centimetre sizes are first divided by 2.54, and the width alone gets 5000 added
                // in the ×10000 scale. For example, 21.59 cm gives 8.5, then 85000 + 5000 = 90000,
                // then × 72 = 6,480,000. A height of 27.94 cm gives 110000 × 72 = 7,920,000.
                pageWidth = (Convert.ToInt32(tabTemp.Width / 2.54 * 10000 + 5000)) * 72;
                pageHeight = (Convert.ToInt32(tabTemp.Height / 2.54 * 10000)) * 72;
            }
            else
            {
                // An inch template of 8.5 × 11 yields 6,480,000 by 7,920,000. The new page is
                // appended after the last page of _pdfDoc.
                pageWidth = (Convert.ToInt32(tabTemp.Width * 10000 + 5000)) * 72;
                pageHeight = (Convert.ToInt32(tabTemp.Height * 10000)) * 72;
            }
            //create a new tab page with the publication's option or 
            //the template's width and height depending upon the 'scale/shrink'
            return _pdfDoc.CreateNewPage(pageWidth, pageHeight, _pdfDoc.PageCount);
        }

        /// <summary>
        /// Gets the next non-zero page number to be counted.
        /// </summary>
        /// <param name="counter"></param>
        /// <returns></returns>
        protected IPageCounter GetNextCountedCounter(IPageCounter counter)
        {            
            // The loop walks forward through NextNode and stops at the end of the chain or at the
            // first node in another volume. Back covers count when CountAsPage is set, page nodes
            // always count, and articles count when they have a document. Front covers count when
            // the publication's cover page counts, and table pages count when CountTablePage is
            // set. All other node types, tabs included, are skipped.
            for (IPubNode node = counter.PubNode.NextNode; node != null && counter.PubNode.Volume == node.Volume; node = node.NextNode)
            {
                switch (node.NodeType)
                {
                    case NodeType.BackCoverNode:
                        if ((node as INodeCoverPageNode).CountAsPage)
                            return _counterMap[node.ID];
                        break;
                    case NodeType.PageNode:
                        // _counterMap is indexed by node ID, so each node that counts is expected
                        // to have an entry there.
                        return _counterMap[node.ID];
                    case NodeType.ArticleNode:
                        if ((node as IOutlineNode).Document != null)
                            return _counterMap[node.ID];
                        break;
                    case NodeType.FrontCoverNode:
                        if (node.Publication.CoverPage.CountAsPage)
                            return _counterMap[node.ID];
                        break;
                    case NodeType.TablePageNode:
                        if (node.Publication.PubOptions.CountTablePage)
                            return _counterMap[node.ID];
                        break;                   
                }
            }
            // Handing back the same counter signals that nothing counted follows in the volume.
            // ApplyTabMasterPage relies on this identity to report an orphaned tab.
            return counter;
        }

        /// <summary>
        /// Generates the word tab document for the target volume and checks it into the output location.
        /// </summary>
        private bool ProcessWordTabs(ITabProcessor tabProc)
        {
            string logMsg = "Processing word tabs";

            Log.Info("Publisher: " + logMsg);
            _tLog.WriteTaskLog(ErrorType.Info, logMsg, string.Empty);

            try
            {
                using (LogTimerFactory.DMSTimer(Log, "ProcessWordTabs"))
                {
                    using (IDmsMetaRepository repo = GetServiceHelper().GetDmsMetaRepository())
                    {
                        bool successProcess;

                        // When the template defines no tab positions, nothing is generated and
                        // false is returned.
                        if (tabProc.PositionCount > 0)
                        {
                            IPublishAgentUtilities pau = GetPublishAgentUtilities();
                            // The tab processor writes the generated Word tab file to this
                            // temporary path, whose extension is .pdf. The file is later checked
                            // in under the doc content type.
                            string pdfPath = pau.GetPublisherTempFilePath(".pdf", null);
                            string strTabFormat = RetrieveTabFormatString();
                            int tabCnt = 0;
                            // Each tab node of the target volume gets its text from the same
                            // format used for stamped tabs and a position index that wraps at
                            // PositionCount. With PositionCount 5, the sixth tab in the list gets
                            // position 0 again. Non-tab nodes and nodes of other volumes are
                            // skipped.
                            for (int i = 0; i < _volumeNodeList.Count; i++)
                            {
                                IPageCounter counter = _counterMap[(long)_volumeNodeList[i]];
                                if (counter.PubNode.NodeType == NodeType.TabNode && _targetVol != null && counter.PubNode.Volume.ID == _targetVol.ID)
                                {
                                    string text = PubVariableEvaluator.EvaluateVariables(strTabFormat, counter, counter.PdfPageNum, _job, _targetPub, _logWriter);
                                    if (tabCnt == tabProc.PositionCount)
                                    {
                                        //reset the tabCnt on each volume.
                                        tabCnt = 0;
                                    }
                                    tabProc.UpdateTabInfo(text, tabCnt);
                                    tabCnt++;
                                }
                            }
                            // This check runs after the loop, which registers no tabs at all when
                            // _targetVol is null.
                            if ( _targetVol == null)
                            {
                                Log.Warn("Target volume was not found, Word Tab will not be generated");
                                _tLog.WriteTaskLog(ErrorType.Warning, "Target volume was not found, Word Tab will not be generated", string.Empty);
                                return false;
                            }

                            if (_targetPub.OutPutLocation != null && _targetPub.Name != null)
                            {
                                //generate word tabs file
                                if (!tabProc.GenerateWordTab(pdfPath))
                                {
                                    Log.Warn("Word tab generation has failed");
                                    _tLog.WriteTaskLog(ErrorType.Warning, "Word tab generation has failed", string.Empty);
                                    return false;
                                }
                                var folder = OutputFolder;

                                var volNameSaving = GetSanitizedVolNameForSaving(folder);

                                var subFolders = GetOutputFolderStructure(folder, _targetVol);
                                // Each entry from GetOutputFolderStructure becomes a child of the
                                // previous folder, so the result is the deepest level. An empty
                                // structure leaves OutputFolder unchanged.
                                folder = subFolders.Cast<object>().Aggregate(folder, (current, folderInfo) => repo.FolderCreateFolderWithNativeType(current, folderInfo.ToString(), null));

                                // The first content type mapped to the doc extension for the
                                // folder's volume is used both for the lookup and for the
                                // check-in.
                                var contentType = repo.VolumeDosExt2ContentType(folder.Volume, "doc")[0];

                                var version = _version;
                                // The document is named after the volume, for example
                                // "Vol1-tab.doc" for a volume named Vol1.
                                var filterName = _targetVol.Name + "-tab.doc";
                                DmsFile file = repo.FolderGetDmsFileFromPath(folder, filterName, contentType);
                                // A missing file, or one with a different content type, is created
                                // fresh at version "1.0". In that case the check-in uses
                                // NewVersion unless the configured mode is OverrideAndNewVersion.
                                if ((file == null) || //note: this shoudl not occur unless path is wrong.
                                    file.ContentType != contentType)
                                {
                                    file = repo.FolderCreateFile(folder, filterName, contentType, string.Empty, "1.0");
                                    if (version != NextVersion.OverrideAndNewVersion)
                                    {
                                        version = NextVersion.NewVersion;
                                    } 
                                }
                                if (file != null)
                                {
                                    // The current or latest version is checked out and then
                                    // checked in again from the temporary file.
                                    DmsFile latest = GetPubDmsHelper().GetCurrentOrLatest(file);
                                    repo.FileCheckOut(latest);
                                    repo.FileCheckInWithPath(latest, pdfPath, contentType, version);
                                }
                                else
                                {
                                    // A null file only produces a warning, and the method still
                                    // goes on to return true.
                                    string error =
                                        "Failed to retrieve tab document output location object. User mapping might not be specified.";
                                    Log.Warn("Warning (" + error + "). Word Tab Generation failed.");
                                    _tLog.WriteTaskLog(ErrorType.Warning, error, string.Empty);
                                }
                            }
                            else
                            {
                                Log.Warn("Target publication has missing data, Word Tab will not be generated.");
                                _tLog.WriteTaskLog(ErrorType.Warning, "Target publication has missing data, Word Tab will not be generated", string.Empty);
                                return false;
                            }

                            // The temporary file is deleted only on this path. A failed delete is
                            // logged at debug level and otherwise ignored.
                            if (pdfPath != string.Empty && File.Exists(pdfPath))
                            {
                                try
                                {
                                    File.Delete(pdfPath);
                                }
                                catch (Exception e)
                                {
                                    Log.Debug(string.Format("Publisher: Failed to delete temporary file \"{0}\" Exception={1}", pdfPath, e.GetType()));
                                }
                            }
                        }
                        else
                        {
                            Log.Warn("No tabs were found in the template, Word Tab will not be generated");
                            _tLog.WriteTaskLog(ErrorType.Warning, "No tabs were found in the template, Word Tab will not be generated", string.Empty);
                            return false;
                        }
                        successProcess = true;
                        return successProcess;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged when error logging is enabled and always rethrown to the
                // caller.
                if (Log.IsErrorEnabled) Log.Error("ProcessWordTabs threw exception: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the user-specified tab format or the implicit tab format.
        /// </summary>        
        /// <returns>Returns the user-specified tab format or the implicit tab format.</returns>
        public string RetrieveTabFormatString()
        {
            string tabRawText = string.Empty;
            // A non-blank user format takes precedence. It is swapped for the number-and-title
            // format only when it equals the node-title format and the tab uses node numbers.
            if (_targetPub.PubOptions != null && _targetPub.PubOptions.TabFormat.Trim() != string.Empty)
            {
                // Check if the user has selected NodeTitle variable for 'TabFormatVar' but the tab template is not configured for 'Use Node Number'
                // We should use NodeNumberTitle variable for this case

                if (_targetPub.PubOptions.TabFormat == GetPublishHelperService().FormatNodeTitle && _targetPub.Tab !=null && _targetPub.Tab.UseNodeNumber)
                {
                    tabRawText = GetPublishHelperService().FormatNodeNumberNodeTitle;
                }
                else
                {
                    tabRawText = _targetPub.PubOptions.TabFormat;
                }
            }
            else
            {
                // With no user format, UseNodeNumber selects the number-and-title format.
                // Otherwise, including when Tab is null, the title-only format is used.
                if (_targetPub.Tab != null && _targetPub.Tab.UseNodeNumber)
                {
                    tabRawText = GetPublishHelperService().FormatNodeNumberNodeTitle;
                }
                else
                {
                    tabRawText = GetPublishHelperService().FormatNodeTitle;
                }
            }
            return tabRawText;
        }

        /// <summary>
        /// Applies Master Page to the Node
        /// </summary>
        /// <param name="node"></param>
        /// <param name="nodeDoc"></param>
        /// <param name="counter"></param>
        /// <param name="startPage"></param>
        /// <param name="endPage"></param>
        /// <returns></returns>
        protected bool ApplyMasterPage(ref IPubNode node, ref IDocument nodeDoc, IPageCounter counter,
            int startPage, int endPage)
        {
            string msg = string.Empty;
            // GetMasterPage decides which master page belongs to this node. A null result skips
            // all PDF work and returns false.
            IMasterPage pubNodeMasterPage = GetMasterPage(node);
            bool masterPageApplied = false;
            if (pubNodeMasterPage != null)
            {
                msg = "Applying Master Page";
                _logWriter.Write(msg, MessageSeverity.Detailed, string.Empty);
                string masterPath = GetMasterPageCacheFile(pubNodeMasterPage);
                // A null cache path returns false without any warning being logged here.
                if (masterPath != null)
                {
                    IDocument masterDoc = CreatePdfDocument();
                    bool opened;
                    masterDoc.Open(masterPath, out opened);
                    if (!opened) Log.Debug(Environment.StackTrace);
                    if (masterDoc.PageCount < 4)
                    {
                        msg =
                            "Master Page \"{0}\" seems corrupted.  Please make sure your masterpage is properly formatted.";
                        msg = string.Format(msg, pubNodeMasterPage.Name);
                        _logWriter.Write(msg, MessageSeverity.Warning, msg);
                    }
                    else
                    {
                        IPage masterPage1 = masterDoc.GetPage(0);
                        masterPage1.GetCropBox(out var masterX0, out var masterY0, out var masterX1, out var masterY1);
                        int masterPageOrient1 = masterPage1.Orientation;
                        bool shownLandscape1 = masterY0 >= masterX1;
                        bool shownPortrait1 = IsPageShownInPortrait(shownLandscape1, masterPageOrient1);

                        bool scaleIt = false;
                        // Pages are scaled for ScaledToPage, or for ScaledBy100Percent when the
                        // publisher-wide _scaleDown flag is set.
                        if ((node.IsScaleDown == ScalingType.ScaledToPage) ||
                            (node.IsScaleDown == ScalingType.ScaledBy100Percent && _scaleDown))
                        {
                            scaleIt = true;
                        }
                        // A factor of 100 with zero shift is only a default. These values are used
                        // only when scaleIt is true.
                        double scaleFactor = 100.0f;
                        int shiftX = 0;
                        int shiftY = 0;
                        if (scaleIt)
                        {
                            scaleFactor = GetScaleFactorByMasterPage(masterPage1, out shiftX, out shiftY);
                        }

                        // Fonts from both layouts go into one list. They are added to nodeDoc once
                        // before the page loop and released after it only if any were added.
                        ArrayList fontsToAddToPage = new ArrayList();
                        GetMasterPageFontsForCache(masterPage1, ref fontsToAddToPage);
                        ReleasePdfPage(ref masterPage1);

                        bool changeMasterPage = false;
                        int orient2 = 0;
                        bool shownLandscape2 = true;
                        bool shownPortrait2 = true;
                        double scaleFactor2 = 100.0f;
                        int shiftX2 = 0;
                        int shiftY2 = 0;
                        // Unlike ApplyTabMasterPage, eight or more pages turn on layout switching
                        // outright. The choice is then made separately for each page in the loop
                        // below.
                        if (masterDoc.PageCount >= 8)
                        {
                            changeMasterPage = true;
                            masterPage1 = masterDoc.GetPage(4);
                            masterPage1.GetCropBox(out masterX0, out masterY0, out masterX1, out masterY1);
                            orient2 = masterPage1.Orientation;
                            shownLandscape2 = masterY0 >= masterX1;
                            shownPortrait2 = IsPageShownInPortrait(shownLandscape2, orient2);
                            if (scaleIt)
                            {
                                scaleFactor2 = GetScaleFactorByMasterPage(masterPage1, out shiftX2, out shiftY2);
                            }
                            GetMasterPageFontsForCache(masterPage1, ref fontsToAddToPage);
                            ReleasePdfPage(ref masterPage1);
                        }

                        // The temporary path is created on first need and reused by later calls
                        // through the field.
                        if (_tempPath == string.Empty)
                        {
                            _tempPath = GetTempFileNameForPubAgent();
                        }
                        foreach (string f in fontsToAddToPage)
                        {
                            AddFontToPDFDoc(ref nodeDoc, f, "node " + node.Name);
                        }

                        // Form annotations are cached by the k value the rotation helper returns.
                        // Each distinct k therefore has its annotations read only once per call
                        // rather than once per page.
                        Hashtable annotAngleMap = new Hashtable();
                        IList annotations = null;
                        IText pdfText = null;
                        // Page numbers are 1-based and inclusive, so GetPage uses pgNum − 1. For
                        // example, startPage 3 and endPage 5 process indexes 2, 3 and 4.
                        for (int pgNum = startPage; pgNum <= endPage; pgNum++)
                        {
                            // A new text object is created for each page and released in the
                            // finally block together with the page.
                            pdfText = nodeDoc.CreateNewText();
                            msg = string.Format("Overlaying Master Page onto node: {0}, page: {1} of {2}",
                                        node.Name, pgNum, nodeDoc.PageCount);
                            _logWriter.Write(msg, MessageSeverity.Informational, string.Empty);

                            IPage docPage = nodeDoc.GetPage(pgNum - 1);
                            try
                            {
                                docPage.GetCropBox(out var x0, out var y0, out var x1, out var y1);
                                int docPageOrient = docPage.Orientation;
                                bool shownLandscape3 = y0 >= x1;
                                bool shownPortrait3 = IsPageShownInPortrait(shownLandscape3, docPageOrient);

                                int thisOrient;
                                bool thisShownLandscape;
                                bool thisShownPortrait;
                                double thisScaleFactor;
                                int thisShiftX;
                                int thisShiftY;

                                bool changeAtThisPage = false;
                                // This is the same rule as for tabs, but it is evaluated per page,
                                // so portrait and landscape pages in one document can receive
                                // different layouts. A landscape page with a portrait first layout
                                // and a landscape second layout gets the second one.
                                if (changeMasterPage && shownPortrait1 != shownPortrait3 &&
                                    shownPortrait2 == shownPortrait3)
                                {
                                    thisOrient = orient2;
                                    thisShownLandscape = shownLandscape2;
                                    thisShownPortrait = shownPortrait2;
                                    thisScaleFactor = scaleFactor2;
                                    thisShiftX = shiftX2;
                                    thisShiftY = shiftY2;
                                    changeAtThisPage = true;
                                }
                                else
                                {
                                    thisOrient = masterPageOrient1;
                                    thisShownLandscape = shownLandscape1;
                                    thisShownPortrait = shownPortrait1;
                                    thisScaleFactor = scaleFactor;
                                    thisShiftX = shiftX;
                                    thisShiftY = shiftY;
                                }

                                // The page is scaled and shifted with the chosen layout's values
                                // before the master is laid over it.
                                if (scaleIt)
                                {
                                    docPage.Scale(thisScaleFactor);
                                    docPage.Shift(thisShiftX, thisShiftY);
                                }
                                int annotAngle;
                                try
                                {
                                    int k;
                                    masterPage1 = GetRotatedMasterPageAndAnnotAngle(masterDoc, changeAtThisPage,
                                                thisShownLandscape, shownLandscape3, thisOrient,
                                                docPageOrient, out annotAngle, out k);

                                    // The first time a k value appears, its annotations are read
                                    // and stored. Later pages reuse that list both for stamping
                                    // and for removal.
                                    if (!annotAngleMap.ContainsKey(k))
                                    {
                                        annotations = GetAllFormAnnotations(masterPage1);
                                        annotAngleMap.Add(k, annotations);
                                    }
                                    else
                                        annotations = annotAngleMap[k] as IList;

                                    //overlay text slip
                                    docPage.Overlay(masterPage1, true);
                                }
                                finally
                                {
                                    ReleasePdfPage(ref masterPage1);
                                }
                                //stamp text variables last so as not to be overlayed.  
                                StampVariables(docPage, pdfText, counter, pgNum, shownLandscape3, thisShownPortrait,
                                               annotAngle, annotations);

                                // Only the annotations in the cached list are removed here,
                                // whereas the tab path removes every text form annotation.
                                RemoveSpecificTextFormAnnotations(docPage, annotations);
                            }
                            finally
                            {
                                ReleasePdfText(ref pdfText);
                                ReleasePdfPage(ref docPage);
                            }
                        }
                        if (fontsToAddToPage.Count > 0)
                        {
                            nodeDoc.ReleaseFontsForStamp();
                        }
                    }
                    // This runs after both the corrupted branch and the overlay branch.
                    // masterPageApplied becomes true whenever a cache path was found, including
                    // when the page-count check produced only a warning.
                    ReleaseDocumentMemoryHandles(ref nodeDoc, _tempPath);
                    CloseAndReleasePdfDocument(ref masterDoc);
                    masterPageApplied = true;
                }
            }
            else
            {
                // A missing master page is logged at detailed level, and the method returns false.
                msg = string.Format("MasterPage information for node {0} in volume {1} is not found.", node.Name, node.Volume.Name);
                _logWriter.Write(msg, MessageSeverity.Detailed, string.Empty);
            }
            return masterPageApplied;
        }

        /// <summary>
        /// Caches the master page int the master page cache.
        /// </summary>
        /// <param name="masterPage"></param>
        /// <returns>true if the cache succeeds.</returns>
        protected bool CacheMasterPage(IMasterPage masterPage)
        {
            try
            {
                // If the folder is unset or was deleted, the stored paths no longer point to
                // files. The map is therefore cleared before the folder is recreated.
                if (_masterPageCacheFolder == null || !Directory.Exists(_masterPageCacheFolder))
                {
                    _masterPages.Clear();

                    _masterPageCacheFolder = Path.GetTempPath() + @"SamplePublishAgent\";
                    try
                    {
                        Directory.CreateDirectory(_masterPageCacheFolder);
                    }
                    catch (Exception logme)
                    {
                        Log.Debug("Ignorable exception on creating the master page cache folder.", logme);
                    }
                    // If the subfolder could not be created, the system temp folder itself holds
                    // the cache files.
                    if (!Directory.Exists(_masterPageCacheFolder))
                        _masterPageCacheFolder = Path.GetTempPath();
                }

                string key = masterPage.Name;
                // Entries are keyed by master page name, so a later master page with the same name
                // reuses the first one's file.
                if (_masterPages.Contains(key))
                {
                    return true;
                }

                // get the master page file from the DMS
                DmsFile masterTemplate = GetPubDmsHelper().GetUserMappingDmsFile(_job, masterPage.Document);

                // A missing user mapping or a failed DMS lookup returns false after a warning.
                if (masterTemplate == null)
                {
                    string msg = string.Format("MasterPage \"{0}\" could not be retrieved. Check your user mappings.", key);
                    _logWriter.Write(msg, MessageSeverity.Warning, msg);
                    return false;
                }
                // The content type must contain "pdf", compared case-insensitively. Any other
                // rendition is rejected.
                if (masterTemplate.ContentType.ToLower().IndexOf("pdf") == -1)
                {
                    string msg = string.Format("MasterPage \"{0}\" does not have a pdf rendition. Check your MasterPage settings.", key);
                    _logWriter.Write(msg, MessageSeverity.Warning, msg);
                    return false;
                }
                IPublishAgentUtilities pau = GetPublishAgentUtilities();
                // The PDF rendition is downloaded into the cache folder under a temporary file
                // name.
                string masterPath = pau.GetPublisherTempFilePath(".pdf", _masterPageCacheFolder);
                using (LogTimerFactory.DMSTimer(Log, "methodname"))
                {
                    using (IDmsMetaRepository repo = GetServiceHelper().GetDmsMetaRepository())
                    {
                        repo.FileGetFileWithContentType(masterTemplate, repo.VolumeDosExt2ContentType(masterTemplate.Volume, "pdf")[0], masterPath, null);
                    }
                }

                // A download that produced no file is reported with the same user-mapping warning
                // and returns false.
                if (!File.Exists(masterPath))
                {
                    string msg = string.Format(
                        "MasterPage \"{0}\" could not be retrieved. Check your user mappings.",
                        key);
                    _logWriter.Write(msg, MessageSeverity.Warning, msg);
                    return false;
                }

                // copy the pdf file to 3 pages, one page for each rotation of portrait master page
                IDocument pdf = CreatePdfDocument();
                bool opened;
                pdf.Open(masterPath, out opened);
                if (!opened) Log.Debug(Environment.StackTrace);
                try
                {
                    // At most two source pages are used, and only one when PortraitOnLandscape is
                    // set.
                    int numPages = pdf.PageCount;
                    if (numPages > 2)
                    {
                        numPages = 2;
                    }
                    if (_pubOptions.PortraitOnLandscape)
                    {
                        numPages = 1;
                    }
                    for (int i = 0; i < numPages; i++)
                    {
                        // The source page is read from index i × 4 because inserting three copies
                        // after page 0 pushes the original page 1 to index 4. For example, [A, B]
                        // becomes [A, A90, A180, A270, B].
                        IPage pdfPage = pdf.GetPage(i * 4);
                        try
                        {
                            // Scaling happens before the crop box is read, so the rotated copies
                            // are sized from the scaled page.
                            ScaleToPublicationPageSize(pdfPage);

                            pdfPage.GetCropBox(out var x0, out var y0, out var x1, out var y1);
                            int orient1 = pdfPage.Orientation;
                            // The values j = 1, 2 and 3 give rotations of 90, 180 and 270 degrees.
                            // Each copy is inserted at i × 4 + j, directly after its source page
                            // and the copies before it.
                            for (int j = 1; j <= 3; j++)
                            {
                                int rotate = j * 90;
                                int width, height, shiftX, shiftY;
                                switch (rotate)
                                {
                                    case 90:
                                        // For 90 and 270 degrees the new page takes y0 as its
                                        // width and x1 as its height, while 180 keeps x1 by y0.
                                        // Each case has its own shift to bring the turned content
                                        // back onto the page.
                                        width = y0;
                                        height = x1;
                                        shiftX = 0;
                                        shiftY = x1;
                                        break;
                                    case 180:
                                        width = x1;
                                        height = y0;
                                        shiftX = x1;
                                        shiftY = y0;
                                        break;
                                    case 270:
                                        width = y0;
                                        height = x1;
                                        shiftX = y0;
                                        shiftY = 0;
                                        break;
                                    default:
                                        width = x1;
                                        height = y0;
                                        shiftX = 0;
                                        shiftY = 0;
                                        break;
                                }
                                IPage newPage = pdf.CreateNewPage(width, height, ((i * 4) + j));
                                try
                                {
                                    // Each copy is overlaid, rotated and then shifted in that
                                    // order. The source's Orientation is copied, so all four pages
                                    // of a layout report the same value.
                                    newPage.Overlay(pdfPage, false);
                                    newPage.Rotate(rotate);
                                    newPage.Shift(shiftX, shiftY);
                                    newPage.Orientation = orient1;
                                }
                                finally
                                {
                                    ReleasePdfPage(ref newPage);
                                }
                            }
                        }
                        finally
                        {
                            ReleasePdfPage(ref pdfPage);
                        }
                    }
                    int numP = pdf.PageCount;
                    // Pages past numPages × 4 are deleted from the end backward, so the remaining
                    // indexes stay valid. A three-page source with numPages 2 has 9 pages after
                    // copying, and index 8 is deleted. With PortraitOnLandscape, the second source
                    // page at index 4 is removed too.
                    if (numP > (numPages * 4))
                    {
                        for (int j = numP - 1; j >= (numPages * 4); j--)
                        {
                            pdf.DeletePage(j);
                        }
                    }
                    // The file is saved in place, and its path is registered only after the save
                    // succeeds. A failure therefore leaves no entry, and a later call will try
                    // again.
                    pdf.Save();
                    _masterPages.Add(key, masterPath);
                }
                finally
                {
                    CloseAndReleasePdfDocument(ref pdf);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with its stack trace at informational and debug levels,
                // and the method returns false.
                string logMsg = string.Format("{0}\n\n{1}", ex.Message, ex.StackTrace);
                _logWriter.Write(logMsg, MessageSeverity.Informational, string.Empty);
                Log.Debug(logMsg + " RetrievingMasterFile");
                return false;
            }
            return true;
        }

        /// <summary>
        /// removes the master page cache and deletes everything in that cached directory.
        /// </summary>
        protected void ClearMasterPageCache()
        {
            // The cache folder is deleted recursively, and a failed delete is ignored.
            if (Directory.Exists(_masterPageCacheFolder))
            {
                try
                {
                    Directory.Delete(_masterPageCacheFolder, true);
                }
                catch (Exception logme)
                {
                    Log.Debug("Ignorable exception on deleting the master page cache folder.", logme);
                }
            }
            // Resetting the folder and the map makes the next CacheMasterPage call recreate the
            // folder and download every master page again.
            _masterPageCacheFolder = null;
            _masterPages.Clear();
        }
    }
}
