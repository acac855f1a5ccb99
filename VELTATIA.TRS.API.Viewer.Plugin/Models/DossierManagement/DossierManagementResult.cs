using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.DossierManagement
{
    /// <summary>
    /// One page of the dossiers of a repository; NextPage is -1 when there is no further page.
    /// </summary>
    public class DossierManagementResult
    {
        public List<DossierManagementItem> Dossiers { get; set; }
        public int NextPage { get; set; }
    }
}
