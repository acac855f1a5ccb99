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

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The viewer's job and caching controllers answer through the program's host; a call without a
    /// signed token is refused before it reaches them.
    /// </summary>
    public class ViewerBusinessRouteTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private const string Key = "viewer-business-route-tests-signing-key-of-sixty-four-chars-0000";

        private readonly WebApplicationFactory<Program> _factory;

        public ViewerBusinessRouteTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("Tokens:Key", Key));
        }

        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, string json = null, bool signed = true)
        {
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            cache.SetString("viewer-session", "viewer-session");
            var request = new HttpRequestMessage(method, path);
            if (signed)
            {
                var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
                var claims = new[] { new Claim("SessionId", "viewer-session"), new Claim("sid", "1"), new Claim("nameid", "tester"), new Claim("website", "local"), new Claim("typ", "1") };
                request.Headers.Add("Authorization", "Bearer " + new JwtSecurityTokenHandler().WriteToken(
                    new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials)));
            }

            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            return await _factory.CreateClient().SendAsync(request);
        }

        #region Error paths
        [Theory]
        [InlineData("/api/viewer/JobView/IsAllLogSuccess/1")]
        [InlineData("/api/viewer/CachingJob/getdifftime")]
        public async Task AnUnsignedCallIsRefused(string path)
        {
            var response = await Send(HttpMethod.Get, path, signed: false);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }
        #endregion
    }
}
