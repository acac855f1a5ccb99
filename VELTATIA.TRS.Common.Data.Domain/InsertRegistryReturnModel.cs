/*
 * Holds an ID, an optional parent ID and a name.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class InsertRegistryReturnModel
    {
        public long Id { get; set; }
        public long? ParentId { get; set; }
        public string Name { get; set; }
    }
}
