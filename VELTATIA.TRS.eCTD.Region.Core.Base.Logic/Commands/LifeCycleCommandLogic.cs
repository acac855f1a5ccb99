/*
 * Default life-cycle command rules, each one a virtual method that returns a constant.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Base.Agents;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Commands
{
    public class LifeCycleCommandLogic : ILifeCycleCommandLogic
    {
        /// <summary>
        /// Always allows the life-cycle check across versions.
        /// </summary>
        public virtual bool IsCanCheckForLifeCycleInCrossVersion()
        {
            return true;
        }

        /// <summary>
        /// Allows life cycle for every folder and object pair and ignores both arguments, including
        /// null ones.
        /// </summary>
        public virtual bool IsAllowLifeCycle(ILifeCycleFolder lcFolder, IFolderObject folderObject)
        {
            return true;
        }

        /// <summary>
        /// Returns false for any template node id, including null.
        /// </summary>
        public virtual bool IsM1Template(string templateNodeId)
        {
            return false;
        }
    }
}
