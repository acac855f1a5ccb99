/*
 * Drives the viewer's HTTP routes in process through WebApplicationFactory and
 * ViewerRouteTestBase, which provides Send, Sql, Unique, _factory and the signed-in user's key
 * _sid. Most cases seed a dossier with SeedDossier, which writes real files under the File System
 * DMS root and inserts the repository and dossier rows. Each case then adds what it needs, in
 * order: a grant with Grant, a volume mapping with Map, admin ACL rows or extra rows by SQL.
 * Responses are parsed with Newtonsoft and their members read through P, which ignores the case of
 * names. Error cases compare message keys where the routes return keys instead of text.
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
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using Xunit;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The non-eCTD outline through the program's host: a non-eCTD dossier seeded in a File System
    /// DMS volume of the test's own, opened, browsed and its documents reached by a user of the
    /// test's own; its correspondence and its annotation report; a document downloaded and a
    /// repository added on such a volume.
    /// </summary>
    public class NonEctdDossierRouteTests : ViewerRouteTestBase, IClassFixture<WebApplicationFactory<Program>>
    {
        private const string Key = "viewer-non-ectd-dossier-route-tests-signing-key-of-64-chars-0000";
        private const string Route = "/api/viewer/NonEctdDossier/";

        public NonEctdDossierRouteTests(WebApplicationFactory<Program> factory)
            : base(factory, Key)
        {
        }

        /// <summary>
        /// Matches the member name case-insensitively, so camel case and Pascal case JSON both
        /// resolve; a missing member gives null, and a token that is not an object makes the cast
        /// throw.
        /// </summary>
        private static JToken P(JToken token, string name)
        {
            return ((JObject)token).GetValue(name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A volume holding the dossier folder (cover.pdf and Labels/label.docx), a repository rooted at
        /// that folder and a non-eCTD dossier in it; returns the dossier's key, name and folder.
        /// </summary>
        private (long Key, string Name, string Folder) SeedDossier(string volume)
        {
            // Reading Services makes the factory start the host before any file or row is written.
            Assert.NotNull(_factory.Services);
            string local = LocalFolder(volume);
            // Creating Labels also creates the dossier folder; cover.pdf holds PDF-like text only,
            // and cases that must open it copy a generated PDF over it.
            Directory.CreateDirectory(Path.Combine(local, "Labels"));
            File.WriteAllText(Path.Combine(local, "cover.pdf"), "%PDF-1.4 cover");
            File.WriteAllText(Path.Combine(local, "Labels", "label.docx"), "label");

            string name = Unique("non-ectd-");
            // Stored paths are UNC paths whose server part is the volume name; the repository
            // points at the dossier folder and the dossier's relativepath is empty, so the dossier
            // is that folder.
            string folder = @"\\" + volume + @"\dossier";
            var repository = Sql("INSERT INTO vwr_archiverepository (archivename, archivetype, archivepath) VALUES (@name, 'File System', @path) RETURNING repositorykey",
                ("name", name), ("path", folder));
            var dossier = (long)Sql("INSERT INTO vwr_archivedossier (dossiername, dossiertype, dossiersubtype, repositorykey, relativepath) VALUES (@name, 'Non-eCTD', 'eCopy', @repository, '') RETURNING dossierkey",
                ("name", name), ("repository", repository));
            return (dossier, name, folder);
        }

        /// <summary>Where the File System DMS keeps the dossier folder of a volume.</summary>
        private static string LocalFolder(string volume)
        {
            // FileSystemDmsRepository.Root joined with the volume and dossier gives the local
            // directory behind the UNC folder stored in the rows.
            return Path.Combine(VELTATIA.TRS.WCF.DMS.Implementation.FileSystem.FileSystemDmsRepository.Root, volume, "dossier");
        }

        private void Grant(long dossierKey)
        {
            // Writes one ACL row for the signed-in user on the dossier's key; _sid is text, so it
            // is parsed to the numeric key first.
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege) VALUES (@user, @dossier, 114, 2)", ("user", long.Parse(_sid)), ("dossier", dossierKey));
        }

        private Task<string> Map(string volume)
        {
            // Maps the signed-in user to the volume in the File System DMS; routes that read files
            // on a volume with no such mapping answer NotMapping.
            return Send(HttpMethod.Put, "/api/viewer/UserManagement/UpdateUserMapping",
                "{\"UserId\":" + _sid + ",\"Dms\":\"File System\",\"Volume\":\"" + volume + "\",\"UserName\":\"mapped\",\"Password\":\"secret\",\"LoggedinUserName\":\"tester\"}");
        }

        /// <summary>
        /// The first message of a result: its localized text, or its subject where the route leaves it untranslated.
        /// </summary>
        private static string Says(JObject result)
        {
            var message = P(result, "messages")[0];
            return P(message, "message").Value<string>() ?? P(message, "messageSubject").Value<string>();
        }

        private async Task<JObject> Open(string body)
        {
            return JObject.Parse(await Send(HttpMethod.Post, Route + "getInitialDossier", body));
        }

        #region Non-eCTD outline
        [Fact]
        public async Task AGrantedNonEctdDossierShowsItsFoldersAndFilesAndTheRepositoryAddressOfADocument()
        {
            string volume = Unique("nonectd-");
            var dossier = SeedDossier(volume);
            Grant(dossier.Key);
            await Map(volume);

            // checkprivileges answers with a bare true or false body, not a result object.
            Assert.Equal("true", await Send(HttpMethod.Post, Route + "checkprivileges", "{\"dossierKey\":" + dossier.Key + "}"));
            var open = await Open("{\"dossierKey\":" + dossier.Key + "}");
            Assert.True(P(open, "success").Value<bool>(), open.ToString());
            var model = P(open, "result")[0];
            Assert.True(P(model, "isNonEctdDossier").Value<bool>() && P(model, "canAccessDossierLocation").Value<bool>());
            Assert.Equal(dossier.Name, P(P(model, "dossierEntity"), "name").Value<string>());
            // Opening the dossier also stamps lastopeneddate on its row; the as-cast yields null
            // if the column is still empty.
            Assert.NotNull(Sql("SELECT lastopeneddate FROM vwr_archivedossier WHERE dossierkey = @d", ("d", dossier.Key)) as DateTime?);

            var tree = JObject.Parse(await Send(HttpMethod.Post, Route + "load-tree-non-ectd", "{\"dossierKey\":" + dossier.Key + ",\"isChangeAppearance\":\"false\",\"isTitle\":true}"));
            var root = Assert.Single(P(tree, "nonEctdLeafs"));
            Assert.Equal(dossier.Name, P(root, "text").Value<string>());
            // Files are shown without their extension, so cover.pdf appears as cover, beside the
            // Labels folder.
            Assert.Equal(new[] { "Labels", "cover" }, P(root, "children").Select(c => P(c, "text").Value<string>()));
            var labels = P(root, "children").First;
            Assert.Equal("True", P(labels, "isFolder").Value<string>());

            // The folder node from the tree is posted back as the body of the expand route, which
            // lists the folder's file by its full name, extension included.
            var expanded = JArray.Parse(await Send(HttpMethod.Post, Route + "tree-view-node-expand/" + dossier.Key + "/false/false", labels.ToString()));
            var label = Assert.Single(expanded);
            Assert.Equal("label.docx", P(label, "text").Value<string>());

            var cover = P(root, "children").Last;
            // The file's UNC path is taken from the tree node itself; the second element of the
            // result is the document's path in the repository.
            var address = JObject.Parse(await Send(HttpMethod.Get, Route + "repository-url-non-ectd?FileUncPath=" + Uri.EscapeDataString(P(cover, "fileUncPath").Value<string>()) + "&Name=cover.pdf"));
            Assert.True(P(address, "success").Value<bool>(), address.ToString());
            Assert.Equal(dossier.Folder + @"\cover.pdf", P(address, "result")[1].Value<string>());
        }

        [Fact]
        public async Task TheFolderStructureNamesTheFilesOfTheDossierFolderByTheirNames()
        {
            string volume = Unique("nonectd-");
            var dossier = SeedDossier(volume);
            await Map(volume);
            // The folder structure opens the folder as an eCTD dossier's.
            var ectd = (long)Sql("INSERT INTO vwr_archivedossier (dossiername, dossiertype, region, repositorykey, relativepath) SELECT @name, 'eCTD', 'US', repositorykey, '' FROM vwr_archivedossier WHERE dossierkey = @dossier RETURNING dossierkey",
                ("name", Unique("ectd-")), ("dossier", dossier.Key));

            // The eCTD row copies the repositorykey of the seeded dossier, so both share the
            // volume's repository; the listing is asked for by folder path, and no Grant precedes
            // it.
            var nodes = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/FolderStructure/get-child-nodes", new JObject
            {
                ["Node"] = new JObject { ["Id"] = "1", ["ParentId"] = "0" }, ["FolderType"] = "Folder", ["DossierKey"] = ectd, ["FolderPath"] = dossier.Folder
            }.ToString()));
            Assert.Equal(new[] { "Labels", "cover" }, P(nodes, "leafNodes").Select(n => P(n, "name").Value<string>()));
        }

        [Fact]
        public async Task ADocumentOfAMappedVolumeIsDownloadedToALocalCopy()
        {
            string volume = Unique("nonectd-");
            var dossier = SeedDossier(volume);
            await Map(volume);

            // The download copies the file out of the volume and answers with the path of the
            // local copy.
            var download = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/FileHandling/download-dms-file", new JObject { ["FullPath"] = dossier.Folder + @"\cover.pdf" }.ToString()));
            string copy = P(download, "fullPath").Value<string>();
            Assert.Equal("%PDF-1.4 cover", File.ReadAllText(copy));

            // The local copy is served; the volume's own file, outside the download folder, is not.
            const string Serve = "/api/viewer/FileHandling/downloadfile?ContentType=application/pdf&FullPath=";
            Assert.Equal("%PDF-1.4 cover", await Send(HttpMethod.Get, Serve + Uri.EscapeDataString(copy)));
            Assert.False(P(JObject.Parse(await Send(HttpMethod.Get, Serve + Uri.EscapeDataString(Path.Combine(LocalFolder(volume), "cover.pdf")))), "success").Value<bool>());
        }

        [Fact]
        public async Task APdfOfAMappedVolumeOpensTheFirstTime()
        {
            string volume = Unique("nonectd-");
            var dossier = SeedDossier(volume);
            // A generated one-page PDF replaces the placeholder text, because this case opens the
            // document.
            File.Copy(Backend.Tests.Pdf.PdfFiles.Write(Backend.Tests.Pdf.PdfFiles.Folder(), 1, false), Path.Combine(LocalFolder(volume), "cover.pdf"), true);
            await Map(volume);

            // The volume is mapped but the dossier is not granted, and preparation with
            // NonOutlineTree still succeeds.
            var prepared = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/FileHandling/preparation",
                new JObject { ["DossierKey"] = dossier.Key, ["OpenSource"] = "NonOutlineTree", ["Url"] = dossier.Folder + @"\cover.pdf" }.ToString()));
            Assert.True(P(prepared, "success").Value<bool>(), prepared.ToString());
        }

        [Fact]
        public async Task APdfLinkToADocumentOfTheDossierOpensItInTheDossierThatHoldsItsPath()
        {
            string volume = Unique("nonectd-");
            var dossier = SeedDossier(volume);
            File.Copy(Backend.Tests.Pdf.PdfFiles.Write(Backend.Tests.Pdf.PdfFiles.Folder(), 1, false), Path.Combine(LocalFolder(volume), "cover.pdf"), true);
            Grant(dossier.Key);
            await Map(volume);

            // Here the dossier is granted and the URL lies in its own folder.
            var prepared = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/FileHandling/preparation",
                new JObject { ["DossierKey"] = dossier.Key, ["OpenSource"] = "PdfNavigation", ["Url"] = dossier.Folder + @"\cover.pdf" }.ToString()));
            Assert.True(P(prepared, "success").Value<bool>(), prepared.ToString());
        }

        [Fact]
        public async Task APdfLinkToADocumentOfADossierNotGrantedIsRefusedWithTheResourceText()
        {
            var dossier = SeedDossier(Unique("nonectd-"));
            // The second dossier is seeded for its folder alone: the link's URL points there while
            // DossierKey names the granted first dossier, and neither volume is mapped.
            var other = SeedDossier(Unique("nonectd-"));
            Grant(dossier.Key);

            var prepared = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/FileHandling/preparation",
                new JObject { ["DossierKey"] = dossier.Key, ["OpenSource"] = "PdfNavigation", ["Url"] = other.Folder + @"\cover.pdf" }.ToString()));
            Assert.False(P(prepared, "success").Value<bool>(), prepared.ToString());
            // This route returns the resource's text rather than a message key.
            Assert.Equal("You do not have permission to view this document", Says(prepared));
        }

        [Fact]
        public async Task AnEctdDocumentWhoseOpenSourceComesOnlyInItsAddressIsPreparedWithoutAnError()
        {
            string volume = Unique("nonectd-");
            var dossier = SeedDossier(volume);
            var ectd = (long)Sql("INSERT INTO vwr_archivedossier (dossiername, dossiertype, region, repositorykey, relativepath) SELECT @name, 'eCTD', 'US', repositorykey, '' FROM vwr_archivedossier WHERE dossierkey = @dossier RETURNING dossierkey",
                ("name", Unique("ectd-")), ("dossier", dossier.Key));
            // A sequence 0000 row for the eCTD dossier, matching the 0000 folder in the URL; no
            // file is written there and the volume is not mapped.
            Sql("INSERT INTO vwr_indx_submission (dossierkey, sequencenumber, lastcacheddate, dossiertype) VALUES (@d, '0000', now(), 'eCTD')", ("d", ectd));
            // The open source is appended to the URL as a query instead of being sent in the
            // OpenSource field, and the response body is not read.
            Grant(ectd);

            // No open source of its own: the request goes on to read the document (Send expects no server error).
            await Send(HttpMethod.Post, "/api/viewer/FileHandling/preparation",
                new JObject { ["DossierKey"] = ectd, ["Url"] = dossier.Folder + @"\0000\m1\cover.pdf?openSource=OutlineTree" }.ToString());
        }
        #endregion

        #region Cached XML content and mappings by key
        [Fact]
        public async Task AnXmlDocumentOfAMappedVolumeShowsItsTextAfterItsPreparation()
        {
            string volume = Unique("nonectd-");
            var dossier = SeedDossier(volume);
            File.WriteAllText(Path.Combine(LocalFolder(volume), "data.xml"), "<study><title>XML text</title></study>");
            await Map(volume);

            var prepared = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/FileHandling/preparation",
                new JObject { ["DossierKey"] = dossier.Key, ["OpenSource"] = "NonOutlineTree", ["Url"] = dossier.Folder + @"\data.xml" }.ToString()));
            // The first element of the preparation result is posted unchanged to xml-content,
            // which answers with the file's text.
            var content = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/FileHandling/xml-content", P(prepared, "result")[0].ToString()));
            Assert.Contains("<title>XML text</title>", P(content, "fileContent").Value<string>());
        }

        [Fact]
        public async Task ACachedCopyIsServedByTheCachedPathItsPreparationGivesButAFileOutsideTheCacheIsNot()
        {
            string volume = Unique("nonectd-");
            var dossier = SeedDossier(volume);
            File.WriteAllText(Path.Combine(LocalFolder(volume), "data.xml"), "<study/>");
            await Map(volume);

            var prepared = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/FileHandling/preparation",
                new JObject { ["DossierKey"] = dossier.Key, ["OpenSource"] = "NonOutlineTree", ["Url"] = dossier.Folder + @"\data.xml" }.ToString()));
            const string Blob = "/api/viewer/FileHandling/getPDFFileByBlob?ContentType=text/xml&DestinationCachedPath=";
            // The source file's own path is refused with 400, while the destinationCachedPath that
            // preparation returned is served.
            await Send(HttpMethod.Get, Blob + Uri.EscapeDataString(Path.Combine(LocalFolder(volume), "data.xml")), expected: HttpStatusCode.BadRequest);
            Assert.Equal("<study/>", await Send(HttpMethod.Get, Blob + Uri.EscapeDataString(P(P(prepared, "result")[0], "destinationCachedPath").Value<string>())));
        }

        [Fact]
        public async Task AnXmlDocumentNamingARemoteStylesheetIsShownAsXmlWithoutFetchingIt()
        {
            // Listens on loopback on a port the system picks; any connection completes fetched
            // after a 404 reply, so fetched shows whether the stylesheet URL was requested.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var fetched = listener.AcceptTcpClientAsync().ContinueWith(accepted =>
            {
                using (var client = accepted.Result)
                {
                    client.GetStream().Write(System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                }
            });
            try
            {
                string volume = Unique("nonectd-");
                var dossier = SeedDossier(volume);
                File.WriteAllText(Path.Combine(LocalFolder(volume), "data.xml"), "<?xml-stylesheet type=\"text/xsl\" href=\"http://127.0.0.1:"
                    + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port + "/style.xsl\"?><study><title>XML text</title></study>");
                await Map(volume);

                var prepared = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/FileHandling/preparation",
                    new JObject { ["DossierKey"] = dossier.Key, ["OpenSource"] = "NonOutlineTree", ["Url"] = dossier.Folder + @"\data.xml" }.ToString()));
                var content = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/FileHandling/xml-content", P(prepared, "result")[0].ToString()));
                Assert.Contains("<title>XML text</title>", P(content, "fileContent").Value<string>());
                // fetched completes only after a connection, so it must still be pending once the
                // XML has been prepared and read.
                Assert.False(fetched.IsCompleted, "the stylesheet was fetched");
            }
            finally
            {
                // Stopping in finally frees the port whatever the asserts do.
                listener.Stop();
            }
        }

        [Fact]
        public async Task AMappingReadByItsKeyIsTheMappingTheListGives()
        {
            await Map(Unique("nonectd-"));
            // The list must hold exactly the one mapping Map created for this user.
            var listed = Assert.Single(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/UserManagement/GetUserMappings?userKey=" + _sid)));

            var byKey = JObject.Parse(await Send(HttpMethod.Get, "/api/viewer/UserManagement/GetUserMappingByKey/" + P(listed, "id")));
            // DeepEquals compares the whole JSON, so every field of the keyed read must match the
            // listed entry.
            Assert.True(JToken.DeepEquals(listed, byKey), byKey.ToString());
        }
        #endregion

        #region Repositories
        [Fact]
        public async Task ARepositoryAddedOnAMappedVolumeIsStoredAsFileSystemAndListed()
        {
            string volume = Unique("nonectd-");
            SeedDossier(volume);
            await Map(volume);
            // An administration ACL row with the Configuration privilege, written straight into
            // the table for the signed-in user.
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege) VALUES (@user, @module, 16, @privilege)",
                ("user", long.Parse(_sid)), ("module", (long)AdminCategory.Administration), ("privilege", (long)ViewerAdminPrivileges.Configuration));
            string name = Unique("repository-");

            // The repository's path is the volume root, the server part of the dossier's UNC
            // folder.
            var added = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/ArchiveRepositoryManager/repository", new JObject
            {
                ["ArchiveName"] = name, ["ArchivePath"] = @"\\" + volume, ["ArchiveType"] = "File System", ["SearchingLevel"] = 1, ["Status"] = 1, ["AutoValidation"] = false
            }.ToString()));
            Assert.True(P(added, "success").Value<bool>(), added.ToString());
            Assert.Equal("File System", Sql("SELECT archivetype FROM vwr_archiverepository WHERE archivename = @name", ("name", name)));
            Assert.Contains(JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/ArchiveRepositoryManager/getAllArchiveRepositories")), r => P(r, "archiveName").Value<string>() == name);
        }
        #endregion

        #region Correspondence and annotations
        /// <summary>
        /// A dossier with correspondence whose folder is a regular correspondence folder holding
        /// letter.pdf; returns the dossier and the letter's local path.
        /// </summary>
        private async Task<((long Key, string Name, string Folder) Dossier, string Letter)> SeedCorrespondence(string volume, string folder)
        {
            var dossier = SeedDossier(volume);
            Grant(dossier.Key);
            await Map(volume);
            // Marks the dossier as holding correspondence; the user is then given the
            // correspondence settings privilege, the setting route names the regular folder, and
            // only after that is the folder created with letter.pdf.
            Sql("UPDATE vwr_archivedossier SET iscontainscorrespondence = 1 WHERE dossierkey = @d", ("d", dossier.Key));
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege) VALUES (@user, @module, 16, @privilege)",
                ("user", long.Parse(_sid)), ("module", (long)AdminCategory.Administration), ("privilege", (long)ViewerAdminPrivileges.ViewCorrespondenceSettings));
            await Send(HttpMethod.Post, "/api/viewer/CorrespondenceSetting/regular", "{\"FolderName\":\"" + folder + "\"}");
            Directory.CreateDirectory(Path.Combine(LocalFolder(volume), folder));
            string letter = Path.Combine(LocalFolder(volume), folder, "letter.pdf");
            File.WriteAllText(letter, "%PDF-1.4 letter");
            return (dossier, letter);
        }

        [Fact]
        public async Task TheCorrespondenceOfADossierAreTheFilesOfItsCorrespondenceFolders()
        {
            // Unique folder names keep one case's regular folder setting apart from another's
            // folders; the names contain a space.
            string volume = Unique("correspondence-"), folder = Unique("Letters ");
            var (dossier, _) = await SeedCorrespondence(volume, folder);

            var view = JObject.Parse(await Send(HttpMethod.Get, "/api/viewer/CorrespondenceView/" + dossier.Key));

            Assert.Equal("letter.pdf", P(Assert.Single(P(view, "items")), "documentName").Value<string>());
        }

        /// <summary>Stores for the dossier an annotation set of a note ("check the dose") and one other annotation.</summary>
        private void SeedNoteAnd(long dossierKey, string other)
        {
            // A minimal FDF: object 1 lists the two annotations, object 2 is the note and object 3
            // is whatever text the caller passes.
            string fdf = "%FDF-1.2\n1 0 obj\n<< /FDF << /Annots [2 0 R 3 0 R] >> >>\nendobj\n"
                + "2 0 obj\n<< /Type /Annot /Subtype /Text /Subj (Note) /Page 0 /NM (n1) /T (tester) /CreationDate (D:20260301120000) /Contents (check the dose) /Rect [0 0 10 10] >>\nendobj\n"
                + "3 0 obj\n" + other + "\nendobj\n"
                + "trailer\n<< /Root 1 0 R >>\n%%EOF";
            // One statement inserts the annotation bytes, a group named after the dossier key and
            // the row that links the two; Latin1 encodes each character of the FDF as a single
            // byte.
            Sql("WITH a AS (INSERT INTO lm_annotation (document_key, author, owner, annotation_data, private_annot_data, ismigrate, deleted) VALUES (0, 'tester', 'tester', @data, ''::bytea, 0, 0) RETURNING annotation_key), " +
                "g AS (INSERT INTO lm_annotationgroup (annotationgroup_name) VALUES (@group) RETURNING annotationgroup_key) " +
                "INSERT INTO lm_annotationrelationship (annotationgroup_key, annotation_key) SELECT g.annotationgroup_key, a.annotation_key FROM a, g",
                ("data", System.Text.Encoding.Latin1.GetBytes(fdf)), ("group", @"EXCTDXP\SubmissionKey\" + dossierKey));
        }

        [Fact]
        public async Task ACorrespondenceShowsItsDateOnceInTheUsersTimeZone()
        {
            string volume = Unique("correspondence-"), folder = Unique("Letters ");
            // The user works in Tokyo time and reads dates as year-month-day hour:minute.
            Sql("WITH k AS (INSERT INTO velvovo_registry (parentkey, name) SELECT registrykey, username FROM velvovo_registry, velvovo_usergroup " +
                "WHERE name = 'Users' AND parentkey = 0 AND userkey = @u RETURNING registrykey) INSERT INTO velvovo_registryvalue (registrykey, name, typecode, value) " +
                "SELECT registrykey, n, 18, v FROM k, (VALUES ('Time Zone', 'Asia/Tokyo'), ('DateTimeFormat.en-US', 'yyyy-MM-dd HH:mm')) AS x(n, v)", ("u", long.Parse(_sid)));
            // The registry values for the user exist before the correspondence is seeded and read.
            var (dossier, letter) = await SeedCorrespondence(volume, folder);
            // The file time is set in the machine's local zone; the expected text converts that
            // instant to Tokyo time and formats it with the user's pattern, so the route must
            // apply the zone and the format once each.
            var modified = new DateTime(2026, 3, 1, 12, 0, 0, DateTimeKind.Local);
            File.SetLastWriteTime(letter, modified);

            var item = Assert.Single(P(JObject.Parse(await Send(HttpMethod.Get, "/api/viewer/CorrespondenceView/" + dossier.Key)), "items"));

            string expected = TimeZoneInfo.ConvertTime(modified, TimeZoneInfo.FindSystemTimeZoneById("Asia/Tokyo")).ToString("yyyy-MM-dd HH:mm");
            Assert.Equal(expected, P(item, "modifiedDateTimeString").Value<string>());
            // The filter field must carry the same text as the displayed one.
            Assert.Equal(expected, P(item, "modifiedDateTimeFilter").Value<string>());
        }

        [Fact]
        public async Task TheAnnotationReportListsTheDossiersAnnotationsOfTheEnabledTypes()
        {
            var dossier = SeedDossier(Unique("annotations-"));
            // The dossier's annotation set: a note and a link, a type the report does not list.
            SeedNoteAnd(dossier.Key, "<< /Type /Annot /Subtype /Link /Subj (Link) /Page 0 /NM (l1) /T (tester) /CreationDate (D:20260301120000) /Rect [0 0 10 10] >>");
            // The JSON is left open so each call can close it, the task call first appending
            // TaskId.
            string request = "{\"DossierKey\":" + dossier.Key + ",\"NextPage\":0";

            var note = Assert.Single(P(JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/AnnotationReport/get-all", request + "}")), "data"));
            Assert.Equal("Note", P(note, "type").Value<string>());
            Assert.Equal("check the dose", P(note, "content").Value<string>());

            // A task's annotations are those made on its sequence; a non-eCTD dossier's are on none.
            var task = Sql("INSERT INTO vwr_task (dossierkey, submissionnumber, title, status, createddate) VALUES (@d, '0000', 'review', 'New', @created) RETURNING taskid",
                ("d", dossier.Key), ("created", new DateTime(2026, 1, 1)));
            Assert.Empty(P(JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/AnnotationReport/get-all-by-task", request + ",\"TaskId\":" + task + "}")), "data"));
        }

        [Fact]
        public async Task TheAnnotationReportSkipsAnAnnotationWithoutASubject()
        {
            var dossier = SeedDossier(Unique("annotations-"));
            // A note and a square drawn without a subject.
            SeedNoteAnd(dossier.Key, "<< /Type /Annot /Subtype /Square /Page 0 /NM (s1) /T (tester) /CreationDate (D:20260301120000) /Rect [0 0 10 10] >>");

            var note = Assert.Single(P(JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/AnnotationReport/get-all", "{\"DossierKey\":" + dossier.Key + ",\"NextPage\":0}")), "data"));
            Assert.Equal("check the dose", P(note, "content").Value<string>());
        }
        #endregion

        #region Error paths
        [Fact]
        public async Task OpeningANonEctdDossierChecksTheInputTheDossierTheGrantAndTheMappedVolumeInTurn()
        {
            string volume = Unique("nonectd-");
            var dossier = SeedDossier(volume);

            // The checks come in this order, and each later step fails at the next check: no key
            // or name, a name no granted dossier has, an unknown key, a dossier that is eCTD, a
            // non-eCTD dossier without a grant, and then a granted one on an unmapped volume.
            var open = await Open("{}");
            Assert.False(P(open, "success").Value<bool>());
            Assert.Equal("OutlineTree.GetDossier.URLInvalid", Says(open));

            // A name that no granted dossier has.
            open = await Open("{\"dossierName\":\"" + dossier.Name + "\"}");
            Assert.Equal("OutlineTree.GetDossier.InvalidInput", Says(open));
            Assert.Equal(0, P(P(open, "result")[0], "numberDossierNameMatch").Value<int>());

            // A key far past the seeded one, expected to match no dossier.
            open = await Open("{\"dossierKey\":" + (dossier.Key + 100000) + "}");
            Assert.Equal("OutlineTree.GetDossier.InAccessible", Says(open));

            var ectd = (long)Sql("INSERT INTO vwr_archivedossier (dossiername, dossiertype, region, repositorykey, relativepath) SELECT @name, 'eCTD', 'US', repositorykey, '' FROM vwr_archivedossier WHERE dossierkey = @dossier RETURNING dossierkey",
                ("name", Unique("ectd-")), ("dossier", dossier.Key));
            open = await Open("{\"dossierKey\":" + ectd + "}");
            Assert.Equal("NonEctdDossier.GetDossier.NotNonEctd", Says(open));
            // Even when it refuses, the route fills the result model with what it found, here that
            // the dossier is eCTD.
            Assert.True(P(P(open, "result")[0], "isEctdDossier").Value<bool>());

            open = await Open("{\"dossierKey\":" + dossier.Key + "}");
            Assert.Equal("Common.Error.AccessDenied", Says(open));
            Assert.False(P(P(open, "result")[0], "canAccessDossier").Value<bool>());

            // Granted and found by its name, in a supported DMS (File System), but in a volume the user has no mapping to.
            Grant(dossier.Key);
            open = await Open("{\"dossierName\":\"" + dossier.Name + "\"}");
            Assert.False(P(open, "success").Value<bool>());
            Assert.Equal("NotMapping", Says(open));
            var model = P(open, "result")[0];
            Assert.Equal(dossier.Key, P(model, "dossierKey").Value<long>());
            Assert.True(P(model, "canAccessDossier").Value<bool>() && P(model, "isDmsTypeSupport").Value<bool>());
            Assert.False(P(model, "canAccessVolume").Value<bool>());
        }

        [Fact]
        public async Task AnUngrantedDossierShowsNoTreeAndAnUnmappedVolumeNoAddress()
        {
            string volume = Unique("nonectd-");
            var dossier = SeedDossier(volume);

            // Without a grant, checkprivileges answers false, the tree has no leaves and the
            // expand route answers an empty array; none of them reports an error.
            Assert.Equal("false", await Send(HttpMethod.Post, Route + "checkprivileges", "{\"dossierKey\":" + dossier.Key + "}"));
            var tree = JObject.Parse(await Send(HttpMethod.Post, Route + "load-tree-non-ectd", "{\"dossierKey\":" + dossier.Key + ",\"isChangeAppearance\":\"false\",\"isTitle\":false}"));
            Assert.Empty(P(tree, "nonEctdLeafs"));
            // Backslashes are doubled because the folder path is put into JSON text by hand.
            Assert.Equal("[]", await Send(HttpMethod.Post, Route + "tree-view-node-expand/" + dossier.Key + "/false/false", "{\"folderPath\":\"" + dossier.Folder.Replace(@"\", @"\\") + "\"}"));

            // Granted but with no mapping to the volume: the document's volume is refused.
            Grant(dossier.Key);
            var address = JObject.Parse(await Send(HttpMethod.Get, Route + "repository-url-non-ectd?FileUncPath=" + Uri.EscapeDataString(dossier.Folder + @"\cover.pdf")));
            Assert.False(P(address, "success").Value<bool>());
            Assert.Equal("NotMapping", Says(address));
        }

        [Fact]
        public async Task OnlyAUserWithTheCreateRfmPrivilegeGetsTheDocumentToOpenAndIsToldWhenItIsMissing()
        {
            string volume = Unique("nonectd-");
            var dossier = SeedDossier(volume);
            await Map(volume);
            string cover = Uri.EscapeDataString(dossier.Folder + @"\cover.pdf");

            var rfm = JObject.Parse(await Send(HttpMethod.Get, Route + "GetPrivOpenRFMNonEctd?FileUncPath=" + cover));
            Assert.False(P(rfm, "success").Value<bool>());
            Assert.Empty(P(rfm, "result"));

            // CreateRFM through a group of the user.
            var group = long.Parse(await Send(HttpMethod.Post, "/api/viewer/UserManagement/AddGroup", "{\"Name\":\"" + Unique("rfm-") + "\"}"));
            Assert.Equal("true", await Send(HttpMethod.Post, "/api/viewer/UserManagement/AddGroup2User", "{\"UserKey\":" + _sid + ",\"GroupKeys\":[" + group + "]}"));
            // The ACL row is written for the group's key rather than _sid, so the privilege
            // reaches the user through group membership alone.
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege) VALUES (@group, 4, 17, 1)", ("group", group));

            rfm = JObject.Parse(await Send(HttpMethod.Get, Route + "GetPrivOpenRFMNonEctd?FileUncPath=" + cover));
            Assert.True(P(rfm, "success").Value<bool>());
            // Both result elements are the document's full UNC path, and no message accompanies
            // them.
            Assert.Equal(new[] { dossier.Folder + @"\cover.pdf", dossier.Folder + @"\cover.pdf" }, P(rfm, "result").Values<string>());
            Assert.Empty(P(rfm, "messages"));

            rfm = JObject.Parse(await Send(HttpMethod.Get, Route + "GetPrivOpenRFMNonEctd?FileUncPath=" + Uri.EscapeDataString(dossier.Folder + @"\gone.pdf")));
            // A path under the mapped dossier folder where no file exists gives FileNotFound, even
            // with the privilege in place.
            Assert.Equal("FileNotFound", Says(rfm));
        }
        #endregion
    }
}
