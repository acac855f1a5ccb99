/*
 * Adds to the EctdVAppnodehistory repository a DataTable report filtered by application, int
 * action code, sequence, user name and a start and end date.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBEctdVAppNodeHistoryRepository : IDBAccess, IDisposable, IRepository<EctdVAppnodehistory>
    {
        DataTable GetApplicationNodeHistory(string application, int actionCode, string sequence, string username, DateTime startDate, DateTime endDate);
    }
}
