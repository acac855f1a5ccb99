/*
 * Holds one comment record: its key, subject, Documment text, assigned user key, integer comment
 * status, dossier key and name, archive type, sequence number, creation date and file name. Names
 * differ from MyReviewViewModel (CommentKey versus Key, CreationDate versus CreatedDate), so
 * copying by property name will not match those pairs.
 */
using System;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets
{
    public class MyReviewViewModelDb
    {
        public long CommentKey { get; set; }
        public string Subject { get; set; }
        public string Documment { get; set; }
        public long AssignedUserkey { get; set; }
        public int CommentStatus { get; set; }
        public long DossierKey { get; set; }
        public string DossierName { get; set; }
        public string ArchiveType { get; set; }
        public string SequenceNumber { get; set; }
        public DateTime CreationDate { get; set; }
        public string FileName { get; set; }
    }
}
