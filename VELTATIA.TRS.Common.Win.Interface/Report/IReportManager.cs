using System.Collections;

namespace VELTATIA.TRS.Common.Win.Interface.Report
{
    /// <summary>
    /// The reports a user or group may run.
    /// </summary>
    public interface IReportManager
    {
        ArrayList GetReports(long securityObjectId, bool isCombined);

        void SaveReports(long securityObjectId, string securityObjectName, string reportKey, string reportName, bool isChecked);
    }
}
