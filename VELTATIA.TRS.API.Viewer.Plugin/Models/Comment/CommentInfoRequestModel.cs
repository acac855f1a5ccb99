namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Comment
{
    public class CommentInfoRequestModel
    {
        public long DossierKey { get; set; }
        public long CommentId { get; set; }
        public string DossierType { get; set; }
    }
}
