using System;
using System.Reflection;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.eCTD.Agent.Interface;

using log4net;

using Unity;

namespace VELTATIA.TRS.eCTD.Agent
{
    /// <summary>
    /// What the eCTD jobs (import, compile, clone) ask of the application that runs them: the
    /// packages of the loaded region, ICH and ELNEREN DTDs, and the eCTD applications, opened for
    /// the user a job runs for.
    /// </summary>
    public class AgentServices : IAgentServices
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IAgentApplication _agentApplication;

        [Dependency]
        public Func<IAgentApplication> GetAgentApplication { get; set; }

        [Dependency]
        public Func<IEctdApplication> CreateEctdApplication { get; set; }

        /// <summary>
        /// The running application, resolved on first read.
        /// </summary>
        public IAgentApplication AgentApplication
        {
            get
            {
                if (_agentApplication == null)
                {
                    _agentApplication = GetAgentApplication();
                }
                return _agentApplication;
            }
        }

        /// <summary>
        /// Opens the eCTD application of that name with the user's privileges on it; null when no
        /// application has the name.
        /// </summary>
        public IEctdApplication OpenEctdApplication(string name, IUser user)
        {
            var applications = CreateEctdApplication();
            if (!applications.Exists(name))
            {
                Log.Warn($"No eCTD application '{name}'");
                return null;
            }

            var application = applications.Open(name);
            if (application != null && user != null)
            {
                application.Privileges = application.GetPrivileges(user);
            }
            return application;
        }

        public Common.Region.Core.Package.Interface.IServerMefPackage FindRegionMefPackage(string region, string version)
        {
            return AgentApplication.FindRegionMefPackage(region, version) as Common.Region.Core.Package.Interface.IServerMefPackage;
        }

        public Common.ICH.Package.Interface.IServerMefPackage FindIchMefPackage(string version)
        {
            return AgentApplication.FindIchMefPackage(version) as Common.ICH.Package.Interface.IServerMefPackage;
        }

        public Common.ELNEREN.Package.Interface.IServerMefPackage FindElnerenMefPackage(string version)
        {
            return AgentApplication.FindElnerenMefPackage(version) as Common.ELNEREN.Package.Interface.IServerMefPackage;
        }
    }
}
