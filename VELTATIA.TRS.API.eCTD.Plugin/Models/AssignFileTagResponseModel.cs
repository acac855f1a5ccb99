using VELTATIA.TRS.API.Core.Models;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Whether a document content leaf took the file tag and site, or the error that stopped it.
    /// </summary>
    public class AssignFileTagResponseModel
    {
        public bool IsSuccess { get; set; }
        public ErrorMessage ErrorMessage { get; set; }
    }
}
