using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.Viewer.Agents.Interface
{
    /// <summary>A background job agent (discovery or caching) the job service runs and stops.</summary>
    public interface IAgent
    {
        JobType JobType { get; }

        void RunTask();

        void StopTask();
    }
}
