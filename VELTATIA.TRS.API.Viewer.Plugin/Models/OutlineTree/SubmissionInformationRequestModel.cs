/*
 * Identifies a submission by dossier key and sequence number, with a language code and dossier
 * type.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree
{
    public class SubmissionInformationRequestModel
    {
        public long DossierKey { get; set; }
        public string SequenceNumber { get; set; }
        public string LangCode { get; set; }
        public string DossierType { get; set; }
    }
}
