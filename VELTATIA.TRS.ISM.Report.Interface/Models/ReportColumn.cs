namespace VELTATIA.TRS.ISM.Report.Interface.Models
{
    /// <summary>
    /// A column of a report grid: the data field it shows, its (localized) title, and optionally
    /// its type ("date", "numeric") and width.
    /// </summary>
    public class ReportColumn
    {
        public string Field { get; set; }

        public string Title { get; set; }

        public string Type { get; set; }

        public int? Width { get; set; }
    }
}
