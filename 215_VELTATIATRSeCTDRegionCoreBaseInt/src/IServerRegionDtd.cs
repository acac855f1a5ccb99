using VELTATIA.TRS.Common.Configuration.Base;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IServerRegionDtd : IServerRegion
    {
        ISchema[] ReadXmlSchema();
        int GuidanceNumber { get; }
        string DTDSchemaVersion { get; }
        string RegionDTDVersion { get; }
    }
}
