using VELTATIA.TRS.Common.PDF.Vlm.Models;

namespace VELTATIA.TRS.API.VLM.Plugin.Models
{
    /// <summary>
    /// Request body for converting a PDF document to XOD with the user's preferences.
    /// </summary>
    public class PdfToXodModel
    {
        public DmsVlmInfo DmsInfo { get; set; }
        public PreferenceInfoModel PreferenceInfo { get; set; }
    }
}
