using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    /// <summary>Initial dossier model
    /// </summary>
    public class IntialDossierModel
    {
        /// <summary>
        /// Gets or sets Next Page value
        /// </summary>
        public int NextPage { get; set; }
    }
}
