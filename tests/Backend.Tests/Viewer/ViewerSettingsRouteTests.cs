using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using Xunit;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The viewer's user management, correspondence settings and submission gateway settings through
    /// the program's host, signed in as a user of the test's own.
    /// </summary>
    public class ViewerSettingsRouteTests : ViewerRouteTestBase, IClassFixture<WebApplicationFactory<Program>>
    {
        private const string Key = "viewer-settings-route-tests-signing-key-of-sixty-four-chars-0000";

        public ViewerSettingsRouteTests(WebApplicationFactory<Program> factory)
            : base(factory, Key)
        {
        }

        private static long Id(JToken account)
        {
            return account.Children<JProperty>().First(p => string.Equals(p.Name, "ID", StringComparison.OrdinalIgnoreCase)).Value.Value<long>();
        }

        #region User management
        [Fact]
        public async Task AGroupMadeThroughTheRoutesHoldsTheUserAddedToItUntilTheUserIsTakenOut()
        {
            var name = Unique("group-");
            var groupKey = long.Parse(await Send(HttpMethod.Post, "/api/viewer/UserManagement/AddGroup", "{\"Name\":\"" + name + "\",\"Description\":\"route test\"}"));
            Assert.True(groupKey > 0);
            Assert.Contains(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/UserManagement/SearchGroupbyName/" + name.Substring(2))), g => Id(g) == groupKey);

            Assert.Equal("true", await Send(HttpMethod.Post, "/api/viewer/UserManagement/AddUser2Group", "{\"GroupKey\":" + groupKey + ",\"UserKeys\":[" + _sid + "]}"));
            Assert.Contains(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/UserManagement/GetUserofGroup/" + groupKey)), u => Id(u) == long.Parse(_sid));

            Assert.Equal("true", await Send(HttpMethod.Delete, "/api/viewer/UserManagement/RemoveUserFromGroup", "{\"GroupKey\":" + groupKey + ",\"UserKeys\":[" + _sid + "]}"));
            Assert.Empty(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/UserManagement/GetUserofGroup/" + groupKey)));
        }

        [Fact]
        public async Task AUserIsAnActiveViewerUserThroughAnActiveGroupsViewerGrantOnlyWhenCombined()
        {
            var groupKey = long.Parse(await Send(HttpMethod.Post, "/api/viewer/UserManagement/AddGroup", "{\"Name\":\"" + Unique("viewers-") + "\"}"));
            Assert.Equal("true", await Send(HttpMethod.Post, "/api/viewer/UserManagement/AddGroup2User", "{\"UserKey\":" + _sid + ",\"GroupKeys\":[" + groupKey + "]}"));
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege, productkey) VALUES (@group, 6, 17, 1, 6)", ("group", groupKey));

            Assert.Equal("true", await Send(HttpMethod.Get, "/api/viewer/UserManagement/IsActiveUserByProductKey/6"));
            Assert.Contains(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/UserManagement/GetActiveUsersByProductKey/false/true/6")), u => Id(u) == long.Parse(_sid));
            Assert.DoesNotContain(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/UserManagement/GetActiveUsersByProductKey/false/false/6")), u => Id(u) == long.Parse(_sid));

            // An inactive group grants nothing.
            Sql("UPDATE velvovo_usergroup SET status = 256 WHERE userkey = @group", ("group", groupKey));
            Assert.Equal("false", await Send(HttpMethod.Get, "/api/viewer/UserManagement/IsActiveUserByProductKey/6"));
        }

        [Fact]
        public async Task AUserMappingIsStoredEncryptedWithTheUsersNameListedAndRemovedByItsKey()
        {
            var volume = Unique("volume-");
            Assert.Equal("true", await Send(HttpMethod.Put, "/api/viewer/UserManagement/UpdateUserMapping",
                "{\"UserId\":" + _sid + ",\"Dms\":\"File System\",\"Volume\":\"" + volume + "\",\"UserName\":\"mapped\",\"Password\":\"secret\",\"LoggedinUserName\":\"tester\"}"));

            var key = (long)Sql("SELECT usermappingkey FROM velvovo_usermapping WHERE userkey = @user AND volume = @volume AND mappedusername = 'mapped'", ("user", long.Parse(_sid)), ("volume", volume));
            var userName = (string)Sql("SELECT username FROM velvovo_usergroup WHERE userkey = @user", ("user", long.Parse(_sid)));
            var encrypted = (string)Sql("SELECT encryptedpassword FROM velvovo_usermapping WHERE usermappingkey = @key", ("key", key));
            Assert.Equal("secret", new VELTATIA.TRS.Common.Security.Cryptography.DesEncode(encrypted, true, userName).DecryptValue);
            var listed = Assert.Single(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/UserManagement/GetUserMappings?userKey=" + _sid)));
            Assert.Equal((volume, "secret"), ((string)listed["dataModel"]["volume"], (string)listed["userPassword"]["decryptValue"]));

            Assert.Equal("true", await Send(HttpMethod.Delete, "/api/viewer/UserManagement/DeleteUserMapping/" + key));
            Assert.Equal("false", await Send(HttpMethod.Delete, "/api/viewer/UserManagement/DeleteUserMapping/" + key));
        }
        #endregion

        #region Correspondence settings
        [Fact]
        public async Task AUserGrantedTheCorrespondenceSettingsAddsARegularFolderAndReadsItBack()
        {
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege) VALUES (@user, @module, 16, @privilege)",
                ("user", long.Parse(_sid)), ("module", (long)AdminCategory.Administration), ("privilege", (long)ViewerAdminPrivileges.ViewCorrespondenceSettings));
            var folder = Unique("Correspondence ");

            await Send(HttpMethod.Post, "/api/viewer/CorrespondenceSetting/regular", "{\"FolderName\":\"" + folder + "\"}");

            Assert.Contains(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/CorrespondenceSetting/regular")),
                c => c.Children<JProperty>().Any(p => p.Value.Type == JTokenType.String && p.Value.Value<string>() == folder));
        }
        #endregion

        #region Submission gateway
        [Fact]
        public async Task AUserManagingTheSecuritySettingsConfiguresAnFdaCenterAndRemovesIt()
        {
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege, productkey) SELECT @user, productkey, 17, @privilege, productkey FROM velvovo_products WHERE productname = 'ISM'",
                ("user", long.Parse(_sid)), ("privilege", (long)VELTATIA.TRS.Common.Data.Interface.Enums.AdminPrivileges.AdmManageSecuritySetting));
            var center = Unique("CDER-");

            Assert.Equal("true", await Send(HttpMethod.Post, "/api/viewer/SubmissionGateWay/save-fda-esg-center", "{\"Center\":\"" + center + "\",\"Description\":\"drugs\"}"));
            Assert.Contains(center, await Send(HttpMethod.Get, "/api/viewer/SubmissionGateWay/get-fda-esg-centers"));

            Assert.Equal("true", await Send(HttpMethod.Post, "/api/viewer/SubmissionGateWay/remove-fda-esg-center", "{\"Center\":\"" + center + "\"}"));
            Assert.DoesNotContain(center, await Send(HttpMethod.Get, "/api/viewer/SubmissionGateWay/get-fda-esg-centers"));
        }
        #endregion

        #region Error paths
        [Fact]
        public async Task TheAccountRoutesRefuseWhatTheRulesForbid()
        {
            // A group name is taken once, in any case.
            var name = Unique("taken-");
            Assert.NotEqual("0", await Send(HttpMethod.Post, "/api/viewer/UserManagement/AddGroup", "{\"Name\":\"" + name + "\"}"));
            Assert.Equal("0", await Send(HttpMethod.Post, "/api/viewer/UserManagement/AddGroup", "{\"Name\":\"" + name.ToUpperInvariant() + "\"}"));

            // The signed-in account is a user, not a group: it is not removed as one, and a user is
            // no group to add users to.
            Assert.Equal("false", await Send(HttpMethod.Delete, "/api/viewer/UserManagement/RemoveUserGroupByKeyAndUserType/" + (int)VELTATIA.TRS.Viewer.Entity.ObjectType.Group));
            Assert.Equal("true", await Send(HttpMethod.Get, "/api/viewer/UserManagement/IsActiveUser?userKey=" + _sid));
            Assert.Equal("false", await Send(HttpMethod.Post, "/api/viewer/UserManagement/AddUser2Group", "{\"GroupKey\":" + _sid + ",\"UserKeys\":[" + _sid + "]}"));

            // Without a grant of the viewer the user is no active viewer user; no grant is revoked
            // that is not there.
            Assert.Equal("false", await Send(HttpMethod.Get, "/api/viewer/UserManagement/IsActiveUserByProductKey/6"));
            Assert.Equal("false", await Send(HttpMethod.Get, "/api/viewer/UserManagement/RevokePrivileges/0"));

            // A mapping needs an account that is there.
            Assert.Equal("false", await Send(HttpMethod.Put, "/api/viewer/UserManagement/UpdateUserMapping",
                "{\"UserId\":-1,\"Dms\":\"File System\",\"Volume\":\"v\",\"UserName\":\"mapped\",\"Password\":\"secret\"}"));
        }

        [Fact]
        public async Task TheSettingsAreDeniedWithoutTheirPrivilege()
        {
            Assert.Contains("Access denied", await Send(HttpMethod.Get, "/api/viewer/CorrespondenceSetting/regular", expected: HttpStatusCode.BadRequest));
            await Send(HttpMethod.Get, "/api/viewer/SubmissionGateWay/get-fda-esg-centers", expected: HttpStatusCode.Unauthorized);
            await Send(HttpMethod.Post, "/api/viewer/SubmissionGateWay/save-fda-esg-center", "{\"Center\":\"CBER\"}", HttpStatusCode.Unauthorized);
        }

        [Fact]
        public async Task AnFdaCenterWithoutANameOrNotConfiguredIsNeitherSavedNorRemoved()
        {
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege, productkey) SELECT @user, productkey, 17, @privilege, productkey FROM velvovo_products WHERE productname = 'ISM'",
                ("user", long.Parse(_sid)), ("privilege", (long)VELTATIA.TRS.Common.Data.Interface.Enums.AdminPrivileges.AdmManageSecuritySetting));

            Assert.Equal("false", await Send(HttpMethod.Post, "/api/viewer/SubmissionGateWay/save-fda-esg-center", "{\"Center\":\" \"}"));
            Assert.Equal("false", await Send(HttpMethod.Post, "/api/viewer/SubmissionGateWay/remove-fda-esg-center", "{\"Center\":\"" + Unique("none-") + "\"}"));
        }
        #endregion
    }
}
