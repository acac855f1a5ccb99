/*
 * Plain request shapes for dossier management: one names a repository and page with a refresh
 * flag, and the other carries inactive flags for a list of dossiers.
 */
using VELTATIA.TRS.Viewer.Ectd.Entity;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.DossierManagement
{
    public class DossierManagementRequest
    {
        public int RepositoryKey { get; set; }
        public int PageNumber { get; set; }
        public bool IsRefresh { get; set; }
    }    

    public class DossierManagementInactiveRequest
    {
        public int RepositoryKey { get; set; }
        /// <summary>
        /// Each entry carries its own flag, so one list may hold both true and false values.
        /// </summary>
        public List<DossierManagementInactive> InactiveDossiers { get; set; }
    }
    public class DossierManagementInactive
    {
        public long DossierKey { get; set; }
        public string DossierName { get; set; }
        public bool Inactive { get; set; }
    }
}
