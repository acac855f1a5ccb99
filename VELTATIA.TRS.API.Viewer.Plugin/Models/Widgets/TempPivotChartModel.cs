/*
 * Pairs a field string with an integer total in one plain object.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets
{
    public class TempPivotChartModel
    {
        public string Field { get; set; }
        public int Total { get; set; }
    }
}
