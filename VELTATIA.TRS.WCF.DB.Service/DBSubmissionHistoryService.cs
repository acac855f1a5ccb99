using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBSubmissionHistoryService served in process by SubmissionHistoryDBAccess.
    /// </summary>
    public class DBSubmissionHistoryService : SubmissionHistoryDBAccess, IDBSubmissionHistoryService
    {
        /// <summary>
        /// History rows are only added (AddNew) and read through the Query methods.
        /// </summary>
        public EctdSubmissionhistory Find(long param)
        {
            throw new NotSupportedException();
        }

        public long? Update(EctdSubmissionhistory param)
        {
            throw new NotSupportedException();
        }

        public long? Delete(long param)
        {
            throw new NotSupportedException();
        }
    }
}
