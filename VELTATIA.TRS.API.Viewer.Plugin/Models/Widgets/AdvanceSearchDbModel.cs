/*
 * Holds one advanced-search record for a dossier: region, type, subtype, repository or connection
 * name, correspondence value, status, dossier name, URL and sequence number. HasCorrespondence is
 * typed as a string, not a bool.
 */
using System;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets
{
    public class AdvanceSearchDbModel
    {
        public string Region { get; set; }
        public string Type { get; set; }
        public string Subtype { get; set; }
        public string RepositoryOrConnectionName { get; set; }
        public string HasCorrespondence { get; set; }
        public string Status { get; set; }
        public string DossierName { get; set; }
        public string URL { get; set; }
        public int SequenceNumber { get; set; }
    }
}
