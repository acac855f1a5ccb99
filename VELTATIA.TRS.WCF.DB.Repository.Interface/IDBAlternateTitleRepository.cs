/*
 * Disposable repository over EctdAlternatetitle with two lookups by category: Query returns a
 * string and the other returns a DataSet.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBAlternateTitleRepository : IDBAccess, IDisposable, IRepository<EctdAlternatetitle>
    {
        string Query(string category);
        DataSet GetAlternateTitltebyCategory(string category);
    }
}
