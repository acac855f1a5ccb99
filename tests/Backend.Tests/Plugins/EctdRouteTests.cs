/*
 * Drives the eCTD plugin's HTTP routes through an in-memory host built from the program's own
 * startup, and checks the answers against rows the tests write straight into the database. Send is
 * the way in for most tests: it makes a user with no privileges on first use, writes the session
 * entry into the host's distributed cache and attaches a short-lived token signed with the key the
 * host is given, whose sid is the current user's key. Sql, AsNewUser, NewApplication,
 * NewReviewLeaf and NewWidgetDossier build each test's data under names made unique from GUID
 * fragments, so tests share one database without colliding. Some tests delete what they made in
 * finally blocks. A few resolve plugin types from the named Unity child container and call them
 * directly instead of going through HTTP.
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
        /// <summary>
        /// The host's Tokens:Key is set to this value and Send signs with its UTF-8 bytes, so
        /// tokens made here validate against the same 64-byte symmetric key.
        /// </summary>
        private const string Key = "ectd-route-tests-signing-key--of-sixty-four-characters-000000000";

        /// <summary>
        /// A factory derived per test instance. xUnit builds a new class instance for each test, so
        /// each test gets its own derived factory, with its own host and service instances.
        /// </summary>
        private readonly WebApplicationFactory<Program> _factory;

        public EctdRouteTests(WebApplicationFactory<Program> factory)
        {
            // WithWebHostBuilder returns a new factory and leaves the shared fixture untouched, so
            // the signing key applies to this derived factory only.
            _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("Tokens:Key", Key));
        }

        private IUnityContainer AdminContainer =>
            ((IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer))).Resolve<IUnityContainer>("Admin Plugin");

        /// <summary>
        /// The user key the calls send as their sid: a user of the test's own (see AsNewUser), made at
        /// the first call when the test made none.
        /// </summary>
        private string _sid;

        /// <summary>
        /// A user row of its own (no privileges); the later calls of the test send its key as their sid.
        /// </summary>
        private object Sql(string sql, params (string, object)[] parameters)
        {
            // The connection string comes from the host's own configuration, so the rows the tests
            // write are the ones the controllers read.
            var settings = (Microsoft.Extensions.Configuration.IConfiguration)_factory.Services.GetService(typeof(Microsoft.Extensions.Configuration.IConfiguration));
            // A fresh connection for each statement, closed at the end of the using block. With no
            // transaction, every statement commits on its own and its rows are visible to the
            // host's connections at once.
            using (var connection = new Npgsql.NpgsqlConnection(settings["ConnectionStrings:TRS50"]))
            {
                connection.Open();
                var command = new Npgsql.NpgsqlCommand(sql, connection);
                foreach (var (name, value) in parameters)
                {
                    // Npgsql binds a name given without '@' to the @name placeholder in the SQL
                    // and infers the column type from the CLR value, such as long to bigint.
                    command.Parameters.AddWithValue(name, value);
                }

                // ExecuteScalar answers the first column of the first row. An INSERT with
                // RETURNING yields the new key, count(*) yields a bigint (hence the 1L and 2L
                // comparisons), and a statement with no rows or no result yields null. Because
                // callers compare the boxed value with Assert.Equal, the CLR type must match as
                // well: 1 matches only an int column, 1L only a bigint.
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// A user row of its own, with every administration privilege (on ISM and eCTD) or with none; the later
        /// calls of the test send its key as their sid.
        /// </summary>
        private long AsNewUser(bool admin = false)
        {
            // The name takes the first 8 of the 32 hex digits of a new GUID, for example
            // ectd-tests-3f2a9c1b, so repeated runs never clash on username. The cast to long
            // assumes that userkey comes back as bigint.
            long key = (long)Sql("INSERT INTO velvovo_usergroup (type, username, status, isdeleted, issystem, usercategory) VALUES (1, @name, 0, 0, 0, 0) RETURNING userkey",
                ("name", "ectd-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8)));
            if (admin)
            {
                // One grant row per product whose name is ISM or Ectd, with the product key as
                // both objectkey and productkey. long.MaxValue (9223372036854775807) has all 63
                // value bits set, so any privilege mask tested against it finds its bit. If
                // neither product row exists, nothing is inserted and no error is raised.
                Sql("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) SELECT productkey, 17, @key, @all, productkey FROM velvovo_products WHERE productname IN ('ISM', 'Ectd')",
                    ("key", key), ("all", long.MaxValue));
            }

            // Every later Send carries this key as its sid. Calling AsNewUser again in the same
            // test switches the identity, which the tests for another user's favorites and for
            // submission activity rely on.
            _sid = key.ToString();
            return key;
        }

        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, string json = null)
        {
            // A user is made only when the test has not made one, so every request names a real
            // user row.
            if (_sid == null)
            {
                AsNewUser();
            }

            // The cache is the host's own instance, resolved from the derived factory's services.
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            // The entry is written before every request, and the token's SessionId claim below
            // names it.
            cache.SetString("ectd-session", "ectd-session");
            // HMAC-SHA512 over the bytes of the same Key constant that was given to the host as
            // Tokens:Key.
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            // sid carries the current user's key as text; the other claims carry fixed values that
            // are the same for every request.
            var claims = new[] { new Claim("SessionId", "ectd-session"), new Claim("sid", _sid), new Claim("nameid", "tester"), new Claim("website", "local"), new Claim("typ", "1") };
            var request = new HttpRequestMessage(method, path);
            // Issuer and audience are null. The token is valid from now for five minutes, which is
            // long enough for any single request in these tests.
            request.Headers.Add("Authorization", "Bearer " + new JwtSecurityTokenHandler().WriteToken(
                new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials)));
            if (json != null)
            {
                // A body is attached only when JSON is given, so GET and DELETE calls go out
                // without content.
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            // CreateClient returns a client bound to the in-memory server, so no network port is
            // opened.
            return await _factory.CreateClient().SendAsync(request);
        }

        #region Jobs
        /// <summary>
        /// Each InlineData path runs as its own case, and each is an unparameterised GET answered
        /// by a list.
        /// </summary>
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
            // Only the opening bracket is checked, so an empty array passes as well as a filled
            // one.
            Assert.StartsWith("[", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TheRegionOfAnApplicationWithoutItsRegionalPackageMayNotBeSelected()
        {
            // NewApplication gives the application only its sequence 0000 and no regional
            // template, so the region route has no regional package to consult.
            long app = NewApplication();
            string name = (string)Sql("SELECT applicationname FROM ectd_application WHERE applicationkey = @app", ("app", app));
            var response = await Send(HttpMethod.Get, "/api/ectd/region/GetStatusAllowSelectRegionInUI?applicationName=" + name);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The body is the bare JSON literal false, not a wrapped object.
            Assert.Equal("false", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TheProductListHoldsTheEctdProduct()
        {
            var body = await (await Send(HttpMethod.Get, "/api/ectd/favorites/productsList")).Content.ReadAsStringAsync();
            // The exact property text expects camelCase JSON, as the other string checks in this
            // class also do.
            Assert.Contains("\"productName\":\"eCTDXPress\"", body);
        }

        [Fact]
        public async Task TheFileSizeLimitOfARegionIsANumber()
        {
            var body = await (await Send(HttpMethod.Get, "/api/ectd/validationoption/GetFileSizeLimit/EU/3.1")).Content.ReadAsStringAsync();
            // long.Parse throws on any body that is not a plain integer, which fails the test as
            // surely as a limit of zero would.
            Assert.True(long.Parse(body) > 0);
        }

        [Fact]
        public async Task OnlyTheAuthorMayEditAComment()
        {
            // The new user becomes the session's sid, so the route compares the key in the path
            // with the caller's own key.
            long user = AsNewUser();
            Assert.Equal("true", await (await Send(HttpMethod.Get, $"/api/ectd/comment/has-comment-edit-priv/{user}")).Content.ReadAsStringAsync());
            // user + 1 is a key different from the sid, whether or not a user row has it, so the
            // answer is false.
            Assert.Equal("false", await (await Send(HttpMethod.Get, $"/api/ectd/comment/has-comment-edit-priv/{user + 1}")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TheCommentTreeGroupsTheCommentsOfEachSequenceUnderTheirDocument()
        {
            long user = AsNewUser();
            long app = NewApplication();
            // The application now holds sequences 0 and 1, which the tree shows as 0000 and 0001.
            Sql("INSERT INTO ectd_submission (applicationkey, sequencenumber, status, creationdate) VALUES (@app, 1, 0, now())", ("app", app));
            // A grant on the application with privilege 1, which lets this user see its comments.
            Sql("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) VALUES (@app, 3, @user, 1, 1)", ("app", app), ("user", user));
            // The CTE inserts one Cover leaf into every submission of the application, two in all,
            // and the outer INSERT adds one Note comment to each of those leaves, written by the
            // user.
            Sql("WITH l AS (INSERT INTO ectd_leafnode (submissionkey, title, xlinkhref, leafid, leaftype) SELECT submissionkey, 'Cover', 'm1/cover.pdf', 'cover', 0 FROM ectd_submission WHERE applicationkey = @app RETURNING leafnodekey, submissionkey) "
                + "INSERT INTO ectd_comment (leafnodekey, submissionkey, subject, userkey, accesstype, isdeleted, creationdate) SELECT leafnodekey, submissionkey, 'Note', @user, 1, 0, now() FROM l", ("app", app), ("user", user));
            var response = await Send(HttpMethod.Get, $"/api/ectd/comment/refresh/{app}/true/true");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var tree = Newtonsoft.Json.Linq.JObject.Parse(await response.Content.ReadAsStringAsync());
            foreach (var sequence in new[] { "0000", "0001" })
            {
                // For each sequence, Assert.Single with a predicate finds the one child whose text
                // is the sequence number. That node must hold exactly one document, which in turn
                // holds exactly the one comment.
                var document = Assert.Single(Assert.Single(tree["children"], n => (string)n["text"] == sequence)["children"]);
                Assert.True((bool)document["isFile"]);
                Assert.Equal("Note", (string)Assert.Single(document["children"])["text"]);
            }
        }
        #endregion

        #region Favorites, template mapping, reviews, ELNEREN folder mapping, integration
        [Fact]
        public async Task AFavoriteIsSavedListedChangedAndDeleted()
        {
            // A fresh user has no favorites, so the lookup of the favorite key below finds only
            // the row this test posts.
            AsNewUser();
            // The product key is read from the database instead of being fixed, so the favorite is
            // filed under whichever key the Ectd product has.
            long ectd = (long)Sql("SELECT productkey FROM velvovo_products WHERE productname = 'Ectd'");
            Assert.Equal("true", await (await Send(HttpMethod.Post, "/api/ectd/favorites",
                $"{{\"title\":\"Dossier A\",\"link\":\"/ectd/a\",\"accessType\":0,\"productKey\":{ectd}}}")).Content.ReadAsStringAsync());
            var list = await (await Send(HttpMethod.Get, "/api/ectd/favorites/favoritesList")).Content.ReadAsStringAsync();
            Assert.Contains("\"title\":\"Dossier A\"", list);
            // ExecuteScalar takes the first row; this user has exactly one favorite at this point.
            long key = (long)Sql("SELECT favoritekey FROM velvovo_favorite WHERE userkey = @user", ("user", long.Parse(_sid)));

            await Send(HttpMethod.Put, $"/api/ectd/favorites/{key}", $"{{\"title\":\"Dossier B\",\"link\":\"/ectd/b\",\"accessType\":1,\"productKey\":{ectd}}}");
            list = await (await Send(HttpMethod.Get, "/api/ectd/favorites/favoritesListByProduct")).Content.ReadAsStringAsync();
            // The put changed title and link together; favoritesListByProduct must show both new
            // values next to each other.
            Assert.Contains("\"title\":\"Dossier B\",\"link\":\"/ectd/b\"", list);

            await Send(HttpMethod.Delete, $"/api/ectd/favorites/{key}");
            // After the delete the list is empty, but the row is still there with isdeleted set to
            // 1, so the delete only marks the favorite.
            Assert.Equal("[]", await (await Send(HttpMethod.Get, "/api/ectd/favorites/favoritesList")).Content.ReadAsStringAsync());
            Assert.Equal(1, Sql("SELECT isdeleted FROM velvovo_favorite WHERE favoritekey = @key", ("key", key)));
        }

        [Fact]
        public async Task TheFavoritesOfAnotherUserAreNeitherListedNorDeleted()
        {
            // The first user owns the favorite; its key is read back by that user's key.
            long owner = AsNewUser();
            long ectd = (long)Sql("SELECT productkey FROM velvovo_products WHERE productname = 'Ectd'");
            await Send(HttpMethod.Post, "/api/ectd/favorites", $"{{\"title\":\"Shared\",\"link\":\"/s\",\"accessType\":1,\"productKey\":{ectd}}}");
            long key = (long)Sql("SELECT favoritekey FROM velvovo_favorite WHERE userkey = @user", ("user", owner));

            // From here on the sid is a second user, who has no favorites of their own.
            AsNewUser();
            Assert.Equal("[]", await (await Send(HttpMethod.Get, "/api/ectd/favorites/favoritesList")).Content.ReadAsStringAsync());
            await Send(HttpMethod.Put, $"/api/ectd/favorites/{key}", $"{{\"title\":\"Taken\",\"link\":\"/t\",\"accessType\":0,\"productKey\":{ectd}}}");
            await Send(HttpMethod.Delete, $"/api/ectd/favorites/{key}");
            // Both the put and the delete on the owner's key leave the row as it was: still not
            // deleted and still titled Shared.
            Assert.Equal(0, Sql("SELECT isdeleted FROM velvovo_favorite WHERE favoritekey = @key", ("key", key)));
            Assert.Equal("Shared", Sql("SELECT title FROM velvovo_favorite WHERE favoritekey = @key", ("key", key)));
        }

        [Fact]
        public void ATemplateMappingIsFoundByNodeIdUnderItsDtdOnly()
        {
            // The plugin's child container is registered in the host's root container under the
            // name Ectd Plugin.
            var container = ((IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer))).Resolve<IUnityContainer>("Ectd Plugin");
            // A unique DTD type per run, so lookups and the cleanup in finally touch only this
            // test's rows.
            string dtd = "test-" + Guid.NewGuid().ToString("N").Substring(0, 8), node = "node-" + dtd;
            ITemplateMapping mapping = container.Resolve<ITemplateMapping>();
            mapping.DtdType = dtd;
            mapping.DtdVersion = "1.0";
            mapping.TemplateNodeId = node;
            mapping.ElementName = "m2-summary";
            mapping.Module = VELTATIA.TRS.Common.Data.Interface.Enums.Modules.M2;
            // The first Save inserts. The second Save below, with a new element name, must change
            // the same node's row, since the lookup then finds m2-overview.
            Assert.True(mapping.Save());
            try
            {
                mapping.ElementName = "m2-overview";
                mapping.Save();
                // Each lookup uses a freshly resolved mapping, so nothing can come from the object
                // that was saved.
                ITemplateMapping found = container.Resolve<ITemplateMapping>().FromTemplateNodeID(node);
                Assert.Equal("m2-overview", found.ElementName);
                Assert.Equal(VELTATIA.TRS.Common.Data.Interface.Enums.Modules.M2, found.Module);
                // The same node under another version of the same DTD is not found, so the version
                // is part of the key.
                Assert.Null(container.Resolve<ITemplateMapping>().FromTemplateNodeID(node, dtd, "9.9"));
                // GetTemplateMappings is indexed by template node id and its values are cast to
                // ITemplateMapping.
                Assert.Equal("m2-overview", ((ITemplateMapping)container.Resolve<ITemplateMapping>().GetTemplateMappings(dtd, "1.0")[node]).ElementName);
                Assert.Equal("m2-overview", container.Resolve<ITemplateMapping>().GetMappedElement(dtd, "1.0", node));
            }
            finally
            {
                // Deleting by the unique DTD type removes the row even when an assertion above
                // failed.
                Sql("DELETE FROM ectd_templatemapping WHERE dtdtype = @dtd", ("dtd", dtd));
            }
        }

        // The compiler renames a mapped node id in an opening tag with attributes and in its
        // closing tag alike, so the document reloads with the mapped element name.
        [Fact]
        public void TheCompilerRenamesEveryTagOfAMappedNodeId()
        {
            var container = ((IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer))).Resolve<IUnityContainer>("Ectd Plugin");
            string dtd = "test-" + Guid.NewGuid().ToString("N").Substring(0, 8), node = "node-" + dtd;
            ITemplateMapping mapping = container.Resolve<ITemplateMapping>();
            mapping.DtdType = dtd;
            mapping.DtdVersion = "1.0";
            mapping.TemplateNodeId = node;
            mapping.ElementName = "m2-summary";
            Assert.True(mapping.Save());
            try
            {
                var document = new System.Xml.XmlDocument();
                // The node id, for example node-test-1a2b3c4d, is a valid XML element name, so it
                // can stand as the tag; the opening tag carries an attribute and a child leaf.
                document.LoadXml($"<ectd><{node} title=\"Summary\"><leaf ID=\"a\"/></{node}></ectd>");
                // Unity's BuildUp fills the injectable members of a compiler built with new and
                // returns it; ReplaceTemplateMappings then changes the document in place.
                container.BuildUp(new VELTATIA.TRS.eCTD.Core.Base.Compile.BaseCompiler()).ReplaceTemplateMappings(document);
                // FirstChild of the ectd root is the mapped node, which must now carry the element
                // name from the mapping.
                Assert.Equal("m2-summary", document.DocumentElement.FirstChild.Name);
            }
            finally
            {
                Sql("DELETE FROM ectd_templatemapping WHERE dtdtype = @dtd", ("dtd", dtd));
            }
        }

        // The folder of the node fails its lookup while the folder loads on its thread: the load
        // passes the failure on instead of ending as if it had loaded.
        [Fact]
        public void AFolderLoadOnItsThreadPassesOnAFailedLookup()
        {
            var container = ((IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer))).Resolve<IUnityContainer>("Ectd Plugin");
            // The handler given to Create throws InvalidOperationException for whatever it
            // receives, so the folder's first lookup fails.
            var folder = Dms.FileBaseCacheTests.Fake<ILifeCycleFolder>.Create((m, a) => throw new InvalidOperationException("lookup failed"));
            // The container supplies a factory from tree node to loader. The node's Tag holds the
            // failing folder, and the using block disposes the loader afterwards.
            using (var loader = container.Resolve<Func<VELTATIA.TRS.API.eCTD.Plugin.Business.EctdTreeNode, VELTATIA.TRS.API.eCTD.Plugin.Business.ApplicationLogic.FolderObjectLoader>>()(
                new VELTATIA.TRS.API.eCTD.Plugin.Business.EctdTreeNode { Tag = folder }))
            {
                // OnThreadStart is called on the test's own thread, so an exception it passes on
                // reaches Assert.Throws directly.
                Assert.Throws<InvalidOperationException>(() => loader.OnThreadStart());
            }
        }

        [Fact]
        public async Task AUserWithoutReviewsHasAnEmptyReviewList()
        {
            // A fresh user has no review rows, so the list is the empty array and the tree still
            // answers 200.
            AsNewUser();
            Assert.Equal("[]", await (await Send(HttpMethod.Get, "/api/ectd/myreview/my-review-list")).Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Get, "/api/ectd/myreview/tree")).StatusCode);
        }

        /// <summary>A leaf with its document in sequence 0000 of an application of its own (see NewApplication); returns the keys.</summary>
        private (long App, long Sub, long Leaf) NewReviewLeaf()
        {
            // The chain runs application, its only submission (sequence 0000), a node group, an m1
            // folder, and a leaf that points at all of them.
            long app = NewApplication();
            // NewApplication made exactly one submission, so ExecuteScalar finds it without
            // ambiguity.
            long sub = (long)Sql("SELECT submissionkey FROM ectd_submission WHERE applicationkey = @app", ("app", app));
            long group = (long)Sql("INSERT INTO ectd_nodegroup (submissionkey) VALUES (@sub) RETURNING nodegroupkey", ("sub", sub));
            long folder = (long)Sql("INSERT INTO ectd_foldernode (nodegroupkey, submissionkey, templatenodeid) VALUES (@group, @sub, 'm1') RETURNING foldernodekey", ("group", group), ("sub", sub));
            // Three chained CTEs create a document, its version 1.0 and a pdf rendition, and
            // return the rendition key for the leaf.
            long rendition = (long)Sql("WITH d AS (INSERT INTO velvovo_dmsdocument (dms, name) VALUES ('FS', 'cover.pdf') RETURNING dmsdocumentkey), v AS (INSERT INTO velvovo_dmsversion (dmsdocumentkey, versionlabel) SELECT dmsdocumentkey, '1.0' FROM d RETURNING dmsversionkey) "
                + "INSERT INTO velvovo_dmsrendition (dmsversionkey, contenttype) SELECT dmsversionkey, 'pdf' FROM v RETURNING dmsrenditionkey");
            long leaf = (long)Sql("INSERT INTO ectd_leafnode (foldernodekey, submissionkey, title, dmsrenditionkey, leafid, nodegroupkey, leaftype) VALUES (@folder, @sub, 'Cover', @rendition, 'cover', @group, 0) RETURNING leafnodekey",
                ("folder", folder), ("sub", sub), ("rendition", rendition), ("group", group));
            // The three keys come back as a named tuple, so callers may take only the part they
            // need.
            return (app, sub, leaf);
        }

        [Fact]
        public async Task ALeafAddedToTheReviewListIsAnsweredTrue()
        {
            long user = AsNewUser();
            long leaf = NewReviewLeaf().Leaf;
            // nodeKey and the leaf's id both carry the leaf key, and the name matches the leaf's
            // title.
            var response = await Send(HttpMethod.Post, "/api/ectd/myreview/add", $"{{\"nodeKey\":{leaf},\"leaf\":{{\"id\":{leaf},\"name\":\"Cover\"}}}}");
            Assert.Equal("true", await response.Content.ReadAsStringAsync());
            // Exactly one review row links this user to the leaf.
            Assert.Equal(1L, Sql("SELECT count(*) FROM velvovo_myreview WHERE userkey = @user AND nodekey = @leaf", ("user", user), ("leaf", leaf)));
        }

        [Fact]
        public async Task TheReviewTreeListsAnEntryWithItsApplicationAndSubmission()
        {
            long user = AsNewUser();
            var (app, sub, leaf) = NewReviewLeaf();
            // The grant on the application lets the user see it; the review row below is written
            // directly, not through the add route.
            Sql("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) VALUES (@app, 3, @user, 1, 1)", ("app", app), ("user", user));
            Sql("INSERT INTO velvovo_myreview (userkey, nodekey, productkey, fromuser) VALUES (@user, @leaf, 1, 0)", ("user", user), ("leaf", leaf));
            var response = await Send(HttpMethod.Get, "/api/ectd/myreview/tree");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var tree = Newtonsoft.Json.Linq.JObject.Parse(await response.Content.ReadAsStringAsync());
            // Three levels down, each level must hold exactly one node; the innermost node's tag
            // carries the keys.
            var entry = Assert.Single(Assert.Single(Assert.Single(tree["children"])["children"])["children"])["tag"];
            Assert.Equal(leaf, (long)entry["nodeKey"]);
            Assert.Equal(app, (long)entry["applicationId"]);
            Assert.Equal(sub, (long)entry["submissionId"]);
        }

        [Fact]
        public async Task AnElnerenFolderMappingIsAddedListedAndRemoved()
        {
            string tag = "tag-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The C# escapes turn the stored value into a space, then ${STUDYID}/tag-…, then a
            // space.
            var response = await Send(HttpMethod.Post, "/api/ectd/elnerenfoldermapping", $"{{\"valueName\":\"{tag}\",\"stringValue\":\" ${{STUDYID}}/{tag} \"}}");
            Assert.Equal("true", await response.Content.ReadAsStringAsync());
            // The listed value has lost its surrounding spaces: the mapping is trimmed when it is
            // stored or listed.
            Assert.Contains($"\"valueName\":\"{tag}\",\"stringValue\":\"${{STUDYID}}/{tag}\"",
                await (await Send(HttpMethod.Get, "/api/ectd/elnerenfoldermapping")).Content.ReadAsStringAsync());

            // Deleting by tag answers true, and afterwards the tag appears nowhere in the list.
            Assert.Equal("true", await (await Send(HttpMethod.Delete, $"/api/ectd/elnerenfoldermapping/{tag}")).Content.ReadAsStringAsync());
            Assert.DoesNotContain(tag, await (await Send(HttpMethod.Get, "/api/ectd/elnerenfoldermapping")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task NoFileTagIsKnownWithoutAnElnerenPackage()
        {
            // With no package the list of known tags is empty.
            Assert.Equal("[]", await (await Send(HttpMethod.Get, "/api/ectd/elnerenfoldermapping/file-tags")).Content.ReadAsStringAsync());
            var response = await Send(HttpMethod.Get, "/api/ectd/elnerenfoldermapping/invalid-file-tag-name/Synopsis");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Trim('"') accepts either an empty body or a JSON empty string; both mean no tag name
            // was given back.
            Assert.Equal("", (await response.Content.ReadAsStringAsync()).Trim('"'));
        }

        [Fact]
        public async Task OpeningAnUnknownApplicationThroughTheIntegrationGivesNothing()
        {
            // An application name that no row has yields a 204 answer with no body.
            var response = await Send(HttpMethod.Post, "/api/ectd/applicationintegration/OpenEctdApplication", "{\"sessionId\":\"s\",\"applicationName\":\"no-such-application\"}");
            Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
        }
        #endregion

        #region Submission activity, automation default files, submission locks, viewer reviews
        [Fact]
        public async Task TheUsersEditingASubmissionAreListedTogether()
        {
            // A random key in the range 800000000 to 899999999, so it is unlikely to meet a real
            // submission; the activity rows need no submission row to exist.
            long submission = 800000000 + new Random().Next(100000000);
            // AsNewUser switches the sid to the first user; the name is read back to go into the
            // request body.
            string first = (string)Sql("SELECT username FROM velvovo_usergroup WHERE userkey = @key", ("key", AsNewUser()));
            try
            {
                var body = await (await Send(HttpMethod.Post, "/api/ectd/submission/checkSubmissionActivity", $"{{\"submissionKey\":{submission},\"userName\":\"{first}\"}}")).Content.ReadAsStringAsync();
                Assert.Contains($"\"userName\":\"{first}\"", body);

                // A second AsNewUser makes the later request come from a second user, while the
                // first user's activity row remains.
                string second = (string)Sql("SELECT username FROM velvovo_usergroup WHERE userkey = @key", ("key", AsNewUser()));
                body = await (await Send(HttpMethod.Post, "/api/ectd/submission/checkSubmissionActivity", $"{{\"submissionKey\":{submission},\"userName\":\"{second}\"}}")).Content.ReadAsStringAsync();
                Assert.Contains($"\"userName\":\"{first}\"", body);
                Assert.Contains($"\"userName\":\"{second}\"", body);
                // One activity row per user, so the second check added a row instead of replacing
                // the first.
                Assert.Equal(2L, Sql("SELECT count(*) FROM ectd_submissionactivity WHERE submissionkey = @key", ("key", submission)));
            }
            finally
            {
                // Removes both activity rows even if an assertion failed, since nothing else ties
                // them to this test.
                Sql("DELETE FROM ectd_submissionactivity WHERE submissionkey = @key", ("key", submission));
            }
        }

        [Theory]
        [InlineData("MappingFile", "MappingTemplate.json")]
        [InlineData("CompilationOptsFile", "CompilationOptions.json")]
        [InlineData("PublicationOptsFile", "PublicationOptions.json")]
        [InlineData("PublishingOptsFile", "PublishingOptions.json")]
        public async Task TheAutomationDefaultFilesNamedByThePluginSettingsAreShippedAndRead(string type, string name)
        {
            // Each file type named in the plugin settings validates with an empty message and its
            // expected file name; the JSON must match exactly.
            Assert.Equal($"{{\"message\":\"\",\"fileName\":\"{name}\"}}", await (await Send(HttpMethod.Get, $"/api/ectd/AutoBuildingSubmission/ValidateDefaultFile/{type}")).Content.ReadAsStringAsync());
            var file = await Send(HttpMethod.Get, $"/api/ectd/AutoBuildingSubmission/ReadFile/{type}");
            Assert.Equal(HttpStatusCode.OK, file.StatusCode);
            // JObject.Parse throws when the file read back is not a JSON object, which fails the
            // test.
            Newtonsoft.Json.Linq.JObject.Parse(await file.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AUserWithoutPrivilegesMayNotLockSubmissions()
        {
            AsNewUser();
            // A user with no grant rows is refused the lock privilege.
            Assert.Equal("false", await (await Send(HttpMethod.Get, "/api/ectd/submission/verifyPrivilegesToLockSubmission")).Content.ReadAsStringAsync());
        }

        [Fact]
        public void TheViewerReviewWidgetListsTheOpenCommentsAssignedToTheUser()
        {
            long user = AsNewUser();
            // A dossier made for this test alone, so the widget's rows and the cleanup are limited
            // to it.
            long dossier = (long)Sql("INSERT INTO vwr_archivedossier (dossiername) VALUES ('review-dossier') RETURNING dossierkey");
            try
            {
                // The only comment that counts: open, assigned to the user, with a section path
                // and a sequence number.
                Sql("INSERT INTO vwr_ectd_comment (dossierkey, sectionpath, sequencenumber, subject, assigneduserkey, isdeleted, creationdate) VALUES (@d, 'm1/cover', '0001', 'open', @u, 0, now())", ("d", dossier), ("u", user));
                // Assigned to the user but marked deleted.
                Sql("INSERT INTO vwr_ectd_comment (dossierkey, subject, assigneduserkey, isdeleted) VALUES (@d, 'deleted', @u, 1)", ("d", dossier), ("u", user));
                // Open, but assigned to another key, user + 1.
                Sql("INSERT INTO vwr_ectd_comment (dossierkey, subject, assigneduserkey, isdeleted) VALUES (@d, 'other user', @u, 0)", ("d", dossier), ("u", user + 1));
                // Of the three rows, only the first is returned by the database function for this
                // user.
                Assert.Equal(1L, Sql("SELECT count(*) FROM fnvwrgetmyreviewwidgetdata(@u)", ("u", user)));
                // The column joins section path, dossier name and sequence as path
                // (dossier/sequence); for example m1/cover, review-dossier and 0001 give m1/cover
                // (review-dossier/0001).
                Assert.Equal("m1/cover (review-dossier/0001)", Sql("SELECT documment FROM fnvwrgetmyreviewwidgetdata(@u)", ("u", user)));
            }
            finally
            {
                // The comments are removed before the dossier they name.
                Sql("DELETE FROM vwr_ectd_comment WHERE dossierkey = @d", ("d", dossier));
                Sql("DELETE FROM vwr_archivedossier WHERE dossierkey = @d", ("d", dossier));
            }
        }
        #endregion

        #region Licence
        [Fact]
        public async Task AFeatureLicenceIsRefused()
        {
            // A GET on All answers false.
            Assert.Equal("false", await (await Send(HttpMethod.Get, "/api/ectd/adminprivilege/All")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task NoFeatureIsLicensed()
        {
            // Two features are asked for and the answer is an empty object, so no feature appears
            // with any value.
            var response = await Send(HttpMethod.Post, "/api/ectd/adminprivilege/hasLicense", "[\"Compile\",\"Publish\"]");
            Assert.Equal("{}", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TheLicenceInformationListsNoFeature()
        {
            // The information is listed, but its feature array is empty.
            var body = await (await Send(HttpMethod.Get, "/api/ectd/license/GetLicenseInformationList")).Content.ReadAsStringAsync();
            Assert.Contains("\"features\":[]", body);
        }

        [Fact]
        public async Task TheProductPermissionIsRefused()
        {
            // An empty command list still answers false.
            var response = await Send(HttpMethod.Post, "/api/ectd/accessprivilege/CheckProductPermissionCommandService", "[]");
            Assert.Equal("false", await response.Content.ReadAsStringAsync());
        }
        #endregion

        #region Privileges and error paths
        [Fact]
        public async Task AUserWithoutPrivilegesMayNotCreateAnApplicationAndUnknownCommandsAreLeftOut()
        {
            // A fresh user with no grants, who is known in no application.
            AsNewUser();
            var response = await Send(HttpMethod.Post, "/api/ectd/accessprivilege/hasAuthorized",
                "[{\"functionality\":\"NewApplicationCommandService\"},{\"functionality\":\"NoSuchCommand\"}]");
            // The answer holds only the known command, mapped to false; NoSuchCommand is absent
            // instead of being denied.
            Assert.Equal("{\"NewApplicationCommandService\":false}", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AnUnknownCommandIsDenied()
        {
            // The command name in the path matches no command, and the answer is false.
            var response = await Send(HttpMethod.Post, "/api/ectd/accessprivilege/NoSuchCommand", "[]");
            Assert.Equal("false", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task NoPrivilegeIsReportedWithoutAnApplication()
        {
            // Application key and submission key 0 match no row, so none of the asked privileges 1
            // and 2 is reported.
            var response = await Send(HttpMethod.Post, "/api/ectd/accessprivilege/0/0/privileges", "[1,2]");
            Assert.Equal("[]", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AUserWithoutPrivilegesHasNoFilterPrivilege()
        {
            // With no grants, the custom filter privilege is false.
            AsNewUser();
            Assert.Equal("false", await (await Send(HttpMethod.Get, "/api/ectd/customfilter/load-privilege")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AUserDisabledOnItsOnlyApplicationMayNotUseTheFilters()
        {
            long user = AsNewUser();
            // The application is inserted directly, without a submission, and is the user's only
            // one.
            long app = (long)Sql("INSERT INTO ectd_application (applicationname, applicationnumber, creationdate) VALUES (@name, 1, now()) RETURNING applicationkey",
                ("name", "ectd-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8)));
            // The grant has privilege 0, so the user is listed on the application but holds no
            // privilege bit.
            Sql("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) VALUES (@app, 3, @user, 0, 1)", ("app", app), ("user", user));
            Assert.Equal("false", await (await Send(HttpMethod.Post, "/api/ectd/accessprivilege/FiltersCommandService", "[]")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TheSectionValidationProfilesRefuseAUserWithoutPrivileges()
        {
            AsNewUser();
            // This route refuses with 401 instead of answering false.
            Assert.Equal(HttpStatusCode.Unauthorized, (await Send(HttpMethod.Get, "/api/ectd/sectionvalidate/allSectionValidationProfiles")).StatusCode);
        }

        [Fact]
        public async Task ALicenceCheckWithoutFeaturesIsABadRequest()
        {
            // An empty feature list is a bad request, while two features answer an empty object.
            Assert.Equal(HttpStatusCode.BadRequest, (await Send(HttpMethod.Post, "/api/ectd/adminprivilege/hasLicense", "[]")).StatusCode);
        }

        /// <summary>
        /// The three values are a path without a variable, a variable with a comma in its path, and
        /// an empty value.
        /// </summary>
        [Theory]
        [InlineData("plain/folder")]
        [InlineData("${MODULE}/a,b")]
        [InlineData("")]
        public async Task AnElnerenFolderMappingValueOutsideTheVariablesIsRefused(string value)
        {
            string tag = "tag-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var response = await Send(HttpMethod.Post, "/api/ectd/elnerenfoldermapping", $"{{\"valueName\":\"{tag}\",\"stringValue\":\"{value}\"}}");
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            // The refused mapping is not stored, so its tag is absent from the list.
            Assert.DoesNotContain(tag, await (await Send(HttpMethod.Get, "/api/ectd/elnerenfoldermapping")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AnElnerenFolderMappingOfATakenTagIsRefused()
        {
            string tag = "tag-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The same body is posted twice; only the tag makes it a duplicate, since the value
            // itself is valid.
            string body = $"{{\"valueName\":\"{tag}\",\"stringValue\":\"${{STUDYPATH}}/x\"}}";
            Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Post, "/api/ectd/elnerenfoldermapping", body)).StatusCode);
            try
            {
                Assert.Equal(HttpStatusCode.BadRequest, (await Send(HttpMethod.Post, "/api/ectd/elnerenfoldermapping", body)).StatusCode);
            }
            finally
            {
                // The first mapping is deleted in finally, so a failed assertion does not leave
                // the tag behind.
                await Send(HttpMethod.Delete, $"/api/ectd/elnerenfoldermapping/{tag}");
            }
        }

        [Fact]
        public async Task ChangingOrDeletingAFavoriteThatIsNotThereChangesNothing()
        {
            AsNewUser();
            // No favorite has key 987654321. The put still answers true, and the delete does too.
            Assert.Equal("true", await (await Send(HttpMethod.Put, "/api/ectd/favorites/987654321", "{\"title\":\"x\",\"productKey\":1}")).Content.ReadAsStringAsync());
            Assert.Equal("true", await (await Send(HttpMethod.Delete, "/api/ectd/favorites/987654321")).Content.ReadAsStringAsync());
            // Neither call created a favorite for the user.
            Assert.Equal("[]", await (await Send(HttpMethod.Get, "/api/ectd/favorites/favoritesList")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TheExplorerRefusesAnUnknownApplication()
        {
            // 987654321 matches no application, so the route answers 400 with its message key.
            var response = await Send(HttpMethod.Get, "/api/ectd/explorer/checkFileExists/987654321/1/1");
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains("Message.Error.Invalid", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ARequestWithoutATokenIsRefused()
        {
            // A client used without Send carries no Authorization header, so the host answers 401
            // before any controller runs.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _factory.CreateClient().GetAsync("/api/ectd/region")).StatusCode);
        }

        [Fact]
        public async Task AJobQueryOfAnUnknownApplicationFails()
        {
            // For an unknown application this route fails with 500.
            Assert.Equal(HttpStatusCode.InternalServerError, (await Send(HttpMethod.Get, "/api/ectd/job/IsJobAlreadyQueued/987654321/0001")).StatusCode);
        }

        [Fact]
        public async Task AStoredJobReadsBackWithItsOptions()
        {
            // The admin grant holds every privilege bit, which the import route is called with.
            AsNewUser(true);
            string name = "ectd-job-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The directory under the file-system DMS root gives the import path below a volume
            // that exists.
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(VELTATIA.TRS.WCF.DMS.Implementation.FileSystem.FileSystemDmsRepository.Root, name));
            // After C# and JSON unescaping, indexXml reads \\name\0000\index.xml, where name is
            // the unique job name.
            Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Post, "/api/ectd/import", $"{{\"indexXml\":\"\\\\\\\\{name}\\\\0000\\\\index.xml\",\"applicationName\":\"{name}\",\"region\":\"EU\"}}")).StatusCode);
            // The queued import job is found by its item name, which is the unique application
            // name.
            long job = (long)Sql("SELECT jobkey FROM velvovo_jobqueue WHERE itemname = @name", ("name", name));
            // A process-log row for the job with a string resource id; the log route returns it as
            // the entry's format.
            Sql("INSERT INTO velvovo_processlog (jobkey, processtype, processdate, errortype, stringresourceid) VALUES (@job, 0, now(), 0, 'Error.DocType.OnlyAllow.1')", ("job", job));
            var log = Newtonsoft.Json.Linq.JArray.Parse(await (await Send(HttpMethod.Get, $"/api/ectd/job/LogById/{job}")).Content.ReadAsStringAsync());
            Assert.Equal("Error.DocType.OnlyAllow.1", (string)Assert.Single(log)["format"]);

            // A publication queued from the application's sequence 0000 is seen as queued.
            long app = NewApplication();
            // The options XML names the new application as its source and sequence 0, and one job
            // row is made from the application's own name.
            Sql("INSERT INTO velvovo_jobqueue (jobtype, jobstatus, options, error, warning, information) SELECT 17, 0, '<VELVOVOPublisher version=\"3.0\"><SourceApplicationName value=\"' || applicationname || '\" /><SourceSequenceNumber value=\"0\" /></VELVOVOPublisher>', 0, 0, 0 FROM ectd_application WHERE applicationkey = @app", ("app", app));
            // The job queued above makes the route answer true for sequence 0 of this application.
            Assert.Equal("true", await (await Send(HttpMethod.Get, $"/api/ectd/job/IsJobAlreadyQueued/{app}/0")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TheImportWizardTakesADmsPathToAnIndexXmlAndRefusesAnotherFileName()
        {
            // The path is URI-escaped because it holds backslashes and is sent as a query value.
            async Task<string> Check(string path) => await (await Send(HttpMethod.Get, "/api/ectd/Import/ValidateIndexXMLPath?indexXml=" + Uri.EscapeDataString(path))).Content.ReadAsStringAsync();
            // An index.xml under a sequence folder passes with an empty message.
            Assert.Equal("{\"message\":\"\"}", await Check(@"\\vol\imp\0000\index.xml"));
            // The same folder with another file name gets a non-empty message.
            Assert.NotEqual("{\"message\":\"\"}", await Check(@"\\vol\imp\0000\other.xml"));
        }

        [Fact]
        public async Task ANodeExtensionOfAnUnreadableBodyIsABadRequest()
        {
            // The body is a bare JSON string, which the route cannot read as its model, so it
            // answers 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Send(HttpMethod.Post, "/api/ectd/nodeextension/removeInvalidXMLCharacters", "\"text\"")).StatusCode);
        }
        #endregion

        #region Routes over an application that exists
        /// <summary>An application of its own with one submission (sequence 0000) and no leaves; returns the application key.</summary>
        private long NewApplication()
        {
            // Each application gets a unique name, number 1, type EU and the current time as its
            // creation date.
            long app = (long)Sql("INSERT INTO ectd_application (applicationname, applicationnumber, applicationtype, creationdate) VALUES (@name, 1, 'EU', now()) RETURNING applicationkey",
                ("name", "ectd-app-" + Guid.NewGuid().ToString("N").Substring(0, 8)));
            // Sequence 0 with status 0, which routes show as 0000. Tests that need the submission
            // key read it back by application key.
            Sql("INSERT INTO ectd_submission (applicationkey, sequencenumber, status, creationdate) VALUES (@app, 0, 0, now())", ("app", app));
            return app;
        }

        [Fact]
        public async Task OnlyTheSequencesTheUserMayCreateInAreListedWithTheUsersPrivilege()
        {
            // The user has no grant on the application and none on sequence 0000.
            long user = AsNewUser();
            long app = NewApplication();
            // A second submission, sequence 1, whose key is kept as the granted one.
            long granted = (long)Sql("INSERT INTO ectd_submission (applicationkey, sequencenumber, status, creationdate) VALUES (@app, 1, 0, now()) RETURNING submissionkey", ("app", app));
            // A grant on that submission alone, with privilege 1L << 33, which is 8589934592.
            Sql("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) VALUES (@sub, 4, @user, @create, 1)", ("sub", granted), ("user", user), ("create", 1L << 33));

            var response = await Send(HttpMethod.Get, $"/api/ectd/application/get-submission-with-write-privilege?applicationId={app}&includeDeleted=false");
            var list = Newtonsoft.Json.Linq.JArray.Parse(await response.Content.ReadAsStringAsync());
            // Sequence 0000 has no grant, so only the granted sequence is listed.
            var sequence = Assert.Single(list);
            Assert.Equal(granted, (long)sequence["id"]);
            Assert.Equal("0001", (string)sequence["sequenceNumber"]);
            // The privilege field echoes the granted mask unchanged.
            Assert.Equal(1L << 33, (long)sequence["privilege"]);
        }

        [Fact]
        public async Task AnApplicationTheUserMayWriteInCarriesTheArchiveInformationOfItsSubmissions()
        {
            long user = AsNewUser();
            long app = NewApplication();
            // Read before sequence 1 is inserted, while the application has a single submission,
            // so ExecuteScalar cannot pick the wrong one.
            long archived = (long)Sql("SELECT submissionkey FROM ectd_submission WHERE applicationkey = @app", ("app", app));
            Sql("INSERT INTO ectd_submission (applicationkey, sequencenumber, status, creationdate) VALUES (@app, 1, 0, now())", ("app", app));
            // The grant sits on the application with the same 1L << 33 mask.
            Sql("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) VALUES (@app, 3, @user, @create, 1)", ("app", app), ("user", user), ("create", 1L << 33));
            // A history row with action code 1012 and an archive resource id on sequence 0000
            // only.
            Sql("INSERT INTO ectd_submissionhistory (submissionkey, actioncode, username, actiondate, stringresourceid, param0) VALUES (@sub, 1012, 'archiver', now(), 'AuditTrail.Submission.BookmarksArchived.1', '3')", ("sub", archived));

            var list = Newtonsoft.Json.Linq.JArray.Parse(await (await Send(HttpMethod.Get, "/api/ectd/application/get-applications-with-write-privilege?includeDeletedAppSub=false")).Content.ReadAsStringAsync());
            // Enumerable.Single with a predicate picks this application out of all those the user
            // may write in.
            var archive = System.Linq.Enumerable.Single(list, a => (long)a["id"] == app)["archiveInformation"];
            // allSubsCount counts both submissions, while only one is listed as archived; its key
            // is written as a string.
            Assert.Equal(2, (int)archive["allSubsCount"]);
            Assert.Equal(archived.ToString(), (string)Assert.Single(archive["archivedSubmissionList"])["key"]);
        }

        [Fact]
        public async Task AnUnknownApplicationNameGivesAnEmptyApplication()
        {
            // A name with a full GUID matches no application.
            var response = await Send(HttpMethod.Get, "/api/ectd/application/get-by-name/no-such-app-" + Guid.NewGuid().ToString("N"));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var app = Newtonsoft.Json.Linq.JObject.Parse(await response.Content.ReadAsStringAsync());
            // The answer is still 200, with an application object whose id is 0 and whose name is
            // JSON null.
            Assert.Equal(0L, (long)app["id"]);
            Assert.Equal(Newtonsoft.Json.Linq.JTokenType.Null, app["name"].Type);
        }

        [Fact]
        public async Task AnApplicationIsFoundByItsName()
        {
            long app = NewApplication();
            // The generated name is read back so the route can look it up.
            string name = (string)Sql("SELECT applicationname FROM ectd_application WHERE applicationkey = @app", ("app", app));
            var response = await Send(HttpMethod.Get, "/api/ectd/application/get-by-name/" + name);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var found = Newtonsoft.Json.Linq.JObject.Parse(await response.Content.ReadAsStringAsync());
            Assert.Equal(app, (long)found["id"]);
            Assert.Equal(name, (string)found["name"]);
        }

        [Fact]
        public async Task AnApplicationWithoutRegionalSequencesIsFoundByTheSimpleSearch()
        {
            long user = AsNewUser();
            long app = NewApplication();
            // The application grant is this user's only grant, so the search can find exactly one
            // application.
            Sql("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) VALUES (@app, 3, @user, @create, 1)", ("app", app), ("user", user), ("create", 1L << 33));
            // The search name with an empty value is sent as the body.
            var response = await Send(HttpMethod.Post, "/api/ectd/application/simpleSearch", "{\"name\":\"[ select ]\",\"value\":\"\"}");
            var found = Assert.Single(Newtonsoft.Json.Linq.JArray.Parse(await response.Content.ReadAsStringAsync()));
            Assert.Equal(app, (long)found["applicationKey"]);
            // The application has sequence 0000 but no regional sequence, and the count is 0.
            Assert.Equal(0, (int)found["numberOfSubmissions"]);
        }

        [Fact]
        public async Task AKeywordSearchOverASubmissionWithoutLeavesGivesAnEmptyTree()
        {
            // The admin grant gives the search every privilege; only the absent leaves can empty
            // the tree.
            AsNewUser(true);
            long app = NewApplication();
            // A keyword search in module m1 over leaf titles, on an application that has no
            // leaves.
            var response = await Send(HttpMethod.Post, $"/api/ectd/mysearch/{app}", "{\"keyWord\":\"cover\",\"m1\":true,\"leafTitle\":true}");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Empty(Newtonsoft.Json.Linq.JObject.Parse(await response.Content.ReadAsStringAsync())["children"]);
        }

        [Fact]
        public async Task ASequenceIsRenamed()
        {
            long app = NewApplication();
            // The query moves sequence 0 to 7.
            var response = await Send(HttpMethod.Put, $"/api/ectd/submission/updateSequenceNumber?applicationID={app}&newSeqNumber=7&oldSeqNumber=0");
            // The sequence is renamed; the regional metadata then needs the region's package, which this commit has not.
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            // The new number is stored although the call answers 500, so the rename commits before
            // the later step fails.
            Assert.Equal(7L, Sql("SELECT sequencenumber FROM ectd_submission WHERE applicationkey = @app", ("app", app)));
        }

        [Fact]
        public async Task ASequenceSetToFinalIsAnsweredTrueWithItsHistoryRow()
        {
            long app = NewApplication();
            long sub = (long)Sql("SELECT submissionkey FROM ectd_submission WHERE applicationkey = @app", ("app", app));
            // Status key 107 replaces 0 on sequence 0 of the application.
            var response = await Send(HttpMethod.Put, $"/api/ectd/submission/editSubmissionStatus?applicationID={app}&oldSeqNumber=0&newSubmissionStatusKey=107&oldSubmissionStatusKey=0");
            Assert.Equal("true", await response.Content.ReadAsStringAsync());
            // Exactly one history row records the change, with resource id
            // AuditTrail.Submission.Modified.3 and Status as its first parameter.
            Assert.Equal(1L, Sql("SELECT count(*) FROM ectd_submissionhistory WHERE submissionkey = @sub AND stringresourceid = 'AuditTrail.Submission.Modified.3' AND param0 = 'Status'", ("sub", sub)));
        }

        [Fact]
        public async Task AStaleSectionLockIsReleasedWhenTheApplicationIsOpenedForEdit()
        {
            long app = NewApplication();
            long sub = (long)Sql("SELECT submissionkey FROM ectd_submission WHERE applicationkey = @app", ("app", app));
            // The lock is one day old, on folder node 1, by user 1, in this application's only
            // submission.
            long stale = (long)Sql("INSERT INTO ectd_foldernodelock (foldernodekey, submissionkey, lockby, lockdate) VALUES (1, @sub, 1, now() - interval '1 day') RETURNING foldernodelockkey", ("sub", sub));
            // The open itself stops further on, as before; the stale lock is released first.
            await Send(HttpMethod.Get, $"/api/ectd/application/{app}/4");
            // The lock row is gone.
            Assert.Equal(0L, Sql("SELECT count(*) FROM ectd_foldernodelock WHERE foldernodelockkey = @lock", ("lock", stale)));
        }

        [Fact]
        public async Task AnOpenThatFailsAnswers500WithoutTheException()
        {
            // Opening a new application with 4 in the path fails.
            var response = await Send(HttpMethod.Get, $"/api/ectd/application/{NewApplication()}/4");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            // The 500 body does not carry the exception's stack trace.
            Assert.DoesNotContain("StackTrace", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ASequenceIsDetachedAndAttachedAgain()
        {
            // The admin grant gives the sequence-management route every privilege.
            AsNewUser(true);
            long app = NewApplication();
            long sub = (long)Sql("SELECT submissionkey FROM ectd_submission WHERE applicationkey = @app", ("app", app));
            // Two passes: detach and expect 1 stored, then attach and expect 0. Passes run in
            // order, so the second one undoes the first.
            foreach (var (detached, stored) in new[] { (true, 1L), (false, 0L) })
            {
                // bool.ToString gives True or False; ToLower turns it into a JSON literal.
                var response = await Send(HttpMethod.Post, $"/api/ectd/sequencemanagement/applySequenceManagement?applicationID={app}",
                    $"[{{\"id\":{sub},\"sequence\":\"0000\",\"isDetached\":{detached.ToString().ToLower()},\"status\":0}}]");
                // The answer is a serialised pair whose first item is true and second is false.
                Assert.StartsWith("{\"item1\":true,\"item2\":false", await response.Content.ReadAsStringAsync());
                // stored is a long, so Assert.Equal passes only when isdetached comes back as a
                // bigint.
                Assert.Equal(stored, Sql("SELECT isdetached FROM ectd_submission WHERE submissionkey = @sub", ("sub", sub)));
            }
        }

        [Fact]
        public async Task ALifeCycleRunEndsWhenACheckedLeafsSourceIsNeverReplaced()
        {
            // An admin user, whose name is the key of the cache manager below.
            string user = (string)Sql("SELECT username FROM velvovo_usergroup WHERE userkey = @key", ("key", AsNewUser(true)));
            long app = NewApplication();
            long sub = (long)Sql("SELECT submissionkey FROM ectd_submission WHERE applicationkey = @app", ("app", app));
            // The opened sequence's tree holds the selected leaf 1 and leaves 2 and 3; leaf 3 links to leaf 2,
            // whose own node is left unchecked, so leaf 2 gets no replacement.
            var root = new VELTATIA.TRS.API.eCTD.Plugin.Business.EctdTreeNode();
            // Leaves 1 to 3 become tree nodes under one root, each tagged with a leaf object of
            // the same id.
            foreach (long id in new long[] { 1, 2, 3 })
            {
                root.Nodes.Add(new VELTATIA.TRS.API.eCTD.Plugin.Business.EctdTreeNode { ID = id, Tag = new VELTATIA.TRS.Common.Core.Logic.LeafObject { ID = id } });
            }
            ((VELTATIA.TRS.Cache.ICacheFactory)_factory.Services.GetService(typeof(VELTATIA.TRS.Cache.ICacheFactory)))
                .GetCacheManager(user, typeof(VELTATIA.TRS.API.eCTD.Plugin.Business.ApplicationExplorer).FullName)
                .AddOrUpdate($"IEctdApplication_app_{app}_sub_{sub}_currentTreeNodes", root);

            // The body nests leaf 1, then ancestor 2 without checkedState, then ancestor 3 marked
            // checked.
            var run = Send(HttpMethod.Post, $"/api/ectd/AutoLifeCycle/performLifeCycle?applicationKey={app}&submissionKey={sub}",
                "[{\"leafID\":\"1\",\"ancestorID\":\"10\",\"child\":[{\"ancestorID\":\"2\",\"parentLeafID\":\"1\",\"child\":[{\"checkedState\":true,\"ancestorID\":\"3\",\"parentLeafID\":\"2\",\"child\":[]}]}]}]");
            // WhenAny finishes with whichever task ends first; Assert.Same requires the run to end
            // within 60 seconds, whatever status it answers.
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(60))));
        }

        [Fact]
        public async Task ACompileJobWhoseOptionsFailAnswers500AndTheProgramStaysUp()
        {
            // Admin grants on the products, plus the grant on the submission below.
            long user = AsNewUser(true);
            long app = NewApplication();
            long sub = (long)Sql("SELECT submissionkey FROM ectd_submission WHERE applicationkey = @app", ("app", app));
            // The submission grant has privilege 1L << 30, which is 1073741824.
            Sql("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) VALUES (@sub, 4, @user, @compile, 1)", ("sub", sub), ("user", user), ("compile", 1L << 30));
            // The same custom attribute twice, with an output location set.
            var response = await Send(HttpMethod.Post, "/api/ectd/sectionvalidate",
                $"{{\"jobType\":\"CompileLeaf\",\"applicationId\":{app},\"submissionId\":{sub},\"compileOutputLocation\":\"out\",\"customAttributes\":[{{\"dmsAttribute\":\"title\",\"value\":\"a\"}},{{\"dmsAttribute\":\"title\",\"value\":\"b\"}}],\"selectedLeafCompile\":[{{\"id\":7,\"sequence\":\"0000\",\"href\":\"m1/cover.pdf\"}}]}}");
            // The request fails with 500 and the host stays up for the assertion that follows.
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            // No job was queued for the submission, so the failure came before the queue write.
            Assert.Equal(0L, Sql("SELECT count(*) FROM velvovo_jobqueue WHERE subitemkey = @sub", ("sub", sub)));
        }
        #endregion

        #region Attribute mapping, audit trail, dossier widget, XML metadata
        [Fact]
        public async Task TheDmsAttributesOfAFileAreMappedToItsEctdAttributes()
        {
            long user = AsNewUser();
            // One unique suffix names both the DMS volume and the attribute, for example
            // ectd-map-1a2b3c4d and title-ectd-map-1a2b3c4d.
            string volume = "ectd-map-" + Guid.NewGuid().ToString("N").Substring(0, 8), attribute = "title-" + volume;
            // The File System DMS's root, as the program read it at its start.
            var folder = System.IO.Path.Combine(VELTATIA.TRS.WCF.DMS.Implementation.FileSystem.FileSystemDmsRepository.Root, volume, "m1");
            // The file-system DMS serves the volume from this folder under its root.
            System.IO.Directory.CreateDirectory(folder);
            // The file content is only a PDF header, because the mapping reads the file name and
            // not the content.
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "cover.pdf"), "%PDF-1.4");
            // The database function maps the user to the volume on the File System DMS under the
            // account name tester.
            Sql("SELECT spvelvovousermappinginsert(@user, 'File System', @volume, 'tester', null)", ("user", user), ("volume", volume));
            // A mapping from the attribute to object_name for file documents on this volume.
            Sql("INSERT INTO velvovo_attrmapping (maptype, isiattr, dmsattr, dmsattrtype, dms, volume, doctype, inherit, productkey) VALUES (1, @attribute, 'object_name', 0, 'File System', @volume, 'file', 0, 1)",
                ("attribute", attribute), ("volume", volume));
            try
            {
                // The space in File System is escaped as %20, and objectId is the path inside the
                // volume.
                var response = await Send(HttpMethod.Get, $"/api/ectd/attributemapping/dms-ectd-mapping?driver=File%20System&volume={volume}&objectId=m1/cover.pdf");
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                // The mapped attribute takes the file's object name, cover.pdf.
                Assert.Contains($"{{\"name\":\"{attribute}\",\"value\":\"cover.pdf\"}}", await response.Content.ReadAsStringAsync());
            }
            finally
            {
                Sql("DELETE FROM velvovo_attrmapping WHERE velvovoattr = @attribute", ("attribute", attribute));
            }
        }

        [Fact]
        public async Task TheHistoriesOfAnApplicationAndOfALeafAreListed()
        {
            // The leaf key is random in the range 800000000 to 899999999; its history row needs no
            // leaf row to exist.
            long app = NewApplication(), leaf = 800000000 + new Random().Next(100000000);
            // One created row for the application, made by creator.
            Sql("INSERT INTO ectd_applicationhistory (applicationkey, actioncode, username, actiondate, stringresourceid, param0) VALUES (@app, 1, 'creator', now(), 'AuditTrail.Application.Created', 'app')", ("app", app));
            // One created row for the leaf, made by author.
            Sql("INSERT INTO ectd_leafnodehistory (leafnodekey, actioncode, username, actiondate, stringresourceid, param0) VALUES (@leaf, 1, 'author', now(), 'AuditTrail.Leaf.Created', 'cover.pdf')", ("leaf", leaf));
            try
            {
                // The object type in the path picks which history table is read, so each answer
                // holds only its own row.
                var history = Newtonsoft.Json.Linq.JArray.Parse(await (await Send(HttpMethod.Get, $"/api/ectd/audittrail/{app}/Application")).Content.ReadAsStringAsync());
                Assert.Equal("creator", (string)Assert.Single(history)["actionBy"]);
                history = Newtonsoft.Json.Linq.JArray.Parse(await (await Send(HttpMethod.Get, $"/api/ectd/audittrail/{leaf}/LeafNode")).Content.ReadAsStringAsync());
                Assert.Equal("author", (string)Assert.Single(history)["actionBy"]);
            }
            finally
            {
                // Only the leaf history is deleted, since the application history belongs to an
                // application of this test alone.
                Sql("DELETE FROM ectd_leafnodehistory WHERE leafnodekey = @leaf", ("leaf", leaf));
            }
        }

        /// <summary>
        /// A user of its own with an application that the dossier widget describes (a regional EU template on
        /// its sequence), kept in the user's widget list (recent-dossiers or pinned-dossiers) as the widget
        /// writes it; returns the application key.
        /// </summary>
        private long NewWidgetDossier<T>(string list, Func<int, T> entry)
        {
            // A fresh user, whose name keys the registry entry below.
            string user = (string)Sql("SELECT username FROM velvovo_usergroup WHERE userkey = @key", ("key", AsNewUser()));
            long app = NewApplication();
            // A regional EU template, version 3.1, for the dossier to report.
            long template = (long)Sql("INSERT INTO ectd_template (templatename, category, type, version) VALUES ('eu regional', 'REGIONAL', 'EU', '3.1') RETURNING templatekey");
            // The template is tied to the application's only submission through a node group, so
            // the widget finds the region and one sequence.
            Sql("INSERT INTO ectd_nodegroup (submissionkey, templatekey) SELECT submissionkey, @template FROM ectd_submission WHERE applicationkey = @app", ("template", template), ("app", app));
            // The User Logon registry holds the per-user widget lists.
            var registry = ((IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer))).Resolve<VELTATIA.TRS.Common.Core.Logic.RegistryFactory>().CreateRegistry("User Logon");
            var text = new System.IO.StringWriter();
            // T comes from the lambda's result, so the serializer writes the model type the widget
            // expects. The cast to int would cut keys above int.MaxValue.
            new System.Xml.Serialization.XmlSerializer(typeof(T)).Serialize(text, entry((int)app));
            // The value name 0. followed by the application key, and the serialized model as its
            // data, in the named widget list.
            registry.Users.CreateSubKey(user).CreateSubKey("Dossiers.Widget").CreateSubKey(list).SetValue("0." + app, text.ToString());
            // Save writes the registry so that the host reads the entry.
            registry.Save();
            return app;
        }

        /// <summary>
        /// Every call reads the widget anew, so each assertion sees the state after the call before
        /// it.
        /// </summary>
        private async Task<Newtonsoft.Json.Linq.JObject> DossierWidget() =>
            Newtonsoft.Json.Linq.JObject.Parse(await (await Send(HttpMethod.Get, "/api/ectd/widget")).Content.ReadAsStringAsync());

        [Fact]
        public async Task ThePinnedDossiersOfTheUserAreListedWithTheirNames()
        {
            // A pinned entry for the new application with the current time.
            long app = NewWidgetDossier("pinned-dossiers", key => new VELTATIA.TRS.API.Core.Models.PinDossiersModel { ApplicationKey = key, PinDate = DateTime.Now });

            var pinned = Assert.Single((await DossierWidget())["pinDossiersWidgetModel"]);
            Assert.Equal(app, (long)pinned["applicationKey"]);
            Assert.Equal(Sql("SELECT applicationname FROM ectd_application WHERE applicationkey = @app", ("app", app)), (string)pinned["applicationName"]);
            Assert.Equal("EU", (string)pinned["region"]);
            // One sequence, from the application's only submission.
            Assert.Equal(1, (int)pinned["sequences"]);
        }

        [Fact]
        public async Task ARecentDossierIsListedAndPinnedWithinTheUsersWidgetLimits()
        {
            long app = NewWidgetDossier("recent-dossiers", key => new VELTATIA.TRS.API.Core.Models.RecentDossiersModel { ApplicationKey = key, RecentDate = DateTime.Now });
            // Both lists are given a limit of 5 records for this user, and the dashboard answers
            // true.
            Assert.Equal("true", await (await Send(HttpMethod.Post, "/api/dashboard", "[{\"name\":\"recent-dossiers\",\"records\":5},{\"name\":\"pinned-dossiers\",\"records\":5}]")).Content.ReadAsStringAsync());

            // The recent entry written by NewWidgetDossier is listed.
            Assert.Equal(app, (long)Assert.Single((await DossierWidget())["recentDossiersWidgetModel"])["applicationKey"]);
            // The update call for this application with pin false answers true.
            Assert.Equal("true", await (await Send(HttpMethod.Post, "/api/ectd/widget/updatedossiers", $"{{\"applicationKey\":{app},\"productId\":0,\"pin\":false}}")).Content.ReadAsStringAsync());
            // The application now shows in the pinned list.
            Assert.Equal(app, (long)Assert.Single((await DossierWidget())["pinDossiersWidgetModel"])["applicationKey"]);
        }

        [Fact]
        public async Task TheXmlMetadataRoutesStopWithoutARegionalPackage()
        {
            // The form-type descriptive objects answer an empty array without a package.
            Assert.Equal("[]", await (await Send(HttpMethod.Get, "/api/ectd/xmlmetadata/EU/3.1/form-type/descriptiveobjects")).Content.ReadAsStringAsync());
            // Support-compatible data fails with 500 without a package.
            Assert.Equal(HttpStatusCode.InternalServerError, (await Send(HttpMethod.Get, "/api/ectd/xmlmetadata/EU/3.1/supportcompatibledata")).StatusCode);
        }

        [Fact]
        public async Task AFailedSupportCompatibleMetadataReadShowsNoStackTrace()
        {
            var response = await Send(HttpMethod.Get, "/api/ectd/xmlmetadata/EU/3.1/supportcompatibledata");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            // The 500 body does not carry a stack trace.
            Assert.DoesNotContain("StackTrace", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AMetadataTitleTakesThePlainLettersOfItsAccentedOnes()
        {
            // Accents are dropped, letters are lowercased and the space becomes a hyphen: Résumé
            // Ärzte gives resume-arzte.
            Assert.Equal("resume-arzte", await (await Send(HttpMethod.Get, "/api/ectd/MetaData/formattitle?title=" + Uri.EscapeDataString("Résumé Ärzte"))).Content.ReadAsStringAsync());
        }
        #endregion

        #region Read under the names they are written
        [Fact]
        public async Task TheSavedExtendedAccessOfAUserReadsBack()
        {
            // An admin user, whose own key is named in the access set below.
            long user = AsNewUser(true);
            long app = NewApplication();
            long submission = (long)Sql("SELECT submissionkey FROM ectd_submission WHERE applicationkey = @app", ("app", app));
            // User security type 1, with one leaf member (key 11) and one folder member (key 21),
            // each with value 3.
            Assert.Equal("true", await (await Send(HttpMethod.Put, "/api/ectd/Explorer/extended-access",
                $"{{\"applicationId\":{app},\"submissionId\":{submission},\"securityType\":1,\"securityKey\":\"{user}\",\"data\":{{\"leafMember\":[{{\"key\":\"11\",\"value\":3}}],\"folderMember\":[{{\"key\":\"21\",\"value\":3}}]}}}}")).Content.ReadAsStringAsync());

            // Read back for the same submission and user key; the last path segment is false.
            var access = Newtonsoft.Json.Linq.JObject.Parse(await (await Send(HttpMethod.Get, $"/api/ectd/Explorer/extended-access/{submission}/{user}/false")).Content.ReadAsStringAsync());
            Assert.Equal("11", (string)Assert.Single(access["leafMember"])["key"]);
            // Each member list holds exactly the one key that was saved.
            Assert.Equal("21", (string)Assert.Single(access["folderMember"])["key"]);
        }

        [Fact]
        public async Task TheLogOfAJobOfAnUnlicensedRegionHoldsTheRefusal()
        {
            // Job type 2 whose options name region EU with DTD version 3.0.4. No process-log row
            // is written for it.
            long job = (long)Sql("INSERT INTO velvovo_jobqueue (jobtype, jobstatus, options, error, warning, information) VALUES (2, 0, '<eCTDXPress version=\"2.2\"><Region value=\"EU\" /><RegionalDtdVersion value=\"3.0.4\" /></eCTDXPress>', 0, 0, 0) RETURNING jobkey");
            var row = Assert.Single(Newtonsoft.Json.Linq.JArray.Parse(await (await Send(HttpMethod.Get, $"/api/ectd/job/LogById/{job}")).Content.ReadAsStringAsync()));
            // The log route answers with one row all the same: the unsupported-licence message.
            Assert.Equal("Error.ProcessLog.UnsupportLicense.1", (string)row["format"]);
            // Its only parameter is the region from the job options.
            Assert.Equal("EU", (string)Assert.Single(row["params"]));
        }
        #endregion
    }
}
