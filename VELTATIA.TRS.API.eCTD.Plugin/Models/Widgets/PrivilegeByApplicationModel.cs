/*
 * Abstract base holding an application key and name, a submission key and a region; derived row
 * types add their own fields.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets
{
    public abstract class PrivilegeByApplicationModel
    {
        public long ApplicationKey { get; set; }
        public string ApplicationName { get; set; }
        public long SubmissionKey { get; set; }
        public string Region { get; set; }
    }
}
