/*
 * Checks the viewer's user management, admin privilege filter, document reference and XPress
 * services by calling them in process against the database, with no web host. The constructor
 * gives DIContainerAccess a fresh container and points the viewer's settings at a temporary config
 * file holding the connection string, once per process under a static lock. Each test makes its
 * accounts through NewAccount, which records every key in _accounts, and the document reference
 * tests record their submission in _referenceSubmission. Dispose deletes by both after each test.
 * Request builds a bare authorization context so the admin filter can run without routing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Npgsql;
using Unity;
using VELTATIA.TRS.API.Viewer.Plugin.Attributes;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.eCTDXPress.Service.Impl;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Impl;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Logic;
using VELTATIA.TRS.Viewer.UserManagement.Service.Impl;
using Xunit;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The viewer's permission checks (IUserManagementService and the admin privilege filter) on the
    /// users, groups and ACL entries of the database setup.sh made, and the eCTDXPress service's
    /// refusals.
    /// </summary>
    [Collection(nameof(ViewerPermissionTests))]
    public class ViewerPermissionTests : IDisposable
    {
        /// <summary>
        /// The same variable the route tests read, so the in-process services and the direct SQL
        /// here use one database.
        /// </summary>
        private static readonly string ConnectionString = Environment.GetEnvironmentVariable("ConnectionStrings__TRS50")
                                                          ?? "Host=127.0.0.1;Port=5432;Database=trs;Username=trs;Password=trs";
        /// <summary>
        /// Gate and _configured make the setup run once per process, although xUnit builds a new
        /// instance for each test.
        /// </summary>
        private static readonly object Gate = new object();
        private static bool _configured;
        private readonly UserManagementService _service = new UserManagementService();
        /// <summary>
        /// Every account key this test made, so Dispose can remove the accounts and the rows that
        /// point at them.
        /// </summary>
        private readonly List<long> _accounts = new List<long>();
        /// <summary>
        /// Set by the document reference tests to the random submission key they used; Dispose
        /// deletes references with this source submission.
        /// </summary>
        private long _referenceSubmission;

        public ViewerPermissionTests()
        {
            lock (Gate)
            {
                // Only the first instance in the process does the setup; later ones return at
                // once.
                if (_configured) return;
                // The viewer services resolve through the process-wide DIContainerAccess; a test host's viewer
                // package left its own (by now disposed) container there, so these tests give it a container of their own.
                DIContainerAccess.Instance.RegisterInstance(new UnityContainer());
                // A fresh temporary folder holds an empty Viewer.dll; only its path is used, so
                // the file has no content.
                var appPath = Path.Combine(Path.GetTempPath(), "viewer-permission-tests-" + Guid.NewGuid().ToString("N"), "Viewer.dll");
                Directory.CreateDirectory(Path.GetDirectoryName(appPath));
                File.WriteAllText(appPath, string.Empty);
                // The config beside it is named after the dll with .config appended and carries
                // the connection string as the ConnectionString app setting.
                File.WriteAllText(appPath + ".config",
                    "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"ConnectionString\" value=\"" + ConnectionString + "\" /></appSettings></configuration>");
                // AppPath is set only after both files are written.
                ViewerAppSettings.AppPath = appPath;
                _configured = true;
            }
        }

        /// <summary>Removes the accounts the test made, with their memberships, grants and preferences.</summary>
        public void Dispose()
        {
            // One connection serves all the deletes; each statement runs on its own, with no
            // transaction around them.
            using (var connection = new NpgsqlConnection(ConnectionString))
            {
                connection.Open();
                // Memberships, grants and preferences are deleted before the accounts themselves;
                // when _accounts is empty, the ANY matches delete nothing.
                foreach (var sql in new[]
                         {
                             "DELETE FROM velvovo_objecttree WHERE childkey = ANY(@k) OR parentkey = ANY(@k)", "DELETE FROM velvovo_aclentry WHERE userkey = ANY(@k)",
                             "DELETE FROM vwr_userpreference WHERE userkey = ANY(@k)", "DELETE FROM velvovo_usergroup WHERE userkey = ANY(@k)",
                             "DELETE FROM vwr_documentreference WHERE sourcesubmissionid = @s"
                         })
                {
                    var command = new NpgsqlCommand(sql, connection);
                    // Both parameters are bound on every statement, even on those that name only
                    // one of them.
                    command.Parameters.AddWithValue("k", _accounts.ToArray());
                    command.Parameters.AddWithValue("s", _referenceSubmission);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>A new account (type 1 a user, 2 a group); the user is put in the group when one is given.</summary>
        private long NewAccount(int type, string name, long status = 0, long? groupKey = null)
        {
            using (var connection = new NpgsqlConnection(ConnectionString))
            {
                connection.Open();
                // issystem and isdeleted are 0, so the ADMINISTRATORS lookup, which skips rows
                // whose isdeleted is nonzero, can find a group made here.
                var insert = new NpgsqlCommand("INSERT INTO velvovo_usergroup (type, username, status, issystem, isdeleted) VALUES (@t, @n, @s, 0, 0) RETURNING userkey", connection);
                insert.Parameters.AddWithValue("t", type);
                insert.Parameters.AddWithValue("n", name);
                insert.Parameters.AddWithValue("s", status);
                long key = (long)insert.ExecuteScalar();
                // The key is recorded before the membership insert, so Dispose removes the account
                // even if that insert fails.
                _accounts.Add(key);
                if (groupKey.HasValue)
                {
                    // Membership is an object tree edge from the group (type 2) down to the user
                    // (type 1).
                    var member = new NpgsqlCommand("INSERT INTO velvovo_objecttree (parentkey, parenttype, childkey, childtype) VALUES (@g, 2, @u, 1)", connection);
                    member.Parameters.AddWithValue("g", groupKey.Value);
                    member.Parameters.AddWithValue("u", key);
                    member.ExecuteNonQuery();
                }
                return key;
            }
        }

        /// <summary>The installation's ADMINISTRATORS group, when it has one.</summary>
        private static long? ExistingAdministrators()
        {
            using (var connection = new NpgsqlConnection(ConnectionString))
            {
                connection.Open();
                // The name is matched case-insensitively through upper and deleted rows are
                // skipped; the lowest key wins among several, and ExecuteScalar's null for no
                // match stays null through the cast.
                return (long?)new NpgsqlCommand("SELECT userkey FROM velvovo_usergroup WHERE type = 2 AND upper(username) = 'ADMINISTRATORS' AND COALESCE(isdeleted, 0) = 0 ORDER BY userkey LIMIT 1", connection).ExecuteScalar();
            }
        }

        /// <summary>
        /// A dash and eight hex digits of a new Guid follow the prefix, as in reviewers-1a2b3c4d.
        /// </summary>
        private static string Unique(string prefix) => prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        private static AuthorizationFilterContext Request(long? userKey)
        {
            // With a key, the identity has an authentication type and so counts as authenticated,
            // carrying the key as its sid claim; without one, it is unauthenticated and has no
            // claims.
            var identity = userKey.HasValue ? new ClaimsIdentity(new[] { new Claim("sid", userKey.Value.ToString()) }, "Bearer") : new ClaimsIdentity();
            var http = new DefaultHttpContext { User = new ClaimsPrincipal(identity) };
            // Empty route data, an empty action descriptor and an empty filter list are enough for
            // OnAuthorization to run.
            return new AuthorizationFilterContext(new ActionContext(http, new RouteData(), new ActionDescriptor()), new List<IFilterMetadata>());
        }

        #region Administration privileges
        [Fact]
        public void AViewerAdminPrivilegeOfTheUsersGroupCountsOnlyWhenCombinedAndOnlyForItsModule()
        {
            // The privilege goes on the group, not the user, so the user holds it only through
            // membership.
            long group = NewAccount(2, Unique("reviewers"));
            long user = NewAccount(1, Unique("reviewer"), groupKey: group);
            // The two flags are combined with a bitwise OR into one stored value under the
            // Administration category.
            Assert.True(new UserPrivilegesBusiness(new AclEntryDBAccess()).SaveUserViewerAdminPrivileges(group, (long)AdminCategory.Administration,
                (long)(ViewerAdminPrivileges.ViewJobs | ViewerAdminPrivileges.Viewer)));

            // With the third argument true, the group's privileges count for its member; with
            // false, they do not.
            Assert.True(_service.HasAdminPrivilege(user, (long)AdminCategory.Administration, true, ViewerAdminPrivileges.ViewJobs));
            Assert.False(_service.HasAdminPrivilege(user, (long)AdminCategory.Administration, false, ViewerAdminPrivileges.ViewJobs));
            // A flag the group was never given fails, even though other flags were stored.
            Assert.False(_service.HasAdminPrivilege(user, (long)AdminCategory.Administration, true, ViewerAdminPrivileges.ViewCorrespondenceSettings));
            // The next category up gets none of the Administration privileges.
            Assert.False(_service.HasAdminPrivilege(user, (long)AdminCategory.Administration + 1, true, ViewerAdminPrivileges.ViewJobs));
            // The ISM check reads the VELVOVOAdminPrivileges flags, so the viewer flags stored
            // above grant nothing there.
            Assert.False(_service.HasISMAdminPrivilege(user, (long)AdminCategory.Administration, true, VELVOVOAdminPrivileges.ViewPasswordSettings));
        }

        [Fact]
        public void TheAdminPrivilegeFilterRefusesASignedInUserWithoutThePrivilegeAndLetsTheOthersThrough()
        {
            long user = NewAccount(1, Unique("admin"));
            var filter = new ViewerAdminPrivilegeAttribute(ViewerAdminPrivileges.ViewAdministration);

            var refused = Request(user);
            // A signed-in user with no stored privilege gets an UnauthorizedResult set on the
            // context, which stops the action.
            filter.OnAuthorization(refused);
            Assert.IsType<UnauthorizedResult>(refused.Result);

            // Category 6 is the one the filter reads for this user's viewer administration
            // privileges.
            new UserPrivilegesBusiness(new AclEntryDBAccess()).SaveUserViewerAdminPrivileges(user, 6, (long)ViewerAdminPrivileges.ViewAdministration);
            var allowed = Request(user);
            filter.OnAuthorization(allowed);
            // A null Result means the filter let the request go on.
            Assert.Null(allowed.Result);

            var anonymous = Request(null);
            filter.OnAuthorization(anonymous);
            // A request without an authenticated identity also gets no result from this filter.
            Assert.Null(anonymous.Result);
        }
        #endregion

        #region Users, groups and preferences
        [Fact]
        public void AccountsAreFoundByNameAndTheirStateAndAdministratorsMembershipAreRead()
        {
            string name = Unique("Reader");
            // Status 256 is the value this test expects IsDeActiveUser to report as deactivated.
            long inactive = NewAccount(1, Unique("gone"), status: 256);
            // An existing ADMINISTRATORS group is reused and left in place, since only groups made
            // here enter _accounts.
            long administrators = ExistingAdministrators() ?? NewAccount(2, "ADMINISTRATORS");
            long user = NewAccount(1, name, groupKey: administrators);

            // The name is upper-cased before the lookup, so a match shows the lookup ignores
            // letter case.
            Assert.Equal(user, _service.GetUserByName(name.ToUpperInvariant()).ID);
            Assert.True(_service.IsDeActiveUser(inactive));
            // A key with no account counts as deactivated.
            Assert.True(_service.IsDeActiveUser(-1));
            Assert.False(_service.IsDeActiveUser(user));
            Assert.True(_service.IsUserInAdminGroup(user));
            // The inactive account was never put in the group.
            Assert.False(_service.IsUserInAdminGroup(inactive));
            Assert.Contains(_service.GetUserofGroup(administrators), u => u.ID == user);
        }

        [Fact]
        public void APreferenceIsSavedOnceAUserAndNameAndUpdatedInPlace()
        {
            long user = NewAccount(1, Unique("prefs"));
            // The first save inserts a row and returns its positive id.
            long id = _service.SaveUserPreference(new UserPreference { UserKey = user, ConfigName = "DossierListColumns", ConfigValue = "name" });
            Assert.True(id > 0);
            // Saving the same user and name again returns the same id, so the row is updated
            // rather than duplicated.
            Assert.Equal(id, _service.SaveUserPreference(new UserPreference { UserKey = user, ConfigName = "DossierListColumns", ConfigValue = "name,region" }));

            // The name is read back in lower case, so the lookup ignores letter case.
            Assert.Equal("name,region", _service.GetUserPreference(user, "dossierlistcolumns").ConfigValue);
            // Only one row exists after the two saves.
            Assert.Single(_service.GetUserPreferences(user));
            Assert.Null(_service.GetUserPreference(user, "Other"));
        }
        #endregion

        #region Document references
        [Fact]
        public void ADocumentReferenceIsStoredOnceAndUpdatedThroughTheDossierService()
        {
            var service = new EctdDossierService();
            // The random key lies in 900000001 to 999999998, keeps runs apart, and is stored in
            // _referenceSubmission so Dispose deletes the rows.
            long submission = _referenceSubmission = 900000000 + new Random().Next(1, 99999999);
            var reference = new DocumentReference { SourceLeafId = "src-1", ReferenceLeafId = "ref-1", SourceSubmissionId = submission, ReferenceDossierName = "Other", ReferenceSequenceNumber = "0002", ReferenceTitle = "Cover" };
            service.InsertDocumentReferenceDossier(reference);
            // After this second insert of the same reference, the read and update below must still
            // work on a single stored reference.
            service.InsertDocumentReferenceDossier(reference);

            reference.ReferenceTitle = "Cover letter";
            service.UpdateDocumentReferenceDossier(reference);
            // The lookup takes the reference leaf, the source leaf and the source submission, in
            // that order.
            var stored = service.GetDocumentReferenceInfo("ref-1", "src-1", submission);
            Assert.Equal("Cover letter", stored.ReferenceTitle);
            // A field the update did not touch keeps its inserted value.
            Assert.Equal("0002", stored.ReferenceSequenceNumber);
            // A reference leaf that was never inserted reads back as null.
            Assert.Null(service.GetDocumentReferenceInfo("ref-2", "src-1", submission));
        }

        [Fact]
        public void UpdatingOneReferenceOfASourceLeafLeavesItsOtherReferencesAsTheyWere()
        {
            var service = new EctdDossierService();
            long submission = _referenceSubmission = 900000000 + new Random().Next(1, 99999999);
            var cover = new DocumentReference { SourceLeafId = "src-1", ReferenceLeafId = "ref-1", SourceSubmissionId = submission, ReferenceTitle = "Cover" };
            service.InsertDocumentReferenceDossier(cover);
            // A second reference under the same source leaf and submission, differing only in its
            // reference leaf.
            service.InsertDocumentReferenceDossier(new DocumentReference { SourceLeafId = "src-1", ReferenceLeafId = "ref-2", SourceSubmissionId = submission, ReferenceTitle = "Summary" });

            cover.ReferenceTitle = "Cover letter";
            service.UpdateDocumentReferenceDossier(cover);
            Assert.Equal("Cover letter", service.GetDocumentReferenceInfo("ref-1", "src-1", submission).ReferenceTitle);
            // The null-conditional makes a missing row fail as a mismatch with null instead of a
            // NullReferenceException.
            Assert.Equal("Summary", service.GetDocumentReferenceInfo("ref-2", "src-1", submission)?.ReferenceTitle);
        }
        #endregion

        #region eCTDXPress
        [Fact]
        public void AConnectionWithoutAnApiAddressIsNotIntegratedAndCannotBeRead()
        {
            var service = new EctdXPressService();
            var local = new EctdConnection { Name = "local" };
            // Only the name is set, so this connection has no API address.
            Assert.False(service.IsIntegrationMode(local));
            Assert.True(service.IsIntegrationMode(new EctdConnection { ApiAddressUrl = "https://ectd.example/" }));
            // The empty strings and false fill GetApplication's other arguments; asking a
            // connection without an API address for an application throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => service.GetApplication(local, new EctdApplication(), EctdProcessMode.Full, "", "", "", false));
        }
        #endregion
    }

    /// <summary>Runs after the parallel test classes, whose hosts register the viewer container.</summary>
    [CollectionDefinition(nameof(ViewerPermissionTests), DisableParallelization = true)]
    public class ViewerPermissionTestsCollection
    {
    }
}
