using System.Collections.Generic;
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    /// <summary>
    /// Request to export report
    /// </summary>
    public class ExportDossierByStatusRequest
    {
        /// <summary>
        /// List of region
        /// </summary>
        public List<string> Regions { get; set; }
        /// <summary>
        /// type of report to export
        /// </summary>
        public string ExportType { get; set; }
        /// <summary>
        /// Chart image
        /// </summary>
        public string ImageChart { get; set; }
        /// <summary>
        /// Host name
        /// </summary>
        public string HostName  { get; set; }
        /// <summary>
        /// Data of widget
        /// </summary>
        public List<DossierByStatusModel> WidgetData { get; set; }
    }
}
