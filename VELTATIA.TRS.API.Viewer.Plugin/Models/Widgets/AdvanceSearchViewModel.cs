/*
 * Names a widget and the advanced search it uses by key, together with its chart type, group-by,
 * row and column fields and a list of regions.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets
{
    public class AdvanceSearchViewModel
    {
        public string WidgetName { get; set; }
        public int AdvanceKey { get; set; }
        public string TypeChart { get; set; }
        public string GroupBy { get; set; }
        public string Row { get; set; }
        public string Column { get; set; }
        public List<string> Regions { get; set; }
    }
}
