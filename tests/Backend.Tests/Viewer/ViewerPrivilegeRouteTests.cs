/*
 * Sends requests through the host with a token the test signs itself, to show that the viewer's
 * configuration privilege filter reads the signed-in user's module 6 Administration grant. The
 * constructor sets the host's Tokens:Key to the key the test signs with, and Get signs each
 * request for the fresh user in _sid. Grant rewrites that user's grant between requests, so a
 * single test can watch the answer change.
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
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using Xunit;
using ObjectType = VELTATIA.TRS.Viewer.Entity.ObjectType;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The viewer's privilege filters through the program's host: the token's user is signed in before
    /// they run, so a user without the privilege is refused and one with it is let through.
    /// </summary>
    public class ViewerPrivilegeRouteTests : IClassFixture<WebApplicationFactory<Program>>
    {
        /// <summary>
        /// This key feeds both the host setting and the signing credentials; the HMAC signature
        /// validates only when the two match.
        /// </summary>
        private const string Key = "viewer-privilege-tests-signing-key-of-sixty-four-characters-0000";

        private readonly WebApplicationFactory<Program> _factory;
        /// <summary>
        /// A new user per test instance, so grants written here never reach other tests' users.
        /// </summary>
        private readonly string _sid = Db.DbTestSettings.NewUser();

        public ViewerPrivilegeRouteTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("Tokens:Key", Key));
        }

        /// <summary>Gives the test's user this viewer administration privilege only (module 6, as the filter reads it).</summary>
        private void Grant(ViewerAdminPrivileges privilege)
        {
            using (var connection = new Npgsql.NpgsqlConnection(Environment.GetEnvironmentVariable("ConnectionStrings__TRS50") ?? Db.DbTestSettings.DefaultConnectionString))
            {
                connection.Open();
                // The delete before the insert replaces any earlier grant, so after each call the
                // user holds exactly the one privilege given; the test relies on this to drop
                // System before Configuration is granted.
                var command = new Npgsql.NpgsqlCommand("DELETE FROM velvovo_aclentry WHERE userkey = @u AND objectkey = 6 AND objecttype = @t; INSERT INTO velvovo_aclentry (privilege, userkey, objectkey, objecttype) VALUES (@p, @u, 6, @t)", connection);
                command.Parameters.AddWithValue("p", (long)privilege);
                command.Parameters.AddWithValue("u", long.Parse(_sid));
                command.Parameters.AddWithValue("t", (long)ObjectType.Administration);
                command.ExecuteNonQuery();
            }
        }

        private async Task<HttpResponseMessage> Get(string path)
        {
            // Before every request, writes into the host's distributed cache an entry under the
            // value that the token's SessionId claim carries.
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            cache.SetString("privilege-session", "privilege-session");
            // HMAC-SHA512 over the UTF-8 bytes of the same key the host was given.
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            var claims = new[] { new Claim("SessionId", "privilege-session"), new Claim("sid", _sid), new Claim("nameid", "tester"), new Claim("website", "local"), new Claim("typ", "1") };
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            // The token has no issuer or audience and is valid from now for five minutes.
            request.Headers.Add("Authorization", "Bearer " + new JwtSecurityTokenHandler().WriteToken(
                new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials)));
            return await _factory.CreateClient().SendAsync(request);
        }

        #region Admin privilege filter
        [Fact]
        public async Task TheConfigurationPrivilegeFilterRefusesASignedInUserWithoutItAndLetsOneWithItThrough()
        {
            var refused = await Get("/api/viewer/ArchiveRepositoryManager/getAllArchiveRepositories");
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);

            Grant(ViewerAdminPrivileges.System);
            // System alone is not enough for this route.
            Assert.Equal(HttpStatusCode.Unauthorized, (await Get("/api/viewer/ArchiveRepositoryManager/getAllArchiveRepositories")).StatusCode);

            // Grant replaces System with Configuration, so this request succeeds with
            // Configuration alone.
            Grant(ViewerAdminPrivileges.Configuration);
            var allowed = await Get("/api/viewer/ArchiveRepositoryManager/getAllArchiveRepositories");
            Assert.Equal(HttpStatusCode.OK, allowed.StatusCode);
        }
        #endregion
    }
}
