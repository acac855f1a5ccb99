/*
 * Integration tests that call the viewer's audit trail, audit report, privilege and admin access
 * endpoints through the application host while signed in as a newly created user, then check the
 * results by reading PostgreSQL directly. The constructor gives the host a known token signing
 * key. Send signs each request with that key after storing the token's session in the host's
 * distributed cache. Scalar opens its own connection to seed rows or read them back, and the
 * seeded user names carry a fresh GUID so each test's filters select only its own rows.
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
using Newtonsoft.Json.Linq;
using VELTATIA.TRS.API.Viewer.Plugin;
using Xunit;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The viewer's audit trail and admin access controllers through the program's host on the
    /// database of db/postgresql/setup.sh, for a signed-in user without privileges.
    /// </summary>
    public class ViewerAuditAndAccessRouteTests : IClassFixture<WebApplicationFactory<Program>>
    {
        /// <summary>
        /// One value serves as both the host's Tokens:Key setting and the key that Send signs with,
        /// so the host accepts the tokens only while both read this constant.
        /// </summary>
        private const string Key = "viewer-audit-route-tests-signing-key-of-sixty-four-characters-00";

        private readonly WebApplicationFactory<Program> _factory;
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test signs in as its own new
        /// user; the id is kept as a string for the sid claim and parsed to a number where a test
        /// compares it.
        /// </summary>
        private readonly string _sid = Db.DbTestSettings.NewUser();

        public ViewerAuditAndAccessRouteTests(WebApplicationFactory<Program> factory)
        {
            // WithWebHostBuilder returns a separate factory with the key setting applied, leaving
            // the shared fixture unchanged.
            _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("Tokens:Key", Key));
        }

        /// <summary>
        /// Runs one parameterised statement on a new connection and returns the first column of the
        /// first row, or null when there is none; the seeding inserts simply ignore the result.
        /// </summary>
        private static object Scalar(string sql, params (string, object)[] parameters)
        {
            // The ConnectionStrings__TRS50 environment variable takes precedence, and the test
            // settings' default is used only when it is unset.
            using (var connection = new Npgsql.NpgsqlConnection(Environment.GetEnvironmentVariable("ConnectionStrings__TRS50") ?? Db.DbTestSettings.DefaultConnectionString))
            {
                connection.Open();
                var command = new Npgsql.NpgsqlCommand(sql, connection);
                foreach (var (name, value) in parameters)
                {
                    command.Parameters.AddWithValue(name, value);
                }

                return command.ExecuteScalar();
            }
        }

        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, string json = null)
        {
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            // The token's SessionId claim names this cache entry, so the entry is written again
            // before every request.
            cache.SetString("audit-session", "audit-session");
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            // nameid is the user name the host records; the first audit test shows it overrides
            // the userName sent in the body.
            var claims = new[] { new Claim("SessionId", "audit-session"), new Claim("sid", _sid), new Claim("nameid", "tester"), new Claim("website", "local"), new Claim("typ", "1") };
            var request = new HttpRequestMessage(method, path);
            // The token has no issuer or audience and is valid from now for five minutes.
            request.Headers.Add("Authorization", "Bearer " + new JwtSecurityTokenHandler().WriteToken(
                new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials)));
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            return await _factory.CreateClient().SendAsync(request);
        }

        #region Audit trail
        [Fact]
        public async Task AnAddedAuditEntryIsStoredUnderTheKeyTheCallReturns()
        {
            string description = "audit-" + Guid.NewGuid().ToString("N");
            var response = await Send(HttpMethod.Post, "/api/viewer/AuditTrail/Add",
                "{\"userName\":\"someone-else\",\"actionType\":1,\"objectType\":1,\"description\":\"" + description + "\",\"parameters\":\"p\"}");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);

            // The response body is just the key of the new row, as a plain number.
            long key = long.Parse(await response.Content.ReadAsStringAsync());
            Assert.Equal(description, Scalar("SELECT description FROM vwr_audittrail WHERE id = @id", ("id", key)));
            // The body asked for "someone-else", but the stored name comes from the token's nameid
            // claim.
            Assert.Equal("tester", Scalar("SELECT username FROM vwr_audittrail WHERE id = @id", ("id", key)));
        }

        [Fact]
        public async Task ChangingAUsersViewerPrivilegesLeavesAnEntryWithItsDescription()
        {
            string account = Db.DbTestSettings.NewUser();
            // Only privilege "2" is sent, set to false.
            Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Post, "/api/viewer/UserManagement/SaveViewerAdminPrivileges", "{\"userId\":" + account + ",\"viewerPrivileges\":{\"2\":false}}")).StatusCode);

            // The account is new, so exactly one history entry under Configurations is expected,
            // and it is the one this save just wrote.
            var entry = Assert.Single(JArray.Parse(await (await Send(HttpMethod.Get, "/api/admin/History/GetHistoryList/" + account + "/Configurations")).Content.ReadAsStringAsync()));
            Assert.Contains("Viewer privileges of user ", (string)entry["action"]);
            // The text records the old and new value for that privilege, and here both are False.
            Assert.Contains("Publish False to False; ", (string)entry["action"]);
        }

        [Fact]
        public async Task ASaveOfViewerPrivilegesThatFailsIsAnsweredAsAFailure()
        {
            string account = Db.DbTestSettings.NewUser();
            // Omitting viewerPrivileges makes the save fail, and the host reports that with 502
            // Bad Gateway.
            Assert.Equal(HttpStatusCode.BadGateway, (await Send(HttpMethod.Post, "/api/viewer/UserManagement/SaveViewerAdminPrivileges", "{\"userId\":" + account + "}")).StatusCode);
        }
        #endregion

        #region Audit trail report
        [Fact]
        public async Task AUserWithoutTheExportPrivilegeMayFilterTheReportOnlyOnThemselves()
        {
            var response = await Send(HttpMethod.Get, "/api/viewer/AuditTrailReport/GetUserNameList");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);

            var users = JArray.Parse(await response.Content.ReadAsStringAsync());
            // Without the export privilege the list of user names holds only the caller.
            Assert.Single(users);
            Assert.Equal(long.Parse(_sid), users[0].Value<long>("id"));
            // The endpoint answers with the bare literal false.
            Assert.Equal("false", await (await Send(HttpMethod.Get, "/api/viewer/AuditTrailReport/export-privilege")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TheReportShowsOnlyTheEntriesWithinItsDateRange()
        {
            string user = "audited-" + Guid.NewGuid().ToString("N");
            // Creates three entries at 10:00 on the first of March, May and July 2001.
            foreach (var month in new[] { 3, 5, 7 })
            {
                Scalar("INSERT INTO vwr_audittrail (username, auditdatetime, actiontype, objecttype, description, parameters) VALUES (@user, @time, 1, 1, @description, '')",
                    ("user", user), ("time", new DateTime(2001, month, 1, 10, 0, 0)), ("description", "month " + month));
            }

            // The range runs from 1 April to 1 June, so only the May entry falls inside it; the
            // four empty objects leave every column filter unset.
            var response = await Send(HttpMethod.Post, "/api/viewer/AuditTrailReport/GetAuditTrailRecordByPaging",
                "{\"PageSize\":10,\"PageIndex\":1,\"SortColumn\":\"AuditDateTime\",\"SortType\":\"desc\",\"UserName\":\"" + user + "\",\"ActionType\":\"\",\"ObjectType\":\"\"," +
                "\"FromDate\":\"2001/04/01 00:00:00\",\"ToDate\":\"2001/06/01 00:00:00\",\"FilterObjectList\":[{},{},{},{}]}");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);

            var entry = Assert.Single(JObject.Parse(await response.Content.ReadAsStringAsync())["auditTrailList"]);
            Assert.Equal("month 5", (string)entry["description"]);
        }

        [Fact]
        public async Task ADescriptionFilterKeepsTheReportsLaterPagesAndCountsEveryMatch()
        {
            string user = "described-" + Guid.NewGuid().ToString("N");
            foreach (var month in new[] { 3, 5, 7 })
            {
                Scalar("INSERT INTO vwr_audittrail (username, auditdatetime, actiontype, objecttype, description, parameters) VALUES (@user, @time, 1, 1, @description, '')",
                    ("user", user), ("time", new DateTime(2001, month, 1, 10, 0, 0)), ("description", "entry " + month));
            }

            // Sorted ascending with two rows per page, page 1 holds March and May and page 2 holds
            // only July. The description filter sits in the fifth slot.
            var response = await Send(HttpMethod.Post, "/api/viewer/AuditTrailReport/GetAuditTrailRecordByPaging",
                "{\"PageSize\":2,\"PageIndex\":2,\"SortColumn\":\"AuditDateTime\",\"SortType\":\"asc\",\"UserName\":\"" + user + "\",\"ActionType\":\"\",\"ObjectType\":\"\"," +
                "\"FromDate\":\"2001/01/01 00:00:00\",\"ToDate\":\"2001/12/01 00:00:00\",\"FilterObjectList\":[{},{},{},{},{\"ColumnName\":\"Description\",\"Type\":\"Contains\",\"Value\":\"entry\"}]}");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);

            var report = JObject.Parse(await response.Content.ReadAsStringAsync());
            Assert.Equal("entry 7", (string)Assert.Single(report["auditTrailList"])["description"]);
            // totalRecord counts every match across all pages, not only the one row returned.
            Assert.Equal(3, (int)report["totalRecord"]);
        }

        [Fact]
        public async Task TheReportsColumnFiltersNarrowItToTheMatchingEntries()
        {
            string user = "filtered-" + Guid.NewGuid().ToString("N");
            // Rows: user a with action 2, user a with action 4, and user b with action 2; only the
            // first matches both filters.
            foreach (var (name, action) in new[] { (user + "-a", 2), (user + "-a", 4), (user + "-b", 2) })
            {
                Scalar("INSERT INTO vwr_audittrail (username, auditdatetime, actiontype, objecttype, description, parameters) VALUES (@user, now(), @action, 1, '', '')", ("user", name), ("action", action));
            }

            // The grid's filters: the user name starting with that of user a, the action (third) equal to Open.
            var response = await Send(HttpMethod.Post, "/api/viewer/AuditTrail/GetAuditTrailRecordByPaging",
                "{\"PageSize\":10,\"PageIndex\":1,\"UserName\":\"" + user + "\",\"FilterObjectList\":[{\"ColumnName\":\"UserName\",\"Type\":\"StartWith\",\"Value\":\"" + user.ToUpperInvariant() + "-A\"}," +
                "{},{\"ColumnName\":\"ActionType\",\"Type\":\"Equals\",\"Value\":\"open\"},{}]}");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);

            var entry = Assert.Single(JObject.Parse(await response.Content.ReadAsStringAsync())["auditTrailList"]);
            Assert.Equal(user + "-a", (string)entry["userName"]);
            Assert.Equal(2, (int)entry["actionType"]);
        }
        #endregion

        #region Admin access
        [Fact]
        public async Task ADossierPrivilegeSavedForAnAccountIsStoredAndReadBack()
        {
            long account = long.Parse(Db.DbTestSettings.NewUser());
            // Random.Next excludes its upper bound, so ids fall between 800000001 and 899999998,
            // which keeps repeated runs from reusing the same dossier.
            long dossier = 800000000 + new Random().Next(1, 99999999);
            var response = await Send(HttpMethod.Post, "/api/viewer/AdminAccess/SaveViewerGrantedAccess",
                "{\"id\":" + dossier + ",\"type\":\"Dossier\",\"userKey\":" + account + ",\"combinedPrivileges\":false,\"attributes\":{\"privilege\":2}}");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);

            var node = JObject.Parse(await response.Content.ReadAsStringAsync());
            // Privilege 2 is returned as "Read" in the saved node.
            Assert.Equal("Read", node.Value<string>("dossierPrivilege"));
            // Convert.ToInt64 accepts whatever integer type the column yields, and the row is
            // looked up by user, object and object type 114.
            Assert.Equal(2L, Convert.ToInt64(Scalar("SELECT privilege FROM velvovo_aclentry WHERE userkey = @u AND objectkey = @o AND objecttype = 114", ("u", account), ("o", dossier))));
        }
        #endregion
    }
}
