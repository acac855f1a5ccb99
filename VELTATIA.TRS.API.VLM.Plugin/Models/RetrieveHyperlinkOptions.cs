using VELTATIA.TRS.Common.PDF.Vlm.Enums;
using VELTATIA.TRS.Common.PDF.Logic;

namespace VELTATIA.TRS.API.VLM.Plugin.Models
{
    /// <summary>
    /// Request body selecting the links of one type of a document.
    /// </summary>
    public class RetrieveHyperlinkOptions
    {
        public DmsInfo DmsDocument { get; set; }
        public LinkType HyperlinkType { get; set; }
    }
}
