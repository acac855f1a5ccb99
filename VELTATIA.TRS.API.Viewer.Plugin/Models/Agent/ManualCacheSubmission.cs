using System;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Agent
{
    /// <summary>
    /// A sequence of a dossier found by manual discovery, with its index and regional files.
    /// </summary>
    public class ManualCacheSubmission
    {
        public string SequenceNumber { get; set; }
        public string DossierType { get; set; }
        public string RegionName { get; set; }
        public string IndexPath { get; set; }
        public string IndexObjectId { get; set; }
        public string RegionalPath { get; set; }
        public string RegionalObjectId { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public string LastModifiedDateFormat { get; set; }
        public DateTime LastCachedDate { get; set; }
        public int ErrorCode { get; set; }
    }
}
