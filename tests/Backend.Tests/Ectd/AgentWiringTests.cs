using Microsoft.AspNetCore.Mvc.Testing;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.eCTD.Agent.Interface;
using Xunit;

namespace Backend.Tests.Ectd
{
    public class AgentWiringTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> _factory;

        public AgentWiringTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory;
        }

        // The start registers the application fed with the DTDs of the region, ICH and ELNEREN
        // packages the program exports (the licence stand-in refuses the regional ones), the
        // regional validation packages, and the agent over the application.
        [Fact]
        public void AgentServicesResolveOverTheApplicationOfTheStart()
        {
            var services = (IAgentServices)_factory.Services.GetService(typeof(IAgentServices));

            Assert.Same(_factory.Services.GetService(typeof(IAgentApplication)), services.AgentApplication);
            Assert.NotNull(_factory.Services.GetService(typeof(ITrsApplication)));
            Assert.Empty(services.AgentApplication.RegionDtdInfos);
            Assert.Null(services.AgentApplication.FindIchMefPackage("3.2"));
        }
    }
}
