/*
 * Declares the audit trail service. Entries are written through Audit or AuditAsync, and histories
 * are read back for a subject identified by its id and a SubjectType number.
 */
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.AuditTrail.Interface
{
    /// <summary> Writes audit entries and reads them back. </summary>
    public interface IAuditTrailManager
    {
        IUser User { get; set; }
        void Audit(IProcessLog validationLog);
        void Audit(IHistory historyData);
        void AuditAsync(IHistory historyData);
        /// <summary>
        /// subjectType takes the int value of SubjectType, as IHistory.SubjectType holds it; for
        /// example, 7 reads a user's history.
        /// </summary>
        DataSet View(long subjectId, int subjectType);
        IEnumerable<IHistory> GetHistoryList(long subjectId, int subjectType);
        IEnumerable<IHistory> GetArchiveHistoryList(long[] submissionKeys, string[] resourceIds);
        List<object> GetAchiveInformationForAllApplication(string[] resourceIds, bool includeDeleted = false);
        Dictionary<long, IHistory> GetHistoryLeafListByAppId(long applicationId);
    }
}
