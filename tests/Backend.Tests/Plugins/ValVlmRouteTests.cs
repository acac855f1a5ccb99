/*
 * Integration tests that drive the validation and VLM HTTP routes through an in-process host built
 * by WebApplicationFactory, running against the PostgreSQL database named in the host's
 * configuration. Every request goes through Send. Send seeds a session entry in the host's
 * distributed cache and attaches a bearer token signed with HMAC-SHA512, using the same key the
 * constructor writes into "Tokens:Key". Fixtures are made directly: UserWith and StoredAnnotation
 * insert rows over Npgsql, PdfVolume copies generated PDFs into a File System volume folder, and
 * Document, Version and AnnotDocument build the JSON that names a document. Most tests use
 * GUID-based ids so rows from other tests do not show up in their counts and lists.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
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
using Newtonsoft.Json.Linq;
using Npgsql;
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
        /// <summary>
        /// The UTF-8 bytes of this 64-character string, so 64 bytes or 512 bits, are both the key
        /// the host validates tokens with and the key Send signs with. The two must stay identical;
        /// if they differ, the host rejects every token.
        /// </summary>
        private const string Key = "valvlm-route-tests-signing-key-of-sixty-four-characters-00000000";

        /// <summary>
        /// xUnit constructs the class for each test, so each test wraps the shared class fixture in
        /// its own derived factory. The host behind that factory is built the first time Services
        /// or CreateClient is touched.
        /// </summary>
        private readonly WebApplicationFactory<Program> _factory;

        /// <summary>
        /// The default value of the "sid" claim, set once per test instance by the field
        /// initializer. It must be numeric text, because the relative-target test reads it with
        /// long.Parse to key a DMS mapping row.
        /// </summary>
        private readonly string _sid = Db.DbTestSettings.NewUser();

        public ValVlmRouteTests(WebApplicationFactory<Program> factory)
        {
            // UseSetting overrides "Tokens:Key" in the host's configuration so the host's token
            // validation uses Key. All authenticated calls in this class depend on this override.
            _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("Tokens:Key", Key));
        }

        /// <summary>
        /// Sends one request as a signed-in user and returns the response without reading or
        /// disposing it. sid and name replace the default "sid" and "nameid" claims, and a null
        /// json sends no body. A new token and a new HttpClient are made on every call, so calls
        /// share nothing but the host and its cache.
        /// </summary>
        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, string json = null, string sid = null, string name = null)
        {
            // Resolving the cache from Services also builds the host if no earlier call has done
            // so.
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            // The value stored here is the same string the SessionId claim carries, so the cache
            // holds an entry under the key the token names. Writing it on every call is harmless
            // because the same key and value are simply set again.
            cache.SetString("valvlm-session", "valvlm-session");
            // HmacSha512 over the symmetric key; the host's configured key bytes must equal these
            // for the signature to check out.
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            // Tests compare "tester", the default nameid, with the author and owner values the
            // routes store and return. The "typ" and "website" values are fixed for every request.
            var claims = new[] { new Claim("SessionId", "valvlm-session"), new Claim("sid", sid ?? _sid), new Claim("nameid", name ?? "tester"), new Claim("website", "local"), new Claim("typ", "1") };
            var request = new HttpRequestMessage(method, path);
            // The token has no issuer or audience and is valid from now for five minutes, which is
            // long enough for the single request it signs.
            request.Headers.Add("Authorization", "Bearer " + new JwtSecurityTokenHandler().WriteToken(
                new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials)));
            // Requests without a body, which are all GETs, most DELETEs and several PATCHes here,
            // get no Content at all rather than an empty JSON string.
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            // The client from CreateClient talks to the in-memory test server, so no network port
            // is opened.
            return await _factory.CreateClient().SendAsync(request);
        }

        /// <summary>
        /// A user row of its own holding the given administration privileges on the named products; returns its key.
        /// </summary>
        private long UserWith(string products, long privilege)
        {
            // The connection string comes from the host's own configuration, so these rows land in
            // the same database the routes read.
            var settings = (IConfiguration)_factory.Services.GetService(typeof(IConfiguration));
            using var connection = new NpgsqlConnection(settings["ConnectionStrings:TRS50"]);
            connection.Open();
            // The username takes a ten-hex-character slice of a fresh GUID, so repeated calls and
            // parallel tests do not collide on the name. RETURNING lets ExecuteScalar hand back
            // the generated key.
            using var user = new NpgsqlCommand("INSERT INTO velvovo_usergroup (type, username, status, isdeleted, issystem, usercategory) VALUES (1, @name, 0, 0, 0, 0) RETURNING userkey", connection);
            user.Parameters.AddWithValue("name", "valvlm-" + Guid.NewGuid().ToString("N").Substring(0, 10));
            long key = (long)user.ExecuteScalar();
            // INSERT ... SELECT writes one row for each matching product, with the product key
            // stored as both objectkey and productkey and the object type fixed at 17.
            using var acl = new NpgsqlCommand("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) SELECT productkey, 17, @key, @privilege, productkey FROM velvovo_products WHERE productname = ANY(@products)", connection);
            acl.Parameters.AddWithValue("key", key);
            acl.Parameters.AddWithValue("privilege", privilege);
            // Split does not trim, so "A, B" would search for " B" with its leading space.
            acl.Parameters.AddWithValue("products", products.Split(','));
            acl.ExecuteNonQuery();
            return key;
        }

        /// <summary>
        /// Overload for tests that sign in as a specific user: the key is turned into the "sid"
        /// claim text. The body is returned whatever the status code, so the callers' assertions on
        /// the text also catch error answers.
        /// </summary>
        private async Task<string> Body(HttpMethod method, string path, string json, long sid) =>
            await (await Send(method, path, json, sid.ToString())).Content.ReadAsStringAsync();

        /// <summary>
        /// Builds the JSON object for version 1.0 of a PDF in the "vlm-tests" volume of the File
        /// System DMS. The doubled braces are literal braces in the interpolated string.
        /// Document("x") gives {"dms":"File
        /// System","volume":"vlm-tests","initialId":"x","version":"1.0","contentType":"pdf"}.
        /// </summary>
        private static string Document(string initialId) =>
            $"{{\"dms\":\"File System\",\"volume\":\"vlm-tests\",\"initialId\":\"{initialId}\",\"version\":\"1.0\",\"contentType\":\"pdf\"}}";

        /// <summary>
        /// Swaps the quoted "1.0" for another version. Version("x","2.0") gives the same object
        /// with "version":"2.0". An initialId of exactly "1.0" would be replaced as well, which is
        /// why tests use GUID-based ids.
        /// </summary>
        private static string Version(string initialId, string version) => Document(initialId).Replace("\"1.0\"", $"\"{version}\"");

        /// <summary>
        /// Overload that signs in with the default sid. Calls that pass a long as the fourth
        /// argument resolve to the other overload instead.
        /// </summary>
        private async Task<string> Body(HttpMethod method, string path, string json = null) =>
            await (await Send(method, path, json)).Content.ReadAsStringAsync();

        /// <summary>
        /// A document whose version 1.0 holds one link to page 3 and whose version 2.0 is stored
        /// without links.
        /// </summary>
        private async Task<string> TwoVersionsWithALink()
        {
            // A GUID suffix keeps the link count for this document at exactly one, no matter what
            // other tests stored.
            string initialId = "migrate-" + Guid.NewGuid().ToString("N");
            // The rectangle spans 10 to 110 horizontally and 20 to 40 vertically, so it is 100 by
            // 20. The destination is a separate "-dest" document, so the source document holds the
            // only link.
            var saved = await Send(HttpMethod.Post, "/api/vlm/hyperlink/saveHyperlink",
                $"{{\"sourcePage\":1,\"destPage\":3,\"linkRect\":{{\"left\":10,\"top\":20,\"right\":110,\"bottom\":40}},\"sourceDoc\":{Document(initialId)},\"destDoc\":{Document(initialId + "-dest")}}}");
            Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
            // insertNewDocument answers with the new rendition key as plain text. long.Parse
            // throws on anything else, which fails the helper.
            Assert.True(long.Parse(await Body(HttpMethod.Post, "/api/vlm/migrate/insertNewDocument", Version(initialId, "2.0"))) > 0);
            return initialId;
        }

        /// <summary>
        /// A new volume of the File System DMS holding the sample PDF (bookmarks, links, a named
        /// destination) under each of the names; returns the volume's name.
        /// </summary>
        private string PdfVolume(params string[] names)
        {
            Assert.NotNull(_factory.Services);
            string volume = "vlm-pdf-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = System.IO.Path.Combine(VELTATIA.TRS.WCF.DMS.Implementation.FileSystem.FileSystemDmsRepository.Root, volume);
            System.IO.Directory.CreateDirectory(folder);
            foreach (string name in names)
            {
                // A new sample file is written for every name, and File.Copy places it under that
                // name in the volume folder. File.Copy throws if two names repeat.
                System.IO.File.Copy(Backend.Tests.Pdf.PdfFiles.Write(Backend.Tests.Pdf.PdfFiles.Folder(), 4, true), System.IO.Path.Combine(folder, name));
            }
            return volume;
        }

        /// <summary>
        /// Uses the file name as the initialId and puts the given volume in place of "vlm-tests".
        /// PdfDocument("vlm-pdf-ab12cd34","doc.pdf") names doc.pdf in that volume.
        /// </summary>
        private static string PdfDocument(string volume, string name) => Document(name).Replace("\"vlm-tests\"", $"\"{volume}\"");

        #region Validation jobs
        /// <summary>
        /// Each route is called as the default user, for whom this class writes no ACL rows, and
        /// must answer 401. The doubled backslashes in the C# literal become escaped backslashes in
        /// the JSON, so the route sees FS:\vol\index.xml.
        /// </summary>
        [Theory]
        [InlineData("GET", "/api/val/newvalidation")]
        [InlineData("POST", "/api/val/newvalidation", "{\"submissionLocation\":\"FS:\\\\vol\\\\index.xml\"}")]
        [InlineData("GET", "/api/val/newvalidation/GetDisplayValidationReport/eu/3.0")]
        [InlineData("GET", "/api/val/newvalidation/previewJob/0")]
        [InlineData("GET", "/api/val/profile/allProfiles")]
        [InlineData("GET", "/api/val/profile/GetXmlProfiles/eu/3.0")]
        [InlineData("PUT", "/api/val/profile", "{\"id\":1,\"name\":\"strict\"}")]
        public async Task ValidationJobRoutesRefuseAUserWithoutTheValidationPrivileges(string method, string path, string body = null)
        {
            // new HttpMethod(method) turns the verb text from InlineData into a method. Rows
            // without a body pass null, so no content is sent.
            var response = await Send(new HttpMethod(method), path, body);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact]
        public async Task AJobPreviewWithoutAJobKeyIsEmpty()
        {
            // The user holds only the RunOptions privilege, on a single product row. That is
            // enough for the preview route to answer 200.
            var response = await Send(HttpMethod.Get, "/api/val/newvalidation/previewJob/0", sid: UserWith("Ectd", (long)VELTATIA.TRS.Common.Data.Interface.Enums.AdminPrivileges.RunOptions).ToString());
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // With job key 0 the preview still answers 200, but its value member is an empty
            // string.
            Assert.Contains("\"value\":\"\"", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AUserWithTheIsmPrivilegesReadsTheXmlProfilesOfARegion()
        {
            // Builds a user and its ACL row inline, like UserWith, but for exactly one product
            // matched by a literal name. The using block closes the connection before the request
            // is made.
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
                // long.MaxValue sets every bit except the sign bit.
                acl.Parameters.AddWithValue("all", long.MaxValue);
                acl.ExecuteNonQuery();
            }

            var response = await Send(HttpMethod.Get, "/api/val/profile/GetXmlProfilesByRegion?region=eu", sid: key.ToString());
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Only the opening bracket is checked, so an empty list for the region passes too.
            Assert.StartsWith("[", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AProfileBodyThatIsNotAProfileIsABadRequest()
        {
            // A JSON array where a profile object is expected answers 400. This holds even for the
            // default user, whereas the PUT row of the theory above expects 401 for that same
            // user.
            var response = await Send(HttpMethod.Post, "/api/val/profile", "[1,2]");
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }
        #endregion

        #region Hyperlinks
        [Fact]
        public async Task ASavedHyperlinkIsListedForItsDocument()
        {
            // A fresh id keeps the listing below down to the single link this test saves.
            string initialId = "link-" + Guid.NewGuid().ToString("N");
            var saved = await Send(HttpMethod.Post, "/api/vlm/hyperlink/saveHyperlink",
                $"{{\"sourcePage\":1,\"destPage\":3,\"linkRect\":{{\"left\":10,\"top\":20,\"right\":110,\"bottom\":40}},\"sourceDoc\":{Document(initialId)},\"destDoc\":{Document(initialId + "-dest")}}}");
            Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
            // The save answers with a JSON object whose hyperlinkKey must be positive.
            Assert.True(JObject.Parse(await saved.Content.ReadAsStringAsync()).Value<long>("hyperlinkKey") > 0);

            // hyperlinkType 0 asks for ordinary links. Listing the source document returns the
            // link saved from page 1, with its destination page 3.
            var listed = await Send(HttpMethod.Post, "/api/vlm/hyperlink/hyperlinks", $"{{\"dmsDocument\":{Document(initialId)},\"hyperlinkType\":0}}");
            Assert.Equal(HttpStatusCode.OK, listed.StatusCode);
            var links = JArray.Parse(await listed.Content.ReadAsStringAsync());
            Assert.Single(links);
            Assert.Equal(3, links[0].Value<int>("destPage"));
        }

        [Fact]
        public async Task OnlyTheHyperlinkTypeListsLinksAndADocumentWithoutLinksListsNone()
        {
            // hyperlinkType 1 answers 204 here. The fixed id "none" is used without a GUID, so
            // this status cannot depend on stored rows.
            var locked = await Send(HttpMethod.Post, "/api/vlm/hyperlink/hyperlinks", $"{{\"dmsDocument\":{Document("none")},\"hyperlinkType\":1}}");
            Assert.Equal(HttpStatusCode.NoContent, locked.StatusCode);

            var none = await Send(HttpMethod.Post, "/api/vlm/hyperlink/hyperlinks", $"{{\"dmsDocument\":{Document("none-" + Guid.NewGuid().ToString("N"))},\"hyperlinkType\":0}}");
            // The exact text "[]" is required: an empty JSON array, not a 204 or null.
            Assert.Equal("[]", await none.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ADocumentWhoseStreamIsNotOpenHasNoAcrobatHyperlink()
        {
            // The route segments are a stream id that no open stream has, then two numbers. With
            // no open stream the answer is 204 rather than an error.
            var response = await Send(HttpMethod.Post, "/api/vlm/hyperlink/getAcrobatHyperlink/no-such-stream/1/0", Document("closed"));
            Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
        }
        #endregion
        #region Document states
        [Fact]
        public async Task ADocumentWithoutALockIsReportedUnlockedWithoutExplanation()
        {
            // %20 encodes the space in the state name "Bookmark Lock". A document that was never
            // locked answers isLocked false.
            var state = JObject.Parse(await (await Send(HttpMethod.Post, "/api/vlm/dmsdocument/DocIsLocked/Bookmark%20Lock", Document("free-" + Guid.NewGuid().ToString("N")))).Content.ReadAsStringAsync());
            Assert.False(state.Value<bool>("isLocked"));
            // The explanation member is an empty string, not null or absent.
            Assert.Equal(string.Empty, state.Value<string>("explanation"));
        }

        [Fact]
        public async Task TheViewersBookmarkLocksAreListedAndReleasedByRenditionKey()
        {
            string initialId = "state-" + Guid.NewGuid().ToString("N");
            // The lock is set by document JSON with the trailing segments true and 5, and its
            // answer is not checked here. The listing below shows the lock was stored.
            await Send(HttpMethod.Post, "/api/vlm/dmsdocument/UpdateDocState/Bookmark%20Lock/true/5", Document(initialId));
            // GetFullDmsInfo takes the same document fields as query parameters and answers with
            // the stored documentKey.
            var info = JObject.Parse(await (await Send(HttpMethod.Get, $"/api/vlm/dmsdocument/GetFullDmsInfo?dms=File%20System&volume=vlm-tests&contentType=pdf&version=1.0&initialId={initialId}")).Content.ReadAsStringAsync());
            long key = info.Value<long>("documentKey");
            Assert.True(key > 0);

            var states = await (await Send(HttpMethod.Get, "/api/vlm/dmsdocument/getDocStateInfoFromDB/1/5")).Content.ReadAsStringAsync();
            // The trailing comma keeps one key from matching a longer one: with key 12, the text
            // "documentKey":123, does not contain "documentKey":12,.
            Assert.Contains($"\"documentKey\":{key},", states);

            // The release is addressed by rendition key and user name in the route, with no body.
            // It answers "true" when a stored state was changed.
            var released = await Send(HttpMethod.Patch, $"/api/vlm/dmsdocument/updateDocStateToDB/{key}/tester/Bookmark%20Lock/false");
            Assert.Equal("true", await released.Content.ReadAsStringAsync());
            // The same listing, requested again, no longer holds the key. This shows the state row
            // was removed or cleared, not merely flagged in the answer.
            Assert.DoesNotContain($"\"documentKey\":{key},", await (await Send(HttpMethod.Get, "/api/vlm/dmsdocument/getDocStateInfoFromDB/1/5")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AStateThatIsNotStoredIsNotReleasedAndAnUnstoredDocumentHasNoInfo()
        {
            string initialId = "other-" + Guid.NewGuid().ToString("N");
            // Releasing a key that no rendition has answers the text "false" rather than an error
            // status.
            Assert.Equal("false", await (await Send(HttpMethod.Patch, "/api/vlm/dmsdocument/updateDocStateToDB/999999999/tester/Bookmark%20Lock/false")).Content.ReadAsStringAsync());
            // Clearing a lock on a document that was never stored also answers "false". The
            // GetFullDmsInfo call that follows shows the attempt stored no document either.
            Assert.Equal("false", await (await Send(HttpMethod.Post, "/api/vlm/dmsdocument/UpdateDocState/Bookmark%20Lock/false/5", Document(initialId))).Content.ReadAsStringAsync());
            var info = await Send(HttpMethod.Get, $"/api/vlm/dmsdocument/GetFullDmsInfo?dms=File%20System&volume=vlm-tests&contentType=pdf&version=1.0&initialId={initialId}");
            Assert.Equal(HttpStatusCode.NoContent, info.StatusCode);
        }

        [Fact]
        public async Task ALockedDocumentNamesWhoLockedItAndWhen()
        {
            string initialId = "locked-" + Guid.NewGuid().ToString("N");
            // Body checks the text only, so this first step would also catch an error page in
            // place of "true".
            Assert.Equal("true", await Body(HttpMethod.Post, "/api/vlm/dmsdocument/UpdateDocState/Bookmark%20Lock/true/5", Document(initialId)));

            var state = JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/dmsdocument/DocIsLocked/Bookmark%20Lock", Document(initialId)));
            Assert.True(state.Value<bool>("isLocked"));
            // The author is the nameid claim of the token that set the lock, here the default
            // "tester".
            Assert.Equal("tester", state.Value<string>("author"));
            // Duration makes the difference absolute, so a stored time up to five minutes ahead of
            // or behind local now passes.
            Assert.True((DateTime.Now - state.Value<DateTime>("lockDate")).Duration() < TimeSpan.FromMinutes(5));
        }

        [Fact]
        public async Task AStateSetByRenditionKeyIsSetUnderTheCurrentUserNotTheOneInTheRoute()
        {
            string initialId = "mine-" + Guid.NewGuid().ToString("N");
            // The lock is set with the nameid claim "other" so that the route user in the next
            // step matches the stored author.
            await Send(HttpMethod.Post, "/api/vlm/dmsdocument/UpdateDocState/Bookmark%20Lock/true/5", Document(initialId), name: "other");
            long key = JObject.Parse(await Body(HttpMethod.Get, $"/api/vlm/dmsdocument/GetFullDmsInfo?dms=File%20System&volume=vlm-tests&contentType=pdf&version=1.0&initialId={initialId}")).Value<long>("documentKey");

            // The route names "other" as the user, but the request is signed as "tester".
            Assert.Equal("true", await Body(HttpMethod.Patch, $"/api/vlm/dmsdocument/updateDocStateToDB/{key}/other/Bookmark%20Lock/true"));
            // After the update the author reads "tester", the signed-in user, so the user segment
            // of the route did not decide whose state this is.
            Assert.Equal("tester", JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/dmsdocument/DocIsLocked/Bookmark%20Lock", Document(initialId))).Value<string>("author"));
        }
        #endregion
        #region Migration
        [Fact]
        public async Task TheStoredVersionsAreListedAndTheEarlierOnesWithLinksAreMigrationSources()
        {
            // The shared setup leaves version 1.0 with one link and version 2.0 with none.
            string initialId = await TwoVersionsWithALink();

            var list = JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/migrate/getMigrateLinkVersionList", Version(initialId, "2.0")));
            // Select turns the list into version strings, and Assert.Equal compares them in order,
            // so storage order must be 1.0 then 2.0.
            Assert.Equal(new[] { "1.0", "2.0" }, list["arrVersionList"].Select(v => v.Value<string>("version")));
            Assert.Equal("2.0", list.Value<string>("currentVersion"));

            var sources = JArray.Parse(await Body(HttpMethod.Post, "/api/vlm/migrate/migrateLinkCommand", Version(initialId, "2.0")));
            // Single requires exactly one source. Version 2.0 holds no links, so only 1.0
            // qualifies.
            Assert.Equal("1.0", sources.Single().Value<string>("version"));

            // The whole earlier answer is posted back as the request body, so the route gets both
            // arrVersionList and currentVersion exactly as it returned them. Cutting at 1.0 leaves
            // only 1.0.
            var lower = JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/migrate/removeHigherVersion/1.0", list.ToString()));
            Assert.Equal("1.0", lower["arrVersionList"].Single().Value<string>("version"));

            // Asked about version 2.0, the labels answer names 1.0 together with its single pdf
            // rendition.
            var labels = JObject.Parse(await Body(HttpMethod.Get, $"/api/vlm/dmsdocument/getVersionLabels?dms=File%20System&volume=vlm-tests&initialID={initialId}&version=2.0"));
            Assert.Equal("1.0", labels.Value<string>("version"));
            Assert.Equal("pdf", labels["versionRenditions"].Single().Value<string>("rendition"));

            // Only the array is posted. For this two-entry list the route answers 1 for 1.0 and -1
            // for 2.0.
            Assert.Equal("1", await Body(HttpMethod.Post, "/api/vlm/migrate/getVersionIndex/1.0", list["arrVersionList"].ToString()));
            Assert.Equal("-1", await Body(HttpMethod.Post, "/api/vlm/migrate/getVersionIndex/2.0", list["arrVersionList"].ToString()));
        }

        [Fact]
        public async Task AMigratedLinkIsCopiedOntoTheNewVersionAndMarkedMigrated()
        {
            string initialId = await TwoVersionsWithALink();
            // Before migrating, version 2.0 holds no migrated link.
            Assert.Equal("false", await Body(HttpMethod.Post, "/api/vlm/migrate/isExistMigratedLink", Version(initialId, "2.0")));

            // createVirtualLink asks for the link to be copied onto version 2.0; appType 5 is
            // passed through as given.
            var migrated = await Send(HttpMethod.Post, "/api/vlm/migrate/migrateLink",
                $"{{\"dmsInfo\":{Version(initialId, "2.0")},\"preDmsInfo\":{Document(initialId)},\"createVirtualLink\":true,\"appType\":5}}");
            Assert.Equal("true", await migrated.Content.ReadAsStringAsync());

            var links = JArray.Parse(await Body(HttpMethod.Post, "/api/vlm/hyperlink/hyperlinks", $"{{\"dmsDocument\":{Version(initialId, "2.0")},\"hyperlinkType\":0}}"));
            // The copy keeps the destination page of the link it came from, and its isMigrated
            // flag is set.
            Assert.Equal(3, links.Single().Value<int>("destPage"));
            Assert.True(links.Single().Value<bool>("isMigrated"));
            Assert.Equal("true", await Body(HttpMethod.Post, "/api/vlm/migrate/isExistMigratedLink", Version(initialId, "2.0")));
            // Both counts must be 1: getLinkCountFromDB, with route segment 0, takes the bare
            // document, while getLinkIsExist wants it wrapped in a dmsInfo member.
            Assert.Equal(1, JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/migrate/getLinkCountFromDB/0", Version(initialId, "2.0"))).Value<long>("count"));
            Assert.Equal(1, JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/migrate/getLinkIsExist", $"{{\"dmsInfo\":{Version(initialId, "2.0")}}}")).Value<long>("count"));
        }

        [Fact]
        public async Task AMigrationThatDiscardsGenericLinksReplacesTheEarlierCopies()
        {
            string initialId = await TwoVersionsWithALink();
            // discardGeneric is the only difference from the plain migration request in the
            // previous test.
            string migrate = $"{{\"dmsInfo\":{Version(initialId, "2.0")},\"preDmsInfo\":{Document(initialId)},\"createVirtualLink\":true,\"appType\":5,\"discardGeneric\":true}}";
            Assert.Equal("true", await Body(HttpMethod.Post, "/api/vlm/migrate/migrateLink", migrate));
            // Running the same migration a second time must still answer "true".
            Assert.Equal("true", await Body(HttpMethod.Post, "/api/vlm/migrate/migrateLink", migrate));

            // After two runs the new version still holds one link, so the second run replaced the
            // first copy rather than adding a second one.
            Assert.Equal(1, JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/migrate/getLinkCountFromDB/0", Version(initialId, "2.0"))).Value<long>("count"));
        }

        [Fact]
        public async Task LinksIntoAMigratedDocumentPointAtItsNewVersion()
        {
            // The source document keeps version 1.0 throughout. Only the destination gets a second
            // version.
            string initialId = "source-" + Guid.NewGuid().ToString("N");
            string destination = "target-" + Guid.NewGuid().ToString("N");
            // actionType 1 is set on this link; the other link saves in this class leave it out.
            Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Post, "/api/vlm/hyperlink/saveHyperlink",
                $"{{\"sourcePage\":1,\"destPage\":3,\"actionType\":1,\"linkRect\":{{\"left\":10,\"top\":20,\"right\":110,\"bottom\":40}},\"sourceDoc\":{Document(initialId)},\"destDoc\":{Document(destination)}}}")).StatusCode);
            // The key returned for destination 2.0 is what the migrated link must point at
            // afterwards.
            long newDestKey = long.Parse(await Body(HttpMethod.Post, "/api/vlm/migrate/insertNewDocument", Version(destination, "2.0")));

            // The migration runs on the destination, not the source. updateDestDocKey asks for
            // links pointing into destination 1.0 to be repointed at 2.0.
            Assert.Equal("true", await Body(HttpMethod.Post, "/api/vlm/migrate/migrateLink",
                $"{{\"dmsInfo\":{Version(destination, "2.0")},\"preDmsInfo\":{Document(destination)},\"updateDestDocKey\":true,\"appType\":5}}"));

            var link = JArray.Parse(await Body(HttpMethod.Post, "/api/vlm/hyperlink/hyperlinks", $"{{\"dmsDocument\":{Document(initialId)},\"hyperlinkType\":0}}")).Single();
            // The link still belongs to source 1.0, but its destDocKey is now the rendition key of
            // destination 2.0.
            Assert.Equal(newDestKey, link.Value<long>("destDocKey"));
        }

        [Fact]
        public async Task ALinkDeletedThroughTheMigrationRoutesIsNoLongerCounted()
        {
            string initialId = await TwoVersionsWithALink();
            // Single checks that exactly one link sits on version 1.0 before the delete.
            var link = JArray.Parse(await Body(HttpMethod.Post, "/api/vlm/hyperlink/hyperlinks", $"{{\"dmsDocument\":{Document(initialId)},\"hyperlinkType\":0}}")).Single();

            // The route carries the link key, then false, then the application name "Viewer", and
            // the body names the source document.
            Assert.Equal("true", await Body(HttpMethod.Post, $"/api/vlm/migrate/deleteLinkFromDB/{link.Value<long>("hyperlinkKey")}/false/Viewer", Document(initialId)));
            // A count of 0 on the same document shows the deleted link is no longer counted.
            Assert.Equal(0, JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/migrate/getLinkCountFromDB/0", Document(initialId))).Value<long>("count"));
        }

        [Fact]
        public async Task AMigratedBookmarkTreeKeepsItsParentsOnTheNewVersion()
        {
            string initialId = await TwoVersionsWithALink();
            // parentIndex points into this same array: Child's 0 is the position of Parent, and
            // Parent's -1 marks a root. Both parentBookmarkKey values are -1 because neither
            // bookmark is stored yet.
            var saved = JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/bookmark/saveBookmark",
                $"{{\"dms\":{Document(initialId)},\"bookmarks\":[{{\"title\":\"Parent\",\"parentBookmarkKey\":-1,\"parentIndex\":-1,\"destPage\":1}},{{\"title\":\"Child\",\"parentBookmarkKey\":-1,\"parentIndex\":0,\"levelIndent\":1,\"destPage\":2}}]}}"));
            // One key comes back per saved bookmark.
            Assert.Equal(2, saved["bookmarkKeys"].Count());

            // createBookmark copies the bookmarks of version 1.0 onto version 2.0.
            var migrated = await Body(HttpMethod.Post, "/api/vlm/migrate/migrateBookmark",
                $"{{\"dmsInfo\":{Version(initialId, "2.0")},\"preDmsInfo\":{Document(initialId)},\"createBookmark\":true,\"appType\":5}}");
            Assert.Equal("true", migrated);

            Assert.Equal("true", await Body(HttpMethod.Post, "/api/vlm/migrate/isExistMigratedBookmark", Version(initialId, "2.0")));
            // Both bookmarks are counted on the new version.
            Assert.Equal(2, JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/migrate/getBookmarkCountByGroupName", Version(initialId, "2.0"))).Value<long>("count"));
            var exists = JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/migrate/getBookmarkIsExist", $"{{\"dmsInfo\":{Version(initialId, "2.0")}}}"));
            Assert.True(exists.Value<long>("count") > 0);
            var bookmarks = JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/bookmark/loadVirtualBookmarks", Version(initialId, "2.0")))["virtualBookmarks"];
            var parent = bookmarks.Single(b => b.Value<string>("title") == "Parent");
            // The child's parentBookmarkKey must equal the key of the parent on version 2.0, so
            // the tree is rebuilt with the new keys rather than the keys from 1.0.
            Assert.Equal(parent.Value<long>("bookmarkKey"), bookmarks.Single(b => b.Value<string>("title") == "Child").Value<long>("parentBookmarkKey"));
        }

        [Fact]
        public async Task ASaveWhoseNewParentIsNotStoredAnswersAndLeavesItsChildUnstored()
        {
            string initialId = "orphan-" + Guid.NewGuid().ToString("N");
            // A link to another PDF without its destination document is not stored.
            var save = Body(HttpMethod.Post, "/api/vlm/bookmark/saveBookmark",
                $"{{\"dms\":{Document(initialId)},\"bookmarks\":[{{\"title\":\"Other PDF\",\"parentBookmarkKey\":-1,\"parentIndex\":-1,\"actionType\":1,\"destPage\":1}},{{\"title\":\"Child\",\"parentBookmarkKey\":-1,\"parentIndex\":0,\"levelIndent\":1,\"destPage\":2}}]}}");
            // WhenAny returns whichever task finishes first, so Assert.Same passes only if the
            // save answers within 30 seconds. If the timer wins, the request is still running when
            // the test fails.
            Assert.Same(save, await Task.WhenAny(save, Task.Delay(TimeSpan.FromSeconds(30))));

            // Awaiting the finished task again is cheap. Both keys are 0: the parent was not
            // stored, and the child that points at it by index was not stored either.
            Assert.Equal(new long[] { 0, 0 }, JObject.Parse(await save)["bookmarkKeys"].Select(k => k.Value<long>()));
        }

        [Fact]
        public async Task TheBookmarksReadFromThePdfAndARootInsertedBesideThemAreMigratedButNotOneWithoutAParent()
        {
            string initialId = "outline-" + Guid.NewGuid().ToString("N");
            // The bookmarks are read from the sample PDF in a new volume, while the virtual
            // bookmarks below go to a separate document in "vlm-tests".
            var read = JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/bookmark/getAcrobatBookmarks", PdfDocument(PdfVolume("doc.pdf"), "doc.pdf")))["acrobatBookmarks"];
            // The token read from the PDF is embedded as is: interpolating a JToken writes its
            // JSON text, so the array becomes the bookmarks member unchanged. Four keys come back.
            Assert.Equal(4, JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/bookmark/saveBookmark", $"{{\"dms\":{Document(initialId)},\"bookmarks\":{read}}}"))["bookmarkKeys"].Count());
            // A parentBookmarkKey of -1 stores "Added" as a root beside the bookmarks read from
            // the PDF.
            await Body(HttpMethod.Post, "/api/vlm/bookmark/insertBookmark", $"{{\"title\":\"Added\",\"destPage\":2,\"parentBookmarkKey\":-1,\"sourceDoc\":{Document(initialId)}}}");
            // Parent key 0 is no bookmark: -1 marks a root, so this one is in no tree.
            await Body(HttpMethod.Post, "/api/vlm/bookmark/insertBookmark", $"{{\"title\":\"Loose\",\"destPage\":2,\"sourceDoc\":{Document(initialId)}}}");
            // Version 2.0 must exist before migrateBookmark can target it.
            await Body(HttpMethod.Post, "/api/vlm/migrate/insertNewDocument", Version(initialId, "2.0"));

            Assert.Equal("true", await Body(HttpMethod.Post, "/api/vlm/migrate/migrateBookmark",
                $"{{\"dmsInfo\":{Version(initialId, "2.0")},\"preDmsInfo\":{Document(initialId)},\"createBookmark\":true,\"appType\":5}}"));
            var migrated = JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/bookmark/loadVirtualBookmarks", Version(initialId, "2.0")))["virtualBookmarks"];
            // Ordinal sorting makes the check independent of storage order and puts titles
            // starting with digits before "Added", because '1' is below 'A' in character code.
            // Five titles come back: the four from the PDF plus "Added", while "Loose" is left
            // out.
            Assert.Equal(new[] { "1.1 Cover letter", "1.2 Forms", "Added", "Module 1", "Module 2" }, migrated.Select(b => b.Value<string>("title")).OrderBy(t => t, StringComparer.Ordinal));
        }

        [Fact]
        public async Task AStoredDocumentIsReadBackByItsKey()
        {
            string initialId = "stored-" + Guid.NewGuid().ToString("N");
            // Storing version 1.0 directly returns its rendition key as plain text.
            long key = long.Parse(await Body(HttpMethod.Post, "/api/vlm/migrate/insertNewDocument", Document(initialId)));

            var document = JObject.Parse(await Body(HttpMethod.Get, $"/api/vlm/migrate/getDmsDocumentInfo?dmsRenditionKey={key}"));
            // Reading by that key gives back the document's initialId and version.
            Assert.Equal(initialId, document.Value<string>("initialId"));
            Assert.Equal("1.0", document.Value<string>("version"));
            // For a File System document the answered fileID equals its initialId. The query
            // spells the parameter initialID, with a capital D.
            Assert.Equal(initialId, JObject.Parse(await Body(HttpMethod.Get, $"/api/vlm/migrate/getFileIDFromInitialID?dms=File%20System&volume=vlm-tests&initialID={initialId}&version=1.0")).Value<string>("fileID"));
        }

        [Fact]
        public async Task TheMigrationSettingsAreRead()
        {
            // Only the status is checked, since the answer depends on the database's setting.
            Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Get, "/api/vlm/migrate/isIgnoreMigrateGenericDestUpdate")).StatusCode);
            // A setting name that does not exist yields an answer object whose status member is
            // false, not an error.
            var config = JObject.Parse(await Body(HttpMethod.Get, "/api/vlm/migrate/getConfigValueFromDB?configName=none&valueName=none"));
            Assert.False(config.Value<bool>("status"));
        }

        [Fact]
        public async Task ADocumentThatIsNotStoredHasNoSubmissionNorMigrationSources()
        {
            string initialId = "unstored-" + Guid.NewGuid().ToString("N");
            // For a document never stored, the submission key answers "0".
            Assert.Equal("0", await Body(HttpMethod.Post, "/api/vlm/migrate/getSubmissionKeyContainsPrevDocument",
                $"{{\"dmsInfo\":{Document(initialId)},\"applicationKey\":1,\"submissionNumber\":\"0001\",\"leafNodeKey\":1}}"));
            // The migration source list for such a document is the literal text "[]".
            Assert.Equal("[]", await Body(HttpMethod.Post, "/api/vlm/migrate/migrateLinkCommand", Version(initialId, "2.0")));
            // The migration itself answers "false", not an error status; this request leaves out
            // appType.
            Assert.Equal("false", await Body(HttpMethod.Post, "/api/vlm/migrate/migrateLink",
                $"{{\"dmsInfo\":{Version(initialId, "2.0")},\"preDmsInfo\":{Document(initialId)},\"createVirtualLink\":true}}"));
        }

        /// <summary>
        /// Each row is a migration request the route cannot work with. In the first row the
        /// "earlier" document carries the higher version. The second row has no preDmsInfo at all,
        /// and the last three use "latest", an empty list or "first" where a version or number is
        /// needed. All answer 500.
        /// </summary>
        [Theory]
        [InlineData("/api/vlm/migrate/migrateLink", "{\"dmsInfo\":{\"initialId\":\"a\",\"version\":\"1.0\"},\"preDmsInfo\":{\"initialId\":\"a\",\"version\":\"2.0\"}}")]
        [InlineData("/api/vlm/migrate/migrateBookmark", "{\"dmsInfo\":{\"initialId\":\"a\",\"version\":\"2.0\"}}")]
        [InlineData("/api/vlm/migrate/removeHigherVersion/latest", "{\"arrVersionList\":[]}")]
        [InlineData("/api/vlm/migrate/getVersionIndex/latest", "[]")]
        [InlineData("/api/vlm/migrate/getSubmissionKeyContainsPrevDocument", "{\"dmsInfo\":{\"initialId\":\"a\"},\"submissionNumber\":\"first\"}")]
        public async Task AMigrationWithoutAnEarlierVersionOrAVersionNumberFails(string path, string body)
        {
            // Only the 500 status is checked; the body of the error is not read.
            Assert.Equal(HttpStatusCode.InternalServerError, (await Send(HttpMethod.Post, path, body)).StatusCode);
        }
        #endregion
        #region Annotations
        /// <summary>
        /// Returns document members without enclosing braces so callers can add further members in
        /// the same object. The key is spelled "initialID" here, unlike "initialId" in Document.
        /// AnnotDocument("x","2.0") gives "dms":"File
        /// System","volume":"vlm-tests","initialID":"x","version":"2.0","contentType":"pdf".
        /// </summary>
        private static string AnnotDocument(string initialId, string version = "1.0") =>
            $"\"dms\":\"File System\",\"volume\":\"vlm-tests\",\"initialID\":\"{initialId}\",\"version\":\"{version}\",\"contentType\":\"pdf\"";

        /// <summary>
        /// Version 1.0 of a new document holding one empty annotation set of the tester in a new
        /// group, stored as a viewer save stores it; returns the group name.
        /// </summary>
        private async Task<(string group, long annotKey, long documentKey)> StoredAnnotation(string initialId)
        {
            // The document row goes in through the route, so its key is whatever the route stored;
            // the annotation rows then hang off that key.
            long documentKey = long.Parse(await Body(HttpMethod.Post, "/api/vlm/migrate/insertNewDocument", Document(initialId)));
            string group = "g-" + Guid.NewGuid().ToString("N");
            var configuration = (IConfiguration)_factory.Services.GetService(typeof(IConfiguration));
            using var connection = new NpgsqlConnection(configuration["ConnectionStrings:TRS50"]);
            connection.Open();
            // One statement with two data-modifying CTEs: a inserts the annotation with empty
            // bytea data, and g inserts the group. The final INSERT reads from both, and since
            // each yields one row, the cross join FROM a, g makes exactly one relationship row.
            // Its RETURNING hands back the annotation key.
            using var command = new NpgsqlCommand(
                "WITH a AS (INSERT INTO lm_annotation (document_key, author, owner, annotation_data, private_annot_data, ismigrate, deleted) VALUES (@key, 'tester', 'tester', ''::bytea, ''::bytea, 0, 0) RETURNING annotation_key), " +
                "g AS (INSERT INTO lm_annotationgroup (annotationgroup_name) VALUES (@group) RETURNING annotationgroup_key) " +
                "INSERT INTO lm_annotationrelationship (annotationgroup_key, annotation_key) SELECT g.annotationgroup_key, a.annotation_key FROM a, g RETURNING annotation_key", connection);
            command.Parameters.AddWithValue("key", documentKey);
            command.Parameters.AddWithValue("group", group);
            // ExecuteScalar reads the first column of the first returned row, which is the
            // annotation_key from the relationship insert.
            return (group, (long)command.ExecuteScalar(), documentKey);
        }

        [Fact]
        public async Task StoredAnnotationsAreCountedListedByUserAndRead()
        {
            string initialId = "annot-" + Guid.NewGuid().ToString("N");
            var (group, _, _) = await StoredAnnotation(initialId);

            // The count answers as plain text, "1" for the single annotation in the group.
            Assert.Equal("1", await Body(HttpMethod.Post, "/api/vlm/annotation/getAnnotCount", $"{{\"dmsInfo\":{Document(initialId)},\"groupName\":\"{group}\"}}"));
            // The triple braces produce a literal opening brace followed by the AnnotDocument
            // interpolation, so the request body is one object holding the document members plus
            // groupName and currentUser.
            var users = JArray.Parse(await Body(HttpMethod.Post, "/api/vlm/annotation/getAnnotUsers", $"{{{AnnotDocument(initialId)},\"groupName\":\"{group}\",\"currentUser\":\"tester\"}}"));
            Assert.Equal("tester", users.Single().Value<string>("author"));
            // Only the status is checked, because the stored annotation data is empty.
            var annots = await Send(HttpMethod.Post, "/api/vlm/annotation/getAnnotsFromDB", $"{{{AnnotDocument(initialId)},\"owner\":\"tester\",\"groupName\":\"{group}\"}}");
            Assert.Equal(HttpStatusCode.OK, annots.StatusCode);
        }

        [Fact]
        public async Task MigratedAnnotationsReachTheNewVersion()
        {
            string initialId = "annot-" + Guid.NewGuid().ToString("N");
            var (group, _, _) = await StoredAnnotation(initialId);
            // The same request checks for a migrated annotation on version 2.0 before and after
            // the migration.
            string isMigrated = $"{{{AnnotDocument(initialId, "2.0")},\"groupName\":\"{group}\"}}";
            Assert.Equal("false", await Body(HttpMethod.Post, "/api/vlm/annotation/isExistMigratedAnnot", isMigrated));

            // preDmsInfo uses Document's member names, while curDmsDoc uses AnnotDocument's plus
            // objectID and fileName. Version 2.0 is not stored first, unlike in the link and
            // bookmark migrations.
            var migrated = await Body(HttpMethod.Post, "/api/vlm/annotation/migrateAnno",
                $"{{\"preDmsInfo\":{Document(initialId)},\"preObjectID\":\"{initialId}\",\"curDmsDoc\":{{{AnnotDocument(initialId, "2.0")},\"objectID\":\"{initialId}-2\",\"fileName\":\"a.pdf\"}},\"groupName\":\"{group}\",\"author\":\"tester\",\"owner\":\"tester\",\"appType\":5,\"curleafNodeKey\":0}}");
            Assert.Equal("true", migrated);
            Assert.Equal("true", await Body(HttpMethod.Post, "/api/vlm/annotation/isExistMigratedAnnot", isMigrated));
        }

        [Fact]
        public async Task DeletedAnnotationsAreNoLongerCounted()
        {
            string initialId = "annot-" + Guid.NewGuid().ToString("N");
            var (group, annotKey, documentKey) = await StoredAnnotation(initialId);
            // These history members name the annotation and document by key; they are shared by
            // the update and delete requests below.
            string history = $"\"contentHis\":{{\"annotKey\":{annotKey},\"documentKey\":{documentKey},\"nAppType\":5}}";

            // Setting isDeleted to 0 first must answer "true" before the delete.
            Assert.Equal("true", await Body(HttpMethod.Put, "/api/vlm/annotation/updateAnnotDeleteColumn", $"{{{history},\"leafNodeKey\":0,\"isDeleted\":0}}"));
            // DELETE carries everything in the query string. Dotted names such as
            // contentHis.annotKey fill members of the nested contentHis object through ASP.NET
            // Core model binding.
            var deleted = await Send(HttpMethod.Delete, $"/api/vlm/annotation/deleteAnnot?dms=File%20System&volume=vlm-tests&initialID={initialId}&version=1.0&contentType=pdf&author=tester&owner=tester&groupName={group}&leafNodeKey=0&contentHis.annotKey={annotKey}&contentHis.documentKey={documentKey}&contentHis.nAppType=5");
            Assert.Equal("true", await deleted.Content.ReadAsStringAsync());
            // After the delete the group's count is "0".
            Assert.Equal("0", await Body(HttpMethod.Post, "/api/vlm/annotation/getAnnotCount", $"{{\"dmsInfo\":{Document(initialId)},\"groupName\":\"{group}\"}}"));
        }

        /// <summary>
        /// Each POST carries only a groupName, with no document. It answers 400 even for the
        /// default user.
        /// </summary>
        [Theory]
        [InlineData("/api/vlm/annotation/getAnnotCount")]
        [InlineData("/api/vlm/annotation/migrateAnno")]
        [InlineData("/api/vlm/annotation/saveAnnotToDB")]
        [InlineData("/api/vlm/migrate/getLinkIsExist")]
        public async Task ARequestWithoutItsDocumentIsABadRequest(string path)
        {
            Assert.Equal(HttpStatusCode.BadRequest, (await Send(HttpMethod.Post, path, "{\"groupName\":\"g\"}")).StatusCode);
        }

        [Fact]
        public async Task AnnotationsOfADocumentThatIsNotStoredCannotBeMigratedNorRead()
        {
            string initialId = "annot-none-" + Guid.NewGuid().ToString("N");
            // There is no stored version 1.0, so the migration answers "false".
            var migrated = await Body(HttpMethod.Post, "/api/vlm/annotation/migrateAnno",
                $"{{\"preDmsInfo\":{Document(initialId)},\"preObjectID\":\"x\",\"curDmsDoc\":{{{AnnotDocument(initialId, "2.0")}}},\"groupName\":\"g\",\"author\":\"tester\",\"owner\":\"tester\",\"appType\":5,\"curleafNodeKey\":0}}");
            Assert.Equal("false", migrated);
            var annots = await Send(HttpMethod.Post, "/api/vlm/annotation/getAnnotsFromDB", $"{{{AnnotDocument(initialId)},\"owner\":\"tester\",\"groupName\":\"g\"}}");
            // Reading annotations of that unstored document answers 500 rather than an empty list.
            Assert.Equal(HttpStatusCode.InternalServerError, annots.StatusCode);
        }
        #endregion
        #region Validation profiles and jobs
        [Fact]
        public async Task AProfileIsCreatedReadUpdatedAndDeletedWithItsSkippedRules()
        {
            // A user with every privilege bit on four product rows. The profile and job tests that
            // follow reuse the same grant.
            long sid = UserWith("ISM,TradeSecret,Viewer,ectdXpresso", long.MaxValue);
            string name = "profile-" + Guid.NewGuid().ToString("N");
            // The new profile's id comes back as plain text and must be positive.
            long id = long.Parse(await Body(HttpMethod.Post, "/api/val/profile",
                $"{{\"name\":\"{name}\",\"region\":\"eu\",\"version\":\"3.0\",\"description\":\"first\",\"owner\":\"tester\",\"skippedRules\":[{{\"ruleName\":\"R1\"}}]}}", sid));
            Assert.True(id > 0);

            // Passing null as the body and a long sid picks the Body overload that signs in as
            // this user.
            var read = JObject.Parse(await Body(HttpMethod.Get, $"/api/val/profile/GetProfileById/{id}", null, sid));
            Assert.Equal(name, read.Value<string>("name"));
            Assert.Equal("R1", read["skippedRules"].Single().Value<string>("ruleName"));

            // The update replaces the skipped rules with an empty list and changes the description
            // to "second".
            Assert.Equal("true", await Body(HttpMethod.Put, "/api/val/profile",
                $"{{\"id\":{id},\"name\":\"{name}\",\"region\":\"eu\",\"version\":\"3.0\",\"description\":\"second\",\"owner\":\"tester\",\"skippedRules\":[]}}", sid));
            Assert.Equal("second", JObject.Parse(await Body(HttpMethod.Get, $"/api/val/profile/GetProfileById/{id}", null, sid)).Value<string>("description"));

            Assert.Equal("true", await Body(HttpMethod.Delete, $"/api/val/profile/DeleteProfileByKey/{id}", null, sid));
            // The GUID-based name makes this check specific to this profile, even though the
            // listing holds everyone else's profiles for the same region and version.
            Assert.DoesNotContain(name, await Body(HttpMethod.Get, "/api/val/profile/GetAllProfilesByCriteriaVersion?region=eu&version=3.0", null, sid));
        }

        [Fact]
        public async Task AUserWithTheValidationPrivilegesListsTheValidationJobsAndProfiles()
        {
            long sid = UserWith("ISM,TradeSecret,Viewer,ectdXpresso", long.MaxValue);
            // For this user both listings open a JSON array, so they answer without a 401.
            Assert.StartsWith("[", await Body(HttpMethod.Get, "/api/val/newvalidation", null, sid));
            Assert.StartsWith("[", await Body(HttpMethod.Get, "/api/val/jobmanager/jobs/1", null, sid));
            // An unknown region and version give an empty array, not an error.
            Assert.Equal("[]", await Body(HttpMethod.Get, "/api/val/profile/GetXmlProfiles/xx/0.0", null, sid));
        }

        /// <summary>
        /// Each route is called without its required query or route values. With full privileges,
        /// the 400 reflects the missing arguments rather than authorization.
        /// </summary>
        [Theory]
        [InlineData("GET", "/api/val/profile/GetAllCriteriaVersionsByRegionName")]
        [InlineData("GET", "/api/val/profile/GetProfileCategoriesByProfileId")]
        [InlineData("GET", "/api/val/profile/getProfileByName")]
        [InlineData("GET", "/api/val/newvalidation/1")]
        public async Task AValidationRequestWithoutItsArgumentsIsABadRequest(string method, string path)
        {
            long sid = UserWith("ISM,TradeSecret,Viewer,ectdXpresso", long.MaxValue);
            Assert.Equal(HttpStatusCode.BadRequest, (await Send(new HttpMethod(method), path, null, sid.ToString())).StatusCode);
        }
        #endregion
        #region Section validation profile and the job queue
        [Fact]
        public async Task TheSectionValidationProfileIsListedAndFoundByName()
        {
            long sid = UserWith("ISM,TradeSecret,Viewer,ectdXpresso", long.MaxValue);
            var profiles = JArray.Parse(await Body(HttpMethod.Get, "/api/val/profile/allProfiles", null, sid));
            // The listing must include a profile named "Section Validation", which this test does
            // not create.
            Assert.Contains(profiles, p => p.Value<string>("name") == "Section Validation");

            // The region segment is "All", and %20 encodes the space in the profile name. The
            // profile answers with version "1.0".
            var profile = JObject.Parse(await Body(HttpMethod.Get, "/api/val/profile/getXmlProfile/All/Section%20Validation", null, sid));
            Assert.Equal("1.0", profile.Value<string>("version"));
        }

        [Fact]
        public async Task ARegionWithoutAPackageHasNoXmlProfileCategoriesNorCriteriaVersions()
        {
            long sid = UserWith("ISM,TradeSecret,Viewer,ectdXpresso", long.MaxValue);
            // For region eu, an unknown profile name gives an object whose name is null rather
            // than a 404.
            Assert.Null(JObject.Parse(await Body(HttpMethod.Get, "/api/val/profile/getXmlProfile/eu/strict", null, sid)).Value<string>("name"));
            Assert.Equal("[]", await Body(HttpMethod.Get, "/api/val/profile/GetXmlProfileCategoriesByProfileName?region=eu&profileName=strict", null, sid));
            // Categories and criteria versions for that region come back as empty arrays.
            Assert.Equal("[]", await Body(HttpMethod.Get, "/api/val/profile/GetAllCriteriaVersionsByRegionNameAndVersion?region=eu&regionVersion=3.0", null, sid));
        }

        [Fact]
        public async Task ABackboneThatCannotBeReadNamesNoRegion()
        {
            long sid = UserWith("ISM,TradeSecret,Viewer,ectdXpresso", long.MaxValue);
            // The backbone file name gets a GUID so no such file exists. The answer object is read
            // through its item1 and item4 members.
            var region = JObject.Parse(await Body(HttpMethod.Get, "/api/val/newvalidation/dtd?fullName=missing-" + Guid.NewGuid().ToString("N") + ".xml", null, sid));
            Assert.Equal(string.Empty, region.Value<string>("item1"));
            // With the file unreadable, item1 is empty and item4 is false.
            Assert.False(region.Value<bool>("item4"));
        }

        [Fact]
        public async Task AJobThatIsNotQueuedIsNotFoundNorRequeuedNorReprioritised()
        {
            string sid = UserWith("ISM,TradeSecret,Viewer,ectdXpresso", long.MaxValue).ToString();
            // An unknown job id answers 404 on the read, while the requeue and the priority change
            // both answer 500.
            Assert.Equal(HttpStatusCode.NotFound, (await Send(HttpMethod.Get, "/api/val/jobmanager/job/999999999", null, sid)).StatusCode);
            Assert.Equal(HttpStatusCode.InternalServerError, (await Send(HttpMethod.Post, "/api/val/jobmanager/RequeueJobById/999999999", null, sid)).StatusCode);
            Assert.Equal(HttpStatusCode.InternalServerError, (await Send(HttpMethod.Put, "/api/val/jobmanager/SetPriorityJobById/999999999/2", null, sid)).StatusCode);
        }

        [Fact]
        public async Task TheJobQueueShowsTheDaysOfItsSetting()
        {
            // The expected "7" is whatever the database's setting holds. The long overload of Body
            // converts the new user's key into the sid claim.
            Assert.Equal("7", await Body(HttpMethod.Get, "/api/val/jobmanager/GetViewDay", null, UserWith("ISM,TradeSecret,Viewer,ectdXpresso", long.MaxValue)));
        }

        [Fact]
        public async Task RemovingJobsTakesTheRemovePrivilegeOnEctdXpress()
        {
            // Full privileges on the four product rows do not include the right to remove jobs, so
            // the call answers 401.
            long without = UserWith("ISM,TradeSecret,Viewer,ectdXpresso", long.MaxValue);
            Assert.Equal(HttpStatusCode.Unauthorized, (await Send(HttpMethod.Post, "/api/val/jobmanager/removeJobs", "[]", without.ToString())).StatusCode);
            // This user holds only RemoveOptions, and on a different product row. That grant is
            // the one that lets the removal of an empty list answer "true".
            long with = UserWith("eCTDXPress", (long)VELTATIA.TRS.Common.Data.Interface.Enums.AdminPrivileges.RemoveOptions);
            Assert.Equal("true", await Body(HttpMethod.Post, "/api/val/jobmanager/removeJobs", "[]", with));
        }
        #endregion
        #region Bookmarks, links and their histories
        [Fact]
        public async Task TheVirtualBookmarksOfADocumentAreCountedAndDeletedTogether()
        {
            string initialId = "bookmarks-" + Guid.NewGuid().ToString("N");
            // Two roots, each with parentIndex -1, are saved on a fresh document.
            await Body(HttpMethod.Post, "/api/vlm/bookmark/saveBookmark",
                $"{{\"dms\":{Document(initialId)},\"bookmarks\":[{{\"title\":\"One\",\"parentBookmarkKey\":-1,\"parentIndex\":-1,\"destPage\":1}},{{\"title\":\"Two\",\"parentBookmarkKey\":-1,\"parentIndex\":-1,\"destPage\":2}}]}}");
            Assert.Equal(2, JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/bookmark/getBookmarkCountByGroupName", Document(initialId))).Value<long>("count"));

            // The route segment names the user "tester", and the body names the document whose
            // virtual bookmarks are deleted.
            Assert.Equal("true", await Body(HttpMethod.Post, "/api/vlm/bookmark/deleteAllvirtualbookmarks/tester", Document(initialId)));
            // The count drops from 2 to 0, so both bookmarks went in one call.
            Assert.Equal(0, JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/bookmark/getBookmarkCountByGroupName", Document(initialId))).Value<long>("count"));
        }

        [Fact]
        public async Task LinksSavedTogetherAreListedAndADeletedOneIsGone()
        {
            string initialId = "links-" + Guid.NewGuid().ToString("N");
            // %P% is a placeholder, not JSON. Only copies with a page number put in its place are
            // sent.
            string link = $"{{\"sourcePage\":1,\"destPage\":%P%,\"linkRect\":{{\"left\":10,\"top\":20,\"right\":110,\"bottom\":40}},\"sourceDoc\":{Document(initialId)},\"destDoc\":{Document(initialId + "-dest")}}}";
            // The two links, to pages 2 and 3, are saved in one request, and the answer array
            // lists them in that order.
            var saved = JArray.Parse(await Body(HttpMethod.Post, "/api/vlm/hyperlink/saveHyperlinks", $"[{link.Replace("%P%", "2")},{link.Replace("%P%", "3")}]"));
            Assert.Equal(2, saved.Count);

            // This deletes the first entry of the answer, the link to page 2, by key, with the
            // source document in the body.
            Assert.Equal("true", await Body(HttpMethod.Post, "/api/vlm/hyperlink/deleteHyperlink", $"{{\"hyperlinkKey\":{saved[0].Value<long>("hyperlinkKey")},\"appType\":\"Viewer\",\"sourceDoc\":{Document(initialId)}}}"));
            var links = JArray.Parse(await Body(HttpMethod.Post, "/api/vlm/hyperlink/hyperlinks", $"{{\"dmsDocument\":{Document(initialId)},\"hyperlinkType\":0}}"));
            // Only the link to page 3 remains, which also shows the answer order matched the
            // request order.
            Assert.Equal(3, links.Single().Value<int>("destPage"));
        }

        [Fact]
        public async Task TheHistoryEntriesOfALinkAreListedForItsDocument()
        {
            string initialId = "history-" + Guid.NewGuid().ToString("N");
            var saved = JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/hyperlink/saveHyperlink",
                $"{{\"sourcePage\":1,\"destPage\":3,\"linkRect\":{{\"left\":10,\"top\":20,\"right\":110,\"bottom\":40}},\"sourceDoc\":{Document(initialId)},\"destDoc\":{Document(initialId + "-dest")}}}"));
            long linkKey = saved.Value<long>("hyperlinkKey");
            // A single history entry is written with contentType 1 and the key and document key
            // from the save answer.
            Assert.Equal("true", await Body(HttpMethod.Post, "/api/vlm/dmsdocument/insertHistoryInfo",
                $"{{\"contentKey\":{linkKey},\"documentKey\":{saved.Value<long>("documentKey")},\"userId\":\"tester\",\"action\":1,\"contentType\":1,\"appCategory\":\"Viewer\",\"description\":\"moved to page 3\"}}"));

            // The plural route takes an array and writes a second entry for the same link.
            Assert.Equal("true", await Body(HttpMethod.Post, "/api/vlm/hyperlink/insertHistoriesInfo",
                $"[{{\"contentKey\":{linkKey},\"documentKey\":{saved.Value<long>("documentKey")},\"userId\":\"tester\",\"action\":1,\"contentType\":1,\"appCategory\":\"Viewer\",\"description\":\"moved to page 4\"}}]"));

            // The route segments are the link key, content type 1 and the application name. Both
            // descriptions must be listed.
            var history = JArray.Parse(await Body(HttpMethod.Post, $"/api/vlm/dmsdocument/getHistoriesInfo/{linkKey}/1/Viewer", Document(initialId)));
            Assert.Contains(history, h => h.Value<string>("description") == "moved to page 3");
            Assert.Contains(history, h => h.Value<string>("description") == "moved to page 4");
        }

        [Fact]
        public async Task ALinkGroupIsMadeOnceAndAMissingFileLinkIsDropped()
        {
            // The group name keeps its JSON quotes so it can be dropped into the document text as
            // a string value.
            string group = "\"links-group-" + Guid.NewGuid().ToString("N") + "\"";
            // The Replace inserts the group member just before "version", giving
            // ..."initialId":"group","groupName":"links-group-...","version":"1.0"...
            string document = Document("group").Replace("\"version\"", $"\"groupName\":{group},\"version\"");
            string first = await Body(HttpMethod.Post, "/api/vlm/hyperlink/precheckLinkGroup", document);
            Assert.True(long.Parse(first) > 0);
            // A second precheck with the same group returns the same key, so the group is made
            // once.
            Assert.Equal(first, await Body(HttpMethod.Post, "/api/vlm/hyperlink/precheckLinkGroup", document));

            // An Open_File keyword naming a file the DMS does not hold yields no result key, yet
            // it counts as one validated keyword.
            var validated = JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/dmsdocument/validateDmsFiles", "{\"keywords\":[{\"action\":\"Open_File\",\"destFile\":\"missing.pdf\"}]}"));
            Assert.Empty(validated["resultKeys"]);
            Assert.Equal(1, validated.Value<int>("validatedNum"));
        }

        [Fact]
        public async Task TwoLinksToTheSameMissingFileAreBothDropped()
        {
            string keyword = $"{{\"action\":\"Open_File\",\"dms\":\"File System\",\"volume\":\"vlm-tests\",\"initialID\":\"missing-{Guid.NewGuid():N}\",\"version\":\"1.0\",\"contentType\":\"pdf\"}}";
            // The same keyword appears twice; duplicates are not merged.
            var validated = JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/dmsdocument/validateDmsFiles", $"{{\"keywords\":[{keyword},{keyword}]}}"));
            Assert.Empty(validated["resultKeys"]);
            // Both are counted, so validatedNum is 2 while resultKeys stays empty.
            Assert.Equal(2, validated.Value<int>("validatedNum"));
        }

        [Fact]
        public async Task LinksSavedWithoutALeafRelationAreListedAndDeletedTogether()
        {
            string initialId = "loose-" + Guid.NewGuid().ToString("N");
            string link = $"{{\"sourcePage\":1,\"destPage\":%P%,\"linkRect\":{{\"left\":10,\"top\":20,\"right\":110,\"bottom\":40}},\"sourceDoc\":{Document(initialId)},\"destDoc\":{Document(initialId + "-dest")}}}";
            // The single save answers with an object holding hyperlinkKey.
            long first = JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/hyperlink/saveHyperlinkNoLeafRelation", link.Replace("%P%", "2"))).Value<long>("hyperlinkKey");
            // The plural save answers with an array of them.
            long second = JArray.Parse(await Body(HttpMethod.Post, "/api/vlm/hyperlink/saveHyperlinksNoLeafRelation", $"[{link.Replace("%P%", "3")}]")).Single().Value<long>("hyperlinkKey");
            string list = $"{{\"dmsDocument\":{Document(initialId)},\"hyperlinkType\":0}}";
            // Links saved without a leaf relation are listed like any other, so both appear here.
            Assert.Equal(2, JArray.Parse(await Body(HttpMethod.Post, "/api/vlm/hyperlink/hyperlinks", list)).Count);

            // The answer holds one boolean per requested delete, in request order.
            Assert.Equal("[true,true]", await Body(HttpMethod.Post, "/api/vlm/hyperlink/deleteMultipleHyperlinks",
                $"[{{\"hyperlinkKey\":{first},\"appType\":\"Viewer\",\"sourceDoc\":{Document(initialId)}}},{{\"hyperlinkKey\":{second},\"appType\":\"Viewer\",\"sourceDoc\":{Document(initialId)}}}]"));
            Assert.Equal("[]", await Body(HttpMethod.Post, "/api/vlm/hyperlink/hyperlinks", list));
        }

        [Fact]
        public async Task OneSubmissionLinkMadeGenericAndAnotherDeletedLeaveTheirGroupAndLeafRelations()
        {
            string initialId = "grouped-" + Guid.NewGuid().ToString("N");
            // A reusable set of members rather than a whole object: the group name, the
            // application name, the current user and a source document carrying the group name and
            // leaf node 7. These links have no rectangle or destination document.
            string link = $"\"groupName\":\"{initialId}\",\"appType\":\"eCTDXPress\",\"curUser\":\"tester\",\"sourceDoc\":{Document(initialId).Replace("\"version\"", $"\"groupName\":\"{initialId}\",\"leafNodeKey\":7,\"version\"")}";
            long first = JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/hyperlink/saveHyperlink", $"{{\"sourcePage\":1,\"destPage\":2,{link}}}")).Value<long>("hyperlinkKey");
            long second = JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/hyperlink/saveHyperlink", $"{{\"sourcePage\":1,\"destPage\":3,{link}}}")).Value<long>("hyperlinkKey");
            var settings = (IConfiguration)_factory.Services.GetService(typeof(IConfiguration));
            using var connection = new NpgsqlConnection(settings["ConnectionStrings:TRS50"]);
            connection.Open();
            // For each key k from the array, the query builds "links/leaves/audits" from three row
            // counts and joins the pieces with spaces, ordered by k. Keys 41 and 42 with one row
            // in each table would give "1/1/1 1/1/1".
            using var rows = new NpgsqlCommand("SELECT string_agg((SELECT count(*) FROM lm_linkrelationship WHERE hyperlink_key = k) || '/' || (SELECT count(*) FROM lm_leafrelation WHERE linkkey = k) || '/' || " +
                "(SELECT count(*) FROM lm_hyperlink_audittrail WHERE hyperlink_key = k), ' ' ORDER BY k) FROM unnest(@keys) k", connection);
            // Npgsql sends the long array as a PostgreSQL bigint array for unnest.
            rows.Parameters.AddWithValue("keys", new[] { first, second });
            // Each saved link starts with one group relation, one leaf relation and one audit row.
            Assert.Equal("1/1/1 1/1/1", rows.ExecuteScalar());

            // Making the first link generic removes its group and leaf relations.
            Assert.Equal("true", await Body(HttpMethod.Patch, "/api/vlm/hyperlink/updateLinkToGeneric", $"{{\"hyperlinkKey\":{first},{link}}}"));
            Assert.Equal("true", await Body(HttpMethod.Post, "/api/vlm/hyperlink/deleteHyperlink", $"{{\"hyperlinkKey\":{second},{link}}}"));
            // The same command is run again on the still-open connection. Both halves of each
            // expected string are equal, so the order of the keys does not matter. Both links end
            // with no group or leaf relation and two audit rows each.
            Assert.Equal("0/0/2 0/0/2", rows.ExecuteScalar());
        }

        [Fact]
        public async Task ThreeLinksSavedTogetherIntoANewGroupLeaveOneGroupRowAndCanBeMadeGenericOrDeleted()
        {
            string initialId = "trio-" + Guid.NewGuid().ToString("N");
            string link = $"\"groupName\":\"{initialId}\",\"appType\":\"eCTDXPress\",\"curUser\":\"tester\",\"sourceDoc\":{Document(initialId).Replace("\"version\"", $"\"groupName\":\"{initialId}\",\"leafNodeKey\":7,\"version\"")}";
            // Three links into a group that does not exist yet are saved in one request.
            var saved = JArray.Parse(await Body(HttpMethod.Post, "/api/vlm/hyperlink/saveHyperlinks",
                $"[{{\"sourcePage\":1,\"destPage\":2,{link}}},{{\"sourcePage\":1,\"destPage\":3,{link}}},{{\"sourcePage\":1,\"destPage\":4,{link}}}]"));
            var settings = (IConfiguration)_factory.Services.GetService(typeof(IConfiguration));
            using var connection = new NpgsqlConnection(settings["ConnectionStrings:TRS50"]);
            connection.Open();
            using var groups = new NpgsqlCommand("SELECT count(*) FROM lm_linkgroup WHERE linkgroup_name = @name", connection);
            groups.Parameters.AddWithValue("name", initialId);
            // count(*) is a bigint and comes back as a boxed long, so the expected value is
            // written 1L; a boxed int 1 would not equal it. Exactly one group row means the batch
            // made the group once, not once per link.
            Assert.Equal(1L, groups.ExecuteScalar());

            // The three links then leave by three different routes: made generic, deleted singly,
            // and deleted in a list of one.
            Assert.Equal("true", await Body(HttpMethod.Patch, "/api/vlm/hyperlink/updateLinkToGeneric", $"{{\"hyperlinkKey\":{saved[0].Value<long>("hyperlinkKey")},{link}}}"));
            Assert.Equal("true", await Body(HttpMethod.Post, "/api/vlm/hyperlink/deleteHyperlink", $"{{\"hyperlinkKey\":{saved[1].Value<long>("hyperlinkKey")},{link}}}"));
            Assert.Equal("[true]", await Body(HttpMethod.Post, "/api/vlm/hyperlink/deleteMultipleHyperlinks", $"[{{\"hyperlinkKey\":{saved[2].Value<long>("hyperlinkKey")},{link}}}]"));
        }

        [Fact]
        public async Task TheLinksOfAGroupWhoseNameHoldsAnApostropheAreCountedAndListed()
        {
            string initialId = "apostrophe-" + Guid.NewGuid().ToString("N");
            // "apostrophe-" is eleven characters, so Substring(11, 16) takes the first 16 hex
            // digits of the GUID. That gives a unique name such as "O'Brien's 0123456789abcdef"
            // with two apostrophes in it.
            string group = "O'Brien's " + initialId.Substring(11, 16);
            string document = Document(initialId).Replace("\"version\"", $"\"groupName\":\"{group}\",\"leafNodeKey\":7,\"version\"");
            string link = $"\"groupName\":\"{group}\",\"appType\":\"eCTDXPress\",\"curUser\":\"tester\",\"sourceDoc\":{document}";
            await Body(HttpMethod.Post, "/api/vlm/hyperlink/saveHyperlinks", $"[{{\"sourcePage\":1,\"destPage\":2,{link}}},{{\"sourcePage\":1,\"destPage\":3,{link}}}]");

            // Counting through the migration route and listing through the hyperlink route must
            // both find the two links under that name.
            Assert.Equal(2, JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/migrate/getLinkCountFromDB/0", document)).Value<long>("count"));
            Assert.Equal(2, JArray.Parse(await Body(HttpMethod.Post, "/api/vlm/hyperlink/hyperlinks", $"{{\"dmsDocument\":{document},\"hyperlinkType\":0}}")).Count);
        }

        [Fact]
        public async Task ADocumentWithoutReconciledLinksHasNoneToListNorDelete()
        {
            string document = Document("unreconciled-" + Guid.NewGuid().ToString("N"));
            // A fresh document has no reconciled links, so the listing is "[]".
            Assert.Equal("[]", await Body(HttpMethod.Post, "/api/vlm/hyperlink/reconciledhyperlinks", $"{{\"dmsDocument\":{document},\"hyperlinkType\":0}}"));
            // The delete answers with an object whose reconcilePages is empty, not with an error.
            Assert.Empty(JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/hyperlink/deleteReconciledLink", $"{{\"dmsInfo\":{document}}}"))["reconcilePages"]);
        }

        /// <summary>
        /// Each route gets "{}" or, for insertBookmark, a body that holds only a bookmark key.
        /// Every call must answer 400.
        /// </summary>
        [Theory]
        [InlineData("PATCH", "/api/vlm/hyperlink/updateLinkToGeneric")]
        [InlineData("PATCH", "/api/vlm/hyperlink/updateLinkToSpecific")]
        [InlineData("PATCH", "/api/vlm/hyperlink/updateLinkProperties")]
        [InlineData("POST", "/api/vlm/hyperlink/deleteHyperlink")]
        [InlineData("POST", "/api/vlm/bookmark/insertBookmark", "{\"bookmarkKey\":5}")]
        [InlineData("POST", "/api/vlm/bookmark/updateChildSortOrder")]
        [InlineData("POST", "/api/vlm/bookmark/overwriteBookmark")]
        [InlineData("POST", "/api/vlm/bookmark/DeleteVirtualBookmarks")]
        public async Task ALinkOrBookmarkRequestWithoutItsKeyOrDocumentIsABadRequest(string method, string path, string body = "{}")
        {
            Assert.Equal(HttpStatusCode.BadRequest, (await Send(new HttpMethod(method), path, body)).StatusCode);
        }

        [Fact]
        public async Task BookmarksSavedThroughTheBookmarkManagementAreUpdatedInPlace()
        {
            string initialId = "managed-" + Guid.NewGuid().ToString("N");
            var saved = JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/bookmark/BookmarkManagement/SaveBookmarks",
                $"{{\"dms\":{Document(initialId)},\"bookmarks\":[{{\"title\":\"Draft\",\"parentBookmarkKey\":-1,\"parentIndex\":-1,\"destPage\":1}}]}}"));
            // Single requires exactly one key for the one bookmark saved.
            long key = saved["bookmarkKeys"].Single().Value<long>();

            // The update names the existing key, so it changes that row.
            Assert.Equal("true", await Body(HttpMethod.Post, "/api/vlm/bookmark/updateBookmarks",
                $"{{\"dms\":{Document(initialId)},\"bookmarks\":[{{\"bookmarkKey\":{key},\"title\":\"Final\",\"parentBookmarkKey\":-1,\"parentIndex\":-1,\"destPage\":1}}]}}"));
            var bookmarks = JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/bookmark/loadVirtualBookmarks", Document(initialId)))["virtualBookmarks"];
            // Single confirms the bookmark was changed in place rather than joined by a second
            // one.
            Assert.Equal("Final", bookmarks.Single().Value<string>("title"));
        }

        [Fact]
        public async Task AnUpdatedBookmarkKeepsItsNewKeywordAndHistory()
        {
            string initialId = "keyword-" + Guid.NewGuid().ToString("N");
            long key = JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/bookmark/BookmarkManagement/SaveBookmarks",
                $"{{\"dms\":{Document(initialId)},\"bookmarks\":[{{\"title\":\"Draft\",\"parentBookmarkKey\":-1,\"parentIndex\":-1,\"destPage\":1}}]}}"))["bookmarkKeys"].Single().Value<long>();

            // keyword and historyDescription ride along with the update; appType names the
            // application for the history entry.
            Assert.Equal("true", await Body(HttpMethod.Post, "/api/vlm/bookmark/updateBookmarks",
                $"{{\"dms\":{Document(initialId)},\"bookmarks\":[{{\"bookmarkKey\":{key},\"title\":\"Final\",\"keyword\":\"reviewed\",\"appType\":\"Viewer\",\"historyDescription\":\"renamed\",\"parentBookmarkKey\":-1,\"parentIndex\":-1,\"destPage\":1}}]}}"));
            Assert.Equal("reviewed", JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/bookmark/loadVirtualBookmarks", Document(initialId)))["virtualBookmarks"].Single().Value<string>("keyword"));
            // History is read with content type 2 for bookmarks, and exactly one entry, "renamed",
            // must exist.
            Assert.Equal("renamed", JArray.Parse(await Body(HttpMethod.Post, $"/api/vlm/dmsdocument/getHistoriesInfo/{key}/2/Viewer", Document(initialId))).Single().Value<string>("description"));
        }

        [Fact]
        public async Task AnUpdatedLinkKeepsItsNewKeywordAndHistory()
        {
            string initialId = "relinked-" + Guid.NewGuid().ToString("N");
            // The link text lacks its opening brace but ends with the closing brace of the outer
            // object, so it can follow either "{" or the extra update members.
            string link = $"\"sourcePage\":1,\"destPage\":3,\"linkRect\":{{\"left\":10,\"top\":20,\"right\":110,\"bottom\":40}},\"sourceDoc\":{Document(initialId)},\"destDoc\":{Document(initialId + "-dest")}}}";
            long key = JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/hyperlink/saveHyperlink", "{" + link)).Value<long>("hyperlinkKey");

            // The update request is the same link plus its key, a keyword and a history
            // description.
            Assert.Equal("true", await Body(HttpMethod.Patch, "/api/vlm/hyperlink/updateLinkProperties",
                $"{{\"hyperlinkKey\":{key},\"keyword\":\"checked\",\"appType\":\"Viewer\",\"historyDescription\":\"checked\"," + link));
            Assert.Equal("checked", JArray.Parse(await Body(HttpMethod.Post, "/api/vlm/hyperlink/hyperlinks", $"{{\"dmsDocument\":{Document(initialId)},\"hyperlinkType\":0}}")).Single().Value<string>("keyword"));
            // The history read with content type 1 must contain an entry "checked".
            Assert.Contains(JArray.Parse(await Body(HttpMethod.Post, $"/api/vlm/dmsdocument/getHistoriesInfo/{key}/1/Viewer", Document(initialId))), h => h.Value<string>("description") == "checked");
        }

        [Fact]
        public async Task AnAutoReturnBookmarkToTheWholeDestinationIsStoredAtTheTopOfTheSourceAndAnOverwriteReplacesIt()
        {
            string initialId = "return-" + Guid.NewGuid().ToString("N");
            // The destination's filePath is added by replacing the only "}" in Document's output
            // with a new member and the closing brace. The bookmark request nests that destination
            // inside bookmarkInfo, with magnification 2 and an empty appearance.
            string request = $"{{\"order\":1,\"appType\":5,\"dmsInfo\":{Document(initialId)},\"bookmarkInfo\":{{\"title\":\"Back\",\"dmsInfo\":{Document(initialId + "-dest").Replace("}", ",\"filePath\":\"m1/dest.pdf\"}")},\"property\":{{\"actionProperties\":{{\"magnification\":2}},\"bookmarkAppearance\":{{}}}}}}}}";
            // The first create stores the bookmark; its answer is not checked.
            await Body(HttpMethod.Post, "/api/vlm/AutoReturnBookmark/CreateBookmark", request);
            // Substring(1) drops the opening brace so "{\"overWrite\":true," starts the same
            // object with one member more. The second create answers with the key of the bookmark
            // now stored.
            long key = long.Parse(await Body(HttpMethod.Post, "/api/vlm/AutoReturnBookmark/CreateBookmark", "{\"overWrite\":true," + request.Substring(1)));

            var bookmark = JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/bookmark/loadVirtualBookmarks", Document(initialId)))["virtualBookmarks"].Single();
            // Single plus the matching key shows the overwrite left one bookmark, the one returned
            // by the second call.
            Assert.Equal(key, bookmark.Value<long>("bookmarkKey"));
            // A parent key of -1 places it at the top level of the source's tree.
            Assert.Equal(-1, bookmark.Value<long>("parentBookmarkKey"));
            // The stored destination is the "-dest" document named in the request.
            Assert.Equal(initialId + "-dest", bookmark["destDoc"].Value<string>("initialId"));
        }

        [Fact]
        public async Task ABookmarkInsertedAloneIsCountedForItsDocument()
        {
            string initialId = "inserted-" + Guid.NewGuid().ToString("N");
            // The insert leaves out parentBookmarkKey and still answers with a positive key.
            var inserted = JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/bookmark/insertBookmark", $"{{\"title\":\"Alone\",\"destPage\":1,\"sourceDoc\":{Document(initialId)}}}"));
            Assert.True(inserted.Value<long>("bookmarkKey") > 0);
            // The lone bookmark is counted for its document.
            Assert.Equal(1, JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/bookmark/getBookmarkCountByGroupName", Document(initialId))).Value<long>("count"));
        }

        [Fact]
        public async Task TheVirtualBookmarksOfADocumentWithoutAnOpenStreamAreNotConverted()
        {
            // With stream id "none" there is no open stream, so the conversion answers "false".
            Assert.Equal("false", await Body(HttpMethod.Post, "/api/vlm/bookmark/convertvirtualbookmarks", $"{{\"dmsInfo\":{Document("closed-" + Guid.NewGuid().ToString("N"))},\"streamId\":\"none\",\"appType\":5}}"));
        }

        [Fact]
        public async Task ADocumentMissingFromTheDmsIsNeitherTheCurrentNorTheLatestVersion()
        {
            // These routes take objectID rather than initialID, for an id that the DMS does not
            // hold.
            string query = "?dms=File%20System&volume=vlm-tests&objectID=missing-" + Guid.NewGuid().ToString("N") + "&contentType=pdf";
            // A document the DMS does not hold is neither the current version nor the latest one,
            // and both answers are "false".
            Assert.Equal("false", await Body(HttpMethod.Get, "/api/vlm/dmsdocument/isCurrentVersion" + query));
            Assert.Equal("false", await Body(HttpMethod.Get, "/api/vlm/dmsdocument/isLatestVersion" + query));
        }
        #endregion
        #region VLM privileges and messages
        [Fact]
        public async Task TheVlmPrivilegesNameEachPrivilegeOnceAndGrantOnlyTheStoredOnes()
        {
            // The user holds a single privilege, on one product row.
            long sid = UserWith("ectdXpresso", (long)VELTATIA.TRS.Common.Data.Interface.Enums.AdminPrivileges.MOVE_CHECKINCHECKOUT);

            // The privilege list answers one entry per privilege, with key and value members.
            var privileges = JArray.Parse(await Body(HttpMethod.Get, "/api/vlm/adminprivilege", null, sid));
            // Twenty distinct key names must come back.
            Assert.Equal(20, privileges.Select(p => p.Value<string>("key")).Distinct().Count());
            // The sequence comparison requires exactly one key with value true, the one stored for
            // the user.
            Assert.Equal(new[] { "MOVE_CHECKINCHECKOUT" }, privileges.Where(p => p.Value<bool>("value")).Select(p => p.Value<string>("key")));
            Assert.Equal("true", await Body(HttpMethod.Get, "/api/vlm/adminprivilege/hasPrivilege/MOVE_CHECKINCHECKOUT", null, sid));
            // A privilege the user was not given answers "false".
            Assert.Equal("false", await Body(HttpMethod.Get, "/api/vlm/adminprivilege/hasPrivilege/ALTER_ACLS", null, sid));
        }

        [Fact]
        public async Task TheVlmModuleIsNotLicensed()
        {
            // For the default user, whom this class gives no ACL rows, the licence check answers
            // "false".
            Assert.Equal("false", await Body(HttpMethod.Get, "/api/vlm/adminprivilege/PolicyManage"));
        }

        [Fact]
        public async Task ASavedMessageChoiceIsReadBackAndListed()
        {
            string key = "valvlm-message-" + Guid.NewGuid().ToString("N");
            // A message choice is saved as a list, here of one entry with selection 2.
            Assert.Equal("true", await Body(HttpMethod.Post, "/api/vlm/messagedisplaycontrol", $"[{{\"messageKey\":\"{key}\",\"selection\":2}}]"));

            // Reading the key back gives the same selection.
            Assert.Equal(2, JObject.Parse(await Body(HttpMethod.Get, "/api/vlm/messagedisplaycontrol/" + key)).Value<int>("selection"));
            var listed = JArray.Parse(await Body(HttpMethod.Get, "/api/vlm/messagedisplaycontrol"));
            // The listing holds an entry this test did not write as well as the new one.
            Assert.Contains(listed, m => m.Value<string>("messageKey") == "vlm_prompt_load_virtual_bookmark");
            Assert.Contains(listed, m => m.Value<string>("messageKey") == key);
            // An unknown message key answers 404.
            Assert.Equal(HttpStatusCode.NotFound, (await Send(HttpMethod.Get, "/api/vlm/messagedisplaycontrol/none-" + key)).StatusCode);
        }
        #endregion
        #region Documents in the DMS
        [Fact]
        public async Task ADocumentMissingFromTheFileSystemDmsHasNoDestinationsNorCropBox()
        {
            string document = Document("missing-" + Guid.NewGuid().ToString("N"));
            // A document the File System DMS does not hold answers "false" for existence.
            Assert.Equal("false", await Body(HttpMethod.Post, "/api/vlm/dmsdocument/isExisting", document));
            // Named destinations of such a document are an empty array.
            Assert.Equal("[]", await Body(HttpMethod.Post, "/api/vlm/destination/getNamedDestinations", document));
            // The pageNum member is added by replacing the closing brace; with no file to read,
            // the crop box answers 204.
            Assert.Equal(HttpStatusCode.NoContent, (await Send(HttpMethod.Post, "/api/vlm/dmsdocument/getCropBox", document.Replace("}", ",\"pageNum\":1}"))).StatusCode);
        }

        [Fact]
        public async Task APdfOfTheFileSystemDmsIsReadThroughThePdfLibrary()
        {
            // The sample PDF sits in a new volume under the name doc.pdf, which is also its
            // initialId.
            string document = PdfDocument(PdfVolume("doc.pdf"), "doc.pdf");

            Assert.Equal("true", await Body(HttpMethod.Post, "/api/vlm/dmsdocument/isExisting", document));
            // The page count comes back as plain text.
            Assert.Equal("4", await Body(HttpMethod.Post, "/api/vlm/dmsdocument/getPageCount", document));
            // Only a substring check is made: some named destination of the file contains
            // "Summary".
            Assert.Contains("Summary", await Body(HttpMethod.Post, "/api/vlm/destination/getNamedDestinations", document));
            Assert.NotEmpty(JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/bookmark/getAcrobatBookmarks", document))["acrobatBookmarks"]);
            Assert.NotEmpty(JArray.Parse(await Body(HttpMethod.Post, "/api/vlm/hyperlink/getAcrobatHyperlinks", document)));
        }

        /// <summary>
        /// Both calls use the same route with its two false flags. Only the dmsInfo differs: a PDF
        /// the DMS holds versus one it does not.
        /// </summary>
        [Fact]
        public async Task AHeldPdfIsHandedToTheXodConverterAndOneTheDmsDoesNotHoldIsNot()
        {
            string path = "/api/vlm/dmsdocument/getXodDocument/false/false";
            var converted = await Send(HttpMethod.Post, path, $"{{\"dmsInfo\":{PdfDocument(PdfVolume("doc.pdf"), "doc.pdf")},\"preferenceInfo\":{{}}}}");
            // A held PDF reaches the conversion step, and the request ends in 500. The text check
            // shows this was not the refusal message.
            Assert.Equal(HttpStatusCode.InternalServerError, converted.StatusCode);
            Assert.DoesNotContain("Conversion to XOD is not supported", await converted.Content.ReadAsStringAsync());

            var missing = await Send(HttpMethod.Post, path, $"{{\"dmsInfo\":{Document("missing-" + Guid.NewGuid().ToString("N"))},\"preferenceInfo\":{{}}}}");
            // For a document the DMS does not hold the route answers 204 and no conversion is
            // attempted.
            Assert.Equal(HttpStatusCode.NoContent, missing.StatusCode);
        }

        [Fact]
        public async Task AnExternalDocumentTheDmsDoesNotHoldAuditsAsAnInvalidFile()
        {
            string document = Document("external-" + Guid.NewGuid().ToString("N"));
            // The audit answers with a number as plain text; for a document the DMS does not hold
            // it is 32.
            Assert.Equal("32", await Body(HttpMethod.Post, "/api/vlm/dmsdocument/auditExternalDoc", $"{{\"dmsInfo\":{document},\"magnification\":1}}"));
        }
        #endregion
        #region Destinations
        [Fact]
        public async Task ADestinationRequestWithoutItsDocumentFails()
        {
            // Without dmsInfo, only a relative target file, the route answers 500.
            var response = await Send(HttpMethod.Post, "/api/vlm/destination/getDestinationDmsInfo/1/1", "{\"fullDestFile\":\"m1/cover.pdf\"}");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        }

        [Fact]
        public async Task ARelativeTargetIsTheFileBesideTheDocument()
        {
            // The second file lies beside doc.pdf in the same new volume.
            string other = "other-" + Guid.NewGuid().ToString("N") + ".pdf";
            string volume = PdfVolume("doc.pdf", other);
            var settings = (IConfiguration)_factory.Services.GetService(typeof(IConfiguration));
            using (var connection = new NpgsqlConnection(settings["ConnectionStrings:TRS50"]))
            {
                // A user reaches a File System volume that a DMS mapping of theirs names.
                connection.Open();
                // The mapping is inserted through the database function for the default sid,
                // naming the File System DMS and the new volume.
                using var mapping = new NpgsqlCommand("SELECT spvelvovousermappinginsert(@key, 'File System', @volume, 'tester', null)", connection);
                // long.Parse on the default sid gives the user the token speaks for, so the
                // mapping belongs to the user Send signs as.
                mapping.Parameters.AddWithValue("key", long.Parse(_sid));
                mapping.Parameters.AddWithValue("volume", volume);
                mapping.ExecuteScalar();
            }
            // Route values 0/0 are passed with the source document and a relative target name.
            var destination = JObject.Parse(await Body(HttpMethod.Post, "/api/vlm/destination/getDestinationDmsInfo/0/0",
                $"{{\"dmsInfo\":{PdfDocument(volume, "doc.pdf")},\"fullDestFile\":\"{other}\"}}"));
            // The target keeps the source's volume.
            Assert.Equal(volume, destination.Value<string>("volume"));
            // Its initialId is the file name with a leading backslash, so "other-abc.pdf" becomes
            // "\other-abc.pdf".
            Assert.Equal("\\" + other, destination.Value<string>("initialId"));
        }
        #endregion
    }
}
