namespace VELTATIA.TRS.DB.Interface.Tables
{
    /// <summary>
    /// Column names for cached checksum info; same names as VelvovoCachedchecksumColumn, so a rename in
    /// one must be matched in the other.
    /// </summary>
    public class CachedChecksumInfoColumns
    {
        public const string ChecksumKey = "ChecksumKey";
        public const string DmsRenditionKey = "DmsRenditionKey";
        public const string CreationTime = "CreationTime";
        public const string LastWriteTime = "LastWriteTime";
        public const string Length = "Length";
        public const string Checksum = "Checksum";
    }
}
