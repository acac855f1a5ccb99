using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using System.Collections;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Keeps track of the page, volume and module numbering for one pub node while it is being
    /// published.
    /// </summary>
    public interface IPageCounter
    {
        /// <summary>
        /// Job this counter belongs to; CreatePageCounter takes it along with the node.
        /// </summary>
        IJob Job { get; set; }
        IVolume NodeVolume { get; }
        /// <summary>
        /// When true, unused pages have been deleted and should not add to the counts.
        /// </summary>
        bool IsUnusedPageDeleted { get; set; }
        /// <summary>
        /// Module page number, the only page counter with a public setter; ResetModPageNum sets it
        /// back.
        /// </summary>
        int ModPageNum { get; set; }
        int SectionPageNum { get; }
        IPubNode PubNode { get; }
        int PubPageNum { get; }
        int VolumePageNum { get; }
        int LinkPageCounter { get; }
        int PdfPageNum { get; }
        int ModulePageNum { get; }
        /// <summary>
        /// Page count of the document and the offset where it starts; the absolute start and end
        /// pages are reckoned from these.
        /// </summary>
        int DocPageCount { get; }
        int DocPageOffset { get; }
        int AbsoluteDocsPages { get; }
        int AbsoluteStartPage { get; }
        int AbsoluteEndPage { get; }
        int ModuleNumber { get; }
        int VolumeNumber { get; set; }
        int ModuleVolumeNumber { get; set; }

        /// <summary>
        /// Gets the Temp File path.
        /// </summary>
        string TempFilePath { get; }
        /// <summary>
        /// Gets the Dms File
        /// </summary>
        DmsFile DmsFile { get; }
        /// <summary>
        /// Whether dms file exist.
        /// </summary>
        bool IsDmsFileExist { get; set; }
        /// <summary>
        /// holder for extra information.
        /// </summary>
        object Tag { get; set; }
        /// <summary>
        /// Content type of the original dms file over storing it
        /// as a .tmp extension.
        /// </summary>
        string ContentType { get; set; }
        /// <summary>
        /// File extension of the actual dms file.  This is different from
        /// the TempFile path which ends in a .tmp extension.
        /// </summary>
        string FileExtension { get; set; }
        /// <summary>
        /// Retrieves whether the file extension stored is PDF.
        /// This will not call out to the database for performance.
        /// </summary>
        bool NonPdfFileExtension { get; }
        bool IsBeingPublished { get; }
        /// <summary>
        /// Map shared by counters; CreatePageCounter passes it to every new counter so that merged
        /// counters can look each other up.
        /// </summary>
        System.Collections.DictionaryBase PageCounterMap { get; }

        

        /// <summary>
        /// Location of the local .tmp copy of the dms file; FileExtension keeps the real extension.
        /// </summary>
        void SetTempFilePath(string tempPath);
        void SetDmsContent(DmsContent dmsContent);

        /// <summary>
        /// Folds the pages of a merged document's counter into this one; GetDocumentStartPageNumber
        /// gives where that document begins.
        /// </summary>
        void MergePage(IPageCounter mergedCounter);
        int GetDocumentStartPageNumber(IPageCounter mergedCounter);
        /// <summary>
        /// Moves the page numbers on by one; checkDocPages asks for the document page count to be
        /// checked as well.
        /// </summary>
        void IncrementPage(ILogWriter logger, bool checkDocPages);
        void SetIsBeingPublished(long jobKey, IPublication publication);
        /// <summary>
        /// Builds a temp path for the publisher; the extension defaults to .tmp, and tempPath and
        /// subfolder are optional.
        /// </summary>
        string GetPublisherTempFilePath(string extension = ".tmp", string tempPath = null, string subfolder = null);
        void SaveVolumePageCount();

        /// <summary>
        /// Makes a counter for another node that shares the same map and job.
        /// </summary>
        IPageCounter CreatePageCounter(IPubNode node, System.Collections.DictionaryBase pageCounterMap, IJob job);
        int GetSectionPageNumber(IPubNode node);
        long GetSectionNodeId(IPubNode node);
        void SetSectionPageNumber(IPubNode node, int pageNumber);
        /// <summary>
        /// Each Reset call zeroes a single counter, used at volume, module or link boundaries; each
        /// Increment moves the number on by one.
        /// </summary>
        void ResetVolPageNum();
        void ResetPdfPageNum();
        void ResetLinkPageCount();
        void ResetModPageNum();
        void ResetModuleVolume();
        void IncrementModule();
        void IncrementVolume();
        void IncrementModuleVolume();
    }
}
