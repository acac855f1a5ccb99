/*
 * Fills the text form fields of master pages with evaluated variable text and drives the later
 * stages of building a publication volume PDF. It picks the master page variant and text angle for
 * each page, works out how far body pages must shrink to fit between header and footer fields, and
 * caches master pages by name. It also merges node documents into the output document `_pdfDoc`,
 * rescales pages to the paper size, and removes text fields after stamping. Bookmarks are built
 * from the node tree and from each source document. The methods share the paper size fields
 * `_paperWidth` and `_paperHeight`, the per-node page counters in `_counterMap`, the target
 * publication and volume, and `_logWriter`.
 */
#define DebugVariable

using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.ServiceModel;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Wordprocessing;

using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Office.Interface;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using System.Diagnostics;



using Unity;
using Unity.Resolution;
using VELTATIA.TRS.Common.Win.IO;
using log4net;
using IDocument = VELTATIA.TRS.Common.PDF.Interface.IDocument;
using IBookmark = VELTATIA.TRS.Common.PDF.Interface.IBookmark;
using IAnnotation = VELTATIA.TRS.Common.PDF.Interface.IAnnotation;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    /// <summary>
    /// Summary description for VolumizedPublisher.
    /// </summary>
    public partial class VolumizedPublisher: Publisher, IDisposable
    {
        #region Variable Stamping

        /// <summary>
        /// Works through the page's text widget annotations in index order. For each one it
        /// evaluates the field's template text for this counter and page, sets font, angle and size
        /// on the shared `pdfText`, and splits the result into lines when needed. It then stamps
        /// each line at a position chosen by angle and alignment. A null `annotsToStamp` means
        /// every text widget is stamped. Any exception inside one field is logged at debug level
        /// and that field is skipped. The annotation is released in either case.
        /// </summary>
        protected void StampVariables(IPage pdfPage, IText pdfText, IPageCounter counter, int pageNumber, bool isPagePortrait, bool isMasterShownInPortrait, int annotAngle, IList annotsToStamp)
        {
            for (int i = 0; i < pdfPage.AnnotationCount; i++)
            {
                IAnnotation annot = null;
                try
                {

                    annot = pdfPage.GetAnnotation(i);
                    // The filter compares against the field's own text, which is the unevaluated
                    // template, so `annotsToStamp` must hold template strings and not stamped
                    // results.
                    if (annot.SubType == "Widget" && annot.FieldType == "Tx" && (annotsToStamp == null || annotsToStamp.Contains(annot.Text)))
                    {
                        // The field's font family is cached on `pdfText` before any text is
                        // assigned, so later width and height measurements use that family.
                        pdfText.CacheFontFamily(annot.FontFamily);
                        string stampvar = PubVariableEvaluator.EvaluateVariables(annot.Text, counter, pageNumber, _job, _targetPub, _logWriter);
                        // Handle "\r" and "\n"
                        if (!string.IsNullOrEmpty(stampvar))
                        {
                            // The pattern `\\r` matches a literal backslash followed by `r`, so
                            // the two-character escape becomes a real carriage return, and `\\n`
                            // likewise becomes a line feed. An evaluated value `A\nB` with a
                            // literal backslash ends up as two lines.
                            stampvar = Regex.Replace(stampvar, @"\\r", "\r");
                            stampvar = Regex.Replace(stampvar, @"\\n", "\n");
                        }
                        pdfText.Text = stampvar;
                        pdfText.Angle = annotAngle;
                        int l, t, r, b;
                        annot.GetRect(out l, out t, out r, out b);
                        int fontSize = annot.FontSize;
                        // The XOR is true when exactly one of page and master is shown in
                        // portrait. In that case the field's horizontal extent takes the place of
                        // its height. A stored font size of 0 means "derive from the field": with
                        // `t - b` of 160000 the size becomes 120000.
                        if (isPagePortrait ^ isMasterShownInPortrait)
                        {
                            if (fontSize == 0)
                                fontSize = Math.Abs(r - l) - 40000;
                        }
                        else
                        {
                            if (fontSize == 0)
                                fontSize = Math.Abs(t - b) - 40000;
                        }
                        pdfText.FontSize = fontSize;

                        IList list;
                        int listLength = 0;

                        // The split path is taken for multiline fields, or when the trimmed text
                        // contains `Environment.NewLine` as a whole sequence. Empty or all-blank
                        // text always goes down the single-line path.
                        string txt = pdfText.Text.Trim();
                        if (!String.IsNullOrEmpty(txt) && (annot.IsMultiline || txt.IndexOf(System.Environment.NewLine) >= 0))
                        {
                            int annotHeight;
                            // At 90 or 270 degrees the text runs vertically, so the line length
                            // available to the splitter is the vertical extent. Otherwise it is
                            // the horizontal extent.
                            if ((annotAngle == 90) || (annotAngle == 270))
                                annotHeight = Math.Abs(t - b);
                            else
                                annotHeight = Math.Abs(r - l);
                            // The helper breaks `pdfText`'s current text into lines that fit the
                            // given extent. `listLength` is taken from the result so the loop
                            // below stamps exactly those lines.
                            list = GetMultiLineHelper.Invoke().GetMultilineLabel(pdfText, annotHeight);
                            listLength = list.Count;

                        }
                        else
                        {
                            // The single-line case is wrapped in a one-element list, so the
                            // stamping loop below handles both cases the same way.
                            list = new ArrayList();
                            list.Add(pdfText.Text);
                            listLength = 1;
                        }
                        // Each line is assigned to `pdfText` before `Width` and `Height` are read,
                        // so each line is measured and placed on its own.
                        for (int cntr = 0; cntr < listLength; cntr++)
                        {
                            pdfText.Text = list[cntr].ToString();
                            int width = pdfText.Width;
                            int height = pdfText.Height;
                            // When page and master orientations differ, the measured width and
                            // height are swapped so the placement below works in the master's
                            // frame.
                            if (isPagePortrait ^ isMasterShownInPortrait)
                            {
                                int tmp = width;
                                width = height;
                                height = tmp;
                            }
                            int alignment = annot.Alignment;
                            int x, y;
                            switch (annotAngle)
                            {
                                // At 90 degrees, `x` grows by `width + 40000` for each following
                                // line. Alignment 1 centres `y` in the field, alignment 2 puts the
                                // text's far end at `t`, and any other value starts it at `b`.
                                case 90:
                                    if (alignment == 1)
                                    {
                                        x = (int)((l + r) / 2 - ((-cntr) + (listLength - 2) / 2f) * (width + 40000) - 20000f);
                                        y = (t + b - height) / 2;

                                    }
                                    else if (alignment == 2)
                                    {
                                        x = (int)((l + r) / 2 - ((-cntr) + (listLength - 2) / 2f) * (width + 40000) - 20000f);
                                        y = t - height;
                                    }
                                    else
                                    {
                                        x = (int)((l + r) / 2 - ((-cntr) + (listLength - 2) / 2f) * (width + 40000) - 20000f);
                                        y = b;
                                    }
                                    break;
                                // At 180 degrees the lines step along `y`. The `x` anchor sits one
                                // measured width to the right of where the line's span begins:
                                // centred plus `width`, `l + width` for alignment 2, or `r`
                                // otherwise.
                                case 180:
                                    if (alignment == 1)
                                    {
                                        x = (l + r - width) / 2 + width;
                                        y = (int)((t + b) / 2 - ((-cntr) + (listLength - 2) / 2f) * (height + 40000) - 20000f);
                                    }
                                    else if (alignment == 2)
                                    {
                                        x = l + width;
                                        y = (int)((t + b) / 2 - ((-cntr) + (listLength - 2) / 2f) * (height + 40000) - 20000f);
                                    }
                                    else
                                    {
                                        x = r;
                                        y = (int)((t + b) / 2 - ((-cntr) + (listLength - 2) / 2f) * (height + 40000) - 20000f);
                                    }
                                    break;
                                // At 270 degrees, `x` falls by `width + 40000` for each following
                                // line. `y` is centred plus `height`, `b + height` for alignment
                                // 2, or `t` otherwise.
                                case 270:
                                    if (alignment == 1)
                                    {
                                        x = (int)((l + r) / 2 + ((-cntr) + (listLength - 2) / 2f) * (width + 40000) + 20000f);
                                        y = (t + b - height) / 2 + height;
                                    }
                                    else if (alignment == 2)
                                    {
                                        x = (int)((l + r) / 2 + ((-cntr) + (listLength - 2) / 2f) * (width + 40000) + 20000f);
                                        y = b + height;

                                    }
                                    else
                                    {
                                        x = (int)((l + r) / 2 + ((-cntr) + (listLength - 2) / 2f) * (width + 40000) + 20000f);
                                        y = t;
                                    }

                                    break;
                                // Angle 0 and any angle other than 90, 180 or 270 land here.
                                // Alignment 1 centres `x`, alignment 2 right-aligns it to `r`, and
                                // any other value left-aligns it to `l`.
                                default:
                                    if (alignment == 1)
                                    {
                                        x = (l + r - width) / 2;
                                        y = (int)((t + b) / 2 + ((-cntr) + (listLength - 2) / 2f) * (height + 40000) + 20000f);
                                    }
                                    else if (alignment == 2)
                                    {
                                        x = r - width;
                                        y = (int)((t + b) / 2 + ((-cntr) + (listLength - 2) / 2f) * (height + 40000) + 20000f);
                                    }
                                    else
                                    {
                                        x = l;
                                        y = (int)((t + b) / 2 + ((-cntr) + (listLength - 2) / 2f) * (height + 40000) + 20000f);
                                    }
                                    break;
                            }

                            // Each line is stamped in the field's text colour with zero width and
                            // height. The page is renewed before the next line is measured and
                            // stamped.
                            pdfPage.StampTextEx(x, y, 0, 0, annot.TextColor, pdfText);
                            pdfPage.Renew();

                        }

                    }
                }
                catch (Exception ex)
                {
                    // `continue` still runs the `finally` block, so a field that failed part way
                    // is released before the next index is read.
                    Log.Debug("Ignorable exception on stamping variables.", ex);
                    continue;
                }
                finally
                {
                    ReleasePdfAnnotation(ref annot);
                }

            }
        }

        #endregion

        #region Step 0: Build Master PDF Page Cache

        /// <summary>
        /// Gets the correct master page object associated to the provided node.
        /// </summary>
        /// <param name="node">The publication node to be checked.</param>
        /// <returns>The corresponding master page <see cref="IMasterPage"/> object.</returns>
        protected IMasterPage GetMasterPage(IPubNode node)
        {
            // Resolves the master page from the part of the node that carries it. A TOC node uses
            // the volume's cover page unless the output is tabs only or the volume has none, and
            // then falls back to the publication's cover page. Cover page and outline nodes return
            // null when their cover page or document is missing, and unknown node types also
            // return null.
            switch (node.NodeType)
            {
                case NodeType.TocNode:
                    if (_targetPub.PubOptions.OutputType != OutputType.TabsOnly && _targetVol.CoverPage != null)
                        return _targetVol.CoverPage.MasterPage;
                    else
                        return _targetPub.CoverPage.MasterPage;

                case NodeType.CoverPageNode: //cover page of the node.
                    return ((node as INodeCoverPageNode).CoverPage != null && (node as INodeCoverPageNode).CoverPage.MasterPage != null) ? (node as INodeCoverPageNode).CoverPage.MasterPage : null;

                case NodeType.DocumentNode:
                    return (node as IDocumentNode).MasterPage;

                case NodeType.OutlineNode:
                    return ((node as IOutlineNode).Document != null) ? (node as IOutlineNode).Document.MasterPage : null;

                case NodeType.TableNode:
                    return (node as ITableNode).TableContent.Table.MasterPage;

                case NodeType.TabNode:
                    return (node as ITabNode).Publication.Tab.MasterPage;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Calculates the scaling effect of the master page.
        /// </summary>
        /// <param name="masterPage">The pdf master page to use.</param>
        /// <returns>The scale factor to use in resizing pages to fit the master page.</returns>
        protected double GetScaleFactorByMasterPage(IPage masterPage, out int xOffset, out int yOffset)
        {
            // Finds the free band between header and footer text on the master page and turns it
            // into a percentage scale capped at 100. It also returns the offsets that centre a
            // page scaled by that amount on the paper. The crop box width and height decide
            // whether the master is portrait. For a landscape master, the paper width serves as
            // the height.
            int l, t, r, b;
            masterPage.GetCropBox(out l, out t, out r, out b);
            int xWidth = r - l;
            int yWidth = t - b;
            int masterOrientation = masterPage.Orientation;
            int paperHeight = _paperHeight;
            bool plusVal = (yWidth >= xWidth);
            bool isMasterPortrait = IsPageShownInPortrait(plusVal, masterOrientation);
            if (!isMasterPortrait) //landscape
                paperHeight = _paperWidth;

            // The starting bounds place the search windows in the outer quarters of the page. In
            // the unrotated case the footer edge starts at 0 and may only rise within the bottom
            // quarter, below `yWidth / 4`. The header edge starts at the top and may only fall
            // within the top quarter, above `yWidth * 3 / 4`.
            int minY, minX, maxX, maxY;
            switch (masterOrientation)
            {
                case 90:
                    minY = 0;
                    maxX = xWidth;
                    maxY = xWidth / 4;
                    minX = (xWidth) * 3 / 4;
                    break;
                case 180:
                    minY = 0;
                    maxX = yWidth;
                    maxY = yWidth / 4;
                    minX = (yWidth) * 3 / 4;
                    break;
                case 270:
                    minY = xWidth;
                    maxX = 0;
                    maxY = (xWidth) * 3 / 4;
                    minX = xWidth / 4;
                    break;
                default:
                    minY = yWidth;
                    maxX = 0;
                    maxY = (yWidth) * 3 / 4;
                    minX = yWidth / 4;
                    break;
            }
            // Each annotation may move the footer edge or the header edge only if its facing side
            // lies inside that edge's window. Unrotated, the highest field top in the bottom
            // quarter becomes `maxX` and the lowest field bottom in the top quarter becomes
            // `minY`. The rotated cases read the rectangle side that faces the body of the page.
            for (int i = 0; i < masterPage.AnnotationCount; i++)
            {
                IAnnotation annot = null;
                try
                {

                    annot = masterPage.GetAnnotation(i);
                    annot.GetRect(out l, out t, out r, out b);
                    switch (masterOrientation)
                    {
                        case 90:
                            if ((l < maxX) && (l > minX)) maxX = l;
                            if ((r > minY) && (r < maxY)) minY = r;
                            break;
                        case 180:
                            if ((b < maxX) && (b > minX)) maxX = b;
                            if ((t > minY) && (t < maxY)) minY = t;
                            break;
                        case 270:
                            if ((r > maxX) && (r < minX)) maxX = r;
                            if ((l < minY) && (l > maxY)) minY = l;
                            break;
                        default: //no rotation
                            if ((t > maxX) && (t < minX)) maxX = t;
                            if ((b < minY) && (b > maxY)) minY = b;
                            break;
                    }

                }
                catch (Exception ex)
                {
                    // An annotation that cannot be read is logged at debug level and ignored, so
                    // it cannot narrow the band.
                    Log.Debug("Ignorable exception on calculating scale factor.", ex);
                    continue;
                }
                finally
                {
                    ReleasePdfAnnotation(ref annot);
                }

            }

            // Worked case: a header bottom at 900 and a footer top at 150 leave a band of 750. On
            // paper 1000 high the scale is 75. With paper 800 wide and 1000 high, the offsets are
            // 100 and 125. A band taller than the paper is capped at 100, which gives zero
            // offsets.
            double scale = Math.Min((double)Math.Abs(minY - maxX) / (double)paperHeight * 100, 100);
            xOffset = Convert.ToInt32(_paperWidth * (1.0 - (scale / 100.0)) / 2.0);
            yOffset = Convert.ToInt32(_paperHeight * (1.0 - (scale / 100.0)) / 2.0);

            return scale;
        }

        /// <summary>
        /// Determines if a page is portrait (<code>true</code>)
        /// or landscape (<code>false</code>) given a paper orientation indicator.
        /// </summary>
        /// <param name="isPortrait">The result of a comparison of paper height versus width. If paper height is greater than or equal to the width, <code>true</code>. Otherwise, <code>false</code>.</param>
        /// <param name="orientation">The orientation degree of rotation.</param>
        /// <returns><code>true</code> if portrait; otherwise, <code>false</code> if landscape.</returns>
        protected bool IsPageShownInPortrait(bool isPortrait, int orientation)
        {
            // Combines the page shape with its rotation. A tall page at 0 or 180 counts as
            // portrait and at 90 or 270 as landscape. A wide page at 0 or 180 counts as landscape.
            // A wide page at any other value, including 90 and 270, counts as portrait.
            bool portrait = true;
            if (isPortrait)
            {
                if (orientation == 90 || orientation == 270)
                    portrait = false;
            }
            else
            {
                if (orientation == 0 || orientation == 180)
                    portrait = false;
            }
            return portrait;
        }

        /// <summary>
        /// The master document holds four variants per master: pages 0 to 3, or 4 to 7 for the
        /// second master. One variant is chosen from whether the page and master shapes match and
        /// from the rotation difference, normalised into 0 to 359. Example: master at 0 and page at
        /// 270 with the same shape gives a difference of 270, so variant 2 is used with angle 180.
        /// Master at 90 and page at 0 with different shapes gives a difference of 270, so variant 1
        /// is used with angle 360, wrapped to 0.
        /// </summary>
        protected IPage GetRotatedMasterPageAndAnnotAngle(IDocument masterDoc, bool is2ndMaster, bool isMasterPortrait, bool isPagePortrait, int masterOrient, int pageOrient, out int annotAngle, out int masterPageNum)
        {
            IPage masterPage;
            int ofs = 0;
            if (is2ndMaster)
                ofs = 4;

            int deltaOrient = pageOrient - masterOrient;
            if (deltaOrient < 0)
                deltaOrient += 360;
            if (isMasterPortrait == isPagePortrait) //same portrait/landscape
            {
                if ((deltaOrient == 180) || (deltaOrient == 270))
                {
                    masterPageNum = 2 + ofs;
                    masterPage = masterDoc.GetPage(masterPageNum);
                    annotAngle = 180 + masterOrient;
                }
                else
                {
                    masterPageNum = 0 + ofs;
                    masterPage = masterDoc.GetPage(masterPageNum);
                    annotAngle = masterOrient;
                }
            }
            else //different portrait/landscape
            {
                if ((deltaOrient == 90) || (deltaOrient == 180))
                {
                    masterPageNum = 3 + ofs;
                    masterPage = masterDoc.GetPage(masterPageNum);
                    annotAngle = 90 + masterOrient;
                }
                else
                {
                    masterPageNum = 1 + ofs;
                    masterPage = masterDoc.GetPage(masterPageNum);
                    annotAngle = 270 + masterOrient;
                }
            }
            // With master orientations up to 270 the sum reaches at most 540, so one subtraction
            // of 360 brings the angle back below 360.
            if (annotAngle >= 360)
            {
                annotAngle = annotAngle - 360;
            }
            return masterPage;
        }

        /// <summary>
        /// Return the cached file associated with a master page.
        /// </summary>
        /// <param name="coreMasterPage">The master page.</param>
        /// <returns>The path of the cache file</returns>
        protected string GetMasterPageCacheFile(IMasterPage coreMasterPage)
        {
            // Master page files are looked up by master page name. On a miss the code calls
            // `CacheMasterPage` and reads the map again only if that call returns true. If caching
            // fails, a warning is logged and null is returned, so callers must handle a null path.
            string masterPagePdfFile = null;
            if (_masterPages.Contains(coreMasterPage.Name))
                masterPagePdfFile = _masterPages[coreMasterPage.Name] as string;
            else if (CacheMasterPage(coreMasterPage))
                masterPagePdfFile = _masterPages[coreMasterPage.Name] as string;
            else
            {
                string debugMessage = "Caching Master Page \"{0}\" failed.";
                debugMessage = string.Format(debugMessage, coreMasterPage.Name);
                _logWriter.Write(debugMessage, MessageSeverity.Warning, debugMessage);
            }
            return masterPagePdfFile;
        }

        /// <summary>
        /// Adds each distinct font family used by the master page's text widgets to
        /// `stampingFonts`, so fonts needed for stamping can be known in advance. Nothing is
        /// collected when `_doNotUseFontCache` is set. There is no catch here, so a failing
        /// annotation stops the scan after it has been released.
        /// </summary>
        protected void GetMasterPageFontsForCache(IPage masterPage, ref ArrayList stampingFonts)
        {
            if (_doNotUseFontCache)
                return;
            //gets fonts that may be used during variable stamping
            for (int i = 0; i < masterPage.AnnotationCount; i++)
            {
                IAnnotation annot = null;
                try
                {
                    annot = masterPage.GetAnnotation(i);
                    if (annot != null)
                    {
                        if (annot.SubType == "Widget" && annot.FieldType == "Tx")
                        {
                            string stampFontFamily = annot.FontFamily;
                            if (!stampingFonts.Contains(stampFontFamily))
                                stampingFonts.Add(stampFontFamily);
                        }
                    }
                }
                finally
                {
                    ReleasePdfAnnotation(ref annot);
                }
            }
        }
        #endregion

        #region STEP 3 + 4: MERGING NODE DOCUMENT TO PUB DOCUMENT and PAGE TRANSFORMATION

        /// <summary>
        /// TOC and cover page nodes contribute only the first page of `nodeDoc`. It is overlaid on
        /// a new paper-size page created at the end of `_pdfDoc`, and `startPage` and `endPage` are
        /// not used. Other nodes copy the 1-based inclusive range as a 0-based start and a count:
        /// pages 3 to 5 become start 2 and count 3.
        /// </summary>
        protected void MergeNodeToOutput(IPageCounter counter, IDocument nodeDoc, int startPage, int endPage)
        {
            _logWriter.Write("Merging node to output volume.", MessageSeverity.Information, null);
            IPubNode pubNode = counter.PubNode;
            if (pubNode.NodeType == NodeType.TocNode || pubNode.NodeType == NodeType.CoverPageNode)
            {
                IPage newPage = _pdfDoc.CreateNewPage(_paperWidth, _paperHeight, _pdfDoc.PageCount);
                IPage nodePage = nodeDoc.GetPage(0);
                newPage.Overlay(nodePage, true);
                ReleasePdfPage(ref nodePage);
                ReleasePdfPage(ref newPage);
            }
            else
            {
                _pdfDoc.InsertPages(nodeDoc, false, false, startPage - 1, (endPage - startPage + 1), _pdfDoc.PageCount - 1);
            }
        }

        #endregion

        #region STEP 5: ENCRYPT PUB DOCUMENT & GENERATE BOOKMARKS

        /// <summary>
        /// Removes the text fields found by GetSortedAnnotations, from the highest index the
        /// annotations report down to the lowest, so no removal shifts an index still to be used.
        /// A failure on one field is logged and the loop moves on to the next.
        /// </summary>
        protected void RemoveAllTextFormAnnotations(IPage page)
        {
            // Only the annotations' indexes are kept, so the position order from the sort does not
            // matter after the index sort below.
            IList annots = GetSortedAnnotations(page);
            ArrayList indexes = new ArrayList();
            foreach (object annot in annots)
            {
                try
                {
                    IAnnotation pdfAnnot = annot as IAnnotation;
                    if (pdfAnnot.SubType == "Widget" && pdfAnnot.FieldType == "Tx")
                        indexes.Add(pdfAnnot.AnnotationIndex);
                }
                catch (Exception ex)
                {
                    _logWriter.Write(ex, MessageSeverity.Warning, "There was a problem removing a form element from the PDF after stamping.");
                }
            }
            // The indexes are boxed integers, so `ArrayList.Sort` orders them numerically.
            indexes.Sort();
            for (int i = indexes.Count - 1; i >= 0; i--)
            {
                try
                {
                    page.RemoveAnnotation((int)indexes[i]);
                }
                catch (Exception ex)
                {
                    _logWriter.Write(ex, MessageSeverity.Warning, "There was a problem removing a form element from the PDF after stamping.");
                }
            }
        }

        /// <summary>
        /// Walks the annotations from the last index down, so removing one cannot shift an index
        /// not yet visited. Only text widgets whose template text is in `annotsToRemove` are
        /// removed, and a null list removes every text widget. A failure on one field is logged as
        /// a warning and the walk goes on.
        /// </summary>
        protected void RemoveSpecificTextFormAnnotations(IPage page, IList annotsToRemove)
        {
            for (int i = page.AnnotationCount - 1; i >= 0; i--)
            {
                IAnnotation pdfAnnot = null;
                try
                {
                    pdfAnnot = page.GetAnnotation(i);
                    if (pdfAnnot.SubType == "Widget" && pdfAnnot.FieldType == "Tx" && (annotsToRemove == null || annotsToRemove.Contains(pdfAnnot.Text)))
                        page.RemoveAnnotation(pdfAnnot.AnnotationIndex);
                }
                catch (Exception ex)
                {
                    _logWriter.Write(ex, MessageSeverity.Warning, "There was a problem removing a form element from the PDF after stamping.");
                }
                finally
                {
                    ReleasePdfAnnotation(ref pdfAnnot);
                }
            }
        }

        /// <summary>
        /// Returns the annotations of a page ordered by their position on the page.
        /// </summary>
        /// <param name="pdfPage">The page whose annotations are sorted.</param>
        /// <returns>The sorted list of annotations.</returns>
        protected IList GetSortedAnnotations(IPage pdfPage)
        {
            // An insertion sort that puts annotations in reading order for the page's rotation.
            // Unrotated, a higher top comes first and a tie goes to the smaller left. At 90 a
            // smaller left comes first, at 180 a smaller bottom, and at 270 a larger right, each
            // with its own tie-break. Each new annotation is placed before the first entry it
            // strictly precedes, so equal keys keep their original index order.
            ArrayList sortedAnnots = new ArrayList();
            int orientation = pdfPage.Orientation;
            bool invalidAnnotsLogged = false;
            for (int i = 0; i < pdfPage.AnnotationCount; i++)
            {
                try
                {
                    IAnnotation annot = pdfPage.GetAnnotation(i);
                    int l, t, r, b;
                    annot.GetRect(out l, out t, out r, out b);
                    // Integer division puts nearby coordinates in the same bucket. With a factor
                    // of 1000, tops of 12345 and 12999 both become 12, so the two fields count as
                    // one row and are ordered by their left edges.
                    l /= _annotPosRoundOffFactor;
                    t /= _annotPosRoundOffFactor;
                    r /= _annotPosRoundOffFactor;
                    b /= _annotPosRoundOffFactor;
                    bool inserted = false;
                    for (int j = 0; j < sortedAnnots.Count; j++)
                    {
                        IAnnotation sortedAnnot = sortedAnnots[j] as IAnnotation;
                        int sl, st, sr, sb;
                        sortedAnnot.GetRect(out sl, out st, out sr, out sb);
                        sl /= _annotPosRoundOffFactor;
                        st /= _annotPosRoundOffFactor;
                        sr /= _annotPosRoundOffFactor;
                        sb /= _annotPosRoundOffFactor;
                        switch (orientation)
                        {
                            case 90:
                                if (l == sl)
                                    inserted = t < st;
                                else if (l < sl)
                                    inserted = true;
                                break;
                            case 180:
                                if (b == sb)
                                    inserted = r > sr;
                                else if (b < sb)
                                    inserted = true;
                                break;
                            case 270:
                                if (r == sr)
                                    inserted = b > sb;
                                else if (r > sr)
                                    inserted = true;
                                break;
                            default:
                                if (t == st)
                                    inserted = l < sl;
                                else if (t > st)
                                    inserted = true;
                                break;
                        }
                        if (inserted)
                        {
                            sortedAnnots.Insert(j, annot);
                            break;
                        }
                    }
                    // An annotation that precedes none of the sorted entries, including the first
                    // one read, is appended at the end.
                    if (!inserted)
                        sortedAnnots.Add(annot);
                }
                catch (Exception ex)
                {
                    // Only the first unreadable annotation on a page is logged, and every
                    // unreadable one is left out of the result.
                    if (!invalidAnnotsLogged)
                    {
                        string debugMessage = "This pdf document has some invalid annotations.";
                        _logWriter.Write(debugMessage, ex, MessageSeverity.Warning, debugMessage);
                        invalidAnnotsLogged = true;
                    }
                }
            }
            return sortedAnnots;
        }

        /// <summary>
        /// Returns the texts of all text form fields on a page.
        /// </summary>
        /// <param name="pdfPage">The page to read.</param>
        /// <returns>The list of form field texts.</returns>
        protected IList GetAllFormAnnotations(IPage pdfPage)
        {
            // Collects the template texts of text widgets in annotation index order, keeping
            // duplicates. As in the sort, only the first unreadable annotation is logged.
            ArrayList formAnnots = new ArrayList();
            bool invalidAnnotsLogged = false;
            for (int i = 0; i < pdfPage.AnnotationCount; i++)
            {
                IAnnotation annot = null;
                try
                {
                    annot = pdfPage.GetAnnotation(i);
                    if (annot.SubType == "Widget" && annot.FieldType == "Tx")
                        formAnnots.Add(annot.Text);
                }
                catch (Exception ex)
                {
                    if (!invalidAnnotsLogged)
                    {
                        string debugMessage = "This pdf document has some invalid annotations.";
                        _logWriter.Write(debugMessage, ex, MessageSeverity.Warning, debugMessage);
                        invalidAnnotsLogged = true;
                    }
                }
                finally
                {
                    ReleasePdfAnnotation(ref annot);
                }
            }
            return formAnnots;
        }

        /// <summary>
        /// Replaces temporary file names in a file level bookmark with the name of the document.
        /// </summary>
        /// <param name="bookmark">The bookmark to rename.</param>
        protected void RenameFileBookmarks(IBookmark bookmark)
        {
            // The information message is logged on every call, whether or not a rename happens.
            // Only texts containing both `tmp` and `.pdf` (a case-sensitive match) are treated as
            // temporary file names. The first counter in `_counterMap` whose temporary path
            // contains the bookmark text supplies the replacement name. A counter that throws is
            // logged at debug level and skipped.
            string debugMessage = "Renaming file level bookmark roots.";
            _logWriter.Write(debugMessage, MessageSeverity.Information, debugMessage);
            if (bookmark.Text.IndexOf("tmp") >= 0 && bookmark.Text.IndexOf(".pdf") >= 0)
            {
                IDictionaryEnumerator enumerator = _counterMap.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    try
                    {
                        IPageCounter counter = enumerator.Value as IPageCounter;
                        if (!string.IsNullOrEmpty(counter.TempFilePath) && counter.TempFilePath.IndexOf(bookmark.Text) >= 0)
                        {
                            bookmark.Text = counter.DmsFile.Name;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Debug("Ignorable exception on setting file bookmarks", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Scales and centers a page to the publication paper size.
        /// </summary>
        /// <param name="pdfPage">The page to resize.</param>
        protected void ScaleToPublicationPageSize(IPage pdfPage)
        {
            // Moves the crop box origin to 0,0 by shifting the content. After that, `t` is the
            // page height and `r` the page width. A wide page on tall paper is fitted to the paper
            // turned sideways. The scale is the smaller of the two ratios, capped at 100, so pages
            // are shrunk but never enlarged. Example: a 1224 by 792 page on 612 by 792 paper is
            // fitted to 792 by 612. The scale is about 64.7, the x offset 0 and the y offset about
            // 50.
            int l, t, r, b;
            pdfPage.GetCropBox(out l, out t, out r, out b);
            if (l != 0 || b != 0)
            {
                pdfPage.Shift(-l, -b);
                t -= b;
                r -= l;
                l = 0;
                b = 0;
                pdfPage.SetMediaBox(l, t, r, b);
                pdfPage.SetCropBox(l, t, r, b);
            }
            int pageHeight = t;
            int pageWidth = r;
            int paperHeight = _paperHeight;
            int paperWidth = _paperWidth;
            if (pageWidth > pageHeight && paperHeight > paperWidth)
            {
                paperHeight = _paperWidth;
                paperWidth = _paperHeight;
            }
            double widthScale = (double)paperWidth / (double)pageWidth * 100;
            double heightScale = (double)paperHeight / (double)pageHeight * 100;
            double scale = Math.Min(Math.Min(widthScale, heightScale), 100);
            pdfPage.Scale(scale);
            pdfPage.SetMediaBox(0, paperHeight, paperWidth, 0);
            pdfPage.SetCropBox(0, paperHeight, paperWidth, 0);
            int xOffset = Convert.ToInt32((paperWidth - pageWidth * scale / 100) / 2);
            int yOffset = Convert.ToInt32((paperHeight - pageHeight * scale / 100) / 2);
            pdfPage.Shift(xOffset, yOffset);
        }

        /// <summary>
        /// Scales and centers a page of a node to the publication paper size.
        /// </summary>
        /// <param name="pdfPage">The page to resize.</param>
        /// <param name="pageNumber">The page number within the node.</param>
        /// <param name="node">The node the page belongs to.</param>
        protected void ScaleToPublicationPageSize(IPage pdfPage, int pageNumber, IPubNode node)
        {
            // Runs the same normalise, scale and centre steps as the overload above, logging the
            // page and node first. An exception is logged as a warning naming the page and node.
            // The page is left in whatever state it reached.
            string debugMessage = "Normalizing PDF Page Positions and Sizes for page number {0} in node {1}";
            debugMessage = string.Format(debugMessage, pageNumber, node.Name);
            _logWriter.Write(debugMessage, MessageSeverity.Information, string.Empty);
            try
            {
                int l, t, r, b;
                pdfPage.GetCropBox(out l, out t, out r, out b);
                if (l != 0 || b != 0)
                {
                    pdfPage.Shift(-l, -b);
                    t -= b;
                    r -= l;
                    l = 0;
                    b = 0;
                    pdfPage.SetMediaBox(l, t, r, b);
                    pdfPage.SetCropBox(l, t, r, b);
                }
                int pageHeight = t;
                int pageWidth = r;
                int paperHeight = _paperHeight;
                int paperWidth = _paperWidth;
                if (pageWidth > pageHeight && paperHeight > paperWidth)
                {
                    paperHeight = _paperWidth;
                    paperWidth = _paperHeight;
                }
                double widthScale = (double)paperWidth / (double)pageWidth * 100;
                double heightScale = (double)paperHeight / (double)pageHeight * 100;
                double scale = Math.Min(Math.Min(widthScale, heightScale), 100);
                pdfPage.Scale(scale);
                pdfPage.SetMediaBox(0, paperHeight, paperWidth, 0);
                pdfPage.SetCropBox(0, paperHeight, paperWidth, 0);
                int xOffset = Convert.ToInt32((paperWidth - pageWidth * scale / 100) / 2);
                int yOffset = Convert.ToInt32((paperHeight - pageHeight * scale / 100) / 2);
                pdfPage.Shift(xOffset, yOffset);
            }
            catch (Exception ex)
            {
                debugMessage = "There was an error while trying to resize page {0} in node \"{1}\" to the publication paper size. This page might not be correctly sized.";
                debugMessage = string.Format(debugMessage, pageNumber, node.Name);
                _logWriter.Write(debugMessage, ex, MessageSeverity.Warning, debugMessage);
            }
        }

        /// <summary>
        /// returns bookmark hierarchy in the created publication from the node
        /// </summary>
        private IBookmark CreatePubStructBookmarks(IDocument doc, IOutlineNode parentNode, IBookmark root, ref Hashtable createdStructs)
        {

            // Returns the bookmark already made for this outline node if there is one. Otherwise
            // it first builds the chain of ancestor bookmarks recursively, stopping at the
            // publication root, which maps to `root`, so each outline node gets exactly one
            // bookmark under its parent's. `createdStructs` is the memo shared across calls.
            if (createdStructs.ContainsKey(parentNode.ID))
                return createdStructs[parentNode.ID] as IBookmark;

            IBookmark parentBookmark;
            if (parentNode.ParentNode != null && parentNode.ParentNode != _targetPub.RootNode)
                parentBookmark = CreatePubStructBookmarks(doc, parentNode.ParentNode as IOutlineNode, root, ref createdStructs);
            else
                parentBookmark = root;

            string name = _targetPub.PubOptions.DocBookmarkFormat;
            name = PubVariableEvaluator.EvaluateVariables(name, parentNode, 1);
            if (StringHelper.IsNullOrEmpty(name, true))
            {
                string debugMessage = "Bookmark title for node {0} is empty.  Check the document bookmark format string.";
                debugMessage = string.Format(debugMessage, parentNode.Name);
                _logWriter.Write(debugMessage, MessageSeverity.Warning, debugMessage);
            }
            // Nodes that belong to another volume get the placeholder text, with `$name$` replaced
            // by the evaluated name.
            if (parentNode.Volume != _targetVol)
                name = _targetPub.PubOptions.PlaceHolderBookmarkText.Replace("$name$", name);
            IPubNode firstDocNode = parentNode.GetFirstDocumentChildNodeInVol(true, true, _targetVol);
            if (firstDocNode == null) Log.Debug("COULDN'T GET PHYSICAL CHILD");
            // The bookmark jumps to the first page of the node's first document child in this
            // volume, using that child's page counter in `_counterMap`.
            IPageCounter counter = _counterMap[firstDocNode.ID] as IPageCounter;
            IBookmark pStruct = parentBookmark.AddNewChild(name);
            pStruct.Action = doc.CreateActionByPage("GoTo", ConvertDest2PubPage(counter, counter.DocPageOffset), _linkFitType, 0, 0, _paperWidth, _paperHeight, _linkZoom, string.Empty, 0);
            pStruct.Color = Convert.ToInt32(parentBookmark.Color); //a bit silly...
            pStruct.Flags = Convert.ToInt32(parentBookmark.Flags);
            createdStructs.Add(parentNode.ID, pStruct);
            return pStruct;
        }

        /// <summary>
        /// Creates document bookmarks for the publication
        /// </summary>
        /// <param name="bookmarkTarget">The target document where the bookmark is to reside.</param>
        /// <param name="bookmarkSource">The PDF document from which bookmark data will be derived.</param>
        /// <param name="root">The root bookmark.</param>
        protected IBookmark CreateDocumentBookmarks(IDocument bookmarkTarget, IDocument bookmarkSource, IPageCounter sourceCounter, IBookmark root)
        {
            // Chooses how this node appears in the bookmark tree. `DoNotInclude` adds nothing. Any
            // option other than `NodeAndBookmarks` adds one node bookmark titled from the document
            // bookmark format and nests what follows under it. The source document's own bookmarks
            // are copied only for `LeafNodeOnly` and `NodeAndBookmarks`. The returned bookmark is
            // the parent under which this node's bookmarks were placed.
            IPubNode pubNode = sourceCounter.PubNode;
            PubBookmarkCollection bookmarks = pubNode.GetBookmarksFromPubAgent(true, bookmarkSource, _logWriter) as PubBookmarkCollection;
            BookmarkOptions option = pubNode.GetBookmarkOptions(bookmarks);
            if (option == BookmarkOptions.DoNotInclude)
                return root;

            if (option != BookmarkOptions.NodeAndBookmarks)
            {
                //adding a PubNode bookmark so that each document has at least one bookmark
                string title = _targetPub.PubOptions.DocBookmarkFormat;
                title = PubVariableEvaluator.EvaluateVariables(title, sourceCounter, 1, _job, _targetPub, _logWriter);
                if (StringHelper.IsNullOrEmpty(title, true))
                {

                    string debugMessage = "Bookmark title for node {0} is empty.  Check the document bookmark format string.";
                    debugMessage = string.Format(debugMessage, pubNode.Name);
                    _logWriter.Write(debugMessage, MessageSeverity.Warning, debugMessage);
                }
                IBookmark docNode = root.AddNewChild(title);
                docNode.Action = _pdfDoc.CreateActionByPage("GoTo", ConvertDest2PubPage(sourceCounter, sourceCounter.DocPageOffset), _linkFitType, 0, 0, _paperWidth, _paperHeight, _linkZoom, string.Empty, 0);
                root = docNode;
            }
            // When the source bookmarks cannot be read, a warning is logged and the node bookmark
            // added above, if any, is still returned.
            if (bookmarks == null)
            {
                string debugMessage = string.Format("Could not retrieve bookmarks for node {0}", pubNode.Name);
                _logWriter.Write(debugMessage, MessageSeverity.Warning, string.Empty);
                return root;
            }

            if ((option == BookmarkOptions.LeafNodeOnly) || (option == BookmarkOptions.NodeAndBookmarks))
            {
                if (bookmarks.Count > 0)
                {
                    // Each entry in `pageAndCounter` is filled by one of the collection helpers
                    // before the matching structure builder runs. Tables reset `_tableIndex` and
                    // use the table-specific helpers, with the volume node list. Every other node
                    // type uses the document helpers, with its own counter.
                    Hashtable pageAndCounter = new Hashtable();
                    if (pubNode is ITableNode)
                    {
                        // reset table index whenever new table node is processed
                        _tableIndex = 0;
                        GetAllTableBookmarkPageCounters(bookmarks, pubNode, ref pageAndCounter, _volumeNodeList);
                        BuildTableBookmarkStructure(bookmarkTarget, sourceCounter, ref root, bookmarks, pageAndCounter, pubNode);
                    }
                    else
                    {
                        GetAllBookmarkPageCounters(sourceCounter, bookmarks, ref pageAndCounter);
                        BuildDocumentBookmarkStructure(bookmarkTarget, sourceCounter, ref root, bookmarks, pageAndCounter);
                    }
                }
            }
            return root; // back to the main create bookmarks for generating publication
        }

        #endregion

        #region LOGGING PROCESS MEMORY
        /// <summary>
        /// The process handle is fetched once and kept in `_process`. Index 6 in the format string
        /// puts the caller's label first. The memory figures are the `Process` class's byte counts,
        /// logged at debug severity.
        /// </summary>
        private void LogProcessMemory(string line)
        {
            if (_process == null)
                _process = Process.GetCurrentProcess();
            _process.Refresh();   // All the properties are cached, so need to refresh them
            string memory =
                String.Format("{6} - Working Set: {0}, Peak WS: {1}, Private Mem: {2}, Virtual Mem: {3}, Peak Virtual Mem: {4}, Handle count: {5}",
                _process.WorkingSet64, _process.PeakWorkingSet64, _process.PrivateMemorySize64, _process.VirtualMemorySize64, _process.PeakVirtualMemorySize64, _process.HandleCount, line);
            _logWriter.Write(memory, MessageSeverity.Debug, string.Empty);
        }
        #endregion

    }
}
