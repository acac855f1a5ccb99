/*
 * Drives the viewer's routes end to end through the host. Each test seeds rows straight into the
 * database with the base class's Sql, then calls a route with Send as the test's own user, so what
 * comes back depends on rows this test wrote. Repository and SeedEctdDossier build a File System
 * repository holding a dossier in the folder of its name, and Grant gives the user a dossier
 * grant. The file manager and list tests use these helpers to pair a granted dossier with an
 * ungranted neighbour in the same repository. Names come from Unique and keys from random numbers,
 * so repeated runs are unlikely to meet each other's rows.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.Plugin;
using Xunit;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The grants the viewer reads for a user through the program's host: the route names the
    /// product (the viewer's is 6), and the grants come back of every object type; the dossier lists,
    /// the remote file manager and the submission list keep to what the user is granted.
    /// </summary>
    public class ViewerGrantedAccessRouteTests : ViewerRouteTestBase, IClassFixture<WebApplicationFactory<Program>>
    {
        /// <summary>
        /// The base class uses this key both as the host's Tokens:Key and to sign the test's
        /// tokens, so the two always agree.
        /// </summary>
        private const string Key = "viewer-granted-access-route-tests-signing-key-of-64-characters00";

        public ViewerGrantedAccessRouteTests(WebApplicationFactory<Program> factory)
            : base(factory, Key)
        {
        }

        /// <summary>
        /// Finds a property by name whatever its letter case, so the assertions hold for camelCase
        /// or PascalCase JSON; First throws when the property is missing, which fails the test.
        /// </summary>
        private static long Value(JToken access, string name)
        {
            return access.Children<JProperty>().First(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).Value.Value<long>();
        }

        [Fact]
        public async Task TheUsersDossierAndSubmissionGrantsComeBackUnderTheViewerProductAndNoOneElses()
        {
            // A random dossier key keeps grants from earlier runs apart: if Next returns 5, the
            // dossier is 700000005 and the submission 700000006, always within 700000001 to
            // 799999999.
            long dossier = 700000000 + new Random().Next(1, 99999999), submission = dossier + 1;
            // A second user gets a grant on the same dossier, so the route is shown to filter by
            // user and not merely by object.
            long other = long.Parse(Db.DbTestSettings.NewUser());
            // The user's dossier grant uses object type 114 and the submission grant 118; the
            // third row is the other user's grant, which must not come back.
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege) VALUES (@u, @d, 114, 2), (@u, @s, 118, 2), (@o, @d, 114, 2)",
                ("u", long.Parse(_sid)), ("d", dossier), ("s", submission), ("o", other));

            // The 6 in the route names the viewer product; the answer is a JSON array of grant
            // objects.
            var accesses = JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/UserManagement/GetUserGrantedAccess/6/false"));

            Assert.Contains(accesses, a => Value(a, "objectKey") == dossier && Value(a, "typeCode") == 114);
            Assert.Contains(accesses, a => Value(a, "objectKey") == submission && Value(a, "typeCode") == 118);
            // Every returned grant belongs to the signed-in user, so the other user's row on the
            // same dossier is left out.
            Assert.All(accesses, a => Assert.Equal(long.Parse(_sid), Value(a, "userKey")));
        }

        /// <summary>A File System repository at \\Archive\{name}; returns its key.</summary>
        private object Repository(string name)
        {
            // RETURNING hands the new key back as Sql's scalar result, typed object, which the
            // seeding helpers pass on unchanged as a parameter.
            return Sql("INSERT INTO vwr_archiverepository (archivename, archivetype, archivepath) VALUES (@name, 'File System', @path) RETURNING repositorykey",
                ("name", name), ("path", @"\\Archive\" + name));
        }

        /// <summary>A US eCTD dossier in the repository's folder of its name, with its sequence 0000 cached; returns its key.</summary>
        private long SeedEctdDossier(object repository, string name)
        {
            // The relative path is the dossier's name, so its files sit under
            // \\Archive\{repository}\{dossier}; the cast unboxes the returned key.
            var dossier = (long)Sql("INSERT INTO vwr_archivedossier (dossiername, dossiertype, region, repositorykey, relativepath) VALUES (@name, 'eCTD', 'US', @repository, @name) RETURNING dossierkey",
                ("name", name), ("repository", repository));
            // Sequence 0000 is given a cache date; the file manager tests point at a file under
            // this 0000 folder.
            Sql("INSERT INTO vwr_indx_submission (dossierkey, sequencenumber, lastcacheddate, dossiertype) VALUES (@dossier, '0000', now(), 'eCTD')", ("dossier", dossier));
            return dossier;
        }

        private void Grant(long dossier)
        {
            // The same grant shape as in the first test: object type 114 with privilege 2 for the
            // test's user.
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege) VALUES (@u, @d, 114, 2)", ("u", long.Parse(_sid)), ("d", dossier));
        }

        [Fact]
        public async Task TheCachedModeListHoldsTheGrantedEctdDossiersWithTheUsersFavorites()
        {
            var repository = Repository(Unique("cached-"));
            // Both dossiers share a repository and differ only in the grant, so only the list's
            // grant filter can separate them.
            long granted = SeedEctdDossier(repository, Unique("granted-")), other = SeedEctdDossier(repository, Unique("other-"));
            Grant(granted);
            // This favorite row is what the route must turn into isFavorite true on the granted
            // dossier.
            Sql("INSERT INTO vwr_favoritedossier (userkey, dossierkey) VALUES (@u, @d)", ("u", long.Parse(_sid)), ("d", granted));

            var dossiers = JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/EctdDossier/getEctdDossiersWithCachedMode"));

            // Single also fails if the granted dossier came back twice.
            Assert.True(dossiers.Single(d => Value(d, "dossierKey") == granted)["isFavorite"].Value<bool>());
            Assert.DoesNotContain(dossiers, d => Value(d, "dossierKey") == other);
        }

        [Fact]
        public async Task TheRemoteFileManagerRefusesADeniedFolderAndADossierTheUserMayNotRead()
        {
            string repository = Unique("rfm-"), granted = Unique("granted-"), other = Unique("other-");
            var repositoryKey = Repository(repository);
            Grant(SeedEctdDossier(repositoryKey, granted));
            SeedEctdDossier(repositoryKey, other);
            // Builds the UNC path of the dossier's 0000 cover file and doubles each backslash so
            // it survives inside a JSON string: \\Archive\r\d\0000\cover.pdf is sent as
            // \\\\Archive\\r\\d\\0000\\cover.pdf.
            string Path(string dossier) => (@"\\Archive\" + repository + @"\" + dossier + @"\0000\cover.pdf").Replace(@"\", @"\\");
            // The body is built by concatenation, so the path handed in must already be
            // JSON-escaped.
            async Task<JObject> Check(string path) => JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/FileManager/HasAccessRight", "{\"fullPath\":\"" + path + "\"}"));

            // This literal is already escaped and decodes to \\Restricted\report.pdf, which must
            // be refused with the DeniedFolder message rather than a read-access one.
            Assert.Equal("DeniedFolder", (string)(await Check(@"\\\\Restricted\\report.pdf"))["message"]);
            Assert.True((await Check(Path(granted)))["success"].Value<bool>());
            // The ungranted dossier sits in the same repository, so this refusal comes from the
            // missing dossier grant and not from the repository path.
            var refused = await Check(Path(other));
            Assert.False(refused["success"].Value<bool>());
            Assert.Equal("lacks_read_access", (string)refused["message"]);
        }

        [Fact]
        public async Task TheRemoteFileManagerRefusesSeveralPathsWhenALaterOneIsInADossierTheUserMayNotRead()
        {
            string repository = Unique("rfm-"), granted = Unique("granted-"), other = Unique("other-");
            var repositoryKey = Repository(repository);
            Grant(SeedEctdDossier(repositoryKey, granted));
            SeedEctdDossier(repositoryKey, other);
            string Path(string dossier) => (@"\\Archive\" + repository + @"\" + dossier + @"\0000\cover.pdf").Replace(@"\", @"\\");

            // fullPath is a JSON array here, with the granted path first; the whole request is
            // refused once a later path lacks a grant.
            var refused = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/FileManager/HasAccessRight", "{\"fullPath\":[\"" + Path(granted) + "\",\"" + Path(other) + "\"]}"));
            Assert.False(refused["success"].Value<bool>());
            Assert.Equal("lacks_read_access", (string)refused["message"]);
        }

        [Fact]
        public async Task TheRemoteFileManagerRefusesTheDeniedFolderNamedInAnotherLetterCase()
        {
            // Unlike the previous test's Check, this one escapes the backslashes itself, so the
            // paths below are written as plain UNC strings.
            async Task<JObject> Check(string path) => JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/FileManager/HasAccessRight", "{\"fullPath\":\"" + path.Replace(@"\", @"\\") + "\"}"));

            // Both letter cases of the folder name must hit the same denial.
            foreach (var path in new[] { @"\\restricted\report.pdf", @"\\RESTRICTED\report.pdf" })
            {
                var answer = await Check(path);
                // The path is the assertion message, so a failure names the letter case that
                // slipped through.
                Assert.False(answer["success"].Value<bool>(), path);
                Assert.Equal("DeniedFolder", (string)answer["message"]);
            }
        }

        [Fact]
        public async Task TheSubmissionListStopsAtTheLicenceAndBeyondItListsEachSequenceWithItsTasks()
        {
            // Sequence 0000 comes from the seeding helper; the 0001 row added next has no cache
            // date and no task.
            long dossier = SeedEctdDossier(Repository(Unique("tasks-")), Unique("tasks-"));
            Sql("INSERT INTO vwr_indx_submission (dossierkey, sequencenumber, dossiertype) VALUES (@d, '0001', 'eCTD')", ("d", dossier));
            // The task on 0000 has the test's user as leader, and its M1 assignment makes the same
            // user the module reviewer.
            var task = Sql("INSERT INTO vwr_task (dossierkey, submissionnumber, title, status, leader, createddate) VALUES (@d, '0000', 'review', 'New', @u, now()) RETURNING taskid",
                ("d", dossier), ("u", long.Parse(_sid)));
            Sql("INSERT INTO vwr_taskassignment (taskid, assignmodule, assignto) VALUES (@t, 'M1', @u)", ("t", task), ("u", long.Parse(_sid)));

            // The route answers Unauthorized for this user, so the rows are then read from the
            // dossier service directly, resolved through the process-wide DIContainerAccess.
            await Send(HttpMethod.Get, "/api/viewer/SubmissionList/list?dossierKey=" + dossier, expected: System.Net.HttpStatusCode.Unauthorized);

            var rows = DIContainerAccess.Instance.Resolve<IDossierService>().GetSubmissionListTasksByDossierKey(dossier);
            // Leader and reviewer names are compared with the username the account was created
            // with.
            var name = (string)Sql("SELECT username FROM velvovo_usergroup WHERE userkey = @u", ("u", long.Parse(_sid)));
            // One row per sequence, in sequence order, including the sequence that has no task.
            Assert.Equal(new[] { "0000", "0001" }, rows.Select(r => r.SubmissionNumber));
            Assert.Equal((long)task, rows[0].TaskId);
            Assert.Equal(name, rows[0].LeaderName);
            Assert.Equal(name, rows[0].ModuleReviewersRaw);
            // A sequence without a task comes back with no leader and a task id of zero or less.
            Assert.Null(rows[1].Leader);
            Assert.True(rows[1].TaskId <= 0);
        }
    }
}
