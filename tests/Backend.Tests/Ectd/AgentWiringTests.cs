using System.Collections.Generic;
using System.IO;
using Unity;
using Unity.Lifetime;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Utility;
using VELTATIA.TRS.Common.ELNEREN.Package.Logic;
using VELTATIA.TRS.Common.ICH.Package.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Package.Logic;
using VELTATIA.TRS.Common.Region.Core.Package.Logic;
using VELTATIA.TRS.eCTD.Agent;
using VELTATIA.TRS.eCTD.Agent.Interface;
using Xunit;

namespace Backend.Tests.Ectd
{
    public class AgentWiringTests
    {
        // The registrations the start makes: the application fed with the DTDs that the region,
        // ICH and ELNEREN packages exported in the program register, the regional validation
        // packages, and the agent over the application.
        [Fact]
        public void AgentServicesResolveOverTheApplicationOfTheStart()
        {
            IUnityContainer Container = new UnityContainer();
            string program = typeof(TrsApplication).Assembly.Location;
            var pluginDirs = new List<string> { Path.GetDirectoryName(program) };
            string programDll = Path.GetFileName(program);

            Container.RegisterType<ILicenseService, LicenseService>("Regional", new ContainerControlledLifetimeManager());
            var trsApplication = new TrsApplication(Container);
            Container.RegisterInstance<ITrsApplication>(trsApplication);
            var regionDtds = Container.Resolve<RegisterAllRegionDTD>();
            trsApplication.AddDtdInfos(
                regionDtds.Register(Container, regionDtds.GetQualifiedClientMefPackages(pluginDirs, programDll)),
                new RegisterAllIchDTD().Register(Container, new ComposeIchDTDLocator().Compose(pluginDirs, programDll)),
                new RegisterAllElnerenDTD().Register(Container, new ComposeElnerenDTDLocator().Compose(pluginDirs, programDll)));
            var validationDtds = Container.Resolve<VELTATIA.TRS.Validation.Region.Core.Base.RegisterAllRegionDTD>();
            validationDtds.RegisterValidation(Container, validationDtds.GetQualifiedValidationClientMefPackages(pluginDirs, programDll));
            Container.RegisterType<IAgentApplication, AgentApplication>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IAgentServices, AgentServices>();

            var services = Container.Resolve<IAgentServices>();

            Assert.Same(Container.Resolve<IAgentApplication>(), services.AgentApplication);
            Assert.Empty(services.AgentApplication.RegionDtdInfos);
            Assert.Null(services.AgentApplication.FindIchMefPackage("3.2"));
        }
    }
}
