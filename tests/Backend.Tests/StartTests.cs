using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Unity;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.API.Viewer.Plugin;
using Xunit;

// The program's settings (AppSetting) are one static collection that the start, the DB and the
// settings tests all write, so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    public class StartTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> _factory;

        public StartTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory;
        }

        [Fact]
        public void TheProgramsContainerServesTheDbAndDmsRepositories()
        {
            var container = (IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer));
            Assert.NotNull(container.Resolve<IDBVolumeRepository>());
            Assert.NotNull(container.Resolve<IDmsMetaRepository>());
        }

        [Fact]
        public void TheProgramsContainerServesTheClassesOfItsUnityConfiguration()
        {
            var container = (IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer));
            Assert.IsType<VELTATIA.TRS.Common.Core.Logic.TableArchiveService>(container.Resolve<VELTATIA.TRS.Common.Core.Interface.ITableArchiveService>());
        }

        [Fact]
        public async Task UnknownRouteAnswersNotFound()
        {
            var response = await _factory.CreateClient().GetAsync("/no/such/route");
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        }
    }
}
