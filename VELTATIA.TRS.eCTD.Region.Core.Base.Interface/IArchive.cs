/*
 * Archive view of a submission: the submission handle and whether archiving is enabled.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IArchive
    {
        ISubmission Handle { get; }
        bool IsEnabled { get; }
    }
}
