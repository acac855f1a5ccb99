/*
 * Adds to the EctdFoldernodehistory repository a history query whose argument is an untyped
 * object, so the compiler does not check it.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBFolderNodeHistoryRepository : IDBAccess, IDisposable, IRepository<EctdFoldernodehistory>
    {
        DataSet GetHistory(object param);
    }
}
