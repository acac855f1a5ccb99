/*
 * Holds a submission key as an int.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.UserManegerment
{
    public class Submission
    {
        public int SubmissionKey { get; set; }
    }
}
