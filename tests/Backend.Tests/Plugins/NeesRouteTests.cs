using System;
using System.Collections;
using System.Reflection;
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
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.Main.Logic.WorkerProcess;
using Xunit;
using DocumentUpdateTypes = VELTATIA.TRS.Pub.Framework.Interface.Enums.DocumentUpdateTypes;

namespace Backend.Tests.Plugins
{
    /// <summary>
    /// The NeeS plugin's controllers answer through the program's host behind the session check:
    /// privileges through the plugin's named commands, the publisher variables, the product licence.
    /// </summary>
    public class NeesRouteTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private const string Key = "nees-route-tests-signing-key-of-sixty-four-characters-0000000000";

        private readonly WebApplicationFactory<Program> _factory;

        public NeesRouteTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("Tokens:Key", Key));
        }

        private string _sid = Db.DbTestSettings.NewUser();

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
        /// A user row of its own, holding no privilege; the later calls of the test send its key as their sid.
        /// </summary>
        private void AsUserWithoutPrivileges()
        {
            _sid = Sql("INSERT INTO velvovo_usergroup (type, username, status, isdeleted, issystem, usercategory) VALUES (1, @name, 0, 0, 0, 0) RETURNING userkey",
                ("name", "nees-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8))).ToString();
        }

        private string LiveToken()
        {
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            cache.SetString("nees-session", "nees-session");
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            var claims = new[] { new Claim("SessionId", "nees-session"), new Claim("sid", _sid), new Claim("nameid", "tester"), new Claim("website", "local"), new Claim("typ", "1") };
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials));
        }

        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, string json = null)
        {
            var request = new HttpRequestMessage(method, path);
            request.Headers.Add("Authorization", "Bearer " + LiveToken());
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            return await _factory.CreateClient().SendAsync(request);
        }

        [Fact]
        public async Task VolumeNamingVariablesIncludeTheVolumeNumber()
        {
            var response = await Send(HttpMethod.Get, "/api/nees/publicationpopupcommon/GetVariables/false/IsVolumeNamingVariable");
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            Assert.Contains("\"VN\"", body);
            Assert.Contains("Volume Number", body);
        }

        [Theory]
        [InlineData("/api/nees/accessprivilege/hasPrivilege/NoSuchCommand", "[]")]
        [InlineData("/api/nees/accessprivilege/hasPrivilege/CheckMissingVersionsCommandService", "[]")]
        public async Task AnUnknownOrUngrantedCommandGivesNoPrivilege(string path, string body)
        {
            var response = await Send(HttpMethod.Post, path, body);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("false", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AnUnknownCommandIsLeftOutOfTheAuthorizationAnswer()
        {
            var response = await Send(HttpMethod.Post, "/api/nees/adminprivilege/hasAuthorized", "[{\"functionality\":\"NoSuchCommand\"}]");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("{}", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ThePublisherFeatureIsRefusedByTheLicence()
        {
            var response = await Send(HttpMethod.Get, "/api/nees/adminprivilege/Publication");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("false", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task PrivilegesFromTheDbNeedOptions()
        {
            var response = await Send(HttpMethod.Post, "/api/nees/adminprivilege/Publication/privilegesfromdb", "[]");
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        [Fact]
        public async Task AFormatWithoutAnyValueIsAServerError()
        {
            var response = await Send(HttpMethod.Post, "/api/nees/publicationpopupcommon/GetAllVarsFromValueFormat", "[]");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        }

        [Fact]
        public async Task TheClusterNamesOfAJobTypeAnswerAsAList()
        {
            var response = await Send(HttpMethod.Get, "/api/nees/cluster/PUBLISH");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.StartsWith("[", await response.Content.ReadAsStringAsync());
        }

        #region Templates
        [Fact]
        public async Task AMasterPageIsListedWithAndWithoutItsDocument()
        {
            string name = "master-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            long rendition = (long)Sql("INSERT INTO velvovo_dmsrendition (contenttype, isprimaryrendition, pagecount) VALUES ('application/pdf', 1, 2) RETURNING dmsrenditionkey");
            Sql("INSERT INTO ipub_template (name, type, dmsrenditionkey, isdeleted) VALUES (@name, 2, @rendition, 0)", ("name", name), ("rendition", rendition));

            var plain = await Send(HttpMethod.Get, "/api/nees/template/getMasterPageWithoutRendition");
            var plainBody = await plain.Content.ReadAsStringAsync();
            Assert.True(plain.StatusCode == HttpStatusCode.OK, plainBody);
            Assert.Contains(name, plainBody);

            var full = await Send(HttpMethod.Get, "/api/nees/template/getMasterPage");
            Assert.Equal(HttpStatusCode.OK, full.StatusCode);
            Assert.Contains(name, await full.Content.ReadAsStringAsync());
        }

        [Theory]
        [InlineData("GET", "/api/nees/template/GetTableTemplate", null)]
        [InlineData("GET", "/api/nees/template/GetTabTemplates", null)]
        [InlineData("POST", "/api/nees/template/master-page-template", "[]")]
        [InlineData("PATCH", "/api/nees/template/master-page-template/delete", "{\"publicationId\":0,\"templateKeys\":[]}")]
        public async Task TemplateManagementRefusesAUserWithoutTheTemplatePrivilege(string method, string path, string body)
        {
            AsUserWithoutPrivileges();
            var response = await Send(new HttpMethod(method), path, body);
            Assert.True(response.StatusCode == HttpStatusCode.Unauthorized, await response.Content.ReadAsStringAsync());
        }
        #endregion

        #region Publications
        [Fact]
        public async Task ThePublicationTemplateListStartsWithNone()
        {
            var response = await Send(HttpMethod.Get, "/api/nees/Publication/GetPublicationTemplate");
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            Assert.StartsWith("[{\"name\":\"<None>\"", body);
        }

        [Fact]
        public async Task TheApplicationsOfAProductAnswerAsAList()
        {
            var response = await Send(HttpMethod.Get, "/api/nees/Publication/GetApplication/1");
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            Assert.Contains("\"listApplication\":[", body);
        }

        [Fact]
        public async Task ThePublicationStatusesStartWithNone()
        {
            var response = await Send(HttpMethod.Get, "/api/nees/PublicationProperties/GetPublicationStatus");
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            Assert.StartsWith("[{\"name\":\"[None]\"", body);
        }

        [Fact]
        public async Task AnAddedCategoryIsGrantedToItsMaker()
        {
            long before = (long)Sql("SELECT count(*) FROM velvovo_aclentry");
            var response = await Send(HttpMethod.Post, "/api/nees/PublicationExplorer/AddCategory", "{\"name\":\"category-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "\"}");
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            Assert.Equal("true", body);
            Assert.True((long)Sql("SELECT count(*) FROM velvovo_aclentry") > before);
        }

        // A key no publication has: a publication without a type (one another test leaves) is a
        // template, which every user may change.
        [Theory]
        [InlineData("PUT", "/api/nees/PublicationBrowser/publication/9223372036854775807/promote")]
        [InlineData("PUT", "/api/nees/PublicationBrowser/publication/9223372036854775807/delete-nodes")]
        [InlineData("PUT", "/api/nees/PublicationBrowser/publication/9223372036854775807/omit-from-table")]
        [InlineData("POST", "/api/nees/PublicationProperties/SavePublicationProperties")]
        [InlineData("POST", "/api/nees/Job/QueueTables")]
        public async Task PublicationChangesRefuseAUserWithoutAccessToThePublication(string method, string path)
        {
            AsUserWithoutPrivileges();
            var response = await Send(new HttpMethod(method), path, "{}");
            Assert.True(response.StatusCode == HttpStatusCode.Unauthorized, await response.Content.ReadAsStringAsync());
        }
        #endregion

        #region Settings and metadata
        [Fact]
        public async Task TheLocalTableOfContentsSettingIsShipped()
        {
            var response = await Send(HttpMethod.Get, "/api/nees/PublicationBrowser/GetEnableLocalTocConfig");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("true", await response.Content.ReadAsStringAsync());
        }

        [Theory]
        [InlineData("GET", "/api/nees/AttachDetachMetadata/0/ICH", null)]
        [InlineData("POST", "/api/nees/AttachDetachMetadata", "{\"pubId\":0,\"entryKey\":1,\"selectedNodeId\":1}")]
        [InlineData("POST", "/api/nees/AttachDetachMetadata/add-metadata-node-as-child", "{\"pubId\":0,\"entryKey\":1,\"selectedNodeId\":1}")]
        [InlineData("DELETE", "/api/nees/AttachDetachMetadata/0/1", null)]
        public async Task MetadataOfAPublicationThatCannotBeOpenedIsAServerError(string method, string path, string body)
        {
            var response = await Send(new HttpMethod(method), path, body);
            var text = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.InternalServerError, text);
        }
        #endregion

        [Fact]
        public async Task NeesRoutesRefuseCallersWithoutASession()
        {
            var response = await _factory.CreateClient().GetAsync("/api/nees/publicationpopupcommon/GetVariables/false/IsVolumeNamingVariable");
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }
    }

    /// <summary>
    /// The update-documents worker the NeeS worker logic builds: the caller's post-processing runs
    /// once the work is over, and a node whose update fails is reported, not counted as updated.
    /// </summary>
    public class UpdateDocumentWorkerTests
    {
        [Fact]
        public void ThePostProcessRunsOnceTheWorkIsOver()
        {
            var worker = new UpdateDocumentWorker(new Hashtable(), DocumentUpdateTypes.MetaData, false) { CreateNodeAttributePadLogic = () => null };
            int runs = 0;
            worker.postProcess = () => runs++;

            worker.DoWork();

            Assert.Equal(1, runs);
            Assert.Equal(0, worker.WarningCounter);
        }

        [Fact]
        public void ANodeTheUpdateDoesNotReachIsReportedAsNotUpdated()
        {
            var node = DispatchProxy.Create<IPubNode, PluginCommandTests.DefaultsProxy>();
            var nodes = new Hashtable { { node, null } };
            var worker = new UpdateDocumentWorker(nodes, DocumentUpdateTypes.BindVersion, true) { CreateNodeAttributePadLogic = () => null };

            worker.DoWork();

            // One warning for the node (no store file to rebind to), one for the summary.
            Assert.Equal(2, worker.WarningCounter);
            Assert.Equal(0, worker.ErrorCounter);
        }
    }
}
