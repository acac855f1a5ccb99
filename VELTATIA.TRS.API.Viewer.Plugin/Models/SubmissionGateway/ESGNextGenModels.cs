/*
 * Request and result shapes for sending a dossier submission through a gateway, plus a record of a
 * sent submission. The request names the dossier and the submission by both key and text.
 * ESGSubmissionModel holds the center, type, acknowledgement status and three timestamps of one
 * submission.
 */
using System;
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.SubmissionGateway
{
    public class ESGNextGenRequest
    {
        public long DossierKey { get; set; }

        public string DossierName { get; set; }

        public long SubmissionKey { get; set; }

        public string Sequence { get; set; }

        public string Center { get; set; }

        public string SubmissionType { get; set; }

        public string Note { get; set; }

        public bool IsTestSubmission { get; set; }

        public string Region { get; set; }

        public string Type { get; set; }

        public string ArchivePath { get; set; }
    }

    public class ESGNextGenResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }
    }

    public class ESGSubmissionModel
    {
        public string CoreId { get; set; }

        public long SubmisionKey { get; set; }

        public string DossierName { get; set; }

        public string FDACenter { get; set; }

        public string FDASubmissionType { get; set; }

        public string ACKStatus { get; set; }

        /// <summary>
        /// These three DateTime fields are non-nullable, so an unset date reads as
        /// DateTime.MinValue. Callers can't use null to mean "not yet submitted".
        /// </summary>
        public DateTime CreatedDate { get; set; }

        public DateTime SubmittedDate { get; set; }

        public DateTime LastUpdate { get; set; }

        public string Description { get; set; }

        public bool IsTestSubmission { get; set; }
    }
}
