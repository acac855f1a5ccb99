/*
 * Tracks the page numbers of one publication node while a publish job walks the nodes, and adds
 * that node's pages into running totals kept in a shared IPageCounterSingleton: publication,
 * volume, module, PDF and link page numbers, per-volume page counts and per-section page numbers.
 * Instance state (PubNode, DocPageCount, TempFilePath, DmsFile, FileExtension) describes the
 * current node. IncrementPage adds its pages to the shared totals according to the node type and
 * then records the section's running page number. AbsoluteDocsPages reads the real page count from
 * the rendered temporary PDF once, caches it and writes it back to the DMS rendition. MergePage
 * folds another counter's pages into this one and records where the merged document starts, and
 * services are resolved lazily through factory delegates injected by Unity.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using Path = System.IO.Path;
using Directory = System.IO.Directory;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Unity;
using Unity;

#endregion

namespace VELTATIA.TRS.Common.Core.Logic
{
    public partial class PageCounter : IPageCounter
    {
        protected readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected int ModuleNum { get; set; } = 0;

        /// <summary>
        /// -1 means the page count has not been computed yet; AbsoluteDocsPages replaces it on
        /// first read, and nothing here sets it back to -1, so the first computed value is kept for
        /// the life of the counter.
        /// </summary>
        protected int AbsoluteDocPageCount { get; set; } = -1;

        /// <summary>
        /// Example: PdfPageNum 10 and LinkPageCounter 2 give a start page of 12; with
        /// AbsoluteDocsPages 5, AbsoluteEndPage is 17.
        /// </summary>
        public int AbsoluteStartPage => PdfPageNum + LinkPageCounter;

        public int AbsoluteEndPage => AbsoluteStartPage + AbsoluteDocsPages;

        public int ModuleNumber
        {
            get
            {
                // Clamps the stored value into the range 1 to 5 and writes the clamped value back,
                // so 0 reads as 1 and 7 reads as 5; IncrementModule keeps the shared module number
                // under the same upper limit.
                if (ModuleNum < 1)
                    ModuleNum = 1;
                else if (ModuleNum > 5) ModuleNum = 5;

                return ModuleNum;
            }
        }

        private IServiceHelper _serviceHelper;

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// The factory runs on first use and its result is cached; if no factory was injected this
        /// returns null and the factory is tried again on the next access.
        /// </summary>
        protected IServiceHelper ServiceHelper =>
            _serviceHelper ?? (_serviceHelper = GetServiceHelper?.Invoke());

        private IPageCounterSingleton _pageCounterSingleton;

        [Dependency]
        public Func<IPageCounterSingleton> GetPageCounterSingleton { get; set; }

        protected IPageCounterSingleton PageCounterSingleton =>
            _pageCounterSingleton ?? (_pageCounterSingleton = GetPageCounterSingleton?.Invoke());

        [Dependency]
        public Func<IPageCounter> GetPageCounterService { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Common.PDF.Interface.IDocument> CreatePdfDocument { get; set; }

        public int ModPageNum { get; set; } = 0;

        public IJob Job { get; set; } = null;

        /// <summary>
        /// Keyed by the PubNode ID of each merged counter; the value is this counter's DocPageCount
        /// at merge time, which is the page offset where that merged document begins.
        /// </summary>
        public Dictionary<long, int> DocPageStarter { get; } = null;

        public int SectionPageNum { get; protected set; } = 0;

        public IPubNode PubNode { get; protected set; } = null;

        public int PubPageNum { get; protected set; } = 0;

        public int VolumePageNum { get; protected set; } = 0;

        public int LinkPageCounter { get; protected set; } = 0;

        public int PdfPageNum { get; protected set; } = 0;

        public int ModulePageNum { get; protected set; } = 0;

        public int DocPageCount { get; protected set; } = 0;

        public int DocPageOffset { get; protected set; } = 0;

        public int VolumeNumber { get; set; } = 0;

        public int ModuleVolumeNumber { get; set; } = 0;

        public string TempFilePath { get; private set; } = string.Empty;

        public DmsFile DmsFile { get; protected set; } = null;

        public bool IsDmsFileExist
        {
            get
            {
                return _fileExist;
            }
            set
            {
                _fileExist = value;
            }
        }

        /// <summary>
        /// Defaults to true, so a counter reports that its DMS file exists until told otherwise.
        /// </summary>
        private bool _fileExist = true;

        public bool IsUnusedPageDeleted { get; set; } = false;

        public object Tag { get; set; } = null;

        public bool IsBeingPublished { get; private set; } = true;

        public bool NonPdfFileExtension
        {
            get
            {
                // A node with no document is never treated as non-PDF, so IncrementPage goes on to
                // count its pages.
                if (PubNode.Document == null)
                    return false;

                // True when the extension is empty or does not contain "pdf" after lower-casing.
                // For example, "docx" gives true and ".PDF" gives false.
                return StringHelper.IsNullOrEmpty(FileExtension, false) == true || 
                    FileExtension.ToLower().IndexOf("pdf", StringComparison.Ordinal) == -1;
            }
        }

        public DictionaryBase PageCounterMap { get; protected set; } = null;

        public string ContentType { get; set; } = string.Empty;

        public string FileExtension { get; set; } = string.Empty;

        public IVolume NodeVolume => PubNode.Volume;

        public int AbsoluteDocsPages
        {
            get
            {
                // The count is worked out only once; later reads return the cached
                // AbsoluteDocPageCount even if the temp file changes.
                if (AbsoluteDocPageCount == -1)
                {
                    switch (PubNode.NodeType)
                    {
                        // These node types always count as a single page.
                        case NodeType.Node:
                        case NodeType.PageNumberSkipNode:
                        case NodeType.CoverNode:
                        case NodeType.RootNode:
                            AbsoluteDocPageCount = 1;

                            break;

                        case NodeType.OutlineNode:
                        case NodeType.ExternalReattachNode:
                            var pages = 0;

                            // Without both a document and a temp file path the page count stays 0.
                            if ((PubNode.GetDocument() != null) && !StringHelper.IsNullOrEmpty(TempFilePath, true))
                            {
                                pages = PubNode.GetDocument().PdfPageCount;

                                var doc = CreatePdfDocument.Invoke();
                                bool error = false;
                                doc.Open(TempFilePath, out error);
                                // If the temp PDF fails to open, the count becomes 0, and that 0
                                // is both cached and written to the rendition.
                                pages = error ? 0 : doc.PageCount;
                                doc.Close();
                                // Releases the COM wrapper at once, so the underlying PDF object
                                // is not held until garbage collection.
                                if (System.Runtime.InteropServices.Marshal.IsComObject(doc)) System.Runtime.InteropServices.Marshal.ReleaseComObject(doc);
                                doc = null;

                                var dmsRend = PubNode.PDFDmsRendition;

                                if (dmsRend != null)
                                {
                                    // Stores the page count read from the file on the node's PDF
                                    // rendition and saves it to the database.
                                    dmsRend.PageCount = pages;
                                    dmsRend.UpdateDb();
                                }
                            }

                            AbsoluteDocPageCount = pages;
                            break;

                        case NodeType.TableContentPublishingNode:
                            // Begins with the page count stored on the table's PDF document; if a
                            // temp file path is set, the count read from that file replaces it and
                            // is saved back.
                            var count = Convert.ToInt32(((ITableNode)PubNode).TableContent.PdfDocument.PageCount);

                            if (!StringHelper.IsNullOrEmpty(TempFilePath, true))
                            {
                                var doc = CreatePdfDocument.Invoke();
                                bool error = false;
                                doc.Open(TempFilePath, out error);
                                count = error ? 0 : doc.PageCount;
                                doc.Close();
                                if (System.Runtime.InteropServices.Marshal.IsComObject(doc)) System.Runtime.InteropServices.Marshal.ReleaseComObject(doc);
                                doc = null;

                                var dmsRend = ((ITableNode)PubNode).TableContent.PdfDocument;
                                dmsRend.PageCount = count;
                                dmsRend.UpdateDb();
                            }

                            AbsoluteDocPageCount = count;
                            break;

                        // Other node types contribute no pages.
                        default:
                            AbsoluteDocPageCount = 0;
                            break;
                    }
                }

                return AbsoluteDocPageCount;
            }
        }
        /// <summary>
        /// Marks this as the constructor Unity uses when it builds the counter.
        /// </summary>
        [InjectionConstructor]
        public PageCounter()
        {
            DocPageStarter = new Dictionary<long, int>();
        }

        public void SaveVolumePageCount()
        {
            // Since we don't have a volume id stored for the document, we need to keep track of the document's page count separately
            // because the page counts from the pages stored in the registers are used instead of the document's page count when a
            // volume id is known.  In other words, save the page count of a document in volumePageCounts ONLY when a volume change
            // has occurred (i.e. when the new volume id is discovered in NewVolumeStarted) OR at the end and only if volPageCountStatic
            // is being read at the end, it should be called to make sure that volPageCountStatic is not 0.

            if ((PageCounterSingleton.CurVolId != -1) && (PageCounterSingleton.VolumePageCounts != null) &&
                !PageCounterSingleton.VolumePageCounts.ContainsKey(PageCounterSingleton.CurVolId))
            {
                // The volume's running total is stored only once per volume id; a second call for
                // the same volume leaves the first total in place and does not reset the running
                // count. Example: CurVolId 3 with VolPageCountStatic 40 stores 3 → 40 and restarts
                // the count at 0.
                PageCounterSingleton.VolumePageCounts.Add(PageCounterSingleton.CurVolId, PageCounterSingleton.VolPageCountStatic);
                PageCounterSingleton.VolPageCountStatic = 0;
            }
        }

        public void ResetVolPageNum()
        {
            PageCounterSingleton.VolPageNumStatic = 0;
        }

        public void ResetPdfPageNum()
        {
            PageCounterSingleton.PdfPageNumStatic = 0;
        }

        public void ResetLinkPageCount()
        {
            PageCounterSingleton.LinkPageCountStatic = 0;
        }

        public void ResetModPageNum()
        {
            PageCounterSingleton.ModPageNumStatic = 0;
        }

        public void ResetModuleVolume()
        {
            // A reset sets the module volume to 1, whereas IncrementModule sets it to 0.
            PageCounterSingleton.ModVolNumStatic = 1;
        }

        public string GetPublisherTempFilePath(string extension = ".tmp", string tempPath = null, string subfolder = null)
        { 
            // A bare extension such as "pdf" gets a leading dot, so the result ends in ".pdf".
            if (!extension.StartsWith("."))
                extension = "." + extension;

            var userTemp = Path.GetTempPath();

            // add the FinalContent sub folder if it is requested
            if (!StringHelper.IsNullOrEmpty(subfolder, true))
                userTemp = Path.Combine(userTemp, subfolder) + Path.DirectorySeparatorChar;

            // The user temp folder (plus any subfolder) is created even when a tempPath is
            // supplied, but tempPath itself is never created here.
            if (!Directory.Exists(userTemp))
                Directory.CreateDirectory(userTemp);

            // The trailing separator makes the GUID name below land inside tempPath rather than
            // being joined onto its last folder name.
            if ((tempPath != null) && !tempPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                tempPath = tempPath + Path.DirectorySeparatorChar;

            // The name is a new GUID followed by "_ipub", and ChangeExtension appends the
            // extension because that name has none, giving a path such as <temp>\<guid>_ipub.tmp.
            return Path.ChangeExtension((tempPath ?? userTemp) + Guid.NewGuid() + "_ipub", extension);
        }

        public int GetSectionPageNumber(IPubNode node)
        {
            var nodeId = GetSectionNodeId(node);

            // Returns 0 when the shared map is null or has no entry for the node's section.
            if (PageCounterSingleton.SectionPageNumbers != null && PageCounterSingleton.SectionPageNumbers.ContainsKey(nodeId))
            {
                return Convert.ToInt32(PageCounterSingleton.SectionPageNumbers[nodeId]);
            }

            return 0;
        }

        public long GetSectionNodeId(IPubNode node)
        {
            // Returns -1 when the node is not an unmerged outline with an attachment and has no
            // parent.
            var sectionNodeId = -1L;

            // An outline node with an attachment that is not merged (MergeTarget not above 0) is
            // its own section; other nodes use their parent as the section.
            if (node.IsOutlineWithAttachment() && !(node.Document.MergeTarget > 0))
            {
                sectionNodeId = node.ID;
            }
            else if (node.ParentNode != null)
            {
                sectionNodeId = node.ParentNode.ID;

                // the node could be the document node of a merged publishing node
                if (node.NodeType == NodeType.OutlineNode && node.Document.MergeTarget > 0 && node.ParentNode.ParentNode != null)
                {
                    sectionNodeId = node.ParentNode.ParentNode.ID;
                }
            }

            return sectionNodeId;
        }

        public void SetSectionPageNumber(IPubNode node, int pageNumber)
        {
            // Adds an entry or overwrites one for the section id worked out by GetSectionNodeId,
            // so nodes in the same section share one running page number.
            var nodeId = GetSectionNodeId(node);

            if (PageCounterSingleton.SectionPageNumbers != null && PageCounterSingleton.SectionPageNumbers.ContainsKey(nodeId))
            {
                PageCounterSingleton.SectionPageNumbers[nodeId] = pageNumber;
            }
            else
            {
                PageCounterSingleton.SectionPageNumbers.Add(nodeId, pageNumber);
            }
        }

        public void IncrementModule()
        {
            if (PageCounterSingleton.StaticModuleNumber < 5)
                PageCounterSingleton.StaticModuleNumber++;

            // The module volume restarts at 0, so the next IncrementModuleVolume brings it to 1.
            PageCounterSingleton.ModVolNumStatic = 0;
        }

        public void IncrementVolume()
        {
            PageCounterSingleton.VolumeNumStatic++;
        }
         

        public void IncrementModuleVolume()
        {
            PageCounterSingleton.ModVolNumStatic++;
        }

        public void SetTempFilePath(string tempPath)
        {
            TempFilePath = tempPath;
        }

        public void SetDmsContent(DmsContent dmsContent)
        {
            try
            {
                // The work is timed by the DMS log timer, and the meta repository is disposed once
                // the extension has been looked up.
                using (LogTimerFactory.DMSTimer(Log, "SetDmsContent"))
                {
                    using (IDmsMetaRepository metaRepository = ServiceHelper.GetDmsMetaRepository())
                    {
                        DmsFile = dmsContent.DmsFile;
                        ContentType = dmsContent.ContentType;
                        // The extension is mapped from the file's volume and content type;
                        // NonPdfFileExtension reads this value to decide whether IncrementPage can
                        // count the node's pages.
                        FileExtension = metaRepository.VolumeContentType2DosExt(dmsContent.DmsFile.Volume, dmsContent.ContentType);
                    }
                }
            }
            catch (Exception exception)
            {
                // The error is logged and then rethrown, so DmsFile or ContentType may already be
                // set when the exception reaches the caller.
                if (Log.IsErrorEnabled) Log.Error("SetDmsContent threw exception: ", exception);
                throw;
            }
        }

        public virtual void MergePage(IPageCounter mergedCounter)
        {
            // Example: this counter has DocPageCount 4 and the merged counter has 3; the merged
            // node is recorded as starting at 4, this counter's count becomes 7, and the merged
            // counter drops to 0.
            if (DocPageStarter.ContainsKey(mergedCounter.PubNode.ID))
            {
                DocPageStarter[mergedCounter.PubNode.ID] = DocPageCount;
            }
            else
            {
                DocPageStarter.Add(mergedCounter.PubNode.ID, DocPageCount);
            }

            var mergedSectionNodeId = GetSectionNodeId(mergedCounter.PubNode);

            if (PageCounterSingleton.SectionPageNumbers.ContainsKey(mergedSectionNodeId))
            {
                // Since the merged counter increment already took place in ProcessACN (where the merged counter was created), the merged section or 
                // page number for the merged node is ready and nothing needs to be done for it here, but since the pub node will be the actual node
                // that has multiple outline attachments, reference the section page as part of the merged counter node, so that it will not mistakenly
                // increment the section page by the number of pages of the attachment(s) when it increments the pages of the merged counter.

                if (PageCounterSingleton.SectionPageNumbers.ContainsKey(mergedCounter.PubNode.ParentNode.ID))
                {
                    PageCounterSingleton.SectionPageNumbers[mergedCounter.PubNode.ParentNode.ID] = PageCounterSingleton.SectionPageNumbers[mergedSectionNodeId];
                }
                else
                {
                    PageCounterSingleton.SectionPageNumbers.Add(mergedCounter.PubNode.ParentNode.ID, PageCounterSingleton.SectionPageNumbers[mergedSectionNodeId]);
                }
            }

            // Add the merged count to the current count because the current count hasn't been accounted for yet and set counter's page
            // count to 0 so that the counter doesn't double it's count for the merged node.
            DocPageCount += mergedCounter.DocPageCount;

            // The cast gives access to the protected setter; a merged counter that is not a
            // PageCounter keeps its own count.
            var counter = mergedCounter as PageCounter;
            if (counter != null)
                counter.DocPageCount = 0;
        }

        /// <summary>
        /// Returns the offset recorded by MergePage, or 0 when the node was never merged into this
        /// counter.
        /// </summary>
        public int GetDocumentStartPageNumber(IPageCounter mergedCounter)
        {
            if (DocPageStarter.ContainsKey(mergedCounter.PubNode.ID))
            {
                return DocPageStarter[mergedCounter.PubNode.ID];
            }

            return 0;
        }

        public virtual void IncrementPage(ILogWriter logger, bool checkDocPages)
        {
            // The running section page starts from this counter's SectionPageNum, not from the
            // value already stored for the section, and it is written back at the end.
            var sectionPage = SectionPageNum;

            if (NonPdfFileExtension)
            {
                // Non-PDF documents are only logged; none of the shared totals and no section page
                // number change for them.
                var warning = "Node {0}'s document page count could not be determined because it is a non-pdf document.";
                warning = string.Format(warning, PubNode.Name);
                logger.Write(warning, MessageSeverity.Information, warning);
            }
            else
            {
                if (checkDocPages && PubNode.GetDocument() != null)
                {
                    var pages = PubNode.PageCount;

                    // Compares the page count read from the file with the node's stored PageCount;
                    // on a mismatch DocPageCount is set to the stored PageCount, not to the file's
                    // count.
                    if (AbsoluteDocsPages != pages)
                    {
                        var e = "Node {0}'s document page count stored in the Publisher database is inconsistent with the file's page count.  " +
                                "This could happen if Update Document was never run on the node after a node was updated and saved.  " +
                                "Page counts may be different from the page counts listed in the client.  " +
                                "Automatically updating the node's page count in the database and continuing with publish job.";

                        e = string.Format(e, PubNode.Name);
                        logger.Write(e, MessageSeverity.Information, e);
                        DocPageCount = PubNode.PageCount;
                    }
                }

                // Most node types add DocPageCount to the publication, volume, volume-count, PDF
                // and module totals. Cover nodes and page-number-skip nodes advance only the PDF
                // page by one, and the link page count gathers pages that appear in the PDF but
                // are not numbered.
                switch (PubNode.NodeType)
                {
                    case NodeType.RootNode:
                        PageCounterSingleton.PubPageNumStatic += DocPageCount;
                        PageCounterSingleton.VolPageNumStatic += DocPageCount;
                        PageCounterSingleton.VolPageCountStatic += DocPageCount;
                        PageCounterSingleton.PdfPageNumStatic += DocPageCount;
                        PageCounterSingleton.ModPageNumStatic += DocPageCount;
                        sectionPage += DocPageCount;

                        var rootCoverNode = PubNode as INodeCoverPageNode;
                        // A root cover page that does not count as a page adds one link page.
                        if (rootCoverNode != null && !rootCoverNode.CoverPage.CountAsPage)
                        {
                            PageCounterSingleton.LinkPageCountStatic++;
                        }
                        break;

                    case NodeType.OutlineNode:
                        PageCounterSingleton.PubPageNumStatic += DocPageCount;
                        PageCounterSingleton.VolPageNumStatic += DocPageCount;
                        PageCounterSingleton.VolPageCountStatic += DocPageCount;
                        PageCounterSingleton.PdfPageNumStatic += DocPageCount;
                        PageCounterSingleton.ModPageNumStatic += DocPageCount;
                        sectionPage += DocPageCount;
                        break;

                    case NodeType.TableContentPublishingNode:

                        var table = PubNode as ITableNode;
                        if (table?.TableContent.PdfDocument != null)
                        {
                            // With a table PDF present the table's own PageCount is used instead
                            // of DocPageCount.
                            var pageCount = table.PageCount;

                            PageCounterSingleton.PubPageNumStatic += pageCount;
                            PageCounterSingleton.VolPageNumStatic += pageCount;
                            PageCounterSingleton.VolPageCountStatic += pageCount;
                            PageCounterSingleton.PdfPageNumStatic += pageCount;
                            PageCounterSingleton.ModPageNumStatic += pageCount;
                            sectionPage += pageCount;

                            if (PubNode.Publication.PubOptions.CountTablePage == false)
                            {
                                // When table pages are not counted, their pages also go to the
                                // link page count, using the cached file count from
                                // AbsoluteDocsPages.
                                PageCounterSingleton.LinkPageCountStatic += AbsoluteDocsPages;
                            }
                        }
                        else
                        {
                            // Without a table PDF, DocPageCount is added to every total except the
                            // publication page number.
                            PageCounterSingleton.VolPageNumStatic += DocPageCount;
                            PageCounterSingleton.VolPageCountStatic += DocPageCount;
                            PageCounterSingleton.PdfPageNumStatic += DocPageCount;
                            PageCounterSingleton.ModPageNumStatic += DocPageCount;
                            sectionPage += DocPageCount;
                        }

                        break;

                    // This node takes one PDF page but does not advance the publication, volume or
                    // module numbering.
                    case NodeType.PageNumberSkipNode:
                        PageCounterSingleton.PdfPageNumStatic += 1;
                        break;

                    case NodeType.Node:
                        PageCounterSingleton.PubPageNumStatic += DocPageCount;
                        PageCounterSingleton.VolPageNumStatic += DocPageCount;
                        PageCounterSingleton.VolPageCountStatic += DocPageCount;
                        PageCounterSingleton.PdfPageNumStatic += DocPageCount;
                        PageCounterSingleton.ModPageNumStatic += DocPageCount;

                        sectionPage += DocPageCount;

                        var coverNode = PubNode as ICoverNode;
                        if (coverNode != null && !coverNode.CountAsPage)
                        {
                            PageCounterSingleton.LinkPageCountStatic++; // don't count blank page added for odd/even page option or counted anywhere
                        }
                        break;

                    case NodeType.CoverNode:
                        PageCounterSingleton.PdfPageNumStatic += 1;
                        break;

                    case NodeType.ExternalReattachNode:
                        var outlineNode = PubNode as IOutlineNode;
                        // Pages are counted only for an outline node that has an attachment;
                        // otherwise nothing changes.
                        if (outlineNode != null && outlineNode.HasAttachment)
                        {
                            PageCounterSingleton.PubPageNumStatic += DocPageCount;
                            PageCounterSingleton.VolPageNumStatic += DocPageCount;
                            PageCounterSingleton.VolPageCountStatic += DocPageCount;
                            PageCounterSingleton.PdfPageNumStatic += DocPageCount;
                            PageCounterSingleton.ModPageNumStatic += DocPageCount;

                            sectionPage += DocPageCount;
                        }
                        break;
                }

                // Runs for every PDF node type, including those that left sectionPage unchanged.
                SetSectionPageNumber(PubNode, sectionPage);
            }
        }

        public void SetIsBeingPublished(long jobKey, IPublication publication)
        {
            // Retrieve and Set the node to be published information.
            IsBeingPublished = PubNode.NodeHistory.WasQueuedForJobKey(jobKey, publication);
        }
    }
}
