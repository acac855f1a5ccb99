/*
 * Default reactivate rule that enables reactivation for every leaf.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Commands
{
    public class ReactivateCommandLogic : IReactivateCommandLogic
    {
        /// <summary>
        /// Ignores both arguments, so it returns true even when they are null.
        /// </summary>
        public virtual bool IsEnabledReactivateForRegion(ILeafObject leaf, ISubmission selectedSubmission)
        {
            return true;
        }
    }
}
