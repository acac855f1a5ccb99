/*
 * Declares a single operation that removes the given ISubmission.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IRemoveApplicationDlgLogic
    {
        void RemoveSubmission(ISubmission selSubmission);
    }
}
