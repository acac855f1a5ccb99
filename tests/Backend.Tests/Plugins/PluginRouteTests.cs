/*
 * Starts the real program through WebApplicationFactory and calls the plugin routes over HTTP.
 * Each test derives a factory whose Tokens:Key setting matches the key the tests sign with, so a
 * token from LiveToken passes the host's check. LiveToken also writes the session id into the
 * host's distributed cache, where the session check looks for it. Send puts that token on every
 * request, while tests that call CreateClient directly send none and expect 401. The VLM region
 * also reads and writes the DB through a test container to set up state and to check the rows a
 * route leaves.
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
using Unity;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.Common.Core.Logic.Vlm;
using VELTATIA.TRS.Common.Data.Domain;
using Xunit;

namespace Backend.Tests.Plugins
{
    /// <summary>
    /// The Admin, NeeS and Val plugins join the program by themselves: their routes answer through
    /// the program's host, behind the same session check as API core.
    /// </summary>
    public class PluginRouteTests : IClassFixture<WebApplicationFactory<Program>>
    {
        /// <summary>
        /// Sixty-four ASCII characters, so UTF8 gives a 64-byte HMAC key. The same constant signs
        /// the tokens and is handed to the host.
        /// </summary>
        private const string Key = "plugin-route-tests-signing-key-of-sixty-four-characters-00000000";

        private readonly WebApplicationFactory<Program> _factory;

        public PluginRouteTests(WebApplicationFactory<Program> factory)
        {
            // xUnit builds a new instance of the class for each test, so each test derives its own
            // factory, carrying this setting, from the shared fixture.
            _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("Tokens:Key", Key));
        }

        /// <summary>
        /// Builds a token for a session the host will find. The cache entry is written before the
        /// token is signed, under the same id as the SessionId claim.
        /// </summary>
        private string LiveToken()
        {
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            cache.SetString("plugin-session", "plugin-session");
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            // The sid claim is a new value from the test DB settings on every call; the other
            // claims are fixed.
            var claims = new[] { new Claim("SessionId", "plugin-session"), new Claim("sid", Db.DbTestSettings.NewUser()), new Claim("nameid", "tester"), new Claim("website", "local"), new Claim("typ", "1") };
            // The token has no issuer or audience, is valid from now for five minutes and is
            // signed with HMAC-SHA512.
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials));
        }

        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, string json = null)
        {
            var request = new HttpRequestMessage(method, path);
            request.Headers.Add("Authorization", "Bearer " + LiveToken());
            // Only calls with a body get JSON content; GETs go without one.
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            // Each request gets a new client and carries its own freshly signed token.
            return await _factory.CreateClient().SendAsync(request);
        }

        [Fact]
        public void EachPluginPackageRegistersItsCommandsInItsOwnContainer()
        {
            // The root container comes from the host's services. Each plugin's commands are
            // resolved through a child container registered under the plugin's name.
            var container = (IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer));

            Assert.IsType<VELTATIA.TRS.API.Admin.Plugin.Business.Commands.AddModifyUserGroupCommandService>(
                container.Resolve<IUnityContainer>("Admin Plugin").Resolve<VELTATIA.TRS.API.Admin.Plugin.Business.Commands.ICommand>("AddModifyUserGroupCommandService"));
            Assert.IsType<VELTATIA.TRS.API.Val.Plugin.Business.Commands.ValNewValidationCommand>(
                container.Resolve<IUnityContainer>("Val Plugin").Resolve<VELTATIA.TRS.API.Val.Plugin.Business.Commands.ICommand>("ValNewValidationCommandService"));
            Assert.IsType<VELTATIA.TRS.API.NeeS.Plugin.Business.Commands.CheckProductPermissionCommandService>(
                container.Resolve<IUnityContainer>("NeeS Plugin").Resolve<VELTATIA.TRS.API.NeeS.Plugin.Business.Commands.ICommand>("CheckProductPermissionCommandService"));
            // The name resolved from the Admin child above is not registered for the same
            // interface in the root, which shows the plugin registrations stay in their own
            // containers.
            Assert.False(container.IsRegistered<VELTATIA.TRS.API.Admin.Plugin.Business.Commands.ICommand>("AddModifyUserGroupCommandService"));
        }

        [Fact]
        public async Task ValRoutesRefuseCallersWithoutASession()
        {
            // There is no Authorization header, so the session check answers 401 before the route
            // runs.
            var response = await _factory.CreateClient().GetAsync("/api/val/values");
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Theory]
        [InlineData("/api/val/values", "Val info")]
        [InlineData("/api/nees/values", "NeeS info")]
        [InlineData("/api/admin/role", "Admin info")]
        public async Task PluginRoutesAnswerALiveSession(string path, string expected)
        {
            // Each plugin route answers 200 with a body holding its plugin's info text.
            var response = await Send(HttpMethod.Get, path);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains(expected, await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AnUnknownAdminCommandIsLeftOutOfTheAuthorizationAnswer()
        {
            // The single entry names a command that does not exist. The answer is an empty JSON
            // object, with no entry and no error.
            var response = await Send(HttpMethod.Post, "/api/admin/adminprivilege/hasAuthorized", "[{\"functionality\":\"NoSuchCommand\"}]");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("{}", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ACustomPageSizeInCentimetresConvertsToInches()
        {
            // Width 2.54 and height 29.7 go in as path segments. 2.54 / 2.54 gives width 1, and
            // 29.7 / 2.54 ≈ 11.693, whose text begins with 11.69.
            var response = await Send(HttpMethod.Get, "/api/nees/publicationpopupcommon/ConverDataCustomSize/2.54/29.7/true");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var body = await response.Content.ReadAsStringAsync();
            Assert.Contains("\"width\":1", body, StringComparison.OrdinalIgnoreCase);
            Assert.Contains("\"height\":11.69", body, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public async Task VlmMessageDisplayChoicesStartFromTheDefaults()
        {
            // With nothing saved, the list still holds the default entries, among them the key
            // checked below.
            var response = await Send(HttpMethod.Get, "/api/vlm/messagedisplaycontrol");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("vlm_prompt_load_virtual_bookmark", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AVlmMessageWithoutChoiceOrDefaultIsNotFound()
        {
            // A key with neither a saved choice nor a default gives 404.
            var response = await Send(HttpMethod.Get, "/api/vlm/messagedisplaycontrol/no_such_message");
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        }
        #region VLM plugin

        /// <summary>
        /// The identity of a File System document. Each test replaces %ID%, so documents do not
        /// collide, and nothing is stored until a route stores it.
        /// </summary>
        private const string UnstoredDocument = "{\"dms\":\"File System\",\"volume\":\"vlm-tests\",\"initialId\":\"%ID%\",\"version\":\"1.0\",\"contentType\":\"pdf\"}";

        [Fact]
        public async Task VlmRoutesRefuseCallersWithoutASession()
        {
            // This posts without a token to the route that, with a session, stores the document;
            // the 401 shows the session check runs first.
            var response = await _factory.CreateClient().PostAsync("/api/vlm/autoreturnbookmark/UpdateRootBookmarkSortOrder/1",
                new StringContent(UnstoredDocument.Replace("%ID%", "no-session"), Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact]
        public async Task TheVlmFeatureIsRefusedWithoutALicence()
        {
            // The route answers 200 with the JSON value false rather than refusing the request.
            var response = await Send(HttpMethod.Get, "/api/vlm/adminprivilege/vlm");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("false", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task PreOpeningADocumentWithItsDmsIdentityLeavesItAsItIs()
        {
            // The body carries the document's DMS identity, and the response echoes the same
            // initialId.
            var response = await Send(HttpMethod.Post, "/api/vlm/vlminitialization/preOpenDocument", UnstoredDocument.Replace("%ID%", "known-id"));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("\"initialId\":\"known-id\"", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TheRootBookmarksOfADocumentMoveDownByTheIncrease()
        {
            // A new GUID on each run keeps the document new, so the first call finds no bookmarks
            // to move.
            string initialId = "root-order-" + Guid.NewGuid().ToString("N");
            string document = UnstoredDocument.Replace("%ID%", initialId);

            // The first call stores the document (it has no bookmarks to move yet).
            var first = await Send(HttpMethod.Post, "/api/vlm/autoreturnbookmark/UpdateRootBookmarkSortOrder/10", document);
            // The first call answers false: the document is stored, but there was nothing to move.
            Assert.Equal(HttpStatusCode.OK, first.StatusCode);
            Assert.Equal("false", await first.Content.ReadAsStringAsync());

            IUnityContainer db = Backend.Tests.Db.DbTestSettings.ServiceContainer();
            // The key is looked up with the same five identity values the JSON body carries; a key
            // above 0 proves the route stored the document.
            long documentKey = db.Resolve<VlmFile>().GetDocumentKey("File System", "vlm-tests", initialId, "1.0", "pdf");
            Assert.True(documentKey > 0);
            // Adds two root bookmarks with sort orders 1 and 2.
            foreach (var (title, order) in new[] { ("Cover", 1L), ("Module 1", 2L) })
            {
                Assert.True(db.Resolve<VlmBookmark>().InsertBookmarkInfoIntoDB(new LmBookmark { DocumentKey = documentKey, Title = title, Parentkey = VlmBookmark.RootParentKey, Sortorder = order }));
            }

            // The increase 10 moves them to 11 and 12. The body is now true because there were
            // rows to move.
            var second = await Send(HttpMethod.Post, "/api/vlm/autoreturnbookmark/UpdateRootBookmarkSortOrder/10", document);
            Assert.Equal("true", await second.Content.ReadAsStringAsync());
            // The rows are taken in the order GetChildBookmarks returns them, and the assertion
            // expects 11 first.
            var roots = (System.Data.DataRowCollection)db.Resolve<VlmBookmark>().GetChildBookmarks(documentKey, VlmBookmark.RootParentKey, null);
            Assert.Equal(new[] { 11L, 12L }, new[] { Convert.ToInt64(roots[0]["SORTORDER"]), Convert.ToInt64(roots[1]["SORTORDER"]) });
        }

        [Fact]
        public async Task AnAutoReturnBookmarkWithoutItsDocumentIsABadRequest()
        {
            // An empty object lacks both parts, and the 400 body names both of them.
            var response = await Send(HttpMethod.Post, "/api/vlm/autoreturnbookmark/CreateBookmark", "{}");
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            var body = await response.Content.ReadAsStringAsync();
            Assert.Contains("DmsInfo", body);
            Assert.Contains("BookmarkInfo", body);
        }

        [Fact]
        public async Task TheVirtualBookmarksOfADocumentAreLoadedWithTheirTitles()
        {
            string initialId = "load-" + Guid.NewGuid().ToString("N");
            IUnityContainer db = Backend.Tests.Db.DbTestSettings.ServiceContainer();
            VlmFile file = db.Resolve<VlmFile>();
            // Stores the document directly, with version 1.0 and type pdf matching the JSON sent
            // below.
            file.SetData("File System", "vlm-tests", initialId, null, "1.0", "pdf", null, null, 1, 0, null, null);
            long documentKey = file.CreateDmsDocument();
            var bookmark = db.Resolve<VlmBookmark>();
            // Inserts one root bookmark with a title. After the insert, bookmark.ID holds its new
            // key, which the attribute row below points at.
            Assert.True(bookmark.InsertBookmarkInfoIntoDB(new LmBookmark { DocumentKey = documentKey, Title = "Quality Overall Summary", Parentkey = VlmBookmark.RootParentKey, Sortorder = 1 }));
            Assert.True(db.Resolve<VlmBookmarkAttribute>().InsertBookmarkAttrInfo(new LmBookmarkattribute { BookmarkKey = bookmark.ID, Author = "tester", Owner = "tester" }) > 0);

            // Loading by the same identity returns the stored title.
            var response = await Send(HttpMethod.Post, "/api/vlm/bookmark/loadVirtualBookmarks", UnstoredDocument.Replace("%ID%", initialId));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("Quality Overall Summary", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ADocumentWithoutVirtualBookmarksLoadsNone()
        {
            // A new id has no stored document. The answer is exactly this JSON with a null list,
            // not an empty array.
            var response = await Send(HttpMethod.Post, "/api/vlm/bookmark/loadVirtualBookmarks", UnstoredDocument.Replace("%ID%", "none-" + Guid.NewGuid().ToString("N")));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("{\"virtualBookmarks\":null}", await response.Content.ReadAsStringAsync());
        }

        #endregion VLM plugin
    }
}
