/*
 * Presents one review item: its key, subject, Documment text, status string, dossier key and name,
 * archive type, sequence number, creation date, repository key and dossier type. Its status is a
 * string, unlike the integer CommentStatus in MyReviewViewModelDb.
 */
using System;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets
{
    public class MyReviewViewModel
    {
        public long Key { get; set; }
        public string Subject { get; set; }
        public string Documment { get; set; }
        public string Status { get; set; }
        public long DossierKey { get; set; }
        public string DossierName { get; set; }
        public string ArchiveType { get; set; }
        public string SequenceNumber { get; set; }
        public DateTime CreatedDate { get; set; }
        public long RepositoryKey { get; set; }
        public string DossierType { get; set; }
    }
}
