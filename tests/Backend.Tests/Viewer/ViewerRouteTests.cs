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
using VELTATIA.TRS.API.Viewer.Plugin.Business.Commands;
using VELTATIA.TRS.API.Viewer.Plugin.Models;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using Xunit;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The viewer plugin through the program's host on the PostgreSQL DB of db/postgresql/setup.sh:
    /// its package configures its container at the start, its controllers answer, and its filters
    /// and licence checks refuse what they guard.
    /// </summary>
    public class ViewerRouteTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private const string Key = "viewer-route-tests-signing-key-of-sixty-four-characters-00000000";

        private readonly WebApplicationFactory<Program> _factory;
        private string _sid = "1";

        public ViewerRouteTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("Tokens:Key", Key));
        }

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
        /// A user row of its own, with every platform (ISM) administration privilege or with none;
        /// the later calls of the test send its key as their sid.
        /// </summary>
        private long AsNewUser(bool ismAdmin = false)
        {
            long key = (long)Sql("INSERT INTO velvovo_usergroup (type, username, status, isdeleted, issystem, usercategory) VALUES (1, @name, 0, 0, 0, 0) RETURNING userkey",
                ("name", "viewer-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8)));
            if (ismAdmin)
            {
                Sql("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege) VALUES (0, 17, @key, @all)", ("key", key), ("all", long.MaxValue));
            }

            _sid = key.ToString();
            return key;
        }

        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, string json = null)
        {
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            cache.SetString("viewer-session", "viewer-session");
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            var claims = new[] { new Claim("SessionId", "viewer-session"), new Claim("sid", _sid), new Claim("nameid", "tester"), new Claim("website", "local"), new Claim("typ", "1") };
            var request = new HttpRequestMessage(method, path);
            request.Headers.Add("Authorization", "Bearer " + new JwtSecurityTokenHandler().WriteToken(
                new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials)));
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            return await _factory.CreateClient().SendAsync(request);
        }

        #region Start
        [Fact]
        public void TheViewerPackageConfiguresItsContainerAndHandsItToTheViewerServices()
        {
            var root = (IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer));
            var viewer = root.Resolve<IUnityContainer>("Viewer Plugin");

            var command = typeof(PasswordSettingCommand).GetInterface("ICommand");
            Assert.IsType<PasswordSettingCommand>(viewer.Resolve(command, "PasswordSettingsCommandService"));
            Assert.True(viewer.IsRegistered<DTDInformation>());
            Assert.NotNull(DIContainerAccess.Instance.Resolve<IUserManagementService>());
            Assert.False(root.IsRegistered(command, "PasswordSettingsCommandService"));
        }
        #endregion

        #region Password settings
        [Fact]
        public async Task AnAdministratorReadsThePasswordPolicy()
        {
            AsNewUser(ismAdmin: true);
            var response = await Send(HttpMethod.Get, "/api/viewer/passwordsetting");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("\"minimumPassword\":", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task APolicyWhoseMaximumIsNotAboveItsMinimumIsABadRequest()
        {
            AsNewUser(ismAdmin: true);
            var response = await Send(HttpMethod.Post, "/api/viewer/passwordsetting", "{\"minimumPassword\":8,\"maximumPassword\":8}");

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        [Fact]
        public async Task ThePasswordPolicyIsRefusedToAUserWithoutThePrivilege()
        {
            AsNewUser();
            var response = await Send(HttpMethod.Get, "/api/viewer/passwordsetting");

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains("Access denied", await response.Content.ReadAsStringAsync());
        }
        #endregion

        #region Administration privileges and licence
        [Theory]
        [InlineData("GET", "/api/viewer/ectdconnection/certain-type-connection/1")]
        [InlineData("DELETE", "/api/viewer/ectdconnection/DeleteConnection/1")]
        public async Task TheConnectionRoutesRefuseAUserWithoutTheViewerSystemPrivilege(string method, string path)
        {
            AsNewUser();
            var response = await Send(new HttpMethod(method), path);

            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact]
        public async Task TheRefusingLicenceGrantsNoEsgSubmissionAndNoFeatureSeat()
        {
            AsNewUser();
            var esg = await Send(HttpMethod.Get, "/api/viewer/license/checkEsgLicense");
            Assert.Equal(HttpStatusCode.OK, esg.StatusCode);
            Assert.Equal("false", await esg.Content.ReadAsStringAsync());

            var seats = await Send(HttpMethod.Get, "/api/viewer/license/get-workflow-number-of-license-viewer");
            Assert.Equal("0", await seats.Content.ReadAsStringAsync());
        }
        #endregion
    }
}
