/*
 * Cached checksum column names; CachedChecksumInfoColumns declares the same six strings, so a
 * rename here must be made there too.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class VelvovoCachedchecksumColumn
    {
        public const string ChecksumKey = "ChecksumKey";
        public const string DmsRenditionKey = "DmsRenditionKey";
        public const string CreationTime = "CreationTime";
        public const string LastWriteTime = "LastWriteTime";
        public const string Length = "Length";
        public const string Checksum = "Checksum";
    }
}
