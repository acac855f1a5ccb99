using VELTATIA.TRS.Common.Region.Core.Package.Logic;
using VELTATIA.TRS.Common.Win.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Package.Interface
{
    public interface IRegionDTDInfo
    {
        string FullName { get; }
        string RegionName { get; }
        string RegionDTDVersion { get; }
        bool IsOutdatedDTD { get; }
        string RegionDescription { get; }
        int GuidanceNumber { get; }
        string DTDSchemaVersion { get; }
        bool DefaultDTDRegion { get; }
        string DTDSchemaChecksum { get; }
    }
}
