using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Metadata
{
    /// <summary>
    /// One submission of a dossier as the metadata dialog shows it: the sequence, its dates in the
    /// user's time zone and its eCTD and regional metadata (name and value, standard names first).
    /// </summary>
    public class SubmissionMetadataModel
    {
        public long DossierKey { get; set; }
        public string DossierName { get; set; }
        public string Region { get; set; }
        public string DossierType { get; set; }
        public int SubmissionKey { get; set; }
        public string SequenceNumber { get; set; }
        public string Description { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public DateTime LastCachedDate { get; set; }
        public string TimeZone { get; set; }
        public List<VELTATIA.TRS.Viewer.Ectd.Entity.Metadata> Metadata { get; set; } = new List<VELTATIA.TRS.Viewer.Ectd.Entity.Metadata>();
    }
}
