/*
 * Adds to the EctdCommenthistory repository a history query whose argument is an untyped object,
 * which the compiler does not check.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBCommentHistoryRepository : IDBAccess, IDisposable, IRepository<EctdCommenthistory>
    {
        DataSet GetHistory(object param);
    }
}
