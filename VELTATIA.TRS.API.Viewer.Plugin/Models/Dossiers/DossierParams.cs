/*
 * Bundles repository filters, a machine name, accepted dossier types, one dossier and the acting
 * user. Repository types and repository order are single strings, not lists.
 */
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    public class DossierParams
    {
        public string repositoryTypes { get; set; }
        public string repositoriesOrder { get; set; }
        public string machineName { get; set; }
        public System.Collections.ObjectModel.Collection<string> dossierTypes { get; set; }
        public Dossier dossier { get; set; }
        public TrsVwrUser user { get; set; }
    }
}
