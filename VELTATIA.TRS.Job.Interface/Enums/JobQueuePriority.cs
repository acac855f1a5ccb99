namespace VELTATIA.TRS.Job.Interface.Enums
{
    /// <summary>
    /// Priority of a job queue entry; higher runs first.
    /// </summary>
    public enum JobQueuePriority
    {
        Low = -2,
        BelowNormal = -1,
        /// <summary>A null database value reads as Normal.</summary>
        Normal = 0,
        AboveNormal = 1,
        High = 2
    }
}
