/*
 * Requests a region report export with the regions, export type, chart image as a string, host
 * name and per-region widget totals.
 */
using System.Collections.Generic;
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    public class ExportDossierByRegionRequest
    {
        public List<string> Regions { get; set; }
        public string ExportType { get; set; }
        public string ImageChart { get; set; }
        public string HostName  { get; set; }
        public List<RegionTypeWidget> WidgetData { get; set; }
    }
}
