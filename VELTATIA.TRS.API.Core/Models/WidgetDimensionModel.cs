namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// A widget's size on the dashboard grid, in columns and rows.
    /// </summary>
    public class WidgetDimensionModel
    {
        public int Cols { get; set; }
        public int Rows { get; set; }
    }
}
