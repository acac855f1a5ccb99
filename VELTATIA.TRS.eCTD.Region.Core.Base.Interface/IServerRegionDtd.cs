/*
 * Combines this namespace's IServerRegion with the common IServerRegionDtd. It adds a method that
 * reads an array of schemas and a DTD version string. It also exposes three factory delegates: one
 * builds an eCTD core ISchema from an ITemplate, one builds it from a configuration schema, and
 * one creates an IAgentsMatchScore.
 */
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IServerRegionDtd : IServerRegion, VELTATIA.TRS.Common.Region.Core.Base.Interface.IServerRegionDtd
    {
        ISchema[] ReadXmlSchema();
        string RegionDTDVersion { get; }
        System.Func<VELTATIA.TRS.Common.Core.Interface.ITemplate, VELTATIA.TRS.eCTD.Core.Interface.ISchema> CreateTemplateSchema { get; }
        System.Func<VELTATIA.TRS.eCTD.Core.Interface.Agents.IAgentsMatchScore> AgentsMatchScore { get; }
        System.Func<ISchema, VELTATIA.TRS.eCTD.Core.Interface.ISchema> CreateConfigurationSchema { get; }
    }
}
