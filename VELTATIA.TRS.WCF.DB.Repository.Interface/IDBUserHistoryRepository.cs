/*
 * Declares user history data access. It has key-based add, find, update and delete of
 * VelvovoUserhistory, per-user DataSets, and two report tables filtered by a start and end date.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBUserHistoryRepository : IDBAccess, IDisposable
    {
        long? AddNew(VelvovoUserhistory param);
        /// <summary>
        /// The fully qualified name refers to the same VelvovoUserhistory that the using directive
        /// imports.
        /// </summary>
        VELTATIA.TRS.Common.Data.Domain.VelvovoUserhistory Find(long param);
        long? Update(VELTATIA.TRS.Common.Data.Domain.VelvovoUserhistory param);
        long? Delete(long param);
        DataSet GetUserHistory(long userKey);
        DataSet GetUserHistoryByIdAndName(long userKey);
        DataTable GetUserHistoryForReport(int actionCode, string userName, DateTime startDate, DateTime endDate);
        DataTable GetUserHistoryLogOnOffForReport(string productName, DateTime startDate, DateTime endDate);
    }
}
