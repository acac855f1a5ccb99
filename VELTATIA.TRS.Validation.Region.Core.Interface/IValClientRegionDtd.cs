/*
 * A validation client region adding DTD version details and a check against a previous
 * submission's version.
 */
namespace VELTATIA.TRS.Validation.Region.Core.Interface
{
    public interface IValClientRegionDtd : IValClientRegion
    {
        string RegionDTDVersion { get; }
        int GuidanceNumber { get; }
        string DTDSchemaVersion { get; }
        bool IsDowngrading(string verOfPrevSub);
    }
}
