
/*
 * Adds a DTD version, a guidance number and a DTD schema version to the client region.
 */
namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IClientRegionDtd : IClientRegion
    {
        string RegionDTDVersion { get; }
        int GuidanceNumber { get; }
        string DTDSchemaVersion { get; }
    }
}
