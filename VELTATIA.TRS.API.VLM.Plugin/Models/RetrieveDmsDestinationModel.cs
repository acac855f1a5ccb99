using VELTATIA.TRS.Common.PDF.Logic;

namespace VELTATIA.TRS.API.VLM.Plugin.Models
{
    /// <summary>
    /// Request body for resolving a destination file, relative to the source document, to its DMS
    /// document.
    /// </summary>
    public class RetrieveDmsDestinationModel
    {
        public DmsInfo DmsInfo { get; set; }
        public string FullDestFile { get; set; }
    }
}
