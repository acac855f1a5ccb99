/*
 * Region rules for life-cycle commands: cross-version checks, whether a folder may take a life
 * cycle, and M1 template ids.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands
{
    public interface ILifeCycleCommandLogic
    {
        bool IsCanCheckForLifeCycleInCrossVersion();
        bool IsAllowLifeCycle(ILifeCycleFolder lcFolder, IFolderObject folderObject);
        bool IsM1Template(string templateNodeId);
    }
}
