/*
 * Holds a named entry with a numeric type and an optional parent object key.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class IpubExplorer
    {
        public long PubExplorerKey { get; set; }
        public string Name { get; set; }
        public long? Type { get; set; }
        public long? ParentObjectKey { get; set; }
        public int? Isdeleted { get; set; }

        public IpubExplorer()
        {
            // Isdeleted starts at 0, not null.
            Isdeleted = 0;
        }
    }
}
