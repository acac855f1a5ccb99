/*
 * A report title, plus a composite string.Format pattern for month-first, 24-hour timestamps.
 */
namespace VELTATIA.TRS.Viewer.Entity.Constant
{
    public class ReportConstants
    {
        public const string TMFViewingReport = "TMF Viewing Report";
        public const string DATETIMEFORMAT = "{0:MM/dd/yyyy HH:mm:ss}";
    }

}
