/*
 * Plain data holder that pairs a source leaf, given by leaf id, submission id and sequence number,
 * with the leaf it references in a named dossier and sequence. It also keeps that target's title,
 * link, extension and path. It has no behavior, and every property starts at its default.
 */
namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public class DocumentReference
    {
        public string SourceLeafId { get; set; }
        public long SourceSubmissionId { get; set; }
        public string SourceSequenceNumber { get; set; }
        public string ReferenceLeafId { get; set; }
        public string ReferenceDossierName { get; set; }
        public string ReferenceSequenceNumber { get; set; }
        public string ReferenceTitle { get; set; }
        public string ReferenceXlinkHref { get; set; }
        public string CouCode { get; set; }
        public string ReferenceExtension { get; set; }
        public int ScanStatus { get; set; }

        public string FullPath { get; set; }
        public string UpdatedTitle { get; set; }
        public string ReferenceDocName { get; set; }

        public string ReferenceCOULeafId { get; set; }
    }
}
