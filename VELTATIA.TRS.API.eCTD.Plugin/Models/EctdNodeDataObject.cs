namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Identifies one tree node (leaf or folder) of an application's submission, as clients send it for copy, cut and paste.
    /// </summary>
    public class EctdNodeDataObject
    {
        public long ApplicationKey { get; set; }
        public long SubmissionKey { get; set; }
        public long LeafId { get; set; }
    }
}
