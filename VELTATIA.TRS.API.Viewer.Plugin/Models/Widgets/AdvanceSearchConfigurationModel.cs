/*
 * Holds the settings of one advanced-search chart widget: the saved search it shows (by AdvanceKey
 * and AdvanceSearchName), its title and chart type, the column, row and group-by fields, and its
 * height and width. Colors pairs field values with color strings through PieAndBarColorChartModel.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets
{
    public class AdvanceSearchConfigurationModel
    {
        public string NameWidget { get; set; }
        public int AdvanceKey { get; set; }
        public string AdvanceSearchName { get; set; }
        public string Title { get; set; }
        public string TypeChart { get; set; }
        public string Column { get; set; }
        public string Row { get; set; }
        public string GroupBy { get; set; }
        public List<PieAndBarColorChartModel> Colors { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
    }
}
