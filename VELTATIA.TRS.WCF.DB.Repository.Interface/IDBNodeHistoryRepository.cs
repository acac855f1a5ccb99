/*
 * Declares IpubNodehistory access with AddNew and a DataTable of all rows for one long key. It
 * also has a report DataTable filtered by action code, publication, volume, user name and a start
 * and end date.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBNodeHistoryRepository : IDBAccess, IDisposable
    {
        long? AddNew(IpubNodehistory param);
        DataTable GetAllForPub(long param);
        DataTable GetNodeHistoryForReport(int actionCode, string publication, string volume, string userName, DateTime startDate, DateTime endDate);
    }
}
