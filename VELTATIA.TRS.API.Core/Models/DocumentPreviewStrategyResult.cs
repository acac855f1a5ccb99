/*
 * Outcome of choosing how to preview a document: the strategy group, the PDF converter type, and
 * whether the document is a media file and of what media type.
 */
using VELTATIA.TRS.API.Core.Enums;
using VELTATIA.TRS.Common.PDF.Interface.Enums;

namespace VELTATIA.TRS.API.Core.Models
{
    public class DocumentPreviewStrategyResult
    {
        public DocumentPreviewStrategyGroup StrategyGroup { get; set; }
        public PdfConverterType PdfConverterType { get; set; }
        public bool IsMediaFile { get; set; }
        public MediaType MediaType { get; set; }
    }
}
