/*
 * Server-side ICH contract giving the index file name, the schema configuration path, and the
 * compiler and creation services declared in this namespace.
 */
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Compile;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;

namespace VELTATIA.TRS.eCTD.ICH.Base.Interface
{
    public interface IServerIch : VELTATIA.TRS.Common.ICH.Base.Interface.IServerIch
    {
        string IndexFileName { get; }
        ICompiler Compile { get; }
        ICreation Creation { get; }
        string SchemaConfigurationPath { get; }
    }
}
