using System;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.DossierManagement
{
    /// <summary>
    /// A dossier of a repository as the dossier management list shows it.
    /// </summary>
    public class DossierManagementItem
    {
        public long DossierKey { get; set; }
        public string Name { get; set; }
        public string Region { get; set; }
        public string DossierType { get; set; }
        /// <summary>
        /// In the user's time zone.
        /// </summary>
        public DateTime? LastCachingDate { get; set; }
        public bool Inactive { get; set; }
        /// <summary>
        /// The user has access to the dossier.
        /// </summary>
        public bool HasAccess { get; set; }
        public int SequenceCount { get; set; }
    }
}
