/*
 * Names the dossiers to export by key, together with a host name.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    public class DossierListExportRequest
    {
        public long[] DossierKeyList { get; set; }
        public string HostName { get; set; }
    }
}
