using System.IO;
using Unity;
using Unity.Lifetime;
using VELTATIA.TRS.Common.ELNEREN.Package.Logic;
using VELTATIA.TRS.Common.ICH.Package.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Package.Logic;
using VELTATIA.TRS.eCTD.Agent;
using VELTATIA.TRS.eCTD.Agent.Interface;
using Xunit;

namespace Backend.Tests.Ectd
{
    public class AgentWiringTests
    {
        // The registrations the start makes: the application fed with the DTDs that the ICH and
        // ELNEREN packages exported in the program register, and the agent over it.
        [Fact]
        public void AgentServicesResolveOverTheApplicationOfTheStart()
        {
            IUnityContainer container = new UnityContainer();
            string program = typeof(TrsApplication).Assembly.Location;
            var pluginDirs = new[] { Path.GetDirectoryName(program) };
            string pattern = Path.GetFileName(program);

            var application = new TrsApplication(container);
            container.RegisterInstance<ITrsApplication>(application);
            application.AddDtdInfos(null,
                new RegisterAllIchDTD().Register(container, new ComposeIchDTDLocator().Compose(pluginDirs, pattern)),
                new RegisterAllElnerenDTD().Register(container, new ComposeElnerenDTDLocator().Compose(pluginDirs, pattern)));
            container.RegisterType<IAgentApplication, AgentApplication>(new ContainerControlledLifetimeManager());
            container.RegisterType<IAgentServices, AgentServices>();

            var services = container.Resolve<IAgentServices>();

            Assert.Same(container.Resolve<IAgentApplication>(), services.AgentApplication);
            Assert.Empty(services.AgentApplication.RegionDtdInfos);
            Assert.Null(services.AgentApplication.FindIchMefPackage("3.2"));
        }
    }
}
