namespace VELTATIA.TRS.ISM.Report.Interface.Models
{
    /// <summary>
    /// A sort the client asks for: the field (a ReportColumn.Field) and "asc" or "desc".
    /// </summary>
    public class SortDescription
    {
        public string Field { get; set; }

        public string Dir { get; set; }
    }
}
