/*
 * Plain data holder that links a submission key and sequence number to a duplicate dossier name
 * and sequence, together with an application number.
 */
namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public class GroupSubmissionAddtionalData
    {
        public long SubmissionKey{ get; set; }
        public string SequenceNumber{ get; set; }
        public string DuplicateDossierName{ get; set; }
        public string DuplicateSequenceNumber{ get; set; }
        public string ApplicationNumber{ get; set; }
    }
}
