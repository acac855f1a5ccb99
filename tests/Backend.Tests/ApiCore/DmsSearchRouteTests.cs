/*
 * Drives the DMS search routes over the File System driver, on a temporary volume Submissions that
 * holds a PDF and an XML file. The static constructor builds that tree and writes it into the test
 * process's app settings before any instance exists. The host also gets its own signing key and
 * Cryptography:DBAlgorithm set to AES. Every call to Send mints a new token through
 * StoredUserToken, so each request runs as a fresh user row mapped to the volume, after the cached
 * endpoint map is cleared.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Npgsql;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.WCF.DMS.Implementation.FileSystem;
using VELTATIA.TRS.WCF.DMS.Repository.MetaRepository;
using Xunit;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using ConfigurationUserLevel = System.Configuration.ConfigurationUserLevel;

namespace Backend.Tests.ApiCore
{
    /// <summary>
    /// The DMS search routes over the "File System" DMS the program's host composes: a driver that
    /// lists its volumes (free-text search type) and searches its files by attribute.
    /// </summary>
    public class DmsSearchRouteTests : IClassFixture<WebApplicationFactory<Program>>
    {
        /// <summary>
        /// Injected into the host as Tokens:Key and used to sign each token in StoredUserToken.
        /// </summary>
        private const string Key = "dms-search-route-tests-signing-key-of-sixty-four-characters-0000";
        private readonly WebApplicationFactory<Program> _factory;

        static DmsSearchRouteTests()
        {
            // The two files differ in both name and content type, so only cover.pdf meets both
            // search conditions below.
            string root = Path.Combine(Path.GetTempPath(), "dms-search-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "Submissions", "0001"));
            File.WriteAllText(Path.Combine(root, "Submissions", "0001", "cover.pdf"), "%PDF-1.4");
            File.WriteAllText(Path.Combine(root, "Submissions", "0001", "cover-letter.xml"), "<letter/>");
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Each key is removed before it is added, and RefreshSection makes
            // ConfigurationManager reread the saved file.
            config.AppSettings.Settings.Remove("File System Endpoints");
            config.AppSettings.Settings.Add("File System Endpoints", "File System");
            config.AppSettings.Settings.Remove(FileSystemDmsRepository.RootSetting);
            config.AppSettings.Settings.Add(FileSystemDmsRepository.RootSetting, root);
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }

        public DmsSearchRouteTests(WebApplicationFactory<Program> factory)
        {
            // Besides the signing key, the host's Cryptography:DBAlgorithm setting is set to AES.
            _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("Tokens:Key", Key).UseSetting("Cryptography:DBAlgorithm", "AES"));
        }

        private string StoredUserToken()
        {
            // Twelve hex characters of a Guid make the name unique; it serves as username, session
            // id and nameid.
            var name = "dmssearch" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var configuration = (IConfiguration)_factory.Services.GetService(typeof(IConfiguration));
            long userKey;
            using (var connection = new NpgsqlConnection(configuration["ConnectionStrings:TRS50"]))
            {
                connection.Open();
                // The user is inserted through spvelvovousergroupinsert, which returns the new
                // key. The ::smallint cast gives the last argument that PostgreSQL type instead of
                // integer.
                using var user = new NpgsqlCommand("SELECT spvelvovousergroupinsert(1, @name, null, 0, null, 0, null, null, null, null, 1::smallint)", connection);
                user.Parameters.AddWithValue("name", name);
                userKey = (long)user.ExecuteScalar();
                // Maps the new user, under its own name, to the File System driver's Submissions
                // volume.
                using var mapping = new NpgsqlCommand("SELECT spvelvovousermappinginsert(@key, 'File System', 'Submissions', @name, null)", connection);
                mapping.Parameters.AddWithValue("key", userKey);
                mapping.Parameters.AddWithValue("name", name);
                mapping.ExecuteScalar();
            }
            ((ICacheFactory)_factory.Services.GetService(typeof(ICacheFactory))).GetCacheManager(typeof(DmsManager).FullName).RemoveData("EndPointToDriver");
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            cache.SetString(name, name);
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            var claims = new[] { new Claim("SessionId", name), new Claim("sid", userKey.ToString()), new Claim("nameid", name), new Claim("website", "local"), new Claim("typ", "1") };
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials));
        }

        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, string json = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            // A new user and token are made for every request, so no state carries from one call
            // to the next.
            request.Headers.Add("Authorization", "Bearer " + StoredUserToken());
            return await _factory.CreateClient().SendAsync(request);
        }

        #region Drivers and volumes
        [Fact]
        public async Task TheFileSystemDriverIsASearchDriver()
        {
            var response = await Send(HttpMethod.Get, "/api/dms/DmsSearch/driver-names");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("[\"File System\"]", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TheVolumesOfADriverComeWithItsSearchType()
        {
            var response = await Send(HttpMethod.Get, "/api/dms/DmsSearch/volume-names?driverName=File%20System");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The whole body is compared: Submissions is the only volume, and the driver's search
            // type is FreeText.
            Assert.Equal("{\"volumeNames\":[\"Submissions\"],\"searchType\":\"FreeText\"}", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AnUnknownDriverHasNoVolumes()
        {
            var response = await Send(HttpMethod.Get, "/api/dms/DmsSearch/volume-names?driverName=NoSuchDriver");
            // An unknown driver answers 204 rather than an error.
            Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
        }
        #endregion

        #region Operators
        /// <summary>
        /// Each row pairs a search type with an attribute type or name and the exact operator list
        /// expected. An unparsable attribute type still gets a two-operator list.
        /// </summary>
        [Theory]
        [InlineData("Driver", null, "9", "[\"=\",\"!=\",\">\",\">=\",\"<\",\"<=\"]")]
        [InlineData("Both", null, "9", "[\":\",\"=\",\"!=\",\">\",\">=\",\"<\",\"<=\"]")]
        [InlineData("Driver", null, "18", "[\"LIKE\",\"=\"]")]
        [InlineData("Driver", null, "not-a-type", "[\"=\",\"LIKE\"]")]
        [InlineData("All_DMS", "Size", null, "[\"<\",\">\",\"<=\",\">=\",\"<>\",\"=\"]")]
        [InlineData("All_DMS", "Title", null, "[\"<\",\">\",\"<=\",\">=\",\"<>\",\"=\",\"LIKE\"]")]
        public async Task TheOperatorsFollowTheSearchTypeAndTheAttribute(string searchType, string attributeName, string attributeType, string expected)
        {
            // A null argument becomes a JSON null; any other value is quoted.
            var body = $"{{\"searchType\":\"{searchType}\",\"attributeName\":{(attributeName == null ? "null" : "\"" + attributeName + "\"")},\"attributeType\":{(attributeType == null ? "null" : "\"" + attributeType + "\"")}}}";
            var response = await Send(HttpMethod.Post, "/api/dms/DmsSearch/operators", body);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(expected, await response.Content.ReadAsStringAsync());
        }
        #endregion

        #region Search
        [Fact]
        public async Task ASearchOnAnUnknownDmsFails()
        {
            // An unknown DMS still answers 200, with success false and the message key
            // Msg.Dms.Search.DmsNotCorrect.
            var response = await Send(HttpMethod.Post, "/api/dms/DmsSearch", "{\"dmsName\":\"NoSuchDriver\",\"volumeName\":\"Submissions\",\"displayMode\":2,\"properties\":[]}");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var text = await response.Content.ReadAsStringAsync();
            Assert.Contains("\"success\":false", text);
            Assert.Contains("Msg.Dms.Search.DmsNotCorrect", text);
        }

        [Fact]
        public async Task AnAttributeSearchFindsTheVolumesFilesThatMeetItsConditions()
        {
            // The two conditions are joined by And: the name is LIKE cover, and the content type
            // equals PDF.
            var response = await Send(HttpMethod.Post, "/api/dms/DmsSearch", "{\"dmsName\":\"File System\",\"volumeName\":\"Submissions\",\"documentTypeName\":\"file\",\"displayMode\":2,\"properties\":["
                + "{\"attributeName\":\"Name\",\"attributeType\":\"18\",\"operator\":\"LIKE\",\"value\":\"cover\"},"
                + "{\"isAndOr\":\"And\",\"attributeName\":\"ContentType\",\"attributeType\":\"18\",\"operator\":\"=\",\"value\":\"PDF\"}]}");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var text = await response.Content.ReadAsStringAsync();
            Assert.Contains("\"success\":true", text);
            Assert.Contains("cover.pdf", text);
            // cover-letter.xml matches the name condition but not the content type, so it must be
            // left out.
            Assert.DoesNotContain("cover-letter.xml", text);
        }

        [Fact]
        public async Task ObjectIdsThatNoSearchFindsAreMarkedNotFound()
        {
            // The C# escapes produce a JSON string whose value is 0001\cover.pdf. Even though that
            // file exists, the answer marks it status 2 with no items.
            var response = await Send(HttpMethod.Post, "/api/dms/DmsSearch/searchObjectId", "{\"dms\":\"File System\",\"volumeList\":[\"Submissions\"],\"objectIds\":[{\"objectId\":\"0001\\\\cover.pdf\"}]}");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var text = await response.Content.ReadAsStringAsync();
            Assert.Contains("\"status\":2", text);
            Assert.Contains("\"items\":[]", text);
        }
        #endregion
    }
}
