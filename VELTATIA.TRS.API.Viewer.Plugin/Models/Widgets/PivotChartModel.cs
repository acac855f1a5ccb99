/*
 * One pivot chart entry holding the members A and B as strings, an integer Value and a Color
 * string.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets
{
    public class PivotChartModel
    {
        public string A { get; set; }
        public string B { get; set; }
        public int Value { get; set; }
        public string Color { get; set; }
    }
}
