/*
 * Tests that call the viewer's data-access and business classes directly against a PostgreSQL
 * database, with no HTTP in between. Each test starts with UseTestDatabase, which runs once per
 * process: it writes a .config file holding the connection string next to an empty Viewer.dll in a
 * fresh temp folder, then points ViewerAppSettings.AppPath at that file, and the data-access
 * classes read their connection from there. Tests seed rows under random numeric keys or
 * GUID-prefixed names so that concurrent and repeated runs don't meet. They then assert what the
 * data-access methods return and delete their rows in finally blocks, so a failed assertion still
 * cleans up. Raw inserts and deletes go through AccessDal with positional ? placeholders, filled
 * from the parameter list in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELTATIA.TRS.Viewer.Administration.DataAccess;
using VELTATIA.TRS.Viewer.Administration.Logic;
using VELTATIA.TRS.Viewer.Common.DataAccess;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess;
using VELTATIA.TRS.Viewer.Dossier.DataAccess;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using Xunit;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The review workflow and the auto-assign rules kept in the viewer's tables (db/postgresql/05_viewer.sql),
    /// on the database setup.sh made (or the one in ConnectionStrings__TRS50).
    /// </summary>
    public class ViewerDbTests
    {
        /// <summary>
        /// Guards _configured, so the setup happens once even if tests on several threads call
        /// UseTestDatabase at the same moment.
        /// </summary>
        private static readonly object Gate = new object();
        private static bool _configured;

        private static void UseTestDatabase()
        {
            lock (Gate)
            {
                // After the first successful run, later calls return at once, and AppPath stays
                // fixed for the rest of the process.
                if (_configured) return;
                // The environment variable wins when it is set; otherwise a local database on port
                // 5432 is assumed.
                var connectionString = Environment.GetEnvironmentVariable("ConnectionStrings__TRS50")
                                       ?? "Host=127.0.0.1;Port=5432;Database=trs;Username=trs;Password=trs";
                // The "N" format gives 32 hex digits with no dashes, so each process gets its own
                // folder.
                var appPath = Path.Combine(Path.GetTempPath(), "viewer-tests-" + Guid.NewGuid().ToString("N"), "Viewer.dll");
                Directory.CreateDirectory(Path.GetDirectoryName(appPath));
                // An empty file at the DLL path; the settings are read from the .config written
                // beside it.
                File.WriteAllText(appPath, string.Empty);
                File.WriteAllText(appPath + ".config",
                    "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"ConnectionString\" value=\"" + connectionString + "\" /></appSettings></configuration>");
                // _configured is set only after both files are written and AppPath is assigned, so
                // if writing throws, the next call tries again.
                ViewerAppSettings.AppPath = appPath;
                _configured = true;
            }
        }

        [Fact]
        public void SectionStatusIsReadBackAndInheritedByTheLeavesBelowIt()
        {
            UseTestDatabase();
            // A key between 900000001 and 999999999, so this run's workflow rows are unlikely to
            // meet another dossier's.
            long dossierKey = 900000000 + new Random().Next(1, 99999999);
            using (var db = new DossierDBAccess(false))
            {
                // A section-level Completed status on node m1/m1-2 of submission 0003, with the
                // comment "checked" that the history check reads back.
                var section = new WorkflowStatusInsertUpdate(dossierKey, "m1/m1-2", WorkflowStatusEnum.Completed, WorkflowType.SECTION, "0003", "checked");
                // A positive result is taken as success.
                Assert.True(db.InsertUpdateWorkflowStatusForNode(section, 1) > 0);
                // A submission-level InReview status, which nodes outside the section fall back
                // to.
                Assert.True(db.InsertUpdateWorkflowStatusForSubmission(dossierKey, "0003", WorkflowType.SUBMISSION, WorkflowStatusEnum.InReview, "", 1) > 0);

                var nodes = new List<LeafNode>
                {
                    new LeafNode { WorkflowKey = "m1/m1-2", Submission = "0003" },
                    new LeafNode { WorkflowKey = "m1/m1-2/cover.pdf", Submission = "0003" },
                    new LeafNode { WorkflowKey = "m2/a.pdf", Submission = "0003" }
                };
                // The third argument is the node keys as a quoted, comma-separated SQL list
                // matching the three nodes; the call fills WorkflowStatus, IsInheritWorkflow and
                // WorkflowStatusId on each LeafNode in place.
                db.GetWorkflowStatusInheritNodes(nodes, dossierKey, "'m1/m1-2','m1/m1-2/cover.pdf','m2/a.pdf'", "0003");

                // The section node keeps its own status and is not marked as inherited.
                Assert.Equal(WorkflowStatusEnum.Completed, nodes[0].WorkflowStatus);
                Assert.False(nodes[0].IsInheritWorkflow);
                // cover.pdf lies under m1/m1-2, so it takes Completed from the section and is
                // marked inherited.
                Assert.Equal(WorkflowStatusEnum.Completed, nodes[1].WorkflowStatus);
                Assert.True(nodes[1].IsInheritWorkflow);
                // m2/a.pdf is outside the section and gets the submission's InReview.
                Assert.Equal(WorkflowStatusEnum.InReview, nodes[2].WorkflowStatus);
                Assert.Equal(WorkflowStatusEnum.InReview, db.GetWorkflowStatusForSubmission(dossierKey, "0003").Status);
                // No status was written for the dossier itself, so it reads as NotStarted.
                Assert.Equal(WorkflowStatusEnum.NotStarted, db.GetWorkflowStatusForDossier(dossierKey).Status);

                // WorkflowStatusId was filled by GetWorkflowStatusInheritNodes; the history of
                // that status holds just the one entry with its comment.
                var history = db.GetWorkflowHistory(nodes[0].WorkflowStatusId);
                Assert.Equal("checked", history.Single().Comment);
            }
        }

        [Fact]
        public void AutoAssignRuleNamesAreUniqueAndRulesComeBackByPriority()
        {
            UseTestDatabase();
            // Eight hex characters prefix this run's rule names, and the cleanup finds the rules
            // by that prefix.
            var prefix = Guid.NewGuid().ToString("N").Substring(0, 8);
            // The user named "admin" given here is what the rules record as UpdatedBy.
            var business = new AutoAssignRuleBusiness(new ConfigDBAccess(false), new TrsVwrUser { ID = 1, Name = "admin" });
            try
            {
                Assert.True(business.AddAutoAssignRules(new AutoAssignRule { RuleName = prefix + "-b", FieldName = "region", Value = "US", Priority = 2 }));
                // "-a" is added second but with priority 1, so it must come back before "-b"
                // (priority 2).
                Assert.True(business.AddAutoAssignRules(new AutoAssignRule { RuleName = prefix + "-a", FieldName = "region", Value = "EU", Priority = 1 }));
                // A name that already exists is refused with false rather than an exception, even
                // when the other fields are empty.
                Assert.False(business.AddAutoAssignRules(new AutoAssignRule { RuleName = prefix + "-a", Priority = 3 }));

                var mine = business.GetAutoAssignRulesLists().Where(r => r.RuleName.StartsWith(prefix)).ToList();
                // The order follows Priority, the reverse of the order the rules were added in.
                Assert.Equal(new[] { prefix + "-a", prefix + "-b" }, mine.Select(r => r.RuleName));
                Assert.Equal("admin", mine[0].UpdatedBy);

                var renamed = mine[1];
                renamed.RuleName = prefix + "-a";
                // Renaming "-b" to the existing "-a" is refused on update too.
                Assert.False(business.UpdateAutoAssignRules(renamed));
            }
            finally
            {
                // Runs even after a failed assertion, removing every rule with this run's prefix.
                foreach (var rule in business.GetAutoAssignRulesLists().Where(r => r.RuleName.StartsWith(prefix)))
                {
                    business.DeleteAutoAssignRules(rule);
                }
            }
        }

        [Fact]
        public void RepositoriesAreFilteredByTypeAndNameAndADeletedOneIsLeftOut()
        {
            UseTestDatabase();
            var name = "repo-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var db = new RepositorySettingsDBAccess(false))
            {
                var repository = new ArchiveRepository { ArchiveName = name, ArchiveType = "File System", ArchivePath = "/data/" + name, SearchingLevel = 2, IsSupported = true };
                // The later calls use repository.Key, which the test expects this insert to have
                // set.
                Assert.True(db.InsertArchiveRepository(repository));
                try
                {
                    // The type argument is a comma-separated list; "File System, Documentum"
                    // matches the repository, "Documentum" alone does not.
                    Assert.Single(db.GetArchiveRepositories("File System, Documentum", name, false));
                    Assert.Empty(db.GetArchiveRepositories("Documentum", name, false));

                    // Marks the repository as being updated by "agent-1"; the reset by that same
                    // name clears the mark to null or empty.
                    db.UpdateRepositoryUpdatingBy(repository.Key, "agent-1");
                    Assert.Equal("agent-1", db.GetRepositoryUpdatingBy(repository.Key));
                    db.ResetRepositoriesAndConnectionsUpdatingBy("agent-1");
                    Assert.True(string.IsNullOrEmpty(db.GetRepositoryUpdatingBy(repository.Key)));

                    // The delete affects one row but only flags it: the default listing hides it,
                    // while passing true as the third argument returns it with IsDeleted set.
                    Assert.Equal(1, db.DeleteArchiveRepository(repository.Key));
                    Assert.Empty(db.GetArchiveRepositories(null, name, false));
                    Assert.True(db.GetArchiveRepositories(null, name, true).Single().IsDeleted);
                }
                finally
                {
                    // Physical removal, so the flagged row does not linger after the test.
                    db.DeleteArchiveRepositoryByPhysics(repository.Key);
                }
            }
        }

        [Fact]
        public void AnEctdConnectionNameIsUniqueAndConnectionsAreListedByTypeWithoutTheDisabledOnes()
        {
            UseTestDatabase();
            var name = "conn-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var db = new ConnectionManagerDBAccess(false))
            {
                var connection = new EctdConnection { Name = name, DBType = DatabaseType.PostgreSql, DataSource = "db-host", Status = (int)RepositoryStatus.Active };
                Assert.True(db.InsertEctdConnection(connection));
                try
                {
                    // The upper-cased name still throws DuplicateNameException, so the uniqueness
                    // check ignores case.
                    Assert.Throws<System.Data.DuplicateNameException>(() => db.CheckExistingEctdConnection(new EctdConnection { Name = name.ToUpperInvariant() }));
                    // Checking the stored connection against itself does not throw.
                    db.CheckExistingEctdConnection(connection);
                    Assert.Equal(DatabaseType.PostgreSql, db.GetEctdConnection(connection.Key).DBType);
                    Assert.Contains(db.GetAllUnDeletedConnections(DatabaseType.PostgreSql, false), c => c.Key == connection.Key);
                    // Asking for Oracle leaves out a PostgreSql connection, even with true as the
                    // second argument.
                    Assert.DoesNotContain(db.GetAllUnDeletedConnections(DatabaseType.Oracle, true), c => c.Key == connection.Key);

                    connection.Status = (int)RepositoryStatus.Disabled;
                    Assert.True(db.UpdateStatusEctdConnection(connection));
                    // Once the connection is Disabled, false leaves it out and true includes it.
                    Assert.DoesNotContain(db.GetAllUnDeletedConnections(false), c => c.Key == connection.Key);
                    Assert.Contains(db.GetAllUnDeletedConnections(true), c => c.Key == connection.Key);

                    Assert.True(db.DeleteEctdConnection(connection.Key));
                    // After the delete, a lookup by key returns null, while a lookup by name still
                    // finds the row, flagged IsDeleted.
                    Assert.Null(db.GetEctdConnection(connection.Key));
                    Assert.True(db.GetEctdConnections(name).Single().IsDeleted);
                }
                finally
                {
                    // Physical removal in finally, so the soft-deleted row does not stay behind.
                    db.DeleteEctdConnectionByPhysics(connection.Key);
                }
            }
        }

        [Fact]
        public void TheTasksOfOneSequenceOfADossierAreListedAlone()
        {
            UseTestDatabase();
            // A random key in 700000001..799999999; dossierKey + 1 is used as a neighbouring
            // dossier.
            long dossierKey = 700000000 + new Random().Next(1, 99999999);
            using (var dal = new AccessDal(false))
            {
                // Tasks for sequences 0001 and 0002 of the dossier, plus one for sequence 0001 of
                // the neighbour, so both the sequence and the dossier filters are exercised.
                foreach (var (dossier, sequence, title) in new[] { (dossierKey, "0001", "review"), (dossierKey, "0002", "later"), (dossierKey + 1, "0001", "elsewhere") })
                {
                    dal.ExecuteNonQuery("INSERT INTO vwr_task (dossierkey, submissionnumber, title, status) VALUES (?, ?, ?, 'New')",
                        new List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter>
                        {
                            new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = dossier },
                            new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = sequence },
                            new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = title }
                        });
                }
                try
                {
                    using (var db = new DossierDBAccess(false))
                    {
                        // Only "review" matches both the dossier key and sequence 0001.
                        Assert.Equal(new[] { "review" }, db.GetTaskBySequenceAndDossierKey(dossierKey, "0001").Select(t => t.Title));
                    }
                }
                finally
                {
                    // Removes the tasks of both keys used above.
                    dal.ExecuteNonQuery("DELETE FROM vwr_task WHERE dossierkey IN (?, ?)",
                        new List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter>
                        {
                            new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = dossierKey },
                            new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = dossierKey + 1 }
                        });
                }
            }
        }

        [Fact]
        public void UserMappingsAreReadForTheUserOrGroupOnly()
        {
            UseTestDatabase();
            long userKey = 800000000 + new Random().Next(1, 99999999);
            using (var dal = new AccessDal(false))
            {
                // Two mappings for the user, added vol-b first, and one for userKey + 1 that must
                // not appear.
                foreach (var (user, volume) in new[] { (userKey, "vol-b"), (userKey, "vol-a"), (userKey + 1, "vol-c") })
                {
                    dal.ExecuteNonQuery("INSERT INTO velvovo_usermapping (UserKey, Dms, Volume, MappedUserName, EncryptedPassword) VALUES (?, ?, ?, ?, ?)",
                        new List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter>
                        {
                            new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = user },
                            new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = "File System" },
                            new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = volume },
                            new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = "svc" },
                            new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = "x" }
                        });
                }
                try
                {
                    var mappings = new UserMappingControlDBAccess(false).GetUserMappings(userKey);
                    // Both of the user's mappings come back as vol-a then vol-b, the reverse of
                    // insert order, and the other user's vol-c is absent.
                    Assert.Equal(new[] { "vol-a", "vol-b" }, mappings.Select(m => m.DataModel.Volume));
                    Assert.All(mappings, m => Assert.Equal(userKey, m.DataModel.UserKey));
                }
                finally
                {
                    dal.ExecuteNonQuery("DELETE FROM velvovo_usermapping WHERE UserKey IN (?, ?)",
                        new List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter>
                        {
                            new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = userKey },
                            new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = userKey + 1 }
                        });
                }
            }
        }

        [Fact]
        public void TheValidationsOfASubmissionAreListedByItsSubmissionKey()
        {
            UseTestDatabase();
            long dossierKey = 600000000 + new Random().Next(1, 99999999);
            using (var dal = new AccessDal(false))
            {
                // RETURNING makes ExecuteQuery yield the new submissionkey in Rows[0][0],
                // converted to long.
                var submissionKey = Convert.ToInt64(dal.ExecuteQuery("INSERT INTO vwr_indx_submission (dossierkey, sequencenumber, inactive) VALUES (?, '0003', 0) RETURNING submissionkey",
                    new List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter> { new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = dossierKey } }).Rows[0][0]);
                // The validation row carries no sequence number of its own.
                dal.ExecuteNonQuery("INSERT INTO vwr_indx_validatesubmission (dossierkey, submissionkey, validationstatus) VALUES (?, ?, 'Passed')",
                    new List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter>
                    {
                        new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = dossierKey },
                        new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = submissionKey }
                    });
                try
                {
                    var business = new VELTATIA.TRS.Viewer.Dossier.Logic.ValidateSubmissionBusiness(new ValidateSubmissionDBAccess(), null);
                    // The result still reads "0003", the sequence number of the submission row,
                    // joined to its validation status.
                    Assert.Equal(new[] { "0003:Passed" }, business.GetValidateSubmissionsBySubmissionKey(submissionKey).Select(v => v.SequenceNumber + ":" + v.ValidationStatus));
                }
                finally
                {
                    // Validations are deleted before the submission they refer to.
                    dal.ExecuteNonQuery("DELETE FROM vwr_indx_validatesubmission WHERE dossierkey = ?",
                        new List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter> { new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = dossierKey } });
                    dal.ExecuteNonQuery("DELETE FROM vwr_indx_submission WHERE dossierkey = ?",
                        new List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter> { new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = dossierKey } });
                }
            }
        }

        [Fact]
        public void TheDeletedCommentsAssignedToAUserAreListedAsDeletedOnes()
        {
            UseTestDatabase();
            long userKey = 500000000 + new Random().Next(1, 99999999);
            // One parameter list holding userKey, reused for the insert's two placeholders and for
            // the delete.
            var user = new List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter> { new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = userKey } };
            using (var dal = new AccessDal(false))
            {
                // Two comments on dossier 1, both assigned to the user: "live" with isdeleted 0
                // and "deleted" with isdeleted 1.
                dal.ExecuteNonQuery("INSERT INTO vwr_ectd_comment (dossierkey, subject, assigneduserkey, isdeleted) VALUES (1, 'live', ?, 0), (1, 'deleted', ?, 1)",
                    new List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter> { user[0], user[0] });
                try
                {
                    using (var db = new DossierDBAccess(false))
                    {
                        var table = db.GetDeletedComments(userKey, 1, true, false, DossierStage.Archive, false, null);
                        // Only the comment flagged deleted is listed.
                        Assert.Equal(new[] { "deleted" }, table.Rows.Cast<System.Data.DataRow>().Select(r => r["subject"].ToString()));
                    }
                }
                finally
                {
                    dal.ExecuteNonQuery("DELETE FROM vwr_ectd_comment WHERE assigneduserkey = ?", user);
                }
            }
        }

        [Fact]
        public void AGroupSubmissionLookupListsADossierOnceMarkedAsFavouriteOnlyForTheUserWhoKeepsIt()
        {
            UseTestDatabase();
            // The search resolves its connection through the process-wide DIContainerAccess, where a test
            // host may have left its disposed container.
            VELTATIA.TRS.Viewer.Plugin.DIContainerAccess.Instance.RegisterInstance(new Unity.UnityContainer());
            // Keys in 400000001..499999999; userKey + 1 also keeps the dossier as a favourite, and
            // userKey + 2 does not.
            long userKey = 400000000 + new Random().Next(1, 99999999);
            var number = "app-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var dal = new AccessDal(false))
            {
                // The dossier's name is the random number, and its key comes back from RETURNING.
                var dossierKey = Convert.ToInt64(dal.ExecuteQuery("INSERT INTO vwr_archivedossier (dossiername, dossiertype) VALUES (?, 'eCTD') RETURNING dossierkey",
                    new List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter> { new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = number } }).Rows[0][0]);
                var dossier = new List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter> { new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = dossierKey } };
                // The CTE inserts submission 0000 and, in the same statement, a metadata row whose
                // value is the number the search looks for.
                dal.ExecuteNonQuery("WITH s AS (INSERT INTO vwr_indx_submission (dossierkey, sequencenumber) VALUES (?, '0000') RETURNING submissionkey) INSERT INTO vwr_indx_metadata (submissionkey, value) SELECT submissionkey, ? FROM s",
                    new List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter> { dossier[0], new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = number } });
                // Two users mark the same dossier as favourite, so two favourite rows refer to it.
                dal.ExecuteNonQuery("INSERT INTO vwr_favoritedossier (userkey, dossierkey) VALUES (?, ?), (?, ?)",
                    new List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter>
                    {
                        new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = userKey }, dossier[0],
                        new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = userKey + 1 }, dossier[0]
                    });
                try
                {
                    using (var search = new DossierSearchDBAccess())
                    {
                        var criteria = new List<VELTATIA.TRS.Viewer.AdvancedSearch.Entity.AdvancedSearchCriteria> { new VELTATIA.TRS.Viewer.AdvancedSearch.Entity.AdvancedSearchCriteria { AttributeValue = number } };
                        // For userKey the dossier appears once, as a favourite, despite the two
                        // favourite rows; for userKey + 2, who keeps none, it appears once and not
                        // as a favourite.
                        Assert.Equal(new[] { true }, search.GetGroupSubmissionByApplicationNumberKeys(criteria, userKey).Select(d => d.IsFavorite));
                        Assert.Equal(new[] { false }, search.GetGroupSubmissionByApplicationNumberKeys(criteria, userKey + 2).Select(d => d.IsFavorite));
                    }
                }
                finally
                {
                    // Child rows go first: favourites, then metadata, then submissions, then the
                    // dossier itself.
                    dal.ExecuteNonQuery("DELETE FROM vwr_favoritedossier WHERE dossierkey = ?", dossier);
                    dal.ExecuteNonQuery("DELETE FROM vwr_indx_metadata WHERE submissionkey IN (SELECT submissionkey FROM vwr_indx_submission WHERE dossierkey = ?)", dossier);
                    dal.ExecuteNonQuery("DELETE FROM vwr_indx_submission WHERE dossierkey = ?", dossier);
                    dal.ExecuteNonQuery("DELETE FROM vwr_archivedossier WHERE dossierkey = ?", dossier);
                }
            }
        }

        [Fact]
        public void InactiveUsersAreListedOnlyWhenAskedForAndAGroupIsReadAsAGroup()
        {
            UseTestDatabase();
            var name = "u-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var dal = new AccessDal(false))
            {
                // An active user, a user with status 256, and a row of type 2, all named with the
                // run's prefix.
                foreach (var (suffix, type, status) in new[] { ("active", 1, 0L), ("inactive", 1, 256L), ("group", 2, 0L) })
                {
                    dal.ExecuteNonQuery("INSERT INTO velvovo_usergroup (UserName, Type, Status, IsDeleted) VALUES (?, ?, ?, 0)",
                        new List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter>
                        {
                            new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = name + "-" + suffix },
                            new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = type },
                            new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = status }
                        });
                }
                try
                {
                    var db = new UserGroupDBAccess(false);
                    // GetUsers(false) returns only the active user; the type-2 row is not listed
                    // as a user.
                    Assert.Equal(new[] { name + "-active" }, db.GetUsers(false).Where(u => u.Name.StartsWith(name)).Select(u => u.Name));
                    // With true, the status-256 user is added, giving two; the group is still left
                    // out.
                    Assert.Equal(2, db.GetUsers(true).Count(u => u.Name.StartsWith(name)));

                    var groupKey = Convert.ToInt64(dal.ExecuteQuery("SELECT UserKey FROM velvovo_usergroup WHERE UserName = ?",
                        new List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter> { new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = name + "-group" } }).Rows[0][0]);
                    // Read by its key, the type-2 row comes back as a TrsVwrGroup.
                    Assert.IsType<TrsVwrGroup>(db.GetUserGroup(groupKey));
                }
                finally
                {
                    // The "-%" pattern deletes all three rows created under the prefix.
                    dal.ExecuteNonQuery("DELETE FROM velvovo_usergroup WHERE UserName LIKE ?",
                        new List<VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter> { new VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter { Value = name + "-%" } });
                }
            }
        }
    }
}
