using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.Package.Interface;
using IRegionDTDInfo = VELTATIA.TRS.Common.Win.Interface.IRegionDTDInfo;
using VELTATIA.TRS.eCTD.Agent.Interface;

namespace VELTATIA.TRS.eCTD.Agent
{
    /// <summary>
    /// The running application as the eCTD jobs reach it. The DTDs are the application's; the
    /// package of a DTD is the server package registered under the DTD's full name in its child
    /// container (the one the jobs work with), or else the application's client package.
    /// </summary>
    public class AgentApplication : IAgentApplication
    {
        private readonly IUnityContainer _container;
        private readonly ITrsApplication _application;

        public AgentApplication(IUnityContainer container, ITrsApplication application)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _application = application ?? throw new ArgumentNullException(nameof(application));
        }

        public IEnumerable<IRegionDTDInfo> RegionDtdInfos => _application.RegionDtdInfos;

        public IMefPackage FindRegionMefPackage(string region, string version)
        {
            return FindPackage(_application.RegionDtdInfos
                .FirstOrDefault(r => string.Equals(r.RegionName, region, StringComparison.OrdinalIgnoreCase) && r.RegionDTDVersion == version)?.FullName);
        }

        public IMefPackage FindIchMefPackage(string version)
        {
            return FindPackage(_application.IchDtdInfos.FirstOrDefault(i => i.IchDTDVersion == version)?.FullName);
        }

        public IMefPackage FindElnerenMefPackage(string version)
        {
            return FindPackage(_application.ElnerenDtdInfos.FirstOrDefault(e => e.ElnerenDTDVersion == version)?.FullName);
        }

        private IMefPackage FindPackage(string fullName)
        {
            if (string.IsNullOrEmpty(fullName) || !_container.IsRegistered<IUnityContainer>(fullName))
            {
                return null;
            }

            var child = _container.Resolve<IUnityContainer>(fullName);
            return child.IsRegistered<IServerMefPackage>(fullName)
                ? child.Resolve<IServerMefPackage>(fullName)
                : _application.FindMEFPackage(fullName);
        }
    }
}
