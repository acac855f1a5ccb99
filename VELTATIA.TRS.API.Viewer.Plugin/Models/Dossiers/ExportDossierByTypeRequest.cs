/*
 * Has the same shape as the region and status export requests, except that WidgetData holds
 * DossierTypeWidget entries, each a name with a total.
 */
using System.Collections.Generic;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    public class ExportDossierByTypeRequest
    {
        public List<string> Regions { get; set; }
        public string ExportType { get; set; }
        public string ImageChart { get; set; }
        public string HostName { get; set; }
        public List<DossierTypeWidget> WidgetData { get; set; }
    }
}
