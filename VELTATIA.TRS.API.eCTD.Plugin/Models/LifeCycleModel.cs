/*
 * Describes one lifecycle entry of a leaf. It holds the title, submission id and number, leaf and
 * folder ids, operation, latest version label, href, full path and the DMS file, which starts
 * null.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class LifeCycleModel
    {
        public string Title { get; set; }
        public long SubmissionID { get; set; }
        public string SubmissionNumber { get; set; }
        public string LeafID { get; set; }
        public long FolderID { get; set; }
        public string Operation { get; set; }
        public string LatestVersionLabel { get; set; }
        public string HRef { get; set; }
        public string FullPath { get; set; }
        public DmsFileModel DmsFile { get; set; }
    }
}
