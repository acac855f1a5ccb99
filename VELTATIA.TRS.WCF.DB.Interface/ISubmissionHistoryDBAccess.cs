/*
 * Declares an insert for EctdSubmissionhistory records and archive queries keyed by submission
 * keys and string resource ids.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface ISubmissionHistoryDBAccess
    {
        DataSet GetArchivedHistoryBySubmissionKeysAndResourceIds(long[] submissionKeys, string[] stringResourceIds);
        /// <summary>
        /// includeDeleted defaults to false when the caller omits it.
        /// </summary>
        DataSet GetAchiveInformationForAllApplication(string[] stringResourceIds, bool includeDeleted = false);
        long? AddNew(EctdSubmissionhistory param);
    }
}
