/*
 * Adds to the VelvovoCustomstatus repository lookups by status type or by name and type, plus
 * checks for existence and for use by key.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBCustomStatusRepository : IDBAccess, IDisposable, IRepository<VelvovoCustomstatus>
    {
        DataSet GetCustomstatusByStatusType(string statustype);
        VelvovoCustomstatus GetCustomStatus(string statusName, string statusType);
        bool IsCustomStatusExist(string statusName, string statusType);
        bool IsCustomStatusUsed(long customStatusKey);
    }
}
