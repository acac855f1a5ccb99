/*
 * Declares how a region edits a submission's metadata for a new sequence number, and exposes a
 * node group repository.
 */
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Configuration.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IEdit
    {
        IDBNodeGroupRepository DBNodeGroupRepository { get; }
        /// <summary>
        /// newSeqNum is an int, while IEctdSubmission keeps SequenceNumber as a nullable long.
        /// </summary>
        void EditMetadata(int newSeqNum, ISubmission submission);
    }
}
