/*
 * Carries a dossier key, submission number, read mode and dossier type as plain settable
 * properties.
 */
namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public class MetaDataDialogModel
    {
        public long DossierKey { get; set; }
        public string SubmissionNumber { get; set; }
        public string ReadMode { get; set; }
        public string DossierType { get; set; }
    }
}
