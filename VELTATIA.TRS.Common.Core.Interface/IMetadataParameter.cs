/*
 * Names a metadata item and its version, with flags for multiple values and forced migration.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IMetadataParameter
    {
        string MetadataName { get; set; }

        string MetadataVersionName { get; set; }

        bool IsMultiple { get; set; }

        bool ForceValueMigration { get; set; }
    }
}
