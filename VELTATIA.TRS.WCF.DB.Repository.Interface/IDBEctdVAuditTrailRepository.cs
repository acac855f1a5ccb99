/*
 * Adds to the EctdVAudittrail repository two DataTable reports over a date range. One filters by a
 * single int action code and a user; the other takes its action codes as one string.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBEctdVAuditTrailRepository : IDBAccess, IDisposable, IRepository<EctdVAudittrail>
    {
        DataTable GetAuditTrailReport(int actionCode, string userName, DateTime startDate, DateTime endDate);
        DataTable GetSubmissionByMonthReport(string actionCodes, DateTime startDate, DateTime endDate);
    }
}
