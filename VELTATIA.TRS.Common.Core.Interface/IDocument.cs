using System;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// A published document bound to a store rendition, with page range, master page and output
    /// options.
    /// </summary>
    public interface IDocument: INamedObject, IIdObject, IDisposable, IWCFObject<IpubDocument>
    {
        IMasterPage MasterPage { get; set; }
        IDmsRendition DmsRendition { get; set; }
        /// <summary>
        /// A key, not an object reference.
        /// </summary>
        long MergeTarget { get; set; }
        bool IsNewerVersionAvailable { get; set; }
        bool IsDraft { get; set; }
        string GetLatestDmsVersionLabel(DmsFile dmsFile);
        bool CheckNewerVersionAvailable();
        /// <summary>
        /// Retrieves the number of pages for the DmsRendition object that
        /// corresponds to the present document.
        /// </summary>
        /// <returns>an integer value representing the number of pages of the
        /// rendition.
        /// </returns>
        int PdfPageCount { get; }
        string BindVersion { get; }
        IDmsDocument DmsDocument { get; }
        IDmsVersion BindDmsVersion { get; }
        MasterPageType MasterPageType { get; set; }
        string OutputPDFVersion { get; set; }
        BookmarkType BookmarkType { get; set; }
        bool IsSplit { get; set; }
        /// <summary>
        /// Page bounds are ints, like PdfPageCount, not the nullable long of
        /// IDmsRendition.PageCount.
        /// </summary>
        int StartPage { get; set; }
        int EndPage { get; set; }
        bool IsDeleted { get; set; }
        IDocument Clone();
        DmsFile GetDmsFile();
        IDocument GetDocument(long documentKey);
        /// <summary>
        /// Pass a DmsFile already retrieved to reuse it instead of the parameterless overload.
        /// </summary>
        bool CheckNewerVersionAvailable(DmsFile dmsFile);
    }
}
