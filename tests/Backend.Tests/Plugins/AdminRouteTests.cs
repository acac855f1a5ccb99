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
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.Common.Core.Interface;
using Xunit;

namespace Backend.Tests.Plugins
{
    /// <summary>
    /// The Admin plugin's controllers answer through the program's host on the PostgreSQL DB that
    /// db/postgresql/setup.sh made; those behind an administration privilege refuse a session whose
    /// user holds none.
    /// </summary>
    public class AdminRouteTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private const string Key = "admin-route-tests-signing-key-of-sixty-four-characters-000000000";

        private readonly WebApplicationFactory<Program> _factory;

        public AdminRouteTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("Tokens:Key", Key));
        }

        private IUnityContainer AdminContainer =>
            ((IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer))).Resolve<IUnityContainer>("Admin Plugin");

        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, string json = null)
        {
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            cache.SetString("admin-session", "admin-session");
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            var claims = new[] { new Claim("SessionId", "admin-session"), new Claim("sid", "1"), new Claim("nameid", "tester"), new Claim("website", "local"), new Claim("typ", "1") };
            var request = new HttpRequestMessage(method, path);
            request.Headers.Add("Authorization", "Bearer " + new JwtSecurityTokenHandler().WriteToken(
                new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials)));
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            return await _factory.CreateClient().SendAsync(request);
        }

        #region Folders
        [Fact]
        public async Task ACopyFolderIsAddedListedRenamedAndDeleted()
        {
            string name = "copy-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var added = await Send(HttpMethod.Post, "/api/admin/foldermanagement/AddFolderData/true", $"{{\"valueName\":\" {name} \",\"stringValue\":\"FS:\\\\vol\\\\{name}\"}}");
            Assert.Equal("true", await added.Content.ReadAsStringAsync());

            var listed = await (await Send(HttpMethod.Get, "/api/admin/foldermanagement/GetFolderData/true")).Content.ReadAsStringAsync();
            Assert.Contains($"\"valueName\":\"{name}\"", listed, StringComparison.OrdinalIgnoreCase);
            Assert.Contains($"{name}\\\\\"", listed);

            var modified = await Send(HttpMethod.Put, "/api/admin/foldermanagement/ModifyFolderData/true", $"{{\"selectedFolder\":\"{name}\",\"valueName\":\"{name}-2\",\"stringValue\":\"FS:\\\\vol\\\\{name}-2\"}}");
            Assert.Equal("true", await modified.Content.ReadAsStringAsync());

            var deleted = await Send(HttpMethod.Delete, $"/api/admin/foldermanagement/DeleteFolderData/true?name={name}-2");
            Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
            Assert.DoesNotContain(name, await (await Send(HttpMethod.Get, "/api/admin/foldermanagement/GetFolderData/true")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AFolderWithAnEmptyNameOrATakenNameDoesNotValidate()
        {
            var empty = await Send(HttpMethod.Post, "/api/admin/foldermanagement/CheckValidation/false", "{\"valueName\":\" \",\"stringValue\":\"FS:\\\\out\"}");
            Assert.Contains("\"1\"", await empty.Content.ReadAsStringAsync());

            string name = "out-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            await Send(HttpMethod.Post, "/api/admin/foldermanagement/AddFolderData/false", $"{{\"valueName\":\"{name}\",\"stringValue\":\"FS:\\\\{name}\"}}");
            var taken = await (await Send(HttpMethod.Post, "/api/admin/foldermanagement/CheckValidation/false", $"{{\"valueName\":\"{name.ToUpperInvariant()}\",\"stringValue\":\"FS:\\\\{name}\\\\\"}}")).Content.ReadAsStringAsync();
            Assert.Contains("\"3\"", taken);
            Assert.Contains("\"4\"", taken);
            var itself = await (await Send(HttpMethod.Post, "/api/admin/foldermanagement/CheckValidtionModify/false", $"{{\"selectedFolder\":\"{name}\",\"valueName\":\"{name}\",\"stringValue\":\"FS:\\\\{name}\"}}")).Content.ReadAsStringAsync();
            Assert.Equal("{}", itself);
        }

        [Fact]
        public async Task DeletingAnUnknownFolderFails()
        {
            var response = await Send(HttpMethod.Delete, "/api/admin/foldermanagement/DeleteFolderData/true?name=no-such-folder");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        }
        #endregion

        #region Metadata and statuses
        [Fact]
        public async Task AMetadataValueIsCreatedListedHiddenAndDeleted()
        {
            string name = "Dosage Form " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var created = await (await Send(HttpMethod.Post, "/api/admin/metadatamanagement/CreateMetadataValue", $"{{\"metadataName\":\"{name}\",\"metadataValue\":\"tablet\"}}")).Content.ReadAsStringAsync();
            long id = Newtonsoft.Json.Linq.JObject.Parse(created).Value<long>("id");
            Assert.True(id > 0);

            await Send(HttpMethod.Post, "/api/admin/metadatamanagement/UpdateMetadataValue", $"{{\"id\":{id},\"metadataName\":\"{name}\",\"metadataValue\":\"capsule\",\"isHidden\":true}}");
            var listed = await (await Send(HttpMethod.Get, "/api/admin/metadatamanagement/" + Uri.EscapeDataString(name))).Content.ReadAsStringAsync();
            Assert.Contains("\"metadataValue\":\"capsule\",\"isHidden\":true", listed);

            await Send(HttpMethod.Post, $"/api/admin/metadatamanagement/DeleteMetadataValue/{id}");
            Assert.Equal("[]", await (await Send(HttpMethod.Get, "/api/admin/metadatamanagement/" + Uri.EscapeDataString(name))).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TheSubmissionStatusListAnswersFromTheDatabase()
        {
            var response = await Send(HttpMethod.Get, "/api/admin/submissionstatus/GetStatusManagementList");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.StartsWith("[", await response.Content.ReadAsStringAsync());
        }
        #endregion

        #region Clusters
        [Fact]
        public async Task TheClusterListAnswersFromTheRegistry()
        {
            var response = await Send(HttpMethod.Get, "/api/admin/clusteragentserver/GetClusterAll");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.StartsWith("[", await response.Content.ReadAsStringAsync());
        }
        #endregion

        #region Privileges and licence
        [Theory]
        [InlineData("GET", "/api/admin/healthmonitor")]
        [InlineData("DELETE", "/api/admin/healthmonitor/1")]
        [InlineData("GET", "/api/admin/usersandgroups/0/1/false")]
        [InlineData("POST", "/api/admin/admindomains/AddNewDomain", "{}")]
        [InlineData("POST", "/api/admin/clusteragentserver/DeleteAgentServer", "[\"agent\"]")]
        public async Task AdministrationRoutesRefuseAUserWithoutTheAdministrationPrivilege(string method, string path, string body = null)
        {
            var response = await Send(new HttpMethod(method), path, body);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact]
        public async Task TheMenuCommandsDenyAUserWithoutTheAdministrationPrivilege()
        {
            var response = await Send(HttpMethod.Post, "/api/admin/adminprivilege/hasAuthorized",
                "[{\"functionality\":\"FolderManagementCommandService\"},{\"functionality\":\"UsersGroupsCommandService\"},{\"functionality\":\"SecuritySettingsCommandService\"}]");
            string body = await response.Content.ReadAsStringAsync();
            Assert.DoesNotContain("true", body);
        }

        [Fact]
        public void ThePackageServesTheBusinessTypesAndALicenceThatRefuses()
        {
            Assert.NotNull(AdminContainer.Resolve<FolderManagement>());
            Assert.NotNull(AdminContainer.Resolve<UsersAndGroupsPrivileges>());
            Assert.False(AdminContainer.Resolve<ICSCLicense>("ISM").IsValidProductLicense(null));
            Assert.False(AdminContainer.Resolve<ICSCLicense>("Viewer").IsValidNumberOfLicense());
        }
        #endregion
    }
}
