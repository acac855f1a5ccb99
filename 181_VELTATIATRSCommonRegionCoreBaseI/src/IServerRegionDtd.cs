using VELTATIA.TRS.Common.Region.Core.Base.Logic;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IServerRegionDtd : IServerRegion
    {
        int GuidanceNumber { get; }
        string DTDSchemaVersion { get; }
    }
}
