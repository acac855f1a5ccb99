/*
 * Tells, per region, whether reactivation is enabled for a leaf in the selected submission.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands
{
    public interface IReactivateCommandLogic
    {
        bool IsEnabledReactivateForRegion(ILeafObject leaf, ISubmission selectedSubmission);
    }
}
