/*
 * Default rule that treats every submission as primary.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Commands
{
    public class PrimarySubmissionLogic : IPrimarySubmissionLogic
    {
        /// <summary>
        /// Ignores sub, so it returns true even for null.
        /// </summary>
        public virtual bool IsPrimarySubmission(ISubmission sub)
        {
            return true;
        }

    }
}
