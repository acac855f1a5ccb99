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

        private string _sid = Db.DbTestSettings.NewUser();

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
                ("name", "admin-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8)));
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
            cache.SetString("admin-session", "admin-session");
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            var claims = new[] { new Claim("SessionId", "admin-session"), new Claim("sid", _sid), new Claim("nameid", "tester"), new Claim("website", "local"), new Claim("typ", "1") };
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
            // The shipped MetadataManagement.xml lists no manageable names.
            Assert.Equal("[]", await (await Send(HttpMethod.Get, "/api/admin/metadatamanagement/manageableMetadataName")).Content.ReadAsStringAsync());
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
        [InlineData("POST", "/api/admin/passwordsettings/savePasswordSetting", "[]")]
        [InlineData("GET", "/api/admin/adminexportusersgroups/getExportUsersGroups/0/false/0/false")]
        [InlineData("PUT", "/api/admin/ectdaccess/privilege/Allow/1/0/1", "{}")]
        [InlineData("POST", "/api/admin/adminreports/1/1", "[]")]
        [InlineData("PUT", "/api/admin/publisheraccess/privilege/Allow/4/0/1", "{}")]
        [InlineData("POST", "/api/admin/usersandgroupsprivileges/ISM/0/1", "{}")]
        [InlineData("POST", "/api/admin/adminimportusers/importUsers", "[]")]
        [InlineData("POST", "/api/admin/ssoProfile", "{}")]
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

        #region Settings
        [Fact]
        public async Task APasswordRuleSavedByAnAdministratorIsListed()
        {
            AsNewUser(admin: true);
            string length = new Random().Next(6, 30).ToString();
            var saved = await Send(HttpMethod.Post, "/api/admin/passwordsettings/savePasswordSetting", $"[{{\"valueName\":\"Minimum Password\",\"stringValue\":\"{length}\",\"checked\":true}}]");
            Assert.Equal("true", await saved.Content.ReadAsStringAsync());

            var listed = await (await Send(HttpMethod.Get, "/api/admin/passwordsettings/passwordsettings")).Content.ReadAsStringAsync();
            Assert.Contains($"{{\"valueName\":\"Minimum Password\",\"stringValue\":\"{length}\",\"checked\":true}}", listed);
        }

        [Fact]
        public async Task AnAttributeMappingIsAddedListedAndDeleted()
        {
            AsNewUser();
            string attribute = "attr-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var added = await (await Send(HttpMethod.Post, "/api/admin/attributemapping/add-attribute-mapping",
                $"{{\"productKey\":1,\"velvovoAttr\":\"{attribute}\",\"dmsAttr\":\"title\",\"dms\":\"File System\",\"volume\":\"vol\",\"docType\":\"doc\",\"label\":\"\"}}")).Content.ReadAsStringAsync();
            long mapKey = Newtonsoft.Json.Linq.JObject.Parse(added).Value<long>("mapKey");

            Assert.Contains(attribute, await (await Send(HttpMethod.Get, "/api/admin/attributemapping/getAttributeMappingsByProduct/1")).Content.ReadAsStringAsync());
            Assert.Equal("true", await (await Send(HttpMethod.Delete, $"/api/admin/attributemapping/delete-attribute-mapping?mapKey={mapKey}")).Content.ReadAsStringAsync());
            Assert.DoesNotContain(attribute, await (await Send(HttpMethod.Get, "/api/admin/attributemapping/getAttributeMappingsByProduct/1")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task DeletingAnUnknownAttributeMappingAnswersFalse()
        {
            var response = await Send(HttpMethod.Delete, "/api/admin/attributemapping/delete-attribute-mapping?mapKey=999999999");
            Assert.Equal("false", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task DmsVolumeOptionsAreSavedAndAnUnknownWebtopAddressIsEmpty()
        {
            AsNewUser();
            var saved = await Send(HttpMethod.Put, "/api/admin/admindmsmanagement/DmsManagement", "{\"dms\":\"File System\"}");
            Assert.Equal("true", await saved.Content.ReadAsStringAsync());

            var webtop = await Send(HttpMethod.Get, "/api/admin/admindmsmanagement/GetWebtopUrlDocumentum/no-such-volume");
            Assert.Equal("{\"content\":null}", await webtop.Content.ReadAsStringAsync());
        }
        #endregion

        #region DMS credentials
        [Fact]
        public async Task AUserWithoutPrivilegeSeesOnlyItsOwnDmsCredentials()
        {
            long me = AsNewUser();
            var own = await Send(HttpMethod.Post, "/api/admin/dmscredential/GetDmsCredential", $"[{me}]");
            Assert.Equal("[]", await own.Content.ReadAsStringAsync());
            var other = await Send(HttpMethod.Post, "/api/admin/dmscredential/GetDmsCredential", $"[{me},1]");
            Assert.Equal("[]", await other.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task DeletingADmsCredentialOfAnUnknownUserFails()
        {
            AsNewUser();
            var response = await Send(HttpMethod.Delete, "/api/admin/dmscredential/DeleteDmsCredential/999999999/1");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        }
        #endregion

        #region Health monitor
        [Fact]
        public async Task AMonitoredInstanceIsListedRenamedAndDeleted()
        {
            AsNewUser(admin: true);
            string instance = "node-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            long id = (long)Sql("SELECT sphealthmonitorinsert(@name, 1, CAST(now() AT TIME ZONE 'utc' AS timestamp))", ("name", instance));

            Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Put, $"/api/admin/healthmonitor/{id}/alias", "{\"alias\":\"primary\"}")).StatusCode);
            Assert.Contains($"\"instanceName\":\"{instance}\",\"alias\":\"primary\"", await (await Send(HttpMethod.Get, "/api/admin/healthmonitor")).Content.ReadAsStringAsync());

            Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Delete, $"/api/admin/healthmonitor/{id}")).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await Send(HttpMethod.Delete, $"/api/admin/healthmonitor/{id}")).StatusCode);
        }

        [Fact]
        public async Task RenamingAnUnknownInstanceFails()
        {
            AsNewUser(admin: true);
            var response = await Send(HttpMethod.Put, "/api/admin/healthmonitor/999999999/alias", "{\"alias\":\"x\"}");
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }
        #endregion

        #region eCTD and publisher access
        [Fact]
        public async Task TheEctdAccessFiltersListStatusesRegionsAndPrivilegeLevels()
        {
            AsNewUser(admin: true);
            var filters = await (await Send(HttpMethod.Get, "/api/admin/ectdaccess/filter-list")).Content.ReadAsStringAsync();
            Assert.Equal(3, Newtonsoft.Json.Linq.JArray.Parse(filters).Count);
            Assert.Contains("{\"key\":10000,\"value\":\"Unknown\"}", filters);
            Assert.Contains("{\"key\":6,\"value\":\"Deny\"}", filters);
        }

        [Fact]
        public async Task TheEctdAccessTreeOfAUserStartsAtAllRegions()
        {
            long me = AsNewUser(admin: true);
            var root = Newtonsoft.Json.Linq.JObject.Parse(await (await Send(HttpMethod.Get, $"/api/admin/ectdaccess/nodes/regional/1/0/{me}")).Content.ReadAsStringAsync());
            Assert.Equal("All", root.Value<string>("name"));
            Assert.Contains(root["nodes"], n => n.Value<string>("name") == "Unknown");
        }

        [Fact]
        public async Task ThePublisherAccessTreeOfAUserStartsAtAllCategories()
        {
            long me = AsNewUser(admin: true);
            Assert.Contains("{\"key\":8,\"value\":\"Owner\"}", await (await Send(HttpMethod.Get, "/api/admin/publisheraccess/privilege/list")).Content.ReadAsStringAsync());
            var root = Newtonsoft.Json.Linq.JObject.Parse(await (await Send(HttpMethod.Get, $"/api/admin/publisheraccess/nodes/publication/4/0/{me}")).Content.ReadAsStringAsync());
            Assert.Equal("All", root.Value<string>("name"));
        }

        [Fact]
        public async Task APublisherAccessUpdateWithoutItsObjectsFails()
        {
            long me = AsNewUser(admin: true);
            var response = await Send(HttpMethod.Put, $"/api/admin/publisheraccess/privilege/Allow/4/0/{me}", "{}");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        }
        #endregion

        #region Reports
        [Fact]
        public async Task TheReportsOfAnUnknownGroupAreEmptyAndAMissingKeyIsRefused()
        {
            AsNewUser(admin: true);
            Assert.Equal("[]", await (await Send(HttpMethod.Get, "/api/admin/adminreports/1/999999999/false")).Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.BadRequest, (await Send(HttpMethod.Get, "/api/admin/adminreports/1/0/false")).StatusCode);
        }
        #endregion

        #region Formatted attributes
        [Fact]
        public async Task TheFormattedAttributesAreListedFromTheRegistry()
        {
            AsNewUser(admin: true);
            var response = await Send(HttpMethod.Get, "/api/admin/formattedattribute/getFormattedAttribute");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.StartsWith("[", await response.Content.ReadAsStringAsync());
        }
        #endregion

        #region Configuration history
        [Fact]
        public async Task APasswordRuleChangeIsInTheConfigurationHistoryOfItsAuthor()
        {
            long me = AsNewUser(admin: true);
            var rules = await (await Send(HttpMethod.Get, "/api/admin/passwordsettings/passwordsettings")).Content.ReadAsStringAsync();
            string length = rules.Contains("{\"valueName\":\"Minimum Password\",\"stringValue\":\"12\"") ? "13" : "12";
            await Send(HttpMethod.Post, "/api/admin/passwordsettings/savePasswordSetting", $"[{{\"valueName\":\"Minimum Password\",\"stringValue\":\"{length}\",\"checked\":true}}]");

            // The audit entry is written in the background.
            string history = "[]";
            for (int i = 0; i < 50 && history == "[]"; i++)
            {
                await Task.Delay(100);
                history = await (await Send(HttpMethod.Get, $"/api/admin/History/GetHistoryList/{me}/Configurations")).Content.ReadAsStringAsync();
            }

            var entry = Assert.Single(Newtonsoft.Json.Linq.JArray.Parse(history));
            Assert.StartsWith("AuditTrail.Configuration.Modified.4, Password Settings, Minimum Password, ", (string)entry["action"]);
            Assert.EndsWith(", " + length, (string)entry["action"]);
            Assert.StartsWith("admin-tests-", (string)entry["actionBy"]);
            var export = await (await Send(HttpMethod.Get, $"/api/admin/History/ExportHistory/DatabaseConfigurations/Password Settings/{me}")).Content.ReadAsByteArrayAsync();
            Assert.Contains("Minimum Password", Encoding.Unicode.GetString(export));
            Assert.Equal("[]", await (await Send(HttpMethod.Get, $"/api/admin/History/GetHistoryList/{AsNewUser(admin: true)}/Configurations")).Content.ReadAsStringAsync());
        }
        #endregion

        #region Administration privileges, statuses and archives
        [Fact]
        public async Task TheIsmPrivilegesOfAnAdministratorAreListedAndAnUnknownProductIsRefused()
        {
            long me = AsNewUser(admin: true);
            var privileges = Newtonsoft.Json.Linq.JObject.Parse(await (await Send(HttpMethod.Get, $"/api/admin/usersandgroupsprivileges?product=ISM&secuObjType=0&secuObjKey={me}&isCombined=false")).Content.ReadAsStringAsync());
            Assert.True(privileges.Value<bool>("AdministratorCreateUsers"));

            var unknown = await Send(HttpMethod.Get, $"/api/admin/usersandgroupsprivileges?product=NoSuch&secuObjType=0&secuObjKey={me}&isCombined=false");
            Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
        }

        [Fact]
        public async Task OnlyAnAdministratorManagesCommentAndSubmissionStatuses()
        {
            AsNewUser(admin: true);
            var response = await Send(HttpMethod.Get, "/api/admin/adminstatusmanagement/GetPrivileges");
            Assert.Equal("[{\"key\":\"comment\",\"value\":true},{\"key\":\"submission\",\"value\":true}]", await response.Content.ReadAsStringAsync());

            AsNewUser();
            response = await Send(HttpMethod.Get, "/api/admin/adminstatusmanagement/GetPrivileges");
            Assert.Equal("[{\"key\":\"comment\",\"value\":false},{\"key\":\"submission\",\"value\":false}]", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AnArchiveNamingNoTableArchivesNothing()
        {
            AsNewUser(admin: true);
            var response = await Send(HttpMethod.Post, "/api/admin/tablearchive/archive", "{}");
            var result = Newtonsoft.Json.Linq.JObject.Parse(await response.Content.ReadAsStringAsync());
            Assert.False(result.Value<bool>("archiveHyperlinks"));
            Assert.Empty(result["resultMessage"]);
        }
        #endregion

        #region General settings
        [Fact]
        public async Task TheLogoRulesAreReadFromTheSettings()
        {
            AsNewUser(admin: true);
            var rules = Newtonsoft.Json.Linq.JObject.Parse(await (await Send(HttpMethod.Get, "/api/admin/generalsettings/config-logo")).Content.ReadAsStringAsync());
            Assert.NotNull(rules["fileTypes"]);
            Assert.True(rules.Value<int>("fileSize") >= 0);
        }
        #endregion
    }
}
