using Unity;
using VELTATIA.TRS.Common.Package.Logic;
using VELTATIA.TRS.eCTD.Agent.Interface;

namespace VELTATIA.TRS.eCTD.Agent
{
    /// <summary>
    /// The running application as the eCTD jobs reach it: the packages of the loaded region, ICH
    /// and ELNEREN DTDs. One instance serves as both ITrsApplication and IAgentApplication, so the
    /// jobs see the packages the host registered.
    /// </summary>
    public class AgentApplication : TrsApplication, IAgentApplication
    {
        public AgentApplication(IUnityContainer container) : base(container)
        {
        }
    }
}
