/*
 * Holds PDF viewer and output settings: initial view, page layout and magnification, thumbnail
 * removal, link magnification and text colour, two VLM link inclusion flags, output version and
 * web optimization. Most of these are strings passed through as given, so no value is checked or
 * converted here.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PubOptionPDFModel
    {
        public string PdfInitialShow { get; set; }
        public string PdfInitialPageLayout { get; set; }
        public string PdfInitialMagnification { get; set; }
        public bool PdfRemovePageThumbnails { get; set; }
        public string PdfLinkMagnification { get; set; }
        /// <summary>
        /// The link text colour is kept as a string, so its format is whatever the caller supplies.
        /// </summary>
        public string PdfLinkTextColor { get; set; }
        public bool IncludeStandaloneVLMLinks { get; set; }
        public bool IncludePublisherVLMLinks { get; set; }
        public string PdfOutputVersion { get; set; }
        public bool PdfWebOptimization { get; set; }
        public bool IsChange { get; set; }

        /// <summary>
        /// Each of the ten parameters maps to the property of the same name; IsChange has no
        /// parameter and is false after construction.
        /// </summary>
        public PubOptionPDFModel(string pdfInitialShow, string pdfInitialPageLayout, string pdfInitialMagnification,
                                 bool pdfRemovePageThumbnails, string pdfLinkMagnification, string pdfLinkTextColor,
                                 bool includeStandaloneVLMLinks, bool includePublisherVLMLinks, string pdfOutputVersion,
                                 bool pdfWebOptimization) {
            PdfInitialShow = pdfInitialShow;
            PdfInitialPageLayout = pdfInitialPageLayout;
            PdfInitialMagnification = pdfInitialMagnification;
            PdfRemovePageThumbnails = pdfRemovePageThumbnails;
            PdfLinkMagnification = pdfLinkMagnification;
            PdfLinkTextColor = pdfLinkTextColor;
            IncludeStandaloneVLMLinks = includeStandaloneVLMLinks;
            IncludePublisherVLMLinks = includePublisherVLMLinks;
            PdfOutputVersion = pdfOutputVersion;
            PdfWebOptimization = pdfWebOptimization;
        }

        public PubOptionPDFModel()
        {
        }
    }
}
