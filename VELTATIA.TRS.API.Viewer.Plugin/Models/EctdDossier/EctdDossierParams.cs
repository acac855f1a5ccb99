/*
 * Bundles a dossier key and region with the integer mode and Stage values and the Submission and
 * EctdApplication entities.
 */
using VELTATIA.TRS.Viewer.Ectd.Entity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.EctdDossier
{
    public class EctdDossierParams
    {
        public long DossierKey { get; set; }
        public string Region { get; set; }
        public int mode { get; set; }
        public int Stage { get; set; }
        public VELTATIA.TRS.Viewer.Ectd.Entity.Submission sub { get; set; }
        public VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplication application { get; set; }
    }
}
