using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Npgsql;
using Unity;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Xunit;

namespace Backend.Tests.Db
{
    /// <summary>
    /// The eCTD leaf and folder persistence on the real PostgreSQL, through the repositories Unity
    /// builds (repository, service factory, DBLeafNodeService / DBFolderNodeService).
    /// </summary>
    public class LeafAndFolderNodeTests
    {
        private readonly IUnityContainer _container = DbTestSettings.ServiceContainer();

        private static long Insert(string sql, params object[] values)
        {
            using var connection = new NpgsqlConnection(Environment.GetEnvironmentVariable("ConnectionStrings__TRS50") ?? DbTestSettings.DefaultConnectionString);
            connection.Open();
            using var command = new NpgsqlCommand(sql, connection);
            foreach (object value in values)
                command.Parameters.Add(new NpgsqlParameter { Value = value });
            return Convert.ToInt64(command.ExecuteScalar());
        }

        /// <summary>
        /// An application with one submission, a template, a top node group and one under it.
        /// </summary>
        private (long app, long sub, long topGroup, long childGroup) Dossier(string category = "REGIONAL")
        {
            long app = Insert("INSERT INTO ectd_application (applicationname) VALUES ($1) RETURNING applicationkey", "app-" + Guid.NewGuid());
            long sub = Insert("INSERT INTO ectd_submission (applicationkey, sequencenumber) VALUES ($1, 3) RETURNING submissionkey", app);
            long template = Insert("INSERT INTO ectd_template (templatename, category, type, version) VALUES ('t', $1, 'EU', '3.0.1') RETURNING templatekey", category);
            long top = Insert("INSERT INTO ectd_nodegroup (submissionkey, templatekey, parentkey) VALUES ($1, $2, -1) RETURNING nodegroupkey", sub, template);
            long child = Insert("INSERT INTO ectd_nodegroup (submissionkey, templatekey, parentkey, parenttemplatenodeid) VALUES ($1, $2, $3, 'm1-eu') RETURNING nodegroupkey", sub, template, top);
            return (app, sub, top, child);
        }

        private long Folder(long nodeGroup, long sub, string templateNodeId)
        {
            return _container.Resolve<IDBFolderNodeRepository>().AddNew(new EctdFoldernode { NodeGroupKey = nodeGroup, SubmissionKey = sub, TemplateNodeId = templateNodeId }).Value;
        }

        private static EctdLeafnode Leaf(long folder, long sub, string href, double sortOrder = 1) => new EctdLeafnode
        {
            FolderNodeKey = folder, SubmissionKey = sub, Title = "Cover letter", SortOrder = sortOrder, LeafId = "ID" + sortOrder,
            Operation = "new", XlinkHref = href, Checksum = "abc"
        };

        [Fact]
        public void Leaf_AddUpdateDelete_RoundTripsTheRow()
        {
            var d = Dossier();
            var leaves = _container.Resolve<IDBLeafNodeRepository>();
            long folder = Folder(d.topGroup, d.sub, "m1-0-cover");

            long key = leaves.AddNew(Leaf(folder, d.sub, "m1/eu/10-cover/cover.pdf", 2.5)).Value;
            EctdLeafnode found = leaves.Find(key);
            Assert.Equal("m1/eu/10-cover/cover.pdf", found.XlinkHref);
            Assert.Equal(2.5, found.SortOrder);
            Assert.Null(found.DmsRenditionKey);
            Assert.Equal(0, found.IsDeleted);

            found.Title = "Cover letter (revised)";
            Assert.Equal(1, leaves.Update(found));
            Assert.Equal("Cover letter (revised)", leaves.Find(key).Title);

            Assert.Equal(1, leaves.Delete(key));
            Assert.Null(leaves.Find(key));
        }

        [Fact]
        public void Leaf_HrefLookups_SkipDeletedLeavesAndOtherSubmissions()
        {
            var d = Dossier();
            var other = Dossier();
            var leaves = _container.Resolve<IDBLeafNodeRepository>();
            long folder = Folder(d.topGroup, d.sub, "m1-0-cover");
            long key = leaves.AddNew(Leaf(folder, d.sub, "m1/eu/a.pdf")).Value;
            var deleted = Leaf(folder, d.sub, "m1/eu/b.pdf");
            deleted.IsDeleted = 1;
            leaves.AddNew(deleted);

            Assert.True(leaves.ContainsLeaf(d.sub, "m1/eu/a.pdf"));
            Assert.Equal(key, leaves.GetLeafFromHRef(d.sub, "m1/eu/a.pdf"));
            Assert.Equal(key, leaves.GetLeafFromHRefAndFolderNodeTemplateId(d.sub, "m1/eu/a.pdf", "m1-0-cover"));
            Assert.False(leaves.ContainsLeaf(d.sub, "m1/eu/b.pdf"));
            Assert.False(leaves.ContainsLeaf(other.sub, "m1/eu/a.pdf"));
        }

        [Fact]
        public void Leaf_FolderAndApplicationLists_AreOrderedAndFilteredByNodeGroupLevel()
        {
            var d = Dossier();
            var leaves = _container.Resolve<IDBLeafNodeRepository>();
            long topFolder = Folder(d.topGroup, d.sub, "m1-eu");
            long childFolder = Folder(d.childGroup, d.sub, "m1-0-cover");
            leaves.AddNew(Leaf(childFolder, d.sub, "second.pdf", 2));
            leaves.AddNew(Leaf(childFolder, d.sub, "first.pdf", 1));
            leaves.AddNew(Leaf(topFolder, d.sub, "top.pdf", 1));

            DataTable byFolder = leaves.GetLeafNodesbyFolderKey(childFolder).Tables[0];
            Assert.Equal(new[] { "first.pdf", "second.pdf" }, byFolder.Rows.Cast<DataRow>().Select(r => (string)r["xlinkhref"]));

            Assert.Equal(new[] { "top.pdf" }, leaves.GetLeafNodes(false, d.app).Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["xlinkhref"]));
            Assert.Equal(2, leaves.GetLeafNodes(true, d.app).Tables[0].Rows.Count);
            Assert.Equal(2, leaves.GetLeafNodesbyParentTemplate(d.app, "m1-eu").Tables[0].Rows.Count);
            Assert.Equal(new[] { "first.pdf", "second.pdf", "top.pdf" },
                leaves.GetNumberOfFilesInSequence(d.app, 3).Rows.Cast<DataRow>().Select(r => (string)r["XLINKHREF"]).OrderBy(h => h));
        }

        [Fact]
        public void IncludePrimary_AddsTheLeavesAndFoldersOfTheNamedPrimarySubmission()
        {
            var primary = Dossier();
            var nonPrimary = Dossier();
            long adminTemplate = Insert("INSERT INTO ectd_template (templatename, category) VALUES ('us-admin-primary', 'METADATA') RETURNING templatekey");
            long adminGroup = Insert("INSERT INTO ectd_nodegroup (submissionkey, templatekey, parentkey) VALUES ($1, $2, -1) RETURNING nodegroupkey", nonPrimary.sub, adminTemplate);
            Insert("INSERT INTO ectd_metadata (nodegroupkey, metadataname, metadatavalue) VALUES ($1, 'Primary Submission Key', $2) RETURNING metadatakey", adminGroup, primary.sub.ToString());
            var leaves = _container.Resolve<IDBLeafNodeRepository>();
            leaves.AddNew(Leaf(Folder(primary.topGroup, primary.sub, "m1-us"), primary.sub, "primary.pdf"));
            leaves.AddNew(Leaf(Folder(nonPrimary.topGroup, nonPrimary.sub, "m1-us"), nonPrimary.sub, "own.pdf"));

            DataTable withPrimary = leaves.GetLeafNodesIncludePrimary(false, nonPrimary.app).Tables[0];
            Assert.Equal(new[] { "own.pdf:0", "primary.pdf:1" }, withPrimary.Rows.Cast<DataRow>().Select(r => r["xlinkhref"] + ":" + r["IsPrimaryLeaf"]).OrderBy(x => x));
            Assert.Equal(new[] { "own.pdf" }, leaves.GetLeafNodes(false, nonPrimary.app).Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["xlinkhref"]));
            Assert.Equal(2, _container.Resolve<IDBFolderNodeRepository>().GetFolderNodesIncludePrimary(false, nonPrimary.app).Tables[0].Rows.Cast<DataRow>()
                .Count(r => (string)r["templatenodeid"] == "m1-us"));
        }

        [Fact]
        public void Leaf_StudyCountsAndInfo_ReadTheNodeGroupMetadataAndTemplate()
        {
            var d = Dossier("ELNEREN");
            var leaves = _container.Resolve<IDBLeafNodeRepository>();
            long folder = Folder(d.topGroup, d.sub, "m4-2");
            Insert("INSERT INTO ectd_metadata (nodegroupkey, metadataname, metadatavalue) VALUES ($1, 'Study ID', 'STUDY-7') RETURNING metadatakey", d.childGroup);
            var study = Leaf(folder, d.sub, "m4/study.xml");
            study.NodeGroupKey = d.childGroup;
            long key = leaves.AddNew(study).Value;

            Assert.Equal(1, leaves.CountLeafsbyStudyandSubmission("STUDY-7", d.sub));
            Assert.Equal(1, leaves.CountLeafsbyStudyandApplication("STUDY-7", d.app));
            Assert.Equal(1, leaves.CountLeafsbyStudyandFolder("STUDY-7", folder));
            Assert.Equal(0, leaves.CountLeafsbyStudyandSubmission("STUDY-8", d.sub));

            DataTable info = leaves.GetLeafInfo(key);
            Assert.Equal("ELNEREN", info.Rows[0]["Category"]);
            Assert.Equal("3.0.1", info.Rows[0]["Version"]);
        }

        [Fact]
        public void Folder_AddFolderNodesAndLookups_KeepOrderAndNodeGroup()
        {
            var d = Dossier();
            var folders = _container.Resolve<IDBFolderNodeRepository>();
            long?[] keys = folders.AddFolderNodes(new List<EctdFoldernode>
            {
                new EctdFoldernode { NodeGroupKey = d.topGroup, SubmissionKey = d.sub, TemplateNodeId = "m1-eu" },
                new EctdFoldernode { NodeGroupKey = d.childGroup, SubmissionKey = d.sub, TemplateNodeId = "m1-0-cover", FolderPath = "m1/eu/10-cover" }
            });
            Assert.Equal(2, keys.Length);
            Assert.True(keys[1] > keys[0]);

            Assert.Equal(keys[1], folders.GetFolderNodesByNodeGroupAndTemplateNode(d.childGroup, "m1-0-cover").FolderNodeKey);
            Assert.Null(folders.GetFolderNodesByNodeGroupAndTemplateNode(d.topGroup, "m1-0-cover"));
            Assert.Equal(keys[0], folders.GetFolderNodesbyNodeGroup(d.topGroup).FolderNodeKey);
            Assert.Equal("m1/eu/10-cover", folders.Find(keys[1].Value).FolderPath);
            Assert.Equal(new[] { "m1-eu" }, folders.GetFolderNodes(false, d.app).Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["templatenodeid"]));
            Assert.Equal(new[] { "m1-0-cover" }, folders.GetFolderNodesbyParentTemplate(d.app, "m1-eu").Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["templatenodeid"]));
            Assert.Equal(2, folders.GetFolderNodesbySubmission(d.sub).Tables[0].Rows.Count);
        }
    }
}
