/*
 * Drives the viewer's settings and account routes end to end through the in-process host from
 * WebApplicationFactory, with each test granting its own privileges by writing rows into the
 * database through Sql before calling the routes with Send. Send returns the response body as text
 * and fails the test unless the status matches the expected one, which defaults to success but can
 * be set to NoContent, BadRequest or Unauthorized. Results are checked against the parsed JSON,
 * the raw body or direct SQL reads. Names come from Unique, so saved groups, searches and centers
 * from one test are matched by name and not confused with other rows.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using Unity;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using Xunit;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The viewer's user management, correspondence, submission gateway, password and eCTD connection
    /// settings, its saved advanced searches and the settings and files it reads beside the program,
    /// through the program's host, signed in as a user of the test's own.
    /// </summary>
    public class ViewerSettingsRouteTests : ViewerRouteTestBase, IClassFixture<WebApplicationFactory<Program>>
    {
        /// <summary>
        /// Handed to the base constructor together with the factory; being a constant, it is the
        /// same for every test in the class.
        /// </summary>
        private const string Key = "viewer-settings-route-tests-signing-key-of-sixty-four-chars-0000";

        /// <summary>
        /// The factory is shared by all tests of the class through IClassFixture, so rows written
        /// by one test stay in the database the others use.
        /// </summary>
        public ViewerSettingsRouteTests(WebApplicationFactory<Program> factory)
            : base(factory, Key)
        {
        }

        /// <summary>
        /// Reads the ID property of a returned account whatever its case, so "id", "ID" and "Id"
        /// all match; First throws if no such property exists, which fails the calling assertion.
        /// </summary>
        private static long Id(JToken account)
        {
            return account.Children<JProperty>().First(p => string.Equals(p.Name, "ID", StringComparison.OrdinalIgnoreCase)).Value.Value<long>();
        }

        #region User management
        [Fact]
        public async Task AGroupMadeThroughTheRoutesHoldsTheUserAddedToItUntilTheUserIsTakenOut()
        {
            // The group name gets the "group-" prefix, so it can be matched exactly in later
            // lookups.
            var name = Unique("group-");
            // AddGroup answers with the new group's key as the whole body; long.Parse fails the
            // test if the body is anything else.
            var groupKey = long.Parse(await Send(HttpMethod.Post, "/api/viewer/UserManagement/AddGroup", "{\"Name\":\"" + name + "\",\"Description\":\"route test\"}"));
            Assert.True(groupKey > 0);
            // Substring(2) drops the first two characters, so the lookup is made with part of the
            // name rather than all of it, and the new group must still be among the results.
            Assert.Contains(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/UserManagement/SearchGroupbyName/" + name.Substring(2))), g => Id(g) == groupKey);

            // _sid is used as a user key here and is compared as a long with account IDs below;
            // the route answers with the literal body true.
            Assert.Equal("true", await Send(HttpMethod.Post, "/api/viewer/UserManagement/AddUser2Group", "{\"GroupKey\":" + groupKey + ",\"UserKeys\":[" + _sid + "]}"));
            Assert.Contains(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/UserManagement/GetUserofGroup/" + groupKey)), u => Id(u) == long.Parse(_sid));

            Assert.Equal("true", await Send(HttpMethod.Delete, "/api/viewer/UserManagement/RemoveUserFromGroup", "{\"GroupKey\":" + groupKey + ",\"UserKeys\":[" + _sid + "]}"));
            // The group was just made and held only this user, so after the removal its member
            // list must be empty.
            Assert.Empty(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/UserManagement/GetUserofGroup/" + groupKey)));
        }

        [Fact]
        public async Task AUserIsAnActiveViewerUserThroughAnActiveGroupsViewerGrantOnlyWhenCombined()
        {
            // The group is made with a name only; no description is needed for AddGroup to return
            // a key.
            var groupKey = long.Parse(await Send(HttpMethod.Post, "/api/viewer/UserManagement/AddGroup", "{\"Name\":\"" + Unique("viewers-") + "\"}"));
            // AddGroup2User is the reverse direction of AddUser2Group: one user and a list of
            // groups.
            Assert.Equal("true", await Send(HttpMethod.Post, "/api/viewer/UserManagement/AddGroup2User", "{\"UserKey\":" + _sid + ",\"GroupKeys\":[" + groupKey + "]}"));
            // The grant is written with the group's key as userkey, so the signed-in user can
            // reach it only through the membership made just before.
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege, productkey) VALUES (@group, 6, 17, 1, 6)", ("group", groupKey));

            // The product key in the route is the same 6 written as objectkey and productkey in
            // the grant.
            Assert.Equal("true", await Send(HttpMethod.Get, "/api/viewer/UserManagement/IsActiveUserByProductKey/6"));
            // The two boolean path segments change the result: with false/true the user is listed,
            // with false/false below the same user is left out.
            Assert.Contains(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/UserManagement/GetActiveUsersByProductKey/false/true/6")), u => Id(u) == long.Parse(_sid));
            Assert.DoesNotContain(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/UserManagement/GetActiveUsersByProductKey/false/false/6")), u => Id(u) == long.Parse(_sid));

            // An inactive group grants nothing.
            Sql("UPDATE velvovo_usergroup SET status = 256 WHERE userkey = @group", ("group", groupKey));
            // Only the group's status changed, yet the answer flips to false, so the check reads
            // the status of the granting group and not just the grant row.
            Assert.Equal("false", await Send(HttpMethod.Get, "/api/viewer/UserManagement/IsActiveUserByProductKey/6"));
        }

        [Fact]
        public async Task AUserMappingIsStoredEncryptedWithTheUsersNameListedAndRemovedByItsKey()
        {
            var volume = Unique("volume-");
            // The route answers only true or false, so the stored row is looked up by SQL
            // afterwards.
            Assert.Equal("true", await Send(HttpMethod.Put, "/api/viewer/UserManagement/UpdateUserMapping",
                "{\"UserId\":" + _sid + ",\"Dms\":\"File System\",\"Volume\":\"" + volume + "\",\"UserName\":\"mapped\",\"Password\":\"secret\",\"LoggedinUserName\":\"tester\"}"));

            // The mapping's key is found by user, volume and mapped user name, since the volume is
            // unique to this test.
            var key = (long)Sql("SELECT usermappingkey FROM velvovo_usermapping WHERE userkey = @user AND volume = @volume AND mappedusername = 'mapped'", ("user", long.Parse(_sid)), ("volume", volume));
            // The account's user name is read because it is the third argument DesEncode needs to
            // decrypt the stored password.
            var userName = (string)Sql("SELECT username FROM velvovo_usergroup WHERE userkey = @user", ("user", long.Parse(_sid)));
            var encrypted = (string)Sql("SELECT encryptedpassword FROM velvovo_usermapping WHERE usermappingkey = @key", ("key", key));
            // Decrypting the stored value with the user name gives back "secret", which shows the
            // password is stored encrypted rather than as sent.
            Assert.Equal("secret", new VELTATIA.TRS.Common.Security.Cryptography.DesEncode(encrypted, true, userName).DecryptValue);
            // Assert.Single requires exactly one mapping for this user in the listing.
            var listed = Assert.Single(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/UserManagement/GetUserMappings?userKey=" + _sid)));
            // The listing nests the volume under dataModel and gives the password already
            // decrypted under userPassword.decryptValue.
            Assert.Equal((volume, "secret"), ((string)listed["dataModel"]["volume"], (string)listed["userPassword"]["decryptValue"]));

            Assert.Equal("true", await Send(HttpMethod.Delete, "/api/viewer/UserManagement/DeleteUserMapping/" + key));
            // The second delete of the same key answers false, because the row is already gone.
            Assert.Equal("false", await Send(HttpMethod.Delete, "/api/viewer/UserManagement/DeleteUserMapping/" + key));
        }
        #endregion

        #region Correspondence settings
        [Fact]
        public async Task AUserGrantedTheCorrespondenceSettingsAddsARegularFolderAndReadsItBack()
        {
            // The grant uses objecttype 16 with the Administration category as objectkey and the
            // correspondence privilege; the tests below use 17 for product and global grants.
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege) VALUES (@user, @module, 16, @privilege)",
                ("user", long.Parse(_sid)), ("module", (long)AdminCategory.Administration), ("privilege", (long)ViewerAdminPrivileges.ViewCorrespondenceSettings));
            var folder = Unique("Correspondence ");

            // The add's answer is not checked; the read below is what proves the folder was
            // stored.
            await Send(HttpMethod.Post, "/api/viewer/CorrespondenceSetting/regular", "{\"FolderName\":\"" + folder + "\"}");

            // Any string property equal to the folder name is accepted, so the check does not
            // depend on which property of the setting holds it.
            Assert.Contains(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/CorrespondenceSetting/regular")),
                c => c.Children<JProperty>().Any(p => p.Value.Type == JTokenType.String && p.Value.Value<string>() == folder));
        }

        [Fact]
        public async Task TortenexCorrespondenceSettingsThatCannotBeReadFailTheReadInsteadOfListingNone()
        {
            // The stored Tortenex settings are cut short, so they are no XML. (Their route also needs a
            // Tortenex licence, which the test's host has not, so the business is asked directly.)
            const string Entry = "GARVANEX.Correspondence.VV";
            // The current value is kept, or null when no row exists, so the finally block can
            // restore the table as it was.
            var stored = Sql("SELECT configvalue FROM vwr_config WHERE configentry = @entry", ("entry", Entry));
            // Upsert on configentry: a new row is inserted, or the existing value is overwritten
            // with the truncated XML.
            Sql("INSERT INTO vwr_config (configentry, configvalue, configtype) VALUES (@entry, '<CorrespondenceVV><TortenexVault>', 6) " +
                "ON CONFLICT (configentry) DO UPDATE SET configvalue = excluded.configvalue", ("entry", Entry));
            try
            {
                // The business class is taken from the child container registered as "Viewer
                // Plugin" inside the host's root Unity container.
                var viewer = ((IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer))).Resolve<IUnityContainer>("Viewer Plugin");
                // The read must throw XmlException rather than return an empty list of settings.
                await Assert.ThrowsAsync<System.Xml.XmlException>(() => viewer.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.CorrespondenceSettingBusiness>().GetTortenexConfigSettings());
            }
            finally
            {
                // With no earlier row the test row is deleted; otherwise the old value is written
                // back. Both branches get the same parameters, and the DELETE leaves value unused.
                Sql(stored == null ? "DELETE FROM vwr_config WHERE configentry = @entry" : "UPDATE vwr_config SET configvalue = @value WHERE configentry = @entry",
                    ("entry", Entry), ("value", stored ?? ""));
            }
        }
        #endregion

        #region Submission gateway
        [Fact]
        public async Task AUserManagingTheSecuritySettingsConfiguresAnFdaCenterAndRemovesIt()
        {
            // INSERT ... SELECT takes the key of the product named ISM for both objectkey and
            // productkey; if no such product exists, no grant is written.
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege, productkey) SELECT @user, productkey, 17, @privilege, productkey FROM velvovo_products WHERE productname = 'ISM'",
                ("user", long.Parse(_sid)), ("privilege", (long)VELTATIA.TRS.Common.Data.Interface.Enums.AdminPrivileges.AdmManageSecuritySetting));
            var center = Unique("CDER-");

            Assert.Equal("true", await Send(HttpMethod.Post, "/api/viewer/SubmissionGateWay/save-fda-esg-center", "{\"Center\":\"" + center + "\",\"Description\":\"drugs\"}"));
            // The check is a substring search on the raw body, so the center's name anywhere in
            // the list counts.
            Assert.Contains(center, await Send(HttpMethod.Get, "/api/viewer/SubmissionGateWay/get-fda-esg-centers"));

            // Removal is a POST with the center in the body, not a DELETE.
            Assert.Equal("true", await Send(HttpMethod.Post, "/api/viewer/SubmissionGateWay/remove-fda-esg-center", "{\"Center\":\"" + center + "\"}"));
            Assert.DoesNotContain(center, await Send(HttpMethod.Get, "/api/viewer/SubmissionGateWay/get-fda-esg-centers"));
        }

        [Fact]
        public async Task AnFdaCentersDescriptionAndSubmissionTypeReadBackAsTheyWereSaved()
        {
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege, productkey) SELECT @user, productkey, 17, @privilege, productkey FROM velvovo_products WHERE productname = 'ISM'",
                ("user", long.Parse(_sid)), ("privilege", (long)VELTATIA.TRS.Common.Data.Interface.Enums.AdminPrivileges.AdmManageSecuritySetting));
            var center = Unique("CBER-");

            // The apostrophe and the "<" make sure text that needs escaping in SQL or markup is
            // stored and read back unchanged.
            Assert.Equal("true", await Send(HttpMethod.Post, "/api/viewer/SubmissionGateWay/save-fda-esg-center",
                "{\"Center\":\"" + center + "\",\"Description\":\"children's vaccines\",\"SubmissionTypes\":[{\"Subtype\":\"IND < 30 days\"}]}"));
            // Single fails if the center is missing or listed twice; property names are matched
            // ignoring case.
            var saved = JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/SubmissionGateWay/get-fda-esg-centers"))
                .Single(c => (string)((JObject)c).GetValue("Center", StringComparison.OrdinalIgnoreCase) == center);

            Assert.Equal("children's vaccines", (string)((JObject)saved).GetValue("Description", StringComparison.OrdinalIgnoreCase));
            // Reads Subtype from the first element of SubmissionTypes, the one sent with the save.
            Assert.Equal("IND < 30 days", (string)((JObject)((JObject)saved).GetValue("SubmissionTypes", StringComparison.OrdinalIgnoreCase)[0]).GetValue("Subtype", StringComparison.OrdinalIgnoreCase));
            // Removes the center again; the result is not asserted, since the test has already
            // proved the round trip.
            await Send(HttpMethod.Post, "/api/viewer/SubmissionGateWay/remove-fda-esg-center", "{\"Center\":\"" + center + "\"}");
        }
        #endregion

        #region Password setting and eCTD connections
        [Fact]
        public async Task ThePasswordSettingsAreTheStoredPolicy()
        {
            // This grant uses objectkey 0 with objecttype 17 and the privilege for viewing
            // password settings.
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege) VALUES (@user, 0, 17, @privilege)",
                ("user", long.Parse(_sid)), ("privilege", (long)VELVOVOAdminPrivileges.ViewPasswordSettings));
            // The newest Minimum Password row by configkey is taken, or '0' when none exists, so
            // the expected value is defined even on an empty table.
            var stored = Convert.ToInt32(Sql("SELECT coalesce((SELECT stringvalue FROM velvovo_config WHERE configname = 'Password Settings' AND valuename = 'Minimum Password' ORDER BY configkey DESC LIMIT 1), '0')"));

            // The route's JSON uses camelCase, so the field is minimumPassword.
            Assert.Equal(stored, JObject.Parse(await Send(HttpMethod.Get, "/api/viewer/PasswordSetting"))["minimumPassword"].Value<int>());
        }

        [Fact]
        public async Task AnEctdConnectionAddedIsListedUnderItsDatabaseTypeUntilItIsDeleted()
        {
            // objectkey 6 with objecttype 16 and the System privilege of the viewer's admin set.
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege) VALUES (@user, 6, 16, @privilege)",
                ("user", long.Parse(_sid)), ("privilege", (long)ViewerAdminPrivileges.System));
            var name = Unique("connection-");

            // The body is matched as text, so it must contain "success":true with no space after
            // the colon.
            Assert.Contains("\"success\":true", await Send(HttpMethod.Post, "/api/viewer/EctdConnection/InsertConnection", "{\"Name\":\"" + name + "\",\"DBType\":\"PostgreSQL\",\"DataSource\":\"db-host\",\"Status\":1}"));
            // The new connection appears exactly once under type 2 and not under type 0; its key
            // is taken from that listing for the delete.
            var listed = JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/EctdConnection/certain-type-connection/2")).Single(c => (string)c["name"] == name);
            Assert.DoesNotContain(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/EctdConnection/certain-type-connection/0")), c => (string)c["name"] == name);

            // The key token is joined into the path as it was returned.
            Assert.Equal("true", await Send(HttpMethod.Delete, "/api/viewer/EctdConnection/DeleteConnection/" + listed["key"]));
            Assert.DoesNotContain(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/EctdConnection/certain-type-connection/2")), c => (string)c["name"] == name);
        }
        #endregion

        #region Advanced search
        [Fact]
        public async Task ASearchSavedOnADossierCriterionIsListedReadKeptAsAFavoriteAndDeleted()
        {
            // DossierName must be an offered dossier criterion for the saved search below to make
            // sense.
            Assert.Contains(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/AdvanceSearch/dossier-search-creteria-names")), c => (string)c["value"] == "DossierName");
            var name = Unique("search-");

            // The save answers with the stored search, whose id is used for every later call.
            var saved = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/AdvanceSearch", "{\"SearchName\":\"" + name + "\",\"SearchCriteriaList\":[{\"ObjectType\":1,\"AttributeName\":\"DossierName\",\"CriteriaName\":\"DossierName\",\"Filter\":1,\"AttributeValue\":\"paracetamol\",\"Operator\":0}]}"));
            var id = saved["id"].Value<long>();
            // Each listed filter carries a user name besides the search name.
            Assert.Contains(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/AdvanceSearch/search-filters")), f => (string)f["searchName"] == name && (string)f["userName"] != null);
            var read = JObject.Parse(await Send(HttpMethod.Get, "/api/viewer/AdvanceSearch/search-filter/" + id));
            // The search was saved with one criterion, so reading it back must give exactly one,
            // holding the value sent.
            Assert.Equal("paracetamol", (string)Assert.Single(read["searchCriteriaList"])["attributeValue"]);

            // Marking a favorite takes the id inside a JSON object.
            Assert.Equal("true", await Send(HttpMethod.Post, "/api/viewer/AdvanceSearch/insert-favorite", "{\"Id\":" + id + "}"));
            Assert.True(JObject.Parse(await Send(HttpMethod.Get, "/api/viewer/AdvanceSearch/search-filter/" + id))["isFavorite"].Value<bool>());
            // Favorites refer to the search by advancedSearchKey, not by id.
            Assert.Contains(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/AdvanceSearch/get-favorite-by-user")), f => f["advancedSearchKey"].Value<long>() == id);

            // delete-search takes a JSON array of ids, here holding just one.
            Assert.Equal("true", await Send(HttpMethod.Post, "/api/viewer/AdvanceSearch/delete-search", "[" + id + "]"));
            Assert.DoesNotContain(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/AdvanceSearch/search-filters")), f => (string)f["searchName"] == name);
            // count(*) comes back as a long, so the expected value must be 0L; an int 0 would not
            // equal the boxed long.
            Assert.Equal(0L, Sql("SELECT count(*) FROM vwr_advancedsearchcriteria WHERE searchkey = @id", ("id", id)));
        }

        [Fact]
        public async Task TheMetadataCriteriaAreTheIndexedAttributeNames()
        {
            var attribute = Unique("attribute-");
            // RETURNING gives the new row's key so it can be compared with the value the route
            // offers.
            var key = Sql("INSERT INTO vwr_indx_attributename (attrname, displayname) VALUES (@name, @name) RETURNING attrnamekey", ("name", attribute));

            // Each metadata criterion pairs the attribute name with its key as text, so the key is
            // compared through ToString.
            Assert.Contains(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/AdvanceSearch/metadata-search-creteria-names")), c => (string)c["name"] == attribute && (string)c["value"] == key.ToString());
        }

        [Fact]
        public async Task ASavedSearchWidgetOnADashboardNamesItsSearch()
        {
            // The id of a search saved on a Region criterion is kept for the widget below.
            var search = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/AdvanceSearch", "{\"SearchName\":\"" + Unique("widget-") + "\",\"SearchCriteriaList\":[{\"ObjectType\":1,\"AttributeName\":\"Region\",\"CriteriaName\":\"Region\",\"Filter\":1,\"AttributeValue\":\"EU\",\"Operator\":0}]}"))["id"].Value<long>();
            // The widget's Configuration is a JSON string inside the JSON body, so its quotes are
            // escaped twice; with a search id of 42 the stored configuration reads
            // {"AdvanceKey":42}.
            Assert.Contains("\"success\":true", await Send(HttpMethod.Post, "/api/Dashboard/add-dashboard",
                "{\"Name\":\"" + Unique("home-") + "\",\"Widgets\":[{\"Name\":\"advance-search-1\",\"Configuration\":\"{\\\"AdvanceKey\\\":" + search + "}\"}]}"));

            // The used keys come back as a plain array of numbers.
            Assert.Contains(search, JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/WidgetViewer/get-advanced-search-used-keys")).Values<long>());
        }
        #endregion

        #region Files and settings beside the program
        [Fact]
        public async Task TheCompareViewOpensTheConfiguredNumberOfDocuments()
        {
            // The whole body is the number 4.
            Assert.Equal("4", await Send(HttpMethod.Get, "/api/viewer/FileHandling/GetMaxTabOpenByCompareview"));
        }

        [Fact]
        public async Task AStreamIsServedAsTheMimeTypeOfItsExtension()
        {
            // CreateDirectory returns the existing folder or makes it, so the file can be written
            // whether or not the session folder exists yet.
            var folder = Directory.CreateDirectory(System.Configuration.ConfigurationManager.AppSettings["CommonSessionFolder"]).FullName;
            // The stream id is the file's name inside that folder, and its .csv extension decides
            // the answer's content type.
            var stream = Unique("stream-") + ".csv";
            File.WriteAllText(Path.Combine(folder, stream), "a,b");

            // The body is ignored; LastContentType holds the content type of the latest response.
            await Send(HttpMethod.Get, "/api/viewer/FileHandling/get-stream-with-contenttype?streamId=" + stream);
            Assert.Equal("text/csv", LastContentType);
        }

        [Fact]
        public async Task ATransitionRuleIsFoundByItsLevelAndStatuses()
        {
            // Type 1 moving from status 0 to 3 has an automatic rule.
            var rule = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/WorkflowStatus/getTransitionRule", "{\"WorkflowType\":1,\"FromStatus\":0,\"ToStatus\":3}"));
            Assert.Equal((int)WorkflowUpdateType.Automatic, rule["type"].Value<int>());

            // A discarded dossier discards its sequences.
            rule = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/WorkflowStatus/getTransitionRule", "{\"WorkflowType\":0,\"FromStatus\":11,\"ToStatus\":15}"));
            // Assert.Single requires exactly one triggered transition.
            var trigger = Assert.Single(rule["triggerTransitions"]);
            Assert.Equal((int)WorkflowType.Sequence, trigger["level"].Value<int>());
            Assert.Equal((int)WorkflowStatusEnum.Discard, trigger["status"].Value<int>());

            // Type 1 from 0 to 15 has no rule, so the route answers NoContent instead of an empty
            // rule.
            await Send(HttpMethod.Post, "/api/viewer/WorkflowStatus/getTransitionRule", "{\"WorkflowType\":1,\"FromStatus\":0,\"ToStatus\":15}", HttpStatusCode.NoContent);
        }
        #endregion

        #region Error paths
        [Fact]
        public async Task TheAccountRoutesRefuseWhatTheRulesForbid()
        {
            // A group name is taken once, in any case.
            var name = Unique("taken-");
            // The first add returns a key, so anything but "0" passes.
            Assert.NotEqual("0", await Send(HttpMethod.Post, "/api/viewer/UserManagement/AddGroup", "{\"Name\":\"" + name + "\"}"));
            // The same name in capitals returns 0, so names are compared without regard to case.
            Assert.Equal("0", await Send(HttpMethod.Post, "/api/viewer/UserManagement/AddGroup", "{\"Name\":\"" + name.ToUpperInvariant() + "\"}"));

            // The signed-in account is a user, not a group: it is not removed as one, and a user is
            // no group to add users to.
            Assert.Equal("false", await Send(HttpMethod.Delete, "/api/viewer/UserManagement/RemoveUserGroupByKeyAndUserType/" + (int)VELTATIA.TRS.Viewer.Entity.ObjectType.Group));
            // The account is an existing, active user, so the false just below is due to the key
            // not being a group.
            Assert.Equal("true", await Send(HttpMethod.Get, "/api/viewer/UserManagement/IsActiveUser?userKey=" + _sid));
            // The user's own key is given as the group key.
            Assert.Equal("false", await Send(HttpMethod.Post, "/api/viewer/UserManagement/AddUser2Group", "{\"GroupKey\":" + _sid + ",\"UserKeys\":[" + _sid + "]}"));

            // Without a grant of the viewer the user is no active viewer user; no grant is revoked
            // that is not there.
            Assert.Equal("false", await Send(HttpMethod.Get, "/api/viewer/UserManagement/IsActiveUserByProductKey/6"));
            // Revoking with 0 answers false.
            Assert.Equal("false", await Send(HttpMethod.Get, "/api/viewer/UserManagement/RevokePrivileges/0"));

            // A mapping needs an account that is there.
            Assert.Equal("false", await Send(HttpMethod.Put, "/api/viewer/UserManagement/UpdateUserMapping",
                "{\"UserId\":-1,\"Dms\":\"File System\",\"Volume\":\"v\",\"UserName\":\"mapped\",\"Password\":\"secret\"}"));
        }

        [Fact]
        public async Task TheSettingsAreDeniedWithoutTheirPrivilege()
        {
            // The correspondence route refuses with BadRequest and "Access denied" in the body,
            // while the gateway routes below answer Unauthorized.
            Assert.Contains("Access denied", await Send(HttpMethod.Get, "/api/viewer/CorrespondenceSetting/regular", expected: HttpStatusCode.BadRequest));
            await Send(HttpMethod.Get, "/api/viewer/SubmissionGateWay/get-fda-esg-centers", expected: HttpStatusCode.Unauthorized);
            // The save is refused before any center is stored.
            await Send(HttpMethod.Post, "/api/viewer/SubmissionGateWay/save-fda-esg-center", "{\"Center\":\"CBER\"}", HttpStatusCode.Unauthorized);
        }

        [Fact]
        public async Task AnFdaCenterWithoutANameOrNotConfiguredIsNeitherSavedNorRemoved()
        {
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege, productkey) SELECT @user, productkey, 17, @privilege, productkey FROM velvovo_products WHERE productname = 'ISM'",
                ("user", long.Parse(_sid)), ("privilege", (long)VELTATIA.TRS.Common.Data.Interface.Enums.AdminPrivileges.AdmManageSecuritySetting));

            // A center of only a space counts as having no name and is not saved.
            Assert.Equal("false", await Send(HttpMethod.Post, "/api/viewer/SubmissionGateWay/save-fda-esg-center", "{\"Center\":\" \"}"));
            // A center that was never saved cannot be removed, so the answer is false.
            Assert.Equal("false", await Send(HttpMethod.Post, "/api/viewer/SubmissionGateWay/remove-fda-esg-center", "{\"Center\":\"" + Unique("none-") + "\"}"));
        }
        #endregion
    }
}
