/*
 * Checks the node attribute routes against a dossier whose sequences are built in memory. Dossier
 * registers ArchivedSequenceReader in the Unity container under a name made from the Archive stage
 * and region ZZ. It then inserts repository, dossier, sequence and grant rows, and writes each
 * sequence's cover file under the file-system DMS root. It can also map the user to the
 * repository's volume through the user-management route. The leaves the routes then report are the
 * ones the reader adds. Property, Subject and Value read the JSON by case-insensitive name, and a
 * failure comes back as Success false with a message subject that names its cause.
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
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Plugin;
using Xunit;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The node attribute routes of the dossier view (a leaf's attributes, its versions, the CDISC
    /// study data of a sequence) through the program's host, signed in as a user of the test's own.
    /// </summary>
    public class NodeAttributeRouteTests : ViewerRouteTestBase, IClassFixture<WebApplicationFactory<Program>>
    {
        private const string Key = "node-attribute-route-tests-signing-key-of-sixty-four-characters0";

        /// <summary>
        /// The regional reader of the archived sequences of region "ZZ" (the build has no archived
        /// region processor): sequence 0000 holds the cover letter, 0001 replaces it and adds two
        /// study data files; the leaves are what a reader of the backbone would give.
        /// </summary>
        private class ArchivedSequenceReader : IEctdProcessor
        {
            /// <summary>
            /// Copies the pairs into EctdAttributes and then moves title into Leaf.Title, so every
            /// call must pass a title pair, and title never stays an attribute. TreeParentFullPath
            /// equals the module, which is why the study data request sends m5 as its parent path.
            /// </summary>
            private static Leaf Leaf(Submission submission, string module, params (string, string)[] attributes)
            {
                var leaf = new Leaf(submission, false) { SequenceNumber = submission.SequenceNumber, Module = module, TreeParentFullPath = module };
                foreach (var (name, value) in attributes)
                {
                    leaf.EctdAttributes[name] = value;
                }
                leaf.Title = leaf.EctdAttributes["title"];
                leaf.EctdAttributes.Remove("title");
                submission.AllNodeContent.Add(module, new List<IContent> { leaf });
                return leaf;
            }

            /// <summary>
            /// Ignores mode, language, module and read mode and fills every submission, branching
            /// only on the sequence number. 0000 gets the original cover letter. Every other
            /// sequence gets the replacing cover letter and two m5 study data files.
            /// </summary>
            public bool Process(EctdApplication ectd, IEctdRepository repository, EctdProcessMode mode = EctdProcessMode.Full, string langCode = "", string expandNodeId = "",
                string module = "", ReadModeType readMode = ReadModeType.Full, int subTopRecord = -1, bool processLeafId = true)
            {
                foreach (var submission in ectd.Submissions.Values)
                {
                    if (submission.SequenceNumber == "0000")
                    {
                        Leaf(submission, "m1", ("ID", "cover-1"), ("operation", "new"), ("xlink:href", "m1/cover.pdf"), ("title", "Cover letter"));
                    }
                    else
                    {
                        // modified-file points back at cover-1 in 0000, which is the link the
                        // versions route follows to list both cover letters.
                        Leaf(submission, "m1", ("ID", "cover-2"), ("operation", "replace"), ("xlink:href", "m1/cover.pdf"), ("modified-file", "../0000/index.xml#cover-1"), ("title", "Cover letter, corrected"));
                        // adsl is added first but has priority 2, so the study data listing puts
                        // define.xml first. Only adsl carries a study category.
                        Leaf(submission, "m5", ("ID", "adsl"), ("operation", "new"), ("xlink:href", "m5/datasets/adsl.xpt"), ("title", "Subject level"), ("priorityNumber", "2"), ("jp-study-data-category", "analysis"));
                        Leaf(submission, "m5", ("ID", "define"), ("operation", "new"), ("xlink:href", "m5/datasets/define.xml"), ("title", "Define"), ("priorityNumber", "1"));
                    }
                }

                return true;
            }

            public string GetSubmissionName(object source) => string.Empty;

            public bool ProcessGetDtdVersion(EctdApplication ectd, IEctdRepository repository, bool ignoreError) => true;
        }

        public NodeAttributeRouteTests(WebApplicationFactory<Program> factory)
            : base(factory, Key)
        {
        }

        private static JToken Property(JToken result, string name)
        {
            // Children<JProperty> yields properties only for an object. First throws
            // InvalidOperationException when no property has the name.
            return result.Children<JProperty>().First(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).Value;
        }

        private static string Subject(JToken result)
        {
            // Subject of the first message, the field the failure tests compare.
            return (string)Property(Property(result, "Messages").First(), "MessageSubject");
        }

        private static string Value(JToken properties, string attribute)
        {
            // Scans an array of Attribute/Value pairs and returns null when no pair has the
            // attribute.
            return (string)properties.Where(p => (string)Property(p, "Attribute") == attribute).Select(p => Property(p, "Value")).FirstOrDefault();
        }

        /// <summary>
        /// An archived "ZZ" dossier of its own in a File System repository of its own, with the
        /// sequences given; the user is granted the dossier and mapped to its volume when asked.
        /// </summary>
        private async Task<long> Dossier(bool granted, bool mapped, params string[] sequences)
        {
            // Touching _factory.Services makes WebApplicationFactory build the host before the
            // container is taken from DIContainerAccess. The returned service itself is not used.
            _factory.Services.GetService(typeof(IUnityContainer));
            var container = DIContainerAccess.Instance.Resolve<IUnityContainer>();
            // This runs again on every call with the same name. The reader keeps no state, so
            // which registration wins makes no difference.
            container.RegisterInstance<IEctdProcessor>(VELTATIA.TRS.Viewer.Entity.DossierView.DossierStage.Archive + "ZZEctdProcessor", new ArchivedSequenceReader());
            // Guarded so that the repository type is registered only once across calls and tests.
            if (!container.IsRegistered<IEctdRepository>("eCTD"))
            {
                // The archived sequences' store, as the (missing) regional packages register it.
                container.RegisterType<IEctdRepository, VELTATIA.TRS.Viewer.Ectd.Logic.ArchivedEctdRepository>("eCTD");
            }
            var volume = Unique("nodeattr");
            // Convert.ToInt32 accepts whichever integer type Sql returns, unlike an unboxing cast.
            // The path is a UNC share named after the unique volume.
            var repositoryKey = Convert.ToInt32(Sql("INSERT INTO vwr_archiverepository (archivename, archivetype, archivepath) VALUES (@name, 'File System', @path) RETURNING repositorykey",
                ("name", volume), ("path", @"\\" + volume + @"\archive")));
            // relativepath 'dossier' becomes a folder level under the root, and sequencecount is
            // the number of sequences given.
            var dossierKey = Convert.ToInt64(Sql("INSERT INTO vwr_archivedossier (dossiername, dossiertype, region, repositorykey, relativepath, sequencecount) VALUES (@name, 'eCTD', 'ZZ', @repository, 'dossier', @count) RETURNING dossierkey",
                ("name", Unique("dossier-")), ("repository", repositoryKey), ("count", sequences.Length)));
            foreach (var sequence in sequences)
            {
                Sql("INSERT INTO vwr_indx_submission (dossierkey, sequencenumber, applicationname, inactive) VALUES (@dossier, @sequence, 'app', 0)", ("dossier", dossierKey), ("sequence", sequence));
                // The File System DMS's root, as the program read it at its start.
                var folder = Path.Combine(VELTATIA.TRS.WCF.DMS.Implementation.FileSystem.FileSystemDmsRepository.Root, volume, "archive", "dossier", sequence, "m1");
                // The folder follows root, volume, archive, relativepath, sequence and the href's
                // m1 folder. With volume V and sequence 0001, the cover lands at
                // <root>/V/archive/dossier/0001/m1/cover.pdf.
                Directory.CreateDirectory(folder);
                // The content differs per sequence, so each version's file is distinct.
                File.WriteAllText(Path.Combine(folder, "cover.pdf"), "%PDF-1.4 cover " + sequence);
            }
            if (granted)
            {
                // Object type 114 with privilege 2, the same dossier read grant the metadata tests
                // use.
                Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege) VALUES (@user, @dossier, 114, 2)", ("user", long.Parse(_sid)), ("dossier", dossierKey));
            }
            if (mapped)
            {
                // The mapping gives the user credentials for this volume. Without it, a leaf's DMS
                // attributes stay empty, as the unmapped test shows.
                Assert.Equal("true", await Send(HttpMethod.Put, "/api/viewer/UserManagement/UpdateUserMapping",
                    "{\"UserId\":" + _sid + ",\"Dms\":\"File System\",\"Volume\":\"" + volume + "\",\"UserName\":\"mapped\",\"Password\":\"secret\",\"LoggedinUserName\":\"tester\"}"));
            }

            return dossierKey;
        }

        [Fact]
        public async Task ALeafShowsItsAttributesItsVersionsAndTheStudyDataOfItsSequence()
        {
            // Granted and mapped, with both sequences, so versions and DMS attributes are
            // available.
            var dossierKey = await Dossier(true, true, "0000", "0001");

            var attributes = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/NodeAttribute",
                "{\"dossierKey\":" + dossierKey + ",\"sequenceNumber\":\"0001\",\"leafId\":\"cover-2\",\"moduleNumber\":\"m1\"}"));
            // On failure, the assertion message carries the whole response.
            Assert.True((bool)Property(attributes, "Success"), attributes.ToString());
            var attribute = Property(attributes, "Result").Single();
            Assert.Equal("Cover letter, corrected", Value(Property(attribute, "ApplicationAttribute"), "title"));
            Assert.Equal("replace", Value(Property(attribute, "ApplicationAttribute"), "operation"));
            Assert.True(Property(attribute, "DmsAttribute").Any(), attributes.ToString());

            var versions = JObject.Parse(await Send(HttpMethod.Get, "/api/viewer/NodeAttribute/view-version?dossierKey=" + dossierKey + "&sequenceNumber=0001&leafId=cover-2&moduleNumber=m1"));
            // Versions are listed in sequence order, and only the leaf that was requested is
            // marked selected.
            Assert.Equal(new[] { "0000:cover-1:false", "0001:cover-2:true" },
                Property(versions, "Result").Select(v => Value(v, "sequence") + ":" + Value(v, "leafId") + ":" + Value(v, "selected")));

            var study = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/NodeAttribute/view-cdis-study-data",
                "{\"DossierKey\":" + dossierKey + ",\"SequenceNumber\":\"0001\",\"ModuleNumber\":\"m5\",\"TreeParentFullPath\":\"m5\"}"));
            // Ordered by priorityNumber, 1 before 2, and not by the order the reader added them.
            Assert.Equal(new[] { "define.xml", "adsl.xpt" }, Property(study, "Result").Select(r => (string)Property(r, "FileName")));
            Assert.Equal("analysis", (string)Property(Property(study, "Result").Last(), "StudyCategory"));

            var export = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/NodeAttribute/export-cdis",
                "{\"DossierKey\":" + dossierKey + ",\"SequenceNumber\":\"0001\",\"ModuleNumber\":\"m5\",\"TreeParentFullPath\":\"m5\"}"));
            // Result holds the file name and then the Base64 content. An .xlsx is a ZIP package,
            // so its first byte is P from the PK signature.
            Assert.EndsWith(".xlsx", (string)Property(export, "Result")[0]);
            Assert.Equal((byte)'P', Convert.FromBase64String((string)Property(export, "Result")[1])[0]);
        }

        [Fact]
        public async Task TheLeafRoutesNameWhatTheRequestLacksOrTheDossierDoesNotGrant()
        {
            // A leaf is named by its dossier, sequence and id.
            var attributes = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/NodeAttribute", "{\"dossierKey\":1,\"sequenceNumber\":\"0000\"}"));
            Assert.False((bool)Property(attributes, "Success"));
            Assert.Equal("InvalidRequest", Subject(attributes));

            // No dossier under the key.
            var versions = JObject.Parse(await Send(HttpMethod.Get, "/api/viewer/NodeAttribute/view-version?dossierKey=" + long.MaxValue + "&sequenceNumber=0000&leafId=cover-1"));
            Assert.False((bool)Property(versions, "Success"));
            Assert.Equal("DossierNotFound", Subject(versions));

            // The dossier has no such sequence, or no such leaf; its sequence is not granted to a user without a grant.
            var dossierKey = await Dossier(true, false, "0000");
            // The dossier holds only 0000, so 0001 is not found even though the user is granted.
            Assert.Equal("SequenceNotFound", Subject(JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/NodeAttribute",
                "{\"dossierKey\":" + dossierKey + ",\"sequenceNumber\":\"0001\",\"leafId\":\"cover-1\",\"moduleNumber\":\"m1\"}"))));
            Assert.Equal("LeafNotFound", Subject(JObject.Parse(await Send(HttpMethod.Get, "/api/viewer/NodeAttribute/view-version?dossierKey=" + dossierKey + "&sequenceNumber=0000&leafId=cover-9"))));
            // Dossier(false, ...) writes no grant row. The request also lacks ModuleNumber, yet it
            // reaches the access check and is refused there.
            var refused = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/NodeAttribute/view-cdis-study-data", "{\"DossierKey\":" + await Dossier(false, false, "0000") + ",\"SequenceNumber\":\"0000\"}"));
            Assert.False((bool)Property(refused, "Success"));
            Assert.Equal("AccessDenied", Subject(refused));
        }

        [Fact]
        public async Task AFileTheUserIsNotMappedToShowsItsAttributesWithTheReasonItsFileIsNotRead()
        {
            // Granted but not mapped, so the file's DMS attributes cannot be read.
            var dossierKey = await Dossier(true, false, "0000");

            var attributes = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/NodeAttribute",
                "{\"dossierKey\":" + dossierKey + ",\"sequenceNumber\":\"0000\",\"leafId\":\"cover-1\",\"moduleNumber\":\"m1\"}"));
            Assert.True((bool)Property(attributes, "Success"));
            // The call still succeeds; the subject Notification carries the reason, and
            // DmsAttribute is empty.
            Assert.Equal("Notification", Subject(attributes));
            Assert.Empty(Property(Property(attributes, "Result").Single(), "DmsAttribute"));
        }

        [Fact]
        public async Task TheStudyDataExportRefusesARequestWithoutItsSequenceAndAnUnsignedCall()
        {
            // Without SequenceNumber, the export is refused before any dossier is read.
            var export = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/NodeAttribute/export-cdis", "{\"DossierKey\":1}"));
            Assert.False((bool)Property(export, "Success"));
            Assert.Equal("InvalidRequest", Subject(export));

            // A client made straight from the factory has no sign-in of its own, and the route
            // answers 401.
            var response = await _factory.CreateClient().PostAsync("/api/viewer/NodeAttribute/export-cdis", new StringContent("{}", System.Text.Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }
    }
}
