/*
 * Drives the gateway submission routes end to end through the host that WebApplicationFactory
 * builds in memory, and seeds the database directly through Sql for the privilege grant and the
 * gateway account. The success test grants the privilege, writes the account and submits. It then
 * does the gateway's side itself: it sets the submission's core id and writes package and
 * acknowledgement files into the outbox folder that the detail and ACK3 routes read. The order
 * matters, because the detail route derives status and acknowledgements from whatever the outbox
 * holds when it is called. The refusal test walks the same routes through each missing
 * precondition in turn.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using Xunit;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// Submissions to the FDA ESG NextGen gateway through the program's host: recorded, listed, and
    /// followed through the acknowledgements of the local gateway stand-in (its outbox folder).
    /// </summary>
    public class ESGNextGenRouteTests : ViewerRouteTestBase, IClassFixture<WebApplicationFactory<Program>>
    {
        /// <summary>
        /// Handed to ViewerRouteTestBase together with the factory; each test class in this folder
        /// passes its own value.
        /// </summary>
        private const string Key = "esg-nextgen-route-tests-signing-key-of-sixty-four-characters-000";

        public ESGNextGenRouteTests(WebApplicationFactory<Program> factory)
            : base(factory, Key)
        {
        }

        /// <summary>
        /// Looks a property up ignoring case, so the assertions hold whichever casing the
        /// serializer emits. It casts to JObject, so an array or value token throws
        /// InvalidCastException, and an absent property gives null.
        /// </summary>
        private static JToken Get(JToken token, string name)
        {
            return ((JObject)token).GetValue(name, StringComparison.OrdinalIgnoreCase);
        }

        private void Grant()
        {
            // Writes an access-control row for the signed-in user (_sid parsed as its key) on the
            // Administration category with object type 16 and the gateway administration
            // privilege. Before this row exists, the routes answer 401, as the refusal test shows.
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege) VALUES (@user, @module, 16, @privilege)",
                ("user", long.Parse(_sid)), ("module", (long)AdminCategory.Administration), ("privilege", (long)ViewerAdminPrivileges.AdministerESGNextGen));
        }

        /// <summary>The gateway account (the settings row the administration writes).</summary>
        private void Account(string host, string email)
        {
            // Upserts the one settings row keyed by its entry name, so a second Account call in
            // the same test replaces the earlier account instead of failing on the unique key. The
            // XML holds the host the routes call, fixed client credentials and the e-mail; an
            // empty Email is what makes submit refuse.
            Sql("INSERT INTO vwr_config (configentry, configvalue, configtype) VALUES ('VELTATIA.Submission.GetWay', @value, 0) ON CONFLICT (configentry) DO UPDATE SET configvalue = EXCLUDED.configvalue",
                ("value", "<AdminSubmissionGatewayModel><APIHost>" + host + "</APIHost><ClientId>client</ClientId><ClientSecret>secret</ClientSecret><Email>" + email + "</Email></AdminSubmissionGatewayModel>"));
        }

        private static string Outbox(string coreId)
        {
            // GetFullPath with a base path resolves a relative setting against the test binaries'
            // folder and keeps an absolute one as it is. With the default and core id core-1, this
            // gives <base>/ESGNextGenOutbox/core-1.
            return Path.Combine(Path.GetFullPath(ViewerAppSettings.GetConfigValue("ESGNextGen.OutboxPath", "ESGNextGenOutbox"), AppContext.BaseDirectory), coreId);
        }

        [Fact]
        public async Task ASubmissionIsRecordedListedAndFollowedToTheCentersAnswer()
        {
            Grant();
            Account("http://localhost/esg", "regulatory@example.com");
            // Rows are later found by this name, so a unique name keeps this run's submission
            // apart from any other row.
            var dossier = Unique("Dossier ");
            // The configs route lists exactly one region, us.
            Assert.Equal(new[] { "us" }, Get(JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/ESGNextGen/getAllSubmitFdaConfigs")), "Region").Values<string>());

            var sent = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/ESGNextGen/submit",
                "{\"DossierKey\":7,\"DossierName\":\"" + dossier + "\",\"SubmissionKey\":70,\"Sequence\":\"0001\",\"Center\":\"CDER\",\"SubmissionType\":\"IND\",\"ArchivePath\":\"/archive/" + dossier + "\"}"));
            Assert.True(Get(sent, "Success").Value<bool>());
            Assert.Equal("/archive/" + dossier, Sql("SELECT parameters FROM vwr_audittrail WHERE description = 'submit-to-esg-nextgen' AND parameters = @p", ("p", "/archive/" + dossier)));
            // Single throws when the listing has no row or more than one row with this name, so it
            // also proves the submission was recorded exactly once.
            var listed = JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/ESGNextGen/getAllSubGetways")).Single(s => Get(s, "DossierName").Value<string>() == dossier);
            Assert.Equal("Wait", Get(listed, "Status").Value<string>());

            // The upload puts the package in the gateway under the core id it was given.
            var coreId = Unique("core-");
            // Nothing uploads here, so the test assigns the core id itself, matching on the unique
            // dossier name.
            Sql("UPDATE vwr_esgnextgen_submission SET coreid = @core WHERE dossiername = @name", ("core", coreId), ("name", dossier));
            // Creating m1 also creates the core id folder, which the two WriteAllText calls below
            // need.
            Directory.CreateDirectory(Path.Combine(Outbox(coreId), "m1"));
            File.WriteAllText(Path.Combine(Outbox(coreId), "index.xml"), "<ectd/>");
            File.WriteAllText(Path.Combine(Outbox(coreId), "m1", "cover.pdf"), "%PDF-1.4 cover");

            var detail = JObject.Parse(await Send(HttpMethod.Get, "/api/viewer/ESGNextGen/getESGDetail/" + coreId));
            Assert.Equal("Submitted to Center", Sql("SELECT status FROM vwr_esgnextgen_submission WHERE coreid = @core", ("core", coreId)));
            var acks = Get(detail, "StatusDetails");
            Assert.Equal(new[] { "ACK1", "ACK2" }, acks.Select(a => Get(a, "AckType").Value<string>()));
            Assert.All(acks, a => Assert.Equal(2, Get(a, "FileCountReceived").Value<int>()));
            // The size is the sum of the two files: "<ectd/>" is 7 bytes and "%PDF-1.4 cover" is
            // 14 bytes, giving 21. FileType lists the distinct extensions sorted, so pdf comes
            // before xml.
            Assert.Equal("21", Get(acks[0], "TotalFileSize").Value<string>());
            Assert.Equal("pdf,xml", Get(acks[0], "FileType").Value<string>());

            // The center answers; its answer is fetched and downloaded.
            File.WriteAllText(Path.Combine(Outbox(coreId), "acks", "ACK3.txt"), "Accepted by CDER" + Environment.NewLine + "IND 12345");
            // The test never creates the acks folder that ACK3.txt was written into, so it relies
            // on the earlier detail call having made it. A third detail call now reports three
            // acknowledgements.
            Assert.Equal(3, Get(JObject.Parse(await Send(HttpMethod.Get, "/api/viewer/ESGNextGen/getESGDetail/" + coreId)), "StatusDetails").Count());
            Assert.Equal("Center's Response Sent", Sql("SELECT status FROM vwr_esgnextgen_submission WHERE coreid = @core", ("core", coreId)));
            // Message repeats the second line of ACK3.txt. The returned FilePath is a file this
            // test can read, and it begins with the answer's first line.
            var download = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/ESGNextGen/getACK3", "{\"CoreId\":\"" + coreId + "\",\"Message\":\"IND 12345\"}"));
            Assert.True(Get(download, "Success").Value<bool>());
            Assert.StartsWith("Accepted by CDER", File.ReadAllText(Get(download, "FilePath").Value<string>()));
        }

        [Fact]
        public async Task TheGatewayRoutesRefuseWithoutThePrivilegeAnAccountOrAnAnswer()
        {
            // Even a body of "{}" gets 401 rather than 400, so the privilege check runs before the
            // request is read.
            await Send(HttpMethod.Post, "/api/viewer/ESGNextGen/submit", "{}", HttpStatusCode.Unauthorized);
            await Send(HttpMethod.Get, "/api/viewer/ESGNextGen/getAllSubGetways", expected: HttpStatusCode.Unauthorized);
            Grant();

            // Once the privilege is granted, a JSON null body is answered with 400.
            await Send(HttpMethod.Post, "/api/viewer/ESGNextGen/submit", "null", HttpStatusCode.BadRequest);
            // An account without its e-mail sends nothing and records nothing.
            Account("http://localhost/esg", "");
            var dossier = Unique("Dossier ");
            Assert.False(Get(JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/ESGNextGen/submit", "{\"DossierName\":\"" + dossier + "\"}")), "Success").Value<bool>());
            // The count comes back as a long, hence 0L.
            Assert.Equal(0L, Sql("SELECT count(*) FROM vwr_esgnextgen_submission WHERE dossiername = @name", ("name", dossier)));

            // No answer of the center yet, a core id the gateway does not hold, a gateway host not on this machine.
            Account("http://localhost/esg", "regulatory@example.com");
            var coreId = Unique("core-");
            // The package has index.xml but no acks/ACK3.txt.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Outbox(coreId)).FullName, "index.xml"), "<ectd/>");
            Assert.False(Get(JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/ESGNextGen/getACK3", "{\"CoreId\":\"" + coreId + "\"}")), "Success").Value<bool>());
            // No outbox folder exists for this core id at all.
            Assert.False(Get(JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/ESGNextGen/getACK3", "{\"CoreId\":\"" + Unique("none-") + "\"}")), "Success").Value<bool>());
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Outbox(coreId), "acks")).FullName, "ACK3.txt"), "Accepted");
            // ACK3.txt now exists, so the only change left is the host, which sits under the
            // reserved .invalid top-level domain that never resolves.
            Account("http://" + Unique("esg") + ".invalid/api", "regulatory@example.com");
            Assert.False(Get(JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/ESGNextGen/getACK3", "{\"CoreId\":\"" + coreId + "\"}")), "Success").Value<bool>());
        }
    }
}
