/*
 * Carries a dossier key and name, the selected submission, the loaded Dossier entity, an error
 * message and yes/no checks on access, support, dossier kind, caching and download. Any flag that
 * is never assigned reads as false.
 */
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.NoneOutlineTree
{
    /// <summary>
    /// Model to produce list of ectd sequence for a given non-ectd dossier
    /// </summary>
    public class NoneOutlineModel
    {
        /// <summary>
        /// Filter
        /// </summary>
        public long DossierKey { get; set; }

        public string DossierName { get; set; }
        public string SelectedSub { get; set; }
        /// <summary>
        /// NumberDossierNameMatch is a count, not a flag. It is 0 both when no dossier name matched
        /// and when no count was stored, so the two cases look alike.
        /// </summary>
        public int NumberDossierNameMatch { get; set; }
        public string ErrorMessage { get; set; }
        public bool CanAccessDossier { get; set; }
        public bool CanGetDossier { get; set; }
        public bool IsSupportedDossier { get; set; }
        public bool IsValidInput { get; set; }
        public bool IsDmsTypeSupport { get; set; }
        public bool IsNonEctdDossier { get; set; }
        public bool IsEctdDossier { get; set; }
        public bool CanAccessVolume { get; set; }
        public bool CanAccessDossierLocation { get; set; }
        public bool IsDossierCached { get; set; }
        public bool CanAccessToSubmissions { get; set; }
        public bool IsContainsUnSupportDtd { get; set; }
        public bool IsContainsNPSubNotCached { get; set; }
        public VELTATIA.TRS.Viewer.Entity.DossierView.Dossier DossierEntity { get; set; }
        public bool IsEnableDownload { get; set; }
    }
}
