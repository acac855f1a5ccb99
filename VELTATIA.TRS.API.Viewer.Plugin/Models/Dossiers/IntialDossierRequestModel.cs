using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    /// <summary>Intial dossier request model
    /// </summary>
    public class IntialDossierRequestModel
    {
        /// <summary>
        /// Gets or sets dossier key
        /// </summary>
        public long DossierKey { get; set; }
        /// <summary>
        /// Gets or sets LangCode value
        /// </summary>
        public string LangCode { get; set; }
        /// <summary>
        /// Gets or sets NextPage value
        /// </summary>
        public int NextPage { get; set; }
        /// <summary>
        /// Dossier type sent as text; it has no doc comment, unlike the members above.
        /// </summary>
        public string DossierType { get; set; }
    }
}
