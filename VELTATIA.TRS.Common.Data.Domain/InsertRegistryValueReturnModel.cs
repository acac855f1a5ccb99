/*
 * Holds one named string value under a key ID, with a numeric type code.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class InsertRegistryValueReturnModel
    {
        public long Id { get; set; }
        public long KeyId { get; set; }
        public string Name { get; set; }
        public long TypeCode { get; set; }
        public string Value { get; set; }
    }
}
