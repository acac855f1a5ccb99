
/*
 * Adds a guidance number and a DTD schema version to a server region.
 */
namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IServerRegionDtd : IServerRegion
    {
        int GuidanceNumber { get; }
        string DTDSchemaVersion { get; }
    }
}
