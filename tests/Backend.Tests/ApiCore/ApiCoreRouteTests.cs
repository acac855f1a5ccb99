/*
 * Starts the program's host in process through WebApplicationFactory and sends it HTTP requests,
 * each with a bearer token minted here from the same key the host is given. The tests expect a
 * caller to pass the JWT session check when the token verifies and its SessionId names an entry in
 * the host's distributed cache, so most helpers write that entry before minting the token. Some
 * tests also save a user with a DMS mapping in PostgreSQL, or add rows for that user, before
 * calling. The static constructor rewrites the test process's exe configuration so the "File
 * System" driver has a root with one volume folder. Other tests edit that configuration and
 * restore it in a finally block, and a few drive business classes directly over DispatchProxy
 * repositories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using ConfigurationUserLevel = System.Configuration.ConfigurationUserLevel;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Npgsql;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.WCF.DMS.Implementation.FileSystem;
using VELTATIA.TRS.WCF.DMS.Repository.MetaRepository;
using Xunit;

namespace Backend.Tests.ApiCore
{
    /// <summary>
    /// API core's controllers answer through the program's own host, behind its JWT session check:
    /// a caller needs a token signed with Tokens:Key whose session is still in the distributed cache.
    /// </summary>
    public class ApiCoreRouteTests : IClassFixture<WebApplicationFactory<Program>>
    {
        /// <summary>
        /// The host gets this key as Tokens:Key in the constructor, and Token signs with it, so
        /// tokens minted here verify in the host.
        /// </summary>
        private const string Key = "api-core-route-tests-signing-key-of-sixty-four-characters-000000";
        /// <summary>
        /// A protected route used as the probe of the token tests; for a live session its body
        /// contains "English".
        /// </summary>
        private const string Languages = "/api/language/getSupportedLanguages";

        /// <summary>
        /// The derived factory carrying the test settings; its Services is the running host's
        /// container, so cache entries and configuration read from it are the ones requests see.
        /// </summary>
        private readonly WebApplicationFactory<Program> _factory;

        /// <summary>
        /// The "File System" DMS endpoint the program's host composes, over a root with one volume.
        /// </summary>
        static ApiCoreRouteTests()
        {
            // Runs once per test class, before the first instance; the Guid in "N" form (32 hex
            // digits, no dashes) gives each run its own root.
            string root = Path.Combine(Path.GetTempPath(), "api-core-dms-" + Guid.NewGuid().ToString("N"));
            // Submissions is the only volume under the root; the volume tests expect this name
            // back.
            Directory.CreateDirectory(Path.Combine(root, "Submissions"));
            // Remove before Add keeps a single value per key, since Add on an existing key does
            // not replace it.
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("File System Endpoints");
            config.AppSettings.Settings.Add("File System Endpoints", "File System");
            config.AppSettings.Settings.Remove(FileSystemDmsRepository.RootSetting);
            config.AppSettings.Settings.Add(FileSystemDmsRepository.RootSetting, root);
            // Save writes the exe config file; RefreshSection drops the cached appSettings so the
            // next read comes from disk and sees the new root.
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }

        public ApiCoreRouteTests(WebApplicationFactory<Program> factory)
        {
            // WithWebHostBuilder returns a new factory whose host reads these settings in place of
            // the configured ones.
            _factory = factory.WithWebHostBuilder(builder => builder
                .UseSetting("Tokens:Key", Key)
                .UseSetting("Cryptography:DBAlgorithm", "AES"));
        }

        /// <summary>
        /// A token with SessionId, sid, nameid and website claims; a null userCategory leaves out
        /// the "typ" claim, which the 500 test relies on. Issuer and audience are null, and the
        /// token is valid for five minutes from now.
        /// </summary>
        private static string Token(string sessionId, string userCategory = "1", string userKey = "1", string userName = "tester")
        {
            // HMAC-SHA512 over the UTF-8 bytes of Key, matching what the host checks against.
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            var claims = new List<Claim> { new Claim("SessionId", sessionId), new Claim("sid", userKey), new Claim("nameid", userName), new Claim("website", "local") };
            if (userCategory != null) claims.Add(new Claim("typ", userCategory));
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials));
        }

        /// <summary>
        /// Takes a ready token, so a test can send one whose session was never stored or whose
        /// signature was altered.
        /// </summary>
        private Task<HttpResponseMessage> GetWithToken(string path, string token) => Send(HttpMethod.Get, path, null, token);

        /// <summary>
        /// Makes the session live first, then sends with its token.
        /// </summary>
        private Task<HttpResponseMessage> SendWithToken(HttpMethod method, string path, string json, string sessionId) => Send(method, path, json, LiveSessionToken(sessionId));

        /// <summary>
        /// Writes the session id as both key and value into the host's distributed cache, which the
        /// session check looks up; without this entry the token is refused, as
        /// TokenOfEndedSessionIsRefusedAsUnauthorized shows.
        /// </summary>
        private string LiveSessionToken(string sessionId)
        {
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            cache.SetString(sessionId, sessionId);
            return Token(sessionId);
        }

        /// <summary>
        /// A live session token of a user saved in velvovo_usergroup, with one DMS mapping in velvovo_usermapping.
        /// </summary>
        private string StoredUserToken(out string name)
        {
            // "apicore" plus 12 hex digits of a Guid, so each call saves a new user even when the
            // database keeps rows from earlier runs.
            name = "apicore" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var configuration = (IConfiguration)_factory.Services.GetService(typeof(IConfiguration));
            long userKey;
            using (var connection = new NpgsqlConnection(configuration["ConnectionStrings:TRS50"]))
            {
                connection.Open();
                // The stored function inserts the user row and returns its key as bigint, which
                // the cast to long needs.
                using var user = new NpgsqlCommand("SELECT spvelvovousergroupinsert(1, @name, null, 0, null, 0, null, null, null, null, 1::smallint)", connection);
                user.Parameters.AddWithValue("name", name);
                userKey = (long)user.ExecuteScalar();
                // Ties the new user to the "File System" driver and its Submissions volume, which
                // the volume-listing tests then see.
                using var mapping = new NpgsqlCommand("SELECT spvelvovousermappinginsert(@key, 'File System', 'Submissions', @name, null)", connection);
                mapping.Parameters.AddWithValue("key", userKey);
                mapping.Parameters.AddWithValue("name", name);
                mapping.ExecuteScalar();
            }
            // The endpoints a host of an earlier test class found stay cached for the process.
            ((ICacheFactory)_factory.Services.GetService(typeof(ICacheFactory))).GetCacheManager(typeof(DmsManager).FullName).RemoveData("EndPointToDriver");

            // The session id is the user name here, so the token's SessionId and nameid claims
            // carry the same value.
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            cache.SetString(name, name);
            // The user key goes into the sid claim, so the host resolves this stored user rather
            // than the default key "1".
            return Token(name, userKey: userKey.ToString(), userName: name);
        }

        /// <summary>
        /// Opens its own connection per call and returns the first column of the first row through
        /// ExecuteScalar; parameters are (Name, Value) pairs bound by name.
        /// </summary>
        private object Sql(string sql, params (string Name, object Value)[] parameters)
        {
            var configuration = (IConfiguration)_factory.Services.GetService(typeof(IConfiguration));
            using var connection = new NpgsqlConnection(configuration["ConnectionStrings:TRS50"]);
            connection.Open();
            using var command = new NpgsqlCommand(sql, connection);
            foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
            return command.ExecuteScalar();
        }

        /// <summary>
        /// A live session token of a stored user (see StoredUserToken) that first gets the rows the SQL
        /// writes for its key (parameter @user).
        /// </summary>
        private string StoredUserTokenWith(string sql, params (string Name, object Value)[] parameters)
        {
            // The user is saved and its token minted before the extra rows are written; the key is
            // then read back by the unique name.
            string token = StoredUserToken(out string name);
            long user = (long)Sql("SELECT userkey FROM velvovo_usergroup WHERE username = @name", ("name", name));
            // Appends ("user", key) to the caller's parameters, so the given SQL can use @user
            // next to its own parameters.
            Sql(sql, parameters.Append(("user", user)).ToArray());
            return token;
        }

        /// <summary>
        /// A new client per request; a null json sends no body, otherwise a UTF-8 application/json
        /// body.
        /// </summary>
        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, string json, string token)
        {
            var request = new HttpRequestMessage(method, path);
            if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            request.Headers.Add("Authorization", "Bearer " + token);
            return await _factory.CreateClient().SendAsync(request);
        }

        /// <summary>
        /// Each call saves a fresh stored user and discards its name.
        /// </summary>
        private Task<HttpResponseMessage> SendAsStoredUser(HttpMethod method, string path, string json = null) => Send(method, path, json, StoredUserToken(out _));

        [Fact]
        public async Task UnauthorizedRouteSaysSo()
        {
            // This route answers 200 with its message text rather than a 401 status.
            var response = await _factory.CreateClient().GetAsync("/api/unauthorized");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("You are unauthorized to access resources!", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ProductListIsOpenToAnonymousCallers()
        {
            // No Authorization header is sent, yet the product list answers 200.
            var response = await _factory.CreateClient().GetAsync("/api/trsproduct");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }

        [Fact]
        public async Task ProtectedRouteRefusesCallerWithoutToken()
        {
            // The same route that answers a live session gives 401 when no token is sent at all.
            var response = await _factory.CreateClient().GetAsync(Languages);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact]
        public async Task TokenWithWrongSignatureIsRefused()
        {
            var token = Token("s-forged");
            // Keeps header and payload up to the last '.', and swaps the signature for "AAAA", so
            // the claims are unchanged but no longer verify against Key.
            var forged = token.Substring(0, token.LastIndexOf('.') + 1) + "AAAA";
            var response = await GetWithToken(Languages, forged);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact]
        public async Task TokenOfEndedSessionIsRefusedAsUnauthorized()
        {
            // The token verifies, but "s-ended" was never put in the cache, so the session check
            // refuses it and the body names the refusal.
            var response = await GetWithToken(Languages, Token("s-ended"));
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            Assert.Contains("Unauthorized", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task LiveSessionReadsTheSupportedLanguages()
        {
            // This cache entry is what makes "s-live" a live session.
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            cache.SetString("s-live", "s-live");

            var response = await GetWithToken(Languages, Token("s-live"));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("English", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task FailureInsideTheRequestComesBackAsJson500WithAnErrorId()
        {
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            cache.SetString("s-broken", "s-broken");

            // A token without the user category claim cannot build the controller's current user.
            var response = await GetWithToken(Languages, Token("s-broken", userCategory: null));
            // The failure is turned into a JSON body rather than a bare 500.
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            // Anchored at the start: the body opens with a Message whose text begins with "[TRS-",
            // upper-case hex digits, "] An exception occurred".
            Assert.Matches("^\\{\"Message\":\"\\[TRS-[0-9A-F]+\\] An exception occurred", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task MessageHubIsMappedBehindTheBearerCheck()
        {
            // The SignalR negotiate request without a token gets 401, showing the hub is mapped
            // and sits behind the bearer check.
            var response = await _factory.CreateClient().PostAsync("/MessageHub/negotiate?negotiateVersion=1", null);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact]
        public async Task ClientExceptionIsLoggedAndAcknowledged()
        {
            // The Guid suffix makes the message unique, so the log match below can only find the
            // line this run wrote.
            string message = "x is undefined " + Guid.NewGuid().ToString("N");
            // The JSON carries the client-side error's Name, Message and Stack.
            var response = await Send(HttpMethod.Post, "/api/exception", "{\"Name\":\"TypeError\",\"Message\":\"" + message + "\",\"Stack\":\"at f\"}", LiveSessionToken("s-exception"));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("true", await response.Content.ReadAsStringAsync());

            // The program's log file beside it (App.config's log4net section).
            using var log = new StreamReader(new FileStream(Path.Combine(AppContext.BaseDirectory, "Backend.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            // The log is opened with FileShare.ReadWrite so it can be read while the logger holds
            // it open; the expected line has the ERROR level, the controller's logger name and
            // CRLF between the name and the message parts.
            Assert.Contains("ERROR VELTATIA.TRS.API.Core.Controllers.ExceptionController - System.Exception: Name: TypeError.\r\n Message: " + message, log.ReadToEnd());
        }

        [Fact]
        public async Task FullNameWithoutAVolumePathIsNotAValidPath()
        {
            // "nowhere" has no volume part; the route still answers 200, with isValidPath false.
            var response = await GetWithToken("/api/dms/splitfullname?fullPath=nowhere", LiveSessionToken("s-split"));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("\"isValidPath\":false", await response.Content.ReadAsStringAsync());
        }

        #region Jobs of the core controllers

        [Fact]
        public async Task SettingSavedThroughConfigIsReadBack()
        {
            // A unique value name per run, so the read below cannot find a value saved earlier.
            string valueName = "Value-" + Guid.NewGuid().ToString("N");
            var saved = await SendWithToken(HttpMethod.Put, "/api/config/set-config", "{\"ConfigName\":\"ApiCoreTests\",\"ValueName\":\"" + valueName + "\",\"StringValue\":\"on\"}", "s-config-set");
            Assert.Equal("true", await saved.Content.ReadAsStringAsync());

            // Read under a different session than the save; the response is camel-cased, so
            // StringValue comes back as "stringValue".
            var read = await SendWithToken(HttpMethod.Get, "/api/config/get-config/ApiCoreTests/" + valueName, null, "s-config-get");
            Assert.Equal(HttpStatusCode.OK, read.StatusCode);
            Assert.Contains("\"stringValue\":\"on\"", await read.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ListViewNamesTheVolumesOfTheFileSystemDriver()
        {
            // The driver name is URL-encoded ("File%20System"); the stored user's mapping gives
            // access to the Submissions volume.
            var response = await SendAsStoredUser(HttpMethod.Get, "/api/dms/dmslistview/volumes?driver=File%20System");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("Submissions", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ListViewGivesItsVirtualScrollingSettings()
        {
            var response = await SendWithToken(HttpMethod.Get, "/api/dms/dmslistview/virtualscrolling/configurations", null, "s-scrolling");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The settings come back as a JSON object.
            Assert.StartsWith("{", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task FolderOfAnUnknownDriverListsNothing()
        {
            // A path naming an unknown driver lists an empty array rather than failing.
            var response = await SendWithToken(HttpMethod.Get, "/api/dms/dmslistview?fullPath=Nowhere:none:x&displayMode=0", null, "s-nowhere");
            Assert.Equal("[]", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task CommentManagementListsTheCommentTypesAndStatuses()
        {
            var types = await SendWithToken(HttpMethod.Get, "/api/commentmanagement/type-list", null, "s-comment-types-list");
            var statuses = await SendWithToken(HttpMethod.Get, "/api/commentmanagement/status-list", null, "s-comment-status-list");
            Assert.Equal(HttpStatusCode.OK, types.StatusCode);
            Assert.Equal(HttpStatusCode.OK, statuses.StatusCode);
        }

        [Fact]
        public async Task ACommentTypeNameWithAnApostropheIsRefusedWithATextMessage()
        {
            // The apostrophe is in the route segment; the answer is JSON whose success is false
            // and whose message is a string token.
            var response = await SendWithToken(HttpMethod.Post, "/api/commentmanagement/save-type/it's", null, "s-comment-type-apostrophe");
            var result = Newtonsoft.Json.Linq.JObject.Parse(await response.Content.ReadAsStringAsync());
            Assert.False(result.Value<bool>("success"));
            Assert.Equal(Newtonsoft.Json.Linq.JTokenType.String, result["message"].Type);
        }

        [Fact]
        public async Task CommentRoutesGiveTheCommentTypes()
        {
            var response = await SendWithToken(HttpMethod.Get, "/api/comment/comment-types", null, "s-comment-types");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }

        [Fact]
        public async Task AppConfigGivesTheWildcards()
        {
            var response = await SendWithToken(HttpMethod.Get, "/api/appconfig/initial-wildcards", null, "s-wildcards");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }

        [Fact]
        public async Task VolumeRoutesListTheFileSystemVolumes()
        {
            // Same driver and volume as the list-view test, reached through the volume route.
            var response = await SendAsStoredUser(HttpMethod.Get, "/api/dms/volume/list?driverName=File%20System");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("Submissions", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task NotifiedMessageIsListedAndCountedUnread()
        {
            // One stored user sends the notification to itself by name (AccessType 0) and then
            // reads it back with the same token.
            string token = StoredUserToken(out string name);
            var notify = new HttpRequestMessage(HttpMethod.Put, "/api/notification/Notify")
            {
                Content = new StringContent("{\"AccessType\":0,\"UserName\":\"" + name + "\",\"Message\":\"Job done\",\"NotificationType\":1}", Encoding.UTF8, "application/json")
            };
            notify.Headers.Add("Authorization", "Bearer " + token);
            Assert.Equal(HttpStatusCode.OK, (await _factory.CreateClient().SendAsync(notify)).StatusCode);

            var list = await GetWithToken("/api/notification/notificationmessage?type=1&category=-1&actionType=false&userName=" + name, token);
            Assert.Contains("Job done", await list.Content.ReadAsStringAsync());
            var count = await GetWithToken("/api/notification/countUnReadMessage?userName=" + name, token);
            // The unread count route answers "true" once the user has at least one unread message.
            Assert.Equal("true", await count.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ANotificationAssignedToAUserIsMailedToThemWhenTheyOptedInForItsType()
        {
            // A unique address, so the user lookup by mail below finds only this receiver.
            string mail = "apicore" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.test";
            string receiver = StoredUserTokenWith("UPDATE velvovo_usergroup SET email = @mail WHERE userkey = @user", ("mail", mail));
            // The receiver opts in to mail for type "3", the same NotificationType the sender uses
            // below.
            Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Post, "/api/Notification", "[{\"Type\":\"3\",\"Value\":true,\"isAlert\":false}]", receiver)).StatusCode);
            // A second stored user sends; the receiver's preference, not the sender's, decides
            // whether mail goes out.
            string sender = StoredUserTokenWith("UPDATE velvovo_usergroup SET email = 'sender@example.test' WHERE userkey = @user");
            // Port 0 lets the operating system pick a free port, read back from LocalEndpoint
            // below.
            var sink = new TcpListener(IPAddress.Loopback, 0);
            sink.Start();
            // The accept is started before the host is pointed at the listener, so it is already
            // waiting when the host connects.
            var received = ReceiveMail(sink);
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("SMTPServer");
            config.AppSettings.Settings.Add("SMTPServer", "127.0.0.1:" + ((IPEndPoint)sink.LocalEndpoint).Port);
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
            try
            {
                // AccessType 1 addresses the receiver by UserId, looked up by its unique mail
                // address.
                await Send(HttpMethod.Put, "/api/notification/Notify", "{\"AccessType\":1,\"UserId\":" + Sql("SELECT userkey FROM velvovo_usergroup WHERE email = @mail", ("mail", mail)) + ",\"Message\":\"Please review\",\"NotificationType\":3}", sender);
                // Waits at most 5 seconds: if the delay finishes first, Assert.Same fails instead
                // of the test hanging.
                Assert.Same(received, await Task.WhenAny(received, Task.Delay(5000)));
                Assert.Contains("RCPT TO:<" + mail + ">", await received);
            }
            finally
            {
                // Removes the setting so later tests do not try to mail a listener that is
                // stopped.
                config.AppSettings.Settings.Remove("SMTPServer");
                config.Save();
                ConfigurationManager.RefreshSection("appSettings");
                sink.Stop();
            }
        }

        /// <summary>
        /// What one SMTP client sends to the listener, acknowledged as a mail server would.
        /// </summary>
        private static async Task<string> ReceiveMail(TcpListener sink)
        {
            // Serves one client only; reader and writer share the client's stream.
            using var client = await sink.AcceptTcpClientAsync();
            var reader = new StreamReader(client.GetStream());
            // SMTP lines end in CRLF, and AutoFlush sends each reply at once, since the client
            // waits for it before its next command.
            var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
            var received = new StringBuilder();
            // The client waits for this 220 greeting before it sends anything.
            await writer.WriteLineAsync("220 sink");
            // Each command line is appended by the loop's iterator after its reply is written; the
            // loop ends when the client closes the stream.
            for (string line; (line = await reader.ReadLineAsync()) != null; received.AppendLine(line))
            {
                // After DATA the message lines are read until a lone "."; they are recorded, then
                // the "." itself gets "250 ok" and is appended by the iterator.
                if (line == "DATA")
                {
                    await writer.WriteLineAsync("354 go on");
                    while ((line = await reader.ReadLineAsync()) != null && line != ".") received.AppendLine(line);
                }
                await writer.WriteLineAsync(line == "QUIT" ? "221 bye" : "250 ok");
            }
            return received.ToString();
        }

        [Fact]
        public async Task CustomColumnsAreListed()
        {
            var response = await SendAsStoredUser(HttpMethod.Get, "/api/dms/CustomColumn");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Only the shape is checked: a JSON array.
            Assert.StartsWith("[", await response.Content.ReadAsStringAsync());
        }

        #endregion

        #region Jobs over what the start registers and ships

        [Fact]
        public async Task JobRunTimesOfTheUsersApplicationsAreAveragedByJobType()
        {
            // RETURNING gives the new application's key, cast to long for the job and ACL rows.
            long application = (long)Sql("INSERT INTO ectd_application (applicationname, applicationnumber, applicationtype, creationdate) VALUES (@name, 1, 'EU', now()) RETURNING applicationkey",
                ("name", "apicore-app-" + Guid.NewGuid().ToString("N").Substring(0, 8)));
            // A run of 42 seconds and a queued job (its start and end are DateTime.MaxValue, as the code queues jobs).
            Sql(@"INSERT INTO velvovo_jobqueue (jobtype, jobstatus, itemkey, productkey, startdate, enddate, error, warning, information)
                SELECT 9, v.status, @app, productkey, v.startdate, v.enddate, 0, 0, 0 FROM velvovo_products,
                (VALUES (2, LOCALTIMESTAMP - interval '1 hour' - interval '42 seconds', LOCALTIMESTAMP - interval '1 hour'), (0, 'infinity', 'infinity')) AS v(status, startdate, enddate)
                WHERE productname = 'eCTDXPress'", ("app", application));
            // The ACL row ties the application to the stored user, so the widget averages that
            // application's jobs for this caller.
            string token = StoredUserTokenWith("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) VALUES (@app, 3, @user, 1, 1)", ("app", application));

            var response = await GetWithToken("/api/widget/time-process-jobqueue-bytype", token);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The inserted rows use job type 9, which the widget reports with its type name.
            Assert.Contains("\"jobTypeId\":9,\"jobType\":\"CompileBranch\"", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task DashboardWidgetsShowAtMostTheShippedNumberOfRecords()
        {
            var response = await SendWithToken(HttpMethod.Get, "/api/dashboard/maximumrecords", null, "s-maximum-records");
            // The shipped maximum number of records is 100.
            Assert.Equal("100", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task CustomColumnChangesOfAnAdministratorAreApplied()
        {
            string column = "c-" + Guid.NewGuid().ToString("N");
            // The privilege is long.MaxValue, every bit but the sign bit set, which the test
            // treats as an administrator's rights.
            string token = StoredUserTokenWith("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) SELECT productkey, 17, @user, @all, productkey FROM velvovo_products WHERE productname = 'ISM'",
                ("all", long.MaxValue));

            // One column mapping the Size attribute of the Submissions volume; the answer echoes
            // the column with camel-cased "columnID".
            var response = await Send(HttpMethod.Post, "/api/dms/CustomColumn", "[{\"ColumnID\":\"" + column + "\",\"Title\":\"Size\",\"DMS\":\"File System\",\"Volume\":\"Submissions\",\"Attribute\":\"Size\"}]", token);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("\"columnID\":\"" + column + "\"", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task CustomColumnsOfferTheFileSystemDriver()
        {
            var response = await SendAsStoredUser(HttpMethod.Get, "/api/dms/CustomColumn/drivers");
            // "File System" is the only driver configured by the static constructor.
            Assert.Equal("[\"File System\"]", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task CustomColumnAttributesOfAFileSystemVolumeAreThoseItsFilesHave()
        {
            var response = await SendAsStoredUser(HttpMethod.Get, "/api/dms/CustomColumn/attributes?driverName=File%20System&volumeName=Submissions&docTypeName=file");
            // The attribute list starts with these six names in this order.
            Assert.StartsWith("[\"Name\",\"Path\",\"ContentType\",\"Size\",\"CreationTime\",\"LastWriteTime\"", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task DocumentOfALocalPathIsOpenedWithoutDmsInfo()
        {
            // The property name "sourceVolumne" is sent as spelled; a local path comes back
            // unchanged with dms null.
            var response = await SendWithToken(HttpMethod.Post, "/api/vlm/VlmInitialization/preOpenDocument", "{\"filePath\":\"/tmp/apicore/a.pdf\",\"sourceVolumne\":\"Submissions\"}", "s-pre-open");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var body = await response.Content.ReadAsStringAsync();
            Assert.Contains("\"filePath\":\"/tmp/apicore/a.pdf\"", body);
            Assert.Contains("\"dms\":null", body);
        }

        #endregion

        #region Error paths of the core controllers

        [Fact]
        public async Task CustomColumnChangesOfANonAdministratorAreNotApplied()
        {
            // The stored user has no administrator ACL row, so the change is answered with 200 and
            // an empty array.
            var response = await SendAsStoredUser(HttpMethod.Post, "/api/dms/CustomColumn", "[{\"ColumnID\":\"c1\",\"Title\":\"Owner\",\"DMS\":\"File System\",\"Volume\":\"[All]\",\"Attribute\":\"owner\"}]");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("[]", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task UserWithoutMessagesHasNoneUnread()
        {
            // A user name that never received a message counts as having no unread ones.
            var response = await SendAsStoredUser(HttpMethod.Get, "/api/notification/countUnReadMessage?userName=nobody-" + Guid.NewGuid().ToString("N"));
            Assert.Equal("false", await response.Content.ReadAsStringAsync());
        }

        [Theory]
        [InlineData("/api/config/get-configs/ApiCoreTests")]
        [InlineData("/api/dms/dmslistview/volumes?driver=File%20System")]
        [InlineData("/api/commentmanagement/type-list")]
        [InlineData("/api/report/previewJob/1")]
        [InlineData("/api/notification/countUnReadMessage?userName=tester")]
        public async Task CoreRoutesRefuseCallersWithoutAToken(string path)
        {
            // Each route, given no token, is refused with 401.
            var response = await _factory.CreateClient().GetAsync(path);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact]
        public async Task UnknownSettingIsReadAsAnUnsavedOne()
        {
            var response = await SendWithToken(HttpMethod.Get, "/api/config/get-config/ApiCoreTests/NoSuchValue", null, "s-config-none");
            Assert.True(response.IsSuccessStatusCode);
            // An unsaved setting is read as one with configKey 0 rather than as an error.
            Assert.Contains("\"configKey\":0", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task CompoundOfAnUnknownVolumeIsAVolumeNotFoundFault()
        {
            // The unknown volume name makes the request fail, with VolumeNotFound in the body.
            var response = await SendWithToken(HttpMethod.Get, "/api/dms/dmslistview/dmscompound?dmsName=File%20System&volumeName=NoSuchVolume&objectId=1&displayMode=0", null, "s-compound-none");
            Assert.False(response.IsSuccessStatusCode);
            Assert.Contains("VolumeNotFound", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AVolumeNotFoundFaultCarriesItsErrorCode()
        {
            // Same request under another session; this time the fault's errorCode of 2 is checked.
            var response = await SendWithToken(HttpMethod.Get, "/api/dms/dmslistview/dmscompound?dmsName=File%20System&volumeName=NoSuchVolume&objectId=1&displayMode=0", null, "s-compound-code");
            Assert.Contains("\"errorCode\":2", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task NegativeJobKeyIsABadRequest()
        {
            // A job key of -1 is refused as 400 Bad Request.
            var response = await SendWithToken(HttpMethod.Get, "/api/report/previewJob/-1", null, "s-report-negative");
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        /// <summary>A DMS repository whose file fetch writes the given text to the asked place.</summary>
        public class XmlWritingRepository : System.Reflection.DispatchProxy
        {
            /// <summary>
            /// The text written for every file fetch; set before the repository is used.
            /// </summary>
            public string Content;

            protected override object Invoke(System.Reflection.MethodInfo targetMethod, object[] args)
            {
                // Only FileGetFileWithContentType does work: it writes Content to the path in its
                // third argument; every call returns null.
                if (targetMethod.Name == "FileGetFileWithContentType") File.WriteAllText((string)args[2], Content);
                return null;
            }
        }

        [Fact]
        public void AnXmlStylesheetIsTakenOnlyFromTheDocumentsOwnFolder()
        {
            // The same stylesheet is written both into the document's folder and into its parent,
            // so only the href decides which one is reached.
            string root = Path.Combine(Path.GetTempPath(), "api-core-xsl-" + Guid.NewGuid().ToString("N"));
            string folder = Path.Combine(root, "document");
            Directory.CreateDirectory(folder);
            const string stylesheet = "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:template match=\"/\"><p>styled</p></xsl:template></xsl:stylesheet>";
            File.WriteAllText(Path.Combine(folder, "style.xsl"), stylesheet);
            File.WriteAllText(Path.Combine(root, "style.xsl"), stylesheet);

            string Build(string href)
            {
                // A new proxy per call, so each Build serves its own xml-stylesheet processing
                // instruction.
                var repository = System.Reflection.DispatchProxy.Create<VELTATIA.TRS.WCF.DMS.Repository.Interface.IDmsMetaRepository, XmlWritingRepository>();
                ((XmlWritingRepository)(object)repository).Content = "<?xml-stylesheet type=\"text/xsl\" href=\"" + href + "\"?><doc>plain</doc>";
                var business = new VELTATIA.TRS.API.Core.Business.FileBusiness(() => repository, () => null, () => null, () => null, () => null);
                // The document is fetched to document.xml inside folder, which makes folder the
                // document's own folder.
                return business.BuildXml(new VELTATIA.TRS.WCF.DMS.Domain.DmsFile(), out _, Path.Combine(folder, "document.xml"));
            }

            // A bare name in the same folder is applied; a relative path up to the parent and an
            // absolute path to the parent's copy are not.
            Assert.Contains("styled", Build("style.xsl"));
            Assert.DoesNotContain("styled", Build("../style.xsl"));
            Assert.DoesNotContain("styled", Build(Path.Combine(root, "style.xsl")));
        }

        [Fact]
        public void AnUploadCheckOnTheCopyFolderThatCannotBeMadeIsARefusal()
        {
            // The path of the same exe config file the static constructor saved.
            string file = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
            // A share path with a unique name, which cannot be created as a folder.
            string copy = @"\\Copy-" + Guid.NewGuid().ToString("N") + @"\";
            var xml = new System.Xml.XmlDocument();
            xml.Load(file);
            var folder = xml.CreateElement("CopyFolder");
            folder.SetAttribute("name", copy);
            // Adds a CopyFolder entry under RemoteFileManager/Folders naming that path.
            xml.DocumentElement["RemoteFileManager"]["Folders"].AppendChild(folder);
            xml.Save(file);
            try
            {
                // All repository factories are null; the check is expected to refuse before any
                // repository is needed.
                var business = new VELTATIA.TRS.API.Core.Business.FileManagerBusiness(() => null, () => null, () => null, () => null, null);
                // A paste of a folder into itself checks an empty upload path.
                Assert.False(business.HasXPAccessRightOnUpload(copy + "Application", "upload", "").Success);
            }
            finally
            {
                // Reloads the file and removes only the CopyFolder added above, found by its name
                // attribute, then saves.
                xml.Load(file);
                var added = xml.DocumentElement["RemoteFileManager"]["Folders"].SelectSingleNode("CopyFolder[@name='" + copy + "']");
                added?.ParentNode.RemoveChild(added);
                xml.Save(file);
            }
        }

        #endregion
    }
}
