/*
 * Response with per-type totals and per-month rows. Both use fully qualified types from the
 * SubmissionByMonthWidget namespace, and both lists stay null until set.
 */
using System.Collections.Generic;


namespace VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets
{
    public class SubmissionByMonthResponse
    {
        public List<VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets.SubmissionByMonthWidget.SubmissionByMonthDataModel> TotalByType { get; set; }
        public List<VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets.SubmissionByMonthWidget.SubmissionByMonthType> TypeData { get; set; }
    }
}
