/*
 * Pairs a field value with a color string in one plain object.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets
{
    public class PieAndBarColorChartModel
    {
        public string Field { get; set; }
        public string Color { get; set; }
    }
}
