/*
 * Job states; the values skip 2, so a stored 2 matches no member.
 */
namespace VELTATIA.TRS.Viewer.Entity
{
    public enum JobStatus
    {
        Processing = 0,
        Completed = 1,
        Failed = 3,
        Completed_With_Error = 4,
        NotProcessed = 5,
        Processed = 6,
        Running = 7,
        Successful = 8
    }
}
