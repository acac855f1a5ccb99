/*
 * Exercises sign-in, the licence routes and the Admin plugin's controllers through a test host
 * whose token signing key is overridden, so the tests can sign their own bearer tokens. Every HTTP
 * call goes through Send, which caches a session entry and signs an HS512 token whose sid claim is
 * the current _sid; Text then requires a 200 and returns the body. Tests that need rights call
 * AsNewAdmin first, because it inserts a user with ACL rows and repoints _sid for every later
 * request. The remaining tests resolve UserAuthentication from the host's Unity container, call it
 * directly and check the rows it changes through Sql.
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
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Npgsql;
using Unity;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Exceptions;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Viewer.Plugin;
using IConfig = VELTATIA.TRS.Common.Configuration.Interface.IConfig;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Xunit;

namespace Backend.Tests.ApiCore
{
    /// <summary>
    /// Sign-in (UserAuthentication) and the licence check (LicenseBusiness) of API core, and the Admin
    /// plugin's controllers that stand on them, through the program's host on the PostgreSQL DB that
    /// db/postgresql/setup.sh made. The licence stand-in refuses every licence.
    /// </summary>
    public class AuthLicenseTests : IClassFixture<WebApplicationFactory<Program>>
    {
        /// <summary>
        /// Used twice: injected into the host as Tokens:Key and used to sign every token in Send,
        /// so the two always agree. Its 64 ASCII characters give 512 key bits under UTF-8.
        /// </summary>
        private const string Key = "auth-licence-tests-signing-key-of-sixty-four-characters-00000000";

        private readonly WebApplicationFactory<Program> _factory;

        /// <summary>
        /// Starts as whatever key Db.DbTestSettings.NewUser returns. xUnit builds a new instance of
        /// the class for each test, so each test begins with its own value until AsNewAdmin
        /// overwrites it.
        /// </summary>
        private string _sid = Db.DbTestSettings.NewUser();

        public AuthLicenseTests(WebApplicationFactory<Program> factory)
        {
            // WithWebHostBuilder returns a derived factory, so the shared class fixture keeps its
            // own settings while this host validates tokens against Key.
            _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("Tokens:Key", Key));
        }

        /// <summary>
        /// The host's Unity container, taken from its service provider; tests resolve business
        /// classes from it to call them without HTTP.
        /// </summary>
        private IUnityContainer Root => (IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer));

        /// <summary>
        /// Opens a new connection on the host's TRS50 connection string for each call and returns
        /// ExecuteScalar's result: the first column of the first row, or null when no row comes
        /// back, which the refusal tests use to prove a user was not stored.
        /// </summary>
        private object Sql(string sql, params (string, object)[] parameters)
        {
            var settings = (IConfiguration)_factory.Services.GetService(typeof(IConfiguration));
            using (var connection = new NpgsqlConnection(settings["ConnectionStrings:TRS50"]))
            {
                connection.Open();
                var command = new NpgsqlCommand(sql, connection);
                foreach (var (name, value) in parameters)
                {
                    // AddWithValue infers the PostgreSQL type from the CLR value, so a long goes
                    // out as bigint.
                    command.Parameters.AddWithValue(name, value);
                }

                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// A user row of its own with every administration privilege on ISM; the later calls send its key as their sid.
        /// </summary>
        private long AsNewAdmin()
        {
            // RETURNING hands back the generated userkey in the same round trip. The eight hex
            // characters taken from a new Guid keep names apart across tests and runs.
            long key = (long)Sql("INSERT INTO velvovo_usergroup (type, username, status, isdeleted, issystem, usercategory) VALUES (1, @name, 0, 0, 0, 0) RETURNING userkey",
                ("name", "auth-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8)));
            // Inserts one ACL row for each product named ISM, with objecttype 17. The privilege
            // value long.MaxValue has every bit below the sign bit set.
            Sql("INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey) SELECT productkey, 17, @key, @all, productkey FROM velvovo_products WHERE productname = 'ISM'",
                ("key", key), ("all", long.MaxValue));
            // Requests already sent keep the sid they were signed with; only later Send calls
            // carry this key.
            _sid = key.ToString();
            return key;
        }

        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, string json = null)
        {
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            // The token's SessionId claim names this entry, so it is written before the token is
            // built and sent.
            cache.SetString("auth-session", "auth-session");
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            // The sid claim reads _sid when Send runs, so it reflects the latest AsNewAdmin call.
            var claims = new[] { new Claim("SessionId", "auth-session"), new Claim("sid", _sid), new Claim("nameid", "tester"), new Claim("website", "local"), new Claim("typ", "1") };
            var request = new HttpRequestMessage(method, path);
            // No issuer or audience is set. The token is valid from now for five minutes.
            request.Headers.Add("Authorization", "Bearer " + new JwtSecurityTokenHandler().WriteToken(
                new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials)));
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            // Each call creates a new client, but the factory serves all of them from the same
            // in-memory host.
            return await _factory.CreateClient().SendAsync(request);
        }

        private async Task<string> Text(HttpMethod method, string path, string json = null)
        {
            var response = await Send(method, path, json);
            string body = await response.Content.ReadAsStringAsync();
            // The failure message carries the path, numeric status and body, so a failing test
            // shows the server's answer.
            Assert.True(response.StatusCode == HttpStatusCode.OK, $"{path}: {(int)response.StatusCode} {body}");
            return body;
        }

        #region Licence
        [Fact]
        public async Task TheLicenceAnswersItsQuestionsAndRefusesEveryProduct()
        {
            // The bodies are compared as literal JSON: false for both licence questions, and
            // Report as the only valid product.
            Assert.Equal("false", await Text(HttpMethod.Get, "/api/license/check-license-expire"));
            Assert.Equal("false", await Text(HttpMethod.Get, "/api/license/CheckLicense?productName=Viewer"));
            Assert.Equal("[\"Report\"]", await Text(HttpMethod.Get, "/api/license/validproducts"));
            // Only the presence of a value property is checked, because the build version text is
            // not fixed.
            Assert.Contains("\"value\":", await Text(HttpMethod.Get, "/api/license/GetAdministrationBuildVersion"));
        }
        #endregion

        #region Admin controllers
        [Fact]
        public async Task TheProfilePageGivesTheMaximumLengthsAndTheTimeZones()
        {
            AsNewAdmin();
            // AsNewAdmin runs first so the admin routes see a user holding the ISM ACL rows.
            Assert.Equal("100", await Text(HttpMethod.Get, "/api/admin/adminprofile/getConfigMaxLength"));
            Assert.Contains("UTC", await Text(HttpMethod.Get, "/api/admin/adminprofile/timezone"));
        }

        [Fact]
        public async Task BlockedAddressesAreListed()
        {
            AsNewAdmin();
            Assert.StartsWith("[", await Text(HttpMethod.Get, "/api/admin/blockedip/get-blocked-ip-address"));
        }

        [Fact]
        public async Task TheGroupsAUserMayJoinAreListed()
        {
            long key = AsNewAdmin();
            // The route carries 1 and the new user's key; the list it returns must include the
            // ADMINISTRATORS group.
            Assert.Contains("\"userName\":\"ADMINISTRATORS\"", await Text(HttpMethod.Get, $"/api/admin/adminprofile/1/{key}/loadListUserGroup"));
        }

        [Fact]
        public async Task SsoProfilesAreListed()
        {
            AsNewAdmin();
            Assert.StartsWith("[", await Text(HttpMethod.Get, "/api/admin/ssoProfile"));
        }

        [Fact]
        public async Task TheImportGivesTheSecuritySettings()
        {
            AsNewAdmin();
            Assert.Contains("\"minLength\":", await Text(HttpMethod.Get, "/api/admin/adminimportusers/getSecurityConfig"));
        }

        [Fact]
        public async Task AUserAddedOnTheProfilePageIsStored()
        {
            AsNewAdmin();
            string name = "added-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Doubled braces are literal braces in the interpolated string. The name is hex only,
            // so it needs no JSON escaping.
            string body = await Text(HttpMethod.Post, "/api/admin/adminprofile/addNewUser",
                $"{{\"type\":1,\"userName\":\"{name}\",\"password\":\"Secret-123\",\"userCategory\":0,\"firstName\":\"Ada\"}}");
            Assert.Contains("\"status\":\"Success\"", body);
            // The row is read back by name, which proves the stored row kept the posted firstName.
            Assert.Equal("Ada", Sql("SELECT firstname FROM velvovo_usergroup WHERE username = @name", ("name", name)));
        }
        #endregion

        #region Refusals
        [Fact]
        public async Task AnSsoUserIsNotAddedWhileTheLicenceRefusesIt()
        {
            AsNewAdmin();
            string name = "sso-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string body = await Text(HttpMethod.Post, "/api/admin/adminprofile/addNewUser",
                $"{{\"type\":1,\"userName\":\"{name}\",\"userCategory\":{(int)UserType.LDAP}}}");
            Assert.Contains("\"status\":\"Warning\"", body);
            Assert.Null(Sql("SELECT userkey FROM velvovo_usergroup WHERE username = @name", ("name", name)));
        }

        [Fact]
        public async Task AUserNameWithCharactersAnAccountCannotHoldIsRefused()
        {
            AsNewAdmin();
            // Send is used instead of Text, because Text would fail the test on the expected 400
            // before it could be checked.
            var response = await Send(HttpMethod.Post, "/api/admin/adminprofile/addNewUser", "{\"type\":1,\"userName\":\"a/b:c\",\"password\":\"Secret-123\",\"userCategory\":0}");
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        [Fact]
        public void AnUnknownUserIsRefused()
        {
            // A null domain and a random name that matches no row. The exact message is asserted.
            var error = Assert.Throws<LogonFailedException>(() => Root.Resolve<UserAuthentication>().Authorize(new SecureCredential(null, "nobody-" + Guid.NewGuid().ToString("N"), new EncryptedString("x"))));
            Assert.Equal("Username or password is not correct!", error.Message);
        }

        [Fact]
        public void ADisabledUserIsRefusedBeforeItsPasswordIsLookedAt()
        {
            // NewUserRow stores the text x as encryptedpassword, so the deactivation message can
            // only come from the status check.
            string name = NewUserRow((long)USERS.Disabled, UserType.InternalAccount);
            var error = Assert.Throws<LogonFailedException>(() => Root.Resolve<UserAuthentication>().Authorize(new SecureCredential(null, name, new EncryptedString("x"))));
            Assert.Contains("has been deactivated", error.Message);
        }

        [Fact]
        public void ADomainUserWhoseDomainIsUnknownGetsTheWrongPasswordAnswer()
        {
            string name = NewUserRow(0, UserType.DomainAccount);
            // An unknown domain gives InvalidUserOrPasswordException, and the exception still
            // carries the user row found by name.
            var error = Assert.Throws<InvalidUserOrPasswordException>(() => Root.Resolve<UserAuthentication>().Authorize(new SecureCredential("no-such-domain", name, new EncryptedString("x"))));
            Assert.Equal(name, error.LoginUser.UserName);
        }

        [Fact]
        public async Task ConsecutiveWrongPasswordsDisableTheUser()
        {
            // The failure limit is written through IConfig and saved, so it holds for the whole
            // shared database until the finally block resets it.
            var config = Root.Resolve<IConfig>();
            config.Name = "Password Settings";
            config.ValueName = "Consecutive Failure";
            config.StringValue = "2";
            config.Save();
            try
            {
                string name = NewUserRow(0, UserType.InternalAccount);
                var auth = Root.Resolve<UserAuthentication>();
                var repository = Root.Resolve<IDBUserGroupRepository>();

                // The first failure leaves status at 0. The second reaches the limit of 2, and the
                // status becomes USERS.Disabled.
                await auth.LoginFailedAuditAsync(repository.FindUserByName(name));
                Assert.Equal(0L, Sql("SELECT status FROM velvovo_usergroup WHERE username = @name", ("name", name)));

                await auth.LoginFailedAuditAsync(repository.FindUserByName(name));
                Assert.Equal((long)USERS.Disabled, Sql("SELECT status FROM velvovo_usergroup WHERE username = @name", ("name", name)));
                // Once disabled, the user is refused at Authorize even though no password is
                // checked.
                Assert.Throws<LogonFailedException>(() => auth.Authorize(new SecureCredential(null, name, new EncryptedString("x"))));
            }
            finally
            {
                // Writes 0 back whether or not the asserts passed, so other tests do not run under
                // a limit of 2.
                config.StringValue = "0";
                config.Save();
            }
        }

        [Fact]
        public async Task AnAddressBlockedForRepeatedClicksIsListedUntilTheAdministratorUnblocksIt()
        {
            AsNewAdmin();
            var auth = Root.Resolve<UserAuthentication>();
            // A random address in 10.9.0-254.1-254 keeps this run's block apart from blocks left
            // by earlier runs.
            string ip = "10.9." + new Random().Next(0, 255) + "." + new Random().Next(1, 255);

            // Blocks the address for the forgot-password action. ValidateLockIp must then report
            // it locked, and the admin list must show it.
            await auth.ResetPasswordIpBlockAsync(ip, "forgot password");
            Assert.True(await auth.ValidateLockIp(ip));
            Assert.Contains($"\"ipAddress\":\"{ip}\"", await Text(HttpMethod.Get, "/api/admin/blockedip/get-blocked-ip-address"));

            // The PATCH unblocks through the Admin route. A freshly resolved UserAuthentication
            // must then see the address unlocked, and the list must drop it.
            Assert.Contains("\"success\":true", await Text(HttpMethod.Patch, $"/api/admin/blockedip/unblock-ip?ip={ip}"));
            Assert.False(await Root.Resolve<UserAuthentication>().ValidateLockIp(ip));
            Assert.DoesNotContain(ip, await Text(HttpMethod.Get, "/api/admin/blockedip/get-blocked-ip-address"));
        }

        [Fact]
        public async Task AUserMarkedToChangeThePasswordMustChangeItUnlessExempt()
        {
            var auth = Root.Resolve<UserAuthentication>();
            // The user is built in memory with no database row. ChangeOnLogon must raise
            // ChangePasswordRequiredException with ActionRequired.ChangePwd, while Exempt must
            // pass without throwing.
            var error = await Assert.ThrowsAsync<ChangePasswordRequiredException>(() => auth.ValidateUserLogon(new VelvovoUsergroup { UserName = "u", Status = (long)USERS.ChangeOnLogon }));
            Assert.Equal(UserAuthentication.ActionRequired.ChangePwd, error.ActionRequired);
            await auth.ValidateUserLogon(new VelvovoUsergroup { UserName = "u", Status = (long)USERS.Exempt });
        }
        #endregion

        /// <summary>
        /// A user row of the given status and category; returns its name.
        /// </summary>
        private string NewUserRow(long status, UserType category)
        {
            // The prefix and eight Guid characters keep each row's name unique. The text x in
            // encryptedpassword is only there so the column is filled.
            string name = "sign-in-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Sql("INSERT INTO velvovo_usergroup (type, username, status, isdeleted, issystem, usercategory, encryptedpassword) VALUES (1, @name, @status, 0, 0, @category, 'x')",
                ("name", name), ("status", status), ("category", (int)category));
            return name;
        }
    }
}
