/*
 * Exercises the metadata routes against rows inserted straight into the viewer's index tables.
 * SeedDossier builds a two-sequence EU eCTD dossier with attribute values per sequence. Grant adds
 * access-control rows for the signed-in user, either on the dossier (object type 114) or on a
 * single sequence (118). The tests read the values back through the routes and check which values
 * appear, in what order, and when missing access or a missing dossier or sequence makes a call
 * fail with 500.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using VELTATIA.TRS.API.Viewer.Plugin;
using Xunit;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The metadata dialog's routes: a submission's eCTD and regional metadata as the viewer indexed
    /// it, the dossier's information and a sequence's details, for the sequences the user is granted.
    /// </summary>
    public class MetadataRouteTests : ViewerRouteTestBase, IClassFixture<WebApplicationFactory<Program>>
    {
        private const string Key = "metadata-route-tests-signing-key-of-sixty-four-characters-000000";
        /// <summary>
        /// These object types go into the objecttype column of the access-control rows that Grant
        /// writes.
        /// </summary>
        private const int DossierObjectType = 114;
        private const int SubmissionObjectType = 118;

        public MetadataRouteTests(WebApplicationFactory<Program> factory)
            : base(factory, Key)
        {
        }

        private static string Field(JToken item, string name)
        {
            // Case-insensitive lookup. The null-conditional turns a missing property into null
            // instead of throwing.
            return ((JObject)item).GetValue(name, StringComparison.OrdinalIgnoreCase)?.ToString();
        }

        private static string[] Metadata(string body)
        {
            // Flattens the Metadata array into name=value strings, so one assertion checks both
            // content and order. A body without that array casts to null, and Select then throws
            // ArgumentNullException.
            return ((JArray)JObject.Parse(body).GetValue("Metadata", StringComparison.OrdinalIgnoreCase))
                .Select(m => Field(m, "Name") + "=" + Field(m, "Value")).ToArray();
        }

        /// <summary>An EU eCTD dossier of a File System repository, sequences 0000 and 0001 with their indexed metadata; returns the dossier key and the sequences' keys.</summary>
        private (long Dossier, long First, long Second) SeedDossier()
        {
            // Unboxing needs the exact type, so repositorykey must come back as int and dossierkey
            // as long; a mismatch throws InvalidCastException.
            var repository = (int)Sql("INSERT INTO vwr_archiverepository (archivename, archivetype, archivepath) VALUES (@name, 'File System', @path) RETURNING repositorykey",
                ("name", Unique("archive-")), ("path", "/tmp/" + Unique("archive-")));
            var name = Unique("dossier-");
            var dossier = (long)Sql("INSERT INTO vwr_archivedossier (dossiername, dossiertype, repositorykey, region, sequencecount) VALUES (@name, 'eCTD', @repository, 'EU', 2) RETURNING dossierkey",
                ("name", name), ("repository", repository));
            // The submission key is unboxed as int and widened to long for the returned tuple.
            long Submission(string sequence, string description) => (int)Sql(
                "INSERT INTO vwr_indx_submission (dossierkey, applicationname, sequencenumber, description, lastmodifieddate, inactive, dossiertype) VALUES (@dossier, @name, @sequence, @description, @modified, 0, 'eCTD') RETURNING submissionkey",
                ("dossier", dossier), ("name", name), ("sequence", sequence), ("description", description), ("modified", new DateTime(2026, 3, 1, 12, 0, 0)));
            void Value(long submission, string attribute, string value)
            {
                // Adds the attribute name only when it is absent, so several sequences, tests or
                // runs share one name row.
                Sql("INSERT INTO vwr_indx_attributename (attrname, displayname) SELECT @name, @name WHERE NOT EXISTS (SELECT 1 FROM vwr_indx_attributename WHERE attrname = @name)", ("name", attribute));
                // Takes the lowest attrnamekey with LIMIT 1, so each call inserts exactly one
                // value row even if the name is present more than once.
                Sql("INSERT INTO vwr_indx_metadata (attrnamekey, submissionkey, value) SELECT attrnamekey, @submission, @value FROM vwr_indx_attributename WHERE attrname = @name ORDER BY attrnamekey LIMIT 1",
                    ("submission", (int)submission), ("value", value), ("name", attribute));
            }

            var first = Submission("0000", "Initial MAA");
            var second = Submission("0001", "Variation");
            // Sequence 0000 holds substance and procedure-type. Sequence 0001 holds substance,
            // submission-type and product-name.
            Value(first, "substance", "paracetamol");
            Value(first, "procedure-type", "centralised");
            Value(second, "substance", "paracetamol");
            Value(second, "submission-type", "var-type2");
            Value(second, "product-name", "Dolorex");
            return (dossier, first, second);
        }

        private void Grant(long objectKey, int objectType, long privilege)
        {
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege) VALUES (@user, @object, @type, @privilege)",
                ("user", long.Parse(_sid)), ("object", objectKey), ("type", objectType), ("privilege", privilege));
        }

        [Fact]
        public async Task AUserGrantedTheDossierReadsASequencesMetadataOnItsOwnOrWithTheSequencesBeforeIt()
        {
            var seeded = SeedDossier();
            // Privilege 2 on the dossier lets the user read every sequence in it.
            Grant(seeded.Dossier, DossierObjectType, 2);

            // The dossier's reading at 0001: its values and those of 0000, each once, standard names first.
            var atSequence = await Send(HttpMethod.Get, "/api/viewer/Metadata/" + seeded.Dossier + "/0001/eCTD");
            // The two sequences give four distinct names. substance is shared but listed once, and
            // product-name from 0001 precedes procedure-type from 0000, so the order does not
            // follow the sequences.
            Assert.Equal(new[] { "substance=paracetamol", "product-name=Dolorex", "procedure-type=centralised", "submission-type=var-type2" }, Metadata(atSequence));
            // Description comes from the 0001 row, Variation, and not from 0000.
            Assert.Equal("Variation", Field(JObject.Parse(atSequence), "Description"));

            // The dialog's OpenMetadata reads the sequence's own values.
            var own = await Send(HttpMethod.Post, "/api/viewer/Metadata/regional-metedata",
                "{\"DossierKey\":" + seeded.Dossier + ",\"SubmissionNumber\":\"0000\",\"ReadMode\":\"OpenMetadata\",\"DossierType\":\"eCTD\"}");
            // OpenMetadata at 0000 returns only that sequence's two values, nothing from 0001.
            Assert.Equal(new[] { "substance=paracetamol", "procedure-type=centralised" }, Metadata(own));

            // The dossier's information carries its product metadata; a sequence's details carry no values.
            var dossier = JObject.Parse(await Send(HttpMethod.Get, "/api/viewer/Metadata/" + seeded.Dossier));
            Assert.Equal("paracetamol", Field(dossier.GetValue("IchMetadata", StringComparison.OrdinalIgnoreCase), "Substance"));
            // Dolorex exists only on 0001, so the dossier's product is taken from a later
            // sequence's product-name value.
            Assert.Equal("Dolorex", Field(dossier.GetValue("IchMetadata", StringComparison.OrdinalIgnoreCase), "Product"));
            var information = await Send(HttpMethod.Post, "/api/viewer/Metadata/get-submission-information",
                "{\"DossierKey\":" + seeded.Dossier + ",\"SequenceNumber\":\"0001\",\"DossierType\":\"eCTD\"}");
            // Matches the key that the 0001 insert returned.
            Assert.Equal(seeded.Second.ToString(), Field(JObject.Parse(information), "SubmissionKey"));
            Assert.Empty(Metadata(information));
        }

        [Fact]
        public async Task ASequenceIsReadOnlyWhenItsOwnGrantOrElseTheDossiersAllowsIt()
        {
            var seeded = SeedDossier();

            // Nothing granted: neither the sequence nor the dossier is read.
            await Send(HttpMethod.Get, "/api/viewer/Metadata/" + seeded.Dossier + "/0001/eCTD", expected: HttpStatusCode.InternalServerError);
            await Send(HttpMethod.Get, "/api/viewer/Metadata/" + seeded.Dossier, expected: HttpStatusCode.InternalServerError);

            // The dossier denied, sequence 0001 granted on its own: 0001 is read, 0000 is not.
            Grant(seeded.Dossier, DossierObjectType, 1);
            Grant(seeded.Second, SubmissionObjectType, 2);
            Assert.Contains("product-name=Dolorex", Metadata(await Send(HttpMethod.Get, "/api/viewer/Metadata/" + seeded.Dossier + "/0001/eCTD")));
            // 0000 has no grant of its own and falls back to the dossier's privilege 1, so the
            // call fails.
            await Send(HttpMethod.Post, "/api/viewer/Metadata/regional-metedata",
                "{\"DossierKey\":" + seeded.Dossier + ",\"SubmissionNumber\":\"0000\",\"ReadMode\":\"OpenMetadata\"}", HttpStatusCode.InternalServerError);
        }

        [Fact]
        public async Task ADossierOrSequenceThatIsNotThereIsNotRead()
        {
            var seeded = SeedDossier();
            Grant(seeded.Dossier, DossierObjectType, 2);

            // Sequence 0007 does not exist, eCTD4 does not match the dossier type eCTD, and key -1
            // has no dossier.
            await Send(HttpMethod.Get, "/api/viewer/Metadata/" + seeded.Dossier + "/0007/eCTD", expected: HttpStatusCode.InternalServerError);
            await Send(HttpMethod.Get, "/api/viewer/Metadata/" + seeded.Dossier + "/0001/eCTD4", expected: HttpStatusCode.InternalServerError);
            await Send(HttpMethod.Get, "/api/viewer/Metadata/-1", expected: HttpStatusCode.InternalServerError);
        }
    }
}
