/*
 * Declares submission history data access on the generic repository for EctdSubmissionhistory. It
 * adds DataSet lookups by submission key, by key and resource-id arrays, and across all
 * applications.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBSubmissionHistoryRepository : IDBAccess, IDisposable, IRepository<EctdSubmissionhistory>
    {
        DataSet GetSubmissionHistory(long submissionKey);
        DataSet GetArchivedHistoryBySubmissionKeysAndResourceIds(long[] submissionKeys, string[] stringResourceIds);
        /// <summary>
        /// Callers that omit includeDeleted pass false.
        /// </summary>
        DataSet GetAchiveInformationForAllApplication(string[] stringResourceIds, bool includeDeleted=false);
    }
}
