using VELTATIA.TRS.Common.PDF.Vlm.Models;

namespace VELTATIA.TRS.API.VLM.Plugin.Models
{
    /// <summary>
    /// A document and the page whose crop box is asked for.
    /// </summary>
    public class GetCropBoxRequestModel : DmsVlmInfo
    {
        public int PageNum { get; set; }
    }
}
