/*
 * Decides whether the special-subfolder command is shown for a submission and life-cycle folder,
 * and runs it for a submission.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands
{
    public interface ICreateSpecialSubFoldersCommandLogic
    {
        bool IsVisible(ISubmission sub, ILifeCycleFolder lcFolder);
        bool Run(ISubmission submission);
    }
}
