using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.AdvanceSearch
{
    /// <summary>
    /// Export request for an advanced search widget (HTML, Excel or CSV).
    /// </summary>
    public class ExportAdvanceSearchRequest
    {
        public int AdvanceSearchKey { get; set; }
        public string WidgetName { get; set; }
        public string WidgetTitle { get; set; }
        public List<string> Regions { get; set; }
        public string ExportType { get; set; }
        /// <summary>
        /// "Bar" or "Pie"; any other value is a pivot chart.
        /// </summary>
        public string TypeChart { get; set; }
        public string GroupBy { get; set; }
        public string Row { get; set; }
        public string Column { get; set; }
        /// <summary>
        /// Chart image sent by the client, as a string.
        /// </summary>
        public string ImageChart { get; set; }
        public string HostName { get; set; }
    }
}
