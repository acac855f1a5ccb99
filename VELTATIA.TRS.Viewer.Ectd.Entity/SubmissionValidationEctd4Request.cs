/*
 * A flat request for a validation run: submission location and DTD, the chosen profile, switches
 * for PDF and schema checks, product and ICH version, and the keys naming the dossier and
 * submission. Unlike SubmissionValidation it has no category map, no ValidatedModules field and no
 * methods.
 */
namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public class SubmissionValidationEctd4Request
    {
        public string SubmissionLocation { get; set; }

        public string SubmissionDtd { get; set; }

        public string ProfileRegion { get; set; }
        
        public long ProfileId { get; set; }

        public string ProfileName { get; set; }

        public bool IncludePdfValidation { get; set; }

        public bool IncludeSchemaValidation { get; set; }

        public long ProductId { get; set; }

        public string IchVersion { get; set; }

        public string DestinationApplication { get; set; }

        public long DossierKey { get; set; }

        public string SequenceNumber { get; set; }

        public string DossierName { get; set; }

        public long SubmissionKey { get; set; }
    }
}
