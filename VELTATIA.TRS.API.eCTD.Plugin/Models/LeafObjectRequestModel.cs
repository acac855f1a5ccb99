/*
 * Identifies one leaf node by its application, submission and leaf node keys.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class LeafObjectRequestModel
    {
        public long ApplicationKey { get; set; }
        public long SubmissionKey { get; set; }
        public long LeafNodeKey { get; set; }
    }
}
