/*
 * Gives route tests a host set up with the test's signing key, a fresh user in _sid, raw SQL
 * seeding through Sql, and Send, which signs a token for that user and checks the answer's status.
 * Derived classes pass their own key. Since xUnit builds a new instance for each test, each test
 * also gets a user of its own.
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

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The viewer's routes through the program's host, signed in with a token the test makes for a user of its own.
    /// </summary>
    public abstract class ViewerRouteTestBase
    {
        private readonly string _key;

        /// <summary>
        /// Built from the class fixture's factory with Tokens:Key set to _key, so the host
        /// validates tokens signed with that key.
        /// </summary>
        protected readonly WebApplicationFactory<Program> _factory;
        protected readonly string _sid = Db.DbTestSettings.NewUser();

        protected ViewerRouteTestBase(WebApplicationFactory<Program> factory, string key)
        {
            _key = key;
            _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("Tokens:Key", key));
        }

        /// <summary>The media type of the last answer <see cref="Send"/> received.</summary>
        protected string LastContentType { get; private set; }

        /// <summary>
        /// Opens its own connection on each call and returns ExecuteScalar's result: the first
        /// column of the first row, or null when there is none, so INSERT ... RETURNING yields the
        /// new key.
        /// </summary>
        protected object Sql(string sql, params (string, object)[] parameters)
        {
            using (var connection = new Npgsql.NpgsqlConnection(Environment.GetEnvironmentVariable("ConnectionStrings__TRS50") ?? Db.DbTestSettings.DefaultConnectionString))
            {
                connection.Open();
                var command = new Npgsql.NpgsqlCommand(sql, connection);
                // Parameters are bound by name, so each tuple's first item must match an @ name in
                // the SQL.
                foreach (var (name, value) in parameters)
                {
                    command.Parameters.AddWithValue(name, value);
                }

                return command.ExecuteScalar();
            }
        }

        protected async Task<string> Send(HttpMethod method, string path, string json = null, HttpStatusCode expected = HttpStatusCode.OK)
        {
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            // Before every request, writes the cache entry under the session id that the token's
            // SessionId claim carries.
            cache.SetString("viewer-session", "viewer-session");
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_key)), SecurityAlgorithms.HmacSha512);
            var claims = new[] { new Claim("SessionId", "viewer-session"), new Claim("sid", _sid), new Claim("nameid", "tester"), new Claim("website", "local"), new Claim("typ", "1") };
            var request = new HttpRequestMessage(method, path);
            request.Headers.Add("Authorization", "Bearer " + new JwtSecurityTokenHandler().WriteToken(
                new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials)));
            // Without json, the request has no body, as the GET routes need.
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            var response = await _factory.CreateClient().SendAsync(request);
            var body = await response.Content.ReadAsStringAsync();
            // Null when the answer carries no Content-Type header.
            LastContentType = response.Content.Headers.ContentType?.MediaType;
            // The body is read before the check so that a failing route's status and body show up
            // in the assertion message.
            Assert.True(expected == response.StatusCode, response.StatusCode + ": " + body);
            return body;
        }

        protected static string Unique(string prefix)
        {
            // There is no separator: the prefix is followed directly by eight hex digits of a new
            // Guid.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
