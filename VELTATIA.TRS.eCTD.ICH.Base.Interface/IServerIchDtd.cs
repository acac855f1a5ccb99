/*
 * Extends the ICH server with the ICH DTD version, schema reading and three factory delegates. One
 * turns a template into an eCTD core schema, one converts an imported ISchema into the core
 * ISchema, and one yields a match-score agent.
 */
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Compile;
using VELTATIA.TRS.eCTD.Core.Interface.Import;

namespace VELTATIA.TRS.eCTD.ICH.Base.Interface
{
    public interface IServerIchDtd : IServerIch
    {
        ISchema[] ReadXmlSchema();
        string IchDtdVersion { get; }
        /// <summary>
        /// Template and result types are written out in full because several namespaces imported
        /// here define ITemplate and ISchema.
        /// </summary>
        System.Func<VELTATIA.TRS.Common.Core.Interface.ITemplate, VELTATIA.TRS.eCTD.Core.Interface.ISchema> CreateTemplateSchema { get; }
        System.Func<VELTATIA.TRS.eCTD.Core.Interface.Agents.IAgentsMatchScore> AgentsMatchScore { get; }
        System.Func<ISchema, VELTATIA.TRS.eCTD.Core.Interface.ISchema> CreateConfigurationSchema { get; }
    }
}
