using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IServerRegionDtd : IServerRegion
    {
        ISchema[] ReadXmlSchema();
        int GuidanceNumber { get; }
        string DTDSchemaVersion { get; }
        string RegionDTDVersion { get; }
        System.Func<VELTATIA.TRS.Common.Core.Interface.ITemplate, VELTATIA.TRS.eCTD.Core.Interface.ISchema> CreateTemplateSchema { get; }
        System.Func<VELTATIA.TRS.eCTD.Core.Interface.Agents.IAgentsMatchScore> AgentsMatchScore { get; }
        System.Func<ISchema, VELTATIA.TRS.eCTD.Core.Interface.ISchema> CreateConfigurationSchema { get; }
    }
}
