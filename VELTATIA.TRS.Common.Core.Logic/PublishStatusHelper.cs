using VELTATIA.TRS.Job.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Status of a publishing job as its job queue row holds it.
    /// </summary>
    public static class PublishStatusHelper
    {
        public enum Status
        {
            QUEUED = JobQueueStatus.Wait,
            STARTED = JobQueueStatus.InProgress,
            COMPLETED = JobQueueStatus.Succeeded,
            EXCEPTION = JobQueueStatus.Failed,
            /// <summary>Cancelling was asked for; the job has not stopped yet.</summary>
            CANCELLATIONREQUESTED = 5
        }
    }
}
