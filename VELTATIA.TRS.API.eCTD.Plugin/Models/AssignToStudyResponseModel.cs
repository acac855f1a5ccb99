using VELTATIA.TRS.API.Core.Models;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// The study a leaf was assigned to and the document content leaf made for it, or the error that stopped it.
    /// </summary>
    public class AssignToStudyResponseModel
    {
        public string StudyID { get; set; }
        public string StudyTitle { get; set; }
        public long StudyLeafKey { get; set; }
        public long StudyNodeGroupKey { get; set; }
        public long DocContentLeafKey { get; set; }
        public string DocContentTitle { get; set; }
        public string FileTag { get; set; }
        public string SiteId { get; set; }
        public string Href { get; set; }
        public ErrorMessage ErrorMessage { get; set; }
    }
}
