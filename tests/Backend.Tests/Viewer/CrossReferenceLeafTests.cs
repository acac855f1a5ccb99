/*
 * Checks how a leaf decides it is a cross reference, and how dossier, sequence and module are read
 * out of a stored path. Each leaf is built inside a fixed submission of dossier app, sequence
 * 0003, with the href and operation supplied as eCTD attributes; the reference check compares the
 * href's target against that position.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using Xunit;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The outline tree marks a leaf as a cross reference when its href points into another
    /// dossier, another sequence or another module; the eCTD path parsing decides that.
    /// </summary>
    public class CrossReferenceLeafTests
    {
        /// <summary>
        /// The submission's path C:\repo\app\0003 and the leaf's sequence and module are what the
        /// href is compared against.
        /// </summary>
        private static Leaf CreateLeaf(string href, string module, string operation = "new")
        {
            var submission = new Submission("us")
            {
                ApplicationName = "app",
                SequenceNumber = "0003",
                SubmissionPath = @"C:\repo\app\0003",
                Dossier = new EctdApplication()
            };
            var leaf = new Leaf(submission, false, false)
            {
                SequenceNumber = "0003",
                Module = module
            };
            leaf.EctdAttributes = new Dictionary<string, string> { ["xlink:href"] = href, ["operation"] = operation };
            return leaf;
        }

        [Fact]
        public void LeafOfItsOwnSequenceAndModuleIsNotAReference()
        {
            Assert.False(CreateLeaf("m2/22-intro/intro.pdf", "M2").IsReferenceLeaf);
        }

        [Theory]
        [InlineData("../../other/0002/m2/a.pdf", "M2")]
        [InlineData("../0002/m2/a.pdf", "M2")]
        [InlineData("m3/32-body/a.pdf", "M2")]
        public void LeafPointingIntoAnotherDossierSequenceOrModuleIsAReference(string href, string module)
        {
            Assert.True(CreateLeaf(href, module).IsReferenceLeaf);
        }

        [Fact]
        public void DeletedLeafIsNeverAReference()
        {
            // The delete operation keeps the leaf from counting as a reference even though its
            // href leaves the dossier.
            Assert.False(CreateLeaf("../../other/0002/m2/a.pdf", "M2", "delete").IsReferenceLeaf);
        }

        [Theory]
        [InlineData(@"\\server\share\app\0003\m5\53-reports\1234\study.pdf", "app", "0003", "m5")]
        [InlineData(@"C:\repo\other\0002\m1\us\cover.pdf", "other", "0002", "m1")]
        [InlineData(@"\other\0002", "other", "0002", "")]
        public void DossierSequenceAndModuleComeFromTheFolderPairNearestTheRoot(string path, string dossier, string sequence, string module)
        {
            var info = StringHelper.ParseDossierInformation(path, false);

            Assert.True(info.Success);
            Assert.Equal(dossier, info.DossierName);
            Assert.Equal(sequence, info.Sequence);
            Assert.Equal(module, info.Module);
        }

        [Theory]
        [InlineData(@"\0001\m2\a.pdf")]
        [InlineData(@"m2\22-intro\intro.pdf")]
        [InlineData("")]
        public void PathWithoutADossierBeforeASequenceNamesNoDossier(string path)
        {
            Assert.False(StringHelper.ParseDossierInformation(path, false).Success);
        }
    }
}
