/*
 * Exposes one report read returning a DataTable, filtered by an int action code, a user name and a
 * start and end date.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBPubVAuditTrailRepository : IDBAccess, IDisposable
    {
        DataTable GetPubVAuditTrailForReport(int actionCode, string userName, DateTime startDate, DateTime endDate);
    }
}
