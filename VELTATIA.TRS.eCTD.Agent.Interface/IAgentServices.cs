/*
 * Opens an eCTD application for a named user and finds server packages by version. The three Find
 * methods return IServerMefPackage types that share a name but live in different namespaces, hence
 * the fully qualified names.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.eCTD.Agent.Interface
{
    public interface IAgentServices
    {
        IAgentApplication AgentApplication { get; }

        IEctdApplication OpenEctdApplication(string name, IUser user);

        VELTATIA.TRS.Common.Region.Core.Package.Interface.IServerMefPackage FindRegionMefPackage(string region, string version);

        VELTATIA.TRS.Common.ICH.Package.Interface.IServerMefPackage FindIchMefPackage(string version);

        VELTATIA.TRS.Common.ELNEREN.Package.Interface.IServerMefPackage FindElnerenMefPackage(string version);
    }
}
