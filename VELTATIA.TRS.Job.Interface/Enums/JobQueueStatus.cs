namespace VELTATIA.TRS.Job.Interface.Enums
{
    /// <summary>
    /// Status of a job queue entry, as stored in the job queue table.
    /// </summary>
    public enum JobQueueStatus
    {
        /// <summary>Queued; a new job row holds 0.</summary>
        Wait = 0,
        Waiting = Wait,
        Pending = Wait,
        InQueue = Wait,
        Ready = Wait,
        /// <summary>Taken by an agent.</summary>
        InProgress = 1,
        InProcess = InProgress,
        Processing = InProgress,
        Succeeded = 2,
        Completed = Succeeded,
        Failed = 3,
        /// <summary>Queued to run before the waiting jobs.</summary>
        Sendnow = 4
    }
}
