/*
 * Tests NodeGroup reading a folder tree from a backbone template, and
 * DmsDocumentHelper.FormatTitle building leaf file names. NodeGroupOf gives each group its
 * template and a factory for new FolderObject instances, and BuildFolderTreeByTemplateXml then
 * fills RootFolder from the elements under body.
 */
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using Xunit;

namespace Backend.Tests.Ectd
{
    public class BackboneTemplateTests
    {
        // A small backbone template: module 1 with one regional folder and module 2 with a
        // folder titled in two languages.
        private const string Template =
            "<template><body>" +
            "<m1-administrative-information-and-prescribing-information templatenodeid=\"1\" title=\"Module 1\">" +
            "<m1-regional templatenodeid=\"1.1\" title=\"Regional\" can-have-leaf=\"true\"/>" +
            "</m1-administrative-information-and-prescribing-information>" +
            "<m2-common-technical-document-summaries templatenodeid=\"2\" title=\"Module 2\" autotitle=\"Summaries\" autotitle-fr=\"Résumés\"/>" +
            "</body></template>";

        /// <summary>
        /// CreateFolderObjectService makes a new FolderObject for every folder the build creates.
        /// </summary>
        private static NodeGroup NodeGroupOf(string templateXml)
        {
            return new NodeGroup
            {
                Template = new EctdTemplate { TemplateXml = templateXml },
                CreateFolderObjectService = () => new FolderObject()
            };
        }

        [Fact]
        public void FolderTreeIsReadFromTheTemplateBackbone()
        {
            var nodeGroup = NodeGroupOf(Template);

            // Each element under body becomes a folder: its name gives Name, and the
            // templatenodeid, title and can-have-leaf attributes give TemplateNodeID, Title and
            // CanHaveLeaf.
            nodeGroup.BuildFolderTreeByTemplateXml();

            var modules = nodeGroup.RootFolder.SubFolders.Cast<IFolderObject>().ToArray();
            Assert.Equal(new[] { "1", "2" }, modules.Select(f => f.TemplateNodeID).ToArray());
            Assert.Equal("Module 1", modules[0].Title);
            var regional = modules[0].SubFolders.Cast<IFolderObject>().Single();
            Assert.Equal("m1-regional", regional.Name);
            Assert.True(regional.CanHaveLeaf);
            Assert.Same(nodeGroup, regional.NodeGroup);
            // Every folder points back to its NodeGroup, and the root is marked as having its
            // subfolders initialized.
            Assert.True(nodeGroup.RootFolder.SubFolderInitialized);
        }

        [Fact]
        public void TemplateWithoutBodyGivesAnEmptyRoot()
        {
            var nodeGroup = NodeGroupOf("<template/>");

            nodeGroup.BuildFolderTreeByTemplateXml();

            // A template with no body element gives an empty root instead of throwing.
            Assert.Empty(nodeGroup.RootFolder.SubFolders);
        }

        [Fact]
        public void AutoTitlesAreKeptPerLanguage()
        {
            var nodeGroup = NodeGroupOf(Template);
            nodeGroup.BuildFolderTreeByTemplateXml();
            // Last is module 2, the element that carries autotitle attributes.
            var summaries = (FolderObject)nodeGroup.RootFolder.SubFolders.Cast<IFolderObject>().Last();

            // autotitle-fr is stored under the key FR; plain autotitle is not a per-language
            // entry, so FR is the only key.
            Assert.Equal("Résumés", summaries.AutoTitleByLanguages["FR"]);
            Assert.Single(summaries.AutoTitleByLanguages);
        }

        [Theory]
        [InlineData("My_Study Report.PDF", 64, true, "my_study-report.pdf")]
        [InlineData("a_very_long_name.pdf", 10, true, "a_very.pdf")]
        [InlineData("data_set", 64, false, "data_set")]
        public void LeafFileNamesKeepUnderscoresWhenAsked(string title, int maxLength, bool hasExtension, string expected)
        {
            Assert.Equal(expected, new DmsDocumentHelper().FormatTitle(title, maxLength, hasExtension, true));
        }

        [Fact]
        public void LeafFileNamesLoseUnderscoresOtherwise()
        {
            // When the last argument is false, underscores become hyphens like spaces do.
            Assert.Equal("my-study-report.pdf", new DmsDocumentHelper().FormatTitle("My_Study Report.PDF", 64, true, false));
        }
    }
}
