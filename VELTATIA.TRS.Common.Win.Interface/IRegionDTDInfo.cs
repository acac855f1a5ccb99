/*
 * Describes a regional DTD: its name, description, versions, schema checksum, guidance number,
 * default-region flag and outdated flag.
 */
namespace VELTATIA.TRS.Common.Win.Interface
{
    public interface IRegionDTDInfo
    {
        string RegionName { get; }

        string RegionDescription { get; }

        string RegionDTDVersion { get; }

        string FullName { get; }

        string DTDSchemaVersion { get; }

        string DTDSchemaChecksum { get; }

        int GuidanceNumber { get; }

        bool DefaultDTDRegion { get; }

        bool IsOutdatedDTD { get; }
    }
}
