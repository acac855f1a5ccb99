using System.Collections.Generic;

namespace VELTATIA.TRS.ISM.Report.Interface.Models
{
    /// <summary>
    /// The columns of the nested rows each data row carries (in its "detail"/"Detail" field), and
    /// of the rows nested below those.
    /// </summary>
    public class ReportDetailDataSource
    {
        public IEnumerable<ReportColumn> Columns { get; set; }

        public ReportDetailDataSource Detail { get; set; }
    }
}
