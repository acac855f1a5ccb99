using VELTATIA.TRS.API.Viewer.Plugin.Models.Admin;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Agent
{
    /// <summary>
    /// Outcome of the manual discovery of one sequence.
    /// </summary>
    public class ManualDicoveryEctdResult
    {
        public string SubmssionSequence { get; set; }
        public DiscoerySubmisionResult Result { get; set; }
    }
}
