/*
 * Adds to the LmDmsconfig repository status and existence queries by rendition key and value name,
 * and a lock-info query by value name and LmDocumentLockType.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBDmsConfigRepository : IDBAccess, IDisposable, IRepository<LmDmsconfig>
    {
        DataSet GetDmsConfigStatus(long dmsRenditionKey, string valueName);
        DataSet GetDmsLockInfo(string valueName, LmDocumentLockType lockType);
        bool IsExistDmsConfigInfo(long dmsRenditionKey, string valueName);
    }
}
