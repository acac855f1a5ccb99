/*
 * Checks DmsMD5.GetMD5 for its stream and path overloads. Both return a lowercase hex digest, a
 * stream is hashed from its current position, a disposed stream gives an empty string, and a
 * missing path throws FileNotFoundException.
 */
using System;
using System.IO;
using System.Text;
using VELTATIA.TRS.WCF.DMS.Implementation.MD5;
using Xunit;

namespace Backend.Tests.Dms
{
    public class DmsMD5Tests
    {
        /// <summary>
        /// This is the lowercase hex digest of the ASCII bytes abc, the same value the cache and
        /// file system tests compare against.
        /// </summary>
        private const string AbcDigest = "900150983cd24fb0d6963f7d28e17f72";

        [Fact]
        public void StreamAndFileGiveTheLowerCaseHexDigest()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "abc");
                using (var stream = new MemoryStream(Encoding.ASCII.GetBytes("abc")))
                    Assert.Equal(AbcDigest, new DmsMD5().GetMD5(stream));
                Assert.Equal(AbcDigest, new DmsMD5().GetMD5(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void StreamIsHashedFromItsCurrentPosition()
        {
            using (var stream = new MemoryStream(Encoding.ASCII.GetBytes("xxabc")))
            {
                // Position 2 skips the xx, leaving abc, so the result only matches AbcDigest if
                // hashing starts at the current position.
                stream.Position = 2;
                Assert.Equal(AbcDigest, new DmsMD5().GetMD5(stream));
            }
        }

        [Fact]
        public void UnreadableStreamGivesEmptyAndMissingFileThrows()
        {
            var stream = new MemoryStream(new byte[] { 1, 2, 3 });
            // The disposed stream cannot be read, and the stream overload returns an empty string
            // instead of throwing, unlike the path overload below.
            stream.Dispose();
            Assert.Equal(string.Empty, new DmsMD5().GetMD5(stream));
            Assert.Throws<FileNotFoundException>(() => new DmsMD5().GetMD5(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".missing")));
        }
    }
}
