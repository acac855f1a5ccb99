/*
 * Drives API core's DMS, help-file, property and dashboard routes as a new user mapped to the
 * Submissions volume of the File System driver. The static constructor builds a temporary root
 * with one volume and folder, plus a sibling .trash tree, and writes both into the test process's
 * app settings before any instance exists. Each instance then makes its host with its own signing
 * key and mints one token in NewUserToken. That method inserts the mapping, clears the cached
 * endpoint map, caches the session under the user's name and signs the token. Send reuses that
 * token for every request of a test, and Text requires a 200.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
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
using Unity;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.WCF.DMS.Implementation.FileSystem;
using VELTATIA.TRS.WCF.DMS.Repository.MetaRepository;
using Xunit;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using ConfigurationUserLevel = System.Configuration.ConfigurationUserLevel;

namespace Backend.Tests.ApiCore
{
    /// <summary>
    /// API core's DMS name, driver and folder routes over the "File System" driver, its help file,
    /// property and dashboard routes, as a new user with one DMS mapping.
    /// </summary>
    public class CoreDmsPropertyRouteTests : IClassFixture<WebApplicationFactory<Program>>
    {
        /// <summary>
        /// Injected into the host as Tokens:Key and used to sign the token, so both sides use the
        /// same key.
        /// </summary>
        private const string Key = "core-dms-property-tests-signing-key-of-sixty-four-characters-000";

        private readonly WebApplicationFactory<Program> _factory;
        /// <summary>
        /// Minted once per instance. xUnit makes a new instance per test, so each test has its own
        /// user and a token that lasts five minutes.
        /// </summary>
        private readonly string _token;

        /// <summary>
        /// The "File System" DMS endpoint over a root with one volume holding one folder.
        /// </summary>
        static CoreDmsPropertyRouteTests()
        {
            // A static constructor runs once for the type before the first instance. The Guid in
            // the directory name keeps each run's tree separate under the temp path.
            string root = Path.Combine(Path.GetTempPath(), "core-dms-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "Submissions", "0001"));
            // What was trashed from the folder: a folder and a file.
            Directory.CreateDirectory(Path.Combine(root + ".trash", "Submissions", "0001", "m9"));
            File.WriteAllText(Path.Combine(root + ".trash", "Submissions", "0001", "old.pdf"), "%PDF-1.4");
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Each key is removed before it is added, so it ends up holding only this run's value.
            config.AppSettings.Settings.Remove("File System Endpoints");
            config.AppSettings.Settings.Add("File System Endpoints", "File System");
            config.AppSettings.Settings.Remove(FileSystemDmsRepository.RootSetting);
            config.AppSettings.Settings.Add(FileSystemDmsRepository.RootSetting, root);
            config.Save();
            // RefreshSection makes ConfigurationManager reread the saved file, so later reads of
            // AppSettings in this process see the new root.
            ConfigurationManager.RefreshSection("appSettings");
        }

        public CoreDmsPropertyRouteTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("Tokens:Key", Key));
            _token = NewUserToken();
        }

        /// <summary>
        /// A live session token of a new user row with one DMS mapping on the volume.
        /// </summary>
        private string NewUserToken()
        {
            // The key comes back as text and is parsed to long for the bigint parameters.
            string userKey = Db.DbTestSettings.NewUser();
            string name;
            var configuration = (IConfiguration)_factory.Services.GetService(typeof(IConfiguration));
            using (var connection = new NpgsqlConnection(configuration["ConnectionStrings:TRS50"]))
            {
                connection.Open();
                // Maps the user to the File System driver's Submissions volume with tester as the
                // third argument.
                using var mapping = new NpgsqlCommand("SELECT spvelvovousermappinginsert(@key, 'File System', 'Submissions', 'tester', null)", connection);
                mapping.Parameters.AddWithValue("key", long.Parse(userKey));
                mapping.ExecuteScalar();
                using var user = new NpgsqlCommand("SELECT username FROM velvovo_usergroup WHERE userkey = @key", connection);
                user.Parameters.AddWithValue("key", long.Parse(userKey));
                // The username is read back because it serves as the session id and the nameid
                // claim.
                name = (string)user.ExecuteScalar();
            }
            // The endpoints a host of an earlier test class found stay cached for the process.
            ((ICacheFactory)_factory.Services.GetService(typeof(ICacheFactory))).GetCacheManager(typeof(DmsManager).FullName).RemoveData("EndPointToDriver");

            ((IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache))).SetString(name, name);
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            var claims = new[] { new Claim("SessionId", name), new Claim("sid", userKey), new Claim("nameid", name), new Claim("website", "local"), new Claim("typ", "1") };
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials));
        }

        /// <summary>
        /// Unlike the other file's helper, this one takes no parameters, so any value must already
        /// be inside the SQL text.
        /// </summary>
        private object Sql(string sql)
        {
            var configuration = (IConfiguration)_factory.Services.GetService(typeof(IConfiguration));
            using var connection = new NpgsqlConnection(configuration["ConnectionStrings:TRS50"]);
            connection.Open();
            return new NpgsqlCommand(sql, connection).ExecuteScalar();
        }

        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, string json = null)
        {
            var request = new HttpRequestMessage(method, path);
            // Every request of a test carries the same token, so all of them act as the same user.
            request.Headers.Add("Authorization", "Bearer " + _token);
            if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            return await _factory.CreateClient().SendAsync(request);
        }

        private async Task<string> Text(HttpMethod method, string path, string json = null)
        {
            var response = await Send(method, path, json);
            string body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, $"{path}: {(int)response.StatusCode} {body}");
            return body;
        }

        #region DMS names, drivers and folders
        [Fact]
        public async Task AFolderIsFoundByTheFullNameItsDriverCombines()
        {
            // The driver combines driver, volume and path into a full name, returned in data when
            // result is true. That name is escaped and fed to the folder route, which must resolve
            // it to the folder 0001.
            var combined = JObject.Parse(await Text(HttpMethod.Get, "/api/dms/combinefullname?driver=File%20System&volume=Submissions&path=0001"));
            Assert.True((bool)combined["result"]);

            var folder = JObject.Parse(await Text(HttpMethod.Get, "/api/dms/folder?fullPath=" + Uri.EscapeDataString((string)combined["data"])));
            Assert.Equal("0001", (string)folder["name"]);
        }

        [Fact]
        public async Task TheTrashOfAFolderListsWhatWasTrashedFromIt()
        {
            // The path is the volume and folder in the driver's backslash form. Assert.Equal
            // compares the sequences in order, so with autoSort the file old.pdf must come before
            // the folder m9.
            var rows = JArray.Parse(await Text(HttpMethod.Get, "/api/dms/dmslistview/trash?includeFolder=true&autoSort=true&fullPath=" + Uri.EscapeDataString(@"\\Submissions\0001")));
            Assert.Equal(new[] { "old.pdf", "m9" }, rows.Select(row => (string)row["name"]));
        }

        [Fact]
        public async Task TheTrashFoldersOfAFolderAreOnlyItsTrashedFolders()
        {
            var folders = JArray.Parse(await Text(HttpMethod.Get, "/api/dms/folder/volume/trashfolders?fullPath=" + Uri.EscapeDataString(@"\\Submissions\0001")));
            // Single fails if any entry other than the trashed folder m9 is returned.
            Assert.Equal(@"\\Submissions\0001\m9", (string)folders.Single()["fullPath"]);
        }

        [Fact]
        public async Task AVolumesFirstAliasAndHiddenFlagSavedThroughAdminAreReadBack()
        {
            // The driver's alias and hidden-volume keys are made by this save.
            Sql("DELETE FROM velvovo_property WHERE name IN ('VolumeAlias', 'DisabledVolumes') AND parentkey IN (SELECT propertykey FROM velvovo_property WHERE name = 'File System')");
            string volume = "Volume" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The root is read back from app settings, because the static constructor kept it only
            // in a local.
            Directory.CreateDirectory(Path.Combine(ConfigurationManager.AppSettings[FileSystemDmsRepository.RootSetting], volume));
            // Gives the new volume the alias Archive and hides it; the route answers true.
            Assert.Equal("true", await Text(HttpMethod.Put, "/api/admin/admindmsmanagement/DmsManagement", "{\"dms\":\"File System\",\"volume\":\"" + volume + "\",\"newVolumeAlias\":\"Archive\",\"isHidden\":true}"));

            Assert.Contains(JArray.Parse(await Text(HttpMethod.Get, "/api/dms/volume/alias")), a => (string)a["volume"] == volume && (string)a["alias"] == "Archive");
            Assert.Contains(JArray.Parse(await Text(HttpMethod.Get, "/api/dms/volume/hidden")), h => (string)h["volume"] == volume && (string)h["driver"] == "File System");
            var listed = JArray.Parse(await Text(HttpMethod.Get, "/api/dms/dmslistview/volumes?driver=File%20System"));
            // In the volume list, the volume's name shows its alias rather than its directory
            // name.
            Assert.Equal("Archive", (string)listed.Single(v => (string)v["volume"] == volume)["name"]);
        }

        [Fact]
        public async Task AVolumesAliasIsChangedThenRemovedAndTheHiddenVolumeIsShownAgain()
        {
            string volume = "Volume" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Directory.CreateDirectory(Path.Combine(ConfigurationManager.AppSettings[FileSystemDmsRepository.RootSetting], volume));
            string save = "{\"dms\":\"File System\",\"volume\":\"" + volume + "\",";
            // First save: alias Archive, hidden.
            Assert.Equal("true", await Text(HttpMethod.Put, "/api/admin/admindmsmanagement/DmsManagement", save + "\"newVolumeAlias\":\"Archive\",\"isHidden\":true}"));

            // Second save names the current alias in volumeAlias and the replacement in
            // newVolumeAlias, so Archive becomes Store.
            Assert.Equal("true", await Text(HttpMethod.Put, "/api/admin/admindmsmanagement/DmsManagement", save + "\"volumeAlias\":\"Archive\",\"newVolumeAlias\":\"Store\",\"isHidden\":true}"));
            Assert.Contains(JArray.Parse(await Text(HttpMethod.Get, "/api/dms/volume/alias")), a => (string)a["volume"] == volume && (string)a["alias"] == "Store");

            // With isSameValue true and isHidden false, this save must remove both the alias and
            // the hidden entry. The volume must then appear again among the search route's volume
            // names.
            Assert.Equal("true", await Text(HttpMethod.Put, "/api/admin/admindmsmanagement/DmsManagement", save + "\"volumeAlias\":\"Store\",\"newVolumeAlias\":\"Store\",\"isSameValue\":true,\"isHidden\":false}"));
            Assert.DoesNotContain(JArray.Parse(await Text(HttpMethod.Get, "/api/dms/volume/alias")), a => (string)a["volume"] == volume);
            Assert.DoesNotContain(JArray.Parse(await Text(HttpMethod.Get, "/api/dms/volume/hidden")), h => (string)h["volume"] == volume);
            Assert.Contains(volume, JObject.Parse(await Text(HttpMethod.Get, "/api/dms/DmsSearch/volume-names?driverName=File%20System"))["volumeNames"].Select(n => (string)n));
        }

        [Fact]
        public async Task TheFileSystemDriverIsTheDefaultDriver()
        {
            // The default-driver route returns a JSON array holding only File System.
            Assert.Equal("[\"File System\"]", await Text(HttpMethod.Get, "/api/dms/driver/default"));
        }
        #endregion

        #region Help file, properties and dashboard
        [Fact]
        public async Task NoHelpFileIsOfferedWhileTheLicenceRefusesEveryProduct()
        {
            // An empty array is expected while no product is licensed.
            Assert.Equal("[]", await Text(HttpMethod.Get, "/api/helpfile/getHelpFileURL"));
        }

        [Fact]
        public async Task APropertySetIsReadBack()
        {
            string key = "Tests.Property." + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The key is unique per run, so the read below cannot pick up a value left by an
            // earlier run.
            Assert.Equal("true", await Text(HttpMethod.Put, "/api/property/set-property", "{\"PropertyKey\":\"" + key + "\",\"PropertyValue\":\"on\"}"));

            var read = JObject.Parse(await Text(HttpMethod.Post, "/api/property/get-property", "{\"PropertyKey\":\"" + key + "\",\"DefaultValue\":\"off\"}"));
            // The stored on must come back instead of the off default.
            Assert.Equal("on", (string)read["propertyValue"]);
        }

        [Fact]
        public async Task AWidgetSettingSavedOnTheDashboardIsReadBackWithItsRecords()
        {
            // The dashboard route answers true to a one-element array of widget settings.
            Assert.Equal("true", await Text(HttpMethod.Post, "/api/dashboard", "[{\"Name\":\"my-job-queue\",\"Title\":\"My jobs\",\"TabName\":\"Dashboard\",\"Records\":3}]"));

            var settings = JToken.Parse(await Text(HttpMethod.Get, "/api/dashboard/usersettings/Dashboard"));
            // The JSONPath recursive descent finds the widget at any depth of the response, and
            // its records must still be 3.
            Assert.Contains(settings.SelectTokens("$..[?(@.name == 'my-job-queue')].records"), records => (int)records == 3);
        }

        [Fact]
        public async Task APublicDashboardOfAnotherUserTurnedPrivateTakesItsNewName()
        {
            string name = "shared-" + Guid.NewGuid().ToString("N").Substring(0, 8), renamed = name + "-mine";
            // Creates a public dashboard under another user's registry key, owner- plus the name,
            // and saves the registry so the host can read it.
            var registry = ((IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer))).Resolve<RegistryFactory>().CreateRegistry("User Logon");
            registry.Users.CreateSubKey("owner-" + name).CreateSubKey("TRS.Dashboards.Settings").CreateSubKey(name).SetValue("IsPublic", true);
            registry.Save();
            // The sid is read back from this instance's own token, so the ACL rows go to the user
            // the requests act as.
            string sid = new JwtSecurityTokenHandler().ReadJwtToken(_token).Claims.First(c => c.Type == "sid").Value;
            // The sid and long.MaxValue are built into the SQL text, because this helper binds no
            // parameters.
            Sql($"INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) SELECT productkey, 17, {sid}, {long.MaxValue}, productkey FROM velvovo_products WHERE productname = 'ISM'");

            // Renames the other user's public dashboard and makes it private in one update.
            Assert.Contains("\"success\":true", await Text(HttpMethod.Post, "/api/dashboard/update-dashboard", $"{{\"name\":\"{name}\",\"isPublic\":true,\"newName\":\"{renamed}\",\"isPublicNew\":false}}"));
            var tabs = JArray.Parse(await Text(HttpMethod.Get, "/api/dashboard"));
            Assert.DoesNotContain(tabs, tab => (string)tab["tabName"] == name);
            // The old name must be gone from the tab list, and the new name must show as not
            // public.
            Assert.Contains(tabs, tab => (string)tab["tabName"] == renamed && !(bool)tab["isPublic"]);
        }

        [Fact]
        public async Task TheCachedUserOfASessionStillReadsItsPrivilegesOnALaterRequest()
        {
            // The same route is called twice with one session. Both calls must answer false,
            // because this test's user has no ACL rows.
            Assert.Equal("false", await Text(HttpMethod.Get, "/api/dashboard/getPrivilege"));
            Assert.Equal("false", await Text(HttpMethod.Get, "/api/dashboard/getPrivilege"));
        }
        #endregion

        #region Error paths
        /// <summary>
        /// Each row gives a request naming nothing real and the status expected instead of a 500:
        /// 204 for an unknown folder, 400 for an unknown driver, and 400 for an empty dashboard
        /// list.
        /// </summary>
        [Theory]
        [InlineData("GET", "/api/dms/folder?fullPath=nowhere", null, HttpStatusCode.NoContent)]
        [InlineData("GET", "/api/dms/driver/property/NoSuchDriver", null, HttpStatusCode.BadRequest)]
        [InlineData("POST", "/api/dashboard", "[]", HttpStatusCode.BadRequest)]
        public async Task WhatNamesNothingIsAnsweredWithoutAServerError(string method, string path, string json, HttpStatusCode expected)
        {
            var response = await Send(new HttpMethod(method), path, json);
            Assert.Equal(expected, response.StatusCode);
        }

        [Fact]
        public async Task AFullNameOfNoDriverHasNoFileSystemBehindIt()
        {
            // A path that names no driver must answer false rather than fail.
            Assert.Equal("false", await Text(HttpMethod.Get, "/api/dms/folder/checkfilesystemexist?fullPath=nowhere"));
        }

        [Fact]
        public async Task APropertyWithoutAKeyIsNotSetAndAnUnsetOneReadsAsItsDefault()
        {
            // An empty object has no PropertyKey, so nothing is set and the route answers false.
            Assert.Equal("false", await Text(HttpMethod.Put, "/api/property/set-property", "{}"));
            var read = JArray.Parse(await Text(HttpMethod.Post, "/api/property/get-properties", "[{\"PropertyKey\":\"Tests.Unset\",\"DefaultValue\":\"d\"}]"));
            // A key never set reads back as the default given in the same request.
            Assert.Equal("d", (string)read[0]["propertyValue"]);
        }
        #endregion
    }
}
