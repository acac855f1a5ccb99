/*
 * Tests the Path helpers of Common.Win.IO on '/'-separated strings, including URL and
 * '//server/share' roots, and two further helpers: a Win32 error-code conversion and the removal
 * of expired files under a temporary folder.
 */
using VELTATIA.TRS.Common.Win.IO;
using Xunit;

namespace Backend.Tests.Foundation
{
    public class PathTests
    {
        /// <summary>
        /// A blank first part is dropped and an empty second part leaves the first unchanged. A
        /// separator at the end of the first part or the start of the second is not doubled, and a
        /// leading '/' of the first part stays.
        /// </summary>
        [Theory]
        [InlineData("data/a", "b.txt", "data/a/b.txt")]
        [InlineData("data/a/", "b.txt", "data/a/b.txt")]
        [InlineData("/data/a", "/b.txt", "/data/a/b.txt")]
        [InlineData("  ", "b.txt", "b.txt")]
        [InlineData("data/a", "", "data/a")]
        public void CombineJoinsWithOneSeparatorAndKeepsTheFirstPart(string path1, string path2, string expected)
        {
            Assert.Equal(expected, Path.Combine(path1, path2));
        }

        [Theory]
        [InlineData("a/b/../c/./d", "a/c/d")]
        [InlineData("a/b/", "a/b")]
        [InlineData("a/..", ".")]
        [InlineData("../../a", "../../a")]
        [InlineData("http://host/a/../b", "http://host/b")]
        [InlineData("//srv/share/a/../b", "//srv/share/b")]
        [InlineData("", ".")]
        public void ResolveRelativePathsFoldsDotSegments(string path, string expected)
        {
            Assert.Equal(expected, Path.ResolveRelativePaths(path));
        }

        /// <summary>
        /// With true as the second argument a trailing separator survives, so 'a/b/../' gives 'a/',
        /// whereas ResolveRelativePaths drops the trailing '/' of 'a/b/'.
        /// </summary>
        [Theory]
        [InlineData("a/./b/../c", "a/c")]
        [InlineData("a/b/../", "a/")]
        [InlineData("a/..", ".")]
        public void CanonicalizeFoldsDotSegmentsAndKeepsATrailingSeparator(string path, string expected)
        {
            Assert.Equal(expected, Path.Canonicalize(path, true));
        }

        /// <summary>
        /// Error code 2 becomes FileNotFoundException and code 3 becomes
        /// DirectoryNotFoundException.
        /// </summary>
        [Fact]
        public void AMissingFileAndAMissingFolderGiveTheirOwnExceptions()
        {
            var convert = new VELTATIA.TRS.Common.Win.Base.Win32.VELVOVOConvert();

            Assert.IsType<System.IO.FileNotFoundException>(convert.ToException(2));
            Assert.IsType<System.IO.DirectoryNotFoundException>(convert.ToException(3));
        }

        /// <summary>
        /// The folder name is 300 characters long. The extension is taken after the last dot of the
        /// file name, so 'report.final.pdf' gives '.pdf', and a name ending in a dot gives an empty
        /// extension.
        /// </summary>
        [Fact]
        public void LongPathsAreSplitWithoutTheFrameworkLimit()
        {
            string folder = "root/" + new string('d', 300);
            string path = folder + "/report.final.pdf";

            Assert.Equal(".pdf", Path.GetExtension(path));
            Assert.Equal("report.final.pdf", Path.GetFileName(path));
            Assert.Equal("report.final", Path.GetFileNameWithoutExtension(path));
            Assert.Equal(folder, Path.GetDirectoryName(path));
            Assert.Equal(string.Empty, Path.GetExtension(folder + "/noext."));
        }

        /// <summary>
        /// The fresh file lies two folders below the root, and RemoveExpriedFile must leave it in
        /// place; the test then deletes the whole temporary tree.
        /// </summary>
        [Fact]
        public void RemovingExpiredFilesKeepsAFolderWhoseRecentFileLiesDeeper()
        {
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "expired-" + System.Guid.NewGuid());
            string recent = System.IO.Path.Combine(root, "session", "viewer", "recent.pdf");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(recent));
            System.IO.File.WriteAllText(recent, "%PDF-1.4");

            new VELTATIA.TRS.Common.Utility.Helper.Util().RemoveExpriedFile(root);

            Assert.True(System.IO.File.Exists(recent));
            System.IO.Directory.Delete(root, true);
        }
    }
}
