using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.IdentityModel.Tokens;
using VELTATIA.TRS.API.Viewer.Plugin;
using Xunit;

namespace Backend.Tests.Plugins
{
    /// <summary>
    /// The NeeS plugin's controllers answer through the program's host behind the session check:
    /// privileges through the plugin's named commands, the publisher variables, the product licence.
    /// </summary>
    public class NeesRouteTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private const string Key = "nees-route-tests-signing-key-of-sixty-four-characters-0000000000";

        private readonly WebApplicationFactory<Program> _factory;

        public NeesRouteTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("Tokens:Key", Key));
        }

        private string LiveToken()
        {
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            cache.SetString("nees-session", "nees-session");
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            var claims = new[] { new Claim("SessionId", "nees-session"), new Claim("sid", "1"), new Claim("nameid", "tester"), new Claim("website", "local"), new Claim("typ", "1") };
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials));
        }

        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, string json = null)
        {
            var request = new HttpRequestMessage(method, path);
            request.Headers.Add("Authorization", "Bearer " + LiveToken());
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            return await _factory.CreateClient().SendAsync(request);
        }

        [Fact]
        public async Task VolumeNamingVariablesIncludeTheVolumeNumber()
        {
            var response = await Send(HttpMethod.Get, "/api/nees/publicationpopupcommon/GetVariables/false/IsVolumeNamingVariable");
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            Assert.Contains("\"VN\"", body);
            Assert.Contains("Volume Number", body);
        }

        [Theory]
        [InlineData("/api/nees/accessprivilege/hasPrivilege/NoSuchCommand", "[]")]
        [InlineData("/api/nees/accessprivilege/hasPrivilege/CheckMissingVersionsCommandService", "[]")]
        public async Task AnUnknownOrUngrantedCommandGivesNoPrivilege(string path, string body)
        {
            var response = await Send(HttpMethod.Post, path, body);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("false", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AnUnknownCommandIsLeftOutOfTheAuthorizationAnswer()
        {
            var response = await Send(HttpMethod.Post, "/api/nees/adminprivilege/hasAuthorized", "[{\"functionality\":\"NoSuchCommand\"}]");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("{}", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ThePublisherFeatureIsRefusedByTheLicence()
        {
            var response = await Send(HttpMethod.Get, "/api/nees/adminprivilege/Publication");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("false", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task PrivilegesFromTheDbNeedOptions()
        {
            var response = await Send(HttpMethod.Post, "/api/nees/adminprivilege/Publication/privilegesfromdb", "[]");
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        [Fact]
        public async Task AFormatWithoutAnyValueIsAServerError()
        {
            var response = await Send(HttpMethod.Post, "/api/nees/publicationpopupcommon/GetAllVarsFromValueFormat", "[]");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        }

        [Fact]
        public async Task TheClusterNamesOfAJobTypeAnswerAsAList()
        {
            var response = await Send(HttpMethod.Get, "/api/nees/cluster/PUBLISH");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.StartsWith("[", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task NeesRoutesRefuseCallersWithoutASession()
        {
            var response = await _factory.CreateClient().GetAsync("/api/nees/publicationpopupcommon/GetVariables/false/IsVolumeNamingVariable");
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }
    }
}
