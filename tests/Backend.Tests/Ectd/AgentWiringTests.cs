using Microsoft.AspNetCore.Mvc.Testing;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.Common.Package.Interface;
using Unity;
using VELTATIA.TRS.eCTD.Agent.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using Xunit;
using static Backend.Tests.Dms.FileBaseCacheTests;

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

        // An index.xml whose version sits below a comment: the comment has no attributes and is
        // passed over on the way to the element that carries the version.
        [Fact]
        public void TheDataProcessorOfTheStartReadsTheDtdVersionPastAComment()
        {
            var container = (IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer));
            var index = new System.Xml.XmlDocument();
            index.LoadXml("<ectd><!-- module 1 --><m1-administrative-information-and-prescribing-information dtd-version=\"3.2\"/></ectd>");

            Assert.Equal("3.2", container.Resolve<IDataProcessor>().GetDtdVersion(index));
        }

        // An agent over a sequence releases the sequence when it is released itself.
        [Fact]
        public void ReleasingASubmissionAgentReleasesItsSequence()
        {
            bool released = false;
            var sequence = Fake<VELTATIA.TRS.Common.Core.Interface.ISubmission>.Create((m, a) => { released |= m.Name == "Dispose"; return null; });
            var agent = new VELTATIA.TRS.eCTD.Core.Base.Archive.Submission { Handle = sequence };

            agent.Dispose();

            Assert.True(released);
        }
    }
}
