/*
 * Runs the viewer plugin end to end through the program's web host and its PostgreSQL database.
 * Each test seeds rows with the base class's Sql helper and lays out files below the file-system
 * repository root with Folder. Most then map the test user to the volume through the
 * UpdateUserMapping route, call a viewer route with Send, and check both the JSON reply and the
 * rows the route left behind. ArchivedDossier builds the shared fixture of one granted
 * two-sequence dossier. Every test in the class reuses one WebApplicationFactory, and each works
 * on names it gets from Unique.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using Unity;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Commands;
using VELTATIA.TRS.API.Viewer.Plugin.Models;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using Xunit;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The viewer plugin through the program's host on the PostgreSQL DB of db/postgresql/setup.sh:
    /// its package configures its container at the start, its licence checks refuse what the
    /// refusing licence stand-in does not grant, and its agent discovers and caches dossiers.
    /// </summary>
    public class ViewerRouteTests : ViewerRouteTestBase, IClassFixture<WebApplicationFactory<Program>>
    {
        /// <summary>
        /// Handed to the base constructor together with the shared factory, so every test instance
        /// of the class uses the same value.
        /// </summary>
        private const string Key = "viewer-route-tests-signing-key-of-sixty-four-characters-00000000";

        /// <summary>
        /// Written as the last-modified date of both seeded sequences and as the cache date of
        /// sequence 0001. Because caching later stores this same value as 0000's cache date, the
        /// test at 148 can compare it exactly instead of comparing against the current time.
        /// </summary>
        private static readonly DateTime Modified = new DateTime(2024, 5, 1, 10, 0, 0);

        /// <summary>
        /// The regional reader of the archived sequences of region "ZC" (the build has no archived
        /// region processor): it reads every sequence it is given and notes which, in which mode.
        /// </summary>
        private class CachingSequenceReader : IEctdProcessor
        {
            /// <summary>
            /// Holds one "sequence:mode" entry per sequence handed to Process, in call order, such
            /// as "0000:RefreshCache". The caching test compares the whole list, so any extra or
            /// reordered read fails it.
            /// </summary>
            public readonly List<string> Read = new List<string>();

            /// <summary>
            /// Ignores every argument except the application's submission keys and the mode. It
            /// returns true, so the caching code treats each sequence it passes in as read
            /// successfully.
            /// </summary>
            public bool Process(EctdApplication ectd, IEctdRepository repository, EctdProcessMode mode = EctdProcessMode.Full, string langCode = "", string expandNodeId = "",
                string module = "", ReadModeType readMode = ReadModeType.Full, int subTopRecord = -1, bool processLeafId = true)
            {
                Read.AddRange(ectd.Submissions.Keys.Select(sequence => sequence + ":" + mode));
                return true;
            }

            public string GetSubmissionName(object source) => string.Empty;

            /// <summary>
            /// Reports success without reading anything, so the caching path that asks for the DTD
            /// version goes on.
            /// </summary>
            public bool ProcessGetDtdVersion(EctdApplication ectd, IEctdRepository repository, bool ignoreError) => true;
        }

        /// <summary>
        /// xUnit builds one factory for the class and passes it to each test instance; the base
        /// class receives it along with Key.
        /// </summary>
        public ViewerRouteTests(WebApplicationFactory<Program> factory)
            : base(factory, Key)
        {
        }

        /// <summary>
        /// An archived eCTD dossier of the region in a File System repository of its own, granted to
        /// the user: sequence 0000 never cached, 0001 cached when it last changed.
        /// </summary>
        private long ArchivedDossier(string region, string name, string repository = null)
        {
            // By default the archive path is \\name\archive, which matches the Root/volume/archive
            // layout that Folder writes when the volume and the dossier share a name. Passing
            // repository moves the dossier, as the volume-root test does with \\name.
            var repositoryKey = Convert.ToInt32(Sql("INSERT INTO vwr_archiverepository (archivename, archivetype, archivepath) VALUES (@name, 'File System', @path) RETURNING repositorykey",
                ("name", name), ("path", repository ?? @"\\" + name + @"\archive")));
            // The relative path equals the name, so the dossier's folder is the archive path plus
            // \name. The sequence count of 2 matches the two submissions inserted next.
            var dossierKey = Convert.ToInt64(Sql("INSERT INTO vwr_archivedossier (dossiername, dossiertype, region, repositorykey, relativepath, sequencecount) VALUES (@name, 'eCTD', @region, @repository, @name, 2) RETURNING dossierkey",
                ("name", name), ("region", region), ("repository", repositoryKey)));
            // Sequence 0000 gets no lastcacheddate, so it counts as changed since its last caching
            // and caching will read it.
            Sql("INSERT INTO vwr_indx_submission (dossierkey, sequencenumber, applicationname, inactive, lastmodifieddate) VALUES (@dossier, '0000', 'app', 0, @modified)", ("dossier", dossierKey), ("modified", Modified));
            // Sequence 0001 is cached at the moment it last changed, so caching skips it; this is
            // why only 0000 shows up in the reader.
            Sql("INSERT INTO vwr_indx_submission (dossierkey, sequencenumber, applicationname, inactive, lastmodifieddate, lastcacheddate) VALUES (@dossier, '0001', 'app', 0, @modified, @modified)", ("dossier", dossierKey), ("modified", Modified));
            // Grants the test user the dossier. The check-access test shows that a dossier without
            // such a row answers false.
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege) VALUES (@user, @dossier, 114, 2)", ("user", long.Parse(_sid)), ("dossier", dossierKey));
            return dossierKey;
        }

        /// <summary>A folder of a File System volume of the test's own, holding the files given (paths below the folder).</summary>
        private static void Folder(string volume, string folder, params string[] files)
        {
            // Every file gets the text "%PDF-1.4 " plus its own name, index.xml included, because
            // the tests only need the files to exist. WriteAllText overwrites a file that is
            // already there.
            foreach (var file in files)
            {
                // The layout Root/volume/archive/folder/file is the disk form of the UNC path
                // \\volume\archive\folder that the repository rows and the request bodies use.
                var path = Path.Combine(VELTATIA.TRS.WCF.DMS.Implementation.FileSystem.FileSystemDmsRepository.Root, volume, "archive", folder, file);
                // Creates every missing parent folder, so sequence and module subfolders such as
                // 0000\m1 need no separate step.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "%PDF-1.4 " + file);
            }
        }

        /// <summary>What the agent's manual discovery finds in the folder of the volume's repository (empty: no dossier).</summary>
        private Task<string> Discover(string volume, string folder, HttpStatusCode expected = HttpStatusCode.OK)
        {
            // The C# literal \\\\\\\\ becomes \\\\ in the JSON and \\ once parsed. For volume v
            // and folder f, the node path therefore reads \\v\archive\f and the repository path
            // \\v\archive. The tests pass NoContent as the expected status when the folder holds
            // no dossier.
            return Send(HttpMethod.Post, "/api/viewer/agent/GetManualDiscoverDossier",
                "{\"ExpandNode\":{\"Name\":\"" + folder + "\",\"Path\":\"\\\\\\\\" + volume + "\\\\archive\\\\" + folder + "\"},"
                + "\"Respository\":{\"ArchiveName\":\"" + volume + "\",\"ArchiveType\":\"File System\",\"ArchivePath\":\"\\\\\\\\" + volume + "\\\\archive\",\"SearchingLevel\":3}}", expected);
        }

        #region Start
        [Fact]
        public void TheViewerPackageConfiguresItsContainerAndHandsItToTheViewerServices()
        {
            // The root Unity container is registered in the host's service provider; the viewer's
            // own container is resolved from it by the name "Viewer Plugin".
            var root = (IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer));
            var viewer = root.Resolve<IUnityContainer>("Viewer Plugin");

            // GetInterface finds ICommand by name among the interfaces PasswordSettingCommand
            // implements, so the test needs no direct reference to that interface type.
            var command = typeof(PasswordSettingCommand).GetInterface("ICommand");
            Assert.IsType<PasswordSettingCommand>(viewer.Resolve(command, "PasswordSettingsCommandService"));
            Assert.True(viewer.IsRegistered<DTDInformation>());
            // DIContainerAccess.Instance answering here shows that the viewer services' static
            // container access was set while the host started.
            Assert.NotNull(DIContainerAccess.Instance.Resolve<IUserManagementService>());
            // The named command is absent from the root container, which shows the package
            // registers into its own child container rather than into the root.
            Assert.False(root.IsRegistered(command, "PasswordSettingsCommandService"));
        }
        #endregion

        #region Licence
        [Fact]
        public async Task TheRefusingLicenceGrantsNoEsgSubmissionAndNoFeatureSeat()
        {
            // Both routes answer with bare text, so the assertions compare the strings "false" and
            // "0".
            Assert.Equal("false", await Send(HttpMethod.Get, "/api/viewer/license/checkEsgLicense"));
            Assert.Equal("0", await Send(HttpMethod.Get, "/api/viewer/license/get-workflow-number-of-license-viewer"));
        }
        #endregion

        #region Agent
        [Fact]
        public async Task TheAgentWorksAsTheSystemUserOfItsSettingAndFindsNoAccessToAVolumeThatUserIsNotMappedTo()
        {
            // The volume name comes from Unique, so no user mapping can name it. The reply's
            // userName shows whose mappings the agent used for the lookup.
            var access = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/agent/checkAdminVolumeAccess", "{\"Path\":\"\\\\\\\\" + Unique("unmapped") + "\\\\archive\"}"));
            Assert.Equal("AgentAdmin", (string)access["userName"]);
            Assert.False((bool)access["canAccess"]);
        }

        [Fact]
        public async Task CachingADossierReadsTheSequencesChangedSinceTheirCachingAndLogsThemUnderACachingJob()
        {
            // The result is discarded. Reading Services only makes the factory build the host, so
            // DIContainerAccess.Instance is set before the next line reads it.
            _factory.Services.GetService(typeof(IUnityContainer));
            var container = DIContainerAccess.Instance.Resolve<IUnityContainer>();
            var reader = new CachingSequenceReader();
            // The caching code looks up its regional reader under the archive stage plus region
            // plus "EctdProcessor". For region ZC that key is filled by the recording reader, and
            // the ZD test shows the same key pattern in its error text.
            container.RegisterInstance<IEctdProcessor>(VELTATIA.TRS.Viewer.Entity.DossierView.DossierStage.Archive + "ZCEctdProcessor", reader);
            if (!container.IsRegistered<IEctdRepository>("eCTD"))
            {
                // The archived sequences' store, as the (missing) regional packages register it.
                container.RegisterType<IEctdRepository, VELTATIA.TRS.Viewer.Ectd.Logic.ArchivedEctdRepository>("eCTD");
            }
            var name = Unique("cached-");
            var dossierKey = ArchivedDossier("ZC", name);
            // Both sequence folders exist, so neither submission is removed for lack of a folder,
            // unlike the tests further down.
            Folder(name, name, Path.Combine("0000", "index.xml"), Path.Combine("0001", "index.xml"));
            // Maps the test user to the dossier's volume, so the agent's file-system calls on that
            // volume are made with a mapped account.
            await Send(HttpMethod.Put, "/api/viewer/UserManagement/UpdateUserMapping",
                "{\"UserId\":" + _sid + ",\"Dms\":\"File System\",\"Volume\":\"" + name + "\",\"UserName\":\"mapped\",\"Password\":\"secret\",\"LoggedinUserName\":\"tester\"}");

            // An empty submission string asks for the whole dossier. The reply array holds exactly
            // one entry, which Single enforces.
            var result = JArray.Parse(await Send(HttpMethod.Post, "/api/viewer/agent/cachedossier", "{\"dossierKey\":" + dossierKey + ",\"submission\":\"\"}")).Single();
            Assert.Equal(0, (int)result["result"]);
            // Only 0000 is read, and in RefreshCache mode, because 0001's cache date already
            // equals its modified date.
            Assert.Equal(new[] { "0000:RefreshCache" }, reader.Read);
            // The new cache date is the submission's last-modified date (Modified), not the time
            // the cache ran.
            Assert.Equal(Modified, Sql("SELECT lastcacheddate FROM vwr_indx_submission WHERE dossierkey = @dossier AND sequencenumber = '0000'", ("dossier", dossierKey)));
            // The caching job is found by its folder name, which is the dossier name, and its log
            // entry for sequence 0000 carries the completed resource id.
            Assert.Equal("submission.index.regional.cache.completed.1", Sql("SELECT l.stringresourceid FROM vwr_cachinglog l JOIN vwr_cachingjob j ON j.id = l.cachingjobid WHERE j.foldername = @name AND l.objectname = '0000'", ("name", name)));
        }

        [Fact]
        public async Task ADossierOfARegionNoPackageReadsIsNotCachedAndItsJobLogsWhy()
        {
            var name = Unique("uncached-");
            var dossierKey = ArchivedDossier("ZD", name);
            Folder(name, name, Path.Combine("0000", "index.xml"), Path.Combine("0001", "index.xml"));
            await Send(HttpMethod.Put, "/api/viewer/UserManagement/UpdateUserMapping",
                "{\"UserId\":" + _sid + ",\"Dms\":\"File System\",\"Volume\":\"" + name + "\",\"UserName\":\"mapped\",\"Password\":\"secret\",\"LoggedinUserName\":\"tester\"}");

            var result = JArray.Parse(await Send(HttpMethod.Post, "/api/viewer/agent/cachedossier", "{\"dossierKey\":" + dossierKey + ",\"submission\":\"\"}")).Single();
            // Region ZD has no reader registered, so caching answers -5 instead of 0.
            Assert.Equal(-5, (int)result["result"]);
            // Sql returns DBNull.Value for a NULL column, so this checks that the failed caching
            // left 0000's cache date unset.
            Assert.Equal(DBNull.Value, Sql("SELECT lastcacheddate FROM vwr_indx_submission WHERE dossierkey = @dossier AND sequencenumber = '0000'", ("dossier", dossierKey)));
            // The job log's error message names the reader key that was missing, built the same
            // way as the ZC registration.
            Assert.Contains(VELTATIA.TRS.Viewer.Entity.DossierView.DossierStage.Archive + "ZDEctdProcessor", (string)Sql("SELECT l.errormessage FROM vwr_cachinglog l JOIN vwr_cachingjob j ON j.id = l.cachingjobid WHERE j.foldername = @name AND l.objectname = '0000'", ("name", name)));
        }

        [Fact]
        public async Task CachingADossierWhoseFolderIsGoneFromItsVolumeDeletesItsSubmissionsAndKeepsTheDossier()
        {
            var name = Unique("gone-");
            var dossierKey = ArchivedDossier("ZD", name);
            // The volume holds only a folder named "other", so the dossier's own folder is absent.
            Folder(name, "other", "letter.pdf");
            await Send(HttpMethod.Put, "/api/viewer/UserManagement/UpdateUserMapping",
                "{\"UserId\":" + _sid + ",\"Dms\":\"File System\",\"Volume\":\"" + name + "\",\"UserName\":\"mapped\",\"Password\":\"secret\",\"LoggedinUserName\":\"tester\"}");

            var result = JArray.Parse(await Send(HttpMethod.Post, "/api/viewer/agent/cachedossier", "{\"dossierKey\":" + dossierKey + ",\"submission\":\"\"}")).Single();
            // Losing the whole folder still answers 0, yet every submission row of the dossier is
            // deleted while its dossier row stays.
            Assert.Equal(0, (int)result["result"]);
            Assert.Equal(0L, Sql("SELECT count(*) FROM vwr_indx_submission WHERE dossierkey = @dossier", ("dossier", dossierKey)));
            Assert.Equal(1L, Sql("SELECT count(*) FROM vwr_archivedossier WHERE dossierkey = @dossier", ("dossier", dossierKey)));
        }

        [Fact]
        public async Task CachingADossierWhoseSequenceFolderIsGoneDeletesThatSubmissionClosingItsOpenTaskAndKeepsTheOthers()
        {
            var name = Unique("sequence-gone-");
            var dossierKey = ArchivedDossier("ZD", name);
            // Only sequence 0000 has a folder, so 0001 is the sequence that is gone.
            Folder(name, name, Path.Combine("0000", "index.xml"));
            await Send(HttpMethod.Put, "/api/viewer/UserManagement/UpdateUserMapping",
                "{\"UserId\":" + _sid + ",\"Dms\":\"File System\",\"Volume\":\"" + name + "\",\"UserName\":\"mapped\",\"Password\":\"secret\",\"LoggedinUserName\":\"tester\"}");
            // An open task on sequence 0001, created by the test user; its taskid is what
            // RETURNING hands back to Sql.
            var task = Sql("INSERT INTO vwr_task (dossierkey, submissionnumber, title, status, creator) VALUES (@dossier, '0001', 'review', 'Open', @user) RETURNING taskid", ("dossier", dossierKey), ("user", long.Parse(_sid)));
            // A second user, so the close notice is expected for two distinct recipients.
            var reviewer = long.Parse(Db.DbTestSettings.NewUser());
            Sql("INSERT INTO vwr_taskassignment (taskid, assignto) VALUES (@task, @reviewer)", ("task", task), ("reviewer", reviewer));

            // Naming both sequences makes the route answer one entry per sequence.
            var result = JArray.Parse(await Send(HttpMethod.Post, "/api/viewer/agent/cachedossier", "{\"dossierKey\":" + dossierKey + ",\"submission\":\"0000,0001\"}"));
            // The comparison is ordered: the missing 0001 comes first with -6, and the present
            // 0000 follows with 0.
            Assert.Equal(new[] { "0001:-6", "0000:0" }, result.Select(r => (string)r["submssionSequence"] + ":" + (int)r["result"]));
            // string_agg over the remaining rows yields only "0000", so just the missing sequence
            // was deleted.
            Assert.Equal("0000", Sql("SELECT string_agg(sequencenumber, ',') FROM vwr_indx_submission WHERE dossierkey = @dossier", ("dossier", dossierKey)));
            Assert.Equal(1L, Sql("SELECT count(*) FROM vwr_archivedossier WHERE dossierkey = @dossier", ("dossier", dossierKey)));
            Assert.Equal("Closed", Sql("SELECT status FROM vwr_task WHERE taskid = @task", ("task", task)));
            // Its creator and its module reviewer each have the task-closed notice queued.
            Assert.Equal(_sid + "," + reviewer, Sql("SELECT string_agg(recipient_user_id::varchar, ',' ORDER BY recipient_user_id) FROM ts_task_notification_queue WHERE task_id = @task AND event_type = 'Closed'", ("task", task)));
        }

        [Fact]
        public async Task TheCorrespondenceFlagIsSetForAnArchivedDossierWithACorrespondenceFolderOnly()
        {
            // One Unique name for the correspondence folder and one for each of the two dossiers,
            // so other runs leave no matching rows.
            string letters = Unique("Letters "), with = Unique("letters-"), without = Unique("no-letters-");
            // 1L << 28 sets only bit 28 of the privilege written to this entry.
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege) VALUES (@user, 6, 16, @privilege)", ("user", long.Parse(_sid)), ("privilege", 1L << 28));
            // Registers the letters name as the regular correspondence folder name that the flag
            // check looks for.
            await Send(HttpMethod.Post, "/api/viewer/CorrespondenceSetting/regular", "{\"FolderName\":\"" + letters + "\"}");
            // Two cases: one dossier holds a folder with the correspondence name, and the other
            // holds only a sequence folder named 0000.
            foreach (var (name, folder) in new[] { (with, letters), (without, "0000") })
            {
                // The "/" separator inside the file argument still lands in a subfolder, since
                // Path.Combine keeps it.
                Folder(name, name, folder + "/letter.pdf");
                // Maps AgentAdmin to the volume, because the agent works as that user (see the
                // access test above).
                Sql("INSERT INTO velvovo_usermapping (userkey, dms, volume, mappedusername) SELECT userkey, 'File System', @volume, 'agent' FROM velvovo_usergroup WHERE username = 'AgentAdmin'", ("volume", name));
                var dossierKey = ArchivedDossier("EU", name);

                var result = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/agent/update-correspondence-dossier", "{\"dossierKey\":" + dossierKey + "}"));
                // The reply's flag and the stored iscontainscorrespondence column must agree: 1
                // only for the dossier holding the letters folder, 0 for the other.
                Assert.Equal(name == with, (bool)result["hasCorrespondence"]);
                Assert.Equal(name == with ? 1 : 0, Convert.ToInt32(Sql("SELECT iscontainscorrespondence FROM vwr_archivedossier WHERE dossierkey = @dossier", ("dossier", dossierKey))));
            }
        }

        [Fact]
        public void TheTortenexCorrespondenceCheckOfAVolumeThatNoCorrespondenceSettingNamesAnswersNoneInsteadOfFailing()
        {
            // As above, this only makes the host start before DIContainerAccess.Instance is used.
            _factory.Services.GetService(typeof(IUnityContainer));
            // The business object is resolved with constructor arguments: a DB access object built
            // with false, and a viewer user carrying the test user's id.
            var business = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.Dossier.Interface.IDossierManagerBusiness>(new List<object>
                { DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface.IDossierDBAccess>(new List<object> { false }), new VELTATIA.TRS.Viewer.UserManagement.Entity.TrsVwrUser { ID = long.Parse(_sid), Name = "tester" } });
            // The only configuration entry names a different volume from the one checked on the
            // next line.
            var configs = new List<VELTATIA.TRS.Viewer.Administration.Entity.CorrespondenceTortenex>
                { new VELTATIA.TRS.Viewer.Administration.Entity.CorrespondenceTortenex { Volume = Unique("other-"), Type = "letter", SubType = "", Classification = "" } };

            // A volume that no entry names gives an empty result rather than an exception.
            Assert.Empty(business.GetTortenexAppHasCorrespondence(@"\\" + Unique("vault-") + @"\archive", configs));
        }

        [Fact]
        public async Task TheDossierManagementListOfAFileSystemRepositoryRecordsTheDossiersItsAgentFindsAndListsThoseTheLicenceAllows()
        {
            var (volume, dossier, prefix, type) = (Unique("managed"), Unique("letters-"), Unique("letter"), Unique("type-"));
            // The dossier's only file sits one folder down, in docs, and its name matches the
            // subtype criteria inserted below.
            Folder(volume, dossier, Path.Combine("docs", prefix + "-1.pdf"));
            await Send(HttpMethod.Put, "/api/viewer/UserManagement/UpdateUserMapping",
                "{\"UserId\":" + _sid + ",\"Dms\":\"File System\",\"Volume\":\"" + volume + "\",\"UserName\":\"mapped\",\"Password\":\"secret\",\"LoggedinUserName\":\"tester\"}");
            // The subtype's criteria prefix*.pdf matches the file prefix-1.pdf written above.
            await Send(HttpMethod.Post, "/api/viewer/admin/SubtypeConfiguration/InsertSubtype", "{\"Type\":\"" + type + "\",\"Criteria\":\"" + prefix + "*.pdf\",\"DNPLevel\":2,\"IsAutoMatch\":true,\"Order\":1}");
            // A repository row with searching level 3 and status 1, pointing at the test's volume.
            var repositoryKey = Sql("INSERT INTO vwr_archiverepository (archivename, archivetype, archivepath, searchinglevel, status) VALUES (@name, 'File System', @path, 3, 1) RETURNING repositorykey",
                ("name", volume), ("path", @"\\" + volume + @"\archive"));

            // The licence stand-in grants no subtype, so the recorded dossier is not listed.
            var list = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/Agent/get-dossier-management-list", "{\"RepositoryKey\":" + repositoryKey + ",\"PageNumber\":0,\"IsRefresh\":false}"));
            Assert.Empty(list["dossiers"]);
            // Listing the repository ran the agent's discovery, which recorded the folder as a
            // Non-eCTD dossier of the new subtype.
            Assert.Equal("Non-eCTD " + type, Sql("SELECT dossiertype || ' ' || dossiersubtype FROM vwr_archivedossier WHERE repositorykey = @repository AND dossiername = @name", ("repository", repositoryKey), ("name", dossier)));
            // The discovery was logged under a caching job of type DiscoveryFS, found by the
            // dossier's folder name.
            Assert.Equal((int)VELTATIA.TRS.Viewer.Entity.JobType.DiscoveryFS, Sql("SELECT jobtype FROM vwr_cachingjob WHERE foldername = @name", ("name", dossier)));
            // Asking for page 1 with a refresh answers nextPage -1.
            Assert.Equal(-1, (int)JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/Agent/get-dossier-management-list", "{\"RepositoryKey\":" + repositoryKey + ",\"PageNumber\":1,\"IsRefresh\":true}"))["nextPage"]);
        }
        #endregion

        #region Outline tree
        [Fact]
        public async Task TheOutlineTreeCollapsesNothingOnASearchAndExpandsAllUpToItsLimit()
        {
            // The outline tree's settings come back as one JSON object from a plain GET.
            var config = JObject.Parse(await Send(HttpMethod.Get, "/api/viewer/OutlineTree/config"));
            Assert.False((bool)config["collapseOnSearch"]);
            Assert.Equal(2, (int)config["limitNodeExpandAll"]);
        }

        [Fact]
        public async Task AGrantedArchivedDossierIsOpenToItsUserWithTheSubmissionsGroupedWithItsOwn()
        {
            // This dossier is granted through ArchivedDossier; the one inserted below has no ACL
            // row.
            var dossierKey = ArchivedDossier("US", Unique("grouped-"));
            var other = Unique("other-");
            var ungranted = Sql("INSERT INTO vwr_archivedossier (dossiername, dossiertype, region, relativepath) VALUES (@name, 'eCTD', 'US', @name) RETURNING dossierkey", ("name", other));
            // The route segment after the key is passed as true in both calls, so the two answers
            // differ only by the grant.
            Assert.Equal("true", await Send(HttpMethod.Get, "/api/viewer/OutlineTree/check-access/" + dossierKey + "/true"));
            Assert.Equal("false", await Send(HttpMethod.Get, "/api/viewer/OutlineTree/check-access/" + ungranted + "/true"));

            // Its sequence 0000 is the primary of sequence 0005 of the other dossier's application.
            Sql("INSERT INTO vwr_groupedsubmission (prdossierkey, prsubkey, nprdossierkey, nprappnumber, nprapptype, nprseqnumber) " +
                "SELECT dossierkey, submissionkey, @other, 'NDA1', 'NDA', '0005' FROM vwr_indx_submission WHERE dossierkey = @dossier AND sequencenumber = '0000'",
                ("other", ungranted), ("dossier", dossierKey));
            // The grouped-submission row links this dossier's 0000 to sequence 0005 of the
            // ungranted dossier, and the route answers exactly one group for it.
            var group = Assert.Single(JArray.Parse(await Send(HttpMethod.Post, "/api/viewer/OutlineTree/view-group-submission-data", "{\"DossierKey\":" + dossierKey + "}")));
            Assert.Equal("Primary", (string)group["type"]);
            Assert.Equal("0000", (string)group["sequence"]);
            // The group text is the other dossier's name, " \ ", and the other sequence number.
            Assert.Equal(other + @" \ 0005", (string)group["groupSubmission"]);
        }

        [Fact]
        public async Task AGrantedArchivedDossierOpensByItsNameAlone()
        {
            var name = Unique("named-");
            var dossierKey = ArchivedDossier("US", name);

            // The request carries only the dossier name and a tree view, and the reply resolves it
            // to the key.
            var open = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/OutlineTree", "{\"DossierName\":\"" + name + "\",\"TreeView\":\"CummulateTreeView\"}"));
            Assert.Equal(dossierKey, (long)open["dossierKey"]);
            Assert.True((bool)open["canAccessDossier"]);
        }

        [Fact]
        public async Task TheBackboneLabelsASequenceWithItsSubmissionTypeAndTheGroupViewListsASequenceAnotherDossierHoldsUnderItsApplication()
        {
            var name = Unique("labelled-");
            var dossierKey = ArchivedDossier("US", name);
            Folder(name, name, Path.Combine("0000", "index.xml"), Path.Combine("0001", "index.xml"));
            await Send(HttpMethod.Put, "/api/viewer/UserManagement/UpdateUserMapping",
                "{\"UserId\":" + _sid + ",\"Dms\":\"File System\",\"Volume\":\"" + name + "\",\"UserName\":\"mapped\",\"Password\":\"secret\",\"LoggedinUserName\":\"tester\"}");
            // A second dossier whose sequence 0001 will share this dossier's application number.
            var other = Unique("duplicate-");
            var otherKey = Sql("INSERT INTO vwr_archivedossier (dossiername, dossiertype, region, relativepath) VALUES (@name, 'eCTD', 'US', @name) RETURNING dossierkey", ("name", other));
            Sql("INSERT INTO vwr_indx_submission (dossierkey, sequencenumber, applicationname, inactive) VALUES (@dossier, '0001', 'app', 0)", ("dossier", otherKey));
            // Adds the attribute name only when absent, so repeated calls do not duplicate it. It
            // then writes the value for the dossier's sequence, taking the smallest attribute key
            // in case the name already appears more than once.
            void Value(object dossier, string sequence, string attribute, string value)
            {
                Sql("INSERT INTO vwr_indx_attributename (attrname, displayname) SELECT @name, @name WHERE NOT EXISTS (SELECT 1 FROM vwr_indx_attributename WHERE attrname = @name)", ("name", attribute));
                Sql("INSERT INTO vwr_indx_metadata (attrnamekey, submissionkey, value) SELECT (SELECT min(attrnamekey) FROM vwr_indx_attributename WHERE attrname = @name), submissionkey, @value FROM vwr_indx_submission WHERE dossierkey = @dossier AND sequencenumber = @sequence",
                    ("name", attribute), ("value", value), ("dossier", dossier), ("sequence", sequence));
            }
            // The same application number on 0001 of both dossiers is what makes the group view
            // report a duplicate.
            var application = Unique("NDA");
            Value(dossierKey, "0000", "submission-type", "original-application");
            Value(dossierKey, "0001", "application-number", application);
            Value(otherKey, "0001", "application-number", application);

            // The backbone request points at the dossier folder \\name\archive\name with a root
            // node.
            var backbone = new JObject { ["FolderType"] = "Backbone", ["DossierKey"] = dossierKey, ["FolderPath"] = @"\\" + name + @"\archive\" + name, ["Node"] = new JObject { ["Id"] = "root", ["NodeType"] = "Backbone" } };
            var nodes = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/FolderStructure/get-child-nodes", backbone.ToString()))["leafNodes"];
            // Sequence 0000 carries its submission type in a gray font tag; 0001 has no
            // submission-type value and shows its bare number.
            Assert.Equal(new[] { "0000 <font color='gray'> [original-application] </font>", "0001" }, nodes.Select(n => (string)n["name"]));
            var duplicated = Assert.Single(JArray.Parse(await Send(HttpMethod.Post, "/api/viewer/OutlineTree/view-group-submission-data", "{\"DossierKey\":" + dossierKey + "}")));
            Assert.Equal("Duplicated", (string)duplicated["type"]);
            Assert.Equal("0001", (string)duplicated["sequence"]);
            // The duplicate note lists the other dossier and its sequence as "name \ 0001" in HTML
            // spans.
            Assert.Equal("<span>Duplicated Application Number " + application + " with :</span><br><span>- " + other + @" \ 0001</span><br>", (string)duplicated["additionalInformation"]);
        }

        [Fact]
        public async Task TheBackboneOfADossierAtAVolumeRootListsItsSequences()
        {
            var name = Unique("rooted-");
            // The repository path is \\name itself, with no archive folder, so on disk the
            // sequences sit at Root/name/name.
            var dossierKey = ArchivedDossier("US", name, @"\\" + name);
            Directory.CreateDirectory(Path.Combine(VELTATIA.TRS.WCF.DMS.Implementation.FileSystem.FileSystemDmsRepository.Root, name, name, "0000"));
            Directory.CreateDirectory(Path.Combine(VELTATIA.TRS.WCF.DMS.Implementation.FileSystem.FileSystemDmsRepository.Root, name, name, "0001"));
            await Send(HttpMethod.Put, "/api/viewer/UserManagement/UpdateUserMapping",
                "{\"UserId\":" + _sid + ",\"Dms\":\"File System\",\"Volume\":\"" + name + "\",\"UserName\":\"mapped\",\"Password\":\"secret\",\"LoggedinUserName\":\"tester\"}");

            // The root folder's fullPath reply is fed back unchanged as the backbone's FolderPath.
            var root = JArray.Parse(await Send(HttpMethod.Post, "/api/viewer/FolderStructure/get-root-folder", "{\"DossierKey\":" + dossierKey + "}")).Single();
            var backbone = new JObject { ["FolderType"] = "Backbone", ["DossierKey"] = dossierKey, ["FolderPath"] = root["fullPath"], ["Node"] = new JObject { ["Id"] = "root", ["NodeType"] = "Backbone" } };
            var nodes = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/FolderStructure/get-child-nodes", backbone.ToString()))["leafNodes"];
            Assert.Equal(new[] { "0000", "0001" }, nodes.Select(n => (string)n["name"]));
        }

        [Fact]
        public async Task ALabelledSequenceNodeShowsOnlyTheModulesGrantedOnItsSequence()
        {
            var name = Unique("modules-");
            var dossierKey = ArchivedDossier("US", name);
            // Sequence 0000 holds two module folders, m1 and m2.
            Folder(name, name, Path.Combine("0000", "m1", "cover.pdf"), Path.Combine("0000", "m2", "summary.pdf"));
            await Send(HttpMethod.Put, "/api/viewer/UserManagement/UpdateUserMapping",
                "{\"UserId\":" + _sid + ",\"Dms\":\"File System\",\"Volume\":\"" + name + "\",\"UserName\":\"mapped\",\"Password\":\"secret\",\"LoggedinUserName\":\"tester\"}");
            // Of sequence 0000, module 1 only (module privilege 216, bit 1).
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege) SELECT @user, submissionkey, 216, 1 FROM vwr_indx_submission WHERE dossierkey = @dossier AND sequencenumber = '0000'",
                ("user", long.Parse(_sid)), ("dossier", dossierKey));

            // The node's text is its label; its sequence comes in Submission.
            var sequence = new JObject { ["FolderType"] = "Submission", ["DossierKey"] = dossierKey, ["NodeText"] = "0000 <font color='gray'>[original-application]</font>", ["Submission"] = "0000",
                ["FolderPath"] = @"\\" + name + @"\archive\" + name + @"\0000", ["Node"] = new JObject { ["Id"] = "0000", ["ParentId"] = "root", ["NodeType"] = "Submission" } };
            var nodes = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/FolderStructure/get-child-nodes", sequence.ToString()))["leafNodes"];
            // Only m1 is returned, because only the module 1 bit is granted on 0000.
            Assert.Equal(new[] { "m1" }, nodes.Select(n => (string)n["name"]));
        }

        [Fact]
        public async Task RefreshingADossierDropsTheSequenceItsFolderNoLongerHoldsWithItsMetadata()
        {
            var name = Unique("refreshed-");
            var dossierKey = ArchivedDossier("US", name);
            Folder(name, name, Path.Combine("0000", "index.xml"));
            await Send(HttpMethod.Put, "/api/viewer/UserManagement/UpdateUserMapping",
                "{\"UserId\":" + _sid + ",\"Dms\":\"File System\",\"Volume\":\"" + name + "\",\"UserName\":\"mapped\",\"Password\":\"secret\",\"LoggedinUserName\":\"tester\"}");
            // Sequence 0001 has no folder on disk; the metadata row added for it must go when it
            // does.
            var gone = Sql("SELECT submissionkey FROM vwr_indx_submission WHERE dossierkey = @dossier AND sequencenumber = '0001'", ("dossier", dossierKey));
            Sql("INSERT INTO vwr_indx_metadata (submissionkey, value) VALUES (@submission, 'NDA1')", ("submission", gone));

            // A refresh of sequence 0000 in the Single tree view also drops the folderless
            // sequence.
            await Send(HttpMethod.Post, "/api/viewer/OutlineTree/refresh-dossier", "{\"DossierKey\":" + dossierKey + ",\"TreeView\":\"Single\",\"SequenceNumber\":\"0000\",\"LangCode\":\"en-US\"}");
            Assert.Equal(0L, Sql("SELECT count(*) FROM vwr_indx_submission WHERE submissionkey = @submission", ("submission", gone)));
            // The submission's metadata row is removed along with the submission, so no metadata
            // stays behind.
            Assert.Equal(0L, Sql("SELECT count(*) FROM vwr_indx_metadata WHERE submissionkey = @submission", ("submission", gone)));
        }
        #endregion

        #region Subtype configuration
        [Fact]
        public async Task ASubtypeAddedThroughTheRoutesMakesAFolderWithAMatchingFileANonEctdDossierForTheAgentUntilItIsDisabled()
        {
            var volume = Unique("subtype");
            var type = Unique("type-");
            var prefix = Unique("letter");
            // Only this folder holds a file matching prefix*.pdf; the other folder's other.pdf
            // does not match.
            Folder(volume, "matching", Path.Combine("letters", prefix + "-1.pdf"));
            Folder(volume, "other", Path.Combine("letters", "other.pdf"));
            // The mapping route answers the text "true" when it stores the mapping.
            Assert.Equal("true", await Send(HttpMethod.Put, "/api/viewer/UserManagement/UpdateUserMapping",
                "{\"UserId\":" + _sid + ",\"Dms\":\"File System\",\"Volume\":\"" + volume + "\",\"UserName\":\"mapped\",\"Password\":\"secret\",\"LoggedinUserName\":\"tester\"}"));

            Assert.Equal("true", await Send(HttpMethod.Post, "/api/viewer/admin/SubtypeConfiguration/InsertSubtype",
                "{\"Type\":\"" + type + "\",\"Criteria\":\"" + prefix + "*.pdf\",\"DNPLevel\":2,\"IsAutoMatch\":true,\"Order\":1}"));
            // The subtype key is read back by its Unique type name for the later state and delete
            // calls.
            var key = Sql("SELECT subtypekey FROM vwr_subtype WHERE type = @type", ("type", type));
            Assert.Equal("Non-eCTD", (string)JObject.Parse(await Discover(volume, "matching"))["dossierType"]);
            // A folder with no matching file is not a dossier, so the route answers 204 with an
            // empty body.
            Assert.Equal(string.Empty, await Discover(volume, "other", HttpStatusCode.NoContent));

            // The route is told the subtype's state and turns it over.
            Assert.Equal("true", await Send(HttpMethod.Get, "/api/viewer/admin/SubtypeConfiguration/ActiveSubtype?key=" + key + "&isAutoMatch=true"));
            // Once the subtype is switched off, the previously matching folder is no longer found.
            Assert.Equal(string.Empty, await Discover(volume, "matching", HttpStatusCode.NoContent));
            // Deleting the subtype also keeps it from matching folders in later tests.
            Assert.Equal("true", await Send(HttpMethod.Delete, "/api/viewer/admin/SubtypeConfiguration/DeleteSubtype/" + key));
        }

        [Fact]
        public async Task DeletingASubtypeDeletesItsNonEctdDossiersWithTheFavoritesKeptOfThem()
        {
            var type = Unique("type-");
            Assert.Equal("true", await Send(HttpMethod.Post, "/api/viewer/admin/SubtypeConfiguration/InsertSubtype",
                "{\"Type\":\"" + type + "\",\"Criteria\":\"letter.pdf\",\"DNPLevel\":1,\"IsAutoMatch\":true,\"Order\":1}"));
            var key = Sql("SELECT subtypekey FROM vwr_subtype WHERE type = @type", ("type", type));
            // A Non-eCTD and an eCTD dossier share the subtype's name; only the Non-eCTD one is
            // meant to go with it.
            var nonEctd = Sql("INSERT INTO vwr_archivedossier (dossiername, dossiertype, dossiersubtype, relativepath) VALUES (@type, 'Non-eCTD', @type, '') RETURNING dossierkey", ("type", type));
            var ectd = Sql("INSERT INTO vwr_archivedossier (dossiername, dossiertype, dossiersubtype, relativepath) VALUES (@type, 'eCTD', @type, '') RETURNING dossierkey", ("type", type));

            // Before any favorite exists, the route reports false for this subtype.
            Assert.Equal("false", await Send(HttpMethod.Get, "/api/viewer/admin/SubtypeConfiguration/ExistNonEctdDossiersSetFavorite/" + key));
            Sql("INSERT INTO vwr_favoritedossier (userkey, dossierkey) VALUES (@user, @dossier)", ("user", long.Parse(_sid)), ("dossier", nonEctd));
            Assert.Equal("true", await Send(HttpMethod.Get, "/api/viewer/admin/SubtypeConfiguration/ExistNonEctdDossiersSetFavorite/" + key));

            // The deletion succeeds even though a favorite points at one of its dossiers, and it
            // removes both that dossier and the favorite.
            Assert.Equal("true", await Send(HttpMethod.Delete, "/api/viewer/admin/SubtypeConfiguration/DeleteSubtype/" + key));
            Assert.Equal(0L, Sql("SELECT count(*) FROM vwr_archivedossier WHERE dossierkey = @dossier", ("dossier", nonEctd)));
            Assert.Equal(0L, Sql("SELECT count(*) FROM vwr_favoritedossier WHERE dossierkey = @dossier", ("dossier", nonEctd)));
            // The eCTD dossier with the same subtype name is kept.
            Assert.Equal(1L, Sql("SELECT count(*) FROM vwr_archivedossier WHERE dossierkey = @dossier", ("dossier", ectd)));
            // A second deletion of the same key answers false, since the subtype no longer exists.
            Assert.Equal("false", await Send(HttpMethod.Delete, "/api/viewer/admin/SubtypeConfiguration/DeleteSubtype/" + key));
        }
        #endregion
    }
}
