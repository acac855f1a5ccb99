/*
 * Returns report text produced by IReportJob objects obtained from a factory that Unity fills
 * through the Dependency attribute, invoking the factory on every call.
 */
using VELTATIA.TRS.Validation.Core.Interface;
using Unity;
using VELTATIA.TRS.Job.Logic;
using System;
using System.Reflection;

namespace VELTATIA.TRS.API.Core.Business
{
    public class ReportBusiness
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger((System.Reflection.MethodBase.GetCurrentMethod().DeclaringType));

        #region Dependencies
        [Dependency]
        public Func<IReportJob> ReportJob { get; set; }

        [Dependency]
        public Func<JobQueueManagerDlgLogic> CreateJobQueueManagerDlgLogic { get; set; }
        #endregion

        #region Methods
        public string GetPreviewJob(long jobKey)
        {
            string stringReport = string.Empty;

            // A key of zero or less skips the job and yields an empty string rather than an error;
            // GetChecklist follows the same rule.
            if (jobKey > 0)
            {
                stringReport = ReportJob().PreviewReport(jobKey);
            }

            return stringReport;
        }

        public string GetChecklist(long jobKey)
        {
            string stringReport = string.Empty;

            if (jobKey > 0)
            {
                stringReport = ReportJob().ChecklistReport(jobKey);
            }

            return stringReport;
        }

        public string GetDocumentMatrix(string region, string version)
        {
            // There is no argument check here: region and version go to the job unchanged.
            string stringReport = ReportJob().GetDocumentMatrix(region, version);

            return stringReport;
        }
        #endregion
    }
}
