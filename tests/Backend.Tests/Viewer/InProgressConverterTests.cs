/*
 * Runs a small subclass of AbsRegionConverter over an in-memory regional node group and checks the
 * Submission it fills. It checks that leaves are grouped under their TreeParentFullPath in
 * AllNodeContent, that title entries exist for each path prefix, and that extension folders, the
 * module and direct-view filters, the submission path and regional metadata come out as expected.
 * NodeGroup builds a fresh group for every call, so a test may change it freely. Read wraps the
 * single Process call and lets a test pass its own converter, so it can inspect what
 * ProcessMetadata captured.
 */
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Data.Domain.EctdApplicationInteraction;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Region.XP.Logic;
using Xunit;
using Modules = VELTATIA.TRS.Common.Data.Interface.Enums.Modules;
using Operation = VELTATIA.TRS.Common.Data.Interface.Enums.Operation;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// An in-progress (eCTD XPress) regional node group read into the viewer's tree by the region
    /// converter and its node-group converter base: leaves and extension folders under their parent
    /// paths, a title for every path level, the module filter, the direct-view first node and the
    /// submission path.
    /// </summary>
    public class InProgressConverterTests
    {
        /// <summary>
        /// ProcessInformation does nothing, and ProcessMetadata keeps the related-sequence values
        /// so that they can be read after Process returns.
        /// </summary>
        private class RegionalConverter : AbsRegionConverter
        {
            public IList<string> RelatedSequences { get; private set; }

            protected override void ProcessInformation(Submission submission, object source) { }

            protected override void ProcessMetadata(Submission submission, EctdNodeGroup node)
            {
                // The empty parent id matches the metadata child group in NodeGroup, whose
                // ParentTemplateNodeId is empty.
                RelatedSequences = GetRegionalMetadataValues(node, string.Empty, CommonMetadataNames.RELATED_ECTD_SEQUENCE);
            }
        }

        /// <summary>
        /// Every leaf shares the parent path m1/eu/m1-0-cover. sortOrder also forms the ids:
        /// Leaf(..., 1) yields LeafID ID-1 and ID 1, which come back as LeafId and TrsLeafNodeId.
        /// </summary>
        private static EctdLeafObject Leaf(string href, Operation operation, double sortOrder) => new EctdLeafObject
        {
            Module = Modules.M1, LeafID = "ID-" + sortOrder, HRef = href, Title = href, Operation = operation, SortOrder = sortOrder,
            TreeParentFullPath = "m1/eu/m1-0-cover", ID = (long)sortOrder
        };

        /// <summary>
        /// The three leaves cover new, delete and no operation. The destination ends in m1 under
        /// the sequence folder 0003, and the single METADATA child carries related-ectd-sequence
        /// 0001.
        /// </summary>
        private static EctdNodeGroup NodeGroup() => new EctdNodeGroup
        {
            TemplateCategory = "REGIONAL",
            SubmissionDestination = "D:/out/app1/0003/m1",
            Leaves = new List<EctdLeafObject>
            {
                Leaf("m1/eu/cover.pdf", Operation.New, 1),
                Leaf("m1/eu/old.pdf", Operation.Delete, 2),
                Leaf("m1/eu/same.pdf", Operation.NoOperation, 3)
            },
            NodeGroups = new List<EctdNodeGroup>
            {
                new EctdNodeGroup
                {
                    TemplateCategory = "METADATA", ParentTemplateNodeId = string.Empty,
                    Properties = new List<EctdMetadataInteraction> { new EctdMetadataInteraction { AttributeName = "related-ectd-sequence", Value = "0001" } }
                }
            }
        };

        private static Submission Read(EctdNodeGroup group, ReadModeType readMode = ReadModeType.Normal, string module = "", RegionalConverter converter = null)
        {
            // ApplicationName and SequenceNumber are the app1 and 0003 that the submission-path
            // test expects to find in the path.
            var submission = new Submission { ApplicationName = "app1", SequenceNumber = "0003" };
            string langCode = "en";
            (converter ?? new RegionalConverter()).Process(submission, group, ref langCode, EctdProcessMode.Regional, string.Empty, readMode, -1, module);
            return submission;
        }

        [Fact]
        public void Regional_LeavesGoUnderTheirParentPathWithBackboneAttributes()
        {
            Submission submission = Read(NodeGroup());

            List<Leaf> leaves = submission.AllNodeContent["m1/eu/m1-0-cover"].OfType<Leaf>().ToList();
            Assert.Equal(new[] { "m1/eu/cover.pdf", "m1/eu/old.pdf", "m1/eu/same.pdf" }, leaves.Select(l => l.XlinkHref));
            // NoOperation comes back as an empty string rather than an operation word.
            Assert.Equal(new[] { "new", "delete", "" }, leaves.Select(l => l.Operation));
            Assert.All(leaves, l => Assert.Equal("M1", l.Module));
            Assert.Equal("ID-1", leaves[0].LeafId);
            Assert.Equal(1, leaves[0].TrsLeafNodeId);
        }

        [Fact]
        public void Regional_EveryPathLevelGetsATitle()
        {
            Submission submission = Read(NodeGroup());

            // One entry per prefix of the parent path, shortest first. The last level's
            // description is its final segment.
            Assert.Equal(new[] { "m1", "m1/eu", "m1/eu/m1-0-cover" }, submission.TreeNodeTitleList);
            Assert.Equal("m1-0-cover", submission.TreeNodeTitleIdList["m1/eu/m1-0-cover"].Single().Description);
        }

        [Fact]
        public void Regional_NodeExtensionsBecomeFoldersWithDecodedTitles()
        {
            EctdNodeGroup group = NodeGroup();
            // The folder sort order is matched by the encoded name, while the title is shown
            // decoded, so Letters&47;2024 becomes Letters/2024.
            group.Leaves[0].NodesExtensions = "m1/eu/m1-0-cover/Letters&47;2024";
            group.Leaves[0].FolderSortOders = new List<FolderSortOrder> { new FolderSortOrder { Name = "Letters&47;2024", SortOrder = "5" } };

            Submission submission = Read(group);

            ExtensionFolder folder = submission.AllNodeContent["m1/eu/m1-0-cover"].OfType<ExtensionFolder>().Single();
            Assert.Equal("Letters/2024", folder.Title);
            Assert.Equal("5", folder.SortOrder);
        }

        [Fact]
        public void Regional_ModuleFilterWithoutModuleOneReadsNoLeaves()
        {
            // All leaves are in module M1, so the M2 filter adds nothing at all.
            Submission submission = Read(NodeGroup(), module: "M2");

            Assert.Empty(submission.AllNodeContent);
        }

        [Fact]
        public void DirectView_ReadsOnlyTheFirstLeaf()
        {
            Submission submission = Read(NodeGroup(), ReadModeType.DirectView);

            // DirectView keeps cover.pdf, the first leaf, and drops the other two across every
            // path.
            Assert.Equal("m1/eu/cover.pdf", ((Leaf)submission.AllNodeContent.GetAllNodeContents().Single()).XlinkHref);
        }

        [Fact]
        public void Regional_SubmissionPathEndsAtTheSequenceFolder()
        {
            // D:/out/app1/0003/m1 is cut back to the sequence folder and given backslashes, giving
            // D:\out\app1\0003.
            Assert.Equal(@"D:\out\app1\0003", Read(NodeGroup()).SubmissionPath);

            EctdNodeGroup group = NodeGroup();
            group.SubmissionDestination = @"D:\out";
            // A destination above the application folder is completed from ApplicationName and
            // SequenceNumber. Only the pieces are asserted, not the separators.
            string path = Read(group).SubmissionPath;
            Assert.StartsWith(@"D:\out", path);
            Assert.EndsWith("0003", path);
            Assert.Contains("app1", path);
        }

        [Fact]
        public void Regional_MetadataValuesComeFromTheMetadataChildGroups()
        {
            // Kept as a local so that RelatedSequences can be read once Read returns.
            var converter = new RegionalConverter();
            Read(NodeGroup(), converter: converter);

            Assert.Equal(new[] { "0001" }, converter.RelatedSequences);
        }
    }
}
