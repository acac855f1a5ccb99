/*
 * Pairs a dossier key with the subtype and region used to classify it.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    public class ClassifyDossierParams
    {
        public long DossierKey { get; set; }
        public string Subtype { get; set; }
        public string Region { get; set; }
    }
}
