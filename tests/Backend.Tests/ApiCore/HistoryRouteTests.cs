/*
 * Drives the Admin plugin's history routes through the program's real host with a signed bearer
 * token. Send first puts the session id into the host's distributed cache, then signs a
 * five-minute token with the same key the host is given, so each request passes authentication and
 * reaches the route. The theories then check how an unknown history type and a parseable but
 * unserved one are answered.
 */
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

namespace Backend.Tests.ApiCore
{
    /// <summary>
    /// The Admin plugin's history routes answer through the program's host once the API core
    /// registers the resource service their business reads the action texts from.
    /// </summary>
    public class HistoryRouteTests : IClassFixture<WebApplicationFactory<Program>>
    {
        /// <summary>
        /// The host setting and the signer share this text, so both sides hold the same key; its 64
        /// ASCII characters give a 512-bit key, the hash size of HMAC-SHA512.
        /// </summary>
        private const string Key = "history-route-tests-signing-key-of-sixty-four-characters-0000000";

        private readonly WebApplicationFactory<Program> _factory;

        // The route formats the dates for the signed-in user, so the token names a user row of its own.
        private readonly string _sid = Db.DbTestSettings.NewUser();

        public HistoryRouteTests(WebApplicationFactory<Program> factory)
        {
            // xUnit builds a new class instance per test, so every test gets its own derived
            // factory whose token key matches Key.
            _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("Tokens:Key", Key));
        }

        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, string json = null)
        {
            // The cache entry's key is the same text as the token's SessionId claim, so the claim
            // has a matching session in the host's cache.
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            cache.SetString("history-session", "history-session");
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            // Only sid varies between instances; the other claims are fixed values shared by every
            // request of this class.
            var claims = new[] { new Claim("SessionId", "history-session"), new Claim("sid", _sid), new Claim("nameid", "tester"), new Claim("website", "local"), new Claim("typ", "1") };
            var request = new HttpRequestMessage(method, path);
            request.Headers.Add("Authorization", "Bearer " + new JwtSecurityTokenHandler().WriteToken(
                new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials)));
            if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            return await _factory.CreateClient().SendAsync(request);
        }

        #region History of a type
        [Theory]
        [InlineData("/api/admin/History/GetHistoryList/1/NoSuchType")]
        [InlineData("/api/admin/History/ExportHistory/NoSuchType/General/1")]
        public async Task AnUnknownHistoryTypeIsABadRequest(string path)
        {
            // Both the list route and the export route must answer 400 for a type name that can't
            // be parsed.
            var response = await Send(HttpMethod.Get, path);
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        [Theory]
        [InlineData("/api/admin/History/GetHistoryList/1/User")]
        public async Task OnlyConfigurationHistoryIsServed(string path)
        {
            var response = await Send(HttpMethod.Get, path);
            // User is a valid type name but not a served one: the route fails with 500, and the
            // body must lack the parse message, which shows the failure comes after the type name
            // was parsed.
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.DoesNotContain("Can't parse HistoryType to SubjectType", await response.Content.ReadAsStringAsync());
        }
        #endregion
    }
}
