/*
 * Exercises the NeeS plugin's HTTP routes through an in-process host, which is given a known token
 * signing key so the tests can mint their own bearer tokens. Every Send mints a fresh token whose
 * sid claim carries the current _sid. AsUserWithoutPrivileges and AsAdministrator replace _sid
 * with a new user row and ACL rows written directly in SQL, so every later call in the test acts
 * as that user. Tests prepare rows with Sql, call routes, and check both the JSON answer and the
 * rows the route wrote. NewPublication builds a fresh category, product and publication type chain
 * for each publication; DmsVolume and DocumentNode back document nodes with files under the File
 * System DMS root. UpdateDocumentWorkerTests drives the worker directly, without the host.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
using Newtonsoft.Json.Linq;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.Main.Logic.WorkerProcess;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using Xunit;
using AccessPrivileges = VELTATIA.TRS.Common.Data.Interface.Enums.AccessPrivileges;
using AdminPrivileges = VELTATIA.TRS.Common.Data.Interface.Enums.AdminPrivileges;
using AutoNumberApplication = VELTATIA.TRS.Pub.Region.Core.Base.Enums.AutoNumberApplication;
using DocumentUpdateTypes = VELTATIA.TRS.Pub.Framework.Interface.Enums.DocumentUpdateTypes;
using NodeType = VELTATIA.TRS.Common.Data.Interface.Enums.NodeType;
using TableContentType = VELTATIA.TRS.Common.Data.Interface.Enums.TableContentType;
using TableType = VELTATIA.TRS.Common.Data.Interface.Enums.TableType;
using TemplateType = VELTATIA.TRS.Common.Data.Interface.Enums.TemplateType;

namespace Backend.Tests.Plugins
{
    /// <summary>
    /// The NeeS plugin's controllers answer through the program's host behind the session check:
    /// privileges through the plugin's named commands, the publisher variables, the product licence.
    /// </summary>
    public class NeesRouteTests : IClassFixture<WebApplicationFactory<Program>>
    {
        /// <summary>
        /// The host checks tokens against this key through the Tokens:Key setting, and LiveToken
        /// signs with the same key. If the two differ, every call in this class is refused.
        /// </summary>
        private const string Key = "nees-route-tests-signing-key-of-sixty-four-characters-0000000000";

        private readonly WebApplicationFactory<Program> _factory;

        public NeesRouteTests(WebApplicationFactory<Program> factory)
        {
            // WithWebHostBuilder yields a derived factory with its own host. Sql, LiveToken and
            // Send all use this factory's services, not the fixture's.
            _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("Tokens:Key", Key));
        }

        /// <summary>
        /// xUnit creates a new instance of the class for each test, so this initializer gives every
        /// test a fresh default caller, and a reassignment never carries over to another test.
        /// </summary>
        private string _sid = Db.DbTestSettings.NewUser();

        /// <summary>
        /// Opens a new connection for each call. Parameters are (name, value) pairs bound by name.
        /// The answer is ExecuteScalar's result, which is null when no row comes back. PostgreSQL
        /// count(*) is bigint, so callers can cast counts, like RETURNING keys, straight to long.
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
        /// A user row of its own, holding no privilege; the later calls of the test send its key as their sid.
        /// </summary>
        private void AsUserWithoutPrivileges()
        {
            // The eight-character GUID suffix keeps the user name unique across runs. The returned
            // key becomes the sid claim, which is why it is turned into a string.
            _sid = Sql("INSERT INTO velvovo_usergroup (type, username, status, isdeleted, issystem, usercategory) VALUES (1, @name, 0, 0, 0, 0) RETURNING userkey",
                ("name", "nees-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8))).ToString();
        }

        /// <summary>
        /// The session id claim and the distributed cache entry carry the same value, and the entry
        /// is written before every token is issued.
        /// </summary>
        private string LiveToken()
        {
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            cache.SetString("nees-session", "nees-session");
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            var claims = new[] { new Claim("SessionId", "nees-session"), new Claim("sid", _sid), new Claim("nameid", "tester"), new Claim("website", "local"), new Claim("typ", "1") };
            // The token has no issuer and no audience, is valid from now until five minutes later,
            // and is signed with HMAC-SHA512 using the shared key.
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials));
        }

        /// <summary>
        /// A new token is minted per request, so a change to _sid between calls takes effect on the
        /// very next call. A null json value sends no body, as the GET routes need.
        /// </summary>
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
            // The route segments are false and the IsVolumeNamingVariable filter. The answer must
            // include the VN variable with its Volume Number label.
            var response = await Send(HttpMethod.Get, "/api/nees/publicationpopupcommon/GetVariables/false/IsVolumeNamingVariable");
            var body = await response.Content.ReadAsStringAsync();
            // The body is passed as the assertion message so that a failure shows the server's own
            // answer.
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            Assert.Contains("\"VN\"", body);
            Assert.Contains("Volume Number", body);
        }

        [Theory]
        [InlineData("/api/nees/accessprivilege/hasPrivilege/NoSuchCommand", "[]")]
        [InlineData("/api/nees/accessprivilege/hasPrivilege/CheckMissingVersionsCommandService", "[]")]
        public async Task AnUnknownOrUngrantedCommandGivesNoPrivilege(string path, string body)
        {
            // Both a command name the plugin does not know and a known command the default user
            // has not been granted answer 200 with false, not an error status.
            var response = await Send(HttpMethod.Post, path, body);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("false", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AnUnknownCommandIsLeftOutOfTheAuthorizationAnswer()
        {
            // A functionality the plugin cannot map is dropped from the answer, which leaves an
            // empty object.
            var response = await Send(HttpMethod.Post, "/api/nees/adminprivilege/hasAuthorized", "[{\"functionality\":\"NoSuchCommand\"}]");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("{}", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ThePublisherFeatureIsRefusedByTheLicence()
        {
            // The licence check answers the Publication feature with a plain false and status 200.
            var response = await Send(HttpMethod.Get, "/api/nees/adminprivilege/Publication");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("false", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task PrivilegesFromTheDbNeedOptions()
        {
            // An empty options array is rejected with 400 before any privileges are read.
            var response = await Send(HttpMethod.Post, "/api/nees/adminprivilege/Publication/privilegesfromdb", "[]");
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        [Fact]
        public async Task AFormatWithoutAnyValueIsAServerError()
        {
            // A value format request carrying no values ends in a 500.
            var response = await Send(HttpMethod.Post, "/api/nees/publicationpopupcommon/GetAllVarsFromValueFormat", "[]");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        }

        [Fact]
        public async Task TheClusterNamesOfAJobTypeAnswerAsAList()
        {
            // PUBLISH is the job type segment. Only the answer's shape is checked: it must be a
            // JSON array.
            var response = await Send(HttpMethod.Get, "/api/nees/cluster/PUBLISH");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.StartsWith("[", await response.Content.ReadAsStringAsync());
        }

        #region Templates
        [Fact]
        public async Task AMasterPageIsListedWithAndWithoutItsDocument()
        {
            // A template row of type 2 with its own rendition; both master page listings must name
            // it, the one without the rendition data included.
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
            // The switch to a user without privileges comes first, so the 401 reflects the
            // template privilege check and not some other refusal.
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
            // The first entry of the list must be the "<None>" choice.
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
        public async Task TheSummaryOfASubmissionTheApplicationLacksIsAnEmptyTree()
        {
            // The new application has no submissions, so the summary for submission 0000 must be a
            // tree with an empty children list.
            long application = (long)Sql("INSERT INTO ectd_application (applicationname, applicationnumber, applicationtype, creationdate) VALUES (@name, 1, 'EU', now()) RETURNING applicationkey", ("name", Unique("app-")));

            var response = await Send(HttpMethod.Get, $"/api/nees/Publication/GetSummaryByNode/{application}/0000");
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            Assert.Contains("\"children\":[]", body);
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
            // Counting ACL entries before and after shows that adding a category writes at least
            // one entry.
            long before = (long)Sql("SELECT count(*) FROM velvovo_aclentry");
            var response = await Send(HttpMethod.Post, "/api/nees/PublicationExplorer/AddCategory", "{\"name\":\"category-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "\"}");
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            Assert.Equal("true", body);
            Assert.True((long)Sql("SELECT count(*) FROM velvovo_aclentry") > before);
        }

        [Fact]
        public async Task APublicationTypeNoPublicationUsesAnswersFalse()
        {
            // long.MaxValue is a key no publication type is expected to have, so no publication
            // uses it.
            var response = await Send(HttpMethod.Get, "/api/nees/PublicationExplorer/CheckDeletePublicationType/9223372036854775807");
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            Assert.Equal("false", body);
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
            // Every route gets the same empty JSON object as its body, and every one must answer
            // 401 for a caller holding no entry on the publication.
            AsUserWithoutPrivileges();
            var response = await Send(new HttpMethod(method), path, "{}");
            Assert.True(response.StatusCode == HttpStatusCode.Unauthorized, await response.Content.ReadAsStringAsync());
        }
        #endregion

        #region Publishing from the start
        /// <summary>
        /// A user row of its own with every administration privilege of every product; the later calls
        /// of the test send its key as their sid.
        /// </summary>
        private void AsAdministrator()
        {
            // One entry is written per product row, with the product's key as both the object key
            // and the product key, object type 17 and privilege -1.
            AsUserWithoutPrivileges();
            Sql("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) SELECT productkey, 17, @key, -1, productkey FROM velvovo_products",
                ("key", long.Parse(_sid)));
        }

        /// <summary>
        /// For example, "pub-" becomes "pub-" followed by eight hex digits of a fresh GUID, which
        /// need no JSON escaping when spliced into a body.
        /// </summary>
        private static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// A publication made through CreatePublication under a category, product and publication type
        /// of its own (volume size 500, table folder /tables/name); its creator holds the entry the
        /// creation writes, the modify access alone.
        /// </summary>
        private async Task<long> NewPublication(string name)
        {
            // No further members are sent; the new key is read from the answer's publicationId.
            var response = await CreatePublication(name, "");
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            return (long)JObject.Parse(body)["publicationId"];
        }

        /// <summary>
        /// The CreatePublication call of NewPublication, with the further members of the model given.
        /// </summary>
        private async Task<HttpResponseMessage> CreatePublication(string name, string members)
        {
            // Three explorer rows are chained: each row's parent is the previous row's key,
            // starting from 0. The type codes go in the order 2, 1, 3, and the keys are sent in
            // that order as category, product and publication type. The members string is spliced
            // in before the closing brace, so it must begin with a comma.
            long[] explorer = new long[3];
            long parent = 0;
            for (int i = 0; i < 3; i++)
            {
                parent = explorer[i] = (long)Sql("INSERT INTO ipub_explorer (name, type, parentobjectkey, isdeleted) VALUES (@name, @type, @parent, 0) RETURNING pubexplorerkey",
                    ("name", Unique("nees-")), ("type", (long)new[] { 2, 1, 3 }[i]), ("parent", parent));
            }

            // In the interpolated string, doubled braces are literal JSON braces. Name is inserted
            // without escaping, so it must not contain quotes or backslashes.
            return await Send(HttpMethod.Post, "/api/nees/Publication/CreatePublication",
                $"{{\"name\":\"{name}\",\"categoryID\":{explorer[0]},\"productID\":{explorer[1]},\"publicationTypeID\":{explorer[2]},\"outputType\":0,\"volumeSize\":500,\"tableLocation\":\"/tables/{name}\"{members}}}");
        }

        /// <summary>
        /// The cast throws when no live node has the title. A new publication holds a node titled
        /// "New Node", which most tests use as their anchor.
        /// </summary>
        private long NodeKey(long publication, string title)
        {
            return (long)Sql("SELECT nodekey FROM ipub_node WHERE publicationkey = @pub AND nodetitle = @title AND isdeleted = 0", ("pub", publication), ("title", title));
        }

        /// <summary>
        /// The node types of the publication's tree as the browser opens it from its rows.
        /// </summary>
        private async Task<List<int>> OpenedNodeTypes(long publication)
        {
            // The JSONPath $..nodes[*].nodeType collects the type of every node at any depth, in
            // document order. A fresh publication gives a single Outline.
            var response = await Send(HttpMethod.Get, $"/api/nees/PublicationBrowser/publication/{publication}");
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            return JObject.Parse(body).SelectTokens("$..nodes[*].nodeType").Select(t => (int)t).ToList();
        }

        /// <summary>
        /// A document node under the parent whose rows (DMS document, version 1.0, rendition of the
        /// content type, PDF by default, publication document) name a file of the File System DMS
        /// volume.
        /// </summary>
        private long DocumentNode(long publication, long parent, string volume, string file, string contentType = "pdf")
        {
            // For example, first.pdf gives the path \docs\first.pdf, which is stored as both the
            // initial id and the reference path.
            string path = @"\docs\" + file;
            long document = (long)Sql("INSERT INTO velvovo_dmsdocument (dms, volume, initialid, referencepath, name) VALUES ('File System', @volume, @path, @path, @file) RETURNING dmsdocumentkey",
                ("volume", volume), ("path", path), ("file", file));
            // Each document gets a version with id '1' and label 1.0, a primary rendition of one
            // page, and a publication document row, linked in that order.
            long version = (long)Sql("INSERT INTO velvovo_dmsversion (dmsdocumentkey, versionid, versionlabel) VALUES (@document, '1', '1.0') RETURNING dmsversionkey", ("document", document));
            long rendition = (long)Sql("INSERT INTO velvovo_dmsrendition (dmsversionkey, contenttype, isprimaryrendition, pagecount) VALUES (@version, @contentType, 1, 1) RETURNING dmsrenditionkey", ("version", version), ("contentType", contentType));
            long pubDocument = (long)Sql("INSERT INTO ipub_document (dmsrenditionkey, isdeleted) VALUES (@rendition, 0) RETURNING documentkey", ("rendition", rendition));
            // The node copies its publication and volume from the parent row, so it lands in the
            // parent's volume. A parent key with no row returns nothing, and the cast then throws.
            return (long)Sql("INSERT INTO ipub_node (publicationkey, volumekey, parentnodekey, type, nodetitle, referenceobjectkey, sortorder, isdeleted) SELECT publicationkey, volumekey, nodekey, @type, @file, @document, 10, 0 FROM ipub_node WHERE nodekey = @parent RETURNING nodekey",
                ("type", (long)NodeType.Document), ("file", file), ("document", pubDocument), ("parent", parent));
        }

        /// <summary>
        /// A File System DMS volume of its own, mapped to the user, holding docs\file with the text.
        /// </summary>
        private string DmsVolume(string file, string text)
        {
            // The volume name is unique to the call. The file is written under Root/volume/docs,
            // and the mapping row is made for the current _sid, so the calling user must already
            // be set.
            string volume = Unique("nees");
            var folder = Path.Combine(VELTATIA.TRS.WCF.DMS.Implementation.FileSystem.FileSystemDmsRepository.Root, volume, "docs");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, file), text);
            Sql("SELECT spvelvovousermappinginsert(@user, 'File System', @volume, 'tester', null)", ("user", long.Parse(_sid)), ("volume", volume));
            return volume;
        }

        [Fact]
        public async Task APublicationIsMadeWithTheSentOptionsAndItsCreatorsEntryUnderThePublisherProduct()
        {
            AsAdministrator();
            string name = Unique("pub-");
            long id = await NewPublication(name);

            // The volume size of 500 and the table location sent in the creation body must be
            // stored on the publication row.
            Assert.Equal(500L, Sql("SELECT volumesize FROM ipub_publication WHERE publicationkey = @pub", ("pub", id)));
            Assert.Equal("/tables/" + name, Sql("SELECT toclocation FROM ipub_publication WHERE publicationkey = @pub", ("pub", id)));
            // The creator's entry on the publication (object type 14) must carry the Publisher
            // product's key. Convert.ToInt64 compares the two keys whatever numeric type each
            // column returns.
            Assert.Equal(Convert.ToInt64(Sql("SELECT productkey FROM velvovo_products WHERE productname = 'Publisher'")),
                Convert.ToInt64(Sql("SELECT productkey FROM velvovo_aclentry WHERE objecttype = 14 AND objectkey = @pub AND userkey = @user", ("pub", id), ("user", long.Parse(_sid)))));
        }

        [Fact]
        public async Task APublicationWhoseTemplateCannotBeOpenedIsNotMade()
        {
            AsAdministrator();
            long before = (long)Sql("SELECT count(*) FROM ipub_publication");

            // A template key no row has, with usePropertiesPubTemplate set to true.
            var response = await CreatePublication(Unique("pub-"), ",\"publicationTemplateID\":999999999,\"usePropertiesPubTemplate\":true");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            // The count is unchanged, so the failed creation left no publication row behind.
            Assert.Equal(before, Sql("SELECT count(*) FROM ipub_publication"));
        }

        [Fact]
        public async Task TheCreatorsEntryListsAndOpensThePublication()
        {
            AsAdministrator();
            string name = Unique("pub-");
            long id = await NewPublication(name);

            Assert.Contains(name, await (await Send(HttpMethod.Get, "/api/nees/Publication/publications")).Content.ReadAsStringAsync());
            // Before any edits, the publication opens as a single Outline node.
            Assert.Equal(new List<int> { (int)NodeType.Outline }, await OpenedNodeTypes(id));
        }

        [Fact]
        public async Task AUserWithoutAGrantOnThePublicationNeitherListsNorOpensIt()
        {
            AsAdministrator();
            string name = Unique("pub-");
            long id = await NewPublication(name);

            // A second administrator holds every product privilege but no entry on this
            // publication, so it neither sees the publication in the list nor may open it.
            AsAdministrator();
            Assert.DoesNotContain(name, await (await Send(HttpMethod.Get, "/api/nees/Publication/publications")).Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.Unauthorized, (await Send(HttpMethod.Get, $"/api/nees/PublicationBrowser/publication/{id}")).StatusCode);
        }

        [Fact]
        public async Task NodesAddedToAPublicationOpenUnderTheirTypes()
        {
            AsAdministrator();
            long id = await NewPublication(Unique("pub-"));
            // This is the body prefix up to the titleNode's opening quote; the loop appends each
            // title and the closing quote and brace.
            string node = "{\"viewMode\":0,\"data\":{\"id\":" + NodeKey(id, "New Node") + "},\"titleNode\":\"";

            foreach (var (route, title) in new[] { ("add-outline-node", "Section"), ("add-placeholder-node", "Later"), ("insert-tab-node", "Tab") })
            {
                var response = await Send(HttpMethod.Put, $"/api/nees/PublicationBrowser/publication/{id}/{route}", node + title + "\"}");
                Assert.True(response.StatusCode == HttpStatusCode.OK, await response.Content.ReadAsStringAsync());
            }

            var types = await OpenedNodeTypes(id);
            // Four nodes: New Node plus the outline, placeholder and tab nodes added in the loop.
            Assert.Equal(4, types.Count);
            Assert.Contains((int)NodeType.Placeholder, types);
            Assert.Contains((int)NodeType.Tab, types);
        }

        /// <summary>
        /// A module Table of Contents from a table template of its own, set through the properties and
        /// taken by the publication's first node as a table node; answers the template's key.
        /// </summary>
        private async Task<long> ModuleTableOfContents(long id)
        {
            // Makes a 'doc' rendition and a TableTemplate row, then reads the publication's table
            // settings.
            long rendition = (long)Sql("INSERT INTO velvovo_dmsrendition (contenttype, isprimaryrendition, pagecount) VALUES ('doc', 1, 1) RETURNING dmsrenditionkey");
            long template = (long)Sql("INSERT INTO ipub_template (name, type, dmsrenditionkey, isdeleted) VALUES (@name, @type, @rendition, 0) RETURNING templatekey",
                ("name", Unique("table-")), ("type", (long)TemplateType.TableTemplate), ("rendition", rendition));

            var table = JObject.Parse(await (await Send(HttpMethod.Get, $"/api/nees/PublicationProperties/GetTable/{id}")).Content.ReadAsStringAsync());
            // Each ModuleTable entry of content type Table_Of_Contents is enabled, flagged as
            // changed, and pointed at the new template. The model's own isChange flag is set
            // before saving as well.
            foreach (var item in table["tableOption"]["tables"].Where(t => (int)t["tableType"] == (int)TableType.ModuleTable && (int)t["tableContentType"] == (int)TableContentType.Table_Of_Contents))
            {
                item["isEnabled"] = item["isChange"] = true;
                item["tableTemplateID"] = template;
            }
            table["isChange"] = true;
            var saved = await Send(HttpMethod.Post, "/api/nees/PublicationProperties/SavePublicationProperties", new JObject { ["publicationID"] = id, ["tableModel"] = table }.ToString());
            Assert.Equal("true", await saved.Content.ReadAsStringAsync());

            // The table node is made from New Node for the Table_Of_Contents content type.
            var created = await Send(HttpMethod.Post, "/api/nees/TableNode/CreateTableNode",
                $"{{\"publicationID\":{id},\"nodeIds\":[{NodeKey(id, "New Node")}],\"tableContentType\":{(int)TableContentType.Table_Of_Contents}}}");
            Assert.True(created.StatusCode == HttpStatusCode.OK, await created.Content.ReadAsStringAsync());
            return template;
        }

        [Fact]
        public async Task ATableOfThePropertiesTakesATableNode()
        {
            AsAdministrator();
            long id = await NewPublication(Unique("pub-"));
            long template = await ModuleTableOfContents(id);

            // Exactly one ipub_toc row must name the template for this publication.
            Assert.Equal(1L, Sql("SELECT count(*) FROM ipub_toc WHERE publicationkey = @pub AND toctemplatekey = @template", ("pub", id), ("template", template)));
            Assert.Contains((int)NodeType.Table, await OpenedNodeTypes(id));
        }

        // The creator holds the creation's right alone (no template manager's, no structure's), so
        // only its entry on the publication answers.
        [Fact]
        public async Task ThePublicationsCreatorQueuesItsTablesPublishesAndMayChangeItsSetupAndCloneIt()
        {
            AsUserWithoutPrivileges();
            // The only grant is Access_Creat_DataBase_Dossier on the Pub product, so any further
            // rights must come from the entry the creation writes.
            Sql("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) SELECT productkey, 17, @key, @create, productkey FROM velvovo_products WHERE productname = 'Pub'",
                ("key", long.Parse(_sid)), ("create", (long)AdminPrivileges.Access_Creat_DataBase_Dossier));
            long id = await NewPublication(Unique("pub-"));
            await ModuleTableOfContents(id);

            Assert.Equal("true", await (await Send(HttpMethod.Get, $"/api/nees/PublicationProperties/GetPublicationPropertiesPrivilege/{id}")).Content.ReadAsStringAsync());
            Assert.True((bool)JObject.Parse(await (await Send(HttpMethod.Get, $"/api/nees/Publication/open/{id}/false")).Content.ReadAsStringAsync()).SelectToken("result[0].hasPublicationClonePrivilege"));
            // All three job calls must succeed. The publish call also names the volume VOL-00001.
            foreach (var (route, options) in new[] { ("QueueTables", ""), ("QueueSingleTable", ""), ("publish", ",\"selectedVolumes\":[\"VOL-00001\"]") })
            {
                var response = await Send(HttpMethod.Post, "/api/nees/Job/" + route, $"{{\"publicationId\":{id}{options}}}");
                Assert.True(response.StatusCode == HttpStatusCode.OK, route + ": " + await response.Content.ReadAsStringAsync());
            }
            // After the three successful calls, the queue must hold two rows keyed by the
            // publication.
            Assert.Equal(2L, Sql("SELECT count(*) FROM velvovo_jobqueue WHERE itemkey = @pub", ("pub", id)));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task QueueingTheTablesOfAPublicationWithoutTablesWarns(bool queueSelected)
        {
            AsAdministrator();
            long id = await NewPublication(Unique("pub-"));

            // Both queueSelected values are tried. The publication has no tables, so the answer
            // must carry the warning text and nothing may be queued.
            var response = await Send(HttpMethod.Post, "/api/nees/Job/QueueTables",
                $"{{\"publicationId\":{id},\"queueSelected\":{(queueSelected ? "true" : "false")},\"selectedNodeIds\":[{NodeKey(id, "New Node")}]}}");
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            Assert.Contains("No tables have been found", body);
            Assert.Equal(0L, Sql("SELECT count(*) FROM velvovo_jobqueue WHERE itemkey = @pub", ("pub", id)));
        }

        [Fact]
        public async Task ANewVolumeStartsAtTheChosenNode()
        {
            AsAdministrator();
            long id = await NewPublication(Unique("pub-"));
            // The /true variant adds an outline node titled Second.
            await Send(HttpMethod.Put, $"/api/nees/PublicationBrowser/publication/{id}/add-outline-node/true", "{\"viewMode\":0,\"data\":{\"id\":" + NodeKey(id, "New Node") + "},\"titleNode\":\"Second\"}");

            // A new volume is started at Second.
            var response = await Send(HttpMethod.Post, $"/api/nees/PublicationVolume/{id}/true/start-new-volume", "{\"data\":{\"id\":" + NodeKey(id, "Second") + "},\"currentView\":0}");
            Assert.Equal("true", await response.Content.ReadAsStringAsync());
            // Afterwards the publication must have two live volumes, and New Node and Second must
            // sit in different ones.
            Assert.Equal(2L, Sql("SELECT count(*) FROM ipub_volume WHERE publicationkey = @pub AND isdeleted = 0", ("pub", id)));
            Assert.NotEqual(Sql("SELECT volumekey FROM ipub_node WHERE nodekey = @node", ("node", NodeKey(id, "New Node"))), Sql("SELECT volumekey FROM ipub_node WHERE nodekey = @node", ("node", NodeKey(id, "Second"))));
        }

        [Fact]
        public async Task APastedNodeIsWrittenUnderTheTarget()
        {
            AsAdministrator();
            long id = await NewPublication(Unique("pub-"));
            long target = NodeKey(id, "New Node");
            await Send(HttpMethod.Put, $"/api/nees/PublicationBrowser/publication/{id}/add-placeholder-node", "{\"viewMode\":0,\"data\":{\"id\":" + target + "},\"titleNode\":\"Copied\"}");

            // The placeholder Copied is pasted under New Node within the same publication, which
            // must leave two live nodes titled Copied.
            var response = await Send(HttpMethod.Post, "/api/nees/CopyPastePub/PasteNode",
                $"{{\"targetNodeId\":{target},\"copiedNodes\":[{{\"id\":{NodeKey(id, "Copied")}}}],\"pubId\":{id},\"targetPubId\":{id}}}");
            Assert.True(response.StatusCode == HttpStatusCode.OK, await response.Content.ReadAsStringAsync());
            Assert.Equal(2L, Sql("SELECT count(*) FROM ipub_node WHERE publicationkey = @pub AND nodetitle = 'Copied' AND isdeleted = 0", ("pub", id)));
        }

        [Fact]
        public async Task TheDocumentsOfASectionMergeIntoItsFirst()
        {
            AsAdministrator();
            long id = await NewPublication(Unique("pub-"));
            long section = NodeKey(id, "New Node");
            // Both documents point at the volume "nees" with no file on disk, so only their rows
            // take part here.
            DocumentNode(id, section, "nees", "first.pdf");
            long second = DocumentNode(id, section, "nees", "second.pdf");
            // Three nodes: the section and its two documents.
            Assert.Equal(3, (await OpenedNodeTypes(id)).Count);

            var response = await Send(HttpMethod.Put, $"/api/nees/SectionMerge/publication/{id}/merge-section", "{\"data\":{\"id\":" + section + "}}");
            Assert.Contains("\"result\":true", await response.Content.ReadAsStringAsync());
            // After the merge, one live Outline node must carry the first document's title.
            Assert.Equal(1L, Sql("SELECT count(*) FROM ipub_node WHERE publicationkey = @pub AND nodetitle = 'first.pdf' AND type = @outline AND isdeleted = 0", ("pub", id), ("outline", (long)NodeType.Outline)));
            // The second document's mergetarget must equal the key that the merged first.pdf node
            // references.
            Assert.Equal(Convert.ToInt64(Sql("SELECT referenceobjectkey FROM ipub_node WHERE publicationkey = @pub AND nodetitle = 'first.pdf' AND isdeleted = 0", ("pub", id))),
                Convert.ToInt64(Sql("SELECT d.mergetarget FROM ipub_document d JOIN ipub_node n ON n.referenceobjectkey = d.documentkey WHERE n.nodekey = @node", ("node", second))));
        }

        [Fact]
        public async Task ASectionWithoutPdfDocumentsIsNotMergedAndLeavesNoEmptyOutline()
        {
            AsAdministrator();
            long id = await NewPublication(Unique("pub-"));
            long section = NodeKey(id, "New Node");
            // The section's only document has a 'doc' rendition, so the merge must answer false
            // and must not leave a "Merged Document" node.
            DocumentNode(id, section, "nees", "first.doc", "doc");

            var response = await Send(HttpMethod.Put, $"/api/nees/SectionMerge/publication/{id}/merge-section", "{\"data\":{\"id\":" + section + "}}");
            Assert.Contains("\"result\":false", await response.Content.ReadAsStringAsync());
            Assert.Equal(0L, Sql("SELECT count(*) FROM ipub_node WHERE publicationkey = @pub AND nodetitle = 'Merged Document' AND isdeleted = 0", ("pub", id)));
        }

        [Fact]
        public async Task ADocumentIsFoundInItsPublicationAndFetchedThroughTheFileCache()
        {
            AsAdministrator();
            long id = await NewPublication(Unique("pub-"));
            string volume = DmsVolume("leaf.pdf", "%PDF-1.4 leaf");
            long leaf = DocumentNode(id, NodeKey(id, "New Node"), volume, "leaf.pdf");
            Assert.Contains((int)NodeType.Document, await OpenedNodeTypes(id));

            // In the C# string, \\\\docs\\\\ becomes \\docs\\ in the JSON text and \docs\leaf.pdf
            // as the JSON value. That matches the initial id DocumentNode stored, and the answer
            // must be the node's key.
            var found = await Send(HttpMethod.Post, $"/api/nees/LeafObject/isDocumentBelongToPublication/{id}/0",
                $"{{\"dms\":\"File System\",\"volume\":\"{volume}\",\"initialID\":\"\\\\docs\\\\leaf.pdf\",\"version\":\"1.0\",\"contentType\":\"pdf\"}}");
            Assert.Equal(leaf.ToString(), await found.Content.ReadAsStringAsync());

            var info = await Send(HttpMethod.Post, "/api/nees/LeafObject/getDocumentLeafInfo", $"{{\"publicationId\":{id},\"targetNodeId\":{leaf}}}");
            var body = await info.Content.ReadAsStringAsync();
            Assert.True(info.StatusCode == HttpStatusCode.OK, body);
            // cacheId is a local file path, and its contents must equal the text DmsVolume wrote.
            Assert.Equal("%PDF-1.4 leaf", File.ReadAllText((string)JObject.Parse(body)["cacheId"]));
        }

        [Fact]
        public async Task ADocumentAddedFromTheDmsIsRegisteredAndOpensAsADocumentNode()
        {
            AsAdministrator();
            long id = await NewPublication(Unique("pub-"));
            string volume = DmsVolume("added.pdf", "%PDF-1.4 added");

            // nativeObjectID uses the same escaping as above and names the file in the new volume.
            var response = await Send(HttpMethod.Put, $"/api/nees/PublicationBrowser/publication/{id}/add-document-node",
                "{\"viewMode\":0,\"data\":{\"id\":" + NodeKey(id, "New Node") + $"}},\"dmsFiles\":[{{\"driver\":\"File System\",\"volume\":\"{volume}\",\"nativeObjectID\":\"\\\\docs\\\\added.pdf\"}}]}}");
            Assert.True(response.StatusCode == HttpStatusCode.OK, await response.Content.ReadAsStringAsync());
            Assert.Contains((int)NodeType.Document, await OpenedNodeTypes(id));
            // The join runs from the node through the publication document, rendition and version
            // to the DMS document. The added file must be stored as a pdf rendition of version 1.0
            // in the new volume.
            Assert.Equal("pdf", Sql("SELECT r.contenttype FROM ipub_node n JOIN ipub_document p ON p.documentkey = n.referenceobjectkey JOIN velvovo_dmsrendition r USING (dmsrenditionkey) JOIN velvovo_dmsversion v USING (dmsversionkey) JOIN velvovo_dmsdocument d USING (dmsdocumentkey) WHERE n.publicationkey = @pub AND d.volume = @volume AND v.versionlabel = '1.0'",
                ("pub", id), ("volume", volume)));
        }

        [Fact]
        public async Task ATabTemplateAddedFromTheDmsIsListedWithItsDocument()
        {
            AsAdministrator();
            string volume = DmsVolume("tab.pdf", "%PDF-1.4 tab");

            // The route answers with an array of the added templates.
            var added = JArray.Parse(await (await Send(HttpMethod.Post, "/api/nees/template/AddTabTemplates", $"[{{\"driver\":\"File System\",\"volume\":\"{volume}\",\"objectID\":\"\\\\docs\\\\tab.pdf\"}}]")).Content.ReadAsStringAsync());
            // The expected reference path has the form \\volume\docs\tab.pdf.
            Assert.Equal($@"\\{volume}\docs\tab.pdf", (string)added[0]["referencePath"]);
            var response = await Send(HttpMethod.Get, "/api/nees/template/GetTabTemplates");
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            // The listing must include a template with the id the add returned.
            Assert.Contains(JArray.Parse(body), t => (long)t["id"] == (long)added[0]["id"]);
        }

        [Theory]
        [InlineData("EditTableTemplate", TemplateType.TableTemplate)]
        [InlineData("EditTabTemplate", TemplateType.TabTemplate)]
        [InlineData("EditMasterPageTemplate", TemplateType.MasterPage)]
        public async Task AnEditedTemplateTakesTheNewDocumentAndItsName(string route, TemplateType type)
        {
            AsAdministrator();
            string volume = DmsVolume("edited.pdf", "%PDF-1.4 edited");
            long rendition = (long)Sql("INSERT INTO velvovo_dmsrendition (contenttype, isprimaryrendition, pagecount) VALUES ('pdf', 1, 1) RETURNING dmsrenditionkey");
            // Each template type starts as a template with an "old-" name and a rendition of its
            // own.
            long key = (long)Sql("INSERT INTO ipub_template (name, type, dmsrenditionkey, isdeleted) VALUES (@name, @type, @rendition, 0) RETURNING templatekey",
                ("name", Unique("old-")), ("type", (long)type), ("rendition", rendition));

            var response = await Send(HttpMethod.Put, $"/api/nees/template/{route}/{key}", $"[{{\"driver\":\"File System\",\"volume\":\"{volume}\",\"objectID\":\"\\\\docs\\\\edited.pdf\"}}]");
            Assert.True(response.StatusCode == HttpStatusCode.OK, await response.Content.ReadAsStringAsync());
            // After the edit, the template's name must be the new file's name, and its rendition
            // must lead to a DMS document in the new volume.
            Assert.Equal("edited.pdf", Sql("SELECT name FROM ipub_template WHERE templatekey = @key", ("key", key)));
            Assert.Equal(volume, Sql("SELECT d.volume FROM ipub_template t JOIN velvovo_dmsrendition r USING (dmsrenditionkey) JOIN velvovo_dmsversion v USING (dmsversionkey) JOIN velvovo_dmsdocument d USING (dmsdocumentkey) WHERE t.templatekey = @key", ("key", key)));
        }

        [Fact]
        public async Task AnAutoNumberingSavedInADmsFolderLoadsBack()
        {
            // readme.txt only creates the folder and the volume mapping; numbers.ixnt is written
            // by the save itself.
            string path = $@"\\{DmsVolume("readme.txt", "")}\docs\numbers.ixnt";
            var saved = await Send(HttpMethod.Post, "/api/nees/AutoNumber/SaveAutoNumberTemplate", new JObject
            {
                ["NeeSAutonumberLevelModels"] = JArray.Parse("[{\"Level\":1,\"StartAt\":3,\"IncrementBy\":2,\"FormatString\":\"{0}.\"}]"), ["IxntPath"] = path
            }.ToString());
            Assert.Equal("true", await saved.Content.ReadAsStringAsync());

            var loaded = await Send(HttpMethod.Patch, "/api/nees/AutoNumber/LoadAutonumberTemplate", new JObject { ["IxntPath"] = path }.ToString());
            var body = await loaded.Content.ReadAsStringAsync();
            Assert.True(loaded.StatusCode == HttpStatusCode.OK, body);
            var level = JObject.Parse(body)["neeSAutonumberLevelModels"].Single();
            // The tuple compares all three values at once.
            Assert.Equal((3, 2, "{0}."), ((int)level["startAt"], (int)level["incrementBy"], (string)level["formatString"]));
        }

        [Fact]
        public async Task AnAutoNumberingLoadsBackWithTheNodesAndTypesItAppliesTo()
        {
            string path = $@"\\{DmsVolume("readme.txt", "")}\docs\applied.ixnt";
            // The save's answer is not checked here; the load below proves what was stored.
            await Send(HttpMethod.Post, "/api/nees/AutoNumber/SaveAutoNumberTemplate", new JObject
            {
                ["NeeSAutonumberLevelModels"] = JArray.Parse("[{\"Level\":1}]"), ["IxntPath"] = path,
                ["Application"] = (int)AutoNumberApplication.SelectedNodesAndAllChildren, ["TypeApplications"] = new JArray((int)NodeType.Document)
            }.ToString());

            var loaded = JObject.Parse(await (await Send(HttpMethod.Patch, "/api/nees/AutoNumber/LoadAutonumberTemplate", new JObject { ["IxntPath"] = path }.ToString())).Content.ReadAsStringAsync());
            Assert.Equal((int)AutoNumberApplication.SelectedNodesAndAllChildren, (int)loaded["application"]);
            // The node type list must read back as exactly [Document].
            Assert.Equal(new[] { (int)NodeType.Document }, loaded["typeApplications"].Select(t => (int)t));
        }
        #endregion

        #region Export and placeholders
        [Fact]
        public async Task AnExportedPublicationIsWrittenToTheDmsFolder()
        {
            AsAdministrator();
            string name = Unique("pub-");
            long id = await NewPublication(name);
            string volume = DmsVolume("readme.txt", "");

            // The destination folder ends with a backslash, and options is 0. The answer is a pair
            // whose second item reports success.
            var response = await Send(HttpMethod.Post, "/api/nees/Publication/ExportPublication",
                new JObject { ["path"] = $@"\\{volume}\docs\", ["options"] = 0, ["pubId"] = id, ["pubName"] = name }.ToString());
            Assert.Contains("\"item2\":true", await response.Content.ReadAsStringAsync());
            // The file is named after pubName with the .ixp3 extension, under the volume's docs
            // folder, and must contain the publication's name attribute.
            var file = Path.Combine(VELTATIA.TRS.WCF.DMS.Implementation.FileSystem.FileSystemDmsRepository.Root, volume, "docs", name + ".ixp3");
            Assert.Contains($"name=\"{name}\"", File.ReadAllText(file));
        }

        [Fact]
        public async Task AnExportTheDmsCannotSaveIsReportedAsFailed()
        {
            AsAdministrator();
            string name = Unique("pub-");
            long id = await NewPublication(name);
            string volume = DmsVolume("readme.txt", "");
            // A folder holding the export file's name: the DMS cannot write the file there.
            Directory.CreateDirectory(Path.Combine(VELTATIA.TRS.WCF.DMS.Implementation.FileSystem.FileSystemDmsRepository.Root, volume, "docs", name + ".ixp3"));

            var response = await Send(HttpMethod.Post, "/api/nees/Publication/ExportPublication",
                new JObject { ["path"] = $@"\\{volume}\docs\", ["options"] = 0, ["pubId"] = id, ["pubName"] = name }.ToString());
            // With the target path taken by a folder, the second item must be false.
            Assert.Contains("\"item2\":false", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task APlaceholderKeepsItsDocumentAndIsReattached()
        {
            AsAdministrator();
            long id = await NewPublication(Unique("pub-"));
            // The added document node takes its file's name as its title, which NodeKey uses
            // below.
            await Send(HttpMethod.Put, $"/api/nees/PublicationBrowser/publication/{id}/add-document-node",
                "{\"viewMode\":0,\"data\":{\"id\":" + NodeKey(id, "New Node") + $"}},\"dmsFiles\":[{{\"driver\":\"File System\",\"volume\":\"{DmsVolume("leaf.pdf", "%PDF-1.4 leaf")}\",\"nativeObjectID\":\"\\\\docs\\\\leaf.pdf\"}}]}}");
            long leaf = NodeKey(id, "leaf.pdf");
            var document = Sql("SELECT referenceobjectkey FROM ipub_node WHERE nodekey = @node", ("node", leaf));

            // The transform must turn the node into a Placeholder that keeps its
            // referenceobjectkey.
            Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Post, "/api/nees/PublicationBrowser/publication/transform", $"{{\"pubId\":{id},\"selectedNodeId\":{leaf}}}")).StatusCode);
            Assert.Equal(document, Sql("SELECT referenceobjectkey FROM ipub_node WHERE nodekey = @node AND type = @placeholder", ("node", leaf), ("placeholder", (long)NodeType.Placeholder)));
            // Reattaching must answer true and make the node open as a Document again.
            Assert.Equal("true", await (await Send(HttpMethod.Post, $"/api/nees/PublicationBrowser/publication/{id}/reattach-document/{leaf}")).Content.ReadAsStringAsync());
            Assert.Contains((int)NodeType.Document, await OpenedNodeTypes(id));
        }
        #endregion

        #region Settings and metadata
        [Fact]
        public async Task TheLocalTableOfContentsSettingIsShipped()
        {
            var response = await Send(HttpMethod.Get, "/api/nees/PublicationBrowser/GetEnableLocalTocConfig");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The local table of contents setting must answer true.
            Assert.Equal("true", await response.Content.ReadAsStringAsync());
        }

        [Theory]
        [InlineData("GET", "/api/nees/AttachDetachMetadata/0/ICH", null)]
        [InlineData("POST", "/api/nees/AttachDetachMetadata", "{\"pubId\":0,\"entryKey\":1,\"selectedNodeId\":1}")]
        [InlineData("POST", "/api/nees/AttachDetachMetadata/add-metadata-node-as-child", "{\"pubId\":0,\"entryKey\":1,\"selectedNodeId\":1}")]
        [InlineData("DELETE", "/api/nees/AttachDetachMetadata/0/1", null)]
        public async Task MetadataOfAPublicationThatCannotBeOpenedIsAServerError(string method, string path, string body)
        {
            // Publication 0 cannot be opened, so every one of these metadata routes must answer
            // with 500.
            var response = await Send(new HttpMethod(method), path, body);
            var text = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.InternalServerError, text);
        }
        #endregion

        #region What the rows give, read under the names the jobs use
        // The Admin's Owner level (browse, modify, create and the delete access) on the publication.
        [Fact]
        public async Task AnOwnerDeletesAPublicationAndOpenSaysSoWhileAPlainUserIsRefused()
        {
            AsAdministrator();
            long id = await NewPublication(Unique("pub-"));
            // A user holding no privileges is refused the delete with 401.
            AsUserWithoutPrivileges();
            Assert.Equal(HttpStatusCode.Unauthorized, (await Send(HttpMethod.Delete, $"/api/nees/PublicationBrowser/publication/{id}")).StatusCode);

            AsUserWithoutPrivileges();
            // A further new user gets the four AccessPrivileges flags, combined with OR, as its
            // entry on the publication (object type 14) under the Publisher product.
            Sql("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) SELECT @pub, 14, @key, @owner, productkey FROM velvovo_products WHERE productname = 'Publisher'",
                ("pub", id), ("key", long.Parse(_sid)), ("owner", (long)(AccessPrivileges.ACCESSPRIVILEGE_READ_ACCESS | AccessPrivileges.ACCESSPRIVILEGE_MODIFY_ACCESS | AccessPrivileges.Create | AccessPrivileges.ACCESSPRIVILEGE_DELETE_ACCESS)));
            // With that entry, the clone flag from the privilege route and the delete flag from
            // open must both be true.
            Assert.True((bool)JObject.Parse(await (await Send(HttpMethod.Get, $"/api/nees/Publication/privilege/{id}")).Content.ReadAsStringAsync()).SelectToken("result[0].isPriClonePublicationEnabled"));
            Assert.True((bool)JObject.Parse(await (await Send(HttpMethod.Get, $"/api/nees/Publication/open/{id}/false")).Content.ReadAsStringAsync()).SelectToken("result[0].hasPublicationDeletePrivilege"));
            Assert.Equal("true", await (await Send(HttpMethod.Delete, $"/api/nees/PublicationBrowser/publication/{id}")).Content.ReadAsStringAsync());
            // The delete sets isdeleted to 1 on the publication row, and the row stays.
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT isdeleted FROM ipub_publication WHERE publicationkey = @pub", ("pub", id))));
        }

        [Fact]
        public async Task ThePublicationsCreatorSavesANodesAttributesAndMayRecreateItsTablesAndCoverPages()
        {
            AsAdministrator();
            long id = await NewPublication(Unique("pub-"));
            long rendition = (long)Sql("INSERT INTO velvovo_dmsrendition (contenttype, isprimaryrendition, pagecount) VALUES ('doc', 1, 1) RETURNING dmsrenditionkey");
            // A single statement with a CTE inserts a TableTemplate row and an RCL table row that
            // uses it.
            Sql("WITH t AS (INSERT INTO ipub_template (name, type, dmsrenditionkey, isdeleted) VALUES (@name, @type, @rendition, 0) RETURNING templatekey) INSERT INTO ipub_toc (publicationkey, toctemplatekey, type, isdeleted) SELECT @pub, templatekey, @rcl, 0 FROM t",
                ("pub", id), ("rcl", (long)TableType.RCL), ("name", Unique("table-")), ("type", (long)TemplateType.TableTemplate), ("rendition", rendition));
            long node = NodeKey(id, "New Node");
            // Opened anew: the creation left the publication in the cache without the table row.
            await Send(HttpMethod.Get, $"/api/nees/Publication/open/{id}/false");

            // Saving the node attribute with the name "Renamed" must rename the node's title in
            // its row.
            var saved = await Send(HttpMethod.Put, $"/api/nees/NeeSNodeAttribute/{id}/attribute", $"{{\"data\":{{\"id\":{node},\"nodeAttribute\":{{\"name\":\"Renamed\",\"scalingType\":2}}}}}}");
            Assert.True(saved.StatusCode == HttpStatusCode.OK, await saved.Content.ReadAsStringAsync());
            Assert.Equal("Renamed", Sql("SELECT nodetitle FROM ipub_node WHERE nodekey = @node", ("node", node)));
            Assert.Equal("true", await (await Send(HttpMethod.Post, $"/api/nees/NeeSTableManagement/IsEnabledExecutesRecreateTablesCoverPages/{id}/1")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task APublicationIsRenamedIntoAnotherPublicationType()
        {
            AsAdministrator();
            string name = Unique("pub-");
            long id = await NewPublication(name);
            // The product is the parent row of the publication's type, and the category is the
            // product's parent.
            long product = (long)Sql("SELECT e.parentobjectkey FROM ipub_explorer e JOIN ipub_publication p ON p.publicationtypekey = e.pubexplorerkey WHERE p.publicationkey = @pub", ("pub", id));
            long category = (long)Sql("SELECT parentobjectkey FROM ipub_explorer WHERE pubexplorerkey = @product", ("product", product));
            // A second publication type (code 3, as in CreatePublication's third row) is added
            // under the same product.
            long type = (long)Sql("INSERT INTO ipub_explorer (name, type, parentobjectkey, isdeleted) VALUES (@name, 3, @product, 0) RETURNING pubexplorerkey", ("name", Unique("nees-")), ("product", product));

            // The name stays the same; only the publication type changes.
            var response = await Send(HttpMethod.Post, "/api/nees/Publication/RenamePublication", $"{{\"id\":{id},\"name\":\"{name}\",\"categoryID\":{category},\"productID\":{product},\"publicationTypeID\":{type}}}");
            Assert.True(response.StatusCode == HttpStatusCode.OK, await response.Content.ReadAsStringAsync());
            Assert.Equal(type, Sql("SELECT publicationtypekey FROM ipub_publication WHERE publicationkey = @pub", ("pub", id)));
        }

        [Fact]
        public async Task ATableTemplateListsThePublicationsUsingIt()
        {
            AsAdministrator();
            string name = Unique("pub-"), other = Unique("pub-");
            long template = await ModuleTableOfContents(await NewPublication(name));
            long second = await NewPublication(other);
            await ModuleTableOfContents(second);
            // The second publication's table rows are pointed at the first publication's template,
            // so both publications use it.
            Sql("UPDATE ipub_toc SET toctemplatekey = @template WHERE publicationkey = @pub", ("template", template), ("pub", second));

            var response = await Send(HttpMethod.Get, $"/api/nees/template/GetAllPublicationsUsingTOCTableTmp/{template}");
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            // Both names must be listed, ordered by name.
            Assert.Equal(new[] { name, other }.OrderBy(n => n), JArray.Parse(body).Select(p => (string)p["name"]));
        }
        #endregion

        // A driver's first icon request fills the cache from its repository's icon for the driver's endpoint.
        [Fact]
        public void ADriversDocumentIconIsAskedOfItsRepositoryOnItsFirstRequest()
        {
            string asked = null;
            // Fake.Create builds a proxy whose members call the handler with the method and its
            // arguments. Here the repository records the first argument of its Icons call and
            // returns null.
            var repository = Dms.FileBaseCacheTests.Fake<IDmsMetaRepository>.Create((m, a) =>
            {
                if (m.Name == "Icons") asked = (string)a[0];
                return null;
            });
            // The manager answers a driver's endpoint as "endpoint-" followed by the driver name.
            var manager = Dms.FileBaseCacheTests.Fake<IDmsManager>.Create((m, a) => m.Name == nameof(IDmsManager.GetDriverServiceEndpoint) ? "endpoint-" + a[0] : null);
            // The helper answers the manager for the DmsManager property getter and the repository
            // for any other member.
            var helper = Dms.FileBaseCacheTests.Fake<IServiceHelper>.Create((m, a) => m.Name == "get_DmsManager" ? manager : repository);
            var logic = new VELTATIA.TRS.Pub.Framework.Logic.PublicationBrowserLogic { GetServiceHelper = () => helper };

            // The repository gives no icon, so the answer is null. The recorded argument shows
            // that the repository was asked with the driver's endpoint.
            Assert.Null(logic.GetDocumentIcon("Documentum"));
            Assert.Equal("endpoint-Documentum", asked);
        }

        [Fact]
        public async Task NeesRoutesRefuseCallersWithoutASession()
        {
            // No Authorization header is sent, so the session check must refuse the call with 401.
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
            // An empty node table, the MetaData update type, and a factory that yields no
            // attribute pad logic.
            var worker = new UpdateDocumentWorker(new Hashtable(), DocumentUpdateTypes.MetaData, false) { CreateNodeAttributePadLogic = () => null };
            int runs = 0;
            // Counting the runs checks that DoWork calls postProcess exactly once.
            worker.postProcess = () => runs++;

            worker.DoWork();

            Assert.Equal(1, runs);
            Assert.Equal(0, worker.WarningCounter);
        }

        [Fact]
        public void ANodeTheUpdateDoesNotReachIsReportedAsNotUpdated()
        {
            // A proxy node whose members are answered by DefaultsProxy is the only key in the node
            // table, with a null value.
            var node = DispatchProxy.Create<IPubNode, PluginCommandTests.DefaultsProxy>();
            var nodes = new Hashtable { { node, null } };
            // The BindVersion update type with the flag set to true.
            var worker = new UpdateDocumentWorker(nodes, DocumentUpdateTypes.BindVersion, true) { CreateNodeAttributePadLogic = () => null };

            worker.DoWork();

            // One warning for the node (no store file to rebind to), one for the summary.
            Assert.Equal(2, worker.WarningCounter);
            Assert.Equal(0, worker.ErrorCounter);
        }
    }
}
