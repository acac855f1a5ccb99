/*
 * Runs the document audit route on a non-eCTD dossier whose repository is a File System volume
 * held in a temporary folder. The static constructor writes the file and the app settings once
 * before any test; each test then adds its own repository, dossier and DMS audit rows through SQL.
 * The route combines the DMS's properties of the file, the status changes and the system events
 * recorded for that object, and it refuses users who have no mapping to the volume.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.WCF.DMS.Implementation.FileSystem;
using Xunit;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The document audit of a stored document of a non-eCTD dossier on a "File System" volume:
    /// its basic properties from the DMS, its status changes and the DMS's own events.
    /// </summary>
    public class DocumentAuditRouteTests : ViewerRouteTestBase, IClassFixture<WebApplicationFactory<Program>>
    {
        private const string Key = "document-audit-route-tests-signing-key-of-sixty-four-chars-00000";
        /// <summary>
        /// A random suffix keeps the volume name, and with it the temp folder and the repository
        /// path, apart from those of other runs.
        /// </summary>
        private static readonly string Volume = "DocAudit" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private static readonly string Document = @"\\" + Volume + @"\Dossier\cover.pdf";

        /// <summary>
        /// Creates the file under a new temp root and points the File System endpoint setting and
        /// the repository root setting at it. The saved configuration is refreshed so that this
        /// process reads the new values.
        /// </summary>
        static DocumentAuditRouteTests()
        {
            var root = Path.Combine(Path.GetTempPath(), "doc-audit-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, Volume, "Dossier"));
            File.WriteAllText(Path.Combine(root, Volume, "Dossier", "cover.pdf"), "%PDF-1.4");
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("File System Endpoints");
            config.AppSettings.Settings.Add("File System Endpoints", "File System");
            config.AppSettings.Settings.Remove(FileSystemDmsRepository.RootSetting);
            config.AppSettings.Settings.Add(FileSystemDmsRepository.RootSetting, root);
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }

        public DocumentAuditRouteTests(WebApplicationFactory<Program> factory)
            : base(factory, Key)
        {
        }

        /// <summary>
        /// A non-eCTD dossier of a new "File System" repository on the volume; the repository's key.
        /// </summary>
        private (long Dossier, int Repository) NonEctdDossier()
        {
            // Archivepath \\volume ties the repository to the volume that Document starts with.
            var repository = (int)Sql("INSERT INTO vwr_archiverepository (archivename, archivetype, archivepath, status) VALUES (@name, 'File System', @path, 1) RETURNING repositorykey",
                ("name", Unique("repository-")), ("path", @"\\" + Volume));
            // Relativepath Dossier matches the folder the static constructor created on the
            // volume.
            var dossier = (long)Sql("INSERT INTO vwr_archivedossier (dossiername, dossiertype, repositorykey, relativepath) VALUES (@name, 'Non-eCTD', @repository, 'Dossier') RETURNING dossierkey",
                ("name", Unique("dossier-")), ("repository", repository));
            return (dossier, repository);
        }

        private void AuditEvent(int repository, string objectId, string eventName, string user, DateTime time, string newStatus = null)
        {
            Sql("INSERT INTO vwr_dmsaudittrail (repositorykey, objectid, eventname, username, eventtime, newstatus) VALUES (@repository, @object, @event, @user, @time, @status)",
                ("repository", repository), ("object", objectId), ("event", eventName), ("user", user), ("time", time), ("status", (object)newStatus ?? DBNull.Value));
        }

        [Fact]
        public async Task TheAuditOfADocumentShowsItsPropertiesItsStatusChangesAndTheDmsOwnEvents()
        {
            var (dossier, repository) = NonEctdDossier();
            // This maps the test user to the account tester on the volume; without it the route
            // answers NotMapping, as the next test shows.
            Sql("SELECT spvelvovousermappinginsert(@user, 'File System', @volume, 'tester', null)", ("user", long.Parse(_sid)), ("volume", Volume));
            AuditEvent(repository, @"\Dossier\cover.pdf", "dm_checkin", "dmadmin", new DateTime(2026, 3, 1, 9, 0, 0));
            AuditEvent(repository, @"\Dossier\cover.pdf", "change_status", "anna", new DateTime(2026, 3, 2, 9, 0, 0), "Approved");
            AuditEvent(repository, @"\Dossier\cover.pdf", "view", "bert", new DateTime(2026, 3, 3, 9, 0, 0));
            // This event belongs to another object, so it must appear in neither table.
            AuditEvent(repository, @"\Dossier\other.pdf", "change_status", "carl", new DateTime(2026, 3, 4, 9, 0, 0), "Final");

            var audit = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/DocumentAuditTrail",
                new JObject { ["DossierKey"] = dossier, ["SelectedNodePath"] = Document }.ToString()));

            var basic = audit["basicTMFAudits"].ToDictionary(a => (string)a["attributeName"], a => (string)a["attributeValue"]);
            Assert.Equal("cover.pdf", basic["Object Name:"]);
            // The name and version label come from the DMS's view of the file written by the
            // static constructor.
            Assert.Equal("1.0", basic["Version Labels:"]);
            Assert.False(string.IsNullOrEmpty(basic["Last Modified Date:"]));
            // Of the three events of cover.pdf, only change_status reaches the status table and
            // only dm_checkin reaches the system table; view appears in neither.
            var change = Assert.Single(audit["changeStatusTable"]);
            Assert.Equal(("anna", "Approved"), ((string)change["user_name"], (string)change["new_status"]));
            Assert.Equal("dm_checkin", (string)Assert.Single(audit["sysGenDatatable"])["event_name"]);
        }

        [Fact]
        public async Task AUserWithoutAMappingToTheVolumeIsToldSoAndABodyThatIsNoDocumentIsRefused()
        {
            var (dossier, repository) = NonEctdDossier();
            AuditEvent(repository, @"\Dossier\cover.pdf", "dm_checkin", "dmadmin", DateTime.Now);

            var refused = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/DocumentAuditTrail",
                new JObject { ["DossierKey"] = dossier, ["SelectedNodePath"] = Document }.ToString()));
            Assert.False((bool)refused["success"]);
            // With no mapping, success is false and the single result starts with NotMapping|.
            Assert.StartsWith("NotMapping|", (string)Assert.Single(refused["result"]));

            // A JSON array instead of an object is refused with 400.
            await Send(HttpMethod.Post, "/api/viewer/DocumentAuditTrail", "[1, 2]", HttpStatusCode.BadRequest);
        }
    }
}
