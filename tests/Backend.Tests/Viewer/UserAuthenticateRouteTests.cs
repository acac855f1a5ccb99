/*
 * Checks the viewer's credential routes against accounts that each test inserts directly into
 * velvovo_usergroup. The stored password is computed with DesEncode from the password and the user
 * name. The tests cover the plain route, the route that may take the stored form, and the
 * refusals. A refused check is asserted by passing HttpStatusCode.NoContent to Send.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.Common.Security.Cryptography;
using Xunit;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The viewer's credential checks (UserManagement/VerifyUser and VerifyUserWithEncrypt) through the
    /// program's host: a user of the test's own, with a password stored as the administration stores it.
    /// A refused check answers with no content.
    /// </summary>
    public class UserAuthenticateRouteTests : ViewerRouteTestBase, IClassFixture<WebApplicationFactory<Program>>
    {
        /// <summary>
        /// Padded with zeros to exactly 64 characters and handed to the base constructor.
        /// </summary>
        private const string Key = "viewer-user-authenticate-route-tests-signing-key-of-64-chars-000";
        private const string Password = "Secret-123";

        public UserAuthenticateRouteTests(WebApplicationFactory<Program> factory)
            : base(factory, Key)
        {
        }

        /// <summary>A user row with the status and the password; returns its name.</summary>
        private string NewAccount(long status)
        {
            var name = Unique("verify-");
            // The user name is DesEncode's third argument, so each account's stored value is
            // computed for its own name. Status 0 is accepted, and the deactivation test uses 256.
            Sql("INSERT INTO velvovo_usergroup (type, username, status, isdeleted, issystem, usercategory, firstname, encryptedpassword) VALUES (1, @name, @status, 0, 0, 0, 'Ada', @password)",
                ("name", name), ("status", status), ("password", new DesEncode(Password, false, name).EncryptValue));
            return name;
        }

        private static string Body(string name, string password, bool isEncrypt = false)
        {
            // Domain stays empty, and IsEncrypt defaults to false, which the encrypted-form test
            // depends on.
            return new JObject { ["UserName"] = name, ["Password"] = password, ["Domain"] = "", ["IsEncrypt"] = isEncrypt }.ToString();
        }

        [Fact]
        public async Task TheRightPasswordGivesTheViewerUser()
        {
            var name = NewAccount(0);
            var user = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/UserManagement/VerifyUser", Body(name, Password)));
            Assert.Equal(name, (string)user["name"]);
            Assert.Equal("Ada", (string)user["firstName"]);
            // The id must equal the userkey that the insert generated.
            Assert.Equal((long)Sql("SELECT userkey FROM velvovo_usergroup WHERE username = @name", ("name", name)), (long)user["id"]);
        }

        [Fact]
        public async Task ThePasswordInItsStoredFormIsTakenOnlyWhenSaidToBeEncrypted()
        {
            var name = NewAccount(0);
            var stored = new DesEncode(Password, false, name).EncryptValue;
            // With IsEncrypt true, the stored value itself is accepted, and the plain password is
            // accepted without the flag.
            Assert.Contains(name, await Send(HttpMethod.Post, "/api/viewer/UserManagement/VerifyUserWithEncrypt", Body(name, stored, true)));
            Assert.Contains(name, await Send(HttpMethod.Post, "/api/viewer/UserManagement/VerifyUserWithEncrypt", Body(name, Password)));
            // The stored value sent without the flag is treated as a plain password and refused.
            await Send(HttpMethod.Post, "/api/viewer/UserManagement/VerifyUserWithEncrypt", Body(name, stored), HttpStatusCode.NoContent);
        }

        #region Refusals
        [Fact]
        public async Task AWrongPasswordIsRefused()
        {
            var name = NewAccount(0);
            // This differs from Password only in the case of its first letter, so the check is
            // case-sensitive; an empty password is refused too.
            await Send(HttpMethod.Post, "/api/viewer/UserManagement/VerifyUser", Body(name, "secret-123"), HttpStatusCode.NoContent);
            await Send(HttpMethod.Post, "/api/viewer/UserManagement/VerifyUser", Body(name, ""), HttpStatusCode.NoContent);
        }

        [Fact]
        public async Task ADeactivatedUserIsRefusedWithTheRightPassword()
        {
            var name = NewAccount(256);
            await Send(HttpMethod.Post, "/api/viewer/UserManagement/VerifyUser", Body(name, Password), HttpStatusCode.NoContent);
        }

        [Fact]
        public async Task AnUnknownUserIsRefused()
        {
            // A fresh unique name that was never inserted.
            await Send(HttpMethod.Post, "/api/viewer/UserManagement/VerifyUser", Body(Unique("nobody-"), Password), HttpStatusCode.NoContent);
        }
        #endregion
    }
}
