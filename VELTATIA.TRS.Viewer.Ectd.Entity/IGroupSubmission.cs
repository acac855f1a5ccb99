/*
 * Pairs a group's primary submission with its non-primary submission.
 */
namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public interface IGroupSubmission
    {
        Submission PrimarySubmission { get; set; }

        Submission NonPrimarySubmission { get; set; }
    }
}
