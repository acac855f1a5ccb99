using VELTATIA.TRS.eCTD.Core.Interface.Agents;

namespace VELTATIA.TRS.eCTD.Agent.Interface.Compile
{
    /// <summary>
    /// A submission as the compile agent sees it; the compile application lists them as its
    /// submissions.
    /// </summary>
    public interface ICompileSubmission : ISubmissionBase
    {
    }
}
