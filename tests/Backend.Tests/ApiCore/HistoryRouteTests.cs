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
using Newtonsoft.Json.Linq;
using VELTATIA.TRS.API.Viewer.Plugin;
using Xunit;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using ConfigurationUserLevel = System.Configuration.ConfigurationUserLevel;

namespace Backend.Tests.ApiCore
{
    /// <summary>
    /// The Admin plugin's history routes answer through the program's host once the API core
    /// registers the resource service their business reads the action texts from.
    /// </summary>
    public class HistoryRouteTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private const string Key = "history-route-tests-signing-key-of-sixty-four-characters-0000000";
        private const string ArchiveIds = "AuditTrail.ArchiveHistory.ResourceIds";

        private readonly WebApplicationFactory<Program> _factory;

        // The route formats the dates for the signed-in user, so the token names a user row of its own.
        private readonly string _sid = Db.DbTestSettings.NewUser();

        public HistoryRouteTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("Tokens:Key", Key));
        }

        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, string json = null)
        {
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            cache.SetString("history-session", "history-session");
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            var claims = new[] { new Claim("SessionId", "history-session"), new Claim("sid", _sid), new Claim("nameid", "tester"), new Claim("website", "local"), new Claim("typ", "1") };
            var request = new HttpRequestMessage(method, path);
            request.Headers.Add("Authorization", "Bearer " + new JwtSecurityTokenHandler().WriteToken(
                new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials)));
            if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            return await _factory.CreateClient().SendAsync(request);
        }

        private void Sql(string sql, params (string, object)[] parameters)
        {
            var settings = (Microsoft.Extensions.Configuration.IConfiguration)_factory.Services.GetService(typeof(Microsoft.Extensions.Configuration.IConfiguration));
            using var connection = new Npgsql.NpgsqlConnection(settings["ConnectionStrings:TRS50"]);
            connection.Open();
            using var command = new Npgsql.NpgsqlCommand(sql, connection);
            foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
            command.ExecuteNonQuery();
        }

        private static void SetArchiveIds(string value)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove(ArchiveIds);
            if (value != null) config.AppSettings.Settings.Add(ArchiveIds, value);
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }

        #region Archive history
        [Fact]
        public async Task ArchiveHistoryListsTheSubmissionsEntriesOfTheConfiguredActions()
        {
            long submission = 900000000 + new Random().Next(99999999);
            Sql("INSERT INTO ectd_submissionhistory (submissionkey, username, actiondate, stringresourceid, param0) VALUES " +
                "(@key, 'archiver', TIMESTAMP '2021-03-04 10:20:30', 'AuditTrail.Submission.Archived.1', '0001'), " +
                "(@key, 'restorer', TIMESTAMP '2021-03-05 11:00:00', 'AuditTrail.Submission.Restored.1', '0001'), " +
                "(@key, 'editor', TIMESTAMP '2021-03-06 12:00:00', 'AuditTrail.Submission.Modified.1', '0001'), " +
                "(@other, 'archiver', TIMESTAMP '2021-03-07 12:00:00', 'AuditTrail.Submission.Archived.1', '0002')",
                ("key", submission), ("other", submission + 1));
            SetArchiveIds(" Archived.1 ;AuditTrail.Submission.Restored.1;");
            try
            {
                var response = await Send(HttpMethod.Post, "/api/admin/History/GetArchiveHistoryList", $"[{submission}]");

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                var entries = JArray.Parse(await response.Content.ReadAsStringAsync());
                Assert.Equal(2, entries.Count);
                // No resource text is loaded, so an action reads as its resource id and its parameter.
                var archived = Assert.Single(entries, e => (string)e["actionBy"] == "archiver");
                Assert.Equal("AuditTrail.Submission.Archived.1, 0001", (string)archived["action"]);
                Assert.Contains("2021", (string)archived["actionDate"]);
                Assert.Single(entries, e => (string)e["action"] == "AuditTrail.Submission.Restored.1, 0001");
            }
            finally
            {
                SetArchiveIds(null);
            }
        }

        [Fact]
        public async Task ArchiveHistoryIsEmptyWhenNoActionIsConfigured()
        {
            long submission = 900000000 + new Random().Next(99999999);
            Sql("INSERT INTO ectd_submissionhistory (submissionkey, username, actiondate, stringresourceid, param0) VALUES (@key, 'archiver', now(), 'AuditTrail.Submission.Archived.1', '0001')",
                ("key", submission));
            SetArchiveIds(null);

            var response = await Send(HttpMethod.Post, "/api/admin/History/GetArchiveHistoryList", $"[{submission}]");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("[]", await response.Content.ReadAsStringAsync());
        }
        #endregion

        #region History of a type
        [Theory]
        [InlineData("/api/admin/History/GetHistoryList/1/NoSuchType")]
        [InlineData("/api/admin/History/ExportHistory/NoSuchType/General/1")]
        public async Task AnUnknownHistoryTypeIsABadRequest(string path)
        {
            var response = await Send(HttpMethod.Get, path);
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        [Theory]
        [InlineData("/api/admin/History/GetHistoryList/1/User")]
        public async Task OnlyConfigurationHistoryIsServed(string path)
        {
            var response = await Send(HttpMethod.Get, path);
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("Can't parse HistoryType to SubjectType", await response.Content.ReadAsStringAsync());
        }
        #endregion
    }
}
