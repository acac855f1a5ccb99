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

namespace Backend.Tests.Plugins
{
    /// <summary>
    /// The Val and VLM controllers that came in last answer through the program's host on the
    /// PostgreSQL DB that db/postgresql/setup.sh made.
    /// </summary>
    public class ValVlmRouteTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private const string Key = "valvlm-route-tests-signing-key-of-sixty-four-characters-00000000";

        private readonly WebApplicationFactory<Program> _factory;

        public ValVlmRouteTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("Tokens:Key", Key));
        }

        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, string json = null, string sid = "1")
        {
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            cache.SetString("valvlm-session", "valvlm-session");
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            var claims = new[] { new Claim("SessionId", "valvlm-session"), new Claim("sid", sid), new Claim("nameid", "tester"), new Claim("website", "local"), new Claim("typ", "1") };
            var request = new HttpRequestMessage(method, path);
            request.Headers.Add("Authorization", "Bearer " + new JwtSecurityTokenHandler().WriteToken(
                new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials)));
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            return await _factory.CreateClient().SendAsync(request);
        }

        private static string Document(string initialId) =>
            $"{{\"dms\":\"File System\",\"volume\":\"vlm-tests\",\"initialId\":\"{initialId}\",\"version\":\"1.0\",\"contentType\":\"pdf\"}}";

        #region Validation jobs
        [Theory]
        [InlineData("GET", "/api/val/newvalidation")]
        [InlineData("POST", "/api/val/newvalidation", "{\"submissionLocation\":\"FS:\\\\vol\\\\index.xml\"}")]
        [InlineData("GET", "/api/val/newvalidation/GetDisplayValidationReport/eu/3.0")]
        [InlineData("GET", "/api/val/profile/allProfiles")]
        [InlineData("GET", "/api/val/profile/GetXmlProfiles/eu/3.0")]
        [InlineData("PUT", "/api/val/profile", "{\"id\":1,\"name\":\"strict\"}")]
        public async Task ValidationJobRoutesRefuseAUserWithoutTheValidationPrivileges(string method, string path, string body = null)
        {
            var response = await Send(new HttpMethod(method), path, body);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact]
        public async Task AJobPreviewWithoutAJobKeyIsEmpty()
        {
            var response = await Send(HttpMethod.Get, "/api/val/newvalidation/previewJob/0");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("\"value\":\"\"", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AUserWithTheIsmPrivilegesReadsTheXmlProfilesOfARegion()
        {
            var settings = (Microsoft.Extensions.Configuration.IConfiguration)_factory.Services.GetService(typeof(Microsoft.Extensions.Configuration.IConfiguration));
            long key;
            using (var connection = new Npgsql.NpgsqlConnection(settings["ConnectionStrings:TRS50"]))
            {
                connection.Open();
                var user = new Npgsql.NpgsqlCommand("INSERT INTO velvovo_usergroup (type, username, status, isdeleted, issystem, usercategory) VALUES (1, @name, 0, 0, 0, 0) RETURNING userkey", connection);
                user.Parameters.AddWithValue("name", "val-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
                key = (long)user.ExecuteScalar();
                var acl = new Npgsql.NpgsqlCommand("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) SELECT productkey, 17, @key, @all, productkey FROM velvovo_products WHERE productname = 'ISM'", connection);
                acl.Parameters.AddWithValue("key", key);
                acl.Parameters.AddWithValue("all", long.MaxValue);
                acl.ExecuteNonQuery();
            }

            var response = await Send(HttpMethod.Get, "/api/val/profile/GetXmlProfilesByRegion?region=eu", sid: key.ToString());
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.StartsWith("[", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AProfileBodyThatIsNotAProfileIsABadRequest()
        {
            var response = await Send(HttpMethod.Post, "/api/val/profile", "[1,2]");
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }
        #endregion

        #region Hyperlinks
        [Fact]
        public async Task ASavedHyperlinkIsListedForItsDocument()
        {
            string initialId = "link-" + Guid.NewGuid().ToString("N");
            var saved = await Send(HttpMethod.Post, "/api/vlm/hyperlink/saveHyperlink",
                $"{{\"sourcePage\":1,\"destPage\":3,\"linkRect\":{{\"left\":10,\"top\":20,\"right\":110,\"bottom\":40}},\"sourceDoc\":{Document(initialId)},\"destDoc\":{Document(initialId + "-dest")}}}");
            Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
            Assert.True(JObject.Parse(await saved.Content.ReadAsStringAsync()).Value<long>("hyperlinkKey") > 0);

            var listed = await Send(HttpMethod.Post, "/api/vlm/hyperlink/hyperlinks", $"{{\"dmsDocument\":{Document(initialId)},\"hyperlinkType\":0}}");
            Assert.Equal(HttpStatusCode.OK, listed.StatusCode);
            var links = JArray.Parse(await listed.Content.ReadAsStringAsync());
            Assert.Single(links);
            Assert.Equal(3, links[0].Value<int>("destPage"));
        }

        [Fact]
        public async Task OnlyTheHyperlinkTypeListsLinksAndADocumentWithoutLinksListsNone()
        {
            var locked = await Send(HttpMethod.Post, "/api/vlm/hyperlink/hyperlinks", $"{{\"dmsDocument\":{Document("none")},\"hyperlinkType\":1}}");
            Assert.Equal(HttpStatusCode.NoContent, locked.StatusCode);

            var none = await Send(HttpMethod.Post, "/api/vlm/hyperlink/hyperlinks", $"{{\"dmsDocument\":{Document("none-" + Guid.NewGuid().ToString("N"))},\"hyperlinkType\":0}}");
            Assert.Equal("[]", await none.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ADocumentWhoseStreamIsNotOpenHasNoAcrobatHyperlink()
        {
            var response = await Send(HttpMethod.Post, "/api/vlm/hyperlink/getAcrobatHyperlink/no-such-stream/1/0", Document("closed"));
            Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
        }
        #endregion
        #region Document states
        [Fact]
        public async Task ADocumentWithoutALockIsReportedUnlockedWithoutExplanation()
        {
            var state = JObject.Parse(await (await Send(HttpMethod.Post, "/api/vlm/dmsdocument/DocIsLocked/Bookmark%20Lock", Document("free-" + Guid.NewGuid().ToString("N")))).Content.ReadAsStringAsync());
            Assert.False(state.Value<bool>("isLocked"));
            Assert.Equal(string.Empty, state.Value<string>("explanation"));
        }

        [Fact]
        public async Task TheViewersBookmarkLocksAreListedAndReleasedByRenditionKey()
        {
            string initialId = "state-" + Guid.NewGuid().ToString("N");
            await Send(HttpMethod.Post, "/api/vlm/dmsdocument/UpdateDocState/Bookmark%20Lock/true/5", Document(initialId));
            var info = JObject.Parse(await (await Send(HttpMethod.Get, $"/api/vlm/dmsdocument/GetFullDmsInfo?dms=File%20System&volume=vlm-tests&contentType=pdf&version=1.0&initialId={initialId}")).Content.ReadAsStringAsync());
            long key = info.Value<long>("documentKey");
            Assert.True(key > 0);

            var states = await (await Send(HttpMethod.Get, "/api/vlm/dmsdocument/getDocStateInfoFromDB/1/5")).Content.ReadAsStringAsync();
            Assert.Contains($"\"documentKey\":{key},", states);

            var released = await Send(HttpMethod.Patch, $"/api/vlm/dmsdocument/updateDocStateToDB/{key}/tester/Bookmark%20Lock/false");
            Assert.Equal("true", await released.Content.ReadAsStringAsync());
            Assert.DoesNotContain($"\"documentKey\":{key},", await (await Send(HttpMethod.Get, "/api/vlm/dmsdocument/getDocStateInfoFromDB/1/5")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AStateThatIsNotStoredIsNotReleasedAndAnUnstoredDocumentHasNoInfo()
        {
            string initialId = "other-" + Guid.NewGuid().ToString("N");
            Assert.Equal("false", await (await Send(HttpMethod.Patch, "/api/vlm/dmsdocument/updateDocStateToDB/999999999/tester/Bookmark%20Lock/false")).Content.ReadAsStringAsync());
            Assert.Equal("false", await (await Send(HttpMethod.Post, "/api/vlm/dmsdocument/UpdateDocState/Bookmark%20Lock/false/5", Document(initialId))).Content.ReadAsStringAsync());
            var info = await Send(HttpMethod.Get, $"/api/vlm/dmsdocument/GetFullDmsInfo?dms=File%20System&volume=vlm-tests&contentType=pdf&version=1.0&initialId={initialId}");
            Assert.Equal(HttpStatusCode.NoContent, info.StatusCode);
        }
        #endregion
        #region Destinations
        [Fact]
        public async Task ADestinationRequestWithoutItsDocumentFails()
        {
            var response = await Send(HttpMethod.Post, "/api/vlm/destination/getDestinationDmsInfo/1/1", "{\"fullDestFile\":\"m1/cover.pdf\"}");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        }
        #endregion
    }
}
