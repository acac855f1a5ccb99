/*
 * Drives the Admin plugin's HTTP routes in an in-process host started from Program, and checks
 * their answers against rows the tests write or read directly in PostgreSQL. Each test instance
 * derives its own factory that carries the token signing key. Every request goes through Send,
 * which signs a short-lived JWT whose sid claim is the acting user held in _sid. AsNewUser inserts
 * a user row, optionally with ACL entries set to long.MaxValue, and replaces _sid, so the order of
 * calls decides who acts; some tests switch users midway. Sql uses the host's own connection
 * string, so setup rows and route answers share one database, and GUID fragments keep names from
 * colliding across runs.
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
using Microsoft.IdentityModel.Tokens;
using Unity;
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Cryptography;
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
        /// <summary>
        /// The constructor hands this to the host as Tokens:Key and Send signs every token with it,
        /// so the two always agree. Its 64 ASCII characters encode to 64 bytes, a 512-bit key for
        /// the HMAC-SHA512 signature.
        /// </summary>
        private const string Key = "admin-route-tests-signing-key-of-sixty-four-characters-000000000";

        /// <summary>
        /// A factory derived per test instance from the shared class fixture; every Send, every Sql
        /// call and the container lookup go through it, so they all see the host configured with
        /// the key above.
        /// </summary>
        private readonly WebApplicationFactory<Program> _factory;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own derived factory and
        /// its own _sid. The last test also calls this constructor directly, passing a factory that
        /// already carries extra settings.
        /// </summary>
        public AdminRouteTests(WebApplicationFactory<Program> factory)
        {
            // WithWebHostBuilder leaves the fixture itself untouched and returns a new factory,
            // whose host reads under Tokens:Key the same constant Send signs with.
            _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("Tokens:Key", Key));
        }

        /// <summary>
        /// Resolves the root Unity container that the host registers as a service, then the child
        /// registered in it under the name "Admin Plugin". Only the package test reads it, to
        /// resolve business types and licences.
        /// </summary>
        private IUnityContainer AdminContainer =>
            ((IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer))).Resolve<IUnityContainer>("Admin Plugin");

        /// <summary>
        /// The sid every request carries until AsNewUser replaces it. It starts as whatever
        /// Db.DbTestSettings.NewUser returns, so tests that never call AsNewUser, such as the
        /// privilege Theory, act with that value.
        /// </summary>
        private string _sid = Db.DbTestSettings.NewUser();

        /// <summary>
        /// A user row of its own (no privileges); the later calls of the test send its key as their sid.
        /// </summary>
        private object Sql(string sql, params (string, object)[] parameters)
        {
            // Reads the connection string from the host's own configuration, so rows inserted here
            // land in the same database the routes query; every call opens and closes a connection
            // of its own.
            var settings = (Microsoft.Extensions.Configuration.IConfiguration)_factory.Services.GetService(typeof(Microsoft.Extensions.Configuration.IConfiguration));
            using (var connection = new Npgsql.NpgsqlConnection(settings["ConnectionStrings:TRS50"]))
            {
                connection.Open();
                // Parameters are bound by name with AddWithValue, so each one's database type
                // follows the CLR type of its value; this is why one caller casts its value to int
                // before passing it.
                var command = new Npgsql.NpgsqlCommand(sql, connection);
                foreach (var (name, value) in parameters)
                {
                    command.Parameters.AddWithValue(name, value);
                }

                // ExecuteScalar yields the first column of the first row: the RETURNING key of an
                // insert, a count or a selected field, and null for a statement that returns no
                // rows, which those callers discard. Callers that cast with (long) need a bigint
                // column; count(*) is bigint in PostgreSQL, which is why the remaining-status
                // check compares with 2L.
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Inserts a user/group row with the given type and with status and flags at 0, and returns
        /// its new key. The tests pass 1 for a user and 2 for a group, the same numbers they write
        /// as childtype 1 and parenttype 2 into velvovo_objecttree when making a user a member.
        /// </summary>
        private long NewUserRow(int type, string name) =>
            (long)Sql("INSERT INTO velvovo_usergroup (type, username, status, isdeleted, issystem, usercategory) VALUES (@type, @name, 0, 0, 0, 0) RETURNING userkey", ("type", type), ("name", name));

        /// <summary>
        /// A user row of its own, with every administration privilege (on ISM and eCTD) or with none; the later
        /// calls of the test send its key as their sid.
        /// </summary>
        private long AsNewUser(bool admin = false)
        {
            // Eight hex characters of a new GUID keep names unique across tests and runs; the
            // "admin-tests-" prefix is what the history tests later expect at the start of
            // actionBy.
            long key = NewUserRow(1, "admin-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            if (admin)
            {
                // One ACL entry per product named ISM or Ectd, with object type 17 and both
                // objectkey and productkey set to the product's key. The privilege is
                // long.MaxValue, 0x7FFFFFFFFFFFFFFF, so every bit below the sign bit is set and
                // any single privilege flag tested against it is present.
                Sql("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) SELECT productkey, 17, @key, @all, productkey FROM velvovo_products WHERE productname IN ('ISM', 'Ectd')",
                    ("key", key), ("all", long.MaxValue));
            }

            // From here on Send acts as this user. Some tests call AsNewUser twice to switch users
            // midway, and one calls it inside an interpolated route so the new key is both the
            // actor and the subject of the request.
            _sid = key.ToString();
            return key;
        }

        /// <summary>
        /// Builds and sends one request as the user in _sid. Each call seeds the session cache
        /// entry, signs a fresh token and uses a new client, so calls are independent and follow
        /// any change of _sid made between them.
        /// </summary>
        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, string json = null)
        {
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            // The token's SessionId claim names this same cache key; writing the entry before
            // every request means it is present whenever the request is handled, whatever happened
            // to it since the last call.
            cache.SetString("admin-session", "admin-session");
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            // Only sid changes between requests; the other claims are the same for every call and
            // every user.
            var claims = new[] { new Claim("SessionId", "admin-session"), new Claim("sid", _sid), new Claim("nameid", "tester"), new Claim("website", "local"), new Claim("typ", "1") };
            var request = new HttpRequestMessage(method, path);
            // No issuer or audience is set; the token is valid from now for five minutes, which
            // covers a single request, and the header carries its compact serialized form after
            // "Bearer ".
            request.Headers.Add("Authorization", "Bearer " + new JwtSecurityTokenHandler().WriteToken(
                new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials)));
            // GET and DELETE calls pass no json and go out without a body; any JSON given is sent
            // as UTF-8 with the application/json type.
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            // CreateClient returns a client wired to this factory's in-memory server; the first
            // call on a factory starts its host.
            return await _factory.CreateClient().SendAsync(request);
        }

        #region Folders
        /// <summary>
        /// Walks one folder through add, list, rename and delete, every route with the trailing
        /// true segment; the random suffix keeps the name apart from folders left by other runs.
        /// </summary>
        [Fact]
        public async Task ACopyFolderIsAddedListedRenamedAndDeleted()
        {
            string name = "copy-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The JSON name is padded with a space on each side and the path decodes to FS:\vol\
            // followed by the name; the listing below expects the name without the spaces.
            var added = await Send(HttpMethod.Post, "/api/admin/foldermanagement/AddFolderData/true", $"{{\"valueName\":\" {name} \",\"stringValue\":\"FS:\\\\vol\\\\{name}\"}}");
            Assert.Equal("true", await added.Content.ReadAsStringAsync());

            var listed = await (await Send(HttpMethod.Get, "/api/admin/foldermanagement/GetFolderData/true")).Content.ReadAsStringAsync();
            // The match ignores case, so only the trimmed name's presence is checked, not its
            // casing.
            Assert.Contains($"\"valueName\":\"{name}\"", listed, StringComparison.OrdinalIgnoreCase);
            // The C# literal ends in four escaped backslashes and a quote, a JSON-escaped single
            // backslash before the closing quote: the path given as FS:\vol\copy-1a2b3c4d must be
            // listed as FS:\vol\copy-1a2b3c4d\ with a trailing backslash.
            Assert.Contains($"{name}\\\\\"", listed);

            // Renames the folder picked by selectedFolder to name-2 with a matching new path; the
            // body true means the change was applied.
            var modified = await Send(HttpMethod.Put, "/api/admin/foldermanagement/ModifyFolderData/true", $"{{\"selectedFolder\":\"{name}\",\"valueName\":\"{name}-2\",\"stringValue\":\"FS:\\\\vol\\\\{name}-2\"}}");
            Assert.Equal("true", await modified.Content.ReadAsStringAsync());

            // Deleting under the new name answers OK only if the rename took effect.
            var deleted = await Send(HttpMethod.Delete, $"/api/admin/foldermanagement/DeleteFolderData/true?name={name}-2");
            Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
            // Both the old and the new name contain name, so one DoesNotContain covers the
            // original and the renamed folder.
            Assert.DoesNotContain(name, await (await Send(HttpMethod.Get, "/api/admin/foldermanagement/GetFolderData/true")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AFolderWithAnEmptyNameOrATakenNameDoesNotValidate()
        {
            // A name that is only a space fails validation, and the answer carries code "1" as a
            // quoted string.
            var empty = await Send(HttpMethod.Post, "/api/admin/foldermanagement/CheckValidation/false", "{\"valueName\":\" \",\"stringValue\":\"FS:\\\\out\"}");
            Assert.Contains("\"1\"", await empty.Content.ReadAsStringAsync());

            string name = "out-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Adds a real folder so the next check has something to collide with; this answer is
            // not checked.
            await Send(HttpMethod.Post, "/api/admin/foldermanagement/AddFolderData/false", $"{{\"valueName\":\"{name}\",\"stringValue\":\"FS:\\\\{name}\"}}");
            // The upper-cased name and the path with a trailing backslash still collide with that
            // folder: the answer must hold both codes "3" and "4", e.g. OUT-1A2B3C4D with
            // FS:\out-1a2b3c4d\ against out-1a2b3c4d with FS:\out-1a2b3c4d.
            var taken = await (await Send(HttpMethod.Post, "/api/admin/foldermanagement/CheckValidation/false", $"{{\"valueName\":\"{name.ToUpperInvariant()}\",\"stringValue\":\"FS:\\\\{name}\\\\\"}}")).Content.ReadAsStringAsync();
            Assert.Contains("\"3\"", taken);
            Assert.Contains("\"4\"", taken);
            // The modify check with the selected folder's own name and path as the new values
            // reports no code at all; an empty object is the no-conflict answer.
            var itself = await (await Send(HttpMethod.Post, "/api/admin/foldermanagement/CheckValidtionModify/false", $"{{\"selectedFolder\":\"{name}\",\"valueName\":\"{name}\",\"stringValue\":\"FS:\\\\{name}\"}}")).Content.ReadAsStringAsync();
            Assert.Equal("{}", itself);
        }

        [Fact]
        public async Task DeletingAnUnknownFolderFails()
        {
            // No folder has that name, and the route answers 500 rather than a false body.
            var response = await Send(HttpMethod.Delete, "/api/admin/foldermanagement/DeleteFolderData/true?name=no-such-folder");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        }
        #endregion

        #region Metadata and statuses
        [Fact]
        public async Task AMetadataValueIsCreatedListedHiddenAndDeleted()
        {
            // A metadata name of its own per run, so the listings below hold only this test's
            // values.
            string name = "Dosage Form " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var created = await (await Send(HttpMethod.Post, "/api/admin/metadatamanagement/CreateMetadataValue", $"{{\"metadataName\":\"{name}\",\"metadataValue\":\"tablet\"}}")).Content.ReadAsStringAsync();
            // The create answer is an object whose id the later update and delete address; a
            // positive id shows a row was made.
            long id = Newtonsoft.Json.Linq.JObject.Parse(created).Value<long>("id");
            Assert.True(id > 0);

            // Changes the value from tablet to capsule and hides it in one call; the listing must
            // then show the two fields side by side in that order.
            await Send(HttpMethod.Post, "/api/admin/metadatamanagement/UpdateMetadataValue", $"{{\"id\":{id},\"metadataName\":\"{name}\",\"metadataValue\":\"capsule\",\"isHidden\":true}}");
            // Uri.EscapeDataString turns the spaces in the name into %20 so it fits in one path
            // segment.
            var listed = await (await Send(HttpMethod.Get, "/api/admin/metadatamanagement/" + Uri.EscapeDataString(name))).Content.ReadAsStringAsync();
            Assert.Contains("\"metadataValue\":\"capsule\",\"isHidden\":true", listed);

            // Deletion goes through POST with the id in the path; afterwards the listing for the
            // name is an empty array.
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
            // Only the shape is checked: OK and a JSON array, whatever statuses the database
            // holds.
            Assert.StartsWith("[", await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Three statuses of its own: one held by a submission, one by a viewer comment and one
        /// held by nothing; the listing and the delete action must treat the first two as in use.
        /// </summary>
        [Fact]
        public async Task ASubmissionStatusThatASubmissionOrAViewerCommentHoldsIsInUseAndNotDeleted()
        {
            // Each call inserts a custom status of type Submission Status under a random name and
            // returns its key.
            long Status() => (long)Sql("INSERT INTO velvovo_customstatus (statusname, statustype, issystem) VALUES (@name, 'Submission Status', 0) RETURNING customstatuskey",
                ("name", "status-" + Guid.NewGuid().ToString("N").Substring(0, 8)));
            long bySubmission = Status(), byComment = Status(), free = Status();
            Sql("INSERT INTO ectd_submission (status) VALUES (@status)", ("status", bySubmission));
            // commentstatus gets an int while the other keys stay long, so this parameter is bound
            // as a 32-bit integer.
            Sql("INSERT INTO vwr_ectd_comment (commentstatus) VALUES (@status)", ("status", (int)byComment));

            var listed = Newtonsoft.Json.Linq.JArray.Parse(await (await Send(HttpMethod.Get, "/api/admin/submissionstatus/GetStatusManagementList")).Content.ReadAsStringAsync());
            // Single demands each key appear exactly once in the listing. allowAction must be 2
            // for both statuses in use and 0 for the free one, read in the order bySubmission,
            // byComment, free.
            Assert.Equal(new[] { 2, 2, 0 }, new[] { bySubmission, byComment, free }.Select(id => listed.Single(s => (long)s["id"] == id).Value<int>("allowAction")));
            foreach (var (id, deleted) in new[] { (bySubmission, "false"), (byComment, "false"), (free, "true") })
            {
                // One status per request, with action 3; the answer is "false" for each status in
                // use and "true" only for the free one.
                var response = await Send(HttpMethod.Post, "/api/admin/submissionstatus/SaveStatusManagement", $"[{{\"id\":{id},\"action\":3}}]");
                Assert.Equal(deleted, await response.Content.ReadAsStringAsync());
            }
            // Two of the three rows remain: the false answers left their statuses in place and the
            // true one removed only the free status.
            Assert.Equal(2L, Sql("SELECT count(*) FROM velvovo_customstatus WHERE customstatuskey IN (@a, @b, @c)", ("a", bySubmission), ("b", byComment), ("c", free)));
        }
        #endregion

        #region Clusters
        [Fact]
        public async Task TheClusterListAnswersFromTheRegistry()
        {
            var response = await Send(HttpMethod.Get, "/api/admin/clusteragentserver/GetClusterAll");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // As with the status list, only an OK array is required; no cluster rows are set up.
            Assert.StartsWith("[", await response.Content.ReadAsStringAsync());
        }
        #endregion

        #region Privileges and licence
        /// <summary>
        /// No AsNewUser runs, so each route is called with the sid the field started with, and a
        /// body only where the route takes one; every route must answer 401 whatever the numbers in
        /// its path.
        /// </summary>
        [Theory]
        [InlineData("GET", "/api/admin/healthmonitor")]
        [InlineData("DELETE", "/api/admin/healthmonitor/1")]
        [InlineData("GET", "/api/admin/usersandgroups/1/1/false")]
        [InlineData("POST", "/api/admin/admindomains/AddNewDomain", "{}")]
        [InlineData("POST", "/api/admin/clusteragentserver/DeleteAgentServer", "[\"agent\"]")]
        [InlineData("POST", "/api/admin/passwordsettings/savePasswordSetting", "[]")]
        [InlineData("GET", "/api/admin/adminexportusersgroups/getExportUsersGroups/1/false/0/false")]
        [InlineData("PUT", "/api/admin/ectdaccess/privilege/Allow/1/1/1", "{}")]
        [InlineData("POST", "/api/admin/adminreports/1/1", "[]")]
        [InlineData("PUT", "/api/admin/publisheraccess/privilege/Allow/4/1/1", "{}")]
        [InlineData("POST", "/api/admin/usersandgroupsprivileges/ISM/1/1", "{}")]
        [InlineData("POST", "/api/admin/adminimportusers/importUsers", "[]")]
        [InlineData("POST", "/api/admin/ssoProfile", "{}")]
        public async Task AdministrationRoutesRefuseAUserWithoutTheAdministrationPrivilege(string method, string path, string body = null)
        {
            // new HttpMethod takes the verb from the data row; body defaults to null for rows that
            // give only two values.
            var response = await Send(new HttpMethod(method), path, body);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact]
        public async Task TheMenuCommandsDenyAUserWithoutTheAdministrationPrivilege()
        {
            var response = await Send(HttpMethod.Post, "/api/admin/adminprivilege/hasAuthorized",
                "[{\"functionality\":\"FolderManagementCommandService\"},{\"functionality\":\"UsersGroupsCommandService\"},{\"functionality\":\"SecuritySettingsCommandService\"}]");
            string body = await response.Content.ReadAsStringAsync();
            // Three menu commands are asked about at once; the answer must hold no true anywhere,
            // so each one is denied.
            Assert.DoesNotContain("true", body);
        }

        [Fact]
        public void ThePackageServesTheBusinessTypesAndALicenceThatRefuses()
        {
            // Resolving from the named child container shows these business types are registered
            // in the plugin's own container.
            Assert.NotNull(AdminContainer.Resolve<FolderManagement>());
            Assert.NotNull(AdminContainer.Resolve<UsersAndGroupsPrivileges>());
            // The licence named ISM refuses a product licence check on null, and the one named
            // Viewer reports no valid number of licences; both must answer false.
            Assert.False(AdminContainer.Resolve<ICSCLicense>("ISM").IsValidProductLicense(null));
            Assert.False(AdminContainer.Resolve<ICSCLicense>("Viewer").IsValidNumberOfLicense());
        }
        #endregion

        #region Settings
        [Fact]
        public async Task APasswordRuleSavedByAnAdministratorIsListed()
        {
            // Saving rules needs the administration privilege, so the acting user switches to a
            // fresh administrator first.
            AsNewUser(admin: true);
            // Random.Next's upper bound is exclusive, so the length is 6 through 29; a value that
            // varies between runs makes it unlikely that a rule stored earlier already matches.
            string length = new Random().Next(6, 30).ToString();
            var saved = await Send(HttpMethod.Post, "/api/admin/passwordsettings/savePasswordSetting", $"[{{\"valueName\":\"Minimum Password\",\"stringValue\":\"{length}\",\"checked\":true}}]");
            Assert.Equal("true", await saved.Content.ReadAsStringAsync());

            var listed = await (await Send(HttpMethod.Get, "/api/admin/passwordsettings/passwordsettings")).Content.ReadAsStringAsync();
            // The rule must come back with exactly the saved value and checked flag, in the same
            // field order.
            Assert.Contains($"{{\"valueName\":\"Minimum Password\",\"stringValue\":\"{length}\",\"checked\":true}}", listed);
        }

        [Fact]
        public async Task AnAttributeMappingIsAddedModifiedListedAndDeleted()
        {
            // A fresh user with no privilege entries; the mapping routes below must still succeed
            // for it.
            AsNewUser();
            string attribute = "attr-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The label is empty and product 1 is the one the listing below reads; the answer is
            // an object carrying the new mapKey.
            var added = await (await Send(HttpMethod.Post, "/api/admin/attributemapping/add-attribute-mapping",
                $"{{\"productKey\":1,\"velvovoAttr\":\"{attribute}\",\"dmsAttr\":\"title\",\"dms\":\"File System\",\"volume\":\"vol\",\"docType\":\"doc\",\"label\":\"\"}}")).Content.ReadAsStringAsync();
            long mapKey = Newtonsoft.Json.Linq.JObject.Parse(added).Value<long>("mapKey");

            // Changes the mapping in place by its key: the attribute gains the -2 suffix and the
            // DMS attribute title becomes subject.
            var modified = await Send(HttpMethod.Put, "/api/admin/attributemapping/modify-attribute-mapping",
                $"{{\"mapKey\":{mapKey},\"productKey\":1,\"velvovoAttr\":\"{attribute}-2\",\"dmsAttr\":\"subject\",\"dms\":\"File System\",\"volume\":\"vol\",\"docType\":\"doc\",\"label\":\"\"}}");
            Assert.Equal(HttpStatusCode.OK, modified.StatusCode);
            Assert.Contains($"\"velvovoAttr\":\"{attribute}-2\",\"dmsAttr\":\"subject\"", await (await Send(HttpMethod.Get, "/api/admin/attributemapping/getAttributeMappingsByProduct/1")).Content.ReadAsStringAsync());
            // Deleting by key answers true; since the renamed attribute starts with the original
            // one, the DoesNotContain after it covers both names.
            Assert.Equal("true", await (await Send(HttpMethod.Delete, $"/api/admin/attributemapping/delete-attribute-mapping?mapKey={mapKey}")).Content.ReadAsStringAsync());
            Assert.DoesNotContain(attribute, await (await Send(HttpMethod.Get, "/api/admin/attributemapping/getAttributeMappingsByProduct/1")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task DeletingAnUnknownAttributeMappingAnswersFalse()
        {
            // A key with no mapping makes the route answer the body false with no error status,
            // unlike the folder and credential deletes.
            var response = await Send(HttpMethod.Delete, "/api/admin/attributemapping/delete-attribute-mapping?mapKey=999999999");
            Assert.Equal("false", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task DmsVolumeOptionsAreSavedAndAnUnknownWebtopAddressIsEmpty()
        {
            AsNewUser();
            var saved = await Send(HttpMethod.Put, "/api/admin/admindmsmanagement/DmsManagement", "{\"dms\":\"File System\"}");
            // Saving only the DMS field, as File System, answers true.
            Assert.Equal("true", await saved.Content.ReadAsStringAsync());

            var webtop = await Send(HttpMethod.Get, "/api/admin/admindmsmanagement/GetWebtopUrlDocumentum/no-such-volume");
            // An unknown volume yields an object whose content is null, not an error.
            Assert.Equal("{\"content\":null}", await webtop.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ABlockedAddressIsListedWithItsBlockTimeInTheUsersTimeZone()
        {
            // The blocked-address list needs an administrator, and this user's key also selects
            // the username under which the time zone is stored below.
            long user = AsNewUser(admin: true);
            // The user works in Tokyo time; the address was blocked just now, stored in server time as a failed login stores it.
            Sql("WITH k AS (INSERT INTO velvovo_registry (parentkey, name) SELECT registrykey, username FROM velvovo_registry, velvovo_usergroup " +
                "WHERE name = 'Users' AND parentkey = 0 AND userkey = @u RETURNING registrykey) INSERT INTO velvovo_registryvalue (registrykey, name, typecode, value) " +
                "SELECT registrykey, 'Time Zone', 18, 'Asia/Tokyo' FROM k", ("u", user));
            string address = "10.77." + new Random().Next(256) + "." + new Random().Next(256);
            var blocked = DateTime.Now;
            // ToString drops fractions of a second, so the value is cut to whole seconds first;
            // otherwise the parsed answer could not equal it. A second is 10,000,000 ticks:
            // 12:34:56.7891234 becomes 12:34:56.
            blocked = blocked.AddTicks(-(blocked.Ticks % TimeSpan.TicksPerSecond));
            // The time is stored as text in the test process's culture, under configname IP
            // Address with the address as valuename.
            Sql("INSERT INTO velvovo_config (configname, valuename, stringvalue) VALUES ('IP Address', @address, @time)", ("address", address), ("time", blocked.ToString()));

            var listed = Newtonsoft.Json.Linq.JArray.Parse(await (await Send(HttpMethod.Get, "/api/admin/blockedip/get-blocked-ip-address")).Content.ReadAsStringAsync());
            // Single both picks out the entry and fails if the address is listed more than once.
            var entry = Assert.Single(listed, b => (string)b["ipAddress"] == address);
            // ConvertTime reads the Local-kind value as server time and shifts it to Tokyo; the
            // answer must be exactly that wall time, e.g. 09:00:00 on a server in UTC becomes
            // 18:00:00.
            Assert.Equal(TimeZoneInfo.ConvertTime(blocked, TimeZoneInfo.FindSystemTimeZoneById("Asia/Tokyo")), (DateTime)entry["blockedDate"]);
        }
        #endregion

        #region DMS credentials
        [Fact]
        public async Task AUserWithoutPrivilegeSeesOnlyItsOwnDmsCredentials()
        {
            long me = AsNewUser();
            var own = await Send(HttpMethod.Post, "/api/admin/dmscredential/GetDmsCredential", $"[{me}]");
            // The fresh user owns no credentials, so its own list is empty.
            Assert.Equal("[]", await own.Content.ReadAsStringAsync());
            var other = await Send(HttpMethod.Post, "/api/admin/dmscredential/GetDmsCredential", $"[{me},1]");
            // Adding key 1 to the request still returns nothing, whatever key 1 holds, for this
            // user without privilege.
            Assert.Equal("[]", await other.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AGroupsDmsCredentialIsListedForItsMembers()
        {
            long me = AsNewUser();
            string group = "dms-group-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Type 2 marks the row as a group, as in every membership these tests set up.
            long groupKey = NewUserRow(2, group);
            Sql("INSERT INTO velvovo_objecttree (parentkey, parenttype, childkey, childtype) VALUES (@group, 2, @me, 1)", ("group", groupKey), ("me", me));

            // The password is sent encrypted with the DMS account as key and stored encrypted with the owner's name.
            string password = new DesEncode("secret", false, "dms-account").EncryptValue;
            // The credential is added under the group's key, not the user's; true means it was
            // stored.
            var added = await Send(HttpMethod.Post, $"/api/admin/dmscredential/AddDmsCredential/{groupKey}", $"{{\"dms\":\"Documentum\",\"volume\":\"docbase\",\"mappedUserName\":\"dms-account\",\"encryptedPassword\":\"{password}\"}}");
            Assert.Equal("true", await added.Content.ReadAsStringAsync());

            var listed = Newtonsoft.Json.Linq.JArray.Parse(await (await Send(HttpMethod.Post, "/api/admin/dmscredential/GetDmsCredentialOfGroupsByUserKey", $"[{me}]")).Content.ReadAsStringAsync());
            // Asking by the member's key returns the group's credential and nothing else, since
            // the fresh user has none of its own.
            var credential = Assert.Single(listed);
            Assert.Equal(group, (string)credential["userName"]);
            // The stored form is compared by encrypting the same secret with the group name, so an
            // answer holding the value as sent would fail here.
            Assert.Equal(new DesEncode("secret", false, group).EncryptValue, (string)credential["encryptedPassword"]);
        }

        [Fact]
        public async Task DeletingADmsCredentialOfAnUnknownUserFails()
        {
            AsNewUser();
            var response = await Send(HttpMethod.Delete, "/api/admin/dmscredential/DeleteDmsCredential/999999999/1");
            // Neither user 999999999 nor a credential of it exists; the route answers 500.
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        }
        #endregion

        #region Health monitor
        [Fact]
        public async Task AMonitoredInstanceIsListedRenamedAndDeleted()
        {
            // The health monitor routes need an administrator, as the privilege Theory shows for
            // their GET and DELETE.
            AsNewUser(admin: true);
            string instance = "node-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The row is made by the database function sphealthmonitorinsert with the current UTC
            // time; its bigint result is the id the routes address.
            long id = (long)Sql("SELECT sphealthmonitorinsert(@name, 1, CAST(now() AT TIME ZONE 'utc' AS timestamp))", ("name", instance));

            // Setting the alias answers OK, and the listing then shows it right after the instance
            // name.
            Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Put, $"/api/admin/healthmonitor/{id}/alias", "{\"alias\":\"primary\"}")).StatusCode);
            Assert.Contains($"\"instanceName\":\"{instance}\",\"alias\":\"primary\"", await (await Send(HttpMethod.Get, "/api/admin/healthmonitor")).Content.ReadAsStringAsync());

            Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Delete, $"/api/admin/healthmonitor/{id}")).StatusCode);
            // The first delete removes the row; the second finds nothing and answers 400, the same
            // status an unknown id gets when renamed in the next test.
            Assert.Equal(HttpStatusCode.BadRequest, (await Send(HttpMethod.Delete, $"/api/admin/healthmonitor/{id}")).StatusCode);
        }

        [Fact]
        public async Task RenamingAnUnknownInstanceFails()
        {
            AsNewUser(admin: true);
            var response = await Send(HttpMethod.Put, "/api/admin/healthmonitor/999999999/alias", "{\"alias\":\"x\"}");
            // No instance has that id, so the alias change answers 400.
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }
        #endregion

        #region eCTD and publisher access
        [Fact]
        public async Task TheEctdAccessFiltersListStatusesRegionsAndPrivilegeLevels()
        {
            AsNewUser(admin: true);
            var filters = await (await Send(HttpMethod.Get, "/api/admin/ectdaccess/filter-list")).Content.ReadAsStringAsync();
            // The filter list is an array of exactly three entries; the pairs Unknown under key
            // 10000 and Deny under key 6 must appear in key/value form.
            Assert.Equal(3, Newtonsoft.Json.Linq.JArray.Parse(filters).Count);
            Assert.Contains("{\"key\":10000,\"value\":\"Unknown\"}", filters);
            Assert.Contains("{\"key\":6,\"value\":\"Deny\"}", filters);
        }

        [Fact]
        public async Task TheEctdAccessTreeOfAUserStartsAtAllRegions()
        {
            long me = AsNewUser(admin: true);
            var root = Newtonsoft.Json.Linq.JObject.Parse(await (await Send(HttpMethod.Get, $"/api/admin/ectdaccess/nodes/regional/1/1/{me}")).Content.ReadAsStringAsync());
            Assert.Equal("All", root.Value<string>("name"));
            // The user's regional tree starts at a node named All, with Unknown among its
            // children.
            Assert.Contains(root["nodes"], n => n.Value<string>("name") == "Unknown");
        }

        [Fact]
        public async Task AnApplicationOfTheEctdAccessTreeListsItsSubmissionsWithTheirRights()
        {
            long me = AsNewUser(admin: true);
            // A new EU application with two submissions, sequence 0 and 1; only the second gets an
            // ACL entry for the user.
            long app = (long)Sql("INSERT INTO ectd_application (applicationname, applicationnumber, applicationtype, creationdate) VALUES (@name, 1, 'EU', now()) RETURNING applicationkey",
                ("name", "admin-app-" + Guid.NewGuid().ToString("N").Substring(0, 8)));
            Sql("INSERT INTO ectd_submission (applicationkey, sequencenumber, status, creationdate) VALUES (@app, 0, 0, now())", ("app", app));
            long granted = (long)Sql("INSERT INTO ectd_submission (applicationkey, sequencenumber, status, creationdate) VALUES (@app, 1, 0, now()) RETURNING submissionkey", ("app", app));
            // Object type 4 with privilege 1 on product 1 gives the user a right on the second
            // submission only.
            Sql("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) VALUES (@sub, 4, @user, 1, 1)", ("sub", granted), ("user", me));

            var node = Newtonsoft.Json.Linq.JObject.Parse(await (await Send(HttpMethod.Get, $"/api/admin/ectdaccess/nodes/submission/Unknown/{app}/1/1/{me}")).Content.ReadAsStringAsync());
            // Sequence numbers 0 and 1 are shown padded to four digits, and in this order.
            Assert.Equal(new[] { "0000", "0001" }, node["nodes"].Select(n => n.Value<string>("name")));
            var submission = node["nodes"].Single(n => n.Value<long>("id") == granted);
            Assert.Equal(app, submission["grantedObject"].Value<long>("applicationKey"));
            // The granted submission carries a grantedObject naming its application and listing
            // Read among its privileges.
            Assert.Contains(submission["grantedObject"]["accessPrivileges"], p => p.Value<string>("privilegeKey") == "Read");
        }

        [Fact]
        public async Task TheCombinedEctdAccessTreeOfAnApplicationListsItsSubmissionsWithTheRightsOfTheUserAndItsGroups()
        {
            long me = AsNewUser(admin: true);
            long group = NewUserRow(2, "ectd-group-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            // The user becomes a member of a new group, so the combined view can add the group's
            // rights to the user's own.
            Sql("INSERT INTO velvovo_objecttree (parentkey, parenttype, childkey, childtype) VALUES (@group, 2, @me, 1)", ("group", group), ("me", me));
            string name = "admin-app-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            long app = (long)Sql("INSERT INTO ectd_application (applicationname, applicationnumber, applicationtype, creationdate) VALUES (@name, 1, 'EU', now()) RETURNING applicationkey", ("name", name));
            long first = (long)Sql("INSERT INTO ectd_submission (applicationkey, sequencenumber, status, creationdate) VALUES (@app, 0, 0, now()) RETURNING submissionkey", ("app", app));
            long second = (long)Sql("INSERT INTO ectd_submission (applicationkey, sequencenumber, status, creationdate) VALUES (@app, 1, 0, now()) RETURNING submissionkey", ("app", app));
            // The group, not the user, gets privilege 2 on the second submission.
            Sql("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) VALUES (@sub, 4, @group, 2, 1)", ("sub", second), ("group", group));

            // The body names the first submission, by id, name 0000 and sequence 0, as the only
            // granted object, with Read as the only privilege.
            var saved = await Send(HttpMethod.Put, $"/api/admin/ectdaccess/privilege/Allow/1/1/{me}/false/true",
                $"{{\"grantedObjects\":[{{\"object\":{{\"id\":{first},\"name\":\"0000\"}},\"targetObjectType\":4,\"region\":\"Unknown\",\"applicationKey\":{app},\"sequenceNumber\":0}}],\"accessPrivileges\":[{{\"privilegeKey\":\"Read\"}}]}}");
            // When the status is not OK the failure message shows the response body.
            Assert.True(saved.StatusCode == HttpStatusCode.OK, await saved.Content.ReadAsStringAsync());
            // The trailing true asks for the combined view of the user and its groups.
            var node = Newtonsoft.Json.Linq.JObject.Parse(await (await Send(HttpMethod.Get, $"/api/admin/ectdaccess/nodes/submission/Unknown/{app}/1/1/{me}/true")).Content.ReadAsStringAsync());
            Assert.Equal(new[] { "Read", "READ", "Enabled" }, node["nodes"][0]["grantedObject"]["accessPrivileges"].Select(p => p.Value<string>("privilegeKey")));
            // The first submission shows the user's saved Read and the second the group's Write,
            // each followed by its upper-case form and Enabled; privilege 2 reads as Write here as
            // privilege 1 read as Read before.
            Assert.Equal(new[] { "Write", "WRITE", "Enabled" }, node["nodes"][1]["grantedObject"]["accessPrivileges"].Select(p => p.Value<string>("privilegeKey")));
        }

        [Fact]
        public async Task RightsSavedOnAnApplicationWithInheritReachItsSubmissions()
        {
            long me = AsNewUser(admin: true);
            string name = "admin-app-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            long app = (long)Sql("INSERT INTO ectd_application (applicationname, applicationnumber, applicationtype, creationdate) VALUES (@name, 1, 'EU', now()) RETURNING applicationkey", ("name", name));
            long sub = (long)Sql("INSERT INTO ectd_submission (applicationkey, sequencenumber, status, creationdate) VALUES (@app, 0, 0, now()) RETURNING submissionkey", ("app", app));
            // The submission already holds Read for the user through a direct ACL entry with
            // privilege 1.
            Sql("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) VALUES (@sub, 4, @user, 1, 1)", ("sub", sub), ("user", me));

            // Saves Write on the application itself, targetObjectType 3, with the trailing true
            // segment of the route.
            var saved = await Send(HttpMethod.Put, $"/api/admin/ectdaccess/privilege/Allow/1/1/{me}/true",
                $"{{\"grantedObjects\":[{{\"object\":{{\"id\":{app},\"name\":\"{name}\"}},\"targetObjectType\":3,\"region\":\"Unknown\",\"applicationKey\":{app}}}],\"accessPrivileges\":[{{\"privilegeKey\":\"Write\"}}]}}");
            Assert.True(saved.StatusCode == HttpStatusCode.OK, await saved.Content.ReadAsStringAsync());
            var node = Newtonsoft.Json.Linq.JObject.Parse(await (await Send(HttpMethod.Get, $"/api/admin/ectdaccess/nodes/submission/Unknown/{app}/1/1/{me}/true")).Content.ReadAsStringAsync());
            Assert.Equal(new[] { "Read", "READ", "Write", "WRITE", "Enabled" }, node["grantedObject"]["accessPrivileges"].Select(p => p.Value<string>("privilegeKey")));
            // Both the application node and its only submission then list Read and Write together:
            // the submission keeps its own Read and gains the Write saved one level up.
            Assert.Equal(new[] { "Read", "READ", "Write", "WRITE", "Enabled" }, node["nodes"][0]["grantedObject"]["accessPrivileges"].Select(p => p.Value<string>("privilegeKey")));
        }

        [Fact]
        public async Task ThePublisherAccessTreeOfAUserStartsAtAllCategories()
        {
            long me = AsNewUser(admin: true);
            // The publisher privilege list includes Owner under key 8.
            Assert.Contains("{\"key\":8,\"value\":\"Owner\"}", await (await Send(HttpMethod.Get, "/api/admin/publisheraccess/privilege/list")).Content.ReadAsStringAsync());
            var root = Newtonsoft.Json.Linq.JObject.Parse(await (await Send(HttpMethod.Get, $"/api/admin/publisheraccess/nodes/publication/4/1/{me}")).Content.ReadAsStringAsync());
            // As in the eCTD tree, the root node is named All.
            Assert.Equal("All", root.Value<string>("name"));
        }

        [Fact]
        public async Task APublisherAccessUpdateWithoutItsObjectsFails()
        {
            long me = AsNewUser(admin: true);
            var response = await Send(HttpMethod.Put, $"/api/admin/publisheraccess/privilege/Allow/4/1/{me}", "{}");
            // An empty object names no objects to grant, and the update answers 500.
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        }

        [Fact]
        public async Task AFailedPublisherAccessUpdateAnswersNoExceptionDetails()
        {
            long me = AsNewUser(admin: true);
            var response = await Send(HttpMethod.Put, $"/api/admin/publisheraccess/privilege/Allow/4/1/{me}", "{}");
            // The same failing request's body must not contain the word stacktrace in any casing.
            Assert.DoesNotContain("stacktrace", (await response.Content.ReadAsStringAsync()).ToLowerInvariant());
        }
        #endregion

        #region Reports
        [Fact]
        public async Task AReportGrantedToAUserIsCheckedInItsReportsUntilRevoked()
        {
            long me = AsNewUser(admin: true);
            // Grants report -1007 to the user, type 1 in the route; the key goes in as a string
            // and comes back below as a number.
            Assert.Equal("true", await (await Send(HttpMethod.Post, $"/api/admin/adminreports/1/{me}", "[{\"key\":\"-1007\",\"checked\":true}]")).Content.ReadAsStringAsync());
            var reports = await (await Send(HttpMethod.Get, $"/api/admin/adminreports/1/{me}/false")).Content.ReadAsStringAsync();
            // The non-combined listing, trailing false, must hold the granted report with its
            // name, product, category and checked flag in exactly this form.
            Assert.Contains("{\"key\":-1007,\"reportName\":\"Report.eCTD.SequenceStatus\",\"product\":\"eCTDXPress\",\"category\":\"Tracking\",\"checked\":true}", reports);
            // Exactly one report is checked, so the grant touched no other report.
            Assert.Single(Newtonsoft.Json.Linq.JArray.Parse(reports), report => (bool)report["checked"]);

            await Send(HttpMethod.Post, $"/api/admin/adminreports/1/{me}", "[{\"key\":\"-1007\",\"checked\":false}]");
            // Sending the same key with checked false revokes it, after which no report is
            // checked.
            Assert.DoesNotContain("\"checked\":true", await (await Send(HttpMethod.Get, $"/api/admin/adminreports/1/{me}/false")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AReportGrantedToAGroupIsCheckedForItsMembersOnlyCombined()
        {
            long me = AsNewUser(admin: true);
            long group = NewUserRow(2, "report-group-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Sql("INSERT INTO velvovo_objecttree (parentkey, parenttype, childkey, childtype) VALUES (@group, 2, @me, 1)", ("group", group), ("me", me));
            // The grant goes to the group, type 2 in the route, not to the user.
            await Send(HttpMethod.Post, $"/api/admin/adminreports/2/{group}", "[{\"key\":\"-1010\",\"checked\":true}]");

            Assert.Contains("{\"key\":-1010,\"reportName\":\"Report.eCTD.SequenceTracking\",\"product\":\"eCTDXPress\",\"category\":\"Tracking\",\"checked\":true}", await (await Send(HttpMethod.Get, $"/api/admin/adminreports/1/{me}/true")).Content.ReadAsStringAsync());
            // The combined listing, trailing true, shows the group's report checked for the
            // member, while the user's own listing has nothing checked.
            Assert.DoesNotContain("\"checked\":true", await (await Send(HttpMethod.Get, $"/api/admin/adminreports/1/{me}/false")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TheReportsOfAnUnknownGroupAreEmptyAndAMissingKeyIsRefused()
        {
            AsNewUser(admin: true);
            Assert.Equal("[]", await (await Send(HttpMethod.Get, "/api/admin/adminreports/2/999999999/false")).Content.ReadAsStringAsync());
            // An unknown group key gives an empty array, while key 0 is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Send(HttpMethod.Get, "/api/admin/adminreports/2/0/false")).StatusCode);
        }
        #endregion

        #region Formatted attributes
        [Fact]
        public async Task TheFormattedAttributesAreListedFromTheRegistry()
        {
            AsNewUser(admin: true);
            var response = await Send(HttpMethod.Get, "/api/admin/formattedattribute/getFormattedAttribute");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Only an OK array is checked; its content depends on the registry.
            Assert.StartsWith("[", await response.Content.ReadAsStringAsync());
        }
        #endregion

        #region Configuration history
        [Fact]
        public async Task APasswordRuleChangeIsInTheConfigurationHistoryOfItsAuthor()
        {
            long me = AsNewUser(admin: true);
            var rules = await (await Send(HttpMethod.Get, "/api/admin/passwordsettings/passwordsettings")).Content.ReadAsStringAsync();
            // The new length must differ from the stored one so that the save is a change: 12, or
            // 13 when 12 is already stored.
            string length = rules.Contains("{\"valueName\":\"Minimum Password\",\"stringValue\":\"12\"") ? "13" : "12";
            await Send(HttpMethod.Post, "/api/admin/passwordsettings/savePasswordSetting", $"[{{\"valueName\":\"Minimum Password\",\"stringValue\":\"{length}\",\"checked\":true}}]");

            // The audit entry is written in the background.
            string history = "[]";
            // Polls up to 50 times at 100 ms, about five seconds, until the history is no longer
            // an empty array.
            for (int i = 0; i < 50 && history == "[]"; i++)
            {
                await Task.Delay(100);
                history = await (await Send(HttpMethod.Get, $"/api/admin/History/GetHistoryList/{me}/Configurations")).Content.ReadAsStringAsync();
            }

            // The fresh author has made exactly one configuration change, so the history holds a
            // single entry.
            var entry = Assert.Single(Newtonsoft.Json.Linq.JArray.Parse(history));
            Assert.StartsWith("AuditTrail.Configuration.Modified.4, Password Settings, Minimum Password, ", (string)entry["action"]);
            // The action reads as resource id and parameters joined by commas, ending with the new
            // length, e.g. ", 13".
            Assert.EndsWith(", " + length, (string)entry["action"]);
            // actionBy is the author's name, which AsNewUser started with admin-tests-.
            Assert.StartsWith("admin-tests-", (string)entry["actionBy"]);
            // The export for the Password Settings section is read as bytes and decoded as UTF-16.
            var export = await (await Send(HttpMethod.Get, $"/api/admin/History/ExportHistory/DatabaseConfigurations/Password Settings/{me}")).Content.ReadAsByteArrayAsync();
            Assert.Contains("Minimum Password", Encoding.Unicode.GetString(export));
            // AsNewUser runs while the route string is built, so a second fresh administrator both
            // sends the request and is its subject; having authored nothing, its history is empty.
            Assert.Equal("[]", await (await Send(HttpMethod.Get, $"/api/admin/History/GetHistoryList/{AsNewUser(admin: true)}/Configurations")).Content.ReadAsStringAsync());
        }
        #endregion

        #region Administration privileges, statuses and archives
        [Fact]
        public async Task TheIsmPrivilegesOfAnAdministratorAreListedAndAnUnknownProductIsRefused()
        {
            long me = AsNewUser(admin: true);
            var privileges = Newtonsoft.Json.Linq.JObject.Parse(await (await Send(HttpMethod.Get, $"/api/admin/usersandgroupsprivileges?product=ISM&secuObjType=1&secuObjKey={me}&isCombined=false")).Content.ReadAsStringAsync());
            // The ISM privileges come back as an object of named flags; AdministratorCreateUsers
            // is set through the long.MaxValue entry that AsNewUser writes.
            Assert.True(privileges.Value<bool>("AdministratorCreateUsers"));

            var unknown = await Send(HttpMethod.Get, $"/api/admin/usersandgroupsprivileges?product=NoSuch&secuObjType=1&secuObjKey={me}&isCombined=false");
            // A product name with no entry is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
        }

        [Fact]
        public async Task OnlyAnAdministratorManagesCommentAndSubmissionStatuses()
        {
            AsNewUser(admin: true);
            var response = await Send(HttpMethod.Get, "/api/admin/adminstatusmanagement/GetPrivileges");
            // An administrator may manage both comment and submission statuses.
            Assert.Equal("[{\"key\":\"comment\",\"value\":true},{\"key\":\"submission\",\"value\":true}]", await response.Content.ReadAsStringAsync());

            // Switches to a user without privilege within the same test; the same call then
            // answers false for both.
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
            // An empty object names no tables: archiveHyperlinks is false and resultMessage is
            // empty.
            Assert.Empty(result["resultMessage"]);
        }
        #endregion

        #region Users and groups
        [Fact]
        public async Task AUserEditedWithAnEmailKeepsIt()
        {
            AsNewUser(admin: true);
            string name = "edited-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The edited row is made directly, so only the edit goes through a route.
            long key = NewUserRow(1, name);
            var edited = await Send(HttpMethod.Put, "/api/admin/adminprofile/editUser", $"{{\"userKey\":{key},\"type\":1,\"userName\":\"{name}\",\"email\":\"{name}@example.com\",\"userCategory\":0}}");
            Assert.Contains("\"status\":\"Success\"", await edited.Content.ReadAsStringAsync());
            // The email is read back from the table, not from a route.
            Assert.Equal(name + "@example.com", Sql("SELECT email FROM velvovo_usergroup WHERE userkey = @key", ("key", key)));
        }

        [Fact]
        public async Task ADeletedUserIsKnownAsDeletedUntilRestored()
        {
            AsNewUser(admin: true);
            string name = "deleted-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            long key = NewUserRow(1, name);
            // Deletion takes the keys in an array and answers true.
            Assert.Equal("true", await (await Send(HttpMethod.Post, "/api/admin/adminprofile/1/deleteUser", $"[{key}]")).Content.ReadAsStringAsync());
            // isDeleted is asked by name and answers result true with the message deleted.
            Assert.Equal("{\"result\":true,\"message\":\"deleted\"}", await (await Send(HttpMethod.Post, "/api/admin/adminprofile/1/isDeleted", $"[\"{name}\"]")).Content.ReadAsStringAsync());

            Assert.Equal("{\"result\":true,\"message\":\"restored\"}", await (await Send(HttpMethod.Put, "/api/admin/adminprofile/1/restoreUser", $"[\"{name}\"]")).Content.ReadAsStringAsync());
            // Once restored by name, isDeleted gives result false with an empty message.
            Assert.Equal("{\"result\":false,\"message\":\"\"}", await (await Send(HttpMethod.Post, "/api/admin/adminprofile/1/isDeleted", $"[\"{name}\"]")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ANewUserOfCategoryZeroIsImportedAsAProductAccount()
        {
            AsNewUser(admin: true);
            string name = "imported-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The import takes the password AES-encrypted with the user name as key; 30 characters fit the
            // default maximum and any minimum the other tests save.
            string password = new AesEncode("Vq7#Lr9$Tz2@Wm5%Kx8^Pn4&Hb6*Jd", false, name).EncryptValue;
            // One user of type 1 and category 0 is imported; the answer pairs the name with
            // Success.
            var imported = await Send(HttpMethod.Post, "/api/admin/adminimportusers/importUsers", $"[{{\"type\":1,\"userName\":\"{name}\",\"userCategory\":0,\"password\":\"{password}\"}}]");
            Assert.Contains($"{{\"key\":\"{name}\",\"value\":\"Success\"}}", await imported.Content.ReadAsStringAsync());
            // The stored category must still be 0.
            Assert.Equal(0, Sql("SELECT usercategory FROM velvovo_usergroup WHERE username = @name", ("name", name)));
        }

        [Fact]
        public async Task AnAddedUsersHistoryRowHoldsTheUserCreatedActionCode()
        {
            AsNewUser(admin: true);
            string name = "added-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var added = await Send(HttpMethod.Post, "/api/admin/adminprofile/addNewUser", $"{{\"type\":1,\"userName\":\"{name}\",\"userCategory\":0}}");
            Assert.Contains("\"status\":\"Success\"", await added.Content.ReadAsStringAsync());
            // Read at once, without the polling other tests use, and found by name and resource
            // id; the actioncode column is read as a bigint before the cast.
            var code = (long)Sql("SELECT h.actioncode FROM velvovo_userhistory h JOIN velvovo_usergroup u ON u.userkey = h.userkey WHERE u.username = @name AND h.stringresourceid = 'AuditTrail.User.Created.1'", ("name", name));
            // Casting the code to AuditTrailCode must give the member named UserCreated.
            Assert.Equal("UserCreated", ((VELTATIA.TRS.Common.AuditTrail.Interface.Enums.AuditTrailCode)code).ToString());
        }

        [Fact]
        public async Task TheHistoryOfAUserAndOfAGroupListsTheirModifications()
        {
            AsNewUser(admin: true);
            string name = "history-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // A user and a group of the same base name, both made directly.
            long user = NewUserRow(1, name), group = NewUserRow(2, name + "-g");
            await Send(HttpMethod.Put, "/api/admin/adminprofile/editUser", $"{{\"userKey\":{user},\"type\":1,\"userName\":\"{name}\",\"description\":\"a user\",\"userCategory\":0}}");
            // The group edit sends type 2 and an empty member list along with its description.
            await Send(HttpMethod.Put, "/api/admin/adminprofile/editUser", $"{{\"userKey\":{group},\"type\":2,\"userName\":\"{name}-g\",\"description\":\"a group\",\"member\":[]}}");

            // The audit entries are written in the background.
            string userHistory = "[]", groupHistory = "[]";
            // Polls until both histories are non-empty, up to 50 times at 100 ms.
            for (int i = 0; i < 50 && (userHistory == "[]" || groupHistory == "[]"); i++)
            {
                await Task.Delay(100);
                // Both histories come from the audit trail routes under /api/ectd, one for User
                // and one for Group.
                userHistory = await (await Send(HttpMethod.Get, $"/api/ectd/AuditTrail/{user}/User")).Content.ReadAsStringAsync();
                groupHistory = await (await Send(HttpMethod.Get, $"/api/ectd/AuditTrail/{group}/Group")).Content.ReadAsStringAsync();
            }

            // The user's entry holds the resource id, the field Description, None, the new text
            // and the user name in exactly this order.
            Assert.Contains($"\"action\":\"AuditTrail.User.Modified.4, Description, None, a user, {name}\"", userHistory);
            // The group's entry ends with the group name and is by the acting administrator.
            Assert.Contains($", {name}-g\",\"actionBy\":\"admin-tests-", groupHistory);
        }

        [Fact]
        public async Task AUserCategoryChangeIsInTheUsersHistory()
        {
            AsNewUser(admin: true);
            string name = "category-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            long user = NewUserRow(1, name);
            // Changes the category from 0 to 1.
            var edited = await Send(HttpMethod.Put, "/api/admin/adminprofile/editUser", $"{{\"userKey\":{user},\"type\":1,\"userName\":\"{name}\",\"userCategory\":1}}");
            Assert.Contains("\"status\":\"Success\"", await edited.Content.ReadAsStringAsync());

            // The audit entries are written in the background.
            string history = "[]";
            // Waits for the User Type text itself, so a history holding only other entries keeps
            // the loop going.
            for (int i = 0; i < 50 && !history.Contains("User Type"); i++)
            {
                await Task.Delay(100);
                history = await (await Send(HttpMethod.Get, $"/api/ectd/AuditTrail/{user}/User")).Content.ReadAsStringAsync();
            }

            Assert.Contains("User Type", history);
        }
        #endregion

        #region General settings
        [Fact]
        public async Task APngLogoIsTakenAndAnImageTypeTheSettingsDoNotAllowIsRefused()
        {
            AsNewUser(admin: true);
            // The logo settings allow png, jpg, jpeg and gif with a file size of 2.
            Assert.Equal("{\"fileTypes\":[\"png\",\"jpg\",\"jpeg\",\"gif\"],\"fileSize\":2}", await (await Send(HttpMethod.Get, "/api/admin/generalsettings/config-logo")).Content.ReadAsStringAsync());

            const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP4z8DwHwAFAAIBpeLPWwAAAABJRU5ErkJggg==";
            // The payload goes as a data URL declared image/png; the answer is an array with one
            // entry whose sign-in logo name ends in .png.
            var taken = Newtonsoft.Json.Linq.JArray.Parse(await (await Send(HttpMethod.Post, "/api/admin/generalsettings/upload-logo", $"[{{\"isUpload\":true,\"valueName\":\"Custom Signin Logo\",\"stringValue\":\"data:image/png;base64,{Png}\"}}]")).Content.ReadAsStringAsync());
            Assert.EndsWith(".png", (string)Assert.Single(taken)["signinLogoName"]);
            var refused = await Send(HttpMethod.Post, "/api/admin/generalsettings/upload-logo", $"[{{\"isUpload\":true,\"valueName\":\"Custom Signin Logo\",\"stringValue\":\"data:image/bmp;base64,{Png}\"}}]");
            // The same payload declared image/bmp, a type not in the allowed list, is refused with
            // 400.
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        }
        #endregion

        #region Shipped settings: archive history actions, domain protocols
        [Fact]
        public async Task TheArchiveHistoryOfASubmissionListsTheArchivesOfItsLinksBookmarksAndAnnotations()
        {
            // Random.Next(99999999) gives 0 to 99999998, so the key is 900000000 to 999999998; the
            // row written for key + 1 must stay out of the answer.
            long submission = 900000000 + new Random().Next(99999999);
            // The rows the table archive (007 TableArchiveDBAccess) and a submission's archive write, beside one of another action.
            Sql("INSERT INTO ectd_submissionhistory (submissionkey, actioncode, username, actiondate, stringresourceid, param0) VALUES " +
                "(@key, 1012, 'archiver', now(), 'AuditTrail.Submission.HyperlinksArchived.1', '2'), (@key, 1012, 'archiver', now(), 'AuditTrail.Submission.BookmarksArchived.1', '3'), " +
                "(@key, 1012, 'archiver', now(), 'AuditTrail.Submission.AnnotationsArchived.1', '4'), (@key, 1012, 'archiver', now(), 'AuditTrail.Submission.Archived.1', '0001'), " +
                "(@key, 1, 'editor', now(), 'AuditTrail.Submission.Modified.1', '0001'), (@other, 1012, 'archiver', now(), 'AuditTrail.Submission.BookmarksArchived.1', '5')",
                ("key", submission), ("other", submission + 1));

            // The POST body is an array holding the one submission key.
            var entries = Newtonsoft.Json.Linq.JArray.Parse(await (await Send(HttpMethod.Post, "/api/admin/History/GetArchiveHistoryList", $"[{submission}]")).Content.ReadAsStringAsync());
            // Every entry is by archiver, so the editor's modification row is left out.
            Assert.All(entries, e => Assert.Equal("archiver", (string)e["actionBy"]));
            // No resource text is loaded, so an action reads as its resource id and its parameter.
            Assert.Equal(new[] { "AuditTrail.Submission.AnnotationsArchived.1, 4", "AuditTrail.Submission.Archived.1, 0001", "AuditTrail.Submission.BookmarksArchived.1, 3", "AuditTrail.Submission.HyperlinksArchived.1, 2" },
                entries.Select(e => (string)e["action"]).OrderBy(a => a, StringComparer.Ordinal));
        }

        [Fact]
        public async Task TheDomainDialogOffersTheNetworkProtocolWithItsLogonTypeAndLdapWithItsPort()
        {
            AsNewUser(admin: true);
            // Two protocols from the shipped settings, each as key/value pairs: LDAP with port 389
            // and NETWORK with logon type 3, the protocols and their keys in alphabetical order.
            Assert.Equal("[[{\"key\":\"PortNumber\",\"value\":\"389\"},{\"key\":\"Protocol\",\"value\":\"LDAP\"}],[{\"key\":\"LogonType\",\"value\":\"3\"},{\"key\":\"Protocol\",\"value\":\"NETWORK\"}]]",
                await (await Send(HttpMethod.Get, "/api/admin/admindomains/configdomains")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TwoDomainProtocolsWithASubsectionOfTheSameNameEachOfferTheirOwn()
        {
            // A second instance of this class over a factory that adds a Timeout under an Options
            // subsection of each protocol; its constructor adds the token key again and its _sid
            // starts anew.
            var configured = new AdminRouteTests(_factory.WithWebHostBuilder(builder => builder
                .UseSetting("Domain:Protocol:NETWORK:Options:Timeout", "30").UseSetting("Domain:Protocol:LDAP:Options:Timeout", "60")));
            // AsNewUser on that instance sets its own _sid, so its Send acts as an administrator
            // on the reconfigured host.
            configured.AsNewUser(admin: true);
            // Each protocol shows its own Options object, 60 under LDAP and 30 under NETWORK,
            // placed among the pairs by key order, so the shared subsection name neither merges
            // nor swaps the values.
            Assert.Equal("[[{\"Options\":[{\"key\":\"Timeout\",\"value\":\"60\"}]},{\"key\":\"PortNumber\",\"value\":\"389\"},{\"key\":\"Protocol\",\"value\":\"LDAP\"}]," +
                "[{\"key\":\"LogonType\",\"value\":\"3\"},{\"Options\":[{\"key\":\"Timeout\",\"value\":\"30\"}]},{\"key\":\"Protocol\",\"value\":\"NETWORK\"}]]",
                await (await configured.Send(HttpMethod.Get, "/api/admin/admindomains/configdomains")).Content.ReadAsStringAsync());
        }
        #endregion
    }
}
