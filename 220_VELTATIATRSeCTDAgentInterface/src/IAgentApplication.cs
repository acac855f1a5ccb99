using VELTATIA.TRS.Common.Package.Interface;

namespace VELTATIA.TRS.eCTD.Agent.Interface
{
    /// <summary>
    /// The server-side (agent) application: finds the region, ICH and ELNEREN packages and lists
    /// the region DTDs, as ITrsApplication does for the client.
    /// </summary>
    public interface IAgentApplication : ITrsApplication
    {
    }
}
