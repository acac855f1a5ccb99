/*
 * Default special-subfolder command logic that turns the command off: the command is never visible
 * and Run reports false without doing anything.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Commands
{
    public class CreateSpecialSubFoldersCommandLogic : ICreateSpecialSubFoldersCommandLogic
    {
        public virtual bool IsVisible(ISubmission sub, ILifeCycleFolder lcFolder)
        {
            return false;
        }

        /// <summary>
        /// Ignores the submission. Like IsVisible it is virtual, so a subclass can supply real
        /// behaviour.
        /// </summary>
        public virtual bool Run(ISubmission submission)
        {
            return false;
        }
    }
}
