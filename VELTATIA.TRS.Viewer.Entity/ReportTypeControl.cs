/*
 * Report kinds stored in a 16-bit short instead of the default int.
 */
namespace VELTATIA.TRS.Viewer.Entity
{
    public enum ReportTypeControl : short
    {
        AuditTrailReport = 0,
        CachingJobReport = 1
    }
}
