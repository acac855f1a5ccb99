using VELTATIA.TRS.Job.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    /// <summary>
    /// Status of a publishing job in the publication history, numbered as the job queue status.
    /// </summary>
    public enum JobStatus
    {
        New = JobQueueStatus.Wait,
        Running = JobQueueStatus.InProgress,
        Succeeded = JobQueueStatus.Succeeded,
        Failed = JobQueueStatus.Failed,
        /// <summary>Stopped on request (after <see cref="PublishStatusHelper.Status.CANCELLATIONREQUESTED"/>).</summary>
        Cancelled = 6
    }
}
