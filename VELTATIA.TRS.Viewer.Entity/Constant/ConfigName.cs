/*
 * Dotted configuration key names. The keys use two different roots, so always look a key up
 * through its constant rather than rebuilding it from a prefix. For example, CACHINGINTERVAL is
 * "GARVANEX.Caching.Interval", while TaskManagement_Status is "VELTATIA.TaskManagement.Status".
 */
namespace VELTATIA.TRS.Viewer.Entity.Constant
{
    public class ConfigName
    {
        public const string Default = "GARVANEX.Default";
        public const string CorrespondenceDMS = "GARVANEX.Correspondence.DMS";
        public const string CorrespondenceFD = "GARVANEX.Correspondence.FD";
        public const string CorrespondenceVV = "GARVANEX.Correspondence.VV";

        public const string CACHINGINTERVAL = "GARVANEX.Caching.Interval";
        public const string CACHINGIDENTITY= "GARVANEX.Caching.Identity";
        public const string DOCBASE_CONFIGURATION = "VELTATIA.Documentum.Config";
        public const string AdminSubmissionGetWay = "VELTATIA.Submission.GetWay";

        public const string TaskManagement_Status = "VELTATIA.TaskManagement.Status";
        public const string TaskManagement_DueDate = "VELTATIA.TaskManagement.DueDate";
        public const string TaskManagement_AutoEscalateDueDate = "VELTATIA.TaskManagement.AutoEscalateDueDate";
        public const string TaskManagement_AutoReminder = "VELTATIA.TaskManagement.AutoReminder";
        public const string TaskManagement_AutoEscalteToUser = "VELTATIA.TaskManagement.AutoEscalteToUser";
        /// <summary>
        /// The value ends in Notification.NewSequenceGroup, which does not echo the member name, so
        /// trace this setting by its value.
        /// </summary>
        public const string TaskManagement_AutoAlertToGroup= "VELTATIA.TaskManagement.Notification.NewSequenceGroup";
    }
}
