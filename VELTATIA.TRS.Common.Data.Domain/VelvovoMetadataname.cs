namespace VELTATIA.TRS.Common.Data.Domain
{
    /// <summary>
    /// ExplorerUse and SystemUse are int flags that are not nullable, so every name row must have
    /// both set.
    /// </summary>
    public class VelvovoMetadataname
    {
        public long MetadataNameKey { get; set; } // MetadataNameKey (Primary key)
        public string Name { get; set; } // Name (length: 255)
        public int ExplorerUse { get; set; } // ExplorerUse
        public int SystemUse { get; set; } // SystemUse
    }
}
