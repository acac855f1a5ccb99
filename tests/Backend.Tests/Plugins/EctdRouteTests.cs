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
using Unity;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.Common.Core.Interface;
using Xunit;

namespace Backend.Tests.Plugins
{
    /// <summary>
    /// The eCTD plugin's controllers answer through the program's host on the PostgreSQL DB that
    /// db/postgresql/setup.sh made; the licence stand-in refuses every licence, so the jobs it gates
    /// answer with the refusal, and those behind a privilege refuse a session whose user holds none.
    /// </summary>
    public class EctdRouteTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private const string Key = "ectd-route-tests-signing-key--of-sixty-four-characters-000000000";

        private readonly WebApplicationFactory<Program> _factory;

        public EctdRouteTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("Tokens:Key", Key));
            AsNewUser();
        }

        private IUnityContainer AdminContainer =>
            ((IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer))).Resolve<IUnityContainer>("Admin Plugin");

        private string _sid;

        /// <summary>
        /// A user row of its own (no privileges); the later calls of the test send its key as their sid.
        /// </summary>
        private object Sql(string sql, params (string, object)[] parameters)
        {
            var settings = (Microsoft.Extensions.Configuration.IConfiguration)_factory.Services.GetService(typeof(Microsoft.Extensions.Configuration.IConfiguration));
            using (var connection = new Npgsql.NpgsqlConnection(settings["ConnectionStrings:TRS50"]))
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

        /// <summary>
        /// A user row of its own, with every administration privilege (on ISM and eCTD) or with none; the later
        /// calls of the test send its key as their sid.
        /// </summary>
        private long AsNewUser(bool admin = false)
        {
            long key = (long)Sql("INSERT INTO velvovo_usergroup (type, username, status, isdeleted, issystem, usercategory) VALUES (1, @name, 0, 0, 0, 0) RETURNING userkey",
                ("name", "ectd-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8)));
            if (admin)
            {
                Sql("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) SELECT productkey, 17, @key, @all, productkey FROM velvovo_products WHERE productname IN ('ISM', 'Ectd')",
                    ("key", key), ("all", long.MaxValue));
            }

            _sid = key.ToString();
            return key;
        }

        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, string json = null)
        {
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            cache.SetString("ectd-session", "ectd-session");
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            var claims = new[] { new Claim("SessionId", "ectd-session"), new Claim("sid", _sid), new Claim("nameid", "tester"), new Claim("website", "local"), new Claim("typ", "1") };
            var request = new HttpRequestMessage(method, path);
            request.Headers.Add("Authorization", "Bearer " + new JwtSecurityTokenHandler().WriteToken(
                new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials)));
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            return await _factory.CreateClient().SendAsync(request);
        }

        #region Jobs
        [Theory]
        [InlineData("/api/ectd/region")]
        [InlineData("/api/ectd/application")]
        [InlineData("/api/ectd/cluster/compile")]
        [InlineData("/api/ectd/customfilter/false")]
        [InlineData("/api/ectd/elnerenfoldermapping/separators")]
        [InlineData("/api/ectd/widget/application-regions")]
        [InlineData("/api/ectd/widget/submission-status")]
        public async Task TheListsAnswerFromTheDatabase(string path)
        {
            var response = await Send(HttpMethod.Get, path);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.StartsWith("[", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TheProductListHoldsTheEctdProduct()
        {
            var body = await (await Send(HttpMethod.Get, "/api/ectd/favorites/productsList")).Content.ReadAsStringAsync();
            Assert.Contains("\"productName\":\"eCTDXPress\"", body);
        }

        [Fact]
        public async Task TheFileSizeLimitOfARegionIsANumber()
        {
            var body = await (await Send(HttpMethod.Get, "/api/ectd/validationoption/GetFileSizeLimit/EU/3.1")).Content.ReadAsStringAsync();
            Assert.True(long.Parse(body) > 0);
        }

        [Fact]
        public async Task OnlyTheAuthorMayEditAComment()
        {
            long user = AsNewUser();
            Assert.Equal("true", await (await Send(HttpMethod.Get, $"/api/ectd/comment/has-comment-edit-priv/{user}")).Content.ReadAsStringAsync());
            Assert.Equal("false", await (await Send(HttpMethod.Get, $"/api/ectd/comment/has-comment-edit-priv/{user + 1}")).Content.ReadAsStringAsync());
        }
        #endregion

        #region Licence
        [Fact]
        public async Task AFeatureLicenceIsRefused()
        {
            Assert.Equal("false", await (await Send(HttpMethod.Get, "/api/ectd/adminprivilege/All")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task NoFeatureIsLicensed()
        {
            var response = await Send(HttpMethod.Post, "/api/ectd/adminprivilege/hasLicense", "[\"Compile\",\"Publish\"]");
            Assert.Equal("{}", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TheLicenceInformationListsNoFeature()
        {
            var body = await (await Send(HttpMethod.Get, "/api/ectd/license/GetLicenseInformationList")).Content.ReadAsStringAsync();
            Assert.Contains("\"features\":[]", body);
        }

        [Fact]
        public async Task TheProductPermissionIsRefused()
        {
            var response = await Send(HttpMethod.Post, "/api/ectd/accessprivilege/CheckProductPermissionCommandService", "[]");
            Assert.Equal("false", await response.Content.ReadAsStringAsync());
        }
        #endregion

        #region Privileges and error paths
        [Fact]
        public async Task AUserWithoutPrivilegesMayNotCreateAnApplicationAndUnknownCommandsAreLeftOut()
        {
            AsNewUser();
            var response = await Send(HttpMethod.Post, "/api/ectd/accessprivilege/hasAuthorized",
                "[{\"functionality\":\"NewApplicationCommandService\"},{\"functionality\":\"NoSuchCommand\"}]");
            Assert.Equal("{\"NewApplicationCommandService\":false}", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AnUnknownCommandIsDenied()
        {
            var response = await Send(HttpMethod.Post, "/api/ectd/accessprivilege/NoSuchCommand", "[]");
            Assert.Equal("false", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task NoPrivilegeIsReportedWithoutAnApplication()
        {
            var response = await Send(HttpMethod.Post, "/api/ectd/accessprivilege/0/0/privileges", "[1,2]");
            Assert.Equal("[]", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AUserWithoutPrivilegesHasNoFilterPrivilege()
        {
            AsNewUser();
            Assert.Equal("false", await (await Send(HttpMethod.Get, "/api/ectd/customfilter/load-privilege")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TheSectionValidationProfilesRefuseAUserWithoutPrivileges()
        {
            AsNewUser();
            Assert.Equal(HttpStatusCode.Unauthorized, (await Send(HttpMethod.Get, "/api/ectd/sectionvalidate/allSectionValidationProfiles")).StatusCode);
        }

        [Fact]
        public async Task ALicenceCheckWithoutFeaturesIsABadRequest()
        {
            Assert.Equal(HttpStatusCode.BadRequest, (await Send(HttpMethod.Post, "/api/ectd/adminprivilege/hasLicense", "[]")).StatusCode);
        }

        [Fact]
        public async Task ARequestWithoutATokenIsRefused()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, (await _factory.CreateClient().GetAsync("/api/ectd/region")).StatusCode);
        }

        [Fact]
        public async Task AJobQueryOfAnUnknownApplicationFails()
        {
            Assert.Equal(HttpStatusCode.InternalServerError, (await Send(HttpMethod.Get, "/api/ectd/job/IsJobAlreadyQueued/987654321/0001")).StatusCode);
        }

        [Fact]
        public async Task ANodeExtensionOfAnUnreadableBodyIsABadRequest()
        {
            Assert.Equal(HttpStatusCode.BadRequest, (await Send(HttpMethod.Post, "/api/ectd/nodeextension/removeInvalidXMLCharacters", "\"text\"")).StatusCode);
        }
        #endregion
    }
}
