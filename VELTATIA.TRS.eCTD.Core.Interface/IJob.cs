namespace VELTATIA.TRS.eCTD.Core.Interface
{
    /// <summary>
    /// A job-queue job as the eCTD agents run it: its options and user, started and ended through
    /// the queue.
    /// </summary>
    public interface IJob
    {
        long Id { get; }
        string ApplicationName { get; }
        string UserName { get; }
        VELTATIA.TRS.Job.Interface.IJobOptions Options { get; }
        VELTATIA.TRS.Job.Interface.IJob Handle { get; }
        void Start();
        void End(bool success);
    }
}
