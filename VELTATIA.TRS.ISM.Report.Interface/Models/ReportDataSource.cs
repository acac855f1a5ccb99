using System.Collections.Generic;

namespace VELTATIA.TRS.ISM.Report.Interface.Models
{
    /// <summary>
    /// What a report returns: its columns, the rows of the requested page, the row count before
    /// paging, the nested detail columns, or an error message instead of data.
    /// </summary>
    public class ReportDataSource
    {
        public IEnumerable<ReportColumn> Columns { get; set; }

        public IEnumerable<object> Data { get; set; }

        public long Total { get; set; }

        public ReportDetailDataSource Detail { get; set; }

        public string ErrorMessage { get; set; }
    }
}
