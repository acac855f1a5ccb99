using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using VELTATIA.TRS.API.Viewer.Plugin;
using Xunit;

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
        public async Task UnknownRouteAnswersNotFound()
        {
            var response = await _factory.CreateClient().GetAsync("/no/such/route");
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        }
    }
}
