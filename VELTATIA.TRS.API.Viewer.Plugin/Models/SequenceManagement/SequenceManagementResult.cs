/*
 * Response shape for one page of a dossier's sequences. NextPage tells the caller which page to
 * ask for next.
 */
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.SequenceManagement
{
    public class SequenceManagementResult
    {
        public long DossierKey { get; set; }

        public string DossierName { get; set; }

        public string RegionName { get; set; }

        public List<SequenceManagementDossierSubmission> SequenceList { get; set; }

        public int NextPage { get; set; }
    }

    public class SequenceManagementDossierSubmission
    {
        public long SubmissionKey { get; set; }

        public string SequenceNumber { get; set; }

        /// <summary>
        /// Nullable, so a sequence never modified or cached can carry null. The two string fields
        /// below carry the display text separately and are not derived from these dates here.
        /// </summary>
        public DateTime? LastModifiedDate { get; set; }

        public DateTime? LastCachedDate { get; set; }

        public bool Inactive { get; set; }

        public bool IsDeleted { get; set; }

        public bool HasAccess { get; set; }

        public string LastModifiedDateFormat { get; set; }

        public string LastCachedDateFormat { get; set; }
    }
}
