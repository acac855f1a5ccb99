/*
 * Checks, through the program's host built by WebApplicationFactory, what the program's start
 * leaves in place: shared application settings, a named detector in the Unity container, a client
 * package setting stored and read back over the config routes, and the administration privilege
 * flags. The constructor sets the token signing setting to Key, and Text signs its own bearer
 * tokens with that same value. Before each request, Text also writes the session entry the token
 * names into the distributed cache. Tests that only read static settings or build objects directly
 * send no request.
 */
using System;
using System.Collections.Specialized;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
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
using VELTATIA.TRS.Common.Data.Domain.EctdApplicationInteraction;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using Xunit;
using AppSetting = VELTATIA.TRS.Common.Configuration.AppSetting.AppSetting;

namespace Backend.Tests.Plugins
{
    /// <summary>
    /// What the program's start wires for the routes: its settings, the named registrations the
    /// viewer resolves, the package defaults API core reads, and the administration privileges.
    /// </summary>
    public class JobsRunWiringTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private const string Key = "jobs-run-wiring-tests-signing-key-of-sixty-four-characters-00000000";

        private readonly WebApplicationFactory<Program> _factory;

        public JobsRunWiringTests(WebApplicationFactory<Program> factory)
        {
            // WithWebHostBuilder gives a derived factory whose host reads Tokens:Key from Key; the
            // tokens Text signs validate only while both sides use this same constant.
            _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("Tokens:Key", Key));
        }

        /// <summary>
        /// Sends one request as user key 1 and answers the body whatever the status, so a refused
        /// call shows up as an unexpected body in the assertion rather than as an exception.
        /// </summary>
        private async Task<string> Text(HttpMethod method, string path, string json = null)
        {
            var cache = (IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache));
            // The entry is keyed and valued by the SessionId claim below and is written on every
            // call, so each request finds it whatever ran before.
            cache.SetString("wiring-session", "wiring-session");
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            var claims = new[] { new Claim("SessionId", "wiring-session"), new Claim("sid", "1"), new Claim("nameid", "tester"), new Claim("website", "local"), new Claim("typ", "1") };
            var request = new HttpRequestMessage(method, path);
            // No issuer or audience; valid from now for five minutes; HMAC-SHA512 over the UTF-8
            // bytes of Key.
            request.Headers.Add("Authorization", "Bearer " + new JwtSecurityTokenHandler().WriteToken(
                new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials)));
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            return await (await _factory.CreateClient().SendAsync(request)).Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Three Initialize calls on separate instances, then a fourth instance reads the key:
        /// "second" is expected only because the settings outlive each instance and a later
        /// Initialize overwrites an earlier value for the same key.
        /// </summary>
        [Fact]
        public void ASettingGivenAgainReplacesItsValue()
        {
            new AppSetting().Initialize(new NameValueCollection { { "JobsRun.Wiring.Key", "first" } });
            new AppSetting().Initialize(new NameValueCollection { { "JobsRun.Wiring.Key", "second" } });
            new AppSetting().Initialize(new NameValueCollection { { "JobsRun.Wiring.Key", "second" } });

            Assert.Equal("second", new AppSetting()["JobsRun.Wiring.Key"]);
        }

        [Fact]
        public void TheProgramsSettingsNameTheDbProviderAndTheCryptographyOfStoredPasswords()
        {
            Assert.NotNull(_factory.Services);
            Assert.Equal("Host=", AppSetting.PostgreSQLDbProviderCompareName);
            Assert.Equal("AES", AppSetting.CryptographyDBAlgorithm);
            Assert.Equal(VELTATIA.TRS.Common.Security.Interface.CryptographyAlgorithm.AES, new UserMapping().EncryptionConfiguration);
        }

        [Fact]
        public void TheIchDetectorReadsTheTemplateVersionOfTheIchNodeGroup()
        {
            var container = (IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer));
            // A named registration: Resolve throws if nothing is registered under this name.
            var detector = container.Resolve<ITemplateDtdDetector>("IchTemplateDetector");

            Assert.Equal("3.2", detector.GetDtdVersion(new EctdNodeGroup { TemplateCategory = "ICH", TemplateVersion = "3.2" }));
            Assert.Equal("0003", detector.GetSubmissionName(new EctdNodeGroup { SubmissionName = "0003" }));
            // A bare file name with no node group gives an empty string, not null.
            Assert.Equal(string.Empty, detector.GetDtdVersion("index.xml"));
        }

        [Fact]
        public async Task AStoredClientPackageSettingIsReadForItsRegionAndDtdOnEveryCall()
        {
            // A GUID in "N" form (32 hex digits, no dashes) keeps this setting name apart from
            // those of other runs against the same database.
            string name = "JobsRunFlag" + Guid.NewGuid().ToString("N");
            // The value name joins setting name, region and DTD version with dots, e.g.
            // JobsRunFlag…eu.3.0; the PUT answers "true" once stored.
            Assert.Equal("true", await Text(HttpMethod.Put, "/api/config/set-config",
                $"{{\"configName\":\"MEFConfigSetting\",\"valueName\":\"{name}.eu.3.0\",\"stringValue\":\"true\"}}"));

            Assert.Equal("true", await Text(HttpMethod.Get, $"/api/config/get-client-mef-boolean-config/eu/3.0/{name}"));
            // The same read repeated must still answer "true", and the us/2.0 read of the same
            // name "false", since nothing is stored under that region and version.
            Assert.Equal("true", await Text(HttpMethod.Get, $"/api/config/get-client-mef-boolean-config/eu/3.0/{name}"));
            Assert.Equal("false", await Text(HttpMethod.Get, $"/api/config/get-client-mef-boolean-config/us/2.0/{name}"));
        }

        [Fact]
        public void NoTwoAdministrationPrivilegesShareAValueAndEachTestsOnlyItsOwnBits()
        {
            // GetValues yields boxed enum values; Cast<long> unboxes them, which works only
            // because the enum's underlying type is long.
            var values = Enum.GetValues(typeof(AdminPrivileges)).Cast<long>().ToList();
            // Aliased members would share a value and make the distinct count fall below the name
            // count.
            Assert.Equal(Enum.GetNames(typeof(AdminPrivileges)).Length, values.Distinct().Count());

            var granted = new Privileges(typeof(AdminPrivileges));
            // Only this flag is set; a flag of the same enum and one of AccessPrivileges must both
            // read back false.
            granted.SetPrivilege(AdminPrivileges.MOVE_CHECKINCHECKOUT, true);
            Assert.False(granted.GetPrivilege(AdminPrivileges.ALTER_ACLS));
            Assert.False(granted.GetPrivilege(VELTATIA.TRS.Common.Data.Interface.Enums.AccessPrivileges.READ));
            // PurifyAdminPrivilege is expected to widen CanManageSecurity so it also carries both
            // user mapping flags.
            Assert.Equal((long)(AdminPrivileges.CanManageSecurity | AdminPrivileges.CanModifyAdminUserMapping | AdminPrivileges.CanModifySelfUserMapping),
                granted.PurifyAdminPrivilege((long)AdminPrivileges.CanManageSecurity));
        }
    }
}
