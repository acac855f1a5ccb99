/*
 * String constants that name dashboard widgets. The private constructor leaves the type as a
 * holder for these constants only. Several values equal the Name of widget classes, so the two
 * must stay the same.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public sealed class WidgetName
    {
        /// <summary>
        /// Private, so no instance can be created from outside; the constants are read through the
        /// type name.
        /// </summary>
        private WidgetName() { }

        /// <summary>
        /// As const fields, their values are copied into calling code at compile time, so other
        /// assemblies keep the old value until they are rebuilt.
        /// </summary>
        public const string MyJobQueue = "my-job-queue";
        public const string MyReview = "my-review";
        public const string DossierRegions = "dossier-regions";
        public const string RecentDossiers = "recent-dossiers";
        public const string PinnedDossiers = "pinned-dossiers";
        public const string SubmissionStatus = "submission-status";
        /// <summary>
        /// This value must stay equal to the Name of the matching widget, such as
        /// "submission-by-owner" or "year-over-year-dashboard"; changing only one side breaks the
        /// match.
        /// </summary>
        public const string JoqueueByType = "jobqueue-by-type";
        public const string JoqueueByRegion = "jobqueue-by-region";
        public const string DossiersProcessedByRegion = "dossiers-processed-by-region";
        public const string TopApplicationTypesThatTakeLongTime = "top-application-types-take-long-time";
        public const string SubmissionByMonth = "submission-by-month";
        public const string SubmissionByOwner = "submission-by-owner";

        public const string AutomationJobTimeTaken = "automation-job-time-taken";
        public const string YearOverYearDashboard = "year-over-year-dashboard";

    }
}
